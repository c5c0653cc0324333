/*
 * These xUnit tests for ConfiguracionServidorController join the "Servidor" collection, so they
 * share one ServidorFixture and do not run in parallel with each other. They change the global
 * Settings.Default and the ConfigServer.ini file under Datos.pathPrincipal. Each test that leaves
 * the settings pointing elsewhere ends by calling fixture.ApuntarAlServidor.
 */
using ModuloDescargas.Controllers;
using ModuloDescargas.Properties;
using ModuloDescargas.Utils;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace ModuloDescargas.Tests
{
    [Collection("Servidor")]
    public class ConfiguracionTests
    {
        private readonly ServidorFixture fixture;
        private readonly string pathIni = Path.Combine(Datos.pathPrincipal, "ConfigServer.ini");

        public ConfiguracionTests(ServidorFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void VerificarConfiguracion_CreaElIniQueFaltaYLeeElExistente()
        {
            // With no INI, the first VerificarConfiguracion call must create one. The second call,
            // made with different settings, must take the INI's values back into the settings, so
            // the asserts expect servidor.prueba, 9090 and true.
            File.Delete(pathIni);
            Settings.Default.Host = "servidor.prueba";
            Settings.Default.Puerto = "9090";
            Settings.Default.Https = true;
            new ConfiguracionServidorController().VerificarConfiguracion();
            Assert.True(ConfigServerIni.existeIni());

            Settings.Default.Host = "otro";
            Settings.Default.Puerto = "1";
            Settings.Default.Https = false;
            new ConfiguracionServidorController().VerificarConfiguracion();
            Assert.Equal("servidor.prueba", Settings.Default.Host);
            Assert.Equal("9090", Settings.Default.Puerto);
            Assert.True(Settings.Default.Https);
            fixture.ApuntarAlServidor();
        }

        [Fact]
        public async Task VerificarServidor_GuardaElIniCuandoElServidorResponde()
        {
            fixture.ApuntarAlServidor();
            File.Delete(pathIni);
            await new ConfiguracionServidorController().VerificarServidor();
            // The saved INI must hold the fixture's port, which is the value ApuntarAlServidor set
            // before the check.
            Assert.Contains("Puerto=" + fixture.Puerto, File.ReadAllText(pathIni));
        }

        [Fact]
        public async Task VerificarServidor_PuertoCerrado_ReintentaConElOtroProtocoloYFalla()
        {
            // PuertoLibre supplies a port with nothing listening on it. The test expects a
            // communication failure, with a summary prefix, after the retry, and expects Https to
            // end up true.
            Settings.Default.Puerto = ServidorFixture.PuertoLibre().ToString();
            var ex = await Assert.ThrowsAsync<ExcepcionComunicacion>(() => new ConfiguracionServidorController().VerificarServidor());
            Assert.StartsWith("Verificación del servidor: ", ex.Resumen);
            Assert.True(Settings.Default.Https);
            fixture.ApuntarAlServidor();
        }
    }
}
