/*
 * Formatting helpers for a stopwatch's elapsed time and for an optional date.
 */
using System;
using System.Diagnostics;

namespace ModuloDescargas.Utils
{
    class Utils
    {
        public static string calcularTiempoTranscurrido(Stopwatch tiempo)
        {
            TimeSpan timeSpan = tiempo.Elapsed;
            // "%h" gives only the hours component (0–23), so a run longer than a day drops its
            // whole days from the text.
            return string.Format("{0} Horas {1} Minutos {2} Segundos {3} Milisegundos ", timeSpan.ToString(@"%h"), timeSpan.ToString(@"%m"), timeSpan.ToString(@"%s"), timeSpan.ToString(@"%fff"));
        }




        /// <summary>
        /// A null value returns "Sin fecha"; otherwise the date is written as day/month/year with
        /// 24-hour time.
        /// </summary>
        public static string FormatearFecha(DateTime? hora)
        {
            if (!hora.HasValue)
            {
                return "Sin fecha";
            }
            else
            {
                if (hora.HasValue)
                {
                    return hora.Value.ToString("dd/MM/yyyy HH:mm:ss");
                }

                return "Sin fecha";
            }
        }
    }
}
