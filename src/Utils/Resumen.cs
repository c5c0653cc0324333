/*
 * Accumulates counts for an import or update run and writes a plain-text summary file in the
 * summaries folder, one line per processed receipt followed by the totals. A caller creates one
 * per company and feeds results through the procesar methods as they arrive. It assigns tiempo,
 * and operacionDetenida if the run was stopped, then calls AgregarTotalesResumen;
 * verBitacoraImportacion opens the finished file. Every line is appended by reopening the file, so
 * nothing is held open between calls.
 */
using ModuloDescargas.Models.DTOS;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ModuloDescargas.Utils
{
    public class Resumen
    {
        /// <summary>
        /// The constructor does not set this, so it stays null until the caller assigns it, and
        /// ObtenerMsgResumenCompleto reads Elapsed from it.
        /// </summary>
        public Stopwatch tiempo { get; set; }

        public bool operacionDetenida { get; set; }

        public int procesados { get; set; }
        public int correctos { get; set; }
        public int conError { get; set; }

        public int nuevos { get; set; }
        public int yaExistian { get; set; }
        public int actualizacion { get; set; }

        public string pathResumen { get; set; }

        /// <summary>
        /// Starts false, so lines carry no timestamp unless the caller turns this on.
        /// </summary>
        public bool huellaTiempo { get; set; }

        public Resumen(string nombreEmpresa)
        {
            this.huellaTiempo = false;

            // Date and time parts are not zero-padded, so 1:23:00 and 12:03:00 both yield "1230"
            // and can share a name within a day.
            string pathFile = "Resumen de importación " + nombreEmpresa + " " + DateTime.Now.Day + "-" + DateTime.Now.Month + "-" + DateTime.Now.Year + " " + DateTime.Now.Hour + DateTime.Now.Minute + DateTime.Now.Second + ".txt";
            this.pathResumen = Datos.pathResumenes + Datos.separador + pathFile;

            this.procesados = 0;

            this.correctos = 0;
            this.nuevos = 0;
            this.conError = 0;

            this.yaExistian = 0;
            this.actualizacion = 0;
        }


        /// <summary>
        /// Counting keeps correctos + conError = procesados and correctos = nuevos + yaExistian.
        /// For example, (completado, nuevo) pairs (t,t), (t,f), (f,t) add 3 processed, 2 correct, 1
        /// new, 1 existing and 1 error; a failed new item is not counted as new.
        /// </summary>
        public async Task procesarResultadosCarga(List<MdCompCargaResDto> datos)
        {


            this.procesados += datos.Count;
            this.correctos += datos.FindAll(x => x.completado == true).ToList().Count;


            this.nuevos += datos.FindAll(x => x.nuevo.Equals(true) && x.completado == true).ToList().Count;

            this.conError += datos.FindAll(x => x.completado.Equals(false)).ToList().Count;

            this.yaExistian += datos.FindAll(x => x.completado == true && x.nuevo == false).ToList().Count;



            // One line per item is written in list order, and each append finishes before the next
            // starts.
            foreach (var comp in datos)
            {

                if (comp.completado == true)
                {
                    await this.AgregarMsg("Comprobante " + comp.uuid + " " + comp.msg);
                }
                else
                {
                    await this.AgregarMsg("No se importo: " + comp.uuid + " " + comp.msg);
                }

            }


        }


        /// <summary>
        /// Applies the same counting rules as the batch version to a single result.
        /// </summary>
        public async Task procesarResultadoCarga(MdCompCargaResDto dato)
        {


            this.procesados++;

            if (dato.completado) { this.correctos++; }
            else { this.conError++; }

            if (dato.nuevo && dato.completado) { this.nuevos++; }

            if (dato.completado) { if (dato.nuevo.Equals(false)) { this.yaExistian++; } }

            if (dato.completado)
            {
                await this.AgregarMsg("Comprobante " + dato.uuid + " " + dato.msg);
            }
            else
            {
                await this.AgregarMsg("No se importo: " + dato.uuid + " " + dato.msg);
            }


        }


        /// <summary>
        /// Successful updates count toward actualizacion instead of nuevos or yaExistian, so each
        /// one adds to both correctos and actualizacion.
        /// </summary>
        public async Task procesarResultadosActualizacion(List<MdCompUpdateResDto> datos)
        {


            int correctosA = datos.FindAll(x => x.completado == true).ToList().Count;

            this.procesados += datos.Count;
            this.correctos += correctosA;

            this.conError += datos.FindAll(x => x.completado.Equals(false)).ToList().Count;
            this.actualizacion += correctosA;

            foreach (var comp in datos)
            {
                await this.AgregarMsg(comp.msg + " " + comp.uuid);
            }


        }




        /// <summary>
        /// The file exists only once at least one line has been written. Process.Start on a file
        /// path opens it with its associated program.
        /// </summary>
        public void verBitacoraImportacion()
        {
            if (File.Exists(this.pathResumen))
            {
                Process.Start(this.pathResumen);
            }

        }

        /// <summary>
        /// The status and file-count lines always appear, and the other lines only when their count
        /// is above zero. For example, a stopped run with 5 processed, 3 new and 2 errors gives the
        /// header lines, "Se detectaron 5 archivos", "Comprobantes nuevos: 3" and "No se procesaron
        /// correctamente: 2".
        /// </summary>
        public string ObtenerMsgResumenCompleto() {
            string msg = "";
            string operacionDetenidaMsg = "Importación {0} \nTiempo transcurrido: {1}\n";
            string procesadosMsg = "Se detectaron {0} archivos\n";
            string nuevosMsg = "Comprobantes nuevos: {0}\n";
            string ya_existianMsg = "Comprobantes importados previamente: {0}\n";
            string actualizados = "Comprobantes actualizados: {0}\n";
            string conErrorMsg = "No se procesaron correctamente: {0}\n";



            operacionDetenidaMsg = string.Format(operacionDetenidaMsg, ((this.operacionDetenida) ? "detenida." : "finalizada."), Utils.calcularTiempoTranscurrido(this.tiempo));
            procesadosMsg = string.Format(procesadosMsg, this.procesados);
            nuevosMsg = string.Format(nuevosMsg, this.nuevos);

            actualizados = string.Format(actualizados, this.actualizacion);
            ya_existianMsg = string.Format(ya_existianMsg, this.yaExistian);

            conErrorMsg = string.Format(conErrorMsg, this.conError);



            msg += operacionDetenidaMsg;
            msg += procesadosMsg;

            if (this.nuevos > 0) { msg += nuevosMsg; }
            if (this.actualizacion > 0) { msg += actualizados; }
            if (this.yaExistian > 0) { msg += ya_existianMsg; }
            if (this.conError > 0) { msg += conErrorMsg; }


            return msg;
        }

        public async Task AgregarTotalesResumen()
        {
            // The summary already ends in "\n", and AgregarMsg appends another line break, so the
            // file ends with a blank line.
            await AgregarMsg(ObtenerMsgResumenCompleto());
        }



        private async Task AgregarMsg(string msg)
        {
            await Task.Run(() => {
                string text = "";

                text += ((this.huellaTiempo) ? DateTime.Now.ToString() + " " : "") + msg + Environment.NewLine;


                // Append mode creates the file on the first write and adds to it afterwards.
                StreamWriter streamWriter = new StreamWriter(this.pathResumen, true);
                streamWriter.Write(text);
                streamWriter.Close();


            });
        }

    }
}
