using System;
using System.Drawing;
using System.Windows.Forms;

namespace IxtaVik
{
	/// <summary>
	/// The messages a client manager received (server messages, results); hidden until shown, or
	/// shown on each new message when isAutoShowMessages.
	/// </summary>
	public class TzFormMessages : Form
	{
		private readonly ListView list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };

		public bool isAutoShowMessages = true;

		public TzFormMessages()
		{
			Text = TzLocalization.CreateText(284300, "Messages");
			Size = new Size(600, 300);
			list.Columns.Add(TzLocalization.CreateText(284301, "Time"), 130);
			list.Columns.Add(TzLocalization.CreateText(284302, "Message"), 340);
			list.Columns.Add(TzLocalization.CreateText(284303, "Result"), 100);
			Controls.Add(list);
		}

		public void AddMessage(string message, bool show, TzCommandError result)
		{
			list.Items.Insert(0, new ListViewItem(new string[] { DateTime.Now.ToString("G"), message, TzLocalization.GetEnumText(result) }));
			if (show || isAutoShowMessages)
				ShowMessages();
		}

		public void ShowMessages()
		{
			if (!Visible)
				Show();
			Activate();
		}

		/// <summary>Closing only hides the list.</summary>
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			if (e.CloseReason == CloseReason.UserClosing)
			{
				e.Cancel = true;
				Hide();
			}
			base.OnFormClosing(e);
		}
	}

	/// <summary>
	/// Asks for the server and the login of a client manager.
	/// </summary>
	public class TzFormLogin : Form
	{
		private readonly TextBox server = new TextBox();
		private readonly TextBox login = new TextBox();
		private readonly TextBox password = new TextBox { UseSystemPasswordChar = true };

		public TzFormLogin(string serverAddress, string loginName)
		{
			Text = TzLocalization.CreateText(284109, "Login to Obbenix Server");
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = MinimizeBox = false;
			ClientSize = new Size(320, 150);
			TableLayoutPanel panel = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 4, Padding = new Padding(8) };
			AddRow(panel, TzLocalization.CreateText(284304, "Server"), server, serverAddress);
			AddRow(panel, TzLocalization.CreateText(284305, "Login"), login, loginName);
			AddRow(panel, TzLocalization.CreateText(284306, "Password"), password, string.Empty);
			Button ok = new Button { Text = TzLocalization.CreateText(284307, "OK"), DialogResult = DialogResult.OK };
			Button cancel = new Button { Text = TzLocalization.CreateText(284308, "Cancel"), DialogResult = DialogResult.Cancel };
			FlowLayoutPanel buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Fill };
			buttons.Controls.AddRange(new Control[] { cancel, ok });
			panel.Controls.Add(buttons, 0, 3);
			panel.SetColumnSpan(buttons, 2);
			Controls.Add(panel);
			AcceptButton = ok;
			CancelButton = cancel;
		}

		private static void AddRow(TableLayoutPanel panel, string caption, TextBox box, string value)
		{
			box.Text = value ?? string.Empty;
			box.Dock = DockStyle.Fill;
			panel.Controls.Add(new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Left });
			panel.Controls.Add(box);
		}

		public string ServerAddress { get { return server.Text.Trim(); } }
		public string LoginName { get { return login.Text.Trim(); } }
		public string Password { get { return password.Text; } }
	}
}
