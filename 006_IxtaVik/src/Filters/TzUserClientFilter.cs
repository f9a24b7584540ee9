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
		ClientFID,
		FirmFID = ClientFID,
		[TzField("ClientID", TzFieldType.Integer1m)]
		ClientID,
		CLIENTID = ClientID,
		clientID = ClientID,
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
		UserGroupFID,
		UserGroupFIDCheck,
		[TzField("UserID", TzFieldType.Integer1m)]
		UserID,
		USERID = UserID,
		userID = UserID,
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
