namespace IxtaVik
{
	/// <summary>
	/// The columns of the posting data view (PostingDataView), named as the REST model's PostingDataView
	/// names them, in document order by default; a deleted booking's postings stay listed, marked isDeleted.
	/// CostAccountNr (no column) is the cost account criterion TzPostingDVManager.UseCCFilter reads.
	/// </summary>
	public enum TzPostingDataView
	{
		CostAccountNr,
		[TzItem(TzPostingFilter.TransactionFID)]
		[TzSelectField(true, 0)]
		[TzOrderField]
		transactionFID,
		[TzItem(TzPostingFilter.InvoiceFID)]
		[TzSelectField(true, 1)]
		[TzOrderField]
		invoiceFID,
		[TzItem(TzPostingFilter.AccountFID)]
		[TzSelectField(true, 2)]
		[TzOrderField]
		[TzCriteriaField(TzFilterDependentType.Client)]
		accountFID,
		[TzItem(TzPostingFilter.vatFID)]
		[TzSelectField(true, 3)]
		[TzOrderField]
		[TzCriteriaField(TzFilterDependentType.Client)]
		vatFID,
		[TzItem(TzPostingFilter.VATAccountFID)]
		[TzSelectField(true, 4)]
		[TzOrderField]
		vatAccountFID,
		[TzItem(TzPostingFilter.CostCenterFID)]
		[TzSelectField(true, 5)]
		[TzOrderField]
		[TzCriteriaField(TzFilterDependentType.Client)]
		costCenterFID,
		[TzItem(TzPostingFilter.PostingTypeFID)]
		[TzSelectField(true, 6)]
		[TzOrderField]
		postingTypeFID,
		[TzItem(TzPostingFrnFilter.CurrencyFID)]
		[TzSelectField(true, 7)]
		[TzOrderField]
		currencyFID,
		[TzItem(TzPostingFrnFilter.DocDate)]
		[TzSelectField(true, 8)]
		[TzOrderField(true, true, TzPostingDataView.docNum, TzPostingDataView.postingIndex)]
		[TzDateTimeJockerCriteria]
		docDate,
		[TzItem(TzPostingFrnFilter.DocNum)]
		[TzSelectField(true, 9)]
		[TzOrderField]
		[TzCriteriaField(TzFilterDependentType.Client)]
		docNum,
		[TzItem(TzPostingFilter.PostingIndex)]
		[TzSelectField(true, 10)]
		[TzOrderField]
		postingIndex,
		[TzItem(TzPostingFrnFilter.AccountCode)]
		[TzSelectField(true, 11)]
		[TzOrderField]
		[TzTextCriteria(TzFilterDependentType.Client)]
		accountCode,
		[TzItem(TzPostingFrnFilter.ContraAccount)]
		[TzSelectField(true, 12)]
		[TzOrderField]
		[TzTextCriteria(TzFilterDependentType.Client)]
		contraAccount,
		[TzItem(TzPostingFilter.Text)]
		[TzSelectField(true, 13)]
		[TzOrderField]
		[TzTextCriteria(TzFilterDependentType.Client)]
		text,
		[TzItem(TzPostingFilter.IsDebit)]
		[TzSelectField(true, 14)]
		[TzOrderField]
		[TzCriteriaField(TzFilterDependentType.Client)]
		isDebit,
		[TzItem(TzPostingFilter.Amount)]
		[TzSelectField(true, 15)]
		[TzOrderField]
		[TzCriteriaField(TzFilterDependentType.Client)]
		amount,
		[TzItem(TzPostingFrnFilter.CurrencyCode)]
		[TzSelectField(true, 16)]
		[TzOrderField]
		[TzTextCriteria(TzFilterDependentType.Client)]
		currencyCode,
		[TzItem(TzPostingFilter.FCAmount)]
		[TzSelectField(true, 17)]
		[TzOrderField]
		fcAmount,
		[TzItem(TzPostingFilter.ExchangeRate)]
		[TzSelectField(true, 18)]
		[TzOrderField]
		exchangeRate,
		[TzItem(TzPostingFilter.VATAmount)]
		[TzSelectField(true, 19)]
		[TzOrderField]
		vatAmount,
		[TzItem(TzPostingFilter.VATFCAmount)]
		[TzSelectField(true, 20)]
		[TzOrderField]
		vatFcAmount,
		[TzItem(TzPostingFilter.VATPercent)]
		[TzSelectField(true, 21)]
		[TzOrderField]
		vatPercent,
		[TzItem(TzPostingFilter.IsInvisible)]
		[TzSelectField(true, 22)]
		[TzOrderField]
		isInvisible,
		[TzItem(TzPostingFilter.MODIFYDATE)]
		[TzSelectField(true, 23)]
		[TzOrderField]
		modifyDate,
		[TzItem(TzPostingFrnFilter.IsDeleted)]
		[TzSelectField(true, 24)]
		[TzOrderField]
		[TzCriteriaField(TzFilterDependentType.Client)]
		isDeleted
	}
}
