using System.Collections.Generic;
using System.Data;
using IxtaVik;

namespace JalraRex
{
	/// <summary>
	/// Brings the banks of a client (table Bank) up to the bank master file the client sent
	/// (TzBankSynchronizationTable): a bank of the file (by clearing number) the client lacks is
	/// added, one it has takes the file's name and postal account. A clearing number listed more
	/// than once (its branches) counts once, by its first record.
	/// </summary>
	internal class TzBankSynchronizer
	{
		private readonly TzNetClient netClient;
		private readonly DataTable bankFile;

		public TzBankSynchronizer(TzNetClient netClient, DataTable bankFile)
		{
			this.netClient = netClient;
			this.bankFile = bankFile;
		}

		public TzCommandError Synchronize(int clientID)
		{
			TzDBManager dbm = new TzDBManager(netClient, TzTable.Bank);
			dbm.SelFlt = dbm.SelFlt.Empty | TzBankFilter.ID | TzBankFilter.BCNumber;
			dbm.Criteria.Add(TzBankFilter.ClientFID, TzSQLOperator.Equal, clientID);
			TzDataTable banks;
			TzCommandError err = dbm.dbSelect(out banks);
			if (err != TzCommandError.None)
				return err;
			Dictionary<string, int> bankIDs = new Dictionary<string, int>();
			foreach (TzDataRow bank in banks.Rows)
				bankIDs[bank[TzBankFilter.BCNumber].StringTrimValue] = bank.ID;

			HashSet<string> done = new HashSet<string>();
			foreach (DataRow record in bankFile.Rows)
			{
				string bcNumber = ((string)record["BCNumber"]).Trim();
				if (!done.Add(bcNumber))
					continue;
				TzDataRow row = new TzDataRow(TzTable.Bank);
				row[TzBankFilter.Name].Value = ((string)record["Name"]).Trim();
				row[TzBankFilter.bnkPostNo].Value = ((string)record["PostAccount"]).Trim();
				dbm = new TzDBManager(netClient, TzTable.Bank) { DataRow = row };
				int bankID;
				if (bankIDs.TryGetValue(bcNumber, out bankID))
				{
					dbm.UpdFlt = dbm.UpdFlt.Empty | TzBankFilter.Name | TzBankFilter.bnkPostNo;
					dbm.Criteria.Add(TzBankFilter.ID, TzSQLOperator.Equal, bankID);
					err = dbm.dbUpdate();
				}
				else
				{
					row[TzBankFilter.BCNumber].Value = bcNumber;
					row[TzBankFilter.ClientFID].Value = clientID;
					err = dbm.dbInsert();
				}
				if (err != TzCommandError.None)
					return err;
			}
			return TzCommandError.None;
		}
	}
}
