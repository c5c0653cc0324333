using ModuloDescargas.Models.Objects;
using ModuloDescargas.Models.Objects.DTOS;
using ModuloDescargas.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ModuloDescargas.Models.Services
{
    /// <summary>
    /// Servicio encargado de enviar comprobantes al servidor y consultar su estatus,
    /// agrupando las solicitudes en lotes.
    /// </summary>
    internal class ImportacionService
    {
        /// <summary>
        /// Field referenced only through the IComunicacionService interface, so the explicit
        /// interface members of ComunicacionRestService are what EnviarSolicitud* call.
        /// </summary>
        private IComunicacionService service;
        private readonly Empresa empresa;
        private readonly int velocidadImportacion;

        /// <summary>
        /// Inicializa el proceso de importación vinculándolo a una empresa específica.
        /// </summary>
        /// <param name="empresa">Empresa a la que pertenecen los comprobantes.</param>
        public ImportacionService(Empresa empresa)
        {
            this.service = new ComunicacionRestService();
            this.empresa =  empresa;
            // Read once here; nothing else in this class reads velocidadImportacion, so batch
            // sizes come from numVerificar, numActualizar and numImportar instead.
            velocidadImportacion = Properties.Settings.Default.VelocidadDescarga;
        }

        /// <summary>
        /// Consulta en lotes al servidor el estatus de los comprobantes indicados.
        /// </summary>
        /// <param name="uuids">Listado de folios fiscales a verificar.</param>
        /// <param name="barraProgreso">Barra para mostrar el avance.</param>
        /// <returns>Estatus de cada comprobante consultado.</returns>
        public async Task<List<MdEstatusDto>> Verificar( List<string> uuids, BarraProgreso barraProgreso)
        {
            List<MdEstatusDto> respuesta = new List<MdEstatusDto>();
            // Empty input returns an empty list before logging or touching the progress bar, so
            // the bar keeps whatever state it had.
            if (!uuids.Any())
            {
                return respuesta;
            }
            await LogMD.AgregarMsg($"Iniciando verificacion de {uuids.Count} comprobante(s)", "", "");
            barraProgreso.Reiniciar();
            barraProgreso.Total = uuids.Count;
            //Ejecutar en lote
            List<string> pendientes = new List<string>();
            // Uuids are grouped into batches of numVerificar; e.g. 25 uuids with numVerificar = 10
            // send three requests of 10, 10 and 5.
            foreach (string uuid in uuids)
            {
                pendientes.Add(uuid);
                // Equality, not >=, is the trigger: a setting of zero or less never matches, so
                // every uuid ends up in the single request after the loop.
                if (pendientes.Count == Properties.Settings.Default.numVerificar)
                {
                    // The bar shows how many statuses have come back so far, which counts
                    // completed batches rather than the uuid being added.
                    barraProgreso.actualizarEstado(respuesta.Count, "Verificando");
                    //Enviar en lote
                    MdVerificaResDto respLote = await EnviarSolicitudVerificar(new MdVerificaDto(this.empresa.id, pendientes));
                    // A failed batch still adds one entry per uuid carrying the error text, so the
                    // result count matches the input count.
                    respuesta.AddRange(respLote.comprobantes);
                    pendientes.Clear();
                }
            }
            // Sends the remainder that did not fill a whole batch; skipped when the count divides
            // evenly.
            if (pendientes.Count > 0)
            {
                barraProgreso.actualizarEstado(respuesta.Count, "Verificando");
                MdVerificaResDto respLote = await EnviarSolicitudVerificar(new MdVerificaDto(this.empresa.id, pendientes));
                respuesta.AddRange(respLote.comprobantes);
                pendientes.Clear();
            }
            // Reset at the end so the next operation starts from zero.
            barraProgreso.Reiniciar();
            return respuesta;
        }

        /// <summary>
        /// Envía en lotes al servidor la vigencia y fecha de cancelación de los comprobantes locales.
        /// </summary>
        /// <param name="comprobantes">Comprobantes a actualizar.</param>
        /// <param name="barraProgreso">Barra para mostrar el avance.</param>
        /// <param name="resumen">Resumen donde se registran los resultados.</param>
        /// <returns>Respuestas del servidor para cada comprobante.</returns>
        public async Task<List<MdCompUpdateResDto>> Actualizar(List<Comprobante> comprobantes, BarraProgreso barraProgreso, Resumen resumen)
        {
            List<MdCompUpdateResDto> procesados = new List<MdCompUpdateResDto>();
            if (!comprobantes.Any())
            {
                return procesados;
            }
            await LogMD.AgregarMsg($"Iniciando actualizacion de {comprobantes.Count} comprobante(s)", "", "");
            barraProgreso.Reiniciar();
            barraProgreso.Total = comprobantes.Count;
            //Ejecutar en lote
            List<MdCompUpdateDto> pendientes = new List<MdCompUpdateDto>();
            // Only uuid, validity and cancellation date are sent; other fields of Comprobante are
            // not part of the update.
            foreach (Comprobante comprobante in comprobantes)
            {
                MdCompUpdateDto comp = new MdCompUpdateDto(comprobante.folioFiscal, comprobante.vigente, comprobante.fechaProcesoCancelacion);
                pendientes.Add(comp);
                // As in Verificar, a numActualizar of zero or less means one request after the
                // loop with every item.
                if (pendientes.Count == Properties.Settings.Default.numActualizar)
                {
                    barraProgreso.actualizarEstado(procesados.Count, "Actualizando");
                    //Enviar en lote
                    MdActualizaResDto resLote = await EnviarSolicitudActualizar(new MdActualizaDto(empresa.id, pendientes));
                    // Results go to the summary batch by batch, so failures are reported while
                    // later batches are still pending.
                    await resumen.procesarResultadosActualizacion(resLote.respuestas);
                    procesados.AddRange(resLote.respuestas);
                    // Cleared only after the awaited request, because the DTO holds this same
                    // list.
                    pendientes.Clear();
                }
            }
            if (pendientes.Count > 0)
            {
                barraProgreso.actualizarEstado(procesados.Count, "Actualizando");
                //Enviar en lote
                MdActualizaResDto resLote = await EnviarSolicitudActualizar(new MdActualizaDto(empresa.id, pendientes));
                // Remainder batch; here the list is not cleared afterwards since it is not used
                // again.
                await resumen.procesarResultadosActualizacion(resLote.respuestas);
                procesados.AddRange(resLote.respuestas);
            }
            barraProgreso.Reiniciar();
            return procesados;
        }

        /// <summary>
        /// Carga en lotes al servidor los archivos XML indicados, junto con su PDF si existe.
        /// </summary>
        /// <param name="descargaImportacion">Indica si los comprobantes provienen de una descarga del SAT.</param>
        /// <param name="pathComprobantes">Rutas de los archivos XML a importar.</param>
        /// <param name="barraProgreso">Barra para mostrar el avance.</param>
        /// <param name="resumen">Resumen donde se registran los resultados.</param>
        /// <param name="cancellationToken">Permite detener la importación.</param>
        /// <returns>Respuestas del servidor para cada comprobante.</returns>
        public async Task<List<MdCompCargaResDto>> Importar(bool descargaImportacion, List<string> pathComprobantes, BarraProgreso barraProgreso, Resumen resumen, CancellationToken cancellationToken = default)
        {
            List<MdCompCargaDto> comprobantes = new List<MdCompCargaDto>();
            List<MdCompCargaResDto> procesados = new List<MdCompCargaResDto>();
            // An empty path list returns before logging, so operacionDetenida is never set on that
            // path.
            if(!pathComprobantes.Any())
            {
                return procesados;
            }
            await LogMD.AgregarMsg($"Iniciando importacion de {pathComprobantes.Count} comprobante(s)", "", "");
            barraProgreso.Reiniciar();
            barraProgreso.Total = pathComprobantes.Count;
            barraProgreso.actualizarEstado("Iniciando importación");
            //Ejecutar en lote
            foreach (string path in pathComprobantes)
            {
                // Cancellation is checked once per file before reading it; batches already sent
                // are kept and the partial batch collected so far is still sent after the loop.
                if (cancellationToken.IsCancellationRequested)
                {
                    // Marks the summary so the caller can tell a stopped run from a finished one.
                    resumen.operacionDetenida = true;
                    barraProgreso.actualizarEstado("Deteniendo importación...");
                    break;
                }
                MdCompCargaDto comprobante = new MdCompCargaDto();
                FileInfo f = new FileInfo(path);
                // The name is stored without its extension, whatever its case.
                comprobante.nombreArchivo = Path.GetFileNameWithoutExtension(f.Name);
                comprobante.descargaSat = descargaImportacion;
                // Files are read synchronously on the calling thread; a missing or locked file
                // throws here and ends the whole import, unlike server errors, which are turned
                // into per-item results.
                comprobante.xml = File.ReadAllBytes(path);
                // The PDF is found by changing the extension to ".pdf", so the PDF must sit
                // beside the XML with the same name; with no match the pdf field stays unset.
                if (File.Exists(Path.ChangeExtension(path, ".pdf")))
                {
                    comprobante.pdf = File.ReadAllBytes(Path.ChangeExtension(path, ".pdf"));
                }
                comprobantes.Add(comprobante);

                // Whole file contents are held in memory until the batch is sent, so numImportar
                // bounds the memory used per request.
                if (comprobantes.Count == Properties.Settings.Default.numImportar)
                {
                    barraProgreso.actualizarEstado(procesados.Count, "Importando");
                    //Enviar en lote
                    MdCargaResDto res = await EnviarSolicitudCarga(new MdCargaDto(this.empresa.id, comprobantes));
                    await resumen.procesarResultadosCarga(res.respuestas);
                    procesados.AddRange(res.respuestas);
                    comprobantes.Clear();
                }
            }
            if (comprobantes.Count > 0)
            {
                barraProgreso.actualizarEstado(procesados.Count, "Importando");
                //Enviar en lote
                MdCargaResDto res = await EnviarSolicitudCarga(new MdCargaDto(this.empresa.id, comprobantes));
                await resumen.procesarResultadosCarga(res.respuestas);
                procesados.AddRange(res.respuestas);
            }
            barraProgreso.Reiniciar();
            return procesados;
        }

        #region privados

        /// <summary>
        /// Never throws for a service error: each file in the batch gets a result with the
        /// exception message, so the summary can list failures one by one.
        /// </summary>
        private async Task<MdCargaResDto> EnviarSolicitudCarga(MdCargaDto info)
        {
            MdCargaResDto res = new MdCargaResDto();
            try
            {
                res = await this.service.CargarComprobantes(info);
            }
            catch (Exception excepcion)
            {
                // Replaces any partial result so only the synthesized per-file errors are
                // returned.
                res = new MdCargaResDto();
                Console.WriteLine(excepcion.Message);
                foreach (MdCompCargaDto nuevo in info.nuevos)
                {
                    MdCompCargaResDto comprobante = new MdCompCargaResDto(nuevo.nombreArchivo, excepcion.Message);
                    res.respuestas.Add(comprobante);
                }
            }
            return res;
        }

        private async Task<MdActualizaResDto> EnviarSolicitudActualizar(MdActualizaDto info)
        {
            MdActualizaResDto procesados = new MdActualizaResDto();
            try
            {
                procesados = await this.service.ActualizarComprobantes(info);
                // An empty answer is treated as a failure so that every item still gets a result;
                // without this a batch could silently produce no entries.
                if (procesados == null || !procesados.respuestas.Any())
                {
                    throw new Exception("Ocurrió un problema al recibir la respuesta del servidor");
                }
            }
            catch (Exception excepcion)
            {
                Console.WriteLine(excepcion.Message);
                procesados = new MdActualizaResDto();
                foreach (MdCompUpdateDto actualizar in info.comprobantes)
                {
                    MdCompUpdateResDto comprobante = new MdCompUpdateResDto(actualizar.uuid, excepcion.Message);
                    procesados.respuestas.Add(comprobante);
                }
            }
            return procesados;
        }

        /// <summary>
        /// A null deserialized body is treated as a failure, so every uuid still gets a status.
        /// </summary>
        private async Task<MdVerificaResDto> EnviarSolicitudVerificar(MdVerificaDto info)
        {
            MdVerificaResDto procesados = new MdVerificaResDto();
            try
            {
                procesados = await this.service.VerificarComprobantes(info);
                if (procesados == null)
                {
                    throw new Exception("Ocurrió un problema al recibir la respuesta del servidor");
                }
            }
            catch (Exception excepcion)
            {
                Console.WriteLine(excepcion.Message);
                procesados = new MdVerificaResDto();
                foreach (string uuid in info.uuids)
                {
                    // The three false flags mark a failed lookup; the message carries the reason.
                    MdEstatusDto comprobante = new MdEstatusDto(uuid, false, false, false, excepcion.Message);
                    procesados.comprobantes.Add(comprobante);
                }
            }
            return procesados;
        }
        #endregion
    }
}
