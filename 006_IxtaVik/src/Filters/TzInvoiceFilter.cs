namespace IxtaVik
{
	[TzSetupTable(TzTable.Invoice)]
	public enum TzInvoiceFilter
	{
		InvoiceID,
		invoiceID = InvoiceID,
		ID = InvoiceID,
		Id = InvoiceID,
		[TzField("AccessArea", TzFieldType.Integer0)]
		AccessArea,
		[TzField("AccountFID", TzFieldType.Integer1m)]
		AccountFID,
		accountFID = AccountFID,
		accruals,
		Active,
		AdrID,
		All,
		[TzField("Amount", TzFieldType.Decimal0)]
		Amount,
		amount = Amount,
		[TzField("AmountBrutto", TzFieldType.Decimal0)]
		AmountBrutto,
		[TzField("amountFC", TzFieldType.Decimal0)]
		amountFC,
		Authorized,
		authorizerFID,
		Balance,
		barCode,
		[TzField("BaseVal", TzFieldType.Decimal0)]
		BaseVal,
		BelongsTo,
		BrCreditFC,
		CantBePaid,
		[TzField("CashBookType", TzFieldType.Integer0)]
		CashBookType,
		CeasedInd,
		[TzField("ceBaseAmount", TzFieldType.Decimal0)]
		ceBaseAmount,
		[TzField("ceBookingText", TzFieldType.String)]
		ceBookingText,
		[TzField("ceChangeDate", TzFieldType.DateTime)]
		ceChangeDate,
		[TzField("ceChangedByUserFID", TzFieldType.Integer1m)]
		ceChangedByUserFID,
		ceClientFID,
		[TzField("ceCreateDate", TzFieldType.DateTime)]
		ceCreateDate,
		[TzField("ceCreatedByUserFID", TzFieldType.Integer1m)]
		ceCreatedByUserFID,
		[TzField("ceCurrencyRate", TzFieldType.Decimal0)]
		ceCurrencyRate,
		[TzField("ceDocAmount", TzFieldType.Decimal0)]
		ceDocAmount,
		[TzField("ceDueDate", TzFieldType.DateTime)]
		ceDueDate,
		[TzField("ceEROBlackBoxList", TzFieldType.String)]
		ceEROBlackBoxList,
		ceFID,
		[TzField("ceInvoiceDate", TzFieldType.Date)]
		ceInvoiceDate,
		[TzField("ceInvoiceFreeNum", TzFieldType.String)]
		ceInvoiceFreeNum,
		[TzField("ceInvoiceNum", TzFieldType.Integer0)]
		ceInvoiceNum,
		[TzField("ceIsTempID", TzFieldType.False)]
		ceIsTempID,
		ceLastReminderText,
		[TzField("cePartyNum", TzFieldType.Integer0)]
		cePartyNum,
		[TzField("cePayMethodFID", TzFieldType.Integer1m)]
		cePayMethodFID,
		[TzField("cePayTermFID", TzFieldType.Integer1m)]
		cePayTermFID,
		[TzField("cePersonRoleFID", TzFieldType.Integer1m)]
		cePersonRoleFID,
		[TzField("cePrePaymentAccountFID", TzFieldType.Integer1m)]
		cePrePaymentAccountFID,
		[TzField("ceReminderFID", TzFieldType.Integer1m)]
		ceReminderFID,
		[TzField("ceResponsibleUserFID", TzFieldType.Integer1m)]
		ceResponsibleUserFID,
		ChangedBy,
		Client,
		ClientFID,
		clientFID = ClientFID,
		ClientID,
		ClientId = ClientID,
		ClientReference,
		CompanyID,
		[TzField("ContraAccount", TzFieldType.Integer0)]
		ContraAccount,
		CreationTime,
		Creator,
		[TzField("CreatorFID", TzFieldType.Integer1m)]
		CreatorFID,
		CreditDebitCode,
		CreditLC,
		CreditorFID,
		CurrencyFID,
		[TzField("CustomerPaydate", TzFieldType.Date)]
		CustomerPaydate,
		[TzField("Date", TzFieldType.Date)]
		Date,
		[TzField("DateUntil", TzFieldType.Date)]
		DateUntil,
		DebitFC,
		DebitLC,
		DebitorPersonReference,
		[TzField("DebtorFID", TzFieldType.Integer1m)]
		DebtorFID,
		DeletedFlag,
		DocDate,
		DocumentDate,
		DueDate,
		dueDate = DueDate,
		Empty,
		EnumPersonRole,
		ESRPostalAccount,
		ESRReference,
		[TzField("ExchangeRate", TzFieldType.Decimal0)]
		ExchangeRate,
		exchangeRate = ExchangeRate,
		[TzField("ExRate", TzFieldType.Decimal0)]
		ExRate,
		[TzField("Fd4", TzFieldType.False)]
		Fd4,
		[TzField("FID", TzFieldType.Guid)]
		FID,
		FirmFID,
		FiscalYearEndDate,
		FreeInvoiceNum,
		freeInvoiceNum = FreeInvoiceNum,
		GrossAmount,
		GUID,
		[TzField("HasDocument", TzFieldType.False)]
		HasDocument,
		IBDCode,
		InsertDate,
		Invoice,
		InvoiceCode,
		InvoiceDate,
		invoiceDate = InvoiceDate,
		[TzField("InvoiceDirection", TzFieldType.Integer0)]
		InvoiceDirection,
		InvoiceFID,
		[TzField("InvoiceFreeNum", TzFieldType.String)]
		InvoiceFreeNum,
		InvoiceFreeNumber,
		InvoiceNo,
		[TzField("InvoiceNum", TzFieldType.Integer0)]
		InvoiceNum,
		invoiceNum = InvoiceNum,
		[TzField("InvoiceNumber", TzFieldType.Integer0)]
		InvoiceNumber,
		InvoiceText,
		[TzField("InvoiceTotal", TzFieldType.Decimal0)]
		InvoiceTotal,
		[TzField("InvoiceType", TzFieldType.Integer0)]
		InvoiceType,
		InvoiceTypeFID,
		IsAccounting,
		[TzField("IsCancellation", TzFieldType.False)]
		IsCancellation,
		[TzField("IsCreatedFromDMS", TzFieldType.False)]
		IsCreatedFromDMS,
		[TzField("IsDeleted", TzFieldType.False)]
		IsDeleted,
		isDeleted = IsDeleted,
		IsDocVoid,
		[TzField("IsOpeningEntry", TzFieldType.False)]
		IsOpeningEntry,
		[TzField("IsReversal", TzFieldType.Integer0)]
		IsReversal,
		IsStorno,
		MarkedToDelete,
		MutationDate,
		MutatorFID,
		NoESR,
		None,
		OpenGrossAmount,
		[TzField("OriginalPayslipCode", TzFieldType.String)]
		OriginalPayslipCode,
		Other,
		OutputMethodID,
		[TzField("PartyFID", TzFieldType.Integer1m)]
		PartyFID,
		partyFID = PartyFID,
		PartyName1,
		paymentDate,
		[TzField("PaymentMethodFID", TzFieldType.Integer1m)]
		PaymentMethodFID,
		PayMethodFID,
		payMethodFID = PayMethodFID,
		PayRate,
		PayslipCode,
		PAYSLIPCODE = PayslipCode,
		payslipCode = PayslipCode,
		payTermFID,
		[TzField("PayVal", TzFieldType.Decimal0)]
		PayVal,
		[TzField("PersonFID", TzFieldType.Integer1m)]
		PersonFID,
		[TzField("PersonRole", TzFieldType.Integer0)]
		PersonRole,
		[TzField("PersonRoleFID", TzFieldType.Integer1m)]
		PersonRoleFID,
		personRoleFID = PersonRoleFID,
		persRoleFID = PersonRoleFID,
		PersonRoleID,
		[TzField("PID", TzFieldType.Integer1m)]
		PID,
		Pk1,
		PrId,
		Reference,
		ReferenceNum,
		ReferenceNumber,
		remarks,
		[TzField("RoleFID", TzFieldType.Integer1m)]
		RoleFID,
		SafeID,
		Template,
		TermID,
		TermPaydate,
		Text,
		text = Text,
		[TzField("TotalAmount", TzFieldType.Decimal0)]
		TotalAmount,
		totalAmount = TotalAmount,
		[TzField("TotalAmountFC", TzFieldType.Decimal0)]
		TotalAmountFC,
		totalAmountFC = TotalAmountFC,
		TransactionFID,
		transactionFID = TransactionFID,
		transactionID,
		TypeOfInvoice,
		userFID,
		valuationBalance,
		valuationBalanceFC,
		[TzField("valueDate", TzFieldType.Date)]
		valueDate,
		[TzField("ValueInConvertedCurrency", TzFieldType.Decimal0)]
		ValueInConvertedCurrency,
		[TzField("ValueInForeignCurrency", TzFieldType.Decimal0)]
		ValueInForeignCurrency,
		valueOfSettlementValuta,
		VATFC,
		VATLC,
		Versioned
	}
}
