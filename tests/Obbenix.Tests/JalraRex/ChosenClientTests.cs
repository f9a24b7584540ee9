using System;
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
    }
}
