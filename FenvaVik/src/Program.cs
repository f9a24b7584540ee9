using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;
using IxtaVik;
using JalraRex;

namespace FenvaVik
{
    public class Program
    {
        static string instance = string.Empty;
        static bool isAutoClose = false;
        static bool noStart = false;
        static bool debug = false;
        static int PID = 0;
        static DateTime startTime = DateTime.Now;

        [STAThread]
        static int Main(string[] args)
        {
            try
            {
                Application.ThreadException += Application_ThreadException;
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

                List<string> listArgs = new List<string>(args);

                foreach (string arg in listArgs)
                {
                    if (arg.StartsWith("-instance=") || arg.StartsWith("/instance="))
                    {
                        // Both prefixes are 10 characters, so the value starts right after '='.
                        // For example "-instance=main" gives "MAIN". An empty value leaves the
                        // instance empty, which later means auto-start instances run.
                        instance = arg.Substring(10).ToUpper();
                    }
                    else if (arg == "-autoClose")
                    {
                        isAutoClose = true;
                    }
                    else if (arg == "-nostart")
                    {
                        noStart = true;
                    }
                    else if (arg == "-debug" || arg == "-d")
                    {
                        debug = true;
                    }

                    else if (arg.StartsWith("-PID=") || arg.StartsWith("/PID="))
                    {
                        int pid = 0;
                        // Both "-PID=" and "/PID=" are 5 characters long. A value that does not
                        // parse leaves PID at 0, which disables parent watching.
                        if (Int32.TryParse(arg.Substring(5).ToUpper(), out pid))
                        {
                            PID = pid;
                        }
                    }

                }

                // Service mode hands control to the service host and never reaches SubMain, so the
                // other switches are not acted on here.
                if (listArgs.Contains("-service") || listArgs.Contains("-s"))
                {
                    ServiceBase.Run(new TzServerService());
                    return 1;
                }

                return SubMain(listArgs);
            }
            catch (Exception ex)
            {
                // This is the last resort when startup fails, so it writes straight to a fixed
                // file and avoids the server logger, which may not be initialised.
                File.AppendAllText(@"C:\ObbenixLog.txt", string.Format("{0}\tEXCEPTION: {1}{2}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ffff"), ex.Message, Environment.NewLine));
                if (InvisibleForm.IsInteractive)
                {
                    MessageBox.Show(null, ex.Message, "FenvaVik Exception", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return -1;
            }
            finally
            {
                // Temp cleanup runs on every exit path, including service mode and failures.
                TzUtils.ClearTemp(true);
            }
        }

        /// <summary>
        /// Kept out of Main so the handlers hooked there are already in place before this method's
        /// body, and the types it uses, are loaded.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static int SubMain(List<string> listArgs)
        {
            Application.EnableVisualStyles();
            Application.DoEvents();
            TzTypesSettings.ServerInstance = instance;
            TzTypesSettings.isDebugMode = debug;
            TzLocalization.Load(TzTypesSettings.Language);

            if (listArgs.Contains("-checksql"))
            {
                try
                {
                    using (TzSQLManager sqlManager = new TzSQLManager())
                    {
                        foreach (ObbenixInstance instance in TzServer.Settings.Instances)
                        {
                            foreach (ObbenixSQLServer sqlTarget in instance.DBSettings.Servers)
                            {
                                if (sqlManager.Connect(sqlTarget.Name, sqlTarget.SSPI, sqlTarget.Login, sqlTarget.Password, null) == null)
                                {
                                    sqlManager.Disconnect();
                                    // A server that answers with a major version below 10 aborts
                                    // the check with code 25001. A connection that fails is
                                    // skipped. Any exception falls through to normal startup
                                    // instead of returning.
                                    if (sqlManager.SqlProductVersion.Major < 10)
                                    {
                                        return 25001;
                                    }
                                }
                            }
                        }
                    }
                    return 0;
                }
                catch (Exception)
                {
                }
            }

            if (listArgs.Contains("-install") || listArgs.Contains("-i"))
            {
                try
                {
                    var settings = TzSettings.LoadSettings<TzServerSettings>();
                    // Installing is a no-op returning 0 when settings already exist. A fresh
                    // install returns 1.
                    if (settings.Exists)
                    {
                        return 0;
                    }

                    var serverSettings = TzServer.Settings;
                    serverSettings.IsInstallMode = true;
                    serverSettings.StopService();
                    using (TzServer server = new TzServer(false))
                    {
                        server.SetSettings();
                    }
                }
                catch (Exception ex)
                {
                    InvisibleForm.ShowMessage(ex.StackTrace, ex.Message);
                }
                return 1;
            }
            else if (listArgs.Contains("-uninstall") || listArgs.Contains("-u"))
            {
                try
                {
                    var settings = TzSettings.LoadSettings<TzServerSettings>();
                    // Uninstalling returns 0 when there is nothing to delete, and 1 otherwise,
                    // even after a reported error.
                    if (!settings.Exists)
                    {
                        return 0;
                    }
                    settings.Delete();
                }
                catch (Exception ex)
                {
                    InvisibleForm.ShowMessage(ex.StackTrace, ex.Message);
                }
                return 1;
            }
            else if (listArgs.Contains("-configure") || listArgs.Contains("-cfg") || listArgs.Contains("-c"))
            {
                TzServer.Settings.IsInstallMode = true;
                using (TzFormServiceManager fsm = new TzFormServiceManager())
                {
                    Application.Run(fsm);
                }
                return 1;
            }
            else if (listArgs.Contains("-server") || listArgs.Contains("-srv") || !string.IsNullOrEmpty(TzTypesSettings.ServerInstance))
            {
                TzTypesSettings.IsServerMode = true;
            }


            // Outside server mode this process only starts the installed service and exits with 0.
            // With no service, server mode is switched on only in an interactive session;
            // otherwise the process continues without server mode.
            if (!TzTypesSettings.IsServerMode)
            {
                string message = string.Empty;
                ServiceController service = TzServer.Settings.FindService();
                if (service != null)
                {
                    if (service.Status != ServiceControllerStatus.Running)
                    {
                        if (TzServiceManager.StartService(service, ref message))
                        {
                            if (InvisibleForm.IsInteractive)
                            {
                                InvisibleForm.ShowMessage(TzLocalization.CreateText(510003, "Service started successfully"), TzLocalization.CreateText(510002, "Starting FenvaVik"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                            }
                        }
                        else
                        {
                            if (InvisibleForm.IsInteractive)
                            {
                                InvisibleForm.ShowMessage(message, TzLocalization.CreateText(510002, "Starting FenvaVik"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                        }
                    }
                    else
                    {
                        if (InvisibleForm.IsInteractive)
                        {
                            InvisibleForm.ShowMessage(TzLocalization.CreateText(510004, "Service allready started"), TzLocalization.CreateText(510002, "Starting FenvaVik"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                    }
                    return 0;
                }
                else
                {
                    if (InvisibleForm.IsInteractive)
                    {
                        InvisibleForm.ShowMessage(TzLocalization.CreateText(510005, "Service not found. FenvaVik try running without service"), TzLocalization.CreateText(510002, "Starting FenvaVik"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        TzTypesSettings.IsServerMode = true;
                    }
                }
            }

            // Only one server may hold the mutex. A second launch reports this and exits with 0.
            if (TzUtils.ExistMutex(TzTypesSettings.ServerMutexName))
            {
                InvisibleForm.ShowMessage(TzLocalization.CreateText(510000, "FenvaVik allready started"), TzLocalization.CreateText(510002, "Starting FenvaVik"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return 0;
            }

            if (PID != 0)
            {
                // Watches the parent process given by -PID and closes the message loop once it
                // exits. The one-second wait keeps rechecking HasExited. The finally block exits
                // even when the wait throws.
                ThreadPool.QueueUserWorkItem(delegate (Object x)
                {
                    Process process = null;
                    try
                    {
                        process = Process.GetProcessById(PID);
                        // When no process has this id, the lookup throws instead of returning
                        // null. That exception is logged, and watching stops.
                        if (process == null)
                        {
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        TzServer.LogException(null, ex, true);
                        return;
                    }

                    try
                    {
                        while (!process.HasExited)
                        {
                            if (process.WaitForExit(1000))
                            {
                                break;
                            }
                        }
                    }
                    finally
                    {
                        Application.Exit();
                    }
                });
            }

            using (TzServer server = new TzServer())
            {
                server.noStart = noStart;
                server.AutoClose = isAutoClose;
                server.SafeStart();

                List<string> instanceForRun = new List<string>();
                // Instances are started in-process only when no single instance was requested. The
                // same list is stopped after the message loop ends, even if it ended by an
                // exception.
                if (TzTypesSettings.ServerInstance == string.Empty)
                {
                    List<ObbenixInstance> obbenixInstances = ObbenixInstanceHelper.GetInstances();
                    foreach (ObbenixInstance ti in obbenixInstances)
                    {
                        if (ti.IsInstance && ti.AutoStart && !string.IsNullOrEmpty(ti.Name))
                        {
                            instanceForRun.Add(ti.Name);
                        }
                    }
                }

                foreach (string instanceName in instanceForRun)
                {
                    string messageForRun;
                    ObbenixInstanceHelper.StartInstance(instanceName, out messageForRun);
                }

                try
                {
                    // Blocks until Application.Exit, which is also triggered by the parent
                    // watcher.
                    Application.Run(server);
                }
                finally
                {
                    foreach (string instanceName in instanceForRun)
                    {
                        string messageForStop;
                        ObbenixInstanceHelper.StopInstance(instanceName, out messageForStop);
                    }
                }
            }

            return 1;
        }

        static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            try
            {
                TzServer.LogException("Application_ThreadException", e.Exception, true);

                if (InvisibleForm.IsInteractive)
                {
                    MessageBox.Show(null, e.Exception.Message, "FenvaVik Application ThreadException", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                string desc = TzLocalization.CreateText(510025, "Message: {0}{2}Stack: {1}", e.Exception.Message, e.Exception.StackTrace, Environment.NewLine);
            }
            catch (Exception ex)
            {
                // This fallback file write applies only if logging or the dialog itself throws.
                File.AppendAllText(@"C:\ObbenixLog.txt", string.Format("{0}\tEXCEPTION: {1}{2}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ffff"), ex.Message, Environment.NewLine));
            }
        }

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                Exception exception = null;
                if (e.ExceptionObject is Exception)
                {
                    exception = e.ExceptionObject as Exception;

                    TzServer.LogException("CurrentDomain_UnhandledException", exception, true);
                    if (InvisibleForm.IsInteractive)
                    {
                        MessageBox.Show(null, exception.Message, "FenvaVik CurrentDomain UnhandledException", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                else
                {
                    // Non-Exception throw objects are wrapped so the code below can still read
                    // Message and StackTrace. They are not logged or shown.
                    exception = new NotSupportedException("Unknown Unhandled Exception: " + e.ExceptionObject.ToString());
                }

                string desc = TzLocalization.CreateText(510025, "Message: {0}{2}Stack: {1}", exception.Message, exception.StackTrace, Environment.NewLine);
                
            }
            catch (Exception ex)
            {
                File.AppendAllText(@"C:\ObbenixLog.txt", string.Format("{0}\tEXCEPTION: {1}{2}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ffff"), ex.Message, Environment.NewLine));
            }
            finally
            {
                // The process dies after this handler, so a restart is attempted only when the
                // runtime reports that it is terminating.
                if (e.IsTerminating)
                {
                    // Restart only if the process has run longer than one second, so a crash
                    // during startup cannot turn into an endless relaunch loop.
                    if (DateTime.Now.Subtract(startTime).TotalSeconds > 1)
                    {
                        TzServer server = TzServer.Instance;
                        // With no running server instance there are no clients to warn, so the
                        // restart happens at once; otherwise clients get 15 seconds after the
                        // broadcast below.
                        int secDelay = server == null ? 0 : 15;
                        string message = string.Format("FenvaVik is terminating. Restarting after {0} sec...", secDelay);
                        TzServer.LogMessage(null, message);
                        if (server != null)
                        {
                            server.SendMessageAll(message);
                        }
                        Thread.Sleep(TimeSpan.FromSeconds(secDelay));
                        // A service is restarted through the service manager. Otherwise the
                        // executable is relaunched directly.
                        if (TzServer.Settings.IsService)
                        {
                            TzServer.LogMessage(null, "RestartObbenixService ...");
                            string error;
                            if (!TzUtility.RestartObbenixService(true, out error, false))
                            {
                                TzServer.LogMessage(null, string.Format("RestartObbenixService error : {0}", error));
                            }
                            else
                            {
                                TzServer.LogMessage(null, "RestartObbenixService OK");
                            }
                        }
                        else
                        {
                            // The first command-line entry is the executable path, so it is split
                            // off and the rest rejoined with spaces to relaunch with the same
                            // switches. Arguments that contained spaces are not requoted.
                            List<string> arguments = new List<string>(Environment.GetCommandLineArgs());
                            string tsFileName = arguments[0];
                            arguments.RemoveAt(0);
                            string tsArguments = string.Join(" ", arguments);
                            TzServer.LogMessage(null, string.Format("Run '{0} {1}'...", tsFileName, tsArguments));
                            Process.Start(tsFileName, tsArguments);
                            TzServer.LogMessage(null, "Run OK");
                        }
                    }
                }
            }
        }
    }
}
