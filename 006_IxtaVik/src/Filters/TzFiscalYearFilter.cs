namespace IxtaVik
{
	[TzSetupTable(TzTable.FiscalYear)]
	public enum TzFiscalYearFilter
	{
		[TzField("FiscalYearID", TzFieldType.Integer1m)]
		FiscalYearID,
		fiscalYearID = FiscalYearID,
		ID = FiscalYearID,
		PKey = FiscalYearID,
		PkID = FiscalYearID,
		tz_ID = FiscalYearID,
		AccountFID,
		[TzField("AccountingKindFID", TzFieldType.Integer1m)]
		AccountingKindFID,
		BudgetSet,
		[TzField("CFyName", TzFieldType.String)]
		CFyName,
		[TzField("ClientFID", TzFieldType.Integer1m)]
		ClientFID,
		client_FID = ClientFID,
		clientFID = ClientFID,
		Client = ClientFID,
		ClientID = ClientFID,
		CLIENTID = ClientFID,
		tz_ClientFID = ClientFID,
		ClientNo = ClientFID,
		[TzField("ClosedFlag", TzFieldType.False)]
		ClosedFlag,
		Code,
		CURRENCYID,
		[TzField("DateFrom", TzFieldType.Date)]
		DateFrom,
		dateFrom = DateFrom,
		BeginDate = DateFrom,
		DateBegin = DateFrom,
		StartDate = DateFrom,
		STARTDATE = DateFrom,
		startDate = DateFrom,
		From = DateFrom,
		FromDate = DateFrom,
		FROMDATE = DateFrom,
		FYBeginDate = DateFrom,
		FYDateBegin = DateFrom,
		fiscalyearStart = DateFrom,
		fyStart = DateFrom,
		IBeginDate = DateFrom,
		YearFromDate = DateFrom,
		FirstDayOfYear = DateFrom,
		tz_DateFrom = DateFrom,
		[TzField("DateUntil", TzFieldType.Date)]
		DateUntil,
		dateUntil = DateUntil,
		EndDate = DateUntil,
		endDate = DateUntil,
		DateEnd = DateUntil,
		DateTo = DateUntil,
		ToDate = DateUntil,
		TODATE = DateUntil,
		FYDateEnd = DateUntil,
		FYEndDate = DateUntil,
		fyEnd = DateUntil,
		strDateUntil = DateUntil,
		tz_DateUntil = DateUntil,
		[TzField("DocDateFrom", TzFieldType.Date)]
		DocDateFrom,
		DocDateBegin = DocDateFrom,
		DocumentDateFrom = DocDateFrom,
		WorkDateFrom = DocDateFrom,
		writeDateFrom = DocDateFrom,
		tz_DatePlusFrom = DocDateFrom,
		[TzField("DocDateUntil", TzFieldType.Date)]
		DocDateUntil,
		DocDateEnd = DocDateUntil,
		DocumentDateUntil = DocDateUntil,
		WorkDateUntil = DocDateUntil,
		writeDateUntil = DocDateUntil,
		tz_DatePlusUntil = DocDateUntil,
		[TzField("DefaultDocumentNumberFID", TzFieldType.Integer1m)]
		DefaultDocumentNumberFID,
		[TzField("DefBudgetFID", TzFieldType.Integer1m)]
		DefBudgetFID,
		[TzField("defNumberRange_FID", TzFieldType.Integer1m)]
		defNumberRange_FID,
		DefPreyearBudgetFID,
		Description,
		DocumClientFID,
		Empty,
		[TzField("FID", TzFieldType.Integer1m)]
		FID,
		FirmFID,
		fiscalYear,
		FISCALYEAR = fiscalYear,
		[TzField("FiskalValuation", TzFieldType.Date)]
		FiskalValuation,
		Fkey_Client,
		fyBudgetFID,
		fyID,
		FynAFID,
		[TzField("IDFiscalYr", TzFieldType.Integer0)]
		IDFiscalYr,
		IDFY,
		Instance,
		[TzField("IsClosed", TzFieldType.False)]
		IsClosed,
		[TzField("IsDefault", TzFieldType.Integer0)]
		IsDefault,
		isDefault = IsDefault,
		ModifiedAt,
		ModifiedBy,
		[TzField("Name", TzFieldType.String)]
		Name,
		NAME = Name,
		[TzField("Number", TzFieldType.Integer0)]
		Number,
		PERIODEID,
		[TzField("PostingFrom", TzFieldType.Date)]
		PostingFrom,
		[TzField("PostNumRangeID", TzFieldType.Integer1m)]
		PostNumRangeID,
		PrevFiscalYearID,
		PreviousFiscalYear,
		[TzField("ResultAccountFID", TzFieldType.Integer1m)]
		ResultAccountFID,
		[TzField("Text", TzFieldType.String)]
		Text,
		[TzField("tz_AccountFID", TzFieldType.Integer1m)]
		tz_AccountFID,
		tz_Name,
		[TzField("tz_NumberRanges", TzFieldType.Integer0)]
		tz_NumberRanges,
		tz_ProfitAccountFID,
		tz_UseForDocImport,
		[TzField("UseDailyRates", TzFieldType.False)]
		UseDailyRates,
		[TzField("ValuationFrom", TzFieldType.Date)]
		ValuationFrom,
		[TzField("ValuationTo", TzFieldType.Date)]
		ValuationTo,
		WorkingYear,
	}
}
