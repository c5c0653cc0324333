/*
 * Logs a user in against the server: fields are checked locally first, then the REST service
 * validates them, and on success the returned user name is saved to settings.
 */
using ModuloDescargas.Services;
using ModuloDescargas.Utils;
using System;
using System.Threading.Tasks;

namespace ModuloDescargas.Controllers
{
    class LoginController
    {
        public LoginController()
        {
        }

        public async Task IniciarSesion(String user, String password)
        {
            ValidarCampos(user, password);
            IComunicacionService service = new ComunicacionRestService();
            var res = await service.ValidarUsuario(user, password);

            // A rejected login surfaces the server's own message as an ExcepcionEsperada, and
            // nothing is saved.
            if (!res.ok)
            {
                throw new ExcepcionEsperada(res.msg);
            }

            Properties.Settings.Default.NombreUsuario = res.nombreUsuario;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Null and empty both fail; the user is checked before the password.
        /// </summary>
        private void ValidarCampos(String user, String pass)
        {
            if (String.IsNullOrEmpty(user))
            {
                throw new ExcepcionEsperada("Ingresa el usuario");
            }
            if (String.IsNullOrEmpty(pass))
            {
                throw new ExcepcionEsperada("Ingresa la contraseña");
            }
        }

    }
}
