/*
 * Sends HTTP requests to the server's DDService operations and turns the replies into DTOs. Every
 * method builds its URL from one template and the settings read at construction, then creates its
 * own HttpClient. It installs the certificate check on the process-wide ServicePointManager and
 * sends either a GET (server test, company list) or a POST whose body is indented JSON encoded as
 * UTF-8. A success status with a non-empty body is deserialized with JSON.Net, while an empty body
 * or any other status raises an exception. Each method catches every failure, writes it to LogMD
 * and rethrows it wrapped in ExcepcionComunicacion. Instance fields are never written after
 * construction, so the calls need no particular order.
 */
using ModuloDescargas.Models.Objects;
using ModuloDescargas.Models.Objects.DTOS;
using ModuloDescargas.Utils;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace ModuloDescargas.Models.Services
{
    /// <summary>
    /// Cliente HTTP asíncrono para comunicarse con el servicio del servidor.
    /// </summary>
    /// <remarks>
    /// Usa http o https según la configuración. <br />
    /// Los DTOS se serializan con JSON.Net.<br />
    /// </remarks>
    internal class ComunicacionRestService : IComunicacionService
    {
        /// <summary>
        /// Set as the content type of every POST body so the server reads the bytes as JSON.
        /// </summary>
        private const string DATA_JSON = "application/json";
        /// <summary>
        /// The placeholders are scheme, host, port and operation name. For example, with Https on
        /// and the operation "mdcarga", the result is https, then the configured host and port,
        /// then /AdminWeb/servicesrs/DDService/mdcarga.
        /// </summary>
        private string resUrl = "{0}://{1}:{2}/AdminWeb/servicesrs/DDService/{3}";
        /// <summary>
        /// These settings are copied once, when the instance is created, so a later change to the
        /// settings only reaches a new instance.
        /// </summary>
        private readonly bool usarHttps = Properties.Settings.Default.Https;
        private readonly string host = Properties.Settings.Default.Host;
        private readonly string puerto = Properties.Settings.Default.Puerto;
        /// <summary>
        /// Passed to TimeSpan.FromMinutes, so each request may wait 5 minutes (300 seconds) rather
        /// than HttpClient's default of 100 seconds.
        /// </summary>
        private const int TIEMPO_ESPERA = 5; //minutos
        


        public ComunicacionRestService()
        {

        }

        /// <summary>
        /// Verifica que el servidor responda correctamente.
        /// </summary>
        /// <exception cref="ExcepcionComunicacion">Si el servidor no responde o responde con error.</exception>
        async Task IComunicacionService.ValidarServidor()
        {
            try
            {
                // Calls the "test" operation. No Timeout is set on this client, so the check waits
                // up to HttpClient's default of 100 seconds.
                Uri res = new Uri(string.Format(resUrl, (this.usarHttps) ? "https" : "http", this.host, this.puerto, "test"));
                HttpClient req = new HttpClient();
                // The property is static and process-wide. Assigning it makes ValidarCertificado
                // the check for this request and for any other request sent afterwards.
                ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(ValidarCertificado);
                HttpResponseMessage respuesta = await req.GetAsync(res);
                
                // Only the status code matters here: the body of a successful reply is never read.
                if (respuesta.IsSuccessStatusCode)
                {
                    return;
                }
                // A non-success status becomes an exception whose message is the status name, for
                // example NotFound. It then goes through the same logging and wrapping as a
                // network failure.
                throw new Exception(respuesta.StatusCode.ToString());
            }
            catch (Exception e)
            {
                string errmsg = "Verificación del servidor";
                // The log gets only the fixed text and the stack trace. The wrapped exception
                // appends e.Message directly after the text, with no separator.
                await LogMD.AgregarMsg(errmsg, e.StackTrace, this.GetType().Name);
                throw new ExcepcionComunicacion(errmsg + e.Message, e);
            }
        }

        /// <summary>
        /// Obtiene del servidor el listado de empresas.
        /// </summary>
        async Task<MdListarEmpresasResDto> IComunicacionService.ListarEmpresas()
        {
            try
            {
                Uri res = new Uri(string.Format(resUrl, (this.usarHttps) ? "https" : "http", this.host, this.puerto, "mdlistarempresas"));
                HttpClient req = new HttpClient();
                req.Timeout = TimeSpan.FromMinutes(TIEMPO_ESPERA);
                ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(ValidarCertificado);
                HttpResponseMessage respuesta = await req.GetAsync(res);
                if (respuesta.IsSuccessStatusCode)
                {
                    string contenido = await respuesta.Content.ReadAsStringAsync();
                    // An empty body counts as an error. A body holding the JSON literal null would
                    // still pass this check and deserialize to null.
                    if (!string.IsNullOrEmpty(contenido))
                    {
                        MdListarEmpresasResDto empresas = JsonConvert.DeserializeObject<MdListarEmpresasResDto>(contenido);
                        return empresas;
                    }
                    throw new Exception("El servidor devolvio una respuesta vacia");
                }
                throw new Exception(respuesta.StatusCode.ToString());
            }
            catch (Exception e)
            {
                string errmsg = "Ocurrió un problema al obtener el listado de empresas: ";
                await LogMD.AgregarMsg(errmsg + e.Message, e.StackTrace, this.GetType().Name);
                // The original exception is kept as InnerException, so the caller can still reach
                // the status or network error underneath.
                throw new ExcepcionComunicacion(errmsg + e.Message, e);
            }
        }

        /// <summary>
        /// Valida las credenciales del usuario con el servidor.
        /// </summary>
        /// <param name="usuario">Nombre de usuario.</param>
        /// <param name="pass">Contraseña del usuario.</param>
        async Task<MdLoginResDto> IComunicacionService.ValidarUsuario(string usuario, string pass)
        {
            try
            {
                Uri res = new Uri(string.Format(resUrl, (this.usarHttps) ? "https" : "http", this.host, this.puerto, "mdlogin"));
                // The credentials go in the JSON body of the POST, inside an MdloginDto, and not
                // in the URL or the headers.
                string json = JsonConvert.SerializeObject(new MdloginDto(usuario, pass), Formatting.Indented);
                // ByteArrayContent carries no media type of its own, so the JSON content type is
                // set on its headers in the next step.
                ByteArrayContent contenidoJson = new ByteArrayContent(Encoding.UTF8.GetBytes(json));
                contenidoJson.Headers.ContentType = new MediaTypeHeaderValue(DATA_JSON);
                HttpClient req = new HttpClient();
                req.Timeout = TimeSpan.FromMinutes(TIEMPO_ESPERA);
                ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(ValidarCertificado);
                HttpResponseMessage respuesta = await req.PostAsync(res, contenidoJson);
                if (respuesta.IsSuccessStatusCode)
                {
                    string contenido = await respuesta.Content.ReadAsStringAsync();
                    if (!string.IsNullOrEmpty(contenido))
                    {
                        MdLoginResDto nuevo = JsonConvert.DeserializeObject<MdLoginResDto>(contenido);
                        return nuevo;
                    }
                    throw new Exception("El servidor devolvio una respuesta vacia");
                }
                throw new Exception(respuesta.StatusCode.ToString());
            }
            catch (Exception e)
            {
                string errmsg = "Ocurrió un problema al validar el usuario con el servidor ";
                await LogMD.AgregarMsg(errmsg + e.Message, e.StackTrace, this.GetType().Name);
                throw new ExcepcionComunicacion(errmsg + e.Message, e);
            }
        }

        /// <summary>
        /// Consulta en el servidor el estatus de los comprobantes indicados.
        /// </summary>
        /// <param name="datos">Empresa y folios fiscales a verificar.</param>
        async Task<MdVerificaResDto> IComunicacionService.VerificarComprobantes(MdVerificaDto datos)
        {
            try
            {
                Uri res = new Uri(string.Format(resUrl, (this.usarHttps) ? "https" : "http", this.host, this.puerto, "mdverifica"));
                string json = JsonConvert.SerializeObject(datos, Formatting.Indented);
                ByteArrayContent contenidoJson = new ByteArrayContent(Encoding.UTF8.GetBytes(json));
                contenidoJson.Headers.ContentType = new MediaTypeHeaderValue(DATA_JSON);
                HttpClient req = new HttpClient();
                req.Timeout = TimeSpan.FromMinutes(TIEMPO_ESPERA);
                ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(ValidarCertificado);
                HttpResponseMessage respuesta = await req.PostAsync(res, contenidoJson);
                if (respuesta.IsSuccessStatusCode)
                {
                    string contenido = await respuesta.Content.ReadAsStringAsync();
                    if (!string.IsNullOrEmpty(contenido))
                    {
                        // The DTO is returned as deserialized. ImportacionService treats a null
                        // result as a failure for the whole batch.
                        MdVerificaResDto vigente = JsonConvert.DeserializeObject<MdVerificaResDto>(contenido);
                        return vigente;
                    }
                    throw new Exception("El servidor devolvio una respuesta vacia");
                }
                // ExcepcionEsperada is caught by the catch below like any other exception, so
                // callers still receive ExcepcionComunicacion. ImportacionService then marks each
                // uuid in the batch with this error message.
                throw new ExcepcionEsperada(respuesta.StatusCode.ToString());
            }
            catch (Exception e)
            {
                string errmsg = "Ocurrió un problema al verificar los comprobantes con el servidor ";
                await LogMD.AgregarMsg(errmsg + e.Message, e.StackTrace, this.GetType().Name);
                // The message that reaches ImportacionService is this prefix plus the inner
                // message. It becomes the error text stored for every uuid in the batch.
                throw new ExcepcionComunicacion(errmsg + e.Message, e);
            }
        }

        /// <summary>
        /// Carga en el servidor los comprobantes nuevos.
        /// </summary>
        /// <param name="datos">Empresa y comprobantes (XML y PDF) a cargar.</param>
        async Task<MdCargaResDto> IComunicacionService.CargarComprobantes(MdCargaDto datos)
        {
            try
            {
                Uri res = new Uri(string.Format(resUrl, (this.usarHttps) ? "https" : "http", this.host, this.puerto, "mdcarga"));
                string json = JsonConvert.SerializeObject(datos, Formatting.Indented);
                ByteArrayContent contenidoJson = new ByteArrayContent(Encoding.UTF8.GetBytes(json));
                contenidoJson.Headers.ContentType = new MediaTypeHeaderValue(DATA_JSON);
                HttpClient req = new HttpClient();
                req.Timeout = TimeSpan.FromMinutes(TIEMPO_ESPERA);
                ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(ValidarCertificado);
                HttpResponseMessage respuesta = await req.PostAsync(res, contenidoJson);
                if (respuesta.IsSuccessStatusCode)
                {
                    string contenido = await respuesta.Content.ReadAsStringAsync();
                    if (!string.IsNullOrEmpty(contenido))
                    {
                        // The result is returned even if its respuestas list is empty.
                        // ImportacionService passes that list to Resumen as it stands.
                        MdCargaResDto nuevosComprobantes = JsonConvert.DeserializeObject<MdCargaResDto>(contenido);
                        return nuevosComprobantes;
                    }
                    throw new Exception("El servidor devolvio una respuesta vacia");
                }
                // This is wrapped the same way. EnviarSolicitudCarga then builds one error reply
                // per file name in the failed batch.
                throw new ExcepcionEsperada(respuesta.StatusCode.ToString());
            }
            catch (Exception e)
            {
                string errmsg = "Ocurrió un problema al importar: ";
                await LogMD.AgregarMsg(errmsg + e.Message, e.StackTrace, this.GetType().Name);
                throw new ExcepcionComunicacion(errmsg + e.Message, e);
            }
        }

        /// <summary>
        /// Envía al servidor la vigencia o cancelación de los comprobantes.
        /// </summary>
        /// <param name="datos">Empresa y comprobantes a actualizar.</param>
        async Task<MdActualizaResDto> IComunicacionService.ActualizarComprobantes(MdActualizaDto datos)
        {
            try
            {
                Uri res = new Uri(string.Format(resUrl, (this.usarHttps) ? "https" : "http", this.host, this.puerto, "mdactualiza"));
                string json = JsonConvert.SerializeObject(datos, Formatting.Indented);
                ByteArrayContent contenidoJson = new ByteArrayContent(Encoding.UTF8.GetBytes(json));
                contenidoJson.Headers.ContentType = new MediaTypeHeaderValue(DATA_JSON);
                HttpClient req = new HttpClient();
                req.Timeout = TimeSpan.FromMinutes(TIEMPO_ESPERA);
                ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(ValidarCertificado);
                HttpResponseMessage respuesta = await req.PostAsync(res, contenidoJson);
                if (respuesta.IsSuccessStatusCode)
                {
                    string contenido = await respuesta.Content.ReadAsStringAsync();
                    if (!string.IsNullOrEmpty(contenido))
                    {
                        // EnviarSolicitudActualizar rejects a null result or an empty respuestas
                        // list and gives each uuid of the batch the error text instead.
                        MdActualizaResDto comprobantes = JsonConvert.DeserializeObject<MdActualizaResDto>(contenido);
                        return comprobantes;
                    }
                    throw new Exception("El servidor devolvio una respuesta vacia");
                }
                // This is wrapped the same way. EnviarSolicitudActualizar then gives each uuid in
                // the batch the wrapped message.
                throw new ExcepcionEsperada(respuesta.StatusCode.ToString());
            }
            catch (Exception e)
            {
                string errmsg = "Ocurrió un problema al actualizar los comprobantes con el servidor ";
                await LogMD.AgregarMsg(errmsg + e.Message, e.StackTrace, this.GetType().Name);
                throw new ExcepcionComunicacion(errmsg + e.Message, e);
            }
        }

        /// <summary>
        /// Accepts the server certificate only when the TLS layer reported no policy error at all.
        /// A missing certificate, a name mismatch or a chain error each sets a flag in
        /// SslPolicyErrors and rejects the connection.
        /// </summary>
        private bool ValidarCertificado(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certification, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// Envía al servidor los datos de la empresa para su verificación.
        /// </summary>
        /// <param name="datos">Datos de la empresa a verificar.</param>
        /// <returns>Respuesta de verificación del servidor.</returns>
        public async Task<MdVerificaEmpresaResDto> VerificarEmpresa(MdVerificaEmpresaDto datos)
        {
            // Holds the request JSON in the try block and the error prefix in the catch block.
            string mensaje;
            try
            {
                // Unlike the other operations, this method is public rather than an explicit
                // interface implementation, so it is called through a ComunicacionRestService
                // reference.
                Uri url = new Uri(string.Format(resUrl, (this.usarHttps) ? "https" : "http", this.host, this.puerto, "mdverificaempresa"));
                mensaje = JsonConvert.SerializeObject(datos, Formatting.Indented);
                // Records the start of the request. The serialized request body is not written to
                // the log.
                await LogMD.AgregarMsg("Solicitud de verificacion empresa", "", this.GetType().Name);
                ByteArrayContent contenidoJson = new ByteArrayContent(Encoding.UTF8.GetBytes(mensaje));
                contenidoJson.Headers.ContentType = new MediaTypeHeaderValue(DATA_JSON);
                HttpClient req = new HttpClient();
                req.Timeout = TimeSpan.FromMinutes(TIEMPO_ESPERA);
                ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(ValidarCertificado);
                HttpResponseMessage respuesta = await req.PostAsync(url, contenidoJson);
                if (respuesta.IsSuccessStatusCode)
                {
                    string contenido = await respuesta.Content.ReadAsStringAsync();
                    // The raw response body is logged before the empty check, so an empty reply is
                    // recorded too.
                    await LogMD.AgregarMsg("Respuesta de verificacion empresa", contenido, this.GetType().Name);
                    if (!string.IsNullOrEmpty(contenido))
                    {
                        MdVerificaEmpresaResDto nueva = JsonConvert.DeserializeObject<MdVerificaEmpresaResDto>(contenido);
                        return nueva;
                    }
                    throw new Exception("El servidor devolvio una respuesta vacia");
                }
                // A non-success status raises a plain Exception here, which the catch below wraps
                // the same way.
                throw new Exception(respuesta.StatusCode.ToString());
            }
            catch (Exception e)
            {
                mensaje = "Ocurrió un problema al validar la empresa con el servidor ";
                await LogMD.AgregarMsg(mensaje + e.Message, e.StackTrace, this.GetType().Name);
                // The catch reuses mensaje, so the request JSON is no longer held by the time the
                // error is logged and rethrown.
                throw new ExcepcionComunicacion(mensaje + e.Message, e);
            }
        }
    }
}
