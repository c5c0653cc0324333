/*
 * Runs a bulk import of XML files from a chosen folder for one company. ObtenerPathArchivos lists
 * the files off the calling thread, and ImportarArchivosAsync passes them to ImportacionService
 * with the shared progress bar, then times the run and totals it into a Resumen.
 */
using ModuloDescargas.Models.Objects;
using ModuloDescargas.Services;
using ModuloDescargas.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ModuloDescargas.Controllers
{
    class ImportacionMasivaController
    {

        private ImportacionService importacionService;
        private BarraProgreso barraProgreso;
        Empresa empresa;

        public ImportacionMasivaController(Empresa empresa, BarraProgreso barraProgreso)
        {
            importacionService = new ImportacionService(empresa);
            this.barraProgreso = barraProgreso;
            this.empresa = empresa;
        }

        /// <summary>
        /// Searches subfolders too and keeps names ending in .xml in any letter case; errors such
        /// as a missing folder or denied access propagate to the caller.
        /// </summary>
        public async Task<List<String>> ObtenerPathArchivos(String path)
        {
            try
            {
                return await Task.Run(() =>
                {
                    // busqueda de archivos en carpeta seleccionada
                    return Directory.EnumerateFiles(path, "*.*", SearchOption.AllDirectories).Where(s => s.EndsWith(".xml", StringComparison.OrdinalIgnoreCase)).ToList();
                });
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The Resumen is keyed by the company name and the import results are not kept; timing
        /// starts at StartNew, so it includes the first log call, and the later Start leaves the
        /// running Stopwatch unchanged.
        /// </summary>
        public async Task<Resumen> ImportarArchivosAsync(List<String> pathArchivos, String pathCarpeta, CancellationToken cancellationToken)
        {
            Resumen resumen = new Resumen(empresa.nombre);
            System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();

            await LogMD.AgregarMsg("Inicia la importación masiva", "", "");
            sw.Start();
            await importacionService.Importar(false, pathArchivos, barraProgreso, resumen, cancellationToken);
            sw.Stop();

            await LogMD.AgregarMsg("Termina la importación masiva", "", "");
            resumen.tiempo = sw;
            await resumen.AgregarTotalesResumen();
            return resumen;
        }

    }
}
