namespace TelbeNix
{
    partial class TzFormAskAccountCurrency
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TzFormAskAccountCurrency));
            this.btn_Yes = new PelriDor.TzButton();
            this.btn_No = new PelriDor.TzButton();
            this.chb_ApplySelection = new PelriDor.TzCheckBox();
            this.lbl_Quation = new PelriDor.TzLabel();
            this.SuspendLayout();
            // 
            // btn_Yes
            // 
            this.btn_Yes.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_Yes.BackColor = System.Drawing.SystemColors.Control;
            this.btn_Yes.DialogResult = System.Windows.Forms.DialogResult.Yes;
            this.btn_Yes.Location = new System.Drawing.Point(150, 62);
            this.btn_Yes.Name = "btn_Yes";
            this.btn_Yes.Size = new System.Drawing.Size(75, 23);
            this.btn_Yes.TabIndex = 0;
            this.btn_Yes.Text = "Yes";
            this.btn_Yes.TextID = 0;
            this.btn_Yes.TooltipText = "";
            this.btn_Yes.UseVisualStyleBackColor = false;
            // 
            // btn_No
            // 
            this.btn_No.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_No.BackColor = System.Drawing.SystemColors.Control;
            this.btn_No.DialogResult = System.Windows.Forms.DialogResult.No;
            this.btn_No.Location = new System.Drawing.Point(231, 62);
            this.btn_No.Name = "btn_No";
            this.btn_No.Size = new System.Drawing.Size(75, 23);
            this.btn_No.TabIndex = 1;
            this.btn_No.Text = "No";
            this.btn_No.TextID = 0;
            this.btn_No.TooltipText = "";
            this.btn_No.UseVisualStyleBackColor = false;
            // 
            // chb_ApplySelection
            // 
            this.chb_ApplySelection.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.chb_ApplySelection.AutoSize = true;
            this.chb_ApplySelection.Location = new System.Drawing.Point(3, 41);
            this.chb_ApplySelection.Name = "chb_ApplySelection";
            this.chb_ApplySelection.Size = new System.Drawing.Size(201, 17);
            this.chb_ApplySelection.TabIndex = 2;
            this.chb_ApplySelection.TabStop = false;
            this.chb_ApplySelection.Text = "Apply this selection for next accounts";
            this.chb_ApplySelection.TextID = 0;
            this.chb_ApplySelection.UseVisualStyleBackColor = true;
            // 
            // lbl_Quation
            // 
            this.lbl_Quation.AutoEllipsis = true;
            this.lbl_Quation.AutoSize = true;
            this.lbl_Quation.Location = new System.Drawing.Point(5, 3);
            this.lbl_Quation.Name = "lbl_Quation";
            this.lbl_Quation.Size = new System.Drawing.Size(266, 13);
            this.lbl_Quation.TabIndex = 3;
            this.lbl_Quation.Text = "To change currency of nominal account {0} to default?";
            this.lbl_Quation.TextID = 0;
            this.lbl_Quation.TooltipText = "";
            // 
            // TzFormAskAccountCurrency
            // 
            this.AcceptButton = this.btn_Yes;
            this.CancelButton = this.btn_No;
            this.ClientSize = new System.Drawing.Size(318, 97);
            this.Controls.Add(this.lbl_Quation);
            this.Controls.Add(this.chb_ApplySelection);
            this.Controls.Add(this.btn_No);
            this.Controls.Add(this.btn_Yes);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TzFormAskAccountCurrency";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Warning";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private PelriDor.TzButton btn_Yes;
        private PelriDor.TzButton btn_No;
        private PelriDor.TzCheckBox chb_ApplySelection;
        private PelriDor.TzLabel lbl_Quation;
    }
}
