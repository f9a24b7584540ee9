namespace IxtaVik
{
	[TzSetupTable(TzTable.FiscalYear)]
	public enum TzFiscalYearFilter
	{
		[TzField("FiscalYearID", TzFieldType.Integer1m)]
		FiscalYearID,
		fiscalYearID = FiscalYearID,
		ID = FiscalYearID,
		AccountFID,
		[TzField("AccountingKindFID", TzFieldType.Integer1m)]
		AccountingKindFID,
		[TzField("BeginDate", TzFieldType.Date)]
		BeginDate,
		BudgetSet,
		[TzField("CFyName", TzFieldType.String)]
		CFyName,
		[TzField("ClientFID", TzFieldType.Integer1m)]
		ClientFID,
		client_FID = ClientFID,
		clientFID = ClientFID,
		Client = ClientFID,
		ClientID,
		CLIENTID = ClientID,
		ClientNo,
		[TzField("ClosedFlag", TzFieldType.False)]
		ClosedFlag,
		Code,
		CURRENCYID,
		[TzField("DateBegin", TzFieldType.Date)]
		DateBegin,
		[TzField("DateEnd", TzFieldType.Date)]
		DateEnd,
		DateFrom,
		dateFrom = DateFrom,
		[TzField("DateTo", TzFieldType.Date)]
		DateTo,
		DateUntil,
		dateUntil = DateUntil,
		[TzField("DefaultDocumentNumberFID", TzFieldType.Integer1m)]
		DefaultDocumentNumberFID,
		[TzField("DefBudgetFID", TzFieldType.Integer1m)]
		DefBudgetFID,
		[TzField("defNumberRange_FID", TzFieldType.Integer1m)]
		defNumberRange_FID,
		DefPreyearBudgetFID,
		Description,
		[TzField("DocDateBegin", TzFieldType.Date)]
		DocDateBegin,
		[TzField("DocDateEnd", TzFieldType.Date)]
		DocDateEnd,
		[TzField("DocDateFrom", TzFieldType.DateTime)]
		DocDateFrom,
		[TzField("DocDateUntil", TzFieldType.DateTime)]
		DocDateUntil,
		DocumClientFID,
		[TzField("DocumentDateFrom", TzFieldType.Date)]
		DocumentDateFrom,
		[TzField("DocumentDateUntil", TzFieldType.Date)]
		DocumentDateUntil,
		Empty,
		[TzField("EndDate", TzFieldType.Date)]
		EndDate,
		endDate = EndDate,
		[TzField("FID", TzFieldType.Integer1m)]
		FID,
		FirmFID,
		FirstDayOfYear,
		fiscalYear,
		FISCALYEAR = fiscalYear,
		[TzField("fiscalyearStart", TzFieldType.Date)]
		fiscalyearStart,
		[TzField("FiskalValuation", TzFieldType.Date)]
		FiskalValuation,
		Fkey_Client,
		[TzField("From", TzFieldType.Date)]
		From,
		[TzField("FromDate", TzFieldType.DateTime)]
		FromDate,
		FROMDATE = FromDate,
		[TzField("FYBeginDate", TzFieldType.Date)]
		FYBeginDate,
		fyBudgetFID,
		[TzField("FYDateBegin", TzFieldType.Date)]
		FYDateBegin,
		[TzField("FYDateEnd", TzFieldType.Date)]
		FYDateEnd,
		[TzField("fyEnd", TzFieldType.Date)]
		fyEnd,
		[TzField("FYEndDate", TzFieldType.Date)]
		FYEndDate,
		fyID,
		FynAFID,
		[TzField("fyStart", TzFieldType.Date)]
		fyStart,
		[TzField("IBeginDate", TzFieldType.Date)]
		IBeginDate,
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
		PKey,
		PkID,
		[TzField("PostingFrom", TzFieldType.Date)]
		PostingFrom,
		[TzField("PostNumRangeID", TzFieldType.Integer1m)]
		PostNumRangeID,
		PrevFiscalYearID,
		PreviousFiscalYear,
		[TzField("ResultAccountFID", TzFieldType.Integer1m)]
		ResultAccountFID,
		[TzField("StartDate", TzFieldType.Date)]
		StartDate,
		STARTDATE = StartDate,
		startDate = StartDate,
		strDateUntil,
		[TzField("Text", TzFieldType.String)]
		Text,
		[TzField("ToDate", TzFieldType.DateTime)]
		ToDate,
		TODATE = ToDate,
		[TzField("tz_AccountFID", TzFieldType.Integer1m)]
		tz_AccountFID,
		tz_ClientFID,
		[TzField("tz_DateFrom", TzFieldType.Date)]
		tz_DateFrom,
		[TzField("tz_DatePlusFrom", TzFieldType.Date)]
		tz_DatePlusFrom,
		[TzField("tz_DatePlusUntil", TzFieldType.Date)]
		tz_DatePlusUntil,
		[TzField("tz_DateUntil", TzFieldType.Date)]
		tz_DateUntil,
		tz_ID,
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
		[TzField("WorkDateFrom", TzFieldType.DateTime)]
		WorkDateFrom,
		[TzField("WorkDateUntil", TzFieldType.DateTime)]
		WorkDateUntil,
		WorkingYear,
		[TzField("writeDateFrom", TzFieldType.Date)]
		writeDateFrom,
		[TzField("writeDateUntil", TzFieldType.Date)]
		writeDateUntil,
		YearFromDate
	}
}
