/*
 * Holds MdEstatusDto results; the parameterless constructor starts an empty list, and the other
 * keeps the given one.
 */
using System.Collections.Generic;

namespace ModuloDescargas.Models.DTOS
{
    public class MdVerificaResDto
    {
        public List<MdEstatusDto> comprobantes { get; set; }

        public MdVerificaResDto()
        {
            comprobantes = new List<MdEstatusDto>();
        }
        public MdVerificaResDto(List<MdEstatusDto> comprobantes)
        {
            this.comprobantes = comprobantes;
        }
    }
}
