namespace IxtaVik
{
	public enum TzPaymentDetailFilter
	{
		InvoiceFID,
		[TzField("PartyName", TzFieldType.String)]
		PartyName,
		[TzField("Payslip", TzFieldType.String)]
		Payslip,
		[TzField("ToPay", TzFieldType.Decimal0)]
		ToPay
	}
}
