/*
 * Drives a Chromium browser through the SAT CFDI portal to log in, search issued ("emitidos") or
 * received ("recibidos") comprobantes, and download their XML files. IniciarNavegador must run
 * first, because it downloads the browser, launches it and opens the shared tab `pagina` that
 * every other page method uses. The expected flow is ObtenerCaptcha, IniciarSesion,
 * NavegaraEmitidosRecibidos and SeleccionarTipoBusqueda, then one of the ObtenerComprobantes
 * methods. Those methods hand the results table to ExtraerDatosTable, and DescargarComprobantes
 * then fetches each XML in a second tab. Most steps report through `barraProgreso` and LogMD, and
 * they turn failures into ExcepcionSat.
 */
using MadMilkman.Ini;
using ModuloDescargas.Models.Objects;
using ModuloDescargas.Utils;
using PuppeteerSharp;
using PuppeteerSharp.Input;
using PuppeteerSharp.Media;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ModuloDescargas.Models.Services
{
    /// <summary>
    /// Holds one browser and one main tab for its whole life, so one instance serves one portal
    /// session. The ObtenerAnios/Meses/Dias and option-list methods build fixed lists and never
    /// touch the browser.
    /// </summary>
    class ServiceSatWebScrapingImpl : ServiceSat
    {
        /// <summary>
        /// Base address of the portal. IniciarNavegador and verificarSesion open it, and
        /// ExtraerDatosTable prepends it to the relative download links it extracts.
        /// </summary>
        private const String urlsat = "https://portalcfdi.facturaelectronica.sat.gob.mx/";

        /// <summary>
        /// Both are null until IniciarNavegador succeeds. Every page method dereferences `pagina`
        /// without a check, so calling them earlier throws a NullReferenceException.
        /// </summary>
        private IBrowser browser;
        private IPage pagina;

        
        private LaunchOptions launchOptions;
        private ViewPortOptions viewPortOptions;

        private BrowserFetcher browserFetcher;
        private BrowserFetcherOptions browserFetcherOptions;
        private BrowserData.InstalledBrowser installedBrowser;
        private ScreenshotOptions screenshotOptions;
        private ClickOptions clickOptions;

        private TypeOptions typeOptions;

        /// <summary>
        /// Progress display given to the constructor. DescargarComprobantes reports to its own
        /// barraProgreso parameter instead of this field.
        /// </summary>
        private BarraProgreso barraProgreso;

        /// <summary>
        /// Only prepares option objects; no browser is started here. Click and typing delays come
        /// from user settings and apply to every ClickAsync and TypeAsync that receives these
        /// options. The 1200x720 viewport becomes the launch default in IniciarNavegador.
        /// </summary>
        public ServiceSatWebScrapingImpl(BarraProgreso barraProgreso)
        {
            screenshotOptions = new ScreenshotOptions()
            {
                FullPage = true,
                OptimizeForSpeed = true
            };

            clickOptions = new ClickOptions()
            {
                Delay = Properties.Settings.Default.tiempoClick
            };

            typeOptions = new TypeOptions()
            {
                Delay = Properties.Settings.Default.tiempoTeclado
            };

            viewPortOptions = new ViewPortOptions
            {
                Width = 1200,
                Height = 720
            };

            this.barraProgreso = barraProgreso;
        }

        /// <summary>
        /// Makes sure a Chromium build exists under Datos.pathNavegador and stores it in
        /// `installedBrowser`, which IniciarNavegador reads for the executable path. It must
        /// therefore finish before the launch options are built.
        /// </summary>
        private async Task VerificarNavegador()
        {
            String estado = "Verificando navegador...";
            barraProgreso.Reiniciar();
            barraProgreso.actualizarEstado(estado);
            await LogMD.AgregarMsg(estado, "", "");
            
            System.Diagnostics.Stopwatch tiempo = new System.Diagnostics.Stopwatch();
            tiempo.Start();

            browserFetcherOptions = new BrowserFetcherOptions()
            {
                Path = Datos.pathNavegador,
                Browser = SupportedBrowser.Chromium
            };

            browserFetcher = new BrowserFetcher(browserFetcherOptions);

            estado = "Descargando recursos necesarios.";
            barraProgreso.actualizarEstado(estado);
            await LogMD.AgregarMsg(estado, "", "");
            // Each Windows platform gets its own fixed revision string. Any other platform throws
            // before `installedBrowser` is set, and IniciarNavegador turns that into an
            // ExcepcionSat.
            if (browserFetcher.Platform == Platform.Win32)
            {
                installedBrowser = await browserFetcher.DownloadAsync("1367782");
            }else if(browserFetcher.Platform == Platform.Win64)
            {
                installedBrowser = await browserFetcher.DownloadAsync("1399993");
            }else
            {
                throw new Exception("Plataforma no soportada: Debe de ser windows x32 o x64");
            }

            // A download that returns without leaving an executable on disk is treated as a
            // failure here, so the launch never starts with a missing path.
            if (!File.Exists(installedBrowser.GetExecutablePath()))
            {
                throw new Exception("No se han descargados los recursos necesarios para la navegacion: Nav C");
            }

            tiempo.Stop();
            estado = "Termina en un tiempo de :" + Utils.Utils.calcularTiempoTranscurrido(tiempo);
            await LogMD.AgregarMsg(estado, "", "");
            barraProgreso.actualizarEstado(estado);

        }

        /// <summary>
        /// Saves a full-page screenshot of `pagina` into a "Capturas" folder under the logs path,
        /// only when the generarLogSAT setting is on. Any error is logged and swallowed, so a
        /// failed capture never interrupts the scraping step that called it.
        /// </summary>
        private async Task CapturarPantalla()
        {
            try
            {
                if(Properties.Settings.Default.generarLogSAT)
                {
                    String rutaLogsSAT = Datos.pathLogs + Datos.separador + "Capturas";
                    if (!Directory.Exists(rutaLogsSAT))
                    {
                        Directory.CreateDirectory(rutaLogsSAT);
                    }

                    // The name is stamped to the second, for example "Captura 05-03-2021
                    // 041507.jpg".
                    String nameFile = "Captura " + DateTime.Now.ToString("dd-MM-yyyy hhmmss") + ".jpg";

                    await pagina.ScreenshotAsync(rutaLogsSAT + Datos.separador + nameFile, screenshotOptions);

                    await LogMD.AgregarMsg(nameFile, "", "Log SAT activo");
                }

                
            }
            catch (Exception ex)
            {
                // Returning normally here is what keeps screenshot failures out of the calling
                // step's own exception handling.
                await LogMD.AgregarMsg("Ocurrió un problema tomar log pagina del SAT.", ex.ToString(), this.GetType().Name);
            }

        }

        /// <summary>
        /// Starts the whole session: VerificarNavegador, launch, new tab, timeouts, then opening
        /// the portal. Success is judged by the presence of the `rfc` input on the page. Timeouts
        /// become an ExcepcionSat with a fixed message. Any other error, including the
        /// verificarPagina failure, becomes an ExcepcionSat whose message has the original message
        /// appended after a newline.
        /// </summary>
        async Task ServiceSat.IniciarNavegador()
        {
            try
            {
                await VerificarNavegador();
                await LogMD.AgregarMsg("Iniciando nav", "", "");
                barraProgreso.actualizarEstado("Iniciando...");


                // The browser is visible only when Datos.dev is true. The executable path depends
                // on `installedBrowser`, which VerificarNavegador set just before.
                launchOptions = new LaunchOptions()
                {
                    Headless = !Datos.dev, 
                    ExecutablePath = installedBrowser.GetExecutablePath(),
                    DefaultViewport = viewPortOptions,
                    
                };

                browser = await Puppeteer.LaunchAsync(launchOptions);

                pagina = await browser.NewPageAsync();
                pagina.DefaultTimeout = Properties.Settings.Default.tiempoEspera;
                pagina.DefaultNavigationTimeout = Properties.Settings.Default.tiempoEspera;

                // Both timeouts set above come from the tiempoEspera setting, so this navigation
                // and every later wait on `pagina` without explicit options fail with a timeout
                // after that many milliseconds.
                await pagina.GoToAsync(urlsat);

                await CapturarPantalla();

                // Throws ExcepcionSat when the selector is missing. The general catch below wraps
                // it again, so callers see "Ocurrió un problema al cargar la pagina del SAT."
                // followed by the inner message.
                await verificarPagina("input[id=rfc]");

                barraProgreso.actualizarEstado("Listo!");


            }
            catch(TimeoutException ex)
            {
                String msgerr = "Se ha excedido el tiempo de espera de la página del SAT.";
                await LogMD.AgregarMsg(msgerr, ex.ToString(), this.GetType().Name);
                throw new ExcepcionSat(msgerr, ex);
            }
            catch (Exception ex)
            {
                String msgerr = "Ocurrió un problema al cargar la pagina del SAT.";
                await LogMD.AgregarMsg(msgerr, ex.ToString(), this.GetType().Name);
                throw new ExcepcionSat(msgerr + "\n" + ex.Message, ex);
            }

        }

        /// <summary>
        /// Closes the browser only if it was created, is not already closed and is still connected.
        /// Errors are only logged, so this can be called at any time, even twice or before
        /// IniciarNavegador, without throwing.
        /// </summary>
        async Task ServiceSat.DetenerNavegador()
        {
            try
            {
                await LogMD.AgregarMsg("Deteniendo navegador", "", "");

                if (browser!=null)
                {

                    if(!browser.IsClosed&&browser.IsConnected)
                    {
                        await browser.CloseAsync();
                    }
                    

                }
            }catch(Exception ex)
            {
                await LogMD.AgregarMsg("Ocurrio un problema al cerrar el navegador", ex.ToString(), this.GetType().Name);
            }
          
        }

        /// <summary>
        /// Types the RFC, password and captcha into the login form, submits it and waits for the
        /// next navigation. The captcha text must match the image from the latest ObtenerCaptcha
        /// call on the same page. Login counts as successful only if the resulting page has the
        /// `anchorClose` link, the same test verificarSesion uses.
        /// </summary>
        async Task ServiceSat.IniciarSesion(string rfc, string pass, string captcha)
        {
            try
            {

                await LogMD.AgregarMsg("Intentando iniciar sesion en el SAT", "", "");

                barraProgreso.Reiniciar();
                barraProgreso.actualizarEstado("Ingresando información...");

                // TypeAsync appends to whatever the field already holds; nothing here clears the
                // inputs first.
                await pagina.TypeAsync("input[name=Ecom_User_ID]", rfc, typeOptions);
                await pagina.TypeAsync("input[name=Ecom_Password]", pass, typeOptions);
                await pagina.TypeAsync("input[name=userCaptcha]", captcha, typeOptions);

                await CapturarPantalla();

                await pagina.ClickAsync("input[name=submit]", clickOptions);

                barraProgreso.actualizarEstado("Esperando inicio de sesión del SAT...");

                await pagina.WaitForNavigationAsync();

                await CapturarPantalla();

                // No `anchorClose` link means the login did not succeed. If the portal shows a
                // `msgError` div, its visible text becomes the exception message, for example a
                // wrong-password notice, shown as written by the portal.
                if (await pagina.QuerySelectorAsync("a[id=anchorClose]") == null)
                { 
                    IElementHandle msgErrorIniciarSesion = await pagina.QuerySelectorAsync("div[id=msgError]");

                    if(msgErrorIniciarSesion!=null)
                    {
                        throw new ExcepcionEsperada((await msgErrorIniciarSesion.GetPropertyAsync("innerText")).RemoteObject.Value.ToString()); 
                    }
                    // Reached when there is neither a session link nor an error box. The page is
                    // sent back to urlsat before throwing, so it is left at the portal start
                    // rather than on an unknown page.
                    await pagina.GoToAsync(urlsat);
                    throw new ExcepcionEsperada("No se inicio sesión, intentelo nuevamente.");

                }

            }
            catch (ExcepcionEsperada)
            {
                // ExcepcionEsperada is rethrown unchanged so its portal or user-facing message is
                // not wrapped by the generic handlers below.
                throw;
            }
            catch (TimeoutException ex)
            {
                String msgerr = "Se ha excedido el tiempo de espera de la página del SAT";
                await LogMD.AgregarMsg(msgerr, ex.ToString(), this.GetType().Name);
                throw new ExcepcionSat(msgerr, ex);
            }
            catch (Exception ex)
            {
                String msgerr = "Ocurrió un problema al intentar iniciar sesión";
                await LogMD.AgregarMsg(msgerr, ex.ToString(), this.GetType().Name);
                throw new ExcepcionSat(msgerr, ex);
            }

        }

        
        /// <summary>
        /// Ends the portal session by opening the logout page in the main tab. It does not close
        /// the browser; DetenerNavegador does that. Errors propagate unchanged.
        /// </summary>
        async Task ServiceSat.CerrarSesion()
        {
            try
            {
                await LogMD.AgregarMsg("Cerrando sesion SAT", "", "");

                await pagina.GoToAsync("https://portalcfdi.facturaelectronica.sat.gob.mx/logout.aspx?salir=y");

            }
            catch (Exception)
            {
                throw;
            }
            

        }
       

        /// <summary>
        /// `true` opens the issued-comprobantes query page and `false` the received one. The page
        /// counts as loaded only if the date-search radio button exists, which the later search
        /// methods check again.
        /// </summary>
        async Task ServiceSat.NavegaraEmitidosRecibidos(bool emitidosRecibidos)
        {
            try
            {
                barraProgreso.Reiniciar();
                barraProgreso.actualizarEstado("Navegando a " + (emitidosRecibidos ? "emitidos" : "recibidos"));
                await LogMD.AgregarMsg("Navegando a pagina de comprobantes " + (emitidosRecibidos ? "emitidos" : "recibidos"), "", "");

                if (emitidosRecibidos)
                {
                    await pagina.GoToAsync("https://portalcfdi.facturaelectronica.sat.gob.mx/ConsultaEmisor.aspx");
                }
                else
                {
                    await pagina.GoToAsync("https://portalcfdi.facturaelectronica.sat.gob.mx/ConsultaReceptor.aspx");
                }

                await CapturarPantalla();

                // A missing radio button throws ExcepcionSat here, which the general catch below
                // wraps again with the emitidos/recibidos wording.
                await verificarPagina("input#ctl00_MainContent_RdoFechas");

            }
            catch (TimeoutException ex)
            {
                String msgerr = "Se ha excedido el tiempo de espera de la página del SAT";
                await LogMD.AgregarMsg(msgerr, ex.ToString(), this.GetType().Name);
                throw new ExcepcionSat(msgerr, ex);
            }
            catch (Exception ex)
            {
                String msgerr = "Ocurrió un problema al cargar la pagina de " + (emitidosRecibidos ? "emitidos" : "recibidos");
                await LogMD.AgregarMsg(msgerr, ex.ToString(), this.GetType().Name);
                throw new ExcepcionSat(msgerr , ex);
            }
        }

        /// <summary>
        /// Screenshots the captcha image inside the `divCaptcha` label to a new JPEG in the temp
        /// folder and returns its path for the caller to show. Because DateTime.Now.Ticks is in the
        /// name, each call writes a new file and never overwrites an older one.
        /// </summary>
        async Task<String> ServiceSat.ObtenerCaptcha()
        {
            try
            {
                barraProgreso.Reiniciar();
                barraProgreso.actualizarEstado("Obteniendo captcha...");
                
                String rutaCaptcha = Utils.Datos.pathTemp + Utils.Datos.separador + "captcha" + DateTime.Now.Ticks + ".jpg";
                // If the label or the image is absent, the QuerySelectorAsync result is null and
                // the next call throws a NullReferenceException. The general catch then reports it
                // as "Ocurrió un problema al obtener el captcha".
                IElementHandle contenedorImagenCaptcha = await pagina.QuerySelectorAsync("label[id=divCaptcha]");
                IElementHandle imagenCaptcha = await contenedorImagenCaptcha.QuerySelectorAsync("img");
                await imagenCaptcha.ScreenshotAsync(rutaCaptcha, new ElementScreenshotOptions { 
                    Type = ScreenshotType.Jpeg,
                    Quality =  100,
                    OptimizeForSpeed = true
                });
                
                barraProgreso.actualizarEstado("Listo!");
                return rutaCaptcha;
            }
            catch (TimeoutException ex)
            {
                String msgerr = "Se ha excedido el tiempo de espera de la página del SAT";
                await LogMD.AgregarMsg(msgerr, ex.ToString(), this.GetType().Name);
                throw new ExcepcionSat(msgerr, ex);
            }
            catch (Exception ex)
            {
                String msgerr = "Ocurrió un problema al obtener el captcha";
                await LogMD.AgregarMsg(msgerr, ex.StackTrace, this.GetType().Name);
                throw new ExcepcionSat(msgerr , ex);
            }
        }

        /// <summary>
        /// Switches the query page between searching by date (`true`) and by folio fiscal (`false`)
        /// by clicking the matching radio button.
        /// </summary>
        async Task ServiceSat.SeleccionarTipoBusqueda(bool fechaFolio)
        {
            try
            {
                barraProgreso.Reiniciar();
                barraProgreso.actualizarEstado("Busqueda por " + (fechaFolio ? "fecha" : "folio"));
                await LogMD.AgregarMsg("Seleccionando tipo de busqueda "+ (fechaFolio ? "fecha" : "folio"), "", "");

                // Fails early unless NavegaraEmitidosRecibidos has already loaded a query page.
                await verificarPagina("input#ctl00_MainContent_RdoFechas");

                if(fechaFolio)
                {
                    await pagina.ClickAsync("input#ctl00_MainContent_RdoFechas");
                }
                else
                {
                    await pagina.ClickAsync("input#ctl00_MainContent_RdoFolioFiscal");
                }

                // The click makes the page fetch the other form. Waiting for network idle lets the
                // search methods find the form they check for, the `RdoFechas` or `RdoFolioFiscal`
                // input.
                await pagina.WaitForNetworkIdleAsync();

                await CapturarPantalla();

            }
            catch (TimeoutException ex)
            {
                String msgerr = "Se ha excedido el tiempo de espera de la página del SAT";
                await LogMD.AgregarMsg(msgerr, ex.ToString(), this.GetType().Name);
                throw new ExcepcionSat(msgerr, ex);
            }
            catch (Exception ex)
            {
                String msgerr = "Ocurrió un problema cambiar el tipo de busqueda a " + (fechaFolio ? "fecha" : "folio");
                await LogMD.AgregarMsg(msgerr, ex.ToString(), this.GetType().Name);
                throw new ExcepcionSat(msgerr , ex);
            }

        }

        /// <summary>
        /// Fills the issued-comprobantes date form with the start and end date and time, applies
        /// any advanced filter, presses search and parses the table as emitidos. Every failure,
        /// timeouts included, is logged and wrapped in one ExcepcionSat.
        /// </summary>
        async Task<ResultadoBusqueda> ServiceSat.ObtenerComprobantesEmitidosxFecha(FiltroEmitidos filtro)
        {
            try
            {

                await LogMD.AgregarMsg("Iniciando busqueda de comprobantes emitidos por fecha ", "", "");
                await LogMD.AgregarMsg("Filtro: " + filtro.ToString(), "", "");

                // Guards that the date-search form is the one on screen. Without it, the element
                // writes below would target ids that do not exist.
                await verificarPagina("input#ctl00_MainContent_RdoFechas");

                // The date is written straight into the text box, always day first (dd/MM/yyyy)
                // whatever the machine's culture. The hour, minute and second lists take their
                // values without leading zeros, for example "7", not "07".
                await pagina.EvaluateExpressionAsync("document.getElementById('ctl00_MainContent_CldFechaInicial2_Calendario_text').value = \"" + filtro.FechaInicial.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) + "\"");
                await pagina.SelectAsync("select[id=ctl00_MainContent_CldFechaInicial2_DdlHora]", filtro.FechaInicial.Hour.ToString());
                await pagina.SelectAsync("select[id=ctl00_MainContent_CldFechaInicial2_DdlMinuto]", filtro.FechaInicial.Minute.ToString());
                await pagina.SelectAsync("select[id=ctl00_MainContent_CldFechaInicial2_DdlSegundo]", filtro.FechaInicial.Second.ToString());

                await pagina.EvaluateExpressionAsync("document.getElementById('ctl00_MainContent_CldFechaFinal2_Calendario_text').value = \"" + filtro.FechaFinal.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) + "\"");
                await pagina.SelectAsync("select[id=ctl00_MainContent_CldFechaFinal2_DdlHora]", filtro.FechaFinal.Hour.ToString());
                await pagina.SelectAsync("select[id=ctl00_MainContent_CldFechaFinal2_DdlMinuto]", filtro.FechaFinal.Minute.ToString());
                await pagina.SelectAsync("select[id=ctl00_MainContent_CldFechaFinal2_DdlSegundo]", filtro.FechaFinal.Second.ToString());

                // A null FiltroAvanzado skips every advanced field and leaves whatever those
                // controls already hold.
                if (filtro.FiltroAvanzado != null)
                {
                    await AgregarFiltroAvanzado(filtro.FiltroAvanzado);
                }

                await CapturarPantalla();

                // ExtraerDatosTable itself waits for network idle before reading, so nothing waits
                // between this click and the call.
                await pagina.ClickAsync("input[id=ctl00_MainContent_BtnBusqueda]", clickOptions);

                return await ExtraerDatosTable(true);

            }
            catch (Exception ex)
            {
                String msgerr = "Ocurrió un problema al buscar los comprobantes";
                await LogMD.AgregarMsg(msgerr, ex.ToString(), this.GetType().Name);
                throw new ExcepcionSat(msgerr, ex);
            }
        }

        /// <summary>
        /// Searches issued comprobantes by a single folio fiscal (UUID). The box is emptied first
        /// so a folio from an earlier search is not prepended to this one.
        /// </summary>
        async Task<ResultadoBusqueda> ServiceSat.ObtenerComprobantesEmitidosxFolio(String filtro)
        {
            try
            {

                await LogMD.AgregarMsg("Iniciando busqueda de comprobantes emitidos por folio ", "", "");
                await LogMD.AgregarMsg("Folio: " + filtro, "", "");

                // Requires SeleccionarTipoBusqueda(false) to have run, since only then does the
                // folio form exist.
                await verificarPagina("input#ctl00_MainContent_RdoFolioFiscal");

                await LimpiarInput("ctl00_MainContent_TxtUUID");

                await pagina.TypeAsync("input[id=ctl00_MainContent_TxtUUID]", filtro, typeOptions);

                await CapturarPantalla();

                await pagina.ClickAsync("input[id=ctl00_MainContent_BtnBusqueda]", clickOptions);

                return await ExtraerDatosTable(true);

            }
            catch (Exception ex)
            {
                String msgerr = "Ocurrió un problema al buscar los comprobantes";
                await LogMD.AgregarMsg(msgerr, ex.ToString(), this.GetType().Name);
                throw new ExcepcionSat(msgerr, ex);
            }
        }

        /// <summary>
        /// Received-comprobantes search by year, month, optional day, and a start and end time
        /// within that period. The day list and time lists are filled with plain SelectAsync calls.
        /// Year and month go through SeleccionarItemBox, which picks the option by typing on the
        /// focused select instead of setting its value.
        /// </summary>
        async Task<ResultadoBusqueda> ServiceSat.ObtenerComprobantesRecibidosxFecha(FiltroRecibidos filtro)
        {
            try
            {

                await LogMD.AgregarMsg("Iniciando busqueda de comprobantes recibidos por fecha ", "", "");
                await LogMD.AgregarMsg("Filtro: " + filtro.ToString(), "", "");

                await verificarPagina("input#ctl00_MainContent_RdoFechas");

                // Anio and Mes are typed as text, so they should match the option labels, for
                // example "2021" and "3" from ObtenerAnios and ObtenerMeses.
                await SeleccionarItemBox("select[id=DdlAnio]", filtro.Anio);

                await SeleccionarItemBox("select[id=ctl00_MainContent_CldFecha_DdlMes]", filtro.Mes);

                // An empty Dia, such as the leading "" entry from ObtenerDias, means no day is
                // chosen and the whole month is searched. Otherwise the code waits for network
                // activity after the year and month change to settle before picking the day.
                if (!String.IsNullOrEmpty(filtro.Dia))
                {
                    await pagina.WaitForNetworkIdleAsync();
                    await pagina.SelectAsync("select[id=ctl00_MainContent_CldFecha_DdlDia]", filtro.Dia);
                }

                // The start time uses the Ddl…Hora/Minuto/Segundo lists and the end time the …Fin
                // lists. Values carry no leading zeros, for example 9:05:00 becomes "9", "5" and
                // "0".
                int hora;

                hora = filtro.HoraInicial.Hour;
                await pagina.SelectAsync("select[id=ctl00_MainContent_CldFecha_DdlHora]", hora.ToString());

                await pagina.SelectAsync("select[id=ctl00_MainContent_CldFecha_DdlMinuto]", filtro.HoraInicial.Minute.ToString());
                await pagina.SelectAsync("select[id=ctl00_MainContent_CldFecha_DdlSegundo]", filtro.HoraInicial.Second.ToString());

                hora = filtro.HoraFinal.Hour;
                await pagina.SelectAsync("select[id=ctl00_MainContent_CldFecha_DdlHoraFin]", hora.ToString());

                await pagina.SelectAsync("select[id=ctl00_MainContent_CldFecha_DdlMinutoFin]", filtro.HoraFinal.Minute.ToString());
                await pagina.SelectAsync("select[id=ctl00_MainContent_CldFecha_DdlSegundoFin]", filtro.HoraFinal.Second.ToString());

                if (filtro.FiltroAvanzado!=null)
                {
                    await AgregarFiltroAvanzado(filtro.FiltroAvanzado);
                }

                await CapturarPantalla();

                // Hovers, focuses and then clicks the search button, unlike the emitidos search,
                // which clicks it directly.
                await PresionarBoton("input[id=ctl00_MainContent_BtnBusqueda]");

                return await ExtraerDatosTable(false);
            }
            catch (Exception ex)
            {
                String msgerr = "Ocurrió un problema al buscar los comprobantes";
                await LogMD.AgregarMsg(msgerr, ex.ToString(), this.GetType().Name);
                throw new ExcepcionSat(msgerr, ex);
            }
        }

        /// <summary>
        /// Chooses an option in a select the way a user would: hover, click to open, type the text
        /// and press Enter. If the selector is not found, `box` is null and the first call throws.
        /// </summary>
        private async Task SeleccionarItemBox(string idItem , string value)
        {

            IElementHandle box = await pagina.QuerySelectorAsync(idItem);
            await box.HoverAsync();
            await box.ClickAsync();
            await box.TypeAsync(value);
            await box.PressAsync("Enter");
        }

        /// <summary>
        /// Hovers, focuses and clicks an element with the configured click delay. A missing
        /// selector leaves `btn` null and throws on the first call.
        /// </summary>
        private async Task PresionarBoton(string idItem)
        {
            IElementHandle btn = await pagina.QuerySelectorAsync(idItem);
            await btn.HoverAsync();
            await btn.FocusAsync();
            await btn.ClickAsync(clickOptions);
        }

        /// <summary>
        /// Received-comprobantes search by a single folio fiscal. It is the same sequence as the
        /// emitidos folio search, but the rows are parsed with the recibidos column layout.
        /// </summary>
        async Task<ResultadoBusqueda> ServiceSat.ObtenerComprobantesRecibidosxFolio(String filtro)
        {
            try
            {

                await LogMD.AgregarMsg("Iniciando busqueda de comprobantes recibidos por folio ", "", "");
                await LogMD.AgregarMsg("Folio: " + filtro, "", "");

                await verificarPagina("input#ctl00_MainContent_RdoFolioFiscal");

                await LimpiarInput("ctl00_MainContent_TxtUUID");

                await pagina.TypeAsync("input[id=ctl00_MainContent_TxtUUID]", filtro, typeOptions);

               await CapturarPantalla();

                await pagina.ClickAsync("input[id=ctl00_MainContent_BtnBusqueda]", clickOptions);

                return await ExtraerDatosTable(false);
            }
            catch (Exception ex)
            {
                String msgerr = "Ocurrió un problema al buscar los comprobantes";
                await LogMD.AgregarMsg(msgerr, ex.ToString(), this.GetType().Name);
                throw new ExcepcionSat(msgerr, ex);
            }
        }

        /// <summary>
        /// Writes only the advanced-filter fields that are not null or empty, so an empty
        /// FiltroAvanzado changes nothing on the page. SelectAsync chooses options by their value
        /// attribute, so the select fields expect codes such as those in ObtenerEstadosComp,
        /// ObtenerEstatusComp and ObtenerComplementos, not the visible labels.
        /// </summary>
        private async Task AgregarFiltroAvanzado(FiltroAvanzado filtroAvanzado)
        {
            await LogMD.AgregarMsg("Agregando filtro avanzado :" + filtroAvanzado.ToString(), "", "");

            // Typed text is added to what the box already holds; these inputs are not cleared
            // here.
            if(!String.IsNullOrEmpty(filtroAvanzado.Rfc))
            {
                await pagina.TypeAsync("input[id=ctl00_MainContent_TxtRfcReceptor]", filtroAvanzado.Rfc, typeOptions);
            }

            if(!String.IsNullOrEmpty(filtroAvanzado.RfcCuentaTercero))
            {
                await pagina.TypeAsync("input[id=ctl00_MainContent_TxtRfcTercero]", filtroAvanzado.RfcCuentaTercero, typeOptions);
            }

            // The cancellation-status list is only applied under a chosen state. Picking a state
            // makes the code wait, up to the page's default timeout, for the `ddlVigente` list to
            // appear. A timeout throws and fails the search even when EstatusCancelacion is empty.
            if(!String.IsNullOrEmpty(filtroAvanzado.EstadoComprobante))
            {
                await pagina.SelectAsync("select[id=ctl00_MainContent_DdlEstadoComprobante]", filtroAvanzado.EstadoComprobante);


                IElementHandle contenedorEstadoComprobante = await pagina.WaitForSelectorAsync("select[id=ddlVigente]");

                if(!String.IsNullOrEmpty(filtroAvanzado.EstatusCancelacion) && contenedorEstadoComprobante != null)
                {
                    await pagina.SelectAsync("select[id=ddlVigente]", filtroAvanzado.EstatusCancelacion); 
                }
                
            }

            // Applied on its own, independent of the state and cancellation fields above.
            if(!String.IsNullOrEmpty(filtroAvanzado.Complemento))
            {
                await pagina.SelectAsync("select[id=ddlComplementos]", filtroAvanzado.Complemento);
            }

        }

        /// <summary>
        /// Reads the results table and maps each row to a Comprobante. A row that fails to parse
        /// fails the whole search. If the limit panel is shown, limite and msg are set.
        /// </summary>
        private async Task<ResultadoBusqueda> ExtraerDatosTable(bool emitidosRecibidos)
        {
            // Returned as-is, with its default values, when the table is missing or empty, so
            // callers get an empty result rather than null.
            ResultadoBusqueda resultadoBusqueda = new ResultadoBusqueda();

            // Waits until the network has been quiet for tiempoEsperaTabla ms, giving up with a
            // timeout after tiempoEspera ms. This is the only wait between the search click and
            // reading the table.
            await pagina.WaitForNetworkIdleAsync( new WaitForNetworkIdleOptions() {
                IdleTime = Properties.Settings.Default.tiempoEsperaTabla,
                Timeout = Properties.Settings.Default.tiempoEspera

            });

            await LogMD.AgregarMsg("Iniciando reconocimiento del resultado de la consulta: " + (emitidosRecibidos ? "emitidos" : "recibidos"), "", "");

            await CapturarPantalla();
            // When the portal shows its record-limit panel, the result is flagged with `limite`
            // and the panel's text. The rows that are shown are still read below.
            IElementHandle contenedorMensajeLimite = await pagina.QuerySelectorAsync("div[id=ctl00_MainContent_PnlLimiteRegistros]");
            if(contenedorMensajeLimite != null)
            {
                String mensajelimite = (await contenedorMensajeLimite.GetPropertyAsync("innerText")).RemoteObject.Value.ToString();
                resultadoBusqueda.limite = true;
                resultadoBusqueda.msg = mensajelimite;
                await LogMD.AgregarMsg(mensajelimite, "", "");
            }

            Stopwatch tiempo;

            tiempo = Stopwatch.StartNew();

            List<String[]> listaComprobantesSAT = new List<String[]>();

            try
            {
                // The script turns each table row into a string array. Element 0 is the onclick
                // text of the row's download span, or "" if the row has none. The following
                // elements are the text of each td in order. A missing table yields an empty list.
                String jscriptExtraerTable =
                @"(async () => {
const tabla = document.getElementById('ctl00_MainContent_tblResult');
if (!tabla){ return [];}
const filas = tabla.rows;
return Array.from(filas,fila => {
    const comprobante = fila.querySelectorAll('td');
    const infoComprobante = Array.from(comprobante,comp => comp.textContent);
     const btnDescarga= fila.querySelector('span[id=BtnDescarga]');
    if(btnDescarga){
        infoComprobante.unshift(btnDescarga.getAttribute('onclick'));
    }else{
        infoComprobante.unshift("""");
    }
    return infoComprobante;
});
})()";
                // If the script fails, the error is logged and raised, so the search fails
                // instead of looking like one with no comprobantes.
                listaComprobantesSAT = await pagina.EvaluateExpressionAsync<List<String[]>>(jscriptExtraerTable);

            }
            catch (Exception ex)
            {
                await LogMD.AgregarMsg(ex.StackTrace.ToString(), "", "");
                throw;
            }
            tiempo.Stop();

            await LogMD.AgregarMsg(String.Format("Lectura de resultados terminada: {0}", Utils.Utils.calcularTiempoTranscurrido(tiempo)), "", "");

            // Null and empty both end here with the empty result built above, after logging "Tabla
            // sin contenido".
            if (listaComprobantesSAT == null || !listaComprobantesSAT.Any())
            {
                await LogMD.AgregarMsg("Tabla sin contenido", "", "");
                return resultadoBusqueda;
            }

            // Row 0 is never turned into a comprobante and is left out of this count. For example,
            // 11 arrays are logged as 10 found.
            await LogMD.AgregarMsg("Comprobantes encontrados = " + (listaComprobantesSAT.Count()-1), "", "");
            await LogMD.AgregarMsg("Procesando resultados", "", "");

            tiempo = Stopwatch.StartNew();
            try
            {
                // Offset from the start of an array to the folio column, minus one. Emitidos
                // arrays have one more leading column than recibidos ones, hence 9 against 8. For
                // an emitidos row the folio is at index 1 + 9 = 10, while for a recibidos row it
                // is at 1 + 8 = 9.
                int numEspaciosIgnorados = emitidosRecibidos ? 9 : 8;

                // Starts at 1, so the first row (index 0) is skipped. Any exception inside the
                // loop, such as a short row or an unparsable date, aborts the whole table.
                for (int i = 1; i < listaComprobantesSAT.Count(); i++)
                {
                    String[] infoSat = listaComprobantesSAT[i];

                    if (Properties.Settings.Default.generarLogSAT)
                    {
                        await LogMD.AgregarMsg("[" + i + "] -> " + infoSat.Length +" | "+ infoSat[0] + " | " + infoSat[1], "", "");
                    }


                    Comprobante comp = new Comprobante();
                    comp.emitidoRecibido = emitidosRecibidos;

                    comp.folioFiscal = infoSat[1 + numEspaciosIgnorados];
                    // Turns the onclick text into an absolute download link by cutting the fixed
                    // wrapper. For example "return AccionCfdi('abc','Recuperacion');" becomes
                    // urlsat followed by "abc". A row without that text keeps a null `xmlUrl`, and
                    // DescargarComprobantes later records it as an error.
                    if (infoSat[0] != null && infoSat[0].Length > 0)
                    {
                        String xmlUrl = infoSat[0];
                        xmlUrl = xmlUrl.Replace("return AccionCfdi('", "");
                        xmlUrl = xmlUrl.Replace("','Recuperacion');", "");
                        xmlUrl = urlsat + xmlUrl;
                        comp.xmlUrl = xmlUrl;
                    }else
                    {
                        await LogMD.AgregarMsg("El comprobante " + comp.folioFiscal + " no contiene URL de descarga XML", "", "");
                    }

                    // Fixed column order after the folio: emitter RFC and name, receiver RFC and
                    // name, issue date, certification date, PAC, total, effect, cancellation
                    // status and validity. An emitidos row must therefore have at least 28
                    // elements and a recibidos row at least 25, or indexing throws.
                    comp.rfcEmisor = infoSat[2 + numEspaciosIgnorados];
                    comp.nombreEmisor = infoSat[3 + numEspaciosIgnorados];
                    comp.rfcReceptor = infoSat[4 + numEspaciosIgnorados];
                    comp.nombreReceptor = infoSat[5 + numEspaciosIgnorados];

                    String fechaemision = infoSat[6 + numEspaciosIgnorados];
                    // The portal's dates are parsed with en-US rules no matter what the machine
                    // culture is. Text that does not parse throws, which fails the search.
                    comp.fechaEmision = DateTime.Parse(fechaemision, new System.Globalization.CultureInfo("en-US", true));

                    // Parsed like the issue date, so a value that doesn't parse fails the whole
                    // search too.
                    String certificacion = infoSat[7 + numEspaciosIgnorados];
                    comp.fechaCertificacion = DateTime.Parse(certificacion, new System.Globalization.CultureInfo("en-US", true));

                    comp.pac = infoSat[8 + numEspaciosIgnorados];

                    comp.total = infoSat[9 + numEspaciosIgnorados];

                    comp.efectoComprobante = infoSat[10 + numEspaciosIgnorados];
                    comp.estatusCancelacion = infoSat[11 + numEspaciosIgnorados];
                    String comprobanteVigente = infoSat[12 + numEspaciosIgnorados];
                    // Case and surrounding spaces are ignored: " Vigente " gives true, and
                    // "Cancelado" or an empty cell give false.
                    comp.vigente = comprobanteVigente.Trim().ToLower().Equals("vigente");
                    comp.estatusProcesoCancelacion = infoSat[13 + numEspaciosIgnorados];

                    // The two cancellation dates are optional. Empty cells leave the fields at
                    // their defaults, while non-empty ones must parse with en-US rules.
                    String fechaSolicitudCancelacion = infoSat[14 + numEspaciosIgnorados];

                    if (!String.IsNullOrEmpty(fechaSolicitudCancelacion))
                    {
                        comp.fechaSolicitudCancelacion = DateTime.Parse(fechaSolicitudCancelacion, new System.Globalization.CultureInfo("en-US", true));
                    }

                    String fechaProcesoCancelacion = infoSat[15 + numEspaciosIgnorados];
                    if (!String.IsNullOrEmpty(fechaProcesoCancelacion))
                    {
                        comp.fechaProcesoCancelacion = DateTime.Parse(fechaProcesoCancelacion, new System.Globalization.CultureInfo("en-US", true));
                    }
                    

                    comp.rfcCuentaTerceros = infoSat[16 + numEspaciosIgnorados];

                    // Only the emitidos layout has the reason and substitution-folio columns, at
                    // indexes 26 and 27.
                    if(emitidosRecibidos)
                    {
                        comp.motivo = infoSat[17 + numEspaciosIgnorados];
                        comp.FolioSustitucion = infoSat[18 + numEspaciosIgnorados];
                    }

                    // The resultadoBusqueda list is appended to in table order, so comprobantes
                    // keep the portal's row order.
                    resultadoBusqueda.comprobantes.Add(comp);
                }

            }
            catch (Exception ex)
            {
                // The stack trace is logged twice with the same text, and then the exception
                // propagates to the calling search, which wraps it.
                await LogMD.AgregarMsg("Problema procesar informacion consultada -> " + ex.StackTrace, "", "");
                await LogMD.AgregarMsg("Problema procesar informacion consultada -> " + ex.StackTrace.ToString(), "", "");
                throw;
            }
            tiempo.Stop();
            await LogMD.AgregarMsg(String.Format("Procesando resultados terminada: {0}", Utils.Utils.calcularTiempoTranscurrido(tiempo)), "", "");


            return resultadoBusqueda;
        }

        /// <summary>
        /// Empties a text input by triple-clicking it to select its whole content and then pressing
        /// Backspace on the selection. The 100 ms click delay and 500 ms key delay slow each clear
        /// down by at least 0.6 s.
        /// </summary>
        private async Task LimpiarInput(string idSelector)
        {
            await pagina.ClickAsync("input[id=" + idSelector + "]", new ClickOptions() { Count = 3, Delay = 100 });
            await pagina.Keyboard.PressAsync("Backspace", new PressOptions() { Delay = 500 });
        }

        /// <summary>
        /// Returns every advanced-filter control to its empty state: both RFC boxes cleared, and
        /// the state and complement lists set to "-1", the value of the "Seleccione un valor..."
        /// entries in the option lists below.
        /// </summary>
        private async Task LimpiarFiltrosAvanzados()
        {
            await LimpiarInput("ctl00_MainContent_TxtRfcReceptor");
            await LimpiarInput("ctl00_MainContent_TxtRfcTercero");

            await pagina.SelectAsync("select[id=ctl00_MainContent_DdlEstadoComprobante]", "-1");
            await pagina.SelectAsync("select[id=ddlCancelado]", "0");
            await pagina.SelectAsync("select[id=ddlComplementos]", "-1");
        }

        /// <summary>
        /// Lists years as strings from 2011 up to the current year; 2010 itself is never added
        /// because the loop starts at i = 1. If the current year were 2015, numberOfYears would be
        /// 5 and the list would be "2011" to "2015".
        /// </summary>
        async Task<List<String>> ServiceSat.ObtenerAnios()
        {
            List<String> listaanios = new List<String>();


            await Task.Run(() =>
            {
                DateTime startTime = new DateTime(2010, 1, 1);

                DateTime endTime = DateTime.Now;

                int numberOfYears = (endTime.Year - startTime.Year);

                for (int i = 1; i <= numberOfYears; i++)
                {
                    listaanios.Add(startTime.AddYears(i).Year.ToString());
                }
            });

            return listaanios;

        }

        /// <summary>
        /// Months as "1" to "12" without leading zeros, the form SeleccionarItemBox types into the
        /// month list.
        /// </summary>
        async Task<List<String>> ServiceSat.ObtenerMeses()
        {
            List<String> listmeses = new List<String>();

            await Task.Run(() =>
            {
                foreach (int month in Enumerable.Range(1, 12))
                {
                    listmeses.Add(month.ToString());
                }
            });

            return listmeses;

        }

        /// <summary>
        /// Day options for a month. The first entry is always "", which
        /// ObtenerComprobantesRecibidosxFecha treats as "no day". For February of a leap year
        /// DaysInMonth gives 29, so the list has 30 entries. A month outside 1–12 makes DaysInMonth
        /// throw ArgumentOutOfRangeException.
        /// </summary>
        async Task<List<string>> ServiceSat.ObtenerDias(int mes, int anio)
        {
            List<String> listadias = new List<string>();

            await Task.Run(() =>
            {
                listadias.Add("");
                int daysquantity = DateTime.DaysInMonth(anio, mes);

                foreach (int day in Enumerable.Range(1, daysquantity))
                {
                    listadias.Add(day.ToString());
                }
            });

            return listadias;
        }

        /// <summary>
        /// Fixed options for the comprobante-state list. Values are the codes the portal's select
        /// expects, and "-1" is the empty choice that LimpiarFiltrosAvanzados restores.
        /// </summary>
        async Task<List<ItemOpcion>> ServiceSat.ObtenerEstadosComp()
        {
            List<ItemOpcion> list = new List<ItemOpcion>();

            await Task.Run(() =>
            {
                list.Add(new ItemOpcion("-1", "Seleccione un valor..."));
                list.Add(new ItemOpcion("0", "Cancelado"));
                list.Add(new ItemOpcion("1", "Vigente"));
            });

            return list;

        }

        /// <summary>
        /// Fixed options for the cancellation-status list. The value codes are the ones
        /// AgregarFiltroAvanzado passes to `ddlVigente`, and they are not in numeric order.
        /// </summary>
        async Task<List<ItemOpcion>> ServiceSat.ObtenerEstatusComp()
        {
            List<ItemOpcion> list = new List<ItemOpcion>();

            await Task.Run(() =>
            {
           
                list.Add(new ItemOpcion("-1", "Seleccione un valor..."));
                list.Add(new ItemOpcion("1", "En Proceso"));
                list.Add(new ItemOpcion("4", "Rechazada "));
                list.Add(new ItemOpcion("5", "Plazo vencido"));
                list.Add(new ItemOpcion("0", "Sin proceso"));

            });
            return list;

        }

        /// <summary>
        /// Fixed options for the complement filter. Each value is passed as text to SelectAsync on
        /// `ddlComplementos`, so it must match the portal's option value exactly. Some labels, such
        /// as "Terceros", appear under two different values.
        /// </summary>
        async Task<List<ItemOpcion>> ServiceSat.ObtenerComplementos()
        {
            List<ItemOpcion> list = new List<ItemOpcion>();

            await Task.Run(() =>
            {

                list.Add(new ItemOpcion("-1", "Seleccione un valor..."));
                list.Add(new ItemOpcion("8", "Estándar"));
                list.Add(new ItemOpcion("4294967296", "Acreditamiento de IEPS"));
                list.Add(new ItemOpcion("8388608", "Aerolíneas"));
                list.Add(new ItemOpcion("70368744177664", "Carta Porte"));
                list.Add(new ItemOpcion("140737488355328", "Carta Porte 2.0"));
                list.Add(new ItemOpcion("2251799813685248", "Carta Porte 3.0"));
                list.Add(new ItemOpcion("1073741824", "Certificado de Destrucción"));
                list.Add(new ItemOpcion("17179869184", "Comercio Exterior"));
                list.Add(new ItemOpcion("274877906944", "Comercio Exterior 1.1"));
                list.Add(new ItemOpcion("4503599627370496", "ComercioExterior 2.0"));
                list.Add(new ItemOpcion("4", "Compra Venta de Divisas"));
                list.Add(new ItemOpcion("16777216", "Consumo de Combustibles"));
                list.Add(new ItemOpcion("8796093022208", "Consumo De Combustibles 1.1"));
                list.Add(new ItemOpcion("64", "Donatarias"));
                list.Add(new ItemOpcion("256", "Estado De Cuenta Bancario"));
                list.Add(new ItemOpcion("4398046511104", "Estado de Cuenta Combustibles 1.2"));
                list.Add(new ItemOpcion("8589934592", "Estado de cuenta de combustibles de monederos electrónicos."));
                list.Add(new ItemOpcion("17592186044416", "Gastos de Hidrocarburos"));
                list.Add(new ItemOpcion("68719476736", "INE 1.1"));
                list.Add(new ItemOpcion("35184372088832", "Ingresos de Hidrocarburos"));
                list.Add(new ItemOpcion("1024", "Instituciones Educativas Privadas (Pago de colegiatura)"));
                list.Add(new ItemOpcion("4096", "Leyendas Fiscales"));
                list.Add(new ItemOpcion("524288", "Mis Cuentas"));
                list.Add(new ItemOpcion("67108864", "Notarios Públicos"));
                list.Add(new ItemOpcion("536870912", "Obras de artes y antigüedades"));
                list.Add(new ItemOpcion("2048", "Otros Derechos e Impuestos"));
                list.Add(new ItemOpcion("4194304", "Pago en Especie"));
                list.Add(new ItemOpcion("8192", "Persona Física Integrante de Coordinado"));
                list.Add(new ItemOpcion("1125899906842624", "Recepcion de Pagos"));
                list.Add(new ItemOpcion("549755813888", "Recepción de Pagos"));
                list.Add(new ItemOpcion("128", "Recibo de donativo"));
                list.Add(new ItemOpcion("1048576", "Recibo de Pago de Salarios"));
                list.Add(new ItemOpcion("137438953472", "Recibo de Pago de Salarios 1.2"));
                list.Add(new ItemOpcion("32", "Sector de Ventas al Detalle (Detallista)"));
                list.Add(new ItemOpcion("268435456", "Servicios de construcción"));
                list.Add(new ItemOpcion("16384", "SPEI de Tercero a Tercero"));
                list.Add(new ItemOpcion("2147483648", "Sustitución y renovación vehicular"));
                list.Add(new ItemOpcion("32768", "Terceros"));
                list.Add(new ItemOpcion("65536", "Terceros"));
                list.Add(new ItemOpcion("2199023255552", "Timbre Fiscal Digital"));
                list.Add(new ItemOpcion("16", "Turista o Pasajero Extranjero"));
                list.Add(new ItemOpcion("33554432", "Vales de Despensa"));
                list.Add(new ItemOpcion("134217728", "Vehículo Usado"));
                list.Add(new ItemOpcion("2097152", "Venta de Vehiculos"));

            });

            return list;

        }

        /// <summary>
        /// Reads every option of a select into ItemOpcion value/label pairs. It first waits for a
        /// navigation, so it must be called just before a page load or it will time out. A missing
        /// select returns an empty list.
        /// </summary>
        private async Task<List<ItemOpcion>> ObtenerOpcionesSelect(String idSelect)
        {
            try
            {

                List<ItemOpcion> items = new List<ItemOpcion>();
                
                await pagina.WaitForNavigationAsync();
                IElementHandle select = await pagina.QuerySelectorAsync("select[id=" + idSelect + "]");

                if(select == null) {
                    return items;
                }

                IElementHandle[] opciones = await select.QuerySelectorAllAsync("option");
                if(opciones == null && !opciones.Any())
                {
                    return items;
                }

                // An option whose value or text cannot be read is skipped and the rest are still
                // collected. Errors outside this loop become an ExcepcionSat.
                foreach (IElementHandle opcion in opciones)
                {
                    try
                    {
                        String value = await (await opcion.GetPropertyAsync("value")).JsonValueAsync<String>();
                        String descripcion = await (await opcion.GetPropertyAsync("innerText")).JsonValueAsync<String>();

                        items.Add(new ItemOpcion()
                        {
                            Value = value,
                            Descripcion = descripcion
                        });

                    }
                    catch (Exception)
                    {
                        Console.WriteLine("Sin info");
                    }
                }

                return items;
            }
            catch (Exception ex)
            {
                String msgerr = "Ocurrió un problema al obtener los datos de los selectores";
                await LogMD.AgregarMsg(msgerr, ex.ToString(), this.GetType().Name);
                throw new ExcepcionSat(msgerr, ex);
            }

        }

        
        /// <summary>
        /// Downloads the XML of each comprobante into pathCarpeta through a separate tab, so the
        /// main search page stays as it is. Results are written back onto each Comprobante
        /// (descargado, xmlPath, or conError and msg). A failed comprobante does not stop the loop,
        /// and cancellation stops it early. A null or empty list returns before any tab is opened.
        /// </summary>
        async Task ServiceSat.DescargarComprobantes(List<Comprobante> comprobantes, String pathCarpeta, BarraProgreso barraProgreso, CancellationToken cancellationToken)
        {

            if (comprobantes == null || !comprobantes.Any()) {
                return;
            }

            // The download tab gets the same tiempoEspera timeouts as the main tab and is closed
            // after the loop, both after cancellation and after the last comprobante.
            IPage paginaDescarga = await browser.NewPageAsync();
            paginaDescarga.DefaultTimeout = Properties.Settings.Default.tiempoEspera;
            paginaDescarga.DefaultNavigationTimeout = Properties.Settings.Default.tiempoEspera;

            for (int i = 0; i < comprobantes.Count; i++)
            {

                // Success is judged only by a file named "<folioFiscal>.xml" directly in
                // pathCarpeta. A file saved under any other name or folder counts as not
                // downloaded.
                String pathXml = pathCarpeta + Utils.Datos.separador + comprobantes[i].folioFiscal + ".xml";

                // The parameter `barraProgreso` is used here, not the field. The index `i` is
                // passed as the progress position.
                barraProgreso.actualizarEstado(i, "Descargando: " + comprobantes[i].folioFiscal);

                // Cancellation is checked once per comprobante, after the progress bar already
                // shows it; it ends the loop so the download tab is still closed.
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                // An XML already on disk is marked as downloaded and skipped, so rerunning after a
                // cancellation resumes without downloading again.
                if (File.Exists(pathXml))
                {
                    comprobantes[i].descargado = true;
                    comprobantes[i].xmlPath = pathXml;
                    continue;
                }

                try
                {
                    if (!String.IsNullOrEmpty(comprobantes[i].xmlUrl))
                    {
                        // `intento` counts from 0 while it is at most 3, so DescargarArchivo is
                        // called up to four times. It stops earlier as soon as the file appears.
                        int intento = 0;
                        while (!File.Exists(pathXml) && intento <= 3)
                        {
                            // If the download tab was closed, for example by the browser, a new
                            // one is opened. If even the new tab reports closed, the method
                            // returns at once, leaving the remaining comprobantes unprocessed.
                            if (paginaDescarga.IsClosed)
                            {
                                paginaDescarga = await browser.NewPageAsync();
                                if (paginaDescarga.IsClosed)
                                {
                                    await LogMD.AgregarMsg("Se cerro la pestaña de descargas inesperadamente, vuelva a intentar la descarga.", "", this.GetType().Name);
                                    return;
                                }
                            }

                            await DescargarArchivo(comprobantes[i].xmlUrl, paginaDescarga, pathCarpeta, comprobantes[i].folioFiscal);
                            if (File.Exists(pathXml))
                            {
                                comprobantes[i].descargado = true;
                                comprobantes[i].xmlPath = pathXml;
                            }
                            intento++;
                        }

                        // After four misses the comprobante is marked not downloaded and an
                        // exception carrying the attempt count is thrown. The catch below turns it
                        // into conError and msg on that comprobante.
                        if (!File.Exists(pathXml))
                        {
                            comprobantes[i].descargado = false;
                            comprobantes[i].xmlPath = null;
                            throw new Exception("No se descargó el comprobante despues de " + intento + " intento(s), vuelva a intentarlo mas tarde.");



                        }
                    }
                    else
                    {
                        // A comprobante without a link (xmlUrl null or empty) is reported through
                        // the same per-item error path and is not tried.
                        throw new Exception("El comprobante" + comprobantes[i].folioFiscal + " no cuenta enlace de descarga");
                    }
                 
                }
                catch (Exception ex)
                {
                    // Per-item errors are stored on the comprobante and logged. The loop then
                    // continues with the next one.
                    String msgerr = "Problema al descargar XML: ";
                    comprobantes[i].conError = true;
                    comprobantes[i].msg = msgerr + ex.ToString();
                    await LogMD.AgregarMsg(msgerr, ex.ToString(), this.GetType().Name);
                    Console.WriteLine(msgerr + ex.ToString());
                }
            }


            if (!paginaDescarga.IsClosed)
            {
                await paginaDescarga.CloseAsync();
            }

            

            return;
        }

        /// <summary>
        /// Sends the browser's downloads to the folder returned by Datos.CrearDirectorio and opens
        /// the URL. It returns once there are no partial .crdownload files left, or after
        /// tiempoEspera, so a file that exists afterwards is complete.
        /// </summary>
        private async Task DescargarArchivo(String url, IPage paginaDescarga, String pathCarpeta, String fileName)
        {
            // Creates pathCarpeta if needed, points the tab's downloads at the folder returned by
            // Datos.CrearDirectorio, opens the URL and then waits for the download to finish.
            if (!Directory.Exists(pathCarpeta))
            {
                Directory.CreateDirectory(pathCarpeta);
            }

            String downloadPath = Datos.CrearDirectorio(pathCarpeta);

            // DevTools Page.setDownloadBehavior command sent on the tab's session. It is sent on
            // every call, so each download goes to the folder returned by this call's
            // Datos.CrearDirectorio.
            await paginaDescarga.Client.SendAsync("Page.setDownloadBehavior", new
            {
                behavior = "allow",
                downloadPath
            });

            // Opening a link that serves a file can end the navigation with a NavigationException.
            // It is only written to the console, so the network-idle and .crdownload waits below
            // still run.
            try
            {
                await paginaDescarga.GoToAsync(url);


            }
            catch (NavigationException ex)
            {
               Console.WriteLine( ex.ToString());
            }



            // Lets the request that starts the download complete before the polling loop looks for
            // partial files.
            await paginaDescarga.WaitForNetworkIdleAsync();

            // Polls every 50 ms, for at most tiempoEspera, while any .crdownload file is present
            // in the download folder or its subfolders.
            Stopwatch espera = Stopwatch.StartNew();
            while ((File.Exists(pathCarpeta + Datos.separador + fileName + ".crdownload") || Directory.GetFiles(downloadPath, "*.crdownload", SearchOption.AllDirectories).Length > 0) && espera.ElapsedMilliseconds < Properties.Settings.Default.tiempoEspera)
            {
                await Task.Delay(50);
            }
        }

        /// <summary>
        /// Page check shared by several steps: throws ExcepcionSat when `pagina` has no element
        /// matching the selector. The calling method's general catch usually wraps that exception
        /// again.
        /// </summary>
        private async Task verificarPagina(string selector)
        {
            if (await pagina.QuerySelectorAsync(selector) == null)
            {
                throw new ExcepcionSat("No se ha cargado la pagina del SAT correctamente");
            }
        }

        /// <summary>
        /// Checks whether the portal session is still active without disturbing the main tab: it
        /// opens a temporary tab at urlsat and looks for the `anchorClose` link that IniciarSesion
        /// also tests. Every failure is reported as a SesionTerminadaExcepcion.
        /// </summary>
        async Task ServiceSat.verificarSesion()
        {
            Stopwatch tiempo = new Stopwatch();
            tiempo.Start();
            // Opened before the try so the finally block can always close it. If opening fails,
            // the exception propagates as-is and no timing is logged.
            IPage paginaPrueba = await browser.NewPageAsync();
            try
            {
                await LogMD.AgregarMsg("Verificando sesión", "", "");


                await paginaPrueba.GoToAsync(urlsat);

                // Without the link the page is treated as logged out, whatever it actually shows.
                if (await paginaPrueba.QuerySelectorAsync("a[id=anchorClose]") == null)
                {
                    throw new SesionTerminadaExcepcion("La sesión con el SAT ha expirado");
                }
            }
            catch (SesionTerminadaExcepcion ex)
            {
                // The expiry exception from the check above passes through unchanged instead of
                // being caught by the general handler below. `throw ex` restarts its stack trace
                // at this line.
                throw ex;
            }
            catch (Exception ex)
            {
                // Any other failure, such as a navigation timeout, is also reported as an expired
                // session, with the original exception kept inside.
                String msgerr = "La sesión ha expirado";
                await LogMD.AgregarMsg(msgerr, ex.ToString(), this.GetType().Name);
                throw new SesionTerminadaExcepcion(ex, msgerr);
            }
            finally
            {
                // Runs on success and failure alike, so the test tab never stays open and the
                // elapsed time is always logged.
                await paginaPrueba.CloseAsync();
                tiempo.Stop();
                await LogMD.AgregarMsg("Verificacion de sesión terminada en un tiempo de :" + Utils.Utils.calcularTiempoTranscurrido(tiempo), "", "");
            }

        }

    }
}
