using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using System.Reflection;

namespace IxtaVik
{
	/// <summary>
	/// What a member of a filter enum describes, read from its attributes: the column name (first
	/// argument of TzField or TzReference, else the member name), the field type (TzField's
	/// TzFieldType; a TzReference takes the type of the member it refers to) with the column type
	/// and default value it stands for, and the length limits.
	/// </summary>
	public class TzField
	{
		private static readonly Dictionary<Enum, TzField> cache = new Dictionary<Enum, TzField>();

		public Enum Field { get; private set; }
		public string Name { get; private set; }
		public TzFieldType FieldType { get; private set; }
		public Type Type { get; private set; }
		public object DefaultValue { get; private set; }
		public int minSymbols { get; private set; }
		public int maxSymbols { get; private set; }
		/// <summary>The column is no column of its table: taken from another table (TzReference) or computed (TzField's criterion).</summary>
		public bool IsReference { get; private set; }

		public static implicit operator Enum(TzField field)
		{
			return field == null ? null : field.Field;
		}

		public static explicit operator TzField(Enum field)
		{
			return field == null ? null : Get(field);
		}

		/// <summary>The column name.</summary>
		public override string ToString()
		{
			return Name;
		}

		public static TzField Get(Enum field)
		{
			lock (cache)
			{
				TzField info;
				if (!cache.TryGetValue(field, out info))
				{
					info = new TzDataColumn(field);
					cache.Add(field, info);
				}
				return info;
			}
		}

		protected TzField(Enum field)
		{
			Field = field;
			Name = TzAttributProvider.GetShortName(field);
			Type = typeof(string);
			DefaultValue = DBNull.Value;
			TzFieldAttribute fieldAttr = TzAttributProvider.GetAttribute<TzFieldAttribute>(field);
			if (fieldAttr != null)
			{
				SetFieldType(fieldAttr.FieldType);
				IsReference = fieldAttr.HasCriteria;
				minSymbols = fieldAttr.MinLength;
				maxSymbols = fieldAttr.MaxLength;
			}
			TzReferenceAttribute refAttr = TzAttributProvider.GetAttribute<TzReferenceAttribute>(field);
			if (refAttr != null)
			{
				IsReference = true;
				// A reference declared with a type of its own (TzField) keeps it.
				if (refAttr.Target != null && !refAttr.Target.Equals(field) && fieldAttr == null)
				{
					// The target's column type (a target without a field attribute is a text column).
					TzField target = Get(refAttr.Target);
					FieldType = target.FieldType;
					Type = target.Type;
					DefaultValue = target.DefaultValue;
					minSymbols = target.minSymbols;
					maxSymbols = target.maxSymbols;
				}
			}
		}

		/// <summary>
		/// The field type names say the column type and its default (Integer1m: int, -1;
		/// Decimal0: decimal, 0; False: bool, false; SqlDateMin: date, SQL's smallest date ...).
		/// </summary>
		private void SetFieldType(TzFieldType fieldType)
		{
			FieldType = fieldType;
			string name = fieldType.ToString();
			if (name.StartsWith("Integer") || name == "Enum")
			{
				Type = typeof(int);
				DefaultValue = name == "Integer1m" ? -1 : name == "Integer1" ? 1 : 0;
			}
			else if (name.StartsWith("Decimal"))
			{
				Type = typeof(decimal);
				DefaultValue = name == "Decimal1" ? 1m : 0m;
			}
			else if (name == "False" || name == "True" || name == "Bool" || name == "Bit")
			{
				Type = typeof(bool);
				DefaultValue = name == "True";
			}
			else if (name.Equals("Guid", StringComparison.OrdinalIgnoreCase))
			{
				Type = typeof(Guid);
				DefaultValue = Guid.Empty;
			}
			else if (name.Contains("Date") || name.Contains("Time"))
			{
				Type = typeof(DateTime);
				DefaultValue = name == "SqlDateMin" ? SqlDateTime.MinValue.Value : name == "DateMin" ? DateTime.MinValue : (object)DBNull.Value;
			}
			else if (name == "Binary" || name == "Image")
			{
				Type = typeof(byte[]);
				DefaultValue = DBNull.Value;
			}
			else
			{
				Type = typeof(string);
				DefaultValue = string.Empty;
			}
		}
	}

	/// <summary>
	/// A table: its SQL name, its filter enum (the enum marked [TzSetupTable(table)]) and foreign
	/// filter (marked [TzSetupTable(table, true)]); its key (PKey).
	/// </summary>
	public class TzTableInfo
	{
		public TzTable Table { get; private set; }
		public string TableName { get; private set; }
		public Type FilterType { get; internal set; }
		public Type FrnFilterType { get; internal set; }

		internal TzTableInfo(TzTable table)
		{
			Table = table;
			TableName = TzAttributProvider.GetName(table);
		}

		/// <summary>The fields of the table and of its foreign filter.</summary>
		public IEnumerable<TzField> Fields
		{
			get
			{
				foreach (Type type in new Type[] { FilterType, FrnFilterType })
					if (type != null)
						foreach (Enum value in TzAttributProvider.GetEnums(type))
							yield return TzField.Get(value);
			}
		}

		private Enum pKey;

		/// <summary>
		/// The key field: the filter's member whose column is the table's name with ID (AccountID), else its
		/// member ID, else PKey, else its first member (null when the table has no filter).
		/// </summary>
		public Enum PKey
		{
			get
			{
				if (pKey != null || FilterType == null)
					return pKey;
				Enum[] members = TzAttributProvider.GetEnums(FilterType).Cast<Enum>().ToArray();
				string name = Enum.GetNames(FilterType).FirstOrDefault(n => n == "ID" || n == "Id") ?? Enum.GetNames(FilterType).FirstOrDefault(n => n == "PKey");
				pKey = members.FirstOrDefault(f => string.Equals(TzField.Get(f).Name, TableName + "ID", StringComparison.OrdinalIgnoreCase))
					?? (name != null ? (Enum)Enum.Parse(FilterType, name) : members.FirstOrDefault());
				return pKey;
			}
		}

		/// <summary>Every field of the table, its own and the foreign ones.</summary>
		public TzFilter Filter
		{
			get
			{
				TzFilter filter = new TzFilter(FilterType);
				foreach (TzField info in Fields)
					filter.Add(info.Field);
				return filter;
			}
		}

		/// <summary>The table's own fields (its filter enum), without the foreign ones.</summary>
		public TzFilter FilterPrimary
		{
			get { return new TzFilter(FilterType).All; }
		}

		/// <summary>The fields checked on import (marked TzValidationField).</summary>
		public TzFilter FilterValidation
		{
			get
			{
				TzFilter filter = new TzFilter(FilterType);
				foreach (TzField info in Fields)
					if (TzAttributProvider.GetAttribute<TzValidationFieldAttribute>(info.Field) != null)
						filter = filter | info.Field;
				return filter;
			}
		}

		/// <summary>The fields by which an imported row is found to be a row the table holds (marked TzCoincedenceField).</summary>
		public IEnumerable<TzField> CoincedenceFields
		{
			get { return Fields.Where(f => TzAttributProvider.GetAttribute<TzCoincedenceFieldAttribute>(f.Field) != null); }
		}

		/// <summary>The fields by column name (ignoring case).</summary>
		public Dictionary<string, Enum> AllStringEnum
		{
			get
			{
				Dictionary<string, Enum> result = new Dictionary<string, Enum>(StringComparer.OrdinalIgnoreCase);
				foreach (TzField info in Fields)
					if (!result.ContainsKey(info.Name))
						result.Add(info.Name, info.Field);
				return result;
			}
		}

		private Enum FieldByName(string name)
		{
			Enum field;
			return AllStringEnum.TryGetValue(name, out field) ? field : null;
		}

		private int lastNewID = -1;

		/// <summary>A temporary key for a new row (-2, -3, ...): -1 stays "no row", the database gives the real key.</summary>
		public int NewID()
		{
			return System.Threading.Interlocked.Decrement(ref lastNewID);
		}

		/// <summary>Whether a field is the other field or joined to it ([TzJoin]).</summary>
		public static bool IsLinkedTo(Enum field, Enum linkedField)
		{
			if (field == null || linkedField == null)
				return false;
			TzJoinAttribute join = TzAttributProvider.GetAttribute<TzJoinAttribute>(field);
			return field.Equals(linkedField) || (join != null && linkedField.Equals(join.Field));
		}

		/// <summary>A field of the table as its column (null when the table has no such field).</summary>
		public TzDataColumn this[Enum field]
		{
			get { return field == null ? null : (TzDataColumn)TzField.Get(field); }
		}

		/// <summary>The column of that name (ignoring case), or null; a computed value of the foreign filter (no reference) is no column.</summary>
		public TzDataColumn this[string columnName]
		{
			get
			{
				TzDataColumn column = this[FieldByName(columnName)];
				return column != null && column.Enum.GetType() == FrnFilterType && !column.IsReference ? null : column;
			}
		}

		/// <summary>The name of the key column.</summary>
		public string IDColumnName { get { return PKey == null ? null : this[PKey].Name; } }

		/// <summary>The table's setup (its filter's TzSetupTable attribute), null without a filter.</summary>
		public TzSetupTableAttribute settingsAttribute { get { return FilterType == null ? null : TzAttributProvider.GetSetupTable(FilterType); } }

		public Enum enumClientFID { get { return FieldByName("clientFID"); } }
		public Enum enumUserFID { get { return FieldByName("userFID"); } }
		public Enum enumModifyDate { get { return FieldByName("modifyDate"); } }

		/// <summary>How the table is kept: a table without a filter of its own columns is virtual (no storage).</summary>
		public TzTableSettings Settings { get { return new TzTableSettings { IsVirtual = FilterType == null }; } }
	}

	public class TzTableSettings
	{
		public bool IsVirtual { get; set; }
	}

	/// <summary>
	/// The tables of the data model, found from the filter enums' TzSetupTable attributes.
	/// </summary>
	public class TzTableProvider
	{
		private static readonly Lazy<TzTableProvider> instance = new Lazy<TzTableProvider>(() => new TzTableProvider());

		public static TzTableProvider Instance
		{
			get { return instance.Value; }
		}

		public readonly Dictionary<TzTable, TzTableInfo> dictTablesByEnum = new Dictionary<TzTable, TzTableInfo>();
		private readonly Dictionary<Type, TzTableInfo> tablesByFilter = new Dictionary<Type, TzTableInfo>();

		private TzTableProvider()
		{
			foreach (TzTable table in Enum.GetValues(typeof(TzTable)))
				if (!dictTablesByEnum.ContainsKey(table))
					dictTablesByEnum.Add(table, new TzTableInfo(table));
			Type[] types;
			try
			{
				types = typeof(TzTableProvider).Assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException ex)
			{
				types = ex.Types.Where(t => t != null).ToArray();
			}
			foreach (Type type in types.Where(t => t.IsEnum))
			{
				TzSetupTableAttribute setup = TzAttributProvider.GetSetupTable(type);
				if (setup == null)
					continue;
				TzTableInfo info = this[setup.Table];
				if (setup.Foreign)
					info.FrnFilterType = type;
				else
					info.FilterType = type;
				tablesByFilter[type] = info;
			}
		}

		public TzTableInfo this[TzTable table]
		{
			get
			{
				TzTableInfo info;
				if (!dictTablesByEnum.TryGetValue(table, out info))
				{
					info = new TzTableInfo(table);
					dictTablesByEnum.Add(table, info);
				}
				return info;
			}
		}

		/// <summary>The table of an enum member (a table or a field of a table's filter), or null.</summary>
		public TzTableInfo this[Enum value]
		{
			get { return value is TzTable ? this[(TzTable)value] : value == null ? null : GetTableInfo(value.GetType()); }
		}

		/// <summary>The table a DataTable of that name holds (its SQL name or another name of it), or null.</summary>
		public TzTableInfo Find(string tableName)
		{
			TzTable table;
			if (string.IsNullOrEmpty(tableName) || !char.IsLetter(tableName[0]) || !Enum.TryParse(tableName, true, out table))
				return this[tableName];
			return this[table];
		}

		/// <summary>The table of that SQL name (ignoring case), or null.</summary>
		public TzTableInfo this[string tableName]
		{
			get { return dictTablesByEnum.Values.FirstOrDefault(t => t.FilterType != null && string.Equals(t.TableName, tableName, StringComparison.OrdinalIgnoreCase)); }
		}

		/// <summary>The table a filter enum belongs to, or null.</summary>
		public TzTableInfo GetTableInfo(Type filterType)
		{
			TzTableInfo info;
			return tablesByFilter.TryGetValue(filterType, out info) ? info : null;
		}

		public string GetTableName(TzTable table)
		{
			return this[table].TableName;
		}

		public string GetTableName(Enum table)
		{
			return this[table].TableName;
		}

		public TzFilter AllTableFilter
		{
			get { return new TzFilter(typeof(TzTable)).All; }
		}
	}
}
