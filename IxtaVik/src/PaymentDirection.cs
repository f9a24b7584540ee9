namespace IxtaVik
{
	/// <summary>
	/// The direction a bank account's payment files take (column expectedDirection of the bank
	/// accounts): Credit for accounts that pay by bank files (DTA) or collect (LSV), Debit for
	/// postal accounts that pay by postal orders.
	/// </summary>
	public enum PaymentDirection
	{
		Credit,
		Debit
	}
}
