namespace IxtaVik
{
	[TzSetupTable(TzTable.TemplateRecord, true)]
	public enum TzTemplateRecordFrnFilter
	{
		TransactionTypeFID
	}
}
