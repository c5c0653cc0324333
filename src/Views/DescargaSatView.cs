/*
 * Main download window: two radio pairs choose issued or received invoices and date or folio
 * search, which decides which of three overlapping criteria panels shows. A filter group adds
 * optional conditions to date searches. Every action runs through Ejecutar, which locks the
 * controls, calls DescargaSatController and shows errors; search results live in comprobantes and
 * are redrawn into the grid. Closing cancels a running download before calling controller.Salir.
 */
using ModuloDescargas.Controllers;
using ModuloDescargas.Models.Objects;
using ModuloDescargas.Properties;
using ModuloDescargas.Services;
using ModuloDescargas.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ModuloDescargas.Views
{
    /// <summary>
    /// Searches the SAT portal for issued or received invoices, verifies them against the server
    /// and downloads and imports them, through DescargaSatController.
    /// </summary>
    public class DescargaSatView : Form
    {
        private readonly DescargaSatController controller;
        private readonly Empresa empresa;
        /// <summary>
        /// Set only while a download runs; Cargando, btndetener_Click and the closing handler read
        /// it to tell whether one is in progress.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// Current results: a search replaces the list and ReiniciarTabla empties it. Verification
        /// and download are given this list, and the grid is redrawn from it afterwards.
        /// </summary>
        private List<Comprobante> comprobantes = new List<Comprobante>();
        private Label lbempresa;
        private Panel paneltipo;
        private RadioButton rdoemitidos;
        private RadioButton rdorecibidos;
        private Panel panelopcion;
        private RadioButton rdofecha;
        private RadioButton rdofolio;
        private Panel panelemitidos;
        private DateTimePicker dtpfechainicial;
        private DateTimePicker dtpfechafinal;
        private Panel panelrecibidos;
        private ComboBox cmbanio;
        private ComboBox cmbmes;
        private ComboBox cmbdia;
        private DateTimePicker dtphorainicial;
        private DateTimePicker dtphorafinal;
        private Panel panelfolio;
        private TextBox txtfolio;
        private GroupBox groupfiltro;
        private TextBox txtrfc;
        private TextBox txtrfctercero;
        private ComboBox cmbestado;
        private ComboBox cmbestatus;
        private ComboBox cmbcomplemento;
        private Button btnbuscar;
        private Button btnverificar;
        private Button btndescargar;
        private Button btndetener;
        private Button btnsalir;
        private DataGridView tabla;
        private ProgressBar barprogreso;
        private Label msgestado;

        public DescargaSatView(ServiceSat serviceSat, Empresa empresa)
        {
            InitializeComponent();
            this.empresa = empresa;
            // Progress<T> posts each report to the UI thread that built it, so Progreso can change
            // controls whichever thread the controller reports from.
            BarraProgreso barra = new BarraProgreso(new Progress<InfoProgreso>(Progreso));
            controller = new DescargaSatController(serviceSat, empresa, barra);
        }

        private async void DescargaSatView_Load(object sender, EventArgs e)
        {
            lbempresa.Text = empresa.ToString();
            await Ejecutar("cargar la página de descargas", async () =>
            {
                // The page is first set to issued invoices by date, matching the radio buttons'
                // initial state, before the lists are read from it.
                await controller.IrEmitidosRecibidos(true);
                await controller.SeleccionarOpcionBusqueda(true);
                cmbanio.Items.AddRange((await controller.CargarAnios()).ToArray());
                cmbmes.Items.AddRange((await controller.CargarMeses()).ToArray());
                cmbestado.Items.AddRange((await controller.CargarEstadosComp()).ToArray());
                cmbestatus.Items.AddRange((await controller.CargarEstatusComp()).ToArray());
                cmbcomplemento.Items.AddRange((await controller.CargarComplementos()).ToArray());
                // Selecting the year fires the day loader, which returns early while no month is
                // selected; the month selection then loads the days. Month - 1 treats the list as
                // twelve months starting in January, so March gives index 2.
                cmbanio.SelectedIndex = cmbanio.Items.Count - 1;
                cmbmes.SelectedIndex = DateTime.Now.Month - 1;
                cmbestado.SelectedIndex = 0;
                cmbestatus.SelectedIndex = 0;
                cmbcomplemento.SelectedIndex = 0;
                ReiniciarTabla();
            });
        }

        private async void DescargaSatView_FormClosing(object sender, FormClosingEventArgs e)
        {
            // e.Cancel only counts if it is set before this async void handler's first await, so
            // the question is asked synchronously. Salir then runs after closing is allowed, and
            // the form does not wait for it.
            if (cancellationTokenSource != null)
            {
                if (MessageBox.Show("Se cancelará la descarga actual\n¿Esta seguro que desea salir? ", "¿Salir?", MessageBoxButtons.OKCancel) != DialogResult.OK)
                {
                    e.Cancel = true;
                    return;
                }
                cancellationTokenSource.Cancel();
            }
            await controller.Salir();
        }

        private async void rdoemitidos_CheckedChanged(object sender, EventArgs e)
        {
            // Both radio buttons raise the event; only the one being checked reloads the page.
            if (!((RadioButton)sender).Checked) return;
            await Ejecutar("cambiar de página", async () =>
            {
                // Both choices are passed so the page matches the buttons; the grid is reset
                // because its columns depend on the invoice type.
                await controller.RecargarPagina(rdoemitidos.Checked, rdofecha.Checked);
                ReiniciarTabla();
            });
        }

        private async void rdofecha_CheckedChanged(object sender, EventArgs e)
        {
            if (!((RadioButton)sender).Checked) return;
            await Ejecutar("cambiar el tipo de búsqueda", async () =>
            {
                await controller.SeleccionarOpcionBusqueda(rdofecha.Checked);
                ReiniciarTabla();
            });
        }

        private async void cmbmes_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cmbanio.SelectedIndex < 0 || cmbmes.SelectedIndex < 0) return;
            await Ejecutar("cargar los días", async () =>
            {
                cmbdia.Items.Clear();
                // The days come from the portal for the chosen month and year, and the first one
                // is selected; an empty list would make that selection throw.
                cmbdia.Items.AddRange((await controller.CargarDias(cmbmes.Text, cmbanio.Text)).ToArray());
                cmbdia.SelectedIndex = 0;
            });
        }

        private async void btnbuscar_Click(object sender, EventArgs e)
        {
            await Ejecutar("buscar los comprobantes", async () =>
            {
                ResultadoBusqueda resultado;
                // Folio search uses only the folio text, not the dates or the filter group; the
                // type radio picks the issued or received call.
                if (rdofolio.Checked)
                {
                    resultado = rdoemitidos.Checked ? await controller.BuscarComprobantesEmitidos(txtfolio.Text) : await controller.BuscarComprobantesRecibidos(txtfolio.Text);
                }
                else if (rdoemitidos.Checked)
                {
                    resultado = await controller.BuscarComprobantesEmitidos(new FiltroEmitidos(dtpfechainicial.Value, dtpfechafinal.Value, ObtenerFiltroAvanzado()));
                }
                else
                {
                    resultado = await controller.BuscarComprobantesRecibidos(new FiltroRecibidos(cmbanio.Text, cmbmes.Text, cmbdia.Text, dtphorainicial.Value, dtphorafinal.Value, ObtenerFiltroAvanzado()));
                }
                comprobantes = resultado.comprobantes;
                // The grid is filled before the message box so the rows show behind it; limite
                // only changes the box's title.
                LlenarTabla();
                if (!string.IsNullOrEmpty(resultado.msg))
                {
                    MessageBox.Show(resultado.msg, resultado.limite ? "Límite de resultados" : "Búsqueda", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            });
        }

        private async void btnverificar_Click(object sender, EventArgs e)
        {
            await Ejecutar("verificar los comprobantes", async () =>
            {
                await controller.VerificarEstados(comprobantes);
                LlenarTabla();
            });
        }

        private async void btndescargar_Click(object sender, EventArgs e)
        {
            // A fresh source per run, since a cancelled source cannot be reused; while it is set,
            // Detener is enabled and closing asks first.
            cancellationTokenSource = new CancellationTokenSource();
            await Ejecutar("descargar e importar", async () =>
            {
                // The token goes to the controller, so Detener or closing the window reaches the
                // run through it.
                Resumen resumen = await controller.DescargarComprobantes(comprobantes, cancellationTokenSource.Token);
                LlenarTabla();
                MessageBox.Show(resumen.ObtenerMsgResumenCompleto(), "Resumen de importación", MessageBoxButtons.OK, MessageBoxIcon.Information);
                if (Settings.Default.AbrirResumen)
                {
                    resumen.verBitacoraImportacion();
                }
            });
            // Ejecutar handles failures itself, so this line is reached after an error too.
            cancellationTokenSource = null;
        }

        private void btndetener_Click(object sender, EventArgs e)
        {
            cancellationTokenSource?.Cancel();
        }

        private void btnsalir_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Runs one action of the window with its controls locked and shows its errors as the other
        /// windows do.
        /// </summary>
        private async Task Ejecutar(string accion, Func<Task> operacion)
        {
            try
            {
                Cargando();
                await operacion();
            }
            catch (ExcepcionEsperada ex)
            {
                MessageBox.Show(ex.Message, "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (ExcepcionSat ex)
            {
                MessageBox.Show(ex.Message, "Problema con el SAT", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (ExcepcionComunicacion ex)
            {
                MessageBox.Show(ex.Resumen, "Problema de comunicación", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (Exception ex)
            {
                // Anything not caught above is logged with its stack trace under this window's
                // type name. The message names the action, for example Problema inesperado al
                // buscar los comprobantes.
                var msgerr = "Problema inesperado al " + accion;
                await LogMD.AgregarMsg(msgerr, ex.StackTrace, GetType().Name);
                MessageBox.Show($"{msgerr}\n{ex.Message}", "Problema inesperado", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
            finally
            {
                // Runs last, so Detener is disabled here even though cancellationTokenSource is
                // still set.
                Cargando(false);
            }
        }

        private FiltroAvanzado ObtenerFiltroAvanzado()
        {
            return new FiltroAvanzado
            {
                Rfc = txtrfc.Text,
                RfcCuentaTercero = txtrfctercero.Text,
                EstadoComprobante = ValorOpcion(cmbestado),
                EstatusCancelacion = ValorOpcion(cmbestatus),
                Complemento = ValorOpcion(cmbcomplemento)
            };
        }

        // The "-1" entry of a list is the portal's placeholder and leaves the field unset.
        private static string ValorOpcion(ComboBox lista)
        {
            // The lists must hold ItemOpcion entries for this cast; with no selection the result
            // is null.
            string valor = ((ItemOpcion)lista.SelectedItem)?.Value;
            return valor == "-1" ? null : valor;
        }

        private void ReiniciarTabla()
        {
            // Starts an empty result set and rebuilds the columns for the current type: the first
            // column becomes an image column for the status icon and the rest are plain text.
            comprobantes = new List<Comprobante>();
            tabla.Rows.Clear();
            tabla.Columns.Clear();
            List<string> columnas = controller.ObtenerColumnas(rdoemitidos.Checked);
            tabla.Columns.Add(new DataGridViewImageColumn { Name = columnas[0], HeaderText = columnas[0] });
            foreach (string columna in columnas.Skip(1))
            {
                tabla.Columns.Add(columna, columna);
            }
        }

        private void LlenarTabla()
        {
            tabla.Rows.Clear();
            foreach (Comprobante comprobante in comprobantes)
            {
                // Info gives the row's values in column order; slot 0 is replaced by the icon, so
                // Info needs at least one entry.
                object[] fila = comprobante.Info.Cast<object>().ToArray();
                fila[0] = ImagenEstado(comprobante);
                int indice = tabla.Rows.Add(fila);
                tabla.Rows[indice].Cells[0].ToolTipText = comprobante.msg;
            }
            msgestado.Text = "Comprobantes: " + comprobantes.Count;
        }

        private static Image ImagenEstado(Comprobante comprobante)
        {
            // The first matching flag wins, from error down to new. For example, a comprobante
            // that is both new and not verified shows the not-verified icon, and with no flag set
            // a blank icon fills the cell.
            if (comprobante.conError) return Resources.imgError16;
            if (comprobante.sincronizado) return Resources.imgSync16;
            if (comprobante.actualizar) return Resources.imgUpdate16;
            if (!comprobante.verificado) return Resources.imgNoVerificado16;
            if (comprobante.nuevo) return Resources.imgNuevo16;
            return Resources.imgEspacio16;
        }

        private void Progreso(InfoProgreso info)
        {
            if (!info.soloMsg)
            {
                // ProgressBar.Value must stay within the bar's default range of 0 to 100.
                // BarraProgreso's percentage stays in that range while cuenta stays between 0 and
                // Total.
                barprogreso.Value = info.porcentaje;
            }
            msgestado.Text = info.msg;
        }

        private void Cargando(bool cargando = true)
        {
            paneltipo.Enabled = !cargando;
            panelopcion.Enabled = !cargando;
            // Visibility follows the radio buttons on every call: issued by date, received by
            // date, or folio, so exactly one of the three overlapping panels shows.
            panelemitidos.Visible = rdoemitidos.Checked && rdofecha.Checked;
            panelrecibidos.Visible = rdorecibidos.Checked && rdofecha.Checked;
            panelfolio.Visible = rdofolio.Checked;
            panelemitidos.Enabled = panelrecibidos.Enabled = panelfolio.Enabled = groupfiltro.Enabled = !cargando;
            btnbuscar.Enabled = btnverificar.Enabled = btndescargar.Enabled = btnsalir.Enabled = !cargando;
            btndetener.Enabled = cargando && cancellationTokenSource != null;
        }

        private static Label Etiqueta(Control contenedor, string texto, int x, int y)
        {
            Label etiqueta = new Label { AutoSize = true, Location = new Point(x, y + 3), Text = texto };
            contenedor.Controls.Add(etiqueta);
            return etiqueta;
        }

        /// <summary>
        /// Places, sizes and adds a control and returns it with its own type, so one builder line
        /// can create and store it; height is left as given.
        /// </summary>
        private static T Agregar<T>(Control contenedor, T control, int x, int y, int ancho) where T : Control
        {
            control.Location = new Point(x, y);
            control.Width = ancho;
            contenedor.Controls.Add(control);
            return control;
        }

        /// <summary>
        /// Each radio pair shares one handler, and the year and month lists share the day loader.
        /// The three criteria panels overlap at (12, 65), with only panelemitidos visible at first.
        /// The date pickers default to today from midnight to 23:59:59, one day minus one second.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // lbempresa
            // 
            this.lbempresa = new Label();
            this.lbempresa.AutoSize = true;
            this.lbempresa.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lbempresa.Location = new Point(12, 9);
            this.Controls.Add(this.lbempresa);
            // 
            // paneltipo: emitidos o recibidos
            // 
            this.paneltipo = Agregar(this, new Panel { Height = 26 }, 12, 35, 220);
            this.rdoemitidos = Agregar(this.paneltipo, new RadioButton { Text = "Emitidos", Checked = true }, 0, 0, 100);
            this.rdorecibidos = Agregar(this.paneltipo, new RadioButton { Text = "Recibidos" }, 105, 0, 100);
            this.rdoemitidos.CheckedChanged += new EventHandler(this.rdoemitidos_CheckedChanged);
            this.rdorecibidos.CheckedChanged += new EventHandler(this.rdoemitidos_CheckedChanged);
            // 
            // panelopcion: por fecha o por folio
            // 
            this.panelopcion = Agregar(this, new Panel { Height = 26 }, 240, 35, 240);
            this.rdofecha = Agregar(this.panelopcion, new RadioButton { Text = "Por fecha", Checked = true }, 0, 0, 110);
            this.rdofolio = Agregar(this.panelopcion, new RadioButton { Text = "Por folio fiscal" }, 115, 0, 120);
            this.rdofecha.CheckedChanged += new EventHandler(this.rdofecha_CheckedChanged);
            this.rdofolio.CheckedChanged += new EventHandler(this.rdofecha_CheckedChanged);
            // 
            // panelemitidos
            // 
            this.panelemitidos = Agregar(this, new Panel { Height = 60 }, 12, 65, 560);
            Etiqueta(this.panelemitidos, "Fecha inicial:", 0, 0);
            this.dtpfechainicial = Agregar(this.panelemitidos, new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "dd/MM/yyyy HH:mm:ss", Value = DateTime.Today }, 110, 0, 180);
            Etiqueta(this.panelemitidos, "Fecha final:", 0, 30);
            this.dtpfechafinal = Agregar(this.panelemitidos, new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "dd/MM/yyyy HH:mm:ss", Value = DateTime.Today.AddDays(1).AddSeconds(-1) }, 110, 30, 180);
            // 
            // panelrecibidos
            // 
            this.panelrecibidos = Agregar(this, new Panel { Height = 60, Visible = false }, 12, 65, 560);
            Etiqueta(this.panelrecibidos, "Año:", 0, 0);
            this.cmbanio = Agregar(this.panelrecibidos, new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, 110, 0, 80);
            Etiqueta(this.panelrecibidos, "Mes:", 200, 0);
            this.cmbmes = Agregar(this.panelrecibidos, new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, 240, 0, 60);
            Etiqueta(this.panelrecibidos, "Día:", 310, 0);
            this.cmbdia = Agregar(this.panelrecibidos, new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, 350, 0, 60);
            Etiqueta(this.panelrecibidos, "Hora inicial:", 0, 30);
            this.dtphorainicial = Agregar(this.panelrecibidos, new DateTimePicker { Format = DateTimePickerFormat.Time, ShowUpDown = true, Value = DateTime.Today }, 110, 30, 110);
            Etiqueta(this.panelrecibidos, "Hora final:", 230, 30);
            this.dtphorafinal = Agregar(this.panelrecibidos, new DateTimePicker { Format = DateTimePickerFormat.Time, ShowUpDown = true, Value = DateTime.Today.AddDays(1).AddSeconds(-1) }, 310, 30, 110);
            this.cmbanio.SelectedIndexChanged += new EventHandler(this.cmbmes_SelectedIndexChanged);
            this.cmbmes.SelectedIndexChanged += new EventHandler(this.cmbmes_SelectedIndexChanged);
            // 
            // panelfolio
            // 
            this.panelfolio = Agregar(this, new Panel { Height = 60, Visible = false }, 12, 65, 560);
            Etiqueta(this.panelfolio, "Folio fiscal:", 0, 0);
            this.txtfolio = Agregar(this.panelfolio, new TextBox(), 110, 0, 300);
            // 
            // groupfiltro
            // 
            this.groupfiltro = Agregar(this, new GroupBox { Text = "Filtro avanzado", Height = 100 }, 590, 30, 660);
            Etiqueta(this.groupfiltro, "RFC:", 10, 20);
            this.txtrfc = Agregar(this.groupfiltro, new TextBox { CharacterCasing = CharacterCasing.Upper }, 170, 20, 150);
            Etiqueta(this.groupfiltro, "RFC a cuenta de terceros:", 10, 45);
            this.txtrfctercero = Agregar(this.groupfiltro, new TextBox { CharacterCasing = CharacterCasing.Upper }, 170, 45, 150);
            Etiqueta(this.groupfiltro, "Complemento:", 10, 70);
            this.cmbcomplemento = Agregar(this.groupfiltro, new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, 170, 70, 480);
            Etiqueta(this.groupfiltro, "Estado:", 340, 20);
            this.cmbestado = Agregar(this.groupfiltro, new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, 490, 20, 160);
            Etiqueta(this.groupfiltro, "Estatus de cancelación:", 340, 45);
            this.cmbestatus = Agregar(this.groupfiltro, new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, 490, 45, 160);
            // 
            // botones
            // 
            this.btnbuscar = Agregar(this, new Button { Text = "Buscar", Height = 26, Image = Resources.imgBuscar24, ImageAlign = ContentAlignment.MiddleLeft }, 12, 135, 100);
            this.btnverificar = Agregar(this, new Button { Text = "Verificar", Height = 26, Image = Resources.imgVerificarDD16, ImageAlign = ContentAlignment.MiddleLeft }, 120, 135, 100);
            this.btndescargar = Agregar(this, new Button { Text = "Descargar e importar", Height = 26, Image = Resources.imgDescargar161, ImageAlign = ContentAlignment.MiddleLeft }, 228, 135, 170);
            this.btndetener = Agregar(this, new Button { Text = "Detener", Height = 26, Enabled = false, Image = Resources.imgCancel16, ImageAlign = ContentAlignment.MiddleLeft }, 406, 135, 100);
            this.btnsalir = Agregar(this, new Button { Text = "Salir", Height = 26, Image = Resources.imgSalir16, ImageAlign = ContentAlignment.MiddleLeft }, 514, 135, 100);
            this.btnbuscar.Click += new EventHandler(this.btnbuscar_Click);
            this.btnverificar.Click += new EventHandler(this.btnverificar_Click);
            this.btndescargar.Click += new EventHandler(this.btndescargar_Click);
            this.btndetener.Click += new EventHandler(this.btndetener_Click);
            this.btnsalir.Click += new EventHandler(this.btnsalir_Click);
            // 
            // tabla
            // 
            this.tabla = Agregar(this, new DataGridView(), 12, 170, 1240);
            this.tabla.AllowUserToAddRows = false;
            this.tabla.AllowUserToDeleteRows = false;
            this.tabla.ReadOnly = true;
            this.tabla.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.tabla.Height = 470;
            // 
            // barprogreso, msgestado
            // 
            this.barprogreso = Agregar(this, new ProgressBar { Height = 20, Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right }, 12, 650, 1240);
            this.msgestado = new Label { AutoSize = true, Location = new Point(12, 675), Anchor = AnchorStyles.Bottom | AnchorStyles.Left };
            this.Controls.Add(this.msgestado);
            // 
            // DescargaSatView
            // 
            this.BackColor = Color.WhiteSmoke;
            this.ClientSize = new Size(1264, 700);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Descarga de comprobantes del SAT";
            this.FormClosing += new FormClosingEventHandler(this.DescargaSatView_FormClosing);
            this.Load += new EventHandler(this.DescargaSatView_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
