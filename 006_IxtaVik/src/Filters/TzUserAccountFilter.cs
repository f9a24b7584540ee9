namespace IxtaVik
{
	[TzSetupTable(TzTable.UserAccount)]
	public enum TzUserAccountFilter
	{
		userAccountID,
		ID = userAccountID,
		AccountName,
		Admin,
		[TzField("AutoAssign", TzFieldType.False)]
		AutoAssign,
		businessEMail,
		businessEMail2,
		businessPhone,
		certificate,
		[TzField("CertificateHash", TzFieldType.String)]
		CertificateHash,
		CertThumbprint,
		certThumbprint = CertThumbprint,
		ChangePassCheck,
		city,
		Closed,
		CompanyLicense,
		[TzField("CompanyName", TzFieldType.String)]
		CompanyName,
		config,
		country,
		CurrLocLanguageFID,
		currLocLanguageFID = CurrLocLanguageFID,
		DBID,
		DBName,
		Email,
		Empty,
		ExpirationDate,
		ExpirationInfiniteCheck,
		FullName,
		IsActive,
		[TzField("IsAPIUser", TzFieldType.False)]
		IsAPIUser,
		IsApiUser = IsAPIUser,
		isAPIUser = IsAPIUser,
		IsAutoAssign,
		isAutoAssign = IsAutoAssign,
		[TzField("IsInactive", TzFieldType.False)]
		IsInactive,
		isInactive = IsInactive,
		isLDAP,
		isLogin,
		isMobileUser,
		isNewPassword,
		isObbenixUser,
		[TzField("IsSingleSignOnUser", TzFieldType.False)]
		IsSingleSignOnUser,
		IsSSO,
		isSysInform,
		isWebUser,
		[TzField("Language", TzFieldType.Integer0)]
		Language,
		LanguageFID,
		LastClientGUID,
		LastClientTime,
		LastLoginClientTime,
		[TzField("LastLoginTime", TzFieldType.DateTime)]
		LastLoginTime,
		lastPasswordChange,
		LastPasswordChangeDate,
		[TzField("LicenseName", TzFieldType.String)]
		LicenseName,
		licenseName = LicenseName,
		[TzField("LocLanguageFID", TzFieldType.Integer1m)]
		LocLanguageFID,
		[TzField("Login", TzFieldType.String)]
		Login,
		login = Login,
		LogInName,
		LoginName = LogInName,
		maintenance,
		manageID,
		mobilePhone,
		[TzField("Name", TzFieldType.String)]
		Name,
		NAME = Name,
		name = Name,
		None,
		normalWorking,
		[TzField("PassHash", TzFieldType.String)]
		PassHash,
		passHash = PassHash,
		Password,
		password = Password,
		passwordReleased,
		privateEMail,
		Remarks,
		Salt,
		salt = Salt,
		sar,
		SarCheck,
		SarCheck2,
		[TzField("Sqlf_Login", TzFieldType.String)]
		Sqlf_Login,
		sspi,
		street,
		SyncTime,
		syncTime = SyncTime,
		SystemAccount,
		title,
		UseDefClientCheck,
		UseGroupLicence,
		[TzField("UseGroupLicense", TzFieldType.False)]
		UseGroupLicense,
		useGroupLicense = UseGroupLicense,
		[TzField("userCustomSettings", TzFieldType.String)]
		userCustomSettings,
		userData,
		userDataSalt,
		UserFID,
		[TzField("UserGroupFID", TzFieldType.Integer1m)]
		UserGroupFID,
		userGroupFID = UserGroupFID,
		userGroupID,
		userGroupName,
		UserID,
		userID = UserID,
		[TzField("userLogin", TzFieldType.String)]
		userLogin,
		UserType,
		zipCode
	}
}
