namespace IxtaVik
{
	[TzSetupTable(TzTable.UserAccount, true)]
	public enum TzUserAccountFrnFilter
	{
		AppID,
		certificate,
		CertThumbprint,
		ClientFID,
		Cmd,
		CurrentClient,
		dbID,
		GroupName,
		ID,
		IS_SUPER,
		[TzField("IsLogin", TzFieldType.False)]
		IsLogin,
		IsLogined,
		[TzField("IsSystem", TzFieldType.False)]
		IsSystem,
		[TzField("isSystemAdminCertificate", TzFieldType.False)]
		isSystemAdminCertificate,
		[TzField("IsWebUser", TzFieldType.False)]
		IsWebUser,
		LocLanguageFID,
		LoginTime,
		name,
		NetInfo,
		Password,
		[TzField("passwordUser", TzFieldType.String)]
		passwordUser,
		PrevCmd,
		sar,
		SysControl,
		UserGroup,
		[TzField("UserGroupName", TzFieldType.String)]
		UserGroupName
	}
}
