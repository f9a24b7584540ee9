using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using IxtaVik;
using JalraRex;
using JalraRex.MasterDB;
using SqlServerStandIn;
using Xunit;

namespace Obbenix.Tests.SqlServerStandIn
{
    /// <summary>A new database "Books" on an in-process stand-in on a free port, removed after the test.</summary>
    internal static class StandInDatabase
    {
        internal static void With(Action<string> test)
        {
            string data = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N"));
            try
            {
                using (var server = new TdsServer(0, data))
                {
                    server.Start();
                    var cs = new SqlConnectionStringBuilder { DataSource = "127.0.0.1," + server.Port, InitialCatalog = "master", UserID = "sa", Password = "-", Pooling = false };
                    using (var cn = new SqlConnection(cs.ToString()))
                    {
                        cn.Open();
                        new SqlCommand("CREATE DATABASE Books", cn).ExecuteNonQuery();
                    }
                    cs.InitialCatalog = "Books";
                    test(cs.ToString());
                }
            }
            finally
            {
                Directory.Delete(data, true);
            }
        }

        /// <summary>The suite's schema scripts run on the database, which then holds their newest version; it is returned.</summary>
        internal static string CreateSchema(SqlConnection cn)
        {
            string version = TzServer.GetScriptFiles(null).Last().Version.ToString();
            foreach (TzScriptFile script in TzServer.GetScriptFiles(null))
                foreach (string command in Regex.Split(script.SqlScript, "GO").Where(c => c.Trim().Length > 0))
                    new SqlCommand(command, cn).ExecuteNonQuery();
            new SqlCommand("UPDATE DBInfo SET dbVersion = @version", cn) { Parameters = { new SqlParameter("@version", version) } }.ExecuteNonQuery();
            return version;
        }

        /// <summary>
        /// A stand-in on a free port as the SQL Server of the master database (TzTypesSettings),
        /// the master database's files removed and the settings put back after the test.
        /// </summary>
        internal static void WithMasterServer(Action test)
        {
            string data = Path.Combine(Path.GetTempPath(), "master-" + Guid.NewGuid().ToString("N"));
            bool portable = TzTypesSettings.IsPortable;
            string instance = TzTypesSettings.SqlInstance, user = TzTypesSettings.saUser, password = TzTypesSettings.saPassword;
            try
            {
                using (var server = new TdsServer(0, data))
                {
                    server.Start();
                    TzTypesSettings.IsPortable = true;
                    TzTypesSettings.SqlInstance = "127.0.0.1," + server.Port;
                    TzTypesSettings.saUser = "sa";
                    TzTypesSettings.saPassword = "-";
                    try
                    {
                        test();
                    }
                    finally
                    {
                        // The server's user and group services cache the master's rows for the process: they go with this master database.
                        try { new TzSQLHelper(null).UserService.DeleteAll(); new TzSQLHelper(null).UserGroupService.DeleteAll(); } catch (SqlException) { }
                    }
                }
            }
            finally
            {
                if (File.Exists(TzTypesSettings.MasterDBFilePath))
                    File.Delete(TzTypesSettings.MasterDBFilePath);
                TzTypesSettings.IsPortable = portable;
                TzTypesSettings.SqlInstance = instance;
                TzTypesSettings.saUser = user;
                TzTypesSettings.saPassword = password;
                SqlConnection.ClearAllPools();
                Directory.Delete(data, true);
            }
        }

        /// <summary>
        /// The running application server (TzServer of the current instance on 127.0.0.1 and a free
        /// port) with its master database on a stand-in holding the administrators' group and the
        /// user (login, password; an API user or a desktop user), and a client database built from
        /// the schema script with the client, its fiscal year
        /// 2026, a VAT period and the user's row for it (a null client: the database as the script leaves it), checked by the server's start. The instance's
        /// address and databases are put back after the test.
        /// </summary>
        internal static void WithClientServer(string login, string password, bool isAPIUser, string client, Action<TzServer, ObbenixDB> test, string seed = null)
        {
            ObbenixInstance instance = TzServer.Settings.Current;
            string serverIP = instance.ServerIP;
            ushort serverPort = instance.ServerPort;
            WithMasterServer(() => With(cs =>
            {
                DateTime syncTime = new DateTime(2026, 1, 1);
                MasterDBContextFactory.CreateDatabase();
                using (var db = MasterDBContext.Create())
                {
                    byte[] salt = { 1, 2, 3, 4 };
                    db.UserGroup.Add(new UserGroup { name = "Administrator", sar = new SaR().SetAdminRights().SarToString(), isSystem = true, syncTime = syncTime });
                    db.UserAccount.Add(new UserAccount { login = login, name = login, userGroupName = "Administrator", isAPIUser = isAPIUser, isObbenixUser = !isAPIUser, salt = salt, passHash = TzUtils.getHashSHA256(login + password, salt), syncTime = syncTime, currLocLanguageFID = 1 });
                    db.SaveChanges();
                }
                using (var cn = new SqlConnection(cs))
                {
                    cn.Open();
                    CreateSchema(cn);
                    if (client != null)
                    new SqlCommand("INSERT INTO UserGroup (Name, isSystem, syncTime) VALUES ('Administrator', 1, @t); INSERT INTO UserAccount (Login, userGroupName, SyncTime) VALUES (@login, 'Administrator', @t);"
                        + " INSERT INTO Client (Guid, Code, Name) VALUES (@guid, @client, @client); INSERT INTO FiscalYear (ClientFID, Name, DateFrom, DateUntil, DocDateFrom, DocDateUntil) VALUES (1, '2026', @from, @until, @from, @until);"
                        + " INSERT INTO VATPeriod (ClientFID, DateFrom) VALUES (1, @from); INSERT INTO IsDefault (ClientFID, DefBudgetPeriodFID) VALUES (1, 2); INSERT INTO UserClient (ClientFID, UserFID) VALUES (1, 1)", cn)
                    { Parameters = { new SqlParameter("@t", syncTime), new SqlParameter("@login", login), new SqlParameter("@client", client), new SqlParameter("@guid", Guid.NewGuid()),
                        new SqlParameter("@from", new DateTime(2026, 1, 1)), new SqlParameter("@until", new DateTime(2026, 12, 31)) } }.ExecuteNonQuery();
                    if (seed != null)
                        new SqlCommand(seed, cn).ExecuteNonQuery();
                }
                var builder = new SqlConnectionStringBuilder(cs);
                var clientDB = new ObbenixDB { Instance = builder.DataSource, Database = builder.InitialCatalog, Login = builder.UserID, Password = builder.Password };
                instance.DBSettings.AddDB(clientDB, false);
                var free = new TcpListener(IPAddress.Loopback, 0);
                free.Start();
                instance.ServerIP = "127.0.0.1";
                instance.ServerPort = (ushort)((IPEndPoint)free.LocalEndpoint).Port;
                free.Stop();
                try
                {
                    using (var server = new TzServer(true))
                    {
                        server.Start();
                        Assert.False(instance.DBSettings.GetDB(clientDB.ID).IsCheckNeeded, instance.DBSettings.GetDB(clientDB.ID).Message);
                        test(server, clientDB);
                    }
                }
                finally
                {
                    instance.DBSettings.RemoveDB(instance.DBSettings.GetDB(clientDB.ID));
                    SqlConnection.ClearAllPools();
                    instance.ServerIP = serverIP;
                    instance.ServerPort = serverPort;
                }
            }));
        }
    
        /// <summary>
        /// WithClientServer's server (user "chosen", password "pw", client "Demo") with a session of
        /// the user logged in through the client class T (RestClient: the REST sessions' client;
        /// SeldaRio.MelriNexClientManager: the add-in's), its client chosen (ChooseClient) and read
        /// by the client class as the "Current" table of that answer (with the clients, fiscal years
        /// and VAT periods its login read). The test gets the server, the client database and the
        /// logged-in client class, whose commands then run with the chosen client.
        /// </summary>
        internal static void WithChosenClient<T>(Action<TzServer, ObbenixDB, T> test) where T : PelvaTor.TzClientManager, new()
        {
            WithClientServer("chosen", "pw", true, "Demo", (server, clientDB) =>
            {
                using (T manager = LogInWithChosenClient<T>(server, "chosen", "pw"))
                    test(server, clientDB, manager);
            });
        }

        /// <summary>The client class T logged in to the running server as the user, its client Demo chosen (ChooseClient) and read.</summary>
        internal static T LogInWithChosenClient<T>(TzServer server, string login, string password) where T : PelvaTor.TzClientManager, new()
        {
            T manager = new T();
            manager.ServerAddress = "127.0.0.1:" + TzServer.Settings.Current.ServerPort;
            manager.LoginName = login;
            manager.Settings.Password = password;
            Assert.True(manager.Login(null, true), manager.LoginMsg);
            typeof(PelvaTor.TzClientManager).GetMethod("ReadCurrent", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(manager, new object[] { ChooseClient(server, login) });
            return manager;
        }

        /// <summary>
        /// Chooses the client of that name for the logged-in session of the login as its client
        /// classes do: SetGlobalClient through the session's dispatcher, where the server's code
        /// (ApplyUserClient) picks the client's fiscal year, VAT period and the user's row, and the
        /// licence check refuses (LICENSE_NO_LICENSE). The dispatcher takes back the session's
        /// client only, so the test sets what the check guards (the session's client and the user's
        /// cached current client) and answers the session's client, fiscal year and VAT period as
        /// the "Current" table the client classes read.
        /// </summary>
        internal static DataSet ChooseClient(TzServer server, string login, string name = "Demo")
        {
            var session = (TzNetClient)server.GetLoginedClients().Single(s => s.Login == login);
            var cache = new TzSQLHelper(null);
            TzDataRow client = cache.ClientCache.Clients.Single(c => c[TzClientFilter.Name].StringTrimValue == name);
            Guid guid = client[TzClientFilter.GUID].GuidValue;
            var selection = new TzQuery(TzCommand.SetGlobalClient);
            DataTable chosen = selection.DS.Tables.Add("Current");
            chosen.Columns.Add("currClientGUID", typeof(Guid));
            chosen.Rows.Add(guid);
            Assert.Equal(TzCommandError.LICENSE_NO_LICENSE, ((IQueryManager)session).ProcessQuery(selection).Result);
            Assert.NotEqual(-1, session.FiscalYearID);
            Assert.NotEqual(-1, session.VatPeriodID);
            Set(session, "clientID", client.ID);
            Set(session, "clientGUID", guid);
            UserAccount user = cache.UserService.GetUser(login, false, true);
            user.currClientGUID = guid;
            cache.UserService.ProcessCacheData(user);

            var current = new DataSet();
            DataTable table = current.Tables.Add("Current");
            table.Columns.Add("currUserFID", typeof(int));
            table.Columns.Add("currClientGUID", typeof(Guid));
            table.Columns.Add("currClientFID", typeof(int));
            table.Columns.Add("currFiscalYearFID", typeof(int));
            table.Columns.Add("currVatPeriodFID", typeof(int));
            table.Rows.Add(session.UserID, guid, session.ClientID, session.FiscalYearID, session.VatPeriodID);
            return current;
        }

        private static void Set(TzNetClient session, string field, object value)
        {
            typeof(TzNetClient).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(session, value);
        }

        /// <summary>The REST sessions' client of the application server (as the REST server's RestClientManager makes it), its settings kept in memory.</summary>
        internal sealed class RestClient : TelneZaClient.TzClientManager
        {
            private sealed class Settings : TzClientManagerSettings
            {
                public override string LoginApp { get { return "OBBENIX REST API"; } }
                public override SettingsKind Type { get { return SettingsKind.Server; } }
                protected override string SettingsPath { get { return null; } }
            }

            public RestClient()
            {
                appID = "OBBENIX REST API";
                IsDropUser = true;
                WithGUI = false;
                AllowNonCompatibleLogin = true;
                IsAsyncCommands = true;
                AutoResetBalanceCache = true;
            }

            protected override TzClientManagerSettings OnCreateSettings() { return new Settings(); }
        }
    }
}
