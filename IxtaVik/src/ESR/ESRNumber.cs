using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace IxtaVik.ESR
{
	/// <summary>
	/// The coding line of an orange payment slip:
	/// "&lt;slip type 2&gt;&lt;amount 10&gt;&lt;check&gt;&gt;&lt;reference 27&gt;+ &lt;participant 9&gt;&gt;"; slips
	/// without an amount (ESR+) leave the amount out. The reference and the amount block carry
	/// a modulo 10 recursive check digit. An invoice keeps the reference alone (its payslipCode):
	/// that number has no participant (empty UniquePartyNum and PartyNum).
	/// </summary>
	public class ESRNumber
	{
		private static readonly int[] CheckTable = { 0, 9, 4, 6, 8, 2, 7, 1, 3, 5 };
		private static readonly Regex CodingLine = new Regex(@"^(?:(?<type>\d{2})(?<amount>\d{10})?(?<check>\d)>)?(?<reference>\d{27})(?:\+\s*(?<party>\d{9})>)?$");

		public ESRNumber(string codingLine)
		{
			string line = (codingLine ?? string.Empty).Replace(" ", string.Empty);
			if (line.Length == 0)
				throw new ESRException(TzCommandError.ESRNumMissing, "The payment slip number is missing.");
			Match match = CodingLine.Match(line);
			if (!match.Success)
				throw new ESRException(TzCommandError.InvalidESRLength, "The payment slip number has not the form of a coding line: " + codingLine);
			string type = match.Groups["type"].Value;
			Amount = match.Groups["amount"].Value;
			if (type.Length > 0 && CheckDigit(type + Amount) != match.Groups["check"].Value[0] - '0')
				throw new ESRException(TzCommandError.InvalidESRLength, "The check digit of the amount is wrong: " + codingLine);
			ReferenceNum = match.Groups["reference"].Value;
			if (!IsValid(ReferenceNum))
				throw new ESRException(TzCommandError.InvalidESRLength, "The check digit of the reference number is wrong: " + codingLine);
			UniquePartyNum = match.Groups["party"].Value;
			if (UniquePartyNum.Length > 0 && !IsValid(UniquePartyNum))
				throw new ESRException(TzCommandError.ESRPartyNumMissing, "The participant number is wrong: " + codingLine);
			PartyNum = UniquePartyNum.Length == 0 ? string.Empty : UniquePartyNum.Substring(0, 2) + "-" + UniquePartyNum.Substring(2, 6).TrimStart('0') + "-" + UniquePartyNum.Substring(8);
			DecimalAmount = Amount.Length == 0 ? decimal.Zero : decimal.Parse(Amount, CultureInfo.InvariantCulture) / 100m;
			// slip types 21 to 33 are in euro, the others in francs
			int slipType = type.Length == 0 ? 1 : int.Parse(type, CultureInfo.InvariantCulture);
			CurrencyCode = slipType >= 21 && slipType <= 33 ? "EUR" : "CHF";
		}

		/// <summary>The amount's digits in cents (empty for a slip without amount).</summary>
		public string Amount { get; private set; }
		public decimal DecimalAmount { get; private set; }
		public string CurrencyCode { get; private set; }
		/// <summary>The 27 digit reference number.</summary>
		public string ReferenceNum { get; private set; }
		/// <summary>The participant number as the slip codes it ("010001628").</summary>
		public string UniquePartyNum { get; private set; }
		/// <summary>The participant number as it is written ("01-162-8").</summary>
		public string PartyNum { get; private set; }

		/// <summary>The modulo 10 recursive check digit of a string of digits.</summary>
		public static int CheckDigit(string digits)
		{
			int carry = 0;
			foreach (char digit in digits)
				carry = CheckTable[(carry + digit - '0') % 10];
			return (10 - carry) % 10;
		}

		/// <summary>Whether the last digit is the check digit of the ones before it.</summary>
		public static bool IsValid(string number)
		{
			return !string.IsNullOrEmpty(number) && CheckDigit(number.Substring(0, number.Length - 1)) == number[number.Length - 1] - '0';
		}
	}
}
