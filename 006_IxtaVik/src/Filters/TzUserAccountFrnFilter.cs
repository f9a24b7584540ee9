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
		IsLogin,
		IsLogined,
		IsSystem,
		isSystemAdminCertificate,
		IsWebUser,
		LocLanguageFID,
		LoginTime,
		name,
		NetInfo,
		Password,
		passwordUser,
		PrevCmd,
		sar,
		SysControl,
		UserGroup,
		UserGroupName
	}
}
