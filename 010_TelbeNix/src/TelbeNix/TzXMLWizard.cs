using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

using IxtaVik;

namespace TelbeNix
{
	/// <summary>
	/// Backs up clients to XML files and restores them through the server (XMLBackup, XMLRestore).
	/// </summary>
	public class TzXMLWizard
	{
		private readonly TzBaseClientManager manager;

		public event EventHandler<string> Message;

		public TzXMLWizard(TzXMLWizardSettings settings, TzBaseClientManager manager)
		{
			Settings = settings;
			this.manager = manager;
		}

		public TzXMLWizardSettings Settings { get; private set; }

		public void LogMessage(string message)
		{
			if (Settings.LogManager != null)
				Settings.LogManager.LogMessage(message);
			if (Message != null)
				Message(this, message);
		}

		/// <summary>The clients that may be backed up (XMLBackupWizard), by name.</summary>
		public List<KeyValuePair<Guid, string>> GetClients()
		{
			List<KeyValuePair<Guid, string>> clients = new List<KeyValuePair<Guid, string>>();
			using (TzQuery query = new TzQuery(this, TzCommand.XMLBackupWizard))
			using (TzQuery answer = manager.ProcessQuery(query))
			{
				if (answer.Result != TzCommandError.None) return clients;
				foreach (TzDataRow row in new TzDataTable(TzTable.Client, answer.DS).Rows)
					clients.Add(new KeyValuePair<Guid, string>(row[TzClientFilter.GUID].GuidValue, row[TzClientFilter.Name].StringTrimValue));
			}
			return clients;
		}

		/// <summary>
		/// The server writes the client's backup (XMLBackup) and sends it as attachment; it is kept
		/// as folder/name_GUID.xml (.zip when the server zipped it).
		/// </summary>
		public TzCommandError Backup(Guid clientID, string name, string folder)
		{
			string fileName = string.Join("_", name.Split(Path.GetInvalidFileNameChars())) + "_" + clientID.ToString("N");
			using (TzQuery query = CreateQuery(TzCommand.XMLBackup, clientID, fileName, Settings.UseZIPArchive))
			using (TzQuery answer = manager.ProcessQuery(query))
			{
				TzQueryAttachment attach = answer.Attachments["xmlbackup"];
				if (answer.Result != TzCommandError.None || attach == null) return answer.Result;
				bool zipped = (bool)answer.DS.Tables["Result"].Rows[0]["waszipped"];
				Directory.CreateDirectory(folder);
				string path = Path.Combine(folder, fileName + (zipped ? ".zip" : ".xml"));
				File.Copy(attach.filePath, path, true);
				LogMessage(path);
			}
			return TzCommandError.None;
		}

		/// <summary>Restores a file written by Backup into its client (XMLRestore, the file as attachment).</summary>
		public TzCommandError Restore(Guid clientID, string path)
		{
			using (TzQuery query = CreateQuery(TzCommand.XMLRestore, clientID, Path.GetFileName(path), Path.GetExtension(path).Equals(".zip", StringComparison.OrdinalIgnoreCase)))
			{
				query.Attachments.Add(new TzQueryAttachment("xmlrestore", path, true));
				using (TzQuery answer = manager.ProcessQuery(query))
				{
					if (answer.Result == TzCommandError.None) LogMessage(path);
					return answer.Result;
				}
			}
		}

		private TzQuery CreateQuery(TzCommand cmd, Guid clientID, string fileName, bool useZip)
		{
			TzQuery query = new TzQuery(this, cmd);
			DataTable client = query.DS.Tables.Add("Client");
			client.Columns.Add("GUID", typeof(Guid));
			client.Rows.Add(clientID);
			DataTable settings = query.DS.Tables.Add("Settings");
			settings.Columns.Add("fileName", typeof(string));
			settings.Columns.Add("useZip", typeof(bool));
			settings.Rows.Add(fileName, useZip);
			return query;
		}
	}
}
