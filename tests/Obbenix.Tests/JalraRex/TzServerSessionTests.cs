using System;
using System.Data;
using System.Linq;
using IxtaVik;
using JalraRex;
using JalraRex.MasterDB;
using Xunit;

namespace Obbenix.Tests.JalraRex
{
    public class TzServerSessionTests
    {
        private class Settings : TzClientManagerSettings
        {
            public override string LoginApp { get { return "Test"; } }
            public override SettingsKind Type { get { return SettingsKind.Server; } }
            protected override string SettingsPath { get { return null; } }
        }

        private class Manager : TzBaseClientManager
        {
            public static string Address;
            protected override TzClientManagerSettings OnCreateSettings() { return new Settings { ServerAddress = Address }; }
        }

        /// <summary>
        /// The server listens on its instance's port; a client connects over TCP, logs in as the
        /// instance's system user and asks for the users: ProcessMethod hands the command to
        /// bllGetObbenixUsers, which reads them from the master database on the SQL Server stand-in.
        /// </summary>
        [Fact]
        public void SystemLoginOverTcpGetsTheUsersOfTheMasterDatabaseThroughItsHandler()
        {
            RunningServer.With((server, instance) =>
            {
                using (var db = MasterDBContext.Create())
                {
                    db.UserGroup.Add(new UserGroup { name = "Administrator", sar = "rights", isSystem = true, syncTime = DateTime.Now });
                    db.UserAccount.Add(new UserAccount { login = "TopUser", name = "Top", userGroupName = "Administrator", syncTime = DateTime.Now, currLocLanguageFID = 1 });
                    db.SaveChanges();
                }

                Manager.Address = "127.0.0.1:" + instance.ServerPort;
                using (var manager = new Manager())
                {
                    manager.LoginName = instance.SysLogin;
                    manager.Settings.Password = instance.SysPassword;
                    manager.IsSysLogin = true;
                    Assert.True(manager.Login(null, true), manager.LoginMsg);
                    using (TzQuery reply = manager.ProcessQuery(new TzQuery(TzCommand.GetObbenixUsers) { Empty = true }, false))
                    {
                        Assert.Equal(TzCommandError.OK, reply.Result);
                        // The master database's user, offline, and this session of the system user.
                        var rows = reply.DS.Tables[TzTableProvider.Instance.GetTableName(TzTable.UserAccount)].Rows.Cast<DataRow>().ToList();
                        Assert.Equal(2, rows.Count);
                        Assert.False(Convert.ToBoolean(rows.Single(r => (string)r["login"] == "TopUser")["IsLogined"]));
                        DataRow sys = rows.Single(r => (string)r["login"] == instance.SysLogin);
                        Assert.True(Convert.ToBoolean(sys["IsSystem"]));
                        Assert.True(Convert.ToBoolean(sys["IsLogined"]));
                    }
                }
            });
        }
    }
}
