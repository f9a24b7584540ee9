namespace IxtaVik
{
	[TzSetupTable(TzTable.Transaction)]
	public enum TzTransactionFilter
	{
		[TzField("TransactionID", TzFieldType.Guid)]
		TransactionID,
		transactionID = TransactionID,
		ID = TransactionID,
		Id = TransactionID,
		ceFID = TransactionID,
		TransactionFID = TransactionID,
		TransactionGuid = TransactionID,
		Guid = TransactionID,
		GUID = Guid,
		[TzField("AfterVATPeriod", TzFieldType.False)]
		AfterVATPeriod,
		All,
		BAFiscalYrFID,
		ChangedTime,
		ClientID,
		CreationDateTime,
		CreationTime,
		Creator,
		[TzField("DateOfAddition", TzFieldType.DateTime)]
		DateOfAddition,
		[TzField("DocDate", TzFieldType.Date)]
		DocDate,
		docDate = DocDate,
		Date = DocDate,
		TransactionDate = DocDate,
		DocumentDate = DocDate,
		ceTransactionDate = DocDate,
		[TzField("DocNum", TzFieldType.Integer0)]
		DocNum,
		docNum = DocNum,
		// The import finds a transaction of the same number (FindTransaction) by its document number.
		TransactionNumber = DocNum,
		// FindTransaction finds a booking by its number, and the bookings are ordered by it (OnAT).
		DocumentFID = DocNum,
		[TzField("DocumentNumber", TzFieldType.Integer0)]
		DocumentNumber,
		[TzField("DTimeOfLastChange", TzFieldType.DateTime)]
		DTimeOfLastChange,
		[TzField("editorID", TzFieldType.Integer1m)]
		editorID,
		Emitted,
		Empty,
		[TzField("enumBelegDatum", TzFieldType.DateTime)]
		enumBelegDatum,
		[TzField("enumCounter", TzFieldType.Integer0)]
		enumCounter,
		[TzField("enumGroup", TzFieldType.String)]
		enumGroup,
		[TzField("enumTransactionType", TzFieldType.Integer0)]
		enumTransactionType,
		Fd0,
		FID,
		FiscalPeriodFID,
		[TzField("FiscalYearFID", TzFieldType.Integer1m)]
		FiscalYearFID,
		fiscalYearFID = FiscalYearFID,
		FiscalYear = FiscalYearFID,
		FiscalYearID = FiscalYearFID,
		Fkey_FiscalYear = FiscalYearFID,
		Fk1,
		// The type of the transaction's first debit account (a reversal takes balance sheet accounts only).
		[TzField("Fkey_DebitAccount", TzFieldType.Integer0)]
		[TzReference("Fkey_DebitAccount", "(SELECT TOP 1 A.[AccTypeFID] FROM [Posting] P, [Account] A WHERE P.[TransactionFID] = <?> AND P.[IsDebit] = 1 AND A.[AccountID] = P.[AccountFID] ORDER BY P.[PostingIndex])", TzTransactionFilter.TransactionID, TzTransactionFilter.TransactionID)]
		Fkey_DebitAccount,
		[TzField("Fkey_ReversedTransaction", TzFieldType.Integer0)]
		Fkey_ReversedTransaction,
		Fkey_User,
		[TzField("HasDocument", TzFieldType.False)]
		HasDocument,
		[TzField("isClientVerify", TzFieldType.False)]
		isClientVerify,
		[TzField("IsDeleted", TzFieldType.False)]
		IsDeleted,
		isDeleted = IsDeleted,
		DeletedFlag = IsDeleted,
		[TzField("IsEntryDeleted", TzFieldType.False)]
		IsEntryDeleted,
		IsLocked,
		[TzField("isPosted", TzFieldType.False)]
		isPosted,
		IsConfirmed = isPosted,
		IsSAPApproved,
		[TzField("IsSimulation", TzFieldType.False)]
		IsSimulation,
		IsTemp,
		[TzField("IsTotalAmount", TzFieldType.False)]
		IsTotalAmount,
		[TzField("LastChangedBy", TzFieldType.DateTime)]
		LastChangedBy,
		ModifierID,
		[TzField("ModifyDate", TzFieldType.DateTime)]
		ModifyDate,
		[TzField("ModifyDatetime", TzFieldType.DateTime)]
		ModifyDatetime,
		[TzField("ModifyDateTXD", TzFieldType.DateTime)]
		ModifyDateTXD,
		[TzField("Number", TzFieldType.Integer0)]
		Number,
		NumberRange01Applied,
		NumberSuffix,
		[TzField("NumRangeFID", TzFieldType.Integer1m)]
		NumRangeFID,
		NumberRangeFID = NumRangeFID,
		NumRangeID = NumRangeFID,
		OpNum,
		[TzField("OTRNumber", TzFieldType.Integer0)]
		OTRNumber,
		Priority,
		SecondUpdateDate,
		SecondUserID,
		TransactionSetID,
		[TzField("TransactionTextID", TzFieldType.Integer1m)]
		TransactionTextID,
		[TzField("TransactionTypeFID", TzFieldType.Integer1m)]
		TransactionTypeFID,
		transactionTypeFID = TransactionTypeFID,
		TransactionType = TransactionTypeFID,
		transactionType = TransactionTypeFID,
		TransactionTypeEnum = TransactionTypeFID,
		Type = TransactionTypeFID,
		ReleaseStatus = TransactionTypeFID,
		[TzField("UserFID1", TzFieldType.Integer0)]
		UserFID1,
		Year
	}
}
