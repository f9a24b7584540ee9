using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security;
using System.ServiceProcess;
using Microsoft.Win32;

namespace IxtaVik
{
	/// <summary>
	/// Jobs of the utility program: control of the server and ClientConciliator services,
	/// install/uninstall, scan set-up and registry values. A job reports its error through
	/// errorMessage, which stays null on success.
	/// </summary>
	public static class TzUtility
	{
		public const string ServerServiceName = "OBBENIX Server";
		public const string ClientConciliatorServiceName = "OBBENIX ClientConciliator";
		public const string UtilityServiceName = "OBBENIX Utility";
		public const string UtilityFileName = "BelraZo.exe";
		public const string ServerFileName = "FenvaVik.exe";
		public const string RegistryKeyPath = @"Software\Obbenix Software\Obbenix";

		private static readonly TimeSpan ServiceTimeout = TimeSpan.FromSeconds(60);

		#region services
		/// <summary>
		/// viaUtility: a service can not wait for its own stop, so it hands the job to the utility
		/// program (started with the matching switch, not awaited).
		/// </summary>
		public static bool StartObbenixService(bool viaUtility, out string errorMessage)
		{
			return SetServiceStatus(ServerServiceName, viaUtility, "-startserver", ServiceControllerStatus.Running, out errorMessage);
		}

		public static bool StopObbenixService(bool viaUtility, out string errorMessage)
		{
			return SetServiceStatus(ServerServiceName, viaUtility, "-stopserver", ServiceControllerStatus.Stopped, out errorMessage);
		}

		public static bool PauseObbenixService(bool viaUtility, out string errorMessage)
		{
			return SetServiceStatus(ServerServiceName, viaUtility, "-pauseserver", ServiceControllerStatus.Paused, out errorMessage);
		}

		/// <summary>
		/// startIfStopped: a stopped service is started too; otherwise only a running or paused
		/// one is restarted.
		/// </summary>
		public static bool RestartObbenixService(bool viaUtility, out string errorMessage, bool startIfStopped)
		{
			return RestartService(ServerServiceName, viaUtility, "-restartserver", startIfStopped, out errorMessage);
		}

		public static bool StartClientConciliatorService(bool viaUtility, out string errorMessage)
		{
			return SetServiceStatus(ClientConciliatorServiceName, viaUtility, "-startClientConciliator", ServiceControllerStatus.Running, out errorMessage);
		}

		public static bool StopClientConciliatorService(bool viaUtility, out string errorMessage)
		{
			return SetServiceStatus(ClientConciliatorServiceName, viaUtility, "-stopClientConciliator", ServiceControllerStatus.Stopped, out errorMessage);
		}

		public static bool RestartClientConciliatorService(bool viaUtility, out string errorMessage)
		{
			return RestartService(ClientConciliatorServiceName, viaUtility, "-restartClientConciliator", true, out errorMessage);
		}

		private static bool SetServiceStatus(string serviceName, bool viaUtility, string utilitySwitch, ServiceControllerStatus status, out string errorMessage)
		{
			if (viaUtility)
				return StartProgram(UtilityFileName, utilitySwitch, false, out errorMessage);
			errorMessage = null;
			try
			{
				using (ServiceController service = FindService(serviceName))
					SetStatus(service, status);
				return true;
			}
			catch (Exception ex)
			{
				errorMessage = ex.Message;
				return false;
			}
		}

		private static bool RestartService(string serviceName, bool viaUtility, string utilitySwitch, bool startIfStopped, out string errorMessage)
		{
			if (viaUtility)
				return StartProgram(UtilityFileName, utilitySwitch, false, out errorMessage);
			errorMessage = null;
			try
			{
				using (ServiceController service = FindService(serviceName))
				{
					if (service.Status == ServiceControllerStatus.Stopped && !startIfStopped)
						return true;
					SetStatus(service, ServiceControllerStatus.Stopped);
					SetStatus(service, ServiceControllerStatus.Running);
				}
				return true;
			}
			catch (Exception ex)
			{
				errorMessage = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// The installed service of that name; throws when there is none.
		/// </summary>
		private static ServiceController FindService(string serviceName)
		{
			ServiceController service = TzServiceManager.FindService(serviceName);
			if (service == null)
				throw new InvalidOperationException(string.Format("Service '{0}' is not installed", serviceName));
			return service;
		}

		private static void SetStatus(ServiceController service, ServiceControllerStatus status)
		{
			service.Refresh();
			if (service.Status == status)
				return;
			if (status == ServiceControllerStatus.Stopped)
				service.Stop();
			else if (status == ServiceControllerStatus.Paused)
				service.Pause();
			else if (service.Status == ServiceControllerStatus.Paused)
				service.Continue();
			else
				service.Start();
			service.WaitForStatus(status, ServiceTimeout);
		}
		#endregion

		#region install
		/// <summary>
		/// Registers the server and utility services with the service manager (sc.exe) and lets
		/// the server write its settings (its own -install switch).
		/// </summary>
		public static bool ObbenixInstall(out string errorMessage)
		{
			return StartProgram("sc.exe", string.Format("create \"{0}\" binPath= \"\\\"{1}\\\" -service\" start= auto", ServerServiceName, AppFile(ServerFileName)), true, out errorMessage)
				&& StartProgram("sc.exe", string.Format("create \"{0}\" binPath= \"\\\"{1}\\\" -service\" start= auto", UtilityServiceName, AppFile(UtilityFileName)), true, out errorMessage)
				&& StartProgram(ServerFileName, "-install", true, out errorMessage);
		}

		/// <summary>
		/// Stops the server, removes its settings (its -uninstall switch) and both services.
		/// </summary>
		public static bool ObbenixUninstall(out string errorMessage)
		{
			StopObbenixService(false, out errorMessage);
			return StartProgram(ServerFileName, "-uninstall", true, out errorMessage)
				&& StartProgram("sc.exe", string.Format("delete \"{0}\"", ServerServiceName), true, out errorMessage)
				&& StartProgram("sc.exe", string.Format("delete \"{0}\"", UtilityServiceName), true, out errorMessage);
		}

		/// <summary>
		/// Creates the shared folder the scan clients drop their documents into.
		/// </summary>
		public static bool InitObbenixScan(out string errorMessage)
		{
			errorMessage = null;
			try
			{
				Directory.CreateDirectory(Path.Combine(TzTypesSettings.GetCommonAppDirectories(), "Scan"));
				return true;
			}
			catch (Exception ex)
			{
				errorMessage = ex.Message;
				return false;
			}
		}

		private static string AppFile(string fileName)
		{
			return Path.Combine(TzTypesSettings.AppPath, fileName);
		}

		/// <summary>
		/// Runs a program (from the program folder when it is there); with wait, success is its
		/// exit code 0 for sc.exe and 1 for the product's own programs.
		/// </summary>
		private static bool StartProgram(string fileName, string arguments, bool wait, out string errorMessage)
		{
			errorMessage = null;
			try
			{
				string path = File.Exists(AppFile(fileName)) ? AppFile(fileName) : fileName;
				using (Process process = Process.Start(new ProcessStartInfo(path, arguments) { UseShellExecute = false, CreateNoWindow = true }))
				{
					if (!wait)
						return true;
					process.WaitForExit();
					if (process.ExitCode != (fileName == "sc.exe" ? 0 : 1))
						errorMessage = string.Format("{0} {1} ended with {2}", fileName, arguments, process.ExitCode);
				}
			}
			catch (Exception ex)
			{
				errorMessage = ex.Message;
			}
			return errorMessage == null;
		}
		#endregion

		#region registry
		/// <summary>
		/// Writes each name=value argument as a string value under the product's registry key
		/// (HKEY_CURRENT_USER\Software\Obbenix Software\Obbenix); an empty value deletes the name.
		/// Returns 1, or 0 when no name=value was given.
		/// </summary>
		public static int UpdateRegValues(List<string> args)
		{
			Dictionary<string, string> values = TzUtils.GetArguments(args);
			if (values.Count == 0)
				return 0;
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryKeyPath))
			{
				foreach (KeyValuePair<string, string> value in values)
				{
					if (string.IsNullOrEmpty(value.Value))
						key.DeleteValue(value.Key, false);
					else
						key.SetValue(value.Key, value.Value);
				}
			}
			return 1;
		}
		#endregion

		public static SecureString ToSecureString(string text)
		{
			SecureString result = new SecureString();
			foreach (char c in text ?? string.Empty)
				result.AppendChar(c);
			result.MakeReadOnly();
			return result;
		}
	}
}
