using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using IxtaVik;

namespace JalraRex
{
	public sealed partial class TzNetClient
	{
		/// <summary>
		/// Sends whether the server runs: table ServerState, column state (true: running).
		/// </summary>
		internal TzCommandError bllGetState()
		{
			DataTable table = new DataTable(nameof(TzSystemProperties.ServerState));
			table.Columns.Add("state", typeof(bool));
			table.Rows.Add(server2 != null && server2.IsRunning);
			AddOutTable(table, null, true);
			return TzCommandError.None;
		}

		/// <summary>
		/// Starts (state true: after the answer is sent) or stops the server, as table ServerState,
		/// column state asks.
		/// </summary>
		internal TzCommandError bllSetState()
		{
			if ((bool)ds_in.Tables[nameof(TzSystemProperties.ServerState)].Rows[0]["state"])
				isStartNeeded = true;
			else
				server2.Stop();
			return TzCommandError.None;
		}

		/// <summary>
		/// Sends the settings of an instance (the one named in the Settings table, else this
		/// server's) as the agent reads them: table Settings, the log files (Logs), its databases'
		/// state and counts (DB), the server's addresses and its instances (Instances).
		/// </summary>
		internal TzCommandError bllGetServerSettings()
		{
			DataTable input = ds_in.Tables["Settings"];
			string name = input != null && input.Columns.Contains("instance") && input.Rows.Count > 0 ? input.Rows[0]["instance"] as string : null;
			ObbenixInstance instance = string.IsNullOrEmpty(name) ? TzServer.Settings.Current : ObbenixInstanceHelper.GetInstances().FirstOrDefault(x => x.NameIs(name));
			if (instance == null)
				return TzCommandError.InstanceDoesNotExist;

			IPAddress[] addresses = Dns.GetHostAddresses(Dns.GetHostName());
			// The agent's address boxes are drop-down lists, which show an address only when they
			// offer it, and send what they show: the instance's own addresses head the lists.
			Func<string, System.Collections.Generic.IEnumerable<IPAddress>, string> list = (own, found) =>
				string.Join(";", new[] { own }.Concat(found.Select(x => x.ToString())).Where(x => !string.IsNullOrEmpty(x)).Distinct());
			ObbenixDB db = instance.DBSettings.Databases.FirstOrDefault();
			DataTable table = new DataTable("Settings");
			DataRow row = AddColumns(table,
				"serverInstance", TzTypesSettings.ServerInstance,
				"instance", instance.Name,
				"ip", instance.ServerIP,
				"port", instance.ServerPort,
				"iplist", list(instance.ServerIP, addresses),
				"ip4list", list(instance.RestAddress, addresses.Where(x => x.AddressFamily == AddressFamily.InterNetwork)),
				"sysLogin", instance.SysLogin,
				"sysPassword", string.Empty,
				"allowRemoteConnections", instance.AllowRemoteConnections,
				"certThumbprint", instance.CertThumbprint ?? string.Empty,
				"sysCertThumbprint", instance.SysCertThumbprint ?? string.Empty,
				"onlySSL", instance.OnlySSL,
				"checkCertRevocation", instance.CheckCertRevocation,
				"serverVersion", TzTypesSettings.ProductVersion,
				"dbVersion", db != null && db.dbVersion != null ? db.dbVersion.ToString() : string.Empty,
				"archivePath", instance.ArchivePath ?? string.Empty,
				"dbSettings", instance.DBSettings.ToXML(),
				"hostRestApi", instance.HostRestApi,
				"hostWebApp", instance.HostWebApp,
				"restAddress", instance.RestAddress ?? string.Empty,
				"restApiPort", instance.RestApiPort,
				"restCertThumbprint", instance.RestCertThumbprint ?? string.Empty);
			table.Rows.Add(row);
			AddOutTable(table, null, true);

			DataTable logs = new DataTable("Logs");
			logs.Columns.Add("fileName", typeof(string));
			foreach (string file in Directory.GetFiles(TzTypesSettings.LogDirectory))
				logs.Rows.Add(Path.GetFileName(file));
			AddOutTable(logs, null, true);

			// The database page's figures (SystemDBInfoQueryData, one row a database): its state and
			// how many clients and users (its copies of the master's users) the server's caches hold of it.
			DataTable dbInfo = new DataTable(TzDBQueryData.TableName);
			foreach (ObbenixDB database in instance.DBSettings.Databases)
			{
				string dbID = database.ID;
				DataTable one = new DataTable(TzDBQueryData.TableName);
				one.Rows.Add(AddColumns(one,
					"dbID", dbID,
					"err", (int)database.Error,
					"errMessage", database.Message ?? string.Empty,
					"countClients", sqlHelper.ClientCache.Count(c => string.Equals(c[TzClientFrnFilter.dbID].StringTrimValue, dbID, StringComparison.OrdinalIgnoreCase)),
					"countUsers", sqlHelper.GetDBUsersByDBID(dbID).Count,
					"isInactive", database.IsInactive,
					"dbSize", database.DatabaseSize));
				dbInfo.Merge(one);
			}
			AddOutTable(dbInfo, null, true);
			return bllGetObbenixInstances();
		}

		/// <summary>Columns of the given names, types and values (name, value, name, value, ...); returns the filled row.</summary>
		private static DataRow AddColumns(DataTable table, params object[] nameValues)
		{
			for (int i = 0; i < nameValues.Length; i += 2)
				table.Columns.Add((string)nameValues[i], nameValues[i + 1].GetType());
			DataRow row = table.NewRow();
			for (int i = 0; i < nameValues.Length; i += 2)
				row[(string)nameValues[i]] = nameValues[i + 1];
			return row;
		}
	}
}
