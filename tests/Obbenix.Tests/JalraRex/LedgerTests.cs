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
                    {
                        int item;
                        Assert.Equal(TzCommandError.OK, SaveItem(manager, Id(clientDB, "COAID FROM COA"), Id(clientDB, "accAreaID FROM AccountArea WHERE Name = '" + area + "'"), area, TzTreeItemType.Group, out item, isCredit: area == "Result"));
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

        internal static TzQuery NewAccount(PelvaTor.TzClientManager manager, string code, string name, int accountType, string group = null, bool? isCredit = null, int currency = -1, bool valued = false)
        {
            TzDataRow account = new TzDataRow(TzTable.Account);
            account[TzAccountFilter.CurrencyFID].Value = currency;
            account[TzAccountFilter.InclInValuation].Value = valued;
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
                item[TzCOATreeViewFilter.isCredit].Value = isCredit ?? (accountType == 2 || accountType == 3);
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
        /// codes (GetCOATree), the chart among the client's charts (GetCoa); an account without a
        /// code is refused.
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
                using (TzQuery reply = Send(manager, TzCommand.GetCoa))
                {
                    Assert.Equal(TzCommandError.OK, reply.Result);
                    Assert.Equal("Main", reply.DS.Tables["COA"].Rows.Cast<DataRow>().Single()["Name"]);
                }
                using (TzQuery reply = NewAccount(manager, "", "No code", 4))
                    Assert.Equal(TzCommandError.CheckInput_ColumnStringSymbols, reply.Result);
            });
        }

        /// <summary>
        /// A single booking and a split one with VAT are saved with the next document numbers
        /// and listed (LoadTransactions) with their postings; the first, its postings on an invoice
        /// balance of its year, saved again takes them off the balance.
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
                // The first booking's postings on an invoice balance of its year (of another person role than the year's ID),
                // saved again, are taken off it: emptied, it is deleted.
                string balance = "'" + Guid.NewGuid() + "'", first = "'" + bookings[0].ID + "'";
                Sql(clientDB, "INSERT INTO InvoiceBalance (invoiceBalanceID, FiscalYearFID, invoicePersonRoleFID, amountDebit, amountDebitFC, amountCredit, amountCreditFC, newAmountDebit, newAmountDebitFC, newAmountCredit, newAmountCreditFC)"
                    + " SELECT " + balance + ", FiscalYearFID, FiscalYearFID + 1, 100, 100, 100, 100, 0, 0, 0, 0 FROM [Transaction] WHERE TransactionID = " + first + "; UPDATE Posting SET invoiceBalanceFID = " + balance + " WHERE TransactionFID = " + first);
                Assert.Equal(TzCommandError.OK, manager.SaveTransaction(manager.Transactions[0]));
                Assert.Empty(Rows(clientDB, "SELECT * FROM InvoiceBalance").Rows);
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
        /// 2026 with the asset and liability balances carried forward (Cash 208.00 debit, Loan 0.30 and VAT 7.70
        /// credit; Sales not). 2026 is closed (SaveFY) with Loan as its result account (Rent, an expense, is
        /// refused) and takes no booking then; 2027 with Loan as its result account carries 2026's result,
        /// Sales 200.00, on Loan's carried 0.30 (2026's balance-sheet sums are whole), set back to none
        /// it takes it away. Deleted while empty (DeleteFY), 2027 leaves 2026 alone with its balances.
        /// The year 2028 made after it is deleted first, the session going back to 2027.
        /// </summary>
        [Fact]
        public void NextFiscalYearMadeAndEmptyOneDeleted()
        {
            WithPostings((manager, accounts, bookings, clientDB) =>
            {
                Assert.Equal(TzCommandError.OK, manager.SaveTransaction(Booking(new DateTime(2026, 4, 1),
                    new FenvaVikAPI.Posting { AccountFID = accounts["1000"], IsDebit = true, Amount = 0.30m, FcAmount = 0.30m },
                    new FenvaVikAPI.Posting { AccountFID = accounts["2000"], Amount = 0.30m, FcAmount = 0.30m })));
                var next = new FenvaVikAPI.FiscalYear { ID = -1, Name = "2027", DateFrom = new DateTime(2027, 1, 1), DateUntil = new DateTime(2027, 12, 31), DocDateFrom = new DateTime(2027, 1, 1), DocDateUntil = new DateTime(2027, 12, 31) };
                Assert.Equal(TzCommandError.OK, manager.SaveFiscalYear(next));
                var last = new FenvaVikAPI.FiscalYear { ID = -1, Name = "2028", DateFrom = new DateTime(2028, 1, 1), DateUntil = new DateTime(2028, 12, 31), DocDateFrom = new DateTime(2028, 1, 1), DocDateUntil = new DateTime(2028, 12, 31) };
                Assert.Equal(TzCommandError.OK, manager.SaveFiscalYear(last));
                Assert.Equal(TzCommandError.OK, manager.DeleteFiscalYear(last));
                string balances = "SELECT AccountFID, AmountDebit - AmountCredit FROM Balance WHERE FiscalYearFID = " + next.ID + " AND AmountDebit + AmountCredit <> 0 ORDER BY AccountFID";
                Assert.Equal(new object[] { accounts["1000"], 208m, accounts["2000"], -0.30m, accounts["2200"], -7.70m }, Rows(clientDB, balances).Rows.Cast<DataRow>().SelectMany(r => r.ItemArray).ToArray());
                FenvaVikAPI.FiscalYear first = manager.Client.FiscalYears.Single(fy => fy.Name == "2026");
                first[TzFiscalYearFilter.ClosedFlag].Value = true;
                first[TzFiscalYearFilter.ResultAccountFID].Value = accounts["4000"];
                Assert.Equal(TzCommandError.ResultAccountMustBeACostAccount, manager.SaveFiscalYear(first));
                first[TzFiscalYearFilter.ResultAccountFID].Value = accounts["2000"];
                Assert.Equal(TzCommandError.OK, manager.SaveFiscalYear(first));
                Assert.Equal(TzCommandError.ExistsImportErrors, manager.SaveTransaction(Booking(new DateTime(2026, 5, 1),
                    new FenvaVikAPI.Posting { AccountFID = accounts["1000"], IsDebit = true, Amount = 5m, FcAmount = 5m },
                    new FenvaVikAPI.Posting { AccountFID = accounts["3000"], Amount = 5m, FcAmount = 5m })));
                next[TzFiscalYearFilter.ResultAccountFID].Value = accounts["2000"];
                Assert.Equal(TzCommandError.OK, manager.SaveFiscalYear(next));
                Assert.Equal(TzCommandError.OK, manager.LoadAccountsByDates(next.DateFrom, next.DateUntil, -1));
                Assert.Equal(new[] { 208m, 200.30m, 7.70m, 0m, 0m }, manager.Accounts.Select(a => a.Balance).ToArray());
                next[TzFiscalYearFilter.ResultAccountFID].Value = -1;
                Assert.Equal(TzCommandError.OK, manager.SaveFiscalYear(next));
                Assert.Equal(TzCommandError.OK, manager.LoadAccountsByDates(next.DateFrom, next.DateUntil, -1));
                Assert.Equal(new[] { 208m, 0.30m, 7.70m, 0m, 0m }, manager.Accounts.Select(a => a.Balance).ToArray());
                Assert.Equal(TzCommandError.OK, manager.DeleteFiscalYear(next));
                Assert.Equal(new object[] { "2026" }, Rows(clientDB, "SELECT Name FROM FiscalYear").Rows.Cast<DataRow>().Select(r => r[0]).ToArray());
                Assert.Equal(0, Rows(clientDB, balances).Rows.Count);
            });
        }

        internal static DataTable Rows(ObbenixDB db, string sql)
        {
            var cs = new SqlConnectionStringBuilder { DataSource = db.Instance, InitialCatalog = db.Database, UserID = db.Login, Password = db.Password, Pooling = false };
            DataTable table = new DataTable();
            using (var cn = new SqlConnection(cs.ToString()))
                new SqlDataAdapter(sql, cn).Fill(table);
            return table;
        }

        /// <summary>
        /// The reversal of the single booking (ReverseTransaction, debit and credit swapped) is booked
        /// the day after it with the next number and the document group asked for, Cash credited and Sales debited 100.00; the split
        /// booking's reversal without swapping books its amounts negated on the same sides (VAT too).
        /// Both take their booking out of the balances, are linked to it (TransactionLink) and leave
        /// every posting marked reversed. The reversed split booking is not deleted alone (DeleteTransaction:
        /// ExistBackPostingTransaction); with delBackPosting its reversal goes with it, the balances staying none.
        /// </summary>
        [Fact]
        public void ReversalSwapsTheBooking()
        {
            WithPostings((manager, accounts, bookings, clientDB) =>
            {
                Func<bool, string[]> reverse = swapDebit =>
                {
                    FenvaVikAPI.Transaction booking = bookings[swapDebit ? 0 : 1];
                    using (TzQuery query = new TzQuery(TzCommand.ReverseTransaction))
                    {
                        query.DS.Tables.Add(Input("Transaction", "transactionID", booking.ID));
                        query.DS.Tables.Add(Input("ReverseFilter", "swapDebit", swapDebit, "useCustomText", false, "customText", "", "docGroup", "5"));
                        using (TzQuery reply = manager.ProcessQuery(query, false))
                            Assert.Equal(TzCommandError.OK, reply.Result);
                    }
                    Assert.Equal(TzCommandError.OK, manager.LoadTransactions());
                    FenvaVikAPI.Transaction reversal = manager.Transactions.Single(t => t.DocNum == (swapDebit ? 3 : 4));
                    Assert.Equal(booking.DocDate.AddDays(1), reversal.DocDate);
                    Assert.Equal("5", Rows(clientDB, "SELECT enumGroup FROM [Transaction] WHERE DocNum = " + reversal.DocNum).Rows[0][0]);
                    Assert.Equal(booking.ID + ">" + reversal.ID, Rows(clientDB, "SELECT OriginTransactionFID, LinkedTransactionFID FROM TransactionLink").Rows.Cast<DataRow>().Select(r => r[0] + ">" + r[1]).Last());
                    return reversal.Postings.Select(p => accounts.Single(a => a.Value == p.AccountFID).Key + (p.IsDebit ? " D " : " C ") + p.Amount.ToString("0.##")).OrderBy(p => p).ToArray();
                };
                Assert.Equal(new[] { "1000 C 100", "3000 D 100" }, reverse(true));
                Assert.Equal(TzCommandError.OK, manager.LoadAccounts(-1));
                Assert.Equal(new[] { 107.70m, 0m, 7.70m, 100m, 0m }, manager.Accounts.Select(a => a.Balance).ToArray());
                Assert.Equal(new[] { "1000 D -107.7", "3000 C -50", "3000 C -50" }, reverse(false));
                manager.ResetBalancesCache();
                Assert.Equal(TzCommandError.OK, manager.LoadAccounts(-1));
                Assert.Equal(new[] { 0m, 0m, 0m, 0m, 0m }, manager.Accounts.Select(a => a.Balance).ToArray());
                Assert.Equal(0, Rows(clientDB, "SELECT PostingID FROM Posting WHERE reversedDebit = 0").Rows.Count);
                foreach (bool delBackPosting in new[] { false, true })
                    using (TzQuery query = new TzQuery(TzCommand.DeleteTransaction))
                    {
                        query.DS.Tables.Add(Input("Transaction", "transactionID", bookings[1].ID));
                        query.DS.Tables.Add(Input("Settings", "delBackPosting", delBackPosting));
                        using (TzQuery reply = manager.ProcessQuery(query, false))
                            Assert.Equal(delBackPosting ? TzCommandError.OK : TzCommandError.ExistBackPostingTransaction, reply.Result);
                    }
                Assert.Equal(TzCommandError.OK, manager.LoadTransactions());
                Assert.Equal(new[] { 1, 3 }, manager.Transactions.Select(t => t.DocNum).OrderBy(n => n));
                manager.ResetBalancesCache();
                Assert.Equal(TzCommandError.OK, manager.LoadAccounts(-1));
                Assert.Equal(new[] { 0m, 0m, 0m, 0m, 0m }, manager.Accounts.Select(a => a.Balance).ToArray());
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
        /// The financial report trees of a client with Cash 5700 (Loan 5000 and Sales 1000 in, Rent
        /// 300 out): two trees saved (SaveFRTree) are listed (GetFRTree); a group with two formula
        /// items under it (SaveFRTreeViewItem) keeps them under it with their formulas, the tree is
        /// answered (GetFRTreeView) with a group saved as a separator (its group item's Separator) one, and the group's value (GetFRFormula) is its items' total,
        /// Cash + Sales - Rent = 6400; an item is answered with its formula.
        /// </summary>
        [Fact]
        public void FinancialReportTreeTotalsItsFormulas()
        {
            WithChart((manager, accounts, clientDB) =>
            {
                TzDataRow range = new TzDataRow(TzTable.NumRange);
                range[TzNumRangeFilter.StartNum].Value = 1;
                range[TzNumRangeFilter.CurrNum].Value = 1;
                range[TzNumRangeFilter.StopNum].Value = 99999;
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.NumRangeSave, range).Result);
                foreach (var booking in new[] { Tuple.Create("1000", "2000", 5000m), Tuple.Create("1000", "3000", 1000m), Tuple.Create("4000", "1000", 300m) })
                    Assert.Equal(TzCommandError.OK, manager.SaveTransaction(Booking(new DateTime(2026, 2, 10),
                        new FenvaVikAPI.Posting { AccountFID = accounts[booking.Item1], IsDebit = true, Amount = booking.Item3, FcAmount = booking.Item3 },
                        new FenvaVikAPI.Posting { AccountFID = accounts[booking.Item2], Amount = booking.Item3, FcAmount = booking.Item3 })));
                foreach (string name in new[] { "Ratios", "Key figures" })
                {
                    TzDataRow tree = new TzDataRow(TzTable.FRTree);
                    tree[TzFRTreeFilter.Name].Value = name;
                    tree[TzFRTreeFilter.TreeType].Value = (int)TzFRTreeType.FormulaTree;
                    using (TzQuery reply = Send(manager, TzCommand.SaveFRTree, tree))
                        Assert.Equal(TzCommandError.OK, reply.Result);
                }
                int treeID = FRTreeID(manager, "Key figures");
                using (TzQuery reply = Send(manager, TzCommand.GetFRTree))
                    Assert.Equal(new object[] { "Key figures", "Ratios" }, reply.DS.Tables["FRTree"].Rows.Cast<DataRow>().Select(r => r["Name"]).ToArray());
                int group = Convert.ToInt32(SaveFRItem(manager, treeID, "Total", -1, 0, "").Rows[0]["FRTreeViewID"]);
                SaveFRItem(manager, treeID, "Cash and sales", group, 1, "balance(\"1000\") + balance(\"3000\")");
                int rent = Convert.ToInt32(SaveFRItem(manager, treeID, "Rent", group, 1, "-balance(\"4000\")").Select("ShortName = 'Rent'")[0]["FRTreeViewID"]);
                SaveFRItem(manager, treeID, "Line", -1, 0, "", true);
                Assert.Equal(new[] { "Total:-1::False", "Cash and sales:" + group + ":balance(\"1000\") + balance(\"3000\"):False", "Rent:" + group + ":-balance(\"4000\"):False", "Line:-1::True" },
                    FRTreeView(manager, treeID).Rows.Cast<DataRow>().Select(r => r["ShortName"] + ":" + r["ParentItemFID"] + ":" + r["Formula"] + ":" + r["Separator"]).ToArray());
                foreach (var item in new[] { Tuple.Create(group, ""), Tuple.Create(rent, "-balance(\"4000\")") })
                    using (TzQuery query = new TzQuery(TzCommand.GetFRFormula))
                    {
                        query.DS.Tables.Add(Input("FRTreeView", "FRTreeViewID", item.Item1));
                        using (TzQuery reply = manager.ProcessQuery(query, false))
                        {
                            Assert.Equal(TzCommandError.OK, reply.Result);
                            Assert.Equal(item.Item2, reply.DS.Tables["FRFormulaItem"].Rows[0]["Formula"]);
                            if (item.Item1 == group)
                                Assert.Equal(6400m, reply.DS.Tables["FRTreeView"].Rows[0]["ValF"]);
                        }
                    }
                // The group saved again keeps its one formula row.
                TzDataRow total = new TzDataRow(TzTable.FRTreeView);
                total[TzFRTreeViewFilter.FRTreeViewID].Value = group;
                total[TzFRTreeViewFilter.FRTreeFID].Value = treeID;
                total[TzFRTreeViewFilter.ParentItemFID].Value = -1;
                total[TzFRTreeViewFilter.ShortName].Value = "Total";
                total[TzFRTreeViewFilter.View].Value = 0;
                TzDataRow totalFormula = new TzDataRow(TzTable.FRFormulaItem);
                totalFormula[TzFRFormulaItemFilter.Formula].Value = "";
                using (TzQuery reply = Send(manager, TzCommand.SaveFRTreeViewItem, total, totalFormula))
                    Assert.Equal(TzCommandError.OK, reply.Result);
                Assert.Equal(1, Receivables.Books.Scalar(clientDB, "SELECT COUNT(*) FROM FRFormulaItem WHERE TreeViewPKey = " + group));
            });
        }

        /// <summary>The ID of the client's financial report tree of that name (GetFRTree).</summary>
        internal static int FRTreeID(PelvaTor.TzClientManager manager, string name)
        {
            using (TzQuery reply = Send(manager, TzCommand.GetFRTree))
            {
                Assert.Equal(TzCommandError.OK, reply.Result);
                return Convert.ToInt32(reply.DS.Tables["FRTree"].Rows.Cast<DataRow>().Single(r => (string)r["Name"] == name)["ID"]);
            }
        }

        /// <summary>
        /// An item of the tree saved (SaveFRTreeViewItem) under its parent (-1: a root) with its formula; a group (view 0) marked
        /// as a separator with its group item. The tree's items as the answer gives them.
        /// </summary>
        internal static DataTable SaveFRItem(PelvaTor.TzClientManager manager, int treeID, string name, int parent, int view, string formula, bool separator = false)
        {
            TzDataRow item = new TzDataRow(TzTable.FRTreeView);
            item[TzFRTreeViewFilter.FRTreeFID].Value = treeID;
            item[TzFRTreeViewFilter.ParentItemFID].Value = parent;
            item[TzFRTreeViewFilter.ShortName].Value = name;
            item[TzFRTreeViewFilter.View].Value = view;
            TzDataRow formulaRow = new TzDataRow(TzTable.FRFormulaItem);
            formulaRow[TzFRFormulaItemFilter.Formula].Value = formula;
            TzDataRow groupRow = new TzDataRow(TzTable.FRGroupItem);
            groupRow[TzFRGroupItemFilter.Separator].Value = separator;
            using (TzQuery reply = separator ? Send(manager, TzCommand.SaveFRTreeViewItem, item, formulaRow, groupRow) : Send(manager, TzCommand.SaveFRTreeViewItem, item, formulaRow))
            {
                Assert.Equal(TzCommandError.OK, reply.Result);
                return reply.DS.Tables["FRTreeView"].Copy();
            }
        }

        /// <summary>The items of a financial report tree (GetFRTreeView).</summary>
        internal static DataTable FRTreeView(PelvaTor.TzClientManager manager, int treeID)
        {
            using (TzQuery query = new TzQuery(TzCommand.GetFRTreeView))
            {
                query.DS.Tables.Add(Input("FRTreeView", "FRTreeFID", treeID));
                using (TzQuery reply = manager.ProcessQuery(query, false))
                {
                    Assert.Equal(TzCommandError.OK, reply.Result);
                    return reply.DS.Tables["FRTreeView"].Copy();
                }
            }
        }

        /// <summary>
        /// The cost centre tree: a new centre's dialog (NewCCTreeItem) lists the client's cost centres
        /// (saved by the client class), a centre is read (GetCCTreeItem) with its postings and their
        /// running balance in the order of their bookings' dates (GetCCPostings): Rent 300.00 on Sales
        /// in April and 50.00 in March, 80.00 on Plant, none on Admin; each posting with its booking's date.
        /// </summary>
        [Fact]
        public void CostCentreTreeGivesCentresAndPostings()
        {
            WithPostings((manager, accounts, bookings, clientDB) =>
            {
                foreach (string name in new[] { "Sales", "Admin", "Plant" })
                    Assert.Equal(TzCommandError.OK, manager.SaveCostCenter(new FenvaVikAPI.CostCenter { Code = name.Substring(0, 1), Name = name }));
                Assert.Equal(TzCommandError.OK, manager.LoadCostCenters());
                Func<string, int> centre = name => manager.CostCenters.Single(c => c.Name == name).ID;
                foreach (var rent in new[] { Tuple.Create("Sales", 300m, 4), Tuple.Create("Plant", 80m, 4), Tuple.Create("Sales", 50m, 3) })
                    Assert.Equal(TzCommandError.OK, manager.SaveTransaction(Booking(new DateTime(2026, rent.Item3, 1),
                        new FenvaVikAPI.Posting { AccountFID = accounts["4000"], IsDebit = true, Amount = rent.Item2, FcAmount = rent.Item2, CostCenterFID = centre(rent.Item1) },
                        new FenvaVikAPI.Posting { AccountFID = accounts["1000"], Amount = rent.Item2, FcAmount = rent.Item2 })));
                Func<TzCommand, DataTable, string, object[]> column = (cmd, input, name) =>
                {
                    using (TzQuery query = new TzQuery(cmd))
                    {
                        query.DS.Tables.Add(input);
                        using (TzQuery reply = manager.ProcessQuery(query, false))
                        {
                            Assert.Equal(TzCommandError.OK, reply.Result);
                            DataTable table = reply.DS.Tables[cmd == TzCommand.GetCCPostings ? "Posting" : cmd == TzCommand.GetCCTreeItem ? "CostCenter" : "CostCenters"];
                            return table.Rows.Cast<DataRow>().Select(r => r[name]).ToArray();
                        }
                    }
                };
                Assert.Equal(new object[] { "Admin", "Plant", "Sales" }, column(TzCommand.NewCCTreeItem, Input("CostCenter", "costCenterID", -1, "siblingId", 0, "parentId", 0), "Name"));
                Assert.Equal(new object[] { "Sales" }, column(TzCommand.GetCCTreeItem, Input("CostCenter", "costCenterID", centre("Sales")), "Name"));
                foreach (var postings in new[] { Tuple.Create("Sales", new[] { 50m, 350m }), Tuple.Create("Plant", new[] { 80m }), Tuple.Create("Admin", new decimal[0]) })
                    Assert.Equal(postings.Item2, column(TzCommand.GetCCPostings, Input("CostCenter", "costCenterID", centre(postings.Item1)), "SaldoNC").Select(Convert.ToDecimal));
                foreach (TzPostingFilter date in new[] { TzPostingFilter.PostingDate, TzPostingFilter.VouchDate })
                    Assert.Equal(new object[] { new DateTime(2026, 3, 1), new DateTime(2026, 4, 1) }, column(TzCommand.GetCCPostings, Input("CostCenter", "costCenterID", centre("Sales")), TzAttributProvider.GetShortName(date)));
            });
        }

        internal static int Id(ObbenixDB db, string select)
        {
            return Convert.ToInt32(Rows(db, "SELECT " + select).Rows[0][0]);
        }

        /// <summary>
        /// A chart item saved by SaveCOATreeItem as the chart's screen sends it, into the item dst
        /// (into) or before it (none: at the top). The answer's result, the new item's ID.
        /// </summary>
        internal static TzCommandError SaveItem(PelvaTor.TzClientManager manager, int coa, int area, string code, TzTreeItemType type, out int id, int dst = -1, bool into = false, int account = -1, bool isCredit = false)
        {
            using (TzQuery query = new TzQuery(TzCommand.SaveCOATreeItem))
            {
                query.DS.Tables.Add(Input("COATreeView", "coaTreeViewID", -1, "coaTreeViewID_Src", -1, "coaTreeViewID_Dst", dst, "action", into, "coaFID", coa, "accAreaFID", area,
                    "accountFID", account, "name", code, "name2", "", "name2usage", false, "code", code, "remarks", "", "type", (byte)type,
                    "linesBefore", 0, "isInvisible", false, "pageBefore", false, "isCredit", isCredit, "compareFID", -1, "noAccBalance", false));
                query.DS.Tables.Add(Input("Assignment", "capitalPartnerFID", -1, "interestFID", -1, "liquidityGroupFID", -1, "privatePartnerFID", -1, "depreciationFID", -1));
                using (TzQuery reply = manager.ProcessQuery(query, false))
                {
                    DataTable item = reply.DS.Tables["COATreeView"];
                    id = item == null || item.Rows.Count == 0 ? -1 : Convert.ToInt32(item.Rows[0]["coaTreeViewID"]);
                    return reply.Result;
                }
            }
        }

        /// <summary>
        /// A user without the right to edit articles is refused an article item of the chart but
        /// may save a counter item (SaveCOATreeItem checks each type's own right).
        /// </summary>
        [Fact]
        public void ChartItemRightsFollowTheItemsType()
        {
            WithChart((manager, accounts, clientDB) =>
            {
                var session = (global::JalraRex.TzNetClient)global::JalraRex.TzServer.Instance.GetLoginedClients().Single();
                session.SAR[TzAccessArea.COATreeView_GroupItem_EditArticle].access = TzAccessMethod.None;
                int coa = Id(clientDB, "COAID FROM COA"), area = Id(clientDB, "accAreaID FROM AccountArea WHERE Name = 'Balance'"), item;
                Assert.Equal(TzCommandError.AccessMethodNotAllowed, SaveItem(manager, coa, area, "A1", TzTreeItemType.Article, out item));
                Assert.NotEqual(TzCommandError.AccessMethodNotAllowed, SaveItem(manager, coa, area, "P1", TzTreeItemType.PosCounter, out item));
            });
        }

        internal static object[] Column(DataTable table, string column)
        {
            return table.Rows.Cast<DataRow>().Select(r => r[column]).ToArray();
        }

        /// <summary>
        /// A second chart "Annual" (first by name: the chart whose tree the client is shown) edited as
        /// the chart's screens send the commands: the dialogs of a new item (NewCOATreeItem; an
        /// account's lists the master chart's accounts of the area not yet in the chart), the group
        /// G1 and the item of Cash sent into it (SaveCOATreeItem), G1 read back
        /// (GetCOATreeItem), a group G2 and Cash moved into it (MoveCOATreeView: the chart's tree shows
        /// it under G2), G1 expanded in the chart's view (StateCOATreeView; a new group's state starts
        /// collapsed) and counted by a counter (SetCOACounter), then G2 too (Cash's balance); a second group G1 is refused. Cash's
        /// item is read back with the account's figures of the year (100.00 and 107.70 booked on it)
        /// and its dialog's lists (the client's currency and VAT code).
        /// </summary>
        [Fact]
        public void ChartItemsAreEditedInTheTree()
        {
            WithPostings((manager, accounts, bookings, clientDB) =>
            {
                // The client's key currency, as a client made from a template has it.
                Sql(clientDB, "INSERT INTO Currency (ClientFID, Isocode, Name, Rate) VALUES (1, 'CHF', 'Swiss franc', 1); UPDATE IsDefault SET IsDefaultCurrencyFID = 1");
                TzDataRow chart = new TzDataRow(TzTable.COA);
                chart[TzCOAFilter.Name].Value = "Annual";
                chart[TzCOAFrnFilter.ParentID].Value = -1;
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.SaveCoa, chart).Result);
                int coa = Id(clientDB, "COAID FROM COA WHERE Name = 'Annual'"), area = Id(clientDB, "accAreaID FROM AccountArea WHERE Name = 'Balance'");
                Func<TzTreeItemType, int, DataSet> dialog = (type, after) => Receivables.Books.Send(manager, TzCommand.NewCOATreeItem, Input("COATreeView", "coaFID", coa, "accAreaFID", area, "type", (byte)type, "coaTreeViewID", after));
                dialog(TzTreeItemType.COAItem, -1);
                Assert.Equal(new object[] { "1000", "2000", "2200", "3000", "4000" }, Column(dialog(TzTreeItemType.MasterAccount, -1).Tables["MasterAccount"], "code"));
                int g1, g2, cash, counter, refused;
                Assert.Equal(TzCommandError.OK, SaveItem(manager, coa, area, "G1", TzTreeItemType.Group, out g1));
                Assert.Equal(TzCommandError.OK, SaveItem(manager, coa, area, "1000", TzTreeItemType.Account, out cash, g1, true, accounts["1000"]));
                DataSet after = dialog(TzTreeItemType.MasterAccount, cash);
                Assert.Equal(new object[] { "2000", "2200", "3000", "4000" }, Column(after.Tables["MasterAccount"], "code"));
                Assert.Equal(new object[] { -1 }, Column(after.Tables["COATreeView"], "coaTreeViewID"));
                Assert.Equal(TzCommandError.OK, SaveItem(manager, coa, area, "G2", TzTreeItemType.Group, out g2));
                Assert.Equal(TzCommandError.SNR_NotPossible, SaveItem(manager, coa, area, "G1", TzTreeItemType.Group, out refused));
                Func<string> tree = () =>
                {
                    manager.ResetBalancesCache();
                    Assert.Equal(TzCommandError.OK, manager.LoadCOATree());
                    return string.Join(" ", manager.COAs.Single(c => c.Name == "Annual").Nodes.Select(n => n.Code + "(" + string.Join(",", n.Nodes.Select(i => i.Code)) + ")").OrderBy(n => n));
                };
                Assert.Equal("G1(1000) G2()", tree());
                Assert.Equal(new object[] { "G1" }, Column(Receivables.Books.Send(manager, TzCommand.GetCOATreeItem, Input("COATreeView", "coaTreeViewID", g1, "withElements", false)).Tables["COATreeView"], "code"));
                Receivables.Books.Send(manager, TzCommand.VatSave, Input("Vat", "vatID", -1, "vatPeriodFID", manager.VatPeriod.ID, "code", "V77", "description", "VAT", "accountFID", accounts["2200"],
                    "isInclusive", true, "isInputTax", false, "rate", 7.7m, "quote", 0m));
                DataSet item = Receivables.Books.Send(manager, TzCommand.GetCOATreeItem, Input("COATreeView", "coaTreeViewID", cash, "withElements", false));
                Assert.Equal(new object[] { 207.70m, 207.70m, 207.70m, 0m, 2, 0, 2, 0m }, item.Tables["Balance"].Rows[0].ItemArray);
                Assert.Equal(new object[] { "1000", "CHF", "V77" }, new[] { Column(item.Tables["Account"], "Code"), Column(item.Tables["Currency"], "Isocode"), Column(item.Tables["VATCode"], "Code") }.Select(c => c.Single()));
                Receivables.Books.Send(manager, TzCommand.MoveCOATreeView, Input("COATreeView", "coaTreeViewID_Src", cash, "coaTreeViewID_Dst", g2, "action", true));
                Assert.Equal("G1() G2(1000)", tree());
                int view = Id(clientDB, "COAViewID FROM COAView WHERE COAFID = " + coa);
                Assert.Equal(new object[] { true }, Column(Rows(clientDB, "SELECT IsCollapsed FROM COATreeViewState WHERE COATreeViewID = " + g1), "IsCollapsed"));
                Receivables.Books.Send(manager, TzCommand.StateCOATreeView, Input("COATreeViewState", "coaTreeViewID", g1, "isCollapsed", false, "fkfCOAViewID", view), Input("COAView", "coaViewID", view));
                Assert.Equal(new object[] { false }, Column(Rows(clientDB, "SELECT IsCollapsed FROM COATreeViewState WHERE COATreeViewID = " + g1), "IsCollapsed"));
                Assert.Equal(TzCommandError.OK, SaveItem(manager, coa, area, "C1", TzTreeItemType.Counter, out counter));
                Assert.Equal(new object[] { 0m }, Column(Receivables.Books.Send(manager, TzCommand.SetCOACounter, Input("CounterDetail", "coaTreeViewFID", g1, "counterFID", counter, "state", (int)TzTreeItemState.Include)).Tables["CounterDetail"], "balance"));
                Assert.Equal(new object[] { g1, true }, Rows(clientDB, "SELECT COATreeViewFID, IncludeExclude FROM CounterDetail WHERE CounterFID = " + counter).Rows.Cast<DataRow>().Single().ItemArray);
                Assert.Equal(new object[] { 207.70m }, Column(Receivables.Books.Send(manager, TzCommand.SetCOACounter, Input("CounterDetail", "coaTreeViewFID", g2, "counterFID", counter, "state", (int)TzTreeItemState.Include)).Tables["CounterDetail"], "balance"));
            });
        }

        /// <summary>
        /// Charts, views and account areas of WithChart's chart with its groups: a second view of the chart (SaveCoaView; a chart gets its
        /// first view "View" when it is saved) is deleted (DeleteCoaView) with its group's state (StateCOATreeView), the last view is not; a
        /// second chart with an item is deleted with its own items only (DeleteCoa); the account
        /// areas are listed (GetAccArea) and an area is deleted with its items (DeleteAccArea). A copy of Main (SaveCoa with
        /// Main as ParentID, first by name: the tree GetCOATree answers) holds Main's groups and account items in their order
        /// on the same accounts as items of its own; Main keeps its seven.
        /// </summary>
        [Fact]
        public void ChartsViewsAndAreasAreSavedAndDeleted()
        {
            WithChart((manager, accounts, clientDB) =>
            {
                int main = Id(clientDB, "COAID FROM COA WHERE Name = 'Main'");
                Func<string, int, int> saveChart = (name, parent) =>
                {
                    TzDataRow chart = new TzDataRow(TzTable.COA);
                    chart[TzCOAFilter.Name].Value = name;
                    chart[TzCOAFrnFilter.ParentID].Value = parent;
                    using (TzQuery reply = Send(manager, TzCommand.SaveCoa, chart))
                    {
                        Assert.Equal(TzCommandError.OK, reply.Result);
                        Assert.Equal(name, reply.DS.Tables["COA"].Rows.Cast<DataRow>().Single()["Name"]);
                    }
                    return Id(clientDB, "COAID FROM COA WHERE Name = '" + name + "'");
                };
                TzDataRow view = new TzDataRow(TzTable.COAView);
                view[TzCOAViewFilter.Name].Value = "Compact";
                view[TzCOAViewFilter.COAFID].Value = main;
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.SaveCoaView, view).Result);
                Func<object[]> views = () => Column(Rows(clientDB, "SELECT Name FROM COAView WHERE COAFID = " + main + " ORDER BY Name"), "Name");
                Assert.Equal(new object[] { "Compact", "View" }, views());
                Func<string, TzCommandError> deleteView = name =>
                {
                    TzDataRow row = new TzDataRow(TzTable.COAView);
                    row[TzCOAViewFilter.ID].Value = Id(clientDB, "COAViewID FROM COAView WHERE Name = '" + name + "'");
                    return Send(manager, TzCommand.DeleteCoaView, row).Result;
                };
                TzDataRow state = new TzDataRow(TzTable.COATreeViewState);
                state[TzCOATreeViewStateFilter.COATreeViewID].Value = Id(clientDB, "COATreeViewID FROM COATreeView WHERE Code = 'Balance'");
                state[TzCOATreeViewStateFilter.fkfCOAViewID].Value = Id(clientDB, "COAViewID FROM COAView WHERE Name = 'Compact'");
                state[TzCOATreeViewStateFilter.IsCollapsed].Value = true;
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.StateCOATreeView, state).Result);
                Func<object> states = () => Receivables.Books.Scalar(clientDB, "SELECT COUNT(*) FROM COATreeViewState WHERE fkfCOAViewID = " + state[TzCOATreeViewStateFilter.fkfCOAViewID].IntValue);
                Assert.Equal(1, states());
                Assert.Equal(TzCommandError.OK, deleteView("Compact"));
                Assert.Equal(0, states());
                Assert.Equal(TzCommandError.crat_COAViewCannotBeDeleted, deleteView("View"));
                Assert.Equal(new object[] { "View" }, views());

                int second = saveChart("Second", -1), item, extra;
                int balance = Id(clientDB, "accAreaID FROM AccountArea WHERE Name = 'Balance'");
                Assert.Equal(TzCommandError.OK, SaveItem(manager, second, balance, "S1", TzTreeItemType.Group, out item));
                TzDataRow deleted = new TzDataRow(TzTable.COA);
                deleted[TzCOAFilter.ID].Value = second;
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.DeleteCoa, deleted).Result);
                Func<object[]> items = () => Column(Rows(clientDB, "SELECT Code FROM COATreeView ORDER BY Code"), "Code");
                Assert.Equal(new object[] { "1000", "2000", "2200", "3000", "4000", "Balance", "Result" }, items());
                Assert.Equal(new object[] { "Main" }, Column(Rows(clientDB, "SELECT Name FROM COA"), "Name"));

                TzDataRow area = new TzDataRow(TzTable.AccountArea);
                area[TzAccountAreaFilter.Name].Value = "Extra";
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.SaveAccArea, area).Result);
                using (TzQuery reply = Send(manager, TzCommand.GetAccArea))
                    Assert.Equal(new object[] { "Balance", "Extra", "Result" }, Column(reply.DS.Tables["AccountArea"], "Name").OrderBy(n => n));
                extra = Id(clientDB, "accAreaID FROM AccountArea WHERE Name = 'Extra'");
                Assert.Equal(TzCommandError.OK, SaveItem(manager, main, extra, "X1", TzTreeItemType.Group, out item));
                area[TzAccountAreaFilter.Aac].Value = extra;
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.DeleteAccArea, area).Result);
                Assert.Equal(new object[] { "Balance", "Result" }, Column(Rows(clientDB, "SELECT Name FROM AccountArea ORDER BY Name"), "Name"));
                Assert.Equal(new object[] { "1000", "2000", "2200", "3000", "4000", "Balance", "Result" }, items());

                // GetCOATree answers the tree of the client's first chart (active first, then by name): Main, then its copy.
                Func<int, string> tree = coa =>
                {
                    manager.ResetBalancesCache();
                    Assert.Equal(TzCommandError.OK, manager.LoadCOATree());
                    return string.Join(" ", manager.COAs.Single(c => c.ID == coa).Nodes.Select(n => n.Code + "(" + string.Join(",", n.Nodes.Select(i => i.Code + ":" + i.AccountFID)) + ")"));
                };
                string mainTree = string.Format("Result(3000:{3},4000:{4}) Balance(1000:{0},2000:{1},2200:{2})", accounts["1000"], accounts["2000"], accounts["2200"], accounts["3000"], accounts["4000"]);
                Assert.Equal(mainTree, tree(main));
                int copy = saveChart("Copy", main);
                using (TzQuery reply = Send(manager, TzCommand.GetCoa))
                    Assert.Equal(new[] { main + " View", copy + " View" }, reply.DS.Tables["COAView"].Rows.Cast<DataRow>().Select(r => r["COAFID"] + " " + r["Name"]).OrderBy(v => v));
                Assert.Equal(mainTree, tree(copy));
                Assert.Equal(new object[] { 7, 7 }, new[] { main, copy }.Select(c => Receivables.Books.Scalar(clientDB, "SELECT COUNT(*) FROM COATreeView WHERE CoaFID = " + c)));
            }, groups: true);
        }

        /// <summary>
        /// WithChart's chart, its accounts made by NewAccount in the groups Balance and Result,
        /// migrated (CoaMigration) with a change of 1000's name and a delete of 4000's item: its copy
        /// is the client's active chart, the tree of its own groups holding the accounts with the new
        /// name, and 4000's account is closed; the copy is migrated again.
        /// </summary>
        [Fact]
        public void ChartIsMigratedWithItsActions()
        {
            WithChart((manager, accounts, clientDB) =>
            {
                for (int i = 0; i < 2; i++)
                {
                    DataTable actions = Receivables.Books.Table("MigrationAction", new object[] { "action", typeof(string), "key", typeof(string), "code", typeof(string), "name", typeof(string), "type", typeof(int), "group", typeof(string), "parent", typeof(string) },
                        new object[] { "Change", "1.1000", null, "Kasse", 1, null, null }, new object[] { "Delete", "1.4000", null, null, 1, null, null });
                    Receivables.Books.Send(manager, TzCommand.CoaMigration, Input("Settings", "coaFID", Id(clientDB, "MAX(COAID) FROM COA")), actions);
                }
                Assert.Equal(TzCommandError.OK, manager.LoadCOATree());
                Assert.Equal("Balance(Kasse,Loan,VAT) Result(Sales,Rent)", string.Join(" ", manager.COAs.Single(c => c.ID == Id(clientDB, "COAID FROM COA WHERE IsActive = 1")).Nodes
                    .Select(n => n.Name + "(" + string.Join(",", n.Nodes.Select(i => i.Name)) + ")").OrderBy(n => n)));
                Assert.Equal(true, Receivables.Books.Scalar(clientDB, "SELECT IsClosed FROM Account WHERE AccountID = " + accounts["4000"]));
            }, groups: true);
        }

        /// <summary>
        /// On a client with its chart, bookings and invoices (Books.Ledger): a transaction template saved with its record
        /// (OnSaveTemplate) is listed and read back with it, and deleted; a booking of 20.00 in a foreign currency (19.00 at 0.95) saved by
        /// SaveTransactions is listed and exported with both amounts (GetTransactionsForExport); the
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

                FenvaVikAPI.Transaction booking = Booking(new DateTime(2026, 7, 1), new FenvaVikAPI.Posting { AccountFID = Receivables.Books.Bank, IsDebit = true, Amount = 19m, FcAmount = 20m },
                    new FenvaVikAPI.Posting { AccountFID = Receivables.Books.Revenue, Amount = 19m, FcAmount = 20m });
                booking.ID = Guid.NewGuid();
                foreach (FenvaVikAPI.Posting posting in booking.Postings)
                {
                    posting.TransactionFID = booking.ID;
                    posting.ExchangeRate = 0.95m;
                }
                send(TzCommand.SaveTransactions, new[] { Table(booking), Table(booking.Postings.ToArray()) });
                DataSet export = send(TzCommand.GetTransactionsForExport, new DataTable[0]);
                object exported = export.Tables["Transaction"].Rows.Cast<DataRow>().Single(r => (DateTime)r["DocDate"] == booking.DocDate)["TransactionID"];
                Assert.Equal(new[] { (20m, 19m), (20m, 19m) }, export.Tables["Posting"].Rows.Cast<DataRow>().Where(r => r["TransactionFID"].Equals(exported))
                    .Select(r => ((decimal)r[TzAttributProvider.GetShortName(TzPostingFilter.ForeignCurrencyAmount)], (decimal)r[TzAttributProvider.GetShortName(TzPostingFilter.LocalCurrencyAmount)])));
                Assert.Equal(TzCommandError.OK, manager.LoadTransactions());
                Assert.Equal(38m, manager.Transactions.Single(t => t.DocDate == booking.DocDate).Postings.Sum(p => p.Amount));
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
        /// The foreign-currency valuation of a client made by NewClient as POST clients makes it (its key currency its CHF), with
        /// its chart made by NewAccount: Bank EUR 1025 (an asset in EUR at 0.946, marked to be valued) holding 2500.00 EUR booked at
        /// 0.946 (2365.00) from Loan 2000 (CHF, marked too), and a rate of 0.92 from 31 December (CurrencyRateSave), EUR saved with its
        /// gain and loss accounts 6900 and 6950: GetValuationAccount
        /// at 31 December with the daily rates lists 1025 (not Loan, in the key currency) with its 2500 EUR, its value 2300 and the
        /// difference -65, EUR's gain and loss accounts and the loss account for the difference; at the currency's rate nothing differs; GetValuationData, GetWrongValuationPostings and
        /// UpdateWrongValuationPostings of the booking answer.
        /// </summary>
        [Fact]
        public void ForeignCurrencyAccountIsValued()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                // NewClient, then the client class chooses it, which the licence check refuses (the test chooses it, Books.Choose).
                manager.SaveClient(new FenvaVikAPI.Client { Name = "Valuta AG", Code = "VALUTA" });
                Receivables.Books.Choose(server, manager, "Valuta AG");
                int year = DateTime.Today.Year;
                Func<TzCommand, DataTable[], DataSet> send = (cmd, tables) => Receivables.Books.Send(manager, cmd, tables);
                TzDataRow coa = new TzDataRow(TzTable.COA);
                coa[TzCOAFilter.Name].Value = "Main";
                coa[TzCOAFrnFilter.ParentID].Value = -1;
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.SaveCoa, coa).Result);
                Sql(clientDB, "UPDATE COA SET IsMaster = 1 WHERE ClientFID = " + manager.Client.ID);
                TzDataRow area = new TzDataRow(TzTable.AccountArea);
                area[TzAccountAreaFilter.Name].Value = "Balance";
                area[TzAccountAreaFilter.BalanceOrNominal].Value = true;
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.SaveAccArea, area).Result);
                Func<TzQuery, int> id = reply => { using (reply) { Assert.Equal(TzCommandError.OK, reply.Result); return Convert.ToInt32(reply.DS.Tables["Account"].Rows[0]["accountID"]); } };
                int gain = id(NewAccount(manager, "6900", "Exchange gain", 3)), loss = id(NewAccount(manager, "6950", "Exchange loss", 4));
                TzDataRow currency = new TzDataRow(TzTable.Currency);
                currency[TzCurrencyFilter.Code].Value = "EUR";
                currency[TzCurrencyFilter.Rate].Value = 0.946m;
                currency[TzCurrencyFilter.Unit].Value = 1m;
                currency[TzCurrencyFilter.tz_CurrencyProfitGLAccountFID].Value = gain;
                currency[TzCurrencyFilter.tz_CurrencyLossGLAccountFID].Value = loss;
                int eur = (int)send(TzCommand.CurrencySave, new[] { currency.ExportToDataTable() }).Tables["Currency"].Rows[0]["CurrencyID"];
                TzDataRow rate = new TzDataRow(TzTable.CurrencyRate);
                rate[TzCurrencyRateFilter.CurrencyFID].Value = eur;
                rate[TzCurrencyRateFilter.DateFrom].Value = rate[TzCurrencyRateFilter.ModDate].Value = new DateTime(year, 12, 31);
                rate[TzCurrencyRateFilter.Rate].Value = 0.92m;
                send(TzCommand.CurrencyRateSave, new[] { rate.ExportToDataTable() });
                Assert.Equal(TzCommandError.OK, manager.LoadCurrencies());
                int chf = manager.Currencies.Single(c => c.IsoCode == "CHF").ID;
                Assert.Equal(chf, Receivables.Books.Scalar(clientDB, "SELECT IsDefaultCurrencyFID FROM IsDefault WHERE ClientFID = " + manager.Client.ID));
                int bank = id(NewAccount(manager, "1025", "Bank EUR", 1, currency: eur, valued: true)), loan = id(NewAccount(manager, "2000", "Loan", 2, currency: chf, valued: true));
                FenvaVikAPI.Transaction booking = Booking(new DateTime(year, 3, 1), new FenvaVikAPI.Posting { AccountFID = bank, IsDebit = true, Amount = 2365m, FcAmount = 2500m },
                    new FenvaVikAPI.Posting { AccountFID = loan, Amount = 2365m, FcAmount = 2365m });
                booking.Postings[0].ExchangeRate = 0.946m;
                Assert.Equal(TzCommandError.OK, manager.SaveTransaction(booking));

                Func<bool, string[]> valued = daily => send(TzCommand.GetValuationAccount, new[] { Input("ValuationInfo", "valuationDate", new DateTime(year, 12, 31), "useDailyRates", daily) })
                    .Tables["ValuationAccount"].Rows.Cast<DataRow>().Select(r => string.Format("{0} {1:0.##} {2:0.##} {3:0.##} {4}:{5} {6}:{7} {8:0}:{9}", r["accountID"], r["balanceFC"], r["calBalance"], r["difference"],
                        r["profitCurrencyAccountFID"], r["profitCurrencyAccountCode"], r["lossCurrencyAccountFID"], r["lossCurrencyAccountCode"], r["currencyAccountFID"], r["currencyAccountCode"])).ToArray();
                Assert.Equal(new[] { string.Format("{0} 2500 2300 -65 {1}:6900 {2}:6950 {2}:6950", bank, gain, loss) }, valued(true));
                Assert.Empty(valued(false));
                send(TzCommand.GetValuationData, new DataTable[0]);
                send(TzCommand.GetWrongValuationPostings, new DataTable[0]);
                send(TzCommand.UpdateWrongValuationPostings, new[] { Input("Transaction", "transactionID", booking.ID) });
            });
        }

        /// <summary>
        /// On a client with its chart, bookings and invoices (Books.Ledger): the balance sheet accounts' balances from April
        /// with what was carried into it (GetAccountBalanceCF: the bank 1177.00, 100.00 of it before April), the bank's up to
        /// March (GetAccountCustomBalance: 100.00); the stored balances need no recalculation (RecalculateCOABalances). The
        /// chart grid's default columns (CreateDefaultCOAGridColumn: the year's balance, the last year's carried forward, a
        /// formula) reordered (SetCOAGridColumnOrder: the formula first), the formula given (UpdateCOAGridColumnsOrder), a
        /// column added after them (AddCOAGridColumn) and the first deleted (DeleteCOAGridColumn) are read back in their new
        /// order (GetCOAGridColumn); one added at position 1 takes it, the others moving down one. A bank link without an entry is refused (SetBankLink: eNoObjects).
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
                added[TzCOAGridColumnFilter.Position].Value = 1;
                send(TzCommand.AddCOAGridColumn, new[] { added.ExportToDataTable() });
                Assert.Equal(new[] { 1, 2, 3, 4 }, new[] { 5, 3, 2, 4 }.Select(column).Select(c => (int)c["Position"]));

                using (TzQuery query = new TzQuery(TzCommand.SetBankLink))
                {
                    query.DS.Tables.Add(Input("BankLink", "transactionFID", Guid.NewGuid(), "entryID", ""));
                    using (TzQuery reply = manager.ProcessQuery(query, false))
                        Assert.Equal(TzCommandError.eNoObjects, reply.Result);
                }
                Assert.Equal(TzCommandError.OK, manager.LoadTransactions());
                Guid[] linked = manager.Transactions.Select(t => t.ID).Take(2).ToArray();
                foreach (Guid booking in linked)
                    send(TzCommand.SetBankLink, new[] { Input("BankLink", "transactionFID", booking, "entryID", "ENTRY-0001") });
                Assert.Equal(new object[] { "ENTRY-0001", linked[1] }, Rows(clientDB, "SELECT ReferenceData, TransactionFID FROM BankLink").Rows.Cast<DataRow>().Single().ItemArray);
            });
        }

        /// <summary>
        /// An invoice of 538.50 with a booking of 50.00 linked to it (SaveTransactions with its TransactionLink), both with a
        /// bank link (SetBankLink): the invoice is not deleted while the link starts from it (DeleteInvoice:
        /// Validation_Transaction_LinksFound); the booking is deleted (DeleteTransaction) with the link and its bank link, then the
        /// invoice with its own.
        /// </summary>
        [Fact]
        public void LinkedInvoiceIsDeletedAfterItsBooking()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                Receivables.Books.Seed(manager, clientDB);
                FenvaVikAPI.Invoice invoice = Receivables.Books.Invoice(manager, Receivables.Books.Party(manager, "Muster AG"), true, 538.5m, new DateTime(2026, 3, 3));
                FenvaVikAPI.Transaction booking = Booking(new DateTime(2026, 3, 20), new FenvaVikAPI.Posting { AccountFID = Receivables.Books.Bank, IsDebit = true, Amount = 50m, FcAmount = 50m },
                    new FenvaVikAPI.Posting { AccountFID = Receivables.Books.Debtors, Amount = 50m, FcAmount = 50m });
                booking.ID = Guid.NewGuid();
                foreach (FenvaVikAPI.Posting posting in booking.Postings)
                    posting.TransactionFID = booking.ID;
                Receivables.Books.Send(manager, TzCommand.SaveTransactions, Table(booking), Table(booking.Postings.ToArray()),
                    Input("TransactionLink", "transactionLinkID", Guid.NewGuid(), "originTransactionFID", invoice.ID, "linkedTransactionFID", booking.ID));
                Assert.Equal(TzCommandError.OK, manager.LoadTransactions());
                booking = manager.Transactions.Single(t => t.DocDate == booking.DocDate);
                Assert.Equal(invoice.ID + ">" + booking.ID, Rows(clientDB, "SELECT OriginTransactionFID, LinkedTransactionFID FROM TransactionLink").Rows.Cast<DataRow>().Select(r => r[0] + ">" + r[1]).Single());
                foreach (Guid linked in new[] { invoice.ID, booking.ID })
                    Receivables.Books.Send(manager, TzCommand.SetBankLink, Input("BankLink", "transactionFID", linked, "entryID", "ENTRY-" + (linked == invoice.ID ? 1 : 2)));
                Func<object[]> bankLinks = () => Column(Rows(clientDB, "SELECT ReferenceData FROM BankLink ORDER BY ReferenceData"), "ReferenceData");
                Assert.Equal(new object[] { "ENTRY-1", "ENTRY-2" }, bankLinks());
                Assert.Equal(TzCommandError.Validation_Transaction_LinksFound, manager.DeleteInvoice(invoice));
                Assert.Equal(TzCommandError.OK, manager.DeleteTransaction(booking));
                Assert.Equal(0, Rows(clientDB, "SELECT TransactionLinkID FROM TransactionLink").Rows.Count);
                Assert.Equal(new object[] { "ENTRY-1" }, bankLinks());
                Assert.Equal(TzCommandError.OK, manager.DeleteInvoice(invoice));
                Assert.Empty(bankLinks());
            });
        }

        /// <summary>
        /// The oldest year's start (SaveFY) is not moved from 2026-01-01 to 2025-12-01 over an invoice of 2025-12-20
        /// (Dates_OldestFY_expandNotAllowed_existingInvoices), and is moved to 2025-12-21, after it.
        /// </summary>
        [Fact]
        public void OldestYearsStartIsNotMovedOverAnInvoice()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                Receivables.Books.Seed(manager, clientDB);
                Receivables.Books.Invoice(manager, Receivables.Books.Party(manager, "Muster AG"), true, 538.5m, new DateTime(2025, 12, 20));
                FenvaVikAPI.FiscalYear year = manager.Client.FiscalYears.Single();
                Assert.Equal(new DateTime(2026, 1, 1), year.DateFrom);
                year.DateFrom = year.DocDateFrom = new DateTime(2025, 12, 1);
                Assert.Equal(TzCommandError.Dates_OldestFY_expandNotAllowed_existingInvoices, manager.SaveFiscalYear(year));
                year.DateFrom = year.DocDateFrom = new DateTime(2025, 12, 21);
                Assert.Equal(TzCommandError.OK, manager.SaveFiscalYear(year));
                Assert.Equal(new DateTime(2025, 12, 21), Receivables.Books.Scalar(clientDB, "SELECT DateFrom FROM FiscalYear"));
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
