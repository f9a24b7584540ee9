using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using IxtaVik;
using JalraRex;
using SqlServerStandIn;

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
    }
}
