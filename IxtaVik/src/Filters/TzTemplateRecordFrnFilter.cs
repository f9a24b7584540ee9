namespace IxtaVik
{
	[TzSetupTable(TzTable.TemplateRecord, true)]
	public enum TzTemplateRecordFrnFilter
	{
		/// <summary>The transaction type of the record's template (the template list's records of a type).</summary>
		[TzReference("TransactionTypeFID", TzTemplateRecordFilter.TemplateFID, TzTemplateFilter.TransactionTypeFID)]
		TransactionTypeFID
	}
}
