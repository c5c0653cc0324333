/*
 * Sends comprobantes for one Empresa to the server in batches through IComunicacionService.
 * Verificar checks UUIDs, Actualizar sends status changes, and Importar reads XML files, with a
 * sibling PDF when one exists, and uploads them. Each public method returns an empty list at once
 * for empty input. Otherwise it resets the progress bar, collects items up to the batch size from
 * settings, sends each full batch and then sends any remainder. The private Enviar helpers turn a
 * failed call into one error result per item, so a failed batch does not stop the loop.
 */
using ModuloDescargas.Models.DTOS;
using ModuloDescargas.Models.Objects;
using ModuloDescargas.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ConstrainedExecution;
using System.Threading;
using System.Threading.Tasks;

namespace ModuloDescargas.Services
{
    class ImportacionService
    {
        /// <summary>
        /// Set to a ComunicacionRestService in the constructor. It is typed as the interface
        /// because the endpoints used here are explicit interface implementations.
        /// </summary>
        private IComunicacionService service;
        private readonly Empresa empresa;
        private readonly int velocidadImportacion = Properties.Settings.Default.VelocidadDescarga;
        public ImportacionService(Empresa empresa)
        {

            service = new ComunicacionRestService();
            this.empresa = empresa;
        }

        /// <summary>
        /// With numVerificar at 50 and 120 UUIDs, batches of 50, 50 and 20 are sent in order and
        /// their results appended in that order. If the setting is 0 or negative, the count after
        /// an Add never equals it, so every UUID goes into the single final batch.
        /// </summary>
        public async Task<List<MdEstatusDto>> Verificar(List<string> uuids, BarraProgreso barraProgreso)
        {
            List<MdEstatusDto> respuesta = new List<MdEstatusDto>();
            if (!uuids.Any())
            {
                return respuesta;
            }
            await LogMD.AgregarMsg($"Iniciando verificacion de {uuids.Count} comprobante(s)", "", "");
            barraProgreso.Reiniciar();
            barraProgreso.Total = uuids.Count;

            List<String> pendientes = new List<string>();
            foreach (var folio in uuids)
            {
                pendientes.Add(folio);
                if (pendientes.Count == Properties.Settings.Default.numVerificar)
                {
                    // Called before the batch is sent, so with batches of 50 the bar shows 0, then
                    // 50, then 100 results received so far.
                    barraProgreso.actualizarEstado(respuesta.Count,"Verificando");
                    var resVerifica = await EnviarSolicitudVerificar(new MdVerificaDto(empresa.id, pendientes));
                    respuesta.AddRange(resVerifica.comprobantes);
                    // The same list is refilled for the next batch only after the awaited send has
                    // returned.
                    pendientes.Clear();
                }
            }
            if (pendientes.Count > 0)
            {
                barraProgreso.actualizarEstado(respuesta.Count, "Verificando");
                var resVerifica = await EnviarSolicitudVerificar(new MdVerificaDto(empresa.id, pendientes));
                respuesta.AddRange(resVerifica.comprobantes);
                pendientes.Clear();
            }

            barraProgreso.Reiniciar();
            return respuesta;
        }
        /// <summary>
        /// Maps each Comprobante to an MdCompUpdateDto using folioFiscal, vigente and
        /// fechaProcesoCancelacion, batched by numActualizar. Each batch's results go to resumen
        /// before they are appended, so the summary is updated as each batch returns, error results
        /// included.
        /// </summary>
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

            List<MdCompUpdateDto> pendientes = new List<MdCompUpdateDto>();
            foreach (var item in comprobantes)
            {
                MdCompUpdateDto nuevo = new MdCompUpdateDto(item.folioFiscal, item.vigente, item.fechaProcesoCancelacion);
                pendientes.Add(nuevo);
                if (pendientes.Count == Properties.Settings.Default.numActualizar)
                {
                    barraProgreso.actualizarEstado(procesados.Count,"Actualizando");
                    var res = await EnviarSolicitudActualizar(new MdActualizaDto(empresa.id, pendientes));
                    await resumen.procesarResultadosActualizacion(res.respuestas);
                    procesados.AddRange(res.respuestas);
                    pendientes.Clear();
                }
            }
            if (pendientes.Count > 0)
            {
                barraProgreso.actualizarEstado(procesados.Count, "Actualizando");
                var res = await EnviarSolicitudActualizar(new MdActualizaDto(empresa.id, pendientes));
                await resumen.procesarResultadosActualizacion(res.respuestas);
                procesados.AddRange(res.respuestas);
            }

            barraProgreso.Reiniciar();
            return procesados;
        }

        /// <summary>
        /// descargaImportacion is copied into descargaSat for every file. Each file is read whole
        /// into memory. A read error escapes this method, and the batches sent before it stay sent.
        /// </summary>
        public async Task<List<MdCompCargaResDto>> Importar(bool descargaImportacion, List<string> pathComprobantes, BarraProgreso barraProgreso, Resumen resumen, CancellationToken cancellationToken = default)
        {
            List<MdCompCargaDto> comprobantes = new List<MdCompCargaDto>();
            List<MdCompCargaResDto> procesados = new List<MdCompCargaResDto>();
            if (!pathComprobantes.Any())
            {
                return procesados;
            }
            await LogMD.AgregarMsg($"Iniciando importacion de {pathComprobantes.Count} comprobante(s)", "", "");
            barraProgreso.Reiniciar();
            barraProgreso.Total = pathComprobantes.Count;
            barraProgreso.actualizarEstado("Iniciando importación");
            foreach (var file in pathComprobantes)
            {
                // Cancellation is checked only before each file is read. Files already read remain
                // in the pending list, and the remainder block after the loop still sends them. An
                // upload in progress is not interrupted, because the token is not passed on.
                if (cancellationToken.IsCancellationRequested)
                {
                    // Marks the summary so it records that the run ended before every file was
                    // processed.
                    resumen.operacionDetenida = true;
                    barraProgreso.actualizarEstado("Deteniendo importación...");
                    break;
                }
                MdCompCargaDto nuevo = new MdCompCargaDto();
                FileInfo fileInfo = new FileInfo(file);
                // The name is stored without its extension, whatever its case.
                nuevo.nombreArchivo = Path.GetFileNameWithoutExtension(fileInfo.Name);
                nuevo.descargaSat = descargaImportacion;
                nuevo.xml = File.ReadAllBytes(file);
                // The PDF is looked up by changing the extension to ".pdf". For example,
                // C:\a\F1.xml and C:\a\F1.XML pair with C:\a\F1.pdf.
                if (File.Exists(Path.ChangeExtension(file, ".pdf")))
                {
                    nuevo.pdf = File.ReadAllBytes(Path.ChangeExtension(file, ".pdf"));
                }
                comprobantes.Add(nuevo);
                if (comprobantes.Count == Properties.Settings.Default.numImportar)
                {
                    barraProgreso.actualizarEstado(procesados.Count, "Importando");
                    var res = await EnviarSolicitudCarga(new MdCargaDto(empresa.id, comprobantes));
                    await resumen.procesarResultadosCarga(res.respuestas);
                    procesados.AddRange(res.respuestas);
                    comprobantes.Clear();
                }
            }
            if (comprobantes.Count > 0)
            {
                barraProgreso.actualizarEstado(procesados.Count, "Importando");
                var res = await EnviarSolicitudCarga(new MdCargaDto(empresa.id, comprobantes));
                await resumen.procesarResultadosCarga(res.respuestas);
                procesados.AddRange(res.respuestas);
            }
            barraProgreso.Reiniciar();
            return procesados;
        }

        /// <summary>
        /// Any exception from the upload, including ExcepcionComunicacion, becomes one error result
        /// per file, keyed by nombreArchivo and carrying the exception text. Importar therefore
        /// gets one result for each file in a failed batch.
        /// </summary>
        async Task<MdCargaResDto> EnviarSolicitudCarga(MdCargaDto info)
        {
            MdCargaResDto respuesta = new MdCargaResDto();

            try
            {
                respuesta = await service.CargarComprobantes(info);
            }
            catch (Exception e)
            {
                //Creo una lista con las respuestas que seran de error para todos
                respuesta = new MdCargaResDto();
                Console.WriteLine(e.Message);
                foreach (var item in info.nuevos)
                {
                    //Creo una respuesta de Error, con la info de la excepcion
                    MdCompCargaResDto nuevo = new MdCompCargaResDto(item.nombreArchivo, e.Message);
                    respuesta.respuestas.Add(nuevo);
                }
            }
            return respuesta;
        }

        async Task<MdActualizaResDto> EnviarSolicitudActualizar(MdActualizaDto info)
        {
            MdActualizaResDto respuesta = new MdActualizaResDto();

            try
            {
                respuesta = await service.ActualizarComprobantes(info);
                // A null reply or an empty respuestas list counts as a failure. If respuestas
                // itself is null, Any throws inside the try, so that case takes the same error
                // path.
                if (respuesta == null || !respuesta.respuestas.Any())
                {
                    throw new Exception("Ocurrió un problema al recibir la respuesta del servidor");
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                respuesta = new MdActualizaResDto();
                foreach (var item in info.comprobantes)
                {
                    //Creo una respuesta de Error, con la info de la excepcion
                    MdCompUpdateResDto nuevo = new MdCompUpdateResDto(item.uuid, e.Message);
                    respuesta.respuestas.Add(nuevo);
                }
            }
            return respuesta;
        }

        async Task<MdVerificaResDto> EnviarSolicitudVerificar(MdVerificaDto info)
        {
            MdVerificaResDto respuesta = new MdVerificaResDto();
            try
            {
                respuesta = await service.VerificarComprobantes(info);
                // Only a null reply is rejected here. An empty comprobantes list is returned
                // unchanged, so Verificar can receive fewer results than the UUIDs it sent.
                if (respuesta == null)
                {
                    throw new Exception("Ocurrió un problema al recibir la respuesta del servidor");
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                respuesta = new MdVerificaResDto();
                foreach (var item in info.uuids)
                {
                    //Creo una respuesta de Error, con la info de la excepcion
                    MdEstatusDto nuevo = new MdEstatusDto(item, false, false, false, e.Message);
                    respuesta.comprobantes.Add(nuevo);
                }
            }
            return respuesta;
        }
    }
}
