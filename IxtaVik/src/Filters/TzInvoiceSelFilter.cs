namespace IxtaVik
{
	/// <summary>The column filter of an invoice select: Empty is a filter of TzInvoiceFilter columns to add to.</summary>
	public static class TzInvoiceSelFilter
	{
		public static TzFilter Empty
		{
			get { return new TzFilter(typeof(TzInvoiceFilter)); }
		}
	}
}
