namespace TelbeNix
{
    partial class SharePointLoginControl
    {
        /// <summary> 
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Komponenten-Designer generierter Code

        /// <summary> 
        /// Erforderliche Methode für die Designerunterstützung. 
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.pn_Settings = new PelriDor.TzPanel();
            this.chb_IsOnlineConnection = new PelriDor.TzCheckBox();
            this.tb_Domain = new PelriDor.TzTextBox();
            this.lbl_Domain = new PelriDor.TzLabel();
            this.btn_Login = new PelriDor.TzButton();
            this.lbl_Url = new PelriDor.TzLabel();
            this.tb_Url = new PelriDor.TzTextBox();
            this.tb_User = new PelriDor.TzTextBox();
            this.lbl_Password = new PelriDor.TzLabel();
            this.lbl_User = new PelriDor.TzLabel();
            this.tb_Passowrd = new PelriDor.TzTextBox();
            this.pn_Settings.SuspendLayout();
            this.SuspendLayout();
            // 
            // pn_Settings
            // 
            this.pn_Settings.Controls.Add(this.chb_IsOnlineConnection);
            this.pn_Settings.Controls.Add(this.tb_Domain);
            this.pn_Settings.Controls.Add(this.lbl_Domain);
            this.pn_Settings.Controls.Add(this.btn_Login);
            this.pn_Settings.Controls.Add(this.lbl_Url);
            this.pn_Settings.Controls.Add(this.tb_Url);
            this.pn_Settings.Controls.Add(this.tb_User);
            this.pn_Settings.Controls.Add(this.lbl_Password);
            this.pn_Settings.Controls.Add(this.lbl_User);
            this.pn_Settings.Controls.Add(this.tb_Passowrd);
            this.pn_Settings.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pn_Settings.Location = new System.Drawing.Point(0, 0);
            this.pn_Settings.Margin = new System.Windows.Forms.Padding(0);
            this.pn_Settings.Name = "pn_Settings";
            this.pn_Settings.Size = new System.Drawing.Size(356, 142);
            this.pn_Settings.TabIndex = 24;
            // 
            // chb_IsOnlineConnection
            // 
            this.chb_IsOnlineConnection.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.chb_IsOnlineConnection.Location = new System.Drawing.Point(3, 30);
            this.chb_IsOnlineConnection.Name = "chb_IsOnlineConnection";
            this.chb_IsOnlineConnection.Size = new System.Drawing.Size(148, 24);
            this.chb_IsOnlineConnection.TabIndex = 23;
            this.chb_IsOnlineConnection.TabStop = false;
            this.chb_IsOnlineConnection.Text = "Office 365 Connection";
            this.chb_IsOnlineConnection.TextID = 0;
            this.chb_IsOnlineConnection.UseVisualStyleBackColor = true;
            this.chb_IsOnlineConnection.CheckedChanged += new System.EventHandler(this.chb_IsOnlineConnection_CheckedChanged);
            // 
            // tb_Domain
            // 
            this.tb_Domain.AllowPaste = true;
            this.tb_Domain.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.tb_Domain.Location = new System.Drawing.Point(136, 60);
            this.tb_Domain.Name = "tb_Domain";
            this.tb_Domain.Size = new System.Drawing.Size(209, 20);
            this.tb_Domain.TabIndex = 21;
            // 
            // lbl_Domain
            // 
            this.lbl_Domain.AutoEllipsis = true;
            this.lbl_Domain.AutoSize = true;
            this.lbl_Domain.Location = new System.Drawing.Point(3, 63);
            this.lbl_Domain.Name = "lbl_Domain";
            this.lbl_Domain.Size = new System.Drawing.Size(43, 13);
            this.lbl_Domain.TabIndex = 22;
            this.lbl_Domain.Text = "Domain";
            this.lbl_Domain.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lbl_Domain.TextID = 0;
            this.lbl_Domain.TooltipText = "";
            // 
            // btn_Login
            // 
            this.btn_Login.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_Login.BackColor = System.Drawing.SystemColors.Control;
            this.btn_Login.Location = new System.Drawing.Point(257, 112);
            this.btn_Login.Name = "btn_Login";
            this.btn_Login.Size = new System.Drawing.Size(88, 24);
            this.btn_Login.TabIndex = 20;
            this.btn_Login.Text = "Login";
            this.btn_Login.TextID = 0;
            this.btn_Login.TooltipText = "";
            this.btn_Login.UseVisualStyleBackColor = false;
            this.btn_Login.Click += new System.EventHandler(this.btn_Login_Click);
            // 
            // lbl_Url
            // 
            this.lbl_Url.AutoEllipsis = true;
            this.lbl_Url.AutoSize = true;
            this.lbl_Url.Location = new System.Drawing.Point(3, 7);
            this.lbl_Url.Name = "lbl_Url";
            this.lbl_Url.Size = new System.Drawing.Size(29, 13);
            this.lbl_Url.TabIndex = 15;
            this.lbl_Url.Text = "URL";
            this.lbl_Url.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lbl_Url.TextID = 0;
            this.lbl_Url.TooltipText = "";
            // 
            // tb_Url
            // 
            this.tb_Url.AllowPaste = true;
            this.tb_Url.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.tb_Url.Location = new System.Drawing.Point(136, 4);
            this.tb_Url.Name = "tb_Url";
            this.tb_Url.Size = new System.Drawing.Size(209, 20);
            this.tb_Url.TabIndex = 14;
            // 
            // tb_User
            // 
            this.tb_User.AllowPaste = true;
            this.tb_User.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.tb_User.Location = new System.Drawing.Point(136, 86);
            this.tb_User.Name = "tb_User";
            this.tb_User.Size = new System.Drawing.Size(209, 20);
            this.tb_User.TabIndex = 16;
            // 
            // lbl_Password
            // 
            this.lbl_Password.AutoEllipsis = true;
            this.lbl_Password.AutoSize = true;
            this.lbl_Password.Location = new System.Drawing.Point(3, 118);
            this.lbl_Password.Name = "lbl_Password";
            this.lbl_Password.Size = new System.Drawing.Size(53, 13);
            this.lbl_Password.TabIndex = 19;
            this.lbl_Password.Text = "Password";
            this.lbl_Password.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lbl_Password.TextID = 0;
            this.lbl_Password.TooltipText = "";
            // 
            // lbl_User
            // 
            this.lbl_User.AutoEllipsis = true;
            this.lbl_User.AutoSize = true;
            this.lbl_User.Location = new System.Drawing.Point(3, 89);
            this.lbl_User.Name = "lbl_User";
            this.lbl_User.Size = new System.Drawing.Size(29, 13);
            this.lbl_User.TabIndex = 17;
            this.lbl_User.Text = "User";
            this.lbl_User.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lbl_User.TextID = 0;
            this.lbl_User.TooltipText = "";
            // 
            // tb_Passowrd
            // 
            this.tb_Passowrd.AllowPaste = true;
            this.tb_Passowrd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.tb_Passowrd.Location = new System.Drawing.Point(136, 114);
            this.tb_Passowrd.Name = "tb_Passowrd";
            this.tb_Passowrd.PasswordChar = '*';
            this.tb_Passowrd.Size = new System.Drawing.Size(114, 20);
            this.tb_Passowrd.TabIndex = 18;
            // 
            // SharePointLoginControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pn_Settings);
            this.MinimumSize = new System.Drawing.Size(320, 105);
            this.Name = "SharePointLoginControl";
            this.Size = new System.Drawing.Size(356, 142);
            this.pn_Settings.ResumeLayout(false);
            this.pn_Settings.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private PelriDor.TzPanel pn_Settings;
        private PelriDor.TzButton btn_Login;
        private PelriDor.TzLabel lbl_Url;
        private PelriDor.TzTextBox tb_Url;
        private PelriDor.TzTextBox tb_User;
        private PelriDor.TzLabel lbl_Password;
        private PelriDor.TzLabel lbl_User;
        private PelriDor.TzTextBox tb_Passowrd;
        private PelriDor.TzTextBox tb_Domain;
        private PelriDor.TzLabel lbl_Domain;
        private PelriDor.TzCheckBox chb_IsOnlineConnection;
    }
}
