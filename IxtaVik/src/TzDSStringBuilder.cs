using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace IxtaVik
{
	/// <summary>
	/// A placeholder a text may use as [name]: its localized name, its other names and the data
	/// set column it reads.
	/// </summary>
	public class TzDSStringAlias
	{
		public TzDSStringAlias(string locName, string columnName, params string[] aliases)
		{
			LocName = locName;
			ColumnName = columnName;
			Aliases = aliases;
		}

		public string LocName { get; private set; }
		public string ColumnName { get; private set; }
		public string[] Aliases { get; private set; }

		public override string ToString()
		{
			return LocName;
		}
	}

	/// <summary>
	/// Fills the [alias] placeholders of a text (file names, DMS fields, column headings) with the
	/// values of the first rows of DS. Every column of DS is an alias by its own name; the
	/// builders of a document kind add their localized aliases.
	/// </summary>
	public class TzDSStringBuilder
	{
		private static readonly Regex AliasRegex = new Regex(@"\[(?<alias>[^\[\]]+)\]");

		public DataSet DS { get; set; }

		protected virtual IEnumerable<TzDSStringAlias> OnGetAliases()
		{
			if (DS == null)
				yield break;
			foreach (DataTable table in DS.Tables)
				foreach (DataColumn column in table.Columns)
					yield return new TzDSStringAlias(column.ColumnName, column.ColumnName, table.TableName + "." + column.ColumnName);
		}

		public List<TzDSStringAlias> GetPublicAliases()
		{
			return OnGetAliases().ToList();
		}

		/// <summary>
		/// Replaces each [alias] by its value; an unknown alias stays as it is.
		/// </summary>
		public string ParseLocalizedText(string text)
		{
			if (string.IsNullOrEmpty(text))
				return text;
			List<TzDSStringAlias> aliases = GetPublicAliases();
			return AliasRegex.Replace(text, match =>
			{
				string name = match.Groups["alias"].Value.Trim();
				TzDSStringAlias alias = aliases.FirstOrDefault(a => string.Equals(a.LocName, name, StringComparison.OrdinalIgnoreCase)
					|| a.Aliases.Any(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase)));
				object value = alias == null ? null : GetValue(alias.ColumnName);
				return value == null ? match.Value : Convert.ToString(value);
			});
		}

		private object GetValue(string columnName)
		{
			if (DS != null)
				foreach (DataTable table in DS.Tables)
					if (table.Columns.Contains(columnName) && table.Rows.Count > 0)
						return table.Rows[0][columnName];
			return null;
		}
	}

	public class TzTransactionDSStringBuilder : TzDSStringBuilder
	{
	}

	public class TzReportDSStringBuilder : TzDSStringBuilder
	{
	}

	public class TzAutomationDSStringBuilder : TzDSStringBuilder
	{
	}

	/// <summary>Texts of the chart of accounts amount grids (client and column dates/names).</summary>
	public class TzCOAAmountDSStringBuilder : TzDSStringBuilder
	{
	}

	/// <summary>
	/// Invoice texts also know the localized aliases of TzInvoiceStringAliases.
	/// </summary>
	public class TzInvoiceDSStringBuilder : TzDSStringBuilder
	{
		protected override IEnumerable<TzDSStringAlias> OnGetAliases()
		{
			foreach (FieldInfo member in typeof(TzInvoiceStringAliases).GetFields(BindingFlags.Public | BindingFlags.Static))
			{
				TzAliasLocNameAttribute locName = member.GetCustomAttribute<TzAliasLocNameAttribute>();
				TzDSStringAliasAttribute alias = member.GetCustomAttribute<TzDSStringAliasAttribute>();
				if (locName != null && alias != null)
					yield return new TzDSStringAlias(TzLocalization.CreateText(locName.LocalizationID, locName.Text), TzAttributProvider.GetShortName(alias.Field), alias.Name, member.Name);
			}
			foreach (TzDSStringAlias alias in base.OnGetAliases())
				yield return alias;
		}
	}
}
