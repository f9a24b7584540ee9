/*
 * Splits text that holds several concatenated XML documents at each "<?xml" declaration.
 */
using System.Linq;

namespace SelviRel
{
    public static class XmlSplitterHelper
    {
        static string _splitArgument = "<?xml";
        /// <summary>
        /// Example: "&lt;?xml a/&gt;&lt;?xml b/&gt;" gives two pieces, each with the prefix
        /// restored, and text before the first declaration also gets the prefix. A single piece
        /// returns the input unchanged, and the match is case-sensitive.
        /// </summary>
        public static string[] SplitXml(string input)
        {
            var result = 
                input.Split(new[] { _splitArgument}, System.StringSplitOptions.RemoveEmptyEntries)
                    .Select(s => _splitArgument + s)
                    .ToArray();

            if (result.Length > 1) return result;
            return new[] {input};
        }
    }
}
