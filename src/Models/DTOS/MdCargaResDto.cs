/*
 * Collects MdCompCargaResDto results; the parameterless constructor gives an empty list, and the
 * other keeps whatever list it is handed, null included.
 */
using System.Collections.Generic;

namespace ModuloDescargas.Models.DTOS
{
    public class MdCargaResDto
    {
        public List<MdCompCargaResDto> respuestas { get; set; }

        public MdCargaResDto()
        {
            respuestas = new List<MdCompCargaResDto>();
        }
        public MdCargaResDto(List<MdCompCargaResDto> respuestas)
        {
            this.respuestas = respuestas;
        }
    }
}
