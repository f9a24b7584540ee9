using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using IxtaVik;
using JalraRex;
using TelbeNix;
using Obbenix.Tests.SqlServerStandIn;
using Xunit;

namespace Obbenix.Tests.JalraRex
{
    /// <summary>
    /// The jobs of a chosen client's data (clients, master data, data views, localization,
    /// documents), each sent through the REST sessions' client class to the running server.
    /// </summary>
    public class ClientDataTests
    {
        /// <summary>Sends a command with its input tables; the answer's result, its tables in answer.</summary>
        private static TzCommandError Send(PelvaTor.TzClientManager manager, TzCommand cmd, out DataSet answer, params DataTable[] input)
        {
            using (TzQuery query = new TzQuery(cmd))
            {
                foreach (DataTable table in input)
                    query.DS.Tables.Add(table);
                query.Empty = input.Length == 0;
                using (TzQuery reply = manager.ProcessQuery(query, false))
                {
                    answer = reply.DS.Copy();
                    return reply.Result;
                }
            }
        }

        private static DataTable Row(string table, params object[] columns)
        {
            DataTable result = new DataTable(table);
            for (int i = 0; i < columns.Length; i += 2)
                result.Columns.Add((string)columns[i], columns[i + 1].GetType());
            result.Rows.Add(Enumerable.Range(0, columns.Length / 2).Select(i => columns[2 * i + 1]).ToArray());
            return result;
        }

        /// <summary>
        /// A master data class's kind (OnMDPartner): a partner saved (PartnerSave, the client's
        /// column set by the server), listed by the client class (PartnerGet through its data view,
        /// the answer's table named after the partners' table) and deleted by its key.
        /// </summary>
        [Fact]
        public void MasterDataClassSavesListsAndDeletesItsKind()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                var partner = new TzDataRow(TzTable.Partner);
                partner[TzPartnerFilter.Name].Value = "Holding AG";
                partner[TzPartnerFilter.Participation].Value = 40m;
                DataSet answer;
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.PartnerSave, out answer, partner.ExportToDataTable()));
                int id = (int)answer.Tables["Partner"].Rows[0]["PartnerID"];

                Assert.Equal(TzCommandError.OK, manager.LoadPartners());
                Assert.Equal(new[] { "Holding AG" }, manager.Partners.Select(p => p[TzPartnerFilter.Name].StringValue));

                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.PartnerDelete, out answer, Row("Partner", "PartnerID", id)));
                Assert.Equal(TzCommandError.OK, manager.LoadPartners());
                Assert.Empty(manager.Partners);
            });
        }

        /// <summary>
        /// The chosen client's export (ExportClient as an export of the client): its tables with the
        /// client, its fiscal year and VAT period; then its deletion (DeleteClient): its rows are gone
        /// and the server lists it no more. A second client keeps the database (the deletion of a
        /// database's last client drops the database through SMO, which does not run under Mono).
        /// </summary>
        [Fact]
        public void ClientIsExportedAndDeleted()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                DataSet answer;
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.ExportClient, out answer, Row("ExportSettings", "ExportKind", (int)TzExportKind.ExportClient)));
                Assert.Equal("Demo", answer.Tables["Client"].Rows.Cast<DataRow>().Single()["Name"]);
                Assert.Equal("2026", answer.Tables["FiscalYear"].Rows.Cast<DataRow>().Single()["Name"]);
                Assert.Single(answer.Tables["VATPeriod"].Rows);

                var builder = new SqlConnectionStringBuilder { DataSource = clientDB.Instance, InitialCatalog = clientDB.Database, UserID = clientDB.Login, Password = clientDB.Password, Pooling = false };
                using (var cn = new SqlConnection(builder.ToString()))
                {
                    cn.Open();
                    new SqlCommand("INSERT INTO Client (Guid, Name) VALUES (NEWID(), 'Archive')", cn).ExecuteNonQuery();
                    Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.DeleteClient, out answer, Row("Client", "GUID", manager.Client.GUID, "removeDMS", false)));
                    Assert.Equal("Archive", new SqlCommand("SELECT Name FROM Client", cn).ExecuteScalar());
                    Assert.Equal(0, new SqlCommand("SELECT COUNT(*) FROM FiscalYear", cn).ExecuteScalar());
                }
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.GetClientList, out answer));
                Assert.DoesNotContain(answer.Tables["Client"].Rows.Cast<DataRow>(), r => (string)r["Name"] == "Demo");
            });
        }

        /// <summary>
        /// A text of the session's language is written (a new string for every language of the
        /// database), changed, and read back changed.
        /// </summary>
        [Fact]
        public void LocalizationTextIsChangedAndReadBack()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                DataSet answer;
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.UpdateLocalizationString, out answer, Row("Localization", "StringID", 510024, "StringContent", "In use", "StringComment", "")));
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.UpdateLocalizationString, out answer, Row("Localization", "StringID", 510024, "StringContent", "Client in use", "StringComment", "deletion")));
                Assert.Equal(TzCommandError.OK, Send(manager, TzCommand.GetLocalizationStrings, out answer));
                DataRow text = answer.Tables["Localization"].Rows.Cast<DataRow>().Single();
                Assert.Equal(510024, text["StringID"]);
                Assert.Equal("Client in use", text["StringContent"]);
                Assert.Equal("deletion", text["StringComment"]);
            });
        }

        /// <summary>
        /// The document of a posting in the local archive, as the server's document commands keep it
        /// once the client's DMS settings give a local profile for postings (the commands themselves
        /// stop at the document licence before): stored under the client, fiscal year and document
        /// number, and read back with its content.
        /// </summary>
        [Fact]
        public void PostingDocumentIsStoredInTheLocalArchiveAndReadBack()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                var session = (TzNetClient)server.GetLoginedClients().Single();
                string root = Path.Combine(Path.GetTempPath(), "archive-" + Guid.NewGuid().ToString("N"));
                try
                {
                    Directory.CreateDirectory(Path.Combine(root, "read"));
                    string receipt = Path.Combine(root, "receipt.pdf");
                    File.WriteAllText(receipt, "%PDF receipt 1");
                    var profile = new ObbenixDMSSettings();
                    profile.TransactionSettings = profile.CreateTransactionSettings();
                    var settings = new DMSManager(session);
                    settings.Activate(DMSType.Obbenix, profile);
                    var documents = new DocumentManager(new LocalDocumentProvider(root), new DMSManager(session, settings.GetDMSManagerSettings()).TransactionProfile);

                    Assert.True(documents.LinkTransactionDocument(session, receipt, "receipt.pdf", manager.Client.Name, manager.FiscalYear.Name, "1", Guid.NewGuid()));
                    Assert.True(File.Exists(Path.Combine(root, "Demo", "2026", "1.zip")));
                    Assert.True(documents.GetTransactionDocument(session, Path.Combine(root, "read"), null, manager.Client.Name, manager.FiscalYear.Name, "1"));
                    Assert.Equal("%PDF receipt 1", File.ReadAllText(Path.Combine(root, "read", "receipt.pdf")));
                }
                finally
                {
                    Directory.Delete(root, true);
                }
            });
        }
    }
}
