/*
 * Internal wrapper for a list of MdEmpresaResDto entries; its parameterless constructor leaves the
 * list null.
 */
using System.Collections.Generic;

namespace ModuloDescargas.Models.DTOS
{
    class MdListarEmpresasResDto
    {
        public List<MdEmpresaResDto> empresas { get; set; }

        public MdListarEmpresasResDto() { }
        public MdListarEmpresasResDto(List<MdEmpresaResDto> empresas)
        {
            this.empresas = empresas;
        }
    }
}
