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
		FID = FiscalYearID,
		tz_ID = FiscalYearID,
		fyID = FiscalYearID,
		IDFY = FiscalYearID,
		IDFiscalYr = FiscalYearID,
		FynAFID = FiscalYearID,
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
		Fkey_Client = ClientFID,
		// The year's client as the document migration and sync spell it.
		FirmFID = ClientFID,
		[TzField("ClosedFlag", TzFieldType.False)]
		ClosedFlag,
		// The closed year, as SaveFY writes it and the bookings' checks read it.
		IsClosed = ClosedFlag,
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
		// The valuation report's window for its date is the year.
		ValuationFrom = DateFrom,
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
		ValuationTo = DateUntil,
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
		AccountingKindFID = DefaultDocumentNumberFID,
		defNumberRange_FID = DefaultDocumentNumberFID,
		// The default range the import keeps aside while it numbers the imported ranges anew.
		tz_NumberRanges = DefaultDocumentNumberFID,
		[TzField("DefBudgetFID", TzFieldType.Integer1m)]
		DefBudgetFID,
		// The import's name of the year's default budget.
		fyBudgetFID = DefBudgetFID,
		DefPreyearBudgetFID,
		Description,
		DocumClientFID,
		Empty,
		fiscalYear,
		FISCALYEAR = fiscalYear,
		[TzField("FiskalValuation", TzFieldType.Date)]
		FiskalValuation,
		Instance,
		[TzField("IsDefault", TzFieldType.Integer0)]
		IsDefault,
		isDefault = IsDefault,
		ModifiedAt,
		ModifiedBy,
		[TzField("Name", TzFieldType.String)]
		Name,
		NAME = Name,
		tz_Name = Name,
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
		AccountFID = ResultAccountFID,
		tz_AccountFID = ResultAccountFID,
		tz_ProfitAccountFID = ResultAccountFID,
		[TzField("Text", TzFieldType.String)]
		Text,
		tz_UseForDocImport,
		[TzField("UseDailyRates", TzFieldType.False)]
		UseDailyRates,
		WorkingYear,
	}
}
