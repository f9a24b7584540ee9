namespace IxtaVik
{
	[TzSetupTable(TzTable.Transaction, true)]
	public enum TzTransactionFrnFilter
	{
		[TzReference("ClientFID", TzTransactionFilter.FiscalYearFID, TzFiscalYearFilter.ClientFID)]
		ClientFID,
		clientFID = ClientFID,
		ClientID = ClientFID,
		// The client of the transactions a client's export takes.
		ID = ClientFID,
		Client = ClientFID,
		// The client of the transactions the document migration and sync take.
		firmFrnFID = ClientFID,
		CreditAccount,
		[TzField("CurrencyRateFID", TzFieldType.Integer1m)]
		CurrencyRateFID,
		DebitAccount,
		[TzField("DeletedBy", TzFieldType.String)]
		DeletedBy,
		// The document type of the transaction's number: its number range's prefix.
		[TzReference("docType", TzTransactionFilter.NumRangeFID, TzNumRangeFilter.prefix)]
		DocType,
		DocNumOrig,
		EditorTypeFID,
		Empty,
		[TzField("firmFrnFIDFilterCompSearchKey", TzFieldType.String)]
		firmFrnFIDFilterCompSearchKey,
		// The name of the transaction's fiscal year, which its documents are filed under.
		[TzReference("fiscalYearName", TzTransactionFilter.FiscalYearFID, TzFiscalYearFilter.Name)]
		fiscalYearFrnFilterUserCompanySearchKey,
		fiscalYearName = fiscalYearFrnFilterUserCompanySearchKey,
		FrnCheckDocNum,
		[TzField("FrnFromTransactionFID", TzFieldType.Guid)]
		FrnFromTransactionFID,
		[TzField("FrnWithWarnings", TzFieldType.False)]
		FrnWithWarnings,
		[TzField("InvoiceFromPerson", TzFieldType.String)]
		InvoiceFromPerson,
		[TzField("InvoiceNumber", TzFieldType.Integer0)]
		InvoiceNumber,
		invoiceNumber = InvoiceNumber,
		[TzField("InvoiceToPerson", TzFieldType.String)]
		InvoiceToPerson,
		[TzField("isConfirmed", TzFieldType.Integer0)]
		isConfirmed,
		[TzField("IsDocumentType", TzFieldType.False)]
		IsDocumentType,
		[TzField("IsMandalink", TzFieldType.False)]
		IsMandalink,
		[TzField("isManualSetting", TzFieldType.False)]
		isManualSetting,
		isReported,
		[TzField("IsUpdateOnly", TzFieldType.False)]
		IsUpdateOnly,
		[TzField("ModifiedBy", TzFieldType.String)]
		ModifiedBy,
		[TzField("NumRangeFID", TzFieldType.Integer1m)]
		NumRangeFID,
		// The transaction's number range (its NumRangeFID) as the save's steps name it.
		FrnNumRange = NumRangeFID,
		NumberArray = NumRangeFID,
		NumberRangeID = NumRangeFID,
		OnATReportFID,
		[TzField("OriginalDocNum", TzFieldType.Integer0)]
		OriginalDocNum,
		OTRNumberingFID,
		Payment,
		[TzField("PersonRole", TzFieldType.Integer0)]
		PersonRole,
		[TzField("personRoleFID", TzFieldType.Integer1m)]
		personRoleFID,
		Report,
		[TzField("ReportFID", TzFieldType.Guid)]
		ReportFID,
		[TzField("TransactionEditor", TzFieldType.Integer0)]
		TransactionEditor,
		[TzField("TransactionEditorTypeFID", TzFieldType.Integer1m)]
		TransactionEditorTypeFID,
		[TzField("TransactionStatus", TzFieldType.False)]
		TransactionStatus,
		TransactionType,
		[TzField("WithDocFile", TzFieldType.False)]
		WithDocFile
	}
}
