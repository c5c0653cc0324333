namespace ModuloDescargas.Views
{
    partial class PrincipalView
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PrincipalView));
            this.menu = new System.Windows.Forms.MenuStrip();
            this.archivoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.actualizarListaDeEmpresasToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.configurarServidorToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.parametrosToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.salirToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.utileriasToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.importaciónMasivaToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.crearAccesoDirectoADDToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ayudaToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.abrirCarpetaDelProgramaToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.resumenesDeImportaciónToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.logsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.acercaDeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.label3 = new System.Windows.Forms.Label();
            this.labelnombreusuario = new System.Windows.Forms.Label();
            this.comboBoxEmpresas = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.comboBoxGrupos = new System.Windows.Forms.ComboBox();
            this.folderBrowserDialogseleccion = new System.Windows.Forms.FolderBrowserDialog();
            this.panelprincipal = new System.Windows.Forms.Panel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.label4 = new System.Windows.Forms.Label();
            this.panelaviso = new System.Windows.Forms.Panel();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.statusStrip = new System.Windows.Forms.StatusStrip();
            this.msgBarraEstado = new System.Windows.Forms.ToolStripStatusLabel();
            this.btningresarsat = new System.Windows.Forms.Button();
            this.menu.SuspendLayout();
            this.panelprincipal.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panelaviso.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.statusStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // menu
            // 
            this.menu.BackColor = System.Drawing.Color.WhiteSmoke;
            this.menu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.archivoToolStripMenuItem,
            this.utileriasToolStripMenuItem,
            this.ayudaToolStripMenuItem});
            this.menu.Location = new System.Drawing.Point(0, 0);
            this.menu.Name = "menu";
            this.menu.Padding = new System.Windows.Forms.Padding(8, 2, 0, 2);
            this.menu.Size = new System.Drawing.Size(661, 24);
            this.menu.TabIndex = 0;
            this.menu.Text = "menuStrip1";
            // 
            // archivoToolStripMenuItem
            // 
            this.archivoToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.actualizarListaDeEmpresasToolStripMenuItem,
            this.configurarServidorToolStripMenuItem,
            this.parametrosToolStripMenuItem,
            this.salirToolStripMenuItem});
            this.archivoToolStripMenuItem.Name = "archivoToolStripMenuItem";
            this.archivoToolStripMenuItem.Size = new System.Drawing.Size(60, 20);
            this.archivoToolStripMenuItem.Text = "Archivo";
            // 
            // actualizarListaDeEmpresasToolStripMenuItem
            // 
            this.actualizarListaDeEmpresasToolStripMenuItem.Image = global::ModuloDescargas.Properties.Resources.imgRecargar16;
            this.actualizarListaDeEmpresasToolStripMenuItem.Name = "actualizarListaDeEmpresasToolStripMenuItem";
            this.actualizarListaDeEmpresasToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F5;
            this.actualizarListaDeEmpresasToolStripMenuItem.Size = new System.Drawing.Size(238, 22);
            this.actualizarListaDeEmpresasToolStripMenuItem.Text = "Actualizar lista de empresas";
            this.actualizarListaDeEmpresasToolStripMenuItem.Click += new System.EventHandler(this.actualizarListaDeEmpresasToolStripMenuItem_Click);
            // 
            // configurarServidorToolStripMenuItem
            // 
            this.configurarServidorToolStripMenuItem.Image = global::ModuloDescargas.Properties.Resources.imgServer16;
            this.configurarServidorToolStripMenuItem.Name = "configurarServidorToolStripMenuItem";
            this.configurarServidorToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S;
            this.configurarServidorToolStripMenuItem.Size = new System.Drawing.Size(238, 22);
            this.configurarServidorToolStripMenuItem.Text = "Configurar servidor";
            this.configurarServidorToolStripMenuItem.Click += new System.EventHandler(this.configurarServidorToolStripMenuItem_Click);
            // 
            // parametrosToolStripMenuItem
            // 
            this.parametrosToolStripMenuItem.Image = global::ModuloDescargas.Properties.Resources.ImgParametros16;
            this.parametrosToolStripMenuItem.Name = "parametrosToolStripMenuItem";
            this.parametrosToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.P;
            this.parametrosToolStripMenuItem.Size = new System.Drawing.Size(238, 22);
            this.parametrosToolStripMenuItem.Text = "Parametros";
            this.parametrosToolStripMenuItem.Click += new System.EventHandler(this.parametrosToolStripMenuItem_Click);
            // 
            // salirToolStripMenuItem
            // 
            this.salirToolStripMenuItem.Image = global::ModuloDescargas.Properties.Resources.imgSalir16;
            this.salirToolStripMenuItem.Name = "salirToolStripMenuItem";
            this.salirToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Alt | System.Windows.Forms.Keys.F4;
            this.salirToolStripMenuItem.Size = new System.Drawing.Size(238, 22);
            this.salirToolStripMenuItem.Text = "Salir";
            this.salirToolStripMenuItem.Click += new System.EventHandler(this.salirToolStripMenuItem_Click);
            // 
            // utileriasToolStripMenuItem
            // 
            this.utileriasToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.importaciónMasivaToolStripMenuItem,
            this.crearAccesoDirectoADDToolStripMenuItem});
            this.utileriasToolStripMenuItem.Name = "utileriasToolStripMenuItem";
            this.utileriasToolStripMenuItem.Size = new System.Drawing.Size(61, 20);
            this.utileriasToolStripMenuItem.Text = "Utilerias";
            // 
            // importaciónMasivaToolStripMenuItem
            // 
            this.importaciónMasivaToolStripMenuItem.Enabled = false;
            this.importaciónMasivaToolStripMenuItem.Image = global::ModuloDescargas.Properties.Resources.imgArchivos16;
            this.importaciónMasivaToolStripMenuItem.Name = "importaciónMasivaToolStripMenuItem";
            this.importaciónMasivaToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.I;
            this.importaciónMasivaToolStripMenuItem.Size = new System.Drawing.Size(216, 22);
            this.importaciónMasivaToolStripMenuItem.Text = "Importación masiva";
            this.importaciónMasivaToolStripMenuItem.Click += new System.EventHandler(this.importaciónMasivaToolStripMenuItem_Click);
            // 
            // crearAccesoDirectoADDToolStripMenuItem
            // 
            this.crearAccesoDirectoADDToolStripMenuItem.Image = global::ModuloDescargas.Properties.Resources.DD;
            this.crearAccesoDirectoADDToolStripMenuItem.Name = "crearAccesoDirectoADDToolStripMenuItem";
            this.crearAccesoDirectoADDToolStripMenuItem.Size = new System.Drawing.Size(216, 22);
            this.crearAccesoDirectoADDToolStripMenuItem.Text = "Crear acceso directo a DD";
            this.crearAccesoDirectoADDToolStripMenuItem.Click += new System.EventHandler(this.crearAccesoDirectoADDToolStripMenuItem_Click);
            // 
            // ayudaToolStripMenuItem
            // 
            this.ayudaToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.abrirCarpetaDelProgramaToolStripMenuItem,
            this.resumenesDeImportaciónToolStripMenuItem,
            this.logsToolStripMenuItem,
            this.acercaDeToolStripMenuItem});
            this.ayudaToolStripMenuItem.Name = "ayudaToolStripMenuItem";
            this.ayudaToolStripMenuItem.Size = new System.Drawing.Size(53, 20);
            this.ayudaToolStripMenuItem.Text = "Ayuda";
            // 
            // abrirCarpetaDelProgramaToolStripMenuItem
            // 
            this.abrirCarpetaDelProgramaToolStripMenuItem.Image = global::ModuloDescargas.Properties.Resources.imgCarpeta16;
            this.abrirCarpetaDelProgramaToolStripMenuItem.Name = "abrirCarpetaDelProgramaToolStripMenuItem";
            this.abrirCarpetaDelProgramaToolStripMenuItem.Size = new System.Drawing.Size(218, 22);
            this.abrirCarpetaDelProgramaToolStripMenuItem.Text = "Carpeta del programa";
            this.abrirCarpetaDelProgramaToolStripMenuItem.Click += new System.EventHandler(this.abrirCarpetaDelProgramaToolStripMenuItem_Click);
            // 
            // resumenesDeImportaciónToolStripMenuItem
            // 
            this.resumenesDeImportaciónToolStripMenuItem.Image = global::ModuloDescargas.Properties.Resources.imgArchivos16;
            this.resumenesDeImportaciónToolStripMenuItem.Name = "resumenesDeImportaciónToolStripMenuItem";
            this.resumenesDeImportaciónToolStripMenuItem.Size = new System.Drawing.Size(218, 22);
            this.resumenesDeImportaciónToolStripMenuItem.Text = "Resúmenes de importación";
            this.resumenesDeImportaciónToolStripMenuItem.Click += new System.EventHandler(this.resumenesDeImportaciónToolStripMenuItem_Click);
            // 
            // logsToolStripMenuItem
            // 
            this.logsToolStripMenuItem.Image = global::ModuloDescargas.Properties.Resources.imgLog16;
            this.logsToolStripMenuItem.Name = "logsToolStripMenuItem";
            this.logsToolStripMenuItem.Size = new System.Drawing.Size(218, 22);
            this.logsToolStripMenuItem.Text = "Logs";
            this.logsToolStripMenuItem.Click += new System.EventHandler(this.logsToolStripMenuItem_Click);
            // 
            // acercaDeToolStripMenuItem
            // 
            this.acercaDeToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("acercaDeToolStripMenuItem.Image")));
            this.acercaDeToolStripMenuItem.Name = "acercaDeToolStripMenuItem";
            this.acercaDeToolStripMenuItem.Size = new System.Drawing.Size(218, 22);
            this.acercaDeToolStripMenuItem.Text = "Acerca de";
            this.acercaDeToolStripMenuItem.Click += new System.EventHandler(this.acercaDeToolStripMenuItem_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(3, 90);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(213, 16);
            this.label3.TabIndex = 3;
            this.label3.Text = "Seleccione la empresa de trabajo:";
            // 
            // labelnombreusuario
            // 
            this.labelnombreusuario.AutoSize = true;
            this.labelnombreusuario.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelnombreusuario.Location = new System.Drawing.Point(3, 3);
            this.labelnombreusuario.Name = "labelnombreusuario";
            this.labelnombreusuario.Size = new System.Drawing.Size(187, 16);
            this.labelnombreusuario.TabIndex = 5;
            this.labelnombreusuario.Text = "Administrador del sistema";
            // 
            // comboBoxEmpresas
            // 
            this.comboBoxEmpresas.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.comboBoxEmpresas.FormattingEnabled = true;
            this.comboBoxEmpresas.Location = new System.Drawing.Point(3, 109);
            this.comboBoxEmpresas.Name = "comboBoxEmpresas";
            this.comboBoxEmpresas.Size = new System.Drawing.Size(626, 24);
            this.comboBoxEmpresas.TabIndex = 2;
            this.comboBoxEmpresas.SelectedIndexChanged += new System.EventHandler(this.comboBoxEmpresas_SelectedIndexChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label5.Location = new System.Drawing.Point(3, 31);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(130, 16);
            this.label5.TabIndex = 8;
            this.label5.Text = "Seleccione el grupo:";
            // 
            // comboBoxGrupos
            // 
            this.comboBoxGrupos.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.comboBoxGrupos.FormattingEnabled = true;
            this.comboBoxGrupos.Location = new System.Drawing.Point(4, 52);
            this.comboBoxGrupos.Name = "comboBoxGrupos";
            this.comboBoxGrupos.Size = new System.Drawing.Size(303, 24);
            this.comboBoxGrupos.TabIndex = 1;
            this.comboBoxGrupos.SelectedIndexChanged += new System.EventHandler(this.comboBoxGrupos_SelectedIndexChanged);
            // 
            // panelprincipal
            // 
            this.panelprincipal.BackColor = System.Drawing.Color.Transparent;
            this.panelprincipal.Controls.Add(this.pictureBox1);
            this.panelprincipal.Controls.Add(this.comboBoxGrupos);
            this.panelprincipal.Controls.Add(this.label5);
            this.panelprincipal.Controls.Add(this.label3);
            this.panelprincipal.Controls.Add(this.comboBoxEmpresas);
            this.panelprincipal.Controls.Add(this.labelnombreusuario);
            this.panelprincipal.Location = new System.Drawing.Point(12, 27);
            this.panelprincipal.Name = "panelprincipal";
            this.panelprincipal.Size = new System.Drawing.Size(637, 166);
            this.panelprincipal.TabIndex = 11;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::ModuloDescargas.Properties.Resources.Eltenix;
            this.pictureBox1.Location = new System.Drawing.Point(466, 3);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(164, 73);
            this.pictureBox1.TabIndex = 6;
            this.pictureBox1.TabStop = false;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(38, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(368, 48);
            this.label4.TabIndex = 13;
            this.label4.Text = "Verifique la empresa seleccionada en documentos digitales.\r\nEs posible que deba actualizar la empresa para utilizarla.\r\n\r\n";
            // 
            // panelaviso
            // 
            this.panelaviso.BackColor = System.Drawing.Color.Transparent;
            this.panelaviso.Controls.Add(this.pictureBox2);
            this.panelaviso.Controls.Add(this.label4);
            this.panelaviso.Location = new System.Drawing.Point(12, 199);
            this.panelaviso.Name = "panelaviso";
            this.panelaviso.Size = new System.Drawing.Size(451, 35);
            this.panelaviso.TabIndex = 14;
            this.panelaviso.Visible = false;
            // 
            // pictureBox2
            // 
            this.pictureBox2.Image = global::ModuloDescargas.Properties.Resources.imgAdvertencia32;
            this.pictureBox2.Location = new System.Drawing.Point(0, 0);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(32, 32);
            this.pictureBox2.TabIndex = 14;
            this.pictureBox2.TabStop = false;
            // 
            // statusStrip
            // 
            this.statusStrip.BackColor = System.Drawing.Color.WhiteSmoke;
            this.statusStrip.Font = new System.Drawing.Font("Segoe UI Semibold", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.msgBarraEstado});
            this.statusStrip.Location = new System.Drawing.Point(0, 236);
            this.statusStrip.Name = "statusStrip";
            this.statusStrip.Size = new System.Drawing.Size(661, 22);
            this.statusStrip.SizingGrip = false;
            this.statusStrip.TabIndex = 15;
            this.statusStrip.Text = "statusStrip1";
            // 
            // msgBarraEstado
            // 
            this.msgBarraEstado.Name = "msgBarraEstado";
            this.msgBarraEstado.Size = new System.Drawing.Size(105, 17);
            this.msgBarraEstado.Text = "Mensaje de estado";
            // 
            // btningresarsat
            // 
            this.btningresarsat.Enabled = false;
            this.btningresarsat.Image = global::ModuloDescargas.Properties.Resources.ComienzaSAT;
            this.btningresarsat.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btningresarsat.Location = new System.Drawing.Point(487, 193);
            this.btningresarsat.Name = "btningresarsat";
            this.btningresarsat.Size = new System.Drawing.Size(162, 42);
            this.btningresarsat.TabIndex = 12;
            this.btningresarsat.Text = "Descarga del SAT";
            this.btningresarsat.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btningresarsat.UseVisualStyleBackColor = true;
            this.btningresarsat.Click += new System.EventHandler(this.btningresarsat_Click);
            // 
            // PrincipalView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.ClientSize = new System.Drawing.Size(661, 258);
            this.Controls.Add(this.statusStrip);
            this.Controls.Add(this.panelaviso);
            this.Controls.Add(this.btningresarsat);
            this.Controls.Add(this.panelprincipal);
            this.Controls.Add(this.menu);
            this.DoubleBuffered = true;
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menu;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.Name = "PrincipalView";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Módulo de Descargas de Documentos Digitales";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.PrincipalView_FormClosing);
            this.Load += new System.EventHandler(this.PrincipalView_Load);
            this.menu.ResumeLayout(false);
            this.menu.PerformLayout();
            this.panelprincipal.ResumeLayout(false);
            this.panelprincipal.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panelaviso.ResumeLayout(false);
            this.panelaviso.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.MenuStrip menu;
        private System.Windows.Forms.ToolStripMenuItem archivoToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem configurarServidorToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem salirToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ayudaToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem acercaDeToolStripMenuItem;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label labelnombreusuario;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.ComboBox comboBoxEmpresas;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ComboBox comboBoxGrupos;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialogseleccion;
        private System.Windows.Forms.Panel panelprincipal;
        private System.Windows.Forms.Button btningresarsat;
        private System.Windows.Forms.ToolStripMenuItem utileriasToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem importaciónMasivaToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem crearAccesoDirectoADDToolStripMenuItem;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Panel panelaviso;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.ToolStripMenuItem parametrosToolStripMenuItem;
        private System.Windows.Forms.StatusStrip statusStrip;
        private System.Windows.Forms.ToolStripStatusLabel msgBarraEstado;
        private System.Windows.Forms.ToolStripMenuItem abrirCarpetaDelProgramaToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem resumenesDeImportaciónToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem logsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem actualizarListaDeEmpresasToolStripMenuItem;
    }
}
