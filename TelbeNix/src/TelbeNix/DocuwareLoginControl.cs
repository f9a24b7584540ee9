using System;
using System.Windows.Forms;
using RenvaVex;

namespace TelbeNix
{
    /// <summary>
    /// Login of a DocuWare profile: address, user (or the Windows account) and, after a login,
    /// the organization of those the server offered.
    /// </summary>
    public class DocuwareLoginControl : DMSBaseListLoginControl
    {
        private DocuwareLoginSettings _loginSettings;
        private readonly TextBox tb_Url = new TextBox { Name = "tb_Url", Dock = DockStyle.Top };
        private readonly TextBox tb_User = new TextBox { Name = "tb_User", Dock = DockStyle.Top };
        private readonly TextBox tb_Password = new TextBox { Name = "tb_Password", Dock = DockStyle.Top, UseSystemPasswordChar = true };
        private readonly CheckBox chb_Windows = new CheckBox { Name = "chb_Windows", Dock = DockStyle.Top };
        private readonly ComboBox cmb_Organization = new ComboBox { Name = "cmb_Organization", Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly Button btn_Login = new Button { Name = "btn_Login", Dock = DockStyle.Top };

        public DocuwareLoginControl(IxtaVik.IQueryManager clientManager, DMSProfileSettings settings) : base(clientManager, settings)
        {
            AddRow(btn_Login, null);
            AddRow(cmb_Organization, IxtaVik.TzLocalization.CreateText(312073, "Organization"));
            AddRow(chb_Windows, null);
            AddRow(tb_Password, IxtaVik.TzLocalization.CreateText(312069, "Password"));
            AddRow(tb_User, IxtaVik.TzLocalization.CreateText(312071, "User"));
            AddRow(tb_Url, IxtaVik.TzLocalization.CreateText(312070, "Url"));
            chb_Windows.Text = IxtaVik.TzLocalization.CreateText(312074, "Windows authentication");
            btn_Login.Text = IxtaVik.TzLocalization.CreateText(312072, "Login");
            btn_Login.Click += (s, e) => Relogin();
            chb_Windows.CheckedChanged += (s, e) => tb_User.Enabled = tb_Password.Enabled = !chb_Windows.Checked;
            OnSetSettings(settings);
        }

        private void AddRow(Control control, string caption)
        {
            Controls.Add(control);
            if (caption != null)
                Controls.Add(new Label { Text = caption, Dock = DockStyle.Top, Height = 16 });
        }

        protected override void OnSetSettings(DMSProfileSettings settings)
        {
            _loginSettings = settings.GeneralSettings as DocuwareLoginSettings;
            tb_Url.Text = _loginSettings.Url;
            tb_User.Text = _loginSettings.User;
            tb_Password.Text = _loginSettings.Password;
            chb_Windows.Checked = _loginSettings.WithWindowsAuthentication;
            FillOrganizations();
            base.OnSetSettings(settings);
        }

        protected override void OnGetSettings(DMSProfileSettings settings)
        {
            _loginSettings = settings.GeneralSettings as DocuwareLoginSettings;
            _loginSettings.Url = tb_Url.Text;
            _loginSettings.User = tb_User.Text;
            _loginSettings.Password = tb_Password.Text;
            _loginSettings.WithWindowsAuthentication = chb_Windows.Checked;
            _loginSettings.Organization = cmb_Organization.SelectedItem as string;
            base.OnGetSettings(settings);
        }

        protected override void OnBeforeLogin()
        {
            btn_Login.Enabled = tb_Url.Enabled = tb_User.Enabled = tb_Password.Enabled = chb_Windows.Enabled = cmb_Organization.Enabled = false;
            base.OnBeforeLogin();
        }

        protected override void OnAfterLogin()
        {
            btn_Login.Enabled = tb_Url.Enabled = chb_Windows.Enabled = cmb_Organization.Enabled = true;
            tb_User.Enabled = tb_Password.Enabled = !chb_Windows.Checked;
            FillOrganizations();
            base.OnAfterLogin();
        }

        private void FillOrganizations()
        {
            cmb_Organization.Items.Clear();
            if (_loginSettings.Organizations != null)
                foreach (string organization in _loginSettings.Organizations)
                    cmb_Organization.Items.Add(organization);
            if (_loginSettings.Organization != null && !cmb_Organization.Items.Contains(_loginSettings.Organization))
                cmb_Organization.Items.Add(_loginSettings.Organization);
            cmb_Organization.SelectedItem = _loginSettings.Organization;
        }
    }
}
