using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using IxtaVik;
using JalraRex;
using JalraRex.MasterDB;
using Obbenix.Tests.SqlServerStandIn;
using Xunit;

namespace Obbenix.Tests.JalraRex
{
    public class TzServerSessionTests
    {
        internal class Settings : TzClientManagerSettings
        {
            public override string LoginApp { get { return "Test"; } }
            public override SettingsKind Type { get { return SettingsKind.Server; } }
            protected override string SettingsPath { get { return null; } }
        }

        /// <summary>A client session of the server at Address.</summary>
        internal class Manager : TzBaseClientManager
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
            ObbenixInstance instance = TzServer.Settings.Current;
            string serverIP = instance.ServerIP;
            ushort serverPort = instance.ServerPort;
            StandInDatabase.WithMasterServer(() =>
            {
                MasterDBContextFactory.CreateDatabase();
                using (var db = MasterDBContext.Create())
                {
                    db.UserGroup.Add(new UserGroup { name = "Administrator", sar = "rights", isSystem = true, syncTime = DateTime.Now });
                    db.UserAccount.Add(new UserAccount { login = "TopUser", name = "Top", userGroupName = "Administrator", syncTime = DateTime.Now, currLocLanguageFID = 1 });
                    db.SaveChanges();
                }

                instance.ServerIP = "127.0.0.1";
                instance.ServerPort = FreePort();
                try
                {
                    using (var server = new TzServer(true))
                    {
                        server.Start();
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
                    }
                }
                finally
                {
                    instance.ServerIP = serverIP;
                    instance.ServerPort = serverPort;
                }
            });
        }

        /// <summary>
        /// A user of the administrators logged in without a current client is refused a client
        /// command (the accounts) but may run an administration command (the users' list).
        /// </summary>
        [Fact]
        public void UserWithoutClientIsRefusedClientCommandsButNotAdministration()
        {
            ObbenixInstance instance = TzServer.Settings.Current;
            string serverIP = instance.ServerIP;
            ushort serverPort = instance.ServerPort;
            StandInDatabase.WithMasterServer(() =>
            {
                MasterDBContextFactory.CreateDatabase();
                byte[] salt = { 1, 2, 3, 4 };
                using (var db = MasterDBContext.Create())
                {
                    db.UserGroup.Add(new UserGroup { name = "Administrator", sar = new SaR().SetAdminRights().SarToString(), isSystem = true, syncTime = DateTime.Now });
                    db.UserAccount.Add(new UserAccount { login = "admin", name = "Admin", userGroupName = "Administrator", isObbenixUser = true, salt = salt, passHash = TzUtils.getHashSHA256("admin" + "pw", salt), syncTime = DateTime.Now, currLocLanguageFID = 1 });
                    db.SaveChanges();
                }
                instance.ServerIP = "127.0.0.1";
                instance.ServerPort = FreePort();
                try
                {
                    using (var server = new TzServer(true))
                    {
                        server.Start();
                        Manager.Address = "127.0.0.1:" + instance.ServerPort;
                        using (var manager = new Manager())
                        {
                            manager.LoginName = "admin";
                            manager.Settings.Password = "pw";
                            Assert.True(manager.Login(null, true), manager.LoginMsg);
                            using (TzQuery reply = manager.ProcessQuery(new TzQuery(TzCommand.GetAccounts) { Empty = true }, false))
                                Assert.Equal(TzCommandError.tzNoClientForThisUser, reply.Result);
                            using (TzQuery reply = manager.ProcessQuery(new TzQuery(TzCommand.GetObbenixUsers) { Empty = true }, false))
                                Assert.Equal(TzCommandError.OK, reply.Result);
                        }
                    }
                }
                finally
                {
                    instance.ServerIP = serverIP;
                    instance.ServerPort = serverPort;
                }
            });
        }

        /// <summary>
        /// At its start the server reads the schema version of each database of its instance; an
        /// up-to-date database is then checked, so that sessions may work on it.
        /// </summary>
        [Fact]
        public void ServerStartChecksItsUpToDateDatabase()
        {
            StandInDatabase.WithMasterServer(() => StandInDatabase.With(cs =>
            {
                MasterDBContextFactory.CreateDatabase();
                string version;
                using (var cn = new SqlConnection(cs))
                {
                    cn.Open();
                    version = StandInDatabase.CreateSchema(cn);
                }
                var builder = new SqlConnectionStringBuilder(cs);
                var db = new ObbenixDB { Instance = builder.DataSource, Database = builder.InitialCatalog, Login = builder.UserID, Password = builder.Password };
                ObbenixInstance instance = TzServer.Settings.Current;
                ushort serverPort = instance.ServerPort;
                instance.DBSettings.AddDB(db, false);
                instance.ServerPort = FreePort();
                try
                {
                    Assert.True(instance.DBSettings.GetDB(db.ID).IsCheckNeeded);
                    using (var server = new TzServer(true))
                        server.Start();
                    ObbenixDB entry = instance.DBSettings.GetDB(db.ID);
                    Assert.False(entry.IsCheckNeeded, entry.Message);
                    Assert.False(entry.IsUpdateNeeded);
                    Assert.Equal(version, entry.dbVersion.ToString());
                }
                finally
                {
                    instance.DBSettings.RemoveDB(instance.DBSettings.GetDB(db.ID));
                    instance.ServerPort = serverPort;
                    SqlConnection.ClearAllPools();
                }
            }));
        }

        internal static ushort FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return (ushort)port;
        }
    }
}
