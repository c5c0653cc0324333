/*
 * Server settings dialog: loading fills the fields from Settings.Default. Guardar writes the
 * edited values into Settings.Default and asks ConfiguracionServidorController to check the
 * server. Success shows a message and closes the window; a communication failure shows its Resumen
 * and leaves the window open for another try.
 */
using ModuloDescargas.Controllers;
using ModuloDescargas.Properties;
using ModuloDescargas.Utils;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ModuloDescargas.Views.Configuracion
{
    /// <summary>
    /// Edits the document server's host, port and protocol, and saves them once the server answers.
    /// </summary>
    public class ConfiguracionServidorView : Form
    {
        private readonly ConfiguracionServidorController controller;
        private Label label1;
        private Label label2;
        private TextBox txthost;
        private TextBox txtpuerto;
        private CheckBox chkhttps;
        private Button btnguardar;

        public ConfiguracionServidorView()
        {
            InitializeComponent();
            controller = new ConfiguracionServidorController();
        }

        private void ConfiguracionServidorView_Load(object sender, EventArgs e)
        {
            txthost.Text = Settings.Default.Host;
            txtpuerto.Text = Settings.Default.Puerto;
            chkhttps.Checked = Settings.Default.Https;
        }

        private async void btnguardar_Click(object sender, EventArgs e)
        {
            try
            {
                btnguardar.Enabled = false;
                // Settings.Default changes before the check and is not put back when the check
                // fails, so the edited values stay in memory either way.
                Settings.Default.Host = txthost.Text;
                Settings.Default.Puerto = txtpuerto.Text;
                Settings.Default.Https = chkhttps.Checked;
                await controller.VerificarServidor();
                MessageBox.Show("Servidor verificado y guardado correctamente.", "Configuración del servidor", MessageBoxButtons.OK, MessageBoxIcon.Information);
                Close();
            }
            catch (ExcepcionComunicacion ex)
            {
                MessageBox.Show(ex.Resumen, "Problema de comunicación", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (Exception ex)
            {
                var msgerr = "Problema inesperado al configurar el servidor";
                await LogMD.AgregarMsg(msgerr, ex.StackTrace, GetType().Name);
                MessageBox.Show($"{msgerr}\n{ex.Message}", "Problema inesperado", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
            finally
            {
                // Runs after failures too, so the button comes back for a retry; after success the
                // window is already closing.
                btnguardar.Enabled = true;
            }
        }

        /// <summary>
        /// AcceptButton makes Enter press Guardar.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.label2 = new Label();
            this.txthost = new TextBox();
            this.txtpuerto = new TextBox();
            this.chkhttps = new CheckBox();
            this.btnguardar = new Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 15);
            this.label1.Text = "Host:";
            // 
            // txthost
            // 
            this.txthost.Location = new Point(80, 12);
            this.txthost.Size = new Size(220, 22);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(12, 45);
            this.label2.Text = "Puerto:";
            // 
            // txtpuerto
            // 
            this.txtpuerto.Location = new Point(80, 42);
            this.txtpuerto.Size = new Size(80, 22);
            // 
            // chkhttps
            // 
            this.chkhttps.AutoSize = true;
            this.chkhttps.Location = new Point(180, 44);
            this.chkhttps.Text = "Https";
            // 
            // btnguardar
            // 
            this.btnguardar.Location = new Point(200, 75);
            this.btnguardar.Size = new Size(100, 26);
            this.btnguardar.Text = "Guardar";
            this.btnguardar.Click += new EventHandler(this.btnguardar_Click);
            // 
            // ConfiguracionServidorView
            // 
            this.AcceptButton = this.btnguardar;
            this.BackColor = Color.WhiteSmoke;
            this.ClientSize = new Size(315, 115);
            this.Controls.AddRange(new Control[] { this.label1, this.txthost, this.label2, this.txtpuerto, this.chkhttps, this.btnguardar });
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Configurar servidor";
            this.Load += new EventHandler(this.ConfiguracionServidorView_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
