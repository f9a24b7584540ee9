namespace IxtaVik
{
	[TzSetupTable(TzTable.COAView)]
	public enum TzCOAViewFilter
	{
		[TzField("COAViewID", TzFieldType.Integer1m)]
		COAViewID,
		ID = COAViewID,
		All,
		[TzField("COAFID", TzFieldType.Integer1m)]
		COAFID,
		COAID,
		[TzField("ID_COAViewCOAID", TzFieldType.Integer1m)]
		ID_COAViewCOAID,
		ID_COAViewID,
		ID_COAViewName,
		Name,
		name = Name
	}
}
