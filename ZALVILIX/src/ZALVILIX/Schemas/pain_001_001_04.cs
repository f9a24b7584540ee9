// ISO 20022 message classes for XmlSerializer (pain.001.001.04), with only the members the managers use.
// Nested objects and lists are created with their owner; empty elements are dropped on writing.
// Only Document names the XML namespace: the serializer puts every element in it.
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ZALVILIX.pain_001_001_04
{
	[XmlRoot("Document", Namespace = Namespace, IsNullable = false)]
	public class Document : Message
	{
		public const string Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.001.001.04";
	}

	/// <summary>
	/// The content of Document, apart so that other versions can share it under their own namespace.
	/// </summary>
	public class Message
	{
		public CustomerCreditTransferInitiation CstmrCdtTrfInitn = new CustomerCreditTransferInitiation();
	}

	public class CustomerCreditTransferInitiation
	{
		public GroupHeader32 GrpHdr = new GroupHeader32();
		[XmlElement("PmtInf")] public List<PaymentInstructionInformation3> PmtInf = new List<PaymentInstructionInformation3>();
	}

	public class GroupHeader32
	{
		public string MsgId;
		public DateTime CreDtTm;
		public string NbOfTxs;
		public decimal CtrlSum;
		[XmlIgnore] public bool CtrlSumSpecified;
		public PartyIdentification32 InitgPty = new PartyIdentification32();
	}

	public class PaymentInstructionInformation3
	{
		public string PmtInfId;
		public PaymentMethod3Code PmtMtd;
		public bool BtchBookg;
		[XmlIgnore] public bool BtchBookgSpecified;
		public PaymentTypeInformation19 PmtTpInf = new PaymentTypeInformation19();
		[XmlElement(DataType = "date")] public DateTime ReqdExctnDt;
		public PartyIdentification32 Dbtr = new PartyIdentification32();
		public CashAccount16 DbtrAcct = new CashAccount16();
		public BranchAndFinancialInstitutionIdentification4 DbtrAgt = new BranchAndFinancialInstitutionIdentification4();
		public ChargeBearerType1Code ChrgBr;
		[XmlIgnore] public bool ChrgBrSpecified;
		[XmlElement("CdtTrfTxInf")] public List<CreditTransferTransactionInformation10> CdtTrfTxInf = new List<CreditTransferTransactionInformation10>();
	}

	public class PaymentTypeInformation19
	{
		public Priority2Code InstrPrty;
		[XmlIgnore] public bool InstrPrtySpecified;
		public ServiceLevel8Choice SvcLvl = new ServiceLevel8Choice();
		public LocalInstrument2Choice LclInstrm = new LocalInstrument2Choice();
	}

	public class CreditTransferTransactionInformation10
	{
		public PaymentIdentification1 PmtId = new PaymentIdentification1();
		public PaymentTypeInformation19 PmtTpInf = new PaymentTypeInformation19();
		public AmountType3Choice Amt = new AmountType3Choice();
		public ChargeBearerType1Code ChrgBr;
		[XmlIgnore] public bool ChrgBrSpecified;
		public BranchAndFinancialInstitutionIdentification4 CdtrAgt = new BranchAndFinancialInstitutionIdentification4();
		public PartyIdentification32 Cdtr = new PartyIdentification32();
		public CashAccount16 CdtrAcct = new CashAccount16();
		public PartyIdentification32 UltmtCdtr = new PartyIdentification32();
		public RemittanceInformation5 RmtInf = new RemittanceInformation5();
	}

	public class AmountType3Choice
	{
		[XmlElement("InstdAmt", typeof(ActiveOrHistoricCurrencyAndAmount))]
		public object Item;
	}

	public class RemittanceInformation5
	{
		[XmlElement("Ustrd")] public List<string> Ustrd = new List<string>();
		[XmlElement("Strd")] public List<StructuredRemittanceInformation7> Strd = new List<StructuredRemittanceInformation7>();
	}

	public class StructuredRemittanceInformation7
	{
		[XmlElement("RfrdDocInf")] public List<ReferredDocumentInformation3> RfrdDocInf = new List<ReferredDocumentInformation3>();
		public CreditorReferenceInformation2 CdtrRefInf = new CreditorReferenceInformation2();
	}

	public class PartyIdentification32
	{
		public string Nm;
		public PostalAddress6 PstlAdr = new PostalAddress6();
		public ContactDetails2 CtctDtls = new ContactDetails2();
	}

	public class ContactDetails2
	{
		public string Nm;
		public string Othr;
	}

	public class PostalAddress6
	{
		public string StrtNm;
		public string BldgNb;
		public string PstCd;
		public string TwnNm;
		public string Ctry;
		[XmlElement("AdrLine")] public List<string> AdrLine = new List<string>();
	}

	public class CashAccount16
	{
		public AccountIdentification4Choice Id = new AccountIdentification4Choice();
		public CashAccountType2 Tp = new CashAccountType2();
	}

	public class AccountIdentification4Choice
	{
		[XmlElement("IBAN", typeof(string))]
		[XmlElement("Othr", typeof(GenericAccountIdentification1))]
		public object Item;
	}

	public class GenericAccountIdentification1
	{
		public string Id;
	}

	public class CashAccountType2
	{
		[XmlElement("Cd")] public string Item;
	}

	public class BranchAndFinancialInstitutionIdentification4
	{
		public FinancialInstitutionIdentification7 FinInstnId = new FinancialInstitutionIdentification7();
	}

	public class FinancialInstitutionIdentification7
	{
		public string BICFI;
		public ClearingSystemMemberIdentification2 ClrSysMmbId = new ClearingSystemMemberIdentification2();
		public string Nm;
		public PostalAddress6 PstlAdr = new PostalAddress6();
		public GenericFinancialIdentification1 Othr = new GenericFinancialIdentification1();
	}

	public class ClearingSystemMemberIdentification2
	{
		public ClearingSystemIdentification2Choice ClrSysId = new ClearingSystemIdentification2Choice();
		public string MmbId;
	}

	public class ClearingSystemIdentification2Choice
	{
		[XmlElement("Cd", typeof(string))]
		[XmlElement("Prtry", typeof(string))]
		[XmlChoiceIdentifier("ItemElementName")]
		public object Item;
		[XmlIgnore] public ItemChoiceType ItemElementName;
	}

	public class GenericFinancialIdentification1
	{
		public string Id;
	}

	public class PaymentIdentification1
	{
		public string InstrId;
		public string EndToEndId;
	}

	public class ServiceLevel8Choice
	{
		[XmlElement("Cd", typeof(string))]
		[XmlElement("Prtry", typeof(string))]
		[XmlChoiceIdentifier("ItemElementName")]
		public object Item;
		[XmlIgnore] public ItemChoiceType ItemElementName;
	}

	public class LocalInstrument2Choice
	{
		[XmlElement("Cd", typeof(string))]
		[XmlElement("Prtry", typeof(string))]
		[XmlChoiceIdentifier("ItemElementName")]
		public object Item;
		[XmlIgnore] public ItemChoiceType ItemElementName;
	}

	public class ActiveOrHistoricCurrencyAndAmount
	{
		[XmlAttribute] public string Ccy;
		[XmlText] public decimal Value;
	}

	public class ReferredDocumentInformation3
	{
		public ReferredDocumentType2 Tp = new ReferredDocumentType2();
		public string Nb;
		[XmlElement(DataType = "date")] public DateTime RltdDt;
		[XmlIgnore] public bool RltdDtSpecified;
	}

	public class ReferredDocumentType2
	{
		public ReferredDocumentType1Choice CdOrPrtry = new ReferredDocumentType1Choice();
	}

	public class ReferredDocumentType1Choice
	{
		[XmlElement("Prtry")] public string Item;
	}

	public class CreditorReferenceInformation2
	{
		public CreditorReferenceType2 Tp = new CreditorReferenceType2();
		public string Ref;
	}

	public class CreditorReferenceType2
	{
		public CreditorReferenceType1Choice CdOrPrtry = new CreditorReferenceType1Choice();
	}

	public class CreditorReferenceType1Choice
	{
		[XmlElement("Prtry")] public string Item;
	}

	public enum PaymentMethod3Code
	{
		CHK,
		TRF,
		TRA
	}

	public enum Priority2Code
	{
		HIGH,
		NORM
	}

	public enum ChargeBearerType1Code
	{
		DEBT,
		CRED,
		SHAR,
		SLEV
	}

	public enum ItemChoiceType
	{
		Cd,
		Prtry
	}
}
