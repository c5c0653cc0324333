/*
 * Request carrying only a company id, set through either constructor or the property.
 */
namespace ModuloDescargas.Models.DTOS
{
    public class MdVerificaEmpresaDto
    {
        public int idEmpresa { get; set; }

        public MdVerificaEmpresaDto() { }
        public MdVerificaEmpresaDto(int idEmpresa)
        {
            this.idEmpresa = idEmpresa;
        }

    }
}
