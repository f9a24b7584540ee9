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
		AccountID,
		AcctSentenceID,
		AfterOpenItem,
		All,
		[TzField("Amount", TzFieldType.Decimal0)]
		Amount,
		AMOUNT = Amount,
		amount = Amount,
		AmountFlag,
		[TzField("amountNBC", TzFieldType.Decimal0)]
		amountNBC,
		[TzField("amountNBCFC", TzFieldType.Decimal0)]
		amountNBCFC,
		[TzField("AmountNC", TzFieldType.Decimal0)]
		AmountNC,
		[TzField("AmountNetPostL1", TzFieldType.Decimal0)]
		AmountNetPostL1,
		[TzField("AmountSum", TzFieldType.Decimal0)]
		AmountSum,
		AmountVAT,
		BankAccountID,
		[TzField("BaseAmount", TzFieldType.Decimal0)]
		BaseAmount,
		baseAmount = BaseAmount,
		BDatetime,
		BookingNumber,
		[TzField("BookingText", TzFieldType.String)]
		BookingText,
		[TzField("BookSign", TzFieldType.False)]
		BookSign,
		budgetAmount,
		BuildSpecID,
		Calc,
		CanBeMoved,
		CategoryItemFID,
		CATFID,
		[TzField("ceAccountFID", TzFieldType.Integer1m)]
		ceAccountFID,
		ceInvoice_FID,
		ceTransactionFID,
		ClosingFCurrTransID,
		[TzField("ClosingTransferID", TzFieldType.Guid)]
		ClosingTransferID,
		ContraAccount,
		ContraAccountFID,
		ContraAccount_FID = ContraAccountFID,
		ContraAmount,
		ContraValue,
		CostCenterFID,
		CostCenterID,
		[TzField("costCenterMasterFID", TzFieldType.Integer1m)]
		costCenterMasterFID,
		CostFID,
		CostID,
		[TzField("CounterAccountFID", TzFieldType.Integer1m)]
		CounterAccountFID,
		Credit,
		[TzField("CreditDebitInd", TzFieldType.False)]
		CreditDebitInd,
		CreditFC,
		CreditLC,
		CreditQ,
		CurrencyTotal,
		customText,
		[TzField("DateTypeFID", TzFieldType.Integer1m)]
		DateTypeFID,
		Debet,
		DebetQ,
		DebitFC,
		[TzField("debitFlag", TzFieldType.False)]
		debitFlag,
		DebitLC,
		[TzField("DebitOrKredit", TzFieldType.False)]
		DebitOrKredit,
		Description,
		Discount,
		DiscountFlag,
		DiscountRate,
		DOCDATE,
		DocNum,
		DocnumNumeric,
		DocPostingID,
		DocTypeID,
		DueDate,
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
		exchangeAmount,
		[TzField("ExchangeRate", TzFieldType.Decimal0)]
		ExchangeRate,
		ExRate,
		[TzField("FCAmount", TzFieldType.Decimal0)]
		FCAmount,
		FcAmount = FCAmount,
		fcAmount = FCAmount,
		AmountFC = FCAmount,
		amountFC = FCAmount,
		[TzField("fcValuatedAmount", TzFieldType.Decimal0)]
		fcValuatedAmount,
		[TzField("Fkey_VAT", TzFieldType.Integer0)]
		Fkey_VAT,
		ForeignCurrencyAmount,
		[TzField("Gid", TzFieldType.Guid)]
		Gid,
		[TzField("Guid", TzFieldType.Guid)]
		Guid,
		guid = Guid,
		hasForeignCurrency,
		InvenTableOwnerFID,
		InventarySerial,
		Invoice,
		[TzField("invoiceBalanceCreation", TzFieldType.Integer0)]
		invoiceBalanceCreation,
		[TzField("invoiceBalanceFID", TzFieldType.Guid)]
		invoiceBalanceFID,
		INVOICECURRENCYUNIT,
		[TzField("InvoiceFID", TzFieldType.Guid)]
		InvoiceFID,
		InvoiceGuid,
		InvoiceID,
		InvoiceNo,
		InvoiceNum,
		INVOICEPAYMENTACCOUNTFID,
		INVOICERATE,
		IsCash,
		IsCFPosting,
		isCostCenterLineTransaction,
		IsCounterpart,
		IsCreditMarker,
		[TzField("IsDebit", TzFieldType.False)]
		IsDebit,
		ISDEBIT = IsDebit,
		isDebit = IsDebit,
		accountDC = IsDebit,
		IsExcluded,
		[TzField("IsInvisible", TzFieldType.False)]
		IsInvisible,
		[TzField("IsPayment", TzFieldType.False)]
		IsPayment,
		isTaxTransaction,
		ItemDescription,
		KindItemFID,
		linkID,
		LngxType,
		LocalCurrencyAmount,
		[TzField("localGrossAmount", TzFieldType.Decimal0)]
		localGrossAmount,
		[TzField("localNetAmount", TzFieldType.Decimal0)]
		localNetAmount,
		LockFlag,
		LodgementFID,
		[TzField("MainAccountFID", TzFieldType.Integer1m)]
		MainAccountFID,
		MainGroupUnit,
		MeasurementUnitFID,
		MODIFYDATE,
		MultiPostingGUID,
		[TzField("NetRevenue", TzFieldType.Decimal0)]
		NetRevenue,
		[TzField("NetRevenueForeignCurrency", TzFieldType.Decimal0)]
		NetRevenueForeignCurrency,
		OffAccountFID,
		OpenGrossAmount,
		[TzField("OpenItem", TzFieldType.Decimal0)]
		OpenItem,
		OperType,
		[TzField("OposAmount", TzFieldType.Decimal0)]
		OposAmount,
		[TzField("OposAmountSum", TzFieldType.Decimal0)]
		OposAmountSum,
		OposFCurrTransactFID,
		OppIncomeTypeFID,
		PartyComponentID,
		PartyFID,
		PartyGroup,
		PaymentDiscountMaxPaymentDeliveryDays,
		PaymentDiscountMaxValueDate,
		PaymentFID,
		PaymentID,
		[TzField("PmtAmount", TzFieldType.Decimal0)]
		PmtAmount,
		[TzField("PmtRate", TzFieldType.Decimal0)]
		PmtRate,
		PostingDate,
		PostingForeignAmount,
		PostingGuid,
		[TzField("PostingIndex", TzFieldType.Integer0)]
		PostingIndex,
		POSTINGINDEX = PostingIndex,
		postingIndex = PostingIndex,
		PostingMoneyAmount,
		PostingNarration,
		PostingNumber,
		PostingOrder,
		PostingRate,
		PostingRef,
		PostingSide,
		PostingSortIndex,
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
		ProductFID,
		ProjectFID,
		[TzField("Quantity", TzFieldType.Decimal0)]
		Quantity,
		quantity = Quantity,
		[TzField("RelBillFID", TzFieldType.Guid)]
		RelBillFID,
		[TzField("Reversed", TzFieldType.False)]
		Reversed,
		reversedDebit,
		Sapf,
		sequence,
		shouldNeverBeVisible,
		[TzField("sourceNetCurrencyAmount", TzFieldType.Decimal0)]
		sourceNetCurrencyAmount,
		SummaryType_FID,
		Tag,
		TaxCodeFID,
		TaxGroupFID,
		TaxPercent,
		taxSettingsFID,
		[TzField("TaxType", TzFieldType.Integer0)]
		TaxType,
		Text,
		Transaction,
		TransactionAmountVAT,
		[TzField("TransactionFID", TzFieldType.Guid)]
		TransactionFID,
		TRANSACTIONFID = TransactionFID,
		transactionFID = TransactionFID,
		TransactionID = TransactionFID,
		TransactionGuid = TransactionFID,
		Fkey_Transaction = TransactionFID,
		[TzField("TransactionRecord", TzFieldType.Integer0)]
		TransactionRecord,
		TransactionTextDefault,
		transactionType,
		UomFID,
		Usage,
		Value,
		ValueBalance,
		ValueBalanceClient,
		ValueClient,
		valueDate,
		[TzField("VATAccountFID", TzFieldType.Integer1m)]
		VATAccountFID,
		VATAccount_FID = VATAccountFID,
		VatAccountFID = VATAccountFID,
		[TzField("VATAmount", TzFieldType.Decimal0)]
		VATAmount,
		VATAMOUNT = VATAmount,
		VatAmount = VATAmount,
		VATCalculationMode,
		VATCode,
		VatCode = VATCode,
		VATFC,
		[TzField("VATFCAmount", TzFieldType.Decimal0)]
		VATFCAmount,
		VatFCAmount = VATFCAmount,
		VatFcAmount = VATFCAmount,
		[TzField("vatFID", TzFieldType.Integer1m)]
		vatFID,
		VATFID = vatFID,
		VatID,
		VATID = VatID,
		VATLC,
		VATPercent,
		VatPostingFID,
		VATQuote,
		[TzField("VATRate", TzFieldType.Decimal0)]
		VATRate,
		VatRate = VATRate,
		VATType,
		VATValue,
		VATValueBalance,
		VATValueBalanceClient,
		VATValueClient,
		VDatetime,
		VouchDate
	}
}
