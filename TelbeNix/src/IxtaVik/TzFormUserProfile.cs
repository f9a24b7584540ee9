using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using FenvaVikAPI;
using PelriDor;

namespace IxtaVik
{
	/// <summary>
	/// Edits the profile of a user (name, address, mails, phones) and saves it on the server
	/// (ChangeProfile); the user row takes the saved values.
	/// </summary>
	public class TzFormUserProfile : TzForm
	{
		private static readonly string[] fields = { "name", "street", "zipCode", "city", "country", "businessEMail", "businessEMail2", "privateEMail", "businessPhone", "mobilePhone" };
		private readonly TzTextBox[] boxes = new TzTextBox[fields.Length];
		private TzBaseClientManager manager;
		private UserAccount user;

		public TzFormUserProfile() : base(true, true)
		{
			TzDialogLayout.SetUp(this, TzLocalization.CreateText(200177, "User profile"), new Size(360, fields.Length * 28 + 50), SaveProfile);
			for (int i = 0; i < fields.Length; i++)
			{
				Controls.Add(new TzLabel { Text = fields[i], Location = new Point(12, 15 + i * 28), AutoSize = true });
				Controls.Add(boxes[i] = new TzTextBox { Name = "tb_" + fields[i], Location = new Point(130, 12 + i * 28), Width = 218 });
			}
		}

		public void FillData(TzBaseClientManager manager, UserAccount user)
		{
			this.manager = manager;
			this.user = user;
			for (int i = 0; i < fields.Length; i++)
				boxes[i].Text = user[fields[i]].StringTrimValue;
		}

		private void SaveProfile()
		{
			using (TzQuery query = new TzQuery(this, TzCommand.ChangeProfile))
			{
				DataTable table = query.DS.Tables.Add("UserAccount");
				table.Columns.Add("login", typeof(string));
				foreach (string field in fields)
					table.Columns.Add(field, typeof(string));
				table.Columns.Add("changePassword", typeof(bool));
				foreach (string field in new[] { "passwordUser", "passwordNew", "passwordConfirm" })
					table.Columns.Add(field, typeof(string));
				DataRow row = table.NewRow();
				row["login"] = user.Login;
				for (int i = 0; i < fields.Length; i++)
					row[fields[i]] = boxes[i].Text.Trim();
				row["changePassword"] = false;
				table.Rows.Add(row);
				using (TzQuery answer = manager.ProcessQuery(query))
				{
					if (answer.Result != TzCommandError.OK)
					{
						TzUtils.ShowErrorMessage(this, TzLocTextEnum.TZ_LOCAL_CUSTOM_ERR, TzLocalization.GetEnumText(answer.Result));
						return;
					}
				}
			}
			for (int i = 0; i < fields.Length; i++)
				user[fields[i]].Value = boxes[i].Text.Trim();
			DialogResult = DialogResult.OK;
		}
	}
}
