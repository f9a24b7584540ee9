using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Obbenix.EPC21708
{
	/// <summary>
	/// Gives for one character ("U+" code) the codes it is written as in the SEPA character set.
	/// </summary>
	public interface ISepaUnicodeConverter
	{
		string[] GetConversionUnicodes(string unicode);
	}

	/// <summary>
	/// The EPC217-08 Basic Latin set: letters, digits, space and / - ? : ( ) . , ' + stay as they
	/// are; accented letters lose their accent (é -> e), ligatures and ß are spelled out
	/// (ß -> ss, Æ -> AE), a few signs have a near equal (&amp; -> +, ; -> ,, [ -> (, _ -> -);
	/// anything else becomes a full stop.
	/// </summary>
	public class SepaUnicodeConverter : ISepaUnicodeConverter
	{
		private const string Allowed = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789/-?:().,'+ ";

		private static readonly Dictionary<char, string> _special = new Dictionary<char, string>
		{
			{ 'ß', "ss" }, { 'Æ', "AE" }, { 'æ', "ae" }, { 'Œ', "OE" }, { 'œ', "oe" }, { 'Ø', "O" }, { 'ø', "o" },
			{ 'Ł', "L" }, { 'ł', "l" }, { 'Đ', "D" }, { 'đ', "d" }, { 'Þ', "TH" }, { 'þ', "th" },
			{ '&', "+" }, { ';', "," }, { '[', "(" }, { ']', ")" }, { '{', "(" }, { '}', ")" }, { '_', "-" },
			{ '\u2019', "'" }, { '\u2018', "'" }, { '\u2013', "-" }, { '\u2014', "-" }
		};

		public string[] GetConversionUnicodes(string unicode)
		{
			char ch = SepaTextConverter.UnicodeToChar(unicode);
			string converted;
			if (!_special.TryGetValue(ch, out converted))
			{
				// An accented letter decomposes into its base letter and combining marks.
				string baseChar = ch.ToString().Normalize(NormalizationForm.FormD).Substring(0, 1);
				converted = Allowed.IndexOf(baseChar[0]) >= 0 ? baseChar : ".";
			}
			return converted.Select(SepaTextConverter.CharToUnicode).ToArray();
		}
	}
}
