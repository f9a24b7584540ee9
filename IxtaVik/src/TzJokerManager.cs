using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace IxtaVik
{
	/// <summary>
	/// Fills the placeholders ("$1", "$2", ...) of a text template. The placeholders are the
	/// TzFieldJoker attributes of a jokers enum; each names the column whose value replaces it.
	/// </summary>
	public static class TzJokerManager
	{
		/// <summary>
		/// The template with each placeholder replaced by its column's value in the row; a
		/// placeholder whose column the row lacks stays as it is.
		/// </summary>
		public static string GetString(string template, Type jokerType, DataRow row)
		{
			return GetString(template, jokerType, new[] { row });
		}

		/// <summary>
		/// The same for several rows: a placeholder takes the different values of its column in
		/// the rows, joined by ", ".
		/// </summary>
		public static string GetString(string template, Type jokerType, DataTable table)
		{
			return GetString(template, jokerType, table.Rows.Cast<DataRow>().ToArray());
		}

		static string GetString(string template, Type jokerType, DataRow[] rows)
		{
			if (string.IsNullOrEmpty(template) || jokerType == null || rows.Length == 0)
				return template;
			// Longer tokens first, so "$1" does not take the start of "$10".
			IEnumerable<TzFieldJokerAttribute> jokers = jokerType.GetFields(BindingFlags.Public | BindingFlags.Static)
				.Select(fi => (TzFieldJokerAttribute)Attribute.GetCustomAttribute(fi, typeof(TzFieldJokerAttribute)))
				.Where(j => j != null && !string.IsNullOrEmpty(j.Joker))
				.OrderByDescending(j => j.Joker.Length);
			string result = template;
			foreach (TzFieldJokerAttribute joker in jokers)
			{
				if (result.IndexOf(joker.Joker, StringComparison.Ordinal) < 0)
					continue;
				string column = joker.Field is Enum ? TzAttributProvider.GetShortName((Enum)joker.Field) : Convert.ToString(joker.Field);
				if (!rows[0].Table.Columns.Contains(column))
					continue;
				string value = string.Join(", ", rows.Select(r => ToText(r[column])).Where(v => v.Length > 0).Distinct());
				result = result.Replace(joker.Joker, value);
			}
			return result;
		}

		static string ToText(object value)
		{
			if (value == null || value is DBNull)
				return string.Empty;
			if (value is DateTime)
				return ((DateTime)value).ToShortDateString();
			return Convert.ToString(value).Trim();
		}
	}
}
