/*
 * Runs the agent as a single-instance WinForms application and sends library log output and
 * unhandled errors to log files and dialogs. Main registers the exception and session-end
 * handlers, points the shared settings' log callbacks at the two loggers, and reads the -install
 * and -auto switches. A named mutex decides whether this process may run. Only a process whose
 * mutex constructor reports a new mutex goes on to load the agent config, run the server form's
 * message loop, and save the config when that loop ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows.Forms;
using System.Threading;
using System.Xml.Serialization;
using System.IO;
using System.Diagnostics;
using IxtaVik;
using TelbeNix;
using Microsoft.Win32;

namespace AlmeDex
{
	static class Program
	{
		static string mutexName = "AlmeDex Mutex";
        /// <summary>
        /// Info lines and exceptions are written through separately named loggers.
        /// </summary>
        static NLogger logger = new NLogger("ServerAgent");
        static NLogger loggerError = new NLogger("ServerAgentError");

        public static void OnLogMessage(string source, string message)
        {
            logger.LogInfo("{0}\t{1}", source, message);
        }

        /// <summary>
        /// Continuation lines of the message and stack trace get a tab, so a multi-line exception
        /// stays grouped under its source line in the error log.
        /// </summary>
        public static void OnLogException(string source, Exception ex, bool isAssert = true)
        {
            StringBuilder stb = new StringBuilder();
            stb.Append(ex.Message.Replace(Environment.NewLine, Environment.NewLine + "\t"));

            if (!string.IsNullOrEmpty(ex.StackTrace))
            {
                stb.Append(string.Format("{0}\tSTACKTRACE:{0}\t{1}", Environment.NewLine, ex.StackTrace.Replace(Environment.NewLine, Environment.NewLine + "\t")));
            }

            loggerError.LogError("{1}{0}\tEXCEPTION:{2}{0}", Environment.NewLine, source, stb.ToString());
        }

        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
		[STAThread]
		static void Main(string[] args)
		{
            try
            {
				Application.ThreadException += Application_ThreadException;
				AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
				SystemEvents.SessionEnding += SystemEvents_SessionEnding;

                // From here on, log calls in the shared types library go through this class's two
                // loggers.
                TzTypesSettings.OnLogMessage = OnLogMessage;
                TzTypesSettings.OnLogException = OnLogException;

                Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(false);
				TzLocalization.Load(TzTypesSettings.Language);
				TzTypesSettings.HelpTopic = TzHelpTopic.AlmeDex;

				List<string> listArgs = new List<string>(args);
				bool isAutomatic = false;

				// With -install, settings are loaded and saved once. The process ends there unless
				// the server feature is installed; otherwise it goes on as an automatic start.
				if (listArgs.Contains("-install"))
				{
					isAutomatic = true;
					TzSettings settings = TzSettings.LoadSettings<TzServerAgentSettings>(true, null, false);
					settings.Save(false);

					if (!TzTypesSettings.IsServerFeatureInstalled)
					{
						return;
					}
				}

				if (listArgs.Contains("-auto"))
				{
					isAutomatic = true;
				}

				Mutex mutex = null;
				bool createdNew = false;
				bool isNotAuthorized = false;
				bool isCreated = false;

				try
				{
					// Opening succeeds only when another instance already holds the mutex. Missing
					// access rights are taken as a mutex created by the same user with the deny
					// rule below.
					mutex = Mutex.OpenExisting(mutexName);
				}
				catch (WaitHandleCannotBeOpenedException)
				{
					createdNew = true;
				}
				catch (UnauthorizedAccessException)
				{
					isNotAuthorized = true;
				}

				if (createdNew && Type.GetType("Mono.Runtime") != null)
				{
					// Mono maps no account names to SIDs (AddAccessRule throws), so there the mutex has no access rules.
					mutex = new Mutex(true, mutexName, out isCreated);
				}
				else if (createdNew)
				{
					// The current user is denied Modify and Synchronize but keeps ReadPermissions
					// and ChangePermissions. A later default OpenExisting by that user therefore
					// throws UnauthorizedAccessException and lands in the isNotAuthorized branch.
					string account = Environment.UserDomainName + @"\" + Environment.UserName;
					MutexSecurity mutexSecurity = new MutexSecurity();
					MutexAccessRule mutexAccessRule = new MutexAccessRule(account, MutexRights.Modify | MutexRights.Synchronize, AccessControlType.Deny);
					mutexSecurity.AddAccessRule(mutexAccessRule);
					mutexAccessRule = new MutexAccessRule(account, MutexRights.ReadPermissions | MutexRights.ChangePermissions, AccessControlType.Allow);
					mutexSecurity.AddAccessRule(mutexAccessRule);
					// Owned from creation and released only after the message loop ends, so the
					// mutex lasts as long as the running agent.
					mutex = new Mutex(true, mutexName, out isCreated, mutexSecurity);

					if (!isCreated)
					{
						MessageBox.Show("Unable to create the agent mutex.");
						return;
					}
				}
				else if (isNotAuthorized)
				{
					try
					{
						// Opens with just the rights the creator left allowed, swaps the deny rule
						// for an allow rule, and reopens with default rights.
						mutex = Mutex.OpenExisting(mutexName, MutexRights.ReadPermissions | MutexRights.ChangePermissions);
						MutexSecurity mutexSecurity = mutex.GetAccessControl();
						string account = Environment.UserDomainName + @"\" + Environment.UserName;

						MutexAccessRule mutexAccessRule = new MutexAccessRule(account, MutexRights.Modify | MutexRights.Synchronize, AccessControlType.Deny);
						mutexSecurity.RemoveAccessRule(mutexAccessRule);

						mutexAccessRule = new MutexAccessRule(account, MutexRights.Modify | MutexRights.Synchronize, AccessControlType.Allow);
						mutexSecurity.AddAccessRule(mutexAccessRule);
						mutex.SetAccessControl(mutexSecurity);

						mutex = Mutex.OpenExisting(mutexName);
					}
					catch (UnauthorizedAccessException ex)
					{
						MessageBox.Show(TzFormat.CreateText("Unable to change agent mutex permissions: {0}", ex.Message));
						return;
					}
				}

				// isCreated is set only by a mutex constructor, so both existing-mutex branches
				// end here with the already-started message.
				if (!isCreated)
				{
					MessageBox.Show(TzLocalization.CreateToolTipText(284182, "Agent allready started"), TzLocalization.CreateText(284182, "AlmeDex"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
					return;
				}

				using (TzServerAgent server = new TzServerAgent())
				{
					// The config is loaded before the server starts and written back after
					// Application.Run returns, which keeps changes made during the session.
					TzConfigManager.Instance.LoadXmlFile(TzTypesSettings.AgentConfigPath);

					server.Start(isAutomatic);
					Application.Run(server);

					TzConfigManager.Instance.SaveXmlFile(TzTypesSettings.AgentConfigPath);
				}

				mutex.ReleaseMutex();
			}
			finally
			{
				// Runs on every exit from Main, including the early returns above.
				TzUtils.ClearTemp(true);
			}
		}

        public static void ShowException(Exception ex)
        {
            ShowException(TzLocalization.CreateText(4, "Exception"), ex);
        }

        public static void ShowException(string text, Exception ex)
        {
            using (TzFormException f = new TzFormException())
            {
                f.Text = text;
                f.Exception = ex;
                f.ShowDialog();
            }
        }

		static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
		{
			try
			{
				// If showing the exception dialog itself throws, a plain MessageBox is shown
				// instead, and the application exits.
				ShowException(e.Exception);
            }
			catch (Exception ex)
			{
				// Fatal error, the application is broken.
				try
				{
					// Only debug mode shows the secondary exception's message; otherwise a fixed
					// text is used.
					if (TzTypesSettings.isDebugMode)
					{
						MessageBox.Show(ex.Message, "Fatal Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
					else
					{
						MessageBox.Show("Application Thread Exception", "Fatal Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
				finally
				{
					Application.Exit();
                }
			}
		}

		static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			try
			{
				string title = "Obbenix Unhandled Exception";
				string message = title + Environment.NewLine + ((e.ExceptionObject != null) ? e.ExceptionObject.ToString() : "UNKNOWN");

				// When the runtime is terminating, a plain MessageBox is used; otherwise the
				// localized exception dialog also shows the exception type.
				if (e.IsTerminating)
				{
					MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				else
				{
					TzFormException.ShowMessage(TzLocalization.CreateText(520052, "Obbenix Unhandled Exception"), message, e.ExceptionObject == null ? "" : TzLocalization.CreateText(520053, "Exception Type: '{0}'", e.ExceptionObject.GetType()));
				}
			}
			catch (Exception ex)
			{
				// Fatal error, the application is broken.
				MessageBox.Show(ex.Message, "Fatal Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				// Exit is requested only for terminating exceptions, even when showing the message
				// failed.
				if (e.IsTerminating)
				{
					Application.Exit();
				}
			}
		}

		static void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e)
		{
			// Ending the message loop lets Main continue, save the config and release the mutex
			// before the session closes.
			Application.Exit();
		}
	}
}
