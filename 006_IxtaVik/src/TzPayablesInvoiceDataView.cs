namespace IxtaVik
{
	public enum TzPayablesInvoiceDataView
	{
		OpenInvoices
	}
}
