namespace IxtaVik
{
	[TzSetupTable(TzTable.PayTerm)]
	public enum TzPayTermFilter
	{
		/// <summary>The key (the first member).</summary>
		[TzField("payTermID", TzFieldType.Integer1m)]
		PayTerm,
		BankFID,
		[TzField("cePayDays", TzFieldType.Integer0)]
		cePayDays,
		cePayTermFID,
		[TzField("ClientFID", TzFieldType.Integer1m)]
		ClientFID,
		Client = ClientFID,
		ClientID = ClientFID,
		Code,
		code = Code,
		[TzField("Days", TzFieldType.Integer0)]
		Days,
		description,
		dueDays,
		FirmFID,
		PayMethodID
	}
}
