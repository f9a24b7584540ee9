namespace AlmeDex
{
    partial class TzFormMain
    {
        /// <summary>
        /// Variable del diseñador necesaria.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Código generado por el Diseñador de Windows Forms
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TzFormMain));
            System.Windows.Forms.TreeNode treeNode1 = new System.Windows.Forms.TreeNode("Instance Management");
            System.Windows.Forms.TreeNode treeNode2 = new System.Windows.Forms.TreeNode("Obbenix Server");
            System.Windows.Forms.TreeNode treeNode3 = new System.Windows.Forms.TreeNode("Network Settings");
            System.Windows.Forms.TreeNode treeNode4 = new System.Windows.Forms.TreeNode("System Login");
            System.Windows.Forms.TreeNode treeNode5 = new System.Windows.Forms.TreeNode("XML Backup");
            System.Windows.Forms.TreeNode treeNode6 = new System.Windows.Forms.TreeNode("XML Restore");
            System.Windows.Forms.TreeNode treeNode7 = new System.Windows.Forms.TreeNode("Xml Backup / Restore", new System.Windows.Forms.TreeNode[] {
            treeNode5,
            treeNode6});
            System.Windows.Forms.TreeNode treeNode8 = new System.Windows.Forms.TreeNode("Server license");
            System.Windows.Forms.TreeNode treeNode9 = new System.Windows.Forms.TreeNode("Licenses");
            System.Windows.Forms.TreeNode treeNode10 = new System.Windows.Forms.TreeNode("License Management", new System.Windows.Forms.TreeNode[] {
            treeNode8,
            treeNode9});
            System.Windows.Forms.TreeNode treeNode11 = new System.Windows.Forms.TreeNode("Commands");
            System.Windows.Forms.TreeNode treeNode12 = new System.Windows.Forms.TreeNode("Logs Management", new System.Windows.Forms.TreeNode[] {
            treeNode11});
            System.Windows.Forms.TreeNode treeNode13 = new System.Windows.Forms.TreeNode("Backup");
            System.Windows.Forms.TreeNode treeNode14 = new System.Windows.Forms.TreeNode("Restore");
            System.Windows.Forms.TreeNode treeNode15 = new System.Windows.Forms.TreeNode("Database Management", new System.Windows.Forms.TreeNode[] {
            treeNode13,
            treeNode14});
            System.Windows.Forms.TreeNode treeNode16 = new System.Windows.Forms.TreeNode("Users");
            System.Windows.Forms.TreeNode treeNode17 = new System.Windows.Forms.TreeNode("User Groups");
            System.Windows.Forms.TreeNode treeNode18 = new System.Windows.Forms.TreeNode("Clients");
            System.Windows.Forms.TreeNode treeNode19 = new System.Windows.Forms.TreeNode("Active Connections");
            System.Windows.Forms.TreeNode treeNode20 = new System.Windows.Forms.TreeNode("User Management", new System.Windows.Forms.TreeNode[] {
            treeNode16,
            treeNode17,
            treeNode18,
            treeNode19});
            System.Windows.Forms.TreeNode treeNode21 = new System.Windows.Forms.TreeNode("Automation");
            System.Windows.Forms.TreeNode treeNode22 = new System.Windows.Forms.TreeNode("Obbenix Server Administration", new System.Windows.Forms.TreeNode[] {
            treeNode1,
            treeNode2,
            treeNode3,
            treeNode4,
            treeNode7,
            treeNode10,
            treeNode12,
            treeNode15,
            treeNode20,
            treeNode21});
            this.lineStateManagement = new PelriDor.Line();
            this.btn_State = new System.Windows.Forms.Button();
            this.stateImages = new System.Windows.Forms.ImageList(this.components);
            this.btn_Start = new PelriDor.TzButton();
            this.btnImages = new System.Windows.Forms.ImageList(this.components);
            this.btn_Stop = new PelriDor.TzButton();
            this.lbl_Start = new PelriDor.TzLabel();
            this.lbl_Stop = new PelriDor.TzLabel();
            this.chb_OnlySSL = new PelriDor.TzCheckBox();
            this.lbl_ChangeCertificate = new PelriDor.TzButton();
            this.lbl_ViewCertificate = new PelriDor.TzButton();
            this.chb_UseSSLServer = new PelriDor.TzCheckBox();
            this.line_SSL = new PelriDor.Line();
            this.ll_ViewArchive = new PelriDor.TzButton();
            this.ll_SetArchivePath = new PelriDor.TzButton();
            this.ll_ViewLocalLogFolder = new PelriDor.TzButton();
            this.ll_ClearCommandLog = new PelriDor.TzButton();
            this.ll_ViewCommandLog = new PelriDor.TzButton();
            this.ll_ClearErrorLog = new PelriDor.TzButton();
            this.ll_ViewErrorLog = new PelriDor.TzButton();
            this.btn_SetSetupFile = new PelriDor.TzButton();
            this.ll_UpdateObbenix = new PelriDor.TzButton();
            this.ll_LicenseEmergency = new PelriDor.TzButton();
            this.ll_UpdateLicense = new PelriDor.TzButton();
            this.ll_XMLRestore = new PelriDor.TzButton();
            this.ll_XMLBackup = new PelriDor.TzButton();
            this.line_Archive = new PelriDor.Line();
            this.line_Log = new PelriDor.Line();
            this.line_Updates = new PelriDor.Line();
            this.line_Licensing = new PelriDor.Line();
            this.line_XMLUtilies = new PelriDor.Line();
            this.tb_SysLogin = new PelriDor.TzTextBox();
            this.btn_ChangeSysPassword = new PelriDor.TzButton();
            this.tb_DBVersion = new PelriDor.TzTextBox();
            this.lbl_DBVersion = new PelriDor.TzLabel();
            this.tb_ObbenixVersion = new PelriDor.TzTextBox();
            this.lbl_ObbenixVersion = new PelriDor.TzLabel();
            this.line_Information = new PelriDor.Line();
            this.lineNetworkSettings = new PelriDor.Line();
            this.chb_AgentRemoteConnections = new PelriDor.TzCheckBox();
            this.lineSystemLogin = new PelriDor.Line();
            this.tb_Port = new PelriDor.TzTextBox();
            this.lbl_Port = new PelriDor.TzLabel();
            this.lbl_IP = new PelriDor.TzLabel();
            this.cb_IP = new System.Windows.Forms.ComboBox();
            this.panelSysPassword = new System.Windows.Forms.Panel();
            this.lbl_VerifyNewSysPassword = new PelriDor.TzLabel();
            this.lbl_NewSysPassword = new PelriDor.TzLabel();
            this.btn_SysCancel = new PelriDor.TzButton();
            this.btn_SysOK = new PelriDor.TzButton();
            this.tb_VerifyNewSysPassword = new PelriDor.TzTextBox();
            this.tb_NewSysPassword = new PelriDor.TzTextBox();
            this.lbl_SysPassword = new PelriDor.TzLabel();
            this.tb_SysPassword = new PelriDor.TzTextBox();
            this.splitContainer = new System.Windows.Forms.SplitContainer();
            this.btn_ExecuteQuery = new PelriDor.TzButton();
            this.rtb_SqlQuery = new System.Windows.Forms.RichTextBox();
            this.dataGrid = new System.Windows.Forms.DataGridView();
            this.timer = new System.Windows.Forms.Timer(this.components);
            this.btn_Apply = new PelriDor.TzButton();
            this.panelButtons = new System.Windows.Forms.Panel();
            this.btn_Save = new PelriDor.TzButton();
            this.btn_Cancel = new PelriDor.TzButton();
            this.statusStrip = new PelriDor.TzStatusStrip();
            this.tsi_Server = new PelriDor.TzToolStripStatusLabel();
            this.separatorServer = new System.Windows.Forms.ToolStripSeparator();
            this.tsb_Break = new PelriDor.TzToolStripButton();
            this.toolStripSeparatorBreak = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripProgressBar = new System.Windows.Forms.ToolStripProgressBar();
            this.tsl_Version = new System.Windows.Forms.ToolStripStatusLabel();
            this.treeViewPanel = new TelbeNix.TreeViewPanel();
            this.instances_management = new TelbeNix.ObbenixInstancesControl();
            this.fenvavik = new System.Windows.Forms.ScrollableControl();
            this.panelUpdates = new System.Windows.Forms.Panel();
            this.btn_SwitchVersion = new PelriDor.TzButton();
            this.panelArchive = new System.Windows.Forms.Panel();
            this.panelStateManagement = new System.Windows.Forms.Panel();
            this.panelInformation = new System.Windows.Forms.Panel();
            this.network_settings = new System.Windows.Forms.ScrollableControl();
            this.pnl_RestApi = new System.Windows.Forms.Panel();
            this.lbl_RestIPAddress = new PelriDor.TzLabel();
            this.cb_RestAddress = new System.Windows.Forms.ComboBox();
            this.chb_UseHttps = new PelriDor.TzCheckBox();
            this.btn_GetToken = new PelriDor.TzButton();
            this.lbl_VisitWebApp = new PelriDor.TzLinkLabel();
            this.lbl_VisitApiPage = new PelriDor.TzLinkLabel();
            this.chb_HostRestApi = new PelriDor.TzCheckBox();
            this.tb_RestAPIPort = new PelriDor.TzTextBox();
            this.chb_HostWebApp = new PelriDor.TzCheckBox();
            this.lbl_RestApiPort = new PelriDor.TzLabel();
            this.btn_RestApiViewCertificate = new PelriDor.TzButton();
            this.btn_RestApiChangeCertificate = new PelriDor.TzButton();
            this.line_RestApi = new PelriDor.Line();
            this.panelSSLConnection = new System.Windows.Forms.Panel();
            this.panelNetworkSettings = new System.Windows.Forms.Panel();
            this.system_login = new System.Windows.Forms.ScrollableControl();
            this.panelSSLCertificate = new System.Windows.Forms.Panel();
            this.chb_SAUseSSL = new PelriDor.TzCheckBox();
            this.btn_CAViewCert = new PelriDor.TzButton();
            this.btn_SAChangeCert = new PelriDor.TzButton();
            this.line_SSLCertificate = new PelriDor.Line();
            this.panelSystemLogin = new System.Windows.Forms.Panel();
            this.lbl_SysLogin = new PelriDor.TzLabel();
            this.xml_utilities = new System.Windows.Forms.ScrollableControl();
            this.xml_Backup = new TelbeNix.TzXMLWizardBackupControl();
            this.xml_Restore = new TelbeNix.TzXMLWizardRestoreControl();
            this.license = new System.Windows.Forms.ScrollableControl();
            this.licenseControl = new IxtaVik.TzControlLicenseInfo();
            this.panelLicense = new System.Windows.Forms.Panel();
            this.logs = new System.Windows.Forms.ScrollableControl();
            this.obbenix_database = new System.Windows.Forms.ScrollableControl();
            this.toolStripDB = new System.Windows.Forms.ToolStrip();
            this.tsbtn_Refresh = new PelriDor.TzToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.tsdb_Management = new PelriDor.TzToolStripDropDownButton();
            this.mi_ManageSQLServers = new PelriDor.TzMenuItem();
            this.mi_RegisterNewDatabase = new PelriDor.TzMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.tsdb_Tools = new PelriDor.TzToolStripDropDownButton();
            this.mi_ClientMigration = new PelriDor.TzMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.mi_ExportSettings = new PelriDor.TzMenuItem();
            this.mi_ImportSettings = new PelriDor.TzMenuItem();
            this.db_Backup = new TzBackupDBControl();
            this.db_Restore = new TzRestoreDBControl();
            this.commands = new System.Windows.Forms.ScrollableControl();
            this.gridCommands = new PelriDor.TzGrid();
            this.automation = new System.Windows.Forms.ScrollableControl();
            this.menuStrip = new PelriDor.TzMenuStrip();
            this.miFile = new PelriDor.TzMenuItem();
            this.miNewLogin = new PelriDor.TzMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.miExit = new PelriDor.TzMenuItem();
            this.miOptions = new PelriDor.TzMenuItem();
            this.miAutoStart = new PelriDor.TzMenuItem();
            this.miHelp = new PelriDor.TzMenuItem();
            this.applyInfoProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.userListControl = new TelbeNix.UserManagement.UserListControl();
            this.userGroupControl = new TelbeNix.UserManagement.UserGroupsListControl();
            this.clientListControl = new TelbeNix.UserManagement.ClientListControl();
            this.licenseManagementControl = new TelbeNix.UserManagement.LicenseManagementControl();
            this.activeConnectionsControl = new TelbeNix.UserManagement.ActiveConnectionsControl();
            this.panelSysPassword.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).BeginInit();
            this.splitContainer.Panel1.SuspendLayout();
            this.splitContainer.Panel2.SuspendLayout();
            this.splitContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGrid)).BeginInit();
            this.panelButtons.SuspendLayout();
            this.statusStrip.SuspendLayout();
            this.fenvavik.SuspendLayout();
            this.panelUpdates.SuspendLayout();
            this.panelArchive.SuspendLayout();
            this.panelStateManagement.SuspendLayout();
            this.panelInformation.SuspendLayout();
            this.network_settings.SuspendLayout();
            this.pnl_RestApi.SuspendLayout();
            this.panelSSLConnection.SuspendLayout();
            this.panelNetworkSettings.SuspendLayout();
            this.system_login.SuspendLayout();
            this.panelSSLCertificate.SuspendLayout();
            this.panelSystemLogin.SuspendLayout();
            this.xml_utilities.SuspendLayout();
            this.license.SuspendLayout();
            this.panelLicense.SuspendLayout();
            this.logs.SuspendLayout();
            this.obbenix_database.SuspendLayout();
            this.toolStripDB.SuspendLayout();
            this.userListControl.SuspendLayout();
            this.userGroupControl.SuspendLayout();
            this.clientListControl.SuspendLayout();
            this.licenseManagementControl.SuspendLayout();
            this.activeConnectionsControl.SuspendLayout();
            this.commands.SuspendLayout();
            this.menuStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.applyInfoProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // lineStateManagement
            // 
            this.lineStateManagement.Caption = "State Management";
            this.lineStateManagement.Dock = System.Windows.Forms.DockStyle.Top;
            this.lineStateManagement.ForeColor = System.Drawing.Color.Blue;
            this.lineStateManagement.LineColor = System.Drawing.Color.Black;
            this.lineStateManagement.LineOrientation = PelriDor.LineOrientation.Horz;
            this.lineStateManagement.LineStyle = System.Drawing.Drawing2D.DashStyle.Solid;
            this.lineStateManagement.LineWidth = 1;
            this.lineStateManagement.Location = new System.Drawing.Point(0, 82);
            this.lineStateManagement.Name = "lineStateManagement";
            this.lineStateManagement.Size = new System.Drawing.Size(602, 18);
            this.lineStateManagement.TabIndex = 10;
            this.lineStateManagement.Text = "State Management";
            this.lineStateManagement.TextID = 0;
            // 
            // btn_State
            // 
            this.btn_State.FlatAppearance.BorderSize = 0;
            this.btn_State.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_State.ImageIndex = 0;
            this.btn_State.ImageList = this.stateImages;
            this.btn_State.Location = new System.Drawing.Point(3, 6);
            this.btn_State.Name = "btn_State";
            this.btn_State.Size = new System.Drawing.Size(72, 72);
            this.btn_State.TabIndex = 11;
            this.btn_State.UseVisualStyleBackColor = true;
            this.btn_State.Click += new System.EventHandler(this.btn_State_Click);
            // 
            // stateImages
            // 
            this.stateImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("stateImages.ImageStream")));
            this.stateImages.TransparentColor = System.Drawing.Color.Fuchsia;
            this.stateImages.Images.SetKeyName(0, "stateUnknown.bmp");
            this.stateImages.Images.SetKeyName(1, "stateInit.bmp");
            this.stateImages.Images.SetKeyName(2, "stateStart.bmp");
            this.stateImages.Images.SetKeyName(3, "stateStop.bmp");
            this.stateImages.Images.SetKeyName(4, "statePause.bmp");
            // 
            // btn_Start
            // 
            this.btn_Start.BackColor = System.Drawing.SystemColors.Control;
            this.btn_Start.Enabled = false;
            this.btn_Start.ImageIndex = 0;
            this.btn_Start.ImageList = this.btnImages;
            this.btn_Start.Location = new System.Drawing.Point(77, 13);
            this.btn_Start.Name = "btn_Start";
            this.btn_Start.Size = new System.Drawing.Size(35, 23);
            this.btn_Start.TabIndex = 12;
            this.btn_Start.TextID = 0;
            this.btn_Start.TooltipText = "";
            this.btn_Start.UseVisualStyleBackColor = true;
            this.btn_Start.Click += new System.EventHandler(this.btn_Start_Click);
            // 
            // btnImages
            // 
            this.btnImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("btnImages.ImageStream")));
            this.btnImages.TransparentColor = System.Drawing.Color.Transparent;
            this.btnImages.Images.SetKeyName(0, "start.ico");
            this.btnImages.Images.SetKeyName(1, "pause.ico");
            this.btnImages.Images.SetKeyName(2, "stop.ico");
            // 
            // btn_Stop
            // 
            this.btn_Stop.BackColor = System.Drawing.SystemColors.Control;
            this.btn_Stop.Enabled = false;
            this.btn_Stop.ImageIndex = 2;
            this.btn_Stop.ImageList = this.btnImages;
            this.btn_Stop.Location = new System.Drawing.Point(77, 42);
            this.btn_Stop.Name = "btn_Stop";
            this.btn_Stop.Size = new System.Drawing.Size(35, 23);
            this.btn_Stop.TabIndex = 14;
            this.btn_Stop.TextID = 0;
            this.btn_Stop.TooltipText = "";
            this.btn_Stop.UseVisualStyleBackColor = true;
            this.btn_Stop.Click += new System.EventHandler(this.btn_Stop_Click);
            // 
            // lbl_Start
            // 
            this.lbl_Start.AutoEllipsis = true;
            this.lbl_Start.AutoSize = true;
            this.lbl_Start.Location = new System.Drawing.Point(117, 18);
            this.lbl_Start.Name = "lbl_Start";
            this.lbl_Start.Size = new System.Drawing.Size(93, 13);
            this.lbl_Start.TabIndex = 13;
            this.lbl_Start.Text = "Start Obbenix Server";
            this.lbl_Start.TextID = 0;
            this.lbl_Start.TooltipText = "";
            // 
            // lbl_Stop
            // 
            this.lbl_Stop.AutoEllipsis = true;
            this.lbl_Stop.AutoSize = true;
            this.lbl_Stop.Location = new System.Drawing.Point(117, 46);
            this.lbl_Stop.Name = "lbl_Stop";
            this.lbl_Stop.Size = new System.Drawing.Size(93, 13);
            this.lbl_Stop.TabIndex = 15;
            this.lbl_Stop.Text = "Stop Obbenix Server";
            this.lbl_Stop.TextID = 0;
            this.lbl_Stop.TooltipText = "";
            // 
            // chb_OnlySSL
            // 
            this.chb_OnlySSL.AutoSize = true;
            this.chb_OnlySSL.Location = new System.Drawing.Point(16, 60);
            this.chb_OnlySSL.Name = "chb_OnlySSL";
            this.chb_OnlySSL.Size = new System.Drawing.Size(160, 17);
            this.chb_OnlySSL.TabIndex = 3;
            this.chb_OnlySSL.TabStop = false;
            this.chb_OnlySSL.Text = "Allow Only SSL Connections";
            this.chb_OnlySSL.TextID = 0;
            this.chb_OnlySSL.UseVisualStyleBackColor = true;
            this.chb_OnlySSL.CheckedChanged += new System.EventHandler(this.chb_OnlySSL_CheckedChanged);
            // 
            // lbl_ChangeCertificate
            // 
            this.lbl_ChangeCertificate.BackColor = System.Drawing.SystemColors.Control;
            this.lbl_ChangeCertificate.Enabled = false;
            this.lbl_ChangeCertificate.Location = new System.Drawing.Point(173, 28);
            this.lbl_ChangeCertificate.Name = "lbl_ChangeCertificate";
            this.lbl_ChangeCertificate.Size = new System.Drawing.Size(151, 23);
            this.lbl_ChangeCertificate.TabIndex = 2;
            this.lbl_ChangeCertificate.Text = "Change Certificate";
            this.lbl_ChangeCertificate.TextID = 0;
            this.lbl_ChangeCertificate.TooltipText = "";
            this.lbl_ChangeCertificate.UseVisualStyleBackColor = false;
            this.lbl_ChangeCertificate.Click += new System.EventHandler(this.lbl_ChangeCertificate_Clicked);
            // 
            // lbl_ViewCertificate
            // 
            this.lbl_ViewCertificate.BackColor = System.Drawing.SystemColors.Control;
            this.lbl_ViewCertificate.Enabled = false;
            this.lbl_ViewCertificate.Location = new System.Drawing.Point(16, 28);
            this.lbl_ViewCertificate.Name = "lbl_ViewCertificate";
            this.lbl_ViewCertificate.Size = new System.Drawing.Size(151, 23);
            this.lbl_ViewCertificate.TabIndex = 1;
            this.lbl_ViewCertificate.Text = "View Certificate";
            this.lbl_ViewCertificate.TextID = 0;
            this.lbl_ViewCertificate.TooltipText = "";
            this.lbl_ViewCertificate.UseVisualStyleBackColor = false;
            this.lbl_ViewCertificate.Click += new System.EventHandler(this.lbl_ViewCertificate_Clicked);
            // 
            // chb_UseSSLServer
            // 
            this.chb_UseSSLServer.AutoSize = true;
            this.chb_UseSSLServer.Location = new System.Drawing.Point(16, 4);
            this.chb_UseSSLServer.Name = "chb_UseSSLServer";
            this.chb_UseSSLServer.Size = new System.Drawing.Size(125, 17);
            this.chb_UseSSLServer.TabIndex = 0;
            this.chb_UseSSLServer.TabStop = false;
            this.chb_UseSSLServer.Text = "Use SSL Connection";
            this.chb_UseSSLServer.TextID = 0;
            this.chb_UseSSLServer.UseVisualStyleBackColor = true;
            this.chb_UseSSLServer.CheckedChanged += new System.EventHandler(this.chb_UseSSLServer_CheckedChanged);
            // 
            // line_SSL
            // 
            this.line_SSL.Caption = "SSL Connection";
            this.line_SSL.Dock = System.Windows.Forms.DockStyle.Top;
            this.line_SSL.ForeColor = System.Drawing.Color.Blue;
            this.line_SSL.LineColor = System.Drawing.Color.Black;
            this.line_SSL.LineOrientation = PelriDor.LineOrientation.Horz;
            this.line_SSL.LineStyle = System.Drawing.Drawing2D.DashStyle.Solid;
            this.line_SSL.LineWidth = 1;
            this.line_SSL.Location = new System.Drawing.Point(0, 73);
            this.line_SSL.Name = "line_SSL";
            this.line_SSL.Size = new System.Drawing.Size(602, 18);
            this.line_SSL.TabIndex = 2;
            this.line_SSL.Text = "SSL Connection";
            this.line_SSL.TextID = 0;
            // 
            // ll_ViewArchive
            // 
            this.ll_ViewArchive.BackColor = System.Drawing.SystemColors.Control;
            this.ll_ViewArchive.Location = new System.Drawing.Point(8, 32);
            this.ll_ViewArchive.Name = "ll_ViewArchive";
            this.ll_ViewArchive.Size = new System.Drawing.Size(187, 23);
            this.ll_ViewArchive.TabIndex = 56;
            this.ll_ViewArchive.Text = "View Archive";
            this.ll_ViewArchive.TextID = 0;
            this.ll_ViewArchive.TooltipText = "";
            this.ll_ViewArchive.UseVisualStyleBackColor = false;
            this.ll_ViewArchive.Click += new System.EventHandler(this.ll_ViewArchive_Clicked);
            // 
            // ll_SetArchivePath
            // 
            this.ll_SetArchivePath.BackColor = System.Drawing.SystemColors.Control;
            this.ll_SetArchivePath.Location = new System.Drawing.Point(8, 8);
            this.ll_SetArchivePath.Name = "ll_SetArchivePath";
            this.ll_SetArchivePath.Size = new System.Drawing.Size(187, 23);
            this.ll_SetArchivePath.TabIndex = 55;
            this.ll_SetArchivePath.Text = "Set Archive Path";
            this.ll_SetArchivePath.TextID = 0;
            this.ll_SetArchivePath.TooltipText = "";
            this.ll_SetArchivePath.UseVisualStyleBackColor = false;
            this.ll_SetArchivePath.Click += new System.EventHandler(this.ll_SetArchivePath_Clicked);
            // 
            // ll_ViewLocalLogFolder
            // 
            this.ll_ViewLocalLogFolder.BackColor = System.Drawing.SystemColors.Control;
            this.ll_ViewLocalLogFolder.Location = new System.Drawing.Point(16, 132);
            this.ll_ViewLocalLogFolder.Name = "ll_ViewLocalLogFolder";
            this.ll_ViewLocalLogFolder.Size = new System.Drawing.Size(187, 23);
            this.ll_ViewLocalLogFolder.TabIndex = 54;
            this.ll_ViewLocalLogFolder.Text = "View Local Log Folder";
            this.ll_ViewLocalLogFolder.TextID = 0;
            this.ll_ViewLocalLogFolder.TooltipText = "";
            this.ll_ViewLocalLogFolder.UseVisualStyleBackColor = false;
            this.ll_ViewLocalLogFolder.Click += new System.EventHandler(this.ll_ViewLocalLogFolder_Clicked);
            // 
            // ll_ClearCommandLog
            // 
            this.ll_ClearCommandLog.BackColor = System.Drawing.SystemColors.Control;
            this.ll_ClearCommandLog.Location = new System.Drawing.Point(16, 104);
            this.ll_ClearCommandLog.Name = "ll_ClearCommandLog";
            this.ll_ClearCommandLog.Size = new System.Drawing.Size(187, 23);
            this.ll_ClearCommandLog.TabIndex = 53;
            this.ll_ClearCommandLog.Text = "Clear Command Log";
            this.ll_ClearCommandLog.TextID = 0;
            this.ll_ClearCommandLog.TooltipText = "";
            this.ll_ClearCommandLog.UseVisualStyleBackColor = false;
            this.ll_ClearCommandLog.Click += new System.EventHandler(this.ll_ClearCommandLog_Clicked);
            // 
            // ll_ViewCommandLog
            // 
            this.ll_ViewCommandLog.BackColor = System.Drawing.SystemColors.Control;
            this.ll_ViewCommandLog.Location = new System.Drawing.Point(16, 80);
            this.ll_ViewCommandLog.Name = "ll_ViewCommandLog";
            this.ll_ViewCommandLog.Size = new System.Drawing.Size(187, 23);
            this.ll_ViewCommandLog.TabIndex = 52;
            this.ll_ViewCommandLog.Text = "View Command Log";
            this.ll_ViewCommandLog.TextID = 0;
            this.ll_ViewCommandLog.TooltipText = "";
            this.ll_ViewCommandLog.UseVisualStyleBackColor = false;
            this.ll_ViewCommandLog.Click += new System.EventHandler(this.ll_ViewCommandLog_Clicked);
            // 
            // ll_ClearErrorLog
            // 
            this.ll_ClearErrorLog.BackColor = System.Drawing.SystemColors.Control;
            this.ll_ClearErrorLog.Location = new System.Drawing.Point(16, 52);
            this.ll_ClearErrorLog.Name = "ll_ClearErrorLog";
            this.ll_ClearErrorLog.Size = new System.Drawing.Size(187, 23);
            this.ll_ClearErrorLog.TabIndex = 51;
            this.ll_ClearErrorLog.Text = "Clear Error Log";
            this.ll_ClearErrorLog.TextID = 0;
            this.ll_ClearErrorLog.TooltipText = "";
            this.ll_ClearErrorLog.UseVisualStyleBackColor = false;
            this.ll_ClearErrorLog.Click += new System.EventHandler(this.ll_ClearErrorLog_Clicked);
            // 
            // ll_ViewErrorLog
            // 
            this.ll_ViewErrorLog.BackColor = System.Drawing.SystemColors.Control;
            this.ll_ViewErrorLog.Location = new System.Drawing.Point(16, 28);
            this.ll_ViewErrorLog.Name = "ll_ViewErrorLog";
            this.ll_ViewErrorLog.Size = new System.Drawing.Size(187, 23);
            this.ll_ViewErrorLog.TabIndex = 50;
            this.ll_ViewErrorLog.Text = "View Error Log";
            this.ll_ViewErrorLog.TextID = 0;
            this.ll_ViewErrorLog.TooltipText = "";
            this.ll_ViewErrorLog.UseVisualStyleBackColor = false;
            this.ll_ViewErrorLog.Click += new System.EventHandler(this.ll_ViewErrorLog_Clicked);
            // 
            // btn_SetSetupFile
            // 
            this.btn_SetSetupFile.BackColor = System.Drawing.SystemColors.Control;
            this.btn_SetSetupFile.Location = new System.Drawing.Point(8, 32);
            this.btn_SetSetupFile.Name = "btn_SetSetupFile";
            this.btn_SetSetupFile.Size = new System.Drawing.Size(187, 23);
            this.btn_SetSetupFile.TabIndex = 49;
            this.btn_SetSetupFile.Text = "Set Setup File";
            this.btn_SetSetupFile.TextID = 0;
            this.btn_SetSetupFile.TooltipText = "";
            this.btn_SetSetupFile.UseVisualStyleBackColor = false;
            this.btn_SetSetupFile.Click += new System.EventHandler(this.ll_SetSetupFile_Clicked);
            // 
            // ll_UpdateObbenix
            // 
            this.ll_UpdateObbenix.BackColor = System.Drawing.SystemColors.Control;
            this.ll_UpdateObbenix.Location = new System.Drawing.Point(8, 8);
            this.ll_UpdateObbenix.Name = "ll_UpdateObbenix";
            this.ll_UpdateObbenix.Size = new System.Drawing.Size(187, 23);
            this.ll_UpdateObbenix.TabIndex = 48;
            this.ll_UpdateObbenix.Text = "Update Obbenix";
            this.ll_UpdateObbenix.TextID = 0;
            this.ll_UpdateObbenix.TooltipText = "";
            this.ll_UpdateObbenix.UseVisualStyleBackColor = false;
            this.ll_UpdateObbenix.Click += new System.EventHandler(this.ll_UpdateObbenix_Clicked);
            // 
            // ll_LicenseEmergency
            // 
            this.ll_LicenseEmergency.BackColor = System.Drawing.SystemColors.Control;
            this.ll_LicenseEmergency.Location = new System.Drawing.Point(200, 4);
            this.ll_LicenseEmergency.Name = "ll_LicenseEmergency";
            this.ll_LicenseEmergency.Size = new System.Drawing.Size(187, 23);
            this.ll_LicenseEmergency.TabIndex = 47;
            this.ll_LicenseEmergency.Text = "License Emergency";
            this.ll_LicenseEmergency.TextID = 0;
            this.ll_LicenseEmergency.TooltipText = "";
            this.ll_LicenseEmergency.UseVisualStyleBackColor = false;
            this.ll_LicenseEmergency.Click += new System.EventHandler(this.ll_LicenseEmergency_Clicked);
            // 
            // ll_UpdateLicense
            // 
            this.ll_UpdateLicense.BackColor = System.Drawing.SystemColors.Control;
            this.ll_UpdateLicense.Location = new System.Drawing.Point(4, 4);
            this.ll_UpdateLicense.Name = "ll_UpdateLicense";
            this.ll_UpdateLicense.Size = new System.Drawing.Size(187, 23);
            this.ll_UpdateLicense.TabIndex = 45;
            this.ll_UpdateLicense.Text = "Update License";
            this.ll_UpdateLicense.TextID = 0;
            this.ll_UpdateLicense.TooltipText = "";
            this.ll_UpdateLicense.UseVisualStyleBackColor = false;
            this.ll_UpdateLicense.Click += new System.EventHandler(this.ll_UpdateLicense_Clicked);
            // 
            // ll_XMLRestore
            // 
            this.ll_XMLRestore.BackColor = System.Drawing.SystemColors.Control;
            this.ll_XMLRestore.Location = new System.Drawing.Point(16, 52);
            this.ll_XMLRestore.Name = "ll_XMLRestore";
            this.ll_XMLRestore.Size = new System.Drawing.Size(158, 23);
            this.ll_XMLRestore.TabIndex = 44;
            this.ll_XMLRestore.Text = "XML Restore";
            this.ll_XMLRestore.TextID = 0;
            this.ll_XMLRestore.TooltipText = "";
            this.ll_XMLRestore.UseVisualStyleBackColor = false;
            this.ll_XMLRestore.Click += new System.EventHandler(this.ll_XMLRestore_Clicked);
            // 
            // ll_XMLBackup
            // 
            this.ll_XMLBackup.BackColor = System.Drawing.SystemColors.Control;
            this.ll_XMLBackup.Location = new System.Drawing.Point(16, 28);
            this.ll_XMLBackup.Name = "ll_XMLBackup";
            this.ll_XMLBackup.Size = new System.Drawing.Size(158, 23);
            this.ll_XMLBackup.TabIndex = 43;
            this.ll_XMLBackup.Text = "XML Backup";
            this.ll_XMLBackup.TextID = 0;
            this.ll_XMLBackup.TooltipText = "";
            this.ll_XMLBackup.UseVisualStyleBackColor = false;
            this.ll_XMLBackup.Click += new System.EventHandler(this.ll_XMLBackup_Clicked);
            // 
            // line_Archive
            // 
            this.line_Archive.BackColor = System.Drawing.Color.Transparent;
            this.line_Archive.Caption = "Archive";
            this.line_Archive.Dock = System.Windows.Forms.DockStyle.Top;
            this.line_Archive.Enabled = false;
            this.line_Archive.ForeColor = System.Drawing.Color.Blue;
            this.line_Archive.LineColor = System.Drawing.Color.Black;
            this.line_Archive.LineOrientation = PelriDor.LineOrientation.Horz;
            this.line_Archive.LineStyle = System.Drawing.Drawing2D.DashStyle.Solid;
            this.line_Archive.LineWidth = 1;
            this.line_Archive.Location = new System.Drawing.Point(0, 181);
            this.line_Archive.Name = "line_Archive";
            this.line_Archive.Size = new System.Drawing.Size(602, 23);
            this.line_Archive.TabIndex = 42;
            this.line_Archive.Text = "Archive";
            this.line_Archive.TextID = 0;
            // 
            // line_Log
            // 
            this.line_Log.BackColor = System.Drawing.Color.Transparent;
            this.line_Log.Caption = "Log";
            this.line_Log.Dock = System.Windows.Forms.DockStyle.Top;
            this.line_Log.Enabled = false;
            this.line_Log.ForeColor = System.Drawing.Color.Blue;
            this.line_Log.LineColor = System.Drawing.Color.Black;
            this.line_Log.LineOrientation = PelriDor.LineOrientation.Horz;
            this.line_Log.LineStyle = System.Drawing.Drawing2D.DashStyle.Solid;
            this.line_Log.LineWidth = 1;
            this.line_Log.Location = new System.Drawing.Point(0, 0);
            this.line_Log.Name = "line_Log";
            this.line_Log.Size = new System.Drawing.Size(602, 23);
            this.line_Log.TabIndex = 41;
            this.line_Log.Text = "Log";
            this.line_Log.TextID = 0;
            // 
            // line_Updates
            // 
            this.line_Updates.BackColor = System.Drawing.Color.Transparent;
            this.line_Updates.Caption = "Updates";
            this.line_Updates.Dock = System.Windows.Forms.DockStyle.Top;
            this.line_Updates.Enabled = false;
            this.line_Updates.ForeColor = System.Drawing.Color.Blue;
            this.line_Updates.LineColor = System.Drawing.Color.Black;
            this.line_Updates.LineOrientation = PelriDor.LineOrientation.Horz;
            this.line_Updates.LineStyle = System.Drawing.Drawing2D.DashStyle.Solid;
            this.line_Updates.LineWidth = 1;
            this.line_Updates.Location = new System.Drawing.Point(0, 268);
            this.line_Updates.Name = "line_Updates";
            this.line_Updates.Size = new System.Drawing.Size(602, 23);
            this.line_Updates.TabIndex = 40;
            this.line_Updates.Text = "Updates";
            this.line_Updates.TextID = 0;
            // 
            // line_Licensing
            // 
            this.line_Licensing.BackColor = System.Drawing.Color.Transparent;
            this.line_Licensing.Caption = "Licensing";
            this.line_Licensing.Dock = System.Windows.Forms.DockStyle.Top;
            this.line_Licensing.Enabled = false;
            this.line_Licensing.ForeColor = System.Drawing.Color.Blue;
            this.line_Licensing.LineColor = System.Drawing.Color.Black;
            this.line_Licensing.LineOrientation = PelriDor.LineOrientation.Horz;
            this.line_Licensing.LineStyle = System.Drawing.Drawing2D.DashStyle.Solid;
            this.line_Licensing.LineWidth = 1;
            this.line_Licensing.Location = new System.Drawing.Point(0, 0);
            this.line_Licensing.Name = "line_Licensing";
            this.line_Licensing.Size = new System.Drawing.Size(602, 23);
            this.line_Licensing.TabIndex = 39;
            this.line_Licensing.Text = "Licensing";
            this.line_Licensing.TextID = 0;
            // 
            // line_XMLUtilies
            // 
            this.line_XMLUtilies.BackColor = System.Drawing.Color.Transparent;
            this.line_XMLUtilies.Caption = "XML Utilities";
            this.line_XMLUtilies.Dock = System.Windows.Forms.DockStyle.Top;
            this.line_XMLUtilies.Enabled = false;
            this.line_XMLUtilies.ForeColor = System.Drawing.Color.Blue;
            this.line_XMLUtilies.LineColor = System.Drawing.Color.Black;
            this.line_XMLUtilies.LineOrientation = PelriDor.LineOrientation.Horz;
            this.line_XMLUtilies.LineStyle = System.Drawing.Drawing2D.DashStyle.Solid;
            this.line_XMLUtilies.LineWidth = 1;
            this.line_XMLUtilies.Location = new System.Drawing.Point(0, 0);
            this.line_XMLUtilies.Name = "line_XMLUtilies";
            this.line_XMLUtilies.Size = new System.Drawing.Size(615, 23);
            this.line_XMLUtilies.TabIndex = 38;
            this.line_XMLUtilies.Text = "XML Utilities";
            this.line_XMLUtilies.TextID = 0;
            // 
            // tb_SysLogin
            // 
            this.tb_SysLogin.AllowPaste = true;
            this.tb_SysLogin.Location = new System.Drawing.Point(172, 4);
            this.tb_SysLogin.Name = "tb_SysLogin";
            this.tb_SysLogin.Size = new System.Drawing.Size(220, 20);
            this.tb_SysLogin.TabIndex = 7;
            // 
            // btn_ChangeSysPassword
            // 
            this.btn_ChangeSysPassword.BackColor = System.Drawing.SystemColors.Control;
            this.btn_ChangeSysPassword.Location = new System.Drawing.Point(16, 52);
            this.btn_ChangeSysPassword.Name = "btn_ChangeSysPassword";
            this.btn_ChangeSysPassword.Size = new System.Drawing.Size(153, 23);
            this.btn_ChangeSysPassword.TabIndex = 9;
            this.btn_ChangeSysPassword.Text = "Change Password";
            this.btn_ChangeSysPassword.TextID = 0;
            this.btn_ChangeSysPassword.TooltipText = "";
            this.btn_ChangeSysPassword.UseVisualStyleBackColor = false;
            this.btn_ChangeSysPassword.Click += new System.EventHandler(this.btn_ChangeSysPassword_Click);
            // 
            // tb_DBVersion
            // 
            this.tb_DBVersion.AllowPaste = true;
            this.tb_DBVersion.InputType = PelriDor.TzInputType.IntegerNumber;
            this.tb_DBVersion.Location = new System.Drawing.Point(208, 32);
            this.tb_DBVersion.Name = "tb_DBVersion";
            this.tb_DBVersion.ReadOnly = true;
            this.tb_DBVersion.Size = new System.Drawing.Size(144, 20);
            this.tb_DBVersion.TabIndex = 20;
            this.tb_DBVersion.TabStop = false;
            // 
            // lbl_DBVersion
            // 
            this.lbl_DBVersion.AutoEllipsis = true;
            this.lbl_DBVersion.Location = new System.Drawing.Point(8, 32);
            this.lbl_DBVersion.Name = "lbl_DBVersion";
            this.lbl_DBVersion.Size = new System.Drawing.Size(187, 20);
            this.lbl_DBVersion.TabIndex = 19;
            this.lbl_DBVersion.Text = "DB Version";
            this.lbl_DBVersion.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lbl_DBVersion.TextID = 0;
            this.lbl_DBVersion.TooltipText = "";
            // 
            // tb_ObbenixVersion
            // 
            this.tb_ObbenixVersion.AllowPaste = true;
            this.tb_ObbenixVersion.InputType = PelriDor.TzInputType.IntegerNumber;
            this.tb_ObbenixVersion.Location = new System.Drawing.Point(208, 8);
            this.tb_ObbenixVersion.Name = "tb_ObbenixVersion";
            this.tb_ObbenixVersion.ReadOnly = true;
            this.tb_ObbenixVersion.Size = new System.Drawing.Size(144, 20);
            this.tb_ObbenixVersion.TabIndex = 18;
            this.tb_ObbenixVersion.TabStop = false;
            // 
            // lbl_ObbenixVersion
            // 
            this.lbl_ObbenixVersion.AutoEllipsis = true;
            this.lbl_ObbenixVersion.Location = new System.Drawing.Point(8, 8);
            this.lbl_ObbenixVersion.Name = "lbl_ObbenixVersion";
            this.lbl_ObbenixVersion.Size = new System.Drawing.Size(187, 20);
            this.lbl_ObbenixVersion.TabIndex = 17;
            this.lbl_ObbenixVersion.Text = "Obbenix Version";
            this.lbl_ObbenixVersion.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lbl_ObbenixVersion.TextID = 0;
            this.lbl_ObbenixVersion.TooltipText = "";
            // 
            // line_Information
            // 
            this.line_Information.Caption = "Information";
            this.line_Information.Dock = System.Windows.Forms.DockStyle.Top;
            this.line_Information.ForeColor = System.Drawing.Color.Blue;
            this.line_Information.LineColor = System.Drawing.Color.Black;
            this.line_Information.LineOrientation = PelriDor.LineOrientation.Horz;
            this.line_Information.LineStyle = System.Drawing.Drawing2D.DashStyle.Solid;
            this.line_Information.LineWidth = 1;
            this.line_Information.Location = new System.Drawing.Point(0, 0);
            this.line_Information.Name = "line_Information";
            this.line_Information.Size = new System.Drawing.Size(602, 18);
            this.line_Information.TabIndex = 16;
            this.line_Information.Text = "Information";
            this.line_Information.TextID = 0;
            // 
            // lineNetworkSettings
            // 
            this.lineNetworkSettings.Caption = "Network Settings";
            this.lineNetworkSettings.Dock = System.Windows.Forms.DockStyle.Top;
            this.lineNetworkSettings.ForeColor = System.Drawing.Color.Blue;
            this.lineNetworkSettings.LineColor = System.Drawing.Color.Black;
            this.lineNetworkSettings.LineOrientation = PelriDor.LineOrientation.Horz;
            this.lineNetworkSettings.LineStyle = System.Drawing.Drawing2D.DashStyle.Solid;
            this.lineNetworkSettings.LineWidth = 1;
            this.lineNetworkSettings.Location = new System.Drawing.Point(0, 0);
            this.lineNetworkSettings.Name = "lineNetworkSettings";
            this.lineNetworkSettings.Size = new System.Drawing.Size(602, 18);
            this.lineNetworkSettings.TabIndex = 0;
            this.lineNetworkSettings.Text = "Network Settings";
            this.lineNetworkSettings.TextID = 0;
            // 
            // chb_AgentRemoteConnections
            // 
            this.chb_AgentRemoteConnections.AutoSize = true;
            this.chb_AgentRemoteConnections.Location = new System.Drawing.Point(16, 28);
            this.chb_AgentRemoteConnections.Name = "chb_AgentRemoteConnections";
            this.chb_AgentRemoteConnections.Size = new System.Drawing.Size(153, 17);
            this.chb_AgentRemoteConnections.TabIndex = 8;
            this.chb_AgentRemoteConnections.TabStop = false;
            this.chb_AgentRemoteConnections.Text = "Allow Remote Connections";
            this.chb_AgentRemoteConnections.TextID = 0;
            this.chb_AgentRemoteConnections.UseVisualStyleBackColor = true;
            // 
            // lineSystemLogin
            // 
            this.lineSystemLogin.Caption = "System Login";
            this.lineSystemLogin.Dock = System.Windows.Forms.DockStyle.Top;
            this.lineSystemLogin.ForeColor = System.Drawing.Color.Blue;
            this.lineSystemLogin.LineColor = System.Drawing.Color.Black;
            this.lineSystemLogin.LineOrientation = PelriDor.LineOrientation.Horz;
            this.lineSystemLogin.LineStyle = System.Drawing.Drawing2D.DashStyle.Solid;
            this.lineSystemLogin.LineWidth = 1;
            this.lineSystemLogin.Location = new System.Drawing.Point(0, 0);
            this.lineSystemLogin.Name = "lineSystemLogin";
            this.lineSystemLogin.Size = new System.Drawing.Size(602, 18);
            this.lineSystemLogin.TabIndex = 5;
            this.lineSystemLogin.Text = "System Login";
            this.lineSystemLogin.TextID = 0;
            // 
            // tb_Port
            // 
            this.tb_Port.AllowPaste = true;
            this.tb_Port.InputType = PelriDor.TzInputType.IntegerNumber;
            this.tb_Port.Location = new System.Drawing.Point(120, 28);
            this.tb_Port.Name = "tb_Port";
            this.tb_Port.Size = new System.Drawing.Size(80, 20);
            this.tb_Port.TabIndex = 3;
            this.tb_Port.Text = "5001";
            // 
            // lbl_Port
            // 
            this.lbl_Port.AutoEllipsis = true;
            this.lbl_Port.Location = new System.Drawing.Point(16, 28);
            this.lbl_Port.Name = "lbl_Port";
            this.lbl_Port.Size = new System.Drawing.Size(100, 20);
            this.lbl_Port.TabIndex = 2;
            this.lbl_Port.Text = "Port";
            this.lbl_Port.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lbl_Port.TextID = 0;
            this.lbl_Port.TooltipText = "";
            // 
            // lbl_IP
            // 
            this.lbl_IP.AutoEllipsis = true;
            this.lbl_IP.Location = new System.Drawing.Point(16, 4);
            this.lbl_IP.Name = "lbl_IP";
            this.lbl_IP.Size = new System.Drawing.Size(100, 21);
            this.lbl_IP.TabIndex = 0;
            this.lbl_IP.Text = "IP Address";
            this.lbl_IP.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lbl_IP.TextID = 0;
            this.lbl_IP.TooltipText = "";
            // 
            // cb_IP
            // 
            this.cb_IP.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_IP.Location = new System.Drawing.Point(120, 4);
            this.cb_IP.Name = "cb_IP";
            this.cb_IP.Size = new System.Drawing.Size(240, 21);
            this.cb_IP.TabIndex = 1;
            // 
            // panelSysPassword
            // 
            this.panelSysPassword.Controls.Add(this.lbl_VerifyNewSysPassword);
            this.panelSysPassword.Controls.Add(this.lbl_NewSysPassword);
            this.panelSysPassword.Controls.Add(this.btn_SysCancel);
            this.panelSysPassword.Controls.Add(this.btn_SysOK);
            this.panelSysPassword.Controls.Add(this.tb_VerifyNewSysPassword);
            this.panelSysPassword.Controls.Add(this.tb_NewSysPassword);
            this.panelSysPassword.Controls.Add(this.lbl_SysPassword);
            this.panelSysPassword.Controls.Add(this.tb_SysPassword);
            this.panelSysPassword.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelSysPassword.Location = new System.Drawing.Point(0, 102);
            this.panelSysPassword.Name = "panelSysPassword";
            this.panelSysPassword.Size = new System.Drawing.Size(602, 107);
            this.panelSysPassword.TabIndex = 3;
            // 
            // lbl_VerifyNewSysPassword
            // 
            this.lbl_VerifyNewSysPassword.AutoEllipsis = true;
            this.lbl_VerifyNewSysPassword.Location = new System.Drawing.Point(16, 52);
            this.lbl_VerifyNewSysPassword.Name = "lbl_VerifyNewSysPassword";
            this.lbl_VerifyNewSysPassword.Size = new System.Drawing.Size(150, 18);
            this.lbl_VerifyNewSysPassword.TabIndex = 4;
            this.lbl_VerifyNewSysPassword.Text = "Verify new password";
            this.lbl_VerifyNewSysPassword.TextID = 0;
            this.lbl_VerifyNewSysPassword.TooltipText = "";
            // 
            // lbl_NewSysPassword
            // 
            this.lbl_NewSysPassword.AutoEllipsis = true;
            this.lbl_NewSysPassword.Location = new System.Drawing.Point(16, 28);
            this.lbl_NewSysPassword.Name = "lbl_NewSysPassword";
            this.lbl_NewSysPassword.Size = new System.Drawing.Size(150, 20);
            this.lbl_NewSysPassword.TabIndex = 2;
            this.lbl_NewSysPassword.Text = "New password";
            this.lbl_NewSysPassword.TextID = 0;
            this.lbl_NewSysPassword.TooltipText = "";
            // 
            // btn_SysCancel
            // 
            this.btn_SysCancel.BackColor = System.Drawing.SystemColors.Control;
            this.btn_SysCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btn_SysCancel.Location = new System.Drawing.Point(290, 76);
            this.btn_SysCancel.Name = "btn_SysCancel";
            this.btn_SysCancel.Size = new System.Drawing.Size(100, 23);
            this.btn_SysCancel.TabIndex = 7;
            this.btn_SysCancel.Text = "Cancel";
            this.btn_SysCancel.TextID = 0;
            this.btn_SysCancel.TooltipText = "";
            this.btn_SysCancel.UseVisualStyleBackColor = true;
            this.btn_SysCancel.Click += new System.EventHandler(this.btn_SysCancel_Click);
            // 
            // btn_SysOK
            // 
            this.btn_SysOK.BackColor = System.Drawing.SystemColors.Control;
            this.btn_SysOK.Location = new System.Drawing.Point(171, 76);
            this.btn_SysOK.Name = "btn_SysOK";
            this.btn_SysOK.Size = new System.Drawing.Size(100, 23);
            this.btn_SysOK.TabIndex = 6;
            this.btn_SysOK.Text = "OK";
            this.btn_SysOK.TextID = 0;
            this.btn_SysOK.TooltipText = "";
            this.btn_SysOK.UseVisualStyleBackColor = true;
            this.btn_SysOK.Click += new System.EventHandler(this.btn_SysOK_Click);
            // 
            // tb_VerifyNewSysPassword
            // 
            this.tb_VerifyNewSysPassword.AllowPaste = true;
            this.tb_VerifyNewSysPassword.Location = new System.Drawing.Point(172, 52);
            this.tb_VerifyNewSysPassword.Name = "tb_VerifyNewSysPassword";
            this.tb_VerifyNewSysPassword.PasswordChar = '*';
            this.tb_VerifyNewSysPassword.Size = new System.Drawing.Size(217, 20);
            this.tb_VerifyNewSysPassword.TabIndex = 5;
            // 
            // tb_NewSysPassword
            // 
            this.tb_NewSysPassword.AllowPaste = true;
            this.tb_NewSysPassword.Location = new System.Drawing.Point(172, 28);
            this.tb_NewSysPassword.Name = "tb_NewSysPassword";
            this.tb_NewSysPassword.PasswordChar = '*';
            this.tb_NewSysPassword.Size = new System.Drawing.Size(217, 20);
            this.tb_NewSysPassword.TabIndex = 3;
            // 
            // lbl_SysPassword
            // 
            this.lbl_SysPassword.AutoEllipsis = true;
            this.lbl_SysPassword.Location = new System.Drawing.Point(16, 4);
            this.lbl_SysPassword.Name = "lbl_SysPassword";
            this.lbl_SysPassword.Size = new System.Drawing.Size(150, 20);
            this.lbl_SysPassword.TabIndex = 0;
            this.lbl_SysPassword.Text = "Password";
            this.lbl_SysPassword.TextID = 0;
            this.lbl_SysPassword.TooltipText = "";
            // 
            // tb_SysPassword
            // 
            this.tb_SysPassword.AllowPaste = true;
            this.tb_SysPassword.Location = new System.Drawing.Point(172, 4);
            this.tb_SysPassword.Name = "tb_SysPassword";
            this.tb_SysPassword.PasswordChar = '*';
            this.tb_SysPassword.Size = new System.Drawing.Size(218, 20);
            this.tb_SysPassword.TabIndex = 1;
            // 
            // splitContainer
            // 
            this.splitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer.Location = new System.Drawing.Point(3, 3);
            this.splitContainer.Name = "splitContainer";
            this.splitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer.Panel1
            // 
            this.splitContainer.Panel1.Controls.Add(this.btn_ExecuteQuery);
            this.splitContainer.Panel1.Controls.Add(this.rtb_SqlQuery);
            // 
            // splitContainer.Panel2
            // 
            this.splitContainer.Panel2.Controls.Add(this.dataGrid);
            this.splitContainer.Size = new System.Drawing.Size(478, 397);
            this.splitContainer.SplitterDistance = 159;
            this.splitContainer.TabIndex = 0;
            // 
            // btn_ExecuteQuery
            // 
            this.btn_ExecuteQuery.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btn_ExecuteQuery.BackColor = System.Drawing.SystemColors.Control;
            this.btn_ExecuteQuery.Location = new System.Drawing.Point(183, 129);
            this.btn_ExecuteQuery.Name = "btn_ExecuteQuery";
            this.btn_ExecuteQuery.Size = new System.Drawing.Size(111, 23);
            this.btn_ExecuteQuery.TabIndex = 0;
            this.btn_ExecuteQuery.Text = "Execute Query";
            this.btn_ExecuteQuery.TextID = 0;
            this.btn_ExecuteQuery.TooltipText = "";
            this.btn_ExecuteQuery.UseVisualStyleBackColor = true;
            this.btn_ExecuteQuery.Click += new System.EventHandler(this.btn_ExecuteQuery_Click);
            // 
            // rtb_SqlQuery
            // 
            this.rtb_SqlQuery.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.rtb_SqlQuery.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.rtb_SqlQuery.Location = new System.Drawing.Point(7, 3);
            this.rtb_SqlQuery.Name = "rtb_SqlQuery";
            this.rtb_SqlQuery.Size = new System.Drawing.Size(466, 120);
            this.rtb_SqlQuery.TabIndex = 1;
            this.rtb_SqlQuery.Text = "";
            // 
            // dataGrid
            // 
            this.dataGrid.AllowUserToAddRows = false;
            this.dataGrid.AllowUserToDeleteRows = false;
            this.dataGrid.AllowUserToOrderColumns = true;
            this.dataGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGrid.Location = new System.Drawing.Point(0, 0);
            this.dataGrid.Name = "dataGrid";
            this.dataGrid.ReadOnly = true;
            this.dataGrid.Size = new System.Drawing.Size(478, 234);
            this.dataGrid.TabIndex = 0;
            this.dataGrid.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.dataGrid_DataError);
            // 
            // timer
            // 
            this.timer.Interval = 1000;
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            // 
            // btn_Apply
            // 
            this.btn_Apply.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_Apply.BackColor = System.Drawing.SystemColors.Control;
            this.btn_Apply.Location = new System.Drawing.Point(559, 8);
            this.btn_Apply.Name = "btn_Apply";
            this.btn_Apply.Size = new System.Drawing.Size(88, 23);
            this.btn_Apply.TabIndex = 0;
            this.btn_Apply.Text = "Apply";
            this.btn_Apply.TextID = 0;
            this.btn_Apply.TooltipText = "";
            this.btn_Apply.UseVisualStyleBackColor = true;
            this.btn_Apply.Click += new System.EventHandler(this.btn_Apply_Click);
            // 
            // panelButtons
            // 
            this.panelButtons.Controls.Add(this.btn_Save);
            this.panelButtons.Controls.Add(this.btn_Cancel);
            this.panelButtons.Controls.Add(this.btn_Apply);
            this.panelButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelButtons.Location = new System.Drawing.Point(0, 500);
            this.panelButtons.Name = "panelButtons";
            this.panelButtons.Size = new System.Drawing.Size(848, 39);
            this.panelButtons.TabIndex = 2;
            // 
            // btn_Save
            // 
            this.btn_Save.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_Save.BackColor = System.Drawing.SystemColors.Control;
            this.btn_Save.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btn_Save.Location = new System.Drawing.Point(653, 8);
            this.btn_Save.Name = "btn_Save";
            this.btn_Save.Size = new System.Drawing.Size(88, 23);
            this.btn_Save.TabIndex = 1;
            this.btn_Save.Text = "Save";
            this.btn_Save.TextID = 0;
            this.btn_Save.TooltipText = "";
            this.btn_Save.UseVisualStyleBackColor = true;
            this.btn_Save.Click += new System.EventHandler(this.btn_Save_Click);
            // 
            // btn_Cancel
            // 
            this.btn_Cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_Cancel.BackColor = System.Drawing.SystemColors.Control;
            this.btn_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btn_Cancel.Location = new System.Drawing.Point(747, 8);
            this.btn_Cancel.Name = "btn_Cancel";
            this.btn_Cancel.Size = new System.Drawing.Size(88, 23);
            this.btn_Cancel.TabIndex = 2;
            this.btn_Cancel.Text = "Cancel";
            this.btn_Cancel.TextID = 0;
            this.btn_Cancel.TooltipText = "";
            this.btn_Cancel.UseVisualStyleBackColor = true;
            this.btn_Cancel.Click += new System.EventHandler(this.btn_Cancel_Click);
            // 
            // statusStrip
            // 
            this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsi_Server,
            this.separatorServer,
            this.tsb_Break,
            this.toolStripSeparatorBreak,
            this.toolStripStatusLabel,
            this.toolStripProgressBar,
            this.tsl_Version});
            this.statusStrip.Location = new System.Drawing.Point(0, 539);
            this.statusStrip.Name = "statusStrip";
            this.statusStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.ManagerRenderMode;
            this.statusStrip.Size = new System.Drawing.Size(848, 23);
            this.statusStrip.TabIndex = 3;
            this.statusStrip.Text = "statusStrip";
            this.statusStrip.TextID = -1;
            // 
            // tsi_Server
            // 
            this.tsi_Server.Name = "tsi_Server";
            this.tsi_Server.Size = new System.Drawing.Size(39, 18);
            this.tsi_Server.Text = "Server";
            this.tsi_Server.TextID = -1;
            // 
            // separatorServer
            // 
            this.separatorServer.Name = "separatorServer";
            this.separatorServer.Size = new System.Drawing.Size(6, 23);
            // 
            // tsb_Break
            // 
            this.tsb_Break.Image = ((System.Drawing.Image)(resources.GetObject("tsb_Break.Image")));
            this.tsb_Break.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsb_Break.Name = "tsb_Break";
            this.tsb_Break.Size = new System.Drawing.Size(57, 21);
            this.tsb_Break.Text = "Abort";
            this.tsb_Break.TextID = -1;
            this.tsb_Break.Click += new System.EventHandler(this.tsb_Break_Click);
            // 
            // toolStripSeparatorBreak
            // 
            this.toolStripSeparatorBreak.Name = "toolStripSeparatorBreak";
            this.toolStripSeparatorBreak.Size = new System.Drawing.Size(6, 23);
            // 
            // toolStripStatusLabel
            // 
            this.toolStripStatusLabel.Name = "toolStripStatusLabel";
            this.toolStripStatusLabel.Size = new System.Drawing.Size(0, 18);
            // 
            // toolStripProgressBar
            // 
            this.toolStripProgressBar.MarqueeAnimationSpeed = 500;
            this.toolStripProgressBar.Maximum = 500;
            this.toolStripProgressBar.Name = "toolStripProgressBar";
            this.toolStripProgressBar.Overflow = System.Windows.Forms.ToolStripItemOverflow.Always;
            this.toolStripProgressBar.Size = new System.Drawing.Size(100, 17);
            this.toolStripProgressBar.Step = 1;
            this.toolStripProgressBar.Visible = false;
            // 
            // tsl_Version
            // 
            this.tsl_Version.Name = "tsl_Version";
            this.tsl_Version.Padding = new System.Windows.Forms.Padding(10, 0, 0, 0);
            this.tsl_Version.Size = new System.Drawing.Size(725, 18);
            this.tsl_Version.Spring = true;
            this.tsl_Version.Text = "Version";
            this.tsl_Version.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // treeViewPanel
            // 
            this.treeViewPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.treeViewPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeViewPanel.Location = new System.Drawing.Point(0, 24);
            this.treeViewPanel.Name = "treeViewPanel";
            treeNode1.Name = "instances_management";
            treeNode1.Text = "Instance Management";
            treeNode2.Name = "fenvavik";
            treeNode2.Text = "Obbenix Server";
            treeNode3.Name = "network_settings";
            treeNode3.Text = "Network Settings";
            treeNode4.Name = "system_login";
            treeNode4.Text = "System Login";
            treeNode5.Name = "xml_Backup";
            treeNode5.Text = "XML Backup";
            treeNode6.Name = "xml_Restore";
            treeNode6.Text = "XML Restore";
            treeNode7.Name = "xml_utilities";
            treeNode7.Text = "Xml Backup / Restore";
            treeNode8.Name = "license";
            treeNode8.Text = "Server License";
            treeNode9.Name = "licenses";
            treeNode9.Text = "Licenses";
            treeNode10.Name = "licenseManagement";
            treeNode10.Text = "License Management";
            treeNode11.Name = "commands";
            treeNode11.Text = "Commands";
            treeNode12.Name = "logs";
            treeNode12.Text = "Logs Management";
            treeNode13.Name = "db_Backup";
            treeNode13.Text = "Backup";
            treeNode14.Name = "db_Restore";
            treeNode14.Text = "Restore";
            treeNode15.Name = "obbenix_database";
            treeNode15.Text = "Database Management";
            treeNode16.Name = "users";
            treeNode16.Text = "Users";
            treeNode17.Name = "userGroups";
            treeNode17.Text = "User Groups";
            treeNode18.Name = "clients";
            treeNode18.Text = "Clients";
            treeNode19.Name = "connections";
            treeNode19.Text = "Active connections";
            treeNode20.Name = "userManagement";
            treeNode20.Text = "User Management";
            treeNode21.Name = "automation";
            treeNode21.Text = "Automation";
            treeNode22.Name = "fenvavik_administration";
            treeNode22.Text = "Obbenix Server Administration";
            this.treeViewPanel.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            treeNode22});
            this.treeViewPanel.Panels.Add(this.instances_management);
            this.treeViewPanel.Panels.Add(this.fenvavik);
            this.treeViewPanel.Panels.Add(this.network_settings);
            this.treeViewPanel.Panels.Add(this.system_login);
            this.treeViewPanel.Panels.Add(this.xml_utilities);
            this.treeViewPanel.Panels.Add(this.xml_Backup);
            this.treeViewPanel.Panels.Add(this.xml_Restore);
            this.treeViewPanel.Panels.Add(this.license);
            this.treeViewPanel.Panels.Add(this.licenseManagementControl);
            this.treeViewPanel.Panels.Add(this.logs);
            this.treeViewPanel.Panels.Add(this.obbenix_database);
            this.treeViewPanel.Panels.Add(this.db_Backup);
            this.treeViewPanel.Panels.Add(this.db_Restore);
            this.treeViewPanel.Panels.Add(this.userListControl);
            this.treeViewPanel.Panels.Add(this.userGroupControl);
            this.treeViewPanel.Panels.Add(this.clientListControl);
            this.treeViewPanel.Panels.Add(this.activeConnectionsControl);
            this.treeViewPanel.Panels.Add(this.commands);
            this.treeViewPanel.Panels.Add(this.automation);
            this.treeViewPanel.Size = new System.Drawing.Size(848, 476);
            this.treeViewPanel.SplitterDistance = 240;
            this.treeViewPanel.TabIndex = 5;
            // 
            // instances_management
            // 
            this.instances_management.Dock = System.Windows.Forms.DockStyle.Fill;
            this.instances_management.Location = new System.Drawing.Point(0, 0);
            this.instances_management.Name = "instances_management";
            this.instances_management.Size = new System.Drawing.Size(602, 474);
            this.instances_management.TabIndex = 0;
            // 
            // fenvavik
            // 
            this.fenvavik.Controls.Add(this.panelUpdates);
            this.fenvavik.Controls.Add(this.line_Updates);
            this.fenvavik.Controls.Add(this.panelArchive);
            this.fenvavik.Controls.Add(this.line_Archive);
            this.fenvavik.Controls.Add(this.panelStateManagement);
            this.fenvavik.Controls.Add(this.lineStateManagement);
            this.fenvavik.Controls.Add(this.panelInformation);
            this.fenvavik.Controls.Add(this.line_Information);
            this.fenvavik.Dock = System.Windows.Forms.DockStyle.Fill;
            this.fenvavik.Location = new System.Drawing.Point(0, 0);
            this.fenvavik.Name = "fenvavik";
            this.fenvavik.Size = new System.Drawing.Size(602, 474);
            this.fenvavik.TabIndex = 0;
            this.fenvavik.Text = "scrollableControl1";
            // 
            // panelUpdates
            // 
            this.panelUpdates.Controls.Add(this.btn_SwitchVersion);
            this.panelUpdates.Controls.Add(this.ll_UpdateObbenix);
            this.panelUpdates.Controls.Add(this.btn_SetSetupFile);
            this.panelUpdates.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelUpdates.Location = new System.Drawing.Point(0, 291);
            this.panelUpdates.Name = "panelUpdates";
            this.panelUpdates.Size = new System.Drawing.Size(602, 84);
            this.panelUpdates.TabIndex = 7;
            // 
            // btn_SwitchVersion
            // 
            this.btn_SwitchVersion.BackColor = System.Drawing.SystemColors.Control;
            this.btn_SwitchVersion.Location = new System.Drawing.Point(8, 56);
            this.btn_SwitchVersion.Name = "btn_SwitchVersion";
            this.btn_SwitchVersion.Size = new System.Drawing.Size(187, 23);
            this.btn_SwitchVersion.TabIndex = 50;
            this.btn_SwitchVersion.Text = "Switch Version";
            this.btn_SwitchVersion.TextID = 0;
            this.btn_SwitchVersion.TooltipText = "";
            this.btn_SwitchVersion.UseVisualStyleBackColor = false;
            this.btn_SwitchVersion.Click += new System.EventHandler(this.btn_SwitchVersion_Click);
            // 
            // panelArchive
            // 
            this.panelArchive.Controls.Add(this.ll_ViewArchive);
            this.panelArchive.Controls.Add(this.ll_SetArchivePath);
            this.panelArchive.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelArchive.Location = new System.Drawing.Point(0, 204);
            this.panelArchive.Name = "panelArchive";
            this.panelArchive.Size = new System.Drawing.Size(602, 64);
            this.panelArchive.TabIndex = 50;
            // 
            // panelStateManagement
            // 
            this.panelStateManagement.Controls.Add(this.btn_State);
            this.panelStateManagement.Controls.Add(this.btn_Stop);
            this.panelStateManagement.Controls.Add(this.lbl_Start);
            this.panelStateManagement.Controls.Add(this.lbl_Stop);
            this.panelStateManagement.Controls.Add(this.btn_Start);
            this.panelStateManagement.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelStateManagement.Location = new System.Drawing.Point(0, 100);
            this.panelStateManagement.Name = "panelStateManagement";
            this.panelStateManagement.Size = new System.Drawing.Size(602, 81);
            this.panelStateManagement.TabIndex = 16;
            // 
            // panelInformation
            // 
            this.panelInformation.Controls.Add(this.lbl_ObbenixVersion);
            this.panelInformation.Controls.Add(this.tb_DBVersion);
            this.panelInformation.Controls.Add(this.lbl_DBVersion);
            this.panelInformation.Controls.Add(this.tb_ObbenixVersion);
            this.panelInformation.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelInformation.Location = new System.Drawing.Point(0, 18);
            this.panelInformation.Name = "panelInformation";
            this.panelInformation.Size = new System.Drawing.Size(602, 64);
            this.panelInformation.TabIndex = 21;
            // 
            // network_settings
            // 
            this.network_settings.Controls.Add(this.pnl_RestApi);
            this.network_settings.Controls.Add(this.line_RestApi);
            this.network_settings.Controls.Add(this.panelSSLConnection);
            this.network_settings.Controls.Add(this.line_SSL);
            this.network_settings.Controls.Add(this.panelNetworkSettings);
            this.network_settings.Controls.Add(this.lineNetworkSettings);
            this.network_settings.Dock = System.Windows.Forms.DockStyle.Fill;
            this.network_settings.Location = new System.Drawing.Point(0, 0);
            this.network_settings.Name = "network_settings";
            this.network_settings.Size = new System.Drawing.Size(602, 474);
            this.network_settings.TabIndex = 0;
            this.network_settings.Text = "scrollableControl1";
            // 
            // pnl_RestApi
            // 
            this.pnl_RestApi.Controls.Add(this.lbl_RestIPAddress);
            this.pnl_RestApi.Controls.Add(this.cb_RestAddress);
            this.pnl_RestApi.Controls.Add(this.chb_UseHttps);
            this.pnl_RestApi.Controls.Add(this.btn_GetToken);
            this.pnl_RestApi.Controls.Add(this.lbl_VisitWebApp);
            this.pnl_RestApi.Controls.Add(this.lbl_VisitApiPage);
            this.pnl_RestApi.Controls.Add(this.chb_HostRestApi);
            this.pnl_RestApi.Controls.Add(this.tb_RestAPIPort);
            this.pnl_RestApi.Controls.Add(this.chb_HostWebApp);
            this.pnl_RestApi.Controls.Add(this.lbl_RestApiPort);
            this.pnl_RestApi.Controls.Add(this.btn_RestApiViewCertificate);
            this.pnl_RestApi.Controls.Add(this.btn_RestApiChangeCertificate);
            this.pnl_RestApi.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnl_RestApi.Location = new System.Drawing.Point(0, 194);
            this.pnl_RestApi.Name = "pnl_RestApi";
            this.pnl_RestApi.Size = new System.Drawing.Size(602, 240);
            this.pnl_RestApi.TabIndex = 5;
            // 
            // lbl_RestIPAddress
            // 
            this.lbl_RestIPAddress.AutoEllipsis = true;
            this.lbl_RestIPAddress.Location = new System.Drawing.Point(18, 25);
            this.lbl_RestIPAddress.Name = "lbl_RestIPAddress";
            this.lbl_RestIPAddress.Size = new System.Drawing.Size(100, 21);
            this.lbl_RestIPAddress.TabIndex = 1;
            this.lbl_RestIPAddress.Text = "IP Address";
            this.lbl_RestIPAddress.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lbl_RestIPAddress.TextID = 0;
            this.lbl_RestIPAddress.TooltipText = "";
            // 
            // cb_RestAddress
            // 
            this.cb_RestAddress.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cb_RestAddress.Location = new System.Drawing.Point(122, 25);
            this.cb_RestAddress.Name = "cb_RestAddress";
            this.cb_RestAddress.Size = new System.Drawing.Size(240, 21);
            this.cb_RestAddress.TabIndex = 2;
            // 
            // chb_UseHttps
            // 
            this.chb_UseHttps.AutoSize = true;
            this.chb_UseHttps.Checked = true;
            this.chb_UseHttps.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chb_UseHttps.Location = new System.Drawing.Point(16, 131);
            this.chb_UseHttps.Name = "chb_UseHttps";
            this.chb_UseHttps.Size = new System.Drawing.Size(154, 17);
            this.chb_UseHttps.TabIndex = 7;
            this.chb_UseHttps.TabStop = false;
            this.chb_UseHttps.Text = "Use Https (Recommended)";
            this.chb_UseHttps.TextID = 0;
            this.chb_UseHttps.UseVisualStyleBackColor = true;
            this.chb_UseHttps.CheckedChanged += new System.EventHandler(this.chb_UseHttps_CheckedChanged);
            // 
            // btn_GetToken
            // 
            this.btn_GetToken.BackColor = System.Drawing.SystemColors.Control;
            this.btn_GetToken.Enabled = false;
            this.btn_GetToken.Location = new System.Drawing.Point(16, 100);
            this.btn_GetToken.Name = "btn_GetToken";
            this.btn_GetToken.Size = new System.Drawing.Size(151, 23);
            this.btn_GetToken.TabIndex = 6;
            this.btn_GetToken.Text = "Get Access Token";
            this.btn_GetToken.TextID = 0;
            this.btn_GetToken.TooltipText = "";
            this.btn_GetToken.UseVisualStyleBackColor = false;
            this.btn_GetToken.Click += new System.EventHandler(this.btn_GetToken_Click);
            // 
            // lbl_VisitWebApp
            // 
            this.lbl_VisitWebApp.AutoSize = true;
            this.lbl_VisitWebApp.Enabled = false;
            this.lbl_VisitWebApp.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lbl_VisitWebApp.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.lbl_VisitWebApp.Location = new System.Drawing.Point(16, 212);
            this.lbl_VisitWebApp.Name = "lbl_VisitWebApp";
            this.lbl_VisitWebApp.Size = new System.Drawing.Size(107, 13);
            this.lbl_VisitWebApp.TabIndex = 11;
            this.lbl_VisitWebApp.TabStop = true;
            this.lbl_VisitWebApp.Text = "Visit Web Application";
            this.lbl_VisitWebApp.TextID = 0;
            this.lbl_VisitWebApp.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lbl_VisitWebApp_LinkClicked);
            // 
            // lbl_VisitApiPage
            // 
            this.lbl_VisitApiPage.AutoSize = true;
            this.lbl_VisitApiPage.Enabled = false;
            this.lbl_VisitApiPage.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lbl_VisitApiPage.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.lbl_VisitApiPage.Location = new System.Drawing.Point(16, 80);
            this.lbl_VisitApiPage.Name = "lbl_VisitApiPage";
            this.lbl_VisitApiPage.Size = new System.Drawing.Size(74, 13);
            this.lbl_VisitApiPage.TabIndex = 5;
            this.lbl_VisitApiPage.TabStop = true;
            this.lbl_VisitApiPage.Text = "Visit API Page";
            this.lbl_VisitApiPage.TextID = 0;
            this.lbl_VisitApiPage.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lbl_VisitApiPage_LinkClicked);
            // 
            // chb_HostRestApi
            // 
            this.chb_HostRestApi.AutoSize = true;
            this.chb_HostRestApi.Location = new System.Drawing.Point(16, 4);
            this.chb_HostRestApi.Name = "chb_HostRestApi";
            this.chb_HostRestApi.Size = new System.Drawing.Size(100, 17);
            this.chb_HostRestApi.TabIndex = 0;
            this.chb_HostRestApi.TabStop = false;
            this.chb_HostRestApi.Text = "Host REST API";
            this.chb_HostRestApi.TextID = 0;
            this.chb_HostRestApi.UseVisualStyleBackColor = true;
            this.chb_HostRestApi.CheckedChanged += new System.EventHandler(this.chb_RestApi_CheckedChanged);
            // 
            // tb_RestAPIPort
            // 
            this.tb_RestAPIPort.AllowPaste = true;
            this.tb_RestAPIPort.InputType = PelriDor.TzInputType.IntegerNumber;
            this.tb_RestAPIPort.Location = new System.Drawing.Point(120, 53);
            this.tb_RestAPIPort.Name = "tb_RestAPIPort";
            this.tb_RestAPIPort.Size = new System.Drawing.Size(80, 20);
            this.tb_RestAPIPort.TabIndex = 4;
            this.tb_RestAPIPort.Text = "9001";
            // 
            // chb_HostWebApp
            // 
            this.chb_HostWebApp.AutoSize = true;
            this.chb_HostWebApp.Checked = true;
            this.chb_HostWebApp.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chb_HostWebApp.Location = new System.Drawing.Point(16, 187);
            this.chb_HostWebApp.Name = "chb_HostWebApp";
            this.chb_HostWebApp.Size = new System.Drawing.Size(129, 17);
            this.chb_HostWebApp.TabIndex = 10;
            this.chb_HostWebApp.TabStop = false;
            this.chb_HostWebApp.Text = "Host Web Application";
            this.chb_HostWebApp.TextID = 0;
            this.chb_HostWebApp.UseVisualStyleBackColor = true;
            this.chb_HostWebApp.CheckedChanged += new System.EventHandler(this.chb_HostWebApp_CheckedChanged);
            // 
            // lbl_RestApiPort
            // 
            this.lbl_RestApiPort.AutoEllipsis = true;
            this.lbl_RestApiPort.Location = new System.Drawing.Point(16, 53);
            this.lbl_RestApiPort.Name = "lbl_RestApiPort";
            this.lbl_RestApiPort.Size = new System.Drawing.Size(100, 20);
            this.lbl_RestApiPort.TabIndex = 3;
            this.lbl_RestApiPort.Text = "Port";
            this.lbl_RestApiPort.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lbl_RestApiPort.TextID = 0;
            this.lbl_RestApiPort.TooltipText = "";
            // 
            // btn_RestApiViewCertificate
            // 
            this.btn_RestApiViewCertificate.BackColor = System.Drawing.SystemColors.Control;
            this.btn_RestApiViewCertificate.Enabled = false;
            this.btn_RestApiViewCertificate.Location = new System.Drawing.Point(16, 154);
            this.btn_RestApiViewCertificate.Name = "btn_RestApiViewCertificate";
            this.btn_RestApiViewCertificate.Size = new System.Drawing.Size(151, 23);
            this.btn_RestApiViewCertificate.TabIndex = 8;
            this.btn_RestApiViewCertificate.Text = "View Certificate";
            this.btn_RestApiViewCertificate.TextID = 0;
            this.btn_RestApiViewCertificate.TooltipText = "";
            this.btn_RestApiViewCertificate.UseVisualStyleBackColor = false;
            this.btn_RestApiViewCertificate.Click += new System.EventHandler(this.btn_RestApiViewCertificate_Click);
            // 
            // btn_RestApiChangeCertificate
            // 
            this.btn_RestApiChangeCertificate.BackColor = System.Drawing.SystemColors.Control;
            this.btn_RestApiChangeCertificate.Enabled = false;
            this.btn_RestApiChangeCertificate.Location = new System.Drawing.Point(172, 154);
            this.btn_RestApiChangeCertificate.Name = "btn_RestApiChangeCertificate";
            this.btn_RestApiChangeCertificate.Size = new System.Drawing.Size(151, 23);
            this.btn_RestApiChangeCertificate.TabIndex = 9;
            this.btn_RestApiChangeCertificate.Text = "Change Certificate";
            this.btn_RestApiChangeCertificate.TextID = 0;
            this.btn_RestApiChangeCertificate.TooltipText = "";
            this.btn_RestApiChangeCertificate.UseVisualStyleBackColor = false;
            this.btn_RestApiChangeCertificate.Click += new System.EventHandler(this.btn_RestApiChangeCertificate_Click);
            // 
            // line_RestApi
            // 
            this.line_RestApi.Caption = "REST API";
            this.line_RestApi.Dock = System.Windows.Forms.DockStyle.Top;
            this.line_RestApi.ForeColor = System.Drawing.Color.Blue;
            this.line_RestApi.LineColor = System.Drawing.Color.Black;
            this.line_RestApi.LineOrientation = PelriDor.LineOrientation.Horz;
            this.line_RestApi.LineStyle = System.Drawing.Drawing2D.DashStyle.Solid;
            this.line_RestApi.LineWidth = 1;
            this.line_RestApi.Location = new System.Drawing.Point(0, 176);
            this.line_RestApi.Name = "line_RestApi";
            this.line_RestApi.Size = new System.Drawing.Size(602, 18);
            this.line_RestApi.TabIndex = 4;
            this.line_RestApi.Text = "REST API";
            this.line_RestApi.TextID = 0;
            // 
            // panelSSLConnection
            // 
            this.panelSSLConnection.Controls.Add(this.chb_UseSSLServer);
            this.panelSSLConnection.Controls.Add(this.chb_OnlySSL);
            this.panelSSLConnection.Controls.Add(this.lbl_ViewCertificate);
            this.panelSSLConnection.Controls.Add(this.lbl_ChangeCertificate);
            this.panelSSLConnection.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelSSLConnection.Location = new System.Drawing.Point(0, 91);
            this.panelSSLConnection.Name = "panelSSLConnection";
            this.panelSSLConnection.Size = new System.Drawing.Size(602, 85);
            this.panelSSLConnection.TabIndex = 3;
            // 
            // panelNetworkSettings
            // 
            this.panelNetworkSettings.Controls.Add(this.lbl_IP);
            this.panelNetworkSettings.Controls.Add(this.tb_Port);
            this.panelNetworkSettings.Controls.Add(this.cb_IP);
            this.panelNetworkSettings.Controls.Add(this.lbl_Port);
            this.panelNetworkSettings.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelNetworkSettings.Location = new System.Drawing.Point(0, 18);
            this.panelNetworkSettings.Name = "panelNetworkSettings";
            this.panelNetworkSettings.Size = new System.Drawing.Size(602, 55);
            this.panelNetworkSettings.TabIndex = 1;
            // 
            // system_login
            // 
            this.system_login.Controls.Add(this.panelSSLCertificate);
            this.system_login.Controls.Add(this.line_SSLCertificate);
            this.system_login.Controls.Add(this.panelSysPassword);
            this.system_login.Controls.Add(this.panelSystemLogin);
            this.system_login.Controls.Add(this.lineSystemLogin);
            this.system_login.Dock = System.Windows.Forms.DockStyle.Fill;
            this.system_login.Location = new System.Drawing.Point(0, 0);
            this.system_login.Name = "system_login";
            this.system_login.Size = new System.Drawing.Size(602, 474);
            this.system_login.TabIndex = 0;
            this.system_login.Text = "scrollableControl1";
            // 
            // panelSSLCertificate
            // 
            this.panelSSLCertificate.Controls.Add(this.chb_SAUseSSL);
            this.panelSSLCertificate.Controls.Add(this.btn_CAViewCert);
            this.panelSSLCertificate.Controls.Add(this.btn_SAChangeCert);
            this.panelSSLCertificate.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelSSLCertificate.Location = new System.Drawing.Point(0, 227);
            this.panelSSLCertificate.Name = "panelSSLCertificate";
            this.panelSSLCertificate.Size = new System.Drawing.Size(602, 82);
            this.panelSSLCertificate.TabIndex = 64;
            // 
            // chb_SAUseSSL
            // 
            this.chb_SAUseSSL.AutoSize = true;
            this.chb_SAUseSSL.Location = new System.Drawing.Point(16, 4);
            this.chb_SAUseSSL.Name = "chb_SAUseSSL";
            this.chb_SAUseSSL.Size = new System.Drawing.Size(202, 17);
            this.chb_SAUseSSL.TabIndex = 58;
            this.chb_SAUseSSL.TabStop = false;
            this.chb_SAUseSSL.Text = "Use certificate for user authentication";
            this.chb_SAUseSSL.TextID = 0;
            this.chb_SAUseSSL.UseVisualStyleBackColor = true;
            this.chb_SAUseSSL.CheckedChanged += new System.EventHandler(this.chb_SysUseSSL_CheckedChanged);
            // 
            // btn_CAViewCert
            // 
            this.btn_CAViewCert.BackColor = System.Drawing.SystemColors.Control;
            this.btn_CAViewCert.Enabled = false;
            this.btn_CAViewCert.Location = new System.Drawing.Point(16, 28);
            this.btn_CAViewCert.Name = "btn_CAViewCert";
            this.btn_CAViewCert.Size = new System.Drawing.Size(151, 23);
            this.btn_CAViewCert.TabIndex = 59;
            this.btn_CAViewCert.Text = "View Certificate";
            this.btn_CAViewCert.TextID = 0;
            this.btn_CAViewCert.TooltipText = "";
            this.btn_CAViewCert.UseVisualStyleBackColor = false;
            this.btn_CAViewCert.Click += new System.EventHandler(this.btn_SysViewCert_Click);
            // 
            // btn_SAChangeCert
            // 
            this.btn_SAChangeCert.BackColor = System.Drawing.SystemColors.Control;
            this.btn_SAChangeCert.Enabled = false;
            this.btn_SAChangeCert.Location = new System.Drawing.Point(16, 52);
            this.btn_SAChangeCert.Name = "btn_SAChangeCert";
            this.btn_SAChangeCert.Size = new System.Drawing.Size(151, 23);
            this.btn_SAChangeCert.TabIndex = 60;
            this.btn_SAChangeCert.Text = "Change Certificate";
            this.btn_SAChangeCert.TextID = 0;
            this.btn_SAChangeCert.TooltipText = "";
            this.btn_SAChangeCert.UseVisualStyleBackColor = false;
            this.btn_SAChangeCert.Click += new System.EventHandler(this.btn_SysChangeCert_Click);
            // 
            // line_SSLCertificate
            // 
            this.line_SSLCertificate.Caption = "SSL Certificate";
            this.line_SSLCertificate.Dock = System.Windows.Forms.DockStyle.Top;
            this.line_SSLCertificate.ForeColor = System.Drawing.Color.Blue;
            this.line_SSLCertificate.LineColor = System.Drawing.Color.Black;
            this.line_SSLCertificate.LineOrientation = PelriDor.LineOrientation.Horz;
            this.line_SSLCertificate.LineStyle = System.Drawing.Drawing2D.DashStyle.Solid;
            this.line_SSLCertificate.LineWidth = 1;
            this.line_SSLCertificate.Location = new System.Drawing.Point(0, 209);
            this.line_SSLCertificate.Name = "line_SSLCertificate";
            this.line_SSLCertificate.Size = new System.Drawing.Size(602, 18);
            this.line_SSLCertificate.TabIndex = 63;
            this.line_SSLCertificate.Text = "SSL Certificate";
            this.line_SSLCertificate.TextID = 0;
            // 
            // panelSystemLogin
            // 
            this.panelSystemLogin.Controls.Add(this.lbl_SysLogin);
            this.panelSystemLogin.Controls.Add(this.tb_SysLogin);
            this.panelSystemLogin.Controls.Add(this.chb_AgentRemoteConnections);
            this.panelSystemLogin.Controls.Add(this.btn_ChangeSysPassword);
            this.panelSystemLogin.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelSystemLogin.Location = new System.Drawing.Point(0, 18);
            this.panelSystemLogin.Name = "panelSystemLogin";
            this.panelSystemLogin.Size = new System.Drawing.Size(602, 84);
            this.panelSystemLogin.TabIndex = 10;
            // 
            // lbl_SysLogin
            // 
            this.lbl_SysLogin.AutoEllipsis = true;
            this.lbl_SysLogin.Location = new System.Drawing.Point(16, 4);
            this.lbl_SysLogin.Name = "lbl_SysLogin";
            this.lbl_SysLogin.Size = new System.Drawing.Size(151, 18);
            this.lbl_SysLogin.TabIndex = 6;
            this.lbl_SysLogin.Text = "Sys Login";
            this.lbl_SysLogin.TextID = 0;
            this.lbl_SysLogin.TooltipText = "";
            // 
            // xml_utilities
            // 
            this.xml_utilities.Controls.Add(this.line_XMLUtilies);
            this.xml_utilities.Controls.Add(this.ll_XMLBackup);
            this.xml_utilities.Controls.Add(this.ll_XMLRestore);
            this.xml_utilities.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xml_utilities.Location = new System.Drawing.Point(0, 0);
            this.xml_utilities.Name = "xml_utilities";
            this.xml_utilities.Size = new System.Drawing.Size(615, 498);
            this.xml_utilities.TabIndex = 0;
            this.xml_utilities.Text = "scrollableControl1";
            // 
            // xml_Backup
            // 
            this.xml_Backup.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xml_Backup.Location = new System.Drawing.Point(0, 0);
            this.xml_Backup.MinimumSize = new System.Drawing.Size(640, 300);
            this.xml_Backup.Name = "xml_Backup";
            this.xml_Backup.Size = new System.Drawing.Size(640, 474);
            this.xml_Backup.TabIndex = 0;
            this.xml_Backup.OnStartAction += new TelbeNix.ActionEventHandler(this.xmlWizardControl_OnStartAction);
            this.xml_Backup.OnFinishAction += new TelbeNix.ActionEventHandler(this.xmlWizardControl_OnFinishAction);  
            this.xml_Backup.OnStopActions += new TelbeNix.ActionEventHandler(this.xmlWizardControl_OnStopActions);
            // 
            // xml_Restore
            // 
            this.xml_Restore.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xml_Restore.Location = new System.Drawing.Point(0, 0);
            this.xml_Restore.MinimumSize = new System.Drawing.Size(640, 300);
            this.xml_Restore.Name = "xml_Restore";
            this.xml_Restore.Size = new System.Drawing.Size(640, 498);
            this.xml_Restore.TabIndex = 0;
            this.xml_Restore.OnStartAction += new TelbeNix.ActionEventHandler(this.xmlWizardControl_OnStartAction);
            this.xml_Restore.OnFinishAction += new TelbeNix.ActionEventHandler(this.xmlWizardControl_OnFinishAction);
            this.xml_Restore.OnStopActions += new TelbeNix.ActionEventHandler(this.xmlWizardControl_OnStopActions);
            // 
            // license
            // 
            this.license.Controls.Add(this.licenseControl);
            this.license.Controls.Add(this.panelLicense);
            this.license.Controls.Add(this.line_Licensing);
            this.license.Dock = System.Windows.Forms.DockStyle.Fill;
            this.license.Location = new System.Drawing.Point(0, 0);
            this.license.Name = "license";
            this.license.Size = new System.Drawing.Size(602, 474);
            this.license.TabIndex = 0;
            this.license.Text = "license";
            // 
            // licenseControl
            // 
            this.licenseControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.licenseControl.Location = new System.Drawing.Point(0, 23);
            this.licenseControl.MinimumSize = new System.Drawing.Size(560, 320);
            this.licenseControl.Name = "licenseControl";
            this.licenseControl.Size = new System.Drawing.Size(602, 420);
            this.licenseControl.TabIndex = 48;
            // 
            // panelLicense
            // 
            this.panelLicense.Controls.Add(this.ll_UpdateLicense);
            this.panelLicense.Controls.Add(this.ll_LicenseEmergency);
            this.panelLicense.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelLicense.Location = new System.Drawing.Point(0, 443);
            this.panelLicense.Name = "panelLicense";
            this.panelLicense.Size = new System.Drawing.Size(602, 31);
            this.panelLicense.TabIndex = 49;
            // 
            // logs
            // 
            this.logs.Controls.Add(this.line_Log);
            this.logs.Controls.Add(this.ll_ViewErrorLog);
            this.logs.Controls.Add(this.ll_ClearErrorLog);
            this.logs.Controls.Add(this.ll_ViewCommandLog);
            this.logs.Controls.Add(this.ll_ViewLocalLogFolder);
            this.logs.Controls.Add(this.ll_ClearCommandLog);
            this.logs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.logs.Location = new System.Drawing.Point(0, 0);
            this.logs.Name = "logs";
            this.logs.Size = new System.Drawing.Size(602, 474);
            this.logs.TabIndex = 0;
            this.logs.Text = "scrollableControl1";
            // 
            // obbenix_database
            // 
            this.obbenix_database.Controls.Add(this.toolStripDB);
            this.obbenix_database.Dock = System.Windows.Forms.DockStyle.Fill;
            this.obbenix_database.Location = new System.Drawing.Point(0, 0);
            this.obbenix_database.Name = "obbenix_database";
            this.obbenix_database.Size = new System.Drawing.Size(602, 474);
            this.obbenix_database.TabIndex = 0;
            this.obbenix_database.Text = "scrollableControl1";
            // 
            // toolStripDB
            // 
            this.toolStripDB.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbtn_Refresh,
            this.toolStripSeparator2,
            this.tsdb_Management,
            this.toolStripSeparator3,
            this.tsdb_Tools});
            this.toolStripDB.Location = new System.Drawing.Point(0, 0);
            this.toolStripDB.Name = "toolStripDB";
            this.toolStripDB.Size = new System.Drawing.Size(602, 25);
            this.toolStripDB.TabIndex = 1;
            this.toolStripDB.Text = "toolStripDB";
            // 
            // tsbtn_Refresh
            // 
            this.tsbtn_Refresh.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbtn_Refresh.Image = ((System.Drawing.Image)(resources.GetObject("tsbtn_Refresh.Image")));
            this.tsbtn_Refresh.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbtn_Refresh.Name = "tsbtn_Refresh";
            this.tsbtn_Refresh.Size = new System.Drawing.Size(50, 22);
            this.tsbtn_Refresh.Text = "Refresh";
            this.tsbtn_Refresh.TextID = -1;
            this.tsbtn_Refresh.Click += new System.EventHandler(this.tsbtn_Refresh_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // tsdb_Management
            // 
            this.tsdb_Management.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsdb_Management.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mi_ManageSQLServers,
            this.mi_RegisterNewDatabase});
            this.tsdb_Management.Image = ((System.Drawing.Image)(resources.GetObject("tsdb_Management.Image")));
            this.tsdb_Management.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsdb_Management.Name = "tsdb_Management";
            this.tsdb_Management.Size = new System.Drawing.Size(91, 22);
            this.tsdb_Management.Text = "Management";
            this.tsdb_Management.TextID = -1;
            // 
            // mi_ManageSQLServers
            // 
            this.mi_ManageSQLServers.Name = "mi_ManageSQLServers";
            this.mi_ManageSQLServers.Size = new System.Drawing.Size(194, 22);
            this.mi_ManageSQLServers.Text = "Manage SQL Servers";
            this.mi_ManageSQLServers.TextID = -1;
            this.mi_ManageSQLServers.Click += new System.EventHandler(this.mi_ManageSQLServers_Click);
            // 
            // mi_RegisterNewDatabase
            // 
            this.mi_RegisterNewDatabase.Name = "mi_RegisterNewDatabase";
            this.mi_RegisterNewDatabase.Size = new System.Drawing.Size(194, 22);
            this.mi_RegisterNewDatabase.Text = "Register New Database";
            this.mi_RegisterNewDatabase.TextID = -1;
            this.mi_RegisterNewDatabase.Click += new System.EventHandler(this.mi_RegisterNewDatabase_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
            // 
            // tsdb_Tools
            // 
            this.tsdb_Tools.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsdb_Tools.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mi_ClientMigration,
            this.toolStripSeparator4,
            this.mi_ExportSettings,
            this.mi_ImportSettings});
            this.tsdb_Tools.Image = ((System.Drawing.Image)(resources.GetObject("tsdb_Tools.Image")));
            this.tsdb_Tools.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsdb_Tools.Name = "tsdb_Tools";
            this.tsdb_Tools.Size = new System.Drawing.Size(48, 22);
            this.tsdb_Tools.Text = "Tools";
            this.tsdb_Tools.TextID = -1;
            // 
            // mi_ClientMigration
            // 
            this.mi_ClientMigration.Name = "mi_ClientMigration";
            this.mi_ClientMigration.Size = new System.Drawing.Size(160, 22);
            this.mi_ClientMigration.Text = "Client migration";
            this.mi_ClientMigration.TextID = -1;
            this.mi_ClientMigration.Click += new System.EventHandler(this.mi_ClientMigration_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(157, 6);
            // 
            // mi_ExportSettings
            // 
            this.mi_ExportSettings.Name = "mi_ExportSettings";
            this.mi_ExportSettings.Size = new System.Drawing.Size(160, 22);
            this.mi_ExportSettings.Text = "Export Settings";
            this.mi_ExportSettings.TextID = -1;
            this.mi_ExportSettings.Click += new System.EventHandler(this.mi_ExportSettings_Click);
            // 
            // mi_ImportSettings
            // 
            this.mi_ImportSettings.Name = "mi_ImportSettings";
            this.mi_ImportSettings.Size = new System.Drawing.Size(160, 22);
            this.mi_ImportSettings.Text = "Import Settings";
            this.mi_ImportSettings.TextID = -1;
            this.mi_ImportSettings.Click += new System.EventHandler(this.mi_ImportSettings_Click);
            // 
            // db_Backup
            // 
            this.db_Backup.Location = new System.Drawing.Point(0, 0);
            this.db_Backup.Name = "db_Backup";
            this.db_Backup.Size = new System.Drawing.Size(0, 0);
            this.db_Backup.TabIndex = 0;
            // 
            // db_Restore
            // 
            this.db_Restore.Location = new System.Drawing.Point(0, 0);
            this.db_Restore.Name = "db_Restore";
            this.db_Restore.Size = new System.Drawing.Size(0, 0);
            this.db_Restore.TabIndex = 0;
            // 
            // commands
            // 
            this.commands.Controls.Add(this.gridCommands);
            this.commands.Dock = System.Windows.Forms.DockStyle.Fill;
            this.commands.Location = new System.Drawing.Point(0, 0);
            this.commands.Name = "commands";
            this.commands.Size = new System.Drawing.Size(602, 474);
            this.commands.TabIndex = 0;
            this.commands.Text = "scrollableControl1";
            // 
            // gridCommands
            // 
            this.gridCommands.ActivateFirstCellOnEnter = true;
            this.gridCommands.AllowDelete = true;
            this.gridCommands.AllowDrop = true;
            this.gridCommands.AllowFiltering = true;
            this.gridCommands.AllowMultiSelect = true;
            this.gridCommands.BackColor = System.Drawing.Color.White;
            this.gridCommands.CanAddNewRow = true;
            this.gridCommands.CanSearch = false;
            this.gridCommands.ColumnBackColor = System.Drawing.Color.LightGray;
            this.gridCommands.ConfigActive = true;
            this.gridCommands.ConfirmDelete = true;
            this.gridCommands.CopyCellVisibleWhenCreateNewRow = false;
            this.gridCommands.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
            this.gridCommands.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridCommands.DoNotShowCaptionCreateNewRow = false;
            this.gridCommands.FirstVisibleRowNumber = 0;
            this.gridCommands.LineColor = System.Drawing.Color.LightGray;
            this.gridCommands.Location = new System.Drawing.Point(0, 0);
            this.gridCommands.Name = "gridCommands";
            this.gridCommands.ReadOnly = false;
            this.gridCommands.RowsCount = 0;
            this.gridCommands.RowsCountToSendRequest = 5;
            this.gridCommands.ShowExportExcel = true;
            this.gridCommands.Size = new System.Drawing.Size(602, 474);
            this.gridCommands.Sortable = true;
            this.gridCommands.TabIndex = 1;
            this.gridCommands.UnFocusedSelectedColor = System.Drawing.Color.Gray;
            this.gridCommands.VirtualSorting = false;
            // 
            // automation
            // 
            this.automation.Dock = System.Windows.Forms.DockStyle.Fill;
            this.automation.Location = new System.Drawing.Point(0, 0);
            this.automation.Name = "automation";
            this.automation.Size = new System.Drawing.Size(602, 474);
            this.automation.TabIndex = 0;
            this.automation.Text = "scrollableControl1";
            // 
            // menuStrip
            // 
            this.menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miFile,
            this.miOptions,
            this.miHelp});
            this.menuStrip.Location = new System.Drawing.Point(0, 0);
            this.menuStrip.Name = "menuStrip";
            this.menuStrip.Size = new System.Drawing.Size(848, 24);
            this.menuStrip.TabIndex = 33;
            this.menuStrip.Text = "menuStrip";
            this.menuStrip.TextID = -1;
            // 
            // miFile
            // 
            this.miFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miNewLogin,
            this.toolStripSeparator1,
            this.miExit});
            this.miFile.Name = "miFile";
            this.miFile.Size = new System.Drawing.Size(37, 20);
            this.miFile.Text = "File";
            this.miFile.TextID = -1;
            // 
            // miNewLogin
            // 
            this.miNewLogin.Name = "miNewLogin";
            this.miNewLogin.Size = new System.Drawing.Size(128, 22);
            this.miNewLogin.Text = "New login";
            this.miNewLogin.TextID = -1;
            this.miNewLogin.Click += new System.EventHandler(this.miDisconnect_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(125, 6);
            // 
            // miExit
            // 
            this.miExit.Name = "miExit";
            this.miExit.Size = new System.Drawing.Size(128, 22);
            this.miExit.Text = "Exit";
            this.miExit.TextID = -1;
            this.miExit.Click += new System.EventHandler(this.miExit_Click);
            // 
            // miOptions
            // 
            this.miOptions.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miAutoStart});
            this.miOptions.Name = "miOptions";
            this.miOptions.Size = new System.Drawing.Size(61, 20);
            this.miOptions.Text = "Options";
            this.miOptions.TextID = -1;
            // 
            // miAutoStart
            // 
            this.miAutoStart.CheckOnClick = true;
            this.miAutoStart.Name = "miAutoStart";
            this.miAutoStart.Size = new System.Drawing.Size(242, 22);
            this.miAutoStart.Text = "Start Agent on Windows startup";
            this.miAutoStart.TextID = -1;
            this.miAutoStart.Click += new System.EventHandler(this.miAutoStart_Click);
            // 
            // miHelp
            // 
            this.miHelp.Name = "miHelp";
            this.miHelp.Size = new System.Drawing.Size(44, 20);
            this.miHelp.Text = "Help";
            this.miHelp.TextID = -1;
            this.miHelp.Click += new System.EventHandler(this.miHelp_Click);
            // 
            // applyInfoProvider
            // 
            this.applyInfoProvider.ContainerControl = this;
            this.applyInfoProvider.Icon = ((System.Drawing.Icon)(resources.GetObject("applyInfoProvider.Icon")));
            // 
            // userListControl
            // 
            this.userListControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.userListControl.Location = new System.Drawing.Point(0, 0);
            this.userListControl.Name = "users";
            this.userListControl.Size = new System.Drawing.Size(602, 474);
            this.userListControl.TabIndex = 0;
            // 
            // userGroupControl
            // 
            this.userGroupControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.userGroupControl.Location = new System.Drawing.Point(0, 0);
            this.userGroupControl.Name = "userGroups";
            this.userGroupControl.Size = new System.Drawing.Size(602, 474);
            this.userGroupControl.TabIndex = 0;
            // 
            // clientListControl
            // 
            this.clientListControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.clientListControl.Location = new System.Drawing.Point(0, 0);
            this.clientListControl.Name = "clients";
            this.clientListControl.Size = new System.Drawing.Size(602, 474);
            this.clientListControl.TabIndex = 0;
            // 
            // licenseManagementControl
            // 
            this.licenseManagementControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.licenseManagementControl.Location = new System.Drawing.Point(0, 0);
            this.licenseManagementControl.Name = "licenses";
            this.licenseManagementControl.Size = new System.Drawing.Size(602, 474);
            this.licenseManagementControl.TabIndex = 0;
            // 
            // activeConnectionsControl
            // 
            this.activeConnectionsControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.activeConnectionsControl.Location = new System.Drawing.Point(0, 0);
            this.activeConnectionsControl.Name = "connections";
            this.activeConnectionsControl.Size = new System.Drawing.Size(602, 474);
            this.activeConnectionsControl.TabIndex = 0;
            // 
            // TzFormMain
            // 
            this.AcceptButton = this.btn_Save;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btn_Cancel;
            this.ClientSize = new System.Drawing.Size(848, 562);
            this.Controls.Add(this.treeViewPanel);
            this.Controls.Add(this.panelButtons);
            this.Controls.Add(this.statusStrip);
            this.Controls.Add(this.menuStrip);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip;
            this.MinimumSize = new System.Drawing.Size(864, 600);
            this.Name = "TzFormMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "AlmeDex";
            this.TopMost = true;
            this.panelSysPassword.ResumeLayout(false);
            this.panelSysPassword.PerformLayout();
            this.splitContainer.Panel1.ResumeLayout(false);
            this.splitContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).EndInit();
            this.splitContainer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGrid)).EndInit();
            this.panelButtons.ResumeLayout(false);
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.fenvavik.ResumeLayout(false);
            this.panelUpdates.ResumeLayout(false);
            this.panelArchive.ResumeLayout(false);
            this.panelStateManagement.ResumeLayout(false);
            this.panelStateManagement.PerformLayout();
            this.panelInformation.ResumeLayout(false);
            this.panelInformation.PerformLayout();
            this.network_settings.ResumeLayout(false);
            this.pnl_RestApi.ResumeLayout(false);
            this.pnl_RestApi.PerformLayout();
            this.panelSSLConnection.ResumeLayout(false);
            this.panelSSLConnection.PerformLayout();
            this.panelNetworkSettings.ResumeLayout(false);
            this.panelNetworkSettings.PerformLayout();
            this.system_login.ResumeLayout(false);
            this.panelSSLCertificate.ResumeLayout(false);
            this.panelSSLCertificate.PerformLayout();
            this.panelSystemLogin.ResumeLayout(false);
            this.panelSystemLogin.PerformLayout();
            this.xml_utilities.ResumeLayout(false);
            this.license.ResumeLayout(false);
            this.panelLicense.ResumeLayout(false);
            this.logs.ResumeLayout(false);
            this.obbenix_database.ResumeLayout(false);
            this.obbenix_database.PerformLayout();
            this.toolStripDB.ResumeLayout(false);
            this.toolStripDB.PerformLayout();
            this.userListControl.ResumeLayout(false);
            this.userGroupControl.ResumeLayout(false);
            this.clientListControl.ResumeLayout(false);
            this.licenseManagementControl.ResumeLayout(false);
            this.activeConnectionsControl.ResumeLayout(false);
            this.commands.ResumeLayout(false);
            this.menuStrip.ResumeLayout(false);
            this.menuStrip.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.applyInfoProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
