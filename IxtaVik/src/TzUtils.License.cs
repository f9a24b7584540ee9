using System;
using System.Data;
using System.Windows.Forms;

namespace IxtaVik
{
	public static partial class TzUtils
	{
		/// <summary>
		/// Gets a new licence of the server through the licence library (its dialog) and gives it
		/// to the server (UpdateLicenseInfo); a refused request shows why.
		/// </summary>
		public static void LicenseUpdate(IWin32Window owner, TzBaseClientManager manager, TzGetLicenseType type)
		{
			string connStr, xml, resXml = string.Empty;
			using (TzQuery query = new TzQuery(owner, TzCommand.GetLicenseInfo))
			using (TzQuery info = manager.ProcessQuery(query))
			{
				if (info.Result != TzCommandError.None)
				{
					info.ShowMessage(owner);
					return;
				}
				DataRow row = info.DS.Tables["LicenseInfo"].Rows[0];
				connStr = Convert.ToString(row["connectionString"]);
				xml = Convert.ToString(row["licenseXML"]);
			}
			using (TzLicenseProxyManager licSrv = new TzLicenseProxyManager())
			{
				if (licSrv.getLicenseDataByDialog(owner == null ? 0 : owner.Handle.ToInt32(), ref connStr, ref xml, ref resXml) != 0)
				{
					ShowLicenseErrorMessage(licSrv, owner);
					return;
				}
			}
			SendLicenseInfo(owner, manager, TzCommand.UpdateLicenseInfo, "licenseXML", resXml);
		}

		/// <summary>Gives the server an emergency code the user types (while its licence is not valid).</summary>
		public static void LicenseEmergency(IWin32Window owner, TzBaseClientManager manager)
		{
			using (Form form = new Form { Text = TzLocalization.CreateText(520040, "Warning"), Width = 360, Height = 110, FormBorderStyle = FormBorderStyle.FixedDialog })
			{
				TextBox code = new TextBox { Dock = DockStyle.Top };
				Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
				form.Controls.Add(code);
				form.Controls.Add(ok);
				form.AcceptButton = ok;
				if (form.ShowDialog(owner) == DialogResult.OK && code.Text.Trim().Length > 0)
					SendLicenseInfo(owner, manager, TzCommand.SetEmergencyCode, "emergencyCode", code.Text.Trim());
			}
		}

		private static void SendLicenseInfo(IWin32Window owner, TzBaseClientManager manager, TzCommand cmd, string column, string value)
		{
			using (TzQuery query = new TzQuery(owner, cmd))
			{
				DataTable table = query.DS.Tables.Add("LicenseInfo");
				table.Columns.Add(column, typeof(string));
				table.Rows.Add(value);
				using (TzQuery answer = manager.ProcessQuery(query))
					answer.ShowMessage(owner);
			}
		}
	}
}
