namespace IxtaVik
{
	public enum TzQueryStateEnum
	{
		readError,
		writeError
	}
}
