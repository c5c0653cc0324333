/*
 * Date-range filter with an optional FiltroAvanzado. The three-argument constructor sets the
 * advanced filter, and the two-date one leaves it null.
 */
using System;

namespace ModuloDescargas.Models.Objects
{
    public class FiltroEmitidos
    {
        private DateTime fechaInicial;
        private DateTime fechaFinal;

        private FiltroAvanzado filtroAvanzado;

        public FiltroEmitidos() { }

        public FiltroEmitidos(DateTime fechaInicial, DateTime fechaFinal, FiltroAvanzado filtroAvanzado)
        {
            FechaInicial = fechaInicial;
            FechaFinal = fechaFinal;
            FiltroAvanzado = filtroAvanzado;
        }

        public FiltroEmitidos(DateTime fechaInicial, DateTime fechaFinal)
        {
            this.fechaInicial = fechaInicial;
            this.fechaFinal = fechaFinal;
        }

        public DateTime FechaInicial { get => fechaInicial; set => fechaInicial = value; }
        public DateTime FechaFinal { get => fechaFinal; set => fechaFinal = value; }
        /// <summary>
        /// internal, so code outside the assembly can neither read nor set the advanced filter.
        /// </summary>
        internal FiltroAvanzado FiltroAvanzado { get => filtroAvanzado; set => filtroAvanzado = value; }

        public override string ToString()
        {
            string filtroStr = "";

            // The "s" sortable pattern prints yyyy-MM-ddTHH:mm:ss whatever the culture. The
            // advanced filter is not part of this text.
            filtroStr +=
                "Fecha inicial [" + fechaInicial.ToString("s") + "] " +
                "Fecha final [" + FechaFinal.ToString("s") + "] ";


            return filtroStr;
        }
    }
}
