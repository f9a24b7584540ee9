namespace IxtaVik
{
	/// <summary>
	/// A standing order of the client (OnStandingOrder): the amount paid (IsDebit false) or received every period
	/// (TzStandingOrderPeriod) from its start date, as often as its recurrence says; the liquidity planning
	/// (TzLiquidityPlaningReport) reads its name, start date, periodicity, recurrence and amount.
	/// </summary>
	[TzSetupTable(TzTable.StandingOrder)]
	public enum TzStandingOrderFilter
	{
		[TzField("ID", TzFieldType.Integer1m)]
		ID,
		[TzField("ClientFID", TzFieldType.Integer1m)]
		ClientID,
		ClientId = ClientID,
		[TzField("IsDebit", TzFieldType.False)]
		IsDebit,
		[TzField("StartDate", TzFieldType.DateTime)]
		StartDate,
		[TzField("Name", TzFieldType.String)]
		Name,
		[TzField("Amount", TzFieldType.Decimal0)]
		Amount,
		[TzField("Periodicity", TzFieldType.Integer0)]
		Periodicity,
		[TzField("Recurrence", TzFieldType.Integer0)]
		Recurrence
	}
}
