namespace IxtaVik
{
	public enum TzTaxKey
	{
		Tax
	}
}
