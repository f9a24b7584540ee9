namespace IxtaVik
{
	public enum TzSettingsKey
	{
		Service,
		Site
	}
}
