namespace IxtaVik
{
	public enum TzSystemProperties
	{
		ServerState
	}
}
