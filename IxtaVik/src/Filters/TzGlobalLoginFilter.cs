namespace IxtaVik
{
	[TzSetupTable(TzTable.GlobalLogin)]
	public enum TzGlobalLoginFilter
	{
		[TzField("AppID", TzFieldType.String)]
		AppID,
		[TzField("AppName", TzFieldType.String)]
		AppName,
		[TzField("AppVersion", TzFieldType.String)]
		AppVersion,
		[TzField("ClientVersion", TzFieldType.String)]
		ClientVersion,
		[TzField("InstallationCode", TzFieldType.String)]
		InstallationCode,
		[TzField("InstanceName", TzFieldType.String)]
		InstanceName,
		[TzField("IsAPILogin", TzFieldType.False)]
		IsAPILogin,
		[TzField("IsAutoClient", TzFieldType.False)]
		IsAutoClient,
		[TzField("IsSysLogin", TzFieldType.False)]
		IsSysLogin,
		[TzField("isTESTLogin", TzFieldType.False)]
		isTESTLogin,
		[TzField("LocLanguage", TzFieldType.String)]
		LocLanguage,
		[TzField("LoginVersion", TzFieldType.String)]
		LoginVersion,
		[TzField("PassKey", TzFieldType.String)]
		PassKey,
		[TzField("Password", TzFieldType.String)]
		Password,
		[TzField("PID", TzFieldType.Guid)]
		PID,
		[TzField("SetContraAccount", TzFieldType.False)]
		SetContraAccount,
		[TzField("SSO", TzFieldType.False)]
		SSO,
		[TzField("SSPI", TzFieldType.False)]
		SSPI,
		[TzField("UserName", TzFieldType.String)]
		UserName,
		[TzField("Version", TzFieldType.String)]
		Version
	}
}
