namespace IxtaVik
{
	public enum TzEZAGFeeChargeType
	{
		SLEVsender
	}
}
