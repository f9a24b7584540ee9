using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;

namespace IxtaVik
{
	/// <summary>
	/// Reads the attributes of enum members and enum types. Members that share a value (the
	/// spellings of one name) share their attributes: the first spelling that carries an
	/// attribute gives it.
	/// </summary>
	public static class TzAttributProvider
	{
		static readonly ConcurrentDictionary<Type, Dictionary<long, List<FieldInfo>>> fields = new ConcurrentDictionary<Type, Dictionary<long, List<FieldInfo>>>();

		static List<FieldInfo> GetFields(Enum value)
		{
			Dictionary<long, List<FieldInfo>> byValue = fields.GetOrAdd(value.GetType(), type =>
			{
				var d = new Dictionary<long, List<FieldInfo>>();
				foreach (FieldInfo fi in type.GetFields(BindingFlags.Public | BindingFlags.Static))
				{
					long key = Convert.ToInt64(fi.GetRawConstantValue());
					List<FieldInfo> list;
					if (!d.TryGetValue(key, out list))
						d[key] = list = new List<FieldInfo>();
					list.Add(fi);
				}
				return d;
			});
			List<FieldInfo> result;
			return byValue.TryGetValue(Convert.ToInt64(value), out result) ? result : new List<FieldInfo>();
		}

		/// <summary>
		/// The attribute T of the member, or null when none of its spellings has one.
		/// </summary>
		public static T GetAttribute<T>(Enum value) where T : Attribute
		{
			foreach (FieldInfo fi in GetFields(value))
			{
				T attr = (T)Attribute.GetCustomAttribute(fi, typeof(T));
				if (attr != null)
					return attr;
			}
			return null;
		}

		/// <summary>
		/// The TzCommand attribute of a command, with Cmd set to it; null for a command without
		/// one (such a command needs no access right).
		/// </summary>
		public static TzCommandAttribute GetCommandAttribute(TzCommand cmd)
		{
			TzCommandAttribute attr = GetAttribute<TzCommandAttribute>(cmd);
			if (attr != null)
				attr.Cmd = cmd;
			return attr;
		}

		public static TzLocalizationAttribute GetLocalizationAttribute(Enum value)
		{
			return GetAttribute<TzLocalizationAttribute>(value);
		}

		/// <summary>
		/// The text of the member's TzText attribute, or empty when it has none.
		/// </summary>
		public static string ToText(Enum value)
		{
			TzTextAttribute attr = GetAttribute<TzTextAttribute>(value);
			return attr == null ? string.Empty : attr.Text;
		}

		/// <summary>
		/// The member's first declared name, or its number when it is no member. A table (TzTable) is
		/// named as its ToString names it, the table's name (see TzTable).
		/// </summary>
		public static string GetName(Enum value)
		{
			List<FieldInfo> list = GetFields(value);
			return list.Count > 0 && !(value is TzTable) ? list[0].Name : value.ToString();
		}

		/// <summary>
		/// The column name of a filter member: the name its TzField or TzReference attribute gives,
		/// else the member's name.
		/// </summary>
		public static string GetShortName(Enum field)
		{
			TzFieldAttribute fieldAttr = GetAttribute<TzFieldAttribute>(field);
			if (fieldAttr != null)
				return fieldAttr.Name;
			TzReferenceAttribute refAttr = GetAttribute<TzReferenceAttribute>(field);
			if (refAttr != null)
				return refAttr.Name;
			return GetName(field);
		}

		/// <summary>
		/// The column of a filter member as SQL names it: [table].[column] for a column of the
		/// table, the sub-select of a reference (its target's row by the key), [column] for
		/// another foreign (computed) one.
		/// </summary>
		public static string GetFullName(Enum field)
		{
			TzSetupTableAttribute table = GetSetupTable(field.GetType());
			string column = "[" + GetShortName(field) + "]";
			TzReferenceAttribute reference = GetAttribute<TzReferenceAttribute>(field);
			TzTableInfo target = reference == null || reference.Key == null || reference.Target == null ? null : TzTableProvider.Instance.GetTableInfo(reference.Target.GetType());
			if (target != null && target.PKey != null)
			{
				string inner = "(SELECT TOP 1 r.[" + GetShortName(reference.Target) + "] FROM [" + target.TableName + "] r WHERE r.[" + GetShortName(target.PKey) + "] = " + GetFullName(reference.Key) + ")";
				return string.IsNullOrEmpty(reference.Template) ? inner : reference.Template.Replace("<?>", inner).Replace("<@>", "[" + GetName(table.Table) + "]");
			}
			if (table == null || table.Foreign)
				return column;
			return "[" + GetName(table.Table) + "]." + column;
		}

		/// <summary>
		/// The TzSetupTable attribute of a filter enum, or null.
		/// </summary>
		public static TzSetupTableAttribute GetSetupTable(Type filterType)
		{
			return (TzSetupTableAttribute)Attribute.GetCustomAttribute(filterType, typeof(TzSetupTableAttribute));
		}

		/// <summary>
		/// A new data view of that type with its columns' default settings.
		/// </summary>
		public static TzDataView GetDataView(TzDataViewEnum dataView)
		{
			return new TzDataView(dataView);
		}

		/// <summary>
		/// The members of an enum type, each value once.
		/// </summary>
		public static Array GetEnums(Type enumType)
		{
			var values = new List<object>();
			var seen = new HashSet<long>();
			foreach (FieldInfo fi in enumType.GetFields(BindingFlags.Public | BindingFlags.Static))
			{
				if (seen.Add(Convert.ToInt64(fi.GetRawConstantValue())))
					values.Add(fi.GetValue(null));
			}
			Array result = Array.CreateInstance(enumType, values.Count);
			for (int i = 0; i < values.Count; i++)
				result.SetValue(values[i], i);
			return result;
		}
	}
}
