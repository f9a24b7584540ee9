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
    public class TzDataViewTests
    {
        private static DataTable Rows(string name, params object[][] rows)
        {
            var dt = new DataTable(name);
            foreach (string column in rows[0])
                dt.Columns.Add(column, column == "itemFID" ? typeof(int) : column.StartsWith("is") ? typeof(bool) : typeof(string));
            foreach (object[] row in rows.Skip(1))
                dt.Rows.Add(row);
            return dt;
        }

        /// <summary>
        /// The reminder view as the client posts it (a level filter, newest first) fills a
        /// TzDBManager as TzDBDataViewManager.FillDBManager does; the select runs on the stand-in.
        /// </summary>
        [Fact]
        public void ReminderViewSelectsTheFilteredRowsInTheViewsOrder()
        {
            TzDBManagerTests.WithSession(session =>
            {
                new SqlCommand("CREATE TABLE [Reminder] ([reminderID] int, [reminderLevel] nvarchar(10), [isPrinted] nvarchar(10), [reminderDate] nvarchar(10));"
                    + " INSERT INTO [Reminder] VALUES (1, '2', '0', '2026-01-05'), (2, '1', '0', '2026-02-01'), (3, '2', '1', '2026-03-01')", session.SQLConnection).ExecuteNonQuery();

                TzDataView dv = TzAttributProvider.GetDataView(TzDataViewEnum.DATAVIEW_REMINDER);
                Assert.Equal(TzTable.Reminder, dv.Table);
                int level = (int)TzReminderDataView.reminderLevel, date = (int)TzReminderDataView.reminderDate;
                Assert.True(dv.RefreshCriteriaFiled(Rows("CriteriaField", new object[] { "itemFID", "singleValue", "firstValue", "lastValue" }, new object[] { level, "2", "", "" })));
                Assert.True(dv.RefreshOrderFiled(Rows("OrderField", new object[] { "itemFID", "isASC", "isOrdered" }, new object[] { date, false, true })));

                var dbm = new TzDBManager(session, dv.Table);
                dv.SetSelectField(dbm.SelFlt, dbm.FrnFlt, true);
                dv.SetCriteriaField(dbm.Criteria, new DateTime(2026, 1, 1), new DateTime(2026, 12, 31));
                dv.SetOrderField(dbm.Order);
                DataTable dt;
                Assert.Equal(TzCommandError.OK, dbm.dbSelect(out dt));

                Assert.Equal(new[] { "2026-03-01", "2026-01-05" }, dt.Rows.Cast<DataRow>().Select(r => (string)r["reminderDate"]));
                Assert.True(dt.Columns.Contains("partyNum"));
                Assert.False(dt.Columns.Contains("reminderID"));
            });
        }

        /// <summary>A view sent to the client comes back from the tables it was sent as with the same choices.</summary>
        [Fact]
        public void ViewSentToTheClientReadsBackTheSame()
        {
            TzDataView sent = TzAttributProvider.GetDataView(TzDataViewEnum.DATAVIEW_REMINDER);
            int level = (int)TzReminderDataView.reminderLevel, date = (int)TzReminderDataView.reminderDate;
            sent.RefreshCriteriaFiled(Rows("CriteriaField", new object[] { "itemFID", "singleValue", "firstValue", "lastValue" }, new object[] { level, "", "1", "3" }));
            sent.RefreshOrderFiled(Rows("OrderField", new object[] { "itemFID", "isASC", "isOrdered" }, new object[] { date, false, true }));
            sent.RefreshSelectFiled(Rows("SelectField", new object[] { "itemFID", "isVisible", "fieldOrder" }, new object[] { level, false, 4 }));
            var ds = new DataSet();
            sent.PrepareDataSet(ds);

            TzDataView back = TzAttributProvider.GetDataView(TzDataViewEnum.DATAVIEW_REMINDER);
            Assert.False(back.RefreshDataView(ds.Tables["DataView"], null, null, null));
            back.RefreshFromTables(ds.Tables["SelectField"], ds.Tables["OrderField"], ds.Tables["CriteriaField"]);
            var order = new TzOrder();
            back.SetOrderField(order);
            var criteria = new TzCriteria();
            back.SetCriteriaField(criteria, DateTime.Today, DateTime.Today);
            Assert.Equal(TzReminderFilter.reminderDate, order.Items.Single().Key);
            Assert.Equal(new object[] { "1", "3" }, criteria.Items.Select(i => i.Value));
            Assert.False(back[TzReminderDataView.reminderLevel].SelectField.IsVisible);
        }

        /// <summary>
        /// On the client of Books.Ledger the user's reminder view "Level 2" with its criterion (level 2) is saved
        /// (DBDataViewOnSave), listed among the reminder views and read back with its criterion (GetDataView), its rows
        /// exported into the client (DBDataViewExport) and deleted (DBDataViewOnDelete); the accounts' view as GetDataView
        /// answers it (its type AccountDataView) exports the client's accounts; a view command without its view
        /// is refused (TopIS_TableNotFound).
        /// </summary>
        [Fact]
        public void UserViewSavedReadExportedAndDeleted()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                Receivables.Books.Seed(manager, clientDB);
                Receivables.Books.Ledger(manager, clientDB, 2026);
                Func<Guid, DataTable> view = id => LedgerTests.Input("DataView", "dataViewID", id, "dataViewEnumFID", (int)TzDataViewEnum.Reminder, "name", "Level 2", "topValue", 0, "comment", "",
                    "isDefault", false, "state", (int)TzDataViewState.New, "useImmediate", false);
                Func<TzDVActionEnum, DataTable> info = action => LedgerTests.Input("DataViewInfo", "action", (int)action, "mode", (int)TzDataViewMode.Data);
                Func<TzCommand, DataTable[], DataSet> send = (cmd, tables) => Receivables.Books.Send(manager, cmd, tables);
                Guid id = (Guid)send(TzCommand.DBDataViewOnSave, new[] { view(Guid.Empty), info(TzDVActionEnum.Save), LedgerTests.Input("CriteriaField", "itemFID", (int)TzReminderDataView.reminderLevel,
                    "singleValue", "2", "firstValue", "", "lastValue", "", "isEqual", true, "isEmpty", false, "isInverted", false) }).Tables["DataView"].Rows[0]["dataViewID"];
                Func<string[]> views = () => send(TzCommand.GetDataView, new[] { LedgerTests.Input("DataView", "dataViewEnumFID", (int)TzDataViewEnum.Reminder) })
                    .Tables["DataViewList"].Rows.Cast<DataRow>().Select(r => (string)r["name"]).ToArray();
                Assert.Contains("Level 2", views());
                DataSet read = send(TzCommand.GetDataView, new[] { view(id), info(TzDVActionEnum.ChangeView) });
                Assert.Equal("2", read.Tables["CriteriaField"].Rows.Cast<DataRow>().Single(r => (int)r["itemFID"] == (int)TzReminderDataView.reminderLevel)["singleValue"]);
                send(TzCommand.DBDataViewExport, new[] { view(id), LedgerTests.Input("ImportSettings", "GUID", manager.Client.GUID, "ignoreFilter", "", "action", 0, "checkExportedDS", false, "docHandlingKind", 0) });
                DataTable accountView = send(TzCommand.GetDataView, new[] { LedgerTests.Input("DataView", "dataViewEnumFID", (int)TzDataViewEnum.Account) }).Tables["DataView"].Copy();
                Assert.Equal(new[] { "1020", "1100", "1170", "2000", "2200", "3200", "4000" }, send(TzCommand.DBDataViewExport, new[] { accountView, LedgerTests.Input("ImportSettings", "GUID", Guid.Empty, "ignoreFilter", "", "action", 0,
                    "checkExportedDS", false, "docHandlingKind", 0) }).Tables["Account"].Rows.Cast<DataRow>().Select(r => (string)r["Code"]).OrderBy(c => c));
                send(TzCommand.DBDataViewOnDelete, new[] { view(id), info(TzDVActionEnum.Delete) });
                Assert.DoesNotContain("Level 2", views());
                using (TzQuery query = new TzQuery(TzCommand.DBDataViewOnSave))
                using (TzQuery reply = manager.ProcessQuery(query, false))
                    Assert.Equal(TzCommandError.TopIS_TableNotFound, reply.Result);
                // A view deleted while another stays: the one left is read (its ID, not the empty one of the update's row).
                Func<DataTable> level = () => LedgerTests.Input("CriteriaField", "itemFID", (int)TzReminderDataView.reminderLevel, "singleValue", "1", "firstValue", "", "lastValue", "", "isEqual", true, "isEmpty", false, "isInverted", false);
                DataTable first = view(Guid.Empty);
                first.Rows[0]["name"] = "Level 1";
                Guid kept = (Guid)send(TzCommand.DBDataViewOnSave, new[] { first, info(TzDVActionEnum.Save), level() }).Tables["DataView"].Rows[0]["dataViewID"];
                Guid other = (Guid)send(TzCommand.DBDataViewOnSave, new[] { view(Guid.Empty), info(TzDVActionEnum.Save), level() }).Tables["DataView"].Rows[0]["dataViewID"];
                DataRow current = send(TzCommand.DBDataViewOnDelete, new[] { view(other), info(TzDVActionEnum.Delete) }).Tables["DataView"].Rows[0];
                Assert.Equal(kept + " Level 1", current["dataViewID"] + " " + current["name"]);
                // Two settings rows of no client with the same action: the second exports again (the first moved the set out).
                DataTable twice = LedgerTests.Input("ImportSettings", "GUID", Guid.Empty, "ignoreFilter", "", "action", 0, "checkExportedDS", false, "docHandlingKind", 0);
                twice.ImportRow(twice.Rows[0]);
                Assert.Equal(7, send(TzCommand.DBDataViewExport, new[] { accountView.Copy(), twice }).Tables["Account"].Rows.Count);
            });
        }

        /// <summary>
        /// Every TzDataViewEnum value on the client of Books.Ledger: GetDataView answers its manager's view under the name
        /// asked (the short name and the manager's are one value), DBDataViewOnSave saves that view and DBDataViewExport
        /// exports it (a view whose columns name no table, as README lists them, answers SQLError: its select has no
        /// table); the values no manager takes are refused (Error).
        /// </summary>
        [Fact]
        public void EveryAnsweredViewIsSavedAndExportedUnderItsName()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                Receivables.Books.Seed(manager, clientDB);
                Receivables.Books.Ledger(manager, clientDB, 2026);
                var refused = new List<int>();
                foreach (TzDataViewEnum value in TzAttributProvider.GetEnums(typeof(TzDataViewEnum)))
                {
                    DataSet answer;
                    if (Query(manager, TzCommand.GetDataView, out answer, LedgerTests.Input("DataView", "dataViewEnumFID", (int)value)) != TzCommandError.OK)
                    {
                        refused.Add((int)value);
                        continue;
                    }
                    DataTable view = answer.Tables["DataView"];
                    Assert.Equal((int)value, view.Rows[0]["dataViewEnumFID"]);
                    Assert.Equal(TzCommandError.OK, Query(manager, TzCommand.DBDataViewOnSave, out answer, view.Copy(), LedgerTests.Input("DataViewInfo", "action", (int)TzDVActionEnum.Save, "mode", (int)TzDataViewMode.Data)));
                    Assert.Equal(TzAttributProvider.GetDataView(value).Table == TzTable.NULL ? TzCommandError.SQLError : TzCommandError.OK,
                        Query(manager, TzCommand.DBDataViewExport, out answer, view.Copy(), LedgerTests.Input("ImportSettings", "GUID", Guid.Empty, "ignoreFilter", "", "action", 0, "checkExportedDS", false, "docHandlingKind", 0)));
                }
                Assert.Equal(new[] { TzDataViewEnum.DataEntryOffInputPaymentsToReceive, TzDataViewEnum.DataEntryOffOutputCreditToCreate, TzDataViewEnum.Ger_ContactPayblesDashboard,
                    TzDataViewEnum.Ger_ContactReceivablesDashboard, TzDataViewEnum.PartyPerson, TzDataViewEnum.PartyVendor, TzDataViewEnum.Posting_SbilanciVerifica, TzDataViewEnum.SelectLastCostCenter,
                    TzDataViewEnum.Transaction_AT, TzDataViewEnum.TransactionPostInputPaymentsToReceive, TzDataViewEnum.TransactionPostOutputCreditorInvoiceRequests,
                    TzDataViewEnum.TransactionPostOutputPaymentRequestsWithoutIsSEPA }.Select(v => (int)v).OrderBy(v => v), refused.OrderBy(v => v));
            });
        }

        /// <summary>
        /// The client of Books.Ledger (Demo: its accounts, the party Muster AG with its invoices, manual payment and bookings; its
        /// language DE and the parties Kunde with a debtor, Lieferant with a creditor and Neutral with neither, in its CH and DE) and
        /// Neu AG made from it (its own copies of the accounts, CH and DE, its party Neu Kunde with a debtor and a creditor invoice
        /// and a manual payment): Demo's accounts', parties', invoices', manual payments' and postings' views export Demo's rows
        /// only, the debtors' view its debtors and the creditors' its creditors; Demo's parties exported into Neu AG (action 0) are
        /// Neu AG's then beside its own, in Neu AG's own CH and DE, as its parties' view lists them.
        /// </summary>
        [Fact]
        public void ViewsListTheSessionsClientAndExportItsPartiesIntoAnother()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                Receivables.Books.Seed(manager, clientDB);
                Receivables.Books.Ledger(manager, clientDB, 2026);
                int demo = manager.Client.ID;
                var language = new TzDataRow(TzTable.Language);
                language[TzLanguageFilter.ISOCode].Value = "DE";
                int de = (int)Receivables.Books.Send(manager, TzCommand.LanguageSave, language.ExportToDataTable()).Tables["Language"].Rows[0]["LanguageID"];
                foreach (string name in new[] { "Kunde", "Lieferant", "Neutral" })
                {
                    var party = new FenvaVikAPI.Party { Name = name };
                    party.Person.CountryFID = (int)Receivables.Books.Scalar(clientDB, "SELECT CountryID FROM Country WHERE ClientFID = " + demo);
                    party.Person.LanguageFID = de;
                    Assert.Equal(TzCommandError.OK, manager.SaveParty(party));
                    var debtor = new FenvaVikAPI.Debtor { PartyFID = party.ID };
                    var creditor = new FenvaVikAPI.Creditor { PartyFID = party.ID };
                    (name == "Kunde" ? debtor.PayMethods : creditor.PayMethods).Add(new FenvaVikAPI.PayMethod { AccountFID = name == "Kunde" ? Receivables.Books.Debtors : Receivables.Books.Creditors });
                    if (name != "Neutral")
                        Assert.Equal(TzCommandError.OK, name == "Kunde" ? manager.SaveDebtor(debtor) : manager.SaveCreditor(creditor));
                }
                Receivables.Books.NewClient(server, manager, clientDB);
                Guid neu = manager.Client.GUID;
                FenvaVikAPI.Party own = Receivables.Books.Party(manager, "Neu Kunde");
                FenvaVikAPI.Invoice paid = Receivables.Books.Invoice(manager, own, true, 107.7m, new DateTime(2027, 3, 2));
                Receivables.Books.Invoice(manager, own, false, 53.85m, new DateTime(2027, 3, 3));
                var payment = new FenvaVikAPI.Payment { PartyFID = own.ID, PersonRoleFID = (int)TzPersonRole.Debtor, AccountFID = Receivables.Books.Bank, Text = "Payment Neu Kunde" };
                payment.PayInvoice(paid);
                payment.Transaction.DocDate = new DateTime(2027, 4, 1);
                payment.Transaction.Postings.Add(new FenvaVikAPI.Posting { AccountFID = Receivables.Books.Bank, Amount = 107.7m, FcAmount = 107.7m, ExchangeRate = 1, IsDebit = true, Text = payment.Text });
                payment.Transaction.Postings.Add(new FenvaVikAPI.Posting { AccountFID = Receivables.Books.Debtors, InvoiceFID = paid.ID, Amount = 107.7m, FcAmount = 107.7m, ExchangeRate = 1, Text = payment.Text, PostingIndex = 1 });
                Assert.Equal(TzCommandError.OK, manager.SaveManualPayment(payment));
                Receivables.Books.Choose(server, manager, "Demo");
                Func<TzDataViewEnum, Guid, string, DataTable> exported = (view, into, table) => Receivables.Books.Send(manager, TzCommand.DBDataViewExport, LedgerTests.Input("DataView", "dataViewEnumFID", (int)view),
                    LedgerTests.Input("ImportSettings", "GUID", into, "ignoreFilter", "", "action", 0, "checkExportedDS", false, "docHandlingKind", 0)).Tables[table];
                Func<TzDataViewEnum, Guid, string, string, string[]> export = (view, into, table, column) => exported(view, into, table)?.Rows.Cast<DataRow>().Select(r => (string)r[column]).OrderBy(c => c).ToArray();
                Assert.Equal(new[] { "1020", "1100", "1170", "2000", "2200", "3200", "4000" }, export(TzDataViewEnum.Account, Guid.Empty, "Account", "Code"));
                Assert.Equal(new[] { "Kunde", "Lieferant", "Muster AG", "Neutral" }, export(TzDataViewEnum.Party, Guid.Empty, "Party", "Name"));
                Assert.Equal(new[] { "Kunde", "Muster AG" }, export(TzDataViewEnum.Debtor, Guid.Empty, "Party", "Name"));
                Assert.Equal(new[] { "Lieferant", "Muster AG" }, export(TzDataViewEnum.Creditor, Guid.Empty, "Party", "Name"));
                Assert.Equal(new[] { 2, 1, 1, (int)Receivables.Books.Scalar(clientDB, "SELECT COUNT(*) FROM Posting p JOIN [Transaction] t ON t.TransactionID = p.TransactionFID JOIN FiscalYear f ON f.FiscalYearID = t.FiscalYearFID WHERE f.ClientFID = " + demo) },
                    new[] { (TzDataViewEnum.ReceivablesInvoice, "Invoice"), (TzDataViewEnum.PayablesInvoice, "Invoice"), (TzDataViewEnum.ReceivablesManualPayments, "Payment"), (TzDataViewEnum.Posting, "Posting") }
                    .Select(v => exported(v.Item1, Guid.Empty, v.Item2).Rows.Count));
                export(TzDataViewEnum.Party, neu, "Party", "Name");
                Receivables.Books.Choose(server, manager, "Neu AG");
                Assert.Equal(new[] { "Kunde", "Lieferant", "Muster AG", "Neu Kunde", "Neutral" }, export(TzDataViewEnum.Party, Guid.Empty, "Party", "Name"));
                Assert.Equal(new object[] { 1, 1, 3 }, new[] { "SELECT COUNT(*) FROM Country WHERE code = 'CH' AND ClientFID = {0}", "SELECT COUNT(*) FROM Language WHERE ISOCode = 'DE' AND ClientFID = {0}",
                    "SELECT COUNT(*) FROM Party p JOIN Country c ON c.CountryID = p.CountryFID AND c.ClientFID = {0} AND c.code = 'CH' JOIN Language l ON l.LanguageID = p.LanguageFID AND l.ClientFID = {0} AND l.ISOCode = 'DE' WHERE p.ClientFID = {0} AND p.Name IN ('Kunde', 'Lieferant', 'Neutral')" }
                    .Select(sql => Receivables.Books.Scalar(clientDB, string.Format(sql, manager.Client.ID))));
            });
        }

        /// <summary>The receivables invoices' and the recurrent postings' views asked with their schema answer the client's currencies.</summary>
        [Fact]
        public void InvoiceAndRecurrentPostingViewsWithTheirSchemaAnswerTheClientsCurrencies()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                Receivables.Books.Seed(manager, clientDB);
                foreach (TzDataViewEnum value in new[] { TzDataViewEnum.ReceivablesInvoice, TzDataViewEnum.RecurrentPosting })
                {
                    DataSet answer;
                    Assert.Equal(TzCommandError.OK, Query(manager, TzCommand.GetDataView, out answer, LedgerTests.Input("DataView", "dataViewID", Guid.Empty, "dataViewEnumFID", (int)value, "name", "", "topValue", 0, "comment", "", "isDefault", false, "state", (int)TzDataViewState.Main, "useImmediate", false),
                        LedgerTests.Input("DataViewInfo", "action", (int)TzDVActionEnum.NONE, "mode", (int)TzDataViewMode.GRID, "withSchema", true)));
                    Assert.Equal(Receivables.Books.Scalar(clientDB, "SELECT COUNT(*) FROM Currency WHERE ClientFID = " + manager.Client.ID), answer.Tables["Currency"].Rows.Count);
                }
            });
        }

        private static TzCommandError Query(PelvaTor.TzClientManager manager, TzCommand cmd, out DataSet answer, params DataTable[] tables)
        {
            using (var query = new TzQuery(cmd))
            {
                foreach (DataTable table in tables)
                    query.DS.Tables.Add(table);
                using (TzQuery reply = manager.ProcessQuery(query, false))
                {
                    answer = reply.DS.Copy();
                    return reply.Result;
                }
            }
        }
    }
}
