namespace IxtaVik
{
	/// <summary>
	/// Placeholders of these texts; the first commit names none of them.
	/// </summary>
	public enum TzEZAGJokers
	{
	}
}
