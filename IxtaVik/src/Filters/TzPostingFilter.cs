namespace IxtaVik
{
	[TzSetupTable(TzTable.Posting)]
	public enum TzPostingFilter
	{
		[TzField("PostingID", TzFieldType.Integer1m)]
		PostingID,
		ID = PostingID,
		[TzField("Account", TzFieldType.Integer0)]
		Account,
		[TzField("AccountFID", TzFieldType.Integer1m)]
		AccountFID,
		Account_FID = AccountFID,
		accountFID = AccountFID,
		ceAccountFID = AccountFID,
		// The account statement (OnAT.GetStatement) lists a posting under its account (MainAccountFID) and
		// its VAT part under its VAT account (CounterAccountFID).
		MainAccountFID = AccountFID,
		[TzField("Account_IsDebitAccount", TzFieldType.False)]
		Account_IsDebitAccount,
		[TzField("Account_NetAmountInConvertedCurrency", TzFieldType.Decimal0)]
		Account_NetAmountInConvertedCurrency,
		[TzField("Account_NetAmountInForeignCurrency", TzFieldType.Decimal0)]
		Account_NetAmountInForeignCurrency,
		[TzField("Account_NetAmountInInvoiceCurrency", TzFieldType.Decimal0)]
		Account_NetAmountInInvoiceCurrency,
		[TzField("accountCreditFID", TzFieldType.Integer1m)]
		accountCreditFID,
		[TzField("accountDebitFID", TzFieldType.Integer1m)]
		accountDebitFID,
		[TzField("AccountID", TzFieldType.Integer1m)]
		AccountID,
		[TzField("AcctSentenceID", TzFieldType.Integer1m)]
		AcctSentenceID,
		[TzField("AfterOpenItem", TzFieldType.False)]
		AfterOpenItem,
		All,
		[TzField("Amount", TzFieldType.Decimal0)]
		Amount,
		// The reversal without swapped sides (OnAT.bllReverseTransaction) negates the booked amounts by these names.
		localNetAmount = Amount,
		AMOUNT = Amount,
		amount = Amount,
		PostingMoneyAmount = Amount,
		// A cost centre's postings (GetCCPostings) read the amount, its side and its cost centre by these names.
		AmountNC = Amount,
		// The transactions' export (GetTransactionsForExport) reads the amounts as LocalCurrencyAmount and ForeignCurrencyAmount.
		LocalCurrencyAmount = Amount,
		[TzField("AmountFlag", TzFieldType.False)]
		AmountFlag,
		[TzField("amountNBC", TzFieldType.Decimal0)]
		amountNBC,
		[TzField("amountNBCFC", TzFieldType.Decimal0)]
		amountNBCFC,
		[TzField("AmountNetPostL1", TzFieldType.Decimal0)]
		AmountNetPostL1,
		[TzField("AmountSum", TzFieldType.Decimal0)]
		AmountSum,
		[TzField("AmountVAT", TzFieldType.Decimal0)]
		AmountVAT,
		[TzField("BankAccountID", TzFieldType.Integer1m)]
		BankAccountID,
		[TzField("BaseAmount", TzFieldType.Decimal0)]
		BaseAmount,
		baseAmount = BaseAmount,
		[TzField("BDatetime", TzFieldType.SqlDateMin)]
		BDatetime,
		BookingNumber,
		[TzField("BookingText", TzFieldType.String)]
		BookingText,
		[TzField("BookSign", TzFieldType.False)]
		BookSign,
		[TzField("budgetAmount", TzFieldType.Decimal0)]
		budgetAmount,
		[TzField("BuildSpecID", TzFieldType.Integer1m)]
		BuildSpecID,
		[TzField("Calc", TzFieldType.False)]
		Calc,
		CanBeMoved,
		[TzField("CategoryItemFID", TzFieldType.Integer1m)]
		CategoryItemFID,
		[TzField("CATFID", TzFieldType.Integer1m)]
		CATFID,
		[TzField("ClosingFCurrTransID", TzFieldType.Integer1m)]
		ClosingFCurrTransID,
		[TzField("ClosingTransferID", TzFieldType.Guid)]
		ClosingTransferID,
		[TzField("ContraAccount", TzFieldType.Integer0)]
		ContraAccount,
		[TzField("ContraAccountFID", TzFieldType.Integer1m)]
		ContraAccountFID,
		ContraAccount_FID = ContraAccountFID,
		[TzField("ContraAmount", TzFieldType.Decimal0)]
		ContraAmount,
		[TzField("ContraValue", TzFieldType.Integer0)]
		ContraValue,
		[TzField("CostCenterFID", TzFieldType.Integer1m)]
		CostCenterFID,
		CostCenterID = CostCenterFID,
		[TzField("costCenterMasterFID", TzFieldType.Integer1m)]
		costCenterMasterFID,
		[TzField("CostFID", TzFieldType.Integer1m)]
		CostFID,
		[TzField("CostID", TzFieldType.Integer1m)]
		CostID,
		[TzField("Credit", TzFieldType.Decimal0)]
		Credit,
		// An invoice's postings (GetPartyInvoices) read a posting's amount on its side as DebitLC/CreditLC (FC: in its currency),
		// its VAT as VATLC/VATFC, its invoice's number as InvoiceNo and select the invoice's own postings by PostingRef (its transaction).
		[TzReference("CreditFC", "CAST(CASE WHEN <@>.[IsDebit] = 0 THEN <?> ELSE 0 END AS decimal(19,4))", TzPostingFilter.PostingID, TzPostingFilter.FCAmount)]
		CreditFC,
		[TzReference("CreditLC", "CAST(CASE WHEN <@>.[IsDebit] = 0 THEN <?> ELSE 0 END AS decimal(19,4))", TzPostingFilter.PostingID, TzPostingFilter.Amount)]
		CreditLC,
		CreditQ,
		CurrencyTotal,
		customText,
		[TzField("DateTypeFID", TzFieldType.Integer1m)]
		DateTypeFID,
		Debet,
		DebetQ,
		[TzReference("DebitFC", "CAST(CASE WHEN <@>.[IsDebit] = 1 THEN <?> ELSE 0 END AS decimal(19,4))", TzPostingFilter.PostingID, TzPostingFilter.FCAmount)]
		DebitFC,
		[TzReference("DebitLC", "CAST(CASE WHEN <@>.[IsDebit] = 1 THEN <?> ELSE 0 END AS decimal(19,4))", TzPostingFilter.PostingID, TzPostingFilter.Amount)]
		DebitLC,
		[TzField("DebitOrKredit", TzFieldType.False)]
		DebitOrKredit,
		Description,
		[TzField("Discount", TzFieldType.Decimal0)]
		Discount,
		[TzField("DiscountFlag", TzFieldType.False)]
		DiscountFlag,
		[TzField("DiscountRate", TzFieldType.Decimal0)]
		DiscountRate,
		// The posting's date, its transaction's (the party statements select it).
		[TzField("DOCDATE", TzFieldType.SqlDateMin)]
		[TzReference("DOCDATE", TzPostingFilter.TransactionFID, TzTransactionFilter.DocDate)]
		DOCDATE,
		// A cost centre's postings (GetCCPostings) read it as PostingDate and VouchDate (the booking's document date).
		PostingDate = DOCDATE,
		VouchDate = DOCDATE,
		[TzField("DocNum", TzFieldType.Integer0)]
		DocNum,
		DocnumNumeric,
		[TzField("DocPostingID", TzFieldType.Integer1m)]
		DocPostingID,
		[TzField("DocTypeID", TzFieldType.Integer1m)]
		DocTypeID,
		[TzField("DueDate", TzFieldType.SqlDateMin)]
		DueDate,
		[TzField("EmployeeFID", TzFieldType.Integer1m)]
		EmployeeFID,
		[TzField("employeeTransactionID", TzFieldType.Guid)]
		employeeTransactionID,
		Empty,
		[TzField("enumDocumentNr", TzFieldType.String)]
		enumDocumentNr,
		[TzField("enumFrnPostingQuote", TzFieldType.Decimal0)]
		enumFrnPostingQuote,
		[TzField("enumFrnPostingValue", TzFieldType.Decimal0)]
		enumFrnPostingValue,
		[TzField("enumIsDebitAccount", TzFieldType.False)]
		enumIsDebitAccount,
		[TzField("enumIsParity", TzFieldType.False)]
		enumIsParity,
		[TzField("enumLink", TzFieldType.Guid)]
		enumLink,
		[TzField("enumPosition", TzFieldType.Integer0)]
		enumPosition,
		[TzField("enumPostingNr", TzFieldType.Integer0)]
		enumPostingNr,
		[TzField("enumPostingQuote", TzFieldType.Decimal0)]
		enumPostingQuote,
		[TzField("enumPostingType", TzFieldType.Integer0)]
		enumPostingType,
		[TzField("ERPPostingOrderNumber", TzFieldType.Integer0)]
		ERPPostingOrderNumber,
		[TzField("exchangeAmount", TzFieldType.Decimal0)]
		exchangeAmount,
		[TzField("ExchangeRate", TzFieldType.Decimal0)]
		ExchangeRate,
		PostingRate = ExchangeRate,
		[TzField("ExRate", TzFieldType.Decimal0)]
		ExRate,
		[TzField("FCAmount", TzFieldType.Decimal0)]
		FCAmount,
		FcAmount = FCAmount,
		sourceNetCurrencyAmount = FCAmount,
		fcAmount = FCAmount,
		AmountFC = FCAmount,
		amountFC = FCAmount,
		PostingForeignAmount = FCAmount,
		ForeignCurrencyAmount = FCAmount,
		[TzField("fcValuatedAmount", TzFieldType.Decimal0)]
		fcValuatedAmount,
		[TzField("Fkey_VAT", TzFieldType.Integer0)]
		Fkey_VAT,
		[TzField("Gid", TzFieldType.Guid)]
		Gid,
		[TzField("Guid", TzFieldType.Guid)]
		Guid,
		guid = Guid,
		hasForeignCurrency,
		[TzField("InvenTableOwnerFID", TzFieldType.Integer1m)]
		InvenTableOwnerFID,
		InventarySerial,
		Invoice,
		[TzField("invoiceBalanceCreation", TzFieldType.Integer0)]
		invoiceBalanceCreation,
		[TzField("invoiceBalanceFID", TzFieldType.Guid)]
		invoiceBalanceFID,
		[TzField("INVOICECURRENCYUNIT", TzFieldType.Decimal0)]
		INVOICECURRENCYUNIT,
		[TzField("InvoiceFID", TzFieldType.Guid)]
		InvoiceFID,
		ceInvoice_FID = InvoiceFID,
		[TzField("InvoiceGuid", TzFieldType.Guid)]
		InvoiceGuid,
		[TzField("InvoiceID", TzFieldType.Guid)]
		InvoiceID,
		[TzReference("InvoiceNo", TzPostingFrnFilter.InvoiceID, TzInvoiceFilter.InvoiceNum)]
		InvoiceNo,
		[TzField("InvoiceNum", TzFieldType.Integer0)]
		InvoiceNum,
		[TzField("INVOICEPAYMENTACCOUNTFID", TzFieldType.Integer1m)]
		INVOICEPAYMENTACCOUNTFID,
		[TzField("INVOICERATE", TzFieldType.Decimal0)]
		INVOICERATE,
		[TzField("IsCash", TzFieldType.False)]
		IsCash,
		[TzField("IsCFPosting", TzFieldType.False)]
		IsCFPosting,
		[TzField("isCostCenterLineTransaction", TzFieldType.False)]
		isCostCenterLineTransaction,
		[TzField("IsCounterpart", TzFieldType.False)]
		IsCounterpart,
		[TzField("IsCreditMarker", TzFieldType.False)]
		IsCreditMarker,
		[TzField("IsDebit", TzFieldType.False)]
		IsDebit,
		ISDEBIT = IsDebit,
		isDebit = IsDebit,
		accountDC = IsDebit,
		debitFlag = IsDebit,
		// The invoice calculator reads a posting's side by this name (a debtor invoice's posting is a debit).
		CreditDebitInd = IsDebit,
		[TzField("IsExcluded", TzFieldType.False)]
		IsExcluded,
		[TzField("IsInvisible", TzFieldType.False)]
		IsInvisible,
		[TzField("IsPayment", TzFieldType.False)]
		IsPayment,
		[TzField("isTaxTransaction", TzFieldType.False)]
		isTaxTransaction,
		ItemDescription,
		[TzField("KindItemFID", TzFieldType.Integer1m)]
		KindItemFID,
		LngxType,
		[TzField("LockFlag", TzFieldType.False)]
		LockFlag,
		[TzField("LodgementFID", TzFieldType.Integer1m)]
		LodgementFID,
		MainGroupUnit,
		[TzField("MeasurementUnitFID", TzFieldType.Integer1m)]
		MeasurementUnitFID,
		[TzField("MODIFYDATE", TzFieldType.SqlDateMin)]
		MODIFYDATE,
		[TzField("MultiPostingGUID", TzFieldType.Guid)]
		MultiPostingGUID,
		[TzField("NetRevenue", TzFieldType.Decimal0)]
		NetRevenue,
		[TzField("NetRevenueForeignCurrency", TzFieldType.Decimal0)]
		NetRevenueForeignCurrency,
		[TzField("OffAccountFID", TzFieldType.Integer1m)]
		OffAccountFID,
		[TzField("OpenGrossAmount", TzFieldType.Decimal0)]
		OpenGrossAmount,
		[TzField("OpenItem", TzFieldType.Decimal0)]
		OpenItem,
		OperType,
		[TzField("OposAmount", TzFieldType.Decimal0)]
		OposAmount,
		[TzField("OposAmountSum", TzFieldType.Decimal0)]
		OposAmountSum,
		[TzField("OposFCurrTransactFID", TzFieldType.Integer1m)]
		OposFCurrTransactFID,
		[TzField("OppIncomeTypeFID", TzFieldType.Integer1m)]
		OppIncomeTypeFID,
		[TzField("PartyComponentID", TzFieldType.Integer1m)]
		PartyComponentID,
		// A posting's party is its invoice's (as TzPostingFrnFilter.PartyFID), which the payment details read (partyFID).
		[TzReference("PartyFID", TzPostingFrnFilter.InvoiceID, TzInvoiceFilter.PartyFID)]
		[TzField("PartyFID", TzFieldType.Integer1m)]
		PartyFID,
		PartyGroup,
		PaymentDiscountMaxPaymentDeliveryDays,
		[TzField("PaymentDiscountMaxValueDate", TzFieldType.SqlDateMin)]
		PaymentDiscountMaxValueDate,
		[TzField("PaymentFID", TzFieldType.Guid)]
		PaymentFID,
		[TzField("PmtAmount", TzFieldType.Decimal0)]
		PmtAmount,
		[TzField("PmtRate", TzFieldType.Decimal0)]
		PmtRate,
		[TzField("PostingGuid", TzFieldType.Guid)]
		PostingGuid,
		[TzField("PostingIndex", TzFieldType.Integer0)]
		PostingIndex,
		POSTINGINDEX = PostingIndex,
		postingIndex = PostingIndex,
		PostingNarration,
		PostingNumber,
		PostingOrder,
		[TzField("TransactionFID", TzFieldType.Guid)]
		PostingRef,
		PostingSide,
		PostingSortIndex,
		[TzField("PostingStatusID", TzFieldType.Integer1m)]
		PostingStatusID,
		PostingText,
		[TzField("PostingTotal", TzFieldType.Decimal0)]
		PostingTotal,
		[TzField("PostingTotalForeignCurrency", TzFieldType.Decimal0)]
		PostingTotalForeignCurrency,
		[TzField("PostingTransactionOrderID", TzFieldType.Guid)]
		PostingTransactionOrderID,
		[TzField("PostingTypeFID", TzFieldType.Integer1m)]
		PostingTypeFID,
		POSTINGTYPEFID = PostingTypeFID,
		PostingTypeIndex,
		[TzField("PreviousPostingGuid", TzFieldType.Guid)]
		PreviousPostingGuid,
		[TzField("ProductFID", TzFieldType.Integer1m)]
		ProductFID,
		[TzField("ProjectFID", TzFieldType.Integer1m)]
		ProjectFID,
		[TzField("Quantity", TzFieldType.Decimal0)]
		Quantity,
		quantity = Quantity,
		[TzField("RelBillFID", TzFieldType.Guid)]
		RelBillFID,
		[TzField("Reversed", TzFieldType.False)]
		Reversed,
		[TzField("reversedDebit", TzFieldType.False)]
		reversedDebit,
		Sapf,
		sequence,
		shouldNeverBeVisible,
		[TzField("SummaryType_FID", TzFieldType.Integer1m)]
		SummaryType_FID,
		Tag,
		[TzField("TaxCodeFID", TzFieldType.Integer1m)]
		TaxCodeFID,
		[TzField("TaxGroupFID", TzFieldType.Integer1m)]
		TaxGroupFID,
		[TzField("TaxPercent", TzFieldType.Decimal0)]
		TaxPercent,
		[TzField("taxSettingsFID", TzFieldType.Integer1m)]
		taxSettingsFID,
		[TzField("TaxType", TzFieldType.Integer0)]
		TaxType,
		Text,
		Transaction,
		[TzField("TransactionAmountVAT", TzFieldType.Decimal0)]
		TransactionAmountVAT,
		[TzField("TransactionFID", TzFieldType.Guid)]
		TransactionFID,
		TRANSACTIONFID = TransactionFID,
		transactionFID = TransactionFID,
		ceTransactionFID = TransactionFID,
		// A payment's postings, by which an order pays it: a payment and its transaction have one ID (SavePayment).
		PaymentID = TransactionFID,
		TransactionID = TransactionFID,
		TransactionGuid = TransactionFID,
		Fkey_Transaction = TransactionFID,
		// The payment reports select a payment's postings by linkID.
		linkID = TransactionFID,
		[TzField("TransactionRecord", TzFieldType.Integer0)]
		TransactionRecord,
		TransactionTextDefault,
		transactionType,
		[TzField("UomFID", TzFieldType.Integer1m)]
		UomFID,
		Usage,
		Value,
		[TzField("ValueBalance", TzFieldType.Decimal0)]
		ValueBalance,
		ValueBalanceClient,
		ValueClient,
		[TzField("valueDate", TzFieldType.SqlDateMin)]
		valueDate,
		[TzField("VATAccountFID", TzFieldType.Integer1m)]
		VATAccountFID,
		VATAccount_FID = VATAccountFID,
		VatAccountFID = VATAccountFID,
		CounterAccountFID = VATAccountFID,
		[TzField("VATAmount", TzFieldType.Decimal0)]
		VATAmount,
		VATAMOUNT = VATAmount,
		VatAmount = VATAmount,
		localGrossAmount = VATAmount,
		VATCalculationMode,
		VATCode,
		VatCode = VATCode,
		[TzField("VATFCAmount", TzFieldType.Decimal0)]
		VATFC,
		[TzField("VATFCAmount", TzFieldType.Decimal0)]
		VATFCAmount,
		VatFCAmount = VATFCAmount,
		VatFcAmount = VATFCAmount,
		[TzField("vatFID", TzFieldType.Integer1m)]
		vatFID,
		VATFID = vatFID,
		// The posting's VAT code, as the VAT control report names it.
		VatPostingFID = vatFID,
		[TzField("VatID", TzFieldType.Integer1m)]
		VatID,
		VATID = VatID,
		[TzField("VATAmount", TzFieldType.Decimal0)]
		VATLC,
		[TzField("VATPercent", TzFieldType.Decimal0)]
		VATPercent,
		[TzField("VATQuote", TzFieldType.Decimal0)]
		VATQuote,
		[TzField("VATRate", TzFieldType.Decimal0)]
		VATRate,
		VatRate = VATRate,
		VATType,
		VATValue,
		[TzField("VATValueBalance", TzFieldType.Decimal0)]
		VATValueBalance,
		VATValueBalanceClient,
		VATValueClient,
		[TzField("VDatetime", TzFieldType.SqlDateMin)]
		VDatetime,
		// A posting's invoice, party and currency as a payment's detail reads them (OnPayment.GetPaymentDetail) from the
		// postings the payment reports select (All).
		[TzReference("invoiceAmount", TzPostingFilter.InvoiceFID, TzInvoiceFilter.TotalAmount)]
		invoiceAmount,
		[TzReference("invoiceDate", TzPostingFilter.InvoiceFID, TzInvoiceFilter.InvoiceDate)]
		invoiceDate,
		[TzReference("invoiceDueDate", TzPostingFilter.InvoiceFID, TzInvoiceFilter.DueDate)]
		invoiceDueDate,
		[TzReference("invoiceText", TzPostingFilter.InvoiceFID, TzInvoiceFilter.Text)]
		invoiceText,
		[TzReference("freeInvoiceNum", TzPostingFilter.InvoiceFID, TzInvoiceFilter.FreeInvoiceNum)]
		freeInvoiceNum,
		[TzReference("payslipCode", TzPostingFilter.InvoiceFID, TzInvoiceFilter.PayslipCode)]
		payslipCode,
		[TzReference("partyNum", TzPostingFrnFilter.PartyFID, TzPartyFilter.PartyNum)]
		partyNum,
		[TzReference("freePartyNum", TzPostingFrnFilter.PartyFID, TzPartyFilter.freePartyNum)]
		freePartyNum,
		[TzReference("partyName", TzPostingFrnFilter.PartyFID, TzPartyFilter.Name)]
		partyName,
		[TzReference("partyShortName", TzPostingFrnFilter.PartyFID, TzPartyFilter.shortName)]
		partyShortName,
		[TzReference("currencyCode", TzPostingFilter.AccountFID, TzAccountFrnFilter.CurrencyCode)]
		currencyCode,
		[TzReference("currencyUnit", TzPostingFilter.AccountFID, TzAccountFilter.currencyUnit)]
		currencyUnit
	}
}
