namespace IxtaVik
{
	[TzSetupTable(TzTable.PayTermDetail)]
	public enum TzPayTermDetailFilter
	{
		CalcSeq,
		PaymentTermID,
		PayTerm,
		PayTermDetail,
		Rate
	}
}
