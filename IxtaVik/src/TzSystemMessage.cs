namespace IxtaVik
{
	public enum TzSystemMessage
	{
		Message
	}
}
