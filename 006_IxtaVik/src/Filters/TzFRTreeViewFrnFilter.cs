namespace IxtaVik
{
	[TzSetupTable(TzTable.FRTreeView, true)]
	public enum TzFRTreeViewFrnFilter
	{
		AccAreaFID,
		ClientFID,
		COAFID,
		Formula,
		FRTreeName,
		Result,
		Script,
		Separator,
		ValF
	}
}
