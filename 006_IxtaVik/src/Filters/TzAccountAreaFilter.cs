namespace IxtaVik
{
	[TzSetupTable(TzTable.AccountArea)]
	public enum TzAccountAreaFilter
	{
		[TzField("AccountAreaID", TzFieldType.Integer1m)]
		AccountAreaID,
		accountAreaID = AccountAreaID,
		ID = AccountAreaID,
		Aac,
		[TzField("accountAreaBalanceOrNominal", TzFieldType.False)]
		accountAreaBalanceOrNominal,
		AdcMandtNr,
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
		ClientID,
		CLIENTID = ClientID,
		COA,
		Code,
		fid,
		IsDeleted,
		IsMainArea,
		[TzField("Name", TzFieldType.String)]
		Name,
		NAME = Name,
		name = Name,
		Sequence,
		Text,
		[TzField("UsePrintColumnText", TzFieldType.False)]
		UsePrintColumnText
	}
}
