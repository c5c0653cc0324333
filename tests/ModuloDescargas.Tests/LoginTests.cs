/*
 * Tests LoginController's input checks and server login, and CaptchaController.IniciarSesion's
 * input checks. Both report problems as ExcepcionEsperada, carrying the message meant for the
 * user.
 */
using ModuloDescargas.Controllers;
using ModuloDescargas.Properties;
using ModuloDescargas.Utils;
using System.Threading.Tasks;
using Xunit;

namespace ModuloDescargas.Tests
{
    [Collection("Servidor")]
    public class LoginTests
    {
        public LoginTests(ServidorFixture fixture)
        {
            // Other tests may leave Settings pointing elsewhere, so every instance points them
            // back at the shared server.
            fixture.ApuntarAlServidor();
        }

        [Fact]
        public async Task IniciarSesion_ParCorrecto_GuardaElNombreDelUsuario()
        {
            // Cleared first so the assert proves the display name was stored in Settings by this
            // login.
            Settings.Default.NombreUsuario = "";
            await new LoginController().IniciarSesion("ADMINISTRADOR", "admin");
            Assert.Equal("Administrador del sistema", Settings.Default.NombreUsuario);
        }

        [Fact]
        public async Task IniciarSesion_ParIncorrecto_MuestraElMensajeDelServidor()
        {
            // A wrong password surfaces this message as an ExcepcionEsperada.
            var x = await Assert.ThrowsAsync<ExcepcionEsperada>(() => new LoginController().IniciarSesion("ADMINISTRADOR", "otra"));
            Assert.Equal("Usuario o contraseña incorrectos", x.Message);
        }

        [Fact]
        public async Task IniciarSesion_CamposVacios_SeRechazanEnOrden()
        {
            // The user is checked before the password, so with both empty only the user message
            // appears. A null password is rejected like an empty one.
            var usuario = await Assert.ThrowsAsync<ExcepcionEsperada>(() => new LoginController().IniciarSesion("", ""));
            Assert.Equal("Ingresa el usuario", usuario.Message);
            var password = await Assert.ThrowsAsync<ExcepcionEsperada>(() => new LoginController().IniciarSesion("ADMINISTRADOR", null));
            Assert.Equal("Ingresa la contraseña", password.Message);
        }

        [Fact]
        public async Task IniciarSesionSat_CamposVacios_SeRechazanEnOrden()
        {
            var controller = new CaptchaController(new BarraProgreso(new System.Progress<Models.Objects.InfoProgreso>()));
            // The SAT login checks in this order: RFC, then password, then captcha. A null captcha
            // is treated as missing.
            var rfc = await Assert.ThrowsAsync<ExcepcionEsperada>(() => controller.IniciarSesion("", "", ""));
            Assert.Equal("Ingrese el RFC para continuar", rfc.Message);
            var pass = await Assert.ThrowsAsync<ExcepcionEsperada>(() => controller.IniciarSesion("AAA010101AAA", "", ""));
            Assert.Equal("Ingrese la contraseña para continuar", pass.Message);
            var captcha = await Assert.ThrowsAsync<ExcepcionEsperada>(() => controller.IniciarSesion("AAA010101AAA", "clave", null));
            Assert.Equal("Ingrese el captcha para continuar", captcha.Message);
        }
    }
}
