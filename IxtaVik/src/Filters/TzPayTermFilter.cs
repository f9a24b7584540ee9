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
		// An import finds a payment term the client has by its client and code (a copy of another client's defaults).
		[TzField("ClientFID", TzFieldType.Integer1m), TzCoincedenceField]
		ClientFID,
		Client = ClientFID,
		ClientID = ClientFID,
		[TzCoincedenceField]
		Code,
		code = Code,
		description,
		[TzField("dueDays", TzFieldType.Integer0)]
		dueDays,
		cePayDays = dueDays,
		// The document commands (GetInvoiceDocuments, GetTransactionDocuments) select the client's pay terms by this name.
		FirmFID = ClientFID,
		PayMethodID = dueDays + 2
	}
}
