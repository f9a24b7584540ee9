using System;
using System.DirectoryServices;
using System.Drawing;
using System.Windows.Forms;
using PelriDor;

namespace IxtaVik
{
	/// <summary>
	/// Picks a user of the directory (domain) of this computer: its login (account name) and its
	/// display name. Without a reachable directory the list stays empty and says why.
	/// </summary>
	public class TzFormActiveDirectoryUsers : TzForm
	{
		private ListView lv_Users;

		public TzFormActiveDirectoryUsers() : base(true, true)
		{
			Text = TzLocalization.CreateText(200171, "Directory users");
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(420, 360);
			lv_Users = new ListView { View = View.Details, FullRowSelect = true, MultiSelect = false, Dock = DockStyle.Fill };
			lv_Users.Columns.Add(TzLocalization.CreateText(200172, "Login"), 150);
			lv_Users.Columns.Add(TzLocalization.CreateText(200173, "Name"), 240);
			lv_Users.DoubleClick += (s, e) => DialogResult = DialogResult.OK;
			Panel bottom = new Panel { Dock = DockStyle.Bottom, Height = 36 };
			TzButton btn_OK = new TzButton { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(252, 6) };
			TzButton btn_Cancel = new TzButton { Text = TzLocalization.CreateText(307079, "Cancel"), DialogResult = DialogResult.Cancel, Location = new Point(336, 6) };
			bottom.Controls.AddRange(new Control[] { btn_OK, btn_Cancel });
			Controls.Add(lv_Users);
			Controls.Add(bottom);
			AcceptButton = btn_OK;
			CancelButton = btn_Cancel;
			Load += (s, e) => FillUsers();
		}

		public string Login
		{
			get { return lv_Users.SelectedItems.Count == 0 ? null : lv_Users.SelectedItems[0].Text; }
		}

		public string UserName
		{
			get { return lv_Users.SelectedItems.Count == 0 ? null : lv_Users.SelectedItems[0].SubItems[1].Text; }
		}

		private void FillUsers()
		{
			try
			{
				using (DirectorySearcher searcher = new DirectorySearcher("(&(objectCategory=person)(objectClass=user))", new[] { "sAMAccountName", "displayName" }))
				using (SearchResultCollection results = searcher.FindAll())
				{
					foreach (SearchResult result in results)
					{
						string login = result.Properties["sAMAccountName"].Count > 0 ? Convert.ToString(result.Properties["sAMAccountName"][0]) : string.Empty;
						string name = result.Properties["displayName"].Count > 0 ? Convert.ToString(result.Properties["displayName"][0]) : login;
						lv_Users.Items.Add(new ListViewItem(new[] { login, name }));
					}
				}
			}
			catch (Exception ex)
			{
				Controls.Add(new TzLabel { Text = ex.Message, Dock = DockStyle.Top, ForeColor = Color.Red });
			}
		}
	}
}
