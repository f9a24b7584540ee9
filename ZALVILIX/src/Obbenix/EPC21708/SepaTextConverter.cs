using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Obbenix.EPC21708
{
    /*
        The purpose of this standard for restricted use of Unicode characters is to solve
        the problem that arises from the fact that the Unicode character set contains many
        different characters with the same meaning as well as many similar looking
        characters.

        Solution (1) then provides a mechanism maintained by an appointed Registration
        Authority that gives a fully backward compatible way to easily and cheaply
        differentiate not only between different dialects of English (or any other language)
        but also dialects of different geographical regions. Furthermore, this solution does
        not preclude the possibility of unambiguously identifying many alternative
        character styles as well, provided these styles are exhaustively documented in the
        Register maintained by the Registration Authority. It is this solution that has been
        adopted hereby by the SEPA community.

        (1) In this standard, the raw Unicode characters and their mapped equivalent are
        used interchangeably. This is implicitly allowed by ISO 20022-7.2.1.1.
        Unicode code points are denoted by U+hex digits. ISO 10646 as referred to by ISO
        20022-7.2.1.1 uses the same code points where both are sensible
     */
    public static class SepaTextConverter
    {
        /// <summary>
        /// Formats one UTF-16 unit as "U+" plus four uppercase hex digits, e.g. 'é' gives "U+00E9".
        /// A surrogate pair yields two separate codes.
        /// </summary>
        public static string CharToUnicode(char ch)
        {
            return string.Format("U+{0:X4}", ((int)ch));
        }
        public static char UnicodeToChar(string unicode)
        {
            // The hex digits after the two-character prefix are parsed. ConvertFromUtf32 throws
            // for surrogate values or values above 0x10FFFF, and for supplementary code points
            // only the high surrogate is kept.
            int charVal = int.Parse(unicode.Substring(2, unicode.Length-2), NumberStyles.HexNumber);
            return char.ConvertFromUtf32(charVal)[0];
        }
        /// <summary>
        /// Null passes through. A converter result without the "U+" prefix is dropped, so an empty
        /// array deletes the character and several codes expand it.
        /// </summary>
        public static string SepaConvert(string str, ISepaUnicodeConverter converter)
        {
            if(str == null)
                return null;

            List<char> result = new List<char>();
            foreach(char ch in str)
            {
                if(char.IsControl(ch)) //Do not allow any control character. Replace with space.
                    result.Add(' ');
                else
                {
                    string[] unicodes = converter.GetConversionUnicodes(CharToUnicode(ch));

                    // Add only the unicode chars
                    foreach(string uncd in unicodes)
                        if(uncd.StartsWith("U+"))
                            result.Add(UnicodeToChar(uncd));
                }
            }

            return string.Join(string.Empty, result);
        }
        public static string[] UnicodeString(string s)
        {
            List<string> result = new List<string>();
            foreach(char ch in s)
                result.Add(CharToUnicode(ch));
            return result.ToArray();
        }

        private static ISepaUnicodeConverter defConverter = new SepaUnicodeConverter();
        public static string SepaConvert(this string str)
        {
            return SepaConvert(str, defConverter);
        }
    }
}
