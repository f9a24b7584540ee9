using System;
using System.IO;
using IxtaVik;
using Xunit;

namespace Obbenix.Tests.TelbeNix
{
	public class TzBankSyncWizardTests
	{
		/// <summary>
		/// The wizard tries its sources in order: a missing one is skipped, the next (a zipped ASCII
		/// bank master) is unpacked and parsed into the bank table.
		/// </summary>
		[Fact]
		public void WizardReadsTheFirstSourceThatDownloads()
		{
			string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "banks-" + Guid.NewGuid().ToString("N"))).FullName;
			try
			{
				string file = Path.Combine(dir, "bcbankenstamm");
				File.WriteAllLines(file, new[] {
					"01100  0000     100000100  120200101101SNB            Schweizerische Nationalbank",
					"",
					"099000 0000     0900009000 120200101111PostFinance    PostFinance AG" });
				string zip = TzUtils.ZipFile(file);
				using (TzBankSyncWizardControl wizard = new TzBankSyncWizardControl())
				{
					TzBankSynchronizationTable table = wizard.GetBankTable(new TzLocalFileDownloader(), new[] { Path.Combine(dir, "missing.zip"), zip });
					Assert.Equal(2, table.Bank.Rows.Count);
					Assert.Equal(("9000", "0000", "PostFinance AG"), ((string)table.Bank.Rows[1]["BCNumber"], (string)table.Bank.Rows[1]["BranchID"], (string)table.Bank.Rows[1]["Name"]));
					// An archive named in upper case is unpacked as well.
					table = wizard.GetBankTable(new TzLocalFileDownloader(), TzUtils.ZipFile(file, Path.Combine(dir, "BANKS.ZIP")));
					Assert.Equal(2, table.Bank.Rows.Count);
				}
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}
	}
}
