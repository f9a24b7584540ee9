using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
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
        /// the schema script (SMO's DBCreate does not run under Mono) with the client, its fiscal year
        /// 2026, a VAT period and the user's row for it, checked by the server's start. The instance's
        /// address and databases are put back after the test.
        /// </summary>
        internal static void WithClientServer(string login, string password, bool isAPIUser, string client, Action<TzServer, ObbenixDB> test)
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
                    new SqlCommand("INSERT INTO UserGroup (Name, isSystem, syncTime) VALUES ('Administrator', 1, @t); INSERT INTO UserAccount (UserID, Login, userGroupName, SyncTime) VALUES (1, @login, 'Administrator', @t);"
                        + " INSERT INTO Client (Guid, Name, FN_Name) VALUES (@guid, @client, @client); INSERT INTO FiscalYear (ClientFID, Name, StartDate, EndDate) VALUES (1, '2026', '2026-01-01', '2026-12-31');"
                        + " INSERT INTO VATPeriod (ClientFID) VALUES (1); INSERT INTO UserClient (ClientID, ClientFID, UserID, UserFID) VALUES (1, 1, 1, 1)", cn)
                    { Parameters = { new SqlParameter("@t", syncTime), new SqlParameter("@login", login), new SqlParameter("@client", client), new SqlParameter("@guid", Guid.NewGuid()) } }.ExecuteNonQuery();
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
    }
}
