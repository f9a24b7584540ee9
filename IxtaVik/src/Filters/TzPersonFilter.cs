namespace IxtaVik
{
	[TzSetupTable(TzTable.Person)]
	public enum TzPersonFilter
	{
		[TzField("PersonID", TzFieldType.Integer1m)]
		PersonID,
		[TzField("PartyFID", TzFieldType.Integer1m), TzJoin(TzPartyFilter.ID, TzRemoveConstraint.Auto)]
		PartyFID,
		[TzField("PersonRole", TzFieldType.Integer0)]
		PersonRole,
		[TzField("isMale", TzFieldType.False)]
		isMale,
		[TzField("firstName", TzFieldType.String, 0, 50)]
		firstName,
		[TzField("middleName", TzFieldType.String, 0, 50)]
		middleName,
		[TzField("lastName", TzFieldType.String, 0, 50)]
		lastName,
		[TzField("titleSuffix", TzFieldType.String, 0, 50)]
		titleSuffix,
		[TzField("title", TzFieldType.String, 0, 50)]
		title,
		[TzField("jobTitle", TzFieldType.String, 0, 50)]
		jobTitle,
		[TzField("telephone", TzFieldType.String, 0, 50)]
		telephone,
		[TzField("mobile", TzFieldType.String, 0, 50)]
		mobile,
		[TzField("email", TzFieldType.String, 0, 60)]
		email,
		[TzField("salutation", TzFieldType.String, 0, 128)]
		salutation
	}
}
