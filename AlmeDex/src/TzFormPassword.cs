using System.Windows.Forms;

using PelriDor;

namespace AlmeDex
{
    /// <summary>Asks for a password (the key of an encrypted settings file).</summary>
    public class TzFormPassword : TzForm
    {
        private readonly TextBox tb_Password = new TextBox();

        public TzFormPassword()
        {
            Text = "Password";
            Width = 320;
            Height = 100;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            tb_Password.UseSystemPasswordChar = true;
            tb_Password.Dock = DockStyle.Top;
            TzButton btn_OK = new TzButton();
            btn_OK.Text = "OK";
            btn_OK.DialogResult = DialogResult.OK;
            btn_OK.Dock = DockStyle.Bottom;
            Controls.Add(tb_Password);
            Controls.Add(btn_OK);
            AcceptButton = btn_OK;
        }

        public string Password
        {
            get { return tb_Password.Text; }
        }
    }
}
