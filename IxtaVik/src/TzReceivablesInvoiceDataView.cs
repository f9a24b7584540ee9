namespace IxtaVik
{
	/// <summary>
	/// The columns of the debtors' invoices data view (DATAVIEW_INVOICE_RECEIVABLES), named as the REST
	/// model's ReceivablesInvoiceDataView names them; OpenInvoices is the view's open-invoice filter (isOpen).
	/// </summary>
	public enum TzReceivablesInvoiceDataView
	{
		[TzItem(TzInvoiceFilter.InvoiceID)]
		[TzSelectField(true, 0)]
		[TzOrderField]
		invoiceID,
		[TzItem(TzInvoiceFilter.PersonRoleFID)]
		[TzSelectField(true, 1)]
		[TzOrderField]
		personRoleFID,
		[TzItem(TzInvoiceFrnFilter.inPaymentRunNum)]
		[TzSelectField(true, 2)]
		[TzOrderField]
		inPaymentRunNum,
		[TzItem(TzInvoiceFilter.PayslipCode)]
		[TzSelectField(true, 3)]
		[TzOrderField]
		[TzTextCriteria(TzFilterDependentType.Client)]
		payslipCode,
		[TzItem(TzInvoiceFilter.CurrencyFID)]
		[TzSelectField(true, 4)]
		[TzOrderField]
		currencyFID,
		[TzItem(TzInvoiceFrnFilter.notConfirmedBalance)]
		[TzSelectField(true, 5)]
		[TzOrderField]
		notConfirmedBalance,
		[TzItem(TzInvoiceFrnFilter.notConfirmedBalanceFC)]
		[TzSelectField(true, 6)]
		[TzOrderField]
		notConfirmedBalanceFC,
		[TzItem(TzInvoiceFrnFilter.currentReminder)]
		[TzSelectField(true, 7)]
		[TzOrderField]
		[TzCriteriaField(TzFilterDependentType.Client)]
		currentReminder,
		[TzItem(TzInvoiceFrnFilter.bankName)]
		[TzSelectField(true, 8)]
		[TzOrderField]
		bankName,
		[TzItem(TzInvoiceFrnFilter.bankAccountName)]
		[TzSelectField(true, 9)]
		[TzOrderField]
		bankAccountName,
		[TzItem(TzInvoiceFrnFilter.isOpen)]
		[TzSelectField(true, 10)]
		[TzOrderField]
		[TzCriteriaField(TzFilterDependentType.Client)]
		OpenInvoices,
		[TzItem(TzInvoiceFilter.InvoiceNum)]
		[TzSelectField(true, 11)]
		[TzOrderField]
		[TzCriteriaField(TzFilterDependentType.Client)]
		invoiceNum,
		[TzItem(TzInvoiceFilter.FreeInvoiceNum)]
		[TzSelectField(true, 12)]
		[TzOrderField]
		[TzTextCriteria(TzFilterDependentType.Client)]
		freeInvoiceNum,
		[TzItem(TzInvoiceFrnFilter.partyShortName)]
		[TzSelectField(true, 13)]
		[TzOrderField]
		[TzTextCriteria(TzFilterDependentType.Client)]
		partyShortName,
		[TzItem(TzInvoiceFrnFilter.partyNum)]
		[TzSelectField(true, 14)]
		[TzOrderField]
		[TzCriteriaField(TzFilterDependentType.Client)]
		partyNum,
		[TzItem(TzInvoiceFilter.InvoiceDate)]
		[TzSelectField(true, 15)]
		[TzOrderField(true, true)]
		[TzDateTimeJockerCriteria]
		invoiceDate,
		[TzItem(TzInvoiceFilter.DueDate)]
		[TzSelectField(true, 16)]
		[TzOrderField]
		[TzDateTimeJockerCriteria]
		dueDate,
		[TzItem(TzInvoiceFrnFilter.payTermCode)]
		[TzSelectField(true, 17)]
		[TzOrderField]
		[TzTextCriteria(TzFilterDependentType.Client)]
		payTermCode,
		[TzItem(TzInvoiceFrnFilter.accountCode)]
		[TzSelectField(true, 18)]
		[TzOrderField]
		[TzTextCriteria(TzFilterDependentType.Client)]
		accountCode,
		[TzItem(TzInvoiceFilter.Text)]
		[TzSelectField(true, 19)]
		[TzOrderField]
		[TzTextCriteria(TzFilterDependentType.Client)]
		text,
		[TzItem(TzInvoiceFilter.TotalAmount)]
		[TzSelectField(true, 20)]
		[TzOrderField]
		[TzCriteriaField(TzFilterDependentType.Client)]
		totalAmount,
		[TzItem(TzInvoiceFrnFilter.balance)]
		[TzSelectField(true, 21)]
		[TzOrderField]
		balance,
		[TzItem(TzInvoiceFrnFilter.currencyCode)]
		[TzSelectField(true, 22)]
		[TzOrderField]
		[TzTextCriteria(TzFilterDependentType.Client)]
		currencyCode,
		[TzItem(TzInvoiceFilter.TotalAmountFC)]
		[TzSelectField(true, 23)]
		[TzOrderField]
		totalAmountFC,
		[TzItem(TzInvoiceFrnFilter.balanceFC)]
		[TzSelectField(true, 24)]
		[TzOrderField]
		balanceFC,
		[TzItem(TzInvoiceFilter.ExchangeRate)]
		[TzSelectField(true, 25)]
		[TzOrderField]
		exchangeRate,
		[TzItem(TzInvoiceFrnFilter.userName)]
		[TzSelectField(true, 26)]
		[TzOrderField]
		[TzTextCriteria(TzFilterDependentType.Client)]
		userName,
		[TzItem(TzInvoiceFrnFilter.docNum)]
		[TzSelectField(true, 27)]
		[TzOrderField]
		[TzCriteriaField(TzFilterDependentType.Client)]
		docNum,
		[TzItem(TzInvoiceFilter.PartyFID)]
		[TzSelectField(true, 28)]
		[TzOrderField]
		[TzCriteriaField(TzFilterDependentType.Client)]
		partyFID,
		[TzItem(TzInvoiceFrnFilter.freePartyNum)]
		[TzSelectField(true, 29)]
		[TzOrderField]
		[TzTextCriteria(TzFilterDependentType.Client)]
		freePartyNum,
		[TzItem(TzInvoiceFilter.barCode)]
		[TzSelectField(true, 30)]
		[TzOrderField]
		barCode,
		[TzItem(TzInvoiceFrnFilter.partyName)]
		[TzSelectField(true, 31)]
		[TzOrderField]
		[TzTextCriteria(TzFilterDependentType.Client)]
		partyName,
		[TzItem(TzInvoiceFrnFilter.lastReminderDate)]
		[TzSelectField(true, 32)]
		[TzOrderField]
		[TzDateTimeJockerCriteria]
		lastReminderDate,
		[TzItem(TzInvoiceFilter.IsDeleted)]
		[TzSelectField(true, 33)]
		[TzOrderField]
		isDeleted,
		[TzItem(TzInvoiceFrnFilter.partyCity)]
		[TzSelectField(true, 34)]
		[TzOrderField]
		[TzTextCriteria(TzFilterDependentType.Client)]
		partyCity,
		[TzItem(TzInvoiceFrnFilter.inPaymentDate)]
		[TzSelectField(true, 35)]
		[TzOrderField]
		inPaymentDate,
		[TzItem(TzInvoiceFilter.HasDocument)]
		[TzSelectField(true, 36)]
		[TzOrderField]
		hasDocument
	}
}
