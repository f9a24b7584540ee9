using System;
using System.Collections.Generic;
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
            /// <summary>The application the sessions log in as.</summary>
            public static string App = "Test";
            public override string LoginApp { get { return App; } }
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
        /// It then removes a named instance with its database (RemoveObbenixInstance).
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
                            // A named instance with its database on the stand-in, removed with it (RemoveObbenixInstance, removeDB).
                            var master = new SqlConnectionStringBuilder { DataSource = TzTypesSettings.SqlInstance, InitialCatalog = "master", UserID = "sa", Password = "-", Pooling = false };
                            Func<int> t15 = () =>
                            {
                                using (var cn = new SqlConnection(master.ToString()))
                                {
                                    cn.Open();
                                    return Convert.ToInt32(new SqlCommand("SELECT COUNT(*) FROM master.dbo.sysdatabases WHERE name = 'T15'", cn).ExecuteScalar());
                                }
                            };
                            using (var cn = new SqlConnection(master.ToString()))
                            {
                                cn.Open();
                                new SqlCommand("CREATE DATABASE T15", cn).ExecuteNonQuery();
                            }
                            var named = new ObbenixInstance("T15", true);
                            named.DBSettings.AddDB(new ObbenixDB { Instance = TzTypesSettings.SqlInstance, Database = "T15", Login = "sa", Password = "-" }, false);
                            TzServer.Settings.Instances.Add(named);
                            Assert.Equal(1, t15());
                            using (TzQuery query = new TzQuery(TzCommand.RemoveObbenixInstance))
                            {
                                DataTable table = query.DS.Tables.Add("Instance");
                                table.Columns.Add("name", typeof(string));
                                table.Columns.Add("removeDB", typeof(bool));
                                table.Columns.Add("removeFiles", typeof(bool));
                                table.Rows.Add("T15", true, false);
                                using (TzQuery reply = manager.ProcessQuery(query, false))
                                    Assert.Equal(TzCommandError.OK, reply.Result);
                            }
                            Assert.Null(TzServer.Settings["T15"]);
                            Assert.Equal(0, t15());
                        }
                        // A system password that differs only in letter case is refused.
                        string sysPassword = instance.SysPassword;
                        instance.SysPassword = "Sys" + sysPassword;
                        try
                        {
                            using (var other = new Manager())
                            {
                                other.LoginName = instance.SysLogin;
                                other.Settings.Password = instance.SysPassword.ToUpper();
                                other.IsSysLogin = true;
                                Assert.False(other.Login(null, true));
                            }
                        }
                        finally
                        {
                            instance.SysPassword = sysPassword;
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

        /// <summary>
        /// A client's pass key (SetClientPass) is asked for when a desktop session chooses the client: the
        /// server sends VerifyClientPass and waits; a wrong key is asked for again (error set) and, the
        /// question cancelled, the choice is refused; the right key lets it on to the licence check of
        /// custom clients, which refuses it. Without a pass key the client is chosen behind that check
        /// (StandInDatabase.ChooseClient); VerifyClient stamps its verified version, SetDefault writes a
        /// default of the client, and GeneratePasskey answers the user's pass key (the client database's user
        /// older than the master's, so that the server syncs it).
        /// </summary>
        [Fact]
        public void ClientPassKeyIsAskedForWhenTheClientIsChosen()
        {
            StandInDatabase.WithClientServer("desk", "pw", false, "Demo", (server, clientDB) =>
            {
                Manager.Address = "127.0.0.1:" + TzServer.Settings.Current.ServerPort;
                Settings.App = TzTypesSettings.PelvaTorAppID;
                try
                {
                    using (var manager = new Manager())
                    {
                        manager.LoginName = "desk";
                        manager.Settings.Password = "pw";
                        Assert.True(manager.Login(null, true), manager.LoginMsg);
                        Guid guid = (Guid)Sql(clientDB, "SELECT Guid FROM Client");
                        Func<TzCommand, DataTable, TzCommandError> send = (cmd, table) =>
                        {
                            using (TzQuery query = new TzQuery(cmd))
                            {
                                query.DS.Tables.Add(table);
                                using (TzQuery reply = manager.ProcessQuery(query, false))
                                    return reply.Result;
                            }
                        };
                        Func<string, object[], DataTable> input = (name, columns) =>
                        {
                            DataTable table = new DataTable(name);
                            for (int i = 0; i < columns.Length; i += 2)
                                table.Columns.Add((string)columns[i], columns[i + 1].GetType());
                            table.Rows.Add(Enumerable.Range(0, columns.Length / 2).Select(i => columns[2 * i + 1]).ToArray());
                            return table;
                        };
                        Assert.Equal(TzCommandError.OK, send(TzCommand.SetClientPass, input("Client", new object[] { "clientGUID", guid, "passKey", "geheim" })));
                        var asked = new List<bool>();
                        var answers = new Queue<string>(new[] { "falsch", null, "geheim" });
                        manager.SystemQueryProcessed += query =>
                        {
                            if (query.Cmd != TzCommand.VerifyClientPass)
                                return;
                            asked.Add((bool)query.DS.Tables["Data"].Rows[0]["error"]);
                            string key = answers.Dequeue();
                            var answer = new TzQuery(TzCommand.GetReadVerifyPassKeyCommand) { Result = key == null ? TzCommandError.tzAbort : TzCommandError.OK };
                            answer.DS.Tables.Add(input("Data", new object[] { "passKey", key ?? "" }));
                            manager.SendQueryAsync(null, answer, reply => { });
                        };
                        Assert.Equal(TzCommandError.SQLOperationAborted, send(TzCommand.SetGlobalClient, input("Current", new object[] { "currClientGUID", guid })));
                        Assert.Equal(TzCommandError.LICENSE_NO_LICENSE, send(TzCommand.SetGlobalClient, input("Current", new object[] { "currClientGUID", guid })));
                        Assert.Equal(new[] { false, true, false }, asked);

                        Assert.Equal(TzCommandError.OK, send(TzCommand.SetClientPass, input("Client", new object[] { "clientGUID", guid, "passKey", "" })));
                        StandInDatabase.ChooseClient(server, "desk");
                        Assert.Equal(TzCommandError.OK, send(TzCommand.VerifyClient, input("VerifySettings", new object[] { "toVerify", false })));
                        Assert.Equal(TzUtils.GetFileVersion(), Sql(clientDB, "SELECT LASTVERIFYVERSION FROM Client"));
                        Assert.Equal(TzCommandError.OK, send(TzCommand.SetDefault, input(TzTableProvider.Instance.GetTableName(TzTable.DEFAULT), new object[] { "defEnum", (int)TzIsDefaultFilter.CountryFID, "defTable", (int)TzTable.DEFAULT, "defValue", 7 })));
                        Assert.Equal(7, Sql(clientDB, "SELECT CountryFID FROM IsDefault"));
                        using (TzQuery query = new TzQuery(TzCommand.GeneratePasskey))
                        {
                            query.DS.Tables.Add(input(TzTableProvider.Instance.GetTableName(TzTable.GlobalLogin), new object[] { "userName", "desk", "password", "pw", "isSysLogin", false, "installationCode", "abc" }));
                            using (TzQuery reply = manager.ProcessQuery(query, false))
                            {
                                Assert.Equal(TzCommandError.OK, reply.Result);
                                Assert.NotEmpty((string)reply.DS.Tables["PassKey"].Rows[0]["passkey"]);
                            }
                        }
                    }
                }
                finally
                {
                    Settings.App = "Test";
                }
            }, "UPDATE UserAccount SET SyncTime = '2025-01-01'");
        }

        private static object Sql(ObbenixDB db, string sql)
        {
            var cs = new SqlConnectionStringBuilder { DataSource = db.Instance, InitialCatalog = db.Database, UserID = db.Login, Password = db.Password, Pooling = false };
            using (var cn = new SqlConnection(cs.ToString()))
            {
                cn.Open();
                return new SqlCommand(sql, cn).ExecuteScalar();
            }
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
