using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using TelbeNix;

namespace ATM
{
	/// <summary>
	/// Converts the VAT codes of an export by a conversion file: one line "code;exportCode" or
	/// "code;exportCode;validFrom" (yyyy-MM-dd) each; a code converts to the entry valid at the
	/// posting date, and stays as it is without one. It asks nothing, so it needs no owner window.
	/// </summary>
	public class TzVATConverter
	{
		private readonly TzVATConversionKind kind;
		private readonly string path;
		private List<string[]> entries;

		public TzVATConverter(TzVATConversionKind kind, string path, IWin32Window owner)
		{
			this.kind = kind;
			this.path = path;
		}

		public string GetVATConvertedExport(string vatCode, bool convert, DateTime date)
		{
			if (!convert || kind == TzVATConversionKind.None)
				return vatCode;
			if (entries == null)
			{
				entries = new List<string[]>();
				foreach (string line in File.ReadAllLines(path))
				{
					string[] parts = line.Split(';');
					if (parts.Length >= 2)
						entries.Add(parts);
				}
			}
			string result = vatCode;
			DateTime resultFrom = DateTime.MinValue;
			foreach (string[] entry in entries)
			{
				DateTime from = entry.Length > 2 && entry[2].Trim().Length > 0
					? DateTime.ParseExact(entry[2].Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture) : DateTime.MinValue;
				if (entry[0].Trim() == vatCode && from <= date && from >= resultFrom)
				{
					result = entry[1].Trim();
					resultFrom = from;
				}
			}
			return result;
		}
	}
}
