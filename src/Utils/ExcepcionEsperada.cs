/*
 * Exception type that adds nothing to Exception, so a catch clause can single it out.
 */
using System;

namespace ModuloDescargas.Utils
{
    internal class ExcepcionEsperada : Exception
    {
        public ExcepcionEsperada()
        {
        }

        public ExcepcionEsperada(string message) : base(message)
        {
        }
    }
}
