namespace JalraRex
{
	/// <summary>
	/// Kind of a posting line of an incoming e-invoice (column InvoicePostingTypeFID of the
	/// posting rows): an article, a financial-discount article (dropped when the invoice is
	/// posted), a debit discount (posted to the discount account), a VAT deviation (posted to the
	/// VAT deviation account) or a line whose account the user must choose.
	/// </summary>
	public enum EInvoicePostingType
	{
		cArticle,
		cFinDiscArticle,
		cDebitDiscount,
		cVOTDeviation,
		cAccountIt
	}
}
