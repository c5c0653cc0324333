/*
 * Verification request: a company id plus the uuids to check; the parameterless constructor leaves
 * the list null.
 */
using System.Collections.Generic;

namespace ModuloDescargas.Models.DTOS
{
    public class MdVerificaDto
    {
        public int idEmpresa { get; set; }
        public List<string> uuids { get; set; }

        public MdVerificaDto() { }
        public MdVerificaDto(int idEmpresa, List<string> uuids)
        {
            this.idEmpresa = idEmpresa;
            this.uuids = uuids;
        }
    }
}
