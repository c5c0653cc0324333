/*
 * Request body pairing a company id with a list of MdCompUpdateDto entries; the parameterless
 * constructor leaves the list null.
 */
using System.Collections.Generic;

namespace ModuloDescargas.Models.DTOS
{
    public class MdActualizaDto
    {
        public int idEmpresa { get; set; }
        public List<MdCompUpdateDto> comprobantes { get; set; }

        public MdActualizaDto() { }
        public MdActualizaDto(int idEmpresa, List<MdCompUpdateDto> comprobantes)
        {
            this.idEmpresa = idEmpresa;
            this.comprobantes = comprobantes;
        }
    }
}
