namespace IxtaVik
{
	[TzSetupTable(TzTable.UserClient, true)]
	public enum TzUserClientFrnFilter
	{
		All,
		[TzField("ClientGUID", TzFieldType.Guid)]
		ClientGUID,
		CLIENTGUID = ClientGUID,
		ClientGuid = ClientGUID,
		clientGUID = ClientGUID,
		clientGuid = ClientGUID,
		[TzField("ClientID", TzFieldType.Integer1m)]
		ClientID,
		[TzField("ClientName", TzFieldType.String)]
		ClientName,
		[TzField("databaseName_S", TzFieldType.String)]
		databaseName_S,
		[TzField("dbID", TzFieldType.String)]
		dbID,
		DBID = dbID,
		FiscalYearFID,
		[TzField("GUID", TzFieldType.Guid)]
		GUID,
		[TzField("guidid", TzFieldType.Guid)]
		guidid,
		IsChecked,
		[TzField("licenseName", TzFieldType.String)]
		licenseName,
		[TzField("Login", TzFieldType.String)]
		Login,
		LOGIN = Login,
		login = Login,
		[TzField("ReceiveClientGUID", TzFieldType.Guid)]
		ReceiveClientGUID,
		sar,
		SecurityLevel,
		[TzField("uIDSName", TzFieldType.String)]
		uIDSName,
		[TzField("useParentClientGroupData", TzFieldType.False)]
		useParentClientGroupData,
		[TzField("UserCode", TzFieldType.String)]
		UserCode,
		[TzField("UserLogin", TzFieldType.String)]
		UserLogin,
		userLogin = UserLogin,
		[TzField("UserName", TzFieldType.String)]
		UserName
	}
}
