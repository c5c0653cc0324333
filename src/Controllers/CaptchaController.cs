/*
 * Wraps a ServiceSat instance behind four async calls: starting and stopping a browser session,
 * fetching a captcha string, and logging in. Only the login call adds logic of its own, rejecting
 * blank input with ExcepcionEsperada before it delegates.
 */
using ModuloDescargas.Services;
using ModuloDescargas.Utils;
using System;
using System.Threading.Tasks;

namespace ModuloDescargas.Controllers
{
    public class CaptchaController
    {
        private ServiceSat serviceSat;
        private BarraProgreso barraProgreso;

        public CaptchaController(BarraProgreso barraProgreso)
        {
            // The service is built around the same BarraProgreso the controller keeps, so both use
            // one progress bar.
            serviceSat = new ServiceSatWebScrapingImpl(barraProgreso);
            this.barraProgreso = barraProgreso;
        }

        public async Task IniciarNavegador()
        {
            await serviceSat.IniciarNavegador();
        }

        public async Task DetenerNavegador()
        {
            await serviceSat.DetenerNavegador();
        }

        public async Task<string> CargarCaptcha()
        {
            return await serviceSat.ObtenerCaptcha();
        }

        public async Task IniciarSesion(string rfc, string pass, string captcha)
        {
            // Checks run in RFC, password, captcha order, so with all three empty only the RFC
            // message is thrown and the service is never called.
            if (string.IsNullOrEmpty(rfc))
            {
                throw new ExcepcionEsperada("Ingrese el RFC para continuar");
            }

            if (string.IsNullOrEmpty(pass))
            {
                throw new ExcepcionEsperada("Ingrese la contraseña para continuar");
            }

            if (string.IsNullOrEmpty(captcha))
            {
                throw new ExcepcionEsperada("Ingrese el captcha para continuar");
            }

            await serviceSat.IniciarSesion(rfc, pass, captcha);
        }

        /// <summary>
        /// Replacing the service here redirects every later call, while the stored progress bar
        /// stays as it was.
        /// </summary>
        public ServiceSat ServiceSat { get => serviceSat; set => serviceSat = value; }
    }
}
