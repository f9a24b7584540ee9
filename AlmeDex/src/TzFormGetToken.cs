using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Windows.Forms;

using PelriDor;

namespace AlmeDex
{
    /// <summary>
    /// Asks the REST server for a bearer token (POST of the password grant to its token URL) and
    /// shows the answer.
    /// </summary>
    public class TzFormGetToken : TzForm
    {
        private readonly string url;
        private readonly TzTextBox tb_Login = new TzTextBox();
        private readonly TzTextBox tb_Password = new TzTextBox();
        private readonly TzTextBox tb_Answer = new TzTextBox();

        public TzFormGetToken(string url)
        {
            this.url = url;
            Text = url;
            Width = 480;
            Height = 300;
            StartPosition = FormStartPosition.CenterParent;
            tb_Password.UseSystemPasswordChar = true;
            tb_Answer.Multiline = true;
            tb_Answer.ReadOnly = true;
            tb_Answer.Dock = DockStyle.Fill;
            TzButton btn_Get = new TzButton();
            btn_Get.Text = "Token";
            btn_Get.Click += btn_Get_Click;
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 32 };
            panel.Controls.AddRange(new Control[] { new TzLabel { Text = "Login", AutoSize = true }, tb_Login, new TzLabel { Text = "Password", AutoSize = true }, tb_Password, btn_Get });
            Controls.Add(tb_Answer);
            Controls.Add(panel);
        }

        private async void btn_Get_Click(object sender, EventArgs e)
        {
            var form = new Dictionary<string, string> {
                { "grant_type", "password" }, { "username", tb_Login.Text }, { "password", tb_Password.Text } };
            try
            {
                using (HttpClient client = new HttpClient())
                using (HttpResponseMessage response = await client.PostAsync(url, new FormUrlEncodedContent(form)))
                    tb_Answer.Text = (int)response.StatusCode + Environment.NewLine + await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                tb_Answer.Text = ex.GetBaseException().Message;
            }
        }
    }
}
