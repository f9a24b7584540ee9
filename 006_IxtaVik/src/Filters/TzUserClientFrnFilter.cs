namespace IxtaVik
{
	[TzSetupTable(TzTable.UserClient, true)]
	public enum TzUserClientFrnFilter
	{
		All,
		ClientGUID,
		CLIENTGUID = ClientGUID,
		ClientGuid = ClientGUID,
		clientGUID = ClientGUID,
		clientGuid = ClientGUID,
		ClientID,
		ClientName,
		databaseName_S,
		dbID,
		DBID = dbID,
		FiscalYearFID,
		GUID,
		guidid,
		IsChecked,
		licenseName,
		Login,
		LOGIN = Login,
		login = Login,
		ReceiveClientGUID,
		sar,
		SecurityLevel,
		uIDSName,
		useParentClientGroupData,
		UserCode,
		UserLogin,
		userLogin = UserLogin,
		UserName
	}
}
