/*
 * Holds the per-item MdCompUpdateResDto results; the parameterless constructor starts an empty
 * list, while the other keeps the given reference, null included.
 */
using System.Collections.Generic;

namespace ModuloDescargas.Models.DTOS
{
    public class MdActualizaResDto
    {
        public List<MdCompUpdateResDto> respuestas { get; set; }
        public MdActualizaResDto()
        {
            respuestas = new List<MdCompUpdateResDto>();
        }

        public MdActualizaResDto(List<MdCompUpdateResDto> respuestas)
        {
            this.respuestas = respuestas;
        }
    }
}
