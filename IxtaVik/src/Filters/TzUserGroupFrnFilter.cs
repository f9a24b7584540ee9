namespace IxtaVik
{
	[TzSetupTable(TzTable.UserGroup, true)]
	public enum TzUserGroupFrnFilter
	{
		[TzField("templateGroupName", TzFieldType.String)]
		copyUserGroupRightsFromUserGroup,
		SarTemplateGroupName = copyUserGroupRightsFromUserGroup,
		dbID,
		[TzField("IsNew", TzFieldType.False)]
		IsNew,
		internalGroup = IsNew,
		[TzField("Sqlf_Name", TzFieldType.String)]
		Sqlf_Name,
		UserDB_ID
	}
}
