using System;
using IxtaVik;
using Obbenix.Tests.SqlServerStandIn;
using RenvaVex;
using Xunit;

namespace Obbenix.Tests.RenvaVex
{
	/// <summary>The running server's automation manager executes tasks in an internal session logged on to the task's client.</summary>
	public class AutomationManagerTests
	{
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
	}
}
