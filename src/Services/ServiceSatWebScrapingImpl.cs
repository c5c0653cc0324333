/*
 * Drives a Chromium instance through PuppeteerSharp (headless unless Datos.dev is set) to log in
 * to the SAT invoice portal, search issued (emitidos) or received (recibidos) invoices, turn the
 * results table into Comprobante objects and download each invoice's XML. IniciarNavegador must
 * run first. It fetches the browser build, launches it and opens the main tab held in pagina,
 * which every later step shares. IniciarSesion then needs the captcha text that a user reads from
 * the image saved by ObtenerCaptcha. Each search method fills the form, clicks search and hands
 * over to ExtraerDatosTable, and DescargarComprobantes then walks that list in a second tab. Most
 * page failures are logged through LogMD and rethrown as ExcepcionSat, while BarraProgreso
 * receives status text along the way.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ModuloDescargas.Models.Objects;
using ModuloDescargas.Properties;
using ModuloDescargas.Utils;
using PuppeteerSharp;
using PuppeteerSharp.BrowserData;
using PuppeteerSharp.Input;
using PuppeteerSharp.Locators;
using PuppeteerSharp.Media;

namespace ModuloDescargas.Services
{
    internal class ServiceSatWebScrapingImpl : ServiceSat
    {
        /// <summary>
        /// Portal root used for the first navigation and the failed-login reload. It is also the
        /// prefix that ExtraerDatosTable puts in front of the relative download path taken from
        /// each row.
        /// </summary>
        private const string urlsat = "https://portalcfdi.facturaelectronica.sat.gob.mx/";
        /// <summary>
        /// Set by IniciarNavegador and closed by DetenerNavegador. DescargarComprobantes also opens
        /// its separate download tab from this browser.
        /// </summary>
        private IBrowser browser;
        /// <summary>
        /// The one main tab that login, navigation, search and table reading all act on in
        /// sequence. It is null until IniciarNavegador has run, so every other public method
        /// depends on that call coming first.
        /// </summary>
        private IPage pagina;
        private LaunchOptions launchOptions;
        private ViewPortOptions viewPortOptions;
        private BrowserFetcher browserFetcher;
        private BrowserFetcherOptions browserFetcherOptions;
        /// <summary>
        /// Filled by VerificarNavegador and read by IniciarNavegador for the executable path, so
        /// the two must run in that order.
        /// </summary>
        private InstalledBrowser installedBrowser;
        private ScreenshotOptions screenshotOptions;
        private ClickOptions clickOptions;
        private TypeOptions typeOptions;
        private BarraProgreso barraProgreso;

        public ServiceSatWebScrapingImpl(BarraProgreso barraProgreso)
        {
            // Full-page captures for the optional SAT log. Click and key delays come from user
            // settings, which slows input to a pace set by configuration.
            screenshotOptions = new ScreenshotOptions
            {
                FullPage = true,
                OptimizeForSpeed = true
            };
            clickOptions = new ClickOptions
            {
                Delay = Settings.Default.tiempoClick,
            };
            typeOptions = new TypeOptions
            {
                Delay = Settings.Default.tiempoTeclado,
            };
            // Fixed 1200x720 viewport that is applied to every page the launched browser opens by
            // default.
            viewPortOptions = new ViewPortOptions
            {
                Width = 1200,
                Height = 720,
            };
            // The constructor keeps this progress bar for status text. DescargarComprobantes
            // instead reports through the bar passed to it.
            this.barraProgreso = barraProgreso;
        }

        /// <summary>
        /// Makes sure a Chromium build is present under Datos.pathNavegador, downloading it if
        /// needed, and leaves it in installedBrowser. Elapsed time is logged and shown on the
        /// progress bar.
        /// </summary>
        private async Task VerificarNavegador()
        {
            string msgverificacion = "Verificando navegador...";
            barraProgreso.Reiniciar();
            barraProgreso.actualizarEstado(msgverificacion);
            await LogMD.AgregarMsg(msgverificacion);
            Stopwatch tiempo = new Stopwatch();
            tiempo.Start();
            browserFetcherOptions = new BrowserFetcherOptions
            {
                Path = Datos.pathNavegador,
                Browser = SupportedBrowser.Chromium,
            };
            browserFetcher = new BrowserFetcher(browserFetcherOptions);
            msgverificacion = "Descargando recursos necesarios.";
            barraProgreso.actualizarEstado(msgverificacion);
            await LogMD.AgregarMsg(msgverificacion);
            // Each supported Windows platform is pinned to its own fixed build identifier. Any
            // other platform stops here with an exception, which IniciarNavegador wraps as
            // ExcepcionSat.
            if (browserFetcher.Platform == Platform.Win32)
            {
                installedBrowser = await browserFetcher.DownloadAsync("1367782");
            }
            else if (browserFetcher.Platform == Platform.Win64)
            {
                installedBrowser = await browserFetcher.DownloadAsync("1399993");
            }
            else
            {
                throw new Exception("Plataforma no soportada: Debe de ser windows x32 o x64");
            }
            // A download can complete without leaving a usable executable. Checking the file here
            // turns that case into a clear error before LaunchAsync would fail less clearly.
            if (!File.Exists(installedBrowser.GetExecutablePath()))
            {
                throw new Exception("No se han descargados los recursos necesarios para la navegacion: Nav C");
            }
            tiempo.Stop();
            msgverificacion = "Termina en un tiempo de :" + Utils.Utils.calcularTiempoTranscurrido(tiempo);
            await LogMD.AgregarMsg(msgverificacion);
            barraProgreso.actualizarEstado(msgverificacion);
        }

        /// <summary>
        /// Saves a timestamped full-page JPEG under the logs folder, but only when the
        /// generarLogSAT setting is on. Any error is logged and swallowed, so a failed capture
        /// never interrupts the step that asked for it.
        /// </summary>
        private async Task CapturarPantalla()
        {
            try
            {
                if (Settings.Default.generarLogSAT)
                {
                    string carpetaSat = Datos.pathLogs + Datos.separador + "Capturas";
                    if (!Directory.Exists(carpetaSat))
                    {
                        Directory.CreateDirectory(carpetaSat);
                    }
                    // The name has one-second resolution, so two captures within the same second
                    // get the same file name.
                    string nameFile = "Captura " + DateTime.Now.ToString("dd-MM-yyyy HHmmss") + ".jpg";
                    await pagina.ScreenshotAsync(carpetaSat + Datos.separador + nameFile, screenshotOptions);
                    await LogMD.AgregarMsg(nameFile, "", "Log SAT activo");
                }
            }
            catch (Exception e)
            {
                await LogMD.AgregarMsg("Ocurrió un problema tomar log pagina del SAT.", e.ToString(), GetType().Name);
            }

        }

        /// <summary>
        /// Prepares the browser, opens the portal and waits until the RFC login field is visible
        /// and enabled. The portal is then ready for ObtenerCaptcha and IniciarSesion.
        /// </summary>
        public async Task IniciarNavegador()
        {
            try
            {
                await VerificarNavegador();
                await LogMD.AgregarMsg("Iniciando nav");
                barraProgreso.actualizarEstado("Iniciando...");
                // When Datos.dev is true the window is shown (Headless false), which allows
                // watching the steps.
                launchOptions = new LaunchOptions
                {
                    Headless = !Datos.dev,
                    ExecutablePath = installedBrowser.GetExecutablePath(),
                    DefaultViewport = viewPortOptions
                };
                browser = await Puppeteer.LaunchAsync(launchOptions);
                pagina = await browser.NewPageAsync();
                // Both page timeouts take the same tiempoEspera setting, so every wait on this tab
                // without an explicit timeout shares that limit.
                pagina.DefaultTimeout = Settings.Default.tiempoEspera;
                pagina.DefaultNavigationTimeout = Settings.Default.tiempoEspera;

                await pagina.GoToAsync(urlsat, new NavigationOptions { Timeout = Settings.Default.tiempoEspera });
                await CapturarPantalla();
                await verificarPagina("input[id=rfc]");
                barraProgreso.actualizarEstado("Listo!");
            }
            catch (TimeoutException te)
            {
                string msgerr = "Se ha excedido el tiempo de espera de la página del SAT.";
                await LogMD.AgregarMsg(msgerr, te.ToString(), GetType().Name);
                throw new ExcepcionSat(msgerr, te);
            }
            catch (Exception e)
            {
                string msgerr = "Ocurrió un problema al cargar la pagina del SAT.";
                await LogMD.AgregarMsg(msgerr, e.ToString(), GetType().Name);
                throw new ExcepcionSat(msgerr + "\n" + e.Message, e);
            }
        }

        /// <summary>
        /// Closes the browser only when it exists, is still open and is connected. Calling this
        /// before IniciarNavegador, or a second time, therefore does nothing beyond the log line,
        /// and close errors are only logged.
        /// </summary>
        public async Task DetenerNavegador()
        {
            try
            {
                await LogMD.AgregarMsg("Deteniendo navegador");
                if (browser != null && !browser.IsClosed && browser.IsConnected)
                {
                    await browser.CloseAsync();
                }
            }
            catch (Exception e)
            {
                await LogMD.AgregarMsg("Ocurrio un problema al cerrar el navegador", e.ToString(), GetType().Name);
            }
        }

        /// <summary>
        /// Fills the login form with the RFC, password and captcha, submits it and waits for the
        /// next navigation. Success is judged by whether the session-close anchor is present on the
        /// resulting page.
        /// </summary>
        public async Task IniciarSesion(string rfc, string pass, string captcha)
        {
            try
            {
                await LogMD.AgregarMsg("Intentando iniciar sesion en el SAT");
                barraProgreso.Reiniciar();
                barraProgreso.actualizarEstado("Ingresando información...");
                string selectorUser = "input[name=Ecom_User_ID]";
                string selectorPass = "input[name=Ecom_Password]";
                string selectorCaptcha = "input[name=userCaptcha]";
                string selectorBtnIngresar = "input[name=submit]";
                await pagina.TypeAsync(selectorUser, rfc, typeOptions);
                await pagina.TypeAsync(selectorPass, pass, typeOptions);
                await pagina.TypeAsync(selectorCaptcha, captcha, typeOptions);
                await CapturarPantalla();
                await pagina.ClickAsync(selectorBtnIngresar, clickOptions);
                barraProgreso.actualizarEstado("Esperando inicio de sesión del SAT...");
                await pagina.WaitForNavigationAsync(new NavigationOptions { Timeout = Settings.Default.tiempoEspera });
                await CapturarPantalla();
                string selectorPaginaPrincipal = "a[id=anchorClose]";
                var cerrarsesion = await pagina.QuerySelectorAsync(selectorPaginaPrincipal);
                // With no close-session anchor the login failed. If the portal shows its error
                // div, that text becomes the exception message. Otherwise the start page is loaded
                // again before a generic retry message is thrown.
                if (cerrarsesion == null)
                {
                    string selectorMsgError = "div[id=msgError]";
                    var divMensajeError = await pagina.QuerySelectorAsync(selectorMsgError);
                    if (divMensajeError != null)
                    {
                        throw new ExcepcionEsperada(await (await divMensajeError.GetPropertyAsync("innerText")).JsonValueAsync<string>());
                    }
                    else
                    {
                        await pagina.GoToAsync(urlsat, new NavigationOptions { Timeout = Settings.Default.tiempoEspera });
                        throw new ExcepcionEsperada("No se inicio sesión, intentelo nuevamente.");
                    }
                }
            }
            catch (ExcepcionEsperada)
            {
                throw;
            }
            catch (TimeoutException te)
            {
                string msgerr = "Se ha excedido el tiempo de espera de la página del SAT";
                await LogMD.AgregarMsg(msgerr, te.ToString(), GetType().Name);
                throw new ExcepcionSat(msgerr, te);
            }
            catch (Exception e)
            {
                string msgerr = "Ocurrió un problema al intentar iniciar sesión";
                await LogMD.AgregarMsg(msgerr, e.ToString(), GetType().Name);
                throw new ExcepcionSat(msgerr, e);
            }
        }

        /// <summary>
        /// Navigates the main tab to the portal's logout address. Errors propagate unchanged and
        /// are not logged here.
        /// </summary>
        public async Task CerrarSesion()
        {
            try
            {
                await LogMD.AgregarMsg("Cerrando sesion SAT");
                await pagina.GoToAsync("https://portalcfdi.facturaelectronica.sat.gob.mx/logout.aspx?salir=y", new NavigationOptions { Timeout = Settings.Default.tiempoEspera });
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// True loads the emitter query page and false loads the receiver query page. In both cases
        /// the date radio button must then become visible and enabled, which confirms the query
        /// form loaded.
        /// </summary>
        public async Task NavegaraEmitidosRecibidos(bool emitidosRecibidos)
        {
            try
            {
                barraProgreso.Reiniciar();
                barraProgreso.actualizarEstado("Navegando a " + (emitidosRecibidos ? "emitidos" : "recibidos"));
                await LogMD.AgregarMsg("Navegando a pagina de comprobantes " + (emitidosRecibidos ? "emitidos" : "recibidos"));
                string url;
                if (emitidosRecibidos)
                {
                    url = "https://portalcfdi.facturaelectronica.sat.gob.mx/ConsultaEmisor.aspx";
                }
                else
                {
                    url = "https://portalcfdi.facturaelectronica.sat.gob.mx/ConsultaReceptor.aspx";
                }
                await pagina.GoToAsync(url, new NavigationOptions { Timeout = Settings.Default.tiempoEspera });
                await CapturarPantalla();
                string rdoPorFecha = "input#ctl00_MainContent_RdoFechas";
                await verificarPagina(rdoPorFecha);
            }
            catch (TimeoutException te)
            {
                string msgerr = "Se ha excedido el tiempo de espera de la página del SAT";
                await LogMD.AgregarMsg(msgerr, te.ToString(), GetType().Name);
                throw new ExcepcionSat(msgerr, te);
            }
            catch (Exception e)
            {
                string msgerr = "Ocurrió un problema al cargar la pagina de " + (emitidosRecibidos ? "emitidos" : "recibidos");
                await LogMD.AgregarMsg(msgerr, e.ToString(), GetType().Name);
                throw new ExcepcionSat(msgerr, e);
            }
        }

        /// <summary>
        /// Saves the captcha image from the login page as a JPEG in the temp folder and returns its
        /// path, so the user can read it and pass the text to IniciarSesion.
        /// </summary>
        public async Task<string> ObtenerCaptcha()
        {
            string rutaCaptcha = "";
            try
            {
                barraProgreso.Reiniciar();
                barraProgreso.actualizarEstado("Obteniendo captcha...");
                // DateTime.Now.Ticks makes each call's file name distinct, so a new captcha never
                // overwrites an earlier one.
                rutaCaptcha = Datos.pathTemp + Datos.separador + "captcha" + DateTime.Now.Ticks.ToString() + ".jpg";
                string selectorCaptcha = "label[id=divCaptcha]";
                string selectorImg = "img";
                // If the captcha label or its img is missing, the null handle causes an exception
                // on the next call. The general catch reports that as a captcha failure.
                var divCaptcha = await pagina.QuerySelectorAsync(selectorCaptcha);
                var img = await divCaptcha.QuerySelectorAsync(selectorImg);
                await img.ScreenshotAsync(rutaCaptcha, new ElementScreenshotOptions { Type = ScreenshotType.Jpeg, Quality = 100, OptimizeForSpeed = true });
                barraProgreso.actualizarEstado("Listo!");
                return rutaCaptcha;
            }
            catch (TimeoutException te)
            {
                rutaCaptcha = "Se ha excedido el tiempo de espera de la página del SAT";
                await LogMD.AgregarMsg(rutaCaptcha, te.ToString(), GetType().Name);
                throw new ExcepcionSat(rutaCaptcha, te);
            }
            catch (Exception e)
            {
                rutaCaptcha = "Ocurrió un problema al obtener el captcha";
                await LogMD.AgregarMsg(rutaCaptcha, e.StackTrace, GetType().Name);
                throw new ExcepcionSat(rutaCaptcha, e);
            }
        }

        /// <summary>
        /// Switches the query form between search by date (true) and by folio (false). Before
        /// clicking, it waits for the date radio button, which serves as the sign that the query
        /// page is loaded.
        /// </summary>
        public async Task SeleccionarTipoBusqueda(bool fechaFolio)
        {
            try
            {
                barraProgreso.Reiniciar();
                barraProgreso.actualizarEstado("Busqueda por " + (fechaFolio ? "fecha" : "folio"));
                await LogMD.AgregarMsg("Seleccionando tipo de busqueda " + (fechaFolio ? "fecha" : "folio"));
                string selectorRdoFechas = "input#ctl00_MainContent_RdoFechas";
                string selectorRdoFolio = "input#ctl00_MainContent_RdoFolioFiscal";
                await verificarPagina(selectorRdoFechas);
                if (fechaFolio)
                {
                    await pagina.ClickAsync(selectorRdoFechas);
                }
                else
                {
                    await pagina.ClickAsync(selectorRdoFolio);
                }
                // Waits until network traffic started by the click goes quiet, within
                // tiempoEspera, so the screenshot and the next form step see the updated form.
                await pagina.WaitForNetworkIdleAsync(new WaitForNetworkIdleOptions { Timeout = Settings.Default.tiempoEspera });
                await CapturarPantalla();
            }
            catch (TimeoutException te)
            {
                string msgerr = "Se ha excedido el tiempo de espera de la página del SAT";
                await LogMD.AgregarMsg(msgerr, te.ToString(), GetType().Name);
                throw new ExcepcionSat(msgerr, te);
            }
            catch (Exception e)
            {
                string msgerr = "Ocurrió un problema cambiar el tipo de busqueda a " + (fechaFolio ? "fecha" : "folio");
                await LogMD.AgregarMsg(msgerr, e.ToString(), GetType().Name);
                throw new ExcepcionSat(msgerr, e);
            }
        }

        /// <summary>
        /// Fills the emitted-invoice date search with start and end date-times and any advanced
        /// filter, then clicks search and returns the parsed results. There is only a general
        /// catch, so a timeout here is reported with the generic search message.
        /// </summary>
        public async Task<ResultadoBusqueda> ObtenerComprobantesEmitidosxFecha(FiltroEmitidos filtro)
        {
            try
            {
                await LogMD.AgregarMsg("Iniciando busqueda de comprobantes emitidos por fecha ");
                await LogMD.AgregarMsg("Filtro: " + filtro);
                await verificarPagina("input#ctl00_MainContent_RdoFechas");

                var fInicial = filtro.FechaInicial;
                var fFinal = filtro.FechaFinal;

                // The date text box is written directly through script, always day first
                // (dd/MM/yyyy) whatever the machine's culture. Hour, minute and second are chosen
                // separately as option values with no leading zero, for example 9 rather than 09.
                await pagina.EvaluateExpressionAsync("document.getElementById('ctl00_MainContent_CldFechaInicial2_Calendario_text').value = \"" + fInicial.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) + "\"");
                // For example, a start time of 09:05:07 selects the option values "9", "5" and "7"
                // in the hour, minute and second lists.
                await pagina.SelectAsync("select[id=ctl00_MainContent_CldFechaInicial2_DdlHora]", fInicial.Hour.ToString());
                await pagina.SelectAsync("select[id=ctl00_MainContent_CldFechaInicial2_DdlMinuto]", fInicial.Minute.ToString());
                await pagina.SelectAsync("select[id=ctl00_MainContent_CldFechaInicial2_DdlSegundo]", fInicial.Second.ToString());

                await pagina.EvaluateExpressionAsync("document.getElementById('ctl00_MainContent_CldFechaFinal2_Calendario_text').value = \"" + fFinal.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) + "\"");
                await pagina.SelectAsync("select[id=ctl00_MainContent_CldFechaFinal2_DdlHora]", fFinal.Hour.ToString());
                await pagina.SelectAsync("select[id=ctl00_MainContent_CldFechaFinal2_DdlMinuto]", fFinal.Minute.ToString());
                await pagina.SelectAsync("select[id=ctl00_MainContent_CldFechaFinal2_DdlSegundo]", fFinal.Second.ToString());
                // The advanced filter is optional as a whole, and AgregarFiltroAvanzado skips each
                // empty field inside it.
                if (filtro.FiltroAvanzado != null)
                {
                    await AgregarFiltroAvanzado(filtro.FiltroAvanzado);
                }
                await CapturarPantalla();
                await pagina.ClickAsync("input[id=ctl00_MainContent_BtnBusqueda]", clickOptions);
                // True selects the emitted-invoice column layout when the table is read.
                return await ExtraerDatosTable(true);
            }
            catch (Exception e)
            {
                string msgerr = "Ocurrió un problema al buscar los comprobantes";
                await LogMD.AgregarMsg(msgerr, e.ToString(), GetType().Name);
                throw new ExcepcionSat(msgerr, e);
            }
        }

        /// <summary>
        /// Searches emitted invoices by folio fiscal. The UUID box is cleared before typing,
        /// because TypeAsync adds keystrokes to whatever text the field already holds.
        /// </summary>
        public async Task<ResultadoBusqueda> ObtenerComprobantesEmitidosxFolio(string filtro)
        {
            try
            {
                await LogMD.AgregarMsg("Iniciando busqueda de comprobantes emitidos por folio ");
                await LogMD.AgregarMsg("Folio: " + filtro);
                await verificarPagina("input#ctl00_MainContent_RdoFolioFiscal");
                await LimpiarInput("ctl00_MainContent_TxtUUID");
                await pagina.TypeAsync("input[id=ctl00_MainContent_TxtUUID]", filtro, typeOptions);
                await CapturarPantalla();
                await pagina.ClickAsync("input[id=ctl00_MainContent_BtnBusqueda]", clickOptions);
                return await ExtraerDatosTable(true);
            }
            catch (Exception e)
            {
                string msgerr = "Ocurrió un problema al buscar los comprobantes";
                await LogMD.AgregarMsg(msgerr, e.ToString(), GetType().Name);
                throw new ExcepcionSat(msgerr, e);
            }
        }

        /// <summary>
        /// Fills the received-invoice search with year, month, optional day, a start and end time,
        /// and any advanced filter, then submits it and parses the results with the
        /// received-invoice column layout.
        /// </summary>
        public async Task<ResultadoBusqueda> ObtenerComprobantesRecibidosxFecha(FiltroRecibidos filtro)
        {
            try
            {
                await LogMD.AgregarMsg("Iniciando busqueda de comprobantes recibidos por fecha ");
                await LogMD.AgregarMsg("Filtro: " + filtro);
                await verificarPagina("input#ctl00_MainContent_RdoFechas");

                // Year and month are chosen by typing into the drop-downs and pressing Enter,
                // rather than by SelectAsync on option values.
                await SeleccionarItemBox("select[id=DdlAnio]", filtro.Anio);
                await SeleccionarItemBox("select[id=ctl00_MainContent_CldFecha_DdlMes]", filtro.Mes);

                // When a day is given, a first search is run and the method waits for the results
                // or no-results panel. Only then does it wait for the day list to be visible and
                // enabled before filling it.
                if (!string.IsNullOrEmpty(filtro.Dia))
                {
                    await pagina.ClickAsync("input[id=ctl00_MainContent_BtnBusqueda]");
                    await pagina.WaitForNetworkIdleAsync(new WaitForNetworkIdleOptions { Timeout = Settings.Default.tiempoEspera });

                    Task waitResultadosTask = pagina.Locator("div[id=ctl00_MainContent_PnlResultados]").SetVisibility(VisibilityOption.Visible).SetTimeout(Settings.Default.tiempoEspera).WaitAsync();
                    Task waitSinResultadosTask = pagina.Locator("div[id=ctl00_MainContent_PnlNoResultados]").SetVisibility(VisibilityOption.Visible).SetTimeout(Settings.Default.tiempoEspera).WaitAsync();
                    // WhenAny returns when either wait ends, including by timeout. The finished
                    // task is not awaited, so even when both panels time out, the method goes on
                    // to fill the day.
                    await Task.WhenAny(new[] { waitResultadosTask, waitSinResultadosTask });

                    var locatorDia = pagina.Locator("select[id=ctl00_MainContent_CldFecha_DdlDia]");
                    await locatorDia.SetVisibility(VisibilityOption.Visible).SetWaitForEnabled(true).SetTimeout(Settings.Default.tiempoEspera).FillAsync(filtro.Dia);
                }

                // Only the time part of HoraInicial and HoraFinal is used. The hour, minute and
                // second option values carry no leading zero.
                var hInicial = filtro.HoraInicial;
                await pagina.SelectAsync("select[id=ctl00_MainContent_CldFecha_DdlHora]", hInicial.Hour.ToString());
                await pagina.SelectAsync("select[id=ctl00_MainContent_CldFecha_DdlMinuto]", hInicial.Minute.ToString());
                await pagina.SelectAsync("select[id=ctl00_MainContent_CldFecha_DdlSegundo]", hInicial.Second.ToString());

                var hFinal = filtro.HoraFinal;
                await pagina.SelectAsync("select[id=ctl00_MainContent_CldFecha_DdlHoraFin]", hFinal.Hour.ToString());
                await pagina.SelectAsync("select[id=ctl00_MainContent_CldFecha_DdlMinutoFin]", hFinal.Minute.ToString());
                await pagina.SelectAsync("select[id=ctl00_MainContent_CldFecha_DdlSegundoFin]", hFinal.Second.ToString());

                if (filtro.FiltroAvanzado != null)
                {
                    await AgregarFiltroAvanzado(filtro.FiltroAvanzado);
                }
                await CapturarPantalla();
                // The final submit goes through PresionarBoton, which hovers and focuses the
                // button before clicking. The emitted-invoice search clicks directly instead.
                await PresionarBoton("input[id=ctl00_MainContent_BtnBusqueda]");
                return await ExtraerDatosTable(false);
            }
            catch (Exception e)
            {
                string msgerr = "Ocurrió un problema al buscar los comprobantes";
                await LogMD.AgregarMsg(msgerr, e.ToString(), GetType().Name);
                throw new ExcepcionSat(msgerr, e);
            }
        }

        /// <summary>
        /// Opens a drop-down by hovering and clicking, types the wanted text and commits it with
        /// Enter. If the selector matches nothing, the null handle throws, and the calling search
        /// wraps that as ExcepcionSat.
        /// </summary>
        private async Task SeleccionarItemBox(string idItem, string value)
        {
            IElementHandle box = await pagina.QuerySelectorAsync(idItem);
            await box.HoverAsync();
            await box.ClickAsync();
            await box.TypeAsync(value);
            await box.PressAsync("Enter");
        }

        /// <summary>
        /// Hovers, focuses, then clicks with the configured delay. A missing element throws through
        /// the null handle, just as in SeleccionarItemBox.
        /// </summary>
        private async Task PresionarBoton(string idItem)
        {
            IElementHandle btn = await pagina.QuerySelectorAsync(idItem);
            await btn.HoverAsync();
            await btn.FocusAsync();
            await btn.ClickAsync(clickOptions);
        }

        /// <summary>
        /// Received-invoice counterpart of the emitted folio search. It clears and types the UUID,
        /// then parses results with the received-invoice column layout.
        /// </summary>
        public async Task<ResultadoBusqueda> ObtenerComprobantesRecibidosxFolio(string filtro)
        {
            try
            {
                await LogMD.AgregarMsg("Iniciando busqueda de comprobantes recibidos por folio ");
                await LogMD.AgregarMsg("Folio: " + filtro);
                await verificarPagina("input#ctl00_MainContent_RdoFolioFiscal");

                await LimpiarInput("ctl00_MainContent_TxtUUID");
                await pagina.TypeAsync("input[id=ctl00_MainContent_TxtUUID]", filtro, typeOptions);
                await CapturarPantalla();
                await pagina.ClickAsync("input[id=ctl00_MainContent_BtnBusqueda]", clickOptions);
                return await ExtraerDatosTable(false);
            }
            catch (Exception e)
            {
                string msgerr = "Ocurrió un problema al buscar los comprobantes";
                await LogMD.AgregarMsg(msgerr, e.ToString(), GetType().Name);
                throw new ExcepcionSat(msgerr, e);
            }
        }

        /// <summary>
        /// Applies only the advanced-filter fields that are non-empty: counterpart RFC, third-party
        /// RFC, invoice state, cancellation status and complement.
        /// </summary>
        private async Task AgregarFiltroAvanzado(FiltroAvanzado filtroAvanzado)
        {
            await LogMD.AgregarMsg("Agregando filtro avanzado :" + filtroAvanzado);
            if (!string.IsNullOrEmpty(filtroAvanzado.Rfc))
            {
                string selectorRFC = "input[id=ctl00_MainContent_TxtRfcReceptor]";
                await pagina.TypeAsync(selectorRFC, filtroAvanzado.Rfc, typeOptions);
            }
            if (!string.IsNullOrEmpty(filtroAvanzado.RfcCuentaTercero))
            {
                string selectorRFCTercero = "input[id=ctl00_MainContent_TxtRfcTercero]";
                await pagina.TypeAsync(selectorRFCTercero, filtroAvanzado.RfcCuentaTercero, typeOptions);
            }
            if (!string.IsNullOrEmpty(filtroAvanzado.EstadoComprobante))
            {
                string selectorDdlEstadoComprobante = "select[id=ctl00_MainContent_DdlEstadoComprobante]";
                await pagina.SelectAsync(selectorDdlEstadoComprobante, filtroAvanzado.EstadoComprobante);
                // Once a state is chosen, this waits for the ddlVigente list with the tab's
                // default timeout. That happens even when no cancellation status was requested,
                // and a timeout throws and fails the whole search.
                var divEstatusCancelacion = await pagina.WaitForSelectorAsync("select[id=ddlVigente]");
                if (!string.IsNullOrEmpty(filtroAvanzado.EstatusCancelacion) && divEstatusCancelacion != null)
                {
                    await pagina.SelectAsync("select[id=ddlVigente]", filtroAvanzado.EstatusCancelacion);
                }
            }
            if (!string.IsNullOrEmpty(filtroAvanzado.Complemento))
            {
                string selectorDdlComplementos = "select[id=ddlComplementos]";
                await pagina.SelectAsync(selectorDdlComplementos, filtroAvanzado.Complemento);
            }
        }

        /// <summary>
        /// Waits for the search outcome and either returns the portal's message or reads every
        /// table row into a Comprobante. The flag chooses emitted (true) or received (false) column
        /// offsets. The returned object always exists, and on error or no-results paths it only
        /// carries msg.
        /// </summary>
        private async Task<ResultadoBusqueda> ExtraerDatosTable(bool emitidosRecibidos)
        {
            ResultadoBusqueda resultadoBusqueda = new ResultadoBusqueda();
            await pagina.WaitForNetworkIdleAsync(new WaitForNetworkIdleOptions { Timeout = Settings.Default.tiempoEspera });

            Task waitResultadosTask = pagina.Locator("div[id=ctl00_MainContent_PnlResultados]").SetVisibility(VisibilityOption.Visible).SetTimeout(Settings.Default.tiempoEspera).WaitAsync();
            Task waitSinResultadosTask = pagina.Locator("div[id=ctl00_MainContent_PnlNoResultados]").SetVisibility(VisibilityOption.Visible).SetTimeout(Settings.Default.tiempoEspera).WaitAsync();
            Task waitValidacionTask = pagina.Locator("div[id=ctl00_MainContent_ValidationSummary1]").SetVisibility(VisibilityOption.Visible).SetTimeout(Settings.Default.tiempoEspera).WaitAsync();
            // The search ends in one of three panels: results, no results, or a validation
            // summary. Whichever becomes visible first decides the branch; if the first to end
            // failed (none appeared in time), its error is raised. The two losing waits keep
            // running until their own timeout; they are not awaited.
            var task = await Task.WhenAny(new[] { waitResultadosTask, waitSinResultadosTask, waitValidacionTask });
            await task;

            if (task == waitValidacionTask)
            {
                // A validation summary means the form was rejected. Its visible text is returned
                // in msg with an empty invoice list.
                string msgValidacion = await (await (await pagina.QuerySelectorAsync("div[id=ctl00_MainContent_ValidationSummary1]")).GetPropertyAsync("innerText")).JsonValueAsync<string>();
                await LogMD.AgregarMsg(msgValidacion);
                resultadoBusqueda.msg = msgValidacion;
                return resultadoBusqueda;
            }
            else if (task == waitSinResultadosTask)
            {
                await LogMD.AgregarMsg("No hay resultados de la busqueda, intente con otros parametros.");
                string msgValidacion = await (await (await pagina.QuerySelectorAsync("div[id=ctl00_MainContent_PnlNoResultados]")).GetPropertyAsync("innerText")).JsonValueAsync<string>();
                await LogMD.AgregarMsg(msgValidacion);
                resultadoBusqueda.msg = msgValidacion;
                return resultadoBusqueda;
            }

            await LogMD.AgregarMsg("Iniciando reconocimiento del resultado de la consulta: " + (emitidosRecibidos ? "emitidos" : "recibidos"));

            await CapturarPantalla();

            // The limit notice can sit alongside the results. When it is present, limite is set
            // and its text goes into msg, while the rows shown are still parsed below.
            IElementHandle avisoLimite = await pagina.QuerySelectorAsync("div[id=ctl00_MainContent_PnlLimiteRegistros]");
            if (avisoLimite != null)
            {
                string msgLimite = await (await avisoLimite.GetPropertyAsync("innerText")).JsonValueAsync<string>();
                resultadoBusqueda.limite = true;
                resultadoBusqueda.msg = msgLimite;
                await LogMD.AgregarMsg(msgLimite);
            }

            Stopwatch stopwatch = Stopwatch.StartNew();
            List<string[]> listaComprobantesSAT = new List<string[]>();
            try
            {
                // The script returns an empty array when the table is absent. Otherwise it returns
                // one array per row: index 0 holds the onclick of the row's download span, or an
                // empty string when there is none, and the cell texts follow. Inside this verbatim
                // string, a doubled quote becomes a single quote character, so the script receives
                // an empty JS string literal.
                string jscriptExtraerTable = @"(async () => {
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
                listaComprobantesSAT = await pagina.EvaluateExpressionAsync<List<string[]>>(jscriptExtraerTable);
            }
            catch (Exception e)
            {
                string msgerr = e.StackTrace.ToString();
                await LogMD.AgregarMsg(msgerr);
                throw;
            }
            stopwatch.Stop();
            await LogMD.AgregarMsg($"Lectura de resultados terminada: {Utils.Utils.calcularTiempoTranscurrido(stopwatch)}");
            // Null or empty covers a missing table. The result is returned with whatever msg the
            // limit notice set, or none.
            if (listaComprobantesSAT == null || !listaComprobantesSAT.Any())
            {
                await LogMD.AgregarMsg("Tabla sin contenido");
                return resultadoBusqueda;
            }
            // The first table row is not counted or parsed as an invoice, so the count is rows
            // minus one and the loop below starts at 1.
            await LogMD.AgregarMsg("Comprobantes encontrados = " + (listaComprobantesSAT.Count() - 1));
            await LogMD.AgregarMsg("Procesando resultados");

            stopwatch = Stopwatch.StartNew();
            try
            {
                // The script adds the onclick entry at index 0, and field k of a row sits at k +
                // offset. For emitted rows (offset 9) the folio is at 10, the issue date at 15 and
                // FolioSustitucion at 27, so a row needs 28 entries. For received rows (offset 8)
                // the highest index read is 24. A shorter row throws and fails the whole read.
                int numEspaciosIgnorados = emitidosRecibidos ? 9 : 8;
                for (var i = 1; i < listaComprobantesSAT.Count(); i++)
                {
                    var infoSat = listaComprobantesSAT[i];
                    if (Settings.Default.generarLogSAT)
                    {
                        await LogMD.AgregarMsg("[" + i + "] -> " + infoSat.Length + " | " + infoSat[6 + numEspaciosIgnorados] + " | " + infoSat[12 + numEspaciosIgnorados] + " | " + infoSat[1 + numEspaciosIgnorados]);
                    }
                    Comprobante comp = new Comprobante();
                    comp.emitidoRecibido = emitidosRecibidos;
                    comp.folioFiscal = infoSat[1 + numEspaciosIgnorados];
                    // The onclick text has its fixed prefix and suffix stripped, and the rest is
                    // appended to the portal root. For example, "return
                    // AccionCfdi('p','Recuperacion');" becomes urlsat + "p". A row without a
                    // download span keeps xmlUrl unset and is only logged.
                    if (infoSat[0] != null && infoSat[0].Length > 0)
                    {
                        string xmlUrl = infoSat[0];
                        xmlUrl = xmlUrl.Replace("return AccionCfdi('", "");
                        xmlUrl = xmlUrl.Replace("','Recuperacion');", "");
                        xmlUrl = urlsat + xmlUrl;
                        comp.xmlUrl = xmlUrl;
                    }
                    else
                    {
                        await LogMD.AgregarMsg("El comprobante " + comp.folioFiscal + " no contiene URL de descarga XML");
                    }
                    comp.rfcEmisor = infoSat[2 + numEspaciosIgnorados];
                    comp.nombreEmisor = infoSat[3 + numEspaciosIgnorados];
                    comp.rfcReceptor = infoSat[4 + numEspaciosIgnorados];
                    comp.nombreReceptor = infoSat[5 + numEspaciosIgnorados];
                    string fechaEmision = infoSat[6 + numEspaciosIgnorados];
                    // Portal dates are parsed with the en-US culture regardless of the machine's
                    // culture. A malformed date throws here, and the catch below logs it and
                    // fails the search.
                    comp.fechaEmision = DateTime.Parse(fechaEmision, new CultureInfo("en-US", true));
                    string fechaCertificacion = infoSat[7 + numEspaciosIgnorados];
                    comp.fechaCertificacion = DateTime.Parse(fechaCertificacion, new CultureInfo("en-US", true));
                    comp.pac = infoSat[8 + numEspaciosIgnorados];
                    comp.total = infoSat[9 + numEspaciosIgnorados];
                    comp.efectoComprobante = infoSat[10 + numEspaciosIgnorados];
                    comp.estatusCancelacion = infoSat[11 + numEspaciosIgnorados];
                    string sVigente = infoSat[12 + numEspaciosIgnorados];
                    // Trimmed and lower-cased before comparing, so "Vigente " counts as current,
                    // while any other text such as "Cancelado" gives false.
                    comp.vigente = sVigente.Trim().ToLower().Equals("vigente");
                    comp.estatusProcesoCancelacion = infoSat[13 + numEspaciosIgnorados];
                    string fechaSolicitudCancelacion = infoSat[14 + numEspaciosIgnorados];
                    // The cancellation request and process dates are often blank. They are parsed
                    // only when present and are otherwise left at their default.
                    if (!string.IsNullOrEmpty(fechaSolicitudCancelacion))
                    {
                        comp.fechaSolicitudCancelacion = DateTime.Parse(fechaSolicitudCancelacion, new CultureInfo("en-US", true));
                    }
                    string fechaProceso = infoSat[15 + numEspaciosIgnorados];
                    if (!string.IsNullOrEmpty(fechaProceso))
                    {
                        comp.fechaProcesoCancelacion = DateTime.Parse(fechaProceso, new CultureInfo("en-US", true));
                    }
                    comp.rfcCuentaTerceros = infoSat[16 + numEspaciosIgnorados];
                    // Only the emitted layout has the motivo and substitution folio columns.
                    // Received rows stop at the third-party RFC.
                    if (emitidosRecibidos)
                    {
                        comp.motivo = infoSat[17 + numEspaciosIgnorados];
                        comp.FolioSustitucion = infoSat[18 + numEspaciosIgnorados];
                    }
                    resultadoBusqueda.comprobantes.Add(comp);
                }
            }
            catch (Exception e)
            {
                await LogMD.AgregarMsg("Problema procesar informacion consultada -> " + e.StackTrace);
                await LogMD.AgregarMsg("Problema procesar informacion consultada -> " + e.StackTrace.ToString());
                throw;
            }
            stopwatch.Stop();
            await LogMD.AgregarMsg($"Procesando resultados terminada: {Utils.Utils.calcularTiempoTranscurrido(stopwatch)}");
            return resultadoBusqueda;
        }

        /// <summary>
        /// Triple-clicks the input so its whole text is selected, then Backspace deletes it.
        /// Without this step a new folio would be typed after the old one.
        /// </summary>
        private async Task LimpiarInput(string idSelector)
        {
            await pagina.ClickAsync("input[id=" + idSelector + "]", new ClickOptions { Count = 3, Delay = 100 });
            await pagina.Keyboard.PressAsync("Backspace", new PressOptions { Delay = 500 });
        }

        /// <summary>
        /// Lists years as strings, starting one year after the start year and ending at the current
        /// year. For a current year 15 years past the start, the loop runs i = 1..15 and yields 15
        /// entries, so the start year itself is not included.
        /// </summary>
        public async Task<List<string>> ObtenerAnios()
        {
            List<string> listaanios = new List<string>();
            await Task.Run(() =>
            {
                DateTime start = new DateTime(2010, 1, 1);
                DateTime end = DateTime.Now;
                var anios = end.Year - start.Year;
                for (int i = 1; i <= anios; i++)
                {
                    listaanios.Add(start.AddYears(i).Year.ToString());
                }
            });
            return listaanios;
        }
        /// <summary>
        /// Month numbers "1" to "12" without leading zeros, which matches how the search fills its
        /// drop-downs.
        /// </summary>
        public async Task<List<string>> ObtenerMeses()
        {
            List<string> listmeses = new List<string>();
            await Task.Run(() =>
            {
                foreach (var num in Enumerable.Range(1, 12))
                {
                    listmeses.Add(num.ToString());
                }
            });
            return listmeses;
        }

        /// <summary>
        /// The first entry is an empty string, which means no day;
        /// ObtenerComprobantesRecibidosxFecha skips the day step when given it. For February of a
        /// leap year the list holds "" plus "1".."29", 30 entries in all. A month outside 1..12
        /// makes DaysInMonth throw, and awaiting the task rethrows that.
        /// </summary>
        public async Task<List<string>> ObtenerDias(int mes, int anio)
        {
            List<string> listadias = new List<string>();
            await Task.Run(() =>
            {
                listadias.Add("");//agregamos el valor por default
                int daysInMonth = DateTime.DaysInMonth(anio, mes);
                foreach (var num in Enumerable.Range(1, daysInMonth))
                {
                    listadias.Add(num.ToString());
                }
            });
            return listadias;
        }

        /// <summary>
        /// Fixed state choices, where "-1" stands for the unselected placeholder.
        /// AgregarFiltroAvanzado skips a state only when the string is empty, not when it is "-1".
        /// </summary>
        public async Task<List<ItemOpcion>> ObtenerEstadosComp()
        {
            List<ItemOpcion> list = new List<ItemOpcion>();
            string strDefault = "Seleccione un valor...";
            await Task.Run(() =>
            {
                list.Add(new ItemOpcion("-1", strDefault));
                list.Add(new ItemOpcion("0", "Cancelado"));
                list.Add(new ItemOpcion("1", "Vigente"));
            });
            return list;
        }

        /// <summary>
        /// Fixed cancellation-status choices with "-1" as the placeholder. The values are not in
        /// numeric order, and the list order is the display order.
        /// </summary>
        public async Task<List<ItemOpcion>> ObtenerEstatusComp()
        {
            List<ItemOpcion> list = new List<ItemOpcion>();
            string strDefault = "Seleccione un valor...";
            await Task.Run(() =>
            {
                list.Add(new ItemOpcion("-1", strDefault));
                list.Add(new ItemOpcion("1", "En Proceso"));
                list.Add(new ItemOpcion("4", "Rechazada "));
                list.Add(new ItemOpcion("5", "Plazo vencido"));
                list.Add(new ItemOpcion("0", "Sin proceso"));
            });
            return list;
        }

        /// <summary>
        /// Fixed complement choices with "-1" as the placeholder. Some labels appear twice with
        /// different values, for example "Terceros", so a choice must be identified by its value
        /// and not by its label.
        /// </summary>
        public async Task<List<ItemOpcion>> ObtenerComplementos()
        {
            List<ItemOpcion> list = new List<ItemOpcion>();
            string strDefault = "Seleccione un valor...";
            await Task.Run(() =>
            {
                list.Add(new ItemOpcion("-1", strDefault));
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
        /// Downloads each invoice XML into pathCarpeta as &lt;folio&gt;.xml using a separate tab,
        /// so the search page stays intact. A file that already exists counts as downloaded and is
        /// not fetched again. Failures are recorded on the invoice and the loop moves on.
        /// Cancellation is checked once per invoice and ends the loop, closing the download tab.
        /// </summary>
        public async Task DescargarComprobantes(List<Comprobante> comprobantes, string pathCarpeta, BarraProgreso barraProgreso, CancellationToken cancellationToken)
        {
            if (comprobantes == null || !comprobantes.Any())
            {
                return;
            }
            // A separate tab is used so the main tab keeps the search results. Both timeouts are
            // set to tiempoEspera just as on the main tab.
            IPage paginaDescarga = await browser.NewPageAsync();
            paginaDescarga.DefaultTimeout = Settings.Default.tiempoEspera;
            paginaDescarga.DefaultNavigationTimeout = Settings.Default.tiempoEspera;
            for (int i = 0; i < comprobantes.Count; i++)
            {
                string pathXml = pathCarpeta + Datos.separador + comprobantes[i].folioFiscal + ".xml";
                // Progress uses the barraProgreso parameter, not the field of the same name, and
                // is updated before the cancellation check. A cancelled run therefore still shows
                // the invoice it stopped at.
                barraProgreso.actualizarEstado(i, "Descargando: " + comprobantes[i].folioFiscal);
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }
                if (File.Exists(pathXml))
                {
                    comprobantes[i].descargado = true;
                    comprobantes[i].xmlPath = pathXml;
                }
                else
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(comprobantes[i].xmlUrl))
                        {
                            // intento starts at 0 and the loop continues while it is at most 3, so
                            // an invoice gets up to four attempts. The loop ends early as soon as
                            // the XML file exists.
                            int intento = 0;
                            while (!File.Exists(pathXml) && intento <= 3)
                            {
                                // If the download tab was closed, a new one is opened. If that one
                                // also reports closed, the method returns at once, leaving the
                                // remaining invoices untouched and skipping the final tab close.
                                if (paginaDescarga.IsClosed)
                                {
                                    paginaDescarga = await browser.NewPageAsync();
                                    if (paginaDescarga.IsClosed)
                                    {
                                        await LogMD.AgregarMsg("Se cerro la pestaña de descargas inesperadamente, vuelva a intentar la descarga.", "", GetType().Name);
                                        return;
                                    }
                                }
                                await DescargarArchivo(comprobantes[i].xmlUrl, paginaDescarga, pathCarpeta, comprobantes[i].folioFiscal);
                                if (File.Exists(pathXml))
                                {
                                    comprobantes[i].descargado = true;
                                    comprobantes[i].xmlPath = pathXml;
                                }
                                intento += 1;
                            }
                            // After four failed attempts the invoice is marked not downloaded and
                            // the message reports 4 attempts. The throw goes to the per-invoice
                            // catch below, so the loop moves on to the next invoice.
                            if (!File.Exists(pathXml))
                            {
                                comprobantes[i].descargado = false;
                                comprobantes[i].xmlPath = null;
                                throw new Exception("No se descargó el comprobante despues de " + intento + " intento(s), vuelva a intentarlo mas tarde.");
                            }
                        }
                        else
                        {
                            throw new Exception("El comprobante" + comprobantes[i].folioFiscal + " no cuenta enlace de descarga");
                        }
                    }
                    catch (Exception e)
                    {
                        string msgerr = "Problema al descargar XML: ";
                        // Per-invoice failures, including a missing download URL, are recorded on
                        // the invoice as conError plus msg and are logged, rather than stopping
                        // the whole batch.
                        comprobantes[i].conError = true;
                        comprobantes[i].msg = msgerr + e.ToString();
                        await LogMD.AgregarMsg(msgerr, e.ToString(), GetType().Name);
                        Console.WriteLine(msgerr + e.ToString());
                    }
                }
            }
            // Closes the download tab after a normal finish or a cancellation.
            if (!paginaDescarga.IsClosed)
            {
                await paginaDescarga.CloseAsync();
            }
        }

        /// <summary>
        /// Points the given tab's downloads at a folder, opens the download URL and waits for
        /// network idle and for partial files to vanish. It does not check the result itself; the
        /// caller decides success by whether &lt;folio&gt;.xml exists.
        /// </summary>
        private async Task DescargarArchivo(string url, IPage paginaDescarga, string pathCarpeta, string fileName)
        {
            if (!Directory.Exists(pathCarpeta))
            {
                Directory.CreateDirectory(pathCarpeta);
            }
            // The path returned by Datos.CrearDirectorio is the folder the browser is told to save
            // into, and the partial-file scan below searches it.
            string downloadPath = Datos.CrearDirectorio(pathCarpeta);
            // Raw DevTools Protocol command on this tab's session: behavior "allow" lets the
            // browser save downloads into downloadPath.
            await paginaDescarga.Client.SendAsync("Page.setDownloadBehavior", new
            {
                behavior = "allow",
                downloadPath = downloadPath
            });
            try
            {
                await paginaDescarga.GoToAsync(url, new NavigationOptions { Timeout = Settings.Default.tiempoEspera });
            }
            catch (NavigationException e)
            {
                Console.WriteLine(e.ToString());
            }
            await paginaDescarga.WaitForNetworkIdleAsync(new WaitForNetworkIdleOptions { Timeout = Settings.Default.tiempoEspera });
            // Chromium writes partial downloads as .crdownload files. This polls every 50 ms until
            // none remain in the download folder tree, for at most tiempoEspera.
            Stopwatch espera = Stopwatch.StartNew();
            while ((File.Exists(pathCarpeta + Datos.separador + fileName + ".crdownload") || Directory.GetFiles(downloadPath, "*.crdownload", SearchOption.AllDirectories).Length != 0) && espera.ElapsedMilliseconds < Settings.Default.tiempoEspera)
            {
                await Task.Delay(50);
            }
        }

        /// <summary>
        /// Waits up to tiempoEspera for the selector to be visible and enabled, and it is the main
        /// check that the expected SAT page is on screen. A wait that runs out raises an error, and
        /// a null handle becomes ExcepcionSat.
        /// </summary>
        private async Task verificarPagina(string selector)
        {
            IJSHandle element = await pagina.Locator(selector).SetVisibility(VisibilityOption.Visible).SetWaitForEnabled(true).SetTimeout(Settings.Default.tiempoEspera).WaitHandleAsync();
            if (element == null)
            {
                throw new ExcepcionSat("No se ha cargado la pagina del SAT correctamente");
            }
        }
    }
}
