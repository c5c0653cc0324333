/*
 * Turns counts and messages into InfoProgreso reports for a window's IProgress. Counted reports
 * are measured against Total, which Reiniciar sets back to zero while sending a blank report.
 */
using ModuloDescargas.Models.Objects;
using System;

namespace ModuloDescargas.Utils
{
    /// <summary>
    /// Reports the progress of a long operation to the window through an IProgress.
    /// </summary>
    public class BarraProgreso
    {
        private readonly IProgress<InfoProgreso> progreso;

        public int Total { get; set; }

        public BarraProgreso(IProgress<InfoProgreso> progreso)
        {
            this.progreso = progreso;
        }

        public void Reiniciar()
        {
            Total = 0;
            progreso.Report(new InfoProgreso { total = 0, cuentaActual = 0, porcentaje = 0, msg = "" });
        }

        public void actualizarEstado(string msg)
        {
            // soloMsg tells the receiver to change only the text and leave the bar alone.
            progreso.Report(new InfoProgreso { msg = msg, soloMsg = true });
        }

        public void actualizarEstado(int cuenta, string msg)
        {
            // Integer percent: cuenta 10 of Total 40 gives 25, and a Total of 0 gives 0 instead of
            // dividing by zero.
            int porcentaje = Total > 0 ? cuenta * 100 / Total : 0;
            progreso.Report(new InfoProgreso { total = Total, cuentaActual = cuenta, porcentaje = porcentaje, msg = msg });
        }
    }
}
