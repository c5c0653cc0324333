/*
 * Loads the company list for the main screen, checks whether a company is up to date, and writes a
 * desktop shortcut to the web site. All server calls go through one REST service created in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ModuloDescargas.Services;
using ModuloDescargas.Utils;
using ModuloDescargas.Models.DTOS;
using ModuloDescargas.Models.Objects;
using System.Threading.Tasks;

namespace ModuloDescargas.Controllers
{
    class PrincipalController
    {
        IComunicacionService service;
        public PrincipalController()
        {
            service = new ComunicacionRestService();
        }

        /// <summary>
        /// Groups companies by nombreGrupo in order of first appearance, relying on Grupo equality
        /// so Contains and Find locate an earlier group equal to a freshly built one. Example:
        /// (A,e1),(B,e2),(A,e3) gives A with e1 and e3, then B with e2. A null empresas list makes
        /// Any throw.
        /// </summary>
        public async Task<List<Grupo>> ObtenerGrupos()
        {
            List<Grupo> listaGrupos = new List<Grupo>();

            MdListarEmpresasResDto respuesta = await service.ListarEmpresas();

            if (respuesta.empresas.Any())
            {
                foreach (MdEmpresaResDto item in respuesta.empresas)
                {
                    Grupo grupo = new Grupo(item.nombreGrupo);
                    Empresa empresa = new Empresa(item.idEmpresa, item.nombreEmpresa, item.rfc, item.actualizado);
                    if (!listaGrupos.Contains(grupo))
                    {

                        grupo.empresas.Add(empresa);
                        listaGrupos.Add(grupo);
                    }
                    else
                    {
                        grupo = listaGrupos.Find(x => x.Equals(grupo));
                        grupo.empresas.Add(empresa);
                    }
                }
            }
            return listaGrupos;

        }

        public async Task<bool> VerificarEmpresa(int idEmpresa)
        {
            MdVerificaEmpresaDto req = new MdVerificaEmpresaDto(idEmpresa);
            MdVerificaEmpresaResDto res = await service.VerificarEmpresa(req);
            return res.actualizado;
        }

        public void CrearAccesoDirecto()
        {
            String desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            using (System.IO.StreamWriter outputFile = new System.IO.StreamWriter(desktop + Datos.separador + "Documentos Digitales Web.html"))
            {
                var protocolo = Properties.Settings.Default.Https ? "https" : "http";
                // The page opens the server's AdminWeb address in the same tab, using https or
                // http from the Https setting with Host and Puerto; an existing file of that name
                // is overwritten.
                outputFile.WriteLine("<html><head></head><body onload=\"window.open('" + protocolo + "://" + Properties.Settings.Default.Host + ":" + Properties.Settings.Default.Puerto + "/AdminWeb/web.xhtml','_self');\"></body></html>");
                outputFile.Flush();
                outputFile.Close();
            }
        }
    }
}
