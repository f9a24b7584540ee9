using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using EldeTor;
using IxtaVik;
using TelbeNix;
using Xunit;

namespace Obbenix.Tests.JalraRex
{
    /// <summary>The local document archive (EldeTor.FileManager) under the DMS's local provider.</summary>
    public class DocumentArchiveTests
    {
        [Fact]
        public void StoresAFileUnderItsNameWithTheSourceExtensionAndFindsItByName()
        {
            string root = Path.Combine(Path.GetTempPath(), "dms-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            try
            {
                string source = Path.Combine(root, "scan.pdf");
                File.WriteAllText(source, "%PDF");
                var archive = new FileManager(root);

                string stored = archive.SaveFile(source, "Receipt 7");

                Assert.Equal(Path.Combine(root, "Receipt 7.pdf"), stored);
                Assert.Equal(stored, archive.FindFilePath("Receipt 7"));
                archive.DeleteFile("Receipt 7");
                Assert.Null(archive.FindFilePath("Receipt 7"));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        /// <summary>
        /// A posting's document of a client set up with a DMS profile (the profile wizard's local
        /// archive with a storage of the postings' documents, saved into the client's config with
        /// a command, as the client class saves its config: ExportClient's User table): the user's
        /// LinkTransactionDocument and GetTransactionDocument pass the client's DMS (CheckDMS) and
        /// stop at the document licence check (CheckSoftKeyError), which refuses every user here;
        /// behind it the posting's document is stored in the client's storage and read back.
        /// </summary>
        [Fact]
        public void PostingDocumentOfAClientWithADMSProfileIsKeptBehindTheDocumentLicenceCheck()
        {
            LedgerTests.WithChart((manager, accounts, clientDB) =>
            {
                TzDataRow range = new TzDataRow(TzTable.NumRange);
                range[TzNumRangeFilter.StartNum].Value = 1;
                range[TzNumRangeFilter.CurrNum].Value = 1;
                range[TzNumRangeFilter.StopNum].Value = 99999;
                Assert.Equal(TzCommandError.OK, LedgerTests.Send(manager, TzCommand.NumRangeSave, range).Result);
                FenvaVikAPI.Transaction booking = LedgerTests.Booking(new DateTime(2026, 2, 10),
                    new FenvaVikAPI.Posting { AccountFID = accounts["1000"], IsDebit = true, Amount = 100m, FcAmount = 100m },
                    new FenvaVikAPI.Posting { AccountFID = accounts["3000"], Amount = 100m, FcAmount = 100m });
                Assert.Equal(TzCommandError.OK, manager.SaveTransaction(booking));
                DMSManager dms = new DMSManager(null, string.Empty);
                dms.Activate(DMSType.Obbenix);
                DMSProfileSettings profile = dms.Providers[0].AddProfile();
                profile.TransactionSettings = profile.CreateTransactionSettings();
                using (TzQuery export = new TzQuery(TzCommand.ExportClient))
                {
                    export.DS.Tables.Add("User").Columns.Add("clientConfigString");
                    export.DS.Tables["User"].Rows.Add("<ObbenixConfig><PelvaTor.TzClientConfig><DMSManagerSettings value=\"" + System.Security.SecurityElement.Escape(dms.GetDMSManagerSettings()) + "\" /></PelvaTor.TzClientConfig></ObbenixConfig>");
                    export.DS.Tables.Add("ExportSettings").Columns.Add("ExportKind", typeof(int));
                    export.DS.Tables["ExportSettings"].Rows.Add((int)TzExportKind.ExportClient);
                    using (TzQuery reply = manager.ProcessQuery(export, false))
                        Assert.Equal(TzCommandError.OK, reply.Result);
                }
                string folder = Path.Combine(Path.GetTempPath(), "posting-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(folder);
                try
                {
                    File.WriteAllText(Path.Combine(folder, "receipt.pdf"), "%PDF");
                    TzUtils.ZipFile(0, Path.Combine(folder, "receipt.pdf"), Path.Combine(folder, "receipt.zip"));
                    foreach (TzCommand cmd in new[] { TzCommand.LinkTransactionDocument, TzCommand.GetTransactionDocument })
                        using (TzQuery query = new TzQuery(cmd))
                        {
                            DataTable table = query.DS.Tables.Add("Transaction");
                            table.Columns.Add("transactionID", typeof(Guid));
                            table.Columns.Add("invoiceID", typeof(Guid));
                            table.Columns.Add("withReplace", typeof(bool));
                            table.Rows.Add(booking.ID, Guid.Empty, false);
                            query.Attachments.Add(new TzQueryAttachment("documentFile", Path.Combine(folder, "receipt.zip"), false));
                            using (TzQuery reply = manager.ProcessQuery(query, false))
                                Assert.Equal(TzCommandError.CheckSoftKeyError, reply.Result);
                        }
                    // Behind the check: the client's DMS as the server answers it (GetDMSConfig) and the
                    // document manager of its postings' storage, as the commands make it once the check
                    // passes, store the posting's document and read it back.
                    string settings;
                    using (TzQuery query = new TzQuery(TzCommand.GetDMSConfig))
                    {
                        query.DS.Tables.Add("Client").Columns.Add("clientName");
                        query.DS.Tables["Client"].Rows.Add("Demo");
                        using (TzQuery reply = manager.ProcessQuery(query, false))
                        {
                            Assert.Equal(TzCommandError.OK, reply.Result);
                            settings = (string)reply.DS.Tables["Client"].Rows[0]["dmsSettings"];
                        }
                    }
                    Assert.Equal(TzCommandError.OK, manager.LoadTransactions());
                    string docNum = manager.Transactions.Single().DocNum.ToString();
                    INetClient session = global::JalraRex.TzServer.Instance.GetLoginedClients().Single(c => c.Login == "chosen");
                    var documents = new global::JalraRex.DocumentManager(new global::JalraRex.LocalDocumentProvider(), new DMSManager(null, settings).TransactionProfile);
                    Assert.True(documents.LinkTransactionDocument(session, Path.Combine(folder, "receipt.pdf"), "receipt.pdf", "Demo", "2026", docNum, booking.ID));
                    Directory.CreateDirectory(Path.Combine(folder, "read"));
                    Assert.True(documents.GetTransactionDocument(session, Path.Combine(folder, "read"), null, "Demo", "2026", docNum));
                    Assert.Equal("%PDF", File.ReadAllText(Directory.GetFiles(Path.Combine(folder, "read")).Single()));
                }
                finally
                {
                    Directory.Delete(folder, true);
                    if (Directory.Exists(Path.Combine(global::JalraRex.TzServer.Settings.Current.ArchivePath, "Demo")))
                        Directory.Delete(Path.Combine(global::JalraRex.TzServer.Settings.Current.ArchivePath, "Demo"), true);
                }
            });
        }

        [Fact]
        public void UniqueAliasIsCleanedAndNumberedPastTheTakenOnes()
        {
            var archive = new FileManager(Path.GetTempPath());
            Assert.Equal("doc2", archive.GenerateUniqueAlias("d.oc", new List<string> { "doc", "doc1" }));
            Assert.Equal("1", archive.GenerateUniqueAlias("..", new List<string>()));
        }
    }
}
