using System;
using System.Drawing;
using System.Windows.Forms;
using PelriDor;

namespace IxtaVik
{
	/// <summary>
	/// Edits the addresses the bank sync wizard downloads the bank master from, one a line, tried in
	/// order; it starts with the public address of the bank sync settings.
	/// </summary>
	public class TzURLForm : TzForm
	{
		private TzTextBox tb_Links;
		private string[] links = { new RenvaVex.SyncBankSettings().DefaultPath };

		public TzURLForm() : base(true, true)
		{
			TzDialogLayout.SetUp(this, TzLocalization.CreateText(282016, "Bank file addresses"), new Size(520, 160), Accept);
			tb_Links = new TzTextBox { Multiline = true, ScrollBars = ScrollBars.Vertical, Location = new Point(12, 12), Size = new Size(496, 100) };
			Controls.Add(tb_Links);
			// Opened again after a Cancel, the form shows the addresses in use.
			VisibleChanged += (s, e) => { if (Visible) tb_Links.Lines = links; };
		}

		/// <summary>The addresses, in the order they are tried.</summary>
		public string[] Links
		{
			get { return links; }
		}

		/// <summary>The addresses as one line, for the wizard's address box.</summary>
		public string UrlLinksVersion8
		{
			get { return string.Join("; ", links); }
		}

		private void Accept()
		{
			string[] lines = Array.FindAll(Array.ConvertAll(tb_Links.Lines, l => l.Trim()), l => l.Length > 0);
			string bad = Array.Find(lines, l => !Uri.IsWellFormedUriString(l, UriKind.Absolute));
			if (lines.Length == 0 || bad != null)
			{
				MessageBox.Show(this, TzLocalization.CreateText(282017, "Not a valid address: {0}", bad ?? string.Empty), Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			links = lines;
			DialogResult = DialogResult.OK;
		}
	}
}
