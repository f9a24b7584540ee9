namespace IxtaVik
{
	[TzSetupTable(TzTable.UserGroup)]
	public enum TzUserGroupFilter
	{
		UserGroupID,
		userGroupID = UserGroupID,
		ID = UserGroupID,
		[TzField("accessRights", TzFieldType.String)]
		accessRights,
		All,
		Description,
		Empty,
		isSystem,
		Lock,
		[TzField("Name", TzFieldType.String)]
		Name,
		name = Name,
		None,
		[TzField("Sar", TzFieldType.String)]
		Sar,
		SAR = Sar,
		sar = Sar,
		SecEntry,
		syncTime,
		Updated,
		UserGroupFrnSecEntry,
		userGroupLevel,
		[TzField("UserGroupName", TzFieldType.String)]
		UserGroupName,
		userGroupName = UserGroupName
	}
}
