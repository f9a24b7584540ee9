namespace IxtaVik
{
	public enum TzGetLicenseType
	{
		SERVER
	}
}
