// Stand-in for combit List & Label 21 (combit.ListLabel21), which no package registry serves:
// only the export target names the suite's code uses.
namespace combit.ListLabel21
{
	public enum LlExportTarget
	{
		Pdf,
		First = Pdf,
		Html,
		RtfAll,
		Bmp,
		TiffAll,
		Jpeg,
		Png,
		Excel,
		ExcelWithTable,
		Excel2007WithTable,
		XPS,
		Mht,
		Xhtml,
		Xml,
		Csv
	}
}
