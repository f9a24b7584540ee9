namespace IxtaVik
{
	/// <summary>
	/// The columns of the debtors' data view (DATAVIEW_PARTY_DEBTOR): the parties' columns (TzPartyDataView), the
	/// client's parties that have a debtor by default.
	/// </summary>
	public enum TzDebtorDataView
	{
		[TzItem(TzPartyFilter.PartyID)]
		[TzSelectField(true, true, -1)]
		partyID,

		[TzItem(TzPartyFilter.PartyNum)]
		[TzSelectField(true, 0)]
		[TzCriteriaField(TzFilterDependentType.Client)]
		[TzOrderField(true, true)]
		partyNum,

		[TzItem(TzPartyFilter.Name)]
		[TzSelectField(true, 1)]
		[TzTextCriteria(TzFilterDependentType.Client, true)]
		[TzOrderField]
		name,

		[TzItem(TzPartyFilter.address1)]
		[TzSelectField(true, 2)]
		address1,

		[TzItem(TzPartyFilter.Zip)]
		[TzSelectField(true, 3)]
		[TzOrderField]
		zip,

		[TzItem(TzPartyFilter.City)]
		[TzSelectField(true, 4)]
		[TzTextCriteria(TzFilterDependentType.Client, true)]
		[TzOrderField]
		city,

		[TzItem(TzPartyFilter.CountryFID)]
		[TzSelectField(true, 5)]
		countryFID,

		[TzItem(TzPartyFrnFilter.IsHaveDebtor)]
		[TzSelectField(true, 6)]
		[TzCriteriaField(TzFilterDependentType.Client, SingleValue = true)]
		isHaveDebtor,

		[TzItem(TzPartyFrnFilter.IsHaveCreditor)]
		[TzSelectField(true, 7)]
		[TzCriteriaField(TzFilterDependentType.Client)]
		isHaveCreditor
	}
}
