using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using IxtaVik;
using Obbenix.Tests.JalraRex;
using Xunit;

namespace Obbenix.Tests.IxtaVik
{
	public class TzDataRowTests
	{
		[Fact]
		public void NewRowTakesItsColumnsAndDefaultsFromTheFilterAttributes()
		{
			TzDataRow row = new TzDataRow(TzTable.RecurrentTransaction);
			// The key (first member) is a Guid field; Integer1m fields start at -1.
			Assert.True(row.IsGuid);
			Assert.Equal(-1, row[TzRecurrentTransactionFilter.clientFID].IntValue);

			row[TzRecurrentTransactionFilter.docType].Value = "DE";
			DataTable table = row.ExportToDataTable(TzFilter.EmptyFilter | TzRecurrentTransactionFilter.docType);
			Assert.Single(table.Columns);
			Assert.Equal("docType", table.Columns[0].ColumnName);
			Assert.Equal("DE", table.Rows[0][0]);
		}

		[Fact]
		public void CheckCoincedenceFindsTheStoredRecordByItsCoincidenceFieldsKeyFirst()
		{
			TzDBManagerTests.WithSession(session =>
			{
				new SqlCommand("CREATE TABLE [BankAccountType] ([bankAccountTypeID] int IDENTITY(1,1) PRIMARY KEY, [name] nvarchar(30), [AccountType] nvarchar(30))", session.SQLConnection).ExecuteNonQuery();
				var dbm = new TzDBManager(session, TzTable.BankAccountType);
				foreach (string name in new[] { "Giro", "Savings" })
				{
					dbm.DataRow = new TzDataRow(TzTable.BankAccountType);
					dbm.DataRow[TzBankAccountTypeFilter.name].Value = name;
					Assert.Equal(TzCommandError.OK, dbm.dbInsert());
				}
				// Only the coincidence field (name) counts; the other column differs.
				var row = new TzDataRow(TzTable.BankAccountType);
				row[TzBankAccountTypeFilter.name].Value = "Savings";
				row[TzBankAccountTypeFilter.AccountType].Value = "other";
				DataTable dt;
				Assert.Equal(TzCommandError.OK, row.CheckCoincedence(dbm, out dt));
				Assert.Equal(2, Convert.ToInt32(Assert.Single(dt.Rows.Cast<DataRow>())[0]));

				// A table without coincidence fields has no duplicates.
				Assert.Equal(TzCommandError.OK, new TzDataRow(TzTable.AccountType).CheckCoincedence(dbm, out dt));
				Assert.Empty(dt.Rows);
				Assert.Empty(session.Errors);
			});
		}
	}
}
