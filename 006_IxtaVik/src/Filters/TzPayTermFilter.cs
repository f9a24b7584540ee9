namespace IxtaVik
{
	[TzSetupTable(TzTable.PayTerm)]
	public enum TzPayTermFilter
	{
		/// <summary>The key (the first member).</summary>
		[TzField("payTermID", TzFieldType.Integer1m)]
		PayTerm,
		cePayTermFID = PayTerm,
		BankFID,
		[TzField("ClientFID", TzFieldType.Integer1m)]
		ClientFID,
		Client = ClientFID,
		ClientID = ClientFID,
		Code,
		code = Code,
		description,
		[TzField("dueDays", TzFieldType.Integer0)]
		dueDays,
		cePayDays = dueDays,
		FirmFID,
		PayMethodID
	}
}
