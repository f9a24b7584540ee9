// Stand-in for ExcelDna.Integration (Excel-DNA), the loader that hosts .NET add-ins in Excel: only the
// members the add-in uses. There is no Excel here: the program that plays Excel's part sets
// ExcelDnaUtil.Application and XlCall.XllPath, creates the IExcelAddIn and calls AutoOpen itself.
using System;

namespace ExcelDna.Integration
{
	/// <summary>An add-in's entry points, called when the XLL is loaded and unloaded.</summary>
	public interface IExcelAddIn
	{
		void AutoOpen();
		void AutoClose();
	}

	/// <summary>Marks a public static method as a worksheet function.</summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class ExcelFunctionAttribute : Attribute
	{
		public string Name;
		public string Category;
		public string Description;
	}

	public static class ExcelDnaUtil
	{
		/// <summary>The host's application object (set by the host).</summary>
		public static object Application { get; set; }
	}

	public static class XlCall
	{
		/// <summary>The C API function that answers the full path of the loaded XLL.</summary>
		public const int xlGetName = 16393;

		/// <summary>The path of the loaded XLL (set by the host).</summary>
		public static string XllPath { get; set; }

		public static object Excel(int xlFunction, params object[] parameters)
		{
			if (xlFunction == xlGetName && XllPath != null)
				return XllPath;
			throw new InvalidOperationException("XlCall " + xlFunction + " needs Excel");
		}
	}
}
