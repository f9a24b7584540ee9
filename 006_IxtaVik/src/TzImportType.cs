namespace IxtaVik
{
	public enum TzImportType
	{
		BatchFlushing = 2,
		Update = 1
	}
}
