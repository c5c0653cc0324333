/*
 * Windows Forms window that lets the user pick a folder, counts its files through the controller
 * and runs an asynchronous import that reports progress back into the window. A folder can be
 * picked with the dialog, by double-clicking the path box or by dropping it onto the box; all
 * three routes go through RevisarContenidoRuta, which fills listaArchivos for the Import button.
 * While an import runs, cancellationTokenSource is non-null, and both the Detener button and
 * closing the window cancel it. Cargando swaps the folder panel for the progress panel for the
 * length of the run.
 */
using ModuloDescargas.Controllers;
using ModuloDescargas.Models.Objects;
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
    public class ImportacionMasivaView : Form
    {
        private ImportacionMasivaController controlImportacion;
        /// <summary>
        /// Created at the start of btnImportar_Click and set back to null in its finally block, so
        /// FormClosing treats a non-null value as an import in progress.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        private readonly Empresa empresa;
        /// <summary>
        /// Null until a folder has been checked; btnImportar stays disabled until a check returns
        /// at least one path.
        /// </summary>
        private List<string> listaArchivos;
        private System.ComponentModel.IContainer components = null;
        private Panel panelexaminar;
        private TextBox txtrutacomprobantes;
        private Label label1;
        private Label labelinfocarpeta;
        private Button btnexaminar;
        private Button btnImportar;
        private ProgressBar barprogreso;
        private Label msgestado;
        private Label msgprogreso;
        private Panel panelprogreso;
        private FolderBrowserDialog folderBrowserDialogseleccion;
        private Button btncancelar;
        private Label lbempresa;
        private Label lbporcentajeprogreso;
        
        public ImportacionMasivaView(Empresa empresa)
        {
            InitializeComponent();
            this.empresa = empresa;
            // The Progress<InfoProgreso> is created here on the UI thread, so it captures that
            // thread's synchronization context and ProgresoImportacion runs on the UI thread,
            // where it may touch controls.
            BarraProgreso barra = new BarraProgreso(new Progress<InfoProgreso>(ProgresoImportacion));
            controlImportacion = new ImportacionMasivaController(empresa, barra);
        }

        private void ImportacionMasivaView_Load(object sender, EventArgs e)
        {
            lbempresa.Text = empresa.ToString();
        }

        private void ImportacionMasivaView_FormClosing(object sender, FormClosingEventArgs e)
        {
            // During an import, OK cancels the token and closes the window; choosing Cancel sets
            // e.Cancel so the window and the import stay alive.
            if (cancellationTokenSource != null)
            {
                if (MessageBox.Show("Se cancelará la importación actual\n¿Esta seguro que desea salir? ", "¿Salir?", MessageBoxButtons.OKCancel) == DialogResult.OK)
                {
                    cancellationTokenSource.Cancel();
                    Salir();
                }
                else
                {
                    e.Cancel = true;
                }
            }
            else
            {
                Salir();
            }
        }

        private async void btnexaminar_Click(object sender, EventArgs e)
        {
            await ExplorarArchivos();
        }

        private async void txtrutacomprobantes_DoubleClick(object sender, EventArgs e)
        {
            await ExplorarArchivos();
        }

        private async void txtrutacomprobantes_DragDrop(object sender, DragEventArgs e)
        {
            try
            {
                // FileDrop data is an array of paths; DragEnter only accepts drags that carry it.
                string[] carpetas = (string[])e.Data.GetData(DataFormats.FileDrop, false);
                // Only the first dropped item is used.
                await RevisarContenidoRuta(carpetas[0]);
                txtrutacomprobantes.Text = carpetas[0];
            }
            catch (Exception ex)
            {
                string msgerr = "Problema inesperado al arrastrar la carpeta";
                await LogMD.AgregarMsg(msgerr, ex.StackTrace, GetType().Name);
                MessageBox.Show(msgerr + "\n" + ex.Message, "Problema inesperado", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void txtrutacomprobantes_DragEnter(object sender, DragEventArgs e)
        {
            // Drags without file paths get no effect, so DragDrop is not raised for them.
            if (e.Data.GetDataPresent(DataFormats.FileDrop)) { e.Effect = DragDropEffects.All; }
            else { e.Effect = DragDropEffects.None; }
        }

        private async void btnImportar_Click(object sender, EventArgs e)
        {
            try
            {
                // Must exist before the controller call so Detener and FormClosing can reach the
                // token.
                cancellationTokenSource = new CancellationTokenSource();
                Cargando();
                // Uses the file list from the last folder check together with the path shown in
                // the box.
                Resumen resumen = await controlImportacion.ImportarArchivosAsync(listaArchivos, txtrutacomprobantes.Text, cancellationTokenSource.Token);
                MessageBox.Show(resumen.ObtenerMsgResumenCompleto(), "Resumen de importación", MessageBoxButtons.OK, MessageBoxIcon.Information);
                if (Properties.Settings.Default.AbrirResumen)
                {
                    resumen.verBitacoraImportacion();
                }
            }
            catch (TaskCanceledException)
            {                
                // Cancellation from Detener or from closing the window arrives here as
                // TaskCanceledException and is reported as a warning, not as an error.
                await LogMD.AgregarMsg("Importación detenida.", "", "");
                MessageBox.Show("Importación detenida.", "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (Exception ex)
            {                
                string msgerr = "Problema inesperado al importar";
                await LogMD.AgregarMsg(msgerr, ex.StackTrace, GetType().Name);
                MessageBox.Show(msgerr + "\n" + ex.Message, "Problema inesperado", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Runs after success, cancellation or failure, restoring the folder panel and
                // marking that no import is running.
                Cargando(false);
                cancellationTokenSource = null;
            }
        }
        
        async private void btncancelar_Click(object sender, EventArgs e)
        {
            try
            {
                // The null-conditional makes a click with no import running do nothing.
                cancellationTokenSource?.Cancel();
            }
            catch (Exception ex)
            {
                string msgerr = "Problema inesperado al cancelar la importación";
                await LogMD.AgregarMsg(msgerr, ex.StackTrace, GetType().Name);
                MessageBox.Show(msgerr + "\n" + ex.Message, "Problema inesperado", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }            
        }

        /// <summary>
        /// A message-only update changes just the status text; a full update also sets the bar,
        /// count and percentage, e.g. cuentaActual 3, total 6 and porcentaje 50 give "(3/6)" and
        /// "50%". A percentage outside the bar's 0–100 range makes ProgressBar.Value throw, and
        /// that is logged here.
        /// </summary>
        private async void ProgresoImportacion(InfoProgreso info)
        {
            try
            {
                if (info.soloMsg)
                {
                    msgestado.Text = info.msg;
                }
                else
                {
                    barprogreso.Value = info.porcentaje;
                    msgprogreso.Text = $"({info.cuentaActual}/{info.total})";
                    msgestado.Text = info.msg;
                    lbporcentajeprogreso.Text = info.porcentaje + "%";
                }
            }
            catch (Exception ex)
            {
                await LogMD.AgregarMsg("Problema al actualizar la barra de progreso", ex.StackTrace, GetType().Name);
            } 
        }

        /// <summary>
        /// Import is disabled while the controller scans and re-enabled only for a non-empty
        /// result, so an empty folder shows "Archivos encontrados: 0" with Import left disabled.
        /// </summary>
        async Task RevisarContenidoRuta(string path)
        {
            txtrutacomprobantes.Text = path;
            labelinfocarpeta.Text = "Revisando contenido...";
            btnImportar.Enabled = false;
            listaArchivos = await controlImportacion.ObtenerPathArchivos(path);
            if (listaArchivos.Any())
            {
                btnImportar.Enabled = true;
            }
            labelinfocarpeta.Text = "Archivos encontrados: " + listaArchivos.Count();
            labelinfocarpeta.Visible = true;
        }

        /// <summary>
        /// Shared by the Examinar button and the double-click on the path box; dismissing the
        /// dialog keeps the previous folder and file list.
        /// </summary>
        async Task ExplorarArchivos()   
        {
            try
            {
                if (folderBrowserDialogseleccion.ShowDialog() == DialogResult.OK)
                {
                    await RevisarContenidoRuta(folderBrowserDialogseleccion.SelectedPath);
                }
            }
            catch (Exception ex)
            {
                string msg = "Ocurrio un problema al seleccionar el directorio.\n{0}\nRevisar el log para mas detalles.";
                await LogMD.AgregarMsg("Ocurrio un problema al seleccionar el directorio", ex.StackTrace, GetType().Name);
                MessageBox.Show(string.Format(msg, ex.Message), "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Called with true it shows progress and disables the folder panel, which blocks picking
        /// another folder or starting a second import mid-run.
        /// </summary>
        void Cargando(bool cargando=true)
        {
            panelprogreso.Visible = cargando;
            panelexaminar.Enabled = !cargando;
        }

        void Salir()
        {
            Dispose();
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The path box is read-only with AllowDrop, so its text changes only through the dialog or
        /// a drop; btnImportar starts disabled and panelprogreso starts hidden.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImportacionMasivaView));
            this.panelexaminar = new Panel();
            this.labelinfocarpeta = new Label();
            this.btnImportar = new Button();
            this.btnexaminar = new Button();
            this.txtrutacomprobantes = new TextBox();
            this.label1 = new Label();
            this.barprogreso = new ProgressBar();
            this.msgestado = new Label();
            this.msgprogreso = new Label();
            this.panelprogreso = new Panel();
            this.lbporcentajeprogreso = new Label();
            this.btncancelar = new Button();
            this.folderBrowserDialogseleccion = new FolderBrowserDialog();
            this.lbempresa = new Label();
            this.panelexaminar.SuspendLayout();
            this.panelprogreso.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelexaminar
            // 
            this.panelexaminar.BackColor = Color.Transparent;
            this.panelexaminar.Controls.Add(this.labelinfocarpeta);
            this.panelexaminar.Controls.Add(this.btnImportar);
            this.panelexaminar.Controls.Add(this.btnexaminar);
            this.panelexaminar.Controls.Add(this.txtrutacomprobantes);
            this.panelexaminar.Controls.Add(this.label1);
            this.panelexaminar.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.panelexaminar.Location = new Point(12, 28);
            this.panelexaminar.Name = "panelexaminar";
            this.panelexaminar.Size = new Size(526, 131);
            this.panelexaminar.TabIndex = 0;
            // 
            // labelinfocarpeta
            // 
            this.labelinfocarpeta.AutoSize = true;
            this.labelinfocarpeta.Location = new Point(93, 61);
            this.labelinfocarpeta.Name = "labelinfocarpeta";
            this.labelinfocarpeta.Size = new Size(177, 16);
            this.labelinfocarpeta.TabIndex = 3;
            this.labelinfocarpeta.Text = "45,567 archivos encontrados";
            this.labelinfocarpeta.Visible = false;
            // 
            // btnImportar
            // 
            this.btnImportar.Enabled = false;
            this.btnImportar.Location = new Point(442, 29);
            this.btnImportar.Name = "btnImportar";
            this.btnImportar.Size = new Size(81, 26);
            this.btnImportar.TabIndex = 4;
            this.btnImportar.Text = "Importar";
            this.btnImportar.UseVisualStyleBackColor = true;
            this.btnImportar.Click += new EventHandler(this.btnImportar_Click);
            // 
            // btnexaminar
            // 
            this.btnexaminar.Location = new Point(6, 58);
            this.btnexaminar.Name = "btnexaminar";
            this.btnexaminar.Size = new Size(81, 23);
            this.btnexaminar.TabIndex = 2;
            this.btnexaminar.Text = "Examinar";
            this.btnexaminar.UseVisualStyleBackColor = true;
            this.btnexaminar.Click += new EventHandler(this.btnexaminar_Click);
            // 
            // txtrutacomprobantes
            // 
            this.txtrutacomprobantes.AllowDrop = true;
            this.txtrutacomprobantes.Location = new Point(6, 31);
            this.txtrutacomprobantes.Name = "txtrutacomprobantes";
            this.txtrutacomprobantes.ReadOnly = true;
            this.txtrutacomprobantes.Size = new Size(426, 22);
            this.txtrutacomprobantes.TabIndex = 1;
            this.txtrutacomprobantes.DragDrop += new DragEventHandler(this.txtrutacomprobantes_DragDrop);
            this.txtrutacomprobantes.DragEnter += new DragEventHandler(this.txtrutacomprobantes_DragEnter);
            this.txtrutacomprobantes.DoubleClick += new EventHandler(this.txtrutacomprobantes_DoubleClick);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(3, 11);
            this.label1.Name = "label1";
            this.label1.Size = new Size(406, 16);
            this.label1.TabIndex = 0;
            this.label1.Text = "Seleccione la carpeta que contenga los XML's que desea importar:\r\n";
            // 
            // barprogreso
            // 
            this.barprogreso.Location = new Point(3, 27);
            this.barprogreso.Name = "barprogreso";
            this.barprogreso.Size = new Size(519, 23);
            this.barprogreso.TabIndex = 6;
            // 
            // msgestado
            // 
            this.msgestado.AutoSize = true;
            this.msgestado.Location = new Point(3, 53);
            this.msgestado.Name = "msgestado";
            this.msgestado.Size = new Size(82, 15);
            this.msgestado.TabIndex = 7;
            this.msgestado.Text = "Importando ...";
            this.msgestado.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // msgprogreso
            // 
            this.msgprogreso.AutoSize = true;
            this.msgprogreso.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.msgprogreso.Location = new Point(5, 9);
            this.msgprogreso.Name = "msgprogreso";
            this.msgprogreso.Size = new Size(85, 15);
            this.msgprogreso.TabIndex = 8;
            this.msgprogreso.Text = "Progreso (3/6)";
            this.msgprogreso.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // panelprogreso
            // 
            this.panelprogreso.BackColor = Color.Transparent;
            this.panelprogreso.Controls.Add(this.lbporcentajeprogreso);
            this.panelprogreso.Controls.Add(this.btncancelar);
            this.panelprogreso.Controls.Add(this.barprogreso);
            this.panelprogreso.Controls.Add(this.msgprogreso);
            this.panelprogreso.Controls.Add(this.msgestado);
            this.panelprogreso.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.panelprogreso.Location = new Point(10, 165);
            this.panelprogreso.Name = "panelprogreso";
            this.panelprogreso.Size = new Size(528, 89);
            this.panelprogreso.TabIndex = 9;
            this.panelprogreso.Visible = false;
            // 
            // lbporcentajeprogreso
            // 
            this.lbporcentajeprogreso.AutoSize = true;
            this.lbporcentajeprogreso.Location = new Point(490, 9);
            this.lbporcentajeprogreso.Name = "lbporcentajeprogreso";
            this.lbporcentajeprogreso.Size = new Size(32, 15);
            this.lbporcentajeprogreso.TabIndex = 11;
            this.lbporcentajeprogreso.Text = "50%";
            this.lbporcentajeprogreso.TextAlign = ContentAlignment.MiddleRight;
            // 
            // btncancelar
            // 
            this.btncancelar.Location = new Point(441, 56);
            this.btncancelar.Name = "btncancelar";
            this.btncancelar.Size = new Size(81, 26);
            this.btncancelar.TabIndex = 10;
            this.btncancelar.Text = "Detener";
            this.btncancelar.UseVisualStyleBackColor = true;
            this.btncancelar.Click += new EventHandler(this.btncancelar_Click);
            // 
            // folderBrowserDialogseleccion
            // 
            this.folderBrowserDialogseleccion.ShowNewFolderButton = false;
            // 
            // lbempresa
            // 
            this.lbempresa.AutoSize = true;
            this.lbempresa.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lbempresa.Location = new Point(12, 9);
            this.lbempresa.Name = "lbempresa";
            this.lbempresa.Size = new Size(69, 16);
            this.lbempresa.TabIndex = 10;
            this.lbempresa.Text = "Empresa";
            // 
            // ImportacionMasivaView
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.WhiteSmoke;
            this.BackgroundImageLayout = ImageLayout.Stretch;
            this.ClientSize = new Size(550, 265);
            this.Controls.Add(this.lbempresa);
            this.Controls.Add(this.panelprogreso);
            this.Controls.Add(this.panelexaminar);
            this.DoubleBuffered = true;
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "ImportacionMasivaView";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Importación Masiva";
            this.FormClosing += new FormClosingEventHandler(this.ImportacionMasivaView_FormClosing);
            this.Load += new EventHandler(this.ImportacionMasivaView_Load);
            this.panelexaminar.ResumeLayout(false);
            this.panelexaminar.PerformLayout();
            this.panelprogreso.ResumeLayout(false);
            this.panelprogreso.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
