namespace TelbeNix
{
    /// <summary>
    /// Designer part of BaseListCustomSettingsControl.
    /// </summary>
    partial class BaseListCustomSettingsControl
    {
        #region Components

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #endregion

        #region Initialization & Destroing

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (_loginControl != null)
            {
                _loginControl.OnRelogin -= loginControl_OnAfterLogin;
                _loginControl = null;
            }

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.btn_UpdateSettings = new PelriDor.TzButton();
            this.cmb_Lists = new PelriDor.TzComboBox();
            this.lbl_DocumentList = new PelriDor.TzLabel();
            this.SuspendLayout();
            // 
            // btn_UpdateSettings
            // 
            this.btn_UpdateSettings.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_UpdateSettings.BackColor = System.Drawing.SystemColors.Control;
            this.btn_UpdateSettings.Enabled = false;
            this.btn_UpdateSettings.Location = new System.Drawing.Point(292, 2);
            this.btn_UpdateSettings.Name = "btn_UpdateSettings";
            this.btn_UpdateSettings.Size = new System.Drawing.Size(83, 23);
            this.btn_UpdateSettings.TabIndex = 15;
            this.btn_UpdateSettings.Text = "Fields";
            this.btn_UpdateSettings.TextID = 0;
            this.btn_UpdateSettings.TooltipText = "";
            this.btn_UpdateSettings.UseVisualStyleBackColor = false;
            this.btn_UpdateSettings.Click += new System.EventHandler(this.btn_transactionUpdateSettings_Click);
            // 
            // cmb_Lists
            // 
            this.cmb_Lists.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cmb_Lists.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmb_Lists.FormattingEnabled = true;
            this.cmb_Lists.IsLocalizableItems = true;
            this.cmb_Lists.Location = new System.Drawing.Point(146, 3);
            this.cmb_Lists.Name = "cmb_Lists";
            this.cmb_Lists.Size = new System.Drawing.Size(143, 21);
            this.cmb_Lists.TabIndex = 14;
            this.cmb_Lists.SelectedIndexChanged += new System.EventHandler(this.cmb_Lists_SelectedIndexChanged);
            this.cmb_Lists.Enter += new System.EventHandler(this.cmb_Lists_Enter);
            // 
            // lbl_DocumentList
            // 
            this.lbl_DocumentList.AutoEllipsis = true;
            this.lbl_DocumentList.Location = new System.Drawing.Point(2, 2);
            this.lbl_DocumentList.Name = "lbl_DocumentList";
            this.lbl_DocumentList.Size = new System.Drawing.Size(142, 21);
            this.lbl_DocumentList.TabIndex = 13;
            this.lbl_DocumentList.Text = "Document lists";
            this.lbl_DocumentList.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lbl_DocumentList.TextID = 0;
            this.lbl_DocumentList.TooltipText = "";
            // 
            // BaseListCustomSettingsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btn_UpdateSettings);
            this.Controls.Add(this.cmb_Lists);
            this.Controls.Add(this.lbl_DocumentList);
            this.Name = "BaseListCustomSettingsControl";
            this.Size = new System.Drawing.Size(375, 29);
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Button that opens the fields settings.
        /// </summary>
        private PelriDor.TzButton btn_UpdateSettings;

        /// <summary>
        /// Displays the available document lists.
        /// </summary>
        private PelriDor.TzComboBox cmb_Lists;

        /// <summary>
        /// Label for the document lists.
        /// </summary>
        private PelriDor.TzLabel lbl_DocumentList;

        #endregion
    }
}
