using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using IxtaVik;
using JalraRex;
using Obbenix.Tests.SqlServerStandIn;
using Xunit;

namespace Obbenix.Tests.JalraRex
{
	public class SchemaScriptTests
	{
		[Fact]
		public void EmbeddedSchemaScriptBuildsTheDatabaseWithItsVersionRowAndUserAccounts()
		{
			StandInDatabase.With(cs =>
			{
				using (var session = new TzDBManagerTests.Session(cs))
				{
					var cn = session.SQLConnection;
					List<TzScriptFile> scripts = TzServer.GetScriptFiles(null);
					Assert.NotEmpty(scripts);
					// As the database update runs them: each script split at its GO separators.
					foreach (TzScriptFile script in scripts)
						foreach (string command in Regex.Split(script.SqlScript, "GO").Where(c => c.Trim().Length > 0))
							new SqlCommand(command, cn).ExecuteNonQuery();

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
					Assert.Equal(dbm.LastID, Convert.ToInt32(dt.Rows.Cast<DataRow>().Single()["UserID"]));
				}
			});
		}
	}
}
