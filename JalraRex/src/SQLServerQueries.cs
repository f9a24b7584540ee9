using System.Collections.Generic;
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
			try
			{
				using (SqlConnection connection = new SqlConnection(GetConnectionString(db)))
				{
					connection.Open();
					List<string> tables = new List<string>();
					using (SqlCommand command = new SqlCommand("SELECT name FROM sys.tables", connection))
					using (SqlDataReader reader = command.ExecuteReader())
						while (reader.Read())
							tables.Add(reader.GetString(0));
					foreach (string table in tables)
						using (SqlCommand command = new SqlCommand("ALTER INDEX ALL ON [" + table.Replace("]", "]]") + "] REBUILD", connection) { CommandTimeout = 0 })
							command.ExecuteNonQuery();
					using (SqlCommand command = new SqlCommand("DBCC SHRINKDATABASE (0)", connection) { CommandTimeout = 0 })
						command.ExecuteNonQuery();
				}
				db.DatabaseSize = GetDatabaseSize(db);
				return TzCommandError.OK;
			}
			catch (SqlException ex)
			{
				TzServer.LogException("SQLServerQueries.ReindexShrinkDB", ex, true);
				return TZ_CI.AddErrorMessage(ex.Message);
			}
		}

		/// <summary>The size of the database's files in KB (SQL Server counts them in pages of 8 KB); 0 where it can't be read (logged).</summary>
		internal static long GetDatabaseSize(ObbenixDB db)
		{
			try
			{
				using (SqlConnection connection = new SqlConnection(GetConnectionString(db)))
				using (SqlCommand command = new SqlCommand("SELECT SUM(CAST(size AS bigint)) * 8 FROM sys.database_files", connection))
				{
					connection.Open();
					object size = command.ExecuteScalar();
					return size == null || size == System.DBNull.Value ? 0 : System.Convert.ToInt64(size);
				}
			}
			catch (SqlException ex)
			{
				TzServer.LogException("SQLServerQueries.GetDatabaseSize", ex, true);
				return 0;
			}
		}
	}
}
