using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using EldeTor;
using IxtaVik;
using TelbeNix;
using Obbenix.Tests.SqlServerStandIn;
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

        /// <summary>A stored file changed to settings of another folder (a document linked to a booking of another year) moves there under its new name.</summary>
        [Fact]
        public void ChangedFileMovesIntoTheFolderOfItsNewSettings()
        {
            string root = Path.Combine(Path.GetTempPath(), "dms-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "2026"));
            try
            {
                File.WriteAllText(Path.Combine(root, "2026", "5.zip"), "%PDF");
                var proxy = new global::RenvaVex.LocalFilesProxy(new FileManager(root));
                var old = new global::RenvaVex.LocalFilesProxySettings { UseClientRoot = false, FileParts = { "2026", "5.zip" } };
                Assert.True(proxy.ChangeFile(null, null, old, "1.zip", new global::RenvaVex.LocalFilesProxySettings { UseClientRoot = false, FileParts = { "2027" } }, null));
                Assert.Equal(new[] { Path.Combine(root, "2027", "1.zip") }, Directory.GetFiles(root, "*", SearchOption.AllDirectories));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        /// <summary>
        /// A client's first DMS profile (the profile wizard's local archive with a storage of the
        /// postings' documents; the client has no config yet) is written by the migration into it
        /// (MigrateDocuments from a zip of documents, as the migration dialog sends it): the user's
        /// passes the client's DMS check on the storages it writes and stops at the document licence
        /// check (CheckSoftKeyError), which refuses every user here; the server's internal session
        /// (the automation's, logged on to the client as the system login, which that check lets
        /// through) writes it, GetDMSConfig answers it and the user's document commands then stop at
        /// the licence check too.
        /// </summary>
        [Fact]
        public void FirstDMSProfileOfAClientIsWrittenByTheMigrationIntoIt()
        {
            WithDocuments((manager, session, bookings, folder, profile) =>
            {
                Assert.Equal(TzCommandError.CheckSoftKeyError, Migrate(manager, profile, folder));
                Assert.Equal(TzCommandError.OK, Migrate(session, profile, folder));
                using (TzQuery reply = Send(session, TzCommand.GetDMSConfig, LedgerTests.Input("Client", "clientName", "Demo")))
                    Assert.Equal(profile, (string)reply.DS.Tables["Client"].Rows[0]["dmsSettings"]);
                foreach (TzCommand cmd in new[] { TzCommand.LinkTransactionDocument, TzCommand.GetTransactionDocument })
                    using (TzQuery reply = Send(manager, cmd, Document(bookings[0].ID), Path.Combine(folder, "2026.zip")))
                        Assert.Equal(TzCommandError.CheckSoftKeyError, reply.Result);
            });
        }

        /// <summary>
        /// Documents of bookings of the client's profile, behind the document licence check (the
        /// internal session): a PDF linked to booking 1 of 2026 and another to booking 1 of 2027 are
        /// listed for their fiscal years, read back byte for byte, exported with the year
        /// (ExportDocuments: 2026/1.zip, 2027/1.zip), unlinked (DeleteTransactionDocument) and linked
        /// again by importing that export (ImportDocuments); each booking keeps its number, year,
        /// type, range and posting all along. Every year's documents are listed together (showAll),
        /// and none as not linked (onlyNotLinked). An unknown booking is refused.
        /// </summary>
        [Fact]
        public void PostingDocumentsAreFiledByFiscalYearAndLeaveTheBookingAsItIs()
        {
            WithDocuments((manager, session, bookings, folder, profile) =>
            {
                Assert.Equal(TzCommandError.OK, Migrate(session, profile, folder));
                string booked = Bookings(manager);
                foreach (string year in new[] { "2026", "2027" })
                {
                    using (TzQuery reply = Send(session, TzCommand.LinkTransactionDocument, Document(bookings[year == "2026" ? 0 : 1].ID), Path.Combine(folder, year + ".zip")))
                        Assert.Equal(TzCommandError.OK, reply.Result);
                    using (TzQuery reply = Send(session, TzCommand.GetTransactionDocuments, Listing(year, false, false)))
                        Assert.Equal(new object[] { 1 }, LedgerTests.Column(reply.DS.Tables["Transaction"], "docNum"));
                }
                Assert.Equal(new[] { "2026/1", "2027/1" }, EveryYear(session));
                using (TzQuery reply = Send(session, TzCommand.GetTransactionDocuments, Listing("2026", false, true)))
                    Assert.Empty(reply.DS.Tables["Transaction"].Rows);
                Assert.Equal(new[] { "%PDF 2026", "%PDF 2027" }, Read(session, bookings, folder));
                Assert.Equal(booked.Replace("False", "True"), Bookings(manager));
                string export = Path.Combine(folder, "export.zip");
                using (TzQuery reply = Send(session, TzCommand.ExportDocuments, LedgerTests.Input("Settings", "clientName", "Demo")))
                    File.Copy(reply.Attachments["clientDocs"].filePath, export);
                using (var zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(export))
                    Assert.Equal(new[] { "2026/1.zip", "2027/1.zip" }, zip.Cast<ICSharpCode.SharpZipLib.Zip.ZipEntry>().Select(e => e.Name).OrderBy(n => n));
                foreach (FenvaVikAPI.Transaction booking in bookings)
                    using (TzQuery reply = Send(session, TzCommand.DeleteTransactionDocument, LedgerTests.Input("Transaction", "transactionID", booking.ID, "invoiceID", Guid.Empty)))
                        Assert.Equal(TzCommandError.OK, reply.Result);
                Assert.Equal(booked, Bookings(manager));
                using (TzQuery reply = Send(session, TzCommand.GetTransactionDocument, Document(bookings[0].ID)))
                    Assert.Equal(TzCommandError.SearchFileError, reply.Result);
                using (TzQuery reply = Send(session, TzCommand.ImportDocuments, LedgerTests.Input("Settings", "clientName", "Demo"), export))
                    Assert.Equal(TzCommandError.OK, reply.Result);
                Assert.Equal(new[] { "%PDF 2026", "%PDF 2027" }, Read(session, bookings, folder));
                Assert.Equal(booked.Replace("False", "True"), Bookings(manager));
                using (TzQuery reply = Send(session, TzCommand.DeleteTransactionDocument, LedgerTests.Input("Transaction", "transactionID", Guid.NewGuid(), "invoiceID", Guid.Empty)))
                    Assert.Equal(TzCommandError.DataCorrupted, reply.Result);
                // Every year's listing shows each document's own year, not the requested one.
                using (TzQuery reply = Send(session, TzCommand.GetTransactionDocuments, Listing("2026", true, false)))
                    Assert.Equal(new object[] { "2026", "2027" }, LedgerTests.Column(reply.DS.Tables["Transaction"], "fiscalYearName").OrderBy(y => y));
            });
        }

        /// <summary>
        /// Every year's documents (showAll) are the bookings' alone, also once the profile's storages
        /// of the debtors' invoices and of reports hold a debtor invoice's document (linked to the
        /// invoice: Receivables/1.zip) and a report (LinkReportDocument: Month end.zip in today's
        /// folder under Reports), which the listing once read as years (system error on the report's);
        /// a report file from outside the server's temporary folder is refused and kept.
        /// </summary>
        [Fact]
        public void EveryYearsDocumentsAreTheBookingsBesideInvoicesAndReports()
        {
            WithDocuments((manager, session, bookings, folder, profile) =>
            {
                DMSManager dms = new DMSManager(null, profile);
                DMSProfileSettings storages = dms.GetProfiles().Single();
                storages.ReceivablesSettings = storages.CreateReceivablesSettings();
                IDMSReportFileSettings reports = storages.CreateReportSettings();
                storages.ReportSettings.Add(reports);
                Assert.Equal(TzCommandError.OK, Migrate(session, dms.GetDMSManagerSettings(), folder));
                Link(session, folder, bookings.Select(b => Document(b.ID)).Concat(new[] { InvoiceDocument(Invoice(manager, bookings, TzPersonRole.Debtor).ID) }));
                Assert.Equal(new[] { "2026/1", "2027/1" }, EveryYear(session));
                string export = TzTypesSettings.GetTempFileName();
                File.WriteAllText(export, "Month end");
                Func<string, TzCommandError> linkReport = path => { using (TzQuery reply = Send(session, TzCommand.LinkReportDocument, LedgerTests.Input("Report", "fileName", "Month end", "fileType", ".csv", "filePath", path, "storageID", reports.ID, "reportCollectionID", 1))) return reply.Result; };
                Assert.Equal(TzCommandError.OK, linkReport(export));
                // The report's file is the export its automation wrote into the server's temporary folder (PrintReportAction): a file elsewhere is refused and stays.
                Assert.Equal(TzCommandError.NoPermission, linkReport(Path.Combine(folder, "2026.zip")));
                Assert.True(File.Exists(Path.Combine(folder, "2026.zip")));
                Assert.Equal(new[] { "2026/1", "2027/1" }, EveryYear(session));
                string client = Path.Combine(global::JalraRex.TzServer.Settings.Current.ArchivePath, "Demo");
                Assert.Equal(new[] { "2026/1.zip", "2027/1.zip", "Receivables/1.zip", "Reports/" + DateTime.Now.ToString("dd-MM-yyyy") + "/Month end.zip" },
                    Directory.GetFiles(client, "*", SearchOption.AllDirectories).Select(f => f.Substring(client.Length + 1).Replace('\\', '/')).OrderBy(f => f));
            });
        }

        /// <summary>
        /// The documents of a debtor's and a creditor's invoice (Receivables/1.zip, Payables/1.zip,
        /// storages of the profile) go where the bookings' go: ExportDocuments carries them beside the
        /// bookings' (it once left them out: the migration found none of the client's invoices), and
        /// once unlinked ImportDocuments of that export brings them back, SyncDocuments marks each
        /// invoice as having its document (HasDocument) and each reads back. The listings of the
        /// invoices' and the bookings' documents answer the client's pay terms (they once answered
        /// none), not those of a client made from it (NewClient, which copies them).
        /// </summary>
        [Fact]
        public void InvoiceDocumentsAreExportedImportedAndSyncedBesideTheBookings()
        {
            WithDocuments((manager, session, bookings, folder, profile, clientDB) =>
            {
                DMSManager dms = new DMSManager(null, profile);
                DMSProfileSettings storages = dms.GetProfiles().Single();
                storages.ReceivablesSettings = storages.CreateReceivablesSettings();
                storages.PayablesSettings = storages.CreatePayablesSettings();
                profile = dms.GetDMSManagerSettings();
                Assert.Equal(TzCommandError.OK, Migrate(session, profile, folder));
                FenvaVikAPI.Invoice[] invoices = { Invoice(manager, bookings, TzPersonRole.Debtor), Invoice(manager, bookings, TzPersonRole.Creditor) };
                Link(session, folder, bookings.Select(b => Document(b.ID)).Concat(invoices.Select(i => InvoiceDocument(i.ID))));
                string export = Path.Combine(folder, "export.zip");
                using (TzQuery reply = Send(session, TzCommand.ExportDocuments, LedgerTests.Input("Settings", "clientName", "Demo")))
                    File.Copy(reply.Attachments["clientDocs"].filePath, export);
                using (var zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(export))
                    Assert.Equal(new[] { "2026/1.zip", "2027/1.zip", "Payables/1.zip", "Receivables/1.zip" }, zip.Cast<ICSharpCode.SharpZipLib.Zip.ZipEntry>().Select(e => e.Name).OrderBy(n => n));
                foreach (FenvaVikAPI.Invoice invoice in invoices)
                    using (TzQuery reply = Send(session, TzCommand.DeleteTransactionDocument, LedgerTests.Input("Transaction", "transactionID", Guid.Empty, "invoiceID", invoice.ID)))
                        Assert.Equal(TzCommandError.OK, reply.Result);
                using (TzQuery reply = Send(session, TzCommand.ImportDocuments, LedgerTests.Input("Settings", "clientName", "Demo"), export))
                    Assert.Equal(TzCommandError.OK, reply.Result);
                using (TzQuery reply = Send(session, TzCommand.SyncDocuments, LedgerTests.Input("Settings", "clientName", "Demo", "managerSettings", profile, "syncPayables", true, "syncReceivables", true, "syncTransaction", true)))
                    Assert.Equal(TzCommandError.OK, reply.Result);
                foreach (FenvaVikAPI.Invoice invoice in invoices)
                {
                    Assert.Equal(TzCommandError.OK, manager.LoadInvoice(invoice));
                    Assert.True(invoice[TzInvoiceFilter.HasDocument].BooleanValue);
                    using (TzQuery reply = Send(session, TzCommand.GetTransactionDocument, InvoiceDocument(invoice.ID)))
                        Assert.Equal("%PDF 2026", File.ReadAllText(TzUtils.UnZipFile(reply.Attachments["documentFile"].filePath, Path.Combine(folder, "read", invoice.ID.ToString()), false)));
                }
                Receivables.Books.MakeClient(manager, clientDB, clientDB);
                DataTable invoiceListing = LedgerTests.Input("Settings", "showAll", true, "onlyNotLinked", false, "personRole", (int)TzPersonRole.Debtor, "clientName", "Demo", "fileSettings", "");
                foreach (var listing in new[] { Tuple.Create(TzCommand.GetInvoiceDocuments, invoiceListing), Tuple.Create(TzCommand.GetTransactionDocuments, Listing("2026", true, false)) })
                    using (TzQuery reply = Send(session, listing.Item1, listing.Item2))
                        Assert.Equal(new[] { "30N2", "30N3" }, reply.DS.Tables["PayTerm"].Rows.Cast<DataRow>().Select(r => (string)r["Code"]).OrderBy(c => c));
            });
        }

        /// <summary>A debtor's or a creditor's invoice of 100.00 (SaveInvoice) on a party of its own with a pay method on the bookings' debit account.</summary>
        private static FenvaVikAPI.Invoice Invoice(StandInDatabase.RestClient manager, FenvaVikAPI.Transaction[] bookings, TzPersonRole role)
        {
            var term = new TzDataRow(TzTable.PayTerm);
            term[TzPayTermFilter.Code].Value = "30N" + (int)role;
            Assert.Equal(TzCommandError.OK, LedgerTests.Send(manager, TzCommand.PayTermSave, term).Result);
            var party = new FenvaVikAPI.Party { Name = "Muster AG " + role };
            Assert.Equal(TzCommandError.OK, manager.SaveParty(party));
            var debtor = new FenvaVikAPI.Debtor { PartyFID = party.ID };
            var creditor = new FenvaVikAPI.Creditor { PartyFID = party.ID };
            var payMethods = role == TzPersonRole.Debtor ? debtor.PayMethods : creditor.PayMethods;
            payMethods.Add(new FenvaVikAPI.PayMethod { AccountFID = bookings[0].Postings.Single(p => p.IsDebit).AccountFID });
            Assert.Equal(TzCommandError.OK, role == TzPersonRole.Debtor ? manager.SaveDebtor(debtor) : manager.SaveCreditor(creditor));
            var payMethod = payMethods.Single();
            var invoice = new FenvaVikAPI.Invoice { PartyFID = party.ID, PayMethodFID = payMethod.ID, PersonRoleFID = (int)role, InvoiceDate = new DateTime(2026, 3, 2), DueDate = new DateTime(2026, 4, 1), TotalAmount = 100m };
            invoice.Transaction.DocDate = invoice.InvoiceDate;
            invoice.Transaction.TransactionTypeFID = (int)TzTransactionType.InvoicePayment;
            invoice.Transaction.Postings.Add(new FenvaVikAPI.Posting { AccountFID = payMethod.AccountFID, IsDebit = role == TzPersonRole.Debtor, Amount = 100m, FcAmount = 100m, ExchangeRate = 1 });
            invoice.Transaction.Postings.Add(new FenvaVikAPI.Posting { AccountFID = bookings[0].Postings.Single(p => !p.IsDebit).AccountFID, IsDebit = role != TzPersonRole.Debtor, Amount = 100m, FcAmount = 100m, ExchangeRate = 1 });
            Assert.Equal(TzCommandError.OK, manager.SaveInvoice(invoice));
            return invoice;
        }

        /// <summary>LinkTransactionDocument of the PDF of 2026 (a copy of 2026.zip) to each booking or invoice given.</summary>
        private static void Link(IQueryManager session, string folder, IEnumerable<DataTable> documents)
        {
            foreach (DataTable document in documents)
            {
                File.Copy(Path.Combine(folder, "2026.zip"), Path.Combine(folder, "document.zip"), true);
                using (TzQuery reply = Send(session, TzCommand.LinkTransactionDocument, document, Path.Combine(folder, "document.zip")))
                    Assert.Equal(TzCommandError.OK, reply.Result);
            }
        }

        private static DataTable InvoiceDocument(Guid invoice)
        {
            return LedgerTests.Input("Transaction", "transactionID", Guid.Empty, "invoiceID", invoice, "withReplace", false);
        }

        /// <summary>
        /// The chart's client with booking 1 of 2026 and, in the next fiscal year 2027, booking 1 of
        /// 2027, a profile of the profile wizard (a local archive with a storage of the postings'
        /// documents), the documents 2026.zip and 2027.zip (a PDF of each year) and an empty zip of
        /// documents in a folder of the test, and the server's internal session logged on to the
        /// client as the automation logs on.
        /// </summary>
        internal static void WithDocuments(Action<StandInDatabase.RestClient, IQueryManager, FenvaVikAPI.Transaction[], string, string> test)
        {
            WithDocuments((manager, session, bookings, folder, profile, clientDB) => test(manager, session, bookings, folder, profile));
        }

        /// <summary>WithDocuments with the client's database.</summary>
        internal static void WithDocuments(Action<StandInDatabase.RestClient, IQueryManager, FenvaVikAPI.Transaction[], string, string, ObbenixDB> test)
        {
            LedgerTests.WithChart((manager, accounts, clientDB) =>
            {
                TzDataRow range = new TzDataRow(TzTable.NumRange);
                range[TzNumRangeFilter.StartNum].Value = 1;
                range[TzNumRangeFilter.CurrNum].Value = 1;
                range[TzNumRangeFilter.StopNum].Value = 99999;
                Assert.Equal(TzCommandError.OK, LedgerTests.Send(manager, TzCommand.NumRangeSave, range).Result);
                var bookings = new List<FenvaVikAPI.Transaction>();
                foreach (int year in new[] { 2026, 2027 })
                {
                    if (year == 2027)
                        Assert.Equal(TzCommandError.OK, manager.SaveFiscalYear(new FenvaVikAPI.FiscalYear { ID = -1, Name = "2027", DateFrom = new DateTime(2027, 1, 1), DateUntil = new DateTime(2027, 12, 31), DocDateFrom = new DateTime(2027, 1, 1), DocDateUntil = new DateTime(2027, 12, 31) }));
                    bookings.Add(LedgerTests.Booking(new DateTime(year, 2, 10),
                        new FenvaVikAPI.Posting { AccountFID = accounts["1000"], IsDebit = true, Amount = 100m, FcAmount = 100m },
                        new FenvaVikAPI.Posting { AccountFID = accounts["3000"], Amount = 100m, FcAmount = 100m }));
                    Assert.Equal(TzCommandError.OK, manager.SaveTransaction(bookings.Last()));
                }
                DMSManager dms = new DMSManager(null, string.Empty);
                dms.Activate(DMSType.Obbenix);
                DMSProfileSettings profile = dms.Providers[0].AddProfile();
                profile.TransactionSettings = profile.CreateTransactionSettings();
                string folder = Path.Combine(Path.GetTempPath(), "posting-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(Path.Combine(folder, "empty"));
                var server = global::JalraRex.TzServer.Instance;
                var session = (global::JalraRex.TzNetClient)typeof(global::JalraRex.TzServer).GetMethod("CreateNetClient", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(server, new object[] { null, true });
                try
                {
                    foreach (string year in new[] { "2026", "2027" })
                    {
                        File.WriteAllText(Path.Combine(folder, "receipt.pdf"), "%PDF " + year);
                        TzUtils.ZipFile(0, Path.Combine(folder, "receipt.pdf"), Path.Combine(folder, year + ".zip"));
                    }
                    TzUtils.ZipAll(0, new[] { Path.Combine(folder, "empty") }, Path.Combine(folder, "empty.zip"));
                    using (TzQuery reply = Send(session, TzCommand.Logon, LedgerTests.Input("Settings", "clientName", "Demo", "fiscalYearName", "")))
                        Assert.Equal(TzCommandError.OK, reply.Result);
                    test(manager, session, bookings.ToArray(), folder, dms.GetDMSManagerSettings(), clientDB);
                }
                finally
                {
                    session.Close();
                    Directory.Delete(folder, true);
                    if (Directory.Exists(Path.Combine(global::JalraRex.TzServer.Settings.Current.ArchivePath, "Demo")))
                        Directory.Delete(Path.Combine(global::JalraRex.TzServer.Settings.Current.ArchivePath, "Demo"), true);
                }
            });
        }

        /// <summary>The migration of the empty zip of documents into the profile's storages, as the migration dialog sends it.</summary>
        internal static TzCommandError Migrate(IQueryManager sender, string profile, string folder)
        {
            File.Copy(Path.Combine(folder, "empty.zip"), Path.Combine(folder, "docs.zip"), true);
            using (TzQuery reply = Send(sender, TzCommand.MigrateDocuments, LedgerTests.Input("Settings", "clientName", "Demo", "sourceManagerSettings", "", "targetMangerSettings", profile,
                "migratePayables", false, "migrateReceivables", false, "migrateTransaction", true), Path.Combine(folder, "docs.zip")))
                return reply.Result;
        }

        /// <summary>A command with its input table and, given a file, that file as its attachment ("documentFile", or "clientDocs" for a zip of documents).</summary>
        internal static TzQuery Send(IQueryManager sender, TzCommand cmd, DataTable input, string file = null)
        {
            using (TzQuery query = new TzQuery(cmd))
            {
                query.DS.Tables.Add(input);
                if (file != null)
                    query.Attachments.Add(new TzQueryAttachment(cmd == TzCommand.LinkTransactionDocument || cmd == TzCommand.GetTransactionDocument ? "documentFile" : "clientDocs", file, false));
                return sender.ProcessQuery(query, false, null);
            }
        }

        internal static DataTable Document(Guid booking)
        {
            return LedgerTests.Input("Transaction", "transactionID", booking, "invoiceID", Guid.Empty, "withReplace", false);
        }

        /// <summary>GetTransactionDocuments' input: a year's documents, every year's (showAll), those not linked (onlyNotLinked).</summary>
        private static DataTable Listing(string year, bool showAll, bool onlyNotLinked)
        {
            return LedgerTests.Input("Settings", "showAll", showAll, "onlyNotLinked", onlyNotLinked, "clientName", "Demo", "fiscalYearName", year, "fileSettings", "");
        }

        /// <summary>Every year's documents (GetTransactionDocuments with showAll) as year/number of their file settings.</summary>
        private static string[] EveryYear(IQueryManager session)
        {
            using (TzQuery reply = Send(session, TzCommand.GetTransactionDocuments, Listing("2026", true, false)))
            {
                Assert.Equal(TzCommandError.OK, reply.Result);
                return reply.DS.Tables["Transaction"].Rows.Cast<DataRow>().Select(r => global::RenvaVex.Settings.Deserialize<global::RenvaVex.ISettings>((string)r["fileSettings"]))
                    .Cast<IDMSTransactionFileSettings>().Select(d => d.FiscalYearName + "/" + d.DocNum).OrderBy(d => d).ToArray();
            }
        }

        /// <summary>The documents of the bookings as GetTransactionDocument sends them (a zip of each).</summary>
        internal static string[] Read(IQueryManager session, FenvaVikAPI.Transaction[] bookings, string folder)
        {
            return bookings.Select(booking =>
            {
                using (TzQuery reply = Send(session, TzCommand.GetTransactionDocument, Document(booking.ID)))
                    return File.ReadAllText(TzUtils.UnZipFile(reply.Attachments["documentFile"].filePath, Path.Combine(folder, "read", booking.ID.ToString()), false));
            }).ToArray();
        }

        /// <summary>The bookings' number, year, type, range, posting and document flag as the client's database holds them.</summary>
        private static string Bookings(StandInDatabase.RestClient manager)
        {
            Assert.Equal(TzCommandError.OK, manager.LoadTransactions());
            return string.Join(" | ", manager.Transactions.OrderBy(t => t.DocDate).Select(t => string.Join(",", t.DocNum, t[TzTransactionFilter.FiscalYearFID].Value, t[TzTransactionFilter.TransactionTypeFID].Value,
                t[TzTransactionFilter.NumRangeFID].Value, t[TzTransactionFilter.isPosted].Value, t[TzTransactionFilter.HasDocument].Value)));
        }

        /// <summary>A client's archive of a data set (ArchiveDataSet) holds the documents of a fiscal year whose name loses its slash in the folder's (2026/27: 202627).</summary>
        [Fact]
        public void ArchiveHoldsTheDocumentsOfAYearNamedWithASlash()
        {
            var settings = global::JalraRex.TzServer.Settings.Current;
            string archive = settings.ArchivePath;
            settings.ArchivePath = Path.Combine(Path.GetTempPath(), "archive-" + Guid.NewGuid().ToString("N"));
            try
            {
                string document = Path.Combine(settings.ArchivePath, "Demo", "202627", "1.zip");
                Directory.CreateDirectory(Path.GetDirectoryName(document));
                File.WriteAllText(document, "%PDF");
                var ds = new DataSet();
                ds.Tables.Add(LedgerTests.Input("FiscalYear", "fiscalYearID", 1, "name", "2026/27"));
                ds.Tables.Add(LedgerTests.Input("Transaction", "docNum", 1, "fiscalYearFID", 1));
                object[] args = { "Demo", ds, null };
                typeof(global::JalraRex.TzServer).Assembly.GetType("JalraRex.OnTransactionFileManager").GetMethod("ArchiveDataSet", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, args);
                Assert.Equal(new[] { document }, (List<string>)args[2]);
            }
            finally
            {
                Directory.Delete(settings.ArchivePath, true);
                settings.ArchivePath = archive;
            }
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
