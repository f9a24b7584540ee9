namespace IxtaVik
{
	[TzSetupTable(TzTable.AccountArea)]
	public enum TzAccountAreaFilter
	{
		// The area's key as the clients send it and the chart reports read it (accAreaID).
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
		// The chart reports select an area's IsMainArea and read it as balanceOrNominal: the balance area.
		IsMainArea = BalanceOrNominal,
		C,
		ClientFID,
		clientFID = ClientFID,
		// The chart reports select the client's areas by COA, the session's client.
		COA = ClientFID,
		AdcMandtNr = ClientFID,
		ClientID,
		CLIENTID = ClientID,
		Code,
		IsDeleted,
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
