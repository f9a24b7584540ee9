using System;
using System.Data;
using System.Linq;
using FenvaVikAPI;
using IxtaVik;
using Obbenix.Tests.SqlServerStandIn;
using Xunit;

namespace Obbenix.Tests.Receivables
{
    /// <summary>Parties with their debtor and creditor roles, through the REST sessions' client class behind a chosen client.</summary>
    public class PartyTests
    {
        /// <summary>
        /// A party saved with its contact person, then its debtor and its creditor each with a
        /// person and a bank account (pay method with IBAN), read back with both roles; a party
        /// without a name is refused. The pay methods for an invoice (GetExtParties withPayMethods) are each
        /// role's own, the debtor's without the one of a creditor's pay type.
        /// </summary>
        [Fact]
        public void DebtorAndCreditorWithPersonAndBankAccount()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                Books.Seed(manager, clientDB);
                var party = new Party { Name = "Muster AG", City = "Bern" };
                party.Person.LastName = "Muster";
                Assert.Equal(TzCommandError.OK, manager.SaveParty(party));
                var debtor = new Debtor { PartyFID = party.ID };
                debtor.Person.LastName = "Keller";
                debtor.PayMethods.Add(new PayMethod { Iban = "CH9300762011623852957" });
                Assert.Equal(TzCommandError.OK, manager.SaveDebtor(debtor));
                var creditor = new Creditor { PartyFID = party.ID };
                creditor.Person.LastName = "Huber";
                creditor.PayMethods.Add(new PayMethod { Iban = "CH5604835012345678009" });
                Assert.Equal(TzCommandError.OK, manager.SaveCreditor(creditor));

                var read = new Party { ID = party.ID };
                Assert.Equal(TzCommandError.OK, manager.LoadParty(read));
                Assert.Equal("Muster AG", read.Name);
                Assert.Equal("Muster", read.Person.LastName);
                Assert.True(read.IsHaveDebtor && read.IsHaveCreditor);
                Assert.Equal("Keller", read.Debtor.Person.LastName);
                Assert.Equal("Huber", read.Creditor.Person.LastName);
                Assert.Equal("CH9300762011623852957", read.Debtor.PayMethods.Single().Iban);
                Assert.Equal("CH5604835012345678009", read.Creditor.PayMethods.Single().Iban);
                Assert.Equal(TzCommandError.OK, manager.LoadParties());
                Assert.Equal("Muster AG", manager.Parties.Single().Name);

                Assert.Equal(TzCommandError.CheckInput_ColumnStringSymbols, manager.SaveParty(new Party { Name = " " }));

                // Pay types have no save command: a creditor's pay type of the database.
                int toCredit = Convert.ToInt32(Books.Scalar(clientDB, "INSERT INTO PayType (PersonRoleFID) VALUES (3); SELECT MAX(PayTypeID) FROM PayType"));
                debtor.PayMethods.Add(new PayMethod { Iban = "CH4431999123000889012", PayTypeFID = toCredit });
                Assert.Equal(TzCommandError.OK, manager.SaveDebtor(debtor));
                Func<TzPersonRole, string> payMethods = role => string.Join(" ", Books.Send(manager, TzCommand.GetExtParties, Books.Table("Settings", new object[] { "personRoleFID", typeof(int), "withPayMethods", typeof(bool) },
                    new object[] { (int)role, true })).Tables["PayMethod"].Rows.Cast<DataRow>().Select(r => r["IBAN"]));
                Assert.Equal("CH9300762011623852957", payMethods(TzPersonRole.Debtor));
                Assert.Equal("CH5604835012345678009", payMethods(TzPersonRole.Creditor));
            });
        }

        /// <summary>
        /// On the client of Books.Ledger: Muster AG's product ART-1 booked on 4000 is saved (PartyProductSave), listed
        /// (PartyProductGetList) and deleted (PartyProductDelete); the parties' list (GetParties, its default view) gives
        /// Muster AG as debtor and creditor, the parties for a creditor invoice (GetExtParties) and the party's information
        /// (SelectPartyInfo) its address; its debtor's pay method sent unchanged without a default (SavePayMethods) becomes the default;
        /// with the pay terms 30 (its debtor's) and 10S (its creditor's), SaveDebtor and SaveCreditor answer the
        /// party with the role's account (its pay method's, 1100, 2000), pay method and pay term, GetExtParties of each role the same (not the
        /// client's default debtor, with VAT), SelectPartyInfo each role's account code and pay term description; its figures of the year (GetPartyDetail) as debtor give its 2 invoices, 1615.50 and the open
        /// 538.50, as creditor 1 invoice, 215.40 and 0 (paid); its invoices (GetPartyInvoices, open or not) their numbers, amounts,
        /// VAT and balances, and of the paid invoice (its invoiceID) the invoice's postings and its payment's, each with its
        /// account, invoice number, amount on its side and VAT; its pay slips (GetPartyPayslips) its creditor's pay method alone.
        /// Parties for an invoice without settings are refused (ParamIn).
        /// </summary>
        [Fact]
        public void PartyProductsListsAndInformation()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                Books.Seed(manager, clientDB);
                Books.Ledger(manager, clientDB, 2026);
                Assert.Equal(TzCommandError.OK, manager.LoadParties());
                int party = manager.Parties.Single().ID;
                var product = new TzDataRow(TzTable.PartyProduct);
                product[TzPartyProductFilter.PartyFID].Value = party;
                product[TzPartyProductFilter.Pos].Value = 1;
                product[TzPartyProductFilter.ProductCode].Value = "ART-1";
                product[TzPartyProductFilter.AccountFID].Value = Books.Expense;
                Books.Send(manager, TzCommand.PartyProductSave, product.ExportToDataTable());
                Func<DataTable> byParty = () => Books.Table("Party", new object[] { "PartyID", typeof(int) }, new object[] { party });
                DataRow listed = Books.Send(manager, TzCommand.PartyProductGetList, byParty()).Tables["PartyProduct"].Rows.Cast<DataRow>().Single();
                Assert.Equal(("ART-1", Books.Expense), ((string)listed["ProductCode"], (int)listed["AccountFID"]));
                Books.Send(manager, TzCommand.PartyProductDelete, Books.Table("PartyProduct", new object[] { "PartyProductID", typeof(int) }, new object[] { listed["PartyProductID"] }));
                Assert.Empty(Books.Send(manager, TzCommand.PartyProductGetList, byParty()).Tables["PartyProduct"].Rows);

                DataRow parties = Books.Send(manager, TzCommand.GetParties, new DataTable[0]).Tables["Party"].Rows.Cast<DataRow>().Single();
                Assert.Equal(("Muster AG", true, true), ((string)parties["Name"], (bool)parties["isHaveDebtor"], (bool)parties["isHaveCreditor"]));
                var term = new TzDataRow(TzTable.PayTerm);
                term[TzPayTermFilter.Code].Value = "10S";
                term[TzPayTermFilter.description].Value = "10 days 2 %";
                int tenDays = (int)Books.Send(manager, TzCommand.PayTermSave, term.ExportToDataTable()).Tables["PayTerm"].Rows[0]["payTermID"];
                var muster = new Party { ID = party };
                Assert.Equal(TzCommandError.OK, manager.LoadParty(muster));
                muster.Debtor.PayTermFID = Convert.ToInt32(Books.Scalar(clientDB, "SELECT payTermID FROM PayTerm WHERE Code = '30'"));
                muster.Creditor.PayTermFID = tenDays;
                Func<DataRow, string> role = row => row["contraAccFID"] + " " + row["payMethodFID"] + " " + row["payTermFID"];
                string debtor = Books.Debtors + " " + muster.Debtor.PayMethods.Single().ID + " " + muster.Debtor.PayTermFID, creditor = Books.Creditors + " " + muster.Creditor.PayMethods.Single().ID + " " + tenDays;
                Books.Send(manager, TzCommand.SavePayMethods, Books.Table("Party", new object[] { "partyID", typeof(int), "personRoleFID", typeof(int), "payMethodFID", typeof(int) },
                    new object[] { party, (int)TzPersonRole.Debtor, -1 }), muster.Debtor.PayMethods.Single().ExportToDataTable());
                Assert.Equal(muster.Debtor.PayMethods.Single().ID, Books.Scalar(clientDB, "SELECT PayMethodFID FROM Debtor WHERE PartyFID = " + party));
                Assert.Equal(debtor, role(Books.Send(manager, TzCommand.SaveDebtor, muster.Debtor.ExportToDataTable(), muster.Debtor.Person.ExportToDataTable(), muster.Debtor.PayMethods.Single().ExportToDataTable()).Tables["Party"].Rows[0]));
                Assert.Equal(creditor, role(Books.Send(manager, TzCommand.SaveCreditor, muster.Creditor.ExportToDataTable(), muster.Creditor.Person.ExportToDataTable(), muster.Creditor.PayMethods.Single().ExportToDataTable()).Tables["Party"].Rows[0]));
                Func<TzPersonRole, DataRow> forInvoice = personRole => Books.Send(manager, TzCommand.GetExtParties, Books.Table("Settings", new object[] { "personRoleFID", typeof(int), "withPayMethods", typeof(bool) },
                    new object[] { (int)personRole, false })).Tables["Party"].Rows.Cast<DataRow>().Single();
                DataRow forCreditor = forInvoice(TzPersonRole.Creditor);
                Assert.Equal("Seestrasse 1, 8000 Zurich", forCreditor["address1"] + ", " + forCreditor["Zip"] + " " + forCreditor["City"]);
                Assert.Equal(creditor + " False False", role(forCreditor) + " " + forCreditor["creditorIsDefault"] + " " + forCreditor["noDefaultVAT"]);
                Assert.Equal(debtor + " False", role(forInvoice(TzPersonRole.Debtor)) + " " + forInvoice(TzPersonRole.Debtor)["isDefault"]);
                DataRow info = Books.Send(manager, TzCommand.SelectPartyInfo, byParty()).Tables["Party"].Rows[0];
                Assert.Equal("Seestrasse 1: 1100 30 days net, 2000 10 days 2 %", string.Format("{0}: {1} {2}, {3} {4}", info["address1"], info["debtorAccountCode"], info["debtorPayTermCaption"], info["creditorAccountCode"], info["creditorPayTermCaption"]));
                Func<TzPersonRole, string> figures = role => string.Join(" ", Books.Send(manager, TzCommand.GetPartyDetail, Books.Table("Party", new object[] { "partyID", typeof(int), "personRoleFID", typeof(int) },
                    new object[] { party, (int)role })).Tables["PartyTurnover"].Rows.Cast<DataRow>().SelectMany(r => new[] { r["invoiceCountCY"], r["turnoverCY"], r["currentBalance"] }));
                Assert.Equal("2 1615.5000 538.5000", figures(TzPersonRole.Debtor));
                Assert.Equal("1 215.4000 0", figures(TzPersonRole.Creditor));
                Func<TzPersonRole, string> invoices = role => string.Join(" ", Books.Send(manager, TzCommand.GetPartyInvoices, Books.Table("Party", new object[] { "partyID", typeof(int), "personRoleFID", typeof(int), "isOpen", typeof(bool) },
                    new object[] { party, (int)role, false })).Tables["Invoice"].Rows.Cast<DataRow>().OrderBy(r => r["InvoiceNum"]).Select(r => string.Format("{0}:{1:0.00}/{2:0.00}/{3:0.00}/{4:0.00}", r["InvoiceNum"], r["TotalAmount"], r["TotalAmountFC"], r["VATLC"], r["balance"])));
                Assert.Equal("1:1077.00/1077.00/77.00/0.00 2:538.50/538.50/38.50/538.50", invoices(TzPersonRole.Debtor));
                Assert.Equal("1:215.40/215.40/15.40/0.00", invoices(TzPersonRole.Creditor));
                Assert.Equal(TzCommandError.OK, manager.LoadInvoices());
                DataTable postings = Books.Send(manager, TzCommand.GetPartyInvoices, Books.Table("Party", new object[] { "invoiceID", typeof(Guid) }, new object[] { manager.Invoices.Single(i => i.TotalAmount == 1077m).ID })).Tables["Posting"];
                Assert.Equal(new[] { "1100 1 1077.00/0.00/0.00", "3200 1 0.00/1000.00/77.00", "1100 1 0.00/1077.00/0.00" }, postings.Rows.Cast<DataRow>()
                    .Select(r => string.Format("{0} {1} {2:0.00}/{3:0.00}/{4:0.00}", r["AccountCode"], r["InvoiceNo"], r["DebitLC"], r["CreditLC"], r["VATAmount"])));
                Assert.Single(Books.Send(manager, TzCommand.GetPartyPayslips, byParty()).Tables["PayMethod"].Rows);
                using (var query = new TzQuery(TzCommand.GetExtParties))
                using (TzQuery reply = manager.ProcessQuery(query, false))
                    Assert.Equal(TzCommandError.ParamIn, reply.Result);
            });
        }

        /// <summary>
        /// CopyPartyFreeNumbers with Alpha AG without a free number, Beta AG's free number its own number and Gamma AG's
        /// Alpha AG's number: only Gamma AG is refused (its number exists), Beta AG keeps its number without a conflict.
        /// </summary>
        [Fact]
        public void FreeNumberOfAPartyWithoutOneIsRefused()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                Books.Seed(manager, clientDB);
                int[] ids = new[] { "Alpha AG", "Beta AG", "Gamma AG" }.Select(name => { var party = new Party { Name = name }; Assert.Equal(TzCommandError.OK, manager.SaveParty(party)); return party.ID; }).ToArray();
                Func<int, string> number = id => Convert.ToString(Books.Scalar(clientDB, "SELECT PartyNum FROM Party WHERE PartyID = " + id));
                Books.Run(clientDB, "UPDATE Party SET freePartyNum = @own WHERE PartyID = " + ids[1], new System.Data.SqlClient.SqlParameter("@own", number(ids[1])));
                Books.Run(clientDB, "UPDATE Party SET freePartyNum = @other WHERE PartyID = " + ids[2], new System.Data.SqlClient.SqlParameter("@other", number(ids[0])));
                DataTable refused = Books.Send(manager, TzCommand.CopyPartyFreeNumbers, new DataTable[0]).Tables["Party"];
                Assert.Equal(new[] { ids[2] }, refused == null ? new int[0] : refused.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["partyID"])).ToArray());
            });
        }
    }
}
