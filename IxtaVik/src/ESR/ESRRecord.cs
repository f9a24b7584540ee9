using System;
using System.Globalization;

namespace IxtaVik.ESR
{
	/// <summary>
	/// One credit of a payment slip file (100 characters: type 3, participant 9, reference 27,
	/// amount 10 in cents, ..., credit date at 71 as yymmdd), or the file's total record (type
	/// 999/995). The reference holds the party and the invoice number at the client's positions
	/// (counted from 0 here, from NumberIndexShift where they are stored).
	/// </summary>
	public class ESRRecord
	{
		public const int NumberIndexShift = 1;
		public const int MinReferenceNumIndex = 1;
		/// <summary>The 27th digit is the check digit: numbers end at the 26th at the latest.</summary>
		public const int MaxReferenceNumIndex = 27;

		public const int DefPartyNumIndex = 11;
		public const int DefPartyNumLength = 6;
		public const int DefInvoiceNumIndex = 17;
		public const int DefInvoiceNumLength = 10;
		public const bool DefUseReferenceNum = true;
		public const bool DefUseInvoiceFreeNum = false;
		public const bool DefUsePartyFreeNum = false;
		public const bool DefTrimPartyFreeNum = true;
		public const bool DefTrimInvoiceFreeNum = true;

		/// <summary>The party and invoice number of a reference number.</summary>
		public ESRRecord(string referenceNum, int partyNumIndex, int partyNumLength, int invoiceNumIndex, int invoiceNumLength, bool trimPartyFreeNum, bool trimInvoiceFreeNum)
		{
			ReferenceNum = (referenceNum ?? string.Empty).Replace(" ", string.Empty);
			if (ReferenceNum.Length == 0)
				throw new ESRException(TzCommandError.ESRNumMissing, "The reference number is missing.");
			if (partyNumIndex < 0 || invoiceNumIndex < 0 || partyNumIndex + partyNumLength > ReferenceNum.Length || invoiceNumIndex + invoiceNumLength > ReferenceNum.Length)
				throw new ESRException(TzCommandError.InvalidESRLength, "The reference number is too short for its party and invoice number: " + ReferenceNum);
			InvalidReferenceNum = !ESRNumber.IsValid(ReferenceNum);
			FreePartyNum = Part(ReferenceNum, partyNumIndex, partyNumLength, trimPartyFreeNum);
			FreeInvoiceNum = Part(ReferenceNum, invoiceNumIndex, invoiceNumLength, trimInvoiceFreeNum);
			PartyNum = Number(FreePartyNum);
			InvoiceNum = Number(FreeInvoiceNum);
		}

		private ESRRecord()
		{
		}

		/// <summary>A record of a payment slip file; indexes as ESRRecord(referenceNum, ...) takes them.</summary>
		public static ESRRecord Parse(string line, int partyNumIndex, int partyNumLength, int invoiceNumIndex, int invoiceNumLength, bool trimPartyFreeNum, bool trimInvoiceFreeNum)
		{
			if (line == null || line.Length < 77)
				throw new ESRException(TzCommandError.InvalidESRLength, "A record of the payment slip file is too short: " + line);
			string type = line.Substring(0, 3);
			ESRRecord record;
			if (type == "999" || type == "995")
			{
				record = new ESRRecord() { IsTotal = true, ReferenceNum = line.Substring(12, 27) };
				record.Amount = Cents(line.Substring(39, 12)) * (type == "995" ? -1 : 1);
				record.Date = ParseDate(line.Substring(63, 6));
			}
			else
			{
				record = new ESRRecord(line.Substring(12, 27), partyNumIndex, partyNumLength, invoiceNumIndex, invoiceNumLength, trimPartyFreeNum, trimInvoiceFreeNum);
				// x05 are reversals of a credit
				record.Amount = Cents(line.Substring(39, 10)) * (type[2] == '5' ? -1 : 1);
				record.Date = ParseDate(line.Substring(71, 6));
			}
			record.TransactionType = type;
			return record;
		}

		public string TransactionType { get; private set; }
		public bool IsTotal { get; private set; }
		public string ReferenceNum { get; private set; }
		/// <summary>Whether the reference's check digit is wrong.</summary>
		public bool InvalidReferenceNum { get; private set; }
		public int PartyNum { get; private set; }
		public string FreePartyNum { get; private set; }
		public int InvoiceNum { get; private set; }
		public string FreeInvoiceNum { get; private set; }
		public decimal Amount { get; private set; }
		/// <summary>The credit date.</summary>
		public DateTime Date { get; private set; }

		public override string ToString()
		{
			return ReferenceNum;
		}

		private static string Part(string reference, int index, int length, bool trim)
		{
			string part = reference.Substring(index, length);
			return trim ? part.TrimStart('0') : part;
		}

		private static int Number(string digits)
		{
			int number;
			return int.TryParse(digits, NumberStyles.None, CultureInfo.InvariantCulture, out number) ? number : 0;
		}

		private static decimal Cents(string digits)
		{
			decimal cents;
			if (!decimal.TryParse(digits.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out cents))
				throw new ESRException(TzCommandError.InvalidESRLength, "The amount of a payment slip record is not a number: " + digits);
			return cents / 100m;
		}

		private static DateTime ParseDate(string yymmdd)
		{
			DateTime date;
			if (!DateTime.TryParseExact(yymmdd, "yyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
				throw new ESRException(TzCommandError.InvalidESRLength, "The date of a payment slip record is wrong: " + yymmdd);
			return date;
		}
	}
}
