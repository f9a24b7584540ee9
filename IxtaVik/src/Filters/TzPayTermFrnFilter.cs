namespace IxtaVik
{
	[TzSetupTable(TzTable.PayTerm, true)]
	public enum TzPayTermFrnFilter
	{
		ActivePurchFG,
		ActiveSaleFG,
		BankCode,
		PayTypeCode
	}
}
