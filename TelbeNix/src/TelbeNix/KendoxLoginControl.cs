/*
 * Binds a login form to a KendoxLoginSettings object held in _loginSettings. OnSetSettings loads
 * the settings into the boxes, and every TextChanged or SelectedIndexChanged handler writes its
 * edit straight back as the user types. OnGetSettings copies the boxes again on save. RefreshAll
 * rebuilds the protection-domain list: the fetched domains when Logined, otherwise only the stored
 * one. OnBeforeLogin and OnAfterLogin lock and unlock the inputs around a login.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using IxtaVik;

namespace TelbeNix
{
    public partial class KendoxLoginControl : DMSBaseListLoginControl
    {
        /// <summary>
        /// Shared by every handler and method here, so it must be assigned before any control's
        /// text changes.
        /// </summary>
        KendoxLoginSettings _loginSettings;

        #region Constructor
        public KendoxLoginControl(IQueryManager clientManager, DMSProfileSettings settings) : base(clientManager, settings)
        {
            InitializeComponent();
            // Fill languages
            var cultures = CultureInfo.GetCultures(CultureTypes.AllCultures);
            // CreateSpecificCulture maps a neutral culture to a specific one, so one name can be
            // added more than once, e.g. "de" and "de-DE" both add "de-DE". Cultures it rejects
            // are skipped by the empty catch.
            foreach (var c in cultures)
            {
                try
                {
                    cmb_Language.Items.Add(CultureInfo.CreateSpecificCulture(c.Name).Name);
                }
                catch { }
            }
            OnSetSettings(settings);
            lbl_Client.TextID = 312051;
            lbl_Languages.TextID = 312052;
            lbl_Login.TextID = 312053;
            lbl_Password.TextID = 312054;
            lbl_Port.TextID = 312055;
            lbl_Protection.TextID = 312056;
            lbl_Server.TextID = 312057;
            lbl_Url.TextID = 312058;
            btn_Login.TextID = 312059;
        }
        #endregion

        #region Virtuals
        /// <summary>
        /// _loginSettings is assigned first because ApplySettings sets the box texts, which fires
        /// the TextChanged handlers that write into it. Loading therefore also stores trimmed
        /// values.
        /// </summary>
        protected override void OnSetSettings(DMSProfileSettings settings)
        {
            _loginSettings = settings.GeneralSettings as KendoxLoginSettings;
            ApplySettings(_loginSettings);
            RefreshAll();
            base.OnSetSettings(settings);
        }

        /// <summary>
        /// Writes the raw box text without trimming. The protection domain is touched only when the
        /// combo has items, and becomes null if none is selected.
        /// </summary>
        protected override void OnGetSettings(DMSProfileSettings settings)
        {
            _loginSettings = settings.GeneralSettings as KendoxLoginSettings;
            _loginSettings.ServerName = tb_Server.Text;
            _loginSettings.Port = tb_Port.Text;
            _loginSettings.Login = tb_Login.Text;
            _loginSettings.Password = tb_Password.Text;
            _loginSettings.Url = tb_Url.Text;
            _loginSettings.Client = tb_Client.Text;
            // A stored language that is not in the list leaves nothing selected; it is kept.
            if (cmb_Language.SelectedItem != null)
                _loginSettings.Language = cmb_Language.SelectedItem.ToString();
            if (cmb_ProtectionDomain.Items.Count > 0)
            {
                if (cmb_ProtectionDomain.SelectedIndex != -1)
                {
                    _loginSettings.ProtectionDomain = cmb_ProtectionDomain.SelectedItem.ToString();
                }
                else
                {
                    _loginSettings.ProtectionDomain = null;
                }
            }
            RefreshAll();


        }

        /// <summary>
        /// Disables every input so nothing edits the settings while a login is in progress.
        /// </summary>
        protected override void OnBeforeLogin()
        {
            btn_Login.Enabled = tb_Client.Enabled = tb_Server.Enabled = tb_Port.Enabled = tb_Login.Enabled = tb_Password.Enabled = tb_Url.Enabled = cmb_Language.Enabled = cmb_ProtectionDomain.Enabled = false;
            base.OnBeforeLogin();
        }

        /// <summary>
        /// RefreshAll runs after re-enabling so the domain list reflects the new login state.
        /// </summary>
        protected override void OnAfterLogin()
        {
            btn_Login.Enabled = true;
            tb_Client.Enabled = tb_Server.Enabled = tb_Port.Enabled = tb_Login.Enabled = tb_Password.Enabled = tb_Url.Enabled = cmb_Language.Enabled = cmb_ProtectionDomain.Enabled =  true;
            RefreshAll();
            base.OnAfterLogin();
        }
        #endregion

        #region Private Methods
        private void ApplySettings(KendoxLoginSettings loginSettings)
        {
            tb_Url.Text = loginSettings.Url;
            tb_Server.Text = loginSettings.ServerName;
            tb_Port.Text = loginSettings.Port;
            tb_Login.Text = loginSettings.Login;
            tb_Password.Text = loginSettings.Password;
            cmb_Language.SelectedItem = loginSettings.Language;
            tb_Client.Text = loginSettings.Client;
            if(!string.IsNullOrWhiteSpace(_loginSettings.ProtectionDomain))
                cmb_ProtectionDomain.SelectedItem = _loginSettings.ProtectionDomain;
        }

        /// <summary>
        /// Clearing the combo resets the selection, and the null check in
        /// cmb_ProtectionDomain_SelectedIndexChanged keeps the stored domain intact.
        /// </summary>
        private void RefreshAll()
        {
            cmb_ProtectionDomain.Items.Clear();

            if (Logined)
            {
                if (_loginSettings.ProtectionDomains != null)
                {
                    foreach (var domain in _loginSettings.ProtectionDomains)
                    {
                        cmb_ProtectionDomain.Items.Add(domain);
                        if (domain == _loginSettings.ProtectionDomain)
                        {
                            cmb_ProtectionDomain.SelectedItem = domain;
                        }
                    }
                    // If the stored domain is not among the fetched ones, the first is chosen, and
                    // the SelectedIndexChanged handler saves it. Example: stored "B", domains
                    // ["A","C"] gives "A".
                    if (cmb_ProtectionDomain.SelectedIndex == -1 && _loginSettings.ProtectionDomains.Count > 0)
                    {
                        cmb_ProtectionDomain.SelectedIndex = 0;
                    }
                }
            }
            else
            {
                // Offline, the combo shows only the stored domain (empty if none), with no server call.
                cmb_ProtectionDomain.Items.Add(_loginSettings.ProtectionDomain ?? string.Empty);
                // The selection change then stores the item back, so a null domain becomes an
                // empty string.
                cmb_ProtectionDomain.SelectedIndex = 0;
            }

        }
        #endregion

        #region Event Handler

        private void btn_Login_Click(object sender, EventArgs e)
        {
            Relogin();
        }

        private void cmb_ProtectionDomain_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cmb_ProtectionDomain.SelectedItem != null)
            {
                _loginSettings.ProtectionDomain = cmb_ProtectionDomain.SelectedItem.ToString();
            }
        }

        private void tb_Url_TextChanged(object sender, EventArgs e)
        {
            _loginSettings.Url = tb_Url.Text.Trim();
        }

        private void tb_Server_TextChanged(object sender, EventArgs e)
        {
            _loginSettings.ServerName = tb_Server.Text.Trim();
        }

        private void tb_Port_TextChanged(object sender, EventArgs e)
        {
            _loginSettings.Port = tb_Port.Text.Trim();
        }

        private void tb_Login_TextChanged(object sender, EventArgs e)
        {
            _loginSettings.Login = tb_Login.Text.Trim();
        }

        private void tb_Password_TextChanged(object sender, EventArgs e)
        {
            _loginSettings.Password = tb_Password.Text.Trim();
        }

        private void tb_Client_TextChanged(object sender, EventArgs e)
        {
            _loginSettings.Client = tb_Client.Text.Trim();
        }

        private void cmb_Language_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cmb_Language.SelectedIndex != -1)
            {
                _loginSettings.Language = cmb_Language.SelectedItem.ToString();
            }
        }

        /// <summary>
        /// Focusing the combo while not logged in starts a login, since RefreshAll lists fetched
        /// domains only when Logined.
        /// </summary>
        private void cmb_ProtectionDomain_Enter(object sender, EventArgs e)
        {
            if (!Logined)
            {
                Relogin();
            }
        }

        #endregion

    }
}
