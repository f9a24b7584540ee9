/*
 * Login panel that copies a SharePointLoginSettings object, held in the profile's general
 * settings, into text boxes and a checkbox, and writes the edited values back. The constructor
 * builds the controls, loads the settings and then assigns localization text IDs. While a login
 * runs, all inputs are locked. Afterwards they are re-enabled, and the domain box stays usable
 * only while the online-connection checkbox is clear.
 */
using System;
using System.Windows.Forms;

namespace TelbeNix
{
    public partial class SharePointLoginControl : DMSBaseListLoginControl
    {
        private RenvaVex.SharePointLoginSettings _loginSettings;

        public SharePointLoginControl(IxtaVik.IQueryManager clientManager, DMSProfileSettings settings) : base(clientManager,settings)
        {
            InitializeComponent();
            OnSetSettings(settings);

            lbl_Domain.TextID = 312068;
            lbl_Password.TextID = 312069;
            lbl_Url.TextID = 312070;
            lbl_User.TextID = 312071;
            btn_Login.TextID = 312072;
            chb_IsOnlineConnection.TextID = 312078;
        }

        protected override void OnSetSettings(DMSProfileSettings settings)
        {
            // The as-cast yields null for any other general-settings type, so the property reads
            // below would then throw a NullReferenceException.
            _loginSettings = settings.GeneralSettings as RenvaVex.SharePointLoginSettings;
            tb_Url.Text = _loginSettings.Server;
            tb_User.Text = _loginSettings.Login;
            tb_Passowrd.Text = _loginSettings.Password;
            tb_Domain.Text = _loginSettings.Domain;
            // Setting Checked raises CheckedChanged when the value changes, so loading an online
            // profile also disables the domain box.
            chb_IsOnlineConnection.Checked = _loginSettings.IsOnlineCredentials;

            base.OnSetSettings(settings);
        }

        protected override void OnGetSettings(DMSProfileSettings settings)
        {
            // The field is reassigned from the passed settings, so the values go into that object
            // even if it is not the one shown.
            _loginSettings = settings.GeneralSettings as RenvaVex.SharePointLoginSettings;
            _loginSettings.Server = tb_Url.Text;
            _loginSettings.Login = tb_User.Text;
            _loginSettings.Password = tb_Passowrd.Text;
            _loginSettings.Domain = tb_Domain.Text;
            _loginSettings.IsOnlineCredentials = chb_IsOnlineConnection.Checked;

            base.OnGetSettings(settings);
        }

        protected override void OnBeforeLogin()
        {
            // The chained assignment disables all six inputs, including the domain box, so nothing
            // can be edited mid-login.
            btn_Login.Enabled = tb_Url.Enabled =
                tb_User.Enabled = tb_Passowrd.Enabled = chb_IsOnlineConnection.Enabled = tb_Domain.Enabled = false;
            base.OnBeforeLogin();
        }

        protected override void OnAfterLogin()
        {
            btn_Login.Enabled = tb_Url.Enabled =
                tb_User.Enabled = tb_Passowrd.Enabled = chb_IsOnlineConnection.Enabled = true;
            // This repeats the CheckedChanged rule, because the blanket re-enable above skipped
            // the domain box.
            tb_Domain.Enabled = !chb_IsOnlineConnection.Checked;
            
            base.OnAfterLogin();
        }

        private void btn_Login_Click(object sender, EventArgs e)
        {
            Relogin();
        }

        private void chb_IsOnlineConnection_CheckedChanged(object sender, EventArgs e)
        {
            tb_Domain.Enabled = !chb_IsOnlineConnection.Checked;
        }
    }
}
