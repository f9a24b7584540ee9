namespace IxtaVik
{
	public enum TzInvoiceSelFilter
	{
		Empty
	}
}
