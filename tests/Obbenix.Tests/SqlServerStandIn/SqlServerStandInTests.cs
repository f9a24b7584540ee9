using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Xunit;

namespace Obbenix.Tests.SqlServerStandIn
{
    public class SqlServerStandInTests
    {
        [Fact]
        public void WritesInTransactionReadsBackWithTopIsNullAndBracketsAndRollsBack()
        {
            StandInDatabase.With(cs =>
            {
                using (var cn = new SqlConnection(cs))
                {
                    cn.Open();
                    new SqlCommand("CREATE TABLE [Transaction] (transactionID uniqueidentifier, [text] nvarchar(50), amount decimal(18,2))", cn).ExecuteNonQuery();
                    var insert = new SqlCommand("INSERT INTO [Transaction] VALUES (NewID(), @text, @amount)", cn, cn.BeginTransaction(IsolationLevel.ReadUncommitted, "T"));
                    insert.Parameters.AddWithValue("@text", "rent");
                    insert.Parameters.AddWithValue("@amount", 12.5m);
                    foreach (var row in new[] { new object[] { "rent", 12.5m }, new object[] { DBNull.Value, 7m }, new object[] { "fee", 30m } })
                    {
                        insert.Parameters["@text"].Value = row[0];
                        insert.Parameters["@amount"].Value = row[1];
                        Assert.Equal(1, insert.ExecuteNonQuery());
                    }
                    insert.Transaction.Commit();
                    insert.Transaction = cn.BeginTransaction();
                    insert.Parameters["@amount"].Value = 1m;
                    insert.ExecuteNonQuery();
                    insert.Transaction.Rollback();

                    var table = new DataTable();
                    new SqlDataAdapter("SELECT TOP 2 IsNull([text], 'none') AS [text], amount FROM [Transaction] ORDER BY amount", cn).Fill(table);
                    Assert.Equal(new object[] { "none", 7m, "rent", 12.5m }, table.Rows.Cast<DataRow>().SelectMany(r => r.ItemArray));
                }
            });
        }
    }
}
