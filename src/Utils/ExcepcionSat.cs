using System;

namespace ModuloDescargas.Utils
{
    /// <summary>
    /// Marks a failure of the SAT portal or of the browser that drives it.
    /// </summary>
    internal class ExcepcionSat : Exception
    {
        public ExcepcionSat(string message) : base(message)
        {
        }

        public ExcepcionSat(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
