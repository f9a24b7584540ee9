namespace IxtaVik
{
	[TzSetupTable(TzTable.UserGroup)]
	public enum TzUserGroupFilter
	{
		accessRights,
		All,
		Description,
		Empty,
		ID,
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
		UserGroupID,
		userGroupID = UserGroupID,
		userGroupLevel,
		UserGroupName,
		userGroupName = UserGroupName
	}
}
