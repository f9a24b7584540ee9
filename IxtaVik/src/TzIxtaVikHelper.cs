using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace IxtaVik
{
	public static partial class TzIxtaVikHelper
	{
		public static bool EqualNoCase(this string a, string b)
		{
			return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// The time rounded as SQL Server's datetime stores it, so it compares equal after a round trip.
		/// </summary>
		public static DateTime SqlDateTime(DateTime value)
		{
			return new SqlDateTime(value).Value;
		}

		/// <summary>
		/// A text for an N'...' SQL literal: single quotes doubled.
		/// </summary>
		public static string SQLString(string value)
		{
			return value == null ? string.Empty : value.Replace("'", "''");
		}

		/// <summary>
		/// The keys (IDs) of the rows.
		/// </summary>
		public static List<int> ToIntList(TzDataTable table)
		{
			return table.Rows.Select(r => r.ID).ToList();
		}

		private static IEnumerable<PropertyInfo> CopyableProperties(Type type)
		{
			return type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0);
		}

		/// <summary>
		/// Copies the public read/write properties and fields of source to target (the ones both types have).
		/// </summary>
		public static void CopyProperties(object source, object target)
		{
			Type targetType = target.GetType();
			foreach (PropertyInfo p in CopyableProperties(source.GetType()))
			{
				PropertyInfo tp = targetType.GetProperty(p.Name, BindingFlags.Public | BindingFlags.Instance);
				if (tp != null && tp.CanWrite && tp.PropertyType.IsAssignableFrom(p.PropertyType))
					tp.SetValue(target, p.GetValue(source, null), null);
			}
			foreach (FieldInfo f in source.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				FieldInfo tf = targetType.GetField(f.Name, BindingFlags.Public | BindingFlags.Instance);
				if (tf != null && !tf.IsInitOnly && tf.FieldType.IsAssignableFrom(f.FieldType))
					tf.SetValue(target, f.GetValue(source));
			}
		}

		/// <summary>
		/// True when the public read/write properties of both objects are equal, except the ignored ones.
		/// </summary>
		public static bool CompareProperties(object a, object b, string[] ignore)
		{
			if (a == null || b == null)
				return a == b;
			if (a.GetType() != b.GetType())
				return false;
			foreach (PropertyInfo p in CopyableProperties(a.GetType()))
			{
				if (ignore != null && ignore.Contains(p.Name))
					continue;
				if (!Equals(p.GetValue(a, null), p.GetValue(b, null)))
					return false;
			}
			return true;
		}

		/// <summary>
		/// Reads an object from its XML (as XmlSerializer writes it) into an existing object.
		/// </summary>
		public static void Deserialize(object target, string xml)
		{
			XmlSerializer serializer = new XmlSerializer(target.GetType());
			using (StringReader reader = new StringReader(xml))
				CopyProperties(serializer.Deserialize(reader), target);
		}
	}
}
