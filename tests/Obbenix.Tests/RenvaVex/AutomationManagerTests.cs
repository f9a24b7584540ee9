using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Text;
using System.Threading;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using combit.ListLabel21;
using IxtaVik;
using JalraRex;
using Obbenix.Tests.JalraRex;
using Obbenix.Tests.SqlServerStandIn;
using RenvaVex;
using TelbeNix;
using Xunit;
using Manager = Obbenix.Tests.IxtaVik.TzBaseClientManagerTests.Manager;

namespace Obbenix.Tests.RenvaVex
{
	/// <summary>The running server's automation manager executes tasks in an internal session logged on to the task's client.</summary>
	public class AutomationManagerTests
	{
		/// <summary>The task run as the scheduler starts it (ExecuteAsync), waited for.</summary>
		private static void Run(TzServer server, AutomationTask task)
		{
			DateTime start = DateTime.Now;
			server.AutomationManager.ExecuteAsync(task);
			for (int i = 0; i < 600 && task.LastExecution < start; i++)
				Thread.Sleep(100);
		}

		/// <summary>A task of a client the server does not have is refused by its logon, before its action runs.</summary>
		[Fact]
		public void TaskOfAnUnknownClientIsRefused()
		{
			StandInDatabase.WithClientServer("chosen", "pw", true, "Demo", (server, clientDB) =>
			{
				var task = new AutomationTask(new PrintReportSettings { ReportCollectionID = 1, StorageID = Guid.NewGuid(), ReportName = "Balance" }) { Name = "Balance", ClientName = "Nobody" };
				server.AutomationManager.Execute(task);
				Assert.False(task.IsLastSuccessfull);
				Assert.Equal(TzLocalization.GetEnumText(TzCommandError.ClientNameNotFound), task.LastError);
				// So is a task of a fiscal year its client does not have.
				var yearTask = new AutomationTask(new PrintReportSettings { ReportCollectionID = 1, StorageID = Guid.NewGuid(), ReportName = "Balance" }) { Name = "Balance", ClientName = "Demo", FiscalYearName = "1999" };
				server.AutomationManager.Execute(yearTask);
				Assert.False(yearTask.IsLastSuccessfull);
				Assert.Equal(TzLocalization.GetEnumText(TzCommandError.NoClientFiscalYear), yearTask.LastError);
			});
		}

		/// <summary>
		/// A report print task of the client (its report collection in the task's report language, a
		/// report storage of the client's local document archive) runs the collection's report (passing
		/// over its file item), exports it as CSV and stores it in the archive under the task's report
		/// name. The agent's automation log (a system login) lists the run with its document: "Get File"
		/// brings it into the temp folder and starts it; once its file is gone it says the document
		/// could not be loaded.
		/// </summary>
		[Fact]
		public void ReportPrintTaskWritesItsFileIntoTheClientsArchive()
		{
			StandInDatabase.WithClientServer("chosen", "pw", true, "Demo", (server, clientDB) =>
			{
				ReportTests.SeedLedgerAndReport(clientDB);
				var profile = new ObbenixDMSSettings();
				IDMSReportFileSettings storage = profile.CreateReportSettings();
				profile.ReportSettings.Add(storage);
				var dms = new DMSManager(null);
				dms.Activate(DMSType.Obbenix, profile);
				string config = "<ObbenixConfig><PelvaTor.TzClientConfig><DMSManagerSettings value=\"" + SecurityElement.Escape(dms.GetDMSManagerSettings()) + "\" /></PelvaTor.TzClientConfig></ObbenixConfig>";
				byte[] blob = TzUtils.ZipWithNames((int)TzTypesSettings.CompressionLevel, new Dictionary<string, byte[]> { { "DATA", Encoding.UTF8.GetBytes(config) } });
				ReportTests.Exec(clientDB, "UPDATE Client SET Config = @p0, ClientConfig = @p1; UPDATE UserClient SET PermBookFI = 1", blob, (int)DMSType.Obbenix);
				// A file item of the collection (no report, filter -1) has no report to create.
				ReportTests.Exec(clientDB, "INSERT INTO ReportCollectionItem (reportCollectionFID, reportFID, reportFilterFID, filePath) VALUES (1, @p0, -1, 'Cover.pdf')", Guid.Empty);
				string archive = TzServer.Settings.Current.ArchivePath;
				TzServer.Settings.Current.ArchivePath = Path.Combine(Path.GetTempPath(), "archive-" + Guid.NewGuid().ToString("N"));
				try
				{
					string runs = Path.Combine(TzTypesSettings.LogDirectory, "Automation");
					if (Directory.Exists(runs))
						Directory.Delete(runs, true);
					var task = new AutomationTask(new PrintReportSettings { ReportCollectionID = 1, ReportLanguage = -1, StorageID = storage.ID, ReportName = "Month end", FileType = LlExportTarget.Csv }) { Name = "Month end", ClientName = "Demo" };
					Run(server, task);
					Assert.True(task.IsLastSuccessfull, task.LastError);
					string stored = Assert.Single(Directory.GetFiles(Path.Combine(TzServer.Settings.Current.ArchivePath, "Demo"), "Month end.*", SearchOption.AllDirectories));
					string csv = TzUtils.UnZipFile(stored, Path.Combine(Path.GetDirectoryName(stored), "unzipped"), false);
					Assert.Equal("Month end.csv", Path.GetFileName(csv));
					Assert.Contains(File.ReadAllLines(csv), line => line.Contains("Bank") && line.Contains("1234"));

					Manager.Address = "127.0.0.1:" + TzServer.Settings.Current.ServerPort;
					using (var agent = new Manager { LoginName = TzServer.Settings.Current.SysLogin, IsSysLogin = true })
					using (var host = new Form())
					using (var log = new AutomationLogControl(agent))
					{
						Assert.True(agent.Login(null, true), agent.LoginMsg);
						host.Controls.Add(log);
						host.Show();
						log.RefreshLogs();
						var grid = (DataGridView)log.Controls.Find("gridLog", true)[0].Controls[0];
						Func<DataGridViewRow> run = () => grid.Rows.Cast<DataGridViewRow>().SingleOrDefault(r => ((AutomationLogEntry)((global::PelriDor.TzRow)r.Tag).Tag).TaskName == "Month end");
						Assert.True(SpinWait.SpinUntil(() => { Application.DoEvents(); return run() != null; }, TimeSpan.FromSeconds(20)));
						MethodInfo click = typeof(DataGridView).GetMethod("OnCellContentClick", BindingFlags.Instance | BindingFlags.NonPublic);
						Action getFile = () => click.Invoke(grid, new object[] { new DataGridViewCellEventArgs(grid.Columns["execute"].Index, run().Index) });
						string opened = Path.Combine(TzTypesSettings.GetTempDirectory(), "Month end.csv");
						File.Delete(opened);
						// Mono starts no document file (Process.Start throws Win32Exception): its copy is what is left to see.
						try { Assert.Empty(global::Obbenix.Tests.AlmeDex.TzFormMainTests.Answer(getFile)); } catch (TargetInvocationException ex) when (ex.InnerException is Win32Exception) { }
						Assert.Equal(File.ReadAllText(csv), File.ReadAllText(opened));
						File.Delete(stored);
						Assert.Equal(new[] { "The document could not be loaded." }, global::Obbenix.Tests.AlmeDex.TzFormMainTests.Answer(getFile).Select(t => t.Trim()));
					}
				}
				finally
				{
					if (Directory.Exists(TzServer.Settings.Current.ArchivePath))
						Directory.Delete(TzServer.Settings.Current.ArchivePath, true);
					TzServer.Settings.Current.ArchivePath = archive;
				}
			});
		}

		/// <summary>
		/// A Reindex/Shrink task of all databases (the automation page's DBRebuildIndexesSettings)
		/// rebuilds the indexes of the client database and shrinks it through the server's database
		/// job (SQLServerQueries.ReindexShrinkDB).
		/// </summary>
		[Fact]
		public void ReindexShrinkTaskRebuildsAndShrinksTheDatabases()
		{
			StandInDatabase.WithClientServer("chosen", "pw", true, "Demo", (server, clientDB) =>
			{
				var task = new AutomationTask(new DBRebuildIndexesSettings { AllDatabases = true }) { Name = "Reindex" };
				Run(server, task);
				Assert.True(task.IsLastSuccessfull, task.LastError);
			});
		}

		/// <summary>
		/// A database backup task runs in the server's internal session without a client and hands its
		/// databases to the server's database job (Script_ExecInObbenixService), which backs up each
		/// one through SMO into the SQL Server's backup folder (none is chosen): the stand-in's copy
		/// of the database.
		/// </summary>
		[Fact]
		public void BackupTaskBacksTheDatabaseUp()
		{
			StandInDatabase.WithClientServer("chosen", "pw", true, "Demo", (server, clientDB) =>
			{
				var task = new AutomationTask(new DBBackupSettings { AllDatabases = false, DataBases = { clientDB.ID } }) { Name = "Backup" };
				Run(server, task);
				Assert.True(task.IsLastSuccessfull, task.LastError);
				object folder = global::Obbenix.Tests.Receivables.Books.Scalar(clientDB, "DECLARE @path NVARCHAR(4000) EXEC master.dbo.xp_instance_regread N'HKEY_LOCAL_MACHINE', N'Software\\Microsoft\\MSSQLServer\\MSSQLServer', N'BackupDirectory', @path OUTPUT SELECT @path");
				Assert.Single(Directory.GetFiles((string)folder, clientDB.Database + "_*.bak"));
			});
		}

		/// <summary>A tasks file that cannot be read at the start is kept beside it (.bak), as the next save overwrites it.</summary>
		[Fact]
		public void UnreadableTasksFileIsKept()
		{
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
			File.WriteAllText(path, "<ArrayOfAutomationTask><AutomationTask>");
			try
			{
				Assert.True(new AutomationManager(false).LoadFromFile(path));
				Assert.Equal("<ArrayOfAutomationTask><AutomationTask>", File.ReadAllText(path + ".bak"));
			}
			finally
			{
				File.Delete(path);
				File.Delete(path + ".bak");
			}
		}
	}
}
