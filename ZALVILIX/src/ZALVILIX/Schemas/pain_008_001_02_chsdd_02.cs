// ISO 20022 message classes for XmlSerializer (pain.008.001.02.chsdd.02), with only the members the managers use.
// Nested objects and lists are created with their owner; empty elements are dropped on writing.
// Only Document names the XML namespace: the serializer puts every element in it.
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ZALVILIX.pain_008_001_02_chsdd_02
{
	[XmlRoot("Document", Namespace = Namespace, IsNullable = false)]
	public class Document : Message
	{
		public const string Namespace = "http://www.six-interbank-clearing.com/de/pain.008.001.02.chsdd.02.xsd";
	}

	/// <summary>
	/// The content of Document, apart so that other versions can share it under their own namespace.
	/// </summary>
	public class Message
	{
		public CustomerDirectDebitInitiation CstmrDrctDbtInitn = new CustomerDirectDebitInitiation();
	}

	public class CustomerDirectDebitInitiation
	{
		public GroupHeader39 GrpHdr = new GroupHeader39();
		[XmlElement("PmtInf")] public List<PaymentInstructionInformation4> PmtInf = new List<PaymentInstructionInformation4>();
	}

	public class GroupHeader39
	{
		public string MsgId;
		public DateTime CreDtTm;
		[XmlElement("Authstn")] public List<Authorisation1Choice> Authstn = new List<Authorisation1Choice>();
		public string NbOfTxs;
		public decimal CtrlSum;
		[XmlIgnore] public bool CtrlSumSpecified;
		public PartyIdentification32 InitgPty = new PartyIdentification32();
	}

	public class Authorisation1Choice
	{
		[XmlElement("Cd", typeof(Authorisation1Code))]
		[XmlElement("Prtry", typeof(string))]
		public object Item;
	}

	public class PaymentInstructionInformation4
	{
		public string PmtInfId;
		public PaymentMethod2Code PmtMtd;
		public string NbOfTxs;
		public decimal CtrlSum;
		[XmlIgnore] public bool CtrlSumSpecified;
		public PaymentTypeInformation20 PmtTpInf = new PaymentTypeInformation20();
		[XmlElement(DataType = "date")] public DateTime ReqdColltnDt;
		public PartyIdentification32 Cdtr = new PartyIdentification32();
		public CashAccount16 CdtrAcct = new CashAccount16();
		public BranchAndFinancialInstitutionIdentification4 CdtrAgt = new BranchAndFinancialInstitutionIdentification4();
		public PartyIdentification32 CdtrSchmeId = new PartyIdentification32();
		[XmlElement("DrctDbtTxInf")] public List<DirectDebitTransactionInformation9> DrctDbtTxInf = new List<DirectDebitTransactionInformation9>();
	}

	public class PaymentTypeInformation20
	{
		public ServiceLevel8Choice SvcLvl = new ServiceLevel8Choice();
		public LocalInstrument2Choice LclInstrm = new LocalInstrument2Choice();
	}

	public class DirectDebitTransactionInformation9
	{
		public PaymentIdentification1 PmtId = new PaymentIdentification1();
		public ActiveOrHistoricCurrencyAndAmount InstdAmt = new ActiveOrHistoricCurrencyAndAmount();
		public DirectDebitTransaction6 DrctDbtTx = new DirectDebitTransaction6();
		public BranchAndFinancialInstitutionIdentification4 DbtrAgt = new BranchAndFinancialInstitutionIdentification4();
		public PartyIdentification32 Dbtr = new PartyIdentification32();
		public CashAccount16 DbtrAcct = new CashAccount16();
		public RemittanceInformation5 RmtInf = new RemittanceInformation5();
	}

	public class DirectDebitTransaction6
	{
		public MandateRelatedInformation6 MndtRltdInf = new MandateRelatedInformation6();
	}

	public class MandateRelatedInformation6
	{
		public string MndtId;
		[XmlElement(DataType = "date")] public DateTime DtOfSgntr;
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

	public class Party6Choice
	{
		[XmlElement("OrgId", typeof(OrganisationIdentification4))]
		[XmlElement("PrvtId", typeof(PersonIdentification5))]
		public object Item;
	}

	public class OrganisationIdentification4
	{
		[XmlElement("Othr")] public List<GenericOrganisationIdentification1> Othr = new List<GenericOrganisationIdentification1>();
	}

	public class GenericOrganisationIdentification1
	{
		public string Id;
	}

	public class PersonIdentification5
	{
		public GenericPersonIdentification1 Othr = new GenericPersonIdentification1();
	}

	public class GenericPersonIdentification1
	{
		public string Id;
		public PersonIdentificationSchemeName1Choice SchmeNm = new PersonIdentificationSchemeName1Choice();
	}

	public class PersonIdentificationSchemeName1Choice
	{
		[XmlElement("Cd", typeof(string))]
		[XmlElement("Prtry", typeof(string))]
		[XmlChoiceIdentifier("ItemElementName")]
		public object Item;
		[XmlIgnore] public ItemChoiceType1 ItemElementName;
	}

	public class PartyIdentification32
	{
		public string Nm;
		public PostalAddress6 PstlAdr = new PostalAddress6();
		public Party6Choice Id = new Party6Choice();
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
		public string BIC;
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

	public enum PaymentMethod2Code
	{
		DD
	}

	public enum Authorisation1Code
	{
		AUTH,
		FDET,
		FSUM,
		ILEV
	}

	public enum ItemChoiceType
	{
		Cd,
		Prtry
	}

	public enum ItemChoiceType1
	{
		Cd,
		Prtry
	}
}
