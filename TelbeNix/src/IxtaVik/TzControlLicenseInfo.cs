using System;
using System.Data;
using System.Windows.Forms;
using System.Xml;
using PelriDor;

namespace IxtaVik
{
	/// <summary>
	/// Shows the licence the server holds (GetLicenseInfo): installation code, user counts and
	/// the licence document. LicenseName selects a company licence; empty: the server's licence.
	/// </summary>
	public class TzControlLicenseInfo : UserControl
	{
		public TzBaseClientManager manager;
		private TzTextBox tb_Info;

		public TzControlLicenseInfo()
		{
			tb_Info = new TzTextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill };
			Controls.Add(tb_Info);
		}

		public string LicenseName { get; set; }

		public void ShowLicenseInfo()
		{
			using (TzQuery cmd = new TzQuery(this, TzCommand.GetLicenseInfo))
			{
				DataTable table = cmd.DS.Tables.Add("LicenseInfo");
				table.Columns.Add("companyName", typeof(string));
				table.Rows.Add(LicenseName ?? string.Empty);
				using (TzQuery qry = manager.ProcessQuery(cmd))
				{
					if (qry.Result != TzCommandError.Success || !qry.DS.Tables.Contains("LicenseInfo") || qry.DS.Tables["LicenseInfo"].Rows.Count == 0)
					{
						tb_Info.Text = qry.Result.ToString();
						return;
					}
					DataRow row = qry.DS.Tables["LicenseInfo"].Rows[0];
					string text = TzLocalization.CreateText(200170, "Installation code") + ": " + row["currentinstallationcode"] + Environment.NewLine
						+ TzLocalization.CreateText(200145, "Licensed Users") + ": " + row["obbenixUsersCount"] + " / " + row["webUsersCount"] + " / " + row["apiUsersCount"] + Environment.NewLine + Environment.NewLine;
					string xml = Convert.ToString(row["licenseXML"]);
					try
					{
						XmlDocument document = new XmlDocument();
						document.LoadXml(xml);
						foreach (XmlNode node in document.SelectNodes("//*[not(*)]"))
							text += node.Name + ": " + node.InnerText + Environment.NewLine;
					}
					catch (XmlException)
					{
						text += xml;
					}
					tb_Info.Text = text;
				}
			}
		}
	}
}
