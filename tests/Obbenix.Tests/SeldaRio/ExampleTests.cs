using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using FenvaVikAPI;
using IxtaVik;
using Xunit;

namespace Obbenix.Tests.SeldaRio
{
	/// <summary>
	/// The add-in through its example program (Excel's part, README command) against a server that
	/// answers in the layouts of the JalraRex handlers (the application server's dispatcher is not in the
	/// build yet). A process of its own: the add-in's manager thread runs until its host ends.
	/// </summary>
	public class ExampleTests
	{
		static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));

		static readonly Guid clientGuid = Guid.NewGuid();

		static DataTable Table(params TzDataRow[] rows)
		{
			DataTable table = rows[0].ExportToDataTable();
			for (int i = 1; i < rows.Length; i++)
				table.ImportRow(rows[i].ExportToDataTable().Rows[0]);
			return table;
		}

		static DataTable FiscalYears()
		{
			FiscalYear fy2025 = new FiscalYear { ID = 10, Name = "2025", DateFrom = new DateTime(2025, 1, 1), DateUntil = new DateTime(2025, 12, 31) };
			FiscalYear fy2026 = new FiscalYear { ID = 11, Name = "2026", DateFrom = new DateTime(2026, 1, 1), DateUntil = new DateTime(2026, 12, 31) };
			DataTable table = Table(fy2025, fy2026);
			table.Columns.Add("clientGUID", typeof(Guid));
			foreach (DataRow row in table.Rows)
				row["clientGUID"] = clientGuid;
			return table;
		}

		static void Serve(TcpListener listener)
		{
			using (TcpClient client = listener.AcceptTcpClient())
			{
				NetworkStream stream = client.GetStream();
				int fiscalYear = 10;
				TzQuery read = new TzQuery();
				while (read.Read(stream))
				{
					TzQuery answer = (TzQuery)read.Clone();
					answer.DS.Tables.Clear();
					answer.Empty = false;
					DataTable current = new DataTable("Current");
					current.Columns.Add("currClientGUID", typeof(Guid));
					current.Columns.Add("currFiscalYearFID", typeof(int));
					if (read.Cmd == TzCommand.SetGlobalFiscalYear)
						fiscalYear = (int)read.DS.Tables["Current"].Rows[0]["currFiscalYearFID"];
					current.Rows.Add(clientGuid, fiscalYear);
					if (read.Cmd == TzCommand.LoginCommand || read.Cmd == TzCommand.SetGlobalClient || read.Cmd == TzCommand.SetGlobalFiscalYear)
					{
						Client demo = new Client { ID = 1, Name = "Demo", Code = "D" };
						demo[TzClientFilter.Guid].Value = clientGuid.ToString();
						answer.DS.Tables.Add(Table(demo));
						answer.DS.Tables.Add(FiscalYears());
						answer.DS.Tables.Add(current);
					}
					else if (read.Cmd == TzCommand.GetCOATree)
					{
						answer.DS.Tables.Add(Table(new COA { ID = 1, Name = "Chart" }));
						COATreeView cash = new COATreeView { ID = 100, CoaFID = 1, Code = "1000", Name = "Cash", Type = (int)TzTreeItemType.ACCOUNT, AccountFID = 5 };
						cash["balance"].Value = 150.5m;
						answer.DS.Tables.Add(Table(cash));
					}
					else if (read.Cmd == TzCommand.GetAccounts)
						answer.DS.Tables.Add(Table(new Account { ID = 5, Code = "1000", Name = "Cash", Balance = 150.5m }));
					answer.Result = TzCommandError.OK;
					answer.Send(stream);
					read = new TzQuery();
				}
			}
		}

		[Fact]
		public void CellFunctionsSetTheGlobalClientAndYearReadABalanceAndDumpTheAccounts()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			new Thread(() => Serve(listener)) { IsBackground = true }.Start();
			ProcessStartInfo info = new ProcessStartInfo("mono", "SeldaRioExample.exe 127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + " user pw Demo 2026 1000")
			{
				WorkingDirectory = Path.Combine(Root, "SeldaRio/Example/bin/Debug"),
				UseShellExecute = false,
				RedirectStandardOutput = true
			};
			info.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(Path.GetTempPath(), "seldario-test-" + Guid.NewGuid().ToString("N"));
			using (Process process = Process.Start(info))
			{
				var read = process.StandardOutput.ReadToEndAsync();
				bool exited = process.WaitForExit(180000);
				if (!exited)
					process.Kill();
				string output = read.Result;
				Assert.True(exited, output);
				Assert.Contains("=TopalSetGlobalClient(Demo) -> OK", output);
				Assert.Contains("=TopalSetGlobalFiscalYear(2026) -> OK", output);
				Assert.Contains("=TopalBaeBalance(1000) -> 150.5", output);
				Assert.Contains("1000\t=TopalBaeName(A2)", output);
				Assert.Equal(0, process.ExitCode);
			}
			listener.Stop();
		}
	}
}
