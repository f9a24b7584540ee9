namespace IxtaVik
{
	[TzSetupTable(TzTable.UserAccount)]
	public enum TzUserAccountFilter
	{
		[TzField("UserID", TzFieldType.Integer1m)]
		userAccountID,
		ID = userAccountID,
		UserID = userAccountID,
		userID = userAccountID,
		AccountName,
		Admin,
		[TzField("isAutoAssign", TzFieldType.False)]
		AutoAssign,
		IsAutoAssign = AutoAssign,
		isAutoAssign = AutoAssign,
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
		[TzField("CurrLocLanguageFID", TzFieldType.Integer1m)]
		CurrLocLanguageFID,
		currLocLanguageFID = CurrLocLanguageFID,
		LocLanguageFID = CurrLocLanguageFID,
		LanguageFID = CurrLocLanguageFID,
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
		[TzField("IsInactive", TzFieldType.False)]
		IsInactive,
		isInactive = IsInactive,
		isLDAP,
		isLogin,
		isMobileUser,
		isNewPassword,
		[TzField("isObbenixUser", TzFieldType.False)]
		isObbenixUser,
		[TzField("sspi", TzFieldType.False)]
		IsSingleSignOnUser,
		IsSSO = IsSingleSignOnUser,
		sspi = IsSingleSignOnUser,
		isSysInform,
		[TzField("isWebUser", TzFieldType.False)]
		isWebUser,
		[TzField("Language", TzFieldType.Integer0)]
		Language,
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
		[TzField("Login", TzFieldType.String)]
		Login,
		login = Login,
		Sqlf_Login = Login,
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
		[TzField("userLogin", TzFieldType.String)]
		userLogin,
		UserType,
		zipCode
	}
}
