using System;
using System.Linq;

namespace IxtaVik.IBAN
{
	/// <summary>
	/// An account number checked as IBAN: two letters of the country, two check digits and the
	/// domestic account (BBAN); the check digits are right when the number taken modulo 97 is 1.
	/// </summary>
	public class IBANNumber
	{
		public string Number { get; private set; }
		public bool IsCorrect { get; private set; }
		/// <summary>The domestic part (BBAN) of a correct IBAN, else the number as given.</summary>
		public string AccountNumber { get; private set; }
		/// <summary>The two letters of the country of a correct IBAN.</summary>
		public string CountryCode { get { return IsCorrect ? Number.Substring(0, 2) : string.Empty; } }
		/// <summary>The bank's clearing number in a correct Swiss or Liechtenstein IBAN (its five digits after the check digits, without leading zeros).</summary>
		public string ClearingNumber { get { return IsCorrect && (CountryCode == "CH" || CountryCode == "LI") ? Number.Substring(4, 5).TrimStart('0') : string.Empty; } }

		public IBANNumber(string iban)
		{
			Number = new string((iban ?? string.Empty).Where(c => !char.IsWhiteSpace(c)).ToArray()).ToUpperInvariant();
			IsCorrect = IsValid(Number);
			AccountNumber = IsCorrect ? Number.Substring(4) : Number;
		}

		public static TzCommandError CheckIBAN(string iban)
		{
			return new IBANNumber(iban).IsCorrect ? TzCommandError.Succeeded : TzCommandError.BankAccountIBANMissing;
		}

		private static bool IsValid(string iban)
		{
			if (iban.Length < 15 || iban.Length > 34 || !char.IsLetter(iban[0]) || !char.IsLetter(iban[1]) || !char.IsDigit(iban[2]) || !char.IsDigit(iban[3]))
				return false;
			int rest = 0;
			foreach (char c in iban.Substring(4) + iban.Substring(0, 4))
			{
				if (char.IsDigit(c))
					rest = (rest * 10 + (c - '0')) % 97;
				else if (c >= 'A' && c <= 'Z')
					rest = (rest * 100 + (c - 'A' + 10)) % 97;
				else
					return false;
			}
			return rest == 1;
		}
	}
}
