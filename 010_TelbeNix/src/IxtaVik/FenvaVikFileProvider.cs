namespace IxtaVik
{
	using System;
	using System.Data;
	using System.IO;
	using System.Linq;

	/// <summary>
	/// The setups the server hands out (TzCommand.PFileDownload, allowed before login): with an
	/// empty path the reply lists the version folders ("Folders"), with a file's path it carries
	/// the file as the attachment "file".
	/// </summary>
	public class FenvaVikFileProvider : IFileProvider
	{
		private class Settings : TzClientManagerSettings
		{
			public override string LoginApp { get { return "Update"; } }
			public override SettingsKind Type { get { return SettingsKind.Server; } }
			protected override string SettingsPath { get { return null; } }
		}

		private class Manager : TzBaseClientManager
		{
			protected override TzClientManagerSettings OnCreateSettings()
			{
				return new Settings();
			}
		}

		private readonly object _owner;
		private readonly TzBaseClientManager _manager;
		private readonly bool _ownManager;
		private readonly bool _isx64Mode;

		public FenvaVikFileProvider(object owner, string server, string login, string password, string passKey, string certThumbprint, bool useSSL, bool isx64Mode)
		{
			_owner = owner;
			_isx64Mode = isx64Mode;
			_ownManager = true;
			_manager = new Manager { ServerAddress = server, LoginName = login, PassKey = passKey, CertThumbprint = certThumbprint, UseSSL = useSSL };
		}

		public FenvaVikFileProvider(object owner, TzBaseClientManager manager, bool isx64Mode)
		{
			_owner = owner;
			_manager = manager;
			_isx64Mode = isx64Mode;
		}

		public int CopyStatus { get; private set; }

		public string CombinePath(string path1, string path2)
		{
			return Path.Combine(path1 ?? string.Empty, path2 ?? string.Empty).Replace('\\', '/');
		}

		public string[] GetFolders()
		{
			using (TzQuery reply = Download(string.Empty))
				return reply.DS.Tables["Folders"].Rows.Cast<DataRow>().Select(r => r["path"].ToString()).ToArray();
		}

		public void CopyFile(string pathFrom, string pathTo)
		{
			CopyStatus = 0;
			using (TzQuery reply = Download(pathFrom))
			{
				TzQueryAttachment file = reply.Attachments["file"];
				if (file == null)
					throw new FileNotFoundException(pathFrom);
				File.Copy(file.filePath, pathTo, true);
			}
			CopyStatus = 100;
		}

		public void Cancel()
		{
		}

		public bool Connect(out string message)
		{
			message = null;
			if (_manager.Connect())
				return true;
			message = TzLocalization.CreateText(275912, "No connection to the server {0}", _manager.ServerAddress);
			return false;
		}

		public void Disconnect()
		{
			if (_ownManager)
				_manager.Disconnect(false);
		}

		private TzQuery Download(string path)
		{
			using (TzQuery query = new TzQuery(_owner, TzCommand.PFileDownload))
			{
				DataTable table = query.DS.Tables.Add("File");
				table.Columns.Add("path", typeof(string));
				table.Columns.Add("x64", typeof(bool));
				table.Rows.Add(path, _isx64Mode);
				TzQuery reply = _manager.ProcessQuery(query);
				if (reply.Result != TzCommandError.OK)
				{
					reply.Dispose();
					throw new IOException(reply.Result.ToString());
				}
				return reply;
			}
		}
	}
}
