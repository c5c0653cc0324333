/*
 * Search result: a list of Comprobante, a limite flag and a message. The parameterless constructor
 * starts with an empty list, false and "", and the other stores its arguments as given, null
 * included.
 */
using System.Collections.Generic;

namespace ModuloDescargas.Models.Objects
{
    public class ResultadoBusqueda
    {
        public List<Comprobante> comprobantes { get; set; }
        public bool limite { get; set; }
        public string msg { get; set; }

        public ResultadoBusqueda()
        {
            comprobantes = new List<Comprobante>();
            limite = false;
            msg = "";
        }

        public ResultadoBusqueda(List<Comprobante> comprobantes, bool limite, string msg)
        {
            this.comprobantes = comprobantes;
            this.limite = limite;
            this.msg = msg;
        }
    }
}
