namespace IxtaVik
{
	/// <summary>The parties' list (TzDataViewEnum.DATAVIEW_PARTY: OnPartyCommon.bllGetParties).</summary>
	public enum TzPartyDataView
	{
		[TzItem(TzPartyFilter.PartyID), TzSelectField(true, 0)]
		PartyID,
		[TzItem(TzPartyFilter.PartyNum), TzSelectField(true, 1), TzOrderField, TzCriteriaField(TzFilterDependentType.Client)]
		PartyNum,
		[TzItem(TzPartyFilter.Name), TzSelectField(true, 2), TzOrderField, TzTextCriteria(TzFilterDependentType.Client)]
		Name,
		[TzItem(TzPartyFilter.Zip), TzSelectField(true, 3), TzOrderField, TzTextCriteria(TzFilterDependentType.Client)]
		Zip,
		[TzItem(TzPartyFilter.City), TzSelectField(true, 4), TzOrderField, TzTextCriteria(TzFilterDependentType.Client)]
		City,
		[TzItem(TzPartyFrnFilter.IsHaveDebtor), TzSelectField(true, 5), TzCriteriaField(TzFilterDependentType.Client)]
		IsHaveDebtor,
		[TzItem(TzPartyFrnFilter.IsHaveCreditor), TzSelectField(true, 6), TzCriteriaField(TzFilterDependentType.Client)]
		IsHaveCreditor
	}
}
