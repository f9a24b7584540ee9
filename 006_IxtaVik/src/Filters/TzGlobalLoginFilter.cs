namespace IxtaVik
{
	[TzSetupTable(TzTable.GlobalLogin)]
	public enum TzGlobalLoginFilter
	{
		AppID,
		AppName,
		AppVersion,
		ClientVersion,
		InstallationCode,
		InstanceName,
		IsAPILogin,
		IsAutoClient,
		IsSysLogin,
		isTESTLogin,
		LocLanguage,
		LoginVersion,
		PassKey,
		Password,
		PID,
		SetContraAccount,
		SSO,
		SSPI,
		UserName,
		Version
	}
}
