using System;
using System.IO;
using System.Linq;
using IxtaVik;
using JalraRex;
using JalraRex.MasterDB;
using Obbenix.Tests.SqlServerStandIn;
using Xunit;

namespace Obbenix.Tests.JalraRex
{
    public class MasterDBTests
    {
        /// <summary>
        /// The server's first start (no master database yet, as from the README's steps) makes the
        /// master database and its default user groups, the first administrator's among them.
        /// </summary>
        [Fact]
        public void FirstStartMakesTheMasterDatabaseWithItsDefaultGroups()
        {
            ObbenixInstance instance = TzServer.Settings.Current;
            string serverIP = instance.ServerIP;
            ushort serverPort = instance.ServerPort;
            StandInDatabase.WithMasterServer(() =>
            {
                instance.ServerIP = "127.0.0.1";
                instance.ServerPort = TzServerSessionTests.FreePort();
                // As in a new server process, which checks (here: makes) its master database once.
                typeof(TzSQLHelper).GetField("_isInitMode", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
                try
                {
                    using (var server = new TzServer(true))
                        server.Start();
                    using (var db = MasterDBContext.Create())
                        Assert.Equal(new[] { "Administrator", "Guest", "Power User" }, db.UserGroup.Select(g => g.name).OrderBy(n => n).ToArray());
                }
                finally
                {
                    instance.ServerIP = serverIP;
                    instance.ServerPort = serverPort;
                }
            });
        }

        /// <summary>
        /// A group of a client database that the master has not, checked at a server start after
        /// the first setup, comes into the master without rights, as its database copy is left.
        /// </summary>
        [Fact]
        public void NewGroupOfADatabaseComesIntoTheMasterWithoutRights()
        {
            typeof(TzSQLHelper).GetField("_isInitMode", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            StandInDatabase.WithClientServer("admin", "pw", false, "Demo", (server, clientDB) =>
            {
                using (var db = MasterDBContext.Create())
                    Assert.Equal("", db.UserGroup.Find("Clerks").sar ?? "");
            }, "INSERT INTO UserGroup (Name, Sar, syncTime) VALUES ('Clerks', '" + new SaR().SetAdminRights().SarToString() + "', '2026-01-01')");
        }

        /// <summary>
        /// Logins cached at once by several sessions for a database none of them was cached for yet
        /// are all kept in its cache.
        /// </summary>
        [Fact]
        public void LoginsCachedAtOnceForADatabaseAreAllKept()
        {
            StandInDatabase.WithClientServer("chosen", "pw", true, "Demo", (server, clientDB) =>
            {
                var helper = new TzSQLHelper(null);
                for (int round = 0; round < 200; round++)
                {
                    string dbID = "db" + round;
                    helper.UseUserGroup(new UserGroup(helper.FindUserGroup("Administrator")), dbID, 1);
                    var start = new System.Threading.Barrier(4);
                    System.Threading.Tasks.Task.WaitAll(Enumerable.Range(0, 4).Select(i => System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        start.SignalAndWait();
                        helper.UseUser(new UserAccount { login = "u" + i, userGroupName = "Administrator" }, dbID, i + 1);
                    }, System.Threading.Tasks.TaskCreationOptions.LongRunning)).ToArray());
                    Assert.All(Enumerable.Range(0, 4), i => Assert.True(helper.UserExist("u" + i, dbID)));
                }
            });
        }

        [Fact]
        public void MasterDatabaseKeepsUsersWithTheirGroupThroughEntityFramework()
        {
            StandInDatabase.WithMasterServer(() =>
            {
                Assert.Throws<System.Data.SqlServerCe.SqlCeException>(() => MasterDBContext.Create());
                MasterDBContextFactory.CreateDatabase();
                Assert.Equal(MasterDBContextFactory.DatabaseName, File.ReadAllText(TzTypesSettings.MasterDBFilePath));

                DateTime now = new DateTime(2026, 12, 13, 10, 0, 0);
                using (var db = MasterDBContext.Create())
                {
                    db.UserGroup.Add(new UserGroup { name = "Administrator", sar = "rights", isSystem = true, syncTime = now });
                    db.UserAccount.Add(new UserAccount { login = "TopUser", name = "Top", userGroupName = "Administrator", syncTime = now, currLocLanguageFID = 1 });
                    db.SaveChanges();
                }
                using (var db = MasterDBContext.Create())
                {
                    UserAccount top = db.UserAccount.Include("UserGroup").Single();
                    Assert.Equal("TopUser", top.login);
                    Assert.Equal("rights", top.UserGroup.sar);
                    Assert.True(top.IsAdmin);
                    top.isInactive = true;
                    db.SaveChanges();
                    Assert.False(db.UserAccount.Any(u => !u.isInactive));
                    db.UserAccount.Remove(db.UserAccount.Find("TopUser"));
                    db.SaveChanges();
                    Assert.Equal(0, db.UserAccount.Count());
                }

                // A group read by name (no list loaded) and deleted is gone from the cache, so it can be made again.
                var groups = new UserGroupService(new UserAccountService());
                Assert.Equal(TzCommandError.Ok, groups.NewUserGroup(new UserGroup { name = "Sales", sar = "rights", syncTime = now }));
                Assert.NotNull(groups.GetUserGroup("Sales"));
                groups.DeleteUserGroup(new UserGroup { name = "Sales" });
                Assert.Null(groups.GetUserGroup("Sales"));
                Assert.Equal(TzCommandError.Ok, groups.NewUserGroup(new UserGroup { name = "Sales", sar = "rights", syncTime = now }));
            });
        }
    }
}
