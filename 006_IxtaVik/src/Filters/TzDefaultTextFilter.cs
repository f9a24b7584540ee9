namespace IxtaVik
{
	[TzSetupTable(TzTable.DefaultText)]
	public enum TzDefaultTextFilter
	{
		ClientFID,
		JokerTypeFID,
		[TzField("Text", TzFieldType.String)]
		Text,
		TextIndex
	}
}
