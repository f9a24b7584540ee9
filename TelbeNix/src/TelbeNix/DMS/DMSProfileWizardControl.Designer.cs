namespace TelbeNix.DMS
{
	partial class DMSProfileWizardControl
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

		#region Component Designer generated code

		private void InitializeComponent()
		{
			System.Windows.Forms.ListViewGroup listViewGroup1 = new System.Windows.Forms.ListViewGroup("Existing Profiles", System.Windows.Forms.HorizontalAlignment.Left);
			System.Windows.Forms.ListViewGroup listViewGroup2 = new System.Windows.Forms.ListViewGroup("Create Profile", System.Windows.Forms.HorizontalAlignment.Left);
			this.wizard = new PelriDor.TzWizard();
			this.pageChooseProfile = new PelriDor.TzWizardPage();
			this.lv_profiles = new System.Windows.Forms.ListView();
			this.panelSPTop = new PelriDor.TzPanel();
			this.lbl_Profiles = new PelriDor.TzLabel();
			this.pageProfile = new PelriDor.TzWizardPage();
			this.panelLoginControl = new PelriDor.TzPanel();
			this.pageFileSettings = new PelriDor.TzWizardPage();
			this.storageSettingsControl = new TelbeNix.DMS.DMSFileSettingsControl();
			this.menu_Profiles = new PelriDor.TzContextMenuStrip();
			this.deleteProfileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.wizard.SuspendLayout();
			this.pageChooseProfile.SuspendLayout();
			this.panelSPTop.SuspendLayout();
			this.pageProfile.SuspendLayout();
			this.pageFileSettings.SuspendLayout();
			this.menu_Profiles.SuspendLayout();
			this.SuspendLayout();
			// 
			// wizard
			// 
			this.wizard.Controls.Add(this.pageFileSettings);
			this.wizard.Controls.Add(this.pageProfile);
			this.wizard.Controls.Add(this.pageChooseProfile);
			this.wizard.Dock = System.Windows.Forms.DockStyle.Fill;
			this.wizard.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.wizard.Location = new System.Drawing.Point(0, 0);
			this.wizard.Name = "wizard";
			this.wizard.Pages.AddRange(new PelriDor.TzWizardPage[] {
				this.pageChooseProfile,
				this.pageProfile,
				this.pageFileSettings});
			this.wizard.Size = new System.Drawing.Size(774, 525);
			this.wizard.TabIndex = 0;
			// 
			// pageChooseProfile
			// 
			this.pageChooseProfile.Controls.Add(this.lv_profiles);
			this.pageChooseProfile.Controls.Add(this.panelSPTop);
			this.pageChooseProfile.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pageChooseProfile.IsFinishPage = false;
			this.pageChooseProfile.Location = new System.Drawing.Point(0, 0);
			this.pageChooseProfile.Name = "pageChooseProfile";
			this.pageChooseProfile.Size = new System.Drawing.Size(774, 477);
			this.pageChooseProfile.TabIndex = 1;
			this.pageChooseProfile.CloseFromNext += new PelriDor.PageEventHandler(this.pageChooseProfile_CloseFromNext);
			// 
			// lv_profiles
			// 
			this.lv_profiles.Dock = System.Windows.Forms.DockStyle.Fill;
			listViewGroup1.Header = "Existing Profiles";
			listViewGroup1.Name = "lgExisting";
			listViewGroup2.Header = "Create Profile";
			listViewGroup2.Name = "lgNew";
			this.lv_profiles.Groups.AddRange(new System.Windows.Forms.ListViewGroup[] {
				listViewGroup1,
				listViewGroup2});
			this.lv_profiles.Location = new System.Drawing.Point(0, 53);
			this.lv_profiles.Name = "lv_profiles";
			this.lv_profiles.Size = new System.Drawing.Size(774, 424);
			this.lv_profiles.TabIndex = 3;
			this.lv_profiles.UseCompatibleStateImageBehavior = false;
			this.lv_profiles.SelectedIndexChanged += new System.EventHandler(this.listView1_SelectedIndexChanged);
			// 
			// panelSPTop
			// 
			this.panelSPTop.Controls.Add(this.lbl_Profiles);
			this.panelSPTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelSPTop.Location = new System.Drawing.Point(0, 0);
			this.panelSPTop.Name = "panelSPTop";
			this.panelSPTop.Size = new System.Drawing.Size(774, 53);
			this.panelSPTop.TabIndex = 1;
			// 
			// lbl_Profiles
			// 
			this.lbl_Profiles.AutoEllipsis = true;
			this.lbl_Profiles.AutoSize = true;
			this.lbl_Profiles.Location = new System.Drawing.Point(16, 11);
			this.lbl_Profiles.Name = "lbl_Profiles";
			this.lbl_Profiles.Size = new System.Drawing.Size(46, 13);
			this.lbl_Profiles.TabIndex = 0;
			this.lbl_Profiles.Text = "Profiles:";
			this.lbl_Profiles.TextID = 0;
			this.lbl_Profiles.TooltipText = "";
			// 
			// pageProfile
			// 
			this.pageProfile.Controls.Add(this.panelLoginControl);
			this.pageProfile.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pageProfile.IsFinishPage = false;
			this.pageProfile.Location = new System.Drawing.Point(0, 0);
			this.pageProfile.Name = "pageProfile";
			this.pageProfile.Size = new System.Drawing.Size(774, 477);
			this.pageProfile.TabIndex = 2;
			this.pageProfile.CloseFromNext += new PelriDor.PageEventHandler(this.pageProfile_CloseFromNext);
			this.pageProfile.ShowFromNext += new System.EventHandler(this.pageProfile_ShowFromNext);
			// 
			// panelLoginControl
			// 
			this.panelLoginControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelLoginControl.Location = new System.Drawing.Point(0, 0);
			this.panelLoginControl.Name = "panelLoginControl";
			this.panelLoginControl.Size = new System.Drawing.Size(774, 477);
			this.panelLoginControl.TabIndex = 0;
			// 
			// pageFileSettings
			// 
			this.pageFileSettings.Controls.Add(this.storageSettingsControl);
			this.pageFileSettings.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pageFileSettings.IsFinishPage = true;
			this.pageFileSettings.Location = new System.Drawing.Point(0, 0);
			this.pageFileSettings.Name = "pageFileSettings";
			this.pageFileSettings.Size = new System.Drawing.Size(774, 477);
			this.pageFileSettings.TabIndex = 3;
			this.pageFileSettings.ShowFromNext += new System.EventHandler(this.pageFileSettings_ShowFromNext);
			// 
			// storageSettingsControl
			// 
			this.storageSettingsControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.storageSettingsControl.Location = new System.Drawing.Point(0, 0);
			this.storageSettingsControl.Name = "storageSettingsControl";
			this.storageSettingsControl.Size = new System.Drawing.Size(774, 477);
			this.storageSettingsControl.TabIndex = 0;
			// 
			// menu_Profiles
			// 
			this.menu_Profiles.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.deleteProfileToolStripMenuItem});
			this.menu_Profiles.Name = "menu_Profiles";
			this.menu_Profiles.Size = new System.Drawing.Size(145, 26);
			// 
			// deleteProfileToolStripMenuItem
			// 
			this.deleteProfileToolStripMenuItem.Name = "deleteProfileToolStripMenuItem";
			this.deleteProfileToolStripMenuItem.Size = new System.Drawing.Size(144, 22);
			this.deleteProfileToolStripMenuItem.Text = "Delete Profile";
			this.deleteProfileToolStripMenuItem.Click += new System.EventHandler(this.deleteProfileToolStripMenuItem_Click);
			// 
			// DMSProfileWizardControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.wizard);
			this.Name = "DMSProfileWizardControl";
			this.Size = new System.Drawing.Size(774, 525);
			this.wizard.ResumeLayout(false);
			this.pageChooseProfile.ResumeLayout(false);
			this.panelSPTop.ResumeLayout(false);
			this.panelSPTop.PerformLayout();
			this.pageProfile.ResumeLayout(false);
			this.pageFileSettings.ResumeLayout(false);
			this.menu_Profiles.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion

		private PelriDor.TzWizard wizard;
		private PelriDor.TzWizardPage pageChooseProfile;
		private PelriDor.TzPanel panelSPTop;
		private PelriDor.TzLabel lbl_Profiles;
		private System.Windows.Forms.ListView lv_profiles;
		private PelriDor.TzWizardPage pageProfile;
		private PelriDor.TzPanel panelLoginControl;
		private PelriDor.TzWizardPage pageFileSettings;
		private DMSFileSettingsControl storageSettingsControl;
		private PelriDor.TzContextMenuStrip menu_Profiles;
		private System.Windows.Forms.ToolStripMenuItem deleteProfileToolStripMenuItem;
	}
}
