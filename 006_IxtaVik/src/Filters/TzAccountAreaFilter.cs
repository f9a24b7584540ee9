namespace IxtaVik
{
	[TzSetupTable(TzTable.AccountArea)]
	public enum TzAccountAreaFilter
	{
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
