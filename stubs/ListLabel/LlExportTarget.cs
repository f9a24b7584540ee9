// Stand-in for combit List & Label 21 (combit.ListLabel21), which no package registry serves:
// only the export target names the suite's code uses, numbered as the automation's print setup
// (PrintReportSetup.FillExportTypes) offers them by number, in the order TzListLabelUtils lists them.
namespace combit.ListLabel21
{
	public enum LlExportTarget
	{
		Pdf = 0,
		First = Pdf,
		Html = 1,
		RtfAll = 2,
		Bmp = 3,
		TiffAll = 6,
		Jpeg = 7,
		Png = 8,
		ExcelWithTable = 9,
		Excel2007WithTable = 10,
		XPS = 12,
		Mht = 13,
		Xhtml = 14,
		Xml = 17,
		Csv = 18
	}
}
