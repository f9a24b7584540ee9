namespace IxtaVik
{
	/// <summary>
	/// An auto text of a client (OnAutoText; the transaction editor's texts, OnAT.TransactionTables): found, deleted and copied by its
	/// GUID, kept for the client the handlers name as ClientGUID and ClientFID alike (its ID).
	/// </summary>
	[TzSetupTable(TzTable.AutoText)]
	public enum TzAutoTextFilter
	{
		[TzField("AutoTextID", TzFieldType.Guid)]
		GUID,
		ID = GUID,
		[TzField("ClientFID", TzFieldType.Integer1m)]
		ClientFID,
		ClientGUID = ClientFID,
		[TzField("Text", TzFieldType.String)]
		Text
	}
}
