using System;
using System.Collections.Generic;
using System.Linq;
using RenvaVex;
using TelbeNix;
using Xunit;

namespace Obbenix.Tests.RenvaVex
{
    public class AutomationTaskSettingsTests
    {
        [Fact]
        public void SavedTasksReadBackWithTheirActionSettings()
        {
            var id = Guid.NewGuid();
            var tasks = new List<AutomationTask>
            {
                new AutomationTask(new SyncCurrencySettings { IsDailyRate = true }) { Name = "Rates", ClientName = "Muster AG", ID = id, Frequency = TaskFrequency.Weekly },
                new AutomationTask(new DBBackupSettings { AllDatabases = false, DropAllUsers = true, DataBases = { "Main", "Archive" } }),
                new AutomationTask(new BackupDBSettingsSettings { BackupFilePath = @"C:\b\db.xml", Password = "s3cret", Encrypt = true }),
            };

            string xml = AutomationHelper.SaveTasks(tasks);
            Assert.DoesNotContain("s3cret", xml);

            List<AutomationTask> loaded = AutomationHelper.LoadTasks(xml);

            Assert.Equal(3, loaded.Count);
            Assert.Equal(("Rates", "Muster AG", id, TaskFrequency.Weekly), (loaded[0].Name, loaded[0].ClientName, loaded[0].ID, loaded[0].Frequency));
            Assert.True(Assert.IsType<SyncCurrencySettings>(loaded[0].Settings).IsDailyRate);
            var backup = Assert.IsType<DBBackupSettings>(loaded[1].Settings);
            Assert.Equal((false, true, ActionType.DatabaseBackup), (backup.AllDatabases, backup.DropAllUsers, backup.ActionType));
            Assert.Equal(new[] { "Main", "Archive" }, backup.DataBases);
            var dbSettings = Assert.IsType<BackupDBSettingsSettings>(loaded[2].Settings);
            Assert.Equal((@"C:\b\db.xml", "s3cret", true), (dbSettings.BackupFilePath, dbSettings.Password, dbSettings.Encrypt));
            Assert.Equal(TaskFrequency.Manual, loaded[2].Frequency);
        }

        [Fact]
        public void ProfileFileSettingsListReadsBackEachKind()
        {
            var profile = new ObbenixDMSSettings();
            var transaction = (LocalDMSTransactionFileSettings)profile.CreateTransactionSettings();
            transaction.FileParts.AddRange(new[] { "Muster AG", "2024" });
            profile.TransactionSettings = transaction;
            profile.ReportSettings.Add(profile.CreateReportSettings());

            var copy = new ObbenixDMSSettings();
            copy.FilesSettingsFromXML(profile.FilesSettingsToXML());

            var readTransaction = Assert.IsType<LocalDMSTransactionFileSettings>(copy.TransactionSettings);
            Assert.Equal(new[] { "Muster AG", "2024" }, readTransaction.FileParts);
            Assert.Equal(transaction.ID, readTransaction.ID);
            Assert.IsType<LocalDMSReportFileSettings>(copy.ReportSettings.Single());
            Assert.Null(copy.ReceivablesSettings);
        }

        public class HookedSettings : Settings
        {
            public string Name { get; set; }
            public string Hooks = "";
            protected override void OnBeforeSerialize() { Hooks += "before;"; }
            protected override void OnAfterDeserialize() { Hooks += "after;" + Name; }
        }

        /// <summary>
        /// A settings object's hooks run before it is written and after it is read, through
        /// Settings.Serialize/Deserialize (inside their wrapper) as through the XML serializer.
        /// </summary>
        [Fact]
        public void HooksRunBeforeWritingAndAfterReading()
        {
            var settings = new HookedSettings { Name = "A" };
            var read = Settings.Deserialize<HookedSettings>(Settings.Serialize(settings));
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(HookedSettings));
            var xml = new System.IO.StringWriter();
            serializer.Serialize(xml, settings);
            var direct = (HookedSettings)serializer.Deserialize(new System.IO.StringReader(xml.ToString()));
            Assert.Equal(("before;before;", "after;A", "after;A"), (settings.Hooks, read.Hooks, direct.Hooks));
        }
    }
}
