namespace IxtaVik
{
	[TzSetupTable(TzTable.PayTermDetail)]
	public enum TzPayTermDetailFilter
	{
		/// <summary>The key (the first member).</summary>
		[TzField("payTermDetailID", TzFieldType.Integer1m)]
		PayTermDetail,
		CalcSeq,
		/// <summary>The payment term the detail belongs to.</summary>
		[TzField("payTermFID", TzFieldType.Integer1m)]
		PayTerm,
		PaymentTermID = PayTerm,
		[TzField("Rate", TzFieldType.Decimal0)]
		Rate
	}
}
