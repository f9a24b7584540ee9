namespace IxtaVik
{
	[TzSetupTable(TzTable.FRTreeView, true)]
	public enum TzFRTreeViewFrnFilter
	{
		AccAreaFID,
		ClientFID,
		COAFID,
		[TzField("Formula", TzFieldType.String)]
		Formula,
		FRTreeName,
		Result,
		[TzField("Script", TzFieldType.String)]
		Script,
		[TzField("Separator", TzFieldType.False)]
		Separator,
		ValF
	}
}
