using System;
using System.Drawing;
using System.Windows.Forms;

using PelriDor;

namespace IxtaVik
{
	/// <summary>
	/// Shows an error: its message, and the details (the exception with its stack) below.
	/// </summary>
	public class TzFormException : TzForm
	{
		private readonly TextBox tb_Message = new TextBox();
		private readonly TextBox tb_Details = new TextBox();
		private Exception exception;

		public TzFormException()
		{
			Size = new Size(560, 360);
			StartPosition = FormStartPosition.CenterParent;
			tb_Message.Multiline = tb_Details.Multiline = true;
			tb_Message.ReadOnly = tb_Details.ReadOnly = true;
			tb_Message.Dock = DockStyle.Top;
			tb_Message.Height = 60;
			tb_Details.Dock = DockStyle.Fill;
			tb_Details.ScrollBars = ScrollBars.Both;
			Button btn_OK = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
			Controls.Add(tb_Details);
			Controls.Add(tb_Message);
			Controls.Add(btn_OK);
			AcceptButton = btn_OK;
		}

		public Exception Exception
		{
			get { return exception; }
			set
			{
				exception = value;
				tb_Message.Text = value == null ? string.Empty : value.GetBaseException().Message;
				tb_Details.Text = value == null ? string.Empty : value.ToString();
			}
		}

		public static void ShowException(Exception ex, IWin32Window owner = null, string text = null)
		{
			using (TzFormException f = new TzFormException())
			{
				f.Text = text ?? TzLocalization.CreateText(520052, "Obbenix Unhandled Exception");
				f.Exception = ex;
				f.ShowDialog(owner);
			}
		}

		public static void ShowMessage(string title, string message, string details)
		{
			ShowException(null, title, message, details);
		}

		public static void ShowException(IWin32Window owner, string title, string message, string details)
		{
			using (TzFormException f = new TzFormException())
			{
				f.Text = title;
				f.tb_Message.Text = message;
				f.tb_Details.Text = details;
				f.ShowDialog(owner);
			}
		}
	}
}
