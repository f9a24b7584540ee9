using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using combit.ListLabel21;
using IxtaVik;
using Obbenix.Tests.SqlServerStandIn;
using Xunit;

namespace Obbenix.Tests.JalraRex
{
	/// <summary>Reports of a chosen client run by the server (ReportCreate) with their figures from the client's postings.</summary>
	public class ReportTests
	{
		/// <summary>
		/// The client's ledger as the chart of accounts and the ledger leave it (the ledger's saves are
		/// mended elsewhere): a master chart with its balance area and an item for each account: liquid
		/// accounts Cash (1000, starting balance 100) and Bank (1020), a revenue account, their balances
		/// of 2026, and a posted transaction of 2026-03-05 with Bank 1234.50 debit to revenue. Gives the
		/// common liquidity planning report's ID (the schema's, which its common report collection holds).
		/// </summary>
		internal static Guid SeedLedgerAndReport(ObbenixDB clientDB)
		{
			Guid transaction = Guid.NewGuid();
			Exec(clientDB, "INSERT INTO COA (ClientFID, IsMaster, Name) VALUES (1, 1, 'Chart'); INSERT INTO AccountArea (ClientFID, Name, BalanceOrNominal) VALUES (1, 'Balance', 1);"
				+ " INSERT INTO COATreeView (CoaFID, AccAreaFID, AccountFID, Type, Code, Name, CompareFID) VALUES (1, 1, 1, 1, '1000', 'Cash', -1), (1, 1, 2, 1, '1020', 'Bank', -1), (1, 1, 3, 1, '3000', 'Revenue', -1);"
				+ " INSERT INTO Account (Code, Name, AccTypeFID, COATreeViewFID, IsLiquidity, StartingBalance, StartingBalanceFC) VALUES ('1000', 'Cash', @p0, 1, 1, 100, 100), ('1020', 'Bank', @p0, 2, 1, 0, 0), ('3000', 'Revenue', @p1, 3, 0, 0, 0);"
				+ " INSERT INTO Balance (AccountFID, FiscalYearFID, ResultCFDebitAmount, ResultCFCreditAmount, AmountDebit, AmountCredit, AmountDebitFC, AmountCreditFC, NumDebit, NumCredit) VALUES (1, 1, 0, 0, 0, 0, 0, 0, 0, 0), (2, 1, 0, 0, 1234.5, 0, 1234.5, 0, 1, 0), (3, 1, 0, 0, 0, 1234.5, 0, 1234.5, 0, 1);"
				+ " INSERT INTO [Transaction] (TransactionID, FiscalYearFID, DocDate, DocNum, isPosted) VALUES (@p2, 1, '2026-03-05', 1, 1);"
				+ " INSERT INTO Posting (TransactionFID, AccountFID, Amount, FCAmount, VATAccountFID, VATAmount, VATFCAmount, IsDebit) VALUES (@p2, 2, 1234.5, 1234.5, -1, 0, 0, 1), (@p2, 3, 1234.5, 1234.5, -1, 0, 0, 0)",
				(int)TzAccountType.Assets, (int)TzAccountType.Revenue, transaction);
			return CommonReport(clientDB, TzReportType.LiquidityPlaning);
		}

		/// <summary>The common report (client -1) of the type, as the database's schema script stores it.</summary>
		internal static Guid CommonReport(ObbenixDB clientDB, TzReportType type)
		{
			return (Guid)Receivables.Books.Scalar(clientDB, "SELECT ReportID FROM Report WHERE ClientFID = -1 AND reportType = " + (int)type);
		}

		internal static void Exec(ObbenixDB db, string sql, params object[] values)
		{
			var cs = new SqlConnectionStringBuilder { DataSource = db.Instance, InitialCatalog = db.Database, UserID = db.Login, Password = db.Password, Pooling = false };
			using (var cn = new SqlConnection(cs.ToString()))
			{
				cn.Open();
				var command = new SqlCommand(sql, cn);
				for (int i = 0; i < values.Length; i++)
					command.Parameters.AddWithValue("@p" + i, values[i]);
				command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// The reports the client class lists (qmReportCollectionsForLanguageAndClient): the database's
		/// common reports, one of each type a report class of the server makes, named by its type; and,
		/// as the automation's print setup asks for them, the report collections of no report language:
		/// the common one.
		/// </summary>
		[Fact]
		public void ReportListAndTheCollectionsOfTheClientsLanguage()
		{
			StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
			{
				Assert.Equal(TzCommandError.OK, manager.LoadReports());
				System.Reflection.MethodInfo byType = typeof(global::JalraRex.TzServer).Assembly.GetType("JalraRex.TzReportsManager").GetMethod("GetReportByType", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
				Assert.Equal(Enum.GetValues(typeof(TzReportType)).Cast<TzReportType>().Where(t => byType.Invoke(null, new object[] { t }) != null).Select(t => t.ToString()),
					manager.Reports.OrderBy(r => r.Type).Select(r => r.Name));
				Assert.All(manager.Reports, r => Assert.Equal(((TzReportType)r.Type).ToString(), r.Name));
				using (TzQuery query = new TzQuery(TzCommand.qmReportCollectionsForLanguageAndClient))
				{
					DataTable settings = query.DS.Tables.Add("Report");
					settings.Columns.Add("repLanguageFID", typeof(int));
					settings.Columns.Add("clientName", typeof(string));
					settings.Rows.Add(-1, "Demo");
					using (TzQuery reply = manager.ProcessQuery(query, false))
					{
						Assert.Equal(TzCommandError.OK, reply.Result);
						Assert.Equal("Month end", reply.DS.Tables["ReportCollection"].Rows.Cast<DataRow>().Single()["name"]);
					}
				}
			});
		}

		/// <summary>
		/// The server runs the liquidity planning (ReportCreate, with a value date in the filter): the
		/// liquid accounts with their balances from the starting balance and the postings; List &amp;
		/// Label previews it (a page in the preview control) and exports it as CSV.
		/// </summary>
		[Fact]
		public void ReportRunsWithItsFiguresFromThePostingsPreviewedAndExportedAsCsv()
		{
			StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
			{
				Guid report = SeedLedgerAndReport(clientDB);
				string csv = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
				using (TzQuery query = new TzQuery(TzCommand.ReportCreate))
				{
					query.DS.Tables.Add("Report").Columns.Add("reportID", typeof(Guid));
					query.DS.Tables["Report"].Rows.Add(report);
					query.DS.Tables.Add("ReportFilter").Columns.Add("valueDate", typeof(DateTime));
					query.DS.Tables["ReportFilter"].Rows.Add(new DateTime(2026, 6, 30));
					using (TzQuery reply = manager.ProcessQuery(query, false))
					using (TzReportManagerCore reports = new TzReportManagerCore())
					using (ListLabelPreviewControl preview = new ListLabelPreviewControl())
					{
						Assert.Equal(TzCommandError.OK, reply.Result);
						DataTable data = reply.DS.Tables["_Report_LiquidityStructure"];
						Assert.Equal(new[] { "1000 Cash 100", "1020 Bank 1234.5" }, data.Rows.Cast<DataRow>().Select(r => r["code"] + " " + r["name"] + " " + ((decimal)r["balance"]).ToString("0.##", System.Globalization.CultureInfo.InvariantCulture)));
						reports.Print(reply.DS, 0, IntPtr.Zero, preview);
						Assert.Equal(1, preview.PageCount);
						string message;
						Assert.True(reports.Export(reply.DS, csv, LlExportTarget.Csv, false, out message), message);
						Assert.Contains(File.ReadAllLines(csv), line => line.Contains("1020") && line.Contains("Bank") && line.Contains("1234"));
					}
				}
				File.Delete(csv);
			});
		}

		/// <summary>
		/// The statements and the balance sheet (ReportCreate of the common reports) over two sales on cost
		/// centre 100 booked through the client class, the first deleted (DeleteTransaction): the account
		/// statement of the accounts 3000 to 3999 (a code range of its filter) gives Revenue's opening row and
		/// the kept sale, the cost-centre statement the kept sale's revenue posting; the balance sheet (a chart
		/// report: the client's master chart, its areas and items) the balances of the accounts booked; the
		/// deleted sale is in none. With half of centre 200's postings distributed to 100, 100's statement lists its share, its summary (withDetail off) one row of 130.
		/// </summary>
		[Fact]
		public void StatementsLeaveOutADeletedBooking()
		{
			StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
			{
				Receivables.Books.Seed(manager, clientDB);
				Assert.Equal(TzCommandError.OK, manager.SaveCostCenter(new FenvaVikAPI.CostCenter { Code = "100", Name = "Sales" }));
				Assert.Equal(TzCommandError.OK, manager.LoadCostCenters());
				FenvaVikAPI.Transaction[] sales = new[] { 50m, 80m }.Select(amount => LedgerTests.Booking(new DateTime(2026, 3, 4),
					new FenvaVikAPI.Posting { AccountFID = Receivables.Books.Bank, IsDebit = true, Amount = amount, FcAmount = amount },
					new FenvaVikAPI.Posting { AccountFID = Receivables.Books.Revenue, Amount = amount, FcAmount = amount, CostCenterFID = manager.CostCenters.Single().ID })).ToArray();
				foreach (FenvaVikAPI.Transaction sale in sales)
					Assert.Equal(TzCommandError.OK, manager.SaveTransaction(sale));
				Assert.Equal(TzCommandError.OK, manager.DeleteTransaction(sales[0]));

				DataRow[] lines = Create(manager, clientDB, TzReportType.AccountStatement, "accCodeFrom", "3000", "accCodeTo", "3999");
				Assert.Equal(new[] { "3200 True 0", "3200 False 80" }, lines.Select(r => string.Format("{0} {1} {2:0.##}", r["accountCode"], r["isCFPosting"], r["balance"])));
				Assert.Equal("80", string.Format("{0:0.##}", lines[1]["creditAmount"]));
				lines = Create(manager, clientDB, TzReportType.RptFinanceCostCenterStatementType);
				Assert.Equal("3200 80 -80", string.Format("{0} {1:0.##} {2:0.##}", lines.Single()["accountCode"], lines.Single()["creditAmount"], lines.Single()["balance"]));
				lines = Create(manager, clientDB, TzReportType.RptFinanceCOABSType, "COATreeView");
				Assert.Equal(new[] { "1020 Bank 80", "3200 Revenue -80" }, lines.Select(r => string.Format("{0} {1} {2:0.##}", r["code"], r["name"].ToString().Trim(), r["balance"])).OrderBy(l => l));
				// Centre 200 hands half its postings to 100 (100 saved with its method, InWorkFlag): 100 lists its share, the summary one row of the account per centre.
				Assert.Equal(TzCommandError.OK, manager.SaveCostCenter(new FenvaVikAPI.CostCenter { Code = "200", Name = "Overhead" }));
				Assert.Equal(TzCommandError.OK, manager.LoadCostCenters());
				int child = manager.CostCenters.Single(c => c.Code == "100").ID, overhead = manager.CostCenters.Single(c => c.Code == "200").ID;
				SaveMethod(manager, child, overhead, 50);
				Assert.Equal(TzCommandError.OK, manager.SaveTransaction(LedgerTests.Booking(new DateTime(2026, 3, 5), new FenvaVikAPI.Posting { AccountFID = Receivables.Books.Bank, IsDebit = true, Amount = 100, FcAmount = 100 },
					new FenvaVikAPI.Posting { AccountFID = Receivables.Books.Revenue, Amount = 100, FcAmount = 100, CostCenterFID = overhead })));
				Func<bool, string[]> statement = detail => Run(manager, clientDB, TzReportType.RptFinanceCostCenterStatementType, "withDetail", detail).Tables["_Report_Posting"].Rows.Cast<DataRow>()
					.Select(r => string.Format("{0} {1} {2:0.##}", r["costCenterRel"], r["accountCode"], r["creditAmount"])).OrderBy(l => l).ToArray();
				Assert.Equal(new[] { child + " 3200 50", child + " 3200 80", overhead + " 3200 100" }, statement(true));
				Assert.Equal(new[] { child + " 3200 130", overhead + " 3200 100" }, statement(false));
			});
		}

		/// <summary>The cost centre saved with its method (SaveCCTreeItem, InWorkFlag): it takes the percentage of the master's postings.</summary>
		internal static void SaveMethod(TelneZaClient.TzClientManager manager, int child, int master, decimal percentage)
		{
			TzDataRow method = new TzDataRow(TzTable.CostCenterMethod);
			method[TzCostCenterMethodFilter.SourceCostCenterID].Value = master;
			method[TzCostCenterMethodFilter.Weight].Value = percentage;
			FenvaVikAPI.CostCenter centre = manager.CostCenters.Single(c => c.ID == child);
			centre[TzCostCenterFrnFilter.InWorkFlag].Value = true;
			Assert.Equal(TzCommandError.OK, Receivables.Books.Send(manager, TzCommand.SaveCCTreeItem, centre, method));
		}

		/// <summary>
		/// The rows (of the Posting data member, or the one named) of the common report of the type as
		/// the server makes it (ReportCreate), its filter given the values (name, value).
		/// </summary>
		static DataRow[] Create(PelvaTor.TzClientManager manager, ObbenixDB clientDB, TzReportType type, params string[] filter)
		{
			string member = filter.Length % 2 == 1 ? filter[0] : "Posting";
			return Run(manager, clientDB, type, filter.Skip(filter.Length % 2).ToArray()).Tables["_Report_" + member].Rows.Cast<DataRow>().ToArray();
		}

		/// <summary>The answer of ReportCreate (OK) for the database's common report of the type, its filter given the values (name, value).</summary>
		static DataSet Run(PelvaTor.TzClientManager manager, ObbenixDB clientDB, TzReportType type, params object[] filter)
		{
			using (TzQuery query = new TzQuery(TzCommand.ReportCreate))
			{
				query.DS.Tables.Add("Report").Columns.Add("reportID", typeof(Guid));
				query.DS.Tables["Report"].Rows.Add(CommonReport(clientDB, type));
				DataTable values = query.DS.Tables.Add("ReportFilter");
				for (int i = 0; i < filter.Length; i += 2)
					values.Columns.Add((string)filter[i], filter[i + 1].GetType());
				values.Rows.Add(filter.Where((value, i) => i % 2 == 1).ToArray());
				using (TzQuery reply = manager.ProcessQuery(query, false))
				{
					Assert.Equal(TzCommandError.OK, reply.Result);
					return reply.DS.Copy();
				}
			}
		}

		/// <summary>
		/// Reports whose rows come through a data view (their view names are the views' of the server's
		/// data view managers) list the client's rows: the bank report the client's banks, the payment
		/// term report its term, the journal (TransactionList) the year's postings of the client's
		/// bookings (Books.Ledger), the deleted booking's (number 7) left out; the debtors' payment
		/// journal the confirmed payment of 1077.00 with its invoice's party and its accounts, not a
		/// creditor's payment; the payments offered to choose from (the journal's the debtor's, the
		/// advice's the creditor's run) and the chosen payment's journal; with a debtors' run of the open invoice,
		/// the debtors' payment-run report lists and offers that run with its 538.50.
		/// </summary>
		[Fact]
		public void ReportsThroughADataViewListTheClientsRows()
		{
			StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
			{
				Receivables.Books.Seed(manager, clientDB);
				Receivables.Books.Ledger(manager, clientDB, 2026);
				Assert.Equal(new[] { "PostFinance", "UBS" }, Run(manager, clientDB, TzReportType.BankReport).Tables["_Report_Bank"].Rows.Cast<DataRow>().Select(r => (string)r["Name"]));
				Assert.Equal("30 days net", Run(manager, clientDB, TzReportType.PaymentTermReport).Tables["_Report_PayTerm"].Rows.Cast<DataRow>().Single()["description"]);
				DataRow[] journal = Create(manager, clientDB, TzReportType.TransactionList);
				Assert.Equal(12, journal.Length);
				Assert.Equal(new[] { 1, 2, 6, 3, 4, 5 }, journal.Select(r => Convert.ToInt32(r["docNum"])).Distinct());
				Assert.Equal(journal.Where(r => (bool)r["IsDebit"]).Sum(r => (decimal)r["Amount"] + (decimal)r["VATAmount"]), journal.Where(r => !(bool)r["IsDebit"]).Sum(r => (decimal)r["Amount"] + (decimal)r["VATAmount"]));
				Assert.Equal(TzCommandError.OK, manager.LoadParties());
				FenvaVikAPI.Party party = manager.Parties.Single();
				Assert.Equal(TzCommandError.OK, manager.LoadParty(party));
				var creditor = new FenvaVikAPI.Payment { PartyFID = party.ID, PersonRoleFID = (int)TzPersonRole.Creditor, AccountFID = Receivables.Books.Bank, Text = "Bill" };
				creditor.PayInvoice(Receivables.Books.Invoice(manager, party, false, 107.7m, new DateTime(2026, 5, 4)));
				creditor.Transaction.DocDate = new DateTime(2026, 5, 5);
				Assert.Equal(TzCommandError.OK, manager.SaveManualPayment(creditor));
				DataSet payments = Run(manager, clientDB, TzReportType.ReceivablesPaymentJournal);
				DataRow payment = payments.Tables["_Report_Payment"].Rows.Cast<DataRow>().Single();
				Assert.Equal("04-01 1077 Muster AG", string.Format("{0:MM-dd} {1:0.##} {2}", payment["docDate"], payment["Amount"], payments.Tables["_Report_PaymentDetail"].Rows.Cast<DataRow>().Single()["partyName"]));
				Assert.Equal(new[] { "1020 1077 0", "1100 0 1077" }, payments.Tables["_Report_AccountRecap"].Rows.Cast<DataRow>().Select(r => string.Format("{0} {1:0.##} {2:0.##}", r["accountCode"], r["debitAmount"], r["creditAmount"])).OrderBy(l => l));
				// The payments a user chooses from (the filter's list): the journal's the debtor's, the advice's the creditor's run (not the manual one); the chosen one's journal gives it.
				Func<TzReportType, DataRow> listed = type => Run(manager, clientDB, type).Tables["_Filter_Payment"].Rows.Cast<DataRow>().Single();
				Assert.Equal(payment["paymentRel"], listed(TzReportType.ReceivablesPaymentJournal)["paymentID"]);
				Assert.Equal(5, Convert.ToInt32(listed(TzReportType.AdvicePaymentReport)["paymentNum"]));
				Assert.Equal(1077m, Run(manager, clientDB, TzReportType.ReceivablesPaymentJournal, "paymentFID", payment["paymentRel"]).Tables["_Report_Payment"].Rows.Cast<DataRow>().Single()["Amount"]);
				// The debtors' payment-run report: the year's debtor run (of the open 538.50), listed and offered, not the creditor's run.
				Assert.Equal(TzCommandError.OK, manager.LoadInvoicesByValueDate(DateTime.MinValue, true, true));
				Guid debtorRun = Receivables.Books.PaymentRun(manager, TzPersonRole.Debtor, new DateTime(2026, 4, 6), 1, manager.Invoices.Single());
				DataSet runs = Run(manager, clientDB, TzReportType.ReceivablesPaymentRun);
				Assert.Equal((debtorRun, 538.5m), ((Guid)runs.Tables["_Report_Payment"].Rows.Cast<DataRow>().Single()["paymentRel"], (decimal)runs.Tables["_Report_Payment"].Rows[0]["Amount"]));
				Assert.Equal(debtorRun, listed(TzReportType.ReceivablesPaymentRun)["paymentID"]);
			});
		}

		/// <summary>
		/// Reports over tables and views the schema holds under other names (the party statements'
		/// PTTABLE, PDTABLE and CLTABLE, the party lists' AddressView, the VAT code report's VATCode,
		/// the valuation's Kci_ tables and BaseName tables) give the client's data (Books.Ledger): the
		/// debtor statement the party's invoices and its payment, ending at the open invoice's 538.50;
		/// the creditor statement the creditor invoice and the payment run that paid it, ending at 0;
		/// the payment advice (its Payable payments, SpecialPaymentDetail postings) the run, by default
		/// and chosen, with its creditor Muster AG and the invoice it paid;
		/// the party address list its party with the address; the VAT code report V77; the valuation
		/// at its chosen date and the transaction log run; the VAT control the VAT booked per account and the VAT its rate
		/// gives on the net amounts (equal); the debtor and creditor turnover the party's postings on
		/// its debtors' and creditors' account; the depreciation table the client's depreciation group
		/// (DepreciationSave); the interest computation (its rates InterestRateFrn) the bank account
		/// of the interest group Loan (InterestSave, InterestRateSave: 5 % debit from 1 January; the
		/// account's chart item assigned by SaveCOATreeItem) with its balances, days and interest numbers;
		/// with chart items assigned likewise (the bank's assignment then updated), the liquidity levels
		/// the bank in its liquidity group with its balance (GET accounts'), the depreciation table the
		/// debtors' asset account of Machines (the expense account its depreciation account) with its
		/// debits and credits of the year, the capital statement partner Anna's (PartnerSave) capital
		/// account 2200 with its balance; with the manual payment deleted, the debtor turnover has no credit.
		/// </summary>
		[Fact]
		public void ReportsOverTablesOfOtherNamesGiveTheClientsData()
		{
			StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
			{
				Receivables.Books.Seed(manager, clientDB);
				Receivables.Books.Ledger(manager, clientDB, 2026);
				Func<TzReportType, string[]> statement = type => Run(manager, clientDB, type).Tables["_Report_Posting"].Rows.Cast<DataRow>()
					.Where(r => !(bool)r["isCFPosting"]).Select(r => string.Format("{0:MM-dd} {1:0.##} {2:0.##}", r["docDate"], (decimal)r["debitAmount"] - (decimal)r["creditAmount"], r["balance"])).ToArray();
				Assert.Equal(new[] { "03-02 1077 1077", "03-03 538.5 1615.5", "04-01 -1077 538.5" }, statement(TzReportType.DEBITORSTATEMENT));
				Assert.Equal(new[] { "03-05 -215.4 215.4", "04-02 215.4 0" }, statement(TzReportType.CREDITORSTATEMENT));
				DataSet advice = Run(manager, clientDB, TzReportType.AdvicePaymentReport);
				foreach (DataSet chosen in new[] { advice, Run(manager, clientDB, TzReportType.AdvicePaymentReport, "paymentFID", advice.Tables["_Report_PaymentParty"].Rows[0]["paymentRel"]) })
				{
					DataRow run = chosen.Tables["_Report_PaymentParty"].Rows.Cast<DataRow>().Single(), paid = chosen.Tables["_Report_PaymentPartyDetail"].Rows.Cast<DataRow>().Single();
					Assert.Equal("5 04-02 Muster AG Seestrasse 1: Office supplies -215.4 CHF", string.Format("{0} {1:MM-dd} {2} {3}: {4} {5:0.##} {6}", run["paymentNum"], run["paymentDate"], run["Name"], run["address1"], paid["invoiceText"], paid["toPayKC"], paid["currencyCode"]));
				}
				DataRow party = Run(manager, clientDB, TzReportType.rptPartyAddressList).Tables["_Filter_Party"].Rows.Cast<DataRow>().Single();
				Assert.Equal("Muster AG Seestrasse 1 8000 Zurich", string.Join(" ", new[] { "pfSearchName", "pfAddress", "pfPostCode", "pfCity" }.Select(c => party[TzAttributProvider.GetShortName((TzPartyFilter)Enum.Parse(typeof(TzPartyFilter), c))])));
				Assert.Equal("V77", Run(manager, clientDB, TzReportType.VATCodeReport).Tables["_Report_Vat"].Rows.Cast<DataRow>().Single()["Code"]);
				Assert.Equal(new DateTime(2026, 6, 30), Run(manager, clientDB, TzReportType.rep_GLValuation, "valuationDate", new DateTime(2026, 6, 30)).Tables["_Report_ReportFilter"].Rows[0]["valuationDate"]);
				Run(manager, clientDB, TzReportType.rep_TransactionLog);
				var group = new TzDataRow(TzTable.Depreciation);
				group[TzDepreciationFilter.Name].Value = "Machines";
				Assert.Equal(TzCommandError.OK, Receivables.Books.Send(manager, TzCommand.DepreciationSave, ds => group = new TzDataRow(ds.Tables["Depreciation"].Rows[0]), group));
				Assert.Equal("Machines", Run(manager, clientDB, TzReportType.Depreciation_Table).Tables["_Report_Depreciation"].Rows.Cast<DataRow>().Single()["Name"]);
				Assert.Equal(new[] { "3200 V77 1592.85 122.65 122.65", "4000 V77 -200 -15.4 -15.4" }, Run(manager, clientDB, TzReportType.VATControl).Tables["_Report_VATControl"].Rows.Cast<DataRow>()
					.Select(r => string.Format("{0} {1} {2:0.##} {3:0.##} {4:0.##}", r["accountCode"], r["vatCode"], r["amount"], r["vatAmount"], r["vatCalculatedAmount"])));
				Assert.Equal(new[] { "Muster AG 1615.5 1077 538.5", "Muster AG 215.4 215.4 0" }, new[] { TzReportType.rptDebtorTurnover, TzReportType.rptCreditorTurnover }.Select(type => Run(manager, clientDB, type).Tables["_Report_Party"].Rows.Cast<DataRow>().Single())
					.Select(r => string.Format("{0} {1:0.##} {2:0.##} {3:0.##}", r["Name"], r["debitAmount"], r["creditAmount"], r["turnover"])));
				var interest = new TzDataRow(TzTable.Interest);
				interest[TzInterestFilter.Name].Value = "Loan";
				Assert.Equal(TzCommandError.OK, Receivables.Books.Send(manager, TzCommand.InterestSave, ds => interest = new TzDataRow(ds.Tables["Interest"].Rows[0]), interest));
				var rate = new TzDataRow(TzTable.InterestRate);
				rate[TzInterestRateFilter.InterestFID].Value = interest.ID;
				rate[TzInterestRateFilter.fromDate].Value = new DateTime(2026, 1, 1);
				rate[TzInterestRateFilter.debitInterest].Value = 5m;
				rate[TzInterestRateFilter.creditInterest].Value = 1m;
				Assert.Equal(TzCommandError.OK, Receivables.Books.Send(manager, TzCommand.InterestRateSave, rate));
				Assert.Equal(TzCommandError.OK, manager.LoadCOATree());
				FenvaVikAPI.COATreeView bank = manager.COAs.Single().TreeItems.Single(i => i.Code == "1020");
				bank.InterestFID = interest.ID;
				Assert.Equal(TzCommandError.OK, manager.SaveCOATreeView(bank));
				DataSet computation = Run(manager, clientDB, TzReportType.zinsberechnung);
				Assert.Equal("1020 Bank Loan CHF", string.Join(" ", new[] { "code", "name", "interestName", "currencyCode" }.Select(c => computation.Tables["_Report_Account"].Rows.Cast<DataRow>().Single()[c])));
				Assert.Equal(new[] { "0 64 0", "100 27 135", "1177 1 59", "961.6 268 12885" }, computation.Tables["_Report_InterestPosting"].Rows.Cast<DataRow>()
					.Select(r => string.Format("{0:0.##} {1} {2:0.##}", r["balance"], r["days"], r["numbers"])));
				var partner = new TzDataRow(TzTable.Partner);
				partner[TzPartnerFilter.Name].Value = "Anna";
				Assert.Equal(TzCommandError.OK, Receivables.Books.Send(manager, TzCommand.PartnerSave, ds => partner = new TzDataRow(ds.Tables["Partner"].Rows[0]), partner));
				Func<string, FenvaVikAPI.COATreeView> item = code => manager.COAs.Single().TreeItems.Single(i => i.Code == code);
				FenvaVikAPI.COATreeView debtors = item("1100"), expense = item("4000"), vat = item("2200");
				bank.LiquidityGroupFID = (int)TzLiquidityGroup.Available;
				debtors.DepreciationFID = expense.DepreciationFID = group.ID;
				vat.CapitalPartnerFID = partner.ID;
				Assert.All(new[] { bank, debtors, expense, vat }, assigned => Assert.Equal(TzCommandError.OK, manager.SaveCOATreeView(assigned)));
				Assert.Equal(TzCommandError.OK, manager.LoadAccounts(-1));
				Func<string, string> balance = code => string.Format("{0:0.##}", Math.Abs(manager.Accounts.Single(a => a.Code == code).Balance));
				Assert.Equal((int)TzLiquidityGroup.Available + " 1020 " + balance("1020"), string.Join(" ", new[] { "liquidityGroupRel", "code", "balance" }.Select(c => string.Format("{0:0.##}", Run(manager, clientDB, TzReportType.Liquidity_Levels).Tables["_Report_COAItem"].Rows.Cast<DataRow>().Single()[c]))));
				Assert.Equal("1100 0 1615.5 1077", string.Join(" ", new[] { "code", "balanceCF", "purchases", "sales" }.Select(c => string.Format("{0:0.##}", Run(manager, clientDB, TzReportType.Depreciation_Table).Tables["_Report_DepreciationAccount"].Rows.Cast<DataRow>().Single()[c]))));
				Assert.Equal("Anna 2200 " + balance("2200"), string.Join(" ", new[] { "Name", "accountCode", "balance" }.Select(c => string.Format("{0:0.##}", Run(manager, clientDB, TzReportType.CapitalStatement).Tables["_Report_Partner"].Rows.Cast<DataRow>().Single(r => (bool)r["isAccountLine"])[c]))));
				Assert.Equal(TzCommandError.OK, manager.LoadManualPayments(true));
				Assert.Equal(TzCommandError.OK, manager.DeleteManualPayment(manager.ManualPayments.Single()));
				DataRow turnover = Run(manager, clientDB, TzReportType.rptDebtorTurnover).Tables["_Report_Party"].Rows.Cast<DataRow>().Single();
				Assert.Equal("1615.5 0 1615.5", string.Format("{0:0.##} {1:0.##} {2:0.##}", turnover["debitAmount"], turnover["creditAmount"], turnover["turnover"]));
				// A lower party number with the upper one left open (-1, no limit) is a range, not a reversed one.
				Assert.Equal("Muster AG", Run(manager, clientDB, TzReportType.rptDebtorTurnover, "partyNumFrom", 1).Tables["_Report_Party"].Rows.Cast<DataRow>().Single()["Name"]);
			});
		}

		/// <summary>
		/// Chart reports over the client's ledger (Books.Ledger): the technical chart lists the
		/// accounts with their flags, Bank a money account, none inactive (the account's IsClosed); the
		/// financial statement the balances of the client's charts (as GET accounts gives them, credit
		/// negative) and no foreign currency (the client's key currency is CHF); the budget report its
		/// default area's accounts with a budget, their balance beside it; the starting balance report
		/// the account made with a starting balance (1030 Bank2, 1000.00); the cost-centre reports of
		/// cost centre 100 (costCenter1) the sale's revenue on it, and the one with budgets its budget 2400;
		/// the multi-column cost-centre report with a budget column the budget's amounts (revenue and expense negated);
		/// the liquidity planning the liquid account (Bank, made so by NewAccount) with its balance as GET accounts gives it;
		/// with the next year 2027 made (SaveFiscalYear), the periods' chart its slots: the budget by its name over
		/// 2026 (4000's 1200), 2027 with its own dates (Revenue nothing) and 2026 (Revenue's balance).
		/// </summary>
		[Fact]
		public void ChartReportsReadTheirAccountsChartsAndAreas()
		{
			StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
			{
				Receivables.Books.Seed(manager, clientDB);
				Receivables.Books.Ledger(manager, clientDB, 2026);
				Receivables.Books.Account(manager, "1030", "Bank2", 1, 1000m);
				Assert.Equal(new[] { "1020 True False", "1030 False False", "1100 False False", "1170 False False", "2000 False False", "2200 False False", "3200 False False", "4000 False False" },
					Create(manager, clientDB, TzReportType.COATechnical, "COATreeView").Select(r => r["code"] + " " + r["isMoneyAcc"] + " " + r["isInactiv"]).OrderBy(l => l));
				DataSet statement = Run(manager, clientDB, TzReportType.FinancialStatementReport);
				Assert.Equal(new[] { "1020 1177", "1030 1000", "1100 -1077", "2200 -7.15", "3200 -92.85" }, statement.Tables["_Report_COATreeView"].Rows.Cast<DataRow>().Select(r => string.Format("{0} {1:0.##}", r["code"], r["balance"])).OrderBy(l => l));
				Assert.Empty(statement.Tables["_Report_Currency"].Rows);
				Func<TzReportType, string[]> chart = type => Create(manager, clientDB, type, "COATreeView").Select(r => string.Format("{0} {1:0.##} {2:0.##}", r["code"], r["balance"], r["budget"])).OrderBy(l => l).ToArray();
				Assert.Equal(new[] { "3200 -92.85 -2400", "4000 0 1200" }, chart(TzReportType.RptFinanceCOABudgetType));
				Assert.Equal(new[] { "1030 1000 0" }, chart(TzReportType.RptFinanceCOAStartingBalanceType));
				Func<TzReportType, DataRow> centre = type => Run(manager, clientDB, type, "costCenter1", manager.CostCenters.Single().ID).Tables["_Report_COATreeView"].Rows.Cast<DataRow>().Single();
				DataRow only = centre(TzReportType.RptFinanceCostCenterSingeOnlyCCType), withBudget = centre(TzReportType.RptFinanceCostCenterSingleWithPYandBudgType);
				Assert.Equal(new[] { "3200 -92.85", "3200 -92.85 2400" }, new[] { string.Format("{0} {1:0.##}", only["code"], only["costCenter1"]), string.Format("{0} {1:0.##} {2:0.##}", withBudget["code"], withBudget["costCenter1"], withBudget["costCenterBudget1"]) });
				Assert.Equal(new[] { "-1200", "-2400" }, Run(manager, clientDB, TzReportType.CostCenterMulti, "columnType1", (int)TzAmountReportColumnType.Budget, "columnItemFID1", manager.Budgets.Single().ID)
					.Tables["_Report_COATreeView"].Rows.Cast<DataRow>().Select(r => string.Format("{0:0.##}", r["amount1"])).OrderBy(a => a));
				Assert.Equal(TzCommandError.OK, manager.LoadAccounts(-1));
				Assert.Equal(new[] { string.Format("1020 Bank {0:0.##}", manager.Accounts.Single(a => a.Code == "1020").Balance) }, Run(manager, clientDB, TzReportType.LiquidityPlaning, "valueDate", new DateTime(2026, 12, 31))
					.Tables["_Report_LiquidityStructure"].Rows.Cast<DataRow>().Where(r => (int)r["itemType"] == 0 /* an account */).Select(r => string.Format("{0} {1} {2:0.##}", r["code"], r["name"], r["balance"])));
				int year = manager.FiscalYear.ID;
				var next = new FenvaVikAPI.FiscalYear { ID = -1, Name = "2027", DateFrom = new DateTime(2027, 1, 1), DateUntil = new DateTime(2027, 12, 31), DocDateFrom = new DateTime(2027, 1, 1), DocDateUntil = new DateTime(2027, 12, 31) };
				Assert.Equal(TzCommandError.OK, manager.SaveFiscalYear(next));
				DataSet periods = Run(manager, clientDB, TzReportType.COAPeriods, "firstBudgetFID", manager.Budgets.Single().ID, "firstFiscalYearFID", year, "secondFiscalYearFID", next.ID, "thirdFiscalYearFID", year);
				Func<string, DataRow> row = code => periods.Tables["_Report_COATreeView"].Rows.Cast<DataRow>().Single(r => (string)r["code"] == code);
				DataRow slots = periods.Tables["_Report_ReportFilter"].Rows[0];
				Assert.Equal("Plan 2027 2026 2027-12-31: 1200 0 -92.85", string.Format("{0} {1} {2} {3:yyyy-MM-dd}: {4:0.##} {5:0.##} {6:0.##}", slots["periodName1"], slots["periodName2"], slots["periodName3"], slots["dateUntil2"], row("4000")["amount1"], row("3200")["amount2"], row("3200")["amount3"]));
			});
		}

		/// <summary>
		/// Reports that stopped with the server's system error run: the cash flow and the financial
		/// ratios name the year, the financial ratios choose the client's first ratio tree (by its
		/// position) and mark a formula that does not convert as an error of both years, the
		/// official VAT report finds the client and its flags, the saved
		/// VAT return takes the filter it is given, the official report's (without one it has no data), and
		/// answers its period in the layout of the VAT form linked to the VAT period (VatPeriodLinkVATReport).
		/// </summary>
		[Fact]
		public void ReportsReadTheirYearClientAndSavedFilter()
		{
			StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
			{
				Receivables.Books.Seed(manager, clientDB);
				Assert.Equal("2026", Run(manager, clientDB, TzReportType.FinancialRatio).Tables["_Report_ReportFilter"].Rows[0]["fiscalYearName"]);
				foreach (string name in new[] { "Ratios", "Liquidity" })
				{
					TzDataRow ratios = new TzDataRow(TzTable.FRTree);
					ratios[TzFRTreeFilter.Name].Value = name;
					ratios[TzFRTreeFilter.TreeType].Value = (int)TzFRTreeType.FinancialRatio;
					Assert.Equal(TzCommandError.OK, LedgerTests.Send(manager, TzCommand.SaveFRTree, ratios).Result);
				}
				Assert.Equal(LedgerTests.FRTreeID(manager, "Liquidity"), Run(manager, clientDB, TzReportType.FinancialRatio).Tables["_Report_ReportFilter"].Rows[0]["frTreeFID"]);
				int tree = LedgerTests.FRTreeID(manager, "Ratios");
				LedgerTests.SaveFRItem(manager, tree, "Typo", -1, 1, "(1 + 2");
				DataRow typo = Run(manager, clientDB, TzReportType.FinancialRatio, "frTreeFID", tree).Tables["_Report_FRTreeView"].Rows[0];
				Assert.Equal("True True", typo["withError"] + " " + typo["prevWithError"]);
				Run(manager, clientDB, TzReportType.CashFlow);
				DataSet official = Run(manager, clientDB, TzReportType.OfficialVATReport);
				Assert.Equal(new DateTime(2026, 12, 31), official.Tables["_Report_VatGroup"].Rows.Cast<DataRow>().Single()["dateUntil"]);
				Guid saved = Guid.NewGuid(), form = Guid.NewGuid();
				Exec(clientDB, "INSERT INTO Report (ReportID, ClientFID, ReportName, reportType, ReportTypeFID) VALUES (@p0, 1, 'VAT return', @p1, NULL), (@p2, 1, 'VAT form', @p3, 32)",
					saved, (int)TzReportType.VATOfficialReportSaved, form, (int)TzReportType.OfficialVATReport);
				var period = new TzDataRow(TzTable.VatPeriod);
				period[TzVATPeriodFilter.LinkVATReport].Value = form;
				Assert.Equal(TzCommandError.OK, Receivables.Books.Send(manager, TzCommand.VatPeriodLinkVATReport, period));
				foreach (bool withFilter in new[] { false, true })
					using (TzQuery query = new TzQuery(TzCommand.ReportCreate))
					{
						query.DS.Tables.Add("Report").Columns.Add("reportID", typeof(Guid));
						query.DS.Tables["Report"].Rows.Add(saved);
						if (withFilter)
						{
							DataTable filter = official.Tables["_Report_ReportFilter"].Copy();
							filter.TableName = "ReportFilter";
							query.DS.Tables.Add(filter);
						}
						using (TzQuery reply = manager.ProcessQuery(query, false))
						{
							Assert.Equal(withFilter ? TzCommandError.OK : TzCommandError.NO_DATA, reply.Result);
							if (withFilter)
								Assert.Equal("2026-01-01 2026-12-31", string.Format("{0:yyyy-MM-dd} {1:yyyy-MM-dd}", reply.DS.Tables["_Report_VatGroup"].Rows[0]["dateFrom"], reply.DS.Tables["_Report_VatGroup"].Rows[0]["dateUntil"]));
						}
					}
			});
		}

		/// <summary>
		/// The REST preview's report (the REST sessions' client class printing a listed report as
		/// HTML, print type 1): the report's page as HTML with the accounts' figures.
		/// </summary>
		[Fact]
		public void RestSessionsPrintTheReportAsHtml()
		{
			StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
			{
				SeedLedgerAndReport(clientDB);
				string html = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".html");
				Assert.Equal(TzCommandError.OK, manager.LoadReports());
				Assert.Equal(TzCommandError.OK, manager.PrintReport(manager.Reports.Single(r => r.Type == (int)TzReportType.LiquidityPlaning), 1, html));
				string page = File.ReadAllText(html);
				File.Delete(html);
				Assert.Contains("<html", page);
				Assert.Matches("Bank.*1234", page.Replace("\n", " "));
			});
		}

	}
}
