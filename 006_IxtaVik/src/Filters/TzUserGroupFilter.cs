namespace IxtaVik
{
	[TzSetupTable(TzTable.UserGroup)]
	public enum TzUserGroupFilter
	{
		UserGroupID,
		userGroupID = UserGroupID,
		ID = UserGroupID,
		accessRights,
		All,
		Description,
		Empty,
		isSystem,
		Lock,
		Name,
		name = Name,
		None,
		Sar,
		SAR = Sar,
		sar = Sar,
		SecEntry,
		syncTime,
		Updated,
		UserGroupFrnSecEntry,
		userGroupLevel,
		UserGroupName,
		userGroupName = UserGroupName
	}
}
