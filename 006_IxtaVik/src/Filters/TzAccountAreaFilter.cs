namespace IxtaVik
{
	[TzSetupTable(TzTable.AccountArea)]
	public enum TzAccountAreaFilter
	{
		Aac,
		accountAreaBalanceOrNominal,
		AccountAreaID,
		accountAreaID = AccountAreaID,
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
		ID,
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
