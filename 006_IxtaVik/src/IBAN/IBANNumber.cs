using System;
using System.Linq;

namespace IxtaVik.IBAN
{
	/// <summary>
	/// An IBAN (upper case, spaces removed): two letters of the country, two check digits
	/// (modulo 97 of the number with the first four characters moved to its end and letters as
	/// 10..35 gives 1) and the national account number; for Switzerland and Liechtenstein its
	/// first five digits are the bank's clearing number, the rest the account.
	/// </summary>
	public class IBANNumber
	{
		public IBANNumber(string iban)
		{
			Number = new string((iban ?? string.Empty).Where(c => !char.IsWhiteSpace(c)).ToArray()).ToUpperInvariant();
			IsCorrect = IsValid(Number);
			if (!IsCorrect)
				return;
			CountryCode = Number.Substring(0, 2);
			string bban = Number.Substring(4);
			if (CountryCode == "CH" || CountryCode == "LI")
			{
				ClearingNumber = bban.Substring(0, 5).TrimStart('0');
				AccountNumber = bban.Substring(5).TrimStart('0');
			}
			else
				AccountNumber = bban;
		}

		public string Number { get; private set; }
		public bool IsCorrect { get; private set; }
		public string CountryCode { get; private set; } = string.Empty;
		public string ClearingNumber { get; private set; } = string.Empty;
		public string AccountNumber { get; private set; } = string.Empty;

		/// <summary>Succeeded for a correct IBAN, else why not.</summary>
		public static TzCommandError CheckIBAN(string iban)
		{
			IBANNumber number = new IBANNumber(iban);
			if (number.Number.Length == 0)
				return TzCommandError.BankAccountIBANMissing;
			return number.IsCorrect ? TzCommandError.Succeeded : TzCommandError.InvalidAccountNumIban;
		}

		private static bool IsValid(string iban)
		{
			if (iban.Length < 15 || iban.Length > 34 || !char.IsLetter(iban[0]) || !char.IsLetter(iban[1]) || !char.IsDigit(iban[2]) || !char.IsDigit(iban[3]))
				return false;
			int remainder = 0;
			foreach (char c in iban.Substring(4) + iban.Substring(0, 4))
			{
				if (c >= '0' && c <= '9')
					remainder = (remainder * 10 + (c - '0')) % 97;
				else if (c >= 'A' && c <= 'Z')
					remainder = (remainder * 100 + (c - 'A' + 10)) % 97;
				else
					return false;
			}
			return remainder == 1;
		}
	}
}
