namespace IxtaVik
{
	public enum TzInvoiceType
	{
		PurchaseInvoice,
		SalesInvoice
	}
}
