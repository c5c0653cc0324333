/*
 * Calls a REST service at a scheme, host and port read from application settings, with one method
 * per endpoint under AdminWeb/servicesrs/DDService. Each call builds its URL from resUrl and
 * creates its own HttpClient. It sets ValidarCertificado as the certificate callback, sends a GET
 * or a JSON POST, and deserializes the JSON body into the matching response DTO. A non-success
 * status or an empty body is raised as an exception inside the try. Failures are logged through
 * LogMD and rethrown as ExcepcionComunicacion, with a Spanish prefix and the original exception
 * kept as InnerException.
 */
using MadMilkman.Ini;
using ModuloDescargas.Models.DTOS;
using ModuloDescargas.Models.Objects;
using ModuloDescargas.Utils;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace ModuloDescargas.Services
{
    /// <summary>
    /// Most endpoints are explicit IComunicacionService implementations, so they can be called only
    /// through an interface reference such as ImportacionService's service field; VerificarEmpresa
    /// is a public member of the class.
    /// </summary>
    internal class ComunicacionRestService : IComunicacionService
    {
        
        private const string DATA_JSON = "application/json";
        /// <summary>
        /// Read in minutes by TimeSpan.FromMinutes, so each client that sets it waits up to 5
        /// minutes. ValidarServidor does not set it and keeps HttpClient's default timeout of 100
        /// seconds.
        /// </summary>
        private const int TIEMPO_ESPERA = 5;
        private string resUrl = "{0}://{1}:{2}/AdminWeb/servicesrs/DDService/{3}";

        /// <summary>
        /// These field initializers copy the settings once per instance, so changing the settings
        /// later does not affect an instance that already exists.
        /// </summary>
        private readonly bool usarHttps = Properties.Settings.Default.Https;
        private readonly string host = Properties.Settings.Default.Host;
        private readonly string puerto = Properties.Settings.Default.Puerto;

        public ComunicacionRestService() 
        {
           
        }



        /// <summary>
        /// Sends a GET to the test endpoint and completes only on a 2xx status. The body is never
        /// read. Any other status, and any connection or TLS failure, ends in
        /// ExcepcionComunicacion.
        /// </summary>
        async Task IComunicacionService.ValidarServidor()
        {
            try
            {
                var url = new Uri(string.Format(resUrl, usarHttps ? "https" : "http", host, puerto, "test"));
                HttpClient client = new HttpClient();
                // ServicePointManager.ServerCertificateValidationCallback is a static,
                // process-wide setting, so this assignment applies to every connection that
                // consults it, not only to this client. Each method below sets it again before
                // sending.
                ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(ValidarCertificado);
                var respuesta = await client.GetAsync(url);
                if (!respuesta.IsSuccessStatusCode)
                {
                    // The status enum name, such as NotFound, becomes the message, and the catch
                    // block appends it to the prefix.
                    throw new Exception(respuesta.StatusCode.ToString());
                }
            }
            catch(Exception ex)
            {
                string errmsg = "Verificación del servidor: ";
                // This entry logs only the prefix and the stack trace. The status or error text
                // reaches the caller in the message of the rethrown exception.
                await LogMD.AgregarMsg(errmsg, ex.StackTrace,GetType().Name);
                throw new ExcepcionComunicacion(errmsg + ex.Message, ex);
            }
        }



        /// <summary>
        /// Sends a GET with no body. A 2xx response with non-empty text is deserialized into
        /// MdListarEmpresasResDto.
        /// </summary>
        async Task<MdListarEmpresasResDto> IComunicacionService.ListarEmpresas()
        {
            try
            {
                var url = new Uri(string.Format(resUrl, usarHttps ? "https" : "http", this.host, this.puerto, "mdlistarempresas"));
                MdListarEmpresasResDto respuesta;
                HttpClient client = new HttpClient();
                client.Timeout = TimeSpan.FromMinutes(TIEMPO_ESPERA);
                ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(ValidarCertificado);
                var response = await client.GetAsync(url);
                if (response.IsSuccessStatusCode)
                {
                    //Content response
                    string content = await response.Content.ReadAsStringAsync();
                    if (!string.IsNullOrEmpty(content))
                    {
                        // Json.NET returns null when the body is the JSON literal null, so this
                        // can return null even though the empty-body check passed.
                        respuesta = JsonConvert.DeserializeObject<MdListarEmpresasResDto>(content);
                        return respuesta;
                    }
                    else
                    {
                        throw new Exception("El servidor devolvio una respuesta vacia");
                    }
                }
                else
                {
                    throw new Exception(response.StatusCode.ToString());
                }
            }
            catch (Exception ex)
            {
                string errmsg = "Ocurrió un problema al obtener el listado de empresas: ";
                // The log entry and the rethrown message use the same combined text, prefix plus
                // inner message. The original exception stays reachable as InnerException.
                await LogMD.AgregarMsg(errmsg +ex.Message, ex.StackTrace, GetType().Name);
                throw new ExcepcionComunicacion(errmsg + ex.Message, ex);
            }
        }

        /// <summary>
        /// Posts the user name and password wrapped in an MdloginDto. The result is the
        /// deserialized MdLoginResDto, and any failure ends in ExcepcionComunicacion.
        /// </summary>
        async Task<MdLoginResDto> IComunicacionService.ValidarUsuario(string usuario, string pass)
        {
            try
            {
                var url = new Uri(string.Format(resUrl, this.usarHttps ? "https" : "http", this.host,this.puerto, "mdlogin"));
                MdloginDto login = new MdloginDto(usuario, pass);
                // Formatting.Indented adds only whitespace to the JSON, so the server receives the
                // same values as with compact output.
                var content = JsonConvert.SerializeObject(login, Formatting.Indented);
                // The JSON is sent as UTF-8 bytes in a ByteArrayContent with an explicit
                // application/json content type. The header carries no charset parameter.
                var buffer = Encoding.UTF8.GetBytes(content);
                var byteContent = new ByteArrayContent(buffer);
                byteContent.Headers.ContentType = new MediaTypeHeaderValue(DATA_JSON);
                MdLoginResDto respuesta;
                HttpClient client = new HttpClient();
                client.Timeout = TimeSpan.FromMinutes(TIEMPO_ESPERA);
                ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(ValidarCertificado);
                var response = await client.PostAsync(url, byteContent);
                if (response.IsSuccessStatusCode)
                {
                    //Content response
                    string respLogin = await response.Content.ReadAsStringAsync();
                    if (!string.IsNullOrEmpty(respLogin))
                    {
                        respuesta = JsonConvert.DeserializeObject<MdLoginResDto>(respLogin);
                        return respuesta;
                    }
                    else
                    {
                        throw new Exception("El servidor devolvio una respuesta vacia");
                    }
                }
                else
                {
                    throw new Exception(response.StatusCode.ToString());
                }
            }
            catch (Exception ex)
            {
                string errmsg = "Ocurrió un problema al validar el usuario con el servidor ";
                await LogMD.AgregarMsg(errmsg + ex.Message, ex.StackTrace,GetType().Name);
               throw new ExcepcionComunicacion(errmsg + ex.Message, ex);
            }
        }
        /// <summary>
        /// Follows the same POST pattern as ValidarUsuario, using the caller's MdVerificaDto as the
        /// body and returning MdVerificaResDto.
        /// </summary>
        async Task<MdVerificaResDto> IComunicacionService.VerificarComprobantes(MdVerificaDto datos)
        {
            try
            {
                var url = new Uri(string.Format(resUrl, this.usarHttps ? "https" : "http", this.host, this.puerto, "mdverifica"));
                var content = JsonConvert.SerializeObject(datos, Formatting.Indented);
                var buffer = Encoding.UTF8.GetBytes(content);
                var byteContent = new ByteArrayContent(buffer);
                byteContent.Headers.ContentType = new MediaTypeHeaderValue(DATA_JSON);
                MdVerificaResDto respuesta;
                HttpClient client = new HttpClient();
                client.Timeout = TimeSpan.FromMinutes(TIEMPO_ESPERA);
                ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(ValidarCertificado);
                var response = await client.PostAsync(url, byteContent);
                if (response.IsSuccessStatusCode)
                {
                    //Content response
                    string respMdVerifica = await response.Content.ReadAsStringAsync();
                    if (!string.IsNullOrEmpty(respMdVerifica))
                    {
                        respuesta = JsonConvert.DeserializeObject<MdVerificaResDto>(respMdVerifica);
                        return respuesta;
                    }
                    else
                    {
                        throw new Exception("El servidor devolvio una respuesta vacia");
                    }
                }
                else
                {
                    // The catch block below catches ExcepcionEsperada like any other exception, so
                    // callers receive it only as the InnerException of an ExcepcionComunicacion.
                    throw new ExcepcionEsperada(response.StatusCode.ToString());
                }
            }
            catch (Exception ex)
            {
                string errmsg = "Ocurrió un problema al verificar los comprobantes con el servidor ";
               await LogMD.AgregarMsg(errmsg + ex.Message, ex.StackTrace, GetType().Name);
                throw new ExcepcionComunicacion(errmsg + ex.Message, ex);
            }
        }


        /// <summary>
        /// Posts a batch of files to be loaded. Json.NET writes the byte arrays that
        /// ImportacionService puts in MdCargaDto as base64 strings, so the body is roughly a third
        /// larger than the files it contains.
        /// </summary>
        async Task<MdCargaResDto> IComunicacionService.CargarComprobantes(MdCargaDto datos)
        {
            try
            {
                var url = new Uri(string.Format(resUrl, this.usarHttps ? "https" : "http", this.host, this.puerto, "mdcarga"));
                var content = JsonConvert.SerializeObject(datos, Formatting.Indented);
                var buffer = Encoding.UTF8.GetBytes(content);
                var byteContent = new ByteArrayContent(buffer);
                byteContent.Headers.ContentType = new MediaTypeHeaderValue(DATA_JSON);
                MdCargaResDto respuesta;
                HttpClient client = new HttpClient();
                // PostAsync reads the whole response by default, so this timeout covers sending
                // the upload, waiting for the server and reading its reply.
                client.Timeout = TimeSpan.FromMinutes(TIEMPO_ESPERA);
                ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(ValidarCertificado);
                var response = await client.PostAsync(url, byteContent);
                if (response.IsSuccessStatusCode)
                {
                    //Content response
                    string cargaRes = await response.Content.ReadAsStringAsync();
                    if (!string.IsNullOrEmpty(cargaRes))
                    {
                        respuesta = JsonConvert.DeserializeObject<MdCargaResDto>(cargaRes);
                        return respuesta;
                    }
                    else
                    {
                        throw new Exception("El servidor devolvio una respuesta vacia");
                    }

                }
                else
                {
                    throw new ExcepcionEsperada(response.StatusCode.ToString());
                }
            }
            catch (Exception ex)
            {
                string errmsg = "Ocurrió un problema al importar: ";
                await LogMD.AgregarMsg(errmsg + ex.Message, ex.StackTrace,GetType().Name);
                throw new ExcepcionComunicacion(errmsg + ex.Message, ex);
            }
        }

        /// <summary>
        /// Posts status updates for a batch of comprobantes and returns MdActualizaResDto. Status
        /// and error handling match VerificarComprobantes.
        /// </summary>
        async Task<MdActualizaResDto> IComunicacionService.ActualizarComprobantes(MdActualizaDto datos)
        {
            try
            {
                var url = new Uri(string.Format(resUrl, this.usarHttps ? "https" : "http", this.host, this.puerto, "mdactualiza"));
                var content = JsonConvert.SerializeObject(datos, Formatting.Indented);
                var buffer = Encoding.UTF8.GetBytes(content);
                var byteContent = new ByteArrayContent(buffer);
                byteContent.Headers.ContentType = new MediaTypeHeaderValue(DATA_JSON);
                MdActualizaResDto respuesta;
                HttpClient client = new HttpClient();
                client.Timeout = TimeSpan.FromMinutes(TIEMPO_ESPERA);
                ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(ValidarCertificado);
                var response = await client.PostAsync(url, byteContent);
                if (response.IsSuccessStatusCode)
                {
                    //Content response
                    string actualizaRes = await response.Content.ReadAsStringAsync();
                    if (!string.IsNullOrEmpty(actualizaRes))
                    {
                        respuesta = JsonConvert.DeserializeObject<MdActualizaResDto>(actualizaRes);
                        return respuesta;
                    }
                    else
                    {
                        throw new Exception("El servidor devolvio una respuesta vacia");
                    }
                }
                else
                {
                    throw new ExcepcionEsperada(response.StatusCode.ToString());
                }
            }
            catch (Exception ex)
            {
                string errmsg = "Ocurrió un problema al actualizar los comprobantes con el servidor ";
                await LogMD.AgregarMsg(errmsg + ex.Message, ex.StackTrace,GetType().Name);
                throw new ExcepcionComunicacion(errmsg + ex.Message, ex);
            }
        }
       

        /// <summary>
        /// Returns true only when the TLS check reported no errors, so a certificate with any
        /// policy error is rejected.
        /// </summary>
        private Boolean ValidarCertificado(object sender, X509Certificate certification, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// This public method, unlike the others, logs the serialized request before sending it, so
        /// the request body is written through LogMD.
        /// </summary>
        public async Task<MdVerificaEmpresaResDto> VerificarEmpresa(MdVerificaEmpresaDto datos)
        {
            try
            {
                var url = new Uri(string.Format(resUrl, this.usarHttps ? "https" : "http", this.host, this.puerto, "mdverificaempresa"));
                var content = JsonConvert.SerializeObject(datos, Formatting.Indented);
                await LogMD.AgregarMsg("Solicitud de verificacion empresa", content, GetType().Name);
                var buffer = Encoding.UTF8.GetBytes(content);
                var byteContent = new ByteArrayContent(buffer);
                byteContent.Headers.ContentType = new MediaTypeHeaderValue(DATA_JSON);
                MdVerificaEmpresaResDto respuesta;
                HttpClient client = new HttpClient();
                client.Timeout = TimeSpan.FromMinutes(TIEMPO_ESPERA);
                ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(ValidarCertificado);
                var response = await client.PostAsync(url, byteContent);
                if (response.IsSuccessStatusCode)
                {
                    //Content response
                    string rfcVerificacion = await response.Content.ReadAsStringAsync();
                    // The raw reply is logged before the empty check and before parsing, so an
                    // empty or unparsable reply is still recorded.
                    await LogMD.AgregarMsg("Respuesta de verificacion empresa", rfcVerificacion, GetType().Name);
                    if (!string.IsNullOrEmpty(rfcVerificacion))
                    {
                        respuesta = JsonConvert.DeserializeObject<MdVerificaEmpresaResDto>(rfcVerificacion);
                        return respuesta;
                    }
                    else
                    {
                        throw new Exception("El servidor devolvio una respuesta vacia");
                    }
                    
                }
                else
                {
                    // This branch throws a plain Exception, not ExcepcionEsperada. The catch block
                    // wraps both kinds in the same way.
                    throw new Exception(response.StatusCode.ToString());
                }
            }
            catch (Exception ex)
            {
                string errmsg = "Ocurrió un problema al validar la empresa con el servidor ";
                await LogMD.AgregarMsg(errmsg + ex.Message, ex.StackTrace, GetType().Name);
                throw new ExcepcionComunicacion(errmsg + ex.Message, ex);
            }
        }

    }
}
