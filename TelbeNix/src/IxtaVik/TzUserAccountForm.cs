/*
 * A dialog that collects the fields of a user account and turns them into a new account object.
 * InitForm creates the controls, and Localization swaps their designer text for text IDs. Each
 * change to the login, the name, the group or the language runs CheckEdits, which turns missing
 * fields red and enables OK only when all four are filled. OK closes the dialog only if both
 * password boxes match, after which the caller reads UserAccount. The Active Directory picker can
 * fill in the login and name and tick single sign-on.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using FenvaVikAPI;

#pragma warning disable CS0219  // disable variable is assigned but its value is never used

namespace IxtaVik
{
    public class TzUserAccountForm : PelriDor.TzForm
    {
        #region Properties

        /// <summary>
        /// Builds a new account on every read from the current control values. It uses the selected
        /// group's ID and name directly, so a group must be selected before this is read.
        /// </summary>
        public FenvaVikAPI.UserAccount UserAccount
        {
            get
            {
                TzUserGroupDataRow userGroup = cb_Groups.SelectedItem as TzUserGroupDataRow;

                // Stays -1 when no language is picked. Because CheckEdits keeps OK disabled until
                // a language is chosen, an accepted dialog normally replaces it with the chosen
                // language's ID.
                int LanguageID = -1;
                if (cb_Languages.SelectedIndex != -1)
                {
                    TzUserLanguageInfo userLang = cb_Languages.SelectedItem as TzUserLanguageInfo;
                    LanguageID = userLang["locLanguageID"].IntValue;
                }

                UserAccount user = new FenvaVikAPI.UserAccount
                {
                    Login = tb_Login.Text.Trim(),
                    Name = tb_Name.Text.Trim(),
                };

                // The stored password is trimmed, whereas btn_OK_Click compares the untrimmed
                // texts of both boxes.
                user[TzUserAccountFrnFilter.Password].Value = tb_Password.Text.Trim();
                user.UserGroupFID = userGroup.ID;
                user[TzUserAccountFilter.LanguageFID].Value = LanguageID;
                user[TzUserAccountFilter.IsSSO].Value = chb_SSO.Checked;
                user[TzUserAccountFilter.IsAPIUser].Value = chb_IsAPIUser.Checked;
                user[TzUserAccountFrnFilter.IsWebUser].Value = chb_IsWebUser.Checked;
                user[TzUserAccountFilter.IsInactive].Value = chb_IsInactive.Checked;
                user[TzUserAccountFilter.IsAutoAssign].Value = chb_IsAutoAssign.Checked;
                user[TzUserAccountFilter.UseGroupLicense].Value = chb_UseGroupLicense.Checked;
                user[TzUserAccountFrnFilter.GroupName].Value = userGroup[TzUserGroupFilter.Name].StringTrimValue;
                // Stores a license name only when Use Group License is ticked and a license is
                // picked. If the box is unticked, or ticked with no selection, the value is an
                // empty string.
                user[TzUserAccountFilter.CompanyLicense].Value = (!chb_UseGroupLicense.Checked || cmb_CompanyLicense.SelectedItem == null) ? "" : ((TzCompanyLicenseInfo)cmb_CompanyLicense.SelectedItem)["licenseName"].StringTrimValue;
                return user;
            }
        }
        #endregion
        public TzUserAccountForm()
        {
        }


        #region Private Methods

        /// <summary>
        /// Tests four required inputs in turn, painting each label red or back to the system text
        /// colour. OK is enabled only if all four pass, so a single empty field disables it.
        /// </summary>
        private void CheckEdits()
        {
            bool ok = true;
            if (String.IsNullOrEmpty(tb_Login.Text))
            {
                ok = false;
                lbl_Login.ForeColor = Color.Red;
            }
            else
                lbl_Login.ForeColor = SystemColors.ControlText;

            if (String.IsNullOrEmpty(tb_Name.Text))
            {
                ok = false;
                lbl_Name.ForeColor = Color.Red;
            }
            else
                lbl_Name.ForeColor = SystemColors.ControlText;

            if (cb_Groups.SelectedItem == null)
            {
                ok = false;
                lbl_Groups.ForeColor = Color.Red;
            }
            else
                lbl_Groups.ForeColor = SystemColors.ControlText;

            if (cb_Languages.SelectedItem == null)
            {
                ok = false;
                lbl_Language.ForeColor = Color.Red;
            }
            else
                lbl_Language.ForeColor = SystemColors.ControlText;

            btn_OK.Enabled = (ok);
        }
        #endregion

        #region Overrides
        /// <summary>
        /// InitializeComponent runs after the base setup and creates every control the other
        /// methods use.
        /// </summary>
        protected override void InitForm()
        {
            base.InitForm();
            InitializeComponent();
        }

        protected override void DoneForm()
        {
            base.DoneForm();
        }

        protected override void Localization()
        {
            base.Localization();

            // Every control's designer TextID is 0, so these assignments are what link the form
            // and its controls to localized text.
            TextID = 210000;
            btn_Cancel.TextID = 210001;                // Cancel
            btn_OK.TextID = 210002;                // OK
            lbl_Groups.TextID = 210003;                // Group
            lbl_Language.TextID = 210004;                // Language
            lbl_Name.TextID = 210005;                // Name
            lbl_Verify.TextID = 210006;                // Verify
            lbl_Password.TextID = 210007;                // Password
            lbl_Login.TextID = 210008;                // Login
            chb_SSO.TextID = 200133;                // Single Sign On User
            chb_IsInactive.TextID = 200135;                // Inactive
            chb_IsAutoAssign.TextID = 200136;
            chb_UseGroupLicense.TextID = 200141;                // Use Group License
            btn_ActiveDirectory.TextID = 301003;                // Button with ...
            chb_IsAPIUser.TextID = 301004;                // API User
            chb_IsWebUser.TextID = 200168;                // Web User
        }
        #endregion

        #region Events
        /// <summary>
        /// Shared by the login and name TextChanged events and the group and language
        /// SelectedIndexChanged events. The password boxes and check boxes are not wired to it, so
        /// they never change whether OK is enabled.
        /// </summary>
        private void ValueChanged(object sender, EventArgs e)
        {
            CheckEdits();
        }

        private void btn_OK_Click(object sender, EventArgs e)
        {
            // An exact comparison of the raw texts. On a mismatch the dialog stays open and the
            // verify text is selected so it can be retyped.
            if (tb_Password.Text != tb_Verify.Text)
            {
                MessageBox.Show("The passwords you typed do no match. Type the password for this account in both text boxes.", Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                tb_Verify.SelectAll();
                tb_Verify.Focus();

                return;
            }

            // btn_OK has no DialogResult of its own, so the dialog closes only here, after the
            // match check passes.
            DialogResult = DialogResult.OK;
        }
        #endregion

        /// <summary>
        /// Only shows or hides the license list. UserAccount separately ignores the list while this
        /// box is unticked.
        /// </summary>
        private void chb_UseGroupLicense_CheckedChanged(object sender, EventArgs e)
        {
            cmb_CompanyLicense.Visible = chb_UseGroupLicense.Checked;
        }

        /// <summary>
        /// Fields are overwritten only when the picker returns OK with a non-empty user name.
        /// Setting both text boxes raises ValueChanged, so the OK state is refreshed at once.
        /// </summary>
        private void btn_ActiveDirectory_Click(object sender, EventArgs e)
        {
            using (TzFormActiveDirectoryUsers frm = new TzFormActiveDirectoryUsers())
            {
                if (frm.ShowDialog(this) == DialogResult.OK)
                {
                    if (!String.IsNullOrEmpty(frm.UserName))
                    {
                        tb_Login.Text = frm.Login;
                        tb_Name.Text = frm.UserName;
                        chb_SSO.Checked = true;
                    }
                }
            }
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required labels start red and OK starts disabled, which matches the state CheckEdits
        /// would report for an empty form before any change fires.
        /// </summary>
        private void InitializeComponent()
        {
            this.btn_Cancel = new PelriDor.TzButton();
            this.btn_OK = new PelriDor.TzButton();
            this.lbl_Name = new PelriDor.TzLabel();
            this.tb_Name = new PelriDor.TzTextBox();
            this.lbl_Login = new PelriDor.TzLabel();
            this.tb_Login = new PelriDor.TzTextBox();
            this.tb_Verify = new PelriDor.TzTextBox();
            this.tb_Password = new PelriDor.TzTextBox();
            this.lbl_Verify = new PelriDor.TzLabel();
            this.lbl_Password = new PelriDor.TzLabel();
            this.cb_Groups = new PelriDor.TzComboBox();
            this.lbl_Groups = new PelriDor.TzLabel();
            this.lbl_Language = new PelriDor.TzLabel();
            this.cb_Languages = new PelriDor.TzComboBox();
            this.chb_UseGroupLicense = new PelriDor.TzCheckBox();
            this.chb_IsInactive = new PelriDor.TzCheckBox();
            this.chb_SSO = new PelriDor.TzCheckBox();
            this.chb_IsAutoAssign = new PelriDor.TzCheckBox();
            this.cmb_CompanyLicense = new PelriDor.TzComboBox();
            this.btn_ActiveDirectory = new PelriDor.TzButton();
            this.chb_IsAPIUser = new PelriDor.TzCheckBox();
            this.chb_IsWebUser = new PelriDor.TzCheckBox();
            this.SuspendLayout();
            // 
            // btn_Cancel
            // 
            this.btn_Cancel.Anchor = AnchorStyles.Bottom;
            this.btn_Cancel.BackColor = System.Drawing.SystemColors.Control;
            this.btn_Cancel.DialogResult = DialogResult.Cancel;
            this.btn_Cancel.Location = new Point(158, 325);
            this.btn_Cancel.Name = "btn_Cancel";
            this.btn_Cancel.Size = new Size(100, 24);
            this.btn_Cancel.TabIndex = 16;
            this.btn_Cancel.Text = "Cancel";
            this.btn_Cancel.TextID = 0;
            this.btn_Cancel.TooltipText = "";
            this.btn_Cancel.UseVisualStyleBackColor = false;
            // 
            // btn_OK
            // 
            this.btn_OK.Anchor = AnchorStyles.Bottom;
            this.btn_OK.BackColor = System.Drawing.SystemColors.Control;
            this.btn_OK.Enabled = false;
            this.btn_OK.Location = new Point(25, 325);
            this.btn_OK.Name = "btn_OK";
            this.btn_OK.Size = new Size(100, 24);
            this.btn_OK.TabIndex = 15;
            this.btn_OK.Text = "OK";
            this.btn_OK.TextID = 0;
            this.btn_OK.TooltipText = "";
            this.btn_OK.UseVisualStyleBackColor = false;
            this.btn_OK.Click += new EventHandler(this.btn_OK_Click);
            // 
            // lbl_Name
            // 
            this.lbl_Name.AutoEllipsis = true;
            this.lbl_Name.ForeColor = Color.Red;
            this.lbl_Name.Location = new Point(8, 32);
            this.lbl_Name.Name = "lbl_Name";
            this.lbl_Name.Size = new Size(96, 18);
            this.lbl_Name.TabIndex = 2;
            this.lbl_Name.Text = "Name";
            this.lbl_Name.TextID = 0;
            this.lbl_Name.TooltipText = "";
            // 
            // tb_Name
            // 
            this.tb_Name.AllowPaste = true;
            this.tb_Name.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.tb_Name.HideSelection = false;
            this.tb_Name.Location = new Point(112, 32);
            this.tb_Name.MaxLength = 30;
            this.tb_Name.Name = "tb_Name";
            this.tb_Name.Size = new Size(160, 20);
            this.tb_Name.TabIndex = 3;
            this.tb_Name.TextChanged += new EventHandler(this.ValueChanged);
            // 
            // lbl_Login
            // 
            this.lbl_Login.AutoEllipsis = true;
            this.lbl_Login.ForeColor = Color.Red;
            this.lbl_Login.Location = new Point(8, 8);
            this.lbl_Login.Name = "lbl_Login";
            this.lbl_Login.Size = new Size(96, 18);
            this.lbl_Login.TabIndex = 0;
            this.lbl_Login.Text = "Login";
            this.lbl_Login.TextID = 0;
            this.lbl_Login.TooltipText = "";
            // 
            // tb_Login
            // 
            this.tb_Login.AllowPaste = true;
            this.tb_Login.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.tb_Login.HideSelection = false;
            this.tb_Login.Location = new Point(112, 8);
            this.tb_Login.MaxLength = 30;
            this.tb_Login.Name = "tb_Login";
            this.tb_Login.Size = new Size(121, 20);
            this.tb_Login.TabIndex = 1;
            this.tb_Login.TextChanged += new EventHandler(this.ValueChanged);
            // 
            // tb_Verify
            // 
            this.tb_Verify.AllowPaste = true;
            this.tb_Verify.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.tb_Verify.HideSelection = false;
            this.tb_Verify.Location = new Point(111, 295);
            this.tb_Verify.Name = "tb_Verify";
            this.tb_Verify.PasswordChar = '*';
            this.tb_Verify.Size = new Size(160, 20);
            this.tb_Verify.TabIndex = 14;
            // 
            // tb_Password
            // 
            this.tb_Password.AllowPaste = true;
            this.tb_Password.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.tb_Password.HideSelection = false;
            this.tb_Password.Location = new Point(111, 271);
            this.tb_Password.Name = "tb_Password";
            this.tb_Password.PasswordChar = '*';
            this.tb_Password.Size = new Size(160, 20);
            this.tb_Password.TabIndex = 12;
            // 
            // lbl_Verify
            // 
            this.lbl_Verify.AutoEllipsis = true;
            this.lbl_Verify.Location = new Point(7, 295);
            this.lbl_Verify.Name = "lbl_Verify";
            this.lbl_Verify.Size = new Size(96, 18);
            this.lbl_Verify.TabIndex = 13;
            this.lbl_Verify.Text = "Verify";
            this.lbl_Verify.TextID = 0;
            this.lbl_Verify.TooltipText = "";
            // 
            // lbl_Password
            // 
            this.lbl_Password.AutoEllipsis = true;
            this.lbl_Password.Location = new Point(7, 271);
            this.lbl_Password.Name = "lbl_Password";
            this.lbl_Password.Size = new Size(96, 18);
            this.lbl_Password.TabIndex = 11;
            this.lbl_Password.Text = "Password";
            this.lbl_Password.TextID = 0;
            this.lbl_Password.TooltipText = "";
            // 
            // cb_Groups
            // 
            this.cb_Groups.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.cb_Groups.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cb_Groups.IsLocalizableItems = true;
            this.cb_Groups.Location = new Point(112, 56);
            this.cb_Groups.Name = "cb_Groups";
            this.cb_Groups.Size = new Size(160, 21);
            this.cb_Groups.TabIndex = 5;
            this.cb_Groups.SelectedIndexChanged += new EventHandler(this.ValueChanged);
            // 
            // lbl_Groups
            // 
            this.lbl_Groups.AutoEllipsis = true;
            this.lbl_Groups.ForeColor = Color.Red;
            this.lbl_Groups.Location = new Point(8, 56);
            this.lbl_Groups.Name = "lbl_Groups";
            this.lbl_Groups.Size = new Size(96, 18);
            this.lbl_Groups.TabIndex = 4;
            this.lbl_Groups.Text = "Member of Group";
            this.lbl_Groups.TextID = 0;
            this.lbl_Groups.TooltipText = "";
            // 
            // lbl_Language
            // 
            this.lbl_Language.AutoEllipsis = true;
            this.lbl_Language.ForeColor = Color.Red;
            this.lbl_Language.Location = new Point(8, 80);
            this.lbl_Language.Name = "lbl_Language";
            this.lbl_Language.Size = new Size(88, 23);
            this.lbl_Language.TabIndex = 6;
            this.lbl_Language.Text = "Language";
            this.lbl_Language.TextAlign = ContentAlignment.MiddleLeft;
            this.lbl_Language.TextID = 0;
            this.lbl_Language.TooltipText = "";
            // 
            // cb_Languages
            // 
            this.cb_Languages.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.cb_Languages.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cb_Languages.IsLocalizableItems = true;
            this.cb_Languages.Location = new Point(112, 80);
            this.cb_Languages.Name = "cb_Languages";
            this.cb_Languages.Size = new Size(160, 21);
            this.cb_Languages.TabIndex = 7;
            this.cb_Languages.SelectedIndexChanged += new EventHandler(this.ValueChanged);
            // 
            // chb_UseGroupLicense
            // 
            this.chb_UseGroupLicense.AutoSize = true;
            this.chb_UseGroupLicense.Location = new Point(12, 108);
            this.chb_UseGroupLicense.Name = "chb_UseGroupLicense";
            this.chb_UseGroupLicense.Size = new Size(117, 17);
            this.chb_UseGroupLicense.TabIndex = 8;
            this.chb_UseGroupLicense.TabStop = false;
            this.chb_UseGroupLicense.Text = "Use Group License";
            this.chb_UseGroupLicense.TextID = 0;
            this.chb_UseGroupLicense.CheckedChanged += new EventHandler(this.chb_UseGroupLicense_CheckedChanged);
            // 
            // chb_IsInactive
            // 
            this.chb_IsInactive.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.chb_IsInactive.AutoSize = true;
            this.chb_IsInactive.Location = new Point(12, 156);
            this.chb_IsInactive.Name = "chb_IsInactive";
            this.chb_IsInactive.Size = new Size(75, 17);
            this.chb_IsInactive.TabIndex = 10;
            this.chb_IsInactive.TabStop = false;
            this.chb_IsInactive.Text = "Is Inactive";
            this.chb_IsInactive.TextID = 0;
            // 
            // chb_SSO
            // 
            this.chb_SSO.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.chb_SSO.AutoSize = true;
            this.chb_SSO.Location = new Point(12, 132);
            this.chb_SSO.Name = "chb_SSO";
            this.chb_SSO.Size = new Size(117, 17);
            this.chb_SSO.TabIndex = 9;
            this.chb_SSO.TabStop = false;
            this.chb_SSO.Text = "Single Sign on user";
            this.chb_SSO.TextID = 0;
            // 
            // chb_IsAutoAssign
            // 
            this.chb_IsAutoAssign.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.chb_IsAutoAssign.AutoSize = true;
            this.chb_IsAutoAssign.Location = new Point(12, 225);
            this.chb_IsAutoAssign.Name = "chb_IsAutoAssign";
            this.chb_IsAutoAssign.Size = new Size(184, 17);
            this.chb_IsAutoAssign.TabIndex = 17;
            this.chb_IsAutoAssign.TabStop = false;
            this.chb_IsAutoAssign.Text = "Auto-Assign Rights to new Clients";
            this.chb_IsAutoAssign.TextID = 0;
            // 
            // cmb_CompanyLicense
            // 
            this.cmb_CompanyLicense.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.cmb_CompanyLicense.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmb_CompanyLicense.FormattingEnabled = true;
            this.cmb_CompanyLicense.IsLocalizableItems = true;
            this.cmb_CompanyLicense.Location = new Point(150, 110);
            this.cmb_CompanyLicense.Name = "cmb_CompanyLicense";
            this.cmb_CompanyLicense.Size = new Size(122, 21);
            this.cmb_CompanyLicense.TabIndex = 18;
            this.cmb_CompanyLicense.Visible = false;
            // 
            // btn_ActiveDirectory
            // 
            this.btn_ActiveDirectory.BackColor = System.Drawing.SystemColors.Control;
            this.btn_ActiveDirectory.Location = new Point(247, 6);
            this.btn_ActiveDirectory.Name = "btn_ActiveDirectory";
            this.btn_ActiveDirectory.Size = new Size(33, 23);
            this.btn_ActiveDirectory.TabIndex = 19;
            this.btn_ActiveDirectory.Text = "...";
            this.btn_ActiveDirectory.TextID = 0;
            this.btn_ActiveDirectory.TooltipText = "Add from Active Directory";
            this.btn_ActiveDirectory.UseVisualStyleBackColor = false;
            this.btn_ActiveDirectory.Click += new EventHandler(this.btn_ActiveDirectory_Click);
            // 
            // chb_IsAPIUser
            // 
            this.chb_IsAPIUser.AutoSize = true;
            this.chb_IsAPIUser.Location = new Point(12, 179);
            this.chb_IsAPIUser.Name = "chb_IsAPIUser";
            this.chb_IsAPIUser.Size = new Size(68, 17);
            this.chb_IsAPIUser.TabIndex = 20;
            this.chb_IsAPIUser.TabStop = false;
            this.chb_IsAPIUser.Text = "API User";
            this.chb_IsAPIUser.TextID = 0;
            // 
            // chb_IsWebUser
            // 
            this.chb_IsWebUser.AutoSize = true;
            this.chb_IsWebUser.Location = new Point(12, 202);
            this.chb_IsWebUser.Name = "chb_IsWebUser";
            this.chb_IsWebUser.Size = new Size(74, 17);
            this.chb_IsWebUser.TabIndex = 21;
            this.chb_IsWebUser.TabStop = false;
            this.chb_IsWebUser.Text = "Web User";
            this.chb_IsWebUser.TextID = 0;
            this.chb_IsWebUser.CheckedChanged += new EventHandler(this.chb_IsWebUser_CheckedChanged);
            // 
            // TzUserAccountForm
            // 
            this.AcceptButton = this.btn_OK;
            this.AutoScaleBaseSize = new Size(5, 13);
            this.CancelButton = this.btn_Cancel;
            this.ClientSize = new Size(284, 351);
            this.Controls.Add(this.chb_IsWebUser);
            this.Controls.Add(this.chb_IsAPIUser);
            this.Controls.Add(this.btn_ActiveDirectory);
            this.Controls.Add(this.cmb_CompanyLicense);
            this.Controls.Add(this.chb_IsAutoAssign);
            this.Controls.Add(this.chb_IsInactive);
            this.Controls.Add(this.chb_SSO);
            this.Controls.Add(this.chb_UseGroupLicense);
            this.Controls.Add(this.cb_Languages);
            this.Controls.Add(this.lbl_Language);
            this.Controls.Add(this.cb_Groups);
            this.Controls.Add(this.lbl_Groups);
            this.Controls.Add(this.btn_Cancel);
            this.Controls.Add(this.btn_OK);
            this.Controls.Add(this.lbl_Name);
            this.Controls.Add(this.tb_Name);
            this.Controls.Add(this.tb_Login);
            this.Controls.Add(this.tb_Verify);
            this.Controls.Add(this.tb_Password);
            this.Controls.Add(this.lbl_Login);
            this.Controls.Add(this.lbl_Verify);
            this.Controls.Add(this.lbl_Password);
            this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
            this.MaximizeBox = false;
            this.MinimumSize = new Size(300, 390);
            this.Name = "TzUserAccountForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Create User Account";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private PelriDor.TzButton btn_Cancel;
        private PelriDor.TzButton btn_OK;
        private PelriDor.TzLabel lbl_Groups;
        private PelriDor.TzLabel lbl_Language;
        private PelriDor.TzLabel lbl_Name;
        private PelriDor.TzLabel lbl_Verify;
        private PelriDor.TzLabel lbl_Password;
        private PelriDor.TzLabel lbl_Login;
        private PelriDor.TzTextBox tb_Verify;
        private PelriDor.TzTextBox tb_Login;
        private PelriDor.TzTextBox tb_Name;
        private PelriDor.TzTextBox tb_Password;
        private PelriDor.TzCheckBox chb_UseGroupLicense;
        private PelriDor.TzCheckBox chb_IsInactive;
        private PelriDor.TzCheckBox chb_SSO;
        /// <summary>
        /// The combo boxes are public, so their items can be supplied from outside the form before
        /// it is shown.
        /// </summary>
        public PelriDor.TzComboBox cb_Languages;
        private PelriDor.TzCheckBox chb_IsAutoAssign;
        public PelriDor.TzComboBox cmb_CompanyLicense;
        private PelriDor.TzButton btn_ActiveDirectory;
        private PelriDor.TzCheckBox chb_IsAPIUser;
        private PelriDor.TzCheckBox chb_IsWebUser;
        public PelriDor.TzComboBox cb_Groups;
        #endregion

        /// <summary>
        /// Runs when Web User is toggled but has no effect. The box's state is read only by
        /// UserAccount.
        /// </summary>
        private void chb_IsWebUser_CheckedChanged(object sender, EventArgs e)
        {

        }
    }
}
