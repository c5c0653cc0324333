using System;

namespace ModuloDescargas.Utils
{
    /// <summary>
    /// Marks a failure talking to the document server; Resumen is the text shown to the user.
    /// </summary>
    internal class ExcepcionComunicacion : Exception
    {
        public ExcepcionComunicacion(string message, Exception innerException) : base(message, innerException)
        {
        }

        public string Resumen => Message;
    }
}
