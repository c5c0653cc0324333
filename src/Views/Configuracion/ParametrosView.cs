/*
 * Dialog for ten user settings, four switches and six numbers. Loading copies them from
 * Settings.Default into the controls, and Guardar copies them back and calls Save. NuevaCasilla
 * and NuevoNumero build the controls in rows, each row 28 pixels below the one before, and each
 * number box gets its own minimum and maximum.
 */
using ModuloDescargas.Properties;
using ModuloDescargas.Utils;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ModuloDescargas.Views.Configuracion
{
    /// <summary>
    /// Edits the user settings that verification, import and the SAT browser read.
    /// </summary>
    public class ParametrosView : Form
    {
        private CheckBox chkverificarauto;
        private CheckBox chksolonuevos;
        private CheckBox chkabrirresumen;
        private CheckBox chklogsat;
        private NumericUpDown numverificar;
        private NumericUpDown numactualizar;
        private NumericUpDown numimportar;
        private NumericUpDown numespera;
        private NumericUpDown numteclado;
        private NumericUpDown numclick;
        private Button btnguardar;

        public ParametrosView()
        {
            InitializeComponent();
        }

        private void ParametrosView_Load(object sender, EventArgs e)
        {
            Settings settings = Settings.Default;
            chkverificarauto.Checked = settings.VerificarAuto;
            chksolonuevos.Checked = settings.SoloNuevos;
            chkabrirresumen.Checked = settings.AbrirResumen;
            chklogsat.Checked = settings.generarLogSAT;
            // Setting Value outside a box's Minimum and Maximum throws
            // ArgumentOutOfRangeException. Each stored setting therefore has to lie in the range
            // given in InitializeComponent, for example tiempoEspera from 1000 to 3600000.
            numverificar.Value = settings.numVerificar;
            numactualizar.Value = settings.numActualizar;
            numimportar.Value = settings.numImportar;
            numespera.Value = settings.tiempoEspera;
            numteclado.Value = settings.tiempoTeclado;
            numclick.Value = settings.tiempoClick;
        }

        private async void btnguardar_Click(object sender, EventArgs e)
        {
            try
            {
                Settings settings = Settings.Default;
                settings.VerificarAuto = chkverificarauto.Checked;
                settings.SoloNuevos = chksolonuevos.Checked;
                settings.AbrirResumen = chkabrirresumen.Checked;
                settings.generarLogSAT = chklogsat.Checked;
                // Value is decimal; the cast drops any fraction, and every Maximum fits in an int.
                settings.numVerificar = (int)numverificar.Value;
                settings.numActualizar = (int)numactualizar.Value;
                settings.numImportar = (int)numimportar.Value;
                settings.tiempoEspera = (int)numespera.Value;
                settings.tiempoTeclado = (int)numteclado.Value;
                settings.tiempoClick = (int)numclick.Value;
                // Save persists the user settings so they outlive the session; until then the
                // changes exist only in memory.
                settings.Save();
                MessageBox.Show("Parámetros guardados.", "Parámetros", MessageBoxButtons.OK, MessageBoxIcon.Information);
                Close();
            }
            catch (Exception ex)
            {
                var msgerr = "Problema inesperado al guardar los parámetros";
                await LogMD.AgregarMsg(msgerr, ex.StackTrace, GetType().Name);
                MessageBox.Show($"{msgerr}\n{ex.Message}", "Problema inesperado", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        private CheckBox NuevaCasilla(string texto, int fila)
        {
            // Row fila sits at y = 12 + fila * 28, so row 0 is at 12 and row 3 at 96.
            CheckBox casilla = new CheckBox { AutoSize = true, Location = new Point(12, 12 + fila * 28), Text = texto };
            this.Controls.Add(casilla);
            return casilla;
        }

        private NumericUpDown NuevoNumero(string texto, int fila, int minimo, int maximo)
        {
            // The label sits 3 pixels lower than its box so the texts line up. In row 4 the label
            // is at y 127 and the box at y 124, x 260.
            this.Controls.Add(new Label { AutoSize = true, Location = new Point(12, 15 + fila * 28), Text = texto });
            NumericUpDown numero = new NumericUpDown { Location = new Point(260, 12 + fila * 28), Size = new Size(100, 22), Minimum = minimo, Maximum = maximo };
            this.Controls.Add(numero);
            return numero;
        }

        /// <summary>
        /// Rows 0 to 3 hold the switches and rows 4 to 9 the numbers. The button takes row 10 at y
        /// 292, with its right edge at 279 + 81 = 360, the same as the boxes' 260 + 100.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.chkverificarauto = NuevaCasilla("Verificar comprobantes al buscar en el SAT", 0);
            this.chksolonuevos = NuevaCasilla("Importar solo comprobantes nuevos", 1);
            this.chkabrirresumen = NuevaCasilla("Abrir el resumen al terminar la importación", 2);
            this.chklogsat = NuevaCasilla("Guardar capturas de la página del SAT en el log", 3);
            this.numverificar = NuevoNumero("Comprobantes por verificación:", 4, 1, 1000);
            this.numactualizar = NuevoNumero("Comprobantes por actualización:", 5, 1, 1000);
            this.numimportar = NuevoNumero("Comprobantes por importación:", 6, 1, 1000);
            this.numespera = NuevoNumero("Tiempo de espera del SAT (ms):", 7, 1000, 3600000);
            this.numteclado = NuevoNumero("Retardo de teclado (ms):", 8, 0, 10000);
            this.numclick = NuevoNumero("Retardo de click (ms):", 9, 0, 10000);
            // 
            // btnguardar
            // 
            this.btnguardar = new Button();
            this.btnguardar.Location = new Point(279, 12 + 10 * 28);
            this.btnguardar.Size = new Size(81, 26);
            this.btnguardar.Text = "Guardar";
            this.btnguardar.Click += new EventHandler(this.btnguardar_Click);
            // 
            // ParametrosView
            // 
            this.AcceptButton = this.btnguardar;
            this.BackColor = Color.WhiteSmoke;
            this.ClientSize = new Size(375, 330);
            this.Controls.Add(this.btnguardar);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Parámetros";
            this.Load += new EventHandler(this.ParametrosView_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
