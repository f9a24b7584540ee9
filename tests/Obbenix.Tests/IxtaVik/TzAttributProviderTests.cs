using IxtaVik;
using Xunit;

namespace Obbenix.Tests.IxtaVik
{
	public class TzAttributProviderTests
	{
		/// <summary>
		/// The data layer names a filter column by its attributes: a column of the table as
		/// [table].[column], a joined one by its reference (key column here, column read there),
		/// and a caller's other spelling of a member reads the same metadata.
		/// </summary>
		[Fact]
		public void FilterMembersGiveTableColumnAndJoin()
		{
			Assert.Equal("[BankAccountType].[name]", TzAttributProvider.GetFullName(TzBankAccountTypeFilter.name));

			TzReferenceAttribute reference = TzAttributProvider.GetAttribute<TzReferenceAttribute>(TzInvoiceFrnFilter.DocDate);
			Assert.Equal(TzInvoiceFilter.invoiceID, reference.Key);
			Assert.Equal(TzTransactionFilter.docDate, reference.Target);
			Assert.Equal("[docDate]", TzAttributProvider.GetFullName(TzInvoiceFrnFilter.DocDate));
			Assert.Equal(TzTable.Invoice, TzAttributProvider.GetSetupTable(typeof(TzInvoiceFrnFilter)).Table);
		}
	}
}
