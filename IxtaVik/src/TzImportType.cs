namespace IxtaVik
{
	[System.Flags]
	public enum TzImportType
	{
		BatchFlushing = 2,
		Update = 1
	}
}
