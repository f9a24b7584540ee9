namespace IxtaVik
{
	/// <summary>An invoice's type: the person role of its party (TzInvoiceFilter.InvoiceTypeFID).</summary>
	public enum TzInvoiceType
	{
		PurchaseInvoice = TzPersonRole.Creditor,
		SalesInvoice = TzPersonRole.Debtor
	}
}
