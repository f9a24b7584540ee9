namespace IxtaVik
{
	[TzSetupTable(TzTable.PayTerm)]
	public enum TzPayTermFilter
	{
		BankFID,
		cePayDays,
		cePayTermFID,
		Client,
		ClientFID,
		ClientID,
		Code,
		code = Code,
		Days,
		description,
		dueDays,
		FirmFID,
		PayMethodID,
		PayTerm
	}
}
