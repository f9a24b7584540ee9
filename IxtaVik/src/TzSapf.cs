namespace IxtaVik
{
	public enum TzSapf
	{
		L_CreditNote,
		L_Invoice,
		L_Reminder,
		V_CreditNote,
		V_Invoice
	}
}
