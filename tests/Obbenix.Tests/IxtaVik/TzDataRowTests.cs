using System.Data;
using IxtaVik;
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
	}
}
