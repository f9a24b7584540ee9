namespace TelbeNix.DMS
{
	partial class DMSFileSettingsControl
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

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DMSFileSettingsControl));
			this.panelTop = new PelriDor.TzPanel();
			this.tzToolStrip1 = new PelriDor.TzToolStrip();
			this.btn_Load = new PelriDor.TzToolStripButton();
			this.btn_Save = new PelriDor.TzToolStripButton();
			this.tb_StorageName = new PelriDor.TzTextBox();
			this.lbl_ProfileName = new PelriDor.TzLabel();
			this.panelContent = new PelriDor.TzPanel();
			this.panelTop.SuspendLayout();
			this.tzToolStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// panelTop
			// 
			this.panelTop.Controls.Add(this.tzToolStrip1);
			this.panelTop.Controls.Add(this.tb_StorageName);
			this.panelTop.Controls.Add(this.lbl_ProfileName);
			this.panelTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelTop.Location = new System.Drawing.Point(0, 0);
			this.panelTop.Name = "panelTop";
			this.panelTop.Size = new System.Drawing.Size(581, 73);
			this.panelTop.TabIndex = 1;
			// 
			// tzToolStrip1
			// 
			this.tzToolStrip1.ConfigActive = true;
			this.tzToolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.btn_Load,
			this.btn_Save});
			this.tzToolStrip1.Location = new System.Drawing.Point(0, 0);
			this.tzToolStrip1.Name = "tzToolStrip1";
			this.tzToolStrip1.Size = new System.Drawing.Size(581, 25);
			this.tzToolStrip1.TabIndex = 11;
			this.tzToolStrip1.Text = "tzToolStrip1";
			this.tzToolStrip1.TextID = -1;
			// 
			// btn_Load
			// 
			this.btn_Load.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.btn_Load.Image = ((System.Drawing.Image)(resources.GetObject("btn_Load.Image")));
			this.btn_Load.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btn_Load.Name = "btn_Load";
			this.btn_Load.Size = new System.Drawing.Size(89, 22);
			this.btn_Load.Text = "Load From File";
			this.btn_Load.TextID = -1;
			this.btn_Load.Click += new System.EventHandler(this.btn_Load_Click);
			// 
			// btn_Save
			// 
			this.btn_Save.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.btn_Save.Image = ((System.Drawing.Image)(resources.GetObject("btn_Save.Image")));
			this.btn_Save.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btn_Save.Name = "btn_Save";
			this.btn_Save.Size = new System.Drawing.Size(73, 22);
			this.btn_Save.Text = "Save To File";
			this.btn_Save.TextID = -1;
			this.btn_Save.Click += new System.EventHandler(this.btn_Save_Click);
			// 
			// tb_StorageName
			// 
			this.tb_StorageName.AllowPaste = true;
			this.tb_StorageName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.tb_StorageName.Location = new System.Drawing.Point(156, 35);
			this.tb_StorageName.Name = "tb_StorageName";
			this.tb_StorageName.Size = new System.Drawing.Size(408, 20);
			this.tb_StorageName.TabIndex = 9;
			this.tb_StorageName.TextChanged += new System.EventHandler(this.tb_StorageName_TextChanged);
			// 
			// lbl_ProfileName
			// 
			this.lbl_ProfileName.AutoEllipsis = true;
			this.lbl_ProfileName.AutoSize = true;
			this.lbl_ProfileName.Location = new System.Drawing.Point(13, 38);
			this.lbl_ProfileName.Name = "lbl_ProfileName";
			this.lbl_ProfileName.Size = new System.Drawing.Size(75, 13);
			this.lbl_ProfileName.TabIndex = 10;
			this.lbl_ProfileName.Text = "Storage Name";
			this.lbl_ProfileName.TextID = 0;
			this.lbl_ProfileName.TooltipText = "";
			// 
			// panelContent
			// 
			this.panelContent.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelContent.Location = new System.Drawing.Point(0, 73);
			this.panelContent.Name = "panelContent";
			this.panelContent.Padding = new System.Windows.Forms.Padding(10, 0, 15, 0);
			this.panelContent.Size = new System.Drawing.Size(581, 133);
			this.panelContent.TabIndex = 2;
			// 
			// DMSFileSettingsControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.panelContent);
			this.Controls.Add(this.panelTop);
			this.Name = "DMSFileSettingsControl";
			this.Size = new System.Drawing.Size(581, 206);
			this.panelTop.ResumeLayout(false);
			this.panelTop.PerformLayout();
			this.tzToolStrip1.ResumeLayout(false);
			this.tzToolStrip1.PerformLayout();
			this.ResumeLayout(false);

		}

		private PelriDor.TzPanel panelTop;
		private PelriDor.TzPanel panelContent;
		private PelriDor.TzTextBox tb_StorageName;
		private PelriDor.TzLabel lbl_ProfileName;
		private PelriDor.TzToolStrip tzToolStrip1;
		private PelriDor.TzToolStripButton btn_Load;
		private PelriDor.TzToolStripButton btn_Save;
	}
}
