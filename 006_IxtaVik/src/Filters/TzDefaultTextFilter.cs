namespace IxtaVik
{
	[TzSetupTable(TzTable.DefaultText)]
	public enum TzDefaultTextFilter
	{
		ClientFID,
		JokerTypeFID,
		Text,
		TextIndex
	}
}
