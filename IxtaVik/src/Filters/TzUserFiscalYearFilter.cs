namespace IxtaVik
{
	[TzSetupTable(TzTable.UserFiscalYear)]
	public enum TzUserFiscalYearFilter
	{
		userFiscalYearID,
		AccCyclePeriodFromDate,
		[TzField("BAFiscalYrID", TzFieldType.Integer1m)]
		BAFiscalYrID,
		bookingPossible,
		CalcFromDate,
		CalcUntilDate,
		ClientFiscalYrID,
		closingBalanceConsistent,
		CreditorNumRangeFID,
		DebitorNumRangeFID,
		depreciationConsistent,
		[TzField("DocumentNumberFID", TzFieldType.Integer1m)]
		DocumentNumberFID,
		[TzField("DocumentNumberIncBaseFID", TzFieldType.Integer1m)]
		DocumentNumberIncBaseFID,
		[TzField("DocumentNumberIncCreditFID", TzFieldType.Integer1m)]
		DocumentNumberIncCreditFID,
		[TzField("DocumentNumberIncInvoiceFID", TzFieldType.Integer1m)]
		DocumentNumberIncInvoiceFID,
		[TzField("DocumentNumberIncPaymentFID", TzFieldType.Integer1m)]
		DocumentNumberIncPaymentFID,
		[TzField("DocumentNumberOutBaseFID", TzFieldType.Integer1m)]
		DocumentNumberOutBaseFID,
		[TzField("DocumentNumberOutCreditFID", TzFieldType.Integer1m)]
		DocumentNumberOutCreditFID,
		[TzField("DocumentNumberOutInvoiceFID", TzFieldType.Integer1m)]
		DocumentNumberOutInvoiceFID,
		[TzField("DocumentNumberOutPaymentFID", TzFieldType.Integer1m)]
		DocumentNumberOutPaymentFID,
		Empty,
		FID,
		financialReportConsistent,
		[TzField("FiscalYearID", TzFieldType.Integer1m)]
		FiscalYearID,
		fiscalYearID = FiscalYearID,
		FiscalYear = FiscalYearID,
		FiscalYearFID = FiscalYearID,
		IsCreditorInvoiceCreator,
		IsDebitorInvoiceCreator,
		midYearExpenseConsistent,
		NumRangeBankIncomePostID,
		NumRangeBankOutgoPostID,
		NumRangeCashIncomePostID,
		NumRangeCashOutgoPostID,
		NumRangeExchangePostID,
		NumRangeInRecID,
		NumRangeJournalID,
		NumRangeOutRecID,
		NumRangeSalaryID,
		openingBalanceConsistent,
		PaymentRunsClient,
		PaymentRunsSupplier,
		PaymentsClient,
		PaymentsDebitor,
		PaymentsSupplier,
		Period2FromDate,
		Period2UntilDate,
		PeriodFromDate,
		PeriodUntilDate,
		profitLossAllocationConsistent,
		ReportingFromDate,
		ReportingUntilDate,
		statisticReportConsistent,
		TransactionBankAccount,
		TransactionCreditor,
		TransactionDebitor,
		TransactionGlAccount,
		[TzField("UserFID", TzFieldType.Integer1m)]
		UserFID,
		// One column, the user's ID (the table's userFID, mapped through the users on import): the import names it
		// UserClientFID, CreateUserFiscalYear_by_FiscalYear userClientID, the number ranges UserID.
		UserClientFID = UserFID,
		userClientID = UserFID,
		UserID = UserFID,
		yearEndApportionmentConsistent
	}
}
