using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IxtaVik;

namespace JalraRex
{
	/// <summary>The four message lines of a direct debit record.</summary>
	public class TzRecordMessage
	{
		public string Message1 { get; set; }
		public string Message2 { get; set; }
		public string Message3 { get; set; }
		public string Message4 { get; set; }

		public override string ToString()
		{
			return TzFixedRecord.Text(Message1, 35) + TzFixedRecord.Text(Message2, 35) + TzFixedRecord.Text(Message3, 35) + TzFixedRecord.Text(Message4, 35);
		}
	}

	/// <summary>
	/// An LSV+ direct debit (transaction 875): transaction type, version, processing (T test, P
	/// production), due date, debtor's bank, creation date, creditor's bank, data file sender and
	/// creator, entry sequence number, currency, amount, creditor (IBAN, address), debtor
	/// (account, address), message, reference (A: ESR reference with the ESR participant, B: the
	/// invoice number).
	/// </summary>
	public class TzLSVPlus875Record
	{
		private readonly string senderID;
		private readonly string creatorID;
		private readonly DateTime creationDate;
		private readonly int sequenceNum;
		private readonly bool isTest;

		public TzLSVPlus875Record(string senderID, string creatorID, DateTime creationDate, int sequenceNum, bool isTest)
		{
			this.senderID = senderID;
			this.creatorID = creatorID;
			this.creationDate = creationDate;
			this.sequenceNum = sequenceNum;
			this.isTest = isTest;
			DebtorAddress = new global::EZAG.Address();
			CreditorAddress = new global::EZAG.Address();
			Message = new TzRecordMessage();
		}

		public string DebtorAccount { get; set; }
		public global::EZAG.Address DebtorAddress { get; private set; }
		public string DebtorBankCode { get; set; }
		public string CreditorIBAN { get; set; }
		public global::EZAG.Address CreditorAddress { get; private set; }
		public string CreditorBankCode { get; set; }
		public TzLSVPPaymentType PaymentType { get; set; }
		public string ReferenceNum { get; set; }
		public string InvoiceNum { get; set; }
		public string EsrPartyNum { get; set; }
		public string Currency { get; set; }
		public decimal Amount { get; set; }
		public DateTime DueDate { get; set; }
		public TzRecordMessage Message { get; private set; }

		internal static string Address(global::EZAG.Address address)
		{
			return TzFixedRecord.Text(address.Name, 35) + TzFixedRecord.Text(address.Street, 35) + TzFixedRecord.Text((address.PostalCode ?? string.Empty).Trim() + " " + (address.City ?? string.Empty).Trim(), 35) + new string(' ', 35);
		}

		internal static string Head(TzLSVTransactionType type, bool isTest)
		{
			return ((int)type).ToString() + "0" + (isTest ? "T" : "P");
		}

		public override string ToString()
		{
			bool esr = PaymentType != TzLSVPPaymentType.IPI;
			StringBuilder sb = new StringBuilder();
			sb.Append(Head(TzLSVTransactionType.TA875, isTest)).Append(TzFixedRecord.Date(DueDate, "yyyyMMdd")).Append(TzFixedRecord.Text(DebtorBankCode, 5))
				.Append(TzFixedRecord.Date(creationDate, "yyyyMMdd")).Append(TzFixedRecord.Text(CreditorBankCode, 5)).Append(TzFixedRecord.Text(senderID, 5))
				.Append(TzFixedRecord.Text(creatorID, 5)).Append(TzFixedRecord.Number(sequenceNum, 7)).Append(TzFixedRecord.Text(Currency, 3)).Append(TzFixedRecord.CommaAmount(Amount, 12))
				.Append(TzFixedRecord.Text((CreditorIBAN ?? string.Empty).Replace(" ", string.Empty), 34)).Append(Address(CreditorAddress))
				.Append(TzFixedRecord.Text(DebtorAccount, 34)).Append(Address(DebtorAddress)).Append(Message)
				.Append(esr ? "A" : "B").Append(TzFixedRecord.Text(esr ? (ReferenceNum ?? string.Empty).Trim() : InvoiceNum, 27))
				.Append((esr ? TzFixedRecord.PostalAccount(EsrPartyNum) : new string(' ', 9)));
			return sb.Append(TzFixedRecord.NewLine).ToString();
		}
	}

	/// <summary>An LSV+ file: its 875 records, closed by the total record 890 (count and sum; one currency per file).</summary>
	public class TzLSVPlusOrder
	{
		private readonly List<TzLSVPlus875Record> records = new List<TzLSVPlus875Record>();
		private readonly string senderID;
		private readonly string creatorID;
		private readonly DateTime creationDate;
		private readonly bool isTest;

		public TzLSVPlusOrder(string senderID, string creatorID, DateTime creationDate, bool isTest)
		{
			this.senderID = senderID;
			this.creatorID = creatorID;
			this.creationDate = creationDate;
			this.isTest = isTest;
		}

		public void AddRecord(TzLSVPlus875Record record)
		{
			records.Add(record);
		}

		/// <summary>Whether all records are in one currency (so for none too).</summary>
		public bool IsSameCurrency()
		{
			return records.Select(r => (r.Currency ?? string.Empty).Trim().ToUpperInvariant()).Distinct().Count() <= 1;
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			foreach (TzLSVPlus875Record record in records)
				sb.Append(record);
			sb.Append(TzLSVPlus875Record.Head(TzLSVTransactionType.TA890, isTest)).Append(TzFixedRecord.Date(creationDate, "yyyyMMdd"))
				.Append(TzFixedRecord.Text(senderID, 5)).Append(TzFixedRecord.Text(creatorID, 5)).Append(TzFixedRecord.Number(records.Count + 1, 7))
				.Append(TzFixedRecord.Text(records.Count > 0 ? records[0].Currency : string.Empty, 3)).Append(TzFixedRecord.Number(records.Count, 6))
				.Append(TzFixedRecord.CommaAmount(records.Sum(r => r.Amount), 16)).Append(TzFixedRecord.NewLine);
			return sb.ToString();
		}
	}
}
