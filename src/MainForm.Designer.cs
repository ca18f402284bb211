namespace MenuTester
{
    partial class MainForm : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components = null;
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.toolTipClientCode = new System.Windows.Forms.ToolTip(this.components);
            this.txtClientCode = new System.Windows.Forms.TextBox();
            this.lbClientCode = new System.Windows.Forms.Label();
            this.lbEnvironment = new System.Windows.Forms.Label();
            this.cmbEnvironment = new System.Windows.Forms.ComboBox();
            this.txtUsername = new System.Windows.Forms.TextBox();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.lbUsername = new System.Windows.Forms.Label();
            this.lbPassword = new System.Windows.Forms.Label();
            this.cbSaveCredentials = new System.Windows.Forms.CheckBox();
            this.btRemoveCredentials = new System.Windows.Forms.Button();
            this.btStart = new System.Windows.Forms.Button();
            this.lbStatus = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.btStop = new System.Windows.Forms.Button();
            this.btAuthenticate = new System.Windows.Forms.Button();
            this.comboStores = new System.Windows.Forms.ComboBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.comboFranchiseeMenus = new System.Windows.Forms.ComboBox();
            this.rbPos = new System.Windows.Forms.RadioButton();
            this.rbTotem = new System.Windows.Forms.RadioButton();
            this.rbMobilePos = new System.Windows.Forms.RadioButton();
            this.btOpenUi = new System.Windows.Forms.Button();
            this.pbPosStopped = new System.Windows.Forms.PictureBox();
            this.pbPosStarted = new System.Windows.Forms.PictureBox();
            this.cmbMenus = new System.Windows.Forms.ComboBox();
            this.btGetMenus = new System.Windows.Forms.Button();
            this.cmbPos = new System.Windows.Forms.ComboBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbPosStopped)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbPosStarted)).BeginInit();
            this.SuspendLayout();
            // 
            // txtClientCode
            // 
            this.txtClientCode.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtClientCode.Location = new System.Drawing.Point(429, 31);
            this.txtClientCode.Margin = new System.Windows.Forms.Padding(2);
            this.txtClientCode.Name = "txtClientCode";
            this.txtClientCode.Size = new System.Drawing.Size(155, 23);
            this.txtClientCode.TabIndex = 0;
            this.toolTipClientCode.SetToolTip(this.txtClientCode, "Início da URL do BackOffice do cliente https://{CODIGO-DO-CLIENTE}.boh.backoffice.example");
            // 
            // lbClientCode
            // 
            this.lbClientCode.Location = new System.Drawing.Point(313, 34);
            this.lbClientCode.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lbClientCode.Name = "lbClientCode";
            this.lbClientCode.Size = new System.Drawing.Size(112, 16);
            this.lbClientCode.TabIndex = 3;
            this.lbClientCode.Text = "CÓDIGO CLIENTE:";
            this.toolTipClientCode.SetToolTip(this.lbClientCode, "Início da URL do BackOffice do cliente https://{CODIGO-DO-CLIENTE}.boh.backoffice.example");
            // 
            // lbEnvironment
            // 
            this.lbEnvironment.Location = new System.Drawing.Point(605, 34);
            this.lbEnvironment.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lbEnvironment.Name = "lbEnvironment";
            this.lbEnvironment.Size = new System.Drawing.Size(70, 16);
            this.lbEnvironment.TabIndex = 25;
            this.lbEnvironment.Text = "AMBIENTE:";
            // 
            // cmbEnvironment
            // 
            this.cmbEnvironment.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbEnvironment.FormattingEnabled = true;
            this.cmbEnvironment.Items.AddRange(new object[] {
            "Produção",
            "Homologação"});
            this.cmbEnvironment.Location = new System.Drawing.Point(675, 31);
            this.cmbEnvironment.Margin = new System.Windows.Forms.Padding(2);
            this.cmbEnvironment.Name = "cmbEnvironment";
            this.cmbEnvironment.Size = new System.Drawing.Size(144, 23);
            this.cmbEnvironment.TabIndex = 26;
            // 
            // txtUsername
            // 
            this.txtUsername.Location = new System.Drawing.Point(429, 73);
            this.txtUsername.Margin = new System.Windows.Forms.Padding(2);
            this.txtUsername.Name = "txtUsername";
            this.txtUsername.Size = new System.Drawing.Size(155, 23);
            this.txtUsername.TabIndex = 1;
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(663, 73);
            this.txtPassword.Margin = new System.Windows.Forms.Padding(2);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(155, 23);
            this.txtPassword.TabIndex = 2;
            // 
            // lbUsername
            // 
            this.lbUsername.Location = new System.Drawing.Point(358, 79);
            this.lbUsername.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lbUsername.Name = "lbUsername";
            this.lbUsername.Size = new System.Drawing.Size(67, 15);
            this.lbUsername.TabIndex = 4;
            this.lbUsername.Text = "USUÁRIO:";
            // 
            // lbPassword
            // 
            this.lbPassword.Location = new System.Drawing.Point(605, 75);
            this.lbPassword.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lbPassword.Name = "lbPassword";
            this.lbPassword.Size = new System.Drawing.Size(55, 19);
            this.lbPassword.TabIndex = 5;
            this.lbPassword.Text = "SENHA:";
            this.lbPassword.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // cbSaveCredentials
            // 
            this.cbSaveCredentials.Location = new System.Drawing.Point(318, 127);
            this.cbSaveCredentials.Margin = new System.Windows.Forms.Padding(2);
            this.cbSaveCredentials.Name = "cbSaveCredentials";
            this.cbSaveCredentials.Size = new System.Drawing.Size(140, 18);
            this.cbSaveCredentials.TabIndex = 3;
            this.cbSaveCredentials.Text = "Salvar Credenciais";
            this.cbSaveCredentials.UseVisualStyleBackColor = true;
            // 
            // btRemoveCredentials
            // 
            this.btRemoveCredentials.BackColor = System.Drawing.Color.FromArgb(65, 69, 112);
            this.btRemoveCredentials.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btRemoveCredentials.ForeColor = System.Drawing.Color.White;
            this.btRemoveCredentials.Location = new System.Drawing.Point(642, 122);
            this.btRemoveCredentials.Margin = new System.Windows.Forms.Padding(2);
            this.btRemoveCredentials.Name = "btRemoveCredentials";
            this.btRemoveCredentials.Size = new System.Drawing.Size(176, 26);
            this.btRemoveCredentials.TabIndex = 12;
            this.btRemoveCredentials.Text = "Remover Credenciais Salvas";
            this.btRemoveCredentials.UseVisualStyleBackColor = false;
            this.btRemoveCredentials.Click += new System.EventHandler(this.btRemoveCredentials_Click);
            // 
            // btStart
            // 
            this.btStart.BackColor = System.Drawing.Color.FromArgb(65, 69, 112);
            this.btStart.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btStart.ForeColor = System.Drawing.Color.White;
            this.btStart.Location = new System.Drawing.Point(313, 238);
            this.btStart.Margin = new System.Windows.Forms.Padding(2);
            this.btStart.Name = "btStart";
            this.btStart.Size = new System.Drawing.Size(147, 26);
            this.btStart.TabIndex = 6;
            this.btStart.Text = "Iniciar POS de Teste";
            this.btStart.Enabled = false;
            this.btStart.UseVisualStyleBackColor = false;
            this.btStart.Click += new System.EventHandler(this.btStart_Click);
            // 
            // lbStatus
            // 
            this.lbStatus.Location = new System.Drawing.Point(311, 401);
            this.lbStatus.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lbStatus.Name = "lbStatus";
            this.lbStatus.Size = new System.Drawing.Size(504, 22);
            this.lbStatus.TabIndex = 7;
            this.lbStatus.Text = "Status";
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(310, 425);
            this.progressBar.Margin = new System.Windows.Forms.Padding(2);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(505, 23);
            this.progressBar.TabIndex = 8;
            // 
            // btStop
            // 
            this.btStop.BackColor = System.Drawing.Color.FromArgb(65, 69, 112);
            this.btStop.Enabled = false;
            this.btStop.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btStop.ForeColor = System.Drawing.Color.White;
            this.btStop.Location = new System.Drawing.Point(488, 238);
            this.btStop.Margin = new System.Windows.Forms.Padding(2);
            this.btStop.Name = "btStop";
            this.btStop.Size = new System.Drawing.Size(147, 26);
            this.btStop.TabIndex = 7;
            this.btStop.Text = "Parar POS de Teste";
            this.btStop.UseVisualStyleBackColor = false;
            this.btStop.Click += new System.EventHandler(this.btStop_Click);
            // 
            // btAuthenticate
            // 
            this.btAuthenticate.BackColor = System.Drawing.Color.FromArgb(65, 69, 112);
            this.btAuthenticate.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btAuthenticate.ForeColor = System.Drawing.Color.White;
            this.btAuthenticate.Location = new System.Drawing.Point(429, 68);
            this.btAuthenticate.Margin = new System.Windows.Forms.Padding(2);
            this.btAuthenticate.Name = "btAuthenticate";
            this.btAuthenticate.Size = new System.Drawing.Size(119, 26);
            this.btAuthenticate.TabIndex = 1;
            this.btAuthenticate.Text = "Autenticar";
            this.btAuthenticate.UseVisualStyleBackColor = false;
            this.btAuthenticate.Click += new System.EventHandler(this.btAuthenticate_Click);
            // 
            // comboStores
            // 
            this.comboStores.Enabled = false;
            this.comboStores.FormattingEnabled = true;
            this.comboStores.Location = new System.Drawing.Point(313, 172);
            this.comboStores.Margin = new System.Windows.Forms.Padding(2);
            this.comboStores.Name = "comboStores";
            this.comboStores.Size = new System.Drawing.Size(499, 23);
            this.comboStores.TabIndex = 5;
            this.comboStores.Format += new System.Windows.Forms.ListControlConvertEventHandler(this.comboStores_Format);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(307, 458);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 14;
            this.pictureBox1.TabStop = false;
            // 
            // comboFranchiseeMenus
            // 
            this.comboFranchiseeMenus.Enabled = false;
            this.comboFranchiseeMenus.FormattingEnabled = true;
            this.comboFranchiseeMenus.Location = new System.Drawing.Point(313, 202);
            this.comboFranchiseeMenus.Margin = new System.Windows.Forms.Padding(2);
            this.comboFranchiseeMenus.Name = "comboFranchiseeMenus";
            this.comboFranchiseeMenus.Size = new System.Drawing.Size(499, 23);
            this.comboFranchiseeMenus.TabIndex = 16;
            this.comboFranchiseeMenus.Visible = false;
            this.comboFranchiseeMenus.Format += new System.Windows.Forms.ListControlConvertEventHandler(this.comboFranchiseeMenus_Format);
            // 
            // rbPos
            // 
            this.rbPos.AutoSize = true;
            this.rbPos.Checked = true;
            this.rbPos.Enabled = false;
            this.rbPos.Location = new System.Drawing.Point(316, 272);
            this.rbPos.Name = "rbPos";
            this.rbPos.Size = new System.Drawing.Size(47, 19);
            this.rbPos.TabIndex = 15;
            this.rbPos.TabStop = true;
            this.rbPos.Text = "PDV";
            this.rbPos.UseVisualStyleBackColor = true;
            // 
            // rbTotem
            // 
            this.rbTotem.AutoSize = true;
            this.rbTotem.Enabled = false;
            this.rbTotem.Location = new System.Drawing.Point(318, 322);
            this.rbTotem.Name = "rbTotem";
            this.rbTotem.Size = new System.Drawing.Size(59, 19);
            this.rbTotem.TabIndex = 16;
            this.rbTotem.Text = "Totem";
            this.rbTotem.UseVisualStyleBackColor = true;
            this.rbTotem.CheckedChanged += new System.EventHandler(this.rbTotem_CheckedChanged);
            // 
            // rbMobilePos
            // 
            this.rbMobilePos.AutoSize = true;
            this.rbMobilePos.Enabled = false;
            this.rbMobilePos.Location = new System.Drawing.Point(318, 297);
            this.rbMobilePos.Name = "rbMobilePos";
            this.rbMobilePos.Size = new System.Drawing.Size(87, 19);
            this.rbMobilePos.TabIndex = 17;
            this.rbMobilePos.Text = "PDV Mobile";
            this.rbMobilePos.UseVisualStyleBackColor = true;
            // 
            // btOpenUi
            // 
            this.btOpenUi.BackColor = System.Drawing.Color.FromArgb(65, 69, 112);
            this.btOpenUi.Enabled = false;
            this.btOpenUi.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btOpenUi.ForeColor = System.Drawing.Color.White;
            this.btOpenUi.Location = new System.Drawing.Point(311, 373);
            this.btOpenUi.Margin = new System.Windows.Forms.Padding(2);
            this.btOpenUi.Name = "btOpenUi";
            this.btOpenUi.Size = new System.Drawing.Size(147, 26);
            this.btOpenUi.TabIndex = 18;
            this.btOpenUi.Text = "Abrir Tela";
            this.btOpenUi.UseVisualStyleBackColor = false;
            this.btOpenUi.Click += new System.EventHandler(this.btOpenUi_Click);
            // 
            // pbPosStopped
            // 
            this.pbPosStopped.Image = ((System.Drawing.Image)(resources.GetObject("pbPosStopped.Image")));
            this.pbPosStopped.Location = new System.Drawing.Point(693, 272);
            this.pbPosStopped.Name = "pbPosStopped";
            this.pbPosStopped.Size = new System.Drawing.Size(78, 78);
            this.pbPosStopped.TabIndex = 19;
            this.pbPosStopped.TabStop = false;
            // 
            // pbPosStarted
            // 
            this.pbPosStarted.Image = ((System.Drawing.Image)(resources.GetObject("pbPosStarted.Image")));
            this.pbPosStarted.Location = new System.Drawing.Point(693, 272);
            this.pbPosStarted.Name = "pbPosStarted";
            this.pbPosStarted.Size = new System.Drawing.Size(78, 78);
            this.pbPosStarted.TabIndex = 20;
            this.pbPosStarted.TabStop = false;
            this.pbPosStarted.Visible = false;
            // 
            // cmbMenus
            // 
            this.cmbMenus.FormattingEnabled = true;
            this.cmbMenus.Location = new System.Drawing.Point(313, 202);
            this.cmbMenus.Margin = new System.Windows.Forms.Padding(2);
            this.cmbMenus.Name = "cmbMenus";
            this.cmbMenus.Size = new System.Drawing.Size(377, 23);
            this.cmbMenus.TabIndex = 21;
            this.cmbMenus.Visible = false;
            this.cmbMenus.Format += new System.Windows.Forms.ListControlConvertEventHandler(this.cmbMenus_Format);
            // 
            // btGetMenus
            // 
            this.btGetMenus.BackColor = System.Drawing.Color.FromArgb(65, 69, 112);
            this.btGetMenus.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btGetMenus.ForeColor = System.Drawing.Color.White;
            this.btGetMenus.Location = new System.Drawing.Point(693, 201);
            this.btGetMenus.Margin = new System.Windows.Forms.Padding(2);
            this.btGetMenus.Name = "btGetMenus";
            this.btGetMenus.Size = new System.Drawing.Size(119, 26);
            this.btGetMenus.TabIndex = 22;
            this.btGetMenus.Text = "Buscar Cardápios";
            this.btGetMenus.Enabled = false;
            this.btGetMenus.UseVisualStyleBackColor = false;
            this.btGetMenus.Click += new System.EventHandler(this.btGetMenus_Click);
            // 
            // cmbPos
            // 
            this.cmbPos.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbPos.Enabled = false;
            this.cmbPos.FormattingEnabled = true;
            this.cmbPos.Location = new System.Drawing.Point(313, 346);
            this.cmbPos.Margin = new System.Windows.Forms.Padding(2);
            this.cmbPos.Name = "cmbPos";
            this.cmbPos.Size = new System.Drawing.Size(107, 23);
            this.cmbPos.TabIndex = 24;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.Color.FromArgb(242, 242, 242);
            this.ClientSize = new System.Drawing.Size(829, 458);
            this.Controls.Add(this.cmbPos);
            this.Controls.Add(this.btGetMenus);
            this.Controls.Add(this.cmbMenus);
            this.Controls.Add(this.comboFranchiseeMenus);
            this.Controls.Add(this.pbPosStarted);
            this.Controls.Add(this.pbPosStopped);
            this.Controls.Add(this.btOpenUi);
            this.Controls.Add(this.rbMobilePos);
            this.Controls.Add(this.rbTotem);
            this.Controls.Add(this.rbPos);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.comboStores);
            this.Controls.Add(this.btAuthenticate);
            this.Controls.Add(this.btStop);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.lbStatus);
            this.Controls.Add(this.btStart);
            this.Controls.Add(this.btRemoveCredentials);
            this.Controls.Add(this.cbSaveCredentials);
            this.Controls.Add(this.lbPassword);
            this.Controls.Add(this.lbUsername);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.txtUsername);
            this.Controls.Add(this.cmbEnvironment);
            this.Controls.Add(this.lbEnvironment);
            this.Controls.Add(this.lbClientCode);
            this.Controls.Add(this.txtClientCode);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "MainForm";
            this.Text = "3S-Checkout MiniPOS Launcher";
            this.FormClosing += MainForm_FormClosing;
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbPosStopped)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbPosStarted)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.TextBox txtClientCode;
        private System.Windows.Forms.Label lbClientCode;
        private System.Windows.Forms.Label lbEnvironment;
        private System.Windows.Forms.ComboBox cmbEnvironment;
        private System.Windows.Forms.ToolTip toolTipClientCode;
        private System.Windows.Forms.TextBox txtUsername;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.Label lbUsername;
        private System.Windows.Forms.Label lbPassword;
        private System.Windows.Forms.CheckBox cbSaveCredentials;
        private System.Windows.Forms.Button btRemoveCredentials;
        private System.Windows.Forms.Button btStart;
        private System.Windows.Forms.Label lbStatus;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Button btStop;
        private System.Windows.Forms.Button btAuthenticate;
        private System.Windows.Forms.ComboBox comboStores;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.ComboBox comboFranchiseeMenus;
        private System.Windows.Forms.RadioButton rbPos;
        private System.Windows.Forms.RadioButton rbTotem;
        private System.Windows.Forms.RadioButton rbMobilePos;
        private System.Windows.Forms.Button btOpenUi;
        private System.Windows.Forms.PictureBox pbPosStopped;
        private System.Windows.Forms.PictureBox pbPosStarted;
        private System.Windows.Forms.ComboBox cmbMenus;
        private System.Windows.Forms.Button btGetMenus;
        private System.Windows.Forms.ComboBox cmbPos;
    }
}
