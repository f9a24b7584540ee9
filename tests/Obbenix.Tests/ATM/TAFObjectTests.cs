using System;
using System.Collections.Generic;
using ATM;
using IxtaVik;
using TelbeNix;
using Xunit;

namespace Obbenix.Tests.ATM
{
	public class TAFObjectTests
	{
		[Fact]
		public void OpenItemWithoutDueDateIsDueAfterItsPaymentTerm()
		{
			var parser = new TAFParser(new TzImportSettings());
			var zab = new TAFTableInfo { Parser = parser, Name = "Zab", Table = TzTable.PayTerm, KeyColumn = 0,
				Fields = new Dictionary<int, Enum> { { 1, TzPayTermFilter.Days } }, Current = new object[] { "30T", 30 } };
			new TAFObject(zab).Init();

			var values = new object[Enum.GetValues(typeof(TAFOPdEnum)).Length];
			values[(int)TAFOPdEnum.OpKey] = "OP-1";
			values[(int)TAFOPdEnum.DateO] = new DateTime(2024, 1, 10);
			values[(int)TAFOPdEnum.ZabId] = "30T";
			var op = new TAFOPdObject(new TAFTableInfo { Parser = parser, Name = "OPd", Table = TzTable.Invoice, KeyColumn = 0,
				Fields = new Dictionary<int, Enum> { { (int)TAFOPdEnum.DateO, TzInvoiceFilter.CustomerPaydate } }, Current = values });
			op.Init();

			Assert.Equal(new DateTime(2024, 2, 9), op.row[TzInvoiceFilter.TermPaydate].DateValue);
			Assert.Equal(parser.FindZab("30T").ID, op.row[TzInvoiceFilter.TermID].IntValue);
			Assert.Equal(-1, op.row[TzInvoiceFilter.PrId].IntValue);
			Assert.False(op.setFibuDatum);
		}
	}
}
