using System.Linq;
using FenvaVikAPI;
using IxtaVik;
using Obbenix.Tests.SqlServerStandIn;
using Xunit;

namespace Obbenix.Tests.Receivables
{
    /// <summary>Parties with their debtor and creditor roles, through the REST sessions' client class behind a chosen client.</summary>
    public class PartyTests
    {
        /// <summary>
        /// A party saved with its contact person, then its debtor and its creditor each with a
        /// person and a bank account (pay method with IBAN), read back with both roles; a party
        /// without a name is refused.
        /// </summary>
        [Fact]
        public void DebtorAndCreditorWithPersonAndBankAccount()
        {
            StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, manager) =>
            {
                Books.Seed(manager, clientDB);
                var party = new Party { Name = "Muster AG", City = "Bern" };
                party.Person.LastName = "Muster";
                Assert.Equal(TzCommandError.OK, manager.SaveParty(party));
                var debtor = new Debtor { PartyFID = party.ID };
                debtor.Person.LastName = "Keller";
                debtor.PayMethods.Add(new PayMethod { Iban = "CH9300762011623852957" });
                Assert.Equal(TzCommandError.OK, manager.SaveDebtor(debtor));
                var creditor = new Creditor { PartyFID = party.ID };
                creditor.Person.LastName = "Huber";
                creditor.PayMethods.Add(new PayMethod { Iban = "CH5604835012345678009" });
                Assert.Equal(TzCommandError.OK, manager.SaveCreditor(creditor));

                var read = new Party { ID = party.ID };
                Assert.Equal(TzCommandError.OK, manager.LoadParty(read));
                Assert.Equal("Muster AG", read.Name);
                Assert.Equal("Muster", read.Person.LastName);
                Assert.True(read.IsHaveDebtor && read.IsHaveCreditor);
                Assert.Equal("Keller", read.Debtor.Person.LastName);
                Assert.Equal("Huber", read.Creditor.Person.LastName);
                Assert.Equal("CH9300762011623852957", read.Debtor.PayMethods.Single().Iban);
                Assert.Equal("CH5604835012345678009", read.Creditor.PayMethods.Single().Iban);
                Assert.Equal(TzCommandError.OK, manager.LoadParties());
                Assert.Equal("Muster AG", manager.Parties.Single().Name);

                Assert.Equal(TzCommandError.CheckInput_ColumnStringSymbols, manager.SaveParty(new Party { Name = " " }));
            });
        }
    }
}
