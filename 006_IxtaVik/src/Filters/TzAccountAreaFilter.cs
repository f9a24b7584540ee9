namespace IxtaVik
{
	[TzSetupTable(TzTable.AccountArea)]
	public enum TzAccountAreaFilter
	{
		[TzField("accAreaID", TzFieldType.Integer1m)]
		AccountAreaID,
		accountAreaID = AccountAreaID,
		ID = AccountAreaID,
		fid = AccountAreaID,
		// The area and its name as the account areas' list and DeleteAccArea name them.
		Aac = AccountAreaID,
		[TzField("accountAreaBalanceOrNominal", TzFieldType.False)]
		accountAreaBalanceOrNominal,
		All,
		areClientFID,
		areID,
		[TzField("areIsEBanking", TzFieldType.False)]
		areIsEBanking,
		[TzField("BalanceOrNominal", TzFieldType.False)]
		BalanceOrNominal,
		balanceOrNominal = BalanceOrNominal,
		C,
		ClientFID,
		clientFID = ClientFID,
		AdcMandtNr = ClientFID,
		ClientID,
		CLIENTID = ClientID,
		COA,
		Code,
		IsDeleted,
		IsMainArea,
		[TzField("Name", TzFieldType.String)]
		Name,
		NAME = Name,
		name = Name,
		Text = Name,
		Sequence,
		[TzField("UsePrintColumnText", TzFieldType.False)]
		UsePrintColumnText
	}
}
