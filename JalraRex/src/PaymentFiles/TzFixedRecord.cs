using System;
using System.Globalization;
using System.Text;
using IxtaVik.ESR;

namespace JalraRex
{
	/// <summary>
	/// Field formatting of the fixed-width payment files (DTA, LSV+, postal orders): text left
	/// aligned and cut or filled with blanks, numbers right aligned with leading zeros, amounts
	/// with a decimal comma or in cents.
	/// </summary>
	internal static class TzFixedRecord
	{
		public const string NewLine = "\r\n";

		public static string Text(string value, int length)
		{
			value = (value ?? string.Empty).Replace("\r", " ").Replace("\n", " ");
			return value.Length >= length ? value.Substring(0, length) : value.PadRight(length);
		}

		public static string Number(string value, int length)
		{
			value = (value ?? string.Empty).Trim();
			return value.Length >= length ? value.Substring(value.Length - length) : value.PadLeft(length, '0');
		}

		public static string Number(long value, int length)
		{
			return Number(value.ToString(CultureInfo.InvariantCulture), length);
		}

		/// <summary>
		/// A postal account or ESR participant number as 9 digits: "01-162-8" gives "010001628"
		/// (the middle part filled to 6 digits), a number without dashes is filled from the left.
		/// </summary>
		public static string PostalAccount(string value)
		{
			string[] parts = (value ?? string.Empty).Trim().Split('-');
			if (parts.Length == 3)
				return Number(parts[0], 2) + Number(parts[1], 6) + Number(parts[2], 1);
			return Number(value, 9);
		}

		/// <summary>"1234,50" left aligned in length characters.</summary>
		public static string CommaAmount(decimal amount, int length)
		{
			return Text(Math.Round(amount, 2, MidpointRounding.AwayFromZero).ToString("0.00", CultureInfo.InvariantCulture).Replace('.', ','), length);
		}

		/// <summary>The amount in cents, right aligned with leading zeros.</summary>
		public static string Cents(decimal amount, int length)
		{
			return Number((long)Math.Round(amount * 100m, 0, MidpointRounding.AwayFromZero), length);
		}

		public static string Date(DateTime date, string format)
		{
			return date == DateTime.MinValue ? new string('0', format.Length) : date.ToString(format, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The 27 digit reference of a payment slip: that of its coding line, or the digits as
		/// they are when the text is no coding line.
		/// </summary>
		public static string EsrReference(string codingLineOrReference)
		{
			try
			{
				return new ESRNumber(codingLineOrReference).ReferenceNum;
			}
			catch (ESRException)
			{
				return (codingLineOrReference ?? string.Empty).Replace(" ", string.Empty);
			}
		}

		/// <summary>A segment of fields, filled with blanks to length, closed by a line break.</summary>
		public static void Segment(StringBuilder sb, int length, params string[] fields)
		{
			sb.Append(Text(string.Concat(fields), length)).Append(NewLine);
		}
	}
}
