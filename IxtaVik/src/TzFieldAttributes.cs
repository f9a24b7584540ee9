using System;

namespace IxtaVik
{
	/// <summary>
	/// Binds a filter enum to its table; Foreign marks the enum that lists the columns other tables
	/// give to that table (joined or computed ones). A member that is another's spelling (an alias,
	/// PKey = AccountID: it reads and writes that member's column) is declared right after that member
	/// and its other spellings: a member without a value counts on from the one before it, so after an
	/// alias elsewhere it would take another member's value and become a spelling of that column.
	/// </summary>
	[AttributeUsage(AttributeTargets.Enum)]
	public class TzSetupTableAttribute : Attribute
	{
		public TzSetupTableAttribute(TzTable table) : this(table, false) { }

		public TzSetupTableAttribute(TzTable table, bool foreign)
		{
			Table = table;
			Foreign = foreign;
		}

		public TzTable Table { get; private set; }

		public bool Foreign { get; private set; }

		/// <summary>The name of the table's key column.</summary>
		public string KeyEnumName { get { return TzTableProvider.Instance[Table].IDColumnName; } }
	}

	/// <summary>
	/// Binds a data row class to its table.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class TzTableNameAttribute : Attribute
	{
		public TzTableNameAttribute(TzTable table)
		{
			Table = table;
		}

		public TzTable Table { get; private set; }
	}

	/// <summary>
	/// A column of a filter enum: its name, its type and, for computed columns, the criterion that
	/// gives its value, or the length limits of a text column. Updatable false: the column is read
	/// but never written back.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class TzFieldAttribute : Attribute
	{
		public TzFieldAttribute(string name, TzFieldType fieldType)
		{
			Name = name;
			FieldType = fieldType;
		}

		public TzFieldAttribute(string name, TzFieldType fieldType, bool updatable) : this(name, fieldType)
		{
			Updatable = updatable;
		}

		public TzFieldAttribute(string name, TzFieldType fieldType, TzCriteriaFilter criteria) : this(name, fieldType)
		{
			Criteria = criteria;
			HasCriteria = true;
		}

		public TzFieldAttribute(string name, TzFieldType fieldType, int minLength, int maxLength) : this(name, fieldType)
		{
			MinLength = minLength;
			MaxLength = maxLength;
		}

		public TzFieldAttribute(string name, TzFieldType fieldType, int minLength, int maxLength, bool updatable) : this(name, fieldType, minLength, maxLength)
		{
			Updatable = updatable;
		}

		public string Name { get; private set; }

		public TzFieldType FieldType { get; private set; }

		public TzCriteriaFilter Criteria { get; private set; }

		public bool HasCriteria { get; private set; }

		public int MinLength { get; private set; }

		public int MaxLength { get; private set; }

		public bool Updatable { get; private set; } = true;
	}

	/// <summary>
	/// A column taken from another table: Key is the column of this table that points there,
	/// Target the column read there; Template, when given, wraps the read value ("&lt;?&gt;" is
	/// the value, "&lt;@&gt;" the row of this table).
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class TzReferenceAttribute : Attribute
	{
		public TzReferenceAttribute(string name, object key, object target) : this(name, null, key, target) { }

		public TzReferenceAttribute(string name, string template, object key, object target)
		{
			Name = name;
			Template = template;
			Key = (Enum)key;
			Target = (Enum)target;
		}

		public string Name { get; private set; }

		public string Template { get; private set; }

		public Enum Key { get; private set; }

		public Enum Target { get; private set; }
	}

	/// <summary>
	/// Describes a column for import and validation; State says whether a value is required.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class TzDescriptionAttribute : Attribute
	{
		public TzDescriptionAttribute(string description, TzRequieredState state)
		{
			Description = description;
			State = state;
		}

		public string Description { get; private set; }

		public TzRequieredState State { get; private set; }
	}

	/// <summary>
	/// Marks a column whose value is checked against its lookup table.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class TzValidationFieldAttribute : Attribute
	{
	}

	/// <summary>
	/// Marks a column whose equal values make two rows the same record.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class TzCoincedenceFieldAttribute : Attribute
	{
	}

	/// <summary>
	/// Marks a column that is blanked when the data is anonymized.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class TzAnonymizedFieldAttribute : Attribute
	{
	}

	/// <summary>
	/// Marks a date column that moves on with the period when rows are copied forward.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class TzDateFieldIncreaseAttribute : Attribute
	{
		public TzDateFieldIncreaseAttribute(bool increase)
		{
			Increase = increase;
		}

		public bool Increase { get; private set; }
	}

	/// <summary>
	/// How a column takes part in an export.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class TzExportFieldAttribute : Attribute
	{
		public TzExportFieldAttribute(TzExportFieldKind kind)
		{
			Kind = kind;
		}

		public TzExportFieldKind Kind { get; private set; }
	}

	/// <summary>
	/// A table joined to a data view through the given filter column; the constraint says what
	/// happens to the joined rows on removal.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Enum, AllowMultiple = true)]
	public class TzJoinAttribute : Attribute
	{
		public TzJoinAttribute(object field) : this(field, TzRemoveConstraint.Abort) { }

		public TzJoinAttribute(object field, TzRemoveConstraint constraint)
		{
			Field = (Enum)field;
			Constraint = constraint;
		}

		public TzJoinAttribute(object field, string alias) : this(field)
		{
			Alias = alias;
		}

		public Enum Field { get; private set; }

		public TzRemoveConstraint Constraint { get; private set; }

		public string Alias { get; private set; }
	}
}
