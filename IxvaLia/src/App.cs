/*
 * Runs a console-hosted OWIN REST server and keeps it restartable while the process lives. The App
 * constructor reads command-line arguments into GlobalSettings, refreshes the web app folder from
 * a zip, seeds settings files from embedded resources, and starts a named-pipe listener on a
 * background task. Run optionally attaches to a parent process and queues HostRest at most once,
 * using the hosting flag. HostRestCore then binds the certificate and runs one server per pass
 * until mreWeb is set, and rebuilds it from current settings while running stays true. Pipe
 * messages update the settings and schedule a timer that calls Run, which signals the live server
 * to restart; Exit stops everything and releases WaitExit.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Owin.Hosting;
using Microsoft.Owin.Hosting.Engine;
using IxtaVik;
using IxtaVik.HttpsManager;

namespace IxvaLia
{
    static class ZipArchiveExtensions
    {
        /// <summary>
        /// Extracts all of the files in the ZIP archive to the specified target directory on the file system...
        /// </summary>
        /// <param name="archive">The ZIP archive to extract files from.</param>
        /// <param name="destinationDirectoryName">The path to the destination directory on the file
        /// system...</param>
        /// <param name="overwrite">True to overwrite files; false otherwise.</param>
        public static void ExtractToDirectory(this ZipArchive archive, string destinationDirectoryName, bool overwrite)
        {
            // With overwrite off, this defers to the framework extraction, which throws if a
            // target file already exists.
            if (!overwrite)
            {
                archive.ExtractToDirectory(destinationDirectoryName);
                return;
            }

            // Records directories already ensured, so each distinct folder is checked and created
            // once; the compare ignores case, as Windows paths do.
            var dirs = new HashSet<string>(StringComparer.OrdinalIgnoreCase);


            foreach (var file in archive.Entries)
            {
                // FullName is relative to the archive root, so an entry "css/site.css" lands under
                // the destination's css folder.
                string pathName = Path.Combine(destinationDirectoryName, file.FullName);
                string pathDir = Path.GetDirectoryName(pathName);
                if (!dirs.Contains(pathDir))
                {
                    if (!Directory.Exists(pathDir))
                    {
                        Directory.CreateDirectory(pathDir);
                    }
                    dirs.Add(pathDir);
                }

                // Entries with an empty Name are directory entries, whose folder was already
                // created above; only file entries are written, replacing existing files.
                if (file.Name != "")
                    file.ExtractToFile(pathName, true);

            }
        }
    }

    internal class App
    {
        /// <summary>
        /// Stop signal for the current server. HostRestCore resets it at the start of each pass, so
        /// a Set either restarts the server (running still true) or ends hosting (after Exit).
        /// </summary>
        readonly ManualResetEvent mreWeb = new ManualResetEvent(false);
        IDisposable webServer;
        /// <summary>
        /// Set by Run when a PID is given; while it is non-null the hosting loop watches this
        /// process and ends the program when it exits.
        /// </summary>
        Process _parentProcess = null;
        /// <summary>
        /// Cleared only by Exit; both loops in HostRestCore test it, so once it is false no new
        /// server is started.
        /// </summary>
        bool running = true;
        CancellationTokenSource cts = new CancellationTokenSource();
        /// <summary>
        /// Either 0 or 1, swapped atomically by Run and reset by HostRest, so at most one hosting
        /// thread is queued at a time.
        /// </summary>
        int hosting;
        System.Threading.Timer restartTimer;

        /// <summary>
        /// Bumped for each scheduled restart; a timer callback restarts only if its captured ID
        /// still equals this, so only the newest request in a burst acts.
        /// </summary>
        int timerID;

        readonly ManualResetEvent exitEvent = new ManualResetEvent(false);
        internal void WaitExit()
        {
            exitEvent.WaitOne();
        }
        /// <summary>
        /// Clears running before setting mreWeb, so the hosting loop wakes, sees running false and
        /// starts no new server; the pipe loop tests the token only between connections.
        /// </summary>
        internal void Exit()
        {
            cts.Cancel();
            running = false;
            mreWeb.Set();
            exitEvent.Set();
            Application.Exit();
        }

        /// <summary>
        /// Prepares settings and files but starts no server; Run must be called for hosting to
        /// begin.
        /// </summary>
        public App()
        {
            System.Windows.Forms.Application.ThreadException += Application_ThreadException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;


            Console.ForegroundColor = ConsoleColor.Green;
            Console.WriteLine(@"IxvaLia");
            Console.ResetColor();

            TzTypesSettings.OnLogMessage = OnLogMessage;
            TzTypesSettings.OnLogException = OnLogException;

            // Must be set before WebAppZip or IxvaLiaDocPath is read, since both are built from
            // AppPath.
            GlobalSettings.AppPath = Application.StartupPath;

            int PID = 0;

            // SingleOrDefault throws if more than one INSTANCE= argument is given. "INSTANCE=Lab"
            // sets instance "Lab"; "INSTANCE=" sets an empty instance, which is logged as default.
            string instance = Environment.GetCommandLineArgs().SingleOrDefault(a => a.StartsWith("INSTANCE=", StringComparison.OrdinalIgnoreCase));
            if (!string.IsNullOrWhiteSpace(instance))
            {
                instance = instance.Substring(instance.IndexOf('=') + 1);
                if (string.IsNullOrWhiteSpace(instance))
                    instance = string.Empty;

                GlobalSettings.ServerInstance = instance;

                Logger.LogInfo($"Server Instance: {(string.IsNullOrWhiteSpace(instance) ? "default" : GlobalSettings.ServerInstance)}");
            }

            Logger.LogInfo($"{OSVersionInfo.GetInfo()}");
            Logger.LogInfo($"Product Version: {TzTypesSettings.ProductVersion}\tTypes Version: {TzUtils.GetFileVersion()}");

            // Each argument is matched by keyword or prefix, ignoring case, and the first match
            // moves on to the next argument; an empty ADDRESS= or a non-numeric PORT= or
            // SERVERPORT= matches nothing and is ignored.
            foreach (var argument in Environment.GetCommandLineArgs())
            {
                if (TzIxtaVikHelper.EqualNoCase(argument, "HTTP"))
                {
                    GlobalSettings.HTTPS = false;
                    Logger.LogInfo("Command arguments: HTTP");
                    continue;
                }
                if (TzIxtaVikHelper.EqualNoCase(argument, "USESSL"))
                {
                    GlobalSettings.UseSSL = true;
                    Logger.LogInfo("Command arguments: USESSL");
                    continue;
                }
                if (TzIxtaVikHelper.EqualNoCase(argument, "HOSTWEBAPP"))
                {
                    GlobalSettings.HostWebApp = true;
                    Logger.LogInfo("Command arguments: HOSTWEBAPP");
                    continue;
                }

                if (argument.StartsWith("ADDRESS=", StringComparison.OrdinalIgnoreCase))
                {
                    string s = argument.Substring(argument.IndexOf('=') + 1);
                    if (!string.IsNullOrEmpty(s))
                    {
                        Logger.LogInfo("Command arguments: ADDRESS = " + s);
                        GlobalSettings.Address = s;
                        continue;
                    }
                }

                if (argument.StartsWith("PORT=", StringComparison.OrdinalIgnoreCase))
                {
                    // TryParse overwrites iPort, so the initial value is no fallback; an
                    // out-of-range value such as PORT=70000 is replaced with the default by the
                    // Port setter.
                    int iPort = TzTypesSettings.RestApiPort;
                    if (int.TryParse(argument.Substring(argument.IndexOf('=') + 1), out iPort))
                    {
                        Logger.LogInfo("Command arguments: PORT = " + iPort);
                        GlobalSettings.Port = iPort;
                        continue;
                    }
                }


                if (argument.StartsWith("PID=", StringComparison.OrdinalIgnoreCase))
                {
                    if (int.TryParse(argument.Substring(argument.IndexOf('=') + 1), out PID))
                    {
                        Logger.LogInfo("Command arguments: PID = " + PID);
                        continue;
                    }
                }
                // SERVERIP and CERTTHUMBPRINT take the rest of the argument unchanged, including
                // an empty value.
                if (argument.StartsWith("SERVERIP=", StringComparison.OrdinalIgnoreCase))
                {
                    GlobalSettings.ServerIP = argument.Substring(argument.IndexOf('=') + 1);
                    Logger.LogInfo("Command arguments: SERVERIP = " + GlobalSettings.ServerIP);
                    continue;
                }
                if (argument.StartsWith("SERVERPORT=", StringComparison.OrdinalIgnoreCase))
                {
                    int iport = 0;
                    if (int.TryParse(argument.Substring(argument.IndexOf('=') + 1), out iport))
                    {
                        GlobalSettings.ServerPort = iport;
                        Logger.LogInfo("Command arguments: SERVERPORT = " + iport);
                        continue;
                    }
                }
                if (argument.StartsWith("CERTTHUMBPRINT=", StringComparison.OrdinalIgnoreCase))
                {
                    GlobalSettings.CertThumbprint = argument.Substring(argument.IndexOf('=') + 1);
                    Logger.LogInfo("Command arguments: CERTTHUMBPRINT = " + GlobalSettings.CertThumbprint);
                    continue;
                }
            }

            // Unzip WebApp: upgrade version
            if (File.Exists(GlobalSettings.WebAppZip))
            {
                // Clear up

                Logger.LogInfo("Delete old WebApp...");

                // A present zip means an upgrade: everything under WebAppRoot is removed except
                // the Settings folder, so user settings survive. Every start that finds the zip
                // repeats this.
                if (Directory.Exists(GlobalSettings.WebAppRoot))
                {
                    foreach (var folder in Directory.GetDirectories(GlobalSettings.WebAppRoot, "*", SearchOption.TopDirectoryOnly))
                    {
                        // A failure on one item is logged and skipped, so a locked file or folder
                        // does not stop the upgrade.
                        try
                        {
                            if (!TzIxtaVikHelper.EqualNoCase(folder, GlobalSettings.SettingsFolder))
                            {
                                Directory.Delete(folder, true);
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.LogError(string.Format("Can't delete folder: {0}\n Exception: {1}", folder, e.Message));
                        }
                    }
                    foreach (var file in Directory.GetFiles(GlobalSettings.WebAppRoot))
                    {
                        try
                        {
                            File.Delete(file);
                        }
                        catch (Exception e)
                        {
                            Logger.LogError(string.Format("Can't delete folder: {0}\n Exception: {1}", file, e.Message));
                        }
                    }
                }

                // If extraction fails part way, the error is logged and startup carries on with
                // whatever was extracted.
                try
                {
                    Logger.LogInfo("Unzip WebApp ... ");
                    using (ZipArchive archive = ZipFile.Open(GlobalSettings.WebAppZip, ZipArchiveMode.Read))
                    {
                        // Extract To PC
                        archive.ExtractToDirectory(GlobalSettings.WebAppRoot, true);
                    }
                    Logger.LogInfo("OK");
                }
                catch (Exception ex)
                {
                    Logger.LogError(string.Format("Unzip failed \n Exception: {0}", ex.Message));
                }
            }

            // Created after the upgrade step, so it exists on a first run too; the seed files
            // below are written into it.
            if (!Directory.Exists(GlobalSettings.SettingsFolder))
            {
                Logger.LogInfo("Create Settings Folder... ");
                Directory.CreateDirectory(GlobalSettings.SettingsFolder);
                Logger.LogInfo("OK");
            }

            // Create Contact Data File
            if (!File.Exists(GlobalSettings.ContactFile))
            {
                // Seeded only when missing, so edited files are kept. The resource name must match
                // an embedded resource exactly.
                Logger.LogInfo("Create Contact File... ");

                Assembly asm = Assembly.GetExecutingAssembly();
                string resourceName = "IxvaLia.Settings.Contact.json";

                using (var s = asm.GetManifestResourceStream(resourceName))
                {
                    using (var fileStream = File.OpenWrite(GlobalSettings.ContactFile))
                    {
                        s.CopyTo(fileStream);
                    }
                }
                Logger.LogInfo("OK");

            }

            if (!File.Exists(GlobalSettings.LogoFilePath))
            {
                Logger.LogInfo("Create Logo File... ");

                Assembly asm = Assembly.GetExecutingAssembly();
                string resourceName = "IxvaLia.Settings.companyLogoBig.png";

                using (var s = asm.GetManifestResourceStream(resourceName))
                {
                    using (var fileStream = File.OpenWrite(GlobalSettings.LogoFilePath))
                    {
                        s.CopyTo(fileStream);
                    }
                }
                Logger.LogInfo("OK");
            }
            // End of Website Setting Folders


            Logger.LogInfo($"Run REST Server");

            //Capture CTRL + C
            Console.CancelKeyPress += new ConsoleCancelEventHandler(Console_CancelKeyPress);

            Console.WriteLine("[Press CTRL+C to exit]");

            // The listener runs on the thread pool; the token only stops the task from starting if
            // it is already cancelled.
            Task.Run(() => { PipeListen(); }, cts.Token);
        }

        /// <summary>
        /// Serves one client per connection: reads a single line, replies with the success code,
        /// then handles Close or a settings message. The pipe name ends with this process's ID, so
        /// each instance has its own pipe.
        /// </summary>
        void PipeListen()
        {
            if (cts.IsCancellationRequested)
                return;

            while (!cts.IsCancellationRequested)
            {
                // A fresh server instance each pass; leaving the using block closes the connection
                // before the next wait.
                using (var server = new NamedPipeServerStream(GlobalSettings.PIPE, PipeDirection.InOut))
                {
                    server.WaitForConnection();

                    var sr = new StreamReader(server);
                    var sw = new StreamWriter(server);

                    var command = sr.ReadLine();
                    // Continuing still disposes this pipe through the using block before a new one
                    // is created.
                    if (command == null)
                        continue;

                    // The reply goes out before the command is handled, so it does not report
                    // whether the command worked and the client never waits on a restart.
                    sw.Write(TzCommandError.Success);
                    sw.Flush();

                    // The command is compared with the enum member's name. Unlike Exit, this
                    // leaves running, mreWeb and exitEvent untouched.
                    if (command == Msg.Close.ToString())
                    {
                        Logger.LogInfo("Application.Exit");
                        Application.Exit();
                        return;
                    }

                    // A null line from a client that closed without writing was skipped above.
                    if (command.Contains(nameof(TzRestSettings)))
                    {
                        // The line is deserialized into a fresh settings object, and each field is
                        // copied into GlobalSettings, with a log line only when it differs. A
                        // running server picks up the changes only on its next pass.
                        var featureSettings = new TzRestSettings();
                        TzIxtaVikHelper.Deserialize(featureSettings, command);

                        {
                            if (featureSettings.ServerInstance != GlobalSettings.ServerInstance)
                            {
                                GlobalSettings.ServerInstance = featureSettings.ServerInstance;
                                Logger.LogInfo($"Server Instance: {(string.IsNullOrWhiteSpace(GlobalSettings.ServerInstance) ? "default" : GlobalSettings.ServerInstance)}");
                            }
                            if (featureSettings.Address != GlobalSettings.Address)
                            {
                                Logger.LogInfo("Rest Address = " + featureSettings.Address);
                                GlobalSettings.Address = featureSettings.Address;
                            }

                            // The Port setter replaces out-of-range values, so a message with Port
                            // 0 stores the default and logs a change again on every such message.
                            if (featureSettings.Port != GlobalSettings.Port)
                            {
                                Logger.LogInfo("Rest Port = " + featureSettings.Port);
                                GlobalSettings.Port = featureSettings.Port;
                            }

                            if (featureSettings.ServerIP != GlobalSettings.ServerIP)
                            {
                                Logger.LogInfo("Server IP = " + featureSettings.ServerIP);
                                GlobalSettings.ServerIP = featureSettings.ServerIP;
                            }
                            if (featureSettings.ServerPort != GlobalSettings.ServerPort)
                            {
                                Logger.LogInfo("Server Port = " + featureSettings.ServerPort);
                                GlobalSettings.ServerPort = featureSettings.ServerPort;
                            }
                            if (featureSettings.CertThumbprint != GlobalSettings.CertThumbprint)
                            {
                                Logger.LogInfo("CertThumbprint = " + featureSettings.CertThumbprint);
                                GlobalSettings.CertThumbprint = featureSettings.CertThumbprint;
                            }
                            if (featureSettings.HOST_WEB_APP != GlobalSettings.HostWebApp)
                            {
                                Logger.LogInfo("Host Web App = " + featureSettings.HOST_WEB_APP.ToString());
                                GlobalSettings.HostWebApp = featureSettings.HOST_WEB_APP;
                            }
                            if (featureSettings.HTTPS != GlobalSettings.HTTPS)
                            {
                                Logger.LogInfo($"Use {(featureSettings.HTTPS ? "HTTPS" : "HTTP")}");
                                GlobalSettings.HTTPS = featureSettings.HTTPS;
                            }
                            if (featureSettings.USESSL != GlobalSettings.UseSSL)
                            {
                                Logger.LogInfo("Use SSL = " + featureSettings.USESSL.ToString());
                                GlobalSettings.UseSSL = featureSettings.USESSL;
                            }
                        }

                        // Restart Web Application

                        if (featureSettings.RestartDelay > 0)
                        {
                            // The delay is in milliseconds; a delay of 0 or less applies the
                            // settings without a restart.
                            Logger.LogInfo($"Restart: {featureSettings.RestartDelay}ms");

                            // Example: two messages each with a 1000 ms delay arrive 500 ms apart.
                            // The first timer gets ID 1 and the second ID 2; a callback of the
                            // first that still runs sees 2 and skips. Period 0 makes each timer
                            // fire once.
                            timerID++;
                            restartTimer?.Dispose();
                            restartTimer = new System.Threading.Timer((state) =>
                            {
                                var _msgId = (int)state;
                                if (timerID == _msgId)
                                {
                                    Logger.LogInfo("Run restart");
                                    // PID 0 skips the parent lookup; Run either starts hosting or
                                    // signals the live server to restart.
                                    Run(0);
                                }
                                else
                                {
                                    Logger.LogInfo("Restart skipped");
                                }
                            }, timerID, featureSettings.RestartDelay, 0);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// A nonzero PID attaches to that process as the parent; if it cannot be found,
        /// GetProcessById throws, the error is logged and the program exits with code 1.
        /// </summary>
        internal void Run(int PID = 0)
        {
            if (PID != 0)
            {
                // Kill the Process if the ParentProcess get killed
                _parentProcess = null;

                try
                {
                    _parentProcess = Process.GetProcessById(PID);
                }
                catch (Exception e)
                {
                    Logger.LogError("Exception: " + e.Message);
                }

                if (_parentProcess == null)
                {
                    Logger.LogError($"Error: Parent process not found");
                    Environment.Exit(1);
                }

                Logger.LogInfo($"Parent process: ID={_parentProcess.Id}, Name={_parentProcess.ProcessName}.exe");

            }

            // Only a caller that finds hosting at 0 sets it to 1 and queues HostRest; a call
            // during hosting sets mreWeb, so the current server stops and the loop builds a new
            // one from current settings.
            if (Interlocked.CompareExchange(ref hosting, 1, 0) == 0)
            {
                ThreadPool.QueueUserWorkItem(HostRest);
            }
            else
            {
                mreWeb.Set();
            }

        }

        /// <summary>
        /// Entry point on the thread pool. The catch logs the innermost exception with its stack
        /// trace, and the finally resets hosting so a later Run queues a fresh host.
        /// </summary>
        void HostRest(object state)
        {
            try
            {
                // A thread's name can be set only once, so a pool thread that is reused and
                // already named is left as it is.
                if (string.IsNullOrEmpty(Thread.CurrentThread.Name))
                {
                    Thread.CurrentThread.Name = "HostRest Thread";
                }
                HostRestCore();
            }
            catch (Exception ex)
            {
                ex = ex.GetBaseException();
                string message = ex.Message;

                message = message + Environment.NewLine + ex.StackTrace;

                Logger.LogError($"App Exception: {message}");


            }
            finally
            {
                Interlocked.Exchange(ref hosting, 0);
            }
        }

        /// <summary>
        /// Each pass of the outer loop builds one server from the current settings and runs it
        /// until mreWeb is set or the parent exits.
        /// </summary>
        void HostRestCore()
        {
            while (running)
            {

                // Drops any signal raised before this pass, so only a Set from now on stops the
                // new server.
                mreWeb.Reset();

                // Create Webserver
                string protocol = GlobalSettings.HTTPS ? @"https" : "http";
                string BaseAddress = string.Format($@"{protocol}://{GlobalSettings.Address}:{GlobalSettings.Port}");

                try
                {
                    // The certificate binding covers all addresses on the REST port.
                    var listenLocation = new IPEndPoint(IPAddress.Any, GlobalSettings.Port);
                    var certRepo = new HttpsCertificateRepository();

                    // Only bindings with this app ID on this port are considered.
                    var binding = certRepo.Query()
                        .Where(x =>
                            x.AppId == TzTypesSettings.RestID &&
                            x.IpPort.Port == GlobalSettings.Port)
                        .ToList();

                    // The bindings are kept only if there is exactly one and its thumbprint
                    // matches, ignoring case. Otherwise all are deleted and one is added from the
                    // personal (My) store; an empty thumbprint leaves no binding.
                    if (binding.Count != 1 ||
                        !TzIxtaVikHelper.EqualNoCase(binding[0].Thumbprint, GlobalSettings.CertThumbprint))
                    {
                        if (binding.Count > 0)
                        {
                            foreach (var b in binding)
                            {
                                certRepo.Delete(b.IpPort);
                            }
                        }
                        if (!string.IsNullOrEmpty(GlobalSettings.CertThumbprint))
                        {
                            certRepo.Bind(new CertificateBinding(
                                certificateHash: GlobalSettings.CertThumbprint,
                                certificateStoreName: StoreName.My,
                                applicationId: TzTypesSettings.RestID,
                                ipPort: listenLocation));
                        }
                    }

                    // Disposing at the end of the using block stops the listener before the next
                    // pass starts a new one on the same address.
                    using (webServer = WebApp.Start<Startup>(url: BaseAddress))
                    {
                        Logger.LogInfo($"Server starts at: {BaseAddress}", ConsoleColor.Yellow);

                        while (running) // Keep going checking if we should close
                        {
                            // With a parent, the parent's exit is checked every second and mreWeb
                            // is polled between checks; if the parent exits, the whole program
                            // ends with code 0.
                            if (_parentProcess != null)
                            {
                                bool keepGoing = true;
                                var process = _parentProcess;

                                while (!process.HasExited)
                                {
                                    if (process.WaitForExit(1000))
                                    {
                                        break;
                                    }

                                    if (mreWeb.WaitOne(0))
                                    {
                                        keepGoing = false;
                                        break;
                                    }
                                }

                                // keepGoing is false only when mreWeb was set, so the server is
                                // disposed and the outer loop restarts or ends it.
                                if (!keepGoing)
                                    break;

                                Environment.Exit(0);
                                return;
                            }

                            // Without a parent, the loop waits up to a second per turn for the
                            // stop signal.
                            if (mreWeb.WaitOne(1000))
                            {
                                break;
                            }
                        }
                        Logger.LogInfo($"Done server");
                    }
                }
                finally
                {
                    // Cleared even on failure; an exception ends the hosting loop, and HostRest then
                    // clears hosting so Run starts a fresh hosting thread next time.
                    webServer = null;
                }
            }
        }

        /// <summary>
        /// Only logs; it does not stop the runtime from ending the process after an unhandled
        /// exception.
        /// </summary>
        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (e.ExceptionObject is Exception)
            {
                Exception ex = e.ExceptionObject as Exception;
                ex = ex.GetBaseException();

                Logger.LogError($"UnhandledException: {ex.Message}");
            }
            else
            {
                Logger.LogError($"UnhandledException: {e.ExceptionObject.ToString()}");
            }
        }

        /// <summary>
        /// Logs the outer message, and also the innermost message when the exception wraps another.
        /// </summary>
        void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            Exception ex = e.Exception.GetBaseException();

            Logger.LogError($"ThreadException: {e.Exception.Message}");

            if (ex != e.Exception)
            {
                Logger.LogError($"BaseException: {ex.Message}");
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void OnLogMessage(string source, string message)
        {
            // The source is left-aligned and padded to 60 characters, so "Db" is followed by 58
            // spaces, then a tab and the message.
            Logger.LogInfo("{0,-60}\t{1}", source, message);
        }


        /// <summary>
        /// Logs the innermost exception. Each new line in the message and stack trace is followed
        /// by a tab, so the whole block stays indented under the source line.
        /// </summary>
        void OnLogException(string source, Exception ex, bool assert = false)
        {
            ex = ex.GetBaseException();

            StringBuilder sb = new StringBuilder();

            var msg = ex.Message;
            sb.Append(msg.Replace(Environment.NewLine, Environment.NewLine + "\t"));
            if (!string.IsNullOrEmpty(ex.StackTrace))
                sb.Append(string.Format("{0}\tSTACKTRACE:{0}\t{1}", Environment.NewLine, ex.StackTrace.Replace(Environment.NewLine, Environment.NewLine + "\t")));

            Logger.LogError("{1}{0}\tEXCEPTION:{2}{0}", Environment.NewLine, source, sb.ToString());
        }

        private void Console_CancelKeyPress(object sender, ConsoleCancelEventArgs e)
        {
            Exit();
            // Cancelling stops Ctrl+C from ending the process at once, so shutdown runs through
            // Exit and WaitExit returns.
            e.Cancel = true;
        }
    }
}
