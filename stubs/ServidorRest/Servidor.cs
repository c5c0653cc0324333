// Stand-in for the company's document server (not available here): answers the DDService
// operations that ModuloDescargas.Services.ComunicacionRestService calls, with users and companies
// from datos.json beside it and the imported invoices held in memory while it runs.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace ServidorRest
{
    public class Servidor
    {
        private const string ruta = "/AdminWeb/servicesrs/DDService/";
        private readonly JObject datos;
        // Per company, each stored UUID with its estado (true = vigente).
        private readonly Dictionary<int, Dictionary<string, bool>> comprobantes = new Dictionary<int, Dictionary<string, bool>>();
        // Each imported UUID with the PDF (base64) that came with it, or null.
        public readonly Dictionary<string, string> pdfs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private HttpListener listener;

        public Servidor(string pathDatos = null)
        {
            pathDatos = pathDatos ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "datos.json");
            datos = JObject.Parse(File.ReadAllText(pathDatos));
        }

        public void Iniciar(int puerto)
        {
            listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + puerto + "/");
            listener.Start();
            listener.BeginGetContext(Atender, null);
        }

        public void Detener()
        {
            listener.Close();
        }

        private void Atender(IAsyncResult resultado)
        {
            HttpListenerContext contexto;
            try
            {
                contexto = listener.EndGetContext(resultado);
                listener.BeginGetContext(Atender, null);
            }
            catch (Exception)
            {
                return; // the listener was closed
            }
            int estado = 200;
            object respuesta;
            try
            {
                string cuerpo = new StreamReader(contexto.Request.InputStream, Encoding.UTF8).ReadToEnd();
                JObject solicitud = string.IsNullOrEmpty(cuerpo) ? new JObject() : JObject.Parse(cuerpo);
                string operacion = contexto.Request.Url.AbsolutePath.StartsWith(ruta) ? contexto.Request.Url.AbsolutePath.Substring(ruta.Length) : "";
                lock (comprobantes)
                {
                    respuesta = Responder(operacion, solicitud);
                }
                if (respuesta == null)
                {
                    estado = 404;
                }
            }
            catch (Exception e)
            {
                estado = 500;
                respuesta = new { msg = e.Message };
            }
            byte[] salida = Encoding.UTF8.GetBytes(respuesta == null ? "" : JsonConvert.SerializeObject(respuesta));
            contexto.Response.StatusCode = estado;
            contexto.Response.ContentType = "application/json";
            contexto.Response.OutputStream.Write(salida, 0, salida.Length);
            contexto.Response.Close();
        }

        private object Responder(string operacion, JObject solicitud)
        {
            switch (operacion)
            {
                case "test":
                    return new { ok = true };
                case "mdlogin":
                    JToken usuario = datos["usuarios"].FirstOrDefault(u => (string)u["usuario"] == (string)solicitud["usuario"] && (string)u["password"] == (string)solicitud["password"]);
                    return usuario == null
                        ? new { ok = false, nombreUsuario = (string)null, msg = "Usuario o contraseña incorrectos" }
                        : new { ok = true, nombreUsuario = (string)usuario["nombreUsuario"], msg = "Bienvenido" };
                case "mdlistarempresas":
                    return new { empresas = datos["empresas"] };
                case "mdverificaempresa":
                    JToken empresa = datos["empresas"].First(e => (int)e["idEmpresa"] == (int)solicitud["idEmpresa"]);
                    return new { actualizado = (bool)empresa["actualizado"] };
                case "mdcarga":
                    return new { respuestas = solicitud["nuevos"].Select(n => Cargar(Empresa(solicitud), n)).ToList() };
                case "mdverifica":
                    Dictionary<string, bool> guardados = Empresa(solicitud);
                    return new
                    {
                        comprobantes = solicitud["uuids"].Select(u => (string)u).Select(u => new
                        {
                            uuid = u,
                            existe = guardados.ContainsKey(u),
                            estado = guardados.ContainsKey(u) && guardados[u],
                            verificado = true,
                            msg = guardados.ContainsKey(u) ? "Existe en el servidor" : "No existe en el servidor"
                        }).ToList()
                    };
                case "mdactualiza":
                    return new { respuestas = solicitud["comprobantes"].Select(c => Actualizar(Empresa(solicitud), c)).ToList() };
                default:
                    return null;
            }
        }

        private Dictionary<string, bool> Empresa(JObject solicitud)
        {
            int idEmpresa = (int)solicitud["idEmpresa"];
            if (!comprobantes.ContainsKey(idEmpresa))
            {
                comprobantes[idEmpresa] = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            }
            return comprobantes[idEmpresa];
        }

        private object Cargar(Dictionary<string, bool> guardados, JToken nuevo)
        {
            string nombreArchivo = (string)nuevo["nombreArchivo"];
            string uuid = null;
            try
            {
                XDocument xml = XDocument.Load(new MemoryStream(Convert.FromBase64String((string)nuevo["xml"])));
                uuid = (string)xml.Descendants().FirstOrDefault(e => e.Name.LocalName == "TimbreFiscalDigital")?.Attribute("UUID");
            }
            catch (Exception)
            {
                // an unreadable XML has no UUID either
            }
            if (string.IsNullOrEmpty(uuid))
            {
                return new { uuid = nombreArchivo, completado = false, nuevo = false, msg = "El XML no tiene TimbreFiscalDigital con UUID" };
            }
            if (guardados.ContainsKey(uuid))
            {
                return new { uuid, completado = true, nuevo = false, msg = "Importado previamente" };
            }
            guardados[uuid] = true;
            pdfs[uuid] = (string)nuevo["pdf"];
            return new { uuid, completado = true, nuevo = true, msg = "Importado" };
        }

        private static object Actualizar(Dictionary<string, bool> guardados, JToken comprobante)
        {
            string uuid = (string)comprobante["uuid"];
            if (!guardados.ContainsKey(uuid))
            {
                return new { uuid, completado = false, msg = "El comprobante no existe en el servidor" };
            }
            guardados[uuid] = (bool)comprobante["estado"];
            return new { uuid, completado = true, msg = "Estado actualizado" };
        }
    }
}
