namespace IxtaVik
{
	[TzSetupTable(TzTable.COAGridColumn, true)]
	public enum TzCOAGridColumnFrnFilter
	{
		ID_COAGridColumnCreateDate,
		ID_COAGridColumnModifyDate
	}
}
