using System;
using System.Collections.Generic;
using System.Text;
using IxtaVik.ESR;

namespace JalraRex
{
	/// <summary>An address of a postal direct debit record.</summary>
	public class TzDirectDebitAddress
	{
		public string LastFirstName { get; set; }
		public string Street { get; set; }
		public string PostalCode { get; set; }
		public string City { get; set; }

		public override string ToString()
		{
			return TzFixedRecord.Text(LastFirstName, 35) + TzFixedRecord.Text(Street, 35) + TzFixedRecord.Text(PostalCode, 10) + TzFixedRecord.Text(City, 25);
		}
	}

	/// <summary>One postal direct debit: the debtor's postal account and address, the orderer, the amount, message and slip reference.</summary>
	public class TzDirectDebitPostalRecord
	{
		public TzDirectDebitPostalRecord()
		{
			DebtorAddress = new TzDirectDebitAddress();
			OrdererAddress = new TzDirectDebitAddress();
			Message = new TzRecordMessage();
		}

		public decimal Amount { get; set; }
		public string Currency { get; set; }
		public TzDirectDebitAddress DebtorAddress { get; private set; }
		public string DebtorPostalAccount { get; set; }
		public TzDirectDebitAddress OrdererAddress { get; private set; }
		public TzRecordMessage Message { get; private set; }
		/// <summary>The coding line of the debtor's payment slip (empty: none).</summary>
		public string ReferenceNumber { get; set; }

		/// <summary>The record's fields; an unreadable slip reference throws an ESRException.</summary>
		internal string Fields()
		{
			string reference = string.IsNullOrWhiteSpace(ReferenceNumber) ? string.Empty : new ESRNumber(ReferenceNumber).ReferenceNum;
			return TzFixedRecord.Text(Currency, 3) + TzFixedRecord.Cents(Amount, 13) + TzFixedRecord.Number(DebtorPostalAccount, 9) + DebtorAddress
				+ OrdererAddress + Message + TzFixedRecord.Text(reference, 27);
		}
	}

	/// <summary>
	/// A postal direct debit file: records of type 47 (due date, participant, sender, sequence
	/// number, record fields), all due on one date, closed by the total record 97 (count and sum
	/// in cents).
	/// </summary>
	public class TzDirectDebitPaymentOrder
	{
		private const int RecordLength = 700;
		private readonly List<TzDirectDebitPostalRecord> records = new List<TzDirectDebitPostalRecord>();
		private readonly int participantNum;
		private readonly string senderID;

		public TzDirectDebitPaymentOrder(DateTime dueDate, int participantNum, string senderID)
		{
			DueDate = dueDate;
			this.participantNum = participantNum;
			this.senderID = senderID;
		}

		public DateTime DueDate { get; private set; }

		public void AddRecord(TzDirectDebitPostalRecord record)
		{
			records.Add(record);
		}

		private string Prefix(string type, int sequenceNum)
		{
			return type + TzFixedRecord.Date(DueDate, "yyMMdd") + TzFixedRecord.Number(participantNum, 9) + TzFixedRecord.Text(senderID, 5) + TzFixedRecord.Number(sequenceNum, 6);
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			decimal total = decimal.Zero;
			for (int i = 0; i < records.Count; i++)
			{
				TzFixedRecord.Segment(sb, RecordLength, Prefix("47", i + 1), records[i].Fields());
				total += records[i].Amount;
			}
			TzFixedRecord.Segment(sb, RecordLength, Prefix("97", records.Count + 1), TzFixedRecord.Number(records.Count, 6), TzFixedRecord.Cents(total, 15));
			return sb.ToString();
		}
	}
}
