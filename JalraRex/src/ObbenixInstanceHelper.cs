using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using IxtaVik;

namespace JalraRex
{
	/// <summary>
	/// The named instances of the server: each is a server process of its own
	/// (FenvaVik -instance=NAME) with its entry in the server's settings.
	/// </summary>
	public static class ObbenixInstanceHelper
	{
		private static readonly TimeSpan StopTimeout = TimeSpan.FromSeconds(30);

		/// <summary>The instances of the settings, each with whether its process runs.</summary>
		public static List<ObbenixInstance> GetInstances()
		{
			List<ObbenixInstance> instances = new List<ObbenixInstance>(TzServer.Settings.Instances);
			foreach (ObbenixInstance instance in instances)
			{
				if (instance.NameIs(string.Empty))
					instance.IsRunning = TzServer.Instance != null && TzServer.Instance.IsRunning;
				else
				{
					using (Process process = instance.FindProcess())
						instance.IsRunning = process != null;
				}
			}
			return instances;
		}

		/// <summary>
		/// The name as instances are named (upper case), or null when it can not name a new
		/// instance: msg tells why.
		/// </summary>
		public static string CheckInstanceName(string instanceName, out string msg)
		{
			msg = null;
			string name = (instanceName ?? string.Empty).Trim().ToUpper();
			if (name.Length == 0)
				msg = TzLocalization.CreateText(260093, "The name of the Obbenix Instance is empty");
			else if (name.Any(c => !char.IsLetterOrDigit(c) && c != '_' && c != '-'))
				msg = TzLocalization.CreateText(260094, "The name of the Obbenix Instance '{0}' may only have letters, digits, '_' and '-'", name);
			else if (TzServer.Settings.Contains(name))
				msg = TzLocalization.CreateText(260095, "The Obbenix Instance '{0}' allready exists", name);
			return msg == null ? name : null;
		}

		public static void NewInstance(ObbenixInstance instance, out string msg)
		{
			string name = CheckInstanceName(instance.Name, out msg);
			if (name == null)
				return;
			instance.Name = name;
			instance.IsInstance = true;
			if (string.IsNullOrEmpty(instance.AliasName))
				instance.AliasName = name;
			instance.GeneratePassHash(null);
			TzServer.Settings.SaveInstance(instance);
		}

		public static bool EditInstance(string name, ref string aliasName, bool autoStart, out string msg)
		{
			ObbenixInstance instance = FindNamedInstance(name, out msg);
			if (instance == null)
				return false;
			if (string.IsNullOrWhiteSpace(aliasName))
				aliasName = instance.Name;
			instance.AliasName = aliasName;
			instance.AutoStart = autoStart;
			TzServer.Settings.SaveInstance(instance);
			return true;
		}

		/// <summary>
		/// Stops the instance and takes it out of the settings; removeDB also drops its
		/// databases, removeFiles deletes its backup folder.
		/// </summary>
		public static bool RemoveInstance(string instanceName, bool removeDB, bool removeFiles, out string msg)
		{
			ObbenixInstance instance = FindNamedInstance(instanceName, out msg);
			if (instance == null)
				return false;
			if (!StopInstance(instanceName, out msg))
				return false;
			try
			{
				if (removeDB)
				{
					foreach (ObbenixDB db in instance.DBSettings.Databases)
						DropDatabase(db);
				}
				if (removeFiles && !string.IsNullOrEmpty(instance.BackupDBPath) && Directory.Exists(instance.BackupDBPath))
					Directory.Delete(instance.BackupDBPath, true);
				TzServer.Settings.RemoveInstance(instance.Name);
				return true;
			}
			catch (Exception ex)
			{
				TzServer.LogException("ObbenixInstanceHelper.RemoveInstance", ex, true);
				msg = ex.Message;
				return false;
			}
		}

		/// <summary>Drops the database through SMO, as the database page's deletion does (DBDelete).</summary>
		private static void DropDatabase(ObbenixDB db)
		{
			using (TzSQLManager sqlManager = new TzSQLManager())
			{
				string msg = sqlManager.Connect(db.Instance, db.SSPI, db.Login, db.Password) ?? sqlManager.DeleteDB(db.Database);
				if (msg != null)
					throw new InvalidOperationException(msg);
			}
		}

		/// <summary>The named instance of that name, or null: msg tells so.</summary>
		private static ObbenixInstance FindNamedInstance(string instanceName, out string msg)
		{
			ObbenixInstance instance = TzServer.Settings[instanceName];
			msg = instance == null || instance.NameIs(string.Empty) ? TzLocalization.GetEnumText(TzCommandError.InstanceDoesNotExist) : null;
			return msg == null ? instance : null;
		}

		/// <summary>Starts the server process of the instance (not when it runs already).</summary>
		public static bool StartInstance(string instanceName, out string msg)
		{
			ObbenixInstance instance = FindNamedInstance(instanceName, out msg);
			if (instance == null)
				return false;
			using (Process running = instance.FindProcess())
			{
				if (running != null)
					return true;
			}
			try
			{
				ProcessStartInfo info = new ProcessStartInfo(Path.Combine(TzTypesSettings.AppPath, TzUtility.ServerFileName),
					string.Format("-server -instance={0} -PID={1}", instance.Name, Process.GetCurrentProcess().Id));
				info.UseShellExecute = false;
				info.WorkingDirectory = TzTypesSettings.AppPath;
				Process.Start(info).Dispose();
				TzServer.LogMessage("ObbenixInstanceHelper.StartInstance", instance.Name);
				return true;
			}
			catch (Exception ex)
			{
				TzServer.LogException("ObbenixInstanceHelper.StartInstance", ex, true);
				msg = ex.Message;
				return false;
			}
		}

		/// <summary>Ends the server process of the instance (true when none runs).</summary>
		public static bool StopInstance(string instanceName, out string msg)
		{
			ObbenixInstance instance = FindNamedInstance(instanceName, out msg);
			if (instance == null)
				return false;
			try
			{
				using (Process process = instance.FindProcess())
				{
					if (process == null)
						return true;
					if (!process.CloseMainWindow() || !process.WaitForExit((int)StopTimeout.TotalMilliseconds))
					{
						process.Kill();
						process.WaitForExit();
					}
				}
				TzServer.LogMessage("ObbenixInstanceHelper.StopInstance", instance.Name);
				return true;
			}
			catch (Exception ex)
			{
				TzServer.LogException("ObbenixInstanceHelper.StopInstance", ex, true);
				msg = ex.Message;
				return false;
			}
		}
	}
}
