namespace EZAG
{
	/// <summary>An address of a payment order of the postal payment format (payee, bank, issuer).</summary>
	public class Address
	{
		public string Name { get; set; }
		public string Street { get; set; }
		public string PostalCode { get; set; }
		public string City { get; set; }
	}
}
