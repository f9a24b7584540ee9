namespace IxtaVik
{
	[TzSetupTable(TzTable.COAView)]
	public enum TzCOAViewFilter
	{
		[TzField("COAViewID", TzFieldType.Integer1m)]
		COAViewID,
		ID = COAViewID,
		// The view, its chart and name as the views' import (TzCOAViewManager) and DeleteCoa name them.
		ID_COAViewID = COAViewID,
		All,
		[TzField("COAFID", TzFieldType.Integer1m)]
		COAFID,
		COAID = COAFID,
		ID_COAViewCOAID = COAFID,
		Name,
		name = Name,
		ID_COAViewName = Name
	}
}
