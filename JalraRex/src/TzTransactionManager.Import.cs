/*
 * Runs one complete import of accounting data into a client. It checks the incoming transaction,
 * posting and invoice tables, and claims the invoice and document numbers already stored so that
 * duplicates can be renumbered. It also loads balances and number ranges per fiscal year and gives
 * each incoming transaction a number range. It then imports invoices and transactions through
 * ImportInvoice and ImportTransaction, re-points transaction links and bank links through
 * hashTransactions, clears data tied to an active mandalink on a client replace, and writes back
 * number range counters, client invoice counters, balances, currency rates and statistics. The
 * single dbm object carries every query, and each step sets its table, filters, criteria and order
 * right before the call. A failing database step returns its code at once, while problems with
 * single rows go through AddError into invoiceErrors or transactionErrors and the import goes on.
 */
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Windows.Forms;
using System;
using System.Globalization;
using IxtaVik;
using System.Linq;

namespace JalraRex
{
	#region TzTransactionManager class

	/// <summary>
	/// Transaction manager for imports
	/// </summary>
	internal partial class TzTransactionManager : TzBaseManager
	{
		#region Base class methods

		/// <summary>
		/// Import method for this data type
		/// </summary>
		/// <returns>command error</returns>
		internal override TzCommandError Import()
		{
			// Every step that can fail writes its code here and returns at once when it is not
			// none, so the closing return hands back the value of the last checked step.
			TzCommandError error = TzCommandError.none;
			// Used only for the three table checks below, each of which returns at once on
			// failure.
			TzCommandError ds_error;

			#region create joker table

			// create joker table
			dtJoker = new DataTable();
			// dtJoker is rebuilt on every call, so rows of an earlier run do not carry over; only
			// the columns are defined here, with personRoleFID as the single int column.
			dtJoker.Columns.Add("partyNum", typeof(string));
			dtJoker.Columns.Add("partyShortName", typeof(string));
			dtJoker.Columns.Add("partyName", typeof(string));
			dtJoker.Columns.Add("invoiceNum", typeof(string));
			dtJoker.Columns.Add("freeInvoiceNum", typeof(string));
			dtJoker.Columns.Add("currencyCode", typeof(string));
			dtJoker.Columns.Add("totalAmount", typeof(string));
			dtJoker.Columns.Add("personRoleFID", typeof(int));
			dtJoker.Columns.Add("docNum", typeof(string));
			dtJoker.Columns.Add("postingNumber", typeof(string));

			#endregion

			#region check import tables

			// check import tables
			ds_error = CheckDataTable(dt_Transactions, TzTable.Transaction);
			// Each check returns before any database work, so a malformed table stops the import
			// with nothing written; the order transaction, posting, invoice decides which error is
			// reported when several tables fail.
			if (ds_error != TzCommandError.none) return ds_error;
			ds_error = CheckDataTable(dt_Postings, TzTable.Posting);
			if (ds_error != TzCommandError.none) return ds_error;
			ds_error = CheckDataTable(dt_Invoices, TzTable.Invoice);
			if (ds_error != TzCommandError.none) return ds_error;

			#endregion

			#region add relation TransactionInvoice

			// add relation TransactionInvoice
			if ((dt_Transactions != null) && (dt_Invoices != null))
			{
				// The relation pairs a transaction row with the invoice rows whose invoice ID
				// equals its transaction ID, the same pairing the later checks use, where an
				// invoice and its transaction share one Guid. Passing false creates no constraint,
				// so invoices without a matching transaction are still accepted.
				relTransactionInvoice = new DataRelation("TransactionInvoice",
					dt_Transactions.Columns[transactionID_name], dt_Invoices.Columns[invoiceID_name], false);
				if (relTransactionInvoice != null)
				{
					// A DataSet accepts a relation name only once, so a second Add of
					// TransactionInvoice into the same DS_IN throws.
					DS_IN.Relations.Add(relTransactionInvoice);
				}
			}

			#endregion

			#region add numRangeFID column

			string numRangeFID_name = "numRangeFID";
			if ((dt_Transactions != null) && (!dt_Transactions.Columns.Contains(numRangeFID_name)))
			{
				// Rows already present get DBNull in the new column, because DefaultValue is set
				// only after the column is added; rows added later get -1. The range assignment
				// loop therefore treats null and -1 alike as no range chosen.
				DataColumn col = dt_Transactions.Columns.Add(numRangeFID_name, typeof(int));
				col.DefaultValue = -1;
			}

			#endregion

			// The link rows are only rewritten and inserted near the end, after every transaction
			// import has filled hashTransactions.
			TzDataTable trans_link = new TzDataTable(TzTable.TransactionLink, parent.DS_IN);

			// Duplicates of sales and purchase invoice numbers share numData_List because each
			// NumData carries the number array its new number is drawn from; document number
			// duplicates of all fiscal years go to numDataTransactions_List.
			List<NumData> numData_List = new List<NumData>();
			List<NumData> numDataTransactions_List = new List<NumData>();

			#region prepare used docnum and invoicenum for duplicated numbers

			// prepare used InvoiceNum only if ToLocal import or import with invoice items
			bool lookForInvoiceNumbers = false;
			// Stored invoice numbers are claimed for any non-local import, or for a local one that
			// brings invoices; lookForInvoiceNumbers also decides whether the client's invoice
			// counters are written back at the end.
			if ((!parent.IsLocal) || ((dt_Invoices != null) && (dt_Invoices.Rows.Count > 0)))
			{
				lookForInvoiceNumbers = true;

				// sales invoices
				dbm.Table = TzTable.Invoice;
				// Sorting by number and then IsDeleted ascending puts the active invoice (false)
				// ahead of a deleted one with the same number, so the active one claims the number
				// first. Example: an active and a deleted invoice both numbered 42; the active one
				// claims 42, and the deleted one hits -1 but, being deleted, is not queued.
				dbm.SelFlt = TzFilter.EmptyFilter | TzInvoiceFilter.Empty | TzInvoiceFilter.InvoiceID | TzInvoiceFilter.InvoiceNum | TzInvoiceFilter.IsDeleted;
				if (incSalesInvFreeNumber)
					dbm.SelFlt |= TzInvoiceFilter.FreeInvoiceNum;
				dbm.Order.Add(TzInvoiceFilter.InvoiceNum, SortOrder.Ascending);
				dbm.Order.Add(TzInvoiceFilter.IsDeleted, SortOrder.Ascending);
				// Only this client's non-cancellation sales invoices count here; purchase invoices
				// use their own number array below, so the same number in both kinds is no
				// duplicate.
				dbm.Criteria.Add(TzInvoiceFilter.ClientFID, TzSQLOperator.Equal, parent.clientID, true);
				dbm.Criteria.Add(TzInvoiceFilter.IsCancellation, TzSQLOperator.Equal, false, true);
				dbm.Criteria.Add(TzInvoiceFilter.InvoiceTypeFID, TzSQLOperator.Equal, (int)TzInvoiceType.SalesInvoice, true);
				DataTable idt = null;
				error = dbm.dbSelect(out idt);
				if (error != TzCommandError.none)
					return error;
				for (int i = 0; i < idt.Rows.Count; i++)
				{
					// The direct cast means a row with a null invoiceNum throws
					// InvalidCastException instead of being skipped.
					int invoiceNum = (int)idt.Rows[i]["invoiceNum"];
					// Add with false returns -1 when the number is already taken. That duplicate
					// is remembered so it can be renumbered after all numbers have been collected;
					// a deleted (also a replaced) invoice keeps its number taken but is not renumbered.
					if (this.salesInvoiceNumbers.Add(invoiceNum, false) == -1 && !(bool)idt.Rows[i]["isDeleted"])
					{
						// The NumData keeps the ID, the stored number and the array to draw a
						// replacement from; the renumbering itself waits until all fiscal years
						// are read.
						NumData numData = new NumData();
						numData.ID = (Guid)idt.Rows[i]["invoiceID"];
						numData.num = invoiceNum;
						numData.numArray = salesInvoiceNumbers;
						numData_List.Add(numData);
					}
					if (incSalesInvFreeNumber)
						this.salesInvoiceFreeNumbers.Add((string)idt.Rows[i]["freeInvoiceNum"]);
				}

				// purchase invoices
				dbm.Table = TzTable.Invoice;
				// Same pass for purchase invoices, claiming numbers in purchaseInvoiceNumbers; the
				// criteria match the sales query apart from the invoice type.
				dbm.SelFlt = TzFilter.EmptyFilter | TzInvoiceFilter.Empty | TzInvoiceFilter.InvoiceID | TzInvoiceFilter.InvoiceNum | TzInvoiceFilter.IsDeleted;
				if (incPurchaseInvFreeNumber)
					dbm.SelFlt |= TzInvoiceFilter.FreeInvoiceNum;
				dbm.Order.Add(TzInvoiceFilter.InvoiceNum, SortOrder.Ascending);
				dbm.Order.Add(TzInvoiceFilter.IsDeleted, SortOrder.Ascending);
				dbm.Criteria.Add(TzInvoiceFilter.ClientFID, TzSQLOperator.Equal, parent.clientID, true);
				dbm.Criteria.Add(TzInvoiceFilter.InvoiceTypeFID, TzSQLOperator.Equal, (int)TzInvoiceType.PurchaseInvoice, true);
				dbm.Criteria.Add(TzInvoiceFilter.IsCancellation, TzSQLOperator.Equal, false, true);
				idt = null;
				error = dbm.dbSelect(out idt);
				if (error != TzCommandError.none)
					return error;
				for (int i = 0; i < idt.Rows.Count; i++)
				{
					int invoiceNum = (int)idt.Rows[i]["invoiceNum"];
					if (this.purchaseInvoiceNumbers.Add(invoiceNum, false) == -1 && !(bool)idt.Rows[i]["isDeleted"])
					{
						NumData numData = new NumData();
						numData.ID = (Guid)idt.Rows[i]["invoiceID"];
						numData.num = invoiceNum;
						numData.numArray = purchaseInvoiceNumbers;
						numData_List.Add(numData);
					}
					if (incPurchaseInvFreeNumber)
						this.purchaseInvoiceFreeNumbers.Add((string)idt.Rows[i]["freeInvoiceNum"]);
				}
			}

			#endregion

			#region get all fiscal years sorted

			// prevDateTime starts at the date of DateTime.MinValue and afterwards holds the
			// dateBegin of the most recently added FY; each new FY receives it in its constructor.
			DateTime minDateTime = DateTime.MinValue;
			DateTime prevDateTime = minDateTime.Date;

			// An empty filter selects every fiscal year row; sorting by docDateUntil ascending
			// makes listFiscalYears and the range chains come out in year order.
			DataRow[] dataRows_FY = dt_FiscalYears.Select("", docDateUntil_name + " ASC");
			listFiscalYears = new List<FY>();

			foreach (DataRow dr in dataRows_FY)
			{
				TzDataRow fydr = new TzDataRow(dr);
				int fiscalYearFID = fydr.ID;

				#region add balance sheet data of fiscal year, this is important for fiscal year change during import

				// The balance load happens before the local-import skip below, so balanceManager
				// holds the balances of every fiscal year, including years that get no incoming
				// transaction.
				dbm.Table = TzTable.Balance;
				dbm.SelFlt = dbm.SelFlt.All;
				dbm.FrnFlt = dbm.FrnFlt.Empty | TzBalanceFrnFilter.AccountTypeFID | TzBalanceFrnFilter.AccountCode |
					TzBalanceFrnFilter.AccountParentFID | TzBalanceFrnFilter.AccountName;
				dbm.Criteria.Add(TzBalanceFilter.FiscalYearFID, TzSQLOperator.Equal, fiscalYearFID, true);
				dbm.Order.Add(TzBalanceFrnFilter.AccountCode);
				TzDataTable bal_dt = null;
				error = dbm.dbSelect(out bal_dt);
				if (error != TzCommandError.none)
					return error;
				error = balanceManager.AddData(bal_dt);
				if (error != TzCommandError.none)
					return error;

				#endregion

				// For a local import a fiscal year is only set up (FY entry, number ranges, stored
				// document numbers) when at least one incoming transaction falls inside it; with
				// no incoming transactions every year is skipped and listFiscalYears stays empty.
				if (parent.IsLocal)
				{
					if (dt_Transactions == null || dt_Transactions.Rows.Count == 0)
					{
						continue;
					}
					else
					{
						bool noTrInFiscalYear = true;
						foreach (DataRow r in dt_Transactions.Rows)
						{
							TzDataRow trdr = new TzDataRow(r);

							// Both bounds are inclusive here, so a transaction dated on the year's
							// DateEnd counts for that year.
							if (fydr[TzFiscalYearFilter.DateBegin].DateValue <= trdr[TzTransactionFilter.DocDate].DateValue 
								&& fydr[TzFiscalYearFilter.DateEnd].DateValue >= trdr[TzTransactionFilter.DocDate].DateValue)
							{
								noTrInFiscalYear = false;
								break;
							}
						}

						if (noTrInFiscalYear)
						{
							continue;
						}
					}
				}

				// Only years that pass the check above get an FY entry.
				FY fy = new FY(fydr, prevDateTime);

				// add fiscal
				listFiscalYears.Add(fy);
				prevDateTime = fy.dateBegin;

				// get num ranges
				int numRangeFID = fydr[TzFiscalYearFilter.AccountingKindFID].IntValue;
				List<TzTransactionNumberArray> listNumbers = new List<TzTransactionNumberArray>();
				// The list is registered before it is filled; the loop below fills the same
				// instance.
				fyNumbers.Add(fiscalYearFID, listNumbers);

				dbm.Table = TzTable.NumRange;
				dbm.SelFlt = dbm.SelFlt.All;
				dbm.Criteria.Add(TzNumRangeFilter.FiscalYearFID, TzSQLOperator.Equal, fiscalYearFID, true);
				dbm.Order.Add(TzNumRangeFilter.StartNum);
				TzDataTable dt = null;
				error = dbm.dbSelect(out dt);
				if (error != TzCommandError.none)
					return error;
				TzTransactionNumberArray tempDocNumbers = null;
				// Ranges come sorted by StartNum, and each new array is given the one built before
				// it (null for the first), chaining this year's ranges in ascending order.
				// dictNumbers gets every range of every processed year, keyed by range ID, and is
				// walked again when the counters are written.
				foreach (TzDataRow dr_nr in dt.Rows)
				{
					TzTransactionNumberArray transactionNumbers =
						new TzTransactionNumberArray(dr_nr.ID, dr_nr[TzNumRangeFilter.StartNum].IntValue, dr_nr[TzNumRangeFilter.CurrNum].IntValue, tempDocNumbers);
					tempDocNumbers = transactionNumbers;
					dictNumbers.Add(dr_nr.ID, transactionNumbers);
					listNumbers.Add(transactionNumbers);
				}

				// get numRangeFIDList
				HashSet<int> numRangeFIDList = new HashSet<int>();
				// The range IDs of this year go into a set for the membership tests below.
				foreach (TzDataRow dr_numRange in dt.Rows)
				{
					numRangeFIDList.Add(dr_numRange.ID);
				}

				// get num range from header
				bool replaceNumRange = (!parent.IsLocal) && (fiscalYearFID == parent.fiscalYearID) &&
					(parent.updateNumRangeFID != -1) && numRangeFIDList.Contains(parent.updateNumRangeFID) &&
					(parent.docHandlingKind == TzDocHandlingKind.CalculateFromDocDate);
				// replaceNumRange holds only when all of these are true: the import is non-local,
				// it targets the header's fiscal year, the header range is not -1 and belongs to
				// this year, and handling is CalculateFromDocDate. In that case the header range
				// overrides both the fallback and each row's own range.
				if (replaceNumRange)
					numRangeFID = parent.updateNumRangeFID;

				if (dt_Transactions != null && dt_Transactions.Rows.Count > 0)
				{
					// The window is DateBegin up to but excluding DateEnd plus one day, written as
					// '#'-delimited invariant date literals for DataTable.Select, so a transaction
					// at any time on the last day still belongs to the year.
					DateTime fyDateBegin = fydr[TzFiscalYearFilter.DateBegin].DateValue;
					DateTime fyDateEnd = fydr[TzFiscalYearFilter.DateEnd].DateValue;
					DateTime plusDateTime = fyDateEnd.AddDays(1);
					string fyDateBeginFilter = "#" + fyDateBegin.ToString("d", CultureInfo.InvariantCulture) + "#";
					string plusDateTimeFilter = "#" + plusDateTime.ToString("d", CultureInfo.InvariantCulture) + "#";

					// CurrentRows leaves out rows already marked deleted.
					DataRow[] drdoc = dt_Transactions.Select(
						string.Format("({0} >= {1} AND {0} < {2})", docDate_name, fyDateBeginFilter, plusDateTimeFilter),
						docDate_name + " ASC", DataViewRowState.CurrentRows);
					foreach (DataRow docRow in drdoc)
					{
						// select fiscal year to head
						int actualNumRangeFID = (docRow.IsNull(numRangeFID_name)) ? -1 : (int)docRow[numRangeFID_name];
						if (replaceNumRange || actualNumRangeFID == -1 || !numRangeFIDList.Contains(actualNumRangeFID))
						{
							docRow[numRangeFID_name] = numRangeFID;
						}
					}
				}

				// get and check docnums from database
				if (!parent.IsNewClient)
				{
					// For an existing client the stored non-temporary document numbers of this
					// fiscal year, deleted ones included, are claimed in their ranges so
					// duplicates can be renumbered; a new client has nothing stored.
					dbm.Table = TzTable.Transaction;
					dbm.SelFlt = TzFilter.EmptyFilter | TzTransactionFilter.Empty | TzTransactionFilter.TransactionID | TzTransactionFilter.DocNum | TzTransactionFilter.IsDeleted;
					// Ascending doc numbers let the range search below resume from the last hit
					// instead of starting over, since the ranges are also in ascending StartNum
					// order.
					dbm.Order.Add(TzTransactionFilter.DocNum, SortOrder.Ascending);
					dbm.Order.Add(TzTransactionFilter.IsDeleted, SortOrder.Ascending);
					dbm.Criteria.Add(TzTransactionFilter.FiscalYearFID, TzSQLOperator.Equal, fiscalYearFID, true);
					dbm.Criteria.Add(TzTransactionFilter.IsTemp, TzSQLOperator.Equal, false, true);
					DataTable doc_dt = null;
					error = dbm.dbSelect(out doc_dt);
					if (error != TzCommandError.none)
						return error;

					// numRangeCount remembers the index of the last matched range across
					// iterations of this loop.
					int numRangeCount = 0;
					int numRangeMax = dt.Rows.Count;
					TzDataRow numRangeRow = null;
					for (int i = 0; i < doc_dt.Rows.Count; i++)
					{
						DataRow doc_dr = doc_dt.Rows[i];
						int docNum = (int)doc_dr["docNum"];

						// search numrange
						numRangeRow = dt.Rows[0];
						if (docNum > 0)
						{
							// Picks the last range whose StartNum is not above docNum. Example:
							// with ranges starting at 1, 1000 and 5000 and docNum 1200, indexes 0
							// and 1 match and index 2 (5000 > 1200) breaks. Range 1000 is used and
							// numRangeCount becomes 1, so a following docNum 6000 starts scanning
							// at index 1.
							for (int x = numRangeCount; x < numRangeMax; x++)
							{
								TzDataRow dr_numRange = dt.Rows[x];
								if (dr_numRange[TzNumRangeFilter.StartNum].IntValue > docNum)
									break;

								numRangeRow = dr_numRange;
								numRangeCount = x;
							}
						}

						// The range ID comes from this year's rows, which were all put into
						// dictNumbers above.
						TzTransactionNumberArray transactionNumbers = dictNumbers[numRangeRow.ID];
						// A deleted (also a replaced) transaction keeps its number taken but is not renumbered.
						if (transactionNumbers.Add(docNum, false) == -1 && !(bool)doc_dr["isDeleted"])
						{
							NumData numData = new NumData();
							numData.ID = (Guid)doc_dr["transactionID"];
							numData.num = docNum;
							numData.numArray = transactionNumbers;
							numDataTransactions_List.Add(numData);
						}
					}
				}
			}

			// Renumbering starts only after the stored numbers of all processed years have been
			// claimed in the arrays.
			if (numData_List.Count > 0)
			{
				foreach (NumData numData in numData_List)
				{
					// read invoice header
					dbm.Table = TzTable.Invoice;
					dbm.SelFlt = dbm.SelFlt.All;
					dbm.Criteria.Add(TzInvoiceFilter.InvoiceID, TzSQLOperator.Equal, numData.ID, true);
					dbm.Criteria.Add(TzInvoiceFilter.IsCancellation, TzSQLOperator.Equal, false, true);
					TzDataTable dt = null;
					error = dbm.dbSelect(out dt);
					if (error != TzCommandError.none)
						return error;
					dbm.DataRow = dt.Rows[0];

					// update invoice header
					TzDataCell numCell = dbm.DataRow[TzInvoiceFilter.InvoiceNum];
					// numArray.Add without the false flag yields the number stored for the
					// invoice; it is written back, and a warning follows only when it differs from
					// the old number.
					int nextNum = numData.numNew = numData.numArray.Add(numData.num);
					numCell.Value = nextNum;
					// OriginalInvoiceNum is set only on the in-memory row, so the warning item
					// built from dbm.DataRow carries the old number; UpdFlt writes InvoiceNum
					// alone.
					dbm.DataRow[TzInvoiceFrnFilter.OriginalInvoiceNum].Value = numData.num;
					dbm.UpdFlt = dbm.UpdFlt.Empty | TzInvoiceFilter.InvoiceNum;
					dbm.Criteria.Add(TzInvoiceFilter.InvoiceID, TzSQLOperator.Equal, numData.ID, true);
					error = dbm.dbUpdate();
					if (error != TzCommandError.none)
						return error;

					// add warning
					if (numData.num != numData.numNew)
					{
						error = AddError(invoiceErrors, new TzWarningItem(TzCommandError.warning_InvoiceNumChanged, dbm.DataRow));
						if (error != TzCommandError.none)
							return error;
					}

					// add to dictionary
					dict_DuplicatedInvoiceNum.Add(numData.ID, numData);
				}
			}

			// The same renumbering for document numbers. dict_DuplicatedDocNum is read in the
			// transaction check, where an incoming row with the same ID takes the new number.
			if (numDataTransactions_List.Count > 0)
			{
				foreach (NumData numData in numDataTransactions_List)
				{
					// read transaction header
					dbm.Table = TzTable.Transaction;
					dbm.SelFlt = dbm.SelFlt.All;
					dbm.Criteria.Add(TzTransactionFilter.TransactionID, TzSQLOperator.Equal, numData.ID, true);
					dbm.Criteria.Add(TzTransactionFilter.IsTemp, TzSQLOperator.Equal, false, true);
					TzDataTable dtTr = null;
					error = dbm.dbSelect(out dtTr);
					if (error != TzCommandError.none)
						return error;
					dbm.DataRow = dtTr.Rows[0];

					// update transaction header
					TzDataCell numCell = dbm.DataRow[TzTransactionFilter.DocNum];
					int nextNum = numData.numNew = numData.numArray.Add(numData.num);
					numCell.Value = nextNum;
					dbm.DataRow[TzTransactionFrnFilter.DocNumOrig].Value = numData.num;
					dbm.UpdFlt = dbm.UpdFlt.Empty | TzTransactionFilter.DocNum;
					dbm.Criteria.Add(TzTransactionFilter.TransactionID, TzSQLOperator.Equal, numData.ID, true);
					error = dbm.dbUpdate();
					if (error != TzCommandError.none)
						return error;

					// add warning
					if (numData.num != numData.numNew)
					{
						error = AddError(new TzWarningItem(TzCommandError.warning_TransactionNumChanged, dbm.DataRow));
						if (error != TzCommandError.none)
							return error;
					}

					// add to dictionary
					dict_DuplicatedDocNum.Add(numData.ID, numData);
				}
			}

			#endregion

			#region check mandalink

			// A mandalink row for the client marks it active; only the first row's dates are used.
			dbm.Table = TzTable.MandaLink;
			dbm.SelFlt = dbm.SelFlt.All;
			dbm.Criteria.Add(TzMandaLinkFilter.ClientFID, TzSQLOperator.Equal, parent.clientID, true);
			TzDataTable ml_dt = null;
			error = dbm.dbSelect(out ml_dt);
			if (error != TzCommandError.none)
				return error;

			isMandalinkActive = (ml_dt.Rows.Count > 0);
			if (isMandalinkActive)
			{
				// get mandalink infos
				TzDataRow mandalinkRow = ml_dt.Rows[0];
				parent.mandalinkDocDate = mandalinkRow[TzMandaLinkFilter.DocDate].DateValue;
				parent.mandalinkModifyDate = mandalinkRow[TzMandaLinkFilter.ModifyDate].DateTimeValue;

				// leave transactions if kind != Replace
				if ((!parent.IsLocal) && (parent.ImportKind != TzImportKind.ReplaceClient))
				{
					// A non-local import into a client with an active mandalink stops here unless
					// it replaces the client; the renumbering updates above are already written by
					// then.
					return TzCommandError.mustBeAdmin;
				}
				// delete transactions if kind replace
				else if (parent.ImportKind == TzImportKind.ReplaceClient)
				{
					// delete mandalink data
					dbm.Table = TzTable.MandaLink;
					dbm.Criteria.Add(TzMandaLinkFilter.ClientFID, TzSQLOperator.Equal, parent.clientID, true);
					// On a client replace the mandalink rows are deleted. The IDs of this client's
					// transactions whose doc date and modify date are not after the mandalink
					// dates are kept for removal near the end. A local import that is not a
					// replace takes neither branch and goes on.
					error = dbm.dbDelete();
					if (error != TzCommandError.none)
						return error;

					// get transactions from mandalink
					dbm.Table = TzTable.Transaction;
					dbm.SelFlt = TzFilter.EmptyFilter | TzTransactionFilter.Empty | TzTransactionFilter.TransactionID;
					dbm.FrnFlt = TzTransactionFrnFilter.Empty;
					dbm.Criteria.Add(TzTransactionFrnFilter.ClientFID, TzSQLOperator.Equal, parent.clientID, true);
					dbm.Criteria.Add(TzTransactionFilter.DocDate, TzSQLOperator.LowerOrEqual, parent.mandalinkDocDate, true);
					dbm.Criteria.Add(TzTransactionFilter.ModifyDate, TzSQLOperator.LowerOrEqual, parent.mandalinkModifyDate, true);
					DataTable transaction_dt = null;
					error = dbm.dbSelect(out transaction_dt);
					if (error != TzCommandError.none)
						return error;
					foreach (DataRow row_tr in transaction_dt.Rows)
					{
						// Column 0 is TransactionID, the only selected field.
						mandalinkTransactionIDs.Add((Guid)row_tr[0]);
					}
				}
			}

			#endregion

			#region get allowBookClosedFY

			dbm.Table = TzTable.Client;
			dbm.SelFlt = dbm.SelFlt.Empty | TzClientFilter.AllowBookClosedFY;
			dbm.Criteria.Add(TzClientFilter.ClientID, TzSQLOperator.Equal, parent.clientID, true);
			DataTable clientDt = null;
			error = dbm.dbSelect(out clientDt);
			if (error != TzCommandError.none)
				return error;
			// The cast needs a client row with a non-null flag and throws otherwise.
			allowBookClosedFY = (bool)clientDt.Rows[0]["allowBookClosedFY"];

			#endregion

			#region get dates for fiscal years

			// GetFYDates sets parent.DateBegin and DateEnd, which bound the date checks below; the
			// '#' literals plug them into DataTable.Select filters.
			error = parent.GetFYDates();
			if (error != TzCommandError.none)
				return error;
			this.fiscalYearsBegin = "#" + parent.DateBegin.ToString("d", CultureInfo.InvariantCulture) + "#";
			this.fiscalYearsEnd = "#" + parent.DateEnd.ToString("d", CultureInfo.InvariantCulture) + "#";

			#endregion

			#region clear import general

			// clear import
			if (parent.isGLImport)
			{
				#region clear import invoice

				// clear invoice table
				if (dt_Invoices != null)
				{
					// A GL import empties invoices, payments and payment runs before anything is
					// imported.
					dt_Invoices.Rows.Clear();
				}

				#endregion

				#region clear import invoice payment

				if (dt_Payments != null)
				{
					dt_Payments.Rows.Clear();
				}

				#endregion

				#region clear import payment run

				if (dt_PaymentRuns != null)
				{
					dt_PaymentRuns.Rows.Clear();
				}
				
				#endregion

				#region clear transaction type

				// clear import transaction.transactionTypeFID
				if (dt_Transactions != null)
				{
					foreach (DataRow docRow in dt_Transactions.Rows)
					{
						// Every transaction type other than Opening and UnclosedTransaction
						// becomes UnclosedTransaction. Example: a Statement row becomes
						// UnclosedTransaction, while an Opening row stays.
						TzTransactionType tt = (TzTransactionType)((int)docRow[transactionTypeFID_name]);
						if (tt != TzTransactionType.Opening && tt != TzTransactionType.UnclosedTransaction)
							docRow[transactionTypeFID_name] = (int)TzTransactionType.UnclosedTransaction;
					}
				}

				#endregion

				#region clear posting type & invociceFID

				// Posting types other than StatisticPosition become OrdinaryPosting, and the
				// invoice link is set to Guid.Empty. Rows with a null posting type keep both
				// values.
				if (dt_Postings != null && dt_Postings.Columns.Contains(postingTypeFID_name))
				{
					foreach (DataRow pr in dt_Postings.Rows)
					{
						if (!pr.IsNull(postingTypeFID_name))
						{
							if ((int)pr[postingTypeFID_name] != (int)TzPostingType.StatisticPosition)
								pr[postingTypeFID_name] = (int)TzPostingType.OrdinaryPosting;
							pr[invoiceFID_name] = Guid.Empty;
						}
					}
				}

				#endregion
			}

			#region set recurrent invoice true

			// Collects the invoice IDs referenced by this client's recurrent postings into a set
			// rebuilt on each call.
			dbm.Table = TzTable.RecurrentPosting;
			TzDataTable recurrentPostings_dt = null;
			dbm.SelFlt = dbm.SelFlt.Empty | TzRecurrentPostingFilter.RecurrentInvoiceFID;
			dbm.Criteria.Add(TzRecurrentPostingFrnFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID, true);
			error = dbm.dbSelect(out recurrentPostings_dt);
			if (error != TzCommandError.none)
				return error;
			this.recurrentInvoiceIDs = new HashSet<Guid>();
			foreach (TzDataRow postingRow in recurrentPostings_dt.Rows)
			{
				Guid invoiceID = postingRow[TzRecurrentPostingFilter.RecurrentInvoiceFID].GuidValue;
				if (!recurrentInvoiceIDs.Contains(invoiceID))
					recurrentInvoiceIDs.Add(invoiceID);
			}

			#endregion

			#region set banklink true

			// Collects the transaction IDs of this client that already have a bank link into a set
			// rebuilt on each call.
			dbm.Table = TzTable.BankLink;
			TzDataTable banklink_dt = null;
			dbm.SelFlt = dbm.SelFlt.Empty | TzBankLinkFilter.TransactionFID;
			dbm.Criteria.Add(TzBankLinkFrnFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID, true);
			error = dbm.dbSelect(out banklink_dt);
			if (error != TzCommandError.none)
				return error;
			this.bankLinkTransactionIDs = new HashSet<Guid>();
			foreach (TzDataRow banklinkRow in banklink_dt.Rows)
			{
				Guid transactionID = banklinkRow[TzBankLinkFilter.TransactionFID].GuidValue;
				if (!bankLinkTransactionIDs.Contains(transactionID))
					bankLinkTransactionIDs.Add(transactionID);
			}

			#endregion

			#region get originTransactionIDs, linkedTransactionIDs

			originTransactionIDs = new HashSet<Guid>();
			linkedTransactionIDs = new HashSet<Guid>();

			// Both link sets start empty on each call. They are filled only for a non-local
			// import, from links where this client is the origin or the linked client.
			if (!parent.IsLocal)
			{
				dbm.Table = TzTable.TransactionLink;
				TzDataTable transactionLink_local_dt = null;
				dbm.SelFlt = dbm.SelFlt.Empty | TzTransactionLinkFilter.OriginTransactionFID | TzTransactionLinkFilter.LinkedTransactionFID;
				
				dbm.Criteria.BeginGroup();
				dbm.Criteria.Add(TzTransactionLinkFrnFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID, true);
				dbm.Criteria.GroupOperator(TzSQLGroupOperator.Or);
				dbm.Criteria.Add(TzTransactionLinkFrnFilter.LinkedClientFID, TzSQLOperator.Equal, TZ_CI.ClientID, true);
				dbm.Criteria.EndGroup();

				error = dbm.dbSelect(out transactionLink_local_dt);
				if (error != TzCommandError.none)
					return error;
				foreach (TzDataRow transactionLinkRow in transactionLink_local_dt.Rows)
				{
					Guid transactionID = transactionLinkRow[TzTransactionLinkFilter.OriginTransactionFID].GuidValue;
					if(!originTransactionIDs.Contains(transactionID))
						originTransactionIDs.Add(transactionID);

					transactionID = transactionLinkRow[TzTransactionLinkFilter.LinkedTransactionFID].GuidValue;
					if (!linkedTransactionIDs.Contains(transactionID))
						linkedTransactionIDs.Add(transactionID);
				}
			}
			#endregion

			#endregion

			#region check invoices

			// exceptInvoices starts with every incoming invoice (the first row per ID). An entry
			// is removed when the invoice is imported before the fiscal years, or when a
			// transaction with the same ID is incoming, so what is left are invoices without their
			// transaction. hashImportInvoices collects the IDs of incoming statements.
			Dictionary<Guid, DataRow> exceptInvoices = new Dictionary<Guid, DataRow>();
			HashSet<Guid> hashImportInvoices = new HashSet<Guid>();

			if (dt_Invoices != null)
			{
				foreach (DataRow invoiceRow in dt_Invoices.Rows)
				{
					Guid invoiceID = (Guid)invoiceRow[invoiceID_name];
					if (!exceptInvoices.ContainsKey(invoiceID))
					{
						exceptInvoices.Add(invoiceID, invoiceRow);
					}
				}

				// Invoices dated before the first fiscal year begins are imported on their own,
				// oldest first. The finally block deletes the row on every path, including the
				// continue for an invoice already in hashInvoices and a failed import, so later
				// passes never see it. Select returns a separate array, so the deletes do not
				// change what the loop walks.
				DataRow[] imports = dt_Invoices.Select(string.Format("{0} < {1}", invoiceDate_name, this.fiscalYearsBegin), invoiceDate_name + " ASC", DataViewRowState.CurrentRows);
				foreach (DataRow invRow in imports)
				{
					try
					{
						TzDataRow dr = new TzDataRow(invRow);

						if (exceptInvoices.ContainsKey(dr.Guid))
						{
							exceptInvoices.Remove(dr.Guid);
						}

						if (hashInvoices.ContainsKey(dr.Guid))
							continue;

						// import invoice
						error = ImportInvoice(dr, null, null, Guid.Empty, false);
						// A failed invoice is only recorded; the loop stops only when AddError
						// itself fails.
						if (error != TzCommandError.none)
						{
							// save error
							error = AddError(invoiceErrors, new TzErrorItem(error, dr));
							if (error != TzCommandError.none)
								return error;
						}

						// update progressbar
						parent.ProgressManager();
					}
					finally
					{
						invRow.Delete();
					}
				}

				// accept after last row
				dt_Invoices.AcceptChanges();
			}

			#endregion

			#region check transactions

			// accessRightsError keeps the item-level code recorded last; it is handed to AddError
			// each time it is set.
			TzCommandError accessRightsError = TzCommandError.none;
			List<TzDataRow> tzDataRows_Statements = new List<TzDataRow>();
			List<TzDataRow> tzDataRows_Transaction = new List<TzDataRow>();

			if (dt_Transactions != null)
			{
				foreach (DataRow transactionRow in dt_Transactions.Rows)
				{
					// An invoice whose ID matches an incoming transaction is no longer an
					// exception.
					Guid transactionID = (Guid)transactionRow[transactionID_name];
					if (exceptInvoices.ContainsKey(transactionID))
					{
						exceptInvoices.Remove(transactionID);
					}
				}

				// import transactions by type statement et al
				DataRow[] docRows = dt_Transactions.Select("", string.Format("{0} ASC", docDate_name), DataViewRowState.CurrentRows);
				foreach (DataRow docRow in docRows)
				{
					TzDataRow docTzRow = new TzDataRow(docRow);
					docTzRow.Tag = docRow;

					// check docnum and doc date
					DateTime docDate = docTzRow[TzTransactionFilter.DocDate].DateValue;
					TzTransactionType tType = (TzTransactionType)docTzRow[TzTransactionFilter.TransactionTypeFID].IntValue;

					// A transaction renumbered above because of a duplicate stored number keeps
					// its new number when the same ID is imported again.
					if (dict_DuplicatedDocNum.ContainsKey(docTzRow.Guid))
					{
						docTzRow[TzTransactionFilter.DocNum].Value = dict_DuplicatedDocNum[docTzRow.Guid].numNew;
					}

					// check date of transaction is in data of current fiscalyear
					if (docDate < parent.DateBegin || docDate >= parent.DateEnd)
					{
						if (parent.IsLocal)
						{
							return TzCommandError.InvalidTransactionDate;
						}
						
						accessRightsError = TzCommandError.InvalidTransactionDate;
						error = AddError(transactionErrors, new TzErrorItem(accessRightsError, docTzRow));
						if (error != TzCommandError.none)
							return error;
					}
					else
					{
						// Statements are collected apart and the other transactions are appended
						// after them, each group in date order, so every statement imports before
						// any other transaction. Example: an ordinary transaction on day 1 and a
						// statement on day 5 import as the statement first, then the transaction.
						if (tType == TzTransactionType.Statement)
						{
							tzDataRows_Statements.Add(docTzRow);
							if (!hashImportInvoices.Contains(docTzRow.Guid))
								hashImportInvoices.Add(docTzRow.Guid);
						}
						else
						{
							tzDataRows_Transaction.Add(docTzRow);
						}
					}
				}

				tzDataRows_Statements.AddRange(tzDataRows_Transaction);
			}

			#region delete invoices

			if (dt_Invoices != null)
			{
				// For NewTransaction, invoices dated inside each FY's range are imported on their
				// own. An invoice whose ID belongs to an incoming statement stays in the table
				// (delInvDr false) for the statement import. Every other row is deleted in
				// finally, including ones already in hashInvoices. With no FY entries, nothing is
				// imported here.
				if (parent.ImportKind == TzImportKind.NewTransaction)
				{
					foreach (FY fyoo in listFiscalYears)
					{
						DataRow[] imports = dt_Invoices.Select(
						string.Format("{0} >= {1} AND {0} < {2}", invoiceDate_name, fyoo.dateBeginStr, fyoo.dateEndStr), 
						invoiceDate_name + " ASC", DataViewRowState.CurrentRows);

						bool delInvDr = true;
						foreach (DataRow invRow in imports)
						{
							// Reset for each row, since the previous row may have cleared it.
							delInvDr = true;
							try
							{
								Guid invoiceId = (Guid)invRow[invoiceID_name];

								if (hashInvoices.ContainsKey(invoiceId))
									continue;

								if (hashImportInvoices.Contains(invoiceId))
								{
									delInvDr = false;
									continue;
								}

								TzDataRow dr = new TzDataRow(invRow);

								// import invoice
								error = ImportInvoice(dr, null, null, Guid.Empty, false);
								if (error != TzCommandError.none)
								{
									// save error
									error = AddError(invoiceErrors, new TzErrorItem(error, dr));
									if (error != TzCommandError.none)
										return error;
								}

								// update progressbar
								parent.ProgressManager();
							}
							finally
							{
								if (delInvDr)
									invRow.Delete();
							}
						}
					}

					// accept after last row
					dt_Invoices.AcceptChanges();
				}
				else if (exceptInvoices.Count > 0)
				{
					// For other import kinds, each invoice still without a transaction warns with
					// warning_NotExportedInvoice unless it is a cancellation, and it is removed
					// from the table either way.
					foreach(DataRow dr in exceptInvoices.Values)
					{
						TzDataRow dataRow = new TzDataRow(dr);
						if (!dataRow[TzInvoiceFilter.IsCancellation].BooleanValue)
						{
							accessRightsError = TzCommandError.warning_NotExportedInvoice;
							error = AddError(transactionErrors, new TzErrorItem(accessRightsError, dataRow));
							if (error != TzCommandError.none)
								return error;
						}

						dr.Delete();
					}

					// accept after last row
					dt_Invoices.AcceptChanges();
				}
			}

			#endregion

			#region import transactions

			if (dt_Transactions != null)
			{
				foreach (TzDataRow docTzRow in tzDataRows_Statements)
				{
					// import only if transaction does not already exists
					if (docTzRow.Guid == Guid.Empty || !hashTransactions.ContainsKey(docTzRow.Guid))
					{
						DateTime docDate = docTzRow[TzTransactionFilter.DocDate].DateValue;
						FY currrentFiscalYear = null;
						// The first FY whose half-open range holds the date wins; when none does,
						// null is passed to ImportTransaction.
						foreach (FY fyoo in listFiscalYears)
						{
							if (docDate >= fyoo.dateBegin && docDate < fyoo.dateEnd)
							{
								currrentFiscalYear = fyoo;
								break;
							}
						}

						// import transaction
						error = ImportTransaction(docTzRow, currrentFiscalYear);
						if (error != TzCommandError.none)
						{
							error = AddError(transactionErrors, new TzErrorItem(error, docTzRow));
							if (error != TzCommandError.none)
								return error;
						}

						// update progressbar
						parent.ProgressManager();
					}
				}
			}

			#endregion

			#region replace trans num

			// replaceDocNums maps a document number to the NumData to renumber from. The client's
			// stored transaction with that number (the first row returned) gets the new number,
			// and a number with no stored row is skipped.
			if (replaceDocNums.Count > 0)
			{
				foreach (int numKey in replaceDocNums.Keys)
				{
					NumData numData = replaceDocNums[numKey];

					// read transaction header
					dbm.Table = TzTable.Transaction;
					dbm.SelFlt = dbm.SelFlt.All;
					dbm.Criteria.Add(TzTransactionFrnFilter.ClientFID, TzSQLOperator.Equal, parent.clientID, true);
					dbm.Criteria.Add(TzTransactionFilter.DocNum, TzSQLOperator.Equal, numKey, true);
					TzDataTable dtTr = null;
					error = dbm.dbSelect(out dtTr);
					// The select error is checked before dtTr is used.
					if (error != TzCommandError.none)
						return error;
					if (dtTr.Rows.Count > 0)
					{
						dbm.DataRow = dtTr.Rows[0];

						// update transaction header
						TzDataCell numCell = dbm.DataRow[TzTransactionFilter.DocNum];
						int nextNum = numData.numNew = numData.numArray.Add(numData.num);
						numCell.Value = nextNum;
						dbm.DataRow[TzTransactionFrnFilter.DocNumOrig].Value = numData.num;
						dbm.UpdFlt = dbm.UpdFlt.Empty | TzTransactionFilter.DocNum;
						// Matching by the row's own ID limits the update to that one transaction
						// even when several share the number.
						dbm.Criteria.Add(TzTransactionFilter.TransactionID, TzSQLOperator.Equal, dbm.DataRow.Guid, true);
						error = dbm.dbUpdate();
						if (error != TzCommandError.none)
							return error;

						// add warning
						if (numData.num != numData.numNew)
						{
							error = AddError(new TzWarningItem(TzCommandError.warning_TransactionNumChanged, dbm.DataRow));
							if (error != TzCommandError.none)
								return error;
						}
					}
				}
			}

			#endregion

			#region replace invoice num

			// The same for invoice numbers held in replaceInvoiceNums, looked up per client by
			// invoice number.
			if (replaceInvoiceNums.Count > 0)
			{
				foreach (int numKey in replaceInvoiceNums.Keys)
				{
					NumData numData = replaceInvoiceNums[numKey];

					// read invoice header
					dbm.Table = TzTable.Invoice;
					dbm.SelFlt = dbm.SelFlt.All;
					dbm.Criteria.Add(TzInvoiceFilter.ClientFID, TzSQLOperator.Equal, parent.clientID, true);
					dbm.Criteria.Add(TzInvoiceFilter.InvoiceNum, TzSQLOperator.Equal, numKey, true);
					TzDataTable dtTr = null;
					error = dbm.dbSelect(out dtTr);
					if (error != TzCommandError.none)
						return error;
					if (dtTr.Rows.Count > 0)
					{
						dbm.DataRow = dtTr.Rows[0];

						// update invoice header
						TzDataCell numCell = dbm.DataRow[TzInvoiceFilter.InvoiceNum];
						int nextNum = numData.numNew = numData.numArray.Add(numData.num);
						numCell.Value = nextNum;
						dbm.DataRow[TzInvoiceFrnFilter.OriginalInvoiceNum].Value = numData.num;
						dbm.UpdFlt = dbm.UpdFlt.Empty | TzInvoiceFilter.InvoiceNum;
						dbm.Criteria.Add(TzInvoiceFilter.InvoiceID, TzSQLOperator.Equal, dbm.DataRow.Guid, true);
						error = dbm.dbUpdate();
						if (error != TzCommandError.none)
							return error;

						// add warning
						if (numData.num != numData.numNew)
						{
							error = AddError(invoiceErrors, new TzWarningItem(TzCommandError.warning_InvoiceNumChanged, dbm.DataRow));
							if (error != TzCommandError.none)
								return error;
						}
					}
				}
			}

			#endregion

			#region import transaction link

			// transactionLinkCalc gathers both ends of every link that passes the import check,
			// for the Calc update after the loop.
			List<Guid> transactionLinkCalc = new List<Guid>();
			foreach (TzDataRow tlRow in trans_link.Rows)
			{
				Guid originTransGuid = tlRow[TzTransactionLinkFilter.OriginTransactionFID].GuidValue;
				Guid linkedTransGuid = tlRow[TzTransactionLinkFilter.LinkedTransactionFID].GuidValue;
				bool saveTransaction = true;

				// A local import (a reversal) links to the stored transaction it names as well.
				foreach (Guid stored in new[] { originTransGuid, linkedTransGuid })
					if (parent.IsLocal && !hashTransactions.ContainsKey(stored) && IsStoredTransaction(stored))
						hashTransactions[stored] = stored;

				// An end counts as imported when hashTransactions knows it, and the mapped value
				// is the ID written into the link row.
				bool originTransImported = hashTransactions.ContainsKey(originTransGuid);
				bool linkedTransImported = hashTransactions.ContainsKey(linkedTransGuid);

				if (originTransImported)
					tlRow[TzTransactionLinkFilter.OriginTransactionFID].Value = originTransGuid = (Guid)hashTransactions[originTransGuid];
				if (linkedTransImported)
					tlRow[TzTransactionLinkFilter.LinkedTransactionFID].Value = linkedTransGuid = (Guid)hashTransactions[linkedTransGuid];

				// A link whose origin is missing is dropped with a warning, and the postings of
				// its imported linked side are hidden through SetPostingsVisibility; the next
				// block does the same the other way round. With both ends missing, two warnings
				// are recorded and nothing is hidden.
				if (!originTransImported)
				{
					if (linkedTransImported)
					{
						error = SetPostingsVisibility(linkedTransGuid, false);
						if (error != TzCommandError.none)
							return error;
					}

					error = AddError(transactionErrors, new TzWarningItem(TzCommandError.warning_NotExportedTransLinkOrigin, tlRow));
					if (error != TzCommandError.none)
						return error;

					// do not save transaction link
					saveTransaction = false;
				}

				if (!linkedTransImported)
				{
					if (originTransImported)
					{
						error = SetPostingsVisibility(originTransGuid, false);
						if (error != TzCommandError.none)
							return error;
					}

					error = AddError(transactionErrors, new TzWarningItem(TzCommandError.warning_NotExportedTransLinkLinked, tlRow));
					if (error != TzCommandError.none)
						return error;

					// do not save transaction link
					saveTransaction = false;
				}
				
				if (saveTransaction)
				{
					transactionLinkCalc.Add(originTransGuid);
					transactionLinkCalc.Add(linkedTransGuid);

					// For a link row with its own ID, stored links sharing the origin or the
					// linked transaction are looked up first. With exactly one match, the insert
					// is skipped when TransactionLinkProcessing leaves equalTL false. With several
					// matches, each is processed and the insert follows whatever equalTL ends as.
					// In both cases the link's ends are already in transactionLinkCalc.
					if (tlRow.Guid != Guid.Empty)
					{
						#region delete transaction link if exists

						dbm.Table = TzTable.TransactionLink;
						dbm.SelFlt = dbm.SelFlt.All;
						dbm.Criteria.Add(TzTransactionLinkFilter.OriginTransactionFID, TzSQLOperator.Equal, originTransGuid, true);
						dbm.Criteria.GroupOperator(TzSQLGroupOperator.Or);
						dbm.Criteria.Add(TzTransactionLinkFilter.LinkedTransactionFID, TzSQLOperator.Equal, linkedTransGuid, true);
						TzDataTable tlDt = null;
						error = dbm.dbSelect(out tlDt);
						if (error != TzCommandError.none)
							return error;
						int tlCount = tlDt.Rows.Count;
						if (tlCount != 0)
						{
							if (tlCount == 1)
							{
								bool equalTL = false;
								TzDataRow dbTLRow = tlDt.Rows[0];
								error = TransactionLinkProcessing(dbTLRow, linkedTransGuid, originTransGuid, true, ref equalTL);
								if (error != TzCommandError.none)
									return error;
								if (!equalTL)
									continue;
							}
							else
							{
								bool equalTL = false;
								foreach (TzDataRow dbTLRow in tlDt.Rows)
								{
									error = TransactionLinkProcessing(dbTLRow, linkedTransGuid, originTransGuid, false, ref equalTL);
									if (error != TzCommandError.none)
										return error;
								}
							}
						}
						#endregion
					}

					// insert transaction link
					dbm.DataRow = tlRow;
					error = dbm.dbInsert();
					if (error != TzCommandError.none)
						return error;
				}
			}

			// One update sets Calc to true on every still-uncalculated posting of any linked
			// transaction; an ID repeated in the IN list does not change the result.
			if (transactionLinkCalc.Count > 0)
			{
				dbm.Table = TzTable.Posting;
				dbm.UpdFlt = dbm.UpdFlt.Empty | TzPostingFilter.Calc;
				dbm.DataRow[TzPostingFilter.Calc].Value = true;
				dbm.Criteria.Add(TzPostingFilter.Calc, TzSQLOperator.Equal, false, true);
				dbm.Criteria.Add(TzPostingFilter.TransactionFID, TzSQLOperator.In, transactionLinkCalc, true);
				int upload_cnt = 0;
				error = dbm.dbUpdate(out upload_cnt);
				if (error != TzCommandError.none)
					return error;
			}

			#endregion

			#region import banklink

			// Bank link rows come from the import. Blank reference data aborts a local import;
			// otherwise it is recorded and the row is still processed.
			TzDataTable dt_BankLink = new TzDataTable(TzTable.BankLink, parent.DS_IN);
			
			foreach (TzDataRow banklinkRow in dt_BankLink.Rows)
			{
				#region check reference data

				// check ReferenceData
				if (string.IsNullOrWhiteSpace(banklinkRow[TzBankLinkFilter.ReferenceData].StringTrimValue))
				{
					if (parent.IsLocal)
					{
						return TzCommandError.missing_BankLinkReferenceData;
					}
					
					error = AddError(transactionErrors, new TzErrorItem(TzCommandError.missing_BankLinkReferenceData, banklinkRow));
					if (error != TzCommandError.none)
						return error;
				}

				#endregion

				#region check transaction of banklink

				// check TransactionFID
				Guid transactionID = banklinkRow[TzBankLinkFilter.TransactionFID].GuidValue;
				// An unknown transaction gives a warning and the row is skipped. For a known one,
				// TransactionFID is rewritten to the mapped ID, the stored bank links of that
				// transaction are deleted and this row is inserted, so it replaces them.
				bool imported = hashTransactions.ContainsKey(transactionID);

				// transaction not imported
				if (!imported)
				{
					error = AddError(transactionErrors, new TzWarningItem(TzCommandError.warning_NotExportedBanklinkTransaction, banklinkRow));
					if (error != TzCommandError.none)
						return error;

					continue;
				}

				if (imported)
					banklinkRow[TzBankLinkFilter.TransactionFID].Value = (Guid)hashTransactions[transactionID];
				#endregion

				#region delete banklink transactions

				// delete banklink
				dbm.Table = TzTable.BankLink;
				dbm.Criteria.Add(TzBankLinkFilter.TransactionFID, TzSQLOperator.Equal,  banklinkRow[TzBankLinkFilter.TransactionFID].Value, true);
				error = dbm.dbDelete();
				if (error != TzCommandError.none)
					return error;
				#endregion

				#region insert new data

				// insert banklink
				if ( ! string.IsNullOrWhiteSpace(banklinkRow[TzBankLinkFilter.TransactionFID].StringTrimValue) )
				{
					dbm.DataRow = banklinkRow;
					error = dbm.dbInsert();
					if (error != TzCommandError.none)
						return error;
				}

				#endregion
			}

			#endregion

			#region prepare except list

			if (dt_Invoices != null)
			{
				// AcceptChanges removes the rows deleted by the earlier passes, so only invoices
				// still in the table are checked.
				dt_Invoices.AcceptChanges();
				accessRightsError = TzCommandError.none;
				// Each invoice that was neither imported nor a cancellation gets one outcome.
				// Outside DateBegin to DateEnd (both inclusive here), it aborts a local import or
				// warns. With no transaction of the same ID, it warns warning_NotExportedInvoice.
				// Otherwise it warns warning_NotExportedPartyExchange.
				foreach (DataRow invoiceRow in dt_Invoices.Rows)
				{
					TzDataRow dr = new TzDataRow(invoiceRow);

					if (!hashInvoices.ContainsKey(dr.Guid))
					{
						if (!dr[TzInvoiceFilter.IsCancellation].BooleanValue)
						{
							DateTime date = dr[TzInvoiceFilter.InvoiceDate].DateValue;
							if (date < parent.DateBegin || date > parent.DateEnd)
							{
								if (parent.IsLocal)
								{
									return TzCommandError.warning_TransactionDateNotInCurrentFiscalYear;
								}
								
								accessRightsError = TzCommandError.warning_TransactionDateNotInCurrentFiscalYear;
								error = AddError(invoiceErrors, new TzErrorItem(accessRightsError, dr));
								if (error != TzCommandError.none)
									return error;
								continue;
							}

							if (!hashTransactions.ContainsKey(dr.Guid))
							{
								error = TzCommandError.warning_NotExportedInvoice;
								error = AddError(invoiceErrors, new TzErrorItem(error, dr));
								if (error != TzCommandError.none)
									return error;
								continue;
							}

							error = TzCommandError.warning_NotExportedPartyExchange;
							error = AddError(invoiceErrors, new TzErrorItem(error, dr));
							if (error != TzCommandError.none)
								return error;
						}
					}
				}
			}
			#endregion

			#endregion

			#region delete imported transactions, payments, invoices from mandalink and reload balance

			// Runs only on a client replace that collected mandalink transaction IDs. The balance
			// is cleared first and is rebuilt through DeletePostings and UpdateBalance.
			if (isMandalinkActive && mandalinkTransactionIDs.Count > 0)
			{
				// clear balance sheet 
				balanceManager.Clear();

				// get all transactions from mandalink
				dbm.Table = TzTable.Transaction;
				dbm.SelFlt = dbm.SelFlt.All;
				dbm.FrnFlt = dbm.FrnFlt.Empty;
				dbm.Criteria.Add(TzTransactionFilter.TransactionID, TzSQLOperator.In, mandalinkTransactionIDs, true);
				TzDataTable delTransactions_dt = null;
				error = dbm.dbSelectSplit(out delTransactions_dt, mandalinkTransactionIDs, false);
				if (error != TzCommandError.none)
					return error;
				ArrayList delTransactions_list = new ArrayList();

				// exclude statements from import-data
				ArrayList statements_list = new ArrayList();

				// process only not statements
				foreach (TzDataRow tr_Row in delTransactions_dt.Rows)
				{
					// Statements are held back. Every other transaction has its postings removed,
					// updating the balance data, and its transaction, payments and payment runs
					// are deleted by ID list.
					if (tr_Row[TzTransactionFilter.TransactionTypeFID].IntValue == (int)TzTransactionType.Statement)
					{
						statements_list.Add(tr_Row.Guid);
						continue;
					}

					// delete postings and update balance sheet from data
					error = DeletePostings(tr_Row, true);
					if (error != TzCommandError.none)
						return error;

					delTransactions_list.Add(tr_Row.Guid);
				}

				// delete transactions from database
				dbm.Table = TzTable.Transaction;
				dbm.Criteria.Add(TzTransactionFilter.TransactionID, TzSQLOperator.In, delTransactions_list, true);
				error = dbm.dbDeleteSplit(delTransactions_list);
				if (error != TzCommandError.none)
					return error;
				dbm.Table = TzTable.Payment;
				dbm.Criteria.Add(TzPaymentFilter.TransactionFID, TzSQLOperator.In, delTransactions_list, true);
				error = dbm.dbDeleteSplit(delTransactions_list);
				if (error != TzCommandError.none)
					return error;
				dbm.Table = TzTable.PaymentRun;
				dbm.Criteria.Add(TzPaymentRunFilter.TransactionFID, TzSQLOperator.In, delTransactions_list, true);
				error = dbm.dbDeleteSplit(delTransactions_list);
				if (error != TzCommandError.none)
					return error;

				// get imported invoices
				dbm.Table = TzTable.Posting;
				// An imported posting whose invoice ID is one of the statements keeps that
				// statement: its ID moves from statements_list to invoices_list, and the invoice
				// gets warning_InvoiceTransactionMissing. Example: with statements A and B and an
				// imported posting pointing at A, A stays, while B's postings, transaction and
				// invoice are deleted.
				dbm.SelFlt = dbm.SelFlt.Empty | TzPostingFilter.InvoiceFID;
				dbm.Criteria.Add(TzPostingFrnFilter.PostingTypeFID, TzSQLOperator.Equal, (int)TzPostingType.ImportedPosting, true);
				dbm.Criteria.Add(TzPostingFilter.InvoiceFID, TzSQLOperator.In, statements_list, true);

				TzDataTable postings_dt = null;
				error = dbm.dbSelectSplit(out postings_dt, statements_list, true);
				if (error != TzCommandError.none)
					return error;
				// invoices_list can hold an ID once per posting; the IN select still returns each
				// invoice once.
				ArrayList invoices_list = new ArrayList(postings_dt.Rows.Count);
				foreach (TzDataRow invoiceRow in postings_dt.Rows)
				{
					Guid invoiceID = invoiceRow[TzPostingFilter.InvoiceFID].GuidValue;
					invoices_list.Add(invoiceID);

					// invoices is not imported but related to the statement
					if (statements_list.Contains(invoiceID))
					{
						statements_list.Remove(invoiceID);
					}
				}

				// read and prepare
				dbm.Table = TzTable.Invoice;
				dbm.SelFlt = dbm.SelFlt.All;
				dbm.Criteria.Add(TzInvoiceFilter.InvoiceID, TzSQLOperator.In, invoices_list, true);
				TzDataTable invoices_delete_dt = null;
				error = dbm.dbSelectSplit(out invoices_delete_dt, invoices_list, false);
				if (error != TzCommandError.none)
					return error;
				foreach (TzDataRow invoiceRow in invoices_delete_dt.Rows)
				{
					error = AddError(invoiceErrors, new TzWarningItem(TzCommandError.warning_InvoiceTransactionMissing, invoiceRow));
					if (error != TzCommandError.none)
						return error;
				}

				#region delete statements

				// statement left in except list
				dbm.Table = TzTable.Transaction;
				// The statements still listed lose their postings, their transaction and the
				// invoice with the same ID.
				dbm.SelFlt = dbm.SelFlt.All;
				dbm.FrnFlt = dbm.FrnFlt.Empty;
				dbm.Criteria.Add(TzTransactionFilter.TransactionID, TzSQLOperator.In, statements_list, true);
				delTransactions_dt = null;
				error = dbm.dbSelectSplit(out delTransactions_dt, statements_list, false);
				if (error != TzCommandError.none)
					return error;

				// foreach Except statement, delete postings and update balance sheet from data
				foreach (TzDataRow tr_Row in delTransactions_dt.Rows)
				{
					error = DeletePostings(tr_Row, true);
					if (error != TzCommandError.none)
						return error;
				}

				// delete transactions
				dbm.Table = TzTable.Transaction;
				dbm.Criteria.Add(TzTransactionFilter.TransactionID, TzSQLOperator.In, statements_list, true);
				error = dbm.dbDeleteSplit(statements_list);
				if (error != TzCommandError.none)
					return error;

				// delete invoices
				dbm.Table = TzTable.Invoice;
				dbm.Criteria.Add(TzInvoiceFilter.InvoiceID, TzSQLOperator.In, statements_list, true);
				error = dbm.dbDeleteSplit(statements_list);
				if (error != TzCommandError.none)
					return error;

				#endregion

				// update balance
				error = balanceManager.UpdateBalance(dbm);
				if (error != TzCommandError.none)
					return error;
			}

			#endregion

			#region write NumRange

			// Decides each range's next CurrNum and writes it only when IsUpdated is set. CurrNum
			// at or below StartNum tries StartNum. A bounded range whose CurrNum is past StopNum
			// always updates and tries StartNum. Otherwise CurrNum itself is tried. In the last
			// two cases a result above StopNum is written as StopNum + 1, and a StopNum of
			// int.MaxValue counts as unbounded.
			foreach (TzTransactionNumberArray listNr in dictNumbers.Values)
			{
				// add NumRanges
				int nextNum = listNr.CurrNum;
				// begin with startnum
				if (nextNum <= listNr.StartNum)
				{
					int minNum = listNr.TryAdd(listNr.StartNum);
					if (minNum != listNr.StartNum)
					{
						listNr.IsUpdated = true;
						nextNum = minNum;
					}
				}
				else if (listNr.StopNum != int.MaxValue && nextNum > listNr.StopNum)
				{
					listNr.IsUpdated = true;
					int newTryNum = listNr.TryAdd(listNr.StartNum);
					if (newTryNum <= listNr.StopNum)
					{
						nextNum = newTryNum;
					}
					else
					{
						nextNum = listNr.StopNum + 1;
					}
				}
				else
				{
					// Example: with StartNum 1, StopNum 100 and CurrNum 50, TryAdd returning 50
					// leaves the range unchanged, returning 57 writes 57, and returning 130 writes
					// 101.
					int newNum = listNr.TryAdd(nextNum);
					if (newNum != nextNum)
					{
						listNr.IsUpdated = true;
						if (newNum <= listNr.StopNum)
						{
							nextNum = newNum;
						}
						else
						{
							nextNum = listNr.StopNum + 1;
						}
					}
				}

				// update numRange
				if (listNr.IsUpdated)
				{
					dbm.Table = TzTable.NumRange;
					// Only CurrNum is written, matched by the range ID.
					dbm.DataRow[TzNumRangeFilter.CurrNum].Value = nextNum;
					dbm.UpdFlt = dbm.UpdFlt.Empty | TzNumRangeFilter.CurrNum;
					dbm.Criteria.Add(TzNumRangeFilter.NumRangeID, TzSQLOperator.Equal, listNr.NumRangeID, true);
					int row_cnt = 0;
					error = dbm.dbUpdate(out row_cnt);
					if (error != TzCommandError.none)
						return error;
				}
			}

			#endregion

			#region write into client

			if (lookForInvoiceNumbers)
			{
				TzFilter filter = TzFilter.EmptyFilter | TzIsDefaultFilter.CurrFreeInvSlsNum |
					TzIsDefaultFilter.CurrFreeInvPurNum | TzIsDefaultFilter.CurrInvSlsNum | TzIsDefaultFilter.CurrInvPurNum;

				// The free number counters always come from Add of LastNum; the invoice counters
				// do so only for a local import and take MaxNum otherwise.
				parent.currSalesInvoiceFreeNum = salesInvoiceFreeNumbers.Add(salesInvoiceFreeNumbers.LastNum);
				parent.currPurchaseInvoiceFreeNum = purchaseInvoiceFreeNumbers.Add(purchaseInvoiceFreeNumbers.LastNum);
				parent.currSalesInvoiceNum = (parent.IsLocal) ? salesInvoiceNumbers.Add(salesInvoiceNumbers.LastNum) : salesInvoiceNumbers.MaxNum;
				parent.currPurchaseInvoiceNum = (parent.IsLocal) ? purchaseInvoiceNumbers.Add(purchaseInvoiceNumbers.LastNum) : purchaseInvoiceNumbers.MaxNum;

				dbm.Table = TzTable.IsDefault;
				dbm.DataRow[TzIsDefaultFilter.CurrInvSlsNum].Value = parent.currSalesInvoiceNum;
				dbm.DataRow[TzIsDefaultFilter.CurrInvPurNum].Value = parent.currPurchaseInvoiceNum;
				dbm.DataRow[TzIsDefaultFilter.CurrFreeInvSlsNum].Value = parent.currSalesInvoiceFreeNum;
				dbm.DataRow[TzIsDefaultFilter.CurrFreeInvPurNum].Value = parent.currPurchaseInvoiceFreeNum;

				dbm.UpdFlt = filter;
				dbm.Criteria.Add(TzIsDefaultFilter.ClientFID, TzSQLOperator.Equal, parent.clientID, true);
				error = dbm.dbUpdate();
				if (error != TzCommandError.none)
					return error;
			}

			#endregion

			#region update current balance sheets

			// Writes the balance changes built up during the import.
			error = balanceManager.UpdateBalance(dbm);
			if (error != TzCommandError.none)
				return error;

			#endregion

			#region write currency rates

			//	if current_client || update daily rates
			if ( parent.IsLocal && parent.updateDailyRate)
			{
				// read data from database per currency_fid
				foreach (int currID in currencyRates.Keys)
				{
					// Runs for local imports with updateDailyRate only. currencyRates maps a
					// currency ID to incoming rates by date and is consumed here, since matched
					// dates are removed from it.
					TzDataTable currRate_dt = null;
					dbm.Table = TzTable.CurrencyRate;
					dbm.SelFlt = dbm.SelFlt.All;
					dbm.Criteria.Add(TzCurrencyRateFilter.CurrencyFID, TzSQLOperator.Equal, currID, true);
					dbm.Order.Add(TzCurrencyRateFilter.DocDate, SortOrder.Ascending);
					error = dbm.dbSelect(out currRate_dt);
					if (error != TzCommandError.none)
						return error;

					// try to find (and insert) standardrate if not exists
					dbm.Table = TzTable.Currency;
					dbm.SelFlt = dbm.SelFlt.Empty | TzCurrencyFilter.StandardRate;
					dbm.Criteria.Add(TzCurrencyFilter.CurrencyID, TzSQLOperator.Equal, currID, true);
					TzDataTable currency_dt = null;
					error = dbm.dbSelect(out currency_dt);
					if (error != TzCommandError.none)
						return error;
					// When the currency row exists, a row with ID 0 carrying the standard rate at
					// the current fiscal year's begin is put in front. It is never inserted or
					// updated, because its ID is not -1 and its Tag stays null, so it serves only
					// as a comparison value in the collapse pass; if that pass drops it, ID 0
					// joins deleteRows.
					if (currency_dt.Rows.Count == 1)
					{
						// get the start date of the current fiscal year
						DateTime fiscalYearDate = parent.DateBegin;

						dbm.Table = TzTable.FiscalYear;
						dbm.SelFlt = dbm.SelFlt.Empty | TzFiscalYearFilter.DateBegin;
						dbm.Criteria.Add(TzFiscalYearFilter.FiscalYearID, TzSQLOperator.Equal, TZ_CI.FiscalYearID, true);
						TzDataTable fy_dt = null;
						error = dbm.dbSelect(out fy_dt);
						if (error != TzCommandError.none)
							return error;
						if (fy_dt.Rows.Count > 0)
						{
							fiscalYearDate = fy_dt.Rows[0][TzFiscalYearFilter.DateBegin].DateValue;
						}

						TzDataRow newCurrRow = currRate_dt.NewRow();
						newCurrRow.ID = 0;
						newCurrRow[TzCurrencyRateFilter.CurrencyFID].Value = currID;
						newCurrRow[TzCurrencyRateFilter.DocDate].Value = fiscalYearDate;
						newCurrRow[TzCurrencyRateFilter.TradeRate].Value = currency_dt.Rows[0][TzCurrencyFilter.StandardRate].Value;
						currRate_dt.Rows.Insert(0, newCurrRow);
					}

					// mark update/inserts
					foreach (TzDataRow currRow in currRate_dt.Rows)
					{
						// A stored row dated like an incoming rate takes that rate and keeps the
						// old one in Tag. The date leaves the map, so only unmatched dates become
						// new rows below.
						DateTime docDate = currRow[TzCurrencyRateFilter.DocDate].DateValue;

						Dictionary<DateTime, decimal> rates = currencyRates[currID];
						if (rates.ContainsKey(docDate))
						{
							currRow.Tag = currRow[TzCurrencyRateFilter.TradeRate].DecimalValue;
							currRow[TzCurrencyRateFilter.TradeRate].Value = rates[docDate];
							rates.Remove(docDate);
						}

					}
					foreach (DateTime docDate in currencyRates[currID].Keys)
					{
						decimal tradeRate = currencyRates[currID][docDate];
						TzDataRow newCurrRow = new TzDataRow(TzTable.CurrencyRate);
						newCurrRow[TzCurrencyRateFilter.CurrencyFID].Value = currID;
						newCurrRow[TzCurrencyRateFilter.DocDate].Value = docDate;
						newCurrRow[TzCurrencyRateFilter.TradeRate].Value = tradeRate;
						currRate_dt.Rows.Add(newCurrRow);
					}

					// After sorting, the collapse drops every row whose rate equals the rate of
					// the previous kept row. lastTradeRate starts at 0, so a first row with rate 0
					// is dropped too. Example: 1.10, 1.10, 1.20 keeps the first and third. Dropped
					// stored rows (ID not -1) are queued for deletion.
					currRate_dt.Rows.Sort(new CurrencyRateComparer());

					// mark deletes
					int j = 0;
					decimal lastTradeRate = 0;
					List<int> deleteRows = new List<int>();
					List<TzDataRow> UpdateChangeRows = new List<TzDataRow>();
					while (j < currRate_dt.Rows.Count)
					{
						TzDataRow currRow = currRate_dt.Rows[j];
						decimal tradeRate = currRow[TzCurrencyRateFilter.TradeRate].DecimalValue;
						if (tradeRate == lastTradeRate)
						{
							if (currRow.ID != -1)
							{
								deleteRows.Add(currRow.ID);
							}
							currRate_dt.Rows.RemoveAt(j);
						}
						else
						{
							UpdateChangeRows.Add(currRow);
							j++;
							lastTradeRate = tradeRate;
						}
					}

					#region upload DataRows

					// Rows with ID -1 are inserted. Stored rows are updated only when Tag holds an
					// old rate that differs from the new one, and others are left alone.
					// lastCurrencyRate keeps the table returned by the last insert or update.
					foreach (TzDataRow currRow in UpdateChangeRows)
					{
						dbm.DataRow = currRow;
						// set the current user
						dbm.DataRow[TzCurrencyRateFilter.ModUserID].Value = parent.userID;
						dbm.DataRow[TzCurrencyRateFilter.ModDate].Value = DateTime.Now;

						if (currRow.ID == -1)
						{
							// insert changed rate
							TzDataTable currDt = null;
							dbm.SelFlt = dbm.SelFlt.Empty | TzCurrencyRateFilter.DocDate;
							dbm.FrnFlt = dbm.FrnFlt.Empty | TzCurrencyRateFrnFilter.TradeRateHistoric;
							error = dbm.dbInsert(out currDt);
							if (error != TzCommandError.none)
								return error;

							lastCurrencyRate = currDt;
						}
						else if (currRow.Tag != null && (decimal)currRow.Tag != currRow[TzCurrencyRateFilter.TradeRate].DecimalValue)
						{
							// update changed rate
							TzDataTable currDt = null;
							dbm.SelFlt = dbm.SelFlt.Empty | TzCurrencyRateFilter.DocDate;
							dbm.FrnFlt = dbm.FrnFlt.Empty | TzCurrencyRateFrnFilter.TradeRateHistoric;
							dbm.UpdFlt = dbm.UpdFlt.Empty | TzCurrencyRateFilter.TradeRate;
							dbm.Criteria.Add(TzCurrencyRateFilter.CurrencyRateID, TzSQLOperator.Equal, currRow.ID, true);
							error = dbm.dbUpdate(out currDt);
							if (error != TzCommandError.none)
								return error;

							lastCurrencyRate = currDt;
						}
					}
					if (deleteRows.Count > 0)
					{
						// delete data with ids
						dbm.Table = TzTable.CurrencyRate;
						dbm.Criteria.Add(TzCurrencyRateFilter.CurrencyRateID, TzSQLOperator.In, deleteRows, true);
						error = dbm.dbDelete();
						if (error != TzCommandError.none)
							return error;
					}

					#endregion

				}
			}

			#endregion

			#region write statistics

			// Statistics are produced only for a non-local import; Tables.Add needs the name
			// StatisticsBalance to be free in ds_out.
			if (!parent.IsLocal)
			{
				// balance sheet plus client, fiscalyear, balancesheet
				DataTable bst = TZ_CI.ds_out.Tables.Add("StatisticsBalance");
				bst.Columns.Add("accountCode", typeof(string));
				bst.Columns.Add("accountName", typeof(string));
				bst.Columns.Add("debit", typeof(decimal));
				bst.Columns.Add("credit", typeof(decimal));
				bst.Columns.Add("numDebit", typeof(int));
				bst.Columns.Add("numCredit", typeof(int));

				#region write calculations into statistics (datatable)

				// Only entries with a changed debit or credit are kept, then sorted.
				List<BalanceManager.Data> balanceList = new List<BalanceManager.Data>();
				foreach (BalanceManager.Data dat in balanceManager)
				{
					if (dat.ChangedAmountDebit != 0 || dat.ChangedAmountCredit != 0)
					{
						balanceList.Add(dat);
					}
				}
				balanceList.Sort();

				BalanceManager.Data lastData = new BalanceManager.Data();
				DataRow balanceRow = null;
				// Consecutive entries of one account share a row. For assets and liabilities the
				// later entry's values replace the earlier ones; for other types they are summed.
				// Example: two expense entries with debits 100 and 50 give 150, and their debit
				// counts are added. Entries of one account merge only when the sort puts them next
				// to each other.
				foreach (BalanceManager.Data dat in balanceList)
				{
					if (lastData.accountFID == dat.accountFID)
					{
						// group-by account
						if (dat.accTypeFID == (int)TzAccountType.Assets || dat.accTypeFID == (int)TzAccountType.Liabilities)
						{
							// do not group
							balanceRow["debit"] = dat.ChangedAmountDebit;
							balanceRow["credit"] = dat.ChangedAmountCredit;
							balanceRow["numDebit"] = dat.ChangedNumDebit;
							balanceRow["numCredit"] = dat.ChangedNumCredit;
						}
						else
						{
							balanceRow["debit"] = (decimal)balanceRow["debit"] + dat.ChangedAmountDebit;
							balanceRow["credit"] = (decimal)balanceRow["credit"] + dat.ChangedAmountCredit;
							balanceRow["numDebit"] = (int)balanceRow["numDebit"] + dat.ChangedNumDebit;
							balanceRow["numCredit"] = (int)balanceRow["numCredit"] + dat.ChangedNumCredit;
						}
					}
					else
					{
						// first row of a account
						balanceRow = bst.NewRow();
						balanceRow["accountCode"] = dat.accCode;
						balanceRow["accountName"] = dat.accName;
						balanceRow["debit"] = dat.ChangedAmountDebit;
						balanceRow["credit"] = dat.ChangedAmountCredit;
						balanceRow["numDebit"] = dat.ChangedNumDebit;
						balanceRow["numCredit"] = dat.ChangedNumCredit;
						bst.Rows.Add(balanceRow);
					}
					lastData = dat;
				}

				#endregion

				#region add import statistics (datatable)

				// The Statistics table must already exist in ds_out with a row, and the four new
				// columns must not exist yet; the counters go into row 0.
				DataTable statistics_dt = TZ_CI.ds_out.Tables["Statistics"];
				statistics_dt.Columns.Add("transactionNew", typeof(int));
				statistics_dt.Columns.Add("transactionChanged", typeof(int));
				statistics_dt.Columns.Add("invoiceNew", typeof(int));
				statistics_dt.Columns.Add("invoiceChanged", typeof(int));

				statistics_dt.Rows[0]["transactionNew"] = transactionNewCount;
				statistics_dt.Rows[0]["transactionChanged"] = transactionChangedCount;
				statistics_dt.Rows[0]["invoiceNew"] = invoiceNewCount;
				statistics_dt.Rows[0]["invoiceChanged"] = invoiceChangedCount;
				#endregion
			}

			#endregion

			return error;
		}

		#endregion
	}

	#endregion
}
