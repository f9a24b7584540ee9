using System;
using System.Collections.Generic;
using IxtaVik;
using TelbeNix;

namespace ATM
{
	#region TAF columns
	// Column positions in the records of the TAF export's tables.
	public enum TAFAdrEnum { AdrId }

	public enum TAFAccEnum { AccId, CurId }

	public enum TAFPKdEnum { PkKey, AdrId, ZabId, GAcc, AccId, BnkId, BnkNr, BnkAc, IBAN, Payit }

	public enum TAFPKkEnum { PkKey, AdrId, ZabId, GAcc, AccId, BnkId, BnkNr, BnkAc, IBAN, Payit }

	public enum TAFOPdEnum { OpKey, PkKey, DateO, DateF, DateD, ZabId, MVal, FVal, Text, Text2, BnkId, BnkAc, IBAN, Payit }

	public enum TAFOPkEnum { OpKey, PkKey, DateO, DateF, DateD, ZabId, MVal, FVal, Text, Text2, BnkId, BnkAc, IBAN, Payit }

	/// <summary>Payit of an open item.</summary>
	public enum TAFEnBnkPayit { Cash, Draft, Cheque, InvoiceTrans, DirectDebit, CreditCard, PayPal, Lsv, Esr, Other }

	/// <summary>Payit of a person account: 0 cash, 1 SWIFT, 2 transfer, 3 cheque.</summary>
	public enum TAFEnPerEFT { Cash, SWIFT, Transfer, ChequeF, DirectDebit, CreditCard, PayPal, Lsv, Esr, Other }
	#endregion

	/// <summary>One field of a TAF record; Value is null where the record has none.</summary>
	public class TAFValue
	{
		public readonly object Value;

		public TAFValue(object value)
		{
			Value = value is DBNull ? null : value;
		}

		public string StrValue { get { return Value == null ? string.Empty : Convert.ToString(Value).Trim(); } }
		public int IntValue { get { return Value == null ? 0 : Convert.ToInt32(Value); } }
		public DateTime DateValue { get { return Value == null ? DateTime.MinValue : Convert.ToDateTime(Value); } }
	}

	/// <summary>
	/// A table of the TAF export being read: its name, the table its records become, the column
	/// holding a record's key, the columns copied into the row as they are, and the record now read.
	/// </summary>
	public class TAFTableInfo
	{
		public TAFParser Parser;
		public string Name;
		public TzTable Table;
		public int KeyColumn;
		public Dictionary<int, Enum> Fields = new Dictionary<int, Enum>();
		public object[] Current;
	}

	/// <summary>The person rows created for one address, as vendor and as customer.</summary>
	public class TAFAdrPerson
	{
		public TzDataRow personDebtor;
		public TzDataRow personCreditor;
	}

	/// <summary>
	/// A record of the TAF export and the row it becomes. Init builds the row, ProcessItem adds it
	/// to the parser's table of that kind.
	/// </summary>
	public class TAFObject
	{
		public readonly TAFTableInfo TableInfo;
		public TzDataRow row;
		private readonly object[] values;

		public TAFObject(TAFTableInfo tafTableInfo)
		{
			TableInfo = tafTableInfo;
			values = tafTableInfo.Current;
		}

		public TAFParser Parser { get { return TableInfo.Parser; } }

		public TAFValue this[Enum column] { get { return Field(Convert.ToInt32(column)); } }

		public string Key { get { return Field(TableInfo.KeyColumn).StrValue; } }

		/// <summary>A record without a key can not be referred to.</summary>
		public bool IsValid { get { return Key.Length > 0; } }

		public int ID { get { return row.ID; } }

		private TAFValue Field(int column)
		{
			return new TAFValue(column < values.Length ? values[column] : null);
		}

		/// <summary>
		/// Creates the row with a new ID, copies the mapped fields present and registers the
		/// object under its key.
		/// </summary>
		public virtual void Init()
		{
			row = new TzDataRow(TableInfo.Table);
			// A table keyed by a Guid (the open items' invoices) gets a new one.
			if (row.IsGuid)
				row.Guid = Guid.NewGuid();
			else
				row.ID = Parser.NewID();
			foreach (KeyValuePair<int, Enum> field in TableInfo.Fields)
			{
				TAFValue value = Field(field.Key);
				if (value.Value != null)
					row[field.Value].Value = value.Value;
			}
			Parser.Add(this);
		}

		public virtual void ProcessItem()
		{
			Parser.AddonTable(TableInfo.Table).Rows.Add(row);
		}
	}

	/// <summary>
	/// Reader of a TAF export: keeps the objects read by table and key for the lookups between
	/// them, and the rows they add, by table.
	/// </summary>
	public class TAFParser : TzParser
	{
		public Dictionary<string, TAFAdrPerson> dictAdrPerson = new Dictionary<string, TAFAdrPerson>();
		private readonly Dictionary<string, Dictionary<string, TAFObject>> objects = new Dictionary<string, Dictionary<string, TAFObject>>();
		private readonly Dictionary<TzTable, TzDataTable> addonTables = new Dictionary<TzTable, TzDataTable>();
		private int lastID;

		public TAFParser(TzImportSettings settings)
			: base(settings)
		{
		}

		public int NewID()
		{
			return ++lastID;
		}

		public void Add(TAFObject obj)
		{
			Dictionary<string, TAFObject> table;
			if (!objects.TryGetValue(obj.TableInfo.Name, out table))
				objects.Add(obj.TableInfo.Name, table = new Dictionary<string, TAFObject>());
			if (obj.IsValid)
				table[obj.Key] = obj;
		}

		public TzDataTable AddonTable(TzTable table)
		{
			TzDataTable result;
			if (!addonTables.TryGetValue(table, out result))
				addonTables.Add(table, result = new TzDataTable(table));
			return result;
		}

		private T Find<T>(string tableName, string key) where T : TAFObject
		{
			Dictionary<string, TAFObject> table;
			TAFObject obj;
			if (key != null && objects.TryGetValue(tableName, out table) && table.TryGetValue(key, out obj))
				return obj as T;
			return null;
		}

		public TAFObject FindAdr(string key) { return Find<TAFObject>("Adr", key); }
		public TAFObject FindAcc(string key) { return Find<TAFObject>("Acc", key); }
		public TAFObject FindBAcc(string key) { return Find<TAFObject>("BAcc", key); }
		public TAFObject FindZab(string key) { return Find<TAFObject>("Zab", key); }
		public TAFPKdObject FindPKd(string key) { return Find<TAFPKdObject>("PKd", key); }
		public TAFPKkObject FindPKk(string key) { return Find<TAFPKkObject>("PKk", key); }
	}
}
