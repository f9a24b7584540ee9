namespace IxtaVik
{
	/// <summary>
	/// -1 is the id of no record, as foreign key columns hold it.
	/// </summary>
	public enum TzFKs
	{
		None = -1
	}
}
