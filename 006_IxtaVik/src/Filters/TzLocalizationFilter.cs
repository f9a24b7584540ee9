namespace IxtaVik
{
	[TzSetupTable(TzTable.Localization)]
	public enum TzLocalizationFilter
	{
		[TzField("localizationID", TzFieldType.Guid)]
		localizationID,
		ID = localizationID,
		LangID,
		[TzField("locLanguageFID", TzFieldType.Integer1m)]
		locLanguageFID,
		FID = locLanguageFID,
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
