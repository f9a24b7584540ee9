using System;
using System.Data;
using System.Linq;
using IxtaVik;
using JalraRex;
using Obbenix.Tests.SqlServerStandIn;
using Xunit;

namespace Obbenix.Tests.JalraRex
{
    public class ChosenClientTests
    {
        /// <summary>
        /// Behind the licence check (the test sets the session's client on the server), the REST
        /// sessions' client class reads the chosen client with its fiscal year (the server's start
        /// and end dates, not 0001-01-01) and VAT period, and its accounts of that year are answered.
        /// </summary>
        [Fact]
        public void ClientClassReadsTheChosenClientWithItsFiscalYearAndVatPeriod()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                Assert.Equal("Demo", manager.Client.Name);
                Assert.Equal(new DateTime(2026, 1, 1), manager.FiscalYear.DateFrom);
                Assert.Equal(new DateTime(2026, 12, 31), manager.FiscalYear.DateUntil);
                Assert.Equal(((TzNetClient)server.GetLoginedClients().Single()).VatPeriodID, manager.VatPeriod.ID);
                Assert.Equal(TzCommandError.OK, manager.LoadAccounts(-1));
            });
        }

        /// <summary>
        /// GetClient answers the chosen client's data with the span of its fiscal years' document
        /// dates (FiscalYearInfo).
        /// </summary>
        [Fact]
        public void GetClientAnswersTheClientWithItsFiscalYears()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                using (TzQuery query = new TzQuery(TzCommand.GetClient))
                {
                    System.Data.DataTable client = query.DS.Tables.Add("Client");
                    client.Columns.Add("GUID", typeof(Guid));
                    client.Rows.Add(new TzSQLHelper(null).ClientCache.Clients.Single()[TzClientFilter.GUID].GuidValue);
                    using (TzQuery reply = manager.ProcessQuery(query, false))
                    {
                        Assert.Equal(TzCommandError.OK, reply.Result);
                        Assert.Equal("Demo", reply.DS.Tables["Client"].Rows[0]["Name"]);
                        Assert.Equal(new DateTime(2026, 12, 31), reply.DS.Tables["FiscalYearInfo"].Rows[0]["docdateUntil"]);
                    }
                }
            });
        }

        /// <summary>
        /// With the user's client chosen, the user's clients are asked for again (GetGlobalClients
        /// updates the client's user-client row) and refused by the licence check: that work is
        /// rolled back, so the next login, which takes the user's current client, updates that row
        /// and reaches its licence check instead of waiting on a locked database.
        /// </summary>
        [Fact]
        public void FailedCommandIsFollowedByAWorkingLogin()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, first) =>
            {
                Assert.Equal(TzCommandError.COM_E_CLIENT_NOT_FOUND, first.LoadFiscalYears(first.Client));
                using (var next = new StandInDatabase.RestClient { UseDefaults = true })
                {
                    string message;
                    Assert.False(next.Login2(first.ServerAddress, "chosen", "pw", out message));
                    Assert.Equal("LICENSE NO LICENSE", message);
                }
            });
        }

        /// <summary>
        /// A selection of the client refused by the licence check leaves neither the session nor the
        /// user's cached current client on that client: the session's client commands are refused
        /// for want of a client, and the next login (as the REST server makes it, with the user's
        /// current client) works without one.
        /// </summary>
        [Fact]
        public void RefusedSelectionLeavesNoClient()
        {
            StandInDatabase.WithClientServer("rest", "pw", true, "Demo", (server, clientDB) =>
            {
                string address = "127.0.0.1:" + TzServer.Settings.Current.ServerPort, message;
                using (var first = new StandInDatabase.RestClient())
                using (var next = new StandInDatabase.RestClient { UseDefaults = true })
                {
                    Assert.True(first.Login2(address, "rest", "pw", out message), message);
                    Assert.Equal(TzCommandError.LICENSE_NO_LICENSE, first.SetGlobalClientByName("Demo"));
                    Assert.Equal(TzCommandError.tzNoClientForThisUser, first.LoadParties());
                    Assert.Equal(Guid.Empty, new TzSQLHelper(null).UserService.GetUser("rest", false, true).currClientGUID);
                    Assert.True(next.Login2(address, "rest", "pw", out message), message);
                }
            });
        }

        /// <summary>
        /// On the client of Books.Ledger: a default text of the slip payments saved (DefaultTextSave) is read back
        /// (DefaultTextGet); an auto text saved (AutoTextSave) is listed (AutoTextGetList), copied to the client Neu AG made
        /// from it (AutoTextCopyTo) and deleted (AutoTextDelete); the defaults copied from Neu AG (CopyDefaults) are saved
        /// with another purchase account (SaveDefaults). A default text longer than 64 characters is refused.
        /// </summary>
        [Fact]
        public void DefaultTextsAutoTextsAndDefaults()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                Receivables.Books.Seed(manager, clientDB);
                Receivables.Books.Ledger(manager, clientDB, 2026);
                Func<TzCommand, DataTable[], DataSet> send = (cmd, tables) => Receivables.Books.Send(manager, cmd, tables);
                Func<string, DataTable> defaultText = text => LedgerTests.Input("DefaultText", "jokerTypeFID", (int)TzJokerType.ESR, "textIndex", 1, "text", text);
                send(TzCommand.DefaultTextSave, new[] { defaultText("Slip payment") });
                Assert.Equal("Slip payment", send(TzCommand.DefaultTextGet, new DataTable[0]).Tables["DefaultText"].Rows.Cast<DataRow>().Single()["Text"]);

                TzDataRow autoText = new TzDataRow(TzTable.AutoText);
                autoText[TzAutoTextFilter.Text].Value = "Rent for [month]";
                send(TzCommand.AutoTextSave, new[] { autoText.ExportToDataTable() });
                DataRow listed = send(TzCommand.AutoTextGetList, new DataTable[0]).Tables["AutoText"].Rows.Cast<DataRow>().Single();
                Assert.Equal("Rent for [month]", listed["Text"]);
                Receivables.Books.MakeClient(manager, clientDB, clientDB);
                TzDataRow neu = new TzSQLHelper(null).ClientCache.Clients.Single(c => c[TzClientFilter.Name].StringTrimValue == "Neu AG");
                send(TzCommand.AutoTextCopyTo, new[] { LedgerTests.Input("Client", "GUID", neu[TzClientFilter.GUID].GuidValue) });
                Assert.Equal("Rent for [month]", Receivables.Books.Scalar(clientDB, "SELECT Text FROM AutoText WHERE ClientFID = " + neu.ID));
                send(TzCommand.AutoTextDelete, new[] { LedgerTests.Input("AutoText", "AutoTextID", listed["AutoTextID"]) });
                Assert.Empty(send(TzCommand.AutoTextGetList, new DataTable[0]).Tables["AutoText"].Rows);

                TzDataRow defaults = new TzDataRow(TzTable.IsDefault);
                defaults.Import(send(TzCommand.CopyDefaults, new[] { LedgerTests.Input("DefaultsSettings", "sourceClientGuid", neu[TzClientFilter.GUID].GuidValue) }).Tables["IsDefault"].Rows[0]);
                defaults[TzIsDefaultFilter.IsDefaultPurchaseAccountFID].Value = Receivables.Books.Revenue;
                DataTable saved = defaults.ExportToDataTable();
                foreach (DataColumn column in saved.Columns.Cast<DataColumn>().Where(c => saved.Rows[0].IsNull(c) && c.DataType != typeof(string)))
                    saved.Rows[0][column] = column.DataType == typeof(DateTime) ? (object)new DateTime(2026, 1, 1) : Activator.CreateInstance(column.DataType);
                send(TzCommand.SaveDefaults, new[] { saved });
                Assert.Equal(Receivables.Books.Revenue, Receivables.Books.Scalar(clientDB, "SELECT IsDefaultPurchaseAccountFID FROM IsDefault WHERE ClientFID = " + manager.Client.ID));

                using (TzQuery query = new TzQuery(TzCommand.DefaultTextSave))
                {
                    query.DS.Tables.Add(defaultText(new string('x', 65)));
                    using (TzQuery reply = manager.ProcessQuery(query, false))
                        Assert.Equal(TzCommandError.TopIS_ColumnDataTooLong, reply.Result);
                }
            });
        }

        /// <summary>
        /// On the client of Books.Ledger a string of the English texts (UpdateLocalizationString) goes into a new language
        /// "Deutsch" made from English (SaveLocalizationLanguage); the language exported (ExportLocalizationLanguage),
        /// deleted (DeleteLocalizationLanguage) and imported again from its file (ImportLocalizationLanguage) is listed
        /// with the string and, chosen as the user's (SetLocalizationLanguage), gives its texts (GetLocalizationLanguage).
        /// English is not deleted (CannotDeleteEnglishLoc).
        /// </summary>
        [Fact]
        public void LocalizationLanguageExportedAndImportedAgain()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                Receivables.Books.Seed(manager, clientDB);
                Receivables.Books.Ledger(manager, clientDB, 2026);
                Func<TzCommand, DataTable, DataSet> send = (cmd, table) => Receivables.Books.Send(manager, cmd, table == null ? new DataTable[0] : new[] { table });
                send(TzCommand.UpdateLocalizationString, LedgerTests.Input("Localization", "StringID", 500001, "text", "Invoice", "tooltip", "An invoice"));
                int german = (int)send(TzCommand.SaveLocalizationLanguage, LedgerTests.Input("Global", "locLanguageFID", -1, "name", "Deutsch", "version", "1.0", "templateLocLanguageFID", 1))
                    .Tables["LocLanguage"].Rows[0]["locLanguageID"];
                byte[] file = (byte[])send(TzCommand.ExportLocalizationLanguage, LedgerTests.Input("Global", "locLanguageID", german)).Tables["Global"].Rows[0]["locLanguage"];
                Func<DataSet, string[]> languages = ds => ds.Tables["LocLanguage"].Rows.Cast<DataRow>().Select(r => (string)r["Name"]).OrderBy(n => n).ToArray();
                send(TzCommand.DeleteLocalizationLanguage, LedgerTests.Input("Global", "locLanguageID", german));
                Assert.Equal(new[] { "English" }, languages(send(TzCommand.GetLocalizationLanguage, null)));
                DataSet imported = send(TzCommand.ImportLocalizationLanguage, LedgerTests.Input("Global", "locLanguage", file));
                Assert.Equal(new[] { "Deutsch", "English" }, languages(imported));
                german = (int)imported.Tables["LocLanguage"].Rows.Cast<DataRow>().Single(r => (string)r["Name"] == "Deutsch")["locLanguageID"];
                send(TzCommand.SetLocalizationLanguage, LedgerTests.Input("Global", "currLocLanguageFID", german));
                DataRow text = send(TzCommand.GetLocalizationLanguage, null).Tables["Localization"].Rows.Cast<DataRow>().Single();
                Assert.Equal((german, "Invoice"), ((int)text["locLanguageFID"], (string)text["text"]));
                using (TzQuery query = new TzQuery(TzCommand.DeleteLocalizationLanguage))
                {
                    query.DS.Tables.Add(LedgerTests.Input("Global", "locLanguageID", 1));
                    using (TzQuery reply = manager.ProcessQuery(query, false))
                        Assert.Equal(TzCommandError.CannotDeleteEnglishLoc, reply.Result);
                }
            });
        }
    }
}
