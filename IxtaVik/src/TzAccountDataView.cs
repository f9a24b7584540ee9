namespace IxtaVik
{
	/// <summary>
	/// The columns of the accounts' data view (TzDataViewEnum.AccountDataView): the accounts of the
	/// client by code, name and account type, each of them a filter.
	/// </summary>
	public enum TzAccountDataView
	{
		[TzItem(TzAccountFilter.AccountID)]
		[TzSelectField(true, true, -1)]
		accountID,

		[TzItem(TzAccountFilter.Code)]
		[TzSelectField(true, 0)]
		[TzTextCriteria(TzFilterDependentType.Client)]
		[TzOrderField(true, true)]
		code,

		[TzItem(TzAccountFilter.Name)]
		[TzSelectField(true, 1)]
		[TzTextCriteria(TzFilterDependentType.Client, true)]
		[TzOrderField]
		name,

		[TzItem(TzAccountFilter.AccTypeFID)]
		[TzSelectField(true, 2)]
		[TzCriteriaField(TzFilterDependentType.Client)]
		[TzOrderField]
		accTypeFID
	}
}
