namespace IxtaVik
{
	public enum TzPayMethodKinds
	{
		tzpmk_APDefault,
		tzpmk_ARDefault
	}
}
