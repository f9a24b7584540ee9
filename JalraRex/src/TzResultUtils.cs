/*
 * Accumulates per-fiscal-year debit and credit changes and writes them to result balances, plus
 * static helpers that adjust result balances when a fiscal year's result account or an account's
 * starting balance changes. Callers feed IData through AddData or AddSequenceData, which merge by
 * fiscal year into TzResultItem objects, and one manager accepts only one of the two kinds.
 * UpdateBalances then loads each year's start date and result account, sorts the items by date,
 * turns sequenced amounts into per-year differences, and sends every non-zero item to
 * ResultBalance.dbUpdateResultBalance. Each static method opens its own TzDBManager and returns
 * the first non-NoError code it meets.
 */
using System;
using System.Collections.Generic;
using IxtaVik;
using System.Collections;
using System.Data.SqlClient;
namespace JalraRex
{
	internal class TzResultManager
	{
		/// <summary>
		/// One item per fiscal year FID; AddResultData keeps the FIDs unique.
		/// </summary>
		private List<TzResultItem> m_resultItems;
		private IDBInfo m_dbInfo;
		/// <summary>
		/// Null until the first item is added, then fixed to whether this manager holds sequenced
		/// data.
		/// </summary>
		private bool? m_sequenced = null;

		internal TzResultManager(IDBInfo dbInfo)
		{
			m_dbInfo = dbInfo;
			m_resultItems = new List<TzResultItem>();
		}

		/// <summary>
		/// Linear search by fiscal year FID that returns null when no item matches, which
		/// AddResultData uses to choose between creating and merging.
		/// </summary>
		internal TzResultItem this[int fiscalYearFID]
		{
            get
			{
				foreach (TzResultItem item in m_resultItems)
				{
					if (item.FiscalYearFID == fiscalYearFID)
						return item;
				}
				return null;
			}
		}

		private bool IsSequenced
		{
			get
			{
				// A mode that is not yet set counts as not sequenced.
				return m_sequenced != null && m_sequenced.Value;
			}
		}

		/// <summary>
		/// The first call records the mode; later calls must pass the same value or an exception is
		/// thrown, so sequenced and plain data never mix in one manager.
		/// </summary>
		private bool CheckSequence(bool isSequence)
		{
			if (m_sequenced == null)
			{
				m_sequenced = isSequence;
				return isSequence;
			}
			else if (m_sequenced == isSequence)
				return m_sequenced.Value;
			throw new Exception("The result manager cannot contains mixed data (sequenced and not sequenced)");
		}

		private void AddResultData(bool isSequenced, IData data)
		{
			// Checked before merging, so a mismatched call throws without touching the items.
			CheckSequence(isSequenced);
			TzResultItem newItem = this[data.FiscalYearFID];
			if (newItem == null)
				m_resultItems.Add(new TzResultItem(data));
			else
				newItem.AddData(data);
		}

		/// <summary>
		/// Loads DateFrom and ResultAccountFID for every collected fiscal year in one IN query,
		/// then orders the items by DateFrom.
		/// </summary>
		private TzCommandError PrepareAmount(TzDBManager dbm)
		{
			TzCommandError err = TzCommandError.NoError;
			IList lst = new ArrayList();
			foreach (TzResultItem item in m_resultItems)
			{
				lst.Add(item.FiscalYearFID);
			}
			TzDataTable result = null;
			dbm.Table = TzTable.FiscalYears;
			dbm.SelFlt = dbm.SelFlt.Empty | TzFiscalYearFilter.FID | TzFiscalYearFilter.DateFrom | TzFiscalYearFilter.ResultAccountFID | TzFiscalYearFilter.ClientFID;
			dbm.Criteria.Add(TzFiscalYearFilter.FID, TzSQLOperator.In, lst, true);
			dbm.Order.Add(TzFiscalYearFilter.DateFrom);
			err = dbm.dbSelect(out result);
			if (err != TzCommandError.NoError)
				return err;
			foreach (TzDataRow row in result.Rows)
			{
				// Each returned PKey is one of the collected FIDs, because the query filters on
				// exactly that list.
				this[row.PKey.IntValue].DateFrom = row[TzFiscalYearFilter.DateFrom].DateValue;
				this[row.PKey.IntValue].ResultAccountFID = row[TzFiscalYearFilter.ResultAccountFID].IntValue;
			}
			// Sorting must follow the loop above, because CompareTo uses DateFrom, which stays
			// DateTime.MinValue until set here.
			m_resultItems.Sort();
			// Turns cumulative amounts into per-year ones: each item is subtracted from every
			// later-dated item, and because earlier items are already reduced when used,
			// cumulative debits 100, 250, 400 become 100, 150, 150. Items with equal DateFrom are
			// not subtracted from each other.
			if (IsSequenced)
			{
				foreach (TzResultItem item in m_resultItems)
				{
					foreach (TzResultItem item2 in m_resultItems)
					{
						item2.FixSequence(item);
					}
				}
			}
			return TzCommandError.NoError;
		}

		internal void AddData(IData data)
		{
			AddResultData(false, data);
		}

		internal void AddSequenceData(IData data)
		{
			AddResultData(true, data);
		}

		internal TzCommandError UpdateBalances()
		{
			// An empty manager returns without touching the database.
			if (m_resultItems.Count == 0)
				return TzCommandError.NoError;
			TzDBManager dbm = new TzDBManager(m_dbInfo, false);
			TzCommandError err = PrepareAmount(dbm);
			if (err != TzCommandError.NoError)
				return err;

			// Stops at the first failing update and returns its code; items whose totals are both
			// zero are skipped.
			foreach (TzResultItem item in m_resultItems)
			{
				if (item.Updatable)
				{
					err = ResultBalance.dbUpdateResultBalance(dbm, item);
					if (err != TzCommandError.NoError)
						return err;
				}
			}

			return TzCommandError.NoError;
		}

		/// <summary>
		/// Computes, for client gdFID, the difference between the result amounts of the two fiscal
		/// years before fyFID; e.g. with years Y1, Y2, Y3 in DateFrom order and fyFID = Y3 it
		/// returns amounts(Y2) minus amounts(Y1). Both outputs stay zero when fyFID is the client's
		/// first year.
		/// </summary>
		private static TzCommandError GetResultDebitCreditAmount(IDBInfo dbInfo, int gdFID, int fyFID,
		    out decimal debitAmount, out decimal creditAmount)
		{
			debitAmount = 0;
			creditAmount = 0;

            TzCommandError err = TzCommandError.NoError;
            TzDBManager dbm = new TzDBManager(dbInfo, false);
            TzDataTable result = null;

            dbm.Table = TzTable.FiscalYears;
            dbm.SelFlt = dbm.SelFlt.Empty | TzFiscalYearFilter.FID;
		    dbm.Criteria.Add(TzFiscalYearFilter.ClientFID, TzSQLOperator.Equal, gdFID);

		    dbm.Order.Add(TzFiscalYearFilter.DateFrom);
            err = dbm.dbSelect(out result);
            if (err != TzCommandError.NoError)
            {
                return err;
            }

		    int lastFyFID = -1, prevFyFID = -1;

		    // Walks the years in date order keeping the last two seen before fyFID; if fyFID is
		    // not among them, the client's last two years are used.
		    foreach (TzDataRow row in result.Rows)
		    {
		        if (row.PKey.IntValue == fyFID)
		        {
		            break;
		        }
		        else
		        {
		            prevFyFID = lastFyFID;
		            lastFyFID = row.PKey.IntValue;
		        }
            }
            // there is no fiscal year before the specified one
            if (lastFyFID == -1)
            {
                return TzCommandError.NoError;
            }

			decimal lastDebitAmount = 0, lastCreditAmount = 0;
            err = ResultBalance.dbSelectResultDebitCreditAmount(dbm, lastFyFID, false, out lastDebitAmount, out lastCreditAmount);
		    if (err != TzCommandError.NoError)
		        return err;

			decimal preLastDebitAmount = 0, preLastCreditAmount = 0;
		    // With only one earlier year there is nothing to subtract, so its amounts are returned
		    // as they stand.
		    if (prevFyFID != -1)
		    {
		        err = ResultBalance.dbSelectResultDebitCreditAmount(dbm, prevFyFID, false,
		                out preLastDebitAmount, out preLastCreditAmount);
		        if (err != TzCommandError.NoError)
		            return err;
		    }

            debitAmount = lastDebitAmount - preLastDebitAmount;
            creditAmount = lastCreditAmount - preLastCreditAmount;

            return TzCommandError.NoError;
        }

		/// <summary>
		/// Assigns a new result account to a fiscal year and re-applies the amounts from
		/// GetResultDebitCreditAmount around the change. Nothing happens when the fiscal year is
		/// not found or the account is unchanged, and -1 on either side skips that side's balance
		/// update.
		/// </summary>
		internal static TzCommandError SetResultAccount(IDBInfo dbInfo, int fiscalYearID,
		    int resultAccountFID)
		{
			TzCommandError err = TzCommandError.NoError;
			TzDBManager dbm = new TzDBManager(dbInfo, false);
			TzDataTable result = null;

            dbm.Table = TzTable.FiscalYears;
            dbm.SelFlt = dbm.SelFlt.Empty | TzFiscalYearFilter.ResultAccountFID | TzFiscalYearFilter.ClientFID;
		    dbm.Criteria.Add(TzFiscalYearFilter.FID, TzSQLOperator.Equal, fiscalYearID);
            err = dbm.dbSelect(out result);
            if (err != TzCommandError.NoError)
                return err;
            if (result.Rows.Count == 0)
                return TzCommandError.NoError;

		    int gdFID = result.Rows[0][TzFiscalYearFilter.ClientFID].IntValue;

			if (resultAccountFID != result.Rows[0][TzFiscalYearFilter.ResultAccountFID].IntValue)
			{
				decimal debitAmount, creditAmount;
			    err = GetResultDebitCreditAmount(dbm.DBInfo, gdFID, fiscalYearID,
			            out debitAmount, out creditAmount);
				if (err != TzCommandError.NoError)
					return err;
				
				// Runs before the fiscal year row is updated, so it sees the old account, with the
				// first flag false; skipped when the old account is -1.
				if (result.Rows[0][TzFiscalYearFilter.ResultAccountFID].IntValue != -1)
				{
				    err = ResultBalance.dbUpdateResultBalance(dbm, debitAmount, creditAmount,
				        fiscalYearID, false, true);
					if (err != TzCommandError.NoError)
						return err;
				}

                dbm.Table = TzTable.FiscalYears;
                dbm.UpdFlt = dbm.UpdFlt.Empty | TzFiscalYearFilter.ResultAccountFID;
                dbm.DataRow[TzFiscalYearFilter.ResultAccountFID].Value = resultAccountFID;
                dbm.Criteria.Add(TzFiscalYearFilter.FID, TzSQLOperator.Equal, fiscalYearID);

                err = dbm.dbUpdate();
                if (err != TzCommandError.NoError)
                    return err;

				// Runs only after dbUpdate has stored the new account, with the same amounts but
				// the first flag true.
				if (resultAccountFID != -1)
				{
				    err = ResultBalance.dbUpdateResultBalance(dbm, debitAmount, creditAmount, fiscalYearID, true, true);
					if (err != TzCommandError.NoError)
						return err;
				}
			}
			return TzCommandError.NoError;
		}

		/// <summary>
		/// Passes clientFID -1 so the client is taken from the account itself.
		/// </summary>
		internal static TzCommandError SetStartingBalance(IDBInfo dbInfo, int accountID, decimal startingBalance)
		{
			return SetStartingBalance(dbInfo, accountID, startingBalance, -1);
		}

		/// <summary>
		/// Replaces an account's fiscal-year starting balance and applies the debit/credit
		/// difference between new and old value to the result balance of the client's earliest
		/// fiscal year. Example: an Active account going from 100 to -30 gives new credit 30 and
		/// old debit 100, so diffDebit = -100 and diffCredit = 30. When the client has no fiscal
		/// years it returns NoError without storing the new balance.
		/// </summary>
		internal static TzCommandError SetStartingBalance(IDBInfo dbInfo, int accountID,
		    decimal startingBalance, int clientFID)
		{
			TzCommandError err = TzCommandError.NoError;
			
			TzDBManager dbm = new TzDBManager(dbInfo, false);
			TzDataTable result = null;
			
			dbm.Table = TzTable.Accounts;
		    dbm.SelFlt = dbm.SelFlt.Empty | TzAccountFilter.Type |
		                 TzAccountFilter.FiscalYearStartingBalance;
		    dbm.FrnFlt = dbm.FrnFlt.Empty | TzAccountFrnFilter.ClientFID;
			dbm.Criteria.Add(TzAccountFilter.FID, TzSQLOperator.Equal, accountID);

			err = dbm.dbSelect(out result);
			if (err != TzCommandError.NoError)
				return err;
		    // -1 means the caller named no client, so the account's own client is used.
		    if (clientFID == -1)
		        clientFID = result.Rows[0][TzAccountFrnFilter.ClientFID].IntValue;

            TzDataTable resultFy = null;
            dbm.Table = TzTable.FiscalYears;
            dbm.SelFlt = dbm.SelFlt.Empty | TzFiscalYearFilter.FID | 
                        TzFiscalYearFilter.DateFrom;

            // extract the first fiscal year for that client
            dbm.Criteria.Add(TzFiscalYearFilter.ClientFID, TzSQLOperator.Equal, clientFID);
            dbm.Order.Add(TzFiscalYearFilter.DateFrom);
            err = dbm.dbSelect(out resultFy);
            if (err != TzCommandError.NoError)
                return err;
            // The earliest fiscal year is the first row because of the DateFrom ordering.
            if (resultFy.Rows.Count == 0)
                return TzCommandError.NoError;

            decimal debitAmount, creditAmount;
		    GetDebitCreditAmount((TzAccountTypeEnum)result.Rows[0][TzAccountFilter.Type].IntValue,
		        startingBalance, out debitAmount, out creditAmount);

            decimal oldAmountD, oldAmountC;
            GetDebitCreditAmount((TzAccountTypeEnum)result.Rows[0][TzAccountFilter.Type].IntValue,
                result.Rows[0][TzAccountFilter.FiscalYearStartingBalance].DecimalValue,
                out oldAmountD, out oldAmountC);

            decimal diffDebit = debitAmount - oldAmountD;
            decimal diffCredit = creditAmount - oldAmountC;

            // The balance is adjusted before the stored starting balance changes; if this fails
            // the account keeps its old value.
            err = ResultBalance.dbUpdateResultBalance(dbm, diffDebit,
                diffCredit, resultFy.Rows[0][TzFiscalYearFilter.FID].IntValue,
                true, false);
            if (err != TzCommandError.NoError)
                return err;

		    dbm.Table = TzTable.Accounts;
            dbm.UpdFlt = dbm.UpdFlt.Empty | TzAccountFilter.FiscalYearStartingBalance;
            dbm.DataRow[TzAccountFilter.FiscalYearStartingBalance].Value = startingBalance;
			dbm.Criteria.Add(TzAccountFilter.FID, TzSQLOperator.Equal, accountID);
            err = dbm.dbUpdate();

			return err;
		}

		internal static TzCommandError RemoveAccountStartingBalance(IDBInfo dbInfo, int accoundID)
		{
			IList lst = new ArrayList();
			lst.Add(accoundID);
			return RemoveAccountStartingBalance(dbInfo, lst);
		}

		/// <summary>
		/// Sets the starting balance of every given account to zero and takes their summed old
		/// amounts off the result balance of the earliest fiscal year. The fiscal year lookup uses
		/// the client of the first returned account. An empty list returns at once.
		/// </summary>
		internal static TzCommandError RemoveAccountStartingBalance(IDBInfo dbInfo, IList accoundIDs)
		{
            if (accoundIDs.Count == 0)
                return TzCommandError.NoError;

            TzCommandError err = TzCommandError.NoError;
			
			TzDBManager dbm = new TzDBManager(dbInfo, false);
			TzDataTable result = null;
			
			dbm.Table = TzTable.Accounts;
			
            dbm.SelFlt = dbm.SelFlt.Empty | TzAccountFilter.Type |
                         TzAccountFilter.FiscalYearStartingBalance;
            dbm.FrnFlt = dbm.FrnFlt.Empty | TzAccountFrnFilter.ClientFID;

			dbm.Criteria.Add(TzAccountFilter.FID, TzSQLOperator.In, accoundIDs);
			err = dbm.dbSelect(out result);
		    if (err != TzCommandError.NoError)
		        return err;

		    // get the earliest financial year 
            TzDataTable resultFy = null;
            dbm.Table = TzTable.FiscalYears;
            dbm.SelFlt = dbm.SelFlt.Empty | TzFiscalYearFilter.FID |
                        TzFiscalYearFilter.DateFrom;

            // extract the first fiscal year for that client
            dbm.Criteria.Add(TzFiscalYearFilter.ClientFID, TzSQLOperator.Equal, result.Rows[0][TzAccountFrnFilter.ClientFID].IntValue);
            dbm.Order.Add(TzFiscalYearFilter.DateFrom);
            err = dbm.dbSelect(out resultFy);
            if (err != TzCommandError.NoError)
                return err;
            if (resultFy.Rows.Count == 0)
                return TzCommandError.NoError;

            decimal diffDebit = 0;
            decimal diffCredit = 0;

            // The new value is zero, so both new amounts are zero and each account adds minus its
            // old amount; e.g. Active 100 and Passive 40 give diffDebit -100 and diffCredit -40.
            foreach (TzDataRow row in result.Rows)
            {
                decimal debitAmount, creditAmount;
                GetDebitCreditAmount((TzAccountTypeEnum)row[TzAccountFilter.Type].IntValue, 0, out debitAmount, out creditAmount);

                decimal oldAmountD, oldAmountC;
                GetDebitCreditAmount((TzAccountTypeEnum)row[TzAccountFilter.Type].IntValue,
                    row[TzAccountFilter.FiscalYearStartingBalance].DecimalValue, out oldAmountD, out oldAmountC);

                diffDebit += debitAmount - oldAmountD;
                diffCredit += creditAmount - oldAmountC;
            }

            err = ResultBalance.dbUpdateResultBalance(dbm, diffDebit,
                diffCredit, resultFy.Rows[0][TzFiscalYearFilter.FID].IntValue,
                true, false);
            if (err != TzCommandError.NoError)
                return err;

		    dbm.Table = TzTable.Accounts;
            dbm.UpdFlt = dbm.UpdFlt.Empty | TzAccountFilter.FiscalYearStartingBalance;
            dbm.DataRow[TzAccountFilter.FiscalYearStartingBalance].Value = 0m;
			dbm.Criteria.Add(TzAccountFilter.FID, TzSQLOperator.In, accoundIDs);
            err = dbm.dbUpdate();
            if (err != TzCommandError.NoError)
                return err;

			return TzCommandError.NoError;
		}

		/// <summary>
		/// Splits a signed balance by account type: Active puts positive values on debit and
		/// negative ones, made positive, on credit, while Passive does the reverse. E.g. -50 gives
		/// credit 50 for Active and debit 50 for Passive. Any other type yields zero on both sides.
		/// </summary>
		private static void GetDebitCreditAmount(TzAccountTypeEnum accType, decimal startingBalance,
		    out decimal debitAmount, out decimal creditAmount)
		{
			debitAmount = 0;
			creditAmount = 0;

			switch (accType)
			{
				case TzAccountTypeEnum.Active:
					if (startingBalance >= 0)
						debitAmount += startingBalance;
					else
						creditAmount += (-startingBalance);
					break;
				case TzAccountTypeEnum.Passive:
					if (startingBalance >= 0)
						creditAmount += startingBalance;
					else
						debitAmount += (-startingBalance);
					break;
			}
		}
	}

	/// <summary>
	/// Running debit and credit totals of one fiscal year, plus the year's start date and result
	/// account filled in by TzResultManager; items order by DateFrom.
	/// </summary>
	internal class TzResultItem : IComparable<TzResultItem>
	{
		private decimal m_amountDebit;
		private decimal m_amountCredit;
		private int m_fiscalYearFID;
		private int m_resultAccontFID;
		private DateTime m_dateFrom = DateTime.MinValue;

		internal TzResultItem(IData data)
		{
			m_fiscalYearFID = data.FiscalYearFID;
			m_amountDebit = data.ChangedAmountDebit;
			m_amountCredit = data.ChangedAmountCredit;
		}

		/// <summary>
		/// Adds to the totals; used for later data of a fiscal year already held.
		/// </summary>
		internal void AddData(IData data)
		{
			m_amountDebit += data.ChangedAmountDebit;
			m_amountCredit += data.ChangedAmountCredit;
		}

		internal int FiscalYearFID
		{
			get
			{
				return m_fiscalYearFID;
			}
		}

		internal decimal AmountDebit
		{
			get
			{
				return m_amountDebit;
			}
		}

		internal decimal AmountCredit
		{
			get
			{
				return m_amountCredit;
			}
		}

		internal DateTime DateFrom
		{
			get
			{
				return m_dateFrom;
			}
			set
			{
				m_dateFrom = value;
			}
		}

		internal int ResultAccountFID
		{
			get 
			{ 
				return m_resultAccontFID;
			}
			set
			{
				m_resultAccontFID = value;
			}
		}

		/// <summary>
		/// False when both totals are zero, so UpdateBalances skips the item.
		/// </summary>
		internal bool Updatable
		{
			get
			{
				return (AmountDebit != 0 || AmountCredit != 0);
			}
		}

		/// <summary>
		/// Subtracts the other item's totals only when it starts strictly earlier; the item is also
		/// passed itself, where the dates are equal and nothing changes.
		/// </summary>
		internal void FixSequence(TzResultItem item)
		{
			if (item.DateFrom < this.DateFrom)
			{
				m_amountCredit -= item.AmountCredit;
				m_amountDebit -= item.AmountDebit;
			}
		}

		#region IComparable<TzResultItem> Members

		public int CompareTo(TzResultItem other)
		{
			return DateFrom.CompareTo(other.DateFrom);
		}

		#endregion
	}
}
