namespace IxtaVik
{
	[TzSetupTable(TzTable.COA)]
	public enum TzCOAFilter
	{
		COAID,
		ID = COAID,
		AccountingFlag,
		All,
		Client,
		[TzField("ClientFID", TzFieldType.Integer1m)]
		ClientFID,
		clientFID = ClientFID,
		[TzField("ClientID", TzFieldType.Integer1m)]
		ClientID,
		CLIENTID = ClientID,
		[TzField("coaIsMaster", TzFieldType.False)]
		coaIsMaster,
		[TzField("coaName", TzFieldType.String)]
		coaName,
		Company_FID,
		CreationDate,
		fid,
		ID_COAClientID,
		ID_COAID,
		ID_COAName,
		ID_COASortRule,
		Image,
		IsActive,
		isActive = IsActive,
		IsDefault,
		IsFolder,
		IsMaster,
		[TzField("IsReferenced", TzFieldType.False)]
		IsReferenced,
		IsSubAccount,
		LedgerFID,
		[TzField("masterAccounts", TzFieldType.False)]
		masterAccounts,
		[TzField("Name", TzFieldType.String)]
		Name,
		NAME = Name,
		name = Name,
		[TzField("NoCOAEdit", TzFieldType.False)]
		NoCOAEdit,
		None,
		Principal
	}
}
