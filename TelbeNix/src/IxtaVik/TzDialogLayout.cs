using System;
using System.Drawing;
using System.Windows.Forms;
using PelriDor;

namespace IxtaVik
{
	/// <summary>
	/// The frame of the small dialogs: a fixed dialog centred on its owner with OK and Cancel at
	/// its bottom right.
	/// </summary>
	internal static class TzDialogLayout
	{
		/// <param name="accept">run by OK; null: OK closes the dialog with OK.</param>
		public static void SetUp(Form form, string text, Size clientSize, Action accept)
		{
			form.Text = text;
			form.FormBorderStyle = FormBorderStyle.FixedDialog;
			form.StartPosition = FormStartPosition.CenterParent;
			form.MinimizeBox = form.MaximizeBox = false;
			form.ClientSize = clientSize;
			TzButton btn_OK = new TzButton { Name = "btn_OK", Text = "OK", Location = new Point(clientSize.Width - 168, clientSize.Height - 35) };
			TzButton btn_Cancel = new TzButton { Name = "btn_Cancel", Text = TzLocalization.CreateText(307079, "Cancel"), DialogResult = DialogResult.Cancel, Location = new Point(clientSize.Width - 84, clientSize.Height - 35) };
			if (accept == null)
				btn_OK.DialogResult = DialogResult.OK;
			else
				btn_OK.Click += (s, e) => accept();
			form.Controls.Add(btn_OK);
			form.Controls.Add(btn_Cancel);
			form.AcceptButton = btn_OK;
			form.CancelButton = btn_Cancel;
		}
	}
}
