using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using IxtaVik;
using Obbenix.Tests.SqlServerStandIn;
using Xunit;

namespace Obbenix.Tests.JalraRex
{
    /// <summary>
    /// The bookkeeping jobs of a chosen client through the REST sessions' client class: the chart
    /// of accounts, postings, balances, budgets and fiscal years.
    /// </summary>
    public class LedgerTests
    {
        /// <summary>
        /// A chart "Main" with the account areas Balance (balance sheet) and Result (profit and
        /// loss) and the accounts Cash 1000, Loan 2000, VAT 2200, Sales 3000 and Rent 4000, made
        /// by the chart commands (SaveCoa, SaveAccArea, NewAccount) as the chart's screens send
        /// them, the tree items of liabilities, revenue and the Result group shown credit-positive
        /// (isCredit); the test gets the accounts' IDs by code.
        /// </summary>
        internal static void WithChart(Action<StandInDatabase.RestClient, Dictionary<string, int>, ObbenixDB> test, bool groups = false)
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                TzDataRow coa = new TzDataRow(TzTable.COA);
                coa[TzCOAFilter.Name].Value = "Main";
                coa[TzCOAFrnFilter.ParentID].Value = -1;
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.SaveCoa, coa).Result);
                // The client's master chart (the chart a new client takes from its template): no command marks one.
                Sql(clientDB, "UPDATE COA SET IsMaster = 1");
                foreach (string name in new[] { "Balance", "Result" })
                {
                    TzDataRow area = new TzDataRow(TzTable.AccountArea);
                    area[TzAccountAreaFilter.Name].Value = name;
                    area[TzAccountAreaFilter.BalanceOrNominal].Value = name == "Balance";
                    Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.SaveAccArea, area).Result);
                }
                if (groups)
                    foreach (string area in new[] { "Balance", "Result" })
                        using (TzQuery query = new TzQuery(TzCommand.SaveCOATreeItem))
                        {
                            query.DS.Tables.Add(Input("COATreeView", "coaTreeViewID", -1, "coaTreeViewID_Src", -1, "coaTreeViewID_Dst", -1, "action", false,
                                "coaFID", Rows(clientDB, "SELECT COAID FROM COA").Rows[0][0], "accAreaFID", Rows(clientDB, "SELECT AccountAreaID FROM AccountArea WHERE Name = '" + area + "'").Rows[0][0],
                                "accountFID", -1, "name", area, "name2", "", "name2usage", false, "code", area, "remarks", "", "type", (byte)TzTreeItemType.Group,
                                "linesBefore", 0, "isInvisible", false, "pageBefore", false, "isCredit", area == "Result", "compareFID", -1, "noAccBalance", false));
                            query.DS.Tables.Add(Input("Assignment", "capitalPartnerFID", -1, "interestFID", -1, "liquidityGroupFID", -1, "privatePartnerFID", -1, "depreciationFID", -1));
                            using (TzQuery reply = manager.ProcessQuery(query, false))
                                Assert.Equal(TzCommandError.OK, reply.Result);
                        }
                Dictionary<string, int> accounts = new Dictionary<string, int>();
                foreach (var account in new[] { Tuple.Create("1000", "Cash", 1), Tuple.Create("2000", "Loan", 2), Tuple.Create("2200", "VAT", 2), Tuple.Create("3000", "Sales", 3), Tuple.Create("4000", "Rent", 4) })
                    using (TzQuery reply = NewAccount(manager, account.Item1, account.Item2, account.Item3, groups ? (account.Item3 < 3 ? "Balance" : "Result") : null))
                    {
                        Assert.Equal(TzCommandError.OK, reply.Result);
                        accounts[account.Item1] = Convert.ToInt32(reply.DS.Tables["Account"].Rows[0]["accountID"]);
                    }
                test(manager, accounts, clientDB);
            });
        }

        /// <summary>
        /// WithChart's client with its number range 1.. of 2026 (NumRangeSave) and two bookings
        /// saved through the client class: on 2026-02-10 Cash to Sales 100.00 and on 2026-03-15
        /// Cash 107.70 to Sales in two postings of 53.85 with VAT 7.7 % included (50.00 each and
        /// VAT 3.85 on the VAT account), as the REST session's VAT posting fills them.
        /// </summary>
        private static void WithPostings(Action<StandInDatabase.RestClient, Dictionary<string, int>, FenvaVikAPI.Transaction[], ObbenixDB> test, bool groups = false)
        {
            WithChart((manager, accounts, clientDB) =>
            {
                TzDataRow range = new TzDataRow(TzTable.NumRange);
                range[TzNumRangeFilter.StartNum].Value = 1;
                range[TzNumRangeFilter.CurrNum].Value = 1;
                range[TzNumRangeFilter.StopNum].Value = 99999;
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.NumRangeSave, range).Result);
                FenvaVikAPI.Transaction single = Booking(new DateTime(2026, 2, 10),
                    new FenvaVikAPI.Posting { AccountFID = accounts["1000"], IsDebit = true, Amount = 100m, FcAmount = 100m },
                    new FenvaVikAPI.Posting { AccountFID = accounts["3000"], Amount = 100m, FcAmount = 100m });
                FenvaVikAPI.VAT vat = new FenvaVikAPI.VAT { ID = 1, Rate = 7.7m, AccountFID = accounts["2200"] };
                FenvaVikAPI.Transaction split = Booking(new DateTime(2026, 3, 15),
                    new FenvaVikAPI.Posting { AccountFID = accounts["1000"], IsDebit = true, Amount = 107.70m, FcAmount = 107.70m },
                    new FenvaVikAPI.Posting { AccountFID = accounts["3000"] }, new FenvaVikAPI.Posting { AccountFID = accounts["3000"] });
                manager.FillVATPostingAmount(split.Postings[1], vat, 53.85m, 53.85m, true);
                manager.FillVATPostingAmount(split.Postings[2], vat, 53.85m, 53.85m, true);
                Assert.Equal(TzCommandError.OK, manager.SaveTransaction(single));
                Assert.Equal(TzCommandError.OK, manager.SaveTransaction(split));
                test(manager, accounts, new[] { single, split }, clientDB);
            }, groups);
        }

        internal static FenvaVikAPI.Transaction Booking(DateTime date, params FenvaVikAPI.Posting[] postings)
        {
            FenvaVikAPI.Transaction transaction = new FenvaVikAPI.Transaction { TransactionTypeFID = (int)TzTransactionType.GlAccount, DocDate = date, DocNum = -1, IsConfirmed = true };
            for (int i = 0; i < postings.Length; i++)
            {
                postings[i].PostingIndex = i;
                postings[i].ExchangeRate = 1m;
                postings[i].Text = "Booking";
                transaction.Postings.Add(postings[i]);
            }
            return transaction;
        }

        private static TzQuery NewAccount(PelvaTor.TzClientManager manager, string code, string name, int accountType, string group = null)
        {
            TzDataRow account = new TzDataRow(TzTable.Account);
            account[TzAccountFilter.Code].Value = code;
            account[TzAccountFilter.Name].Value = name;
            account[TzAccountFilter.AccTypeFID].Value = accountType;
            account[TzAccountFilter.AccountTypeFID].Value = accountType;
            account[TzAccountFrnFilter.COACode].Value = code;
            account[TzAccountFrnFilter.COAName].Value = name;
            using (TzQuery query = new TzQuery(TzCommand.NewAccount))
            {
                query.DS.Tables.Add(account.ExportToDataTable());
                TzDataRow item = new TzDataRow(TzTable.COATreeView);
                item[TzCOATreeViewFilter.isCredit].Value = accountType == 2 || accountType == 3;
                query.DS.Tables.Add(item.ExportToDataTable());
                if (group != null)
                    query.DS.Tables.Add(Input("Settings", "parentCode", group));
                return manager.ProcessQuery(query, false);
            }
        }

        /// <summary>A command no client class method sends, through the client class's query.</summary>
        internal static TzQuery Send(PelvaTor.TzClientManager manager, TzCommand cmd, params TzDataRow[] rows)
        {
            using (TzQuery query = new TzQuery(cmd))
            {
                foreach (TzDataRow row in rows)
                    query.DS.Tables.Add(row.ExportToDataTable());
                return manager.ProcessQuery(query, false);
            }
        }

        internal static void Sql(ObbenixDB db, string sql)
        {
            Rows(db, sql);
        }

        /// <summary>
        /// The chart's accounts are listed (GetAccounts) and stand in the chart's tree with their
        /// codes (GetCOATree); an account without a code is refused.
        /// </summary>
        [Fact]
        public void ChartWithAccounts()
        {
            WithChart((manager, accounts, clientDB) =>
            {
                Assert.Equal(TzCommandError.OK, manager.LoadAccounts(-1));
                Assert.Equal(new[] { "1000", "2000", "2200", "3000", "4000" }, manager.Accounts.Select(a => a.Code).ToArray());
                Assert.Equal(TzCommandError.OK, manager.LoadCOATree());
                Assert.Equal("Main", manager.COAs.Single().Name);
                Assert.Equal(new[] { "1000", "2000", "2200", "3000", "4000" }, manager.COAs.Single().TreeItems.Select(i => i.Code).OrderBy(c => c).ToArray());
                using (TzQuery reply = NewAccount(manager, "", "No code", 4))
                    Assert.Equal(TzCommandError.CheckInput_ColumnStringSymbols, reply.Result);
            });
        }

        /// <summary>
        /// A single booking and a split one with VAT are saved with the next document numbers
        /// and listed (LoadTransactions) with their postings.
        /// </summary>
        [Fact]
        public void PostingsAreSavedAndListed()
        {
            WithPostings((manager, accounts, bookings, clientDB) =>
            {
                Assert.Equal(new[] { 1, 2 }, bookings.Select(b => b.DocNum).ToArray());
                Assert.Equal(TzCommandError.OK, manager.LoadTransactions());
                Assert.Equal(bookings.Select(b => b.ID).ToArray(), manager.Transactions.Select(t => t.ID).ToArray());
                FenvaVikAPI.Transaction split = manager.Transactions[1];
                Assert.Equal(new[] { 107.70m, 50m, 50m }, split.Postings.Select(p => p.Amount).ToArray());
                Assert.Equal(new[] { 0m, 3.85m, 3.85m }, split.Postings.Select(p => p.VatAmount).ToArray());
                Assert.All(split.Postings.Skip(1), p => Assert.Equal(accounts["2200"], p.VatAccountFID));
            });
        }

        /// <summary>
        /// The balance of each account over the fiscal year and over 2026-01-01..02-28 is the sum
        /// of its postings and VAT amounts in those dates (GetAccounts; liabilities and revenue
        /// with their credit balance positive).
        /// </summary>
        [Fact]
        public void BalancesOverDatesAreThePostings()
        {
            WithPostings((manager, accounts, bookings, clientDB) =>
            {
                Assert.Equal(TzCommandError.OK, manager.LoadAccounts(-1));
                Assert.Equal(new[] { 207.70m, 0m, 7.70m, 200m, 0m }, manager.Accounts.Select(a => a.Balance).ToArray());
                Assert.Equal(TzCommandError.OK, manager.LoadAccountsByDates(new DateTime(2026, 1, 1), new DateTime(2026, 2, 28), -1));
                Assert.Equal(new[] { 100m, 0m, 0m, 100m, 0m }, manager.Accounts.Select(a => a.Balance).ToArray());
            });
        }

        /// <summary>
        /// A deleted booking (DeleteTransaction, as the administrators' user) is no more listed
        /// and its postings no more in the balances, over the year or over given dates.
        /// </summary>
        [Fact]
        public void DeletedBookingLeavesListAndBalances()
        {
            WithPostings((manager, accounts, bookings, clientDB) =>
            {
                Assert.Equal(TzCommandError.OK, manager.DeleteTransaction(bookings[0]));
                Assert.Equal(TzCommandError.OK, manager.LoadTransactions());
                Assert.Equal(bookings[1].ID, manager.Transactions.Single().ID);
                Assert.Equal(TzCommandError.OK, manager.LoadAccounts(-1));
                Assert.Equal(new[] { 107.70m, 0m, 7.70m, 100m, 0m }, manager.Accounts.Select(a => a.Balance).ToArray());
                Assert.Equal(TzCommandError.OK, manager.LoadAccountsByDates(new DateTime(2026, 1, 1), new DateTime(2026, 2, 28), -1));
                Assert.All(manager.Accounts, a => Assert.Equal(0m, a.Balance));
            });
        }

        /// <summary>The one-row input table of the given columns (name, value pairs).</summary>
        internal static DataTable Input(string name, params object[] columns)
        {
            DataTable table = new DataTable(name);
            DataRow row = table.NewRow();
            for (int i = 0; i < columns.Length; i += 2)
                table.Columns.Add((string)columns[i], columns[i + 1].GetType());
            table.Rows.Add(row);
            for (int i = 0; i < columns.Length; i += 2)
                row[i / 2] = columns[i + 1];
            return table;
        }

        /// <summary>
        /// A budget of the fiscal year for Rent (BudgetSaveBudget) with 1200.00 for the year
        /// (BudgetSaveAmount) is listed (the client class's budgets), read back by quarter
        /// (BudgetGet: 300.00 each, the client's default period).
        /// </summary>
        [Fact]
        public void BudgetSavedAndReadBack()
        {
            WithChart((manager, accounts, clientDB) =>
            {
                using (TzQuery query = new TzQuery(TzCommand.BudgetSaveBudget))
                {
                    query.DS.Tables.Add(Input("Budget", "budgetID", -1, "name", "Plan 2026", "comment", "Rent", "templateFID", -1, "fiscalYearFID", -1, "updateAmounts", false));
                    query.DS.Tables.Add(Input("BudgetAccounts", "accountFID", accounts["4000"], "costCenterFID", -1));
                    using (TzQuery reply = manager.ProcessQuery(query, false))
                        Assert.Equal(TzCommandError.OK, reply.Result);
                }
                Assert.Equal(TzCommandError.OK, manager.LoadBudgets());
                FenvaVikAPI.Budget budget = manager.Budgets.Single();
                Assert.Equal("Plan 2026", budget.Name);
                using (TzQuery query = new TzQuery(TzCommand.BudgetSaveAmount))
                {
                    query.DS.Tables.Add(Input("Budget", "budgetID", budget.ID, "accountFID", accounts["4000"], "costCenterFID", -1, "periodDate", new DateTime(2026, 1, 1), "amount", 1200m, "editedPeriod", (int)TzBudgetPeriods.Year));
                    using (TzQuery reply = manager.ProcessQuery(query, false))
                        Assert.Equal(TzCommandError.OK, reply.Result);
                }
                using (TzQuery query = new TzQuery(TzCommand.BudgetGet))
                {
                    query.DS.Tables.Add(Input("Budget", "budgetID", budget.ID, "costCenterID", -1));
                    using (TzQuery reply = manager.ProcessQuery(query, false))
                    {
                        Assert.Equal(TzCommandError.OK, reply.Result);
                        DataRow rent = reply.DS.Tables["Budget"].Rows.Cast<DataRow>().Single();
                        Assert.Equal(accounts["4000"], rent["accountFID"]);
                        Assert.Equal(new[] { 300m, 300m, 300m, 300m }, reply.DS.Tables["Periods"].Columns.Cast<DataColumn>().Select(c => (decimal)rent[c.ColumnName]).ToArray());
                    }
                }
            });
        }

        /// <summary>
        /// The next fiscal year 2027 (SaveFY of a new year, as the fiscal years' route sends it) follows
        /// 2026 with the asset and liability balances carried forward (Cash 207.70 debit, VAT 7.70
        /// credit; Sales not); deleted while empty (DeleteFY), it leaves 2026 alone with its balances.
        /// The year 2028 made after it is deleted first, the session going back to 2027.
        /// </summary>
        [Fact]
        public void NextFiscalYearMadeAndEmptyOneDeleted()
        {
            WithPostings((manager, accounts, bookings, clientDB) =>
            {
                var next = new FenvaVikAPI.FiscalYear { ID = -1, Name = "2027", DateFrom = new DateTime(2027, 1, 1), DateUntil = new DateTime(2027, 12, 31), DocDateFrom = new DateTime(2027, 1, 1), DocDateUntil = new DateTime(2027, 12, 31) };
                Assert.Equal(TzCommandError.OK, manager.SaveFiscalYear(next));
                var last = new FenvaVikAPI.FiscalYear { ID = -1, Name = "2028", DateFrom = new DateTime(2028, 1, 1), DateUntil = new DateTime(2028, 12, 31), DocDateFrom = new DateTime(2028, 1, 1), DocDateUntil = new DateTime(2028, 12, 31) };
                Assert.Equal(TzCommandError.OK, manager.SaveFiscalYear(last));
                Assert.Equal(TzCommandError.OK, manager.DeleteFiscalYear(last));
                string balances = "SELECT AccountFID, AmountDebit - AmountCredit FROM Balance WHERE FiscalYearFID = " + next.ID + " AND AmountDebit + AmountCredit <> 0 ORDER BY AccountFID";
                Assert.Equal(new object[] { accounts["1000"], 207.70m, accounts["2200"], -7.70m }, Rows(clientDB, balances).Rows.Cast<DataRow>().SelectMany(r => r.ItemArray).ToArray());
                Assert.Equal(TzCommandError.OK, manager.DeleteFiscalYear(next));
                Assert.Equal(new object[] { "2026" }, Rows(clientDB, "SELECT Name FROM FiscalYear").Rows.Cast<DataRow>().Select(r => r[0]).ToArray());
                Assert.Equal(0, Rows(clientDB, balances).Rows.Count);
            });
        }

        private static DataTable Rows(ObbenixDB db, string sql)
        {
            var cs = new SqlConnectionStringBuilder { DataSource = db.Instance, InitialCatalog = db.Database, UserID = db.Login, Password = db.Password, Pooling = false };
            DataTable table = new DataTable();
            using (var cn = new SqlConnection(cs.ToString()))
                new SqlDataAdapter(sql, cn).Fill(table);
            return table;
        }

        /// <summary>
        /// The reversal of the single booking (ReverseTransaction, debit and credit swapped) is booked
        /// the day after it with the next number, Cash credited and Sales debited 100.00, and takes
        /// the booking out of the balances.
        /// </summary>
        [Fact]
        public void ReversalSwapsTheBooking()
        {
            WithPostings((manager, accounts, bookings, clientDB) =>
            {
                using (TzQuery query = new TzQuery(TzCommand.ReverseTransaction))
                {
                    query.DS.Tables.Add(Input("Transaction", "transactionID", bookings[0].ID));
                    query.DS.Tables.Add(Input("ReverseFilter", "swapDebit", true, "useCustomText", false, "customText", "", "docGroup", ""));
                    using (TzQuery reply = manager.ProcessQuery(query, false))
                        Assert.Equal(TzCommandError.OK, reply.Result);
                }
                Assert.Equal(TzCommandError.OK, manager.LoadTransactions());
                FenvaVikAPI.Transaction reversal = manager.Transactions.Single(t => t.ID != bookings[0].ID && t.ID != bookings[1].ID);
                Assert.Equal(new DateTime(2026, 2, 11), reversal.DocDate);
                Assert.Equal(3, reversal.DocNum);
                Assert.Equal(new[] { "1000 C 100", "3000 D 100" }, reversal.Postings.Select(p => accounts.Single(a => a.Value == p.AccountFID).Key + (p.IsDebit ? " D " : " C ") + p.Amount.ToString("0.##")).OrderBy(p => p).ToArray());
                Assert.Equal(TzCommandError.OK, manager.LoadAccounts(-1));
                Assert.Equal(new[] { 107.70m, 0m, 7.70m, 100m, 0m }, manager.Accounts.Select(a => a.Balance).ToArray());
            });
        }

        /// <summary>
        /// The chart's groups Balance and Result (SaveCOATreeItem), the accounts made under them
        /// (NewAccount with the group's code), total their accounts in the tree (GetCOATree) as
        /// the balance sheet and the profit and loss: with Rent 50.00 paid from Cash, Balance gives
        /// assets 157.70 less liabilities 7.70 and Result revenue 200.00 less expense 50.00, the
        /// year's result 150.00 both; the accounts keep their balances.
        /// </summary>
        [Fact]
        public void GroupsTotalTheirAccounts()
        {
            WithPostings((manager, accounts, bookings, clientDB) =>
            {
                Assert.Equal(TzCommandError.OK, manager.SaveTransaction(Booking(new DateTime(2026, 4, 1),
                    new FenvaVikAPI.Posting { AccountFID = accounts["4000"], IsDebit = true, Amount = 50m, FcAmount = 50m },
                    new FenvaVikAPI.Posting { AccountFID = accounts["1000"], Amount = 50m, FcAmount = 50m })));
                Assert.Equal(TzCommandError.OK, manager.LoadCOATree());
                FenvaVikAPI.COATreeView[] groups = manager.COAs.Single().Nodes.OrderBy(g => g.Code).ToArray();
                Assert.Equal(new[] { "Balance:1000 2000 2200", "Result:3000 4000" }, groups.Select(g => g.Code + ":" + string.Join(" ", g.Nodes.Select(i => i.Code).OrderBy(c => c))).ToArray());
                Assert.Equal(new[] { 157.70m, 0m, 7.70m, 200m, 50m }, groups.SelectMany(g => g.Nodes).OrderBy(i => i.Code).Select(i => i.Balance).ToArray());
                Assert.Equal(new[] { 150m, 150m }, groups.Select(g => g.Balance).ToArray());
            }, true);
        }

        /// <summary>
        /// On a client with its chart, bookings and invoices (Books.Ledger): a transaction template saved with its record
        /// (OnSaveTemplate) is listed and read back with it, and deleted; a booking saved by SaveTransactions is listed; the
        /// cash sale's postings given a new text (SaveMassChangedTransactions) are found by its beginning (SelectSimilarText);
        /// the deleted booking and the sale replaced by its change are counted for the user's client (PrepareCommitDeleteTransaction) and, committed
        /// (CommitDeleteTransaction), no more; the valuation reads the year's number range and finds no foreign currency
        /// posting to mend. Refused: a booking is no offer, invoice or stock transaction to clone (TzTransactionTypeWrong), the
        /// year's balance sheet postings not yet reversed are of several dates (GetReversedTransaction: MixFailed), a
        /// transaction by a VAT report the client has not (eOnATReportNotFound).
        /// </summary>
        [Fact]
        public void TemplatesAndTransactionsOfTheLedger()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                Receivables.Books.Seed(manager, clientDB);
                Receivables.Books.Ledger(manager, clientDB, 2026);
                Func<TzCommand, DataTable[], DataSet> send = (cmd, tables) => Receivables.Books.Send(manager, cmd, tables);
                DataTable template = Input("Template", "templateID", Guid.Empty, "transactionTypeFID", (int)TzTransactionType.GlAccount, "code", "RENT", "description", "Monthly rent");
                Guid templateID = (Guid)send(TzCommand.OnSaveTemplate, new[] { template, Input("TemplateRecord", "sessionIndex", 0, "orderID", 1, "controlID", 5, "controlValue", "1000", "actionID", 0) })
                    .Tables["Template"].Rows[0]["templateID"];
                DataSet listed = send(TzCommand.OnGetTemplateList, new[] { Input("Template", "transactionTypeFID", (int)TzTransactionType.GlAccount) });
                Assert.Equal(("RENT", "1000"), ((string)listed.Tables["Template"].Rows.Cast<DataRow>().Single()["code"], (string)listed.Tables["TemplateRecord"].Rows.Cast<DataRow>().Single()["controlValue"]));
                DataSet read = send(TzCommand.OnGetTemplate, new[] { Input("Template", "templateID", templateID) });
                Assert.Equal(("Monthly rent", templateID), ((string)read.Tables["Template"].Rows[0]["description"], (Guid)read.Tables["TemplateRecord"].Rows[0]["templateFID"]));
                send(TzCommand.OnDeleteTemplate, new[] { Input("Template", "templateID", templateID) });
                Assert.Empty(send(TzCommand.OnGetTemplateList, new[] { Input("Template", "transactionTypeFID", (int)TzTransactionType.None) }).Tables["Template"].Rows);

                FenvaVikAPI.Transaction booking = Booking(new DateTime(2026, 7, 1), new FenvaVikAPI.Posting { AccountFID = Receivables.Books.Bank, IsDebit = true, Amount = 20m, FcAmount = 20m },
                    new FenvaVikAPI.Posting { AccountFID = Receivables.Books.Revenue, Amount = 20m, FcAmount = 20m });
                booking.ID = Guid.NewGuid();
                foreach (FenvaVikAPI.Posting posting in booking.Postings)
                    posting.TransactionFID = booking.ID;
                send(TzCommand.SaveTransactions, new[] { Table(booking), Table(booking.Postings.ToArray()) });
                Assert.Equal(TzCommandError.OK, manager.LoadTransactions());
                Assert.Equal(40m, manager.Transactions.Single(t => t.DocDate == booking.DocDate).Postings.Sum(p => p.Amount));
                FenvaVikAPI.Transaction sale = manager.Transactions.Single(t => t.TransactionTypeFID == (int)TzTransactionType.GlAccount && t.DocDate != booking.DocDate);
                foreach (FenvaVikAPI.Posting posting in sale.Postings)
                    posting.Text = "Cash sale";
                send(TzCommand.SaveMassChangedTransactions, new[] { Table(sale), Table(sale.Postings.ToArray()) });
                Assert.Equal(new[] { 92.85m, 100m }, send(TzCommand.SelectSimilarText, new[] { Input("Posting", "text", "Cash", "transactionTypeFID", (int)TzTransactionType.GlAccount) })
                    .Tables["Posting"].Rows.Cast<DataRow>().Select(r => (decimal)r["Amount"]).OrderBy(a => a));

                Func<object> deleted = () => send(TzCommand.PrepareCommitDeleteTransaction, new[] { Input("Settings", "dateFrom", new DateTime(2026, 1, 1), "dateUntil", new DateTime(2026, 12, 31)) })
                    .Tables["TzSettingsDel"].Rows.Cast<DataRow>().Single(r => (Guid)r["Guid"] == manager.Client.GUID)["count"];
                Assert.Equal("2", deleted());
                send(TzCommand.CommitDeleteTransaction, new[] { Input("Settings", "dateFrom", new DateTime(2026, 1, 1), "dateUntil", new DateTime(2026, 12, 31), "clientGUID", manager.Client.GUID) });
                Assert.Equal(DBNull.Value, deleted());

                Assert.Equal("Documents", send(TzCommand.GetValuationData, new DataTable[0]).Tables["NumRange"].Rows[0]["description"]);
                Assert.Empty(send(TzCommand.GetWrongValuationPostings, new DataTable[0]).Tables["Posting"].Rows);
                Func<TzCommand, DataTable, TzCommandError> refused = (cmd, table) =>
                {
                    using (TzQuery query = new TzQuery(cmd))
                    {
                        if (table != null)
                            query.DS.Tables.Add(table);
                        using (TzQuery reply = manager.ProcessQuery(query, false))
                            return reply.Result;
                    }
                };
                Assert.Equal(TzCommandError.TzTransactionTypeWrong, refused(TzCommand.CloneTransaction, Input("Transaction", "transactionID", sale.ID, "transactionTypeFID", sale.TransactionTypeFID)));
                Assert.Equal(TzCommandError.MixFailed, refused(TzCommand.GetReversedTransaction, null));
                Assert.Equal(TzCommandError.eOnATReportNotFound, refused(TzCommand.CreateTransactionByReport, Input("Settings", "reportID", Guid.NewGuid(), "transactionTypeFID", 2, "transactionEditorTypeFID", -1)));
            });
        }

        /// <summary>
        /// On a client with its chart, bookings and invoices (Books.Ledger): the balance sheet accounts' balances from April
        /// with what was carried into it (GetAccountBalanceCF: the bank 1177.00, 100.00 of it before April), the bank's up to
        /// March (GetAccountCustomBalance: 100.00); the stored balances need no recalculation (RecalculateCOABalances). The
        /// chart grid's default columns (CreateDefaultCOAGridColumn: the year's balance, the last year's carried forward, a
        /// formula) reordered (SetCOAGridColumnOrder: the formula first), the formula given (UpdateCOAGridColumnsOrder), a
        /// column added after them (AddCOAGridColumn) and the first deleted (DeleteCOAGridColumn) are read back in their new
        /// order (GetCOAGridColumn). A bank link without an entry is refused (SetBankLink: eNoObjects).
        /// </summary>
        [Fact]
        public void AccountBalancesAndTheChartGridsColumns()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                Receivables.Books.Seed(manager, clientDB);
                Receivables.Books.Ledger(manager, clientDB, 2026);
                Func<TzCommand, DataTable[], DataSet> send = (cmd, tables) => Receivables.Books.Send(manager, cmd, tables);
                DataTable balances = send(TzCommand.GetAccountBalanceCF, new[] { Input("Settings", "date", new DateTime(2026, 4, 1)) }).Tables["Account"];
                Assert.Equal(new[] { "1020", "1100", "1170", "2000", "2200" }, balances.Rows.Cast<DataRow>().Select(r => (string)r["Code"]).OrderBy(c => c));
                DataRow bank = balances.Rows.Cast<DataRow>().Single(r => (string)r["Code"] == "1020");
                Assert.Equal((1177m, 100m), ((decimal)bank["balance"], (decimal)bank["balanceCF"]));
                Assert.Equal(100m, send(TzCommand.GetAccountCustomBalance, new[] { Input("Account", "accountID", Receivables.Books.Bank, "date", new DateTime(2026, 3, 31)) }).Tables["Account"].Rows[0]["balance"]);
                Assert.False((bool)send(TzCommand.RecalculateCOABalances, new DataTable[0]).Tables["Result"].Rows[0]["changed"]);

                send(TzCommand.CreateDefaultCOAGridColumn, new DataTable[0]);
                Func<int, DataRow> column = id => send(TzCommand.GetCOAGridColumn, new[] { Input("COAGridColumn", "ID", id) }).Tables["COAGridColumn"].Rows[0];
                Assert.Equal((2, true, "<.<.<-1"), ((int)column(2)["Position"], (bool)column(2)["BalCarriedFwd"], (string)column(2)["jokerDateFrom"]));
                send(TzCommand.SetCOAGridColumnOrder, new[] { Input("COAGridColumn", "ID", 3, "Position", 1) });
                send(TzCommand.UpdateCOAGridColumnsOrder, new[] { Input("COAGridColumn", "ID", 3, "Position", 1, "ItemNo", "", "coaGridColumnID", 3, "columnOrder", 1, "value", "[1]+[2]") });
                TzDataRow added = new TzDataRow(TzTable.COAGridColumn);
                added[TzCOAGridColumnFilter.Name].Value = "Budget";
                added[TzCOAGridColumnFilter.columnType].Value = (int)TzAmountReportColumnType.Account;
                added[TzCOAGridColumnFilter.DateFrom].Value = new DateTime(2026, 1, 1);
                added[TzCOAGridColumnFilter.DateUntil].Value = new DateTime(2026, 12, 31);
                send(TzCommand.AddCOAGridColumn, new[] { added.ExportToDataTable() });
                send(TzCommand.DeleteCOAGridColumn, new[] { Input("COAGridColumn", "ID", 1) });
                Assert.Equal(new[] { "1 [1]+[2]", "2 ", "3 Budget" }, new[] { 3, 2, 4 }.Select(column).Select(c => c["Position"] + " " + c["ItemNo"] + c["Name"]));

                using (TzQuery query = new TzQuery(TzCommand.SetBankLink))
                {
                    query.DS.Tables.Add(Input("BankLink", "transactionFID", Guid.NewGuid(), "entryID", ""));
                    using (TzQuery reply = manager.ProcessQuery(query, false))
                        Assert.Equal(TzCommandError.eNoObjects, reply.Result);
                }
            });
        }

        /// <summary>The rows' table, as the client class sends them.</summary>
        private static DataTable Table(params TzDataRow[] rows)
        {
            DataTable table = rows[0].ExportToDataTable().Clone();
            foreach (TzDataRow row in rows)
                row.ExportToDataRow(table);
            return table;
        }
    }
}
