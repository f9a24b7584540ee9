using System;
using System.Collections.Generic;
using System.Globalization;

namespace JalraRex
{
    /// <summary>
    /// Checks master data codes against the ISO code lists (taken from the culture data of the
    /// framework): GetISOValue gives the ISO code a code stands for (e.g. "CHE" gives "CH"), or
    /// null for a code the list does not know.
    /// </summary>
    internal abstract class TzISOFileConverter
    {
        private Dictionary<string, string> codes;

        /// <summary>The codes of the list, each with the ISO code it stands for.</summary>
        protected abstract IEnumerable<KeyValuePair<string, string>> ReadCodes();

        internal string GetISOValue(string code)
        {
            if (codes == null)
            {
                Dictionary<string, string> read = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (KeyValuePair<string, string> item in ReadCodes())
                    if (!string.IsNullOrEmpty(item.Key) && !read.ContainsKey(item.Key))
                        read.Add(item.Key, item.Value.ToUpperInvariant());
                codes = read;
            }
            string iso;
            return code != null && codes.TryGetValue(code.Trim(), out iso) ? iso : null;
        }

        protected static IEnumerable<RegionInfo> Regions()
        {
            foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
            {
                RegionInfo region = null;
                try
                {
                    region = new RegionInfo(culture.Name);
                }
                catch (ArgumentException)
                {
                }
                if (region != null)
                    yield return region;
            }
        }
    }

    /// <summary>Countries: the two-letter code; the three-letter code stands for it.</summary>
    internal class TzCountryFileConverter : TzISOFileConverter
    {
        protected override IEnumerable<KeyValuePair<string, string>> ReadCodes()
        {
            foreach (RegionInfo region in Regions())
            {
                yield return new KeyValuePair<string, string>(region.TwoLetterISORegionName, region.TwoLetterISORegionName);
                yield return new KeyValuePair<string, string>(region.ThreeLetterISORegionName, region.TwoLetterISORegionName);
            }
        }
    }

    /// <summary>Currencies: the three-letter ISO 4217 code.</summary>
    internal class TzCurrencyFileConverter : TzISOFileConverter
    {
        protected override IEnumerable<KeyValuePair<string, string>> ReadCodes()
        {
            foreach (RegionInfo region in Regions())
                yield return new KeyValuePair<string, string>(region.ISOCurrencySymbol, region.ISOCurrencySymbol);
        }
    }

    /// <summary>Languages: the two-letter ISO 639-1 code; the three-letter code stands for it.</summary>
    internal class TzLanguageFileConverter : TzISOFileConverter
    {
        protected override IEnumerable<KeyValuePair<string, string>> ReadCodes()
        {
            foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.NeutralCultures))
            {
                if (culture.TwoLetterISOLanguageName.Length != 2)
                    continue;
                yield return new KeyValuePair<string, string>(culture.TwoLetterISOLanguageName, culture.TwoLetterISOLanguageName);
                yield return new KeyValuePair<string, string>(culture.ThreeLetterISOLanguageName, culture.TwoLetterISOLanguageName);
            }
        }
    }
}
