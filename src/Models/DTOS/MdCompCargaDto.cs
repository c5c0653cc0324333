/*
 * One upload item: a file name, XML and PDF contents as byte arrays, and the descargaSat flag. The
 * constructor stores the array references, so later changes to the caller's arrays show here too.
 */
namespace ModuloDescargas.Models.DTOS
{
    public class MdCompCargaDto
    {
        public string nombreArchivo { get; set; }
        public byte[] xml { get; set; }
        public byte[] pdf { get; set; }
        public bool descargaSat { get; set; }

        public MdCompCargaDto() { }
        public MdCompCargaDto(string nombreArchivo, byte[] xml, byte[] pdf, bool descargaSat)
        {
            this.nombreArchivo = nombreArchivo;
            this.xml = xml;
            this.pdf = pdf;
            this.descargaSat = descargaSat;
        }
    }
}
