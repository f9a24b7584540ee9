namespace IxtaVik
{
	/// <summary>
	/// Byte-backed, so Data is 0, Abort 1, System 2.
	/// </summary>
	public enum TzQueryType : byte
	{
		Data,
		Abort,
		System
	}
}
