namespace IxtaVik
{
	[TzSetupTable(TzTable.UserClient)]
	public enum TzUserClientFilter
	{
		userClientID,
		ID = userClientID,
		AccessLAccount,
		AccessLAutomaticProcesses,
		AccessLLedger,
		AccessLMaster,
		AccessLSalary,
		AccessLWaterfall,
		adminLevel,
		All,
		// The row's client and user as ApplyUserClient and SetGlobalFiscalYear (ClientFID, UserFID)
		// and the client's import and the references (ClientID, UserID) spell them.
		[TzField("ClientFID", TzFieldType.Integer1m)]
		ClientFID,
		FirmFID = ClientFID,
		ClientID = ClientFID,
		CLIENTID = ClientFID,
		clientID = ClientFID,
		[TzField("Compenserate", TzFieldType.False)]
		Compenserate,
		Config,
		[TzField("ConvertOrigAmountTo1StRepCurr", TzFieldType.False)]
		ConvertOrigAmountTo1StRepCurr,
		creditorAccess,
		[TzField("dateOfLastUse", TzFieldType.DateTime)]
		dateOfLastUse,
		debitorAccess,
		defaultConfigID,
		defaultFiscalYearID,
		defaultVATPeriodID,
		dmsProfileID,
		[TzField("FiscalYearFID", TzFieldType.Integer1m)]
		FiscalYearFID,
		fiscalYearFID = FiscalYearFID,
		CurrentFiscalYearFID = FiscalYearFID,
		FiscalYearID = FiscalYearFID,
		IsBookkeepingLog,
		IsCheckLog,
		isDeclarationer,
		isHidden,
		isLocked,
		[TzField("IsNotValueDay", TzFieldType.False)]
		IsNotValueDay,
		IsPrintLog,
		isReadOnly,
		IsReportLog,
		isWriteOnly,
		LanguageID,
		lastChanged,
		[TzField("LastLoginTime", TzFieldType.DateTime)]
		LastLoginTime,
		LastLoginTimeCheck,
		[TzField("LockedClientID", TzFieldType.Integer1m)]
		LockedClientID,
		LogonLast,
		panelSettings,
		PermBookFI,
		PermBookPurchase,
		PermBookSales,
		RecentClientIndex,
		[TzField("RepLanguageFID", TzFieldType.Integer1m)]
		RepLanguageFID,
		[TzField("UseControlCenter", TzFieldType.False)]
		UseControlCenter,
		USEDMSVIEWER,
		USEEINVOICE,
		[TzField("userAccountID", TzFieldType.Integer1m)]
		userAccountID,
		UserClientFID,
		UserCreationTime,
		UserCreationTimeCheck,
		[TzField("UserFID", TzFieldType.Integer1m)]
		UserFID,
		UserID = UserFID,
		USERID = UserFID,
		userID = UserFID,
		UserGroupFID,
		UserGroupFIDCheck,
		[TzField("useTime", TzFieldType.DateTime)]
		useTime,
		// The time of the user's last action on the client (its fiscal year or VAT period switched).
		Action = useTime,
		[TzField("useObbenixScan", TzFieldType.False)]
		useObbenixScan,
		USETOPALSCAN = useObbenixScan,
		[TzField("useDocuWare", TzFieldType.False)]
		useDocuWare,
		[TzField("VatPeriodFID", TzFieldType.Integer1m)]
		VatPeriodFID,
		vatPeriodFID = VatPeriodFID,
		CurrentVATPeriodFID = VatPeriodFID,
		VatPeriodID = VatPeriodFID,
	}
}
