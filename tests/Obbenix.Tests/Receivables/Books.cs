using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using FenvaVikAPI;
using IxtaVik;
using Obbenix.Tests.SqlServerStandIn;
using Xunit;

namespace Obbenix.Tests.Receivables
{
    /// <summary>
    /// The chosen client's master data that a new client has from its template (a payment term,
    /// the currency CHF, the accounts below, VAT 7.7 % on sales and purchases), written to its
    /// database, and the parties, invoices and payments the tests book through the client class.
    /// </summary>
    internal static class Books
    {
        /// <summary>The accounts' IDs: 1020 Bank, 1100 Debtors, 1170 Input VAT, 2000 Creditors, 2200 Output VAT, 3200 Revenue, 4000 Expense.</summary>
        internal static int Bank, Debtors, InputVat, Creditors, OutputVat, Revenue, Expense;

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
                + " INSERT INTO Currency (ClientFID, Isocode, Name, Rate) VALUES (1, 'CHF', 'Swiss franc', 1);"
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
            Bank = Account(manager, "1020", "Bank", 1);
            Debtors = Account(manager, "1100", "Debtors", 1);
            InputVat = Account(manager, "1170", "Input VAT", 1);
            Creditors = Account(manager, "2000", "Creditors", 2);
            OutputVat = Account(manager, "2200", "Output VAT", 2);
            Revenue = Account(manager, "3200", "Revenue", 3);
            Expense = Account(manager, "4000", "Expense", 4);
            Run(clientDB, "UPDATE Account SET CurrencyFID = 1; INSERT INTO Vat (ClientFID, Code, Description, AccountFID) VALUES (1, 'V77', 'VAT 7.7 %', @output);"
                + " INSERT INTO VATRate (VatFID, Rate, VATPeriodFID, AccountID) VALUES (1, 7.7, 1, @output)",
                new SqlParameter("@output", OutputVat));
        }

        /// <summary>An account of the chart, made as the chart's screen makes it (NewAccount); its ID.</summary>
        private static int Account(PelvaTor.TzClientManager manager, string code, string name, int accountType)
        {
            var account = new TzDataRow(TzTable.Account);
            account[TzAccountFilter.Code].Value = code;
            account[TzAccountFilter.Name].Value = name;
            account[TzAccountFilter.AccountTypeFID].Value = accountType;
            account[TzAccountFrnFilter.COACode].Value = code;
            account[TzAccountFrnFilter.COAName].Value = name;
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

        /// <summary>A party with a debtor and a creditor role, each with a pay method on its collective account (1100, 2000).</summary>
        internal static Party Party(TelneZaClient.TzClientManager manager, string name)
        {
            var party = new Party { Name = name };
            Assert.Equal(TzCommandError.OK, manager.SaveParty(party));
            var debtor = new Debtor { PartyFID = party.ID };
            debtor.PayMethods.Add(new PayMethod { AccountFID = Debtors, Iban = "CH9300762011623852957" });
            Assert.Equal(TzCommandError.OK, manager.SaveDebtor(debtor));
            var creditor = new Creditor { PartyFID = party.ID };
            creditor.PayMethods.Add(new PayMethod { AccountFID = Creditors, Iban = "CH5604835012345678009" });
            Assert.Equal(TzCommandError.OK, manager.SaveCreditor(creditor));
            Assert.Equal(TzCommandError.OK, manager.LoadParty(party));
            return party;
        }

        /// <summary>
        /// An invoice of the party's debtor (on revenue) or creditor (on expense) with VAT 7.7 %
        /// included in its gross amount, saved through the client class.
        /// </summary>
        internal static Invoice Invoice(TelneZaClient.TzClientManager manager, Party party, bool debtor, decimal gross, DateTime date, string reference = null)
        {
            // The seed's VAT code (the master data list VatGet answers Error yet).
            var vat = new VAT { Code = "V77", Rate = 7.7m, AccountFID = OutputVat };
            vat.ID = 1;
            var invoice = new Invoice
            {
                PartyFID = party.ID,
                PayMethodFID = (debtor ? party.Debtor.PayMethods : party.Creditor.PayMethods).Single().ID,
                PersonRoleFID = (int)(debtor ? TzPersonRole.Debtor : TzPersonRole.Creditor),
                InvoiceDate = date,
                DueDate = date.AddDays(30),
                TotalAmount = gross,
                Text = debtor ? "Consulting" : "Office supplies",
            };
            invoice[TzInvoiceFilter.CurrencyFID].Value = 1;
            if (reference != null)
                invoice[TzInvoiceFilter.PayslipCode].Value = reference;
            invoice.Transaction.DocDate = date;
            invoice.Transaction.TransactionTypeFID = (int)TzTransactionType.InvoicePayment;
            var partyPosting = new Posting { AccountFID = debtor ? Debtors : Creditors, Amount = gross, FcAmount = gross, ExchangeRate = 1, IsDebit = debtor, Text = invoice.Text };
            var posting = new Posting { AccountFID = debtor ? Revenue : Expense, ExchangeRate = 1, IsDebit = !debtor, Text = invoice.Text };
            manager.FillVATPostingAmount(posting, vat, gross, gross, true);
            invoice.Transaction.Postings.Add(partyPosting);
            invoice.Transaction.Postings.Add(posting);
            Assert.Equal(TzCommandError.OK, manager.SaveInvoice(invoice));
            return invoice;
        }
    }
}
