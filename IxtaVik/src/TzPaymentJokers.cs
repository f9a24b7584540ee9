namespace IxtaVik
{
	/// <summary>
	/// Placeholders of these texts; none is named.
	/// </summary>
	public enum TzPaymentJokers
	{
	}
}
