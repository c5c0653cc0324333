/*
 * Filter made of year, month and day as strings, plus a time window held in two DateTime values
 * and an optional FiltroAvanzado. The full constructor sets everything through the properties. The
 * parameterless one leaves the strings and the advanced filter null and both times at
 * DateTime.MinValue.
 */
using System;

namespace ModuloDescargas.Models.Objects
{
    public class FiltroRecibidos
    {
        private string anio;
        private string mes;
        private string dia;
        private DateTime horaInicial;
        private DateTime horaFinal;

        private FiltroAvanzado filtroAvanzado;

        public FiltroRecibidos() { }

        public FiltroRecibidos(string anio, string mes, string dia, DateTime horaInicial, DateTime horaFinal, FiltroAvanzado filtroAvanzado)
        {
            Anio = anio;
            Mes = mes;
            Dia = dia;
            HoraInicial = horaInicial;
            HoraFinal = horaFinal;
            FiltroAvanzado = filtroAvanzado;
        }

        public string Anio { get => anio; set => anio = value; }
        public string Mes { get => mes; set => mes = value; }
        public string Dia { get => dia; set => dia = value; }
        public DateTime HoraInicial { get => horaInicial; set => horaInicial = value; }
        public DateTime HoraFinal { get => horaFinal; set => horaFinal = value; }
        internal FiltroAvanzado FiltroAvanzado { get => filtroAvanzado; set => filtroAvanzado = value; }

        public override string ToString()
        {
            string filtroStr = "";

            // Only the time of day of the two DateTime values is printed, using the current
            // culture's "t" short-time pattern, so the text differs between cultures. Null year,
            // month or day print as empty brackets, and the advanced filter is left out.
            filtroStr +=
                "Año [" + anio + "] " +
                "Mes [" + mes + "] " +
                "Día [" + dia + "] " +
                "Hora inicial [" + horaInicial.ToString("t") + "] " +
                "Hora final [" + horaFinal.ToString("t") + "] ";


            return filtroStr;
        }
    }
}
