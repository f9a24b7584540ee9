namespace IxtaVik
{
	/// <summary>
	/// Command a query carries to the server. NONE is zero, the value of no command. The licence commands
	/// keep the numbers the licence management control sends as plain numbers. NONE and DoNothing
	/// carry a TzCommand attribute without access area: a session starts with them as its command.
	/// A command's TzCommand attribute gives the access area and method its handler needs and whether
	/// the handler works on (and changes) the session's database: a user without a client may run
	/// only commands whose area is not a client area (None: open to everyone, or an administration
	/// area). A command without one needs no right and a client.
	/// </summary>
	public enum TzCommand
	{
		[TzCommand]
		NONE = 0,
		ADMIN_SERVER_ARCHIVE_PATH_WRITE,
		ADMIN_SERVER_CLEAR_COMMAND_LOG,
		ADMIN_SERVER_CLEAR_ERROR_LOG,
		ADMIN_SERVER_VIEW_COMMAND_LOG,
		ADMIN_SERVER_VIEW_ERROR_LOG,
		ADMIN_SERVER_VIEW_LOG_FOLDER,
		ApplicationRequest,
		[TzCommand(TzAccessArea.DMS, TzAccessMethod.Insert, true, true)]
		AttachmentCreateWithFileSettingsByFilePath,
		[TzCommand(TzAccessArea.aaAutomationTasks, TzAccessMethod.Execute, false)]
		AutomationAbortTask,
		[TzCommand(TzAccessArea.None, TzAccessMethod.None, false)]
		AutomationAddTask,
		[TzCommand(TzAccessArea.None, TzAccessMethod.None, false)]
		AutomationDeleteTasks,
		[TzCommand(TzAccessArea.aaAutomationTasks, TzAccessMethod.Execute, false)]
		AutomationExecuteTask,
		[TzCommand(TzAccessArea.None, TzAccessMethod.None, false)]
		AutomationGetRelatedClients,
		[TzCommand(TzAccessArea.None, TzAccessMethod.None, false)]
		AutomationGetTasks,
		[TzCommand(TzAccessArea.None, TzAccessMethod.None, false)]
		AutomationUpdate,
		bllImportStart,
		[TzCommand(TzAccessArea.Admin, TzAccessMethod.Update, false, true)] ChangeSysLoginPass,
		[TzCommand(TzAccessArea.App, TzAccessMethod.Update, false, true)] CheckForDatabase,
		CheckInstanceName,
		ClientProgress,
		CMD_SYSTEM_MESSAGE,
		CMD_SYSTEM_SSL_DONE,
		CMD_SYSTEM_SSL_INIT,
		CmdQuery,
		CompletedCommand,
		ConfirmImport,
		[TzCommand(TzAccessArea.App, TzAccessMethod.Insert, false, true)] CreateDataBase,
		[TzCommand(TzAccessArea.Admin, TzAccessMethod.Delete, false, true)]
		CreateDialogGroupsDelete,
		[TzCommand(TzAccessArea.Admin, TzAccessMethod.Select, false)]
		CreateDialogGroupsGetSar,
		[TzCommand(TzAccessArea.Admin, TzAccessMethod.Update, false, true)]
		CreateDialogGroupsSave,
		[TzCommand(TzAccessArea.Admin, TzAccessMethod.Update, false, true)]
		CreateDialogGroupsSaveSar,
		[TzCommand(TzAccessArea.Admin, TzAccessMethod.Select, false)]
		CreateDialogUsersData,
		[TzCommand(TzAccessArea.Admin, TzAccessMethod.Delete, false, true)]
		CreateDialogUsersDeleteUser,
		[TzCommand(TzAccessArea.Admin, TzAccessMethod.Select, false)]
		CreateDialogUsersGetUserClient,
		[TzCommand(TzAccessArea.Admin, TzAccessMethod.Select, false, true)]
		CreateDialogUsersSaveUser,
		[TzCommand(TzAccessArea.Admin, TzAccessMethod.Update, false, true)]
		CreateDialogUsersSaveUserClient,
		CreateMobileRegister,
		CreateMobileUnregister,
		[TzCommand(TzAccessArea.AccountSetting, TzAccessMethod.Delete, true, true)]
		CurrencyDelete,
		[TzCommand(TzAccessArea.AccountSetting, TzAccessMethod.Select)]
		CurrencyGet,
		[TzCommand(TzAccessArea.AccountSetting, TzAccessMethod.Select)]
		CurrencyGetByClientID,
		[TzCommand(TzAccessArea.AccountSetting, TzAccessMethod.Update, true, true)]
		CurrencySave,
		[TzCommand(TzAccessArea.AccountSetting, TzAccessMethod.Update, true, true)]
		CurrencySetAccount,
		[TzCommand(TzAccessArea.AccountSetting, TzAccessMethod.Update, true, true)]
		CurrencySynchronizeRates,
		[TzCommand(TzAccessArea.App, TzAccessMethod.Read, false)]
		DBBackupBatch,
		[TzCommand(TzAccessArea.App, TzAccessMethod.Read, false)]
		DBClients,
		[TzCommand(TzAccessArea.App, TzAccessMethod.Update, false, true)]
		DBShrink,
		[TzCommand(TzAccessArea.App, TzAccessMethod.Read, false)]
		DBUsers,
		[TzCommand(TzAccessArea.App, TzAccessMethod.Read, false)] DbConnectionCheck,
		DefRecalcCommand,
		[TzCommand(TzAccessArea.Organization, TzAccessMethod.Delete, true, true)]
		DeleteCountry,
		[TzCommand]
		DoNothing,
		[TzCommand(TzAccessArea.Admin, TzAccessMethod.Execute, true, true)] ExecuteResultQuery,
		ExtLoginCommand,
		ExtLoginCommand2,
		FillTotalsCommand,
		[TzCommand(TzAccessArea.Accounts, TzAccessMethod.Select, false)]
		GetAccounts,
		[TzCommand(TzAccessArea.BankAccount, TzAccessMethod.Select)]
		GetBanks,
		[TzCommand(TzAccessArea.CostCenter, TzAccessMethod.Select)]
		GetCCAmounts,
		[TzCommand(TzAccessArea.COatree, TzAccessMethod.Select, false)]
		GetCOATree,
		[TzCommand(TzAccessArea.Organization, TzAccessMethod.Select)]
		GetCountries,
		[TzCommand(TzAccessArea.ReportLineSetting, TzAccessMethod.Select)]
		GetFRTreeViewData,
		[TzCommand(TzAccessArea.None, TzAccessMethod.None, false)]
		GetGlobalClients,
		GetInstances,
		[TzCommand(TzAccessArea.None, TzAccessMethod.None)]
		GetLocalizationLanguages,
		[TzCommand(TzAccessArea.App, TzAccessMethod.Read, false)] GetLocalSqlInstanceDatabases,
		[TzCommand(TzAccessArea.App, TzAccessMethod.Read, false)] GetLocalSqlInstances,
		GetReadVerifyPassKeyCommand,
		GetServerState,
		GetSettings,
		GetSystemDBInfo,
		GetTemplates,
		GetTopServerCmds,
		GetUsersInfo,
		GetVerifyResultCommand,
		[TzCommand(TzAccessArea.aaAutomationTasks, TzAccessMethod.Select, false)]
		IC_GET_AUTOMATION_LOGS,
		ImporterInit,
		ImporterProcess,
		ImporterStart,
		ImporterStop,
		ImportInsert,
		Insert,
		InsertDBVersion,
		LicenseDecriptedSet,
		LicenseEncryptedSet,
		LicenseSet,
		[TzCommand(TzAccessArea.Invoice, TzAccessMethod.Select)]
		LoadInvoices,
		[TzCommand(TzAccessArea.Organization, TzAccessMethod.Select)]
		LoadParties,
		LoadRepFormsCommand,
		[TzCommand(TzAccessArea.Accounting, TzAccessMethod.Select)]
		LoadTransactions,
		Login,
		LoginCommand,
		LoginMessage,
		LoginStatus,
		Logon,
		[TzCommand(TzAccessArea.None, TzAccessMethod.None, false)]
		LogoutCommand,
		NETLogin,
		// The server asks the client for a client's pass key; the session waits for it as under NETLogin.
		VerifyClientPass = NETLogin,
		NewInstance,
		PDBChange,
		PFileDownload,
		PLicenseInfo,
		ProcessLockInfo,
		ProcessMessages,
		PrRecalcCommand,
		PUserChangePassword,
		PUserGUIDGet,
		PUserLogin,
		PUserLogout,
		PUserSet,
		PUUDBIDGet,
		[TzCommand(TzAccessArea.DMS, TzAccessMethod.Select)]
		qmClientSettigns,
		[TzCommand(TzAccessArea.Print, TzAccessMethod.Select)]
		qmRepLanguageForClient,
		[TzCommand(TzAccessArea.Print, TzAccessMethod.Select)]
		qmReportCollectionsForLanguageAndClient,
		RedirectCommand,
		ReEnterCommand,
		RemoveInstance,
		[TzCommand(TzAccessArea.Print, TzAccessMethod.Select)]
		ReportCollectionGetFilter,
		[TzCommand(TzAccessArea.Print, TzAccessMethod.Select)]
		ReportCreate,
		[TzCommand(TzAccessArea.Admin, TzAccessMethod.Update, false, true)]
		Rights,
		Sar,
		[TzCommand(TzAccessArea.Organization, TzAccessMethod.Update, true, true)]
		SaveCountries,
		Script_ExecInObbenixService,
		ServerStart,
		ServerStateChanged,
		ServerStop,
		SetClientDatabase,
		[TzCommand(TzAccessArea.None, TzAccessMethod.None)]
		SetGlobalClient,
		[TzCommand(TzAccessArea.FiscalYear, TzAccessMethod.Select)]
		SetGlobalFiscalYear,
		[TzCommand(TzAccessArea.FiscalYear, TzAccessMethod.Select)]
		SetGlobalVatPeriod,
		SetState,
		Sleep,
		ssl_finalCommand,
		ssl_initCommand,
		StartBackup,
		StartInstance,
		StopInstance,
		SYSSendAlive,
		SetEmergencyCode,
		SystemMessage,
		TaskCommand,
		UpdateGlobalClients,
		UpdateInstance,
		[TzCommand(TzAccessArea.AccountSetting, TzAccessMethod.Select)]
		VatGet,
		// The client update's version list and setup file (OnUpdate), for any login.
		[TzCommand(TzAccessArea.None, TzAccessMethod.None, false)] GetVersionList, [TzCommand(TzAccessArea.None, TzAccessMethod.None, false)] GetSetupFile,
		// The commands of the server's handlers: command X is handled by TzNetClient.bllX.
		[TzCommand(TzAccessArea.None, TzAccessMethod.None, false, true)]
		ChangeProfile,
		[TzCommand(TzAccessArea.Admin, TzAccessMethod.Update, false, true)]
		ChangeUserAccountPassword,
		CheckClientsArchive,
		[TzCommand(TzAccessArea.Admin, TzAccessMethod.Delete, false)]
		ClearServerErrorLog,
		[TzCommand(TzAccessArea.Admin, TzAccessMethod.Delete, false)]
		ClearServerLog,
		[TzCommand(TzAccessArea.None, TzAccessMethod.None, false)]
		ClientWizard,
		[TzCommand(TzAccessArea.None, TzAccessMethod.None, false, true)]
		CloneClient,
		[TzCommand(TzAccessArea.COatree, TzAccessMethod.Update, true, true)]
		CoaMigration,
		[TzCommand(TzAccessArea.App, TzAccessMethod.Read, false)]
		DBBackup,
		[TzCommand(TzAccessArea.App, TzAccessMethod.Read, false)]
		DBBackupPrepare,
		[TzCommand(TzAccessArea.App, TzAccessMethod.Insert, false, true)]
		DBCreate,
		[TzCommand(TzAccessArea.App, TzAccessMethod.Delete, false, true)]
		DBDelete,
		[TzCommand(TzAccessArea.Backup, TzAccessMethod.Restore, false, true)]
		DBRestore,
		[TzCommand(TzAccessArea.AccountSetting, TzAccessMethod.Delete, true, true)]
		DeleteAccArea,
		[TzCommand(TzAccessArea.BankAccount, TzAccessMethod.Delete, true, true)]
		DeleteBank,
		[TzCommand(TzAccessArea.BankAccount, TzAccessMethod.Delete, true, true)]
		DeleteBankAccount,
		[TzCommand(TzAccessArea.CostCenter, TzAccessMethod.Delete, true, true)]
		DeleteCCTreeItem,
		[TzCommand(TzAccessArea.COatree, TzAccessMethod.Delete, true, true)]
		DeleteCOATreeView,
		[TzCommand(TzAccessArea.MASTER_CLIENTDELETE, TzAccessMethod.None, false, true)]
		DeleteClient,
		[TzCommand(TzAccessArea.COatree, TzAccessMethod.Delete, true, true)]
		DeleteCoa,
		[TzCommand(TzAccessArea.COatree, TzAccessMethod.Delete, true, true)]
		DeleteCoaView,
		[TzCommand(TzAccessArea.ReportLineSetting, TzAccessMethod.Delete, true, true)]
		DeleteFRTree,
		[TzCommand(TzAccessArea.ReportLineSetting, TzAccessMethod.Delete, true, true)]
		DeleteFRTreeViewItem,
		[TzCommand(TzAccessArea.FiscalYear, TzAccessMethod.Delete, true, true)]
		DeleteFY,
		[TzCommand(TzAccessArea.None, TzAccessMethod.None, true, true)]
		DeleteLocTreeItem,
		[TzCommand(TzAccessArea.CostCenter, TzAccessMethod.Delete, true, true)]
		DeleteProject,
		[TzCommand(TzAccessArea.Admin, TzAccessMethod.Delete, false, true)]
		DeleteUserAccount,
		[TzCommand(TzAccessArea.Admin, TzAccessMethod.Delete, false, true)]
		DeleteUserGroup,
		[TzCommand(TzAccessArea.Admin, TzAccessMethod.Execute, true, true)]
		ExecuteSqlQuery,
		[TzCommand(TzAccessArea.Export, TzAccessMethod.Execute)]
		ExportClient,
		[TzCommand(TzAccessArea.None, TzAccessMethod.None)]
		FindLocalization,
		[TzCommand(TzAccessArea.None, TzAccessMethod.None)]
		GeneratePasskey,
		[TzCommand(TzAccessArea.AccountSetting, TzAccessMethod.Select)]
		GetAccArea,
		[TzCommand(TzAccessArea.Accounts, TzAccessMethod.Select)]
		GetAccountInfo,
		GetAssignedUsers,
		[TzCommand(TzAccessArea.BankAccount, TzAccessMethod.Select)]
		GetBankAccounts,
		[TzCommand(TzAccessArea.BankAccount, TzAccessMethod.Select)]
		GetBanksByClientID,
		[TzCommand(TzAccessArea.CostCenter, TzAccessMethod.Select)]
		GetCCPostings,
		[TzCommand(TzAccessArea.CostCenter, TzAccessMethod.Select)]
		GetCCTreeItem,
		[TzCommand(TzAccessArea.CostCenter, TzAccessMethod.Select)]
		GetCCTreeItems,
		[TzCommand(TzAccessArea.COatree, TzAccessMethod.Select)]
		GetCOACounter,
		[TzCommand(TzAccessArea.COatree, TzAccessMethod.Select)]
		GetCOATreeItem,
		[TzCommand(TzAccessArea.COatree, TzAccessMethod.Select)]
		GetCOATreeView,
		[TzCommand(TzAccessArea.None, TzAccessMethod.None, false)]
		GetClient,
		[TzCommand(TzAccessArea.None, TzAccessMethod.None, false)]
		GetClientList,
		[TzCommand(TzAccessArea.COatree, TzAccessMethod.Select)]
		GetCoa,
		[TzCommand(TzAccessArea.Export, TzAccessMethod.Select)]
		GetExportFilters,
		[TzCommand(TzAccessArea.ReportLineSetting, TzAccessMethod.Select)]
		GetFRFormula,
		[TzCommand(TzAccessArea.ReportLineSetting, TzAccessMethod.Select)]
		GetFRTree,
		[TzCommand(TzAccessArea.ReportLineSetting, TzAccessMethod.Select)]
		GetFRTreeView,
		[TzCommand(TzAccessArea.ReportLineSetting, TzAccessMethod.Select)]
		GetFRTreeViewNodata,
		[TzCommand(TzAccessArea.ReportLineSetting, TzAccessMethod.Select)]
		GetFRTrees,
		[TzCommand(TzAccessArea.None, TzAccessMethod.None)]
		GetLocTreeItem,
		[TzCommand(TzAccessArea.None, TzAccessMethod.None)]
		GetLocalizationStrings,
		[TzCommand(TzAccessArea.None, TzAccessMethod.None)]
		GetLocalizationTreeView,
		[TzCommand(TzAccessArea.Admin, TzAccessMethod.Select, false)]
		GetObbenixUsers,
		[TzCommand(TzAccessArea.None, TzAccessMethod.None, false)]
		GetProfile,
		[TzCommand(TzAccessArea.CostCenter, TzAccessMethod.Select)]
		GetProjectList,
		[TzCommand(TzAccessArea.Admin, TzAccessMethod.Select, false)]
		GetSaR,
		GetSqlMemory,
		[TzCommand(TzAccessArea.Templates, TzAccessMethod.Select)]
		GetTemplateSettings,
		GetUserCertificate,
		[TzCommand(TzAccessArea.None, TzAccessMethod.None)]
		GetUserCustomSettings,
		[TzCommand(TzAccessArea.Import, TzAccessMethod.Execute, false, true)]
		ImportClient,
		[TzCommand(TzAccessArea.Import, TzAccessMethod.Select, false)]
		ImportPrepare,
		[TzCommand(TzAccessArea.Admin, TzAccessMethod.Execute, false)]
		KickUsers,
		[TzCommand(TzAccessArea.CostCenter, TzAccessMethod.Update, true, true)]
		MoveCCTreeItem,
		[TzCommand(TzAccessArea.COatree, TzAccessMethod.Update, true, true)]
		MoveCOATreeView,
		[TzCommand(TzAccessArea.AccountChartCreateAccounts, TzAccessMethod.New, true, true)]
		NewAccount,
		[TzCommand(TzAccessArea.CostCenter, TzAccessMethod.Insert, true, true)]
		NewCCTreeItem,
		[TzCommand(TzAccessArea.COatree, TzAccessMethod.Insert, true, true)]
		NewCOATreeItem,
		[TzCommand(TzAccessArea.None, TzAccessMethod.None, false, true)]
		NewClient,
		[TzCommand(TzAccessArea.None, TzAccessMethod.None, true, true)]
		NewLocTreeItem,
		[TzCommand(TzAccessArea.BankAccount, TzAccessMethod.Select)]
		ProcessIBAN,
		[TzCommand(TzAccessArea.None, TzAccessMethod.None, false)]
		Reconnect,
		[TzCommand(TzAccessArea.AccountSetting, TzAccessMethod.Update, true, true)]
		SaveAccArea,
		[TzCommand(TzAccessArea.BankAccount, TzAccessMethod.Update, true, true)]
		SaveBank,
		[TzCommand(TzAccessArea.BankAccount, TzAccessMethod.Update, true, true)]
		SaveBankAccount,
		[TzCommand(TzAccessArea.CostCenter, TzAccessMethod.None, true, true)]
		SaveCCTreeItem,
		[TzCommand(TzAccessArea.COatree, TzAccessMethod.Update, true, true)]
		SaveCOATreeItem,
		[TzCommand(TzAccessArea.COatree, TzAccessMethod.None, true, true)]
		SaveCoa,
		[TzCommand(TzAccessArea.COatree, TzAccessMethod.None, true, true)]
		SaveCoaView,
		[TzCommand(TzAccessArea.ReportLineSetting, TzAccessMethod.Update, true, true)]
		SaveFRTree,
		[TzCommand(TzAccessArea.ReportLineSetting, TzAccessMethod.Update, true, true)]
		SaveFRTreeViewItem,
		[TzCommand(TzAccessArea.FiscalYear, TzAccessMethod.Update, true, true)]
		SaveFY,
		[TzCommand(TzAccessArea.None, TzAccessMethod.None, true, true)]
		SaveLocTreeItem,
		[TzCommand(TzAccessArea.CostCenter, TzAccessMethod.None, true, true)]
		SaveProject,
		[TzCommand(TzAccessArea.Admin, TzAccessMethod.Select, false, true)]
		SaveUserAccount,
		[TzCommand(TzAccessArea.None, TzAccessMethod.None, true, true)]
		SaveUserConfig,
		[TzCommand(TzAccessArea.None, TzAccessMethod.None, true, true)]
		SaveUserCustomSettings,
		[TzCommand(TzAccessArea.Admin, TzAccessMethod.Update, false, true)]
		SaveUserGroup,
		[TzCommand(TzAccessArea.Admin, TzAccessMethod.Execute, false)]
		SendMessageToUsers,
		SetArchivePath,
		[TzCommand(TzAccessArea.COatree, TzAccessMethod.Update, true, true)]
		SetCOACounter,
		[TzCommand(TzAccessArea.None, TzAccessMethod.None, false, true)]
		SetClientPass,
		[TzCommand(TzAccessArea.AccountSetting, TzAccessMethod.Update, true, true)]
		SetDefault,
		SetInstanceSettings,
		SetPassword,
		[TzCommand(TzAccessArea.Admin, TzAccessMethod.Update, false, true)]
		SetSaR,
		[TzCommand(TzAccessArea.Admin, TzAccessMethod.Update, false)]
		SetServerMode,
		[TzCommand(TzAccessArea.Admin, TzAccessMethod.Update, false, true)]
		SetServerSettings,
		SetSqlMemory,
		SetUserCertificate,
		[TzCommand(TzAccessArea.COatree, TzAccessMethod.Select, true, true)]
		StateCOATreeView,
		[TzCommand(TzAccessArea.BankAccount, TzAccessMethod.Update, true, true)]
		SynchronizeBankFile,
		[TzCommand(TzAccessArea.None, TzAccessMethod.None, true, true)]
		UpdateLocalizationString,
		[TzCommand(TzAccessArea.None, TzAccessMethod.None, true, true)]
		VerifyClient,
		[TzCommand(TzAccessArea.Admin, TzAccessMethod.Select, false)]
		ViewServerErrorLog,
		[TzCommand(TzAccessArea.Admin, TzAccessMethod.Select, false)]
		ViewServerLog,
		[TzCommand(TzAccessArea.None, TzAccessMethod.None, true, true)]
		WizardLocalizationTreeItem,
		XMLBackup,
		XMLBackupWizard,
		XMLRestore,
		XMLRestoreWizard,
		// The commands of the static handlers of JalraRex's On* classes and master data lists (the REST client sends them).
		[TzCommand(TzAccessArea.Organization, TzAccessMethod.Delete, true, true)] DeleteCreditor, [TzCommand(TzAccessArea.Organization, TzAccessMethod.Delete, true, true)] DeleteDebtor, [TzCommand(TzAccessArea.Invoice, TzAccessMethod.Delete, true, true)] DeleteInvoice, [TzCommand(TzAccessArea.Organization, TzAccessMethod.Delete, true, true)] DeleteParty, [TzCommand(TzAccessArea.Accounting, TzAccessMethod.Delete, true, true)] DeleteTransaction, [TzCommand(TzAccessArea.Invoice, TzAccessMethod.Select)] FindFreeInvoice, [TzCommand(TzAccessArea.Organization, TzAccessMethod.Select)] FindFreeParty, [TzCommand(TzAccessArea.Invoice, TzAccessMethod.Select)] FindInvoice, [TzCommand(TzAccessArea.Organization, TzAccessMethod.Select)] FindParty, [TzCommand(TzAccessArea.Accounting, TzAccessMethod.Select)] FindTransaction, [TzCommand(TzAccessArea.Invoice, TzAccessMethod.Select)] GetInvoice, [TzCommand(TzAccessArea.Organization, TzAccessMethod.Select)] GetParty, [TzCommand(TzAccessArea.Accounting, TzAccessMethod.Select)] GetTransaction, [TzCommand(TzAccessArea.ZAHLUNGEN, TzAccessMethod.Select)] LoadPayments, [TzCommand(TzAccessArea.Organization, TzAccessMethod.Update, true, true)] SaveCreditor, [TzCommand(TzAccessArea.Organization, TzAccessMethod.Update, true, true)] SaveDebtor, [TzCommand(TzAccessArea.Invoice, TzAccessMethod.Update, true, true)] SaveInvoice, [TzCommand(TzAccessArea.Organization, TzAccessMethod.Update, true, true)] SaveParty, [TzCommand(TzAccessArea.Accounting, TzAccessMethod.Update, true, true)] SaveTransaction, [TzCommand(TzAccessArea.Variances, TzAccessMethod.Select)] BudgetGetList, [TzCommand(TzAccessArea.Accounting, TzAccessMethod.Select)] DepreciationGet, [TzCommand(TzAccessArea.Accounting, TzAccessMethod.Select)] GetDataView, [TzCommand(TzAccessArea.Accounting, TzAccessMethod.Select)] InterestGet, [TzCommand(TzAccessArea.Range, TzAccessMethod.Select)] NumRangeGet, [TzCommand(TzAccessArea.Organization, TzAccessMethod.Select)] PartnerGet, [TzCommand(TzAccessArea.Invoice, TzAccessMethod.Select)] PayTermGet, [TzCommand(TzAccessArea.Invoice, TzAccessMethod.Select)] PayTypeGet,
		// The master data classes (OnMD*, OnBudget: command ClassMethod), the payment methods, the reversal of a transaction,
		// payment orders (OnPayment, OnPaymentOrders), documents (OnTransactionFileManager) and reports (TzReportsManager).
		[TzCommand(TzAccessArea.FiscalYear, TzAccessMethod.Insert, true, true)] VatPeriodWizard, [TzCommand(TzAccessArea.FiscalYear, TzAccessMethod.Update, true, true)] VatPeriodSave, [TzCommand(TzAccessArea.FiscalYear, TzAccessMethod.Delete, true, true)] VatPeriodDelete, [TzCommand(TzAccessArea.FiscalYear, TzAccessMethod.Delete, true, true)] VatPeriodDeleteByDate, [TzCommand(TzAccessArea.FiscalYear, TzAccessMethod.Update, true, true)] VatPeriodLinkVATReport, [TzCommand(TzAccessArea.AccountSetting, TzAccessMethod.Select)] VatGetByClientID, [TzCommand(TzAccessArea.AccountSetting, TzAccessMethod.Update, true, true)] VatSave, [TzCommand(TzAccessArea.AccountSetting, TzAccessMethod.Delete, true, true)] VatDelete, [TzCommand(TzAccessArea.AccountSetting, TzAccessMethod.Select)] VatVATVerify,
		[TzCommand(TzAccessArea.Invoice, TzAccessMethod.Update, true, true)] PayTermSave, [TzCommand(TzAccessArea.Invoice, TzAccessMethod.Delete, true, true)] PayTermDelete, [TzCommand(TzAccessArea.Invoice, TzAccessMethod.Select)] PayTermGetByClientID, [TzCommand(TzAccessArea.Invoice, TzAccessMethod.Select)] PayTermDetGet, [TzCommand(TzAccessArea.Invoice, TzAccessMethod.Update, true, true)] PayTermDetSave, [TzCommand(TzAccessArea.Invoice, TzAccessMethod.Delete, true, true)] PayTermDetDelete, [TzCommand(TzAccessArea.Invoice, TzAccessMethod.Select)] ReminderFeeGet, [TzCommand(TzAccessArea.Invoice, TzAccessMethod.Update, true, true)] ReminderFeeSave, [TzCommand(TzAccessArea.Invoice, TzAccessMethod.Delete, true, true)] ReminderFeeDelete,
		[TzCommand(TzAccessArea.Range, TzAccessMethod.Update, true, true)] NumRangeSave, [TzCommand(TzAccessArea.Range, TzAccessMethod.Delete, true, true)] NumRangeDelete, [TzCommand(TzAccessArea.Range, TzAccessMethod.Select)] NumRangeGetByDate, [TzCommand(TzAccessArea.AccountSetting, TzAccessMethod.Select)] CurrencyRateGet, [TzCommand(TzAccessArea.AccountSetting, TzAccessMethod.Update, true, true)] CurrencyRateSave, [TzCommand(TzAccessArea.AccountSetting, TzAccessMethod.Delete, true, true)] CurrencyRateDelete,
		[TzCommand(TzAccessArea.Organization, TzAccessMethod.Select)] LanguageGet, [TzCommand(TzAccessArea.Organization, TzAccessMethod.Update, true, true)] LanguageSave, [TzCommand(TzAccessArea.Organization, TzAccessMethod.Delete, true, true)] LanguageDelete, [TzCommand(TzAccessArea.Organization, TzAccessMethod.Update, true, true)] PartnerSave, [TzCommand(TzAccessArea.Organization, TzAccessMethod.Delete, true, true)] PartnerDelete, [TzCommand(TzAccessArea.Organization, TzAccessMethod.Select)] GetPayMethods, [TzCommand(TzAccessArea.Organization, TzAccessMethod.Update, true, true)] SavePayMethods,
		[TzCommand(TzAccessArea.Accounting, TzAccessMethod.Update, true, true)] InterestSave, [TzCommand(TzAccessArea.Accounting, TzAccessMethod.Delete, true, true)] InterestDelete, [TzCommand(TzAccessArea.Accounting, TzAccessMethod.Select)] InterestRateGet, [TzCommand(TzAccessArea.Accounting, TzAccessMethod.Update, true, true)] InterestRateSave, [TzCommand(TzAccessArea.Accounting, TzAccessMethod.Delete, true, true)] InterestRateDelete, [TzCommand(TzAccessArea.Accounting, TzAccessMethod.Update, true, true)] DepreciationSave, [TzCommand(TzAccessArea.Accounting, TzAccessMethod.Delete, true, true)] DepreciationDelete, [TzCommand(TzAccessArea.Accounting, TzAccessMethod.Update, true, true)] ReverseTransaction,
		[TzCommand(TzAccessArea.Variances, TzAccessMethod.Select)] BudgetGet, [TzCommand(TzAccessArea.Variances, TzAccessMethod.Select)] BudgetGetBudgetAccount, [TzCommand(TzAccessArea.Variances, TzAccessMethod.Select)] BudgetGetAccountBudgets, [TzCommand(TzAccessArea.Variances, TzAccessMethod.Select)] BudgetGetBudgetProperties, [TzCommand(TzAccessArea.Variances, TzAccessMethod.Update, true, true)] BudgetSaveBudget, [TzCommand(TzAccessArea.Variances, TzAccessMethod.Update, true, true)] BudgetSaveAmount, [TzCommand(TzAccessArea.Variances, TzAccessMethod.Update, true, true)] BudgetImportBudget, [TzCommand(TzAccessArea.Variances, TzAccessMethod.Delete, true, true)] BudgetDeleteBudget, [TzCommand(TzAccessArea.Variances, TzAccessMethod.Delete, true, true)] BudgetDeleteAccount, [TzCommand(TzAccessArea.Variances, TzAccessMethod.Delete, true, true)] BudgetDeleteCostCenter,
		[TzCommand(TzAccessArea.ZAHLUNGSAUFTRAEGE, TzAccessMethod.Select)] GetPaymentOrderList, [TzCommand(TzAccessArea.ZAHLUNGSAUFTRAEGE, TzAccessMethod.Select)] GetPaymentOrder, [TzCommand(TzAccessArea.ZAHLUNGSAUFTRAEGE, TzAccessMethod.Select)] GetPaymentOrderPayments, [TzCommand(TzAccessArea.ZAHLUNGSAUFTRAEGE, TzAccessMethod.Update, true, true)] SavePaymentOrder, [TzCommand(TzAccessArea.ZAHLUNGSAUFTRAEGE, TzAccessMethod.Update, true, true)] GeneratePaymentOrder, [TzCommand(TzAccessArea.ZAHLUNGSAUFTRAEGE, TzAccessMethod.Update, true, true)] CreatePaymentOrder, [TzCommand(TzAccessArea.ZAHLUNGSAUFTRAEGE, TzAccessMethod.Update, true, true)] SyncPaymentOrder, [TzCommand(TzAccessArea.ZAHLUNGSAUFTRAEGE, TzAccessMethod.Update, true, true)] SetOrderState, [TzCommand(TzAccessArea.ZAHLUNGSAUFTRAEGE, TzAccessMethod.Select)] GetSyncOrders, [TzCommand(TzAccessArea.ZAHLUNGSAUFTRAEGE, TzAccessMethod.Delete, true, true)] DeletePaymentOrder, [TzCommand(TzAccessArea.ZAHLUNGSAUFTRAEGE, TzAccessMethod.Select)] ParseBankPayment,
		[TzCommand(TzAccessArea.DMS, TzAccessMethod.Select)] GetTransactionDocument, [TzCommand(TzAccessArea.DMS, TzAccessMethod.Update, true, true)] LinkTransactionDocument, [TzCommand(TzAccessArea.DMS, TzAccessMethod.Delete, true, true)] DeleteTransactionDocument, [TzCommand(TzAccessArea.DMS, TzAccessMethod.Select)] GetDocument, [TzCommand(TzAccessArea.DMS, TzAccessMethod.Select)] GetInvoiceDocuments, [TzCommand(TzAccessArea.DMS, TzAccessMethod.Select)] GetTransactionDocuments, [TzCommand(TzAccessArea.DMS, TzAccessMethod.Select)] ConnectToDMS, [TzCommand(TzAccessArea.DMS, TzAccessMethod.Select)] ExportDocuments, [TzCommand(TzAccessArea.DMS, TzAccessMethod.Update, true, true)] ImportDocuments, [TzCommand(TzAccessArea.DMS, TzAccessMethod.Update, true, true)] MigrateDocuments, [TzCommand(TzAccessArea.DMS, TzAccessMethod.Update, true, true)] SyncDocuments, [TzCommand(TzAccessArea.DMS, TzAccessMethod.Update, true, true)] UploadFile, [TzCommand(TzAccessArea.Print, TzAccessMethod.Select)] GetReportFilter, [TzCommand(TzAccessArea.Accounting, TzAccessMethod.Select)] GetAccountStatement,
		// The rows of the debtors' or creditors' invoice data view (OnInvoice.bllGetInvoices).
		[TzCommand(TzAccessArea.Invoice, TzAccessMethod.Select)] GetInvoices,
		// The rows of the posting data view (OnAT.bllGetTransactions).
		[TzCommand(TzAccessArea.Accounting, TzAccessMethod.Select)] GetTransactions,
		// A payment run's payment of invoices (OnPayment.SavePayment), the payments a payment order is made of.
		[TzCommand(TzAccessArea.ZAHLUNGEN, TzAccessMethod.Update, true, true)] SavePayment,
		// A client's named settings (OnClientSettings) and a formula's value (OnFormula): the REST server's settings and formula routes.
		[TzCommand(TzAccessArea.Organization, TzAccessMethod.Select)] ClientSettingsGet, [TzCommand(TzAccessArea.Organization, TzAccessMethod.Update, true, true)] ClientSettingsSave,
		[TzCommand(TzAccessArea.ReportLineSetting, TzAccessMethod.Select)] FormulaCalc,
		// Handlers with no command of their own elsewhere, one block per family, under the names the dispatcher gives them.
		// Standing orders (OnStandingOrder).
		[TzCommand(TzAccessArea.ZAHLUNGEN, TzAccessMethod.Select)] StandingOrderGetList, [TzCommand(TzAccessArea.ZAHLUNGEN, TzAccessMethod.Select)] StandingOrderGet, [TzCommand(TzAccessArea.ZAHLUNGEN, TzAccessMethod.Update, true, true)] StandingOrderSave, [TzCommand(TzAccessArea.ZAHLUNGEN, TzAccessMethod.Delete, true, true)] StandingOrderDelete,
		// Transactions, VAT and valuation corrections, templates (OnAT).
		[TzCommand(TzAccessArea.Accounting, TzAccessMethod.Select)] CloneTransaction, [TzCommand(TzAccessArea.Accounting, TzAccessMethod.Select)] PrepareCommitDeleteTransaction, [TzCommand(TzAccessArea.Accounting, TzAccessMethod.Delete, true, true)] CommitDeleteTransaction, [TzCommand(TzAccessArea.Accounting, TzAccessMethod.Select)] GetReversedTransaction, [TzCommand(TzAccessArea.Accounting, TzAccessMethod.Update, true, true)] SaveTransactions, [TzCommand(TzAccessArea.Accounting, TzAccessMethod.Select)] GetTransactionsForExport, [TzCommand(TzAccessArea.Accounting, TzAccessMethod.Select)] GetTransactionsForMassChange, [TzCommand(TzAccessArea.Accounting, TzAccessMethod.Update, true, true)] SaveMassChangedTransactions, [TzCommand(TzAccessArea.Accounting, TzAccessMethod.Select)] GetMoneyInfo, [TzCommand(TzAccessArea.Accounting, TzAccessMethod.Update, true, true)] SingleAccrual, [TzCommand(TzAccessArea.Accounting, TzAccessMethod.Update, true, true)] CreateTransactionByReport, [TzCommand(TzAccessArea.Accounting, TzAccessMethod.Select)] SelectSimilarText,
		[TzCommand(TzAccessArea.Accounting, TzAccessMethod.Select)] GetWrongVatPostings, [TzCommand(TzAccessArea.Accounting, TzAccessMethod.Update, true, true)] UpdateWrongVatPostings, [TzCommand(TzAccessArea.Accounting, TzAccessMethod.Update, true, true)] UpdateVatPostingsPercent, [TzCommand(TzAccessArea.Accounting, TzAccessMethod.Select)] GetWrongValuationPostings, [TzCommand(TzAccessArea.Accounting, TzAccessMethod.Update, true, true)] UpdateWrongValuationPostings, [TzCommand(TzAccessArea.Accounting, TzAccessMethod.Update, true, true)] GetValuationAccount, [TzCommand(TzAccessArea.Accounting, TzAccessMethod.Select)] GetValuationData,
		[TzCommand(TzAccessArea.Templates, TzAccessMethod.Select)] OnGetTemplate, [TzCommand(TzAccessArea.Templates, TzAccessMethod.Select)] OnGetTemplateList, [TzCommand(TzAccessArea.Templates, TzAccessMethod.Update, true, true)] OnSaveTemplate, [TzCommand(TzAccessArea.Templates, TzAccessMethod.Delete, true, true)] OnDeleteTemplate,
		// Accounts and the chart, the chart's grid columns, bank links (OnAT).
		[TzCommand(TzAccessArea.Accounts, TzAccessMethod.Select)] GetAccountBalanceCF, [TzCommand(TzAccessArea.Accounts, TzAccessMethod.Select)] GetAccountCustomBalance, [TzCommand(TzAccessArea.Accounts, TzAccessMethod.Select)] GetAccountExtension, [TzCommand(TzAccessArea.Accounts, TzAccessMethod.Select)] GetAccountPostings, [TzCommand(TzAccessArea.Accounts, TzAccessMethod.Update, true, true)] RecalculateCOABalances, [TzCommand(TzAccessArea.Accounts, TzAccessMethod.Select)] GetDynamicReports,
		[TzCommand(TzAccessArea.COatree, TzAccessMethod.Select)] GetCOAGridColumn, [TzCommand(TzAccessArea.COatree, TzAccessMethod.Update, true, true)] AddCOAGridColumn, [TzCommand(TzAccessArea.COatree, TzAccessMethod.Delete, true, true)] DeleteCOAGridColumn, [TzCommand(TzAccessArea.COatree, TzAccessMethod.Update, true, true)] CreateDefaultCOAGridColumn, [TzCommand(TzAccessArea.COatree, TzAccessMethod.Update, true, true)] CopyCOAGridColumnFromReport, [TzCommand(TzAccessArea.COatree, TzAccessMethod.Update, true, true)] SetCOAGridColumnOrder, [TzCommand(TzAccessArea.COatree, TzAccessMethod.Update, true, true)] UpdateCOAGridColumnsOrder,
		[TzCommand(TzAccessArea.BankAccount, TzAccessMethod.Select)] GetBankSyncData, [TzCommand(TzAccessArea.BankAccount, TzAccessMethod.Select)] GetBankSyncPostings, [TzCommand(TzAccessArea.BankAccount, TzAccessMethod.Update, true, true)] SetBankLink,
		// Payments (OnPayment).
		[TzCommand(TzAccessArea.ZAHLUNGEN, TzAccessMethod.Select)] PaymentGetList, [TzCommand(TzAccessArea.ZAHLUNGEN, TzAccessMethod.Select)] GetPaymentList, [TzCommand(TzAccessArea.ZAHLUNGEN, TzAccessMethod.Delete, true, true)] PaymentDelete, [TzCommand(TzAccessArea.ZAHLUNGEN, TzAccessMethod.Select)] GeneratePayment, [TzCommand(TzAccessArea.ZAHLUNGEN, TzAccessMethod.Select)] PreparePaymentRunData, [TzCommand(TzAccessArea.ZAHLUNGEN, TzAccessMethod.Select)] ParseESR, [TzCommand(TzAccessArea.ZAHLUNGEN, TzAccessMethod.Update, true, true)] SaveESRDetail, [TzCommand(TzAccessArea.ZAHLUNGEN, TzAccessMethod.Update, true, true)] SetIsConfirmed, [TzCommand(TzAccessArea.ZAHLUNGEN, TzAccessMethod.Update, true, true)] SetIsFileCreated, [TzCommand(TzAccessArea.ZAHLUNGEN, TzAccessMethod.Update, true, true)] SetIsPrinted, [TzCommand(TzAccessArea.ZAHLUNGEN, TzAccessMethod.Update, true, true)] SetIsSent,
		// Invoices (OnInvoice).
		[TzCommand(TzAccessArea.Invoice, TzAccessMethod.Select)] GetInvoiceList, [TzCommand(TzAccessArea.Invoice, TzAccessMethod.Select)] GetInvoicesForCustomExport, [TzCommand(TzAccessArea.Invoice, TzAccessMethod.Select)] GetPaymentInvoiceList, [TzCommand(TzAccessArea.Invoice, TzAccessMethod.Select)] GetCourseOfBusiness, [TzCommand(TzAccessArea.Invoice, TzAccessMethod.Select)] GetLastPayment, [TzCommand(TzAccessArea.Invoice, TzAccessMethod.Select)] SelectRecalculationInvoices, [TzCommand(TzAccessArea.Invoice, TzAccessMethod.Update, true, true)] RecalculateInvoiceAmounts, [TzCommand(TzAccessArea.Invoice, TzAccessMethod.Select)] SelectDuplicateRecalculationInvoices, [TzCommand(TzAccessArea.Invoice, TzAccessMethod.Update, true, true)] RecalculateDuplicateInvoiceAmounts,
		// Parties and their products (OnParty, OnPartyCommon, OnPartyProduct).
		[TzCommand(TzAccessArea.Organization, TzAccessMethod.Select)] GetCities, [TzCommand(TzAccessArea.Organization, TzAccessMethod.Select)] GetPartyPayslips, [TzCommand(TzAccessArea.Organization, TzAccessMethod.Select)] SelectPartyInfo, [TzCommand(TzAccessArea.Organization, TzAccessMethod.Select)] GetParties, [TzCommand(TzAccessArea.Organization, TzAccessMethod.Select)] GetExtParties, [TzCommand(TzAccessArea.Organization, TzAccessMethod.Select)] GetPartyDetail, [TzCommand(TzAccessArea.Organization, TzAccessMethod.Update, true, true)] CopyPartyFreeNumbers,
		[TzCommand(TzAccessArea.Organization, TzAccessMethod.Select)] PartyProductGetList, [TzCommand(TzAccessArea.Organization, TzAccessMethod.Update, true, true)] PartyProductSave, [TzCommand(TzAccessArea.Organization, TzAccessMethod.Delete, true, true)] PartyProductDelete,
		// Default texts, auto texts and the client's defaults (OnDefaultText, OnAutoText, OnDefaultsManager).
		[TzCommand(TzAccessArea.Print, TzAccessMethod.Select)] DefaultTextGet, [TzCommand(TzAccessArea.Print, TzAccessMethod.Update, true, true)] DefaultTextSave,
		[TzCommand(TzAccessArea.AutoText, TzAccessMethod.Select)] AutoTextGetList, [TzCommand(TzAccessArea.AutoText, TzAccessMethod.Update, true, true)] AutoTextSave, [TzCommand(TzAccessArea.AutoText, TzAccessMethod.Delete, true, true)] AutoTextDelete, [TzCommand(TzAccessArea.AutoText, TzAccessMethod.Update, true, true)] AutoTextCopyTo,
		[TzCommand(TzAccessArea.AccountSetting, TzAccessMethod.Update, true, true)] SaveDefaults, [TzCommand(TzAccessArea.AccountSetting, TzAccessMethod.Update, true, true)] CopyDefaults,
		// Data views (TzDBDataViewManager).
		[TzCommand(TzAccessArea.Accounting, TzAccessMethod.Update, true, true)] DBDataViewOnSave, [TzCommand(TzAccessArea.Accounting, TzAccessMethod.Delete, true, true)] DBDataViewOnDelete, [TzCommand(TzAccessArea.Accounting, TzAccessMethod.Select)] DBDataViewExport,
		// Localization languages (TzNetClient).
		[TzCommand(TzAccessArea.None, TzAccessMethod.None)] GetLocalizationLanguage, [TzCommand(TzAccessArea.None, TzAccessMethod.None, true, true)] SetLocalizationLanguage, [TzCommand(TzAccessArea.None, TzAccessMethod.None, true, true)] SaveLocalizationLanguage, [TzCommand(TzAccessArea.None, TzAccessMethod.None, true, true)] DeleteLocalizationLanguage, [TzCommand(TzAccessArea.None, TzAccessMethod.None)] ExportLocalizationLanguage, [TzCommand(TzAccessArea.None, TzAccessMethod.None, true, true)] ImportLocalizationLanguage,
		// Bank connection and encryption settings (BankConnectionSettings, EncryptionSettings).
		[TzCommand(TzAccessArea.ZAHLUNGSAUFTRAEGE, TzAccessMethod.Select)] GetBankConnectionSettings, [TzCommand(TzAccessArea.ZAHLUNGSAUFTRAEGE, TzAccessMethod.Update, true, true)] SaveBankConnectionSettings, [TzCommand(TzAccessArea.ZAHLUNGSAUFTRAEGE, TzAccessMethod.Delete, true, true)] DeleteBankConnectionSettings,
		[TzCommand(TzAccessArea.ZAHLUNGSAUFTRAEGE, TzAccessMethod.Select)] EncryptionSettingsGetHash, [TzCommand(TzAccessArea.ZAHLUNGSAUFTRAEGE, TzAccessMethod.Update, true, true)] EncryptionSettingsSaveHash, [TzCommand(TzAccessArea.ZAHLUNGSAUFTRAEGE, TzAccessMethod.Select)] GetSettingsTables, [TzCommand(TzAccessArea.ZAHLUNGSAUFTRAEGE, TzAccessMethod.Update, true, true)] SaveSettingsTables,
		// A party's invoices (OnPartyCommon.GetPartyInvoices), added last so that no other command's number moves.
		[TzCommand(TzAccessArea.Organization, TzAccessMethod.Select)] GetPartyInvoices,
		[TzCommand(TzAccessArea.Admin, TzAccessMethod.Select, false)]
		CreateCompanyLicenses = 6507,
		[TzCommand(TzAccessArea.Admin, TzAccessMethod.Delete, false, true)]
		DeleteLicense = 6508,
		[TzCommand(TzAccessArea.None, TzAccessMethod.None, false)]
		GetLicenseInfo = 6501,
		[TzCommand(TzAccessArea.Admin, TzAccessMethod.Update, false, true)]
		UpdateLicenseInfo = 6502,
		// The agent's (AlmeDex) instance, settings and state commands under the names of their handlers.
		CheckObbenixInstanceName = CheckInstanceName, EditObbenixInstance = UpdateInstance, GetObbenixInstances = GetInstances, NewObbenixInstance = NewInstance,
		RemoveObbenixInstance = RemoveInstance, StartObbenixInstance = StartInstance, StopObbenixInstance = StopInstance, GetServerSettings = GetSettings, GetState = GetServerState,
		// Commands that callers send under another name than their handler's.
		AutomationSaveTask = AutomationAddTask, AutomationEnd = AutomationUpdate, GetAutomationData = AutomationGetRelatedClients, AutomationGetLog = IC_GET_AUTOMATION_LOGS,
		AutomationExecuteAction = Script_ExecInObbenixService, DBDataViewGet = GetDataView, GetDMSConfig = qmClientSettigns, LinkReportDocument = AttachmentCreateWithFileSettingsByFilePath,
		GetReportLanguages = qmRepLanguageForClient, CurrencyCreate = CurrencySynchronizeRates, GetReportCollections = qmReportCollectionsForLanguageAndClient
	}
}
