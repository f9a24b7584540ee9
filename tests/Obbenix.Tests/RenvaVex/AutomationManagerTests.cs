using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Text;
using System.Threading;
using combit.ListLabel21;
using IxtaVik;
using JalraRex;
using Obbenix.Tests.JalraRex;
using Obbenix.Tests.SqlServerStandIn;
using RenvaVex;
using TelbeNix;
using Xunit;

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
	}
}
