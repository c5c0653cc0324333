namespace ModuloDescargas.Models.Objects
{
    /// <summary>
    /// Progress report. With soloMsg set, only msg is meant to apply.
    /// </summary>
    public class InfoProgreso
    {
        public int total { get; set; }
        public int cuentaActual { get; set; }
        public int porcentaje { get; set; }
        public string msg { get; set; }

        public bool soloMsg { get; set; }

        public InfoProgreso() { }
    }
}
