using System.Data.SqlClient;
using IxtaVik;

namespace Obbenix.Tests.Receivables
{
    /// <summary>The chosen client's master data that a new client has from its template, written to its database.</summary>
    internal static class Books
    {
        internal static void Run(ObbenixDB clientDB, string sql, params SqlParameter[] parameters)
        {
            var cs = new SqlConnectionStringBuilder { DataSource = clientDB.Instance, InitialCatalog = clientDB.Database, UserID = clientDB.Login, Password = clientDB.Password, Pooling = false };
            using (var cn = new SqlConnection(cs.ToString()))
            {
                cn.Open();
                var command = new SqlCommand(sql, cn);
                command.Parameters.AddRange(parameters);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>A payment term of 30 days.</summary>
        internal static void Seed(ObbenixDB clientDB)
        {
            Run(clientDB, "INSERT INTO PayTerm (ClientFID, Code, description, dueDays) VALUES (1, '30', '30 days net', 30)");
        }
    }
}
