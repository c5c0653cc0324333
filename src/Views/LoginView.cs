/*
 * Logs the user in to the document server and then runs the main window modally in its place. Load
 * fills the checkbox from Settings.Default.RecordarUsuario, and fills the user field only when
 * that flag is on. The Ingresar click awaits LoginController.IniciarSesion and saves the user
 * settings after a successful login. Expected, communication and unexpected failures each get
 * their own message box, and only unexpected ones are logged.
 */
using ModuloDescargas.Controllers;
using ModuloDescargas.Properties;
using ModuloDescargas.Utils;
using ModuloDescargas.Views.Configuracion;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ModuloDescargas.Views
{
    /// <summary>
    /// Login to the document server; on success the main window opens as a dialog.
    /// </summary>
    public class LoginView : Form
    {
        private readonly LoginController controller;
        private Label label1;
        private Label label2;
        private TextBox txtusuario;
        private TextBox txtpassword;
        private CheckBox chkrecordar;
        private Button btningresar;
        private Button btnconfigurar;

        public LoginView()
        {
            InitializeComponent();
            controller = new LoginController();
        }

        private void LoginView_Load(object sender, EventArgs e)
        {
            chkrecordar.Checked = Settings.Default.RecordarUsuario;
            if (Settings.Default.RecordarUsuario)
            {
                txtusuario.Text = Settings.Default.Usuario;
            }
        }

        private async void btningresar_Click(object sender, EventArgs e)
        {
            try
            {
                // Disabling the whole form stops a second click or Enter (AcceptButton) while the
                // async login is pending, and the finally block re-enables it on every path.
                Enabled = false;
                await controller.IniciarSesion(txtusuario.Text, txtpassword.Text);
                // Usuario is saved even when the checkbox is off, but Load restores it only when
                // RecordarUsuario is true.
                Settings.Default.Usuario = txtusuario.Text;
                Settings.Default.RecordarUsuario = chkrecordar.Checked;
                Settings.Default.Save();
                txtpassword.Clear();
                // PrincipalView closes itself to change the server, so the login comes back.
                Hide();
                // ShowDialog blocks here until PrincipalView closes. Show then brings back the
                // login, with the password already cleared.
                new PrincipalView().ShowDialog();
                Show();
            }
            catch (ExcepcionEsperada ex)
            {
                MessageBox.Show(ex.Message, "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (ExcepcionComunicacion ex)
            {
                // Communication failures show ex.Resumen rather than the exception message.
                MessageBox.Show(ex.Resumen, "Problema de comunicación", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (Exception ex)
            {
                var msgerr = "Problema inesperado al iniciar sesión";
                // The log write is awaited before the message box, so the stack trace is recorded
                // whatever the user does next.
                await LogMD.AgregarMsg(msgerr, ex.StackTrace, GetType().Name);
                MessageBox.Show($"{msgerr}\n{ex.Message}", "Problema inesperado", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
            finally
            {
                Enabled = true;
            }
        }

        private void btnconfigurar_Click(object sender, EventArgs e)
        {
            new ConfiguracionServidorView().ShowDialog();
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.label2 = new Label();
            this.txtusuario = new TextBox();
            this.txtpassword = new TextBox();
            this.chkrecordar = new CheckBox();
            this.btningresar = new Button();
            this.btnconfigurar = new Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 15);
            this.label1.Text = "Usuario:";
            // 
            // txtusuario
            // 
            this.txtusuario.Location = new Point(100, 12);
            this.txtusuario.Size = new Size(200, 22);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(12, 45);
            this.label2.Text = "Contraseña:";
            // 
            // txtpassword
            // 
            this.txtpassword.Location = new Point(100, 42);
            this.txtpassword.Size = new Size(200, 22);
            this.txtpassword.UseSystemPasswordChar = true;
            // 
            // chkrecordar
            // 
            this.chkrecordar.AutoSize = true;
            this.chkrecordar.Location = new Point(100, 72);
            this.chkrecordar.Text = "Recordar usuario";
            // 
            // btningresar
            // 
            this.btningresar.Location = new Point(200, 100);
            this.btningresar.Size = new Size(100, 26);
            this.btningresar.Text = "Ingresar";
            this.btningresar.Click += new EventHandler(this.btningresar_Click);
            // 
            // btnconfigurar
            // 
            this.btnconfigurar.Location = new Point(12, 100);
            this.btnconfigurar.Size = new Size(150, 26);
            this.btnconfigurar.Text = "Configurar servidor";
            this.btnconfigurar.Click += new EventHandler(this.btnconfigurar_Click);
            // 
            // LoginView
            // 
            this.AcceptButton = this.btningresar;
            this.BackColor = Color.WhiteSmoke;
            this.ClientSize = new Size(315, 140);
            this.Controls.AddRange(new Control[] { this.label1, this.txtusuario, this.label2, this.txtpassword, this.chkrecordar, this.btningresar, this.btnconfigurar });
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Iniciar sesión - Documentos Digitales";
            this.Load += new EventHandler(this.LoginView_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
