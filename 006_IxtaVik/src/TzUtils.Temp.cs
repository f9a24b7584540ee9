using System;
using System.Diagnostics;
using System.IO;

namespace IxtaVik
{
	public static partial class TzUtils
	{
		/// <summary>
		/// Deletes the temporary folder of this process (TzTypesSettings.GetTempDirectory); with
		/// stale also those of processes that no longer run. What can not be deleted stays.
		/// </summary>
		public static void ClearTemp(bool stale)
		{
			string root = TzTypesSettings.GetTempRoot(false);
			if (!Directory.Exists(root))
				return;
			foreach (string dir in Directory.GetDirectories(root))
			{
				int pid;
				if (!int.TryParse(Path.GetFileName(dir), out pid))
					continue;
				if (pid != Process.GetCurrentProcess().Id && (!stale || IsRunning(pid)))
					continue;
				try
				{
					Directory.Delete(dir, true);
				}
				catch (Exception ex)
				{
					TzTypesSettings.LogException("TzUtils.ClearTemp", ex);
				}
			}
		}

		private static bool IsRunning(int pid)
		{
			try
			{
				using (Process process = Process.GetProcessById(pid))
					return !process.HasExited;
			}
			catch (ArgumentException)
			{
				return false;
			}
		}
	}
}
