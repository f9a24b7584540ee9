// ISO 20022 message classes for XmlSerializer (pain.002.001.03), with only the members the managers use.
// Nested objects and lists are created with their owner; empty elements are dropped on writing.
// Only Document names the XML namespace: the serializer puts every element in it.
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ZALVILIX.pain_002_001_03
{
	[XmlRoot("Document", Namespace = Namespace, IsNullable = false)]
	public class Document : Message
	{
		public const string Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.002.001.03";
	}

	/// <summary>
	/// The content of Document, apart so that other versions can share it under their own namespace.
	/// </summary>
	public class Message
	{
		public CustomerPaymentStatusReport CstmrPmtStsRpt = new CustomerPaymentStatusReport();
	}

	public class CustomerPaymentStatusReport
	{
		public GroupHeader36 GrpHdr = new GroupHeader36();
		public OriginalGroupInformation20 OrgnlGrpInfAndSts = new OriginalGroupInformation20();
		[XmlElement("OrgnlPmtInfAndSts")] public List<OriginalPaymentInformation1> OrgnlPmtInfAndSts = new List<OriginalPaymentInformation1>();
	}

	public class GroupHeader36
	{
		public string MsgId;
		public DateTime CreDtTm;
	}

	public class OriginalGroupInformation20
	{
		public string OrgnlMsgId;
		public string OrgnlMsgNmId;
		public TransactionGroupStatus3Code GrpSts;
		[XmlIgnore] public bool GrpStsSpecified;
		[XmlElement("StsRsnInf")] public List<StatusReasonInformation8> StsRsnInf = new List<StatusReasonInformation8>();
	}

	public class StatusReasonInformation8
	{
		public StatusReason6Choice Rsn = new StatusReason6Choice();
		[XmlElement("AddtlInf")] public List<string> AddtlInf = new List<string>();
	}

	public class StatusReason6Choice
	{
		[XmlElement("Cd", typeof(string))]
		[XmlElement("Prtry", typeof(string))]
		[XmlChoiceIdentifier("ItemElementName")]
		public object Item;
		[XmlIgnore] public ItemChoiceType ItemElementName;
	}

	public class OriginalPaymentInformation1
	{
		public string OrgnlPmtInfId;
		public TransactionGroupStatus3Code PmtInfSts;
		[XmlIgnore] public bool PmtInfStsSpecified;
		[XmlElement("StsRsnInf")] public List<StatusReasonInformation8> StsRsnInf = new List<StatusReasonInformation8>();
		[XmlElement("TxInfAndSts")] public List<PaymentTransactionInformation25> TxInfAndSts = new List<PaymentTransactionInformation25>();
	}

	public class PaymentTransactionInformation25
	{
		public string StsId;
		public string OrgnlInstrId;
		public string OrgnlEndToEndId;
		public TransactionIndividualStatus3Code TxSts;
		[XmlIgnore] public bool TxStsSpecified;
		[XmlElement("StsRsnInf")] public List<StatusReasonInformation8> StsRsnInf = new List<StatusReasonInformation8>();
	}

	public enum TransactionGroupStatus3Code
	{
		ACTC,
		RCVD,
		PART,
		RJCT,
		PDNG,
		ACCP,
		ACSP,
		ACSC,
		ACWC
	}

	public enum TransactionIndividualStatus3Code
	{
		ACTC,
		RJCT,
		PDNG,
		ACCP,
		ACSP,
		ACSC,
		ACWC
	}

	public enum ItemChoiceType
	{
		Cd,
		Prtry
	}
}
