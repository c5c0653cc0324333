/*
 * Declares the browser-driven operations DescargaSatController relies on: starting and stopping
 * the browser, logging in with a captcha, moving between emitidos and recibidos, filling the
 * search options, and fetching and downloading comprobantes.
 */
using ModuloDescargas.Models.Objects;
using ModuloDescargas.Utils;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ModuloDescargas.Services
{
    public interface ServiceSat
    {
        Task IniciarNavegador();
        Task<string> ObtenerCaptcha();
        Task IniciarSesion(string rfc, string pass, string captcha);

        Task NavegaraEmitidosRecibidos(bool emitidosRecibidos);
        Task SeleccionarTipoBusqueda(bool fechaFolio);
        Task CerrarSesion();
        Task DetenerNavegador();

        Task<List<string>> ObtenerAnios();
        Task<List<string>> ObtenerMeses();
        Task<List<string>> ObtenerDias(int mes, int anio);
        Task<List<ItemOpcion>> ObtenerEstadosComp();
        Task<List<ItemOpcion>> ObtenerEstatusComp();
        Task<List<ItemOpcion>> ObtenerComplementos();

        Task<ResultadoBusqueda> ObtenerComprobantesEmitidosxFecha(FiltroEmitidos filtro);
        Task<ResultadoBusqueda> ObtenerComprobantesEmitidosxFolio(string filtro);
        Task<ResultadoBusqueda> ObtenerComprobantesRecibidosxFecha(FiltroRecibidos filtro);
        Task<ResultadoBusqueda> ObtenerComprobantesRecibidosxFolio(string filtro);
        /// <summary>
        /// After this returns, the controller reads descargado, xmlPath and msg on each item and
        /// checks the token itself to decide whether to import.
        /// </summary>
        Task DescargarComprobantes(List<Comprobante> comprobantes, string pathCarpeta, BarraProgreso barraProgreso, CancellationToken cancellationToken);


    }
}
