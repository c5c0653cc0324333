/*
 * Login window for the SAT portal: loading starts the browser through CaptchaController and shows
 * a captcha image, and Ingresar sends RFC, password and captcha through the same controller. On
 * success the window hides, passes the controller's ServiceSat to a modal DescargaSatView and
 * closes once that returns. Each step disables both buttons while it runs and turns errors into
 * message boxes, logging the unexpected ones through LogMD.
 */
using ModuloDescargas.Controllers;
using ModuloDescargas.Models.Objects;
using ModuloDescargas.Utils;
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ModuloDescargas.Views
{
    /// <summary>
    /// Starts the browser on the SAT portal and logs in with RFC, password and captcha; after the
    /// login the download window opens.
    /// </summary>
    public class CaptchaView : Form
    {
        private readonly CaptchaController controller;
        private readonly Empresa empresa;
        // The download window's exit stops the browser, so it is stopped here only otherwise.
        private bool detenerNavegador = true;
        private Label lbempresa;
        private Label label1;
        private Label label2;
        private Label label3;
        private TextBox txtrfc;
        private TextBox txtpassword;
        private TextBox txtcaptcha;
        private PictureBox pictureBoxcaptcha;
        private Button btnrecargar;
        private Button btningresar;
        private Label msgestado;

        public CaptchaView(Empresa empresa)
        {
            InitializeComponent();
            this.empresa = empresa;
            // Progress<T> raises its callback on the UI thread that created it, so controller
            // reports can set the label directly; only the message text is used.
            BarraProgreso barra = new BarraProgreso(new Progress<InfoProgreso>(info => msgestado.Text = info.msg));
            controller = new CaptchaController(barra);
        }

        private async void CaptchaView_Load(object sender, EventArgs e)
        {
            lbempresa.Text = empresa.ToString();
            try
            {
                Cargando();
                await controller.IniciarNavegador();
                // The captcha is requested only after the browser start completes; a failure in
                // either step closes the window.
                await CargarCaptcha();
            }
            catch (ExcepcionSat ex)
            {
                MessageBox.Show(ex.Message, "Problema con el SAT", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // Closing here runs FormClosed, which stops the browser because detenerNavegador
                // is still true.
                Close();
            }
            catch (Exception ex)
            {
                var msgerr = "Problema inesperado al iniciar el navegador";
                await LogMD.AgregarMsg(msgerr, ex.StackTrace, GetType().Name);
                MessageBox.Show($"{msgerr}\n{ex.Message}", "Problema inesperado", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                Close();
            }
            finally
            {
                Cargando(false);
            }
        }

        private async void CaptchaView_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (detenerNavegador)
            {
                // The handler is async void, so the window finishes closing without waiting for
                // the browser to stop.
                await controller.DetenerNavegador();
            }
        }

        private async void btnrecargar_Click(object sender, EventArgs e)
        {
            try
            {
                Cargando();
                await CargarCaptcha();
            }
            catch (ExcepcionSat ex)
            {
                MessageBox.Show(ex.Message, "Problema con el SAT", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (Exception ex)
            {
                var msgerr = "Problema inesperado al cargar el captcha";
                await LogMD.AgregarMsg(msgerr, ex.StackTrace, GetType().Name);
                MessageBox.Show($"{msgerr}\n{ex.Message}", "Problema inesperado", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
            finally
            {
                Cargando(false);
            }
        }

        private async void btningresar_Click(object sender, EventArgs e)
        {
            try
            {
                Cargando();
                await controller.IniciarSesion(txtrfc.Text, txtpassword.Text, txtcaptcha.Text);
                // Set only after IniciarSesion succeeds; a rejected login leaves it true, so
                // closing this window still stops the browser.
                detenerNavegador = false;
                Hide();
                // ShowDialog blocks here until the download window closes; Close then ends this
                // hidden window.
                new DescargaSatView(controller.ServiceSat, empresa).ShowDialog();
                Close();
            }
            catch (ExcepcionEsperada ex)
            {
                MessageBox.Show(ex.Message, "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Information);
                // After an expected rejection the reload handler is called directly, which clears
                // the answer box and shows a new image; the call is not awaited.
                btnrecargar_Click(sender, e);
            }
            catch (ExcepcionSat ex)
            {
                MessageBox.Show(ex.Message, "Problema con el SAT", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (Exception ex)
            {
                var msgerr = "Problema inesperado al iniciar sesión en el SAT";
                await LogMD.AgregarMsg(msgerr, ex.StackTrace, GetType().Name);
                MessageBox.Show($"{msgerr}\n{ex.Message}", "Problema inesperado", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
            finally
            {
                Cargando(false);
            }
        }

        private async Task CargarCaptcha()
        {
            // Clearing first keeps an old answer from being sent with the new image.
            txtcaptcha.Clear();
            // PictureBox.Load takes a file path or URL, so the controller's result is the
            // captcha's location, not image data.
            pictureBoxcaptcha.Load(await controller.CargarCaptcha());
        }

        private void Cargando(bool cargando = true)
        {
            btningresar.Enabled = !cargando;
            btnrecargar.Enabled = !cargando;
        }

        /// <summary>
        /// AcceptButton makes Enter press Ingresar, and txtrfc upper-cases whatever is typed.
        /// </summary>
        private void InitializeComponent()
        {
            this.lbempresa = new Label();
            this.label1 = new Label();
            this.label2 = new Label();
            this.label3 = new Label();
            this.txtrfc = new TextBox();
            this.txtpassword = new TextBox();
            this.txtcaptcha = new TextBox();
            this.pictureBoxcaptcha = new PictureBox();
            this.btnrecargar = new Button();
            this.btningresar = new Button();
            this.msgestado = new Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxcaptcha)).BeginInit();
            this.SuspendLayout();
            // 
            // lbempresa
            // 
            this.lbempresa.AutoSize = true;
            this.lbempresa.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lbempresa.Location = new Point(12, 9);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 40);
            this.label1.Text = "RFC:";
            // 
            // txtrfc
            // 
            this.txtrfc.CharacterCasing = CharacterCasing.Upper;
            this.txtrfc.Location = new Point(110, 37);
            this.txtrfc.Size = new Size(220, 22);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(12, 70);
            this.label2.Text = "Contraseña:";
            // 
            // txtpassword
            // 
            this.txtpassword.Location = new Point(110, 67);
            this.txtpassword.Size = new Size(220, 22);
            this.txtpassword.UseSystemPasswordChar = true;
            // 
            // pictureBoxcaptcha
            // 
            this.pictureBoxcaptcha.BorderStyle = BorderStyle.FixedSingle;
            this.pictureBoxcaptcha.Location = new Point(110, 97);
            this.pictureBoxcaptcha.Size = new Size(220, 70);
            this.pictureBoxcaptcha.SizeMode = PictureBoxSizeMode.Zoom;
            // 
            // btnrecargar
            // 
            this.btnrecargar.Location = new Point(336, 97);
            this.btnrecargar.Size = new Size(81, 26);
            this.btnrecargar.Text = "Otro captcha";
            this.btnrecargar.Click += new EventHandler(this.btnrecargar_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(12, 178);
            this.label3.Text = "Captcha:";
            // 
            // txtcaptcha
            // 
            this.txtcaptcha.Location = new Point(110, 175);
            this.txtcaptcha.Size = new Size(220, 22);
            // 
            // btningresar
            // 
            this.btningresar.Location = new Point(336, 173);
            this.btningresar.Size = new Size(81, 26);
            this.btningresar.Text = "Ingresar";
            this.btningresar.Click += new EventHandler(this.btningresar_Click);
            // 
            // msgestado
            // 
            this.msgestado.AutoSize = true;
            this.msgestado.Location = new Point(12, 210);
            // 
            // CaptchaView
            // 
            this.AcceptButton = this.btningresar;
            this.BackColor = Color.WhiteSmoke;
            this.ClientSize = new Size(430, 235);
            this.Controls.AddRange(new Control[] { this.lbempresa, this.label1, this.txtrfc, this.label2, this.txtpassword, this.pictureBoxcaptcha,
                this.btnrecargar, this.label3, this.txtcaptcha, this.btningresar, this.msgestado });
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Inicio de sesión en el SAT";
            this.FormClosed += new FormClosedEventHandler(this.CaptchaView_FormClosed);
            this.Load += new EventHandler(this.CaptchaView_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxcaptcha)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
