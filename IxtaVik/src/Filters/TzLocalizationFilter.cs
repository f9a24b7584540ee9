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
		// A string's text and its tooltip, which the localization tree's editor writes as StringContent and StringComment.
		[TzField("tooltip", TzFieldType.String)]
		tooltip,
		StringComment = tooltip,
		[TzField("text", TzFieldType.String)]
		text,
		StringContent = text,
		[TzField("StringID", TzFieldType.Integer1m)]
		StringID,
		stringID = StringID
	}
}
