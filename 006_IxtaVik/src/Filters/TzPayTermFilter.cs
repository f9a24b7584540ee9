namespace IxtaVik
{
	[TzSetupTable(TzTable.PayTerm)]
	public enum TzPayTermFilter
	{
		BankFID,
		[TzField("cePayDays", TzFieldType.Integer0)]
		cePayDays,
		cePayTermFID,
		Client,
		ClientFID,
		ClientID,
		Code,
		code = Code,
		[TzField("Days", TzFieldType.Integer0)]
		Days,
		description,
		dueDays,
		FirmFID,
		PayMethodID,
		PayTerm
	}
}
