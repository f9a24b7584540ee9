using System;
using System.Collections.Generic;
using ZALVILIX.camt;

namespace ZALVILIX
{
	public interface IPostalAddress
	{
		string StrtNm { get; set; }
		string BldgNb { get; set; }
		string PstCd { get; set; }
		string TwnNm { get; set; }
		string Ctry { get; set; }
		List<string> AdrLine { get; set; }
	}

	public interface IAccount
	{
		string IBAN { get; set; }
		string Id { get; set; }
	}

	public interface IParty
	{
		string Nm { get; set; }
		IPostalAddress PstlAdr { get; }
	}

	public class Party : IParty
	{
		public string Nm { get; set; }
		public IPostalAddress PstlAdr { get; } = new PostalAddress();
	}

	public interface IBank
	{
		string BICFI { get; set; }
		string BC { get; set; }
		string ClrSysId { get; set; }
		string Nm { get; set; }
		string Id { get; set; }
		IPostalAddress PstlAdr { get; }
	}

	public class Bank : IBank
	{
		public string BICFI { get; set; }
		public string BC { get; set; }
		public string ClrSysId { get; set; }
		public string Nm { get; set; }
		public string Id { get; set; }
		public IPostalAddress PstlAdr { get; } = new PostalAddress();
	}

	public interface IDocumentInformation
	{
		string Nb { get; set; }
		DateTime RltdDt { get; set; }
		string Prtry { get; set; }
		string Ref { get; set; }
	}

	public class DocumentInformation : IDocumentInformation
	{
		public string Nb { get; set; }
		public DateTime RltdDt { get; set; }
		public string Prtry { get; set; }
		public string Ref { get; set; }
	}

	public interface IStandartRemittanceInformation
	{
		List<IDocumentInformation> RfrdDocInf { get; }
	}

	public class StandartRemittanceInformation : IStandartRemittanceInformation
	{
		public List<IDocumentInformation> RfrdDocInf { get; } = new List<IDocumentInformation>();
	}

	public class RemittanceInformation
	{
		public List<string> Ustrd { get; } = new List<string>();
		public List<IStandartRemittanceInformation> Strd { get; } = new List<IStandartRemittanceInformation>();
	}

	/// <summary>
	/// One credit transfer of a pain.001 payment block.
	/// </summary>
	public interface ICreditorPaymentDetail
	{
		string InstrId { get; set; }
		string EndToEndId { get; set; }
		decimal Amount { get; set; }
		string CurrencyCode { get; set; }
		ChargeBearerTypeCode? ChrgBr { get; set; }
		string SvcLvl { get; set; }
		string LclInstrm { get; set; }
		ItemType PurposeType { get; set; }
		string Purpose { get; set; }
		IBank Bank { get; }
		IParty Cdtr { get; }
		IParty UltmtCdtr { get; }
		IAccount CdtrAcct { get; }
		RemittanceInformation RmtInf { get; }
	}

	public class CreditorPaymentDetail : ICreditorPaymentDetail
	{
		public string InstrId { get; set; }
		public string EndToEndId { get; set; }
		public decimal Amount { get; set; }
		public string CurrencyCode { get; set; }
		public ChargeBearerTypeCode? ChrgBr { get; set; }
		public string SvcLvl { get; set; }
		public string LclInstrm { get; set; }
		public ItemType PurposeType { get; set; }
		public string Purpose { get; set; }
		public IBank Bank { get; } = new Bank();
		public IParty Cdtr { get; } = new Party();
		public IParty UltmtCdtr { get; } = new Party();
		public IAccount CdtrAcct { get; } = new Account();
		public RemittanceInformation RmtInf { get; } = new RemittanceInformation();
	}

	/// <summary>
	/// A pain.001 payment block: one debtor account and its credit transfers.
	/// </summary>
	public interface ICreditorPayment
	{
		string PmtInfId { get; set; }
		PaymentMethodCode PmtMtd { get; set; }
		bool BtchBookg { get; set; }
		DateTime ReqdExctnDt { get; set; }
		PriorityCode InstrPrty { get; set; }
		CashAccountType Tp { get; set; }
		IParty Dbtr { get; }
		IAccount DbtrAcct { get; }
		IBank Bank { get; }
		List<ICreditorPaymentDetail> CdtTrfTxInf { get; }
	}

	public class CreditorPayment : ICreditorPayment
	{
		public string PmtInfId { get; set; }
		public PaymentMethodCode PmtMtd { get; set; }
		public bool BtchBookg { get; set; }
		public DateTime ReqdExctnDt { get; set; }
		public PriorityCode InstrPrty { get; set; }
		public CashAccountType Tp { get; set; }
		public IParty Dbtr { get; } = new Party();
		public IAccount DbtrAcct { get; } = new Account();
		public IBank Bank { get; } = new Bank();
		public List<ICreditorPaymentDetail> CdtTrfTxInf { get; } = new List<ICreditorPaymentDetail>();
	}

	/// <summary>
	/// One direct debit of a pain.008 payment block.
	/// </summary>
	public class DebtorPaymentDetail
	{
		public string InstrId { get; set; }
		public string EndToEndId { get; set; }
		public decimal Amount { get; set; }
		public string CurrencyCode { get; set; }
		public string MndtId { get; set; }
		public DateTime DtOfSgntr { get; set; }
		public IParty Dbtr { get; } = new Party();
		public IBank DbtrAgt { get; } = new Bank();
		public IAccount DbtrAcct { get; } = new Account();
		public RemittanceInformation RmtInf { get; } = new RemittanceInformation();
	}

	public class DebtorPaymentType
	{
		public DebtorServiceLevel SvcLvl { get; set; }
		public DebtorInstrument LclInstrm { get; set; }
	}

	/// <summary>
	/// A pain.008 payment block: the creditor account, its bank and ids, and the debits.
	/// </summary>
	public class DebtorPayment
	{
		public string PmtInfId { get; set; }
		public DateTime ReqdColltnDt { get; set; }
		public string SenderId { get; set; }
		public IParty Cdtr { get; } = new Party();
		public IBank CdtrAgt { get; } = new Bank();
		public IAccount CdtrAcct { get; } = new Account();
		public DebtorPaymentType PmtTpInf { get; } = new DebtorPaymentType();
		public List<DebtorPaymentDetail> DrctDbtTxInf { get; } = new List<DebtorPaymentDetail>();
	}
}
