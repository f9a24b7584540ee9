namespace IxtaVik
{
	public enum TzReportPrintAction
	{
		Design,
		Export,
		GetPageCount,
		PreviewLLFile,
		Print,
		SetPageCountFirst,
		SetPageCountOther
	}
}
