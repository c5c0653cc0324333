/*
 * Small dialog that shows a fixed title and the version text from Datos.version. Enter or Cerrar
 * closes it, and it opens centered over the window that shows it.
 */
using ModuloDescargas.Utils;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ModuloDescargas.Views.Configuracion
{
    /// <summary>
    /// The program's title and version.
    /// </summary>
    public class AcercaDe : Form
    {
        private Label lbtitulo;
        private Label lbversion;
        private Button btncerrar;

        public AcercaDe()
        {
            InitializeComponent();
            lbversion.Text = "Versión " + Datos.version;
        }

        private void btncerrar_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void InitializeComponent()
        {
            this.lbtitulo = new Label();
            this.lbversion = new Label();
            this.btncerrar = new Button();
            this.SuspendLayout();
            // 
            // lbtitulo
            // 
            this.lbtitulo.AutoSize = true;
            this.lbtitulo.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lbtitulo.Location = new Point(12, 15);
            this.lbtitulo.Text = "Módulo de Descargas de Documentos Digitales";
            // 
            // lbversion
            // 
            this.lbversion.AutoSize = true;
            this.lbversion.Location = new Point(12, 45);
            // 
            // btncerrar
            // 
            this.btncerrar.Location = new Point(290, 70);
            this.btncerrar.Size = new Size(81, 26);
            this.btncerrar.Text = "Cerrar";
            this.btncerrar.Click += new EventHandler(this.btncerrar_Click);
            // 
            // AcercaDe
            // 
            this.AcceptButton = this.btncerrar;
            this.BackColor = Color.WhiteSmoke;
            this.ClientSize = new Size(385, 110);
            this.Controls.AddRange(new Control[] { this.lbtitulo, this.lbversion, this.btncerrar });
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Acerca de";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
