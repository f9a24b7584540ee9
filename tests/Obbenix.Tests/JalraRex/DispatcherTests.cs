using System.Data;
using IxtaVik;
using Obbenix.Tests.SqlServerStandIn;
using Xunit;

namespace Obbenix.Tests.JalraRex
{
    /// <summary>
    /// Commands of a session with a chosen client reach their handlers through the dispatcher, with
    /// the client database open, one way a handler is reached each.
    /// </summary>
    public class DispatcherTests
    {
        /// <summary>The partners (PartnerGet) from the master data class OnMDPartner's bllGet.</summary>
        [Fact]
        public void MasterDataClassAnswersItsClassNamedCommand()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
                Assert.Equal(TzCommandError.OK, manager.LoadPartners()));
        }

        /// <summary>The countries (GetCountries) from the handler the session's TzCountryCmdPlugin registered.</summary>
        [Fact]
        public void PluginAnswersTheCommandItRegistered()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
                Assert.Equal(TzCommandError.OK, manager.LoadCountries()));
        }

        /// <summary>The parties (LoadParties) from OnPartyCommon's static bllLoadParties.</summary>
        [Fact]
        public void StaticBusinessHandlerAnswersItsCommand()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
                Assert.Equal(TzCommandError.OK, manager.LoadParties()));
        }

        /// <summary>The client's automation tasks (AutomationGetTasks in client mode) from OnAutomation.bllGetTasks, named with its class.</summary>
        [Fact]
        public void AutomationHandlerAnswersTheClientsTasks()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                using (TzQuery query = new TzQuery(TzCommand.AutomationGetTasks))
                {
                    DataTable settings = query.DS.Tables.Add("Settings");
                    settings.Columns.Add("clientMode", typeof(bool));
                    settings.Rows.Add(true);
                    using (TzQuery reply = manager.ProcessQuery(query, false))
                    {
                        Assert.Equal(TzCommandError.OK, reply.Result);
                        Assert.Equal(1, reply.DS.Tables["Tasks"].Rows.Count);
                    }
                }
            });
        }
    }
}
