using System;
using System.Data;
using System.Windows.Forms;
using IxtaVik;
using PelriDor;

namespace AlmeDex
{
	public partial class TzFormMain : TzForm
	{
		/// <summary>
		/// Sends the settings of the server page (address, port, SSL, system login, REST API, databases)
		/// to the server for the instance; the server answers with its settings as they are then, which
		/// are shown. False when the server refuses them (its message is shown).
		/// </summary>
		private bool SaveServerSettings(ObbenixInstance instance)
		{
			using (var queryData = new TzQuery(agent, TzCommand.SetServerSettings))
			{
				DataTable table = queryData.DS.Tables.Add("Settings");
				DataRow row = table.NewRow();
				void Add(string column, object value)
				{
					table.Columns.Add(column, value.GetType());
					row[column] = value;
				}
				Add("instance", instance != null ? instance.Name : agent.settings.instance);
				Add("sysLogin", tb_SysLogin.Text);
				Add("ip", cb_IP.Text);
				Add("port", ushort.Parse(tb_Port.Text));
				Add("onlySSL", chb_OnlySSL.Checked);
				Add("allowRemoteConnections", chb_AgentRemoteConnections.Checked);
				Add("dbSettings", agent.settings.dbSettings.ToXML(ObbenixDB.ObbenixDB_NON_TRANSFERABLE));
				Add("hostRestApi", chb_HostRestApi.Checked);
				Add("hostWebApp", chb_HostWebApp.Checked);
				Add("restAddress", cb_RestAddress.Text);
				Add("restApiPort", ushort.Parse(tb_RestAPIPort.Text));
				Add("restCertThumbprint", chb_UseHttps.Checked ? agent.settings.restCertThumbprint : string.Empty);
				Add("installCode", agent.settings.installationCode);
				table.Rows.Add(row);
				using (TzQuery query = agent.ProcessQuery(queryData))
				{
					if (query.Result != TzCommandError.OK)
					{
						query.ShowMessage(this);
						return false;
					}
					agent.OnGetSettings(query);
					return true;
				}
			}
		}

		/// <summary>The SQL Servers of the instance with their backup paths are on the backup page.</summary>
		private void mi_ManageSQLServers_Click(object sender, EventArgs e)
		{
			treeViewPanel.SelectedPanel = db_Backup;
		}
	}
}
