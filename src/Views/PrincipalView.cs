/*
 * Main window of the download module. On load it shows the configured user name, fetches the
 * company groups through the controller and fills the group list. Choosing a group fills the
 * company list with that group's companies; choosing a company enables the two actions only when
 * the company is flagged as updated, and otherwise shows the warning panel. Both actions check the
 * company again through the controller, hide this window, open their own modal window and then
 * show this window again. Cargando locks the panels and menu while a call is pending, and
 * HabilitarAcciones turns the two actions on or off.
 */
using ModuloDescargas.Controllers;
using ModuloDescargas.Models.Objects;
using ModuloDescargas.Utils;
using ModuloDescargas.Views.Configuracion;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ModuloDescargas.Views
{
    public partial class PrincipalView : Form
    {
        /// <summary>
        /// Source of the group list, the company checks and shortcut creation. It is created once
        /// in the constructor.
        /// </summary>
        PrincipalController controller;
        /// <summary>
        /// Holds the groups in the same order as the comboBoxGrupos items. The selection handlers
        /// read it by position, so it must be replaced together with refilling the combo, as
        /// actualizarListaDeEmpresas does.
        /// </summary>
        private List<Grupo> listagrupos;
        /// <summary>
        /// Holds the company last chosen in comboBoxEmpresas; the two action handlers read its id.
        /// Reloading the lists does not reset it, but it does disable the actions, and only a fresh
        /// company choice turns them back on.
        /// </summary>
        private Empresa empresaSelected;
        /// <summary>
        /// When true, closing asks for confirmation. The code sets it to false before the closes it
        /// triggers itself (after a load failure and for server configuration), so those closes
        /// skip the question.
        /// </summary>
        private bool preguntarSalir;

        public PrincipalView()
        {
            InitializeComponent();
            controller = new PrincipalController();
            preguntarSalir = true;
            // DropDownList stops free typing, so SelectedIndex is either -1 or a real position in
            // the lists the handlers index into.
            comboBoxEmpresas.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxGrupos.DropDownStyle = ComboBoxStyle.DropDownList;
        }

        #region Eventos

        /// <summary>
        /// Runs when the window first loads. ExcepcionEsperada (such as the empty-group case raised
        /// by llenarListadoGrupos) and ExcepcionComunicacion only show a message and leave the
        /// window open. Any other exception is logged and closes the window without the exit
        /// question.
        /// </summary>
        private async void PrincipalView_Load(object sender, EventArgs e)
        {
            try
            {
                this.Cargando("Cargando...");
                this.labelnombreusuario.Text = Properties.Settings.Default.NombreUsuario;
                await this.actualizarListaDeEmpresas();
            }
            catch (ExcepcionEsperada ex)
            {
                MessageBox.Show(ex.Message, "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (ExcepcionComunicacion ex)
            {
                MessageBox.Show(ex.Resumen, "Problema de comunicación", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (Exception ex)
            {
                var msgerr = "Problema inesperado al cargar el panel pricipal";
                await LogMD.AgregarMsg(msgerr, ex.StackTrace, this.GetType().Name);
                MessageBox.Show($"{msgerr}\n{ex.Message}", "Problema inesperado", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                this.preguntarSalir = false;
                this.Close();
            }
            finally
            {
                // Runs on every path, including after the Close above, so the status label is
                // hidden and the controls are enabled again.
                this.Cargando("", false);
            }
        }

        /// <summary>
        /// With preguntarSalir true, choosing Cancel keeps the window open, and choosing OK
        /// disposes the form and lets the close go ahead. With it false, the close proceeds with no
        /// prompt.
        /// </summary>
        private void PrincipalView_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (this.preguntarSalir)
            {
                if (MessageBox.Show("¿Esta seguro que desea salir?", "¿Salir del modulo de descargas?", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.Cancel)
                    e.Cancel = true;
                else
                    this.Dispose();
            }
        }

        private async void comboBoxGrupos_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Actions are turned off first because a new group leaves no company chosen. The
                // company handler turns them back on only for an updated company.
                this.HabilitarAcciones(false);

                if (this.comboBoxGrupos.SelectedIndex > -1)
                {
                    // This lookup works because comboBoxGrupos was filled from listagrupos in
                    // order, so combo index 2 is listagrupos[2].
                    var grupo = this.listagrupos[this.comboBoxGrupos.SelectedIndex];
                    await LogMD.AgregarMsg("Se ha seleccionado un grupo", grupo.ToString(), this.GetType().Name);
                    // Refilling the company combo leaves no company selected until the user picks
                    // one.
                    this.LlenarListadoEmpresas(grupo.empresas);
                }
            }
            catch (Exception ex)
            {
                var msgerr = "Problema inesperado al seleccionar un grupo";
                await LogMD.AgregarMsg(msgerr, ex.StackTrace, this.GetType().Name);
                MessageBox.Show($"{msgerr}\n{ex.Message}", "Problema inesperado", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        private async void comboBoxEmpresas_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                this.HabilitarAcciones(false);

                if (this.comboBoxEmpresas.SelectedIndex > -1)
                {
                    // This is a two-level lookup: the group's position picks the group, and the
                    // company's position picks from that group's empresas, the same list
                    // LlenarListadoEmpresas copied into the combo. For example, group index 1 and
                    // company index 0 give listagrupos[1].empresas[0].
                    this.empresaSelected = this.listagrupos[this.comboBoxGrupos.SelectedIndex].empresas[this.comboBoxEmpresas.SelectedIndex];

                    await LogMD.AgregarMsg("Se ha seleccionado una empresa", this.empresaSelected.ToString(), this.GetType().Name);

                    // Only a company flagged actualizado enables the actions. Otherwise the
                    // warning panel asks the user to update it, and the actions stay off from the
                    // step above.
                    if (this.empresaSelected.actualizado)
                    {
                        this.HabilitarAcciones(true);
                        this.panelaviso.Visible = false;
                    }
                    else
                        this.panelaviso.Visible = true;
                }
            }
            catch (Exception ex)
            {
                var msgerr = "Problema inesperado al seleccionar una empresa";
                await LogMD.AgregarMsg(msgerr, ex.StackTrace, this.GetType().Name);
                MessageBox.Show($"{msgerr}\n{ex.Message}", "Problema inesperado", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        /// <summary>
        /// The flag checked at selection time may be out of date, so the controller is asked again
        /// before the import window opens. ShowDialog blocks until that window closes. The finally
        /// block then unlocks the controls and shows this window again, including after a failed
        /// check or an error.
        /// </summary>
        private async void importaciónMasivaToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                this.Cargando("Verificando empresa...");
                if (await this.controller.VerificarEmpresa(this.empresaSelected.id))
                {
                    base.Hide();
                    var importacionView = new ImportacionMasivaView(this.empresaSelected);
                    importacionView.ShowDialog();
                }
                else
                    MessageBox.Show("Empresa desactualizada, ingrese a Documentos Digitales para actualizarla.", "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (Exception ex)
            {
                var msgerr = "Problema inesperado iniciar el panel de importación masiva";
                await LogMD.AgregarMsg(msgerr, ex.StackTrace, this.GetType().Name);
                MessageBox.Show($"{msgerr}\n{ex.Message}", "Problema inesperado", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
            finally
            {
                this.Cargando("", false);
                base.Show();
            }
        }

        /// <summary>
        /// Follows the same sequence as the bulk import handler, but opens CaptchaView for the
        /// chosen company.
        /// </summary>
        private async void btningresarsat_Click(object sender, EventArgs e)
        {
            try
            {
                this.Cargando("Verificando empresa...");
                if (await this.controller.VerificarEmpresa(this.empresaSelected.id))
                {
                    base.Hide();
                    var captchaView = new CaptchaView(this.empresaSelected);
                    captchaView.ShowDialog();
                }
                else
                    MessageBox.Show("Empresa desactualizada, ingrese a Documentos Digitales para actualizarla.", "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (Exception ex)
            {
                var msgerr = "Problema inesperado iniciar el panel de login SAT";
                await LogMD.AgregarMsg(msgerr, ex.StackTrace, this.GetType().Name);
                MessageBox.Show($"{msgerr}\n{ex.Message}", "Problema inesperado", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
            finally
            {
                this.Cargando("", false);
                base.Show();
            }
        }

        #endregion Eventos

        #region METODOS

        /// <summary>
        /// Replaces listagrupos with a fresh list from the controller and rebuilds both combos.
        /// Exceptions are not caught here, so each caller decides how to report them.
        /// </summary>
        private async Task actualizarListaDeEmpresas()
        {
            this.listagrupos = await this.controller.ObtenerGrupos();
            // After reloading groups no company is selected, so the company list is emptied and
            // actions disabled until a new choice is made, even when no group came back.
            this.comboBoxEmpresas.Items.Clear();
            this.HabilitarAcciones(false);
            this.llenarListadoGrupos();
        }

        /// <summary>
        /// After clearing the combo, this throws ExcepcionEsperada when no group came back. An
        /// empty result therefore leaves both lists empty, and the caller shows a notice.
        /// </summary>
        private void llenarListadoGrupos()
        {
            this.comboBoxGrupos.Items.Clear();
            if (this.listagrupos.Any() != true)
                throw new ExcepcionEsperada("No hay empresas registradas en Documentos Digitales");

            this.comboBoxGrupos.Items.AddRange(this.listagrupos.ToArray());
        }

        /// <summary>
        /// The items are the Empresa objects themselves, in list order, so the combo displays each
        /// one's ToString and its indexes map back into listaEmpresas.
        /// </summary>
        private void LlenarListadoEmpresas(List<Empresa> listaEmpresas)
        {
            this.comboBoxEmpresas.Items.Clear();
            this.comboBoxEmpresas.Items.AddRange(listaEmpresas.ToArray());
        }

        /// <summary>
        /// When cargando is true, msg appears in the status bar and the main panel, warning panel
        /// and menu are disabled, so no second action can start while a call is awaited. Passing
        /// false hides the label and enables them again. The download button is left to
        /// HabilitarAcciones.
        /// </summary>
        private void Cargando(string msg = "Cargando...", bool cargando = true)
        {
            this.msgBarraEstado.Text = msg;
            this.msgBarraEstado.Visible = cargando;
            this.panelprincipal.Enabled = !cargando;
            this.panelaviso.Enabled = !cargando;
            this.menu.Enabled = !cargando;
        }

        /// <summary>
        /// Switches both ways of starting work with a company: the bulk import menu item and the
        /// download button. Both start disabled in the designer.
        /// </summary>
        private void HabilitarAcciones(bool habilitar = true)
        {
            this.importaciónMasivaToolStripMenuItem.Enabled = habilitar;
            this.btningresarsat.Enabled = habilitar;
        }

        #endregion Metodos

        private void salirToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// CrearAccesoDirecto is called synchronously, and the success message appears only if it
        /// returns without throwing.
        /// </summary>
        private async void crearAccesoDirectoADDToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                this.controller.CrearAccesoDirecto();
                MessageBox.Show(this, "Se ha creado un Acceso a Documentos Digitales Web en su Escritorio, por favor utilice un explorador web diferente a Internet Explorer.", "Acceso directo");
            }
            catch (Exception ex)
            {
                var msgerr = "Problema inesperado al crear el acceso directo a DD";
                await LogMD.AgregarMsg(msgerr, ex.StackTrace, this.GetType().Name);
                MessageBox.Show($"{msgerr}\n{ex.Message}", "Problema inesperado", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        private async void parametrosToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                var parametrosview = new ParametrosView();
                parametrosview.ShowDialog();
            }
            catch (Exception ex)
            {
                var msgerr = "Problema inesperado al intentar abirir el panel de parámetros";
                await LogMD.AgregarMsg(msgerr, ex.StackTrace, this.GetType().Name);
                MessageBox.Show($"{msgerr}\n{ex.Message}", "Problema inesperado", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        /// <summary>
        /// Answering Yes closes this window without the exit question and then opens the server
        /// configuration dialog. Answering No leaves everything as it is.
        /// </summary>
        private async void configurarServidorToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (MessageBox.Show($"Para cambiar el servidor es necesario cerrar la sesion\n¿Desea continuar?", "¿Configurar Servidor?", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    this.preguntarSalir = false;
                    this.Close();
                    // The server configuration dialog opens only after this window has been closed;
                    // disposing it here, inside its own modal loop, left that loop running under Mono.
                    var cpsview = new ConfiguracionServidorView();
                    cpsview.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                var msgerr = "Problema inesperado iniciar el panel de configuración de servidor";
                await LogMD.AgregarMsg(msgerr, ex.StackTrace, this.GetType().Name);
                MessageBox.Show($"{msgerr}\n{ex.Message}", "Problema inesperado", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        private void acercaDeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var ad = new AcercaDe();
            ad.ShowDialog();
        }

        private void abrirCarpetaDelProgramaToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Opens the folder in explorer.exe. The three folder menu items differ only in the
            // Datos path they pass.
            Process.Start("explorer.exe", Datos.pathPrincipal);
        }

        private void resumenesDeImportaciónToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Process.Start("explorer.exe", Datos.pathResumenes);
        }

        private void logsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Process.Start("explorer.exe", Datos.pathLogs);
        }

        /// <summary>
        /// Handles exceptions like the load handler, except that an unexpected failure is logged
        /// and shown without closing the window. The success message appears only if the reload
        /// finished.
        /// </summary>
        private async void actualizarListaDeEmpresasToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                this.Cargando("Actualizando listado de empresas");
                await actualizarListaDeEmpresas();
                MessageBox.Show("Lista de empresas actualizada.", "Módulo de Descargas", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (ExcepcionEsperada ex)
            {
                MessageBox.Show(ex.Message, "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (ExcepcionComunicacion ex)
            {
                MessageBox.Show(ex.Resumen, "Problema de comunicación", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (Exception ex)
            {
                var msgerr = "Problema al actualizar el listado de empresas";
                await LogMD.AgregarMsg(msgerr, ex.StackTrace, this.GetType().Name);
                MessageBox.Show($"{msgerr}\n{ex.Message}", "Problema inesperado", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                this.Cargando("", false);
            }
        }
    }
}
