namespace IxtaVik
{
	public enum TzPersonType
	{
		Purchaser,
		Vendor
	}
}
