namespace IxtaVik
{
	[TzSetupTable(TzTable.Creditor, true)]
	public enum TzCreditorFrnFilter
	{
		AccountCaption,
		[TzField("AdrNr", TzFieldType.String)]
		AdrNr,
		ClientFID,
		CltID,
		GAccNr,
		HasInvoices,
		IntNr,
		PayTermNr,
		PersonTypeFID,
		tz_CreditorEmail,
		tz_CreditorWeb
	}
}
