/*
 * Imports and exports a client's fiscal years, keeping them a gap-free chain of date ranges.
 * PreImport validates and sorts the incoming years, or makes a default calendar year for a base
 * import that has none. Import inserts them all for a new client; for an existing client it
 * updates years with identical ranges and appends years that start the day after the latest one,
 * failing otherwise. OnImportRow inserts each year and opens balances for every account, carrying
 * figures forward. Touched IDs are reloaded at the end of Import, and EndImport pushes them into
 * the client cache.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using IxtaVik;

namespace JalraRex
{
	internal class TzFiscalYearManager : TzTableManager
	{
		#region Properties
		#region TableEnum
		internal override TzTable TableEnum { get { return TzTable.tz_FiscalYear; } }
		#endregion // TableEnum
		#region Accounts
		/// <summary>
		/// Maps each imported or updated year's source AccountFID value to that year's database ID.
		/// </summary>
		internal TzImportHashtable Accounts { get { return hash_Account; } }
		#endregion Accounts
		#region DefNumberRanges
		/// <summary>
		/// Maps row ID to the original NumberRanges value, captured in OnCheckRow before
		/// OnImportRow overwrites the column with -1.
		/// </summary>
		internal System.Collections.Generic.Dictionary<int, int> DefNumberRanges { get { return dict_DefNumRanges; } }
		#endregion DefNumberRanges
		#endregion Properties
		#region Data
		/// <summary>
		/// Incoming years in ascending DateFrom order, filled by PreImport and consumed by Import,
		/// so PreImport must run first.
		/// </summary>
		TzDataTable dt_FiscalYears_Sorted;
		string fyDateFrom_name;
		string fyDateUntil_name;
		/// <summary>
		/// End of the chain: read from the database in Import and advanced by each OnImportRow, so
		/// the next appended year must start one day later.
		/// </summary>
		DateTime dt_LastDate;
		TzImportHashtable hash_Account;
		Dictionary<int, int> dict_DefNumRanges;
		/// <summary>
		/// Reloaded rows of all touched years with their foreign data, handed to the cache in
		/// EndImport; it stays null when nothing was touched.
		/// </summary>
		TzDataTable refreshTable;
		/// <summary>
		/// IDs of years inserted or updated in this import; because it is a set, a year touched
		/// twice is reloaded once.
		/// </summary>
		HashSet<int> toRefreshIDs = new HashSet<int>();
		#endregion Data

		#region Init
		internal override void Init()
		{
			base.Init();
			hash_Account = new TzImportHashtable();
			dict_DefNumRanges = new Dictionary<int, int>();
		}
		#endregion Init

		#region PreImport
		internal override TzCommandError PreImport()
		{
			TzCommandError error = base.PreImport();
			if (error != TzCommandError.tzOk) return error;
			fyDateFrom_name = TzAttributProvider.GetShortName(TzFiscalYearFilter.tz_DateFrom);
			fyDateUntil_name = TzAttributProvider.GetShortName(TzFiscalYearFilter.tz_DateUntil);
			string fyDatePlusFrom_name = TzAttributProvider.GetShortName(TzFiscalYearFilter.tz_DatePlusFrom);
			string fyDatePlusUntil_name = TzAttributProvider.GetShortName(TzFiscalYearFilter.tz_DatePlusUntil);
			// build fiscalYear table sorted
			dt_FiscalYears_Sorted = new TzDataTable(TableEnum);
			if (dt != null && dt.Rows.Count > 0)
			{
				// The DataView sorts on the dateFrom column, so validation and the continuity
				// check below see years in date order.
				DataView dv = new DataView(dt, "", "dateFrom ASC", DataViewRowState.CurrentRows);
				foreach (DataRowView drv in dv)
				{
					TzDataRow row = new TzDataRow(drv.Row);
					// Each year must satisfy DateFrom <= DatePlusFrom <= DatePlusUntil <=
					// DateUntil. The first two checks fail as an invalid date, the last two as an
					// invalid plus range, and the first failure aborts PreImport.
					if (row[TzFiscalYearFilter.tz_DateFrom].DateValue > row[TzFiscalYearFilter.tz_DateUntil].DateValue)
					{
						return TzCommandError.tzClient_ImportFyInvalidDate;
					}
					if (row[TzFiscalYearFilter.tz_DatePlusFrom].DateValue > row[TzFiscalYearFilter.tz_DatePlusUntil].DateValue)
					{
						return TzCommandError.tzClient_ImportFyInvalidDate;
					}
					if (row[TzFiscalYearFilter.tz_DatePlusFrom].DateValue < row[TzFiscalYearFilter.tz_DateFrom].DateValue)
					{
						return TzCommandError.tzClient_ImportFyDatePlusInvalid;
					}
					if (row[TzFiscalYearFilter.tz_DatePlusUntil].DateValue > row[TzFiscalYearFilter.tz_DateUntil].DateValue)
					{
						return TzCommandError.tzClient_ImportFyDatePlusInvalid;
					}
					dt_FiscalYears_Sorted.Rows.Add(row);
				}
				dv.Dispose();
				dv = null;
				// validate fiscalYear dates continuous over client
				for (int i = 1; i < dt_FiscalYears_Sorted.Rows.Count; i++)
				{
					TzDataRow row = dt_FiscalYears_Sorted.Rows[i - 1];
					if (dt_FiscalYears_Sorted.Rows[i][TzFiscalYearFilter.tz_DateFrom].DateValue != row[TzFiscalYearFilter.tz_DateUntil].DateValue.AddDays(1))
					{
						return TzCommandError.tzClient_ImportFyNotContinuous;
					}
				}
			}
			else if (parent.ImportKind == TzImportKind.IMPORT_CLIENT_BASE)
			{
				// A base client import with no incoming years gets one default year covering the
				// current calendar year, named by the year number, with no profit account and not
				// used for document import. For other import kinds the sorted table stays empty.
				TzDataRow defaultYear = new TzDataRow(TableEnum);
				DateTime dtTime = DateTime.Now;
				// first fiscalYear default
				defaultYear[TzFiscalYearFilter.tz_DateFrom].Value = new DateTime(dtTime.Year, 1, 1);
				defaultYear[TzFiscalYearFilter.tz_DateUntil].Value = new DateTime(dtTime.Year, 12, 31);
				defaultYear[TzFiscalYearFilter.tz_DatePlusFrom].Value = new DateTime(dtTime.Year, 1, 1);
				defaultYear[TzFiscalYearFilter.tz_DatePlusUntil].Value = new DateTime(dtTime.Year, 12, 31);
				defaultYear[TzFiscalYearFilter.tz_UseForDocImport].Value = false;
				defaultYear[TzFiscalYearFilter.tz_ProfitAccountFID].Value = -1;
				defaultYear[TzFiscalYearFilter.tz_Name].Value = dtTime.Year.ToString();
				dt_FiscalYears_Sorted.Rows.Add(defaultYear);
			}
			return error;
		}
		#endregion PreImport

		#region Import
		internal override TzCommandError Import()
		{
			TzCommandError error = TzCommandError.tzOk;
			fyDateFrom_name = TzAttributProvider.GetShortName(TzFiscalYearFilter.tz_DateFrom);
			fyDateUntil_name = TzAttributProvider.GetShortName(TzFiscalYearFilter.tz_DateUntil);
			if (parent.IsNewClient)
			{
				// A new client takes all sorted years in order, since PreImport has already
				// checked their continuity.
				foreach (TzDataRow row in dt_FiscalYears_Sorted.Rows)
				{
					error = ImportRow(row, false);
					if (error != TzCommandError.tzOk) return error;
				}
			}
			else
			{
				// For an existing client, the first row of the descending select is the latest
				// stored year, and its DateUntil seeds dt_LastDate. Rows[0] is read
				// unconditionally, so at least one stored year is required.
				dbm.Table = TableEnum;
				dbm.SelFlt = dbm.SelFlt.Empty | TzFiscalYearFilter.tz_DateUntil;
				dbm.Criteria.Add(TzFiscalYearFilter.tz_ClientFID, TzSQLOperator.isEqual, parent.clientID);
				dbm.Order.Add(TzFiscalYearFilter.tz_DateFrom, SortOrder.Descending);
				TzDataTable tempdt = null;
				error = dbm.dbSelect(out tempdt);
				if (error != TzCommandError.tzOk) return error;
				dt_LastDate = tempdt.Rows[0][TzFiscalYearFilter.tz_DateUntil].DateValue;
				foreach (TzDataRow row in dt_FiscalYears_Sorted)
				{
					DateTime dateFrom = row[TzFiscalYearFilter.tz_DateFrom].DateValue;
					DateTime dateUntil = row[TzFiscalYearFilter.tz_DateUntil].DateValue;
					dbm.Table = TableEnum;
					dbm.SelFlt = dbm.SelFlt.All;
					dbm.Order.Add(TzFiscalYearFilter.tz_DateFrom);
					dbm.Criteria.Add(TzFiscalYearFilter.tz_ClientFID, TzSQLOperator.isEqual, parent.clientID);
					// Matches only a stored year with exactly the same DateFrom and DateUntil;
					// partial overlaps do not match here.
					dbm.Criteria.Add(TzFiscalYearFilter.tz_DateFrom, TzSQLOperator.isEqual, dateFrom);
					dbm.Criteria.Add(TzFiscalYearFilter.tz_DateUntil, TzSQLOperator.isEqual, dateUntil);
					TzDataTable matchingYears = null;
					error = dbm.dbSelect(out matchingYears);
					if (error != TzCommandError.tzOk) return error;
					if (matchingYears.Rows.Count != 0)
					{
						// A match is a collision for a fiscal-year import; for other kinds, the
						// stored year is checked and then updated in place.
						if (parent.ImportKind == TzImportKind.IMPORT_CLIENT_FY)
						{
							return TzCommandError.tzClient_ImportCollide;
						}
						// update fiscalYear
						error = OnCheckRow(row);
						if (error != TzCommandError.tzOk) return error;
						error = OnUpdateRow(matchingYears.Rows[0].ID, row);
						if (error != TzCommandError.tzOk) return error;
						continue;
					}
					// append fiscalYear
					if (row[TzFiscalYearFilter.tz_DateFrom].DateValue == dt_LastDate.AddDays(1))
					{
						error = ImportRow(row, false);
						if (error != TzCommandError.tzOk) return error;
						continue;
					}
					return TzCommandError.tzClient_ImportFyNotContinuous;
				} // foreach
			} // if-else
			// Reloads every touched year with its account and client GUID foreign data for the
			// cache refresh in EndImport; the error from this select becomes the method's result.
			if (toRefreshIDs.Count > 0)
			{
				int[] idlist = toRefreshIDs.ToArray();
				dbm.Table = TableEnum;
				dbm.SelFlt = dbm.SelFlt.All;
				dbm.FrnFlt = dbm.FrnFlt.Empty | TzFiscalYearFrnFilter.tz_AccountFID | TzFiscalYearFrnFilter.ClientGUID;
				dbm.Criteria.Add(TzFiscalYearFilter.tz_ID, TzSQLOperator.isIn, idlist);
				error = dbm.dbSelect(out refreshTable);
			}
			return error;
		}
		#endregion Import

		#region PostImport
		internal override TzCommandError PostImport()
		{
			// The parent's fiscal-year dates are reloaded before the base post-import, and a
			// failure skips the base call.
			TzCommandError error = parent.GetFYDates();
			if (error != TzCommandError.tzOk) return error;
			return base.PostImport();
		}
		#endregion PostImport

		#region EndImport
		internal override void EndImport()
		{
			// After the base end-import, the client cache is refreshed from refreshTable, which is
			// null when Import touched no year.
			base.EndImport();
			// refresh cache
			if (refreshTable != null)
			{
				(TZ_CI as TzNetClient).sqlHelper.ClientCache.GetData(parent.clientGUID).RefreshFiscalYears(refreshTable);
			}
		}
		#endregion EndImport

		#region OnCheckRow
		/// <summary>
		/// Callback for check event.
		/// Check row and return an error
		/// if it fails.
		/// </summary>
		internal override TzCommandError OnCheckRow(TzDataRow row)
		{
			// save numberRanges in a special list
			dict_DefNumRanges.Add(row.ID, row[TzFiscalYearFilter.tz_NumberRanges].IntValue);
			// don't use dt_FiscalYears_Sorted here
			return base.OnCheckRow(row);
		}
		#endregion OnCheckRow

		#region OnImportRow
		/// <summary>
		/// Inserts one year for the current client and maps its source ID to the new ID through
		/// AddElement. For an existing client, it also creates the year's opening balances.
		/// </summary>
		internal override TzCommandError OnImportRow(TzDataRow row)
		{
			TzCommandError error = TzCommandError.tzOk;
			TzDataTable tempdt = null;
			// any import this chanes global data
			parent.isSendGlobalDataNeeded = true;
			int oldID = row.ID;
			int new_AccountID = row[TzFiscalYearFilter.tz_AccountFID].IntValue;
			// For a non-local import the account key is cleared before insert, but its value in
			// new_AccountID is still recorded in hash_Account below.
			if (!parent.IsLocal)
			{
				row[TzFiscalYearFilter.tz_AccountFID].Value = -1;
			}
			// ensure that dates are dates
			row[TzFiscalYearFilter.tz_DateFrom].Value = row[TzFiscalYearFilter.tz_DateFrom].DateValue;
			row[TzFiscalYearFilter.tz_DateUntil].Value = row[TzFiscalYearFilter.tz_DateUntil].DateValue;
			row[TzFiscalYearFilter.tz_DatePlusFrom].Value = row[TzFiscalYearFilter.tz_DatePlusFrom].DateValue;
			row[TzFiscalYearFilter.tz_DatePlusUntil].Value = row[TzFiscalYearFilter.tz_DatePlusUntil].DateValue;
			// overwrite clientID
			row[TzFiscalYearFilter.tz_ClientFID].Value = parent.clientID;
			// NumberRanges is inserted as -1; the source value survives in dict_DefNumRanges from
			// OnCheckRow.
			row[TzFiscalYearFilter.tz_NumberRanges].Value = -1;
			// send to database
			dbm.DataRow = row;
			dbm.SelFlt = dbm.SelFlt.Empty | TzFiscalYearFilter.tz_ID;
			error = dbm.dbInsert(out tempdt);
			if (error != TzCommandError.tzOk) return error;
			insertedRow = tempdt.Rows[0];
			int newID = insertedRow.ID;
			// remember the id to be updated (cold import)
			error = AddElement(oldID, newID);
			if (error != TzCommandError.tzOk) return error;
			// underneath function logic
			parent.fiscalYearID = newID;
			// transfer financial data
			if (!parent.IsNewClient)
			{
				// fetch new accountIDs
				dbm.Table = TzTable.tz_Account;
				dbm.SelFlt = dbm.SelFlt.Empty | TzAccountFilter.tz_ID | TzAccountFilter.tz_Type;
				dbm.Criteria.Add(TzAccountFrnFilter.tz_FKClient, TzSQLOperator.isEqual, parent.clientID);
				TzDataTable dt_Account1 = null;
				error = dbm.dbSelect(out dt_Account1);
				if (error != TzCommandError.tzOk) return error;
				// fetch last balance
				DataTable dt_Inserted = null;
				DataTable dt_Balance1 = null;
				dbm.Table = TzTable.tz_FiscalYear;
				dbm.SelFlt = dbm.SelFlt.Empty | TzFiscalYearFilter.tz_ID;
				dbm.Criteria.Add(TzFiscalYearFilter.tz_ClientFID, TzSQLOperator.isEqual, parent.clientID);
				// The previous year is the one with the latest DatePlusFrom before the new
				// DateFrom; the descending order puts it in the first row.
				dbm.Criteria.Add(TzFiscalYearFilter.tz_DatePlusFrom, TzSQLOperator.isLess, row[TzFiscalYearFilter.tz_DateFrom].DateValue);
				dbm.Order.Add(TzFiscalYearFilter.tz_DatePlusFrom, SortOrder.Descending);
				error = dbm.dbSelect(out dt_Balance1);
				if (error != TzCommandError.tzOk) return error;
				DataTable dt_Balance2 = null;
				// With no previous year, dt_Balance2 stays null and no figures are carried
				// forward.
				if (dt_Balance1.Rows.Count > 0)
				{
					dbm.Table = TzTable.tz_Balance;
					dbm.SelFlt = dbm.SelFlt.Empty |
						TzBalanceFilter.tz_AccountFID |
						TzBalanceFilter.tz_AmountDebit |
						TzBalanceFilter.tz_AmountCredit |
						TzBalanceFilter.tz_ResultCFDebitAmount |
						TzBalanceFilter.tz_ResultCFCreditAmount |
						TzBalanceFilter.tz_AmountDebitFC |
						TzBalanceFilter.tz_AmountCreditFC |
						TzBalanceFilter.tz_NumDebit |
						TzBalanceFilter.tz_NumCredit;
					dbm.Criteria.Add(TzBalanceFilter.tz_FiscalYearFID, TzSQLOperator.isEqual, dt_Balance1.Rows[0]["fiscalYearID"]);
					dbm.Order.Add(TzBalanceFilter.tz_AccountFID);
					error = dbm.dbSelect(out dt_Balance2);
					if (error != TzCommandError.tzOk) return error;
				}
				// define account-list-mapping (1 to 1)
				foreach (TzDataRow rowAccount in dt_Account1.Rows)
				{
					// Inserts one balance per client account for the new year. Only asset and
					// liability accounts that had a balance in the previous year copy its debit,
					// credit, foreign-currency, count and result figures.
					dbm.Table = TzTable.tz_Balance;
					dbm.DataRow[TzBalanceFilter.tz_AccountFID].Value = rowAccount.ID;
					dbm.DataRow[TzBalanceFilter.tz_FiscalYearFID].Value = newID;
					if (rowAccount[TzAccountFilter.tz_Type].IntValue == (int)TzAccountType.tz_Asset ||
						rowAccount[TzAccountFilter.tz_Type].IntValue == (int)TzAccountType.tz_Liability)
					{
						// load last balances
						if (dt_Balance2 != null)
						{
							// The previous balances are filtered in memory by account ID, and the
							// first match is used.
							DataRow[] foundRows = dt_Balance2.Select("accountFID = " + rowAccount.ID);
							if (foundRows.Length > 0)
							{
								dbm.DataRow[TzBalanceFilter.tz_AmountDebit].Value = (decimal)foundRows[0]["amountDebit"];
								dbm.DataRow[TzBalanceFilter.tz_AmountDebitFC].Value = (decimal)foundRows[0]["amountDebitFC"];
								dbm.DataRow[TzBalanceFilter.tz_AmountCredit].Value = (decimal)foundRows[0]["amountCredit"];
								dbm.DataRow[TzBalanceFilter.tz_AmountCreditFC].Value = (decimal)foundRows[0]["amountCreditFC"];
								dbm.DataRow[TzBalanceFilter.tz_NumCredit].Value = (int)foundRows[0]["numCredit"];
								dbm.DataRow[TzBalanceFilter.tz_NumDebit].Value = (int)foundRows[0]["numDebit"];
								dbm.DataRow[TzBalanceFilter.tz_ResultCFDebitAmount].Value = (decimal)foundRows[0]["resultCFDebitAmount"];
								dbm.DataRow[TzBalanceFilter.tz_ResultCFCreditAmount].Value = (decimal)foundRows[0]["resultCFCreditAmount"];
							}
						}
					}
					error = dbm.dbInsert(out dt_Inserted);
					if (error != TzCommandError.tzOk) return error;
				}
			} // if
			// Advances the chain end so the next appended year in Import must start the day after
			// this one.
			dt_LastDate = row[TzFiscalYearFilter.tz_DateUntil].DateValue;
			// A source account key other than -1 is stored against the new year's ID and cleared
			// on the row.
			if (new_AccountID != -1)
			{
				row[TzFiscalYearFilter.tz_AccountFID].Value = -1;
				hash_Account.Add(new_AccountID, newID);
			}
			toRefreshIDs.Add(insertedRow.ID);
			return error;
		}
		#endregion OnImportRow

		#region OnUpdateRow
		/// <summary>
		/// Updates a stored year by dbID with the same account handling as OnImportRow; dbID must
		/// hold an int for the refresh cast below.
		/// </summary>
		internal override TzCommandError OnUpdateRow(object dbID, TzDataRow row)
		{
			parent.isSendGlobalDataNeeded = true;
			int new_AccountID = row[TzFiscalYearFilter.tz_AccountFID].IntValue;
			if (new_AccountID != -1)
			{
				row[TzFiscalYearFilter.tz_AccountFID].Value = -1;
				hash_Account.Add(new_AccountID, dbID);
			}
			TzCommandError error = base.OnUpdateRow(dbID, row);
			if (error != TzCommandError.tzOk) return error;
			toRefreshIDs.Add((int)dbID);
			return error;
		}
		#endregion OnUpdateRow

		#region Export
		internal override TzCommandError Export()
		{
			// With no client (-1), a single default row with ID 1 for the current calendar year is
			// exported instead of reading the database.
			if (parent.clientID == -1)
			{
				DateTime yearStart = new DateTime(DateTime.Now.Year, 1, 1);
				DateTime yearEnd = new DateTime(DateTime.Now.Year, 12, 31);
				TzDataRow trow = new TzDataRow(TableEnum);
				trow[TzFiscalYearFilter.tz_ID].Value = 1;
				trow[TzFiscalYearFilter.tz_Name].Value = yearStart.Year.ToString();
				trow[TzFiscalYearFilter.tz_DateFrom].Value = yearStart;
				trow[TzFiscalYearFilter.tz_DateUntil].Value = yearEnd;
				trow[TzFiscalYearFilter.tz_DatePlusFrom].Value = yearStart;
				trow[TzFiscalYearFilter.tz_DatePlusUntil].Value = yearEnd;
				trow[TzFiscalYearFilter.tz_UseForDocImport].Value = false;
				DS_OUT.Tables.Add(trow.ExportPrimaryToDataTable());
				return TzCommandError.tzOk;
			}
			return base.Export();
		}
		#endregion Export

		#region PrepareExportCriteria
		internal override TzCommandError PrepareExportCriteria(TzCriteria criteria)
		{
			// EXPORT_CLIENT_FY keeps only the parent's year, and EXPORT_CLIENT_FYMANDALINK keeps
			// years with DateFrom on or before mandalinkDocDate. Otherwise a non-empty ID list
			// restricts the export, and an empty one adds no fiscal-year criterion.
			if (parent.ExportKind == TzExportKind.EXPORT_CLIENT_FY)
			{
				criteria.Add(TzFiscalYearFilter.tz_ID, TzSQLOperator.isEqual, parent.fiscalYearID);
			}
			else if (parent.ExportKind == TzExportKind.EXPORT_CLIENT_FYMANDALINK)
			{
				criteria.Add(
					TzFiscalYearFilter.tz_DateFrom, 
					TzSQLOperator.isLessEqual, 
					parent.mandalinkDocDate);
			}
			// regular
			else if (parent.exportDataFilter.FiscalYear_IDs.Count > 0)
			{
				criteria.Add(TzFiscalYearFilter.tz_ID, TzSQLOperator.isIn, parent.exportDataFilter.FiscalYear_IDs);
			}
			return base.PrepareExportCriteria(criteria);
		}
		#endregion PrepareExportCriteria
		#region OnGetImportCheckLicense
		/// <summary>
		/// The license check for this import follows the parent's checkLicense flag.
		/// </summary>
		internal override bool OnGetImportCheckLicense()
		{
			return parent.checkLicense;
		}
		#endregion OnGetImportCheckLicense
	}
}
