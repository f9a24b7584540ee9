namespace IxtaVik
{
	[TzSetupTable(TzTable.UserGroup, true)]
	public enum TzUserGroupFrnFilter
	{
		copyUserGroupRightsFromUserGroup,
		dbID,
		internalGroup,
		IsNew,
		SarTemplateGroupName,
		Sqlf_Name,
		UserDB_ID
	}
}
