using System;
using System.Collections.Generic;

namespace IxtaVik
{
	/// <summary>
	/// One condition of a TzCriteria: a field compared with a value or with another field, a
	/// ready SQL text, or the start/end of a bracketed group.
	/// </summary>
	public class TzCriteriaItem
	{
		public Enum Field { get; private set; }
		public TzSQLOperator Operator { get; private set; }
		public object Value { get; private set; }
		/// <summary>The value goes to the SQL command as a parameter (else as a literal).</summary>
		public bool AsParameter { get; private set; }
		/// <summary>The field the first one is compared with (instead of a value).</summary>
		public Enum OtherField { get; private set; }
		/// <summary>A ready SQL condition.</summary>
		public string Text { get; private set; }
		/// <summary>How this condition joins the one before it (And unless GroupOperator changed it).</summary>
		public TzSQLGroupOperator JoinOperator { get; internal set; }
		public bool IsBeginGroup { get; internal set; }
		public bool IsEndGroup { get; internal set; }

		public TzCriteriaItem(string text)
		{
			Text = text;
		}

		internal TzCriteriaItem(Enum field, TzSQLOperator op, object value, bool asParameter, Enum otherField)
		{
			Field = field;
			Operator = op;
			Value = value;
			AsParameter = asParameter;
			OtherField = otherField;
		}

		internal TzCriteriaItem()
		{
		}
	}

	/// <summary>
	/// The conditions of a select/update/delete (its WHERE part), in order, with brackets and the
	/// operator that joins the next condition (And by default).
	/// </summary>
	public class TzCriteria
	{
		private readonly List<TzCriteriaItem> items = new List<TzCriteriaItem>();
		private TzSQLGroupOperator nextOperator = TzSQLGroupOperator.And;

		public TzCriteria()
		{
		}

		/// <summary>Criteria of one condition.</summary>
		public TzCriteria(Enum field, TzSQLOperator op, object value)
		{
			Add(field, op, value);
		}

		public IList<TzCriteriaItem> Items { get { return items; } }
		public int Count { get { return items.Count; } }

		public void Add(TzCriteriaItem item)
		{
			item.JoinOperator = nextOperator;
			nextOperator = TzSQLGroupOperator.And;
			items.Add(item);
		}

		/// <summary>addNegation (the callers' name): the value goes to the command as a parameter.</summary>
		public void Add(Enum field, TzSQLOperator op, object value, bool addNegation = false)
		{
			Add(new TzCriteriaItem(field, op, value, addNegation, null));
		}

		/// <summary>Compares two fields; an enum that is no filter member (no TzSetupTable, e.g. a type's value, as TzReportType.VATReport) is a value.</summary>
		public void Add(Enum field, TzSQLOperator op, Enum otherField)
		{
			if (otherField != null && !(otherField is TzCriteriaFilter) && TzAttributProvider.GetSetupTable(otherField.GetType()) == null)
				Add(field, op, (object)Convert.ToInt32(otherField), true);
			else
				Add(new TzCriteriaItem(field, op, null, false, otherField));
		}

		/// <summary>The operator that joins the next condition or group.</summary>
		public void GroupOperator(TzSQLGroupOperator op)
		{
			nextOperator = op;
		}

		public void BeginGroup()
		{
			Add(new TzCriteriaItem { IsBeginGroup = true });
		}

		public void EndGroup()
		{
			items.Add(new TzCriteriaItem { IsEndGroup = true });
		}

		public void Reset()
		{
			items.Clear();
			nextOperator = TzSQLGroupOperator.And;
		}
	}
}
