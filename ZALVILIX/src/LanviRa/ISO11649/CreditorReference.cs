using System.Numerics;

namespace LanviRa.ISO11649
{
	/// <summary>
	/// ISO 11649 structured creditor references: "RF", two check digits (ISO 7064 mod 97-10) and
	/// the reference itself.
	/// </summary>
	public static class CreditorReference
	{
		/// <summary>
		/// The reference of an invoice: the invoice number and the party number, ten digits each.
		/// </summary>
		public static string CreateInvoiceRfReference(int invoiceNum, int partyNum)
		{
			string reference = invoiceNum.ToString("D10") + partyNum.ToString("D10");
			// The check digits make reference + "RF" + digits, letters as numbers (R=27, F=15),
			// leave 1 modulo 97.
			int check = 98 - (int)(BigInteger.Parse(reference + "271500") % 97);
			return "RF" + check.ToString("D2") + reference;
		}
	}
}
