/*
 * Acts as a command-line entry point: it picks one action from the arguments, such as running,
 * controlling, installing, uninstalling or updating the service, or clearing temp folders, and
 * turns the outcome into an exit code. ClearTemp empties two temp roots through ClearDir, and the
 * install paths call it around their work.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TelbeNix;
using IxtaVik;

namespace BelraZo
{
	public static class Utility
	{
		[STAThread]
		private static int Main(string[] args)
		{
			// Exit code: 1 means success, 0 means a reported error or an unknown flag, and -1
			// means an exception was thrown.
			int result;
			try
			{
				List<string> list = new List<string>(args);
				// Flags are tested in this fixed order and only the first match runs, so "-u -i"
				// runs the install branch.
				if (list.Contains("-service") || list.Contains("-s"))
				{
					ObbenixService.Run();
					// Success is reported only after Run returns.
					result = 1;
				}
				else if (list.Contains("-removeObbenixData"))
				{
					result = TzTypesSettings.RemoveObbenixData();
				}
				else if (list.Contains("-startserver"))
				{
					string errorMessage;
					TzUtility.StartObbenixService(false, out errorMessage);
					// Any non-null errorMessage counts as failure, whatever its text.
					result = ((errorMessage != null) ? 0 : 1);
				}
				else if (list.Contains("-stopserver"))
				{
					string errorMessage;
					TzUtility.StopObbenixService(false, out errorMessage);
					result = ((errorMessage != null) ? 0 : 1);
				}
				else if (list.Contains("-pauseserver"))
				{
					string errorMessage;
					TzUtility.PauseObbenixService(false, out errorMessage);
					result = ((errorMessage != null) ? 0 : 1);
				}
				else if (list.Contains("-restartserver"))
				{
					string errorMessage;
					TzUtility.RestartObbenixService(false, out errorMessage, true);
					result = ((errorMessage != null) ? 0 : 1);
				}
				else if (list.Contains("-startClientConciliator"))
				{
					string errorMessage;
					TzUtility.StartClientConciliatorService(false, out errorMessage);
					result = ((errorMessage != null) ? 0 : 1);
				}
				else if (list.Contains("-stopClientConciliator"))
				{
					string errorMessage;
					TzUtility.StopClientConciliatorService(false, out errorMessage);
					result = ((errorMessage != null) ? 0 : 1);
				}
				else if (list.Contains("-restartClientConciliator"))
				{
					string errorMessage;
					TzUtility.RestartClientConciliatorService(false, out errorMessage);
					result = ((errorMessage != null) ? 0 : 1);
				}
				else if (list.Contains("-reinstall") || list.Contains("-r"))
				{
					string errorMessage;
					// Both write the same variable, so the install's error decides the result; an
					// uninstall that failed leaves the services, which the install then cannot create.
					TzUtility.ObbenixUninstall(out errorMessage);
					Utility.ClearTemp();
					TzUtility.ObbenixInstall(out errorMessage);
					result = ((errorMessage != null) ? 0 : 1);
				}
				else if (list.Contains("-install") || list.Contains("-i"))
				{
					// Temp is cleared before install here, but after uninstall in the uninstall
					// branch.
					Utility.ClearTemp();
					string errorMessage;
					TzUtility.ObbenixInstall(out errorMessage);
					result = ((errorMessage != null) ? 0 : 1);
				}
				else if (list.Contains("-uninstall") || list.Contains("-u"))
				{
					string errorMessage;
					TzUtility.ObbenixUninstall(out errorMessage);
					Utility.ClearTemp();
					result = ((errorMessage != null) ? 0 : 1);
				}
				else if (list.Contains("-initScan") || list.Contains("-is"))
				{
					// The scan's errorMessage is never checked, so this branch always reports 1.
					TzUtility.InitObbenixScan(out string errorMessage);
					result = 1;
				}
				else if (list.Contains("-updateregvalues") || list.Contains("-urv"))
				{
					// The whole argument list is passed so the callee can read its own further
					// arguments, and its return value becomes the exit code.
					result = TzUtility.UpdateRegValues(list);
				}
				else if (list.Contains("-update"))
				{
					result = Types.ObbenixUpdate(list);
				}
				else if (list.Contains("-clearTemp") || list.Contains("-ct"))
				{
					Utility.ClearTemp();
					result = 1;
				}
				else
				{
					// No recognised flag, including an empty argument list, yields 0.
					result = 0;
				}
			}
			catch (Exception)
			{
				// An exception from any branch ends up here as -1.
				result = -1;
			}
			return result;
		}

		private static void ClearTemp()
		{
			// ClearDir's result is discarded, so a failed cleanup does not change Main's exit
			// code.
			foreach (string root in new string[]
			{
				TzTypesSettings.GetTempRoot(false),
				TzTypesSettings.GetCommonTempRoot(false)
			})
			{
				Utility.ClearDir(root);
			}
		}

		private static int ClearDir(string root)
		{
			int result;
			try
			{
				// A missing directory returns 0 and is not treated as an error.
				if (!Directory.Exists(root))
				{
					result = 0;
				}
				else
				{
					foreach (string filePath in Directory.GetFiles(root))
					{
						TzUtils.DeleteFile(filePath, false);
					}
					foreach (string path in Directory.GetDirectories(root))
					{
						try
						{
							Directory.Delete(path, true);
						}
						catch
						{
							// The fallback deletes only files directly inside this subdirectory,
							// and deeper folders remain.
							foreach (string filePath in Directory.GetFiles(path))
							{
								TzUtils.DeleteFile(filePath, false);
							}
						}
					}
					// The root itself is also removed; leftovers that cannot be deleted throw,
					// which gives -1.
					Directory.Delete(root, true);
					result = 1;
				}
			}
			catch
			{
				result = -1;
			}
			return result;
		}
	}
}
