using System;
using System.Collections.Generic;
using ExcelDna.Integration;
using Microsoft.Office.Interop.Excel;
using SeldaRio;
using Xunit;

namespace Obbenix.Tests.SeldaRio
{
	/// <summary>
	/// The add-in registers process-wide handlers that show message boxes (assembly resolve,
	/// unhandled exceptions), so it runs in an application domain of its own.
	/// </summary>
	public class MelriNexTests
	{
		public class Runner : MarshalByRefObject
		{
			public string CellFunctionWithoutExcel()
			{
				ExcelDnaUtil.Application = null;
				return MelriNex.TopalCurrentClientName();
			}

			public object[] SheetDump()
			{
				Application excel = new Application();
				Worksheet sheet = (Worksheet)excel.Workbooks.Add().Sheets[1];
				List<object[]> cache = new List<object[]>();
				MelriNex.CacheRow(cache, new DateTime(2026, 1, 31), "1000", 12.5m);
				MelriNex.CacheRow(cache, new DateTime(2026, 2, 28), "1020", 3m);
				MelriNex.DisplayCache(sheet, 2, cache);
				Range cells = sheet.Cells;
				return new object[] { ((Range)cells[2, 1]).Value2, ((Range)cells[3, 2]).Value2, ((Range)cells[2, 1]).NumberFormat, ((Range)cells[3, 3]).NumberFormat, ((Range)cells[1, 1]).Value2 };
			}
		}

		static T InDomain<T>(Func<Runner, T> run)
		{
			AppDomain domain = AppDomain.CreateDomain("SeldaRio", null, AppDomain.CurrentDomain.SetupInformation);
			try
			{
				Runner runner = (Runner)domain.CreateInstanceAndUnwrap(typeof(Runner).Assembly.FullName, typeof(Runner).FullName);
				return run(runner);
			}
			finally
			{
				AppDomain.Unload(domain);
			}
		}

		[Fact]
		public void ACellFunctionWithoutExcelAnswersAnErrorText()
		{
			Assert.Equal("#error: App is null", InDomain(r => r.CellFunctionWithoutExcel()));
		}

		[Fact]
		public void ASheetDumpFillsRowsFromTheSecondWithDateAndTextFormats()
		{
			object[] result = InDomain(r => r.SheetDump());
			Assert.Equal(new object[] { new DateTime(2026, 1, 31), "1020", "dd.MM.yyyy", "@", null }, result);
		}
	}
}
