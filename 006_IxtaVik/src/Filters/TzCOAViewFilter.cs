namespace IxtaVik
{
	[TzSetupTable(TzTable.COAView)]
	public enum TzCOAViewFilter
	{
		All,
		COAFID,
		COAID,
		COAViewID,
		ID,
		ID_COAViewCOAID,
		ID_COAViewID,
		ID_COAViewName,
		Name,
		name = Name
	}
}
