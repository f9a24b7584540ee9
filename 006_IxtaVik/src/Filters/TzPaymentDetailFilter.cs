namespace IxtaVik
{
	public enum TzPaymentDetailFilter
	{
		InvoiceFID,
		PartyName,
		Payslip,
		ToPay
	}
}
