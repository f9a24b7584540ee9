namespace IxtaVik
{
	public enum TzTextBlockPaymentRun
	{
		PaymentRunText,
		PaymentText
	}
}
