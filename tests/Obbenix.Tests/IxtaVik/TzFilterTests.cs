using System;
using System.Linq;
using IxtaVik;
using Xunit;

namespace Obbenix.Tests.IxtaVik
{
	public class TzFilterTests
	{
		/// <summary>
		/// A column set is built with | on a TzFilter (the filter enums are no bit sets): the columns
		/// joined, a member named Empty adding none; a member named All adds every member.
		/// </summary>
		[Fact]
		public void ColumnSetsAndAMemberNamedAll()
		{
			TzFilter set = TzFilter.EmptyFilter | TzInvoiceFilter.Empty | TzInvoiceFilter.InvoiceID | TzInvoiceFilter.InvoiceNum;
			Assert.Equal(new Enum[] { TzInvoiceFilter.InvoiceID, TzInvoiceFilter.InvoiceNum }, set.ToArray());

			TzFilter all = TzFilter.EmptyFilter | TzCOAFilter.ClientID;
			all |= TzCOAFilter.All;
			Assert.Equal(TzAttributProvider.GetEnums(typeof(TzCOAFilter)).Length, all.Count);
			Assert.True(all.Contains(TzCOAFilter.NoCOAEdit));
		}
	}
}
