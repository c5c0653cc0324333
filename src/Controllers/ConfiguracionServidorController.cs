/*
 * Prepares the server connection settings: VerificarConfiguracion creates the ini file if it is
 * missing and then reads it, and VerificarServidor checks the server, writing the ini and saving
 * settings only after a check passes.
 */
using System;
using System.Threading.Tasks;
using ModuloDescargas.Services;
using ModuloDescargas.Utils;
using ModuloDescargas.Properties;

namespace ModuloDescargas.Controllers
{
    class ConfiguracionServidorController
    {
        IComunicacionService service;
        public ConfiguracionServidorController()
        {

        }

        public void VerificarConfiguracion()
        {
            if (!ConfigServerIni.existeIni())
            {
                ConfigServerIni.crearIni();
            }

            ConfigServerIni.leerIni();
        }

        public async Task VerificarServidor(bool reintentar = true)
        {
            service = new ComunicacionRestService();
            try
            {
                await service.ValidarServidor();
                ConfigServerIni.crearIni();
                Settings.Default.Save();
            }
            catch (Exception)
            {
                if (reintentar)
                {
                    Console.WriteLine("Reintentando...");
                    // On failure the protocol is flipped for one retry with reintentar false, so a
                    // second failure rethrows and leaves the flipped value in memory, unsaved.
                    Settings.Default.Https = !Settings.Default.Https;
                    await VerificarServidor(false);
                }
                else
                {
                    throw;
                }
            }
        }
    }
}
