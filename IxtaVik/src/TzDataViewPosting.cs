namespace IxtaVik
{
	/// <summary>The posting list as a client asks the server for it.</summary>
	public class TzDataViewPosting : TzDataView
	{
		public TzDataViewPosting() : base(TzDataViewEnum.PostingDataView) { }
	}

	/// <summary>The receivable invoices list as a client asks the server for it.</summary>
	public class TzDataViewReceivablesInvoice : TzDataView
	{
		public TzDataViewReceivablesInvoice() : base(TzDataViewEnum.DATAVIEW_INVOICE_RECEIVABLES) { }
	}

	/// <summary>The payable invoices list as a client asks the server for it.</summary>
	public class TzDataViewPayablesInvoice : TzDataView
	{
		public TzDataViewPayablesInvoice() : base(TzDataViewEnum.DATAVIEW_INVOICE_PAYABLES) { }
	}
}
