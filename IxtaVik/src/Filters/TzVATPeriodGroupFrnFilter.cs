namespace IxtaVik
{
	[TzSetupTable(TzTable.VATPeriodGroup, true)]
	public enum TzVATPeriodGroupFrnFilter
	{
		ClientFID,
		GroupCode,
		GroupDescription,
		[TzField("InvariantCode", TzFieldType.String)]
		InvariantCode
	}
}
