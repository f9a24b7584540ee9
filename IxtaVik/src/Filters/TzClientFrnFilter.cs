namespace IxtaVik
{
	[TzSetupTable(TzTable.Client, true)]
	public enum TzClientFrnFilter
	{
		AccessLAccount,
		AccessLInvestment,
		[TzField("AccessLInvoicing", TzFieldType.False)]
		AccessLInvoicing,
		[TzField("AccessLLedger", TzFieldType.False)]
		AccessLLedger,
		[TzField("AccessLMaster", TzFieldType.False)]
		AccessLMaster,
		AccessLPurchasing,
		AccessLWaterfall,
		autoDiscountCreditNote,
		[TzField("CAT", TzFieldType.String)]
		CAT,
		ClientCode,
		[TzReference("ClientConfigBLOB", TzClientFilter.ID, TzClientFilter.Config)]
		ClientConfigBLOB,
		ClientGUID,
		ClientName,
		ClientNo,
		[TzField("CommercialRegisterPlace", TzFieldType.String)]
		CommercialRegisterPlace,
		countDeletedTransactions,
		Country,
		Country1,
		countryCode,
		[TzField("Curren", TzFieldType.String)]
		Curren,
		[TzField("Currency", TzFieldType.Integer0)]
		Currency,
		Currency1,
		CurrencyCode,
		currencyCode = CurrencyCode,
		DatCurrCode,
		DatCurrName,
		[TzField("dbID", TzFieldType.String)]
		dbID,
		DBID = dbID,
		DBname = dbID,
		dbName = dbID,
		ServerName = dbID,
		mandantName = dbID,
		DBLOGIN,
		DBPASS,
		DBSIZE,
		DBSTATE,
		DBVERSION,
		[TzField("DefaultCurrencyFID", TzFieldType.Integer1m)]
		DefaultCurrencyFID,
		[TzField("DSN_NAME", TzFieldType.String)]
		DSN_NAME,
		Empty,
		FrgnCurrCode,
		FrgnCurrName,
		ID_APFolderID,
		ID_ARFolderID,
		ID_FAFolderID,
		ID_GWSupplierFolderID,
		ID_OutlookFolderID1,
		ID_OutlookFolderID2,
		ID_OutlookID,
		ID_STFolderID,
		INSTANCE,
		[TzField("IsAdmin", TzFieldType.False)]
		IsAdmin,
		isCountrySet,
		isDeclarationer,
		isHidden,
		IsLockedUser,
		[TzField("IsReadOnlyUser", TzFieldType.False)]
		IsReadOnlyUser,
		[TzField("IsWriteOnlyUser", TzFieldType.False)]
		IsWriteOnlyUser,
		languageCode,
		languageFID,
		LASTBACKUP,
		[TzField("LastLoginTimeCheck", TzFieldType.False)]
		LastLoginTimeCheck,
		locXMLBackupState,
		[TzField("LOGINS_Info8", TzFieldType.String)]
		LOGINS_Info8,
		LOGSIZE,
		PermReportFI,
		PermReportPurchase,
		PermReportSales,
		PermViewFI,
		PermViewPurchase,
		PermViewSales,
		RecentClientCon,
		RecentClientIndex,
		RepCurrCode,
		RepCurrName,
		ShortName,
		TaxCalculation,
		TaxRate,
		[TzField("TrustedDownloadInputDMS", TzFieldType.False)]
		TrustedDownloadInputDMS,
		[TzField("TrustedDownloadOutputDMS", TzFieldType.False)]
		TrustedDownloadOutputDMS,
		[TzField("TrustedDownloadReadOnlyDMS", TzFieldType.False)]
		TrustedDownloadReadOnlyDMS,
		[TzField("TrustedDownloadReportDMS", TzFieldType.False)]
		TrustedDownloadReportDMS,
		[TzField("TrustedDownloadTrustedDMS", TzFieldType.False)]
		TrustedDownloadTrustedDMS,
		[TzField("UseDMSViewer", TzFieldType.False)]
		UseDMSViewer,
		UserCreationTime,
		[TzField("UserCreationTimeCheck", TzFieldType.False)]
		UserCreationTimeCheck,
		UserGroupFID,
		[TzField("UserGroupFIDCheck", TzFieldType.False)]
		UserGroupFIDCheck,
		userName
	}
}
