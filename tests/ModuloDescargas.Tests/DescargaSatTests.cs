/*
 * Tests DescargaSatController against a fake ServiceSat and the shared test server. Invoices are
 * first stored on the server through ImportacionMasivaController. The fake portal then returns an
 * invoice list chosen by the test, and the tests check how searching, downloading, re-verifying
 * and leaving mark each Comprobante and fill the Resumen. xUnit builds a fresh class instance per
 * test, so the fake, the controller and the two stored UUIDs are new every time. Settings.Default
 * is shared, and any test that changes it sets it back.
 */
using ModuloDescargas.Controllers;
using ModuloDescargas.Models.Objects;
using ModuloDescargas.Properties;
using ModuloDescargas.Services;
using ModuloDescargas.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace ModuloDescargas.Tests
{
    /// <summary>
    /// Test double of the SAT portal: searches return the invoices built by the test, and the
    /// download writes each invoice's XML file as the browser would.
    /// </summary>
    class SatDePrueba : ServiceSat
    {
        /// <summary>
        /// Whatever a test adds to Resultado.comprobantes is what both search methods return,
        /// whatever filter they receive; each test fills it before searching.
        /// </summary>
        public ResultadoBusqueda Resultado = new ResultadoBusqueda();

        public Task<ResultadoBusqueda> ObtenerComprobantesEmitidosxFecha(FiltroEmitidos filtro) => Task.FromResult(Resultado);
        public Task<ResultadoBusqueda> ObtenerComprobantesRecibidosxFolio(string filtro) => Task.FromResult(Resultado);

        /// <summary>
        /// Mimics the portal download. An invoice without xmlUrl gets conError and a message and no
        /// file. Any other invoice is written to pathCarpeta as &lt;folioFiscal&gt;.xml, holding a
        /// CFDI whose UUID is its own folioFiscal, and is marked descargado. Progress and
        /// cancellation are ignored.
        /// </summary>
        public Task DescargarComprobantes(List<Comprobante> comprobantes, string pathCarpeta, BarraProgreso barraProgreso, CancellationToken cancellationToken)
        {
            foreach (Comprobante comprobante in comprobantes)
            {
                if (comprobante.xmlUrl == null)
                {
                    comprobante.conError = true;
                    comprobante.msg = "Sin enlace de descarga";
                    continue;
                }
                comprobante.xmlPath = Path.Combine(pathCarpeta, comprobante.folioFiscal + ".xml");
                File.WriteAllText(comprobante.xmlPath, ServidorFixture.Cfdi(comprobante.folioFiscal));
                comprobante.descargado = true;
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Browser, login and catalogue operations throw NotImplementedException, so any test path
        /// that reaches them fails.
        /// </summary>
        public Task IniciarNavegador() => throw new NotImplementedException();
        public Task<string> ObtenerCaptcha() => throw new NotImplementedException();
        public Task IniciarSesion(string rfc, string pass, string captcha) => throw new NotImplementedException();
        public Task NavegaraEmitidosRecibidos(bool emitidosRecibidos) => throw new NotImplementedException();
        public Task SeleccionarTipoBusqueda(bool fechaFolio) => throw new NotImplementedException();
        /// <summary>
        /// Set by DetenerNavegador so the Salir test can see that the browser was stopped.
        /// </summary>
        public bool NavegadorDetenido;
        /// <summary>
        /// Always throws, so the Salir test can check that the browser is still stopped when
        /// closing the session fails.
        /// </summary>
        public Task CerrarSesion() => throw new TimeoutException("La sesión del SAT expiró");
        public Task DetenerNavegador()
        {
            NavegadorDetenido = true;
            return Task.CompletedTask;
        }
        public Task<List<string>> ObtenerAnios() => throw new NotImplementedException();
        public Task<List<string>> ObtenerMeses() => throw new NotImplementedException();
        public Task<List<string>> ObtenerDias(int mes, int anio) => throw new NotImplementedException();
        public Task<List<ItemOpcion>> ObtenerEstadosComp() => throw new NotImplementedException();
        public Task<List<ItemOpcion>> ObtenerEstatusComp() => throw new NotImplementedException();
        public Task<List<ItemOpcion>> ObtenerComplementos() => throw new NotImplementedException();
        public Task<ResultadoBusqueda> ObtenerComprobantesEmitidosxFolio(string filtro) => throw new NotImplementedException();
        public Task<ResultadoBusqueda> ObtenerComprobantesRecibidosxFecha(FiltroRecibidos filtro) => throw new NotImplementedException();
    }

    [Collection("Servidor")]
    public class DescargaSatTests
    {
        private readonly ServidorFixture fixture;
        /// <summary>
        /// Company 1 with this RFC; every import and check in these tests runs under it.
        /// </summary>
        private readonly Empresa empresa = new Empresa(1, "Comercializadora del Norte", "AAA010101AAA", true);
        private readonly SatDePrueba sat = new SatDePrueba();
        private readonly DescargaSatController controller;
        /// <summary>
        /// New uppercase UUIDs for each test instance. GuardarEnServidor stores both as vigente,
        /// and tests then present cancelado to the controller as not vigente.
        /// </summary>
        private readonly string existente = Nuevo();
        private readonly string cancelado = Nuevo();

        public DescargaSatTests(ServidorFixture fixture)
        {
            this.fixture = fixture;
            fixture.ApuntarAlServidor();
            // Turned on for every test. VerificarAuto makes searches check each invoice against
            // the server. SoloNuevos limits downloads to invoices the server lacks, as the test
            // that turns it off shows.
            Settings.Default.VerificarAuto = true;
            Settings.Default.SoloNuevos = true;
            controller = new DescargaSatController(sat, empresa, new BarraProgreso(new Progress<InfoProgreso>()));
        }

        private static string Nuevo() => Guid.NewGuid().ToString().ToUpper();

        /// <summary>
        /// Builds a portal-side invoice. conEnlace false leaves xmlUrl null, so the fake download
        /// reports it as an error.
        /// </summary>
        private static Comprobante Comprobante(string uuid, bool vigente, bool conEnlace = true)
        {
            return new Comprobante { folioFiscal = uuid, vigente = vigente, xmlUrl = conEnlace ? "https://portal/" + uuid : null };
        }

        /// <summary>
        /// Puts two invoices on the server, both vigente, through the bulk import.
        /// </summary>
        private async Task GuardarEnServidor()
        {
            // A fresh folder holds only these two files, so the import stores exactly existente
            // and cancelado before the test searches.
            string carpeta = ServidorFixture.CarpetaTemporal();
            File.WriteAllText(Path.Combine(carpeta, "a.xml"), ServidorFixture.Cfdi(existente));
            File.WriteAllText(Path.Combine(carpeta, "b.xml"), ServidorFixture.Cfdi(cancelado));
            var importacion = new ImportacionMasivaController(empresa, new BarraProgreso(new Progress<InfoProgreso>()));
            await importacion.ImportarArchivosAsync(await importacion.ObtenerPathArchivos(carpeta), carpeta, CancellationToken.None);
        }

        [Fact]
        public async Task Buscar_ConVerificarAuto_MarcaNuevoActualizarYSincronizado()
        {
            await GuardarEnServidor();
            string nuevo = Nuevo();
            // nuevo is unknown to the server and existente matches it. cancelado is not vigente on
            // the portal while the server still has it vigente.
            sat.Resultado.comprobantes.AddRange(new[] { Comprobante(nuevo, true), Comprobante(existente, true), Comprobante(cancelado, false) });

            var resultado = await controller.BuscarComprobantesEmitidos(new FiltroEmitidos(DateTime.Today, DateTime.Now));

            var porUuid = resultado.comprobantes.ToDictionary(c => c.folioFiscal);
            // Expected marks: the unknown invoice is nuevo and verificado, the matching one is
            // sincronizado, and the one whose state differs is flagged actualizar instead of
            // sincronizado.
            Assert.True(porUuid[nuevo].nuevo && porUuid[nuevo].verificado);
            Assert.True(porUuid[existente].sincronizado);
            Assert.False(porUuid[existente].nuevo);
            Assert.True(porUuid[cancelado].actualizar);
            Assert.False(porUuid[cancelado].sincronizado);
        }

        [Fact]
        public async Task Buscar_ServidorCaido_QuedanSinVerificar()
        {
            sat.Resultado.comprobantes.Add(Comprobante(Nuevo(), true));
            // The controller is built while Settings point at a port with nothing listening. The
            // settings are restored after the search and before the asserts, so later tests reach
            // the live server.
            Settings.Default.Puerto = ServidorFixture.PuertoLibre().ToString();
            var sinServidor = new DescargaSatController(sat, empresa, new BarraProgreso(new Progress<InfoProgreso>()));
            var resultado = await sinServidor.BuscarComprobantesRecibidos("folio");
            fixture.ApuntarAlServidor();
            // An unreachable server leaves the invoice unverified with the message Sin verificar
            // instead of failing the search.
            Assert.False(resultado.comprobantes[0].verificado);
            Assert.Equal("Sin verificar", resultado.comprobantes[0].msg);
        }

        [Fact]
        public async Task DescargarComprobantes_ActualizaImportaNuevosYRegistraLosNoDescargados()
        {
            await GuardarEnServidor();
            string nuevo = Nuevo(), sinEnlace = Nuevo(), nuevoCancelado = Nuevo();
            // Five cases: new, stored and unchanged, stored but now cancelled, no download link,
            // and new but cancelled.
            sat.Resultado.comprobantes.AddRange(new[] { Comprobante(nuevo, true), Comprobante(existente, true), Comprobante(cancelado, false),
                Comprobante(sinEnlace, true, false), Comprobante(nuevoCancelado, false) });
            var comprobantes = (await controller.BuscarComprobantesEmitidos(new FiltroEmitidos(DateTime.Today, DateTime.Now))).comprobantes;

            Resumen resumen = await controller.DescargarComprobantes(comprobantes, CancellationToken.None);

            var porUuid = comprobantes.ToDictionary(c => c.folioFiscal);
            // Expected outcome: cancelado is updated on the server (actualizacion 1), and nuevo is
            // imported (nuevos 1) with its downloaded XML file gone afterwards. sinEnlace is the
            // single error, and nuevoCancelado is never downloaded, so its xmlPath stays null.
            // With SoloNuevos on, existente is not downloaded, so yaExistian is 0.
            Assert.True(porUuid[cancelado].sincronizado);
            Assert.True(porUuid[nuevo].sincronizado);
            Assert.False(porUuid[nuevo].nuevo);
            Assert.False(File.Exists(porUuid[nuevo].xmlPath));
            Assert.True(porUuid[sinEnlace].conError);
            Assert.Null(porUuid[nuevoCancelado].xmlPath);
            Assert.Equal(1, resumen.actualizacion);
            Assert.Equal(1, resumen.nuevos);
            Assert.Equal(1, resumen.conError);
            Assert.Equal(0, resumen.yaExistian);

            // The server now holds the cancelled state.
            await controller.VerificarEstados(comprobantes);
            Assert.True(porUuid[cancelado].sincronizado);
        }

        [Fact]
        public async Task DescargarComprobantes_SinSoloNuevos_ImportaTodosLosVigentes()
        {
            await GuardarEnServidor();
            // With SoloNuevos off, existente is downloaded too, and the import counts it as
            // already present. The flag is set back right after the call.
            Settings.Default.SoloNuevos = false;
            sat.Resultado.comprobantes.AddRange(new[] { Comprobante(Nuevo(), true), Comprobante(existente, true) });
            var comprobantes = (await controller.BuscarComprobantesEmitidos(new FiltroEmitidos(DateTime.Today, DateTime.Now))).comprobantes;

            Resumen resumen = await controller.DescargarComprobantes(comprobantes, CancellationToken.None);
            Settings.Default.SoloNuevos = true;

            Assert.Equal(1, resumen.nuevos);
            Assert.Equal(1, resumen.yaExistian);
        }

        [Fact]
        public async Task Salir_CerrarSesionFalla_DetieneElNavegador()
        {
            // Passes only if Salir neither lets the TimeoutException from CerrarSesion escape nor
            // skips DetenerNavegador.
            await controller.Salir();
            Assert.True(sat.NavegadorDetenido);
        }

        [Fact]
        public async Task VerificarEstados_ReiniciaLasBanderasYVerificaDeNuevo()
        {
            await GuardarEnServidor();
            var comprobante = Comprobante(existente, true);
            // Stale flags and message as if from an earlier check. VerificarEstados must clear
            // them before checking again, and the server copy is vigente and matches, so only
            // sincronizado ends up set.
            comprobante.conError = true;
            comprobante.actualizar = true;
            comprobante.msg = "anterior";

            await controller.VerificarEstados(new List<Comprobante> { comprobante });

            Assert.False(comprobante.conError);
            Assert.False(comprobante.actualizar);
            Assert.False(comprobante.nuevo);
            Assert.True(comprobante.sincronizado);
            Assert.Equal("", comprobante.msg);
        }
    }
}
