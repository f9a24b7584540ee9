using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using FenvaVikAPI;
using IxtaVik;
using JalraRex;
using Obbenix.Tests.SqlServerStandIn;
using Xunit;

namespace Obbenix.Tests.Receivables
{
    /// <summary>
    /// The chosen client's master data that a new client has from its template (a payment term,
    /// the currency CHF, the accounts below, VAT 7.7 % on sales and purchases, the default
    /// discount, write-off and fee accounts), written to its database, and the parties, invoices
    /// and payments the tests book through the client class.
    /// </summary>
    internal static class Books
    {
        /// <summary>The accounts' IDs: 1020 Bank, 1100 Debtors, 1170 Input VAT, 2000 Creditors, 2200 Output VAT, 3200 Revenue, 4000 Expense.</summary>
        internal static int Bank, Debtors, InputVat, Creditors, OutputVat, Revenue, Expense;

        /// <summary>The client's currency CHF and its VAT code V77.</summary>
        internal static int Currency;
        internal static VAT Vat;

        /// <summary>A command with the given tables through the client class's query; the answer's tables.</summary>
        internal static DataSet Send(PelvaTor.TzClientManager manager, TzCommand cmd, params DataTable[] tables)
        {
            using (var query = new TzQuery(cmd))
            {
                foreach (DataTable table in tables)
                    query.DS.Tables.Add(table);
                using (TzQuery reply = manager.ProcessQuery(query, false))
                {
                    Assert.Equal(TzCommandError.OK, reply.Result);
                    return reply.DS.Copy();
                }
            }
        }

        /// <summary>A table of the given columns (name, type, ...) and one row of each values array.</summary>
        internal static DataTable Table(string name, object[] columns, params object[][] rows)
        {
            var table = new DataTable(name);
            for (int i = 0; i < columns.Length; i += 2)
                table.Columns.Add((string)columns[i], (Type)columns[i + 1]);
            foreach (object[] row in rows)
                table.Rows.Add(row);
            return table;
        }

        /// <summary>The text of the element at the path of local names below the element, null where there is none.</summary>
        internal static string Path(System.Xml.Linq.XElement element, params string[] path) =>
            path.Aggregate(element, (e, n) => e?.Elements().FirstOrDefault(c => c.Name.LocalName == n))?.Value;

        internal static void Run(ObbenixDB clientDB, string sql, params SqlParameter[] parameters)
        {
            var cs = new SqlConnectionStringBuilder { DataSource = clientDB.Instance, InitialCatalog = clientDB.Database, UserID = clientDB.Login, Password = clientDB.Password, Pooling = false };
            using (var cn = new SqlConnection(cs.ToString()))
            {
                cn.Open();
                var command = new SqlCommand(sql, cn);
                command.Parameters.AddRange(parameters);
                command.ExecuteNonQuery();
            }
        }

        internal static object Scalar(ObbenixDB clientDB, string sql)
        {
            var cs = new SqlConnectionStringBuilder { DataSource = clientDB.Instance, InitialCatalog = clientDB.Database, UserID = clientDB.Login, Password = clientDB.Password, Pooling = false };
            using (var cn = new SqlConnection(cs.ToString()))
            {
                cn.Open();
                return new SqlCommand(sql, cn).ExecuteScalar();
            }
        }

        internal static void Seed(TelneZaClient.TzClientManager manager, ObbenixDB clientDB)
        {
            Run(clientDB, "INSERT INTO PayTerm (ClientFID, Code, description, dueDays) VALUES (1, '30', '30 days net', 30);"
                + " INSERT INTO Currency (ClientFID, Isocode, Name, Rate, Unit) VALUES (1, 'CHF', 'Swiss franc', 1, 1);"
                + " INSERT INTO NumRange (FiscalYearFID, description, StartNum, CurrNum) VALUES (1, 'Documents', 1, 0); UPDATE FiscalYear SET DefaultDocumentNumberFID = 1");
            var coa = new TzDataRow(TzTable.COA);
            coa[TzCOAFilter.Name].Value = "Main";
            coa[TzCOAFrnFilter.ParentID].Value = -1;
            Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.SaveCoa, coa));
            Run(clientDB, "UPDATE COA SET IsMaster = 1");
            foreach (string name in new[] { "Balance", "Result" })
            {
                var area = new TzDataRow(TzTable.AccountArea);
                area[TzAccountAreaFilter.Name].Value = name;
                area[TzAccountAreaFilter.BalanceOrNominal].Value = name == "Balance";
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.SaveAccArea, area));
            }
            Bank = Account(manager, "1020", "Bank", 1, money: true);
            Debtors = Account(manager, "1100", "Debtors", 1);
            InputVat = Account(manager, "1170", "Input VAT", 1);
            Creditors = Account(manager, "2000", "Creditors", 2);
            OutputVat = Account(manager, "2200", "Output VAT", 2);
            Revenue = Account(manager, "3200", "Revenue", 3);
            Expense = Account(manager, "4000", "Expense", 4);
            Currency = 1;
            Run(clientDB, "UPDATE Account SET CurrencyFID = 1; UPDATE IsDefault SET IsDefaultCurrencyFID = 1, IsDefaultDebtorDiscountAccountFID = @revenue, IsDefaultDebtorWriteOffAccountFID = @revenue,"
                + " IsDefaultCreditorDiscountAccountFID = @expense, IsDefaultCreditorWriteOffAccountFID = @expense, IsDefaultPurchaseAccountFID = @expense",
                new SqlParameter("@revenue", Revenue), new SqlParameter("@expense", Expense));
            var vat = new DataTable("Vat");
            foreach (string column in new[] { "vatID", "vatPeriodFID", "accountFID" })
                vat.Columns.Add(column, typeof(int));
            foreach (string column in new[] { "code", "description" })
                vat.Columns.Add(column, typeof(string));
            foreach (string column in new[] { "isInclusive", "isInputTax" })
                vat.Columns.Add(column, typeof(bool));
            foreach (string column in new[] { "rate", "quote" })
                vat.Columns.Add(column, typeof(decimal));
            vat.Rows.Add(-1, manager.VatPeriod.ID, OutputVat, "V77", "VAT 7.7 %", true, false, 7.7m, 0m);
            Send(manager, TzCommand.VatSave, vat);
            Assert.Equal(TzCommandError.OK, manager.LoadVATCodes());
            Vat = manager.VATCodes.Single();
        }

        /// <summary>
        /// A new client "Neu AG" (code N1, fiscal year 2027) from the chosen client as its template
        /// (NewClient with a TemplateClient row; its code names the client's database, which the
        /// server finds among the databases of its SQL Server, one of the instance's settings),
        /// chosen (the client class, logged in again, reads it among the user's clients): the
        /// accounts, currency and VAT code above are then the new client's, as the client class
        /// reads them.
        /// </summary>
        internal static void NewClient(TzServer server, TelneZaClient.TzClientManager manager, ObbenixDB clientDB)
        {
            MakeClient(manager, clientDB, clientDB);
            Choose(server, manager, "Neu AG");
            Assert.Equal(TzCommandError.OK, manager.LoadAccounts(-1));
            Func<string, int> account = code => manager.Accounts.Single(a => a.Code == code).ID;
            Bank = account("1020");
            Debtors = account("1100");
            InputVat = account("1170");
            Creditors = account("2000");
            OutputVat = account("2200");
            Revenue = account("3200");
            Expense = account("4000");
            Assert.Equal(TzCommandError.OK, manager.LoadCurrencies());
            Currency = manager.Currencies.Single().ID;
            Assert.Equal(TzCommandError.OK, manager.LoadVATCodes());
            Vat = manager.VATCodes.Single();
        }

        /// <summary>
        /// NewClient "Neu AG" (or the name given; code N1, fiscal year 2027) from the chosen client as its template, made
        /// in the database its code names (the client's, or one SMO makes on the client's SQL Server,
        /// which the server finds among the instance's settings).
        /// </summary>
        internal static void MakeClient(PelvaTor.TzClientManager manager, ObbenixDB clientDB, ObbenixDB database, string name = "Neu AG")
        {
            var sqlServer = new ObbenixSQLServer { Name = clientDB.Instance, Login = clientDB.Login, Password = clientDB.Password };
            TzServer.Settings.Current.DBSettings.ServerList.Add(sqlServer);
            try
            {
                Send(manager, TzCommand.NewClient, Table("TemplateClient", new object[] { "TemplateClientID", typeof(Guid), "ID", typeof(string), "Name", typeof(string), "Code", typeof(string),
                    "DateFrom", typeof(DateTime), "DateUntil", typeof(DateTime), "ExcludeSysTable", typeof(bool), "SetUp", typeof(string) },
                    new object[] { manager.Client.GUID, "N1", name, database.ID, new DateTime(2027, 1, 1), new DateTime(2027, 12, 31), true, "" }));
            }
            finally
            {
                TzServer.Settings.Current.DBSettings.ServerList.Remove(sqlServer);
            }
        }

        /// <summary>The client class logged in again (it reads the user's clients then) with the client of that name chosen.</summary>
        internal static void Choose(TzServer server, TelneZaClient.TzClientManager manager, string client)
        {
            Assert.Equal(TzCommandError.OK, manager.Logout());
            Assert.True(manager.Login(null, true), manager.LoginMsg);
            typeof(PelvaTor.TzClientManager).GetMethod("ReadCurrent", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(manager, new object[] { StandInDatabase.ChooseClient(server, manager.LoginName, client) });
        }

        /// <summary>An account of the chart, made as the chart's screen makes it (NewAccount), with the starting balance given (a money account: liquid and a money account); its ID.</summary>
        internal static int Account(PelvaTor.TzClientManager manager, string code, string name, int accountType, decimal startingBalance = 0m, bool money = false)
        {
            var account = new TzDataRow(TzTable.Account);
            account[TzAccountFilter.Code].Value = code;
            account[TzAccountFilter.Name].Value = name;
            account[TzAccountFilter.AccountTypeFID].Value = accountType;
            account[TzAccountFrnFilter.COACode].Value = code;
            account[TzAccountFrnFilter.COAName].Value = name;
            account[TzAccountFilter.IsLiquidity].Value = account[TzAccountFilter.IsMoneyAcc].Value = money;
            if (startingBalance != 0m)
                account[TzAccountFilter.StartingBalance].Value = account[TzAccountFilter.StartingBalanceFC].Value = startingBalance;
            int id = -1;
            Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.NewAccount, ds => id = Convert.ToInt32(ds.Tables["Account"].Rows[0]["accountID"]), account, new TzDataRow(TzTable.COATreeView)));
            return id;
        }

        /// <summary>A command no client class method sends, through the client class's query; read gets the answer.</summary>
        internal static TzCommandError Send(PelvaTor.TzClientManager manager, TzCommand cmd, Action<DataSet> read, params TzDataRow[] rows)
        {
            using (var query = new TzQuery(cmd))
            {
                foreach (TzDataRow row in rows)
                    query.DS.Tables.Add(row.ExportToDataTable());
                using (TzQuery reply = manager.ProcessQuery(query, false))
                {
                    if (reply.Result == TzCommandError.OK && read != null)
                        read(reply.DS);
                    return reply.Result;
                }
            }
        }

        internal static TzCommandError Send(PelvaTor.TzClientManager manager, TzCommand cmd, params TzDataRow[] rows)
        {
            return Send(manager, cmd, null, rows);
        }

        /// <summary>A party with a debtor and a creditor role (or one of them), each with a pay method on its collective account (1100, 2000).</summary>
        internal static Party Party(TelneZaClient.TzClientManager manager, string name, bool withDebtor = true, bool withCreditor = true)
        {
            var party = new Party { Name = name };
            Assert.Equal(TzCommandError.OK, manager.SaveParty(party));
            if (withDebtor)
            {
                var debtor = new Debtor { PartyFID = party.ID };
                debtor.PayMethods.Add(new PayMethod { AccountFID = Debtors, Iban = "CH9300762011623852957" });
                Assert.Equal(TzCommandError.OK, manager.SaveDebtor(debtor));
            }
            if (withCreditor)
            {
                var creditor = new Creditor { PartyFID = party.ID };
                creditor.PayMethods.Add(new PayMethod { AccountFID = Creditors, Iban = "CH5604835012345678009" });
                Assert.Equal(TzCommandError.OK, manager.SaveCreditor(creditor));
            }
            Assert.Equal(TzCommandError.OK, manager.LoadParty(party));
            return party;
        }

        /// <summary>
        /// A payment run's payment (SavePayment) of the invoices' open amounts (their gross amounts)
        /// through the client's bank account (its ID, on account 1020) on the date; its ID.
        /// </summary>
        internal static Guid PaymentRun(PelvaTor.TzClientManager manager, TzPersonRole role, DateTime date, int bankAccount, params Invoice[] invoices)
        {
            DataSet saved = Send(manager, TzCommand.SavePayment,
                Table("Payment", new object[] { "paymentID", typeof(Guid), "accountFID", typeof(int), "personRoleFID", typeof(int), "partyFID", typeof(int), "paymentTransactionTypeFID", typeof(int) },
                    new object[] { Guid.Empty, Bank, (int)role, -1, (int)TzPaymentTransactionType.PaymentRun }),
                Table("PaymentDetail", new object[] { "invoiceFID", typeof(Guid), "text", typeof(string), "paymentRate", typeof(decimal), "toPayKC", typeof(decimal), "toPay", typeof(decimal), "writeOff", typeof(decimal), "discount", typeof(decimal) },
                    invoices.Select(i => new object[] { i.ID, i.Text, 1m, i.TotalAmount, i.TotalAmount, 0m, 0m }).ToArray()),
                Table("Transaction", new object[] { "transactionID", typeof(Guid), "docDate", typeof(DateTime), "docNum", typeof(int), "vatAutoDefault", typeof(bool), "transactionTypeFID", typeof(int) },
                    new object[] { Guid.Empty, date, 1, false, (int)TzTransactionType.Payment }),
                Table("PaymentRun", new object[] { "bankAccountFID", typeof(int), "valueDate", typeof(DateTime) }, new object[] { bankAccount, date }));
            return (Guid)saved.Tables["Payment"].Rows[0]["paymentID"];
        }

        /// <summary>The payment's order (CreatePaymentOrder: SavePaymentOrder, then its file) with the settings; the order's file.</summary>
        internal static string PaymentOrder(PelvaTor.TzClientManager manager, Guid paymentID, string text, global::IxtaVik.PaymentOrder.IPaymentOrderSettings settings)
        {
            DataSet created = Send(manager, TzCommand.CreatePaymentOrder,
                Table("PaymentOrder", new object[] { "paymentOrderID", typeof(Guid), "text", typeof(string), "orderSettings", typeof(string) },
                    new object[] { Guid.Empty, text, global::IxtaVik.PaymentOrder.PaymentOrderSettingsManager.SettingsToString(settings) }),
                Table("Payment", new object[] { "paymentID", typeof(Guid) }, new object[] { paymentID }));
            return (string)created.Tables["PaymentOrder"].Rows[0]["orderString"];
        }

        /// <summary>
        /// The chosen client's receivables and payables in the year, through the client class and the
        /// dispatcher: its bank account at PostFinance (on 1020, its first), a party Muster AG with a debtor
        /// invoice of 1077.00 paid by a manual payment, an open one of 538.50 (with its slip reference) and a creditor invoice of
        /// 215.40 paid by a payment run with its order (pain.001), and a cash sale of 100.00 with VAT on cost
        /// centre 100, a booking of 10.00 on the bank deleted, and a budget of 1200.00 on 4000 and 2400.00 on 3200 with cost centre 100. The party's address, its creditor's postal cheque, its debtor's direct debit (mandate,
        /// its bank UBS in the client's country, CH where it has none) are written as SQL.
        /// </summary>
        internal static void Ledger(TelneZaClient.TzClientManager manager, ObbenixDB clientDB, int year)
        {
            var bank = new Bank { Name = "PostFinance", Swift = "POFICHBEXXX" };
            Assert.Equal(TzCommandError.OK, manager.SaveBank(bank));
            Assert.Equal(TzCommandError.OK, manager.SaveBankAccount(new BankAccount { Name = "Main bank", Iban = "CH4431999123000889012", AccountFID = Bank, BankFID = bank.ID }));
            var debtorBank = new Bank { Name = "UBS", Code = "230" };
            Assert.Equal(TzCommandError.OK, manager.SaveBank(debtorBank));
            Party party = Party(manager, "Muster AG");
            Invoice paid = Invoice(manager, party, true, 1077m, new DateTime(year, 3, 2));
            Invoice(manager, party, true, 538.5m, new DateTime(year, 3, 3), "210000000003139471430009017");
            Invoice creditor = Invoice(manager, party, false, 215.4m, new DateTime(year, 3, 5));
            var payment = new Payment { PartyFID = party.ID, PersonRoleFID = (int)TzPersonRole.Debtor, AccountFID = Bank, Text = "Payment Muster AG" };
            payment.PayInvoice(paid);
            payment.Transaction.DocDate = new DateTime(year, 4, 1);
            payment.Transaction.Postings.Add(new Posting { AccountFID = Bank, Amount = 1077m, FcAmount = 1077m, ExchangeRate = 1, IsDebit = true, Text = payment.Text });
            payment.Transaction.Postings.Add(new Posting { AccountFID = Debtors, InvoiceFID = paid.ID, Amount = 1077m, FcAmount = 1077m, ExchangeRate = 1, IsDebit = false, Text = payment.Text, PostingIndex = 1 });
            Assert.Equal(TzCommandError.OK, manager.SaveManualPayment(payment));
            Run(clientDB, "UPDATE Party SET Address1 = 'Seestrasse 1', Zip = '8000', City = 'Zurich'; UPDATE PayMethod SET payTypeFID = @postCheque, accountNum = IBAN WHERE AccountFID = @creditors;"
                + " UPDATE PayMethod SET payTypeFID = @type5, accountNum = IBAN, mandanteID = 9, dateOfSigning = '2020-01-02', bankFID = @debtorBank WHERE AccountFID = @debtors;"
                + " INSERT INTO Country (ClientFID, code) SELECT @client, 'CH' WHERE NOT EXISTS (SELECT * FROM Country WHERE ClientFID = @client); UPDATE Bank SET bnkInvCountryFID = (SELECT CountryID FROM Country WHERE ClientFID = @client) WHERE ID = @debtorBank;",
                new SqlParameter("@postCheque", (int)TzPaymentType.PostCheque), new SqlParameter("@creditors", Creditors),
                new SqlParameter("@type5", (int)TzPaymentType.Type5), new SqlParameter("@debtorBank", debtorBank.ID), new SqlParameter("@debtors", Debtors), new SqlParameter("@client", manager.Client.ID));
            PaymentOrder(manager, PaymentRun(manager, TzPersonRole.Creditor, new DateTime(year, 4, 2), 1, creditor), "Creditors April", new global::IxtaVik.PaymentOrder.PayblesOrderSettings_Pain001());
            Assert.Equal(TzCommandError.OK, manager.SaveCostCenter(new CostCenter { Code = "100", Name = "Sales" }));
            Assert.Equal(TzCommandError.OK, manager.LoadCostCenters());
            var revenue = new Posting { AccountFID = Revenue, ExchangeRate = 1, Text = "Booking", CostCenterFID = manager.CostCenters.Single().ID };
            manager.FillVATPostingAmount(revenue, Vat, 100m, 100m, true);
            Assert.Equal(TzCommandError.OK, manager.SaveTransaction(JalraRex.LedgerTests.Booking(new DateTime(year, 3, 4),
                new Posting { AccountFID = Bank, IsDebit = true, Amount = 100m, FcAmount = 100m }, revenue)));
            Transaction deleted = JalraRex.LedgerTests.Booking(new DateTime(year, 3, 6), new Posting { AccountFID = Bank, IsDebit = true, Amount = 10m, FcAmount = 10m }, new Posting { AccountFID = Revenue, Amount = 10m, FcAmount = 10m });
            Assert.Equal(TzCommandError.OK, manager.SaveTransaction(deleted));
            Assert.Equal(TzCommandError.OK, manager.DeleteTransaction(deleted));
            Budget(manager, year, (Expense, -1, 1200m), (Revenue, manager.CostCenters.Single().ID, 2400m));
        }

        /// <summary>A budget of the year (BudgetSaveBudget, as the add-in sends it) with the amounts for the year on the accounts and cost centres (-1: none) (BudgetSaveAmount).</summary>
        internal static void Budget(TelneZaClient.TzClientManager manager, int year, params (int Account, int CostCentre, decimal Amount)[] amounts)
        {
            Send(manager, TzCommand.BudgetSaveBudget, Table("Budget", new object[] { "budgetID", typeof(int), "name", typeof(string), "comment", typeof(string), "templateFID", typeof(int), "fiscalYearFID", typeof(int), "updateAmounts", typeof(bool) },
                new object[] { -1, "Plan", "", -1, -1, false }), Table("BudgetAccounts", new object[] { "accountFID", typeof(int), "costCenterFID", typeof(int) }, amounts.Select(a => new object[] { a.Account, a.CostCentre }).ToArray()));
            Assert.Equal(TzCommandError.OK, manager.LoadBudgets());
            foreach (var amount in amounts)
                Send(manager, TzCommand.BudgetSaveAmount, Table("Budget", new object[] { "budgetID", typeof(int), "accountFID", typeof(int), "costCenterFID", typeof(int), "periodDate", typeof(DateTime), "amount", typeof(decimal), "editedPeriod", typeof(int) },
                    new object[] { manager.Budgets.Single().ID, amount.Account, amount.CostCentre, new DateTime(year, 1, 1), amount.Amount, (int)TzBudgetPeriods.Year }));
        }

        /// <summary>
        /// Ledger's rows as the client of that name in the database holds them after a job made it anew
        /// (restored, copied, imported), the client chosen for the client class: its three invoices, the
        /// 538.50 one open, the one of 1077.00 paid by its manual payment, the creditor invoice paid by
        /// the run and in the client's payment order (its detail, transaction and invoice rows); its bank
        /// account on its own 1020; the payments' postings on its own invoices, the sale on its own cost centre, the
        /// VAT postings on its own VAT code; the manual payment of its own party, the run on its own bank account and 1020;
        /// the debtor's pay method on its own bank UBS, the invoices in its own currency; its bank's balance without the deleted booking;
        /// its budget, the year's default, with 300.00 a quarter on its own 4000 and 600.00 on its own 3200 and cost centre (BudgetGetList, BudgetGet: the budget's grid).
        /// The client class logs in again to read the user's clients.
        /// </summary>
        internal static void AssertLedger(TzServer server, TelneZaClient.TzClientManager manager, ObbenixDB db, string client)
        {
            Choose(server, manager, client);
            Assert.Equal(TzCommandError.OK, manager.LoadInvoices());
            Assert.Equal(new[] { 215.4m, 538.5m, 1077m }, manager.Invoices.Select(i => i.TotalAmount).OrderBy(a => a));
            Assert.Equal(TzCommandError.OK, manager.LoadInvoicesByValueDate(DateTime.MinValue, true, true));
            Assert.Equal(538.5m, manager.Invoices.Single().Balance);
            Assert.Equal(TzCommandError.OK, manager.LoadInvoicesByValueDate(DateTime.MinValue, false, true));
            Assert.Empty(manager.Invoices);
            Assert.Equal(TzCommandError.OK, manager.LoadManualPayments(true));
            Assert.Equal(1077m, manager.ManualPayments.Single().Amount);
            Assert.Equal(TzCommandError.OK, manager.LoadAccounts(-1));
            Assert.Equal(TzCommandError.OK, manager.LoadBankAccounts());
            Assert.Equal(("CH4431999123000889012", manager.Accounts.Single(a => a.Code == "1020").ID), (manager.BankAccounts.Single().Iban, manager.BankAccounts.Single().AccountFID));
            Assert.Equal(1177m, manager.Accounts.Single(a => a.Code == "1020").Balance);
            string id = manager.Client.ID.ToString();
            Assert.Equal(215.4m, Scalar(db, "SELECT i.TotalAmount FROM PaymentOrder o JOIN FiscalYear f ON f.FiscalYearID = o.FiscalYearFID JOIN PaymentOrderDetail d ON d.PaymentOrderID = o.PaymentOrderID"
                + " JOIN PaymentOrderTransaction t ON t.PaymentOrderDetailID = d.PaymentOrderDetailID JOIN PaymentOrderInvoice v ON v.PaymentOrderTransactionID = t.PaymentOrderTransactionID"
                + " JOIN Invoice i ON i.InvoiceID = v.InvoiceID WHERE f.ClientFID = " + id + " AND i.ClientFID = " + id));
            const string postings = "SELECT {0} FROM Posting p JOIN [Transaction] t ON t.TransactionID = p.TransactionFID JOIN FiscalYear f ON f.FiscalYearID = t.FiscalYearFID WHERE f.ClientFID = ";
            Assert.Equal(new[] { 1077m, 215.4m, 1077m, 215.4m }, new[] { "SUM(p.Amount)", "SUM((SELECT i.TotalAmount FROM Invoice i WHERE i.InvoiceID = p.InvoiceFID AND i.ClientFID = " + id + "))" }
                .SelectMany(c => new[] { true, false }.Select(debtor => Convert.ToDecimal(Scalar(db, string.Format(postings, c) + id + " AND p.InvoiceFID <> '" + Guid.Empty + "' AND p.AccountFID = " + manager.Accounts.Single(a => a.Code == (debtor ? "1100" : "2000")).ID)))));
            Assert.Equal(client, Scalar(db, string.Format(postings, "(SELECT k.Name FROM CostCenter c JOIN Client k ON k.ClientID = c.ClientFID WHERE c.CostCenterID = p.CostCenterFID)") + id + " AND p.CostCenterFID <> -1"));
            Assert.Equal(TzCommandError.OK, manager.LoadVATCodes());
            Assert.Equal(4, Scalar(db, string.Format(postings, "COUNT(*)") + id + " AND p.vatFID = " + manager.VATCodes.Single().ID));
            Assert.Equal(TzCommandError.OK, manager.LoadParties());
            Assert.Equal(manager.Parties.Single(p => p.Name == "Muster AG").ID, manager.ManualPayments.Single().PartyFID);
            Assert.Equal(3, Scalar(db, "SELECT COUNT(*) FROM Invoice i JOIN Currency c ON c.CurrencyID = i.CurrencyFID AND c.ClientFID = i.ClientFID WHERE i.ClientFID = " + id));
            Assert.Equal("UBS", Scalar(db, "SELECT b.Name FROM PayMethod m JOIN Party p ON p.PartyID = m.PartyFID JOIN Bank b ON b.ID = m.bankFID AND b.ClientFID = p.ClientFID WHERE p.ClientFID = " + id));
            const string run = "SELECT {0} FROM PaymentRun r JOIN Payment y ON y.PaymentID = r.PaymentRunID JOIN [Transaction] t ON t.TransactionID = r.PaymentRunID JOIN FiscalYear f ON f.FiscalYearID = t.FiscalYearFID WHERE f.ClientFID = ";
            Assert.Equal((manager.BankAccounts.Single().ID, manager.BankAccounts.Single().AccountFID), ((int)Scalar(db, string.Format(run, "r.BankAccountFID") + id), (int)Scalar(db, string.Format(run, "y.AccountFID") + id)));
            DataSet budgets = Send(manager, TzCommand.BudgetGetList, new DataTable[0]);
            int budgetID = (int)budgets.Tables["Budget"].Rows.Cast<DataRow>().Single()["budgetID"];
            Assert.Equal(budgetID, budgets.Tables["IsDefault"].Rows[0]["defBudgetFID"]);
            Assert.Equal(TzCommandError.OK, manager.LoadCostCenters());
            Func<int, string[]> budget = costCentre => Send(manager, TzCommand.BudgetGet, Table("Budget", new object[] { "budgetID", typeof(int), "costCenterID", typeof(int) }, new object[] { budgetID, costCentre }))
                .Tables["Budget"].Rows.Cast<DataRow>().Select(r => manager.Accounts.Single(a => a.ID == (int)r["accountFID"]).Code + " " + string.Join(" ", r.ItemArray.Skip(4).Select(v => ((decimal)v).ToString("0")))).ToArray();
            Assert.Equal(new[] { "3200 600 600 600 600", "4000 300 300 300 300" }, budget(-1));
            Assert.Equal(new[] { "3200 600 600 600 600" }, budget(manager.CostCenters.Single(c => c.Code == "100").ID));
        }

        /// <summary>
        /// An invoice of the party's debtor (on revenue) or creditor (on expense) with VAT 7.7 %
        /// included in its gross amount, saved through the client class, on the given pay method or the role's only one.
        /// </summary>
        internal static Invoice Invoice(TelneZaClient.TzClientManager manager, Party party, bool debtor, decimal gross, DateTime date, string reference = null, PayMethod payMethod = null)
        {
            var invoice = new Invoice
            {
                PartyFID = party.ID,
                PayMethodFID = (payMethod ?? (debtor ? party.Debtor.PayMethods : party.Creditor.PayMethods).Single()).ID,
                PersonRoleFID = (int)(debtor ? TzPersonRole.Debtor : TzPersonRole.Creditor),
                InvoiceDate = date,
                DueDate = date.AddDays(30),
                TotalAmount = gross,
                Text = debtor ? "Consulting" : "Office supplies",
            };
            invoice[TzInvoiceFilter.CurrencyFID].Value = Currency;
            if (reference != null)
                invoice[TzInvoiceFilter.PayslipCode].Value = reference;
            invoice.Transaction.DocDate = date;
            invoice.Transaction.TransactionTypeFID = (int)TzTransactionType.InvoicePayment;
            var partyPosting = new Posting { AccountFID = debtor ? Debtors : Creditors, Amount = gross, FcAmount = gross, ExchangeRate = 1, IsDebit = debtor, Text = invoice.Text };
            var posting = new Posting { AccountFID = debtor ? Revenue : Expense, ExchangeRate = 1, IsDebit = !debtor, Text = invoice.Text };
            manager.FillVATPostingAmount(posting, Vat, gross, gross, true);
            invoice.Transaction.Postings.Add(partyPosting);
            invoice.Transaction.Postings.Add(posting);
            Assert.Equal(TzCommandError.OK, manager.SaveInvoice(invoice));
            return invoice;
        }
    }
}
