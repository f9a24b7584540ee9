namespace IxtaVik
{
	[TzSetupTable(TzTable.COAView)]
	public enum TzCOAViewFilter
	{
		COAViewID,
		ID = COAViewID,
		All,
		COAFID,
		COAID,
		ID_COAViewCOAID,
		ID_COAViewID,
		ID_COAViewName,
		Name,
		name = Name
	}
}
