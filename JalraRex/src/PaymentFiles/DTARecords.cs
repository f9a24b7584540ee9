using System;
using System.Collections;
using System.Text;

namespace JalraRex
{
	/// <summary>
	/// The kind of a domestic DTA payment (TA 827): NORMAL pays the account of segment 03, an
	/// IP_PAYMENT pays a bank's postal account (segment 03) for an end beneficiary (segment 05).
	/// </summary>
	public enum TA_827_PAYMENT
	{
		NORMAL,
		IP_PAYMENT
	}

	/// <summary>The kind of an ESR payment (TA 826): with the payer's right to deduct (payment type 0).</summary>
	public enum ESRPaymentType
	{
		WithAbzugsrecht
	}

	/// <summary>A date field of a DTA record, written as YYMMDD (000000 when not set).</summary>
	public class DTADate
	{
		public DateTime DateTime { get; set; }

		public override string ToString()
		{
			return TzFixedRecord.Date(DateTime, "yyMMdd");
		}
	}

	/// <summary>An account of a DTA record with its clearing number and four address lines.</summary>
	public class DTAAccount
	{
		public string AccountNumber { get; set; }
		public string ClearingNumber { get; set; }
		public bool IsIBAN { get; set; }
		public string AddressLine1 { get; set; }
		public string AddressLine2 { get; set; }
		public string AddressLine3 { get; set; }
		public string AddressLine4 { get; set; }

		/// <summary>The four address lines, each length characters.</summary>
		public string Address(int length)
		{
			return TzFixedRecord.Text(AddressLine1, length) + TzFixedRecord.Text(AddressLine2, length) + TzFixedRecord.Text(AddressLine3, length) + TzFixedRecord.Text(AddressLine4, length);
		}
	}

	/// <summary>
	/// A record of a DTA file (the Swiss banks' payment file): segments of 128 characters, the
	/// first one starting with the 51 character header (processing date, beneficiary's clearing
	/// number, output sequence number, creation date, ordering party's clearing number, data file
	/// sender id, entry sequence number, transaction type, payment type, processing flag).
	/// </summary>
	public abstract class DTARecord
	{
		protected const int SegmentLength = 128;

		private string transactionNumber = string.Empty;

		protected DTARecord()
		{
			AccountFrom = new DTAAccount();
			AccountTo = new DTAAccount();
			CreationDate = new DTADate();
			Currency = string.Empty;
		}

		protected abstract int TransactionType { get; }

		public DTAAccount AccountFrom { get; private set; }
		public DTAAccount AccountTo { get; private set; }
		public DTADate CreationDate { get; private set; }
		public string Currency { get; set; }
		public double Amount { get; set; }
		public string DataFileCreatorID { get; set; }
		public string DataFileSenderID { get; set; }
		public int EntrySequenceNumber { get; set; }

		/// <summary>The transaction number (11 digits) of the reference: payment number and record number.</summary>
		public void SetTransactionNumber(string paymentNum, string recordNum)
		{
			paymentNum = (paymentNum ?? string.Empty).Trim();
			recordNum = (recordNum ?? string.Empty).Trim();
			transactionNumber = paymentNum.Length + recordNum.Length == 0 ? string.Empty : TzFixedRecord.Number(paymentNum + TzFixedRecord.Number(recordNum, 5), 11);
		}

		/// <summary>The reference number: data file creator id (5) and transaction number (11).</summary>
		protected string Reference
		{
			get { return TzFixedRecord.Text(DataFileCreatorID, 5) + TzFixedRecord.Text(transactionNumber, 11); }
		}

		protected decimal DecimalAmount
		{
			get { return (decimal)Amount; }
		}

		protected string Header(string processingDate, string beneficiaryClearing)
		{
			return processingDate + TzFixedRecord.Text(beneficiaryClearing, 12) + "00000" + CreationDate
				+ TzFixedRecord.Text(AccountFrom.ClearingNumber, 7) + TzFixedRecord.Text(DataFileSenderID, 5)
				+ TzFixedRecord.Number(EntrySequenceNumber, 5) + TransactionType.ToString("000") + "00";
		}

		/// <summary>The account of segment 01 (24 characters).</summary>
		protected string DebitAccount
		{
			get { return TzFixedRecord.Text(AccountFrom.AccountNumber, 24); }
		}

		protected abstract void WriteSegments(StringBuilder sb);

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			WriteSegments(sb);
			return sb.ToString();
		}
	}

	/// <summary>TA 827: a domestic payment in francs to a bank or postal account.</summary>
	public class TA827PaymentRecord : DTARecord
	{
		public TA827PaymentRecord()
		{
			EndBeneficiary = new DTAAccount();
			ProcessingDate = new DTADate();
			ShowHeaderClearing = true;
		}

		protected override int TransactionType { get { return 827; } }

		public TA_827_PAYMENT InternalPaymentType { get; set; }
		/// <summary>Whether the header carries the beneficiary's clearing number (not for IP payments).</summary>
		public bool ShowHeaderClearing { get; set; }
		public DTAAccount EndBeneficiary { get; private set; }
		public DTADate ProcessingDate { get; private set; }
		public string ReasonForPaymentLine1 { get; set; }
		public string ReasonForPaymentLine2 { get; set; }
		public string ReasonForPaymentLine3 { get; set; }
		public string ReasonForPaymentLine4 { get; set; }

		protected override void WriteSegments(StringBuilder sb)
		{
			TzFixedRecord.Segment(sb, SegmentLength, "01", Header(ProcessingDate.ToString(), ShowHeaderClearing ? AccountTo.ClearingNumber : string.Empty),
				Reference, DebitAccount, new string(' ', 6), TzFixedRecord.Text(Currency, 3), TzFixedRecord.CommaAmount(DecimalAmount, 12));
			TzFixedRecord.Segment(sb, SegmentLength, "02", AccountFrom.Address(24));
			TzFixedRecord.Segment(sb, SegmentLength, "03", TzFixedRecord.Text("/C/" + AccountTo.AccountNumber, 30), AccountTo.Address(24));
			TzFixedRecord.Segment(sb, SegmentLength, "04", TzFixedRecord.Text(ReasonForPaymentLine1, 28), TzFixedRecord.Text(ReasonForPaymentLine2, 28),
				TzFixedRecord.Text(ReasonForPaymentLine3, 28), TzFixedRecord.Text(ReasonForPaymentLine4, 28));
			if (InternalPaymentType == TA_827_PAYMENT.IP_PAYMENT)
				TzFixedRecord.Segment(sb, SegmentLength, "05", TzFixedRecord.Text("/C/" + EndBeneficiary.AccountNumber, 30), EndBeneficiary.Address(24));
		}
	}

	/// <summary>TA 826: an ESR payment (orange payment slip) to the ESR participant of segment 03.</summary>
	public class TA826PaymentRecord : DTARecord
	{
		public TA826PaymentRecord()
		{
			ProcessingDate = new DTADate();
		}

		protected override int TransactionType { get { return 826; } }

		public DTADate ProcessingDate { get; private set; }
		/// <summary>The coding line or the reference number of the slip.</summary>
		public string ESRReferenceNumber { get; set; }
		public ESRPaymentType PaymentType { get; set; }

		protected override void WriteSegments(StringBuilder sb)
		{
			TzFixedRecord.Segment(sb, SegmentLength, "01", Header(ProcessingDate.ToString(), string.Empty),
				Reference, DebitAccount, new string(' ', 6), TzFixedRecord.Text(Currency, 3), TzFixedRecord.CommaAmount(DecimalAmount, 12));
			TzFixedRecord.Segment(sb, SegmentLength, "02", AccountFrom.Address(20));
			TzFixedRecord.Segment(sb, SegmentLength, "03", "/C/" + TzFixedRecord.PostalAccount(AccountTo.AccountNumber), AccountTo.Address(20),
				TzFixedRecord.Number(TzFixedRecord.EsrReference(ESRReferenceNumber), 27), "  ");
		}
	}

	/// <summary>
	/// TA 830: a payment abroad, or in a foreign currency, to the beneficiary's bank of segment
	/// 03. The conversion rate (segment 02) stays blank: the bank converts at its own rate.
	/// </summary>
	public class TA830PaymentRecord : DTARecord
	{
		public TA830PaymentRecord()
		{
			ValueDate = new DTADate();
			BeneficiaryBank = new DTAAccount();
			IdentificationOfBankAddress = ' ';
		}

		protected override int TransactionType { get { return 830; } }

		public DTADate ValueDate { get; private set; }
		/// <summary>'A': the bank by its BIC, 'D': by name and address.</summary>
		public char IdentificationOfBankAddress { get; set; }
		public DTAAccount BeneficiaryBank { get; private set; }
		public string ReasonForPaymentLine1 { get; set; }
		public string ReasonForPaymentLine2 { get; set; }
		public string ReasonForPaymentLine3 { get; set; }
		public string ReasonForPaymentLine4 { get; set; }
		public string BankPaymentInstructionLine1 { get; set; }
		public string BankPaymentInstructionLine2 { get; set; }
		public string BankPaymentInstructionLine3 { get; set; }
		public string BankPaymentInstructionLine4 { get; set; }

		protected override void WriteSegments(StringBuilder sb)
		{
			TzFixedRecord.Segment(sb, SegmentLength, "01", Header("000000", string.Empty),
				Reference, DebitAccount, ValueDate.ToString(), TzFixedRecord.Text(Currency, 3), TzFixedRecord.CommaAmount(DecimalAmount, 15));
			TzFixedRecord.Segment(sb, SegmentLength, "02", new string(' ', 12), AccountFrom.Address(24));
			TzFixedRecord.Segment(sb, SegmentLength, "03", IdentificationOfBankAddress.ToString(), TzFixedRecord.Text(BeneficiaryBank.AccountNumber, 24), BeneficiaryBank.Address(24));
			TzFixedRecord.Segment(sb, SegmentLength, "04", TzFixedRecord.Text(AccountTo.AccountNumber, 24), AccountTo.Address(24));
			TzFixedRecord.Segment(sb, SegmentLength, "05", TzFixedRecord.Text(ReasonForPaymentLine1, 30), TzFixedRecord.Text(ReasonForPaymentLine2, 30),
				TzFixedRecord.Text(ReasonForPaymentLine3, 30), TzFixedRecord.Text(ReasonForPaymentLine4, 30));
			TzFixedRecord.Segment(sb, SegmentLength, "06", TzFixedRecord.Text(BankPaymentInstructionLine1, 30), TzFixedRecord.Text(BankPaymentInstructionLine2, 30),
				TzFixedRecord.Text(BankPaymentInstructionLine3, 30), TzFixedRecord.Text(BankPaymentInstructionLine4, 30));
		}
	}

	/// <summary>
	/// TA 836: a payment to an IBAN, in Switzerland in a foreign currency or abroad; the conversion
	/// rate stays blank as in TA 830, the ordering party and beneficiary have three lines (the
	/// second address line, which the callers leave empty, is left out).
	/// </summary>
	public class TA836PaymentRecord : DTARecord
	{
		public TA836PaymentRecord()
		{
			ValueDate = new DTADate();
			IdentificationOfBankAddress = ' ';
			IdentificationPurpose = ' ';
		}

		protected override int TransactionType { get { return 836; } }

		public DTADate ValueDate { get; private set; }
		public char IdentificationOfBankAddress { get; set; }
		public string BeneficiaryInstitutionLine1 { get; set; }
		public string BeneficiaryInstitutionLine2 { get; set; }
		/// <summary>Who bears the charges (0 the ordering party, 1 the beneficiary, 2 shared).</summary>
		public int RulesForCharges { get; set; }
		/// <summary>'I': structured reference, 'U': unstructured purpose lines.</summary>
		public char IdentificationPurpose { get; set; }
		public string PurposeLine1 { get; set; }
		public string PurposeLine2 { get; set; }
		public string PurposeLine3 { get; set; }

		protected override void WriteSegments(StringBuilder sb)
		{
			TzFixedRecord.Segment(sb, SegmentLength, "01", Header("000000", string.Empty),
				Reference, DebitAccount, ValueDate.ToString(), TzFixedRecord.Text(Currency, 3), TzFixedRecord.CommaAmount(DecimalAmount, 15));
			TzFixedRecord.Segment(sb, SegmentLength, "02", new string(' ', 12), TzFixedRecord.Text(AccountFrom.AddressLine1, 35),
				TzFixedRecord.Text(AccountFrom.AddressLine3, 35), TzFixedRecord.Text(AccountFrom.AddressLine4, 35));
			TzFixedRecord.Segment(sb, SegmentLength, "03", IdentificationOfBankAddress.ToString(), TzFixedRecord.Text(BeneficiaryInstitutionLine1, 35),
				TzFixedRecord.Text(BeneficiaryInstitutionLine2, 35), TzFixedRecord.Text((AccountTo.AccountNumber ?? string.Empty).Replace(" ", string.Empty), 34));
			TzFixedRecord.Segment(sb, SegmentLength, "04", TzFixedRecord.Text(AccountTo.AddressLine1, 35), TzFixedRecord.Text(AccountTo.AddressLine3, 35),
				TzFixedRecord.Text(AccountTo.AddressLine4, 35));
			TzFixedRecord.Segment(sb, SegmentLength, "05", IdentificationPurpose.ToString(), TzFixedRecord.Text(PurposeLine1, 35), TzFixedRecord.Text(PurposeLine2, 35),
				TzFixedRecord.Text(PurposeLine3, 35), RulesForCharges.ToString(System.Globalization.CultureInfo.InvariantCulture));
		}
	}

	/// <summary>TA 890: the total record that closes a DTA file (sum of the amounts of its records).</summary>
	public class TA890PaymentRecord : DTARecord
	{
		protected override int TransactionType { get { return 890; } }

		protected override void WriteSegments(StringBuilder sb)
		{
			TzFixedRecord.Segment(sb, SegmentLength, "01", Header("000000", string.Empty), TzFixedRecord.CommaAmount(DecimalAmount, 16));
		}
	}

	/// <summary>Builds the payment files of the record objects a payment order collected.</summary>
	public static class PaymentDataFactory
	{
		/// <summary>The DTA file: the records in their order, the total record last.</summary>
		public static void generateDTAString(IEnumerable records, out string dtaString)
		{
			StringBuilder sb = new StringBuilder();
			foreach (DTARecord record in records)
				sb.Append(record.ToString());
			dtaString = sb.ToString();
		}
	}
}
