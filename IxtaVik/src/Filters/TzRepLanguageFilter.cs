namespace IxtaVik
{
	[TzSetupTable(TzTable.RepLanguage)]
	public enum TzRepLanguageFilter
	{
		[TzField("repLanguageID", TzFieldType.Integer1m)]
		repLanguageID,
		// The language's code (an import finds a language the database has by it) and name, as the
		// print setup and the REST report languages read them.
		[TzField("code", TzFieldType.String), TzCoincedenceField]
		code,
		[TzField("name", TzFieldType.String)]
		name
	}
}
