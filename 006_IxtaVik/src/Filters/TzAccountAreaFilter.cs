namespace IxtaVik
{
	[TzSetupTable(TzTable.AccountArea)]
	public enum TzAccountAreaFilter
	{
		AccountAreaID,
		accountAreaID = AccountAreaID,
		ID = AccountAreaID,
		Aac,
		accountAreaBalanceOrNominal,
		AdcMandtNr,
		All,
		areClientFID,
		areID,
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
		Name,
		NAME = Name,
		name = Name,
		Sequence,
		Text,
		UsePrintColumnText
	}
}
