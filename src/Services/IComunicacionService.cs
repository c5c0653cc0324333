/*
 * Declares the calls made to the server: connection check, login, company listing and checking,
 * and loading, updating and verifying comprobantes. The controllers create ComunicacionRestService
 * as its implementation.
 */
using ModuloDescargas.Models.DTOS;
using System.Threading.Tasks;

namespace ModuloDescargas.Services
{
    interface IComunicacionService
    {
        Task ValidarServidor();
        Task<MdListarEmpresasResDto> ListarEmpresas();
        Task<MdLoginResDto> ValidarUsuario(string usuario, string pass);
        Task<MdCargaResDto> CargarComprobantes(MdCargaDto datos);
        Task<MdActualizaResDto> ActualizarComprobantes(MdActualizaDto datos);
        Task<MdVerificaResDto> VerificarComprobantes(MdVerificaDto datos);
        Task<MdVerificaEmpresaResDto> VerificarEmpresa(MdVerificaEmpresaDto datos);

    }
}
