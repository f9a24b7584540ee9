using System.Xml.Serialization;

namespace ZALVILIX
{
	/// <summary>
	/// Payment method of a credit transfer block; both kinds are written as ISO code TRF.
	/// </summary>
	public enum PaymentMethodCode
	{
		[XmlEnum("TRF")] CreditTransferNonESR,
		[XmlEnum("TRF")] CreditTransferESR
	}

	public enum PriorityCode
	{
		[XmlEnum("NORM")] NORM1,
		[XmlEnum("HIGH")] High
	}

	public enum ChargeBearerTypeCode
	{
		DEBT,
		CRED,
		SHAR,
		SLEV
	}

	/// <summary>
	/// Cash account type of the debtor account; NOTPROVIDED means none was chosen.
	/// </summary>
	public enum CashAccountType
	{
		CACC,
		OTHR,
		NOTPROVIDED
	}

	/// <summary>
	/// Which element of an ISO choice (code or proprietary) an item is written to.
	/// </summary>
	public enum ItemType
	{
		Cd,
		Prtry,
		DecimalBased
	}

	/// <summary>
	/// Service level of a direct debit block, written as proprietary code.
	/// </summary>
	public enum DebtorServiceLevel
	{
		[XmlEnum("CHTA")] DirectDebit,
		[XmlEnum("CHDD")] DirectDebitExpress
	}

	public enum DebtorInstrument
	{
		[XmlEnum("CORE")] DDMain,
		[XmlEnum("B2B")] B2B,
		[XmlEnum("CORE")] Mixed
	}

	/// <summary>
	/// Status of a group, payment or transaction in a pain.002 report; the XML names are the ISO
	/// status codes.
	/// </summary>
	public enum TransactionStatusCode
	{
		[XmlEnum("PDNG")] PendingProcessing,
		[XmlEnum("RCVD")] Received,
		[XmlEnum("ACTC")] AcceptedTechnicalValidation,
		[XmlEnum("ACCP")] AcceptedCustomerProfile,
		[XmlEnum("ACSP")] AcceptedSettlementInProcess,
		[XmlEnum("ACSC")] AcceptedSettlementCompleted,
		[XmlEnum("ACWC")] AcceptedWithChange,
		[XmlEnum("PART")] PartiallyAccepted,
		[XmlEnum("RJCT")] Rejected
	}
}
