using System;
using System.Linq;
using IxtaVik;
using RenvaVex;

namespace JalraRex
{
	/// <summary>
	/// The server's own jobs while it listens: at the start its databases are checked (sessions
	/// work only on checked ones), then its scheduled tasks run.
	/// </summary>
	public sealed partial class TzServer
	{
		public AutomationManager AutomationManager { get; private set; }

		partial void OnStarted()
		{
			InitCache();
			CheckDatabases();
			AutomationManager = new AutomationManager(this);
			AutomationManager.Start();
		}

		partial void OnStopped()
		{
			if (AutomationManager != null)
				AutomationManager.Stop();
		}

		/// <summary>The master database's users and groups and the caches that sessions log in on; a failure is logged.</summary>
		private void InitCache()
		{
			string message;
			try
			{
				if (new TzSQLHelper(null).InitCache(out message) != TzCommandError.None)
					LogMessage("TzServer.InitCache", message);
			}
			catch (Exception ex)
			{
				LogException("TzServer.InitCache", ex, true);
			}
		}

		/// <summary>Each active database of the instance is checked and, when outdated, updated, by an internal session.</summary>
		private void CheckDatabases()
		{
			TzNetClient netClient = CreateNetClient(null, true);
			try
			{
				foreach (ObbenixDB db in Settings.Current.GetDatabases(true).ToList())
				{
					// A database whose check or update fails stays unchecked; the others are still checked.
					try
					{
						netClient.CheckDatabaseOnStart(db);
					}
					catch (Exception ex)
					{
						LogException("TzServer.CheckDatabases", ex, true);
					}
				}
			}
			finally
			{
				netClient.Close();
				UninitClient(netClient);
			}
		}
	}
}
