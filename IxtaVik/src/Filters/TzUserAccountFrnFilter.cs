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
		[TzField("CurrLocLanguageFID", TzFieldType.Integer1m)]
		LocLanguageFID,
		LoginTime,
		name,
		NetInfo,
		Password,
		passwordUser = Password,
		PrevCmd,
		sar,
		SysControl,
		UserGroup,
		[TzField("UserGroupName", TzFieldType.String)]
		UserGroupName,
		GroupName = UserGroupName
	}
}
