/*
 * Drives searching, checking, updating and importing of comprobantes found through a ServiceSat
 * browser session, reporting progress through one shared BarraProgreso. Each search fetches
 * results and, when VerificarAuto is set, runs Sincronizar, which asks the import service about
 * every folio fiscal and sets each item's nuevo, actualizar or sincronizado flag.
 * DescargarComprobantes then sends flagged items to Actualizar first and downloads and imports
 * vigente ones second, timing both into a Resumen. Results come back keyed by uuid and are matched
 * to items by folioFiscal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ModuloDescargas.Utils;
using ModuloDescargas.Services;
using ModuloDescargas.Properties;
using ModuloDescargas.Models.DTOS;
using ModuloDescargas.Models.Objects;
using System.Threading.Tasks;
using static ModuloDescargas.Utils.Enumeraciones;
using System.Diagnostics;
using System.Threading;

namespace ModuloDescargas.Controllers
{
    public class DescargaSatController
    {
        private ServiceSat serviceSat;
        private readonly Empresa empresa;
        private ImportacionService serviceImportacion;
        private BarraProgreso barraProgreso;

        /// <summary>
        /// The import service is built from the same Empresa, whose rfc also names the download
        /// folder and the Resumen.
        /// </summary>
        public DescargaSatController(ServiceSat serviceSat, Empresa empresa, BarraProgreso barraProgreso)
        {
            this.serviceSat = serviceSat;
            serviceImportacion = new ImportacionService(empresa);
            this.barraProgreso = barraProgreso;
            this.empresa = empresa;
        }

        /// <summary>
        /// Navigates first and then picks the search type, since the selection applies to the page
        /// just opened; the progress bar is cleared last.
        /// </summary>
        public async Task RecargarPagina(bool emitidosRecibidos, bool fechaFolio)
        {
            await serviceSat.NavegaraEmitidosRecibidos(emitidosRecibidos);
            await serviceSat.SeleccionarTipoBusqueda(fechaFolio);
            barraProgreso.Reiniciar();
        }

        public async Task IrEmitidosRecibidos(bool emitidosRecibidos)
        {
            await serviceSat.NavegaraEmitidosRecibidos(emitidosRecibidos);
        }

        public async Task SeleccionarOpcionBusqueda(bool fechaFolio)
        {
            await serviceSat.SeleccionarTipoBusqueda(fechaFolio);
        }

        /// <summary>
        /// A failed logout is only written to the console, so the browser is still stopped in
        /// finally; an exception from DetenerNavegador itself propagates to the caller.
        /// </summary>
        public async Task Salir()
        {
            try
            {
                await serviceSat.CerrarSesion();
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error al salir de las descargas: ." + ex);
            }
            finally
            {
                await serviceSat.DetenerNavegador();
            }
        }

        /// <summary>
        /// Updates run before imports, so items that fail to update keep actualizar set for a later
        /// try. With SoloNuevos on, only items that are both nuevo and vigente are imported;
        /// otherwise every vigente item is, including existing ones. The Stopwatch spans both
        /// phases.
        /// </summary>
        public async Task<Resumen> DescargarComprobantes(List<Comprobante> comprobantes, System.Threading.CancellationToken cancellationToken)
        {
            Resumen resumen = new Resumen(empresa.rfc);
            Stopwatch sw = Stopwatch.StartNew();

            await Actualizar(comprobantes.FindAll(x => x.actualizar), barraProgreso, resumen, cancellationToken);

            if (Settings.Default.SoloNuevos)
            {
                await Importar(comprobantes.FindAll(x => x.nuevo && x.vigente), resumen, cancellationToken);
            }
            else
            {
                await Importar(comprobantes.FindAll(x => x.vigente), resumen, cancellationToken);
            }

            sw.Stop();
            resumen.tiempo = sw;
            await resumen.AgregarTotalesResumen();

            return resumen;
        }

        /// <summary>
        /// Downloads the XML files into a per-company folder, imports the ones that arrived, and
        /// adds a failed result for each item that did not, so those items still get a result
        /// carrying their own msg.
        /// </summary>
        private async Task Importar(List<Comprobante> comprobantes, Resumen resumen, CancellationToken cancellationToken = default)
        {
            // An empty list logs a message and leaves the progress bar and the folder untouched.
            if (!comprobantes.Any())
            {
                await LogMD.AgregarMsg("No hay comprobantes para descargar e importar", "", "");
                return;
            }

            barraProgreso.Reiniciar();
            barraProgreso.Total = comprobantes.Count;

            // The folder is pathDescargas plus the company rfc; it is deleted at the end once
            // results are applied.
            String pathDescarga = Datos.CrearDirectorio(Datos.pathDescargas + Datos.separador + empresa.rfc);

            await LogMD.AgregarMsg($"Se descargarán {comprobantes.Count} xml en la carpeta {pathDescarga}", "", "");
            await serviceSat.DescargarComprobantes(comprobantes, pathDescarga, barraProgreso, cancellationToken);

            // When cancelled after the download, resumen is marked as stopped and the method
            // returns before importing, so the downloaded files and the folder stay in place.
            if (cancellationToken.IsCancellationRequested)
            {
                resumen.operacionDetenida = true;
                barraProgreso.actualizarEstado("Deteniendo importación...");
                return;
            }

            // Only items that the download marked descargado and gave a non-empty xmlPath are
            // imported; this path passes true as the first argument, where the bulk import passes
            // false.
            List<String> pathArchivos = comprobantes.FindAll(x => x.descargado.Equals(true) && !string.IsNullOrEmpty(x.xmlPath)).Select(x => x.xmlPath).ToList();

            List<MdCompCargaResDto> resImport = await serviceImportacion.Importar(true, pathArchivos, barraProgreso, resumen, cancellationToken);

            // Example: five items, four downloaded and one not; the import sees four paths and,
            // with four results back, this loop adds a fifth failed result with the item's msg and
            // counts it in resumen, so the bar total below is five.
            foreach (Comprobante comprobante in comprobantes.FindAll(x => x.descargado.Equals(false)))
            {
                MdCompCargaResDto resultado = new MdCompCargaResDto(comprobante.folioFiscal, false, comprobante.nuevo, comprobante.msg);
                resImport.Add(resultado);
                await resumen.procesarResultadoCarga(resultado);
            }

            await LogMD.AgregarMsg("Procesando respuestas de importación", "", "");
            int cuenta = 0;
            barraProgreso.Reiniciar();
            barraProgreso.Total = resImport.Count;

            // A completed result marks the item sincronizado and clears nuevo and conError; a
            // failed one keeps it nuevo with conError set and the service message.
            foreach (MdCompCargaResDto res in resImport)
            {
                try
                {
                    // Find returns null for an unknown uuid, and the resulting exception is caught
                    // below, logged with the result and skipped.
                    Comprobante comprobanteL = comprobantes.Find(x => x.folioFiscal.Equals(res.uuid));
                    comprobanteL.sincronizado = res.completado;
                    comprobanteL.nuevo = !res.completado;
                    comprobanteL.conError = !res.completado;
                    comprobanteL.msg = res.msg;

                    // cuenta++ reports the value before incrementing, so the first result shows 0
                    // and the last shows Total minus one.
                    barraProgreso.actualizarEstado(cuenta++, "Procesando respuestas de importación");

                    if (res.completado)
                    {
                        Datos.EliminarArchivo(comprobanteL.xmlPath);
                    }
                }
                catch (Exception)
                {
                    await LogMD.AgregarMsg("[Importar] Problema al procesar respuesta importacion :" + res?.ToString(), "", "");
                    continue;
                }

            }
            await LogMD.AgregarMsg("Termina procesado de respuestas importación", "", "");

            Datos.EliminarCarpeta(pathDescarga);
        }

        /// <summary>
        /// Sends items flagged actualizar to the import service and applies each uuid-keyed result:
        /// success sets sincronizado and clears actualizar, failure keeps actualizar and sets
        /// conError and msg.
        /// </summary>
        private async Task Actualizar(List<Comprobante> comprobantes, BarraProgreso barraProgreso, Resumen resumen, CancellationToken cancellationToken = default)
        {
            if (!comprobantes.Any())
            {
                await LogMD.AgregarMsg("No hay comprobantes para actualizar", "", "");
                return;
            }
            List<MdCompUpdateResDto> resUpdate = await serviceImportacion.Actualizar(comprobantes, barraProgreso, resumen);

            await LogMD.AgregarMsg("Inicia procesado de respuestas Actualización", "", "");
            barraProgreso.Reiniciar();
            barraProgreso.Total = resUpdate.Count;

            int cuenta = 0;
            foreach (MdCompUpdateResDto res in resUpdate)
            {
                try
                {
                    Comprobante comprobanteL = comprobantes.Find(x => x.folioFiscal.Equals(res.uuid));

                    comprobanteL.sincronizado = res.completado;
                    comprobanteL.actualizar = !res.completado;
                    comprobanteL.conError = !res.completado;
                    comprobanteL.msg = res.msg;
                    barraProgreso.actualizarEstado(cuenta++, "Procesando respuesta de actualización");
                }
                catch (Exception)
                {
                    await LogMD.AgregarMsg("[Actualizar] Problema al procesar respuesta actualizacion :" + res?.ToString(), "", "");
                    continue;
                }
            }
            await LogMD.AgregarMsg("Termina procesado de respuestas Actualización", "", "");
        }

        /// <summary>
        /// Asks the import service which folio fiscal values it already holds and classifies each
        /// item: unverified ones get msg Sin verificar, unknown ones become nuevo, known ones whose
        /// vigente differs from the stored estado get actualizar, and the rest become sincronizado.
        /// </summary>
        private async Task Sincronizar(List<Comprobante> comprobantes, BarraProgreso barraProgreso)
        {
            if (!comprobantes.Any())
            {
                return;
            }
            List<String> uuids = comprobantes.Select(x => x.folioFiscal).ToList();

            List<MdEstatusDto> resVerificacion = await serviceImportacion.Verificar(uuids, barraProgreso);
            String msg = "Verificados {0} comprobante(s), Nuevo(s): {1}, Existente(s): {2}";
            // Both counts come from existe alone, so an unverified result with existe false is
            // logged as new.
            int cuentaNo = resVerificacion.FindAll(res => res.existe.Equals(false)).Count();
            int cuentaEx = resVerificacion.FindAll(res => res.existe.Equals(true)).Count();
            await LogMD.AgregarMsg(string.Format(msg, resVerificacion.Count(), cuentaNo, cuentaEx), "", "");

            await LogMD.AgregarMsg("Inicia procesado de respuestas Sincronización", "", "");
            int cuenta = 0;
            barraProgreso.Reiniciar();
            barraProgreso.Total = resVerificacion.Count;

            foreach (MdEstatusDto res in resVerificacion)
            {
                try
                {
                    Comprobante comprobanteL = comprobantes.Find(x => x.folioFiscal.Equals(res.uuid));
                    barraProgreso.actualizarEstado(cuenta++, "Sincronizando");

                    comprobanteL.verificado = res.verificado;
                    // continue skips the remaining flag updates, so an unverified item keeps
                    // whatever nuevo and actualizar it had before.
                    if (!comprobanteL.verificado)
                    {
                        comprobanteL.msg = "Sin verificar";
                        continue;
                    }

                    comprobanteL.nuevo = !res.existe;
                    if (comprobanteL.nuevo)
                    {
                        continue;
                    }

                    // actualizar
                    if (!comprobanteL.vigente.Equals(res.estado))
                    {
                        // Example: an item shown vigente true while the stored estado is false
                        // gets actualizar true and is not marked sincronizado.
                        comprobanteL.actualizar = true;
                        continue;
                    }
                    comprobanteL.sincronizado = true;
                }
                catch (Exception)
                {
                    await LogMD.AgregarMsg("[Sincronizar] Problema al procesar respuesta de sincronizacion :" + res?.ToString(), "", "");
                    continue;
                }
            }
            await LogMD.AgregarMsg("Termina procesado de respuestas Sincronización", "", "");
        }

        /// <summary>
        /// All four searches follow the same order: reset the bar, query, reset again, then
        /// synchronize only when VerificarAuto is on; otherwise no flags are set here.
        /// </summary>
        public async Task<ResultadoBusqueda> BuscarComprobantesEmitidos(FiltroEmitidos parametros)
        {
            barraProgreso.Reiniciar();
            barraProgreso.actualizarEstado("Consultando datos");
            ResultadoBusqueda resultadoBusqueda = await serviceSat.ObtenerComprobantesEmitidosxFecha(parametros);

            barraProgreso.Reiniciar();
            barraProgreso.actualizarEstado("Datos obtenidos");
            if (Settings.Default.VerificarAuto)
            {
                await Sincronizar(resultadoBusqueda.comprobantes, barraProgreso);
            }

            return resultadoBusqueda;
        }

        public async Task<ResultadoBusqueda> BuscarComprobantesEmitidos(String folio)
        {
            barraProgreso.Reiniciar();
            barraProgreso.actualizarEstado("Consultando datos");
            ResultadoBusqueda resultadoBusqueda = await serviceSat.ObtenerComprobantesEmitidosxFolio(folio);
            barraProgreso.Reiniciar();
            barraProgreso.actualizarEstado("Datos obtenidos");

            if (Settings.Default.VerificarAuto)
            {
                await Sincronizar(resultadoBusqueda.comprobantes, barraProgreso);
            }

            return resultadoBusqueda;
        }

        public async Task<ResultadoBusqueda> BuscarComprobantesRecibidos(FiltroRecibidos parametros)
        {
            barraProgreso.Reiniciar();
            barraProgreso.actualizarEstado("Consultando datos");
            ResultadoBusqueda resultadoBusqueda = await serviceSat.ObtenerComprobantesRecibidosxFecha(parametros);
            barraProgreso.Reiniciar();
            barraProgreso.actualizarEstado("Datos obtenidos");
            if (Settings.Default.VerificarAuto)
            {
                await Sincronizar(resultadoBusqueda.comprobantes, barraProgreso);
            }

            return resultadoBusqueda;
        }

        public async Task<ResultadoBusqueda> BuscarComprobantesRecibidos(String folio)
        {
            barraProgreso.Reiniciar();
            barraProgreso.actualizarEstado("Consultando datos");
            ResultadoBusqueda resultadoBusqueda = await serviceSat.ObtenerComprobantesRecibidosxFolio(folio);
            barraProgreso.Reiniciar();
            barraProgreso.actualizarEstado("Datos obtenidos");
            if (Settings.Default.VerificarAuto)
            {
                await Sincronizar(resultadoBusqueda.comprobantes, barraProgreso);
            }

            return resultadoBusqueda;
        }

        public async Task<List<String>> CargarAnios()
        {
            return await serviceSat.ObtenerAnios();
        }

        public async Task<List<String>> CargarMeses()
        {
            return await serviceSat.ObtenerMeses();
        }

        /// <summary>
        /// Parses mes and anio before the call, so non-numeric text throws FormatException and null
        /// throws ArgumentNullException; the service takes mes first.
        /// </summary>
        public async Task<List<String>> CargarDias(String mes, String anio)
        {
            return await serviceSat.ObtenerDias(Int32.Parse(mes), Int32.Parse(anio));
        }

        public async Task<List<ItemOpcion>> CargarEstadosComp()
        {
            return await serviceSat.ObtenerEstadosComp();
        }

        public async Task<List<ItemOpcion>> CargarEstatusComp()
        {
            return await serviceSat.ObtenerEstatusComp();
        }

        public async Task<List<ItemOpcion>> CargarComplementos()
        {
            return await serviceSat.ObtenerComplementos();
        }

        /// <summary>
        /// Resets every item to nuevo with all other flags cleared, then re-runs Sincronizar; an
        /// item whose result is unverified stays nuevo with msg Sin verificar, and one with no
        /// matching result keeps the reset state.
        /// </summary>
        public async Task VerificarEstados(List<Comprobante> comprobantes)
        {
            await LogMD.AgregarMsg("Inicia verificacion de comprobantes manual", "", "");

            foreach (Comprobante comprobante in comprobantes)
            {
                comprobante.nuevo = true;
                comprobante.actualizar = false;
                comprobante.sincronizado = false;
                comprobante.conError = false;
                comprobante.verificado = false;
                comprobante.msg = "";
            }

            await Sincronizar(comprobantes, barraProgreso);
        }

        /// <summary>
        /// Returns 17 headers in display order; true labels the counterpart column RFC Receptor,
        /// false labels it RFC Emisor.
        /// </summary>
        public List<String> ObtenerColumnas(bool emitidosRecibidos)
        {
            String desc = emitidosRecibidos ? "Receptor" : "Emisor";
            return new List<string> { "Sincronizar", "Folio Fiscal", "RFC " + desc, "Nombre o Razón Social",
                                    "Fecha de Emisión", "Fecha de Certificación", "PAC que Certificó", "Total", "Efecto del Comprobante",
                                    "Estatus de cancelación", "Estado del Comprobante", "Estatus de Proceso de Cancelación",
                                    "Fecha de Solicitud de la Cancelación", "Fecha de Cancelación", "RFC a cuenta de terceros",
                                    "Motivo", "Folio de Sustitución"};
        }
    }
}
