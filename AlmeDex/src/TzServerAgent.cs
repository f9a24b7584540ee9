/*
 * Runs a tray agent that logs in to a server as a system client, shows the server's run state
 * through a notify icon and a context menu, and passes administrative requests through to the
 * server. Init builds the menu and icon, and Start opens a pipe listener, logs in silently and
 * compares the stored setup with the running version. Server pushes arrive in OnSystemQuery, which
 * updates the run state, the queued commands, the cached settings, the database info and the
 * balloon tips. SetState turns each state into an icon and menu enablement on the menu's UI
 * thread. The instance and database methods each build a one-row request table, run a synchronous
 * ProcessQuery round trip and read Result. Custom errors carry their text in an ErrorMessage
 * table.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using TelbeNix;
using PelvaTor;
using PelriDor;
using FenvaVikAPI;
using AlmeDex.Properties;
using IxtaVik;

namespace AlmeDex
{
    /// <summary>
    /// Gets connection, login and query handling from TzBaseClientManager and adds the tray UI plus
    /// the instance, database and query interfaces. Init and Done are the lifecycle hooks. After
    /// teardown the disposed flag makes Done, SetState and OnSystemMessageProcessing return early.
    /// </summary>
    public sealed class TzServerAgent : TzBaseClientManager, IObbenixInstanceManager, IDBInterface, IQueryManager
    {
        #region Fields
        /// <summary>
        /// Created and set listening in Start. Its OnExit handler ends the application, so an exit
        /// signalled through this pipe closes the agent.
        /// </summary>
        private PipeServer _pipeServer;

        #region private fields
        /// <summary>
        /// Besides holding the tray items, the menu anchors the UI thread. SetState,
        /// CheckSetupFile, DisabledServiceItems, RefreshServiceStatus and OnSystemMessageProcessing
        /// check its InvokeRequired and marshal their work onto it.
        /// </summary>
        private TzContextMenuStrip agentMenu;
        private ImageList imageList;
        private TzMenuItem mi_Refresh;
        private TzMenuItem mi_ShowWindow;
        private ToolStripSeparator mi_Separator0;
        private TzMenuItem mi_Login;
        private TzMenuItem mi_Logout;
        private ToolStripSeparator mi_Separator1;
        private TzMenuItem mi_StartServer;
        private TzMenuItem mi_StopServer;
        private TzMenuItem mi_ShowMessages;
        private ToolStripSeparator mi_Separator2;
        private TzMenuItem mi_Service;
        private TzMenuItem mi_ServiceStart;
        private TzMenuItem mi_ServicePause;
        private TzMenuItem mi_ServiceExit;
        private ToolStripSeparator mi_SeparatorService;
        private TzMenuItem mi_ServiceRestart;
        private ToolStripSeparator mi_Separator3;
        private TzMenuItem mi_SetSysTopUserPassword;
        private TzMenuItem mi_CheckForUpdates;
        private TzMenuItem mi_SwitchVersion;
        private ToolStripSeparator mi_Separator4;
        private TzMenuItem mi_Exit;
        private NotifyIcon agentIcon;
        /// <summary>
        /// Backing field for State. SetState writes it under objState, and the getter reads it
        /// without taking the lock.
        /// </summary>
        private TzServerState state;
        /// <summary>
        /// The single main window. ShowWindow creates it lazily, and its Disposed handler sets it
        /// back to null. Many methods test it for null before forwarding data, so new code must
        /// allow it to be absent.
        /// </summary>
        private TzFormMain formMain;
        /// <summary>
        /// Guards creating, replacing and clearing formMain, including the clearing done by the
        /// window's Disposed handler.
        /// </summary>
        private object syncFormMain = new object();
        private object syncFormDBUpdate = new object();
        /// <summary>
        /// CmdInfo entries pushed by the server with GetTopServerCmds. Entries are appended under a
        /// lock on the list itself, and GetCommands drains them under the same lock.
        /// </summary>
        private List<CmdInfo> commands = new List<CmdInfo>();
        /// <summary>
        /// Remembers what a click on the next balloon tip should do. Callers set it just before
        /// ShowBalloonTip. The click handler reads it and resets it to None, so one tip acts once.
        /// ShowBalloonTip also reads it to decide whether to suppress the tip or copy it into the
        /// message list.
        /// </summary>
        private BalloonCmdEnum balloonCmd;
        private object objState = new object();
        /// <summary>
        /// Starts as the folder of the stored setup for this process's bitness. After each accepted
        /// pick in SelectSetupFile it becomes the folder of the chosen file, so the next dialog
        /// opens there.
        /// </summary>
        private string SetupDir = Path.GetDirectoryName(TzTypesSettings.GetSetupPath(Environment.Is64BitProcess));
        /// <summary>
        /// Set by the Check for Updates handler, null when no newer version was found, and handed
        /// to the UpdateWindow in CheckForUpdates.
        /// </summary>
        private Version updateVersion;
        /// <summary>
        /// Volatile so that a value set by Done on one thread is seen by SetState and
        /// OnSystemMessageProcessing running on other threads.
        /// </summary>
        private volatile bool disposed;
        private object syncObbenixInstances = new object();
        /// <summary>
        /// Latest database info per dbID. Settings replies and GetSystemDBInfo pushes fill it,
        /// FindDBInfo reads it, and ClearDBInfo empties it.
        /// </summary>
        private ConcurrentDictionary<string, SystemDBInfoQueryData> dbInfoDict = new ConcurrentDictionary<string, SystemDBInfoQueryData>();
        /// <summary>
        /// Database info received since the last flush. GetDbInfoCallback enqueues entries, and
        /// FillDBInfo drains them into one batch for the main window.
        /// </summary>
        private ConcurrentQueue<SystemDBInfoQueryData> dbInfoQueue = new ConcurrentQueue<SystemDBInfoQueryData>();
        /// <summary>
        /// Pending flush timer, created in GetDbInfoCallback and disposed by FillDBInfo. While it
        /// is non-null, further pushes arm no second timer, so pushes that arrive close together
        /// reach the window as one batch.
        /// </summary>
        private TimerEx timerEx;
        private object syncTimer = new object();
        #endregion

        #region internal fields
        /// <summary>
        /// Snapshot of the connected server's configuration, overwritten by OnGetSettings on each
        /// successful settings reply. The IObbenixInstanceManager properties read and write this
        /// object directly.
        /// </summary>
        internal ServerSettings settings = new ServerSettings();
        /// <summary>
        /// Holds ServerInstance as it was just before LoginServer logs out an existing connection
        /// to log in again.
        /// </summary>
        internal string lastServerInstance;
        internal bool auto;
        /// <summary>
        /// Rebuilt by FillObbenixInstances under syncObbenixInstances. GetInstances returns this
        /// same list object, so callers see later refills.
        /// </summary>
        internal List<ObbenixInstance> obbenixInstances = new List<ObbenixInstance>();
        /// <summary>
        /// Log file entries from the Logs table of the last successful settings reply.
        /// OnGetSettings clears it and fills it again.
        /// </summary>
        internal List<LogInfo> obbenixLogs = new List<LogInfo>();
        #endregion

        #region public fields
        /// <summary>
        /// Writing goes through SetState, which also updates the icon and menu and marshals to the
        /// UI thread. Reading returns the field directly.
        /// </summary>
        public TzServerState State
        {
            set
            {
                SetState(value);
            }
            get
            {
                return state;
            }
        }

        /// <summary>
        /// The settings object created by OnCreateSettings, read back from clientSettings. The as
        /// cast yields null if clientSettings holds another type.
        /// </summary>
        public TzServerAgentSettings AgentSettings
        {
            get
            {
                return clientSettings as TzServerAgentSettings;
            }
        }

        /// <summary>
        /// Raised for every system query after OnSystemQuery's command-specific handling and before
        /// GenerateEvents, unless an exception was thrown first.
        /// </summary>
        internal event QueryEventHandler SystemQueryReceived;

        #endregion
        #endregion

        #region  Base overrides
        /// <summary>
        /// Logs OS details, runs the base setup, hooks session ending, sets the base client flags,
        /// and then builds the tray menu and icon. RefreshServiceStatus at the end needs agentMenu
        /// and every service item to exist, so it must stay after their construction.
        /// </summary>
        protected override void Init()
        {
            OnLogMessage(GetType().Name, OSVersionInfo.GetInfo());
            base.Init();
            OnLogMessage($"{GetType().Name}.{nameof(Init)}", nameof(Init));
            // When the Windows session ends the application exits. Done unhooks this static event
            // so that the static source no longer holds a reference to this instance.
            Microsoft.Win32.SystemEvents.SessionEnding += SystemEvents_SessionEnding;
            // Flags inherited from the base manager: message filtering, reconnecting, IsSysLogin
            // and UseAppDoEvents are switched on, and AllowNonCompatibleLogin is switched off.
            UseMessageFiltering = true;
            useReconnecting = true;
            IsSysLogin = true;
            UseAppDoEvents = true;
            AllowNonCompatibleLogin = false;
            mi_Refresh = new TzMenuItem();

            mi_ShowWindow = new TzMenuItem();

            mi_Separator0 = new ToolStripSeparator();

            mi_Login = new TzMenuItem();

            mi_Logout = new TzMenuItem();

            mi_Separator1 = new ToolStripSeparator();

            mi_StartServer = new TzMenuItem();

            mi_StopServer = new TzMenuItem();

            mi_ShowMessages = new TzMenuItem();

            mi_Separator2 = new ToolStripSeparator();

            mi_Service = new TzMenuItem();

            mi_ServiceStart = new TzMenuItem();

            mi_ServicePause = new TzMenuItem();

            mi_ServiceExit = new TzMenuItem();

            mi_ServiceRestart = new TzMenuItem();

            mi_SeparatorService = new ToolStripSeparator();

            mi_Separator3 = new ToolStripSeparator();

            mi_SetSysTopUserPassword = new TzMenuItem();

            mi_CheckForUpdates = new TzMenuItem();

            mi_SwitchVersion = new TzMenuItem();

            mi_Separator4 = new ToolStripSeparator();

            mi_Exit = new TzMenuItem();

            agentMenu = new TzContextMenuStrip();

            // 
            // agentMenu
            // 
            agentMenu.Name = "serverMenu";
            agentMenu.ImageList = imageList;
            agentMenu.Opened += agentMenu_Opened;
            // Sets the order of the top-level tray menu. The service actions are not listed here;
            // they are added under mi_Service below.
            agentMenu.Items.AddRange(new ToolStripItem[] {
            mi_ShowWindow, mi_ShowMessages, mi_Refresh, mi_Separator0, mi_Login, mi_Logout, mi_Separator1, mi_StartServer, mi_StopServer, mi_Separator2, mi_Service, mi_Separator3, mi_SetSysTopUserPassword, mi_CheckForUpdates, mi_SwitchVersion, mi_Separator4, mi_Exit});
            AllowHandle(agentMenu);
            // 
            // agentIcon
            // 
            agentIcon = new NotifyIcon();
            agentIcon.ContextMenuStrip = agentMenu;
            agentIcon.Icon = Resources.stateUnknown;
            agentIcon.Text = "AlmeDex";
            agentIcon.Visible = true;
            agentIcon.DoubleClick += agentIcon_DoubleClick;
            agentIcon.BalloonTipClicked += agentIcon_BalloonTipClicked;
            // 
            // mi_Service
            // 
            mi_Service.DropDownItems.AddRange(new ToolStripItem[] { mi_ServiceStart, mi_ServicePause, mi_ServiceRestart, mi_SeparatorService, mi_ServiceExit });
            mi_Service.Name = "mi_Service";
            mi_Service.Text = "Obbenix Service";
            // 
            // mi_ServiceStart
            // 
            mi_ServiceStart.Name = "mi_ServiceStart";
            mi_ServiceStart.Text = "Start/Continue";
            mi_ServiceStart.Click += mi_ServiceStart_Click;
            mi_ServiceStart.Image = Resources.start.ToBitmap();
            // 
            // mi_ServicePause
            // 
            mi_ServicePause.Name = "mi_ServicePause";
            mi_ServicePause.Text = "Pause";
            mi_ServicePause.Click += mi_ServicePause_Click;
            mi_ServicePause.Image = Resources.pause.ToBitmap();
            // 
            // mi_ServiceExit
            // 
            mi_ServiceExit.Name = "mi_ServiceExit";
            mi_ServiceExit.Text = "Exit";
            mi_ServiceExit.Click += mi_ServiceExit_Click;
            mi_ServiceExit.Image = Resources.stop.ToBitmap();
            // 
            // mi_ServiceRestart
            // 
            mi_ServiceRestart.Name = "mi_ServiceRestart";
            mi_ServiceRestart.Text = "Restart";
            mi_ServiceRestart.Click += mi_ServiceRestart_Click;
            // 
            // mi_Refresh
            // 
            mi_Refresh.Name = "mi_Refresh";
            mi_Refresh.Enabled = true;
            mi_Refresh.Text = "Refresh";
            mi_Refresh.Click += mi_Refresh_Click;

            // 
            // mi_ShowWindow
            // 
            mi_ShowWindow.Name = "mi_ShowWindow";
            mi_ShowWindow.Enabled = true;
            mi_ShowWindow.Text = "Show Window";
            mi_ShowWindow.Click += mi_ShowWindow_Click;
            // 
            // mi_Login
            // 
            mi_Login.Name = "mi_Login";
            mi_Login.Text = "Login";
            mi_Login.Enabled = true;
            mi_Login.Click += mi_Login_Click;
            // 
            // mi_Logout
            // 
            mi_Logout.Name = "mi_Logout";
            mi_Logout.Text = "Logout";
            // Logout, Start Server and Stop Server start disabled, which matches the Unknown
            // state. SetState enables them as the state changes after login.
            mi_Logout.Enabled = false;
            mi_Logout.Click += mi_Logout_Click;
            // 
            // mi_StartServer
            // 
            mi_StartServer.Name = "mi_StartServer";
            mi_StartServer.Text = "Start Server";
            mi_StartServer.Enabled = false;
            mi_StartServer.Click += mi_StartServer_Click;
            // 
            // mi_StopServer
            // 
            mi_StopServer.Name = "mi_StopServer";
            mi_StopServer.Text = "Stop Server";
            mi_StopServer.Enabled = false;
            mi_StopServer.Click += mi_StopServer_Click;
            // 
            // mi_ShowMessages
            // 
            mi_ShowMessages.Name = "mi_ShowMessages";
            mi_ShowMessages.Text = "Show messages";
            mi_ShowMessages.Click += mi_ShowMessages_Click;
            // 
            // mi_Separator0
            // 
            mi_Separator0.Name = "mi_Separator0";
            // 
            // mi_Separator1
            // 
            mi_Separator1.Name = "mi_Separator1";
            // 
            // mi_Separator2
            // 
            mi_Separator2.Name = "mi_Separator2";
            // 
            // mi_Separator3
            // 
            mi_Separator3.Name = "mi_Separator3";
            // 
            // mi_Separator4
            // 
            mi_Separator4.Name = "mi_Separator4";
            //
            // mi_SeparatorService
            //
            mi_SeparatorService.Name = "mi_SeparatorService";
            // 
            // mi_SetSysTopUserPassword
            // 
            mi_SetSysTopUserPassword.Name = "mi_SetSysTopUserPassword";
            mi_SetSysTopUserPassword.Text = "Set System Login Password";
            mi_SetSysTopUserPassword.Click += mi_SetSysTopUserPassword_Click;
            // 
            // mi_CheckForUpdates
            // 
            mi_CheckForUpdates.Name = "mi_CheckForUpdates";
            mi_CheckForUpdates.Text = "Check for Updates";
            mi_CheckForUpdates.Image = Resources.updates;
            mi_CheckForUpdates.Click += mi_CheckForUpdates_Click;

            mi_SwitchVersion.Name = "mi_SwitchVersion";
            // The label offers the other bitness: x86 when running as a 64-bit process, x64
            // otherwise. The matching click handler opens the UpdateWindow for that platform.
            mi_SwitchVersion.Text = TzLocalization.CreateText(161, "Switch to {0}", Environment.Is64BitProcess ? "x86" : "x64");
            mi_SwitchVersion.Click += mi_SwitchVersion_OnClick;
            // 
            // mi_Exit
            // 
            mi_Exit.Name = "mi_Exit";
            mi_Exit.Text = "Exit";
            mi_Exit.Click += mi_Exit_Click;


            // Each item gets a TzLocTextEnum entry as its TextID alongside the English text set
            // above.
            mi_Service.TextID = (int)TzLocTextEnum.service;
            mi_ServiceStart.TextID = (int)TzLocTextEnum.service_start;
            mi_ServicePause.TextID = (int)TzLocTextEnum.service_pause;
            mi_ServiceExit.TextID = (int)TzLocTextEnum.service_exit;
            mi_ServiceRestart.TextID = (int)TzLocTextEnum.service_restart;

            mi_Refresh.TextID = (int)TzLocTextEnum.refresh;
            mi_ShowWindow.TextID = (int)TzLocTextEnum.show_window;
            mi_Login.TextID = (int)TzLocTextEnum.login;
            mi_Logout.TextID = (int)TzLocTextEnum.logout;
            mi_StartServer.TextID = (int)TzLocTextEnum.start_server;
            mi_StopServer.TextID = (int)TzLocTextEnum.stop_server;
            mi_ShowMessages.TextID = (int)TzLocTextEnum.show_messages;

            mi_Exit.TextID = (int)TzLocTextEnum.exit;
            mi_SetSysTopUserPassword.TextID = (int)TzLocTextEnum.set_syslogin_password;
            mi_CheckForUpdates.TextID = (int)TzLocTextEnum.check_updates;
            // Sets the service submenu's visibility and enablement from the current service status
            // before the menu is first shown. agentMenu_Opened repeats this every time the menu
            // opens.
            RefreshServiceStatus();
            // Turns off formMessages' automatic display. System messages then reach the user as
            // balloon tips from OnSystemMessageProcessing, or through ShowMessages for Info
            // results.
            formMessages.isAutoShowMessages = false;
        }

        /// <summary>
        /// Tears down only once: the disposed flag makes a second call return false without
        /// reaching the base. Logout runs silently so that no failure tip is attempted during
        /// shutdown. The icon is hidden before it is disposed and then nulled, which also stops
        /// ShowBalloonTip from using it.
        /// </summary>
        protected override bool Done()
        {
            OnLogMessage($"{GetType().Name}.{nameof(Done)}", nameof(Done));
            if (disposed)
            {
                return false;
            }
            disposed = true;
            LogoutServer(true);
            if (agentIcon != null)
            {
                agentIcon.Visible = false;
                agentIcon.Dispose();
                agentIcon = null;
            }
            Microsoft.Win32.SystemEvents.SessionEnding -= SystemEvents_SessionEnding;
            return base.Done();
        }

        /// <summary>
        /// Resets the tray to the Unknown state before the base handles the disconnect.
        /// </summary>
        protected override void OnDisconnectRequired()
        {
            State = TzServerState.Unknown;
            base.OnDisconnectRequired();
        }

        /// <summary>
        /// Login and relogin share the same post-processing, which applies the settings and server
        /// state carried in the reply.
        /// </summary>
        protected override void OnLogined(TzQuery query)
        {
            base.OnLogined(query);
            OnLoginedPostProcessing(query);
        }

        protected override void OnRelogined(TzQuery query)
        {
            base.OnRelogined(query);
            OnLoginedPostProcessing(query);
        }

        /// <summary>
        /// Handles server pushes by command, then raises SystemQueryReceived and, if the query is
        /// still alive, calls GenerateEvents. SystemMessage turns off AutoDisposingDS because its
        /// handler may run later through BeginInvoke and disposes the query itself. The
        /// GetSystemDBInfo callback also disposes the query in its own using. The finally disposes
        /// only queries that are still alive with auto-disposal on. Exceptions are logged and not
        /// rethrown.
        /// </summary>
        protected override void OnSystemQuery(TzQuery query)
        {
            try
            {
                switch (query.Cmd)
                {                    
                    case TzCommand.GetTopServerCmds:
                        {
                            // Each push appends one CmdInfo read from the first table. Duplicates
                            // are kept, and GetCommands hands each one out once.
                            CmdInfo ci = new CmdInfo();
                            ci.FromDataTable(query.DS.Tables[0]);
                            lock (commands)
                            {
                                commands.Add(ci);
                            }
                            break;
                        }
                    case TzCommand.ServerStart:
                        OnServerStarted();
                        break;
                    case TzCommand.ServerStop:
                        OnServerStopped();
                        break;
                    case TzCommand.SystemMessage:
                        query.AutoDisposingDS = false;
                        OnSystemMessageProcessing(query);
                        break;
                    case TzCommand.GetSystemDBInfo:
                        this.GetDbInfoCallback(query);
                        break;
                    case TzCommand.ServerStateChanged:
                        // A state change reported by the server triggers an asynchronous settings
                        // refresh for the current instance. Its reply goes through OnGetSettings.
                        this.GetServerSettings(this.settings.instance, true);
                        break;
                    default:
                        break;
                }
                // Subscribers see every query. If a handler above or a subscriber has already
                // disposed it, GenerateEvents is skipped.
                SystemQueryReceived?.Invoke(query);
                if (!query.IsDisposed)
                {
                    GenerateEvents(query);
                }
            }
            catch (Exception ex)
            {
                OnLogMessage("TzServerAgent.OnSystemQueries", "Exception: " + ex);
                OnLogException("TzServerAgent.OnSystemQueries", ex);
            }
            finally
            {
                if (!query.IsDisposed && query.AutoDisposingDS)
                {
                    query.Dispose();
                }
            }
        }

        /// <summary>
        /// After the base processing, shows the error for every failed query except ProcessMessages
        /// ones.
        /// </summary>
        protected override void OnErrorProcessed(TzQuery query)
        {
            base.OnErrorProcessed(query);
            if (query.Cmd != TzCommand.ProcessMessages)
            {
                query.ShowMessage();
            }
        }

        /// <summary>
        /// Paired with SendData below: the abort control is enabled before a request goes out and
        /// disabled once the reply has been read, so it is offered only while a query is in flight.
        /// </summary>
        protected override void ReadData(TzQuery readQuery)
        {
            base.ReadData(readQuery);
            if (formMain != null)
            {
                formMain.AbortEnabled(false);
            }
        }

        protected override void SendData(TzQuery sendQuery)
        {
            if (formMain != null)
            {
                formMain.AbortEnabled(true);
            }
            base.SendData(sendQuery);
        }

        /// <summary>
        /// Loads the agent-specific settings type. AgentSettings later reads the result back from
        /// clientSettings.
        /// </summary>
        protected override TzClientManagerSettings OnCreateSettings()
        {
            return TzSettings.LoadSettings<TzServerAgentSettings>(true);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Opens the exit pipe first, then logs in silently so that a failed login shows no
        /// balloon, and last compares the stored setup with the running version. autoStart is only
        /// stored in the auto field here.
        /// </summary>
        public void Start(bool autoStart)
        {
            this.auto = autoStart;
            this._pipeServer = new PipeServer(null);
            this._pipeServer.OnExit += _pipeServer_OnExit;
            this._pipeServer.Listen();
            this.LoginServer(true, null);
            CheckSetupFile();
        }

        /// <summary>
        /// Brings the active form to the front and asks whether to update. On OK it opens an
        /// UpdateWindow built from the current connection's address, credentials, certificate, SSL
        /// flag and server version. The application exits only when that dialog returns OK. Every
        /// other path returns false.
        /// </summary>
        public override bool Update(string message)
        {
            Form owner = base.ActiveForm;
            if (owner != null)
            {
                TzUtils.SetForegroundWindow(owner);
            }
            if (InvisibleForm.ShowMessage(owner, message + " " + TzLocalization.CreateText(252010, "Do you wont to update now?"), TzLocalization.CreateText(252011, "Obbenix Update"), MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
            {
                using (UpdateWindow uw = new UpdateWindow(base.ServerAddress, base.LoginName, base.PassKey, base.CertThumbprint, base.UseSSL, base.ServerVersion))
                {
                    uw.RunClient = false;
                    uw.WithQuestion = false;
                    if (uw.ShowDialog(owner) == DialogResult.OK)
                    {
                        Application.Exit();
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Every log message goes to the shared TzTypesSettings log; OnLogException below does the
        /// same for exceptions.
        /// </summary>
        public override void OnLogMessage(string source, string message)
        {
            TzTypesSettings.LogMessage(source, message);
        }

        public override void OnLogException(string source, Exception ex)
        {
            TzTypesSettings.LogException(source, ex);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Behaviour depends on balloonCmd. For SystemMessage, no tip is shown while formMessages
        /// is visible. For any other command the text is also added to the message list as Info.
        /// Without formMessages the tip is simply shown. Once Done has cleared agentIcon, nothing
        /// is shown.
        /// </summary>
        private void ShowBalloonTip(int timeout, string tipTitle, string tipText, ToolTipIcon tipIcon)
        {
            if (formMessages != null)
            {
                if (this.balloonCmd == BalloonCmdEnum.SystemMessage)
                {
                    if (formMessages.Visible)
                    {
                        // do not show balloon if form visible
                        return;
                    }
                }
                else
                {
                    AddMessage(tipText, false, TzCommandError.Info);
                }
            }
            if (agentIcon != null)
            {
                agentIcon.ShowBalloonTip(timeout, tipTitle, tipText, tipIcon);
            }
        }

        /// <summary>
        /// Applies settings and state from the login reply. It then registers an Idle handler that
        /// removes itself before clearing memory, so the cleanup runs once when the UI first goes
        /// idle after the login.
        /// </summary>
        private void OnLoginedPostProcessing(TzQuery query)
        {
            OnGetSettings(query);
            OnStateReceived(query);
            EventHandler handler = null;
            handler = (sender, e) =>
            {
                Application.Idle -= handler;
                TzUtils.ClearMemory();
            };
            Application.Idle += handler;
        }

        /// <summary>
        /// Marshals to the menu's thread first. When the stored setup's version can be read and is
        /// lower than the running file version, it warns and sets SelectSetup so that a click opens
        /// the setup selection. For example, running 5.2 with a stored setup of 5.1 shows the tip,
        /// while equal versions show nothing. All exceptions are swallowed.
        /// </summary>
        private void CheckSetupFile()
        {
            try
            {
                if (agentMenu != null && agentMenu.InvokeRequired)
                {
                    agentMenu.Invoke(new NullEventHandler(CheckSetupFile));
                }
                else
                {
                    if (TzVersionUtils.GetVersion(TzTypesSettings.GetSetupPath(Environment.Is64BitProcess), out TzVersion version))
                    {
                        if (new Version(TzUtils.GetFileVersion()) > version.Value)
                        {
                            string caption = TzLocalization.CreateText(284228, "Obbenix Update");
                            balloonCmd = BalloonCmdEnum.SelectSetup;
                            ShowBalloonTip(1000, caption, TzLocalization.CreateToolTipText(284228, "Setup which is used for client update has version lower than server version.{x}Please select current setup to be able update clients"), ToolTipIcon.Warning);
                        }
                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Switches the version. Shows UpdateWindow for the other platform.
        /// </summary>
        public void SwitchVersion()
        {
            // Processes pending messages before opening the updater for the opposite bitness (the
            // negated Is64BitProcess), passing the running file version. The window is modeless
            // and is not disposed here.
            Application.DoEvents();
            UpdateWindow updateWindow = new UpdateWindow(!Environment.Is64BitProcess, new Version(TzUtils.GetFileVersion()), false) { WithQuestion = true, RunClient = false };
            updateWindow.Show();
            updateWindow.Activate();
        }

        /// <summary>
        /// Refuses a new command while a query is being processed or a connection is being made.
        /// The refusal is always logged, and a warning tip appears only when not silent.
        /// </summary>
        private bool IsAllowContinue(string caption, bool isSilentMode)
        {
            if (IsProcessing || IsConnecting)
            {
                OnLogMessage($"{GetType().Name}.{nameof(IsAllowContinue)}", "Command allready executed. Please wait and try again later.");
                if (!isSilentMode)
                {
                    ShowBalloonTip(1000, caption, TzLocalization.CreateText(260079, "Command allready executed. Please wait and try again later."), ToolTipIcon.Warning);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns early after Done, otherwise marshals synchronously to the menu's thread. Under
        /// objState it stores the value and applies its icon and menu enablement. Login is enabled
        /// only in Unknown, Logout in the other three states, Start Server only in Stoped and Stop
        /// Server only in Running. A value outside these four cases changes only the field.
        /// </summary>
        private void SetState(TzServerState value)
        {
            if (disposed)
            {
                return;
            }
            if (agentMenu != null && agentMenu.InvokeRequired)
            {
                agentMenu.Invoke(new StateHandler(SetState), new object[] { value });
            }
            else
            {
                lock (objState)
                {
                    state = value;
                    switch (state)
                    {
                        case TzServerState.Unknown:
                            agentIcon.Icon = Resources.stateUnknown;
                            mi_Login.Enabled = true;
                            mi_Logout.Enabled = false;
                            mi_StartServer.Enabled = false;
                            mi_StopServer.Enabled = false;
                            break;
                        case TzServerState.Init:
                            agentIcon.Icon = Resources.stateInit;
                            mi_Login.Enabled = false;
                            mi_Logout.Enabled = true;
                            mi_StartServer.Enabled = false;
                            mi_StopServer.Enabled = false;
                            break;
                        case TzServerState.Running:
                            agentIcon.Icon = Resources.stateStart;
                            mi_Login.Enabled = false;
                            mi_Logout.Enabled = true;
                            mi_StartServer.Enabled = false;
                            mi_StopServer.Enabled = true;
                            break;
                        case TzServerState.Stoped:
                            agentIcon.Icon = Resources.stateStop;
                            mi_Login.Enabled = false;
                            mi_Logout.Enabled = true;
                            mi_StartServer.Enabled = true;
                            mi_StopServer.Enabled = false;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// On success it reads the boolean state column from the first row of the ServerState
        /// table: true gives Running, false gives Stoped. A successful reply without that table, a
        /// row or the column leaves the state unchanged. Any non-zero result gives Unknown.
        /// </summary>
        private void OnStateReceived(TzQuery query)
        {
            if (query.Result == 0)
            {
                var dt = query.DS.Tables[nameof(TzSystemProperties.ServerState)];
                if (dt != null && dt.Rows.Count > 0 && dt.Columns.Contains("state"))
                {
                    bool status = (bool)dt.Rows[0]["state"];
                    if (status)
                        State = TzServerState.Running;
                    else
                        State = TzServerState.Stoped;
                }
            }
            else
            {
                State = TzServerState.Unknown;
            }
        }

        /// <summary>
        /// Disables all four service actions while a service command runs, so they cannot be
        /// clicked again before RefreshServiceStatus restores them from the real status.
        /// </summary>
        private void DisabledServiceItems()
        {
            
            if (agentMenu.InvokeRequired)
            {
                agentMenu.Invoke(new NullEventHandler(DisabledServiceItems));
            }
            else
            {
                mi_ServiceStart.Enabled = false;
                mi_ServicePause.Enabled = false;
                mi_ServiceExit.Enabled = false;
                mi_ServiceRestart.Enabled = false;
            }
        }

        /// <summary>
        /// Looks up the service by a fixed name. If it is not found, the submenu and its separator
        /// are hidden and the actions disabled. Otherwise enablement follows the status: Running
        /// allows pause, exit and restart; Paused allows start, exit and restart; Stopped allows
        /// only start. Pending or other statuses disable all four.
        /// </summary>
        private void RefreshServiceStatus()
        {
            if (agentMenu.InvokeRequired)
            {
                agentMenu.Invoke(new NullEventHandler(RefreshServiceStatus));
            }
            else
            {
                var serviceController = TzServiceManager.FindService("OBBENIX Server");

                if (serviceController == null)
                {
                    mi_Service.Visible = false;
                    mi_Separator3.Visible = false;
                    DisabledServiceItems();
                }
                else
                {
                    mi_Service.Visible = true;
                    mi_Separator3.Visible = true;
                    switch (serviceController.Status)
                    {
                        case ServiceControllerStatus.Running:
                            mi_ServiceStart.Enabled = false;
                            mi_ServicePause.Enabled = true;
                            mi_ServiceExit.Enabled = true;
                            mi_ServiceRestart.Enabled = true;
                            break;
                        case ServiceControllerStatus.Paused:
                            mi_ServiceStart.Enabled = true;
                            mi_ServicePause.Enabled = false;
                            mi_ServiceExit.Enabled = true;
                            mi_ServiceRestart.Enabled = true;
                            break;
                        case ServiceControllerStatus.Stopped:
                            mi_ServiceStart.Enabled = true;
                            mi_ServicePause.Enabled = false;
                            mi_ServiceExit.Enabled = false;
                            mi_ServiceRestart.Enabled = false;
                            break;
                        default:
                            mi_ServiceStart.Enabled = false;
                            mi_ServicePause.Enabled = false;
                            mi_ServiceExit.Enabled = false;
                            mi_ServiceRestart.Enabled = false;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Everything runs under syncFormMain. NEW_CONNECTION first closes the window and logs out.
        /// The method then logs in interactively if needed and returns if that fails. The window is
        /// created once, shown or activated, and given the action to run. Monitor locks are
        /// re-entrant, so the Disposed handler can take the lock while it is already held on the
        /// same thread.
        /// </summary>
        private void ShowWindow(WindowAction action)
        {
            lock (syncFormMain)
            {
                if (action == WindowAction.NEW_CONNECTION)
                {
                    if (formMain != null)
                    {
                        formMain.Close();
                        formMain = null;
                    }
                    LogoutServer(false);
                }

                if (!this.IsLogined && !LoginServer(false, null))
                {
                    return;
                }

                if (formMain == null)
                {
                    formMain = new TzFormMain(this);
                    formMain.Disposed += (sender, args) =>
                    {
                        lock (syncFormMain)
                        {
                            formMain = null;
                        }
                    };
                    formMain.Name = nameof(TzServerAgent);
                }
                if (formMain.Visible)
                {
                    formMain.Activate();
                }
                else
                {
                    formMain.Show();
                }
                formMain.ExecuteAction(action);
            }
        }

        /// <summary>
        /// Replaces the list from the Instances table under syncObbenixInstances. Rows whose
        /// isInstance is false keep only the name and the flag. Other rows fill every field with
        /// direct casts, so a missing or DBNull column throws. An absent or empty table leaves the
        /// list empty. The window refresh runs after the lock has been released.
        /// </summary>
        private void FillObbenixInstances(DataSet ds)
        {
            lock (syncObbenixInstances)
            {
                obbenixInstances.Clear();
                var instanceTable = ds.Tables["Instances"];
                if (instanceTable != null && instanceTable.Rows.Count > 0)
                {
                    foreach (DataRow dataRow in instanceTable.Rows)
                    {
                        bool isInstance = (bool)dataRow["isInstance"];
                        var ti = new ObbenixInstance((string)dataRow["name"], isInstance);
                        if (isInstance)
                        {
                            ti.AliasName = (string)dataRow["aliasName"];
                            ti.IsRunning = (bool)dataRow["isRunning"];
                            ti.AutoStart = (bool)dataRow["autoStart"];
                            ti.ServerIP = (string)dataRow["serverIP"];
                            ti.ServerPort = (ushort)dataRow["serverPort"];
                            ti.SysLogin = (string)dataRow["sysLogin"];
                            ti.SysPassword = (string)dataRow["sysPassword"];
                            ti.SysCertThumbprint = (string)dataRow["sysCertThumbprint"];
                            ti.AllowRemoteConnections = (bool)dataRow["allowRemoteConnections"];
                            ti.CertThumbprint = (string)dataRow["certThumbprint"];
                            ti.OnlySSL = (bool)dataRow["onlySSL"];
                        }
                        obbenixInstances.Add(ti);
                    }
                }
            }

            if (formMain != null)
            {
                formMain.FillObbenixInstances();
                formMain.FillData();
            }
        }

        private void OnServerStarted()
        {
            State = TzServerState.Running;
        }

        private void OnServerStopped()
        {
            State = TzServerState.Stoped;
        }

        /// <summary>
        /// Reposts itself asynchronously to the menu's thread and owns the query: the using
        /// disposes it once the first message text is read. NotConnected sets Reconnect, appends
        /// the click hint and uses a warning icon. Disconnected sets no click action. Info opens
        /// the message list instead of a tip. Any other result marks the tip as a SystemMessage.
        /// </summary>
        private void OnSystemMessageProcessing(TzQuery query)
        {
            if (disposed)
            {
                return;
            }
            if (agentMenu != null && agentMenu.InvokeRequired)
            {
                agentMenu.BeginInvoke(new QueryEventHandler(OnSystemMessageProcessing), new object[] { query });
            }
            else
            {
                ToolTipIcon toolTipIcon = ToolTipIcon.Info;
                try
                {
                    string txt = string.Empty;
                    string reconnect = string.Empty;
                    using (query)
                    {
                        txt = query.DS.Tables[nameof(TzSystemMessage.Message)].Rows[0]["msg"].ToString().Trim();
                    }

                    switch (query.Result)
                    {
                        case TzCommandError.NotConnected:
                            balloonCmd = BalloonCmdEnum.Reconnect;
                            reconnect = TzLocalization.CreateText(284193, ". Click here to reconnect");
                            toolTipIcon = ToolTipIcon.Warning;
                            break;
                        case TzCommandError.Disconnected:
                            balloonCmd = BalloonCmdEnum.None;
                            break;
                        default:
                            if (query.Result == TzCommandError.Info)
                            {
                                ShowMessages();
                                return;
                            }
                            else
                            {
                                balloonCmd = BalloonCmdEnum.SystemMessage;
                            }
                            break;
                    }

                    ShowBalloonTip(1000, TzLocalization.CreateText(284114, "Obbenix Server Message"), txt + reconnect, toolTipIcon);
                }
                catch (Exception ex)
                {
                    OnLogException("TzServerAgent.OnSystemMessage", ex);
                }
            }
        }

        /// <summary>
        /// Runs from the timer. It drains everything queued into one list and disposes the timer so
        /// that the next push arms a new one. It then synchronously invokes the window's FillDBInfo
        /// on the window's thread. If the agent is disposed or no window exists, the drained items
        /// are dropped from the batch but stay in dbInfoDict.
        /// </summary>
        private void FillDBInfo()
        {
            if (isDisposed)
            {
                return;
            }

            var dbInfoQueries = new List<SystemDBInfoQueryData>();
            // TryDequeue can fail if another thread took the item first; the loop then checks
            // Count again instead of adding null.
            while (dbInfoQueue.Count > 0)
            {
                SystemDBInfoQueryData sdbiq = null;
                if (dbInfoQueue.TryDequeue(out sdbiq))
                {
                    dbInfoQueries.Add(sdbiq);
                }
            }

            lock (syncTimer)
            {
                if (timerEx != null)
                {
                    timerEx.Dispose();
                    timerEx = null;
                }
            }

            if (isDisposed || formMain == null)
            {
                return;
            }

            // Invoke runs the window's method on the thread that owns it and waits for it to
            // finish, passing the whole batch at once.
            var fillDBInfoAction = new Action<List<SystemDBInfoQueryData>>(formMain.FillDBInfo);
            formMain.Invoke(fillDBInfoAction, dbInfoQueries);
        }

        internal void NewConnect()
        {
            ShowWindow(WindowAction.NEW_CONNECTION);
        }

        /// <summary>
        /// Builds a database description from the cached SQL settings and checks it non-silently,
        /// so the outcome always appears in a message box. The result and the message are
        /// discarded.
        /// </summary>
        internal void CheckDB(IWin32Window owner)
        {
            ObbenixDB db = new ObbenixDB();
            db.Instance = settings.sqlInstance;
            db.Login = settings.sqlLogin;
            db.Password = settings.sqlPassword;
            db.Database = settings.sqlDatabase;
            db.SSPI = settings.sqlSSPI;

            CheckDB(owner, db, out string message, false);
        }

        /// <summary>
        /// An existing login form blocks a second attempt: it is activated if visible, otherwise
        /// the pending operation is aborted, and false is returned either way. Otherwise, when no
        /// command is running, an existing connection is logged out (after remembering its
        /// instance), the given instance's settings are applied, the state is reset to Unknown and
        /// Login runs. A failed non-silent login with a message sets ShowWindow as the balloon
        /// action.
        /// </summary>
        internal bool LoginServer(bool isSilentMode = false, ObbenixInstance instance = null)
        {
            TzFormLogin loginForm = this.LoginForm;
            if (loginForm != null && !loginForm.IsDisposed)
            {
                if (loginForm.Visible)
                {
                    loginForm.Activate();
                }
                else
                {
                    Abort(formMain, false);
                }
                return false;
            }

            string caption = TzLocalization.CreateText(284109, "Login to Obbenix Server");

            OnLogMessage($"{GetType().Name}.{nameof(LoginServer)}", "Login to " + this.ServerAddress);

            if (!IsAllowContinue(caption, isSilentMode))
            {
                return false;
            }

            if (this.IsConnected)
            {
                this.lastServerInstance = this.ServerInstance;
                this.LogoutServer(isSilentMode);
            }

            if (instance != null)
            {
                base.UseInstanceSettings(instance);
            }

            State = TzServerState.Unknown;

            this.Login(formMain, isSilentMode);
            if (!this.IsLogined && !isSilentMode && !String.IsNullOrEmpty(loginMsg))
            {
                balloonCmd = BalloonCmdEnum.ShowWindow;
                ShowBalloonTip(1000, caption, loginMsg, ToolTipIcon.Warning);
            }

            return this.IsLogined;
        }

        /// <summary>
        /// Sends Logout only when connected and logged in, then disconnects if still connected. A
        /// failed logout shows a tip unless silent. If no longer logged in the state becomes
        /// Unknown, and an open window refreshes its data. The busy check here always runs in
        /// non-silent mode.
        /// </summary>
        internal void LogoutServer(bool isSilentMode = false)
        {
            string caption = TzLocalization.CreateText(284110, "Logout from Obbenix Server");
            OnLogMessage($"{GetType().Name}.{nameof(LogoutServer)}", "Logout");

            if (!IsAllowContinue(caption, false))
            {
                return;
            }

            TzCommandError ok = TzCommandError.OK;
            if (IsConnected && IsLogined)
            {
                ok = this.Logout();
            }

            if (this.IsConnected)
            {
                Disconnect(false);
            }

            if (ok != TzCommandError.OK && !isSilentMode)
            {
                ShowBalloonTip(1000, caption, GetErrorMessage(ok), ToolTipIcon.Warning);
            }

            if (!this.IsLogined)
            {
                State = TzServerState.Unknown;
            }

            if (formMain != null)
            {
                formMain.FillData();
            }
        }

        /// <summary>
        /// Copies and clears under one lock, so each pushed CmdInfo is returned exactly once. The
        /// result is an empty list when nothing has arrived since the last call.
        /// </summary>
        internal List<CmdInfo> GetCommands()
        {
            lock (commands)
            {
                List<CmdInfo> result = new List<CmdInfo>(commands);
                commands.Clear();
                return result;
            }
        }

        /// <summary>
        /// Ignores failed replies. Otherwise it clears the cached database info and overwrites
        /// settings from the first row of the Settings table. Required columns are cast directly
        /// and throw if absent; optional ones are read only when the column exists and otherwise
        /// keep their previous values. Finally it rebuilds the log list, reloads the database info
        /// and rebuilds the instance list.
        /// </summary>
        internal void OnGetSettings(TzQuery query)
        {
            if (query.Result != 0)
            {
                return;
            }

            ClearDBInfo();

            var st = query.DS.Tables["Settings"];
            DataRow row = st.Rows[0];
            settings.serverInstance = (string)row[nameof(settings.serverInstance)];
            settings.instance = (string)row[nameof(settings.instance)];
            settings.ip = (string)row[nameof(settings.ip)];
            settings.port = (ushort)row[nameof(settings.port)];
            settings.IPList.Clear();
            // Address lists arrive as semicolon-joined strings. For example "a;b" gives two
            // entries, and an empty string gives one empty entry.
            settings.IPList.AddRange(Regex.Split((string)row["iplist"], ";"));
            settings.IP4List.Clear();
            settings.IP4List.AddRange(Regex.Split((string)row["ip4list"], ";"));
            settings.sysLogin = (string)row[nameof(settings.sysLogin)];
            settings.sysPassword = (string)row[nameof(settings.sysPassword)];
            settings.allowRemoteConnections = (bool)row[nameof(settings.allowRemoteConnections)];
            settings.certThumbprint = (string)row[nameof(settings.certThumbprint)];
            settings.sysCertThumbprint = (string)row[nameof(settings.sysCertThumbprint)];
            settings.onlySSL = (bool)row[nameof(settings.onlySSL)];
            settings.checkCertRevocation = (bool)row[nameof(settings.checkCertRevocation)];
            settings.serverVersion = (string)row[nameof(settings.serverVersion)];
            settings.dbVersion = (string)row[nameof(settings.dbVersion)];
            if (st.Columns.Contains(nameof(settings.archivePath)))
            {
                settings.archivePath = (string)row[nameof(settings.archivePath)];
            }
            if (st.Columns.Contains("installationCode"))
            {
                settings.serverInstallationCode = (string)row["installationCode"];
            }

            // Cleared even when the reply lacks the column or holds DBNull, so entries from an
            // earlier reply are never kept.
            settings.dbSettings.Clear();
            if (st.Columns.Contains("dbSettings"))
            {
                if (!row.IsNull("dbSettings"))
                {
                    string s = (string)row["dbSettings"];
                    settings.dbSettings.FromXML(s);
                }
            }

            if (st.Columns.Contains("hostRestApi"))
            {
                settings.hostRestApi = (bool)row["hostRestApi"];
            }
            
            if (st.Columns.Contains("hostWebApp"))
            {
                settings.hostWebApp = (bool)row["hostWebApp"];
            }

            if (st.Columns.Contains("restAddress"))
            {
                settings.restAddress = (string)row["restAddress"];
            }

            if (st.Columns.Contains("restApiPort"))
            {
                settings.restApiPort = (ushort)row["restApiPort"];
            }

            if (st.Columns.Contains("restCertThumbprint"))
            {
                settings.restCertThumbprint = (string)row["restCertThumbprint"];
            }

            if (st.Columns.Contains("sqlInstance"))
            {
                settings.sqlInstance = (string)row["sqlInstance"];
            }

            if (st.Columns.Contains("sqlDatabase"))
            {
                settings.sqlDatabase = (string)row["sqlDatabase"];
            }

            if (st.Columns.Contains("sqlLogin"))
            {
                settings.sqlLogin = (string)row["sqlLogin"];
            }

            if (st.Columns.Contains("sqlPassword"))
            {
                settings.sqlPassword = (string)row["sqlPassword"];
            }

            if (st.Columns.Contains("sqlSSPI"))
            {
                settings.sqlSSPI = (bool)row["sqlSSPI"];
            }

            this.obbenixLogs.Clear();
            var logsTable = query.DS.Tables["Logs"];
            if (logsTable != null)
            {
                foreach (DataRow dataRow in logsTable.Rows)
                {
                    LogInfo li = new LogInfo(dataRow["fileName"].ToString());
                    this.obbenixLogs.Add(li);
                }
            }

            // Entries are stored by dbID into the dictionary cleared at the start of this method.
            // Pushes handled by GetDbInfoCallback can add to it at any time.
            foreach (var item in SystemDBInfoQueryData.FromTable(query.DS.Tables["DB"]))
            {
                this.dbInfoDict[item.dbID] = item;
            }

            FillObbenixInstances(query.DS);
        }

        /// <summary>
        /// Lets the user pick a setup executable. The pick is rejected unless its version info
        /// reports the expected company name, compared trimmed and case-insensitive. Unless it
        /// already is the stored setup for this bitness, it is copied over that file, creating the
        /// folder if needed. The versions are then compared: a running version above the setup's
        /// gives a warning, one below offers to start the setup now, and equal versions end
        /// silently.
        /// </summary>
        internal void SelectSetupFile()
        {
            using (OpenFileDialog openFileDialog = new OpenFileDialog())
            {
                openFileDialog.DefaultExt = ".exe";
                openFileDialog.FileName = "setup.exe";
                openFileDialog.InitialDirectory = SetupDir;

                if (openFileDialog.ShowDialog(formMain) == DialogResult.OK)
                {
                    SetupDir = Path.GetDirectoryName(openFileDialog.FileName);
                    string caption = TzLocalization.CreateText(284223, "Obbenix Update");
                    FileVersionInfo info = FileVersionInfo.GetVersionInfo(openFileDialog.FileName);

                    if (info.CompanyName == null || StringComparer.OrdinalIgnoreCase.Compare(info.CompanyName.Trim(), "Obbenix Solutions AG") != 0)
                    {
                        MessageBox.Show(formMain, TzLocalization.CreateText(284224, "Invalid setup file"), caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                    {
                        if (StringComparer.OrdinalIgnoreCase.Compare(openFileDialog.FileName, TzTypesSettings.GetSetupPath(Environment.Is64BitProcess)) != 0)
                        {
                            Version runVersion = new Version(TzUtils.GetFileVersion());
                            Version setupVersion = new TzVersion(info.FileVersion).Value;
                            string setupDir = Path.GetDirectoryName(TzTypesSettings.GetSetupPath(Environment.Is64BitProcess));
                            if (!Directory.Exists(setupDir))
                            {
                                Directory.CreateDirectory(setupDir);
                            }

                            // The copy happens before the version comparison, so an older setup
                            // still replaces the stored one after the warning.
                            TzUtils.CopyFile(openFileDialog.FileName, TzTypesSettings.GetSetupPath(Environment.Is64BitProcess));
                            if (runVersion > setupVersion)
                            {
                                MessageBox.Show(formMain, TzLocalization.CreateText(284225, "Your version of Obbenix is higher than setup"), caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                            else
                            {
                                if (runVersion < setupVersion)
                                {
                                    if (MessageBox.Show(formMain, TzLocalization.CreateText(284226, "Do you want to update now?"), caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                                    {
                                        UpdateWindow.StartSetup(Environment.Is64BitProcess, false);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        internal void ClearDBInfo()
        {
            dbInfoDict.Clear();
        }

        /// <summary>
        /// Returns null when dbID is not cached. A null dbID throws ArgumentNullException from the
        /// dictionary.
        /// </summary>
        internal SystemDBInfoQueryData FindDBInfo(string dbID)
        {
            SystemDBInfoQueryData ret = null;
            dbInfoDict.TryGetValue(dbID, out ret);
            return ret;
        }

        /// <summary>
        /// Reads one database's info from the push and disposes the query. It stores the entry by
        /// dbID and queues it. When a window exists and no flush timer is pending, it arms a
        /// TimerEx that later calls FillDBInfo, so pushes that arrive close together are applied as
        /// one batch. If the agent is disposed before reading, the push is dropped.
        /// </summary>
        internal void GetDbInfoCallback(TzQuery query)
        {
            SystemDBInfoQueryData sdbiq = new SystemDBInfoQueryData();
            using (query)
            {
                if (isDisposed)
                {
                    return;
                }
                sdbiq.ClientRead(query);
            }

            this.dbInfoDict[sdbiq.dbID] = sdbiq;
            this.dbInfoQueue.Enqueue(sdbiq);

            if (isDisposed || formMain == null)
            {
                return;
            }

            lock (syncTimer)
            {
                if (timerEx == null)
                {
                    timerEx = new IxtaVik.TimerEx(x =>
                    {
                        FillDBInfo();
                    }, 1000, 0, null, null, false);
                }
            }
        }

        /// <summary>
        /// Returns false when not logged in. Otherwise it sends a GetSettings request naming the
        /// instance, defaulting to the current one. In async mode the reply reaches OnGetSettings
        /// through a callback; in standard mode it is processed inline and then disposed. True
        /// means the request was issued, not that it succeeded.
        /// </summary>
        internal bool GetServerSettings(string instance = null, bool async = false)
        {
            if (!this.IsLogined)
            {
                return false;
            }

            if (instance == null)
            {
                instance = this.settings.instance;
            }

            using (var queryData = new TzQuery(this, TzCommand.GetSettings))
            {
                queryData.QueryType = async ? TzQueryType.Async : TzQueryType.Standard;
                DataTable settings = queryData.DS.Tables.Add("Settings");
                settings.Columns.Add("instance", typeof(String));
                DataRow row = settings.NewRow();
                row["instance"] = instance;
                settings.Rows.Add(row);

                if (async)
                {
                    queryData.isAsync = true;
                    SendQueryAsync(formMain, queryData, readQuery =>
                    {
                        OnGetSettings(readQuery);
                    });
                }
                else
                {
                    using (TzQuery query = this.ProcessQuery(queryData))
                    {
                        OnGetSettings(query);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Polls every 100 ms until no connection is in progress. If not logged in, it resets to
        /// Unknown and tries a login, giving up if that fails. Unknown becomes Init while the
        /// request is outstanding. The reply then sets Running, Stoped or Unknown, and an Unknown
        /// outcome shows the error unless silent.
        /// </summary>
        internal async Task GetServerState(bool isSilentMode = false)
        {
            string caption = TzLocalization.CreateText(284111, "Get Obbenix Server State");
            while (IsConnecting)
            {
                await Task.Delay(100);
            }

            if (!this.IsLogined)
            {
                State = TzServerState.Unknown;
                this.LoginServer(isSilentMode);
                if (!this.IsLogined)
                {
                    return;
                }
            }

            if (State == TzServerState.Unknown)
            {
                State = TzServerState.Init;
            }
            using (var sendQuery = new TzQuery(TzCommand.GetServerState))
            {                
                using (var query = await SendQueryAsyncTask(sendQuery))
                {
                    OnStateReceived(query);
                    if (State == TzServerState.Unknown && !isSilentMode)
                    {
                        ShowBalloonTip(1000, caption, TzErrorProvider.ErrorMessage(query.Result), ToolTipIcon.Warning);
                    }
                }
            }
        }

        /// <summary>
        /// Sends SetState with a one-row ServerState table holding true to start or false to stop.
        /// This method reads no state from the reply. Running and Stoped are set by OnSystemQuery
        /// when ServerStart or ServerStop arrives. Errors other than Abort show a tip unless
        /// silent.
        /// </summary>
        internal async Task SetServerState(bool isSilentMode = false, bool startOrStop = true)
        {
            string caption = startOrStop ? TzLocalization.CreateText(284112, "Start Obbenix Server") : TzLocalization.CreateText(284113, "Stop Obbenix Server");
            while (isConnecting)
            {
                await Task.Delay(100);
            }

            if (!this.IsLogined)
            {
                this.LoginServer(isSilentMode);
                if (!this.IsLogined)
                {
                    return;
                }
            }

            if (State == TzServerState.Unknown)
            {
                State = TzServerState.Init;
            }

            using (var sendQuery = new TzQuery(TzCommand.SetState))
            {
                var st = new DataTable("ServerState");
                st.Columns.Add("state", typeof(bool));
                DataRow row = st.NewRow();
                row["state"] = startOrStop;
                st.Rows.Add(row);
                sendQuery.DS.Tables.Add(st);

                using (var query = await SendQueryAsyncTask(sendQuery))
                {
                    if (query.Result != 0 && query.Result != TzCommandError.Abort)
                    {
                        if (!isSilentMode)
                        {
                            ShowBalloonTip(1000, caption, TzErrorProvider.ErrorMessage(query.Result), ToolTipIcon.Warning);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For a local server with a live login it first fetches user accounts, and it returns
        /// without updating if that fails. At the first logged-in non-system account it asks once:
        /// No cancels, and any other answer continues. It then shows the update dialog modally with
        /// the version from the last check (possibly null), with WithQuestion set from check.
        /// </summary>
        internal async Task CheckForUpdates(IWin32Window owner, bool check)
        {
            if (this.IsConnected && this.IsLogined && settings.IsLocalServer)
            {

                using (var sendQuery = new TzQuery(TzCommand.GetUsersInfo))
                {
                    using (var query = await SendQueryAsyncTask(sendQuery))
                    {
                        if (query.Result != 0)
                        {
                            return;
                        }

                        var dt = new TzDataTable(TzTable.UserAccount, query.DS);
                        foreach (var dr in dt.Rows)
                        {
                            if (dr[TzUserAccountFrnFilter.IsLogin].BooleanValue && !dr[TzUserAccountFrnFilter.IsSystem].BooleanValue)
                            {
                                if (MessageBox.Show(owner, TzLocalization.CreateToolTipText(284238, "There are client connected to Server.{x}Do you want to update anyway?"), TzLocalization.CreateText(284238, "Obbenix Update"), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) != DialogResult.No)
                                {
                                    break;
                                }
                                return;
                            }
                        }
                    }
                }
            }

            using (UpdateWindow uw = new UpdateWindow(true))
            {
                uw.WithQuestion = check;
                uw.RunClient = false;
                uw.UpdateVersion = updateVersion;
                uw.ShowDialog(owner);
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Event handlers must return void, so the three menu handlers are async void and await the
        /// task-returning server methods.
        /// </summary>
        private async void mi_Refresh_Click(object sender, EventArgs e)
        {
            await GetServerState();
        }
        private async void mi_StartServer_Click(object sender, EventArgs e)
        {
            await SetServerState(false, true);
        }

        private async void mi_StopServer_Click(object sender, EventArgs e)
        {
            await SetServerState(false, false);
        }

        /// <summary>
        /// Takes and clears the pending action before running it, so a second click or a later tip
        /// cannot repeat it. Exceptions are logged and shown in the exception form.
        /// </summary>
        private async void agentIcon_BalloonTipClicked(object sender, EventArgs e)
        {
            BalloonCmdEnum cmd = balloonCmd;
            balloonCmd = BalloonCmdEnum.None;
            try
            {
                switch (cmd)
                {
                    case BalloonCmdEnum.ShowWindow:
                        ShowWindow(WindowAction.NONE);
                        break;
                    case BalloonCmdEnum.Reconnect:
                        LoginServer();
                        break;
                    case BalloonCmdEnum.SystemMessage:
                        ShowMessages();
                        break;
                    case BalloonCmdEnum.SelectSetup:
                        ShowWindow(WindowAction.SELECT_SETUP_FILE);
                        break;
                    case BalloonCmdEnum.UpdateObbenix:
                        await CheckForUpdates(null, false);
                        break;
                }
            }
            catch (Exception ex)
            {
                OnLogException("TzServerAgent.BalloonTipClicked", ex);
                TzFormException.ShowException(ex, null);
            }
        }

        private void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e)
        {
            Application.Exit();
        }

        private void agentIcon_DoubleClick(object sender, EventArgs e)
        {
            ShowWindow(WindowAction.NONE);
        }

        private void agentMenu_Opened(object sender, EventArgs e)
        {
            RefreshServiceStatus();
        }

        private void mi_ShowWindow_Click(object sender, EventArgs e)
        {
            ShowWindow(WindowAction.NONE);
        }

        private void mi_Login_Click(object sender, EventArgs e)
        {
            LoginServer();
        }

        private void mi_Logout_Click(object sender, EventArgs e)
        {
            LogoutServer();
        }

        /// <summary>
        /// Checks for a newer version synchronously. If none is found, the checker's message
        /// appears as an informational tip with no click action. If one is found, a warning tip
        /// names it, and its click runs CheckForUpdates through the UpdateObbenix action.
        /// </summary>
        private void mi_CheckForUpdates_Click(object sender, EventArgs e)
        {
            using (UpdateWindow uw = new UpdateWindow())
            {
                updateVersion = uw.CheckUpdates(out string message);
                if (updateVersion == null)
                {
                    string caption = TzLocalization.CreateText(284229, "Obbenix Update");
                    balloonCmd = BalloonCmdEnum.None;
                    ShowBalloonTip(1000, caption, message, ToolTipIcon.Info);
                }
                else
                {
                    string caption = TzLocalization.CreateText(284229, "Obbenix Update");
                    balloonCmd = BalloonCmdEnum.UpdateObbenix;
                    ShowBalloonTip(1000, caption, TzLocalization.CreateToolTipText(284229, "There is a new version avaliable on the server: {0}{x} Click here to update Obbenix", updateVersion.ToString()), ToolTipIcon.Warning);
                }
            }
        }

        private void mi_SwitchVersion_OnClick(object sender, EventArgs e)
        {
            SwitchVersion();
        }

        private void mi_Exit_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }

        /// <summary>
        /// Every service handler follows the same steps. It disables the service items, asks the
        /// service through WCFClient, shows a failure message as a tip with no click action, and
        /// then restores the items from the actual status.
        /// </summary>
        private void mi_ServiceStart_Click(object sender, EventArgs e)
        {
            DisabledServiceItems();
            using (WCFClient wcf = new WCFClient())
            {
                if (!wcf.StartObbenixService(out string message))
                {
                    string caption = TzLocalization.CreateText(284230, "Start ObbenixService");
                    balloonCmd = BalloonCmdEnum.None;
                    ShowBalloonTip(1000, caption, message, ToolTipIcon.Warning);
                }
            }
            RefreshServiceStatus();
        }

        private void mi_ServicePause_Click(object sender, EventArgs e)
        {
            DisabledServiceItems();
            using (WCFClient wcf = new WCFClient())
            {
                if (!wcf.PauseObbenixService(out string message))
                {
                    string caption = TzLocalization.CreateText(284231, "Pause ObbenixService");
                    balloonCmd = BalloonCmdEnum.None;
                    ShowBalloonTip(1000, caption, message, ToolTipIcon.Warning);
                }
            }
            RefreshServiceStatus();
        }

        private void mi_ServiceExit_Click(object sender, EventArgs e)
        {
            DisabledServiceItems();
            using (WCFClient wcf = new WCFClient())
            {
                if (!wcf.StopObbenixService(out string message))
                {
                    string caption = TzLocalization.CreateText(284232, "Stop ObbenixService");
                    balloonCmd = BalloonCmdEnum.None;
                    ShowBalloonTip(1000, caption, message, ToolTipIcon.Warning);
                }
            }
            RefreshServiceStatus();
        }

        private void mi_ServiceRestart_Click(object sender, EventArgs e)
        {
            DisabledServiceItems();
            using (WCFClient wcf = new WCFClient())
            {
                if (!wcf.RestartObbenixService(out string message))
                {
                    string caption = TzLocalization.CreateText(284233, "Restart ObbenixService");
                    balloonCmd = BalloonCmdEnum.None;
                    ShowBalloonTip(1000, caption, message, ToolTipIcon.Warning);
                }
            }
            RefreshServiceStatus();
        }

        private void mi_SetSysTopUserPassword_Click(object sender, EventArgs e)
        {
            ShowWindow(WindowAction.SET_PASSWORD);
        }

        private void mi_ShowMessages_Click(object sender, EventArgs e)
        {
            ShowMessages();
        }

        /// <summary>
        /// Forwards database-deleted notices from the create-database dialog to the window, if one
        /// is open.
        /// </summary>
        private void formCreateDB_OnDatabaseDeleted(ObbenixDB db)
        {
            if (formMain != null)
            {
                formMain.OnDatabaseDeleted(db);
            }
        }

        /// <summary>
        /// Posts the exit to the base's synchronization context when one exists, so
        /// Application.Exit runs on that context's thread. Otherwise it calls it directly on the
        /// current thread.
        /// </summary>
        private void _pipeServer_OnExit()
        {
            if (base.synchronizationContext != null)
            {
                base.synchronizationContext.Post(delegate (object state)
                {
                    Application.Exit();
                }, null);
            }
            else
            {
                Application.Exit();
            }
        }
        #endregion

        #region IObbenixInstanceManager Members
        /// <summary>
        /// The server instance name from the last settings reply. The Sql properties below pass
        /// straight through to settings; writing them changes only this local copy, not the server.
        /// </summary>
        public string Instance
        {
            get
            {
                return settings.serverInstance;
            }
        }

        public string SqlInstance
        {
            get
            {
                return settings.sqlInstance;
            }
            set
            {
                settings.sqlInstance = value;
            }
        }

        public string DataBase
        {
            get
            {
                return settings.sqlDatabase;
            }
            set
            {
                settings.sqlDatabase = value;
            }
        }

        public string SqlLogin
        {
            get
            {
                return settings.sqlLogin;
            }
            set
            {
                settings.sqlLogin = value;
            }
        }

        public string SqlPassword
        {
            get
            {
                return settings.sqlPassword;
            }
            set
            {
                settings.sqlPassword = value;
            }
        }

        public bool SqlSSPI
        {
            get
            {
                return settings.sqlSSPI;
            }
            set
            {
                settings.sqlSSPI = value;
            }
        }

        #endregion

        #region IObbenixInstanceManager Methods
        /// <summary>
        /// Synchronously requests every instance. On OK the shared list is rebuilt. On failure the
        /// previous contents are returned unchanged. Callers receive the live list, which later
        /// refreshes clear and refill.
        /// </summary>
        public List<ObbenixInstance> GetInstances()
        {
            using (var query = new TzQuery())
            {
                query.Cmd = TzCommand.GetInstances;
                using (var readQuery = base.ProcessQuery(query, false))
                {
                    if (readQuery.Result == TzCommandError.OK)
                    {
                        FillObbenixInstances(readQuery.DS);
                    }
                }
            }
            return obbenixInstances;
        }

        /// <summary>
        /// Sends the proposed name and, on OK, returns the name that comes back, which may differ
        /// from the input. On failure it returns null with err set. An OK reply without an Instance
        /// row returns null with err left null.
        /// </summary>
        public string CheckInstanceName(string instanceName, out string err)
        {
            err = null;
            using (TzQuery query = new TzQuery())
            {
                query.Cmd = TzCommand.CheckInstanceName;
                var dt = query.DS.Tables.Add("Instance");
                dt.Columns.Add("name", typeof(String));
                var dr = dt.NewRow();
                dr["name"] = instanceName;
                dt.Rows.Add(dr);
                using (var readQuery = base.ProcessQuery(query, false))
                {
                    if (readQuery.Result == TzCommandError.OK)
                    {
                        dt = readQuery.DS.Tables["Instance"];
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            dr = dt.Rows[0];
                            instanceName = (string)dr["name"];
                            return instanceName;
                        }
                    }
                    else
                    {
                        // Custom errors carry their text in the first row of an ErrorMessage
                        // table. Any other error falls back to the enum name, for example
                        // NotConnected.
                        if (readQuery.Result == TzCommandError.Custom)
                        {
                            err = readQuery.DS.Tables["ErrorMessage"].Rows[0]["message"].ToString();
                        }
                        else
                        {
                            err = readQuery.Result.ToString();
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Sends the name, alias, the SQL fields of the first DBSettings entry and the start and
        /// system-login options, so DBSettings needs at least one entry. On OK the server's view of
        /// the new instance is copied back into the same object. Errors are reported only through
        /// err.
        /// </summary>
        public void NewInstance(ObbenixInstance instance, out string err)
        {
            err = null;
            using (TzQuery query = new TzQuery())
            {
                query.Cmd = TzCommand.NewInstance;
                var dt = query.DS.Tables.Add("Instance");
                dt.Columns.Add("name", typeof(String));
                dt.Columns.Add("aliasName", typeof(String));
                dt.Columns.Add("sqlInstance", typeof(String));
                dt.Columns.Add("database", typeof(String));
                dt.Columns.Add("sqlLogin", typeof(String));
                dt.Columns.Add("sqlPassword", typeof(String));
                dt.Columns.Add("sqlSSPI", typeof(Boolean));
                dt.Columns.Add("autoStart", typeof(Boolean));
                dt.Columns.Add("neverUpdateClients", typeof(Boolean));
                dt.Columns.Add("sysLogin", typeof(String));
                dt.Columns.Add("sysPassword", typeof(String));
                dt.Columns.Add("allowRemoteConnections", typeof(Boolean));
                var dr = dt.NewRow();
                dr["name"] = instance.Name;
                dr["aliasName"] = instance.AliasName;
                dr["sqlInstance"] = instance.DBSettings[0].Instance;
                dr["database"] = instance.DBSettings[0].Database;
                dr["sqlLogin"] = instance.DBSettings[0].Login;
                dr["sqlPassword"] = instance.DBSettings[0].Password;
                dr["sqlSSPI"] = instance.DBSettings[0].SSPI;
                dr["autoStart"] = instance.AutoStart;
                dr["sysLogin"] = instance.SysLogin;
                dr["sysPassword"] = instance.SysPassword;
                dr["allowRemoteConnections"] = instance.AllowRemoteConnections;
                dt.Rows.Add(dr);
                using (var readQuery = base.ProcessQuery(query, false))
                {
                    if (readQuery.Result == TzCommandError.OK)
                    {
                        dt = readQuery.DS.Tables["Instances"];
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            dr = dt.Rows[0];
                            instance.Name = (string)dr["name"];
                            instance.AliasName = (string)dr["aliasName"];
                            instance.IsInstance = (bool)dr["isInstance"];
                            instance.IsRunning = (bool)dr["isRunning"];
                            instance.AutoStart = (bool)dr["autoStart"];
                            instance.ServerIP = (string)dr["serverIP"];
                            // The reply's port column is named port, whereas FillObbenixInstances
                            // reads serverPort from its Instances table.
                            instance.ServerPort = (ushort)dr["port"];
                        }
                    }
                    else
                    {
                        if (readQuery.Result == TzCommandError.Custom)
                        {
                            err = readQuery.DS.Tables["ErrorMessage"].Rows[0]["message"].ToString();
                        }
                        else
                        {
                            err = readQuery.Result.ToString();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Asks the server to remove the named instance and, depending on the flags, its database
        /// and files. Returns true on OK, otherwise false with err set as in the other instance
        /// calls.
        /// </summary>
        public bool RemoveInstance(string instanceName, bool removeDB, bool removeFiles, out string err)
        {
            err = null;
            using (TzQuery query = new TzQuery())
            {
                query.Cmd = TzCommand.RemoveInstance;
                var dt = query.DS.Tables.Add("Instance");
                dt.Columns.Add("name", typeof(String));
                dt.Columns.Add("removeDB", typeof(Boolean));
                dt.Columns.Add("removeFiles", typeof(Boolean));
                var dr = dt.NewRow();
                dr["name"] = instanceName;
                dr["removeDB"] = removeDB;
                dr["removeFiles"] = removeFiles;
                dt.Rows.Add(dr);
                using (var readQuery = base.ProcessQuery(query, false))
                {
                    if (readQuery.Result == TzCommandError.OK)
                    {
                        return true;
                    }
                    else
                    {
                        if (readQuery.Result == TzCommandError.Custom)
                        {
                            err = readQuery.DS.Tables["ErrorMessage"].Rows[0]["message"].ToString();
                        }
                        else
                        {
                            err = readQuery.Result.ToString();
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Starts the named instance on the server. It uses the same one-column Instance request
        /// and error reporting as StopInstance below.
        /// </summary>
        public bool StartInstance(string instanceName, out string err)
        {
            err = null;
            using (TzQuery query = new TzQuery())
            {
                query.Cmd = TzCommand.StartInstance;
                var dt = query.DS.Tables.Add("Instance");
                dt.Columns.Add("name", typeof(String));
                var dr = dt.NewRow();
                dr["name"] = instanceName;
                dt.Rows.Add(dr);
                using (var readQuery = base.ProcessQuery(query, false))
                {
                    if (readQuery.Result == TzCommandError.OK)
                    {
                        return true;
                    }
                    else
                    {
                        if (readQuery.Result == TzCommandError.Custom)
                        {
                            err = readQuery.DS.Tables["ErrorMessage"].Rows[0]["message"].ToString();
                        }
                        else
                        {
                            err = readQuery.Result.ToString();
                        }
                    }
                }
            }
            return false;
        }

        public bool StopInstance(string instanceName, out string err)
        {
            err = null;
            using (TzQuery query = new TzQuery())
            {
                query.Cmd = TzCommand.StopInstance;
                var dt = query.DS.Tables.Add("Instance");
                dt.Columns.Add("name", typeof(String));
                var dr = dt.NewRow();
                dr["name"] = instanceName;
                dt.Rows.Add(dr);
                using (var readQuery = base.ProcessQuery(query, false))
                {
                    if (readQuery.Result == TzCommandError.OK)
                    {
                        return true;
                    }
                    else
                    {
                        if (readQuery.Result == TzCommandError.Custom)
                        {
                            err = readQuery.DS.Tables["ErrorMessage"].Rows[0]["message"].ToString();
                        }
                        else
                        {
                            err = readQuery.Result.ToString();
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Updates the alias and the auto-start flag. On OK aliasName is replaced by the value the
        /// server returns, so callers see any change the server made. On failure msg holds the
        /// error.
        /// </summary>
        public bool EditInstance(string name, ref string aliasName, bool autoStart, out string msg)
        {
            msg = null;
            using (TzQuery query = new TzQuery())
            {
                query.Cmd = TzCommand.UpdateInstance;
                var dt = query.DS.Tables.Add("Instance");
                dt.Columns.Add("name", typeof(String));
                dt.Columns.Add("aliasName", typeof(String));
                dt.Columns.Add("autoStart", typeof(Boolean));
                var dr = dt.NewRow();
                dr["name"] = name;
                dr["aliasName"] = aliasName;
                dr["autoStart"] = autoStart;
                dt.Rows.Add(dr);
                using (var readQuery = base.ProcessQuery(query, false))
                {
                    if (readQuery.Result == TzCommandError.OK)
                    {
                        aliasName = readQuery.DS.Tables["Instance"].Rows[0]["aliasName"].ToString();
                        return true;
                    }
                    else
                    {
                        if (readQuery.Result == TzCommandError.Custom)
                        {
                            msg = readQuery.DS.Tables["ErrorMessage"].Rows[0]["message"].ToString();
                        }
                        else
                        {
                            msg = readQuery.Result.ToString();
                        }
                    }
                }
            }
            return false;
        }
        #endregion

        #region Db Methods
        /// <summary>
        /// Passes useCache in a one-row Settings table and collects instance names from the
        /// SqlServer table. On error err is set and an empty list is returned.
        /// </summary>
        public List<String> GetSQLInstances(bool useCache, out string err)
        {
            err = null;
            List<String> retVal = new List<string>();
            using (var query = new TzQuery(TzCommand.GetLocalSqlInstances))
            {
                var dt = query.DS.Tables.Add("Settings");
                dt.Columns.Add("useCache", typeof(Boolean));
                dt.Rows.Add(new object[] { useCache });
                using (var readQuery = base.ProcessQuery(query, false))
                {
                    if (readQuery.Result == TzCommandError.OK)
                    {
                        foreach (DataRow dr in readQuery.DS.Tables["SqlServer"].Rows)
                        {
                            String instance = (string)dr["instance"];
                            retVal.Add(instance);
                        }
                    }
                    else
                    {
                        if (readQuery.Result == TzCommandError.Custom)
                        {
                            err = readQuery.DS.Tables["ErrorMessage"].Rows[0]["message"].ToString();
                        }
                        else
                        {
                            err = readQuery.Result.ToString();
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Sends the connection fields. On OK it reads dbPath and the nullable isLocal from the
        /// first Instance row and the names from the Database table. isLocal stays null when the
        /// server sends DBNull or the call fails, and dbPath stays empty on failure.
        /// </summary>
        public List<String> GetSQLDatabases(ObbenixDB db, out string dbPath, out bool? isLocal, out string err)
        {
            err = null;
            dbPath = string.Empty;
            isLocal = null;
            List<String> retVal = new List<string>();
            using (var query = new TzQuery(TzCommand.GetLocalSqlInstanceDatabases))
            {
                var dt = query.DS.Tables.Add("Settings");
                dt.Columns.Add("instance", typeof(String));
                dt.Columns.Add("login", typeof(String));
                dt.Columns.Add("password", typeof(String));
                dt.Columns.Add("sspi", typeof(Boolean));
                var dr = dt.NewRow();
                dr["instance"] = db.Instance;
                dr["login"] = db.Login;
                dr["password"] = db.Password;
                dr["sspi"] = db.SSPI;
                dt.Rows.Add(dr);
                using (var readQuery = base.ProcessQuery(query, false))
                {
                    if (readQuery.Result == TzCommandError.OK)
                    {
                        var instanceTable = readQuery.DS.Tables["Instance"];
                        dbPath = (string)instanceTable.Rows[0]["dbPath"];
                        if (!instanceTable.Rows[0].IsNull("isLocal"))
                        {
                            isLocal = (bool)instanceTable.Rows[0]["isLocal"];
                        }
                        foreach (DataRow databaseRow in readQuery.DS.Tables["Database"].Rows)
                        {
                            String database = (string)databaseRow["name"];
                            retVal.Add(database);
                        }
                    }
                    else
                    {
                        if (readQuery.Result == TzCommandError.Custom)
                        {
                            err = readQuery.DS.Tables["ErrorMessage"].Rows[0]["message"].ToString();
                        }
                        else
                        {
                            err = readQuery.Result.ToString();
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns Abort without contacting the server while another command runs. It sends the
        /// instance name with a copy of db serialised through ObbenixDB.ToXML using the
        /// ObbenixDB_NON_TRANSFERABLE option. The message is always read from ErrorMessage, on
        /// success too. It is shown when the check fails or when not silent, so silent suppresses
        /// only success messages.
        /// </summary>
        public TzCommandError CheckDB(IWin32Window owner, ObbenixDB db, out string message, bool silent = false)
        {
            message = string.Empty;
            var caption = TzLocalization.GetEnumText(TzLocTextEnum.CONFIG_DB);
            if (!IsAllowContinue(caption, false))
            {
                return TzCommandError.Abort;
            }

            using (var query = new TzQuery(TzCommand.CheckForDatabase))
            {
                var dt = query.DS.Tables.Add(nameof(ServerSettings));
                dt.Columns.Add("instance", typeof(String));
                dt.Columns.Add("dbSettings", typeof(String));
                var dr = dt.NewRow();
                dr["instance"] = this.Instance;
                dr["dbSettings"] = ObbenixDB.ToXML(new ObbenixDB(db, false, false), ObbenixDB.ObbenixDB_NON_TRANSFERABLE);
                dt.Rows.Add(dr);
                using (var readQuery = base.ProcessQuery(query, false))
                {
                    var result = readQuery.Result;
                    var dtError = readQuery.DS.Tables["ErrorMessage"];
                    message = (string)dtError.Rows[0]["message"];

                    var icon = result == TzCommandError.OK ? MessageBoxIcon.Information : MessageBoxIcon.Warning;
                    if (result != TzCommandError.OK || !silent)
                    {
                        MessageBox.Show(owner, message, caption, MessageBoxButtons.OK, icon);
                    }
                    return result;
                }
            }
        }

        /// <summary>
        /// With the form, an empty database name defaults to the cached one. Cancelling returns
        /// false, and choosing an existing database marks db active and returns true without
        /// creating anything. Otherwise, or without the form, it sends CreateDataBase with every
        /// creation option. Result 0 returns true, Custom shows the server's error text, and other
        /// results show the standard message.
        /// </summary>
        public bool CreateDB(IWin32Window owner, ObbenixDB db, bool withForm = true)
        {
            if (withForm)
            {
                if (string.IsNullOrEmpty(db.Database)) { db.Database = settings.sqlDatabase; }
                using (TzFormCreateDB formDBAdmin = new TzFormCreateDB(this, db, true, false))
                {
                    formDBAdmin.OnDatabaseDeleted += formCreateDB_OnDatabaseDeleted;
                    if (formDBAdmin.ShowDialog(owner) != DialogResult.OK) { return false; }
                    if (formDBAdmin.DBSelected)
                    {
                        db.IsInactive = false;
                        return true;
                    }
                }
            }
            using (var query = new TzQuery(TzCommand.CreateDataBase))
            {
                var dt = query.DS.Tables.Add("Settings");
                dt.Columns.Add("instance", typeof(String));
                dt.Columns.Add("login", typeof(String));
                dt.Columns.Add("password", typeof(String));
                dt.Columns.Add("database", typeof(String));
                dt.Columns.Add("sspi", typeof(Boolean));
                dt.Columns.Add("withData", typeof(Boolean));
                dt.Columns.Add("useScript", typeof(Boolean));
                dt.Columns.Add("isDefaultPath", typeof(Boolean));
                dt.Columns.Add("dbDataPath", typeof(String));
                dt.Columns.Add("dbLogPath", typeof(String));
                dt.Columns.Add("includeTemplateClients", typeof(Boolean));
                var dr = dt.NewRow();
                dr["instance"] = db.Instance;
                dr["login"] = db.Login;
                dr["password"] = db.Password;
                dr["database"] = db.Database;
                dr["sspi"] = db.SSPI;
                dr["withData"] = db.WithData;
                dr["useScript"] = db.UseScript;
                dr["isDefaultPath"] = db.IsDefaultPath;
                dr["dbDataPath"] = db.DataPath;
                dr["dbLogPath"] = db.LogPath;
                dr["includeTemplateClients"] = db.IncludeTemplateClients;
                dt.Rows.Add(dr);
                using (var readQuery = base.ProcessQuery(query, false))
                {
                    switch (readQuery.Result)
                    {
                        case 0:
                            return true;
                        case TzCommandError.Custom:
                            TzUtils.ShowErrorMessage(owner, TzLocTextEnum.TZ_LOCAL_CUSTOM_ERR, readQuery.DS);
                            break;
                        default:
                            readQuery.ShowMessage(owner);
                            break;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Asks for confirmation first, and Cancel returns false. The delete request built from db
        /// is then forced to run synchronously. Success shows an information box and returns true;
        /// Custom shows the server's text; other failures show the standard message.
        /// </summary>
        public bool DeleteDB(IWin32Window owner, ObbenixDB db)
        {
            if (MessageBox.Show(owner, TzLocalization.CreateToolTipText(260076, "Do you really want to delete Database: '{0}'?", db.Database), TzLocalization.CreateText(260076, "Delete Database"), MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.Cancel)
            {
                return false;
            }
            using (TzQuery queryData = new DeleteDBQueryData().ClientSend(db))
            {
                queryData.QueryType = TzQueryType.Standard;
                queryData.isAsync = false;
                using (var query = base.ProcessQuery(queryData, false))
                {                    
                    switch (query.Result)
                    {
                        case 0:
                            MessageBox.Show(owner, TzLocalization.GetEnumText(TzLocTextEnum.DELETE_DB_INFO), TzLocalization.GetEnumText(TzLocTextEnum.DELETE_DB_CAPTION), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            return true;
                        case TzCommandError.Custom:
                            TzUtils.ShowErrorMessage(owner, TzLocTextEnum.DELETE_DB_CAPTION, query.DS);
                            break;
                        default:
                            query.ShowMessage(owner);
                            break;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Sends the same payload as CheckDB but with DbConnectionCheck. Success returns true
        /// without a message. Failures show the server's ErrorMessage text and return false.
        /// </summary>
        public bool CheckConnectionToDB(IWin32Window owner, ObbenixDB db)
        {
            using (var query = new TzQuery(TzCommand.DbConnectionCheck))
            {
                var dt = query.DS.Tables.Add(nameof(ServerSettings));
                dt.Columns.Add("instance", typeof(String));
                dt.Columns.Add("dbSettings", typeof(String));
                var dr = dt.NewRow();
                dr["instance"] = this.Instance;
                dr["dbSettings"] = ObbenixDB.ToXML(new ObbenixDB(db, false, false), ObbenixDB.ObbenixDB_NON_TRANSFERABLE);
                dt.Rows.Add(dr);
                using (var readQuery = base.ProcessQuery(query, false))
                {
                    TzCommandError result = readQuery.Result;
                    string message = result.ToString();
                    if (result != TzCommandError.OK)
                    {
                        var dtError = readQuery.DS.Tables["ErrorMessage"];
                        message = (string)dtError.Rows[0]["message"];
                    }

                    string caption = TzLocalization.GetEnumText(TzLocTextEnum.CHECK_DB_CONNECTION);
                    MessageBoxIcon icon = result == TzCommandError.OK ? MessageBoxIcon.Information : MessageBoxIcon.Warning;
                    bool retVal = result == TzCommandError.OK;
                    if (!retVal) { MessageBox.Show(owner, message, caption, MessageBoxButtons.OK, icon); }
                    return retVal;
                }
            }
        }
        #endregion
    }
}
