namespace IxtaVik
{
	[TzSetupTable(TzTable.DefaultText)]
	public enum TzDefaultTextFilter
	{
		[TzField("DefaultTextID", TzFieldType.Integer1m)]
		ID,
		ClientFID,
		JokerTypeFID,
		[TzField("Text", TzFieldType.String)]
		Text,
		TextIndex
	}
}
