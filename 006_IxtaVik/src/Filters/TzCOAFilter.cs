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
		ClientFID,
		clientFID = ClientFID,
		ClientID,
		CLIENTID = ClientID,
		coaIsMaster,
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
		IsReferenced,
		IsSubAccount,
		LedgerFID,
		masterAccounts,
		Name,
		NAME = Name,
		name = Name,
		NoCOAEdit,
		None,
		Principal
	}
}
