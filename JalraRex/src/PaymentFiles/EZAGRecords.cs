using System;
using System.Collections.Generic;
using System.Text;
using IxtaVik;

namespace JalraRex.EZAG
{
	/// <summary>How the account of a bank payment (record 27) is given.</summary>
	public enum AccountType
	{
		AccountNumber,
		IBAN
	}

	/// <summary>The four lines of free information of a postal payment record.</summary>
	public class InformationBlock
	{
		public string Block1 { get; set; }
		public string Block2 { get; set; }
		public string Block3 { get; set; }
		public string Block4 { get; set; }

		public override string ToString()
		{
			return TzFixedRecord.Text(Block1, 35) + TzFixedRecord.Text(Block2, 35) + TzFixedRecord.Text(Block3, 35) + TzFixedRecord.Text(Block4, 35);
		}
	}

	/// <summary>
	/// A transaction record of a postal payment order file (700 characters): the common part
	/// (format "036", due date, participant, transaction type, sequence number, currency,
	/// amount in cents, debit and charge account), the part of its transaction type and the
	/// information block.
	/// </summary>
	public abstract class PaymentRecord
	{
		public const int RecordLength = 700;

		protected PaymentRecord()
		{
			InformationBlock = new InformationBlock();
		}

		protected abstract string TransactionType { get; }

		public string Currency { get; set; }
		public decimal Amount { get; set; }
		public string ChargeAccountNum { get; set; }
		public string DebitAccountNum { get; set; }
		public InformationBlock InformationBlock { get; private set; }

		/// <summary>The fields of the transaction type.</summary>
		protected abstract string Details();

		internal static string Address(global::EZAG.Address address)
		{
			return TzFixedRecord.Text(address.Name, 35) + TzFixedRecord.Text(address.Street, 35) + TzFixedRecord.Text(address.PostalCode, 10) + TzFixedRecord.Text(address.City, 25);
		}

		internal static string Prefix(DateTime dueDate, string participantNum, string transactionType, int sequenceNum)
		{
			return "036" + TzFixedRecord.Date(dueDate, "yyMMdd") + TzFixedRecord.Number(participantNum, 9) + transactionType + TzFixedRecord.Number(sequenceNum, 6);
		}

		internal void Write(StringBuilder sb, DateTime dueDate, string participantNum, int sequenceNum)
		{
			TzFixedRecord.Segment(sb, RecordLength, Prefix(dueDate, participantNum, TransactionType, sequenceNum), TzFixedRecord.Text(Currency, 3), TzFixedRecord.Cents(Amount, 13),
				TzFixedRecord.Text(DebitAccountNum, 24), TzFixedRecord.Text(ChargeAccountNum, 24), Details(), InformationBlock.ToString());
		}
	}

	/// <summary>Record 22: a payment to a postal account, for IP payments the bank's one for an end beneficiary.</summary>
	public class PaymentRecord22 : PaymentRecord
	{
		public PaymentRecord22()
		{
			PayeeAddress = new global::EZAG.Address();
			EndBeneficiaryAddress = new global::EZAG.Address();
		}

		protected override string TransactionType { get { return "22"; } }

		public string PayeeAccountNum { get; set; }
		public global::EZAG.Address PayeeAddress { get; private set; }
		public string EndBeneficiaryAccountNum { get; set; }
		public global::EZAG.Address EndBeneficiaryAddress { get; private set; }

		protected override string Details()
		{
			return TzFixedRecord.Text(PayeeAccountNum, 24) + Address(PayeeAddress) + TzFixedRecord.Text(EndBeneficiaryAccountNum, 24) + Address(EndBeneficiaryAddress);
		}
	}

	/// <summary>Record 24: a postal cheque paid out to the payee's address.</summary>
	public class PaymentRecord24 : PaymentRecord
	{
		private readonly bool personalPayOut;

		/// <param name="personalPayOut">Pay out to the payee in person only.</param>
		public PaymentRecord24(bool personalPayOut)
		{
			this.personalPayOut = personalPayOut;
			PayeeAddress = new global::EZAG.Address();
		}

		protected override string TransactionType { get { return "24"; } }

		public global::EZAG.Address PayeeAddress { get; private set; }

		protected override string Details()
		{
			return Address(PayeeAddress) + (personalPayOut ? "1" : "0");
		}
	}

	/// <summary>A payment through a bank: the bank by clearing number (or BIC) and address, and the beneficiary.</summary>
	public abstract class BankPaymentRecord : PaymentRecord
	{
		protected BankPaymentRecord()
		{
			PayeeAddress = new global::EZAG.Address();
			EndBeneficiaryAddress = new global::EZAG.Address();
		}

		public string ClearingNumber { get; set; }
		public global::EZAG.Address PayeeAddress { get; private set; }
		public global::EZAG.Address EndBeneficiaryAddress { get; private set; }

		/// <summary>The bank's clearing number, its BIC when it has none.</summary>
		public void SetClearingNum(string swift, string code)
		{
			code = (code ?? string.Empty).Trim();
			ClearingNumber = code.Length > 0 ? code : (swift ?? string.Empty).Trim();
		}
	}

	/// <summary>Record 27: a payment to an account at a Swiss bank.</summary>
	public class PaymentRecord27 : BankPaymentRecord
	{
		protected override string TransactionType { get { return "27"; } }

		public AccountType AccountType { get; set; }
		public string EndBeneficiaryAccountNum { get; set; }

		protected override string Details()
		{
			return TzFixedRecord.Text(ClearingNumber, 11) + Address(PayeeAddress) + ((int)AccountType).ToString() + TzFixedRecord.Text(EndBeneficiaryAccountNum, 34) + Address(EndBeneficiaryAddress);
		}
	}

	/// <summary>Record 28: an ESR payment (orange payment slip).</summary>
	public class PaymentRecord28 : PaymentRecord
	{
		protected override string TransactionType { get { return "28"; } }

		public string ESRCustomerNumber { get; set; }
		/// <summary>The coding line or the reference number of the slip.</summary>
		public string ESRReferenceNumber { get; set; }

		protected override string Details()
		{
			return TzFixedRecord.PostalAccount(ESRCustomerNumber) + TzFixedRecord.Number(TzFixedRecord.EsrReference(ESRReferenceNumber), 27);
		}
	}

	/// <summary>Record 37: a payment to a bank abroad, with the order issuer and who bears the fees.</summary>
	public class PaymentRecord37 : BankPaymentRecord
	{
		public PaymentRecord37()
		{
			OrderIssuer = new global::EZAG.Address();
		}

		protected override string TransactionType { get { return "37"; } }

		public string Country { get; set; }
		public global::EZAG.Address OrderIssuer { get; private set; }
		public string EnBeneficiaryAccountNum { get; set; }
		public TzEZAGFeeChargeType FeeChargeType { get; set; }

		protected override string Details()
		{
			return TzFixedRecord.Text(Country, 2) + TzFixedRecord.Text(ClearingNumber, 11) + Address(OrderIssuer) + Address(PayeeAddress)
				+ TzFixedRecord.Text(EnBeneficiaryAccountNum, 34) + Address(EndBeneficiaryAddress) + ((int)FeeChargeType).ToString();
		}
	}

	/// <summary>
	/// A postal payment order file: its records, numbered from 1, all due on one date, closed by
	/// the total record 97 (number of records and sum of their amounts in cents).
	/// </summary>
	public class EZAGPaymentOrder
	{
		private readonly List<PaymentRecord> records = new List<PaymentRecord>();
		private readonly string participantNum;

		public EZAGPaymentOrder(DateTime dueDate, string participantNum)
		{
			DueDate = dueDate;
			this.participantNum = participantNum;
		}

		public DateTime DueDate { get; private set; }

		public void Add(PaymentRecord record)
		{
			records.Add(record);
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			decimal total = decimal.Zero;
			for (int i = 0; i < records.Count; i++)
			{
				records[i].Write(sb, DueDate, participantNum, i + 1);
				total += records[i].Amount;
			}
			TzFixedRecord.Segment(sb, PaymentRecord.RecordLength, PaymentRecord.Prefix(DueDate, participantNum, "97", records.Count + 1), TzFixedRecord.Number(records.Count, 6), TzFixedRecord.Cents(total, 15));
			return sb.ToString();
		}
	}
}
