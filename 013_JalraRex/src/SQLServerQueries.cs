using System.Data.SqlClient;
using IxtaVik;

namespace JalraRex
{
	/// <summary>Maintenance statements run on a database of the instance with its own credentials.</summary>
	public static class SQLServerQueries
	{
		/// <summary>The connection string of the database (no pooling: maintenance connections are not kept).</summary>
		internal static string GetConnectionString(ObbenixDB db)
		{
			SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder { DataSource = db.Instance, InitialCatalog = db.Database, IntegratedSecurity = db.SSPI, Pooling = false };
			if (!db.SSPI)
			{
				builder.UserID = db.Login;
				builder.Password = db.Password;
			}
			return builder.ConnectionString;
		}

		/// <summary>Rebuilds every index of the database's tables, then shrinks the database; a failure is logged and its message reported.</summary>
		public static TzCommandError ReindexShrinkDB(TzNetClient TZ_CI, ObbenixDB db)
		{
			const string sql = "DECLARE @sql nvarchar(max) = N''; "
				+ "SELECT @sql = @sql + N'ALTER INDEX ALL ON ' + QUOTENAME(s.name) + N'.' + QUOTENAME(t.name) + N' REBUILD; ' FROM sys.tables t JOIN sys.schemas s ON s.schema_id = t.schema_id; "
				+ "EXEC (@sql); DBCC SHRINKDATABASE (0);";
			try
			{
				using (SqlConnection connection = new SqlConnection(GetConnectionString(db)))
				using (SqlCommand command = new SqlCommand(sql, connection) { CommandTimeout = 0 })
				{
					connection.Open();
					command.ExecuteNonQuery();
				}
				return TzCommandError.OK;
			}
			catch (SqlException ex)
			{
				TzServer.LogException("SQLServerQueries.ReindexShrinkDB", ex, true);
				return TZ_CI.AddErrorMessage(ex.Message);
			}
		}
	}
}
