/*
 * Holds five optional text filters behind plain property wrappers and renders them as one line of
 * labelled text.
 */
namespace ModuloDescargas.Models.Objects
{
    public class FiltroAvanzado
    {
        private string rfc;
        private string rfcCuentaTercero;
        private string estadoComprobante;
        private string estatusCancelacion;
        private string complemento;

        public FiltroAvanzado() { }

        public string Rfc { get => rfc; set => rfc = value; }
        public string RfcCuentaTercero { get => rfcCuentaTercero; set => rfcCuentaTercero = value; }
        public string EstadoComprobante { get => estadoComprobante; set => estadoComprobante = value; }
        public string EstatusCancelacion { get => estatusCancelacion; set => estatusCancelacion = value; }
        public string Complemento { get => complemento; set => complemento = value; }

        public override string ToString()
        {
            string filtroStr = "";

            // Each value sits in brackets after its label, and null prints as nothing, so an unset
            // filter shows as "rfc [] ". The result always ends with a space.
            filtroStr +=
                "rfc [" + rfc + "] " +
                "rfcCuentaTercero [" + rfcCuentaTercero + "] " +
                "estadoComprobante [" + estadoComprobante + "] " +
                "estatusCancelacion [" + estatusCancelacion + "] " +
                "complemento [" + complemento + "] ";

            return filtroStr;
        }
    }
}
