using System;
using ATM;
using Xunit;

namespace Obbenix.Tests.ATM
{
	public class SesamEngineTests
	{
		[Fact]
		public void VoucherIsBookedThroughTheEngineFoundByItsProgID()
		{
			var mandant = new AlibabaMandant();
			mandant.Login("engine-test.m03", AccessType.atReadWrite, "");
			var beleg = mandant.GetBeleg();
			beleg.Buchen2(new DateTime(2024, 5, 2), false, "1020", "", "R-7", 100m, 0m);
			beleg.SetBelegNr(7);
			Assert.Equal(0, beleg.Ersetzen(mandant));
			mandant.Logout();

			var b = Assert.Single(FibuNT.Mandant.Gebucht.FindAll(x => x.Pfad == "engine-test.m03"));
			Assert.Equal(7, b.BelegNr);
			Assert.Equal("1020", b.KtoID);
			Assert.Equal(100m, b.Betrag);
			Assert.False(mandant.Opened);
		}
	}
}
