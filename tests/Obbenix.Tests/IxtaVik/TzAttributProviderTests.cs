using System;
using System.Data;
using IxtaVik;
using Xunit;

namespace Obbenix.Tests.IxtaVik
{
	public class TzAttributProviderTests
	{
		/// <summary>
		/// The data layer names a filter column by its attributes: a column of the table as
		/// [table].[column], a joined one by its reference (key column here, column read there: its sub-select),
		/// and a caller's other spelling of a member reads the same metadata.
		/// </summary>
		[Fact]
		public void FilterMembersGiveTableColumnAndJoin()
		{
			Assert.Equal("[BankAccountType].[name]", TzAttributProvider.GetFullName(TzBankAccountTypeFilter.name));

			TzReferenceAttribute reference = TzAttributProvider.GetAttribute<TzReferenceAttribute>(TzInvoiceFrnFilter.DocDate);
			Assert.Equal(TzInvoiceFilter.invoiceID, reference.Key);
			Assert.Equal(TzTransactionFilter.docDate, reference.Target);
			Assert.Equal("(SELECT TOP 1 r.[DocDate] FROM [Transaction] r WHERE r.[TransactionID] = [Invoice].[InvoiceID])", TzAttributProvider.GetFullName(TzInvoiceFrnFilter.DocDate));
			Assert.Equal(TzTable.Invoice, TzAttributProvider.GetSetupTable(typeof(TzInvoiceFrnFilter)).Table);
		}

		/// <summary>
		/// Text placeholders take the columns their TzFieldJoker attributes name; with several rows
		/// a placeholder lists the different values; a placeholder whose column is missing stays.
		/// </summary>
		[Fact]
		public void InvoiceJokersAreFilledFromTheRows()
		{
			var table = new DataTable();
			table.Columns.Add("partyNum", typeof(int));
			table.Columns.Add("partyShortName", typeof(string));
			table.Rows.Add(4711, "Meier  ");
			Assert.Equal("Payment 4711 Meier $9", TzJokerManager.GetString("Payment $1 $2 $9", typeof(TzInvoiceJokers), table.Rows[0]));
			table.Rows.Add(4712, "Meier");
			Assert.Equal("4711, 4712: Meier", TzJokerManager.GetString("$1: $2", typeof(TzInvoiceJokers), table));
		}

		/// <summary>
		/// Report date placeholders: "&lt;" and "&gt;" take the fiscal year's first or last date's part.
		/// </summary>
		[Fact]
		public void DateJokersTakeTheFiscalYearsParts()
		{
			var jokers = new TzDateTimeJockerManager(new DateTime(2024, 4, 1), new DateTime(2025, 3, 31));
			DateTime date;
			Assert.True(jokers.GetDate("</</<", out date));
			Assert.Equal(new DateTime(2024, 4, 1), date);
			Assert.True(jokers.GetDate(">/02/>", out date));
			Assert.Equal(new DateTime(2025, 2, 28), date);
			Assert.False(jokers.GetDate("today", out date));
		}
	}
}
