namespace IxtaVik
{
	[System.Flags]
	public enum TzKeyState
	{
		Default = 1,
		Edited = 4,
		Empty = 0,
		New = 2
	}
}
