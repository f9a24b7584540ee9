namespace IxtaVik
{
	public enum TzTaxType
	{
		NonTaxable,
		UniersalTax
	}
}
