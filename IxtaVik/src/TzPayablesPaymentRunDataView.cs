namespace IxtaVik
{
	/// <summary>
	/// The columns of the creditors' payment runs data view (DATAVIEW_PAYABLES_PAYMENT_RUNS): the
	/// client's payment runs of creditors, confirmed (posted) or not.
	/// </summary>
	public enum TzPayablesPaymentRunDataView
	{
		[TzItem(TzPaymentFrnFilter.IsConfirmed)]
		[TzCriteriaField(TzFilterDependentType.Client)]
		Settled,

		[TzItem(TzPaymentFilter.PaymentTransactionTypeFID)]
		[TzCriteriaField(TzFilterDependentType.Client, SingleValue = (int)TzPaymentTransactionType.PaymentRun)]
		PaymentType,

		[TzItem(TzPaymentFilter.PersonRoleFID)]
		[TzCriteriaField(TzFilterDependentType.Client, SingleValue = (int)TzPersonRole.Creditor)]
		PersonRole
	}
}
