using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ExcelDna.Integration;
using IxtaVik;
using JalraRex;
using Microsoft.Office.Interop.Excel;
using Obbenix.Tests.SqlServerStandIn;
using SeldaRio;
using Xunit;
using Form = System.Windows.Forms.Form;

namespace Obbenix.Tests.SeldaRio
{
	/// <summary>
	/// The add-in's worksheet functions as the example loads the add-in (the XLL's path, the
	/// application object, AutoOpen and the add-in's own client class), behind a chosen client:
	/// the client "Demo" (code D1, Bern) with the fiscal year 2026. The add-in registers
	/// process-wide handlers that show message boxes, so it runs in an application domain of its
	/// own (the server stays in the test's: Entity Framework, which its master database uses,
	/// crashes Mono when loaded again in a new domain); a message box a function shows is closed
	/// and fails the test.
	/// </summary>
	public class AddInTests
	{
		const string Seed = "UPDATE Client SET Code = 'D1', City = 'Bern', Street = 'Main Street 1', Zip = '3000' WHERE ClientID = 1;"
			+ " INSERT INTO Country (ClientFID, code, CountryName) VALUES (1, 'CH', 'Switzerland');"
			+ " INSERT INTO Currency (ClientFID, Isocode, Name, Rate, Unit) VALUES (1, 'CHF', 'Swiss Franc', 1, 1);"
			+ " INSERT INTO Bank (ClientFID, code, Name, SWIFTCode) VALUES (1, '700', 'Cantonal Bank', 'KBZHCHZZ');"
			+ " INSERT INTO Party (ClientFID, PartyNum, shortName, Name, City, address1) VALUES (1, 1, 'ACME', 'Acme Ltd', 'Zurich', 'Station Road 2');"
			+ " INSERT INTO Vat (ClientFID, Code, Description) VALUES (1, 'V77', 'VAT 7.7 %'); INSERT INTO VATRate (VatFID, Rate, VATPeriodFID) VALUES (1, 7.7, 1);";

		public class Runner : MarshalByRefObject
		{
			private Application excel;
			private IExcelAddIn addIn;
			private MelriNexClientManager manager;
			private readonly List<string> messageBoxes = new List<string>();

			/// <summary>Loads the add-in as the example does and logs it in with the login its dialog would take.</summary>
			public void Load(string serverAddress, string login, string password)
			{
				// The host's UI is up before it loads add-ins (the example enables visual styles:
				// under Mono that start probes an optional assembly, which the add-in's resolve
				// handler answers with a message box), here without windows of the test's thread:
				// Mono posts the end of a message loop to the first thread with windows, which
				// is to be the manager's.
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(System.Windows.Forms.Application).TypeHandle);
				excel = new Application();
				excel.Workbooks.Add();
				ExcelDnaUtil.Application = excel;
				XlCall.XllPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MelriNex.xll");
				addIn = new MelriNex();
				addIn.AutoOpen();
				manager = (MelriNexClientManager)MelriNex.Manager;
				new Thread(CloseMessageBoxes) { IsBackground = true }.Start();
				manager.ServerAddress = serverAddress;
				manager.LoginName = login;
				manager.Settings.Password = password;
				if (!manager.Login(null, true))
					throw new InvalidOperationException(manager.LoginMsg);
			}

			/// <summary>The client class reads the chosen client (the "Current" table of an answer).</summary>
			public void ReadCurrent(System.Data.DataSet current)
			{
				typeof(PelvaTor.TzClientManager).GetMethod("ReadCurrent", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(manager, new object[] { current });
			}

			/// <summary>Ends the manager's thread and the add-in; answers the message boxes shown meanwhile.</summary>
			public string[] Close()
			{
				manager.Dispose();
				// The manager's thread ends with its message loop before the domain goes (an abort
				// there is an exception its handler shows in a message box). Under Mono a thread's
				// end of loop may miss its wake-up while another thread talks to the display: posted
				// again until it ends.
				var field = typeof(MelriNex).GetField("manager", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
				var loop = (System.Windows.Forms.Control)typeof(PelvaTor.TzClientManager).GetField("loopInvoker", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(manager);
				for (int i = 0; field.GetValue(null) != null && i < 100; i++)
				{
					Thread.Sleep(100);
					if (i % 10 == 9)
						loop.BeginInvoke(new Action(System.Windows.Forms.Application.ExitThread));
				}
				addIn.AutoClose();
				return messageBoxes.ToArray();
			}

			private void CloseMessageBoxes()
			{
				while (true)
				{
					Thread.Sleep(500);
					try
					{
						foreach (Form box in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToArray())
						{
							messageBoxes.Add(box.Text + " " + box.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.GetValue(box));
							box.BeginInvoke(new Action(box.Close));
						}
					}
					catch (InvalidOperationException)
					{
					}
				}
			}

			/// <summary>The rows of a sheet, each its cells' formulas joined by tabs.</summary>
			private string[] Sheet(string name)
			{
				Worksheet sheet = excel.Worksheets.Cast<Worksheet>().Single(w => w.Name == name);
				object[,] cells = (object[,])sheet.UsedRange.Formula;
				return Enumerable.Range(0, cells.GetLength(0)).Select(r => string.Join("\t", Enumerable.Range(0, cells.GetLength(1)).Select(c => cells[r, c]))).ToArray();
			}

			public object[] ClientAndFiscalYearCells()
			{
				return new object[]
				{
					MelriNex.TopalCurrentClientName(), MelriNex.TopalCurrentClientCode(), MelriNex.PelvaTorCode("Demo"), MelriNex.PelvaTorCity("Demo"),
					MelriNex.PelvaTorStreet("Demo"), MelriNex.PelvaTorZip("Demo"), MelriNex.PelvaTorZip("Other"),
					MelriNex.TopalCurrentFiscalYear(), MelriNex.TopalCurrentFiscalYearDateFrom(), MelriNex.TopalCurrentFiscalYearDateUntil(),
					MelriNex.TopalGetFiscalYearDateFrom("2026"), MelriNex.TopalGetFiscalYearDateUntil("2026"), MelriNex.TopalGetPreviousYear("2026"),
					MelriNex.TopalSetGlobalFiscalYear("2026"), MelriNex.TopalSetGlobalFiscalYear("1999"),
					MelriNex.TopalSetGlobalVATPeriod(new DateTime(2026, 1, 1)), MelriNex.TopalSetGlobalVATPeriod(new DateTime(2026, 7, 1)),
					MelriNex.TopalSetGlobalVATPeriodByClient("Demo", new DateTime(2026, 1, 1))
				};
			}

			public object[] SheetDumps()
			{
				// The client's languages, saved by the language screen's command.
				foreach (string[] language in new[] { new[] { "DE", "German" }, new[] { "FR", "French" } })
				{
					TzDataRow row = new TzDataRow(TzTable.Language);
					row[TzLanguageFilter.ISOCode].Value = language[0];
					row[TzLanguageFilter.Language].Value = language[1];
					using (TzQuery query = new TzQuery(TzCommand.LanguageSave))
					{
						query.DS.Tables.Add(row.ExportToDataTable());
						Assert.Equal(TzCommandError.OK, manager.ProcessQuery(query, false).Result);
					}
				}
				MelriNex.TopalGetCountries();
				MelriNex.TopalGetCurrencies();
				MelriNex.TopalGetLanguages();
				MelriNex.TopalGetBanks();
				MelriNex.TopalGetParties();
				MelriNex.TopalGetVATs();
				MelriNex.TopalCOALegend();
				return new[] { "Settings", "Countries", "Currencies", "Languages", "Banks", "Parties", "VAT", "COA Legend" }.Select(Sheet).ToArray<object>();
			}

			public object[] PropertiesForm()
			{
				MelriNex.TopalShowProperties();
				Form form = System.Windows.Forms.Application.OpenForms.OfType<FormTopal>().Single();
				return new object[] { form.Visible }.Concat(new[] { "cb_Clients", "cb_FiscalYears", "cb_VATPeriods" }.Select(name =>
				{
					var comboBox = (System.Windows.Forms.ToolStripComboBox)typeof(FormTopal).GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(form);
					return (object)(comboBox.Items.Count + " " + comboBox.Text);
				})).ToArray();
			}

			public object[] Balances()
			{
				DateTime from = new DateTime(2026, 1, 1), february = new DateTime(2026, 2, 28);
				return new object[]
				{
					MelriNex.TopalBaeBalance("1000"), MelriNex.TopalBaeBalance("2000"), MelriNex.TopalBaeBalance("4000"), MelriNex.TopalBaeBalance("3000"),
					MelriNex.TopalBaeBalanceByDates("1000", from, february), MelriNex.TopalBaeBalanceByDate("1000", february), MelriNex.TopalBaeBalanceFC("1000"),
					MelriNex.TopalBaeBalanceCF("1000"), MelriNex.TopalBaeBudgetByDates("4000", from, new DateTime(2026, 12, 31)), MelriNex.TopalResetAccounts(),
					MelriNex.TopalBaeName("1000"), MelriNex.TopalBaeParentCode("1000"), MelriNex.TopalBaeCOAType("1000"), MelriNex.TopalBaeAccountType("2000"),
					MelriNex.TopalBaeActive("1000"), MelriNex.TopalBaeCurrency("1000"), MelriNex.TopalBaeName("9999"), MelriNex.TopalBaeBalance("9999")
				};
			}

			/// <summary>The mirror cells with the mirrors' balances loaded, as the add-in's setting DefLoadCOAMirrorsBalance has it.</summary>
			public object[] MirrorCells()
			{
				manager.DefLoadCOAMirrorsBalance = true;
				DateTime from = new DateTime(2026, 1, 1), until = new DateTime(2026, 12, 31), march = new DateTime(2026, 3, 31);
				return new object[]
				{
					MelriNex.TopalBaeCOAHasMirror("1000"), MelriNex.TopalBaeCOAHasMirror("4000"), MelriNex.TopalBaeMirrorName("1000"), MelriNex.TopalBaeMirrorNameByClient("Demo", "1000"),
					MelriNex.TopalBaeMirrorParentCode("1000"), MelriNex.TopalBaeMirrorAccountType("1000"), MelriNex.TopalBaeMirrorAccountTypeCode("1000"), MelriNex.TopalBaeMirrorCOAType("1000"),
					MelriNex.TopalBaeMirrorCOATypeCode("1000"), MelriNex.TopalBaeMirrorBalanceByDates("1000", from, until), MelriNex.TopalBaeBalance("1000"),
					MelriNex.TopalBaeMirrorBalanceByDates("1000", from, march), MelriNex.TopalBaeBalanceByDates("1000", from, march), MelriNex.TopalBaeMirrorName("4000"),
					MelriNex.TopalBaeMirrorBalanceByDates("2000", from, until), MelriNex.TopalBaeBalanceByDates("2000", from, until),
					MelriNex.TopalBaeMirrorBalanceByDates("2000", from, march), MelriNex.TopalBaeBalanceByDates("2000", from, march)
				};
			}

			/// <summary>For each account: its balance and its FC balance over the year, on 2026-02-15, in February and by the client's name.</summary>
			public object[] BalancesAndFCBalances(string[] codes)
			{
				DateTime february = new DateTime(2026, 2, 1), end = new DateTime(2026, 2, 28), day = new DateTime(2026, 2, 15);
				return codes.SelectMany(code => new[]
				{
					MelriNex.TopalBaeBalance(code), MelriNex.TopalBaeBalanceFC(code), MelriNex.TopalBaeBalanceByDate(code, day), MelriNex.TopalBaeBalanceFCByDate(code, day),
					MelriNex.TopalBaeBalanceByDates(code, february, end), MelriNex.TopalBaeBalanceFCByDates(code, february, end), MelriNex.TopalBaeBalanceByClient("Demo", code), MelriNex.TopalBaeBalanceFCByClient("Demo", code)
				}).ToArray();
			}

			public object[] ByClientCells()
			{
				return new object[] { MelriNex.TopalBaeBalanceByClient("Neu AG", "1000"), MelriNex.TopalBaeBalanceFCByClient("Neu AG", "1000"), MelriNex.TopalBaeNameByClient("Neu AG", "1000"), MelriNex.TopalBaeBalance("1000") };
			}

			public object[] CostCentreAndKpiValues()
			{
				DateTime from = new DateTime(2026, 1, 1), until = new DateTime(2026, 12, 31);
				return new object[]
				{
					MelriNex.TopalBaeBalCcByDates("4000", "CC1", from, until), MelriNex.TopalBaeBalCcByDates("4000", "CC1", from, new DateTime(2026, 2, 28)),
					MelriNex.TopalBaeBudgetCcByDates("4000", "CC1", from, until), MelriNex.TopalBaeKpiValueByDates("Cash", from, until),
					MelriNex.TopalBaeKpiValueByDates("Loan", from, until), MelriNex.TopalBaeKpiValueByDates("Rent", from, new DateTime(2026, 2, 28)),
					MelriNex.TopalBaeBalCcByDates("4000", "CC9", from, until), MelriNex.TopalBaeBalCcByDates("9999", "CC1", from, until)
				};
			}

			public object[] FinancialReports()
			{
				return new object[]
				{
					MelriNex.TopalSetGlobalFiscalYear("2027"), MelriNex.TopalGetCustomCOAReport(), MelriNex.TopalGetCustomCOABudgetReport(),
					MelriNex.TopalGetCustomCOAReportByDates("COA Dates", new DateTime(2027, 1, 1), new DateTime(2027, 2, 28), new DateTime(2026, 1, 1), new DateTime(2026, 12, 31), false, false),
					Sheet("COA Data"), Sheet("COA Budget Data"), Sheet("COA Dates")
				};
			}

			public object[] LedgerSheetDumps()
			{
				MelriNex.TopalGetAccounts();
				MelriNex.TopalGetTransactions();
				MelriNex.TopalGetCOATree();
				MelriNex.TopalGetVATs();
				return new[] { "Accounts", "Transactions", "COA", "VAT" }.Select(Sheet).ToArray<object>();
			}

			public string Logout()
			{
				return MelriNex.TopalLogout();
			}
		}

		/// <summary>WithClientServer's server (user "chosen", client "Demo" with the seed's rows) and the add-in (InAddIn).</summary>
		private static T Run<T>(Func<Runner, TzServer, T> job)
		{
			T result = default(T);
			StandInDatabase.WithClientServer("chosen", "pw", true, "Demo", (server, clientDB) => result = InAddIn(server, job), Seed);
			return result;
		}

		/// <summary>
		/// The client's chart (LedgerTests.WithChart: Cash 1000, Loan 2000, VAT 2200, Sales 3000, Rent
		/// 4000) with a cost centre CC1 and two bookings numbered in the range BU, saved through the REST sessions' client
		/// class (Cash 1000 to Loan on 2026-02-10; Rent 300 on CC1, VAT exempt (V0, 0 %, on the account 2200), to Cash on 2026-03-15)
		/// and a third (Rent 10 on CC1 to Cash on 2026-03-20) deleted, whose session then ends, and a budget of 1200.00 for Rent on CC1 over 2026 (with nextYear, the fiscal year 2027
		/// made after it, SaveFY, its balances carried forward; with newClientDatabase, a new client in the database it gives
		/// for the client database, BookInNewClient; with more, what it adds through the client class); then the add-in (InAddIn).
		/// </summary>
		private static T RunWithBookings<T>(Func<Runner, TzServer, T> job, bool nextYear = false, Func<ObbenixDB, ObbenixDB> newClientDatabase = null, Action<StandInDatabase.RestClient, Dictionary<string, int>> more = null)
		{
			T result = default(T);
			JalraRex.LedgerTests.WithChart((rest, accounts, clientDB) =>
			{
				TzDataRow range = new TzDataRow(TzTable.NumRange);
				range[TzNumRangeFilter.StartNum].Value = 1;
				range[TzNumRangeFilter.CurrNum].Value = 1;
				range[TzNumRangeFilter.StopNum].Value = 99999;
				range[TzNumRangeFilter.prefix].Value = "BU";
				Assert.Equal(TzCommandError.OK, JalraRex.LedgerTests.Send(rest, TzCommand.NumRangeSave, range).Result);
				Assert.Equal(TzCommandError.OK, rest.SaveCostCenter(new FenvaVikAPI.CostCenter { Code = "CC1", Name = "Office" }));
				Assert.Equal(TzCommandError.OK, rest.LoadCostCenters());
				int cc1 = rest.CostCenters.Single().ID;
				// The client's currency (no command of the chart sets an account's currency).
				JalraRex.LedgerTests.Sql(clientDB, "INSERT INTO Currency (ClientFID, Isocode, Name, Rate, Unit) VALUES (1, 'CHF', 'Swiss Franc', 1, 1); UPDATE Account SET CurrencyFID = 1");
				Assert.Equal(TzCommandError.OK, rest.SaveTransaction(JalraRex.LedgerTests.Booking(new DateTime(2026, 2, 10),
					new FenvaVikAPI.Posting { AccountFID = accounts["1000"], IsDebit = true, Amount = 1000m, FcAmount = 1000m },
					new FenvaVikAPI.Posting { AccountFID = accounts["2000"], Amount = 1000m, FcAmount = 1000m })));
				using (TzQuery query = new TzQuery(TzCommand.VatSave))
				{
					query.DS.Tables.Add(JalraRex.LedgerTests.Input("Vat", "vatID", -1, "vatPeriodFID", rest.VatPeriod.ID, "code", "V0", "description", "Exempt", "accountFID", accounts["2200"],
						"isInclusive", true, "isInputTax", true, "rate", 0m, "quote", 0m));
					Assert.Equal(TzCommandError.OK, rest.ProcessQuery(query, false).Result);
				}
				Assert.Equal(TzCommandError.OK, rest.LoadVATCodes());
				Assert.Equal(TzCommandError.OK, rest.SaveTransaction(JalraRex.LedgerTests.Booking(new DateTime(2026, 3, 15),
					new FenvaVikAPI.Posting { AccountFID = accounts["4000"], IsDebit = true, Amount = 300m, FcAmount = 300m, CostCenterFID = cc1, VatFID = rest.VATCodes.Single().ID },
					new FenvaVikAPI.Posting { AccountFID = accounts["1000"], Amount = 300m, FcAmount = 300m })));
				FenvaVikAPI.Transaction deleted = JalraRex.LedgerTests.Booking(new DateTime(2026, 3, 20),
					new FenvaVikAPI.Posting { AccountFID = accounts["4000"], IsDebit = true, Amount = 10m, FcAmount = 10m, CostCenterFID = cc1, VatFID = rest.VATCodes.Single().ID },
					new FenvaVikAPI.Posting { AccountFID = accounts["1000"], Amount = 10m, FcAmount = 10m });
				Assert.Equal(TzCommandError.OK, rest.SaveTransaction(deleted));
				Assert.Equal(TzCommandError.OK, rest.DeleteTransaction(deleted));
				Receivables.Books.Budget(rest, 2026, (accounts["4000"], cc1, 1200m));
				if (nextYear)
					Assert.Equal(TzCommandError.OK, rest.SaveFiscalYear(new FenvaVikAPI.FiscalYear { ID = -1, Name = "2027", DateFrom = new DateTime(2027, 1, 1), DateUntil = new DateTime(2027, 12, 31),
						DocDateFrom = new DateTime(2027, 1, 1), DocDateUntil = new DateTime(2027, 12, 31) }));
				more?.Invoke(rest, accounts);
				ObbenixDB database = newClientDatabase?.Invoke(clientDB);
				try
				{
					if (database != null)
						BookInNewClient(rest, clientDB, database);
					result = AfterSession(rest, job);
				}
				finally
				{
					if (database != null && database != clientDB)
						TzServer.Settings.Current.DBSettings.RemoveDB(database);
				}
			});
			return result;
		}

		/// <summary>
		/// NewClient "Neu AG" (its fiscal year 2027) from the chosen client in the database given, chosen by the
		/// client class (logged in again, as it reads the user's clients), with its own booking: Cash 250 from Sales on 2027-05-03.
		/// </summary>
		private static void BookInNewClient(StandInDatabase.RestClient rest, ObbenixDB clientDB, ObbenixDB database)
		{
			Receivables.Books.MakeClient(rest, clientDB, database);
			Assert.Equal(TzCommandError.OK, rest.Logout());
			Assert.True(rest.Login(null, true), rest.LoginMsg);
			typeof(PelvaTor.TzClientManager).GetMethod("ReadCurrent", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(rest, new object[] { StandInDatabase.ChooseClient(TzServer.Instance, "chosen", "Neu AG") });
			Assert.Equal(TzCommandError.OK, rest.LoadAccounts(-1));
			Assert.Equal(TzCommandError.OK, rest.SaveTransaction(JalraRex.LedgerTests.Booking(new DateTime(2027, 5, 3),
				new FenvaVikAPI.Posting { AccountFID = rest.Accounts.Single(a => a.Code == "1000").ID, IsDebit = true, Amount = 250m, FcAmount = 250m },
				new FenvaVikAPI.Posting { AccountFID = rest.Accounts.Single(a => a.Code == "3000").ID, Amount = 250m, FcAmount = 250m })));
		}

		/// <summary>The session of the client class ends; then the add-in (InAddIn).</summary>
		private static T AfterSession<T>(PelvaTor.TzClientManager rest, Func<Runner, TzServer, T> job)
		{
			Assert.Equal(TzCommandError.OK, rest.Logout());
			// Its chosen client stays the user's current one, which the add-in's login would take (and the licence check refuse).
			var users = new TzSQLHelper(null).UserService;
			global::JalraRex.MasterDB.UserAccount user = users.GetUser("chosen", false, true);
			user.currClientGUID = Guid.Empty;
			users.ProcessCacheData(user);
			return InAddIn(TzServer.Instance, job);
		}

		/// <summary>
		/// The add-in, in an application domain of its own, logged in, with the chosen client set on
		/// the server as ApplyUserClient does once the licence check passes (ChooseClient) and read
		/// by it.
		/// </summary>
		private static T InAddIn<T>(TzServer server, Func<Runner, TzServer, T> job)
		{
			T result;
			string[] messageBoxes;
			AppDomain domain = AppDomain.CreateDomain("SeldaRio", null, AppDomain.CurrentDomain.SetupInformation);
			Runner runner = (Runner)domain.CreateInstanceAndUnwrap(typeof(Runner).Assembly.FullName, typeof(Runner).FullName);
			try
			{
				runner.Load("127.0.0.1:" + TzServer.Settings.Current.ServerPort, "chosen", "pw");
				runner.ReadCurrent(StandInDatabase.ChooseClient(server, "chosen"));
				result = job(runner, server);
			}
			finally
			{
				messageBoxes = runner.Close();
				AppDomain.Unload(domain);
			}
			Assert.Empty(messageBoxes);
			return result;
		}

		/// <summary>
		/// The client's cells (name, code, city, street, zip; an unknown client is refused) and the
		/// fiscal year's (name, dates as the server's rows give them, the previous year of the first
		/// year is itself); a fiscal year the client doesn't have is refused. The VAT period the
		/// server picked is the current one; a date that starts none is refused, and choosing the
		/// client by name stops at the licence check.
		/// </summary>
		[Fact]
		public void ClientAndFiscalYearCells()
		{
			DateTime from = new DateTime(2026, 1, 1), until = new DateTime(2026, 12, 31);
			Assert.Equal(new object[] { "Demo", "D1", "D1", "Bern", "Main Street 1", "3000", "#error: Please enter valid Client", "2026", from, until,
				from.ToShortDateString(), until.ToShortDateString(), "2026", "OK", "#error: Please enter valid FiscalYear", "OK", "#error: Please enter valid VATPeriod",
				"LICENSE NO LICENSE" }, Run((r, server) => r.ClientAndFiscalYearCells()));
		}

		/// <summary>
		/// Each sheet dump fills its sheet with a header row and the client's rows (its languages saved by their command); the first dump
		/// makes the Settings sheet with the client's code, name and fiscal year and the formulas
		/// that set them.
		/// </summary>
		[Fact]
		public void SheetDumpsFillTheirSheetsWithTheClientsRows()
		{
			object[] sheets = Run((r, server) => r.SheetDumps());
			Assert.Equal(new[] { "Client Code", "D1", "=TopalSetGlobalClientByCode(B1)" }, ((string[])sheets[0])[0].Split('\t'));
			Assert.Equal(new[] { "Client Name\tDemo\t=TopalSetGlobalClient(B2)", "Fiscal Year\t2026\t=TopalSetGlobalFiscalYear(B3)" }, ((string[])sheets[0]).Skip(1).Take(2));
			Assert.Equal(new[] { "Code\tName", "CH\tSwitzerland" }, sheets[1]);
			Assert.Equal(new[] { "Code\tName\tRate\tUnit", "CHF\tSwiss Franc\t1.0000\t1.0000" }, sheets[2]);
			Assert.Equal(new[] { "Code\tName", "DE\tGerman", "FR\tFrench" }, sheets[3]);
			Assert.Equal("700\tCantonal Bank\t\t\t\tKBZHCHZZ", ((string[])sheets[4])[1]);
			Assert.Equal("1\tACME\tAcme Ltd\t\t\tZurich\tStation Road 2\t", ((string[])sheets[5])[1]);
			Assert.Equal(new[] { "Code\tDescription\tAccount Code\tRate\tQuote", "V77\tVAT 7.7 %\t\t7.7000\t0" }, sheets[6]);
			// The legend lists each account type and item type once (their enums give a value under several names).
			string[] legend = (string[])sheets[7];
			string[] accountTypes = legend.Skip(1).TakeWhile(row => row != "\t").ToArray(), itemTypes = legend.SkipWhile(row => !row.StartsWith("COA Item Type")).Skip(1).ToArray();
			Assert.Equal(Enum.GetValues(typeof(TzAccountTypeEnum)).Cast<int>().Distinct(), accountTypes.Select(row => int.Parse(row.Split('\t')[0])));
			Assert.Equal(Enum.GetValues(typeof(TzTreeItemType)).Cast<int>().Distinct(), itemTypes.Select(row => int.Parse(row.Split('\t')[0])));
			Assert.Equal(new[] { "1\tAsset", "2\tLiability", "3\tRevenue", "4\tExpense" }, accountTypes.Skip(1).Take(4));
			Assert.Equal(new[] { "1\tAccount", "2\tGroup", "9\tAccount Mirror" }, itemTypes.Where(row => new[] { "1", "2", "9" }.Contains(row.Split('\t')[0])));
		}

		/// <summary>
		/// The properties form lists the user's clients (Demo, and Neu AG made by NewClient in a new
		/// database, where it is client 1 too) with the chosen one (Demo) shown, its fiscal years
		/// and VAT periods with the current ones chosen.
		/// </summary>
		[Fact]
		public void PropertiesFormListsTheChosenClient()
		{
			object[] form = null;
			StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
			{
				var fresh = new ObbenixDB(clientDB, false, false) { Database = "Fresh" };
				try
				{
					Receivables.Books.MakeClient(manager, clientDB, fresh);
					form = AfterSession(manager, (r, s) => r.PropertiesForm());
				}
				finally
				{
					TzServer.Settings.Current.DBSettings.RemoveDB(fresh);
				}
			});
			Assert.Equal(new object[] { true, "2 DemoDemo", "1 2026", "1 " + new DateTime(2026, 1, 1).ToShortDateString() }, form);
		}

		/// <summary>
		/// The account functions over the bookings: balances over the fiscal year, up to a date and
		/// by dates, in foreign currency and carried forward, the budget, the account's cells;
		/// an unknown code is answered with the functions' error text.
		/// </summary>
		[Fact]
		public void AccountBalancesAndCells()
		{
			Assert.Equal(new object[] { 700m, 1000m, 300m, 0m, 1000m, 1000m, 700m, 0m, 1200m, "OK", "Cash", "1000", "Account", "Liabilities", true, "CHF",
				"#error: Please enter valid Code", "#error: Please enter valid Code" }, RunWithBookings((r, server) => r.Balances()));
		}

		/// <summary>
		/// A mirror item of Cash (type AccountMirror, on the credit side, as an overdraft stands with the liabilities), saved by SaveCOATreeItem,
		/// with Cash overdrawn by Rent 900 on 2026-04-01 (-200 over the year, 700 up to March): the mirror cells answer the mirror item
		/// (its account type the other side of its account's), by dates its balance: the overdraft (-200) while Cash is in credit, 0 while
		/// it is in debit, Cash its debit (700) or 0, so that the two add up to Cash's balance; likewise a mirror of Loan (on the debit side)
		/// with Loan in debit by 100 from 2026-05-01 (1100 repaid from Sales): -100 and Loan 0 over the year, 0 and Loan 1000 up to March.
		/// An account without a mirror answers the functions' error text.
		/// </summary>
		[Fact]
		public void MirrorItemOfAnAccountIsAnsweredByTheMirrorCells()
		{
			object[] cells = RunWithBookings((r, server) => r.MirrorCells(), more: (rest, accounts) =>
			{
				Assert.Equal(TzCommandError.OK, rest.LoadCOATree());
				foreach (var mirror in new[] { Tuple.Create("1000", "Overdraft", true), Tuple.Create("2000", "Loan receivable", false) })
					using (TzQuery query = new TzQuery(TzCommand.SaveCOATreeItem))
					{
						FenvaVikAPI.COATreeView account = rest.COAs.Single().TreeItems.Single(i => i.Code == mirror.Item1);
						query.DS.Tables.Add(JalraRex.LedgerTests.Input("COATreeView", "coaTreeViewID", -1, "coaTreeViewID_Src", -1, "coaTreeViewID_Dst", -1, "action", false, "coaFID", account.CoaFID,
							"accAreaFID", account.AccAreaFID, "accountFID", accounts[mirror.Item1], "name", mirror.Item2, "name2", "", "name2usage", false, "code", mirror.Item1, "remarks", "", "type", (byte)TzTreeItemType.AccountMirror,
							"linesBefore", 0, "isInvisible", false, "pageBefore", false, "isCredit", mirror.Item3, "compareFID", -1, "noAccBalance", false));
						query.DS.Tables.Add(JalraRex.LedgerTests.Input("Assignment", "capitalPartnerFID", -1, "interestFID", -1, "liquidityGroupFID", -1, "privatePartnerFID", -1, "depreciationFID", -1));
						using (TzQuery reply = rest.ProcessQuery(query, false))
							Assert.Equal(TzCommandError.OK, reply.Result);
					}
				Assert.Equal(TzCommandError.OK, rest.SaveTransaction(JalraRex.LedgerTests.Booking(new DateTime(2026, 4, 1),
					new FenvaVikAPI.Posting { AccountFID = accounts["4000"], IsDebit = true, Amount = 900m, FcAmount = 900m },
					new FenvaVikAPI.Posting { AccountFID = accounts["1000"], Amount = 900m, FcAmount = 900m })));
				Assert.Equal(TzCommandError.OK, rest.SaveTransaction(JalraRex.LedgerTests.Booking(new DateTime(2026, 5, 1),
					new FenvaVikAPI.Posting { AccountFID = accounts["2000"], IsDebit = true, Amount = 1100m, FcAmount = 1100m },
					new FenvaVikAPI.Posting { AccountFID = accounts["3000"], Amount = 1100m, FcAmount = 1100m })));
			});
			Assert.Equal(new object[] { true, false, "Overdraft", "Overdraft", "1000", "Liabilities", 2, "AccountMirror", 9, -200m, 0m, 0m, 700m, "#error: Please enter valid Code",
				-100m, 0m, 0m, 1000m }, cells);
		}

		/// <summary>
		/// The FC balance has the sign of the balance on asset, liability, revenue and expense accounts, also on a revenue account
		/// (Services 3200, Cash 500 from it on 2026-02-15 and 50 on 2026-03-01) whose chart item stands on the debit side.
		/// </summary>
		[Fact]
		public void BalanceInForeignCurrencyHasTheSignOfTheBalance()
		{
			object[] cells = RunWithBookings((r, server) => r.BalancesAndFCBalances(new[] { "1000", "2000", "3200", "4000" }), more: (rest, accounts) =>
			{
				using (TzQuery reply = JalraRex.LedgerTests.NewAccount(rest, "3200", "Services", 3, isCredit: false))
					Assert.Equal(TzCommandError.OK, reply.Result);
				Assert.Equal(TzCommandError.OK, rest.LoadAccounts(-1));
				int services = rest.Accounts.Single(a => a.Code == "3200").ID;
				foreach (var booking in new[] { Tuple.Create(new DateTime(2026, 2, 15), 500m), Tuple.Create(new DateTime(2026, 3, 1), 50m) })
					Assert.Equal(TzCommandError.OK, rest.SaveTransaction(JalraRex.LedgerTests.Booking(booking.Item1,
						new FenvaVikAPI.Posting { AccountFID = accounts["1000"], IsDebit = true, Amount = booking.Item2, FcAmount = booking.Item2 },
						new FenvaVikAPI.Posting { AccountFID = services, Amount = booking.Item2, FcAmount = booking.Item2 })));
			});
			Assert.Equal(new object[] { 1250m, 1250m, 1500m, 1500m, 1500m, 1500m, 1250m, 1250m, 1000m, 1000m, 1000m, 1000m, 1000m, 1000m, 1000m, 1000m,
				550m, 550m, 500m, 500m, 500m, 500m, 550m, 550m, 300m, 300m, 0m, 0m, 0m, 0m, 300m, 300m }, cells);
		}

		/// <summary>
		/// The ByClient cells of another client of the user (Neu AG, BookInNewClient, in the chosen client's database and in
		/// a new one, where it is client 1 too) answer that client's figures in its fiscal year (its balance, in foreign currency, its account's name)
		/// beside the chosen client's own.
		/// </summary>
		[Fact]
		public void ByClientCellsAnswerThatClientsFigures()
		{
			Assert.Equal(new object[] { 250m, 250m, "Cash", 700m }, RunWithBookings((r, server) => r.ByClientCells(), newClientDatabase: clientDB => clientDB));
			Assert.Equal(new object[] { 250m, 250m, "Cash", 700m }, RunWithBookings((r, server) => r.ByClientCells(), newClientDatabase: clientDB => new ObbenixDB(clientDB, false, false) { Database = "Fresh" }));
		}

		/// <summary>
		/// Rent on the cost centre CC1: its balance over the year and up to February (before its booking), its budget; financial-report
		/// values of the accounts computed from the postings (the deleted booking counts in neither); an unknown cost centre is answered as an unknown account is.
		/// </summary>
		[Fact]
		public void CostCentreBalanceAndKpiValues()
		{
			Assert.Equal(new object[] { 300m, 0m, 1200m, 700m, 1000m, 0m, "#error: Please enter valid Code", "#error: Please enter valid Code" }, RunWithBookings((r, server) => r.CostCentreAndKpiValues()));
		}

		/// <summary>
		/// The financial-report sheets (values) of the year 2027, set by its cell (TopalSetGlobalFiscalYear): each line
		/// of the chart (year, code, name) with the year's balance or budget, the balance carried forward into it and
		/// January's movement (none: the balance is all carried forward), and the previous year's (Settings!B5, the formula the
		/// add-in puts there: 2026) with its own; by dates, January and February 2027 against 2026.
		/// </summary>
		[Fact]
		public void FinancialReportSheetsHoldTheChartsLinesWithTheYearsAndThePreviousYearsFigures()
		{
			object[] reports = RunWithBookings((r, server) => r.FinancialReports(), true);
			Assert.Equal(new object[] { "OK", "OK", "OK", "OK" }, reports.Take(4));
			string[][] lines = reports.Skip(4).Select(sheet => ((string[])sheet).Skip(1).Select(row => string.Join("|", row.Split('\t').Where((cell, i) => new[] { 0, 5, 7, 9, 10, 11, 24, 25 }.Contains(i)))).ToArray()).ToArray();
			Assert.Equal(new[] { "2027|1000|Cash|700.0000|700.0000|0.0000|2026|700.0000", "2027|2000|Loan|1000.0000|1000.0000|0.0000|2026|1000.0000", "2027|2200|VAT|0.0000|0.0000|0.0000|2026|0.0000",
				"2027|3000|Sales|0.0000|0|0|2026|0.0000", "2027|4000|Rent|0.0000|0|0|2026|300.0000" }, lines[0]);
			Assert.Equal(new[] { "2027|1000|Cash|0|0|0|2026|0", "2027|2000|Loan|0|0|0|2026|0", "2027|2200|VAT|0|0|0|2026|0",
				"2027|3000|Sales|0|0|0|2026|0", "2027|4000|Rent|0|0|0|2026|1200.0000" }, lines[1]);
			Assert.Equal(new[] { "2027|1000|Cash|700.0000|700.0000|0.0000|2026|700.0000", "2027|2000|Loan|1000.0000|1000.0000|0.0000|2026|1000.0000", "2027|2200|VAT|0.0000|0.0000|0.0000|2026|0.0000",
				"2027|3000|Sales|0|0|0|2026|0.0000", "2027|4000|Rent|0|0|0|2026|300.0000" }, lines[2]);
		}

		/// <summary>
		/// The ledger's sheet dumps: the accounts with the cells' formulas, the bookings' postings
		/// (date, document type, number, text, account code, debit or credit, currency, VAT code), the chart with its balances
		/// and the VAT codes with their account.
		/// </summary>
		[Fact]
		public void LedgerSheetDumpsFillTheirSheets()
		{
			object[] sheets = RunWithBookings((r, server) => r.LedgerSheetDumps());
			Assert.Equal(6, ((string[])sheets[0]).Length);
			Assert.Equal("1000\t=TopalBaeName(A2)\t=TopalBaeBalance(A2)\t=TopalBaeCurrency(A2)\t=TopalBaeBalanceFC(A2)", ((string[])sheets[0])[1]);
			Assert.Equal(new[] { new DateTime(2026, 2, 10) + "|BU|1|Booking|1000|1000.0000||CHF|", new DateTime(2026, 2, 10) + "|BU|1|Booking|2000||1000.0000|CHF|", new DateTime(2026, 3, 15) + "|BU|2|Booking|4000|300.0000||CHF|V0",
				new DateTime(2026, 3, 15) + "|BU|2|Booking|1000||300.0000|CHF|" }, ((string[])sheets[1]).Skip(1).Select(row => string.Join("|", row.Split('\t').Where((cell, i) => new[] { 0, 1, 2, 3, 4, 5, 6, 7, 12 }.Contains(i)))));
			Assert.Superset(new HashSet<string>(new[] { "1000\tCash\t700.0000\tCHF\t700.0000", "2000\tLoan\t1000.0000\tCHF\t1000.0000", "4000\tRent\t300.0000\tCHF\t300.0000" }), new HashSet<string>((string[])sheets[2]));
			Assert.Equal("V0\tExempt\t2200", string.Join("\t", ((string[])sheets[3])[1].Split('\t').Take(3)));
		}

		/// <summary>Logout ends the add-in's session on the server.</summary>
		[Fact]
		public void LogoutEndsTheSession()
		{
			Assert.Equal(new object[] { "No Error", 0 }, Run((r, server) => new object[] { r.Logout(), server.GetLoginedClients().Count }));
		}
	}
}
