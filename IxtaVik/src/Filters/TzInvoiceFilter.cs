namespace IxtaVik
{
	[TzSetupTable(TzTable.Invoice)]
	public enum TzInvoiceFilter
	{
		[TzField("InvoiceID", TzFieldType.Guid)]
		InvoiceID,
		invoiceID = InvoiceID,
		ID = InvoiceID,
		Id = InvoiceID,
		GUID = InvoiceID,
		InvoiceFID = InvoiceID,
		ceFID = InvoiceID,
		FID = InvoiceID,
		// The payment's invoice list (SelectInvoicesForJoker) finds the invoices by their key as Pk1.
		Pk1 = InvoiceID,
		[TzField("AccessArea", TzFieldType.Integer0)]
		AccessArea,
		// The pay method the invoice was saved with, by which GeneratePayment finds the payment's pay method.
		AccountFID = PayMethodFID,
		// The invoice's account is its pay method's (the invoice import checks the postings against it); the payment
		// books the invoice's open amount on it.
		[TzReference("AccountFID", TzInvoiceFilter.PayMethodFID, TzPayMethodFilter.AccountFID)]
		accountFID = AccessArea + 1,
		accruals,
		Active,
		[TzField("AdrID", TzFieldType.Integer1m)]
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
		[TzField("authorizerFID", TzFieldType.Integer1m)]
		authorizerFID,
		[TzField("balance", TzFieldType.Decimal0, TzCriteriaFilter.invoice_ConfirmedBalance)]
		Balance,
		barCode,
		[TzField("BaseVal", TzFieldType.Decimal0)]
		BaseVal,
		[TzField("CantBePaid", TzFieldType.Integer0)]
		CantBePaid,
		[TzField("CashBookType", TzFieldType.Integer0)]
		CashBookType,
		[TzField("ceChangeDate", TzFieldType.DateTime)]
		ceChangeDate,
		[TzField("ceChangedByUserFID", TzFieldType.Integer1m)]
		ceChangedByUserFID,
		[TzField("ceCreateDate", TzFieldType.DateTime)]
		ceCreateDate,
		[TzField("ceCreatedByUserFID", TzFieldType.Integer1m)]
		ceCreatedByUserFID,
		ceLastReminderText,
		[TzField("cePrePaymentAccountFID", TzFieldType.Integer1m)]
		cePrePaymentAccountFID,
		[TzField("ceReminderFID", TzFieldType.Integer1m)]
		ceReminderFID,
		[TzField("ceResponsibleUserFID", TzFieldType.Integer1m)]
		ceResponsibleUserFID,
		ChangedBy,
		Client,
		[TzField("ClientFID", TzFieldType.Integer1m), TzJoin(TzClientFilter.ID)]
		ClientFID,
		clientFID = ClientFID,
		ceClientFID = ClientFID,
		// The invoice calculator (TzInvoiceCalculator) selects a client's invoices by this name.
		CompanyID = ClientFID,
		ClientID = ClientFID,
		ClientId = ClientID,
		ClientReference = 29,
		[TzField("ContraAccount", TzFieldType.Integer0)]
		ContraAccount,
		[TzField("CreationTime", TzFieldType.SqlDateMin)]
		CreationTime,
		Creator,
		[TzField("CreatorFID", TzFieldType.Integer1m)]
		CreatorFID,
		// A party's invoices (GetPartyInvoices, GetPartyDetail) read the invoice's amount as CreditLC, DebitLC and DebitFC, its number as InvoiceNo.
		[TzField("TotalAmount", TzFieldType.Decimal0)]
		CreditLC,
		[TzField("CreditorFID", TzFieldType.Integer1m)]
		CreditorFID,
		[TzField("CurrencyFID", TzFieldType.Integer1m)]
		CurrencyFID,
		[TzField("CustomerPaydate", TzFieldType.Date)]
		CustomerPaydate,
		[TzField("Date", TzFieldType.Date)]
		Date,
		[TzField("DateUntil", TzFieldType.Date)]
		DateUntil,
		[TzField("TotalAmountFC", TzFieldType.Decimal0)]
		DebitFC,
		[TzField("TotalAmount", TzFieldType.Decimal0)]
		DebitLC,
		DebitorPersonReference,
		// The invoice's party, by which GeneratePayment tells one party's invoices from several parties'.
		DebtorFID = PartyFID,
		[TzField("DocDate", TzFieldType.SqlDateMin)]
		DocDate = DebitorPersonReference + 2,
		[TzField("DueDate", TzFieldType.SqlDateMin)]
		DueDate,
		dueDate = DueDate,
		ceDueDate = DueDate,
		// The date the invoice is to be paid (the revaluation orders by it; the payment's invoice list adds its own paymentDate).
		paymentDate = DueDate,
		Empty,
		EnumPersonRole,
		[TzField("ESRPostalAccount", TzFieldType.Integer0)]
		ESRPostalAccount,
		ESRReference,
		[TzField("ExchangeRate", TzFieldType.Decimal0)]
		ExchangeRate,
		exchangeRate = ExchangeRate,
		ceCurrencyRate = ExchangeRate,
		[TzField("ExRate", TzFieldType.Decimal0)]
		ExRate,
		[TzField("Fd4", TzFieldType.False)]
		Fd4,
		// The document migration and sync select the client's invoices by this name.
		FirmFID = ClientFID,
		[TzField("FiscalYearEndDate", TzFieldType.SqlDateMin)]
		FiscalYearEndDate = Fd4 + 2,
		FreeInvoiceNum,
		freeInvoiceNum = FreeInvoiceNum,
		ceInvoiceFreeNum = FreeInvoiceNum,
		InvoiceFreeNum = FreeInvoiceNum,
		InvoiceFreeNumber = FreeInvoiceNum,
		[TzField("GrossAmount", TzFieldType.Decimal0)]
		GrossAmount,
		[TzField("HasDocument", TzFieldType.False)]
		HasDocument,
		IBDCode,
		[TzField("InsertDate", TzFieldType.SqlDateMin)]
		InsertDate,
		Invoice,
		InvoiceCode,
		[TzField("InvoiceDate", TzFieldType.SqlDateMin)]
		InvoiceDate,
		invoiceDate = InvoiceDate,
		ceInvoiceDate = InvoiceDate,
		// The invoice calculator selects the invoices of the fiscal year by their document's date.
		DocumentDate = InvoiceDate,
		[TzField("InvoiceDirection", TzFieldType.Integer0)]
		InvoiceDirection,
		[TzField("InvoiceNum", TzFieldType.Integer0)]
		InvoiceNo,
		[TzField("InvoiceNum", TzFieldType.Integer0)]
		InvoiceNum,
		invoiceNum = InvoiceNum,
		InvoiceNumber = InvoiceNum,
		ceInvoiceNum = InvoiceNum,
		InvoiceText,
		[TzField("InvoiceTotal", TzFieldType.Decimal0)]
		InvoiceTotal,
		[TzField("InvoiceType", TzFieldType.Integer0)]
		InvoiceType,
		[TzField("IsAccounting", TzFieldType.False)]
		IsAccounting,
		[TzField("IsCancellation", TzFieldType.False)]
		IsCancellation,
		[TzField("IsCreatedFromDMS", TzFieldType.False)]
		IsCreatedFromDMS,
		[TzField("IsDeleted", TzFieldType.False)]
		IsDeleted,
		isDeleted = IsDeleted,
		// The import marks a replaced invoice deleted by this name.
		ceIsTempID = IsDeleted,
		DeletedFlag = IsDeleted,
		MarkedToDelete = IsDeleted,
		// A party's figures (GetPartyDetail) leave out the deleted invoices by this name.
		CeasedInd = IsDeleted,
		[TzField("IsDocVoid", TzFieldType.Integer0)]
		IsDocVoid,
		[TzField("IsOpeningEntry", TzFieldType.False)]
		IsOpeningEntry,
		[TzField("IsReversal", TzFieldType.Integer0)]
		IsReversal,
		[TzField("IsStorno", TzFieldType.False)]
		IsStorno,
		[TzField("MutationDate", TzFieldType.SqlDateMin)]
		MutationDate,
		[TzField("MutatorFID", TzFieldType.Integer1m)]
		MutatorFID,
		[TzField("NoESR", TzFieldType.False)]
		NoESR,
		None,
		[TzField("OpenGrossAmount", TzFieldType.Decimal0)]
		OpenGrossAmount,
		[TzField("OriginalPayslipCode", TzFieldType.String)]
		OriginalPayslipCode,
		Other,
		[TzField("OutputMethodID", TzFieldType.Integer1m)]
		OutputMethodID,
		[TzField("PartyFID", TzFieldType.Integer1m), TzJoin(TzPartyFilter.ID)]
		PartyFID,
		partyFID = PartyFID,
		cePartyNum = PartyFID,
		PartyName1,
		[TzField("PayMethodFID", TzFieldType.Integer1m)]
		PayMethodFID,
		payMethodFID = PayMethodFID,
		cePayMethodFID = PayMethodFID,
		PaymentMethodFID = PayMethodFID,
		[TzField("PayRate", TzFieldType.Decimal0)]
		PayRate,
		PayslipCode,
		PAYSLIPCODE = PayslipCode,
		payslipCode = PayslipCode,
		ceEROBlackBoxList = PayslipCode,
		// The slip's reference by which PreparePaymentRunData finds an invoice (as ParseESR by PayslipCode).
		ReferenceNumber = PayslipCode,
		[TzField("payTermFID", TzFieldType.Integer1m)]
		payTermFID,
		cePayTermFID = payTermFID,
		[TzField("PayVal", TzFieldType.Decimal0)]
		PayVal,
		[TzField("PersonFID", TzFieldType.Integer1m)]
		PersonFID,
		[TzField("PersonRoleFID", TzFieldType.Integer1m)]
		PersonRoleFID,
		personRoleFID = PersonRoleFID,
		persRoleFID = PersonRoleFID,
		cePersonRoleFID = PersonRoleFID,
		PersonRole = PersonRoleFID,
		PersonRoleID = PersonRoleFID,
		// A bank file's credit or debit is matched against the invoices of its person role.
		CreditDebitCode = PersonRoleFID,
		// The invoice's type, sales (a debtor's) or purchase (a creditor's), by which an import numbers the invoices.
		InvoiceTypeFID = PersonRoleFID,
		// The role a party's invoices belong to (GetPartyDetail, GetTurnOver).
		BelongsTo = PersonRoleFID,
		[TzField("PID", TzFieldType.Integer1m)]
		PID,
		[TzField("PrId", TzFieldType.Integer1m)]
		PrId,
		Reference,
		[TzField("ReferenceNum", TzFieldType.Integer0)]
		ReferenceNum,
		remarks,
		// The invoice's role, by which GeneratePayment refuses a debtor's and a creditor's invoices together.
		RoleFID = PersonRoleFID,
		[TzField("SafeID", TzFieldType.Integer1m)]
		SafeID = remarks + 2,
		[TzField("Template", TzFieldType.False)]
		Template,
		[TzField("TermID", TzFieldType.Integer1m)]
		TermID,
		[TzField("TermPaydate", TzFieldType.SqlDateMin)]
		TermPaydate,
		Text,
		text = Text,
		ceBookingText = Text,
		[TzField("TotalAmount", TzFieldType.Decimal0)]
		TotalAmount,
		totalAmount = TotalAmount,
		ceBaseAmount = TotalAmount,
		[TzField("TotalAmountFC", TzFieldType.Decimal0)]
		TotalAmountFC,
		totalAmountFC = TotalAmountFC,
		ceDocAmount = TotalAmountFC,
		// A party's turnover (GetTurnOver) sums its invoices' gross amounts in the invoice currency.
		BrCreditFC = TotalAmountFC,
		[TzField("TransactionFID", TzFieldType.Guid)]
		TransactionFID,
		transactionFID = TransactionFID,
		[TzField("transactionID", TzFieldType.Integer1m)]
		transactionID,
		TypeOfInvoice,
		[TzField("userFID", TzFieldType.Integer1m)]
		userFID,
		[TzField("valuationBalance", TzFieldType.Decimal0)]
		valuationBalance,
		[TzField("valuationBalanceFC", TzFieldType.Decimal0)]
		valuationBalanceFC,
		[TzField("valueDate", TzFieldType.Date)]
		valueDate,
		[TzField("ValueInConvertedCurrency", TzFieldType.Decimal0)]
		ValueInConvertedCurrency,
		[TzField("ValueInForeignCurrency", TzFieldType.Decimal0)]
		ValueInForeignCurrency,
		valueOfSettlementValuta,
		// The VAT of the invoice's booking (its transaction's postings).
		[TzField("VATFC", TzFieldType.Decimal0), TzReference("VATFC", "CAST(IsNull((SELECT SUM(p.[VATFCAmount]) FROM [Posting] p WHERE p.[TransactionFID] = <?>), 0) AS decimal(19,4))", TzInvoiceFilter.InvoiceID, TzInvoiceFilter.InvoiceID)]
		VATFC,
		[TzField("VATLC", TzFieldType.Decimal0), TzReference("VATLC", "CAST(IsNull((SELECT SUM(p.[VATAmount]) FROM [Posting] p WHERE p.[TransactionFID] = <?>), 0) AS decimal(19,4))", TzInvoiceFilter.InvoiceID, TzInvoiceFilter.InvoiceID)]
		VATLC,
		// The invoice calculator leaves out a replaced (deleted) invoice by this name.
		Versioned = IsDeleted
	}
}
