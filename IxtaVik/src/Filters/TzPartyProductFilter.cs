namespace IxtaVik
{
	/// <summary>
	/// A product of a party (a creditor's article code, Pos its place in the party's list) and the account its
	/// invoice postings go to (OnInvoice's e-invoices).
	/// </summary>
	[TzSetupTable(TzTable.PartyProduct)]
	public enum TzPartyProductFilter
	{
		[TzField("PartyProductID", TzFieldType.Integer1m)]
		PartyProductID,
		[TzField("AccountFID", TzFieldType.Integer1m)]
		AccountFID,
		[TzField("PartyFID", TzFieldType.Integer1m)]
		PartyFID,
		[TzField("Pos", TzFieldType.Integer0)]
		Pos,
		[TzField("ProductCode", TzFieldType.String)]
		ProductCode
	}
}
