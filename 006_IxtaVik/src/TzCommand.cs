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
		AttachmentCreateWithFileSettingsByFilePath,
		AutomationAbortTask,
		AutomationAddTask,
		AutomationDeleteTasks,
		AutomationExecuteTask,
		AutomationGetRelatedClients,
		AutomationGetTasks,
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
		CreateDialogGroupsDelete,
		CreateDialogGroupsGetSar,
		CreateDialogGroupsSave,
		CreateDialogGroupsSaveSar,
		CreateDialogUsersData,
		CreateDialogUsersDeleteUser,
		CreateDialogUsersGetUserClient,
		CreateDialogUsersSaveUser,
		CreateDialogUsersSaveUserClient,
		CreateMobileRegister,
		CreateMobileUnregister,
		CurrencyCreate,
		CurrencyDelete,
		CurrencyGet,
		CurrencyGetByClientID,
		CurrencySave,
		CurrencySetAccount,
		CurrencySynchronizeRates,
		[TzCommand(TzAccessArea.App, TzAccessMethod.Read, false)]
		DBBackupBatch,
		DBClients,
		DBShrink,
		DBUsers,
		[TzCommand(TzAccessArea.App, TzAccessMethod.Read, false)] DbConnectionCheck,
		DefRecalcCommand,
		DeleteCountry,
		[TzCommand]
		DoNothing,
		[TzCommand(TzAccessArea.Admin, TzAccessMethod.Execute, true, true)] ExecuteResultQuery,
		ExtLoginCommand,
		ExtLoginCommand2,
		FillTotalsCommand,
		[TzCommand(TzAccessArea.Accounts, TzAccessMethod.Select, false)]
		GetAccounts,
		GetBanks,
		GetCCAmounts,
		[TzCommand(TzAccessArea.COatree, TzAccessMethod.Select, false)]
		GetCOATree,
		GetCountries,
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
		LoadInvoices,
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
		qmClientSettigns,
		qmRepLanguageForClient,
		qmReportCollectionsForLanguageAndClient,
		RedirectCommand,
		ReEnterCommand,
		RemoveInstance,
		ReportCollectionGetFilter,
		ReportCreate,
		Rights,
		Sar,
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
		VatGet,
		VerifyClientPass,
		// The commands of the server's handlers: command X is handled by TzNetClient.bllX.
		[TzCommand(TzAccessArea.None, TzAccessMethod.None, false, true)]
		ChangeProfile,
		[TzCommand(TzAccessArea.None, TzAccessMethod.None, false, true)]
		ChangeUserAccountPassword,
		CheckClientsArchive,
		[TzCommand(TzAccessArea.Admin, TzAccessMethod.Delete, false)]
		ClearServerErrorLog,
		[TzCommand(TzAccessArea.Admin, TzAccessMethod.Delete, false)]
		ClearServerLog,
		[TzCommand(TzAccessArea.None, TzAccessMethod.None, false)]
		ClientWizard,
		CloneClient,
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
		DeleteAccArea,
		DeleteBank,
		DeleteBankAccount,
		DeleteCCTreeItem,
		DeleteCOATreeView,
		[TzCommand(TzAccessArea.MASTER_CLIENTDELETE, TzAccessMethod.None, false, true)]
		DeleteClient,
		DeleteCoa,
		DeleteCoaView,
		DeleteFRTree,
		DeleteFRTreeViewItem,
		[TzCommand(TzAccessArea.FiscalYear, TzAccessMethod.Delete, true, true)]
		DeleteFY,
		DeleteLocTreeItem,
		DeleteProject,
		[TzCommand(TzAccessArea.Admin, TzAccessMethod.Delete, false, true)]
		DeleteUserAccount,
		[TzCommand(TzAccessArea.Admin, TzAccessMethod.Delete, false, true)]
		DeleteUserGroup,
		[TzCommand(TzAccessArea.Admin, TzAccessMethod.Execute, true, true)]
		ExecuteSqlQuery,
		ExportClient,
		FindLocalization,
		GeneratePasskey,
		GetAccArea,
		[TzCommand(TzAccessArea.Accounts, TzAccessMethod.Select)]
		GetAccountInfo,
		GetAssignedUsers,
		GetBankAccounts,
		GetBanksByClientID,
		GetCCPostings,
		GetCCTreeItem,
		GetCCTreeItems,
		GetCOACounter,
		GetCOATreeItem,
		GetCOATreeView,
		[TzCommand(TzAccessArea.None, TzAccessMethod.None, false)]
		GetClient,
		[TzCommand(TzAccessArea.None, TzAccessMethod.None, false)]
		GetClientList,
		GetCoa,
		GetExportFilters,
		GetFRFormula,
		GetFRTree,
		GetFRTreeView,
		GetFRTreeViewNodata,
		GetFRTrees,
		GetLocTreeItem,
		[TzCommand(TzAccessArea.None, TzAccessMethod.None)]
		GetLocalizationStrings,
		GetLocalizationTreeView,
		[TzCommand(TzAccessArea.Admin, TzAccessMethod.Select, false)]
		GetObbenixUsers,
		[TzCommand(TzAccessArea.None, TzAccessMethod.None, false)]
		GetProfile,
		GetProjectList,
		[TzCommand(TzAccessArea.Admin, TzAccessMethod.Select, false)]
		GetSaR,
		GetSqlMemory,
		GetTemplateSettings,
		GetUserCertificate,
		[TzCommand(TzAccessArea.None, TzAccessMethod.None)]
		GetUserCustomSettings,
		ImportClient,
		ImportPrepare,
		[TzCommand(TzAccessArea.Admin, TzAccessMethod.Execute, false)]
		KickUsers,
		MoveCCTreeItem,
		MoveCOATreeView,
		[TzCommand(TzAccessArea.AccountChartCreateAccounts, TzAccessMethod.New, true, true)]
		NewAccount,
		NewCCTreeItem,
		NewCOATreeItem,
		[TzCommand(TzAccessArea.None, TzAccessMethod.None, false, true)]
		NewClient,
		NewLocTreeItem,
		ProcessIBAN,
		[TzCommand(TzAccessArea.None, TzAccessMethod.None, false)]
		Reconnect,
		SaveAccArea,
		SaveBank,
		SaveBankAccount,
		SaveCCTreeItem,
		SaveCOATreeItem,
		SaveCoa,
		SaveCoaView,
		SaveFRTree,
		SaveFRTreeViewItem,
		[TzCommand(TzAccessArea.FiscalYear, TzAccessMethod.Update, true, true)]
		SaveFY,
		SaveLocTreeItem,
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
		SetCOACounter,
		SetClientPass,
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
		StateCOATreeView,
		SynchronizeBankFile,
		UpdateLocalizationString,
		VerifyClient,
		[TzCommand(TzAccessArea.Admin, TzAccessMethod.Select, false)]
		ViewServerErrorLog,
		[TzCommand(TzAccessArea.Admin, TzAccessMethod.Select, false)]
		ViewServerLog,
		WizardLocalizationTreeItem,
		XMLBackup,
		XMLBackupWizard,
		XMLRestore,
		XMLRestoreWizard,
		// The commands of the static handlers of 013's On* classes and master data lists (the REST client sends them).
		DeleteCreditor, DeleteDebtor, DeleteInvoice, DeleteParty, [TzCommand(TzAccessArea.Accounting, TzAccessMethod.Delete, true, true)] DeleteTransaction, FindFreeInvoice, FindFreeParty, FindInvoice, FindParty, [TzCommand(TzAccessArea.Accounting, TzAccessMethod.Select)] FindTransaction, GetInvoice, GetParty, [TzCommand(TzAccessArea.Accounting, TzAccessMethod.Select)] GetTransaction, LoadPayments, SaveCreditor, SaveDebtor, SaveInvoice, SaveParty, [TzCommand(TzAccessArea.Accounting, TzAccessMethod.Update, true, true)] SaveTransaction, BudgetGetList, DepreciationGet, GetDataView, InterestGet, NumRangeGet, PartnerGet, PayTermGet, PayTypeGet,
		CreateCompanyLicenses = 6507,
		DeleteLicense = 6508,
		GetLicenseInfo = 6501,
		UpdateLicenseInfo = 6502,
		// The agent's (012) instance, settings and state commands under the names of their handlers.
		CheckObbenixInstanceName = CheckInstanceName, EditObbenixInstance = UpdateInstance, GetObbenixInstances = GetInstances, NewObbenixInstance = NewInstance,
		RemoveObbenixInstance = RemoveInstance, StartObbenixInstance = StartInstance, StopObbenixInstance = StopInstance, GetServerSettings = GetSettings, GetState = GetServerState
	}
}
