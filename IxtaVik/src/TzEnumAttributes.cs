using System;

namespace IxtaVik
{
	/// <summary>
	/// Text id and English default text (and short text) of an enum member.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Class)]
	public class TzLocalizationAttribute : Attribute
	{
		public TzLocalizationAttribute(int localizationID, string text) : this(localizationID, text, text) { }

		public TzLocalizationAttribute(int localizationID, string text, string shortText)
		{
			LocalizationID = localizationID;
			Text = text;
			ShortText = shortText;
		}

		public int LocalizationID { get; private set; }

		public string Text { get; private set; }

		public string ShortText { get; private set; }
	}

	/// <summary>
	/// Text id and name of a data set column alias.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class TzAliasLocNameAttribute : TzLocalizationAttribute
	{
		public TzAliasLocNameAttribute(int localizationID, string name) : base(localizationID, name) { }
	}

	/// <summary>
	/// A fixed text belonging to an enum member (a code written to a file).
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class TzTextAttribute : Attribute
	{
		public TzTextAttribute(string text)
		{
			Text = text;
		}

		public string Text { get; private set; }
	}

	/// <summary>
	/// The local instrument code an ISO 20022 payment order gives a payment type.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class TzISOPaymentTypeAttribute : TzTextAttribute
	{
		public TzISOPaymentTypeAttribute(string text) : base(text) { }
	}

	/// <summary>
	/// The person role (debtor or creditor) an enum member belongs to.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class TzPersonRoleAttribute : Attribute
	{
		public TzPersonRoleAttribute(TzPersonRole personRole)
		{
			PersonRole = personRole;
		}

		public TzPersonRole PersonRole { get; private set; }
	}

	/// <summary>
	/// The command error an outcome is reported as; ShowMessage asks the client to tell the user.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class TzCommandErrorAttribute : Attribute
	{
		public TzCommandErrorAttribute(TzCommandError error) : this(error, false) { }

		public TzCommandErrorAttribute(TzCommandError error, bool showMessage)
		{
			Error = error;
			ShowMessage = showMessage;
		}

		public TzCommandError Error { get; private set; }

		public bool ShowMessage { get; private set; }
	}

	/// <summary>
	/// The command line switches (names without the leading sign) that set an argument, and
	/// whether the switch takes a value.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class TzCommandLineAttribute : Attribute
	{
		public TzCommandLineAttribute(string[] names) : this(names, true) { }

		public TzCommandLineAttribute(string[] names, bool hasValue)
		{
			Names = names;
			HasValue = hasValue;
		}

		public string[] Names { get; private set; }

		public bool HasValue { get; private set; }
	}

	/// <summary>
	/// The licence group of a feature: Free groups need no product code, the others the given one.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class TzLicenseGroupAttribute : Attribute
	{
		public TzLicenseGroupAttribute(bool free, TzLicenseGroupType group)
		{
			Free = free;
			Group = group;
		}

		public TzLicenseGroupAttribute(string productCode, TzLicenseGroupType group)
		{
			ProductCode = productCode;
			Group = group;
		}

		public bool Free { get; private set; }

		public string ProductCode { get; private set; }

		public TzLicenseGroupType Group { get; private set; }
	}

	/// <summary>
	/// A placeholder of a text template: text id, token ("$1"), label and the column (a filter
	/// enum member or a column name) whose value replaces it.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class TzFieldJokerAttribute : Attribute
	{
		public TzFieldJokerAttribute(int localizationID, string joker, string text, object field)
		{
			LocalizationID = localizationID;
			Joker = joker;
			Text = text;
			Field = field;
		}

		public int LocalizationID { get; private set; }

		public string Joker { get; private set; }

		public string Text { get; private set; }

		/// <summary>
		/// A filter enum member or a column name.
		/// </summary>
		public object Field { get; private set; }
	}

	/// <summary>
	/// A column alias of the data set given to report texts: the alias, the column it reads and
	/// the column name in the data set.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class TzDSStringAliasAttribute : Attribute
	{
		public TzDSStringAliasAttribute(TzInvoiceStringAliases alias, object field, string name)
		{
			Alias = alias;
			Field = (Enum)field;
			Name = name;
		}

		public TzInvoiceStringAliases Alias { get; private set; }

		public Enum Field { get; private set; }

		public string Name { get; private set; }
	}

	/// <summary>
	/// Base of the date placeholders of a period (day, week, month, quarter, year).
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public abstract class TzDateStringJokerAttribute : Attribute
	{
	}

	public class TzDayStringJokerAttribute : TzDateStringJokerAttribute { }

	public class TzWeekStringJokerAttribute : TzDateStringJokerAttribute { }

	public class TzMonthStringJokerAttribute : TzDateStringJokerAttribute { }

	public class TzQuarterStringJokerAttribute : TzDateStringJokerAttribute { }

	public class TzYearStringJokerAttribute : TzDateStringJokerAttribute { }

	/// <summary>
	/// Whether a log kind is offered to the user; hidden kinds are written but not listed.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class LogVisibilityAttribute : Attribute
	{
		public LogVisibilityAttribute(bool visible)
		{
			Visible = visible;
		}

		public bool Visible { get; private set; }
	}

	/// <summary>
	/// The rights of an access area (TzAccessArea member): its kind, group (node of the rights
	/// tree) and module. SaR reads it for each area; an area without one is a client area.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class TzSarAttribute : Attribute
	{
		public TzSarAttribute(TzSarKind kind)
		{
			Kind = kind;
			Group = TzGroupAccessArea.AdministrationClientReport;
			Module = TzAccessModule.Administration;
		}

		public TzSarKind Kind { get; private set; }

		public TzGroupAccessArea Group { get; set; }

		public TzAccessModule Module { get; set; }
	}
}
