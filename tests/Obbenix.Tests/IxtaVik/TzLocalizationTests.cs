using System;
using IxtaVik;
using Xunit;

namespace Obbenix.Tests.IxtaVik
{
	public class TzLocalizationTests
	{
		[Fact]
		public void LoadedTextWinsOverTheDefaultWhichFormatsAlike()
		{
			TzDataTable table = new TzDataTable(TzTable.Localization);
			TzDataRow row = table.NewRow();
			row[TzLocalizationFilter.StringID].Value = 990001;
			row[TzLocalizationFilter.StringContent].Value = "Hallo {0}";
			table.Rows.Add(row);
			TzLocalization.ImportLocalizations(table);

			Assert.Equal("Hallo Welt", TzLocalization.CreateText(990001, "Hello {0}", "Welt"));
			Assert.Equal("Line 1" + Environment.NewLine + "Line 2", TzLocalization.CreateText(990002, "Line 1{x}Line 2"));
		}
	}
}
