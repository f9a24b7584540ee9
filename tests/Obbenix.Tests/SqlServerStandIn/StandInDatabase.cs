using System;
using System.Data.SqlClient;
using System.IO;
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
    }
}
