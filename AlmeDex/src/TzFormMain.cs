/*
 * Builds and drives the main administration window for a server agent object. The agent-taking
 * constructor calls InitForm, which builds the designer layout, binds the log viewer, license,
 * instances and automation controls to the agent, rearranges the navigation tree and defines the
 * columns of the command and database grids. Handle creation and destruction register and
 * unregister the window with the agent as its active form. OnShown starts a one-second timer that
 * DoneForm stops and disposes, and the splitter position is kept in a field so it survives resizes
 * and can be saved as a config item. ExecuteAction handles outside requests: it first ensures a
 * login, then selects the matching tree node.
 */
using RenvaVex;
using PelvaTor;
using TelbeNix;
using TelbeNix.UserManagement;
using PelriDor;
using IxtaVik;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace AlmeDex
{
    public partial class TzFormMain : TzForm
    {
        #region Variables

        int cmdCounter = 0;
        /// <summary>
        /// Server agent that the form reads state from and forwards actions to. It stays null when
        /// the parameterless constructor is used, which is why the handle overrides check it before
        /// use.
        /// </summary>
        private TzServerAgent agent;

        /// <summary>
        /// Backing field for IsSettingApplied; the property also restyles the Apply button, so set
        /// the property, not this field, when the button should follow.
        /// </summary>
        private bool _isSettingsApplied;
        private TzEventLocker timerLocker = new TzEventLocker(true);
        private Dictionary<Guid, TzRow> dictCommandRow = new Dictionary<Guid, TzRow>();
        /// <summary>
        /// Held by ExecuteAction while it changes the tree selection. While locked,
        /// IsSettingApplied stores its flag but leaves the Apply button's colour and hint
        /// untouched.
        /// </summary>
        private TzEventLocker lockControls = new TzEventLocker(true);
        private TzEventLocker lockInstances = new TzEventLocker(true);
        private TzEventLocker lockSSL = new TzEventLocker(true);
        private TzEventLocker lockRestSSL = new TzEventLocker(true);
        private TzEventLocker lockSASSL = new TzEventLocker(true);
        /// <summary>
        /// Last known tree splitter position, 240 until the tree panel reports another. OnShown
        /// applies it, OnSizeChanged reapplies it after a resize, and the SplitterDistance config
        /// property reads and writes it.
        /// </summary>
        private int splitterDistance = 240;
        /// <summary>
        /// Default status text, replaced in InitForm with the localized processing message.
        /// </summary>
        private string PROCESSING = "Processing...";
        private Dictionary<string, TzRow> dictInfoRows = new Dictionary<string, TzRow>();

        #endregion Variables

        #region Controls

        /// <summary>
        /// Created in InitForm around a log retriever for the agent and added as an extra panel of
        /// the tree view.
        /// </summary>
        private IxtaVik.LogViewerControl logViewer;
        private IxtaVik.TzControlLicenseInfo licenseControl;

        /// <summary>
        /// Tree nodes looked up by name in InitForm; the instances node is moved to become the only
        /// child of the administration node.
        /// </summary>
        TreeNode node_instances_management;
        TreeNode node_fenvavik_administration;

        /// <summary>
        /// Created in InitForm with the agent and its login name, then docked to fill the
        /// automation page.
        /// </summary>
        private RenvaVex.AutomationControl automationControl;

        private Button btn_State;
        private TzLabel lbl_Stop;
        private TzLabel lbl_Start;
        private TzButton btn_Stop;
        private TzButton btn_Start;
        private ImageList stateImages;
        private ImageList btnImages;
        private System.Windows.Forms.Timer timer;
        private TzTextBox tb_Port;
        private TzLabel lbl_Port;
        private TzLabel lbl_IP;
        private ComboBox cb_IP;
        private TzButton btn_Apply;
        private Panel panelButtons;
        private TzButton btn_Cancel;
        private Line lineStateManagement;
        private Line lineNetworkSettings;
        private TzCheckBox chb_AgentRemoteConnections;
        private Line lineSystemLogin;
        private TzLabel lbl_SysPassword;
        private TzTextBox tb_SysPassword;
        private TzButton btn_Save;
        private SplitContainer splitContainer;
        private RichTextBox rtb_SqlQuery;
        private DataGridView dataGrid;
        private TzButton btn_ExecuteQuery;
        private Line line_Information;
        private TzTextBox tb_DBVersion;
        private TzLabel lbl_DBVersion;
        private TzTextBox tb_ObbenixVersion;
        private TzLabel lbl_ObbenixVersion;
        private Panel panelSysPassword;
        private TzTextBox tb_VerifyNewSysPassword;
        private TzTextBox tb_NewSysPassword;
        private TzButton btn_SysCancel;
        private TzButton btn_SysOK;
        private TzLabel lbl_VerifyNewSysPassword;
        private TzLabel lbl_NewSysPassword;
        private TzButton btn_ChangeSysPassword;
        private TzTextBox tb_SysLogin;
        private TzStatusStrip statusStrip;
        private ToolStripStatusLabel toolStripStatusLabel;
        private ToolStripProgressBar toolStripProgressBar;
        private ToolStripStatusLabel tsl_Version;
        private Line line_XMLUtilies;
        private Line line_Log;
        private Line line_Updates;
        private Line line_Archive;
        private TzButton ll_XMLRestore;
        private TzButton ll_XMLBackup;
        private TzButton ll_ViewArchive;
        private TzButton ll_SetArchivePath;
        private TzButton ll_ViewLocalLogFolder;
        private TzButton ll_ClearCommandLog;
        private TzButton ll_ViewCommandLog;
        private TzButton ll_ClearErrorLog;
        private TzButton ll_ViewErrorLog;
        private TzButton btn_SetSetupFile;
        private TzButton ll_UpdateObbenix;
        private TzButton ll_LicenseEmergency;
        private TzButton ll_UpdateLicense;
        private TzCheckBox chb_UseSSLServer;
        private Line line_SSL;
        private TzButton lbl_ChangeCertificate;
        private TzButton lbl_ViewCertificate;
        private TzCheckBox chb_OnlySSL;
        private TreeViewPanel treeViewPanel;
        private ScrollableControl xml_utilities;
        private ScrollableControl obbenix_database;
        private ScrollableControl commands;
        private ScrollableControl network_settings;
        private ScrollableControl system_login;
        private Panel panelStateManagement;
        private Panel panelNetworkSettings;
        private Panel panelSSLConnection;
        private Panel panelSystemLogin;
        private ScrollableControl license;
        private ScrollableControl fenvavik;
        private ScrollableControl logs;
        private ObbenixInstancesControl instances_management;
        private TzLabel lbl_SysLogin;
        private Panel panelSSLCertificate;
        private TzCheckBox chb_SAUseSSL;
        private TzButton btn_CAViewCert;
        private TzButton btn_SAChangeCert;
        private Line line_SSLCertificate;
        private ScrollableControl automation;
        private TzXMLWizardBackupControl xml_Backup;
        private TzXMLWizardRestoreControl xml_Restore;
        private Panel panelInformation;
        private Panel panelUpdates;
        private Panel panelArchive;
        private Panel panelLicense;
        private TzToolStripButton tsb_Break;
        private ToolStripSeparator toolStripSeparatorBreak;
        private TzToolStripStatusLabel tsi_Server;
        private ToolStripSeparator separatorServer;
        private TzMenuStrip menuStrip;
        private TzMenuItem miFile;
        private TzMenuItem miExit;
        private TzMenuItem miOptions;
        private TzMenuItem miAutoStart;
        private TzMenuItem miHelp;
        private TzMenuItem miNewLogin;
        private ToolStripSeparator toolStripSeparator1;
        /// <summary>
        /// Its columns are defined in InitForm; the hidden cmd and res columns sit next to the
        /// visible command and result columns.
        /// </summary>
        private TzGrid gridCommands;
        private Line line_Licensing;
        private TzButton btn_SwitchVersion;
        private ToolStrip toolStripDB;
        /// <summary>
        /// Replaced in InitForm by a newly built grid that is docked into the obbenix_database page
        /// below its tool strip.
        /// </summary>
        private TzGrid gridDB;
        private ToolStripSeparator toolStripSeparator2;
        private TzToolStripButton tsbtn_Refresh;
        private Panel pnl_RestApi;
        private TzCheckBox chb_HostRestApi;
        private TzTextBox tb_RestAPIPort;
        private TzCheckBox chb_HostWebApp;
        private TzLabel lbl_RestApiPort;
        private TzButton btn_RestApiViewCertificate;
        private TzButton btn_RestApiChangeCertificate;
        private Line line_RestApi;
        private TzLinkLabel lbl_VisitWebApp;
        private TzLinkLabel lbl_VisitApiPage;
        private TzButton btn_GetToken;
        private TzCheckBox chb_UseHttps;
        private TzToolStripDropDownButton tsdb_Tools;
        private TzMenuItem mi_ExportSettings;
        private TzMenuItem mi_ImportSettings;
        private TzToolStripDropDownButton tsdb_Management;
        private TzMenuItem mi_ManageSQLServers;
        private TzMenuItem mi_RegisterNewDatabase;
        private ToolStripSeparator toolStripSeparator3;
        private TzBackupDBControl db_Backup;
        private TzRestoreDBControl db_Restore;
        private TzMenuItem mi_ClientMigration;
        private ToolStripSeparator toolStripSeparator4;
        private TzLabel lbl_RestIPAddress;
        private ComboBox cb_RestAddress;
        /// <summary>
        /// Shows a hint icon to the left of btn_Apply; IsSettingApplied clears its error text once
        /// the settings are applied.
        /// </summary>
        private ErrorProvider applyInfoProvider;
        private UserListControl userListControl;
        private UserGroupsListControl userGroupControl;
        private ClientListControl clientListControl;
        private LicenseManagementControl licenseManagementControl;
        private ActiveConnectionsControl activeConnectionsControl;

        #endregion Controls

        /// <summary>
        /// Builds only the designer layout. No agent is stored and InitForm is not called, so none
        /// of the agent-bound wiring happens.
        /// </summary>
        public TzFormMain()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Stores the agent before InitForm runs, because InitForm reads it at once for the
        /// processing state, the stop icon, the log retriever and the controls bound to it.
        /// </summary>
        public TzFormMain(TzServerAgent agent) : base(false, true)
        {
            this.agent = agent;
            InitForm();
        }

        /// <summary>
        /// Saved as a config item. The getter first copies the live position from the tree panel so
        /// the saved value matches what the user dragged. The setter stores the value even when the
        /// tree panel does not exist yet, so OnShown can apply it later.
        /// </summary>
        [TzConfigItem]
        public int SplitterDistance
        {
            get 
            {
                if (this.treeViewPanel != null)
                {
                    this.splitterDistance = treeViewPanel.SplitterDistance;
                }
                return this.splitterDistance;
            }
            set 
            { 
                this.splitterDistance = value;
                if(this.treeViewPanel != null )
                {
                    this.treeViewPanel.SplitterDistance = splitterDistance;
                }
            }
        }

        public override TzHelpTopic HelpTopic
        {
            get { return TzHelpTopic.ServerAgent; }
        }

        /// <summary>
        /// Marks whether edited settings have been applied. Setting true clears the apply hint and
        /// restores the normal text colour; setting false paints the Apply button red. While
        /// lockControls is held only the flag changes and the button keeps its previous look.
        /// </summary>
        private bool IsSettingApplied
        {
            get { return _isSettingsApplied; }
            set
            {
                _isSettingsApplied = value;
                if (!lockControls.Locked)
                {
                    if (_isSettingsApplied)
                    {
                        applyInfoProvider.SetError(btn_Apply, string.Empty);
                        btn_Apply.ForeColor = SystemColors.ControlText;
                    }
                    else
                    {
                        btn_Apply.ForeColor = Color.Red;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the agent-bound window. The base setup runs first, then the designer layout, and
        /// only then are the designer-created controls configured and extra controls created, since
        /// every later step uses controls that InitializeComponent creates.
        /// </summary>
        protected override void InitForm()
        {
            base.InitForm();

            InitializeComponent();

            // Enables or disables the abort controls to match whether the agent is busy at the
            // moment the window opens.
            AbortEnabled(agent.IsProcessing);
            // The password-change panel stays hidden until a change is requested.
            panelSysPassword.Visible = false;

            this.tsi_Server.Click += new EventHandler(tsi_Server_Click);
            // Builds the version label from the file version plus a bitness suffix, for example "
            // (x64)" when running as a 64-bit process.
            this.tsl_Version.Text = TzLocalization.CreateText(250002, "Version {1}, build {0}", TzUtils.GetFileVersion(), "9.2") + (Environment.Is64BitProcess ? " (x64)" : " (x86)");
            this.tsb_Break.Image = agent.StopIcon.ToBitmap();

            logViewer = new LogViewerControl(new ServerLogRetreiver(this.agent));

            treeViewPanel.Panels.Add(logViewer);

            // The license and instances controls share this form's agent, and the three instance
            // events are routed to handlers on this form.
            licenseControl.manager = this.agent;
            this.instances_management.manager = this.agent;
            this.instances_management.OnRemoveInstance += new ObbenixInstanceEventHandler(instances_management_OnRemoveInstance);
            this.instances_management.OnSetInstance += new ObbenixInstanceEventHandler(instances_management_OnSetInstance);
            this.instances_management.OnStopInstance += new ObbenixInstanceEventHandler(instances_management_OnStopInstance);

            treeViewPanel.BeforeSelectedChanged += treeViewPanel_BeforeSelectedChanged;
            treeViewPanel.AfterSelectedChanged += treeViewPanel_AfterSelectedChanged;

            // Minimum widths keep the tree at least 120 pixels wide and the content panel at least
            // 400.
            treeViewPanel.SplitContainer.Panel1MinSize = 120;
            treeViewPanel.SplitContainer.Panel2MinSize = 400;

            //Instances Management
            this.node_instances_management = this.treeViewPanel.FindNode("instances_management");
            // Both nodes are tagged with the same RefreshInstances method of the instances
            // control.
            this.node_instances_management.Tag = new EmptyTag(instances_management.RefreshInstances);

            this.node_fenvavik_administration = this.treeViewPanel.FindNode("fenvavik_administration");
            this.node_fenvavik_administration.Tag = new EmptyTag(instances_management.RefreshInstances);
            // Clearing the administration node's children and re-adding the instances node leaves
            // that node as its only child, whatever the designer put there.
            this.node_fenvavik_administration.Nodes.Clear();
            this.node_fenvavik_administration.Nodes.Add(node_instances_management);

            // BeginUpdate and EndUpdate bracket the column setup so the grid applies all the
            // columns together.
            gridCommands.BeginUpdate();
            gridCommands.Name = "gridCommands";
            gridCommands.CanSearch = true;
            gridCommands.CanAddNewRow = false;
            gridCommands.AllowDelete = false;
            gridCommands.Columns.Add(new TzColumn("number", "#") { CaptionID = 284165, Width = 20, AllowEdit = true, AllowSort = false });
            gridCommands.Columns.Add(new TzColumn("client", "Client") { CaptionID = 284166, Width = 200, AllowEdit = true, AllowSort = false });
            gridCommands.Columns.Add(new TzColumn("cmd", "CMD") { CaptionID = 284279, Width = 260, AllowEdit = true, AllowSort = false, Visible = false });
            gridCommands.Columns.Add(new TzColumn("command", "Command") { CaptionID = 284167, Width = 260, AllowEdit = true, AllowSort = false, Visible = true });
            // One date picker serves both time columns. Its format joins the current culture's
            // short date and long time patterns; in en-US that gives "M/d/yyyy h:mm:ss tt".
            TzGridDatePicker datePicker = new TzGridDatePicker();
            datePicker.DateFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + " " + CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern;
            gridCommands.Columns.Add(new TzColumn("startTime", "Start Time") { CaptionID = 284168, Width = 120, AllowEdit = true, AllowSort = false, EditControl = datePicker });
            gridCommands.Columns.Add(new TzColumn("stopTime", "Stop Time") { CaptionID = 284169, Width = 120, AllowEdit = true, AllowSort = false, EditControl = datePicker });
            gridCommands.Columns.Add(new TzColumn("res", "Result") { CaptionID = 284181, Width = 260, AllowEdit = true, AllowSort = false, Visible = false });
            gridCommands.Columns.Add(new TzColumn("result", "Result") { CaptionID = 284181, Width = 260, AllowEdit = true, AllowSort = false, Visible = true });
            gridCommands.EndUpdate();

            //Database
            gridDB = new TzGrid();
            gridDB.Name = "gridDB";

            gridDB.Columns.Add(new TzColumn("num", "#") { Width = 30 });
            // Text-button cells on the database, user count and client count columns open their
            // own click handlers; the grid buttons further down handle reindex/shrink, unregister
            // and delete for a row.
            var gtb_DatabasePath = new TzGridTextButton() { Text = "..." };
            gtb_DatabasePath.ButtonClicked += gbtn_Click;
            gridDB.Columns.Add(new TzColumn("database", "SQL Database") { CaptionID = 284303, Width = 160, EditControl = gtb_DatabasePath });
            gridDB.Columns.Add(new TzColumn("instance", "SQL Instance") { CaptionID = 284301, Width = 160 });
            gridDB.Columns.Add(new TzColumn("state", "State") { CaptionID = 284324, Width = 120 });
            var cb_Active = new TzGridCheckBox();
            gridDB.Columns.Add(new TzColumn("active", "Active/Inactive") { CaptionID = 284331, Width = 120, EditControl = cb_Active });

            var gtbCountUsers = new TzGridTextButton() { Text = "..." };
            gtbCountUsers.ButtonClicked += gbtnUsers_Click;
            gridDB.Columns.Add(new TzColumn("countUsers", "Count users") { CaptionID = 284332, Width = 80, EditControl = gtbCountUsers });
            var gtbCountClients = new TzGridTextButton() { Text = "..." };
            gtbCountClients.ButtonClicked += gbtnClients_Click;
            gridDB.Columns.Add(new TzColumn("countClients", "Count clients") { CaptionID = 284333, Width = 80, EditControl = gtbCountClients });
            gridDB.Columns.Add(new TzColumn("dbSize", "DB Size") { CaptionID = 284334, Width = 80 });

            var btnShrinkDB = new TzGridButton() { Text = "Reindex/Shrink", LocalizationID = 284335 };
            btnShrinkDB.Click += new EventHandler(gbtnShrinkDB_Click);
            gridDB.Columns.Add(new TzColumn("shrinkDB", "Reindex/Shrink DB")
            {
                CaptionID = 284336,
                Width = 120,
                EditControl = btnShrinkDB,
                TextAlign = HorizontalAlignment.Center
            });
            var btnUnregisterDB = new TzGridButton() { Text = "Unregister", LocalizationID = 284337 };
            btnUnregisterDB.Click += new EventHandler(gbtnUnregisterDB_Click);
            gridDB.Columns.Add(new TzColumn("unregisterDB", "Unregister DB")
            {
                CaptionID = 284338,
                Width = 80,
                EditControl = btnUnregisterDB,
                TextAlign = HorizontalAlignment.Center
            });
            var btnDeleteDB = new TzGridButton() { Text = "Delete", LocalizationID = 284341 };
            btnDeleteDB.Click += new EventHandler(gbtnDeleteDB_Click);
            gridDB.Columns.Add(new TzColumn("deleteDB", "Delete DB")
            {
                CaptionID = 284342,
                Width = 80,
                EditControl = btnDeleteDB,
                TextAlign = HorizontalAlignment.Center
            });

            // The tool strip is looked up by control name on the database page and the grid is
            // placed below it. Dock Fill then sizes the grid, and BringToFront makes it the last
            // control docked, so it fills only the space the tool strip leaves.
            ToolStrip toolStripDB = (ToolStrip)obbenix_database.Controls["toolStripDB"];
            gridDB.CanAddNewRow = false;
            gridDB.AllowFiltering = true;
            gridDB.CanSearch = true;
            gridDB.AllowDelete = false;
            gridDB.Dock = DockStyle.Fill;
            gridDB.Location = new Point(0, toolStripDB.Height + 1);
            // Row edits on the database grid go through GridDB_BeforeRowEdited before they take
            // effect.
            gridDB.BeforeRowEdited += new RowBeforeEditedEventHandler(GridDB_BeforeRowEdited);
            obbenix_database.Controls.Add(gridDB);
            gridDB.BringToFront();

            PROCESSING = TzLocalization.GetEnumText(TzLocTextEnum.msProcessing);
            // Shows or hides the debug-only controls; OnDebugModeChanged calls it again whenever
            // debug mode changes.
            CheckDebugControls();
            automationControl = new AutomationControl(agent, agent.Settings.LoginName, false);
            automationControl.Name = "AutomationControl";
            automationControl.Dock = DockStyle.Fill;
            automation.Controls.Add(automationControl);

            //Subscribe to BackupPathChanged event.
            db_Backup.BackupPathChanged += SqlServer_BackupPathChanged;
            db_Restore.BackupPathChanged += SqlServer_BackupPathChanged;

            // Place the apply hint icon left of the button.
            applyInfoProvider.SetIconAlignment(btn_Apply, ErrorIconAlignment.MiddleLeft);
            applyInfoProvider.SetIconPadding(btn_Apply, 0);
            
            HelpProcessing();
        }

        /// <summary>
        /// Stops and disposes the refresh timer before base cleanup. Setting the field to null lets
        /// a repeated call skip this step.
        /// </summary>
        protected override void DoneForm()
        {
            if (this.timer != null)
            {
                this.timer.Stop();
                this.timer.Dispose();
                this.timer = null;
            }
            base.DoneForm();
        }

        /// <summary>
        /// Registers this window with the agent once its handle exists and makes it the agent's
        /// active form. The null check covers a window built by the parameterless constructor.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (this.agent != null)
            {
                this.agent.AllowHandle(this);
                this.agent.ActiveForm = this;
            }
        }

        /// <summary>
        /// Unregisters the window and clears the agent's active form before the base class destroys
        /// the handle.
        /// </summary>
        protected override void OnHandleDestroyed(EventArgs e)
        {
            if (this.agent != null)
            {
                this.agent.DeniedHandle(this);
                this.agent.ActiveForm = null;
            }
            base.OnHandleDestroyed(e);
        }

        /// <summary>
        /// Assigns localization text IDs to the window, menus, network, login, log, update, SSL,
        /// REST and tree items.
        /// </summary>
        protected override void Localization()
        {
            base.Localization();
            this.TextID = 284115;
            this.btn_Apply.TextID = 520006;
            this.btn_Save.TextID = 520005;
            this.btn_Cancel.TextID = 520001;
            this.miFile.TextID = 284246;
            this.miOptions.TextID = 284247;
            this.miHelp.TextID = 284248;
            this.miNewLogin.TextID = 284249;
            this.miAutoStart.TextID = 284130;

            //Network Settings
            this.lineNetworkSettings.TextID = 284132;
            this.lbl_IP.TextID = 284133;
            this.lbl_Port.TextID = 284134;

            //System Login
            this.lineSystemLogin.TextID = 284135;
            this.chb_AgentRemoteConnections.TextID = 284138;

            //License
            this.line_Licensing.TextID = 284139;

            //Status Management
            this.lineStateManagement.TextID = 284143;
            this.lbl_Start.TextID = 284144;
            this.lbl_Stop.TextID = 284145;

            //SQL Query
            this.btn_ExecuteQuery.TextID = 284184;

            //Information
            this.line_Information.TextID = 284199;
            this.lbl_ObbenixVersion.TextID = 284200;
            this.lbl_DBVersion.TextID = 284201;
            this.lbl_SysPassword.TextID = 284202;
            this.lbl_NewSysPassword.TextID = 284203;
            this.lbl_VerifyNewSysPassword.TextID = 284204;
            this.btn_SysOK.TextID = 520000;
            this.btn_SysCancel.TextID = 520001;
            this.btn_ChangeSysPassword.TextID = 284208;
            this.line_Log.TextID = 284209;
            this.lbl_SysLogin.TextID = 284235;
            this.line_XMLUtilies.TextID = 284236;
            this.line_Updates.TextID = 284237;
            this.line_Archive.TextID = 284243;
            //XML Utilities
            this.ll_XMLBackup.TextID = 284205;
            this.ll_XMLRestore.TextID = 284206;
            //Updates
            this.ll_UpdateLicense.TextID = 284140;
            this.ll_LicenseEmergency.TextID = 284142;
            this.ll_UpdateObbenix.TextID = 284131;
            this.btn_SetSetupFile.TextID = 284222;
            //Log Information
            this.ll_ViewErrorLog.TextID = 284210;
            this.ll_ClearErrorLog.TextID = 284211;
            this.ll_ViewCommandLog.TextID = 284214;
            this.ll_ClearCommandLog.TextID = 284215;
            this.ll_ViewLocalLogFolder.TextID = 284239;
            this.ll_SetArchivePath.TextID = 284240;
            this.ll_ViewArchive.TextID = 284241;


            // Offers the opposite bitness, so a 64-bit process shows "Switch to x86" and a 32-bit
            // one shows "Switch to x64".
            this.btn_SwitchVersion.Text = TzLocalization.CreateText(161, "Switch to {0}", Environment.Is64BitProcess ? "x86" : "x64");
            //SSL
            this.chb_OnlySSL.TextID = 284250;
            this.chb_UseSSLServer.TextID = 284251;
            this.line_SSL.TextID = 284252;
            this.lbl_ChangeCertificate.TextID = 284253;
            this.lbl_ViewCertificate.TextID = 284254;
            this.tsb_Break.TextID = 284255;

            this.chb_SAUseSSL.TextID = 284270;
            this.line_SSLCertificate.TextID = 284271;
            this.btn_CAViewCert.TextID = 284272;
            this.btn_SAChangeCert.TextID = 284273;

            this.miExit.TextID = 284274;

            //Tree
            this.treeViewPanel.LocalizeNode("fenvavik_administration", 284268, "Obbenix Server Administration");
            this.treeViewPanel.LocalizeNode("instances_management", 284269, "Instances Management");

            //Rest
            lbl_RestApiPort.TextID = lbl_Port.TextID;
            lbl_RestIPAddress.TextID = lbl_IP.TextID;
            btn_RestApiViewCertificate.TextID = lbl_ViewCertificate.TextID;
            btn_RestApiChangeCertificate.TextID = lbl_ChangeCertificate.TextID;
            lbl_VisitApiPage.TextID = 284343;
            btn_GetToken.TextID = 284344;
            chb_UseHttps.TextID = 284345;
            lbl_VisitWebApp.TextID = 284346;


            tsdb_Management.TextID = 284281;
            mi_ClientMigration.TextID = 284282;
            mi_ManageSQLServers.TextID = 284283;
            mi_RegisterNewDatabase.TextID = 284284;
            chb_HostRestApi.TextID = 284285;
            chb_HostWebApp.TextID = 284286;
            line_RestApi.TextID = 284287;
            tsdb_Tools.TextID = 284288;
            mi_ExportSettings.TextID = 284289;
            mi_ImportSettings.TextID = 284290;

            tsbtn_Refresh.TextID = 284347;
        }

        /// <summary>
        /// Runs after the window first appears: it drops TopMost, starts the timer ticking every
        /// 1000 ms and applies the stored splitter position now that the layout is final.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            TopMost = false;
            this.timer.Interval = 1000;
            this.timer.Start();

            this.treeViewPanel.SplitterDistance = splitterDistance;
        }

        /// <summary>
        /// Enter and F5 run the SQL query only while the sql_query page is selected and the query
        /// box has focus. Returning true consumes the key, so Enter does not also insert a line
        /// break. Key combinations such as Shift+Enter do not match either case and go to the base
        /// handling.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            switch(keyData)
            {
                case Keys.Enter:
                    {
                        if(this.treeViewPanel.SelectedName == "sql_query" && this.rtb_SqlQuery.Focused)
                        {
                            this.btn_ExecuteQuery.PerformClick();
                            return true;
                        }
                        break;
                    }
                case Keys.F5:
                    if (this.treeViewPanel.SelectedName == "sql_query" && this.rtb_SqlQuery.Focused)
                    {
                        this.btn_ExecuteQuery.PerformClick();
                        return true;
                    }
                    break;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        protected override void OnDebugModeChanged()
        {
            base.OnDebugModeChanged();
            CheckDebugControls();
        }

        /// <summary>
        /// Resizing can move the splitter, so the distance in effect before the resize is kept and
        /// applied again on every size change.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            if (this.treeViewPanel != null)
            {
                this.splitterDistance = this.treeViewPanel.SplitterDistance;
            }
            base.OnSizeChanged(e);
            if (this.treeViewPanel != null)
            {
                this.treeViewPanel.SplitterDistance = this.splitterDistance;
            }
        }

        /// <summary>
        /// Entry point for requests such as a new connection, a password change or setup file
        /// selection. DoEvents processes pending window messages first. If no login exists, the
        /// instance list is refilled, a warning is shown and a server login is started before the
        /// requested action runs.
        /// </summary>
        internal void ExecuteAction(WindowAction action)
        {

            Application.DoEvents();
            if (!agent.IsLogined)
            {
                FillObbenixInstances();
                MessageBox.Show(this,
                TzLocalization.CreateText(284218, "You have to connect to any server instance first"),
                TzLocalization.CreateText(this.TextID, this.Text),
                MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                agent.LoginServer(false, null);
            }
            switch (action)
            {
                // For no action or a new connection, server settings are reloaded and the
                // instances page is selected only when nothing is selected yet, so an existing
                // selection is kept.
                case WindowAction.NONE:
                case WindowAction.NEW_CONNECTION:
                    {
                        // The lock is held around the selection change so the Apply button's look
                        // is not changed by it.
                        agent.GetServerSettings(null, false);
                        // Select the instances node if nothing is selected
                        lockControls.Lock();

                        if (treeViewPanel.SelectedNode == null)
                        {
                            treeViewPanel.Select("instances_management");
                        }
                        lockControls.Unlock();
                        break;
                    }
                // Reloads settings, opens the system login page and starts the password change
                // only when its button is enabled, all under lockControls.
                case WindowAction.SET_PASSWORD:
                    {
                        agent.GetServerSettings(null, false);

                        lockControls.Lock();

                        SelectNode("system_login");
                        if (btn_ChangeSysPassword.Enabled)
                        {
                            ChangeSysPassword();
                        }
                        lockControls.Unlock();
                        break;
                    }
                // Opens the setup page and asks the agent for a setup file only when that button
                // is enabled; unlike the other cases it reloads no settings and takes no lock.
                // Action values not listed do nothing after the login check.
                case WindowAction.SELECT_SETUP_FILE:
                    {
                        SelectNode("fenvavik");
                        if (btn_SetSetupFile.Enabled)
                        {
                            agent.SelectSetupFile();
                        }
                        break;
                    }
            }
        }

    }
}
