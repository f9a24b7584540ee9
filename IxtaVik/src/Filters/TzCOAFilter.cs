namespace IxtaVik
{
	[TzSetupTable(TzTable.COA)]
	public enum TzCOAFilter
	{
		[TzField("COAID", TzFieldType.Integer1m)]
		COAID,
		ID = COAID,
		// NewCOATreeItem looks the chart up by fid.
		fid = COAID,
		// The chart and its client as the views' import (TzCOAViewManager) reads them.
		ID_COAID = COAID,
		All,
		[TzField("ClientFID", TzFieldType.Integer1m)]
		ClientFID,
		clientFID = ClientFID,
		// One client column: the import fills ClientFID (the table's clientFID), the chart's list reads ClientID.
		ClientID = ClientFID,
		CLIENTID = ClientFID,
		Client = ClientFID,
		ID_COAClientID = ClientFID,
		// The financial statement selects the client's charts by LedgerFID.
		LedgerFID = ClientFID,
		// The liquidity levels select the client's charts by Company_FID.
		Company_FID = ClientFID,
		[TzField("coaName", TzFieldType.String)]
		coaName,
		CreationDate,
		ID_COAName,
		ID_COASortRule,
		Image,
		[TzField("IsActive", TzFieldType.False)]
		IsActive,
		isActive = IsActive,
		IsDefault,
		IsFolder,
		[TzField("IsMaster", TzFieldType.False)]
		IsMaster,
		// One flag, the client's master chart: NewAccount and the client class name it IsMaster, COABuilder coaIsMaster.
		coaIsMaster = IsMaster,
		// The client's master chart, whose tree holds every account: the financial report's monthly balances read it.
		IsSubAccount = IsMaster,
		// The chart the reports' accounting figures are read from (flag 1): the master chart.
		AccountingFlag = IsMaster,
		// The chart's save edits an account item's account itself in the master chart (where the accounts are made), and makes no artificial items there.
		NoCOAEdit = IsMaster,
		[TzField("IsReferenced", TzFieldType.False)]
		IsReferenced,
		[TzField("masterAccounts", TzFieldType.False)]
		masterAccounts,
		[TzField("Name", TzFieldType.String)]
		Name,
		NAME = Name,
		name = Name,
		None,
		Principal
	}
}
