namespace IxtaVik
{
	[TzSetupTable(TzTable.UserGroup)]
	public enum TzUserGroupFilter
	{
		[TzField("UserGroupID", TzFieldType.Integer1m)]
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
		UserGroupName = Name,
		userGroupName = Name,
		None,
		[TzField("Sar", TzFieldType.String)]
		Sar,
		SAR = Sar,
		sar = Sar,
		SecEntry,
		syncTime,
		Updated,
		UserGroupFrnSecEntry,
		userGroupLevel
	}
}
