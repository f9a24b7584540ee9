namespace IxtaVik
{
	[TzSetupTable(TzTable.Localization)]
	public enum TzLocalizationFilter
	{
		localizationID,
		ID = localizationID,
		FID,
		LangID,
		locLanguageFID,
		[TzField("StringComment", TzFieldType.String)]
		StringComment,
		[TzField("StringContent", TzFieldType.String)]
		StringContent,
		[TzField("StringID", TzFieldType.Integer1m)]
		StringID,
		stringID = StringID,
		[TzField("text", TzFieldType.String)]
		text,
		[TzField("tooltip", TzFieldType.String)]
		tooltip
	}
}
