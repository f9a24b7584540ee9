namespace IxtaVik
{
	/// <summary>
	/// The columns of the debtors' payment runs data view (DATAVIEW_RECEIVABLES_PAYMENT_RUNS): the
	/// client's payment runs of debtors, confirmed (posted) or not.
	/// </summary>
	public enum TzReceivablesPaymentRunDataView
	{
		[TzItem(TzPaymentFrnFilter.IsConfirmed)]
		[TzCriteriaField(TzFilterDependentType.Client)]
		Settled,

		[TzItem(TzPaymentFilter.PaymentTransactionTypeFID)]
		[TzCriteriaField(TzFilterDependentType.Client, SingleValue = (int)TzPaymentTransactionType.PaymentRun)]
		PaymentType,

		[TzItem(TzPaymentFilter.PersonRoleFID)]
		[TzCriteriaField(TzFilterDependentType.Client, SingleValue = (int)TzPersonRole.Debtor)]
		PersonRole
	}
}
