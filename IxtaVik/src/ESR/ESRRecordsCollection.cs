using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace IxtaVik.ESR
{
	/// <summary>
	/// The records of a payment slip file, one a line; party and invoice positions as they are
	/// stored (counted from ESRRecord.NumberIndexShift).
	/// </summary>
	public class ESRRecordsCollection : IEnumerable<ESRRecord>
	{
		private readonly List<ESRRecord> records = new List<ESRRecord>();

		public ESRRecordsCollection(string file, int partyNumIndex, int partyNumLength, int invoiceNumIndex, int invoiceNumLength, bool trimPartyFreeNum, bool trimInvoiceFreeNum)
		{
			foreach (string line in (file ?? string.Empty).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
				if (line.Trim().Length > 0)
					records.Add(ESRRecord.Parse(line, partyNumIndex - ESRRecord.NumberIndexShift, partyNumLength, invoiceNumIndex - ESRRecord.NumberIndexShift, invoiceNumLength, trimPartyFreeNum, trimInvoiceFreeNum));
		}

		private IEnumerable<ESRRecord> Credits { get { return records.Where(r => !r.IsTotal); } }

		public ArrayList GetReferenceNumList() { return new ArrayList(Credits.Select(r => r.ReferenceNum).Distinct().ToList()); }
		public ArrayList GetInvoceNumList() { return new ArrayList(Credits.Select(r => r.InvoiceNum).Distinct().ToList()); }
		public ArrayList GetInvoceFreeNumList() { return new ArrayList(Credits.Select(r => r.FreeInvoiceNum).Distinct().ToList()); }
		public ArrayList GetPartyNumList() { return new ArrayList(Credits.Select(r => r.PartyNum).Distinct().ToList()); }
		public ArrayList GetFreePartyNumList() { return new ArrayList(Credits.Select(r => r.FreePartyNum).Distinct().ToList()); }

		public IEnumerator<ESRRecord> GetEnumerator()
		{
			return records.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
