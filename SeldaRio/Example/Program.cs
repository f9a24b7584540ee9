using System;
using System.Linq;
using System.Reflection;
using ExcelDna.Integration;
using Microsoft.Office.Interop.Excel;
using SeldaRio;

namespace SeldaRioExample
{
	/// <summary>
	/// Excel's part, no more: loads the add-in as ExcelDna would (the XLL's path, the application
	/// object, an instance of its IExcelAddIn and AutoOpen), puts the login the login dialog would
	/// take into the add-in's settings, and calls worksheet functions by name as cells would.
	/// Arguments: server[:port] login password client fiscalYear accountCode
	/// </summary>
	static class Program
	{
		static object Call(string function, params object[] args)
		{
			MethodInfo method = typeof(MelriNex).GetMethods(BindingFlags.Public | BindingFlags.Static)
				.Single(m => m.Name == function && m.GetCustomAttributes(typeof(ExcelFunctionAttribute), false).Length > 0);
			object result;
			try
			{
				result = method.Invoke(null, args);
			}
			catch (TargetInvocationException e)
			{
				// What a cell shows when its function throws.
				result = "#VALUE! " + e.InnerException.Message;
			}
			Console.WriteLine("={0}({1}) -> {2}", function, string.Join(", ", args), result);
			return result;
		}

		static int Main(string[] args)
		{
			if (args.Length < 6)
			{
				Console.WriteLine("usage: SeldaRioExample server[:port] login password client fiscalYear accountCode");
				return 2;
			}
			// The host's UI is up before it loads add-ins (under Mono its start probes an optional
			// UI automation assembly: after the add-in's resolve handler is in, that is a message box).
			System.Windows.Forms.Application.EnableVisualStyles();
			Application excel = new Application();
			excel.Workbooks.Add();
			ExcelDnaUtil.Application = excel;
			XlCall.XllPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MelriNex.xll");
			IExcelAddIn addIn = (IExcelAddIn)Activator.CreateInstance(typeof(MelriNex).Assembly.GetTypes().Single(t => t.IsClass && !t.IsAbstract && typeof(IExcelAddIn).IsAssignableFrom(t)));
			addIn.AutoOpen();

			MelriNexClientManager manager = (MelriNexClientManager)MelriNex.Manager;
			manager.ServerAddress = args[0];
			manager.LoginName = args[1];
			manager.Settings.Password = args[2];
			int exitCode = 1;
			if (!manager.Login(null, true))
				Console.WriteLine("login failed: " + manager.LoginMsg);
			// Without the client the other functions have nothing to answer (the sheet dump shows its message box).
			else if ((string)Call("TopalSetGlobalClient", args[3]) == "OK")
			{
				Call("TopalSetGlobalFiscalYear", args[4]);
				Call("TopalCurrentClientName");
				Call("TopalBaeBalance", args[5]);
				Call("TopalGetAccounts");
				Worksheet sheet = excel.Worksheets.Cast<Worksheet>().FirstOrDefault(w => w.Name == "Accounts");
				if (sheet != null)
				{
					object[,] cells = (object[,])sheet.UsedRange.Formula;
					for (int r = 0; r < cells.GetLength(0); r++)
						Console.WriteLine(string.Join("\t", Enumerable.Range(0, cells.GetLength(1)).Select(c => cells[r, c])));
				}
				exitCode = 0;
			}
			addIn.AutoClose();
			// The add-in's manager thread runs until the host process ends.
			Environment.Exit(exitCode);
			return exitCode;
		}
	}
}
