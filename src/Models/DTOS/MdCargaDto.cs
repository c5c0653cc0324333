/*
 * Upload request pairing a company id with a list of MdCompCargaDto items; nuevos carries
 * Newtonsoft.Json's JsonProperty attribute, and the parameterless constructor leaves it null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ModuloDescargas.Models.DTOS
{
    public class MdCargaDto 
    {
        public int idEmpresa { get; set; }
        [JsonProperty]
        public List<MdCompCargaDto> nuevos { get; set; }

        public MdCargaDto() { }
        public MdCargaDto(int idEmpresa, List<MdCompCargaDto> nuevos)
        {
            this.idEmpresa = idEmpresa;
            this.nuevos = nuevos;
        }
    }
}
