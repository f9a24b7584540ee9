using System.Collections.Generic;

namespace ZALVILIX.camt
{
	public enum CreditDebitCode
	{
		UNKNOWN,
		CRDT,
		DBIT
	}

	public enum EntryStatus
	{
		BOOK,
		PDNG,
		INFO
	}

	/// <summary>
	/// One statement or notification of a camt document (its B level).
	/// </summary>
	public interface IBLevelItem
	{
		string Id { get; set; }
		string AccountNumber { get; set; }
		List<Entry> Entries { get; }
	}

	public interface ICamtManager
	{
		List<IBLevelItem> BLevelItems { get; }
	}
}
