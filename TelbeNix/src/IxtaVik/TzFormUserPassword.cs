using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using FenvaVikAPI;
using PelriDor;

namespace IxtaVik
{
	/// <summary>
	/// Sets a new password for a user account (ChangeUserAccountPassword); the dialog closes when
	/// the server took it.
	/// </summary>
	public class TzFormUserPassword : TzForm
	{
		private readonly IQueryManager manager;
		private TzTextBox tb_Password;
		private TzTextBox tb_Verify;

		public UserAccount UserAccount { get; } = new UserAccount();

		public TzFormUserPassword(IQueryManager manager) : base(true, true)
		{
			this.manager = manager;
			TzDialogLayout.SetUp(this, TzLocalization.CreateText(200163, "Change password"), new Size(340, 110), SavePassword);
			tb_Password = new TzTextBox { Name = "tb_Password", UseSystemPasswordChar = true, Location = new Point(130, 12), Width = 198 };
			tb_Verify = new TzTextBox { Name = "tb_Verify", UseSystemPasswordChar = true, Location = new Point(130, 40), Width = 198 };
			Controls.AddRange(new Control[] {
				new TzLabel { Text = TzLocalization.CreateText(200175, "New password"), Location = new Point(12, 15), AutoSize = true }, tb_Password,
				new TzLabel { Text = TzLocalization.CreateText(200176, "Confirm password"), Location = new Point(12, 43), AutoSize = true }, tb_Verify });
		}

		private void SavePassword()
		{
			using (TzQuery query = new TzQuery(this, TzCommand.ChangeUserAccountPassword))
			{
				DataTable table = query.DS.Tables.Add("UserAccount");
				table.Columns.Add("login", typeof(string));
				table.Columns.Add("newPassword", typeof(string));
				table.Columns.Add("verifyPassword", typeof(string));
				table.Rows.Add(UserAccount.Login, tb_Password.Text, tb_Verify.Text);
				using (TzQuery answer = manager.ProcessQuery(query))
				{
					if (answer.Result == TzCommandError.OK)
						DialogResult = DialogResult.OK;
					else
						TzUtils.ShowErrorMessage(this, TzLocTextEnum.TZ_LOCAL_CUSTOM_ERR, TzLocalization.GetEnumText(answer.Result));
				}
			}
		}
	}
}
