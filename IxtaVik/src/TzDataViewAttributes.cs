using System;

namespace IxtaVik
{
	/// <summary>
	/// Links a data view column to the filter column (of a Filter or FrnFilter enum) it shows.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class TzItemAttribute : Attribute
	{
		public TzItemAttribute(object field)
		{
			Field = (Enum)field;
		}

		public Enum Field { get; private set; }
	}

	/// <summary>
	/// Whether a data view column is selected, and its place among the shown columns (-1: none).
	/// Fixed columns are always selected, whatever the user's choice.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class TzSelectFieldAttribute : Attribute
	{
		public TzSelectFieldAttribute(bool selected) : this(selected, false, -1) { }

		public TzSelectFieldAttribute(bool selected, int position) : this(selected, false, position) { }

		public TzSelectFieldAttribute(bool selected, bool fixedField, int position)
		{
			Selected = selected;
			Fixed = fixedField;
			Position = position;
		}

		public bool Selected { get; private set; }

		public bool Fixed { get; private set; }

		public int Position { get; private set; }

		/// <summary>Whether the user shows the column, and its place (a view's choice).</summary>
		public bool IsVisible { get; set; }

		public int FieldOrder { get; set; }

		/// <summary>The stored select row (TzSelectFieldFilter columns) of this column.</summary>
		public TzDataRow DataRow { get; set; }
	}

	/// <summary>
	/// A data view column the user can filter on. The criterion's values are kept per client or
	/// fiscal year (DependentType); a column filters the view only while Enabled.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class TzCriteriaFieldAttribute : Attribute
	{
		public TzCriteriaFieldAttribute() : this(TzFilterDependentType.Client) { }

		public TzCriteriaFieldAttribute(TzFilterDependentType dependentType)
		{
			DependentType = dependentType;
			Enabled = true;
		}

		public TzFilterDependentType DependentType { get; private set; }

		public bool Enabled { get; set; }

		public object SingleValue { get; set; }

		public object FirstValue { get; set; }

		public object LastValue { get; set; }

		/// <summary>
		/// The stored criterion row (TzCriteriaFieldFilter columns) of this column.
		/// </summary>
		public TzDataRow DataRow { get; set; }
	}

	/// <summary>
	/// A text criterion; Like makes it match parts of the text.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class TzTextCriteriaAttribute : TzCriteriaFieldAttribute
	{
		public TzTextCriteriaAttribute(TzFilterDependentType dependentType) : base(dependentType) { }

		public TzTextCriteriaAttribute(TzFilterDependentType dependentType, bool like) : base(dependentType)
		{
			Like = like;
		}

		public bool Like { get; private set; }
	}

	/// <summary>
	/// A criterion on a linked record.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class TzLinkCriteriaAttribute : TzCriteriaFieldAttribute
	{
		public TzLinkCriteriaAttribute(TzFilterDependentType dependentType) : base(dependentType) { }
	}

	/// <summary>
	/// A date criterion whose values may be placeholders (today, this month, ...).
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class TzDateTimeJockerCriteriaAttribute : TzCriteriaFieldAttribute
	{
	}

	/// <summary>
	/// A data view column the rows can be ordered by; Then names further columns that order rows
	/// with equal values.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class TzOrderFieldAttribute : Attribute
	{
		public TzOrderFieldAttribute() : this(true, false) { }

		public TzOrderFieldAttribute(bool ascending, bool ordered, params object[] then)
		{
			Ascending = ascending;
			Ordered = ordered;
			Then = Array.ConvertAll(then, t => (Enum)t);
		}

		public TzOrderFieldAttribute(object then) : this(true, false, then) { }

		public TzOrderFieldAttribute(object then1, object then2) : this(true, false, then1, then2) { }

		public bool Ascending { get; private set; }

		public bool Ordered { get; private set; }

		public Enum[] Then { get; private set; }

		/// <summary>Whether the view orders by the column, and in which direction (a view's choice).</summary>
		public bool IsOrdered { get; set; }

		public bool IsASC { get; set; }

		/// <summary>The stored order row (TzOrderFieldFilter columns) of this column.</summary>
		public TzDataRow DataRow { get; set; }
	}

	/// <summary>
	/// The view enum whose members are the columns of a data view (on a TzDataViewEnum member).
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class TzDataViewTypeAttribute : Attribute
	{
		public TzDataViewTypeAttribute(Type viewType)
		{
			ViewType = viewType;
		}

		public Type ViewType { get; private set; }
	}
}
