using System;
using IxtaVik;

namespace FenvaVikAPI
{
	/// <summary>A client (company) of the server with its fiscal years and VAT periods.</summary>
	[TzTableName(TzTable.Client)]
	public class Client : TzDataRow
	{
		public string Name { get { return this[TzClientFilter.Name].StringValue; } set { this[TzClientFilter.Name].Value = value; } }
		public string Code { get { return this[TzClientFilter.Code].StringValue; } set { this[TzClientFilter.Code].Value = value; } }
		public string Person { get { return this[TzClientFilter.person].StringValue; } set { this[TzClientFilter.person].Value = value; } }
		public string City { get { return this[TzClientFilter.City].StringValue; } set { this[TzClientFilter.City].Value = value; } }
		public string Street { get { return this[TzClientFilter.Street].StringValue; } set { this[TzClientFilter.Street].Value = value; } }
		public string Remarks { get { return this[TzClientFilter.remarks].StringValue; } set { this[TzClientFilter.remarks].Value = value; } }
		public string Telephone { get { return this[TzClientFilter.telephone].StringValue; } set { this[TzClientFilter.telephone].Value = value; } }
		public string Zip { get { return this[TzClientFilter.Zip].StringValue; } set { this[TzClientFilter.Zip].Value = value; } }
		public string VatNumber { get { return this[TzClientFilter.vatNumber].StringValue; } set { this[TzClientFilter.vatNumber].Value = value; } }
		public DateTime BackupTS { get { return this[TzClientFilter.backupTS].DateTimeValue; } set { this[TzClientFilter.backupTS].Value = value; } }
		public DateTime LastTimestamp { get { return this[TzClientFilter.lastTimestamp].DateTimeValue; } set { this[TzClientFilter.lastTimestamp].Value = value; } }
		public bool IsTemplate { get { return this[TzClientFilter.isTemplate].BooleanValue; } set { this[TzClientFilter.isTemplate].Value = value; } }
		public bool VatAgreed { get { return this[TzClientFilter.vatAgreed].BooleanValue; } set { this[TzClientFilter.vatAgreed].Value = value; } }
		public bool VatPaymentBased { get { return this[TzClientFilter.VatPaymentBased].BooleanValue; } set { this[TzClientFilter.VatPaymentBased].Value = value; } }
		public bool VatRequired { get { return this[TzClientFilter.VatRequired].BooleanValue; } set { this[TzClientFilter.VatRequired].Value = value; } }
		public bool VatSimplefied { get { return this[TzClientFilter.VatSimplefied].BooleanValue; } set { this[TzClientFilter.VatSimplefied].Value = value; } }
		public Guid GUID { get { return this[TzClientFilter.Guid].GuidValue; } set { this[TzClientFilter.Guid].Value = value; } }
		public DataRowList<FiscalYear> FiscalYears { get; } = new DataRowList<FiscalYear>();
		public DataRowList<VATPeriod> VatPeriods { get; } = new DataRowList<VATPeriod>();
		/// <summary>Blanks between name and code so the codes of a pick list line up.</summary>
		public int space;

		public override string ToString()
		{
			return Name + new string(' ', space) + Code;
		}
		/// <summary>The client's current fiscal year (set by the manager).</summary>
		public FiscalYear FiscalYear { get; set; }
	}

	[TzTableName(TzTable.FiscalYear)]
	public class FiscalYear : TzDataRow
	{
		public string Name { get { return this[TzFiscalYearFilter.Name].StringValue; } set { this[TzFiscalYearFilter.Name].Value = value; } }
		public DateTime DateFrom { get { return this[TzFiscalYearFilter.DateFrom].DateTimeValue; } set { this[TzFiscalYearFilter.DateFrom].Value = value; } }
		public DateTime DateUntil { get { return this[TzFiscalYearFilter.DateUntil].DateTimeValue; } set { this[TzFiscalYearFilter.DateUntil].Value = value; } }
		public DateTime DocDateFrom { get { return this[TzFiscalYearFilter.DocDateFrom].DateTimeValue; } set { this[TzFiscalYearFilter.DocDateFrom].Value = value; } }
		public DateTime DocDateUntil { get { return this[TzFiscalYearFilter.DocDateUntil].DateTimeValue; } set { this[TzFiscalYearFilter.DocDateUntil].Value = value; } }

		public override string ToString()
		{
			return Name;
		}
	}

	[TzTableName(TzTable.VATPeriod)]
	public class VATPeriod : TzDataRow
	{
		public DateTime DateFrom { get { return this[TzVATPeriodFilter.DateFrom].DateTimeValue; } set { this[TzVATPeriodFilter.DateFrom].Value = value; } }

		public override string ToString()
		{
			return DateFrom.ToShortDateString();
		}
	}

	/// <summary>Default number ranges of the current client.</summary>
	public class Defaults
	{
		public int DefSimpleNumRangeFID { get; set; }
		public int DefCompoundNumRangeFID { get; set; }
		public int DefPurchaseInvoiceNumRangeFID { get; set; }
		public int DefSalesInvoiceNumRangeFID { get; set; }
		public int DefPurchaseManualNumRangeFID { get; set; }
		public int DefSalesManualNumRangeFID { get; set; }
		public int DefPurchasePaymentRunNumRangeFID { get; set; }
		public int DefSalesPaymentRunNumRangeFID { get; set; }
		public int DefESRPaymentNumRangeFID { get; set; }
		public int DefSimpleCurrNum { get; set; }
		public int DefCompoundCurrNum { get; set; }
		public int DefPurchaseInvoiceCurrNum { get; set; }
		public int DefSalesInvoiceCurrNum { get; set; }
		public int DefPurchaseManualCurrNum { get; set; }
		public int DefSalesManualCurrNum { get; set; }
		public int DefPurchasePaymentRunCurrNum { get; set; }
		public int DefSalesPaymentRunCurrNum { get; set; }
		public int DefESRPaymentCurrNum { get; set; }
	}

	[TzTableName(TzTable.UserAccount)]
	public class UserAccount : TzDataRow, IUserAccount
	{
		/// <summary>
		/// A new user is a desktop user (isObbenixUser): the users dialogs have no such option (only
		/// API and web user), while the server takes a user of at least one kind.
		/// </summary>
		public UserAccount()
		{
			this[TzUserAccountFilter.isObbenixUser].Value = true;
		}

		public string Login { get { return this[TzUserAccountFilter.Login].StringValue; } set { this[TzUserAccountFilter.Login].Value = value; } }
		public string Name { get { return this[TzUserAccountFilter.Name].StringValue; } set { this[TzUserAccountFilter.Name].Value = value; } }
		public string Email { get { return this[TzUserAccountFilter.businessEMail].StringValue; } set { this[TzUserAccountFilter.businessEMail].Value = value; } }
		public string Phone { get { return this[TzUserAccountFilter.businessPhone].StringValue; } set { this[TzUserAccountFilter.businessPhone].Value = value; } }
		/// <summary>A user of the administrators' group (as the server's user account tells it).</summary>
		public bool IsAdmin { get { return TzIxtaVikHelper.EqualNoCase(this[TzUserAccountFilter.userGroupName].StringValue, "Administrator"); } }
		public int LanguageFID { get { return this[TzUserAccountFilter.LanguageFID].IntValue; } set { this[TzUserAccountFilter.LanguageFID].Value = value; } }
		public int UserGroupFID { get { return this[TzUserAccountFilter.UserGroupFID].IntValue; } set { this[TzUserAccountFilter.UserGroupFID].Value = value; } }

		/// <summary>A pick list shows the login.</summary>
		public override string ToString()
		{
			return Login;
		}
	}

	/// <summary>A user account as the profile calls save it.</summary>
	public interface IUserAccount
	{
		int ID { get; set; }
		string Login { get; set; }
		string Name { get; set; }
	}
}
