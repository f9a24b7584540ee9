namespace IxtaVik
{
	[TzSetupTable(TzTable.AutoText)]
	public enum TzAutoTextFilter
	{
		ClientFID,
		ClientGUID,
		GUID
	}
}
