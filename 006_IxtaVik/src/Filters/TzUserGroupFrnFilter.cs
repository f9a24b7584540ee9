namespace IxtaVik
{
	[TzSetupTable(TzTable.UserGroup, true)]
	public enum TzUserGroupFrnFilter
	{
		[TzField("copyUserGroupRightsFromUserGroup", TzFieldType.String)]
		copyUserGroupRightsFromUserGroup,
		dbID,
		internalGroup,
		[TzField("IsNew", TzFieldType.False)]
		IsNew,
		SarTemplateGroupName,
		[TzField("Sqlf_Name", TzFieldType.String)]
		Sqlf_Name,
		UserDB_ID
	}
}
