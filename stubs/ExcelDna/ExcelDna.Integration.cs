// Stand-in for ExcelDna.Integration (Excel-DNA), the loader that hosts .NET add-ins in Excel: only the
// members the add-in uses. There is no Excel here: the program that plays Excel's part sets
// ExcelDnaUtil.Application and XlCall.XllPath, creates the IExcelAddIn and calls AutoOpen itself.
// The worksheet functions it registers with Excel are the add-in's (FindFunction).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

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

		private static Dictionary<string, MethodInfo> functions;

		/// <summary>
		/// A registered worksheet function by its name (any case), or null: the public static
		/// methods marked ExcelFunction of the add-in's library, the assembly this stand-in is built
		/// into, under the attribute's name or their own.
		/// </summary>
		internal static MethodInfo FindFunction(string name)
		{
			if (functions == null)
				functions = typeof(ExcelDnaUtil).Assembly.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Static))
					.Select(m => new { Method = m, Attribute = (ExcelFunctionAttribute)m.GetCustomAttribute(typeof(ExcelFunctionAttribute)) })
					.Where(f => f.Attribute != null).ToDictionary(f => f.Attribute.Name ?? f.Method.Name, f => f.Method, StringComparer.OrdinalIgnoreCase);
			MethodInfo function;
			return functions.TryGetValue(name, out function) ? function : null;
		}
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
