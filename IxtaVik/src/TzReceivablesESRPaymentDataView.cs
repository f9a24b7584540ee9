namespace IxtaVik
{
	/// <summary>
	/// The columns of the debtors' slip payments data view (DATAVIEW_RECEIVABLES_ESR_PAYMENTS): the
	/// client's slip (ESR) payments of debtors, confirmed (posted) or not.
	/// </summary>
	public enum TzReceivablesESRPaymentDataView
	{
		[TzItem(TzPaymentFrnFilter.IsConfirmed)]
		[TzCriteriaField(TzFilterDependentType.Client)]
		Settled,

		[TzItem(TzPaymentFilter.PaymentTransactionTypeFID)]
		[TzCriteriaField(TzFilterDependentType.Client, SingleValue = (int)TzPaymentTransactionType.EsrPay)]
		PaymentType,

		[TzItem(TzPaymentFilter.PersonRoleFID)]
		[TzCriteriaField(TzFilterDependentType.Client, SingleValue = (int)TzPersonRole.Debtor)]
		PersonRole
	}
}
