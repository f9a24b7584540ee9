using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using IxtaVik;
using JalraRex;
using SqlServerStandIn;
using Xunit;

namespace Obbenix.Tests.JalraRex
{
	public class SchemaScriptTests
	{
		private class Session : IDBInfo
		{
			public SqlConnection SQLConnection { get; set; }
			public SqlTransaction SQLTransaction => null;
			public int UserID => 1;
			public string Login => "sa";
			public string DBID => "Books";
			public IEnumerable<TzDataRow> UserClients => Enumerable.Empty<TzDataRow>();
			public IEnumerable<TzDataRow> Users => Enumerable.Empty<TzDataRow>();
			public TzCommandError CheckState(SqlCommand sqlCmd, SqlException ex) => ex == null ? TzCommandError.OK : TzCommandError.SQLError;
		}

		[Fact]
		public void EmbeddedSchemaScriptBuildsTheDatabaseWithItsVersionRowAndUserAccounts()
		{
			string data = Path.Combine(Path.GetTempPath(), "schema-" + Guid.NewGuid().ToString("N"));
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
						cn.ChangeDatabase("Books");
						List<TzScriptFile> scripts = TzServer.GetScriptFiles(null);
						Assert.NotEmpty(scripts);
						// As the database update runs them: each script split at its GO separators.
						foreach (TzScriptFile script in scripts)
							foreach (string command in Regex.Split(script.SqlScript, "GO").Where(c => c.Trim().Length > 0))
								new SqlCommand(command, cn).ExecuteNonQuery();

						var session = new Session { SQLConnection = cn };
						var dbm = new TzDBManager(session, TzTable.DBInfo);
						DataTable dt;
						Assert.Equal(TzCommandError.OK, dbm.dbSelect(out dt));
						Assert.Equal("0.0.0.0", dt.Rows.Cast<DataRow>().Single()["dbVersion"]);

						dbm = new TzDBManager(session, TzTable.UserAccount);
						dbm.DataRow = new TzDataRow(TzTable.UserAccount);
						dbm.DataRow[TzUserAccountFilter.Login].Value = "TopUser";
						dbm.DataRow[TzUserAccountFilter.IsActive].Value = true;
						Assert.Equal(TzCommandError.OK, dbm.dbInsert());
						dbm.Table = TzTable.UserAccount;
						dbm.Criteria.Add(TzUserAccountFilter.Login, TzSQLOperator.Equal, "TopUser");
						Assert.Equal(TzCommandError.OK, dbm.dbSelect(out dt));
						Assert.Equal(dbm.LastID, Convert.ToInt32(dt.Rows.Cast<DataRow>().Single()["userAccountID"]));
					}
				}
			}
			finally
			{
				Directory.Delete(data, true);
			}
		}
	}
}
