namespace IxtaVik
{
	[TzSetupTable(TzTable.IsDefault)]
	public enum TzIsDefaultFilter
	{
		ID,
		Acc2AdditionalExpenseVAT1InputFID,
		Acc2AdditionalExpenseVAT2InputFID,
		Acc2NonDeductibleVAT1InputFID,
		Acc2NonDeductibleVAT2InputFID,
		ADDRESS_NUMBER,
		[TzField("ApAccountFID", TzFieldType.Integer1m)]
		ApAccountFID,
		[TzField("ArAccountFID", TzFieldType.Integer1m)]
		ArAccountFID,
		Bank1FID,
		Bank2FID,
		BankAccFID,
		BankAccountFID,
		BaseCurrency,
		BILLADDRESS_FID,
		CashAccFID,
		ChargedAllowancesPayMethodFID,
		ChargedExpensesPayMethodFID,
		ChargedFeesPayMethodFID,
		ChargedRefundsPayMethodFID,
		ClearingAccFID,
		ClientFID,
		CLIENTFID = ClientFID,
		clientFID = ClientFID,
		ClientID = ClientFID,
		CLIENTID = ClientFID,
		clientID = ClientFID,
		ClientNo = ClientFID,
		// The payment reads the client's defaults by CompanyID, the session's client.
		CompanyID = ClientFID,
		// The chart reports read the client's defaults by COAFID, the session's client.
		COAFID = ClientFID,
		// The financial statement reads the client's defaults (its Ledger) by FiscalYearFID, the session's client.
		FiscalYearFID = ClientFID,
		ClientGUID = ClientFID,
		CltID,
		CounterPostingAccFID,
		CountfolioDeferredAccFID,
		CountfolioIncomingSlipAccFID,
		[TzField("CountryFID", TzFieldType.Integer1m)]
		CountryFID,
		CreditorAccountFID,
		[TzField("CreditorFID", TzFieldType.False)]
		CreditorFID,
		CreditorPayMethodFID,
		CreditorPayTermFID,
		[TzField("CREDITORSORTBYNAME", TzFieldType.False)]
		CREDITORSORTBYNAME,
		CURRENCYID,
		CurrFreeInvPurNum,
		CurrFreeInvSlsNum,
		CurrInvPurNum,
		CurrInvSlsNum,
		[TzField("DEBITORSORTBYNAME", TzFieldType.False)]
		DEBITORSORTBYNAME,
		DebtorAccountFID,
		[TzField("DebtorFID", TzFieldType.False)]
		DebtorFID,
		DebtorPayMethodFID,
		DebtorPayTermFID,
		DefaultBudget,
		// The period a budget's amounts are shown in (TzBudgetPeriods), as the budget reads it by name.
		[TzField("DefBudgetPeriodFID", TzFieldType.Integer1m)]
		DefBudgetPeriodFID,
		IsDefaultBudgetPeriodFID = DefBudgetPeriodFID,
		idfBudgetFID = DefBudgetPeriodFID,
		DefCreditorDiscountAccountFID,
		DefCreditorWriteOffAccountFID,
		[TzField("DefCurrencyFID", TzFieldType.Integer1m)]
		DefCurrencyFID,
		defCurrencyFID = DefCurrencyFID,
		// The debtors' discount and write-off accounts (the payment reads IsDefaultDebtorDiscountAccountFID and IsDefaultDebtorWriteOffAccountFID).
		[TzField("DefDebtorDiscountAccountFID", TzFieldType.Integer1m)]
		DefDebitorDiscountAccountFID,
		[TzField("DefDebtorWriteOffAccountFID", TzFieldType.Integer1m)]
		DefDebitorWriteOffAccountFID,
		DefFeeAccountFID,
		DfltCred,
		DfltDebt,
		DocumClientFID,
		Duplex,
		Empty,
		ExcludedSettings,
		ExpenseAccountFID,
		FeeSuppPayMethodCAFID,
		FeeSuppPayMethodSAFID,
		[TzField("FreeCreditorCode", TzFieldType.String)]
		FreeCreditorCode,
		[TzField("FreeDebitorCode", TzFieldType.String)]
		FreeDebitorCode,
		// The bank accounts' import writes the client's default bank account by these names (the budgets' import its budget period by idfClientFID).
		idfBankAccountFID = IsDefaultBankAccountFID,
		idfClientFID = ClientFID,
		inclSenderAddressIR = FreeDebitorCode + 3,
		Instance,
		[TzField("IsDefault", TzFieldType.Integer0)]
		IsDefault,
		isDefault = IsDefault,
		IsDefaultAccFID,
		[TzField("IsDefaultAccrualAccountFID", TzFieldType.Integer1m)]
		IsDefaultAccrualAccountFID,
		[TzField("IsDefaultBankAccountFID", TzFieldType.Integer1m)]
		IsDefaultBankAccountFID,
		[TzField("IsDefaultChargeAccountFID", TzFieldType.Integer1m)]
		IsDefaultChargeAccountFID,
		// The countries' and languages' imports write the client's default country and language by this name.
		IsDefaultClientFID = ClientFID,
		[TzField("IsDefaultControlMDISO", TzFieldType.False)]
		IsDefaultControlMDISO = IsDefaultChargeAccountFID + 2,
		[TzField("IsDefaultCountryFID", TzFieldType.Integer1m)]
		IsDefaultCountryFID,
		[TzField("IsDefaultCreditorAccountFID", TzFieldType.Integer1m)]
		IsDefaultCreditorAccountFID,
		[TzField("IsDefaultCreditorDiscountAccountFID", TzFieldType.Integer1m)]
		IsDefaultCreditorDiscountAccountFID,
		[TzField("IsDefaultCreditorPaymentTermFID", TzFieldType.Integer1m)]
		IsDefaultCreditorPaymentTermFID,
		[TzField("IsDefaultCreditorWriteOffAccountFID", TzFieldType.Integer1m)]
		IsDefaultCreditorWriteOffAccountFID,
		[TzField("IsDefaultCreditPaymentTypeFID", TzFieldType.Integer1m)]
		IsDefaultCreditPaymentTypeFID,
		[TzField("IsDefaultCurrencyFID", TzFieldType.Integer1m)]
		IsDefaultCurrencyFID,
		// The client's key currency as the financial statement, the VAT report and the party and payment defaults read it.
		CurrencyFID = IsDefaultCurrencyFID,
		CURRENCYFID = IsDefaultCurrencyFID,
		IsDefaultDebitorAccount,
		[TzField("IsDefaultDebitPaymentTypeFID", TzFieldType.Integer1m)]
		IsDefaultDebitPaymentTypeFID,
		[TzField("IsDefaultDebtorAccountFID", TzFieldType.Integer1m)]
		IsDefaultDebtorAccountFID,
		[TzField("IsDefaultDebtorDiscountAccountFID", TzFieldType.Integer1m)]
		IsDefaultDebtorDiscountAccountFID,
		[TzField("IsDefaultDebtorPartyFID", TzFieldType.Integer1m)]
		IsDefaultDebtorPartyFID,
		[TzField("IsDefaultDebtorPaymentTermFID", TzFieldType.Integer1m)]
		IsDefaultDebtorPaymentTermFID,
		[TzField("IsDefaultDebtorWriteOffAccountFID", TzFieldType.Integer1m)]
		IsDefaultDebtorWriteOffAccountFID,
		[TzField("IsDefaultDeferralAccountFID", TzFieldType.Integer1m)]
		IsDefaultDeferralAccountFID,
		[TzField("IsDefaultDiscountAccountFID", TzFieldType.Integer1m)]
		IsDefaultDiscountAccountFID,
		IsDefaultFID,
		[TzField("IsDefaultLanguageFID", TzFieldType.Integer1m)]
		IsDefaultLanguageFID,
		[TzField("IsDefaultPartyCountryFID", TzFieldType.Integer1m)]
		IsDefaultPartyCountryFID,
		[TzField("IsDefaultPartyLanguageFID", TzFieldType.Integer1m)]
		IsDefaultPartyLanguageFID,
		[TzField("IsDefaultPartyNumber", TzFieldType.Integer0)]
		IsDefaultPartyNumber,
		[TzField("IsDefaultPurchaseAccountFID", TzFieldType.Integer1m)]
		IsDefaultPurchaseAccountFID,
		[TzField("IsDefaultPurchaseInvoiceFreeNumber", TzFieldType.String)]
		IsDefaultPurchaseInvoiceFreeNumber,
		[TzField("IsDefaultPurchaseInvoiceNumber", TzFieldType.Integer0)]
		IsDefaultPurchaseInvoiceNumber,
		[TzField("IsDefaultReminderNumber", TzFieldType.Integer0)]
		IsDefaultReminderNumber,
		[TzField("IsDefaultRepLanguageFID", TzFieldType.Integer1m)]
		IsDefaultRepLanguageFID,
		[TzField("IsDefaultRoundDifferenceAccountFID", TzFieldType.Integer1m)]
		IsDefaultRoundDifferenceAccountFID,
		[TzField("IsDefaultSalesInvoiceFreeNumber", TzFieldType.String)]
		IsDefaultSalesInvoiceFreeNumber,
		[TzField("IsDefaultSalesInvoiceNumber", TzFieldType.Integer0)]
		IsDefaultSalesInvoiceNumber,
		[TzField("IsDefaultShippingAccountFID", TzFieldType.Integer1m)]
		IsDefaultShippingAccountFID,
		[TzField("IsDefaultUpdateDailyRate", TzFieldType.False)]
		IsDefaultUpdateDailyRate,
		isLeftPositionIR,
		isVATIncludedIR,
		[TzField("LanguageFID", TzFieldType.Integer1m)]
		LanguageFID,
		[TzField("NextCreditorInvoiceNum", TzFieldType.Integer0)]
		NextCreditorInvoiceNum,
		NextDebitorInvoiceNum,
		Orientation,
		PaperBin,
		PaperSize,
		PartialPaymentAccFID,
		PKey,
		PostAccountFID,
		PrinterConfigString,
		PrinterName,
		[TzField("ProcessChangesForInvoiceBookingFrom", TzFieldType.False)]
		ProcessChangesForInvoiceBookingFrom,
		[TzField("ProcessChangesForInvoiceBookingTo", TzFieldType.False)]
		ProcessChangesForInvoiceBookingTo,
		PurchaseAccFID,
		ReminderFeeFID,
		SalaryPayMethodFID,
		SalesAccFID,
		SCORReferenceid,
		SEPASCTCreditor,
		[TzField("Transaction03XAccountFID", TzFieldType.Integer1m)]
		Transaction03XAccountFID,
		[TzField("Transaction09XAccountFID", TzFieldType.Integer1m)]
		Transaction09XAccountFID,
		[TzField("Transaction19XAccountFID", TzFieldType.Integer1m)]
		Transaction19XAccountFID,
		[TzField("Transaction29XAccountFID", TzFieldType.Integer1m)]
		Transaction29XAccountFID,
		tz_ClientFID,
		tz_CtrlMDefaultCurrencyFID,
		UsedInCalculation,
		useTotalRow1IR,
		useVATIR,
		VATAccFID,
		VATBaseAccount,
		VatFID
	}
}
