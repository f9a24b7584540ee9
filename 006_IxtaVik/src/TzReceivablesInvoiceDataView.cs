namespace IxtaVik
{
	public enum TzReceivablesInvoiceDataView
	{
		OpenInvoices
	}
}
