/*
 * Response holding a single actualizado flag, which is false unless set.
 */
namespace ModuloDescargas.Models.DTOS
{
    public class MdVerificaEmpresaResDto
    {
        public bool actualizado { get; set; }

        public MdVerificaEmpresaResDto() { }
        public MdVerificaEmpresaResDto(bool actualizado)
        {
            this.actualizado = actualizado;
        }
    }
}
