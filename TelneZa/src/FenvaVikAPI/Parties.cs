using System;
using IxtaVik;

namespace FenvaVikAPI
{
	/// <summary>A business partner with its address and, when it has them, its debtor and creditor roles.</summary>
	[TzTableName(TzTable.Party)]
	public class Party : TzDataRow
	{
		public Party()
		{
			Person = new Person(this);
		}

		public int PartyNum { get { return this[TzPartyFilter.PartyNum].IntValue; } set { this[TzPartyFilter.PartyNum].Value = value; } }
		public string FreePartyNum { get { return this[TzPartyFilter.freePartyNum].StringValue; } set { this[TzPartyFilter.freePartyNum].Value = value; } }
		public string Name { get { return this[TzPartyFilter.Name].StringValue; } set { this[TzPartyFilter.Name].Value = value; } }
		public string ShortName { get { return this[TzPartyFilter.shortName].StringValue; } set { this[TzPartyFilter.shortName].Value = value; } }
		public Person Person { get; }
		public Debtor Debtor { get; } = new Debtor();
		public Creditor Creditor { get; } = new Creditor();
		public bool IsHaveDebtor { get { return !Debtor.IsNew || this[TzPartyFrnFilter.IsHaveDebtor].BoolValue; } }
		public bool IsHaveCreditor { get { return !Creditor.IsNew || this[TzPartyFrnFilter.IsHaveCreditor].BoolValue; } }
		public string CountryCode { get { return this[TzPartyFrnFilter.CountryCode].StringValue; } set { this[TzPartyFrnFilter.CountryCode].Value = value; } }
		public string Zip { get { return this[TzPartyFilter.Zip].StringValue; } set { this[TzPartyFilter.Zip].Value = value; } }
		public string City { get { return this[TzPartyFilter.City].StringValue; } set { this[TzPartyFilter.City].Value = value; } }
		public string Address1 { get { return this[TzPartyFilter.address1].StringValue; } set { this[TzPartyFilter.address1].Value = value; } }
		public string Address2 { get { return this[TzPartyFilter.address2].StringValue; } set { this[TzPartyFilter.address2].Value = value; } }
	}

	/// <summary>A person; the address of a party's contact person is the party's (its row holds it).</summary>
	[TzTableName(TzTable.Person)]
	public class Person : TzDataRow
	{
		private readonly TzDataRow address;

		public Person()
		{
			address = this;
		}

		internal Person(Party party)
		{
			address = party;
		}

		public string Title { get { return this[TzPersonFilter.title].StringValue; } set { this[TzPersonFilter.title].Value = value; } }
		public string FirstName { get { return this[TzPersonFilter.firstName].StringValue; } set { this[TzPersonFilter.firstName].Value = value; } }
		public string LastName { get { return this[TzPersonFilter.lastName].StringValue; } set { this[TzPersonFilter.lastName].Value = value; } }
		public string Phone { get { return this[TzPersonFilter.telephone].StringValue; } set { this[TzPersonFilter.telephone].Value = value; } }
		public string Email { get { return this[TzPersonFilter.email].StringValue; } set { this[TzPersonFilter.email].Value = value; } }
		public string Company { get { return address[TzPartyFilter.CompanyName1].StringValue; } set { address[TzPartyFilter.CompanyName1].Value = value; } }
		public string Address { get { return address[TzPartyFilter.address1].StringValue; } set { address[TzPartyFilter.address1].Value = value; } }
		public string ZipCode { get { return address[TzPartyFilter.Zip].StringValue; } set { address[TzPartyFilter.Zip].Value = value; } }
		public string City { get { return address[TzPartyFilter.City].StringValue; } set { address[TzPartyFilter.City].Value = value; } }
		public int CountryFID { get { return address[TzPartyFilter.CountryFID].IntValue; } set { address[TzPartyFilter.CountryFID].Value = value; } }
		public int LanguageFID { get { return address[TzPartyFilter.LanguageFID].IntValue; } set { address[TzPartyFilter.LanguageFID].Value = value; } }
	}

	[TzTableName(TzTable.PayMethod)]
	public class PayMethod : TzDataRow
	{
		public int PayTypeFID { get { return this[TzPayMethodFilter.payTypeFID].IntValue; } set { this[TzPayMethodFilter.payTypeFID].Value = value; } }
		public int AccountFID { get { return this[TzPayMethodFilter.AccountFID].IntValue; } set { this[TzPayMethodFilter.AccountFID].Value = value; } }
		public int BankFID { get { return this[TzPayMethodFilter.bankFID].IntValue; } set { this[TzPayMethodFilter.bankFID].Value = value; } }
		public string Iban { get { return this[TzPayMethodFilter.IBAN].StringValue; } set { this[TzPayMethodFilter.IBAN].Value = value; } }
		public string AccountNum { get { return this[TzPayMethodFilter.accountNum].StringValue; } set { this[TzPayMethodFilter.accountNum].Value = value; } }
	}

	[TzTableName(TzTable.Debtor)]
	public class Debtor : TzDataRow
	{
		public int PartyFID { get { return this[TzDebtorFilter.PartyFID].IntValue; } set { this[TzDebtorFilter.PartyFID].Value = value; } }
		public int PayTermFID { get { return this[TzDebtorFilter.PayTermID].IntValue; } set { this[TzDebtorFilter.PayTermID].Value = value; } }
		public int CurrencyFID { get { return this[TzDebtorFilter.tz_DebtorDbCurrencyID].IntValue; } set { this[TzDebtorFilter.tz_DebtorDbCurrencyID].Value = value; } }
		public Person Person { get; } = new Person();
		public DataRowList<PayMethod> PayMethods { get; } = new DataRowList<PayMethod>();
	}

	[TzTableName(TzTable.Creditor)]
	public class Creditor : TzDataRow
	{
		public int PartyFID { get { return this[TzCreditorFilter.PartyFID].IntValue; } set { this[TzCreditorFilter.PartyFID].Value = value; } }
		public int PayTermFID { get { return this[TzCreditorFilter.PayTermFID].IntValue; } set { this[TzCreditorFilter.PayTermFID].Value = value; } }
		public int CurrencyFID { get { return this[TzCreditorFilter.tz_CreditorCurrencyFID].IntValue; } set { this[TzCreditorFilter.tz_CreditorCurrencyFID].Value = value; } }
		public Person Person { get; } = new Person();
		public DataRowList<PayMethod> PayMethods { get; } = new DataRowList<PayMethod>();
	}

	/// <summary>An invoice with its booking and the postings that paid it.</summary>
	[TzTableName(TzTable.Invoice)]
	public class Invoice : TzDataRow
	{
		public new Guid ID { get { return Guid; } set { Guid = value; } }
		public int AuthorizerFID { get { return this[TzInvoiceFilter.authorizerFID].IntValue; } set { this[TzInvoiceFilter.authorizerFID].Value = value; } }
		public int PartyFID { get { return this[TzInvoiceFilter.PartyFID].IntValue; } set { this[TzInvoiceFilter.PartyFID].Value = value; } }
		public int PayMethodFID { get { return this[TzInvoiceFilter.PayMethodFID].IntValue; } set { this[TzInvoiceFilter.PayMethodFID].Value = value; } }
		public int PayTermFID { get { return this[TzInvoiceFilter.payTermFID].IntValue; } set { this[TzInvoiceFilter.payTermFID].Value = value; } }
		public int PersonRoleFID { get { return this[TzInvoiceFilter.PersonRoleFID].IntValue; } set { this[TzInvoiceFilter.PersonRoleFID].Value = value; } }
		public DateTime InvoiceDate { get { return this[TzInvoiceFilter.InvoiceDate].DateTimeValue; } set { this[TzInvoiceFilter.InvoiceDate].Value = value; } }
		public DateTime DueDate { get { return this[TzInvoiceFilter.DueDate].DateTimeValue; } set { this[TzInvoiceFilter.DueDate].Value = value; } }
		public int InvoiceNum { get { return this[TzInvoiceFilter.InvoiceNum].IntValue; } set { this[TzInvoiceFilter.InvoiceNum].Value = value; } }
		public string FreeInvoiceNum { get { return this[TzInvoiceFilter.FreeInvoiceNum].StringValue; } set { this[TzInvoiceFilter.FreeInvoiceNum].Value = value; } }
		public string Text { get { return this[TzInvoiceFilter.Text].StringValue; } set { this[TzInvoiceFilter.Text].Value = value; } }
		public string PayslipCode { get { return this[TzInvoiceFilter.PayslipCode].StringValue; } set { this[TzInvoiceFilter.PayslipCode].Value = value; } }
		public decimal TotalAmount { get { return this[TzInvoiceFilter.TotalAmount].DecimalValue; } set { this[TzInvoiceFilter.TotalAmount].Value = value; } }
		public decimal TotalAmountFC { get { return this[TzInvoiceFilter.TotalAmountFC].DecimalValue; } set { this[TzInvoiceFilter.TotalAmountFC].Value = value; } }
		public decimal ExchangeRate { get { return this[TzInvoiceFilter.ExchangeRate].DecimalValue; } set { this[TzInvoiceFilter.ExchangeRate].Value = value; } }
		public string Remarks { get { return this[TzInvoiceFilter.remarks].StringValue; } set { this[TzInvoiceFilter.remarks].Value = value; } }
		public decimal Balance { get { return this[TzInvoiceFrnFilter.balance].DecimalValue; } set { this[TzInvoiceFrnFilter.balance].Value = value; } }
		public string BarCode { get { return this[TzInvoiceFilter.barCode].StringValue; } set { this[TzInvoiceFilter.barCode].Value = value; } }
		public int HasDocument { get { return this[TzInvoiceFilter.HasDocument].IntValue; } set { this[TzInvoiceFilter.HasDocument].Value = value; } }
		public TzPersonRole PersonRole { get { return (TzPersonRole)PersonRoleFID; } }
		public Transaction Transaction { get; } = new Transaction();
		public DataRowList<Posting> PaymentPostings { get; } = new DataRowList<Posting>();
		public int PartyNum { get { return this["partyNum"].IntValue; } set { this["partyNum"].Value = value; } }
		public string PartyName { get { return this["partyName"].StringValue; } set { this["partyName"].Value = value; } }
		public decimal BalanceFC { get { return this["balanceFC"].DecimalValue; } set { this["balanceFC"].Value = value; } }
	}

	/// <summary>A manual payment: its booking (confirmed unless the caller says otherwise, as the REST model's bookings) and the invoices it settles.</summary>
	[TzTableName(TzTable.Payment)]
	public class Payment : TzDataRow
	{
		public new Guid ID { get { return Guid; } set { Guid = value; } }
		public int PartyFID { get { return this[TzPaymentFilter.PartyFID].IntValue; } set { this[TzPaymentFilter.PartyFID].Value = value; } }
		public int PersonRoleFID { get { return this[TzPaymentFilter.PersonRoleFID].IntValue; } set { this[TzPaymentFilter.PersonRoleFID].Value = value; } }
		/// <summary>The money account (the payment's cash account, as the server stores a booked payment).</summary>
		public int AccountFID { get { return this[TzPaymentFilter.CashAccount].IntValue; } set { this[TzPaymentFilter.CashAccount].Value = value; } }
		public decimal Amount { get { return this[TzPaymentFilter.Amount].DecimalValue; } set { this[TzPaymentFilter.Amount].Value = value; } }
		public string Text { get { return this[TzPaymentFilter.Text].StringValue; } set { this[TzPaymentFilter.Text].Value = value; } }
		public Transaction Transaction { get; } = new Transaction { IsConfirmed = true };
		public DataRowList<PaymentDetail> PaymentDetails { get; } = new DataRowList<PaymentDetail>();

		/// <summary>Settles the open balance of the invoice: one more detail, and the amount grows by it.</summary>
		public void PayInvoice(Invoice invoice)
		{
			PaymentDetails.Add(new PaymentDetail { InvoiceFID = invoice.ID, Amount = invoice.Balance });
			Amount += invoice.Balance;
		}
	}

	/// <summary>The part of a payment that pays one invoice.</summary>
	public class PaymentDetail : TzDataRow
	{
		public new Guid ID { get; set; }
		public Guid InvoiceFID { get { return this[TzPaymentDetailFilter.InvoiceFID].GuidValue; } set { this[TzPaymentDetailFilter.InvoiceFID].Value = value; } }
		public decimal Amount { get { return this[TzPaymentDetailFilter.ToPay].DecimalValue; } set { this[TzPaymentDetailFilter.ToPay].Value = value; } }
	}

	[TzTableName(TzTable.PayTerm)]
	public class PayTerm : TzDataRow
	{
		public string Code { get { return this[TzPayTermFilter.Code].StringValue; } set { this[TzPayTermFilter.Code].Value = value; } }
		public string Description { get { return this[TzPayTermFilter.description].StringValue; } set { this[TzPayTermFilter.description].Value = value; } }
		public int DueDays { get { return this[TzPayTermFilter.dueDays].IntValue; } set { this[TzPayTermFilter.dueDays].Value = value; } }
		public DataRowList<PayTermDetail> Details { get; } = new DataRowList<PayTermDetail>();
	}

	[TzTableName(TzTable.PayTermDetail)]
	public class PayTermDetail : TzDataRow
	{

	}

	[TzTableName(TzTable.PayType)]
	public class PayType : TzDataRow
	{
		public int PersonRoleFID { get { return this[TzPayTypeFilter.PersonRoleFID].IntValue; } set { this[TzPayTypeFilter.PersonRoleFID].Value = value; } }
	}

	[TzTableName(TzTable.Bank)]
	public class Bank : TzDataRow
	{
		public string Code { get { return this[TzBankFilter.code].StringValue; } set { this[TzBankFilter.code].Value = value; } }
		public string Name { get { return this[TzBankFilter.Name].StringValue; } set { this[TzBankFilter.Name].Value = value; } }
		public string Address { get { return this[TzBankFilter.address].StringValue; } set { this[TzBankFilter.address].Value = value; } }
		public string ZipCode { get { return this[TzBankFilter.zipCode].StringValue; } set { this[TzBankFilter.zipCode].Value = value; } }
		public string PostAddress { get { return this[TzBankFilter.postAddress].StringValue; } set { this[TzBankFilter.postAddress].Value = value; } }
		public string City { get { return this[TzBankFilter.city].StringValue; } set { this[TzBankFilter.city].Value = value; } }
		// The bank's postal (PC) account, as the bank file's synchronisation keeps it.
		public string BankPC { get { return this[TzBankFilter.bnkPostNo].StringValue; } set { this[TzBankFilter.bnkPostNo].Value = value; } }
		public string Swift { get { return this[TzBankFilter.SWIFTCode].StringValue; } set { this[TzBankFilter.SWIFTCode].Value = value; } }
	}

	[TzTableName(TzTable.BankAccount)]
	public class BankAccount : TzDataRow
	{
		public string Name { get { return this[TzBankAccountFilter.name].StringValue; } set { this[TzBankAccountFilter.name].Value = value; } }
		public string Iban { get { return this[TzBankAccountFilter.iban].StringValue; } set { this[TzBankAccountFilter.iban].Value = value; } }
		public string AccountNum { get { return this[TzBankAccountFilter.accountNum].StringValue; } set { this[TzBankAccountFilter.accountNum].Value = value; } }
		public int AccountFID { get { return this[TzBankAccountFilter.AccountFID].IntValue; } set { this[TzBankAccountFilter.AccountFID].Value = value; } }
		public int BankFID { get { return this[TzBankAccountFilter.BankFID].IntValue; } set { this[TzBankAccountFilter.BankFID].Value = value; } }
	}

	[TzTableName(TzTable.Country)]
	public class Country : TzDataRow
	{
		public string Code { get { return this[TzCountryFilter.code].StringValue; } set { this[TzCountryFilter.code].Value = value; } }
		public string Name { get { return this[TzCountryFilter.CountryName].StringValue; } set { this[TzCountryFilter.CountryName].Value = value; } }
	}

	[TzTableName(TzTable.Language)]
	public class Language : TzDataRow
	{
		public string Code { get { return this[TzLanguageFilter.ISOCode].StringValue; } set { this[TzLanguageFilter.ISOCode].Value = value; } }
		public string Name { get { return this[TzLanguageFilter.Language].StringValue; } set { this[TzLanguageFilter.Language].Value = value; } }
	}
}
