namespace IxtaVik
{
	using System;
	using System.Data;
	using System.IO;
	using System.Linq;

	/// <summary>
	/// The setups the server hands out to a logged in client (JalraRex OnUpdate): GetVersionList lists
	/// the versions ("Versions", one folder each), GetSetupFile carries the setup of a version
	/// ("version": its folder and file name) as the attachment "updateFile".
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
			_manager = new Manager { ServerAddress = server, LoginName = login, PassKey = passKey, CertThumbprint = certThumbprint, UseSSL = useSSL, AllowNonCompatibleLogin = true };
			_manager.Settings.Password = password;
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
			using (TzQuery reply = Download(TzCommand.GetVersionList, string.Empty))
				return reply.DS.Tables["Versions"].Rows.Cast<DataRow>().Select(r => r["version"].ToString()).ToArray();
		}

		public void CopyFile(string pathFrom, string pathTo)
		{
			CopyStatus = 0;
			using (TzQuery reply = Download(TzCommand.GetSetupFile, pathFrom))
			{
				TzQueryAttachment file = reply.Attachments["updateFile"];
				if (file == null)
					throw new FileNotFoundException(TzLocalization.CreateText(501595, "There is no update on the server"), pathFrom);
				File.Copy(file.filePath, pathTo, true);
			}
			CopyStatus = 100;
		}

		public void Cancel()
		{
		}

		/// <summary>
		/// Its own manager logs in with the login and pass key given: as the system user (the
		/// agent's), else as a user.
		/// </summary>
		public bool Connect(out string message)
		{
			message = null;
			if (_ownManager ? LoginAs(true) || LoginAs(false) : _manager.Connect())
				return true;
			message = _manager.LoginMsg ?? TzLocalization.CreateText(275912, "No connection to the server {0}", _manager.ServerAddress);
			return false;
		}

		private bool LoginAs(bool sysLogin)
		{
			_manager.IsSysLogin = sysLogin;
			return _manager.Login(null, true);
		}

		public void Disconnect()
		{
			if (_ownManager)
				_manager.Disconnect(false);
		}

		private TzQuery Download(TzCommand command, string version)
		{
			using (TzQuery query = new TzQuery(_owner, command))
			{
				DataTable table = query.DS.Tables.Add("Version");
				table.Columns.Add("version", typeof(string));
				table.Columns.Add("is64", typeof(bool));
				table.Rows.Add(version, _isx64Mode);
				TzQuery reply = _manager.ProcessQuery(query);
				if (reply.Result != TzCommandError.OK)
				{
					reply.Dispose();
					throw new IOException(_manager.GetErrorMessage(reply.Result));
				}
				return reply;
			}
		}
	}
}
