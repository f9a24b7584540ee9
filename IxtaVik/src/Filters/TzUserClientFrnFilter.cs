namespace IxtaVik
{
	[TzSetupTable(TzTable.UserClient, true)]
	public enum TzUserClientFrnFilter
	{
		All,
		[TzReference("ClientGUID", TzUserClientFilter.ClientID, TzClientFilter.Guid)]
		ClientGUID,
		CLIENTGUID = ClientGUID,
		ClientGuid = ClientGUID,
		clientGUID = ClientGUID,
		clientGuid = ClientGUID,
		ClientID = ClientGUID,
		[TzReference("ClientName", TzUserClientFilter.ClientID, TzClientFilter.Name)]
		ClientName,
		[TzField("dbID", TzFieldType.String)]
		dbID,
		DBID = dbID,
		databaseName_S = dbID,
		FiscalYearFID,
		[TzReference("GUID", TzUserClientFilter.ClientID, TzClientFilter.Guid)]
		GUID,
		[TzField("guidid", TzFieldType.Guid)]
		guidid,
		[TzField("licenseName", TzFieldType.String)]
		licenseName,
		[TzReference("Login", TzUserClientFilter.UserID, TzUserAccountFilter.Login)]
		Login,
		LOGIN = Login,
		login = Login,
		[TzField("ReceiveClientGUID", TzFieldType.Guid)]
		ReceiveClientGUID,
		sar,
		SecurityLevel,
		[TzField("uIDSName", TzFieldType.String)]
		uIDSName,
		[TzField("useParentClientGroupData", TzFieldType.True)]
		useParentClientGroupData,
		IsChecked = useParentClientGroupData,
		[TzField("UserCode", TzFieldType.String)]
		UserCode,
		[TzField("UserLogin", TzFieldType.String)]
		UserLogin,
		userLogin = UserLogin,
		[TzField("UserName", TzFieldType.String)]
		UserName
	}
}
