/*
 * Builds the VAT control report. For each VAT code of the client's VAT period, it sums the booked
 * net and VAT amounts of matching postings per account group, recomputes the VAT from each
 * posting's amount, and stores the gap between booked and computed VAT. CreateFilter seeds the
 * filter row with period dates and a withDetails flag, and GetFilter adds that flag to stored
 * filters that lack it. The data builders then fill m_dataMember with summary rows. When
 * withDetails is set, they also fill a detail table of single postings, linked by vatRel and
 * accountRel. When the client's WebAccess flag (isSwissRounded) is set, invoice balances scale or
 * replace posting amounts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Windows.Forms;

using IxtaVik;


namespace JalraRex
{
	#region TzVATControlReport

	/// <summary>
	/// Summary description for TzVATControl.
	/// </summary>
	class TzVATControlReport : TzGLReport
	{
		/// <summary>
		/// Fixed report kind for this class; it has no setter.
		/// </summary>
		internal override TzReportType Type
		{
			get
			{
				return TzReportType.VATControl;
			}
		}

		/// <summary>
		/// Create report filter
		/// </summary>
		/// <param name="TZ_CI">client info</param>
		/// <returns>zero if successful, otherwise greater than zero</returns>
		internal override TzCommandError CreateFilter(TzNetClient TZ_CI)
		{
			// Rows[0] of m_reportFilter is written below, so the base filter must already hold a
			// row. Any base error is returned before the table is changed.
			TzCommandError err = base.CreateFilter(TZ_CI);
			if (err != TzCommandError.NoError)
			{
				return err;
			}

			// fill with current period
			DateTime from = DateTime.Now;
			DateTime until = DateTime.Now;
			// from and until are ref arguments, so the Now values are only starting values. If
			// GetDates fails, the method returns before the columns are added.
			err = SQLTransaction.GetDates(TZ_CI, ref from, ref until);
			if (err != TzCommandError.NoError)
			{
				return err;
			}

			// These three column names are the contract read by both data builders through
			// m_reportFilter.Rows[0].
			m_reportFilter.Columns.Add("dateFrom", typeof(DateTime));
			m_reportFilter.Columns.Add("dateUntil", typeof(DateTime));
			m_reportFilter.Columns.Add("withDetails", typeof(bool));

			DataRow newRow = m_reportFilter.Rows[0];
			newRow["dateFrom"] = from;
			newRow["dateUntil"] = until;
			// The detail table stays empty unless the user turns this flag on.
			newRow["withDetails"] = false;

			return TzCommandError.NoError;
		}

		/// <summary>
		/// Set report filter
		/// </summary>
		/// <param name="TZ_CI">client info</param>
		/// <param name="dtFilter">the data table which contains filter records</param>
		/// <returns></returns>
		internal override TzCommandError GetFilter(TzNetClient TZ_CI, DataTable dtFilter)
		{
			// The base call loads the stored filter into m_reportFilter; its error is returned
			// unchanged.
			TzCommandError err = base.GetFilter(TZ_CI, dtFilter);

			if (err != TzCommandError.NoError)
			{
				return err;
			}

			// correction for old reports
			if (!m_reportFilter.Columns.Contains("withDetails"))
				m_reportFilter.Columns.Add("withDetails", typeof(bool));

			// A filter saved without withDetails now has the column, but with DBNull in its row.
			// The data builders therefore treat DBNull as false.
			return err;
		}

		/// <summary>
		/// Create report data
		/// </summary>
		/// <param name="TZ_CI">client info</param>
		/// <returns>zero if successful, otherwise greater than zero</returns>
		internal override TzCommandError GetDataMember(TzNetClient TZ_CI)
		{
			// Report data always comes from the single-query builder; GetDataMemberNewApproach is
			// not reached from this method.
			return GetDataMemberOldApproach(TZ_CI);
		}

		/// <summary>
		/// Create report data
		/// </summary>
		/// <param name="TZ_CI">client info</param>
		/// <returns>zero if successful, otherwise greater than zero</returns>
		internal TzCommandError GetDataMemberOldApproach(TzNetClient TZ_CI)
		{
			// select client data
			TzCommandError err = TzCommandError.NoError;
			// One manager serves every select below. Each select sets Table, filters and criteria
			// before calling dbSelect.
			TzDBManager dbmgr = new TzDBManager(TZ_CI, false);

			// select client detail
			TzDataTable dtClient = null;
			dbmgr.Table = TzTable.Client;
			dbmgr.SelFlt = dbmgr.SelFlt.Empty | TzClientFilter.WebAccess;
			dbmgr.Criteria.Add(TzClientFilter.ClientID, TzSQLOperator.Equal, TZ_CI.ClientID, true);

			err = dbmgr.dbSelect(out dtClient);
			if (err != TzCommandError.NoError)
				return err;

			// The client's WebAccess flag drives every isSwissRounded branch: the extra invoice
			// columns, the date criteria, and the invoice-based rows and scaling. Rows[0] requires
			// the client row to exist.
			bool isSwissRounded = dtClient.Rows[0][TzClientFilter.WebAccess].BooleanValue;

			// select vat accounts
			DataTable dtAccountVat = null;
			dbmgr.Table = TzTable.GLAccountVat;
			dbmgr.SelFlt = dbmgr.SelFlt.Empty | TzVATFilter.AccountVatID | TzVATFilter.OrderNum;
			dbmgr.FrnFlt = dbmgr.FrnFlt.Empty | TzVATFrnFilter.Code | TzVATFrnFilter.Text | TzVATFrnFilter.Percent | TzVATFrnFilter.Quote | TzVATFrnFilter.IsInputTax;
			dbmgr.Criteria.Add(TzVATFilter.ClientID, TzSQLOperator.Equal, TZ_CI.ClientID, true);
			dbmgr.Criteria.Add(TzVATFrnFilter.VatPeriodFID, TzSQLOperator.Equal, TZ_CI.VatPeriodID, true);
			// The code's period and rate are those of the VAT period the parameter gives, as the other VAT selections set it.
			dbmgr.SetParam(TzFieldParam.Language, TZ_CI.VatPeriodID);
			// Ordering by OrderNum fixes the order in which VAT codes are processed, and so the
			// order in which their summary rows are appended.
			dbmgr.Order.Add(TzVATFilter.OrderNum);

			err = dbmgr.dbSelect(out dtAccountVat);
			if (err != TzCommandError.NoError)
				return err;

			// select currencies
			DataTable dtCurrency = null;
			dbmgr.Table = TzTable.Currency;
			dbmgr.SelFlt = dbmgr.SelFlt.Empty | TzCurrencyFilter.CurrencyID | TzCurrencyFilter.Currency | TzCurrencyFilter.Unit;
			dbmgr.Criteria.Add(TzCurrencyFilter.ClientID, TzSQLOperator.Equal, TZ_CI.ClientID, true);
			// Currency rows are looked up by currencyID later to get the unit used when deriving
			// an exchange rate.
			err = dbmgr.dbSelect(out dtCurrency);
			if (err != TzCommandError.NoError)
				return err;

			// fill with vat account IDs
			List<int> arrVatFID = new List<int>();
			// The distinct VAT IDs feed an IN criterion on the posting query. Contains drops
			// repeats, so vatID rows 3, 5, 3 give the list [3, 5].
			foreach (DataRow row in dtAccountVat.Rows)
			{
				if (arrVatFID.Contains((int)row["vatID"]) == false)
				{
					arrVatFID.Add((int)row["vatID"]);
				}
			}

			DateTime dateFrom = (DateTime)m_reportFilter.Rows[0]["dateFrom"];
			DateTime dateUntil = (DateTime)m_reportFilter.Rows[0]["dateUntil"];
			// DBNull, as found in filters completed by GetFilter, counts as false.
			bool withDetails = !Convert.IsDBNull(m_reportFilter.Rows[0]["withDetails"]) && (bool)m_reportFilter.Rows[0]["withDetails"];

			// create return table
			m_dataMember = new DataTable("VATControl");
			m_dataMember.Columns.Add("accountCode", typeof(string));
			// t_gl_account.code, CHAR(17)
			m_dataMember.Columns.Add("accountName", typeof(string));
			// t_gl_account.text, CHAR(37)
			m_dataMember.Columns.Add("vatRel", typeof(int));
			m_dataMember.Columns.Add("accountRel", typeof(int));
			m_dataMember.Columns.Add("vatCode", typeof(string));
			m_dataMember.Columns.Add("vatPercent", typeof(decimal));
			m_dataMember.Columns.Add("vatQuote", typeof(decimal));
			m_dataMember.Columns.Add("amount", typeof(decimal));
			// t_gl_posting.amount
			m_dataMember.Columns.Add("vatAmount", typeof(decimal));
			// t_gl_posting.vatAmount
			m_dataMember.Columns.Add("currencyCode", typeof(string));
			m_dataMember.Columns.Add("exchangeRate", typeof(decimal));
			m_dataMember.Columns.Add("vatCalculatedAmount", typeof(decimal));
			// calculatedVatAmount
			m_dataMember.Columns.Add("difference", typeof(decimal));
			// t_gl_posting.vatAmount - calculatedVatAmount
			m_dataMember.Columns.Add("fcAmount", typeof(decimal));
			// t_gl_posting.fcAmount
			m_dataMember.Columns.Add("vatFcAmount", typeof(decimal));
			// t_gl_posting.vatFcAmount
			m_dataMember.Columns.Add("vatCalculatedFcAmount", typeof(decimal));
			// fcDifference is filled only at the end, as calculated FC VAT minus booked FC VAT.
			m_dataMember.Columns.Add("fcDifference", typeof(decimal));
			// t_gl_posting.vatFcAmount - calculatedVatAmount
			m_dataMember.Columns.Add("isInputTax", typeof(bool));
			// is input tax?

			// select postings
			TzFilter selFlt = TzFilter.EmptyFilter
				| TzPostingFilter.Amount
				| TzPostingFilter.VatPostingFID
				| TzPostingFilter.FcAmount
				| TzPostingFilter.VatFcAmount
				| TzPostingFilter.IsDebit
				| TzPostingFilter.DocNum
				| TzPostingFilter.InvoiceNum
				| TzPostingFilter.Discount
				| TzPostingFilter.IsCash
				| TzPostingFilter.ContraAccount
				| TzPostingFilter.ClosingTransferID
				| TzPostingFilter.ContraAccountFID
				| TzPostingFilter.ExchangeRate
				| TzPostingFilter.VATAmount | TzPostingFilter.VATPercent | TzPostingFilter.VATQuote;

			TzFilter frnFlt = TzFilter.EmptyFilter
				| TzPostingFrnFilter.VatFID
				| TzPostingFrnFilter.AccountCode
				| TzPostingFrnFilter.AccountFID
				| TzPostingFrnFilter.DocDate
				| TzPostingFrnFilter.DocNum
				| TzPostingFrnFilter.Currency
				| TzPostingFrnFilter.AccountName
				| TzPostingFrnFilter.InvoiceNum
				| TzPostingFrnFilter.PersonNotDistinct
				| TzPostingFrnFilter.PersonRoleFID
				| TzPostingFrnFilter.Sapf
				| TzPostingFrnFilter.CurrencyFID;

			// These invoice columns are requested only when the flag is set. They supply the
			// balances for the scaling step and the fields used in the grouped date criteria.
			if (isSwissRounded)
				frnFlt = frnFlt
					| TzPostingFrnFilter.ExchangeRate
					| TzPostingFrnFilter.InvoiceCustomBalance
					| TzPostingFrnFilter.CustomPostingDate
					| TzPostingFrnFilter.InvoicePeriodBalance
					| TzPostingFrnFilter.InvoiceAmountLC;

			// The detail table's schema is built from the same filters as the query, so ImportRow
			// can copy matching columns by name. The two extra columns hold per-posting recomputed
			// VAT.
			DataTable dtPosting = (new TzDataRow(TzTable.Posting)).CreateTableSchema(TzFilter.EmptyFilter | selFlt | frnFlt);
			dtPosting.Columns.Add("vatAmountCalculated", typeof(decimal));
			dtPosting.Columns.Add("postVatFcCalculated", typeof(decimal));

			// select posting-list with available filters
			TzDBDataViewManager dbView = null;
			// The data view holds the user's posting-list criteria; FillDBManagerCriteria copies
			// them into the posting query below.
			err = TzDBDataViewManager.GetInstance(TZ_CI, TzDataViewEnum.OldGLPosting, ref dbView);
			if (err != TzCommandError.NoError)
				return err;

			// select current fiscal year
			TzDataTable dtFiscalYearCurrent = null;
			dbmgr.Table = TzTable.FiscalYear;
			// TopValue 1 with ascending From returns the fiscal year with the earliest start date.
			// Its From is the cut-off (ade_from) for the invoice postings loaded later.
			dbmgr.TopValue = 1;
			dbmgr.SelFlt = dbmgr.SelFlt.Empty | TzFiscalYearFilter.From;
			dbmgr.Criteria.Add(TzFiscalYearFilter.ClientID, TzSQLOperator.Equal, TZ_CI.ClientID, true);
			dbmgr.Order.Add(TzFiscalYearFilter.From, SortOrder.Ascending);

			err = dbmgr.dbSelect(out dtFiscalYearCurrent);
			if (err != TzCommandError.NoError)
				return err;

			// select all fiscal years
			DataTable dtFiscalYears = null;
			// The IDFY values of this select become the FYIDFY IN list of the posting query.
			dbmgr.Table = TzTable.FiscalYear;
			dbmgr.SelFlt = dbmgr.SelFlt.Empty | TzFiscalYearFilter.IDFY;
			dbmgr.Criteria.Add(TzFiscalYearFilter.ClientID, TzSQLOperator.Equal, TZ_CI.ClientID, true);
			dbmgr.Order.Add(TzFiscalYearFilter.From, SortOrder.Ascending);

			err = dbmgr.dbSelect(out dtFiscalYears);
			if (err != TzCommandError.NoError)
				return err;

			// Reset clears the settings left by the fiscal year selects. The view's criteria are
			// added after it, and the VAT, fiscal year and date criteria then extend them.
			dbmgr.Reset();
			dbmgr.Table = TzTable.Posting;
			dbView.FillDBManagerCriteria(dbmgr);
			dbmgr.SelFlt = dbmgr.SelFlt.Empty | selFlt;

			/// user has user-defined or other type of filter
			dbmgr.FrnFlt = dbmgr.FrnFlt.Empty | frnFlt;
			// Only postings booked on this period's VAT codes and in the selected fiscal years
			// qualify.
			dbmgr.Criteria.Add(TzPostingFilter.VatPostingFID, TzSQLOperator.In, arrVatFID, true);
			dbmgr.Criteria.Add(TzPostingFrnFilter.FYIDFY, TzSQLOperator.In, SQLTransaction.TableColumnToArray(dtFiscalYears, TzFiscalYearFilter.IDFY), true);

			// Without the flag, only postings whose document date lies within the filter range
			// qualify.
			if (isSwissRounded == false)
			{
				dbmgr.Criteria.Add(TzPostingFrnFilter.DocDate, TzSQLOperator.GreaterEqual, dateFrom, true);
				dbmgr.Criteria.Add(TzPostingFrnFilter.DocDate, TzSQLOperator.LessEqual, dateUntil, true);
			}
			else
			{
				// The grouping reads as (DocDate in range AND (ExchangeRate = 0 OR ExchangeRate ≠
				// InvoiceAmountLC)) OR CustomPostingDate ≠ InvoiceAmountLC. Rows outside the date
				// range can therefore be returned; the scaling step handles them through
				// invoicePeriodBalance.
				dbmgr.Criteria.BeginGroup();
				dbmgr.Criteria.BeginGroup();
				dbmgr.Criteria.Add(TzPostingFrnFilter.DocDate, TzSQLOperator.GreaterEqual, dateFrom, true);
				dbmgr.Criteria.Add(TzPostingFrnFilter.DocDate, TzSQLOperator.LessEqual, dateUntil, true);
				dbmgr.Criteria.BeginGroup();
				dbmgr.Criteria.Add(TzPostingFrnFilter.ExchangeRate, TzSQLOperator.Equal, 0, true);
				dbmgr.Criteria.GroupOperator(TzSQLGroupOperator.Or);
				dbmgr.Criteria.Add(TzPostingFrnFilter.ExchangeRate, TzSQLOperator.NotEqual, TzPostingFrnFilter.InvoiceAmountLC, true);
				dbmgr.Criteria.EndGroup();
				dbmgr.Criteria.EndGroup();
				dbmgr.Criteria.GroupOperator(TzSQLGroupOperator.Or);
				dbmgr.Criteria.Add(TzPostingFrnFilter.CustomPostingDate, TzSQLOperator.NotEqual, TzPostingFrnFilter.InvoiceAmountLC, true);
				dbmgr.Criteria.EndGroup();
			}

			// get invoice's custom balance and period balance (value set in UI)
			dbmgr.Order.Reset();
			// No order is set, because rows are sorted later per VAT code by DataTable.Select. The
			// three date parameters give the as-at and range dates for the computed fields.
			dbmgr.SetParam(TzFieldParam.AsAtDate, dateUntil);
			dbmgr.SetParam(TzFieldParam.DateFrom, dateFrom);
			dbmgr.SetParam(TzFieldParam.DateUntil, dateUntil);
			DataTable dtPostingTmp = null;
			err = dbmgr.dbSelect(out dtPostingTmp);
			if (err != TzCommandError.NoError)
				return err;

			// The valued balance columns are dropped, and the NoValuation columns take their
			// names. The scaling step below then reads balances without valuation under the usual
			// names.
			if (isSwissRounded)
			{
				dtPostingTmp.Columns.Remove("invoiceCustomBalance");
				dtPostingTmp.Columns.Remove("invoicePeriodBalance");
				dtPostingTmp.Columns["invoiceCustomBalanceNoValuation"].ColumnName = "invoiceCustomBalance";
				dtPostingTmp.Columns["invoicePeriodBalanceNoValuation"].ColumnName = "invoicePeriodBalance";
			}

			// This map is built only once, on the first VAT row when the flag is set, and is
			// reused for every later VAT code. It is keyed by VatAccountFID.
			Dictionary<int, List<TzDataRow>> InvoiceData = null;

			foreach (DataRow vat in dtAccountVat.Rows)
			{
				// get vat data
				int vatID = (int)vat["vatID"];
				bool isInputTax = (bool)vat["isInputTax"];
				Dictionary<int, Dictionary<decimal, DataRow>> data = new Dictionary<int, Dictionary<decimal, DataRow>>();
				Dictionary<int, DataRow> currencies = new Dictionary<int, DataRow>();
				DataRow account = null;

				if (isSwissRounded)
				{
					// Only postings whose calculated custom posting date falls before this date
					// are loaded into InvoiceData.
					DateTime ade_from = dtFiscalYearCurrent.Rows[0][TzFiscalYearFilter.From].DateValue; // start of fiscal year

					// The query keeps postings dated in the range, with a calculated custom
					// posting date before ade_from, a non-empty ClosingTransferID and a VAT
					// account of this period. Ordering by ClosingTransferID keeps rows of one
					// transfer adjacent, which the grouping loop relies on.
					if (InvoiceData == null)
					{
						InvoiceData = new Dictionary<int, List<TzDataRow>>();

						// select all postings that will influence the result as rows
						TzDataTable dtvv = null;

						dbmgr.Table = TzTable.Posting;
						dbmgr.SelFlt = dbmgr.SelFlt = dbmgr.SelFlt.Empty | selFlt;
						dbmgr.FrnFlt = dbmgr.FrnFlt.Empty |
							frnFlt
							| TzPostingFrnFilter.InvoiceAmount
							| TzPostingFrnFilter.Reference
							| TzPostingFrnFilter.InvoiceAmountFC
							| TzPostingFrnFilter.Text
							| TzPostingFrnFilter.CalculatedCustomPostingDate
							| TzPostingFrnFilter.Sapf
							| TzPostingFrnFilter.VatAccountFID
							| TzPostingFrnFilter.Currency;

						dbmgr.Criteria.Add(TzPostingFrnFilter.DocDate, TzSQLOperator.GreaterEqual, dateFrom, true);
						dbmgr.Criteria.Add(TzPostingFrnFilter.DocDate, TzSQLOperator.LessEqual, dateUntil, true);
						dbmgr.Criteria.Add(TzPostingFrnFilter.CalculatedCustomPostingDate, TzSQLOperator.Less, ade_from, true);
						dbmgr.Criteria.Add(TzPostingFilter.ClosingTransferID, TzSQLOperator.NotEqual, Guid.Empty, true);
						dbmgr.Criteria.Add(TzPostingFrnFilter.CustomPostingDate, TzSQLOperator.NotEqual, TzPostingFrnFilter.InvoiceAmountLC, true);
						dbmgr.Criteria.Add(TzPostingFrnFilter.VatAccountFID, TzSQLOperator.In, arrVatFID, true);

						dbmgr.Criteria.Add(TzPostingFrnFilter.NoTaxCode, TzSQLOperator.Equal, false, true);
						dbmgr.Criteria.Add(TzPostingFrnFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID, true);

						dbmgr.SetParam(TzFieldParam.AsAtDate, dateUntil);
						dbmgr.SetParam(TzFieldParam.DateFrom, dateFrom);
						dbmgr.SetParam(TzFieldParam.DateUntil, dateUntil);

						dbmgr.Order.Add(TzPostingFilter.ClosingTransferID);

						// dbSelectDistinct removes repeated result rows before they are grouped.
						err = dbmgr.dbSelectDistinct(out dtvv);
						if (err != TzCommandError.NoError)
							return err;

						// Rows keep the query's ClosingTransferID order inside each VAT account's
						// list.
						foreach (TzDataRow rpost in dtvv.Rows)
						{
							if (InvoiceData.ContainsKey(rpost[TzPostingFrnFilter.VatAccountFID].IntValue) == false)
							{
								InvoiceData.Add(
									rpost[TzPostingFrnFilter.VatAccountFID].IntValue,
									new List<TzDataRow>());
							}

							InvoiceData[rpost[TzPostingFrnFilter.VatAccountFID].IntValue].Add(rpost);
						}
					}

					decimal rate = (decimal)vat["rate"];
					decimal quote = (decimal)vat["quote"];
					string vatCode = vat["code"].ToString();
					Guid vatClearID = Guid.Empty;

					// A VAT code with no invoice postings gets an empty list, so no synthetic rows
					// are added for it.
					List<TzDataRow> invoicePostings = new List<TzDataRow>();
					if (InvoiceData.ContainsKey(vatID))
					{
						invoicePostings = InvoiceData[vatID];
					}

					// One synthetic row is made per run of equal ClosingTransferID. vatClearID
					// starts as Guid.Empty, and the query excludes empty IDs, so the first row
					// always opens a run. For example, IDs A, A, B give two rows.
					foreach (TzDataRow r in invoicePostings)
					{
						if (vatClearID != r[TzPostingFilter.ClosingTransferID].GuidValue)
						{
							vatClearID = r[TzPostingFilter.ClosingTransferID].GuidValue;

							System.Data.DataRow docRow = dtPostingTmp.NewRow();
							#region copied posting values

							// accountFID -1 and an empty accountCode put all synthetic rows of a
							// VAT code into one summary group. The empty code also sorts them
							// ahead of rows with non-empty codes.
							docRow["accountFID"] = -1; // need temp ID
							docRow["accountCode"] = string.Empty;

							docRow["invoiceNum"] = r[TzPostingFrnFilter.InvoiceNum].Value;
							docRow["text"] = r[TzPostingFrnFilter.Text].Value;

							docRow["currencyCode"] = r[TzPostingFrnFilter.Currency].Value;
							docRow["currencyFID"] = r[TzPostingFrnFilter.CurrencyFID].Value;
							docRow["exchangeRate"] = r[TzPostingFilter.ExchangeRate].Value;

							docRow["vatFID"] = vatID;

							// The document date is the calculated custom posting date. The scaling
							// step compares it with the range to choose between period balance and
							// custom balance.
							docRow["docDate"] = r[TzPostingFrnFilter.CalculatedCustomPostingDate].DateValue;
							docRow["invoiceAmount"] = r[TzPostingFrnFilter.InvoiceAmountLC].Value;

							docRow["invoicePeriodBalance"] = r[TzPostingFrnFilter.InvoicePeriodBalance].Value;

							// calc here
							decimal amount = r[TzPostingFrnFilter.InvoiceAmountLC].DecimalValue;
							decimal fcAmount = r[TzPostingFrnFilter.InvoiceAmountFC].DecimalValue;

							decimal vatAmount = 0;
							decimal vatfcAmount = 0;

							if (rate != 100)
							{
								TzFormat.CalcVATAmount(amount, rate, quote, true, TZ_CI.isVATSwissRounded, ref amount, ref vatAmount);
								TzFormat.CalcVATAmount(fcAmount, rate, quote, true, TZ_CI.isVATSwissRounded, ref fcAmount, ref vatfcAmount);
							}
							else
							{
								vatAmount = amount;
								vatfcAmount = fcAmount;
							}

							docRow["amount"] = amount;
							docRow["fcAmount"] = fcAmount;
							docRow["vatFcAmount"] = vatfcAmount;
							docRow["vatAmount"] = vatAmount;
							docRow["vatPercent"] = rate;
							docRow["vatQuote"] = quote;
							docRow["vatCode"] = vatCode;

							// isDebit is false only when Sapf equals 2.
							docRow["isDebit"] = !(r[TzPostingFrnFilter.Sapf].IntValue == 2);

							// The insert position does not decide the final order, because the
							// Select below sorts the rows again.
							dtPostingTmp.Rows.InsertAt(docRow, 0);

							#endregion
						}
					}
				}

				// Rows of this VAT code, synthetic ones included, are taken in account, date and
				// number order. The accountFID counter restarts at 1 for every VAT code, so
				// accountRel is unique only together with vatRel.
				DataRow[] currentPostings = dtPostingTmp.Select("vatFID = " + vatID, "accountCode, docDate, docNum");
				int accountFID = 1;
				foreach (DataRow current in currentPostings)
				{
					#region Adjust values if invoice payment exists
					// Rows with an invoice are scaled by the share of the invoice already settled.
					// Rows dated outside the range use invoicePeriodBalance, and rows inside use
					// invoiceCustomBalance; the two date tests exclude each other.
					if (isSwissRounded)
					{
						if (Convert.IsDBNull(current["invoiceAmount"]) == false &&
							(
								((DateTime)current["docDate"] < dateFrom || (DateTime)current["docDate"] > dateUntil)
							))
						{
							if ((decimal)current["invoiceAmount"] != 0 &&
								(decimal)current["invoicePeriodBalance"] != 0 &&
								(decimal)current["invoicePeriodBalance"] != (decimal)current["invoiceAmount"])
							{
								// For example, invoiceAmount 1000 and invoicePeriodBalance 400
								// give quot_prev 0.6, so amount 500 becomes 300. A zero balance
								// (factor 1), a balance equal to the invoice (factor 0) and a zero
								// invoice amount (division by zero) are all skipped.
								decimal quot_prev = 1 - (decimal)current["invoicePeriodBalance"] / (decimal)current["invoiceAmount"];
								current["amount"] = quot_prev * (decimal)current["amount"];
								current["vatAmount"] = quot_prev * (decimal)current["vatAmount"];

								current["fcAmount"] = quot_prev * (decimal)current["fcAmount"];
								current["vatFcAmount"] = quot_prev * (decimal)current["vatFcAmount"];
							}
						}

						if (Convert.IsDBNull(current["invoiceAmount"]) == false &&
					(
						((DateTime)current["docDate"] >= dateFrom && (DateTime)current["docDate"] <= dateUntil)
					))
						{
							if ((decimal)current["invoiceAmount"] != 0 &&
								(decimal)current["invoiceCustomBalance"] != 0 &&
								(decimal)current["invoiceCustomBalance"] != (decimal)current["invoiceAmount"])
							{
								// The same factor, using the custom balance: invoiceAmount 800 and
								// invoiceCustomBalance 200 give 0.75 to apply to all four amounts.
								decimal quot_current = 1 - (decimal)current["invoiceCustomBalance"] / (decimal)current["invoiceAmount"];
								current["amount"] = quot_current * (decimal)current["amount"];
								current["vatAmount"] = quot_current * (decimal)current["vatAmount"];

								current["fcAmount"] = quot_current * (decimal)current["fcAmount"];
								current["vatFcAmount"] = quot_current * (decimal)current["vatFcAmount"];
							}
						}


					}
					#endregion

					// check if account exists
					if (data.ContainsKey((int)current["accountFID"]) == false ||
						data[(int)current["accountFID"]].ContainsKey((decimal)current["vatPercent"]) == false)
					{
						Dictionary<decimal, DataRow> account2 = null;
						if (!data.TryGetValue((int)current["accountFID"], out account2))
						{
							account2 = new Dictionary<decimal, DataRow>();
							data.Add((int)current["accountFID"], account2);
						}


						// A new summary row takes its descriptive values from the group's first
						// posting. The VAT code comes from the VAT row, and the exchange rate
						// starts at 1.
						account = m_dataMember.NewRow();

						// set data
						account["accountCode"] = current["accountCode"];
						account["accountName"] = current["accountName"];
						account["vatCode"] = vat["code"];
						account["vatPercent"] = current["vatPercent"];
						account["vatQuote"] = current["vatQuote"];
						account["vatRel"] = current["vatFID"];
						account["currencyCode"] = current["currencyCode"];
						account["exchangeRate"] = 1;

						// initiate values
						account["amount"] = 0;
						account["vatAmount"] = 0;
						account["vatCalculatedAmount"] = 0;

						account["fcAmount"] = 0;
						account["vatFcAmount"] = 0;
						account["vatCalculatedFcAmount"] = 0;

						account["isInputTax"] = isInputTax;
						account2.Add((decimal)current["vatPercent"], account);

						// The posting's accountFID is replaced with the next sequential ID, so its
						// detail copy links to this summary row. The first group of a VAT code
						// gets 1, the next new group gets 2.
						current["accountFID"] = accountFID++;
						account["accountRel"] = current["accountFID"];

						// The currency of the group's first posting is kept for the rate
						// calculation. The Select(...)[0] index requires that currencyFID to exist
						// in dtCurrency.
						if (!currencies.ContainsKey((int)current["accountFID"]))
							currencies.Add((int)current["accountFID"], dtCurrency.Select("currencyID = " + current["currencyFID"])[0]);

						m_dataMember.Rows.Add(account);
					}
					else
					{
						// For a group already seen, the posting takes the group's relation ID, so
						// all detail rows of one group share one accountRel.
						account = data[(int)current["accountFID"]][(decimal)current["vatPercent"]];

						// set account rel-ID
						current["accountFID"] = account["accountRel"];
					}
					// calculate values
					int operation = 1;
					if (Convert.ToBoolean(current["isDebit"])) operation = -1;
					if (isInputTax) operation = operation * -1;

					account["amount"] = (decimal)account["amount"] + (decimal)current["amount"] * operation;
					// Booked VAT is rounded to two places after each addition; the net amount is
					// summed unrounded.
					account["vatAmount"] = Math.Round((decimal)account["vatAmount"] + (decimal)current["vatAmount"] * operation, 2);

					account["fcAmount"] = (decimal)account["fcAmount"] + (decimal)current["fcAmount"] * operation;
					account["vatFcAmount"] = Math.Round((decimal)account["vatFcAmount"] + (decimal)current["vatFcAmount"] * operation, 2);

					// The expected VAT is recomputed from the signed amount of each posting. It is
					// rounded per posting before summing, so the total matches a sum of rounded
					// lines.
					decimal amount = (decimal)current["amount"] * operation;
					decimal vatCalculatedAmount = 0;
					vatCalculatedAmount = TzFormat.CalcVATAmount(amount, (decimal)current["vatPercent"], (decimal)current["vatQuote"], false, ref amount, ref vatCalculatedAmount);
					account["vatCalculatedAmount"] = (decimal)account["vatCalculatedAmount"] + Math.Round(vatCalculatedAmount, 2);

					decimal fcAmount = (decimal)current["fcAmount"] * operation;
					decimal vatCalculatedFcAmount = 0;
					vatCalculatedFcAmount = TzFormat.CalcVATAmount(fcAmount, (decimal)current["vatPercent"], (decimal)current["vatQuote"], false, ref fcAmount, ref vatCalculatedFcAmount);
					account["vatCalculatedFcAmount"] = (decimal)account["vatCalculatedFcAmount"] + Math.Round(vatCalculatedFcAmount, 2);

					// set Euro rate if there is no currency
					decimal dummy = 1;
					// The rate is recomputed after every posting from the running totals, so the
					// last posting of a group leaves the rate for the whole group. The group's
					// currency unit is used, and dummy's output is discarded.
					account["exchangeRate"] = TzFormat.CalcRate((decimal)account["amount"], (decimal)account["fcAmount"], (decimal)currencies[(int)current["accountFID"]]["unit"], ref dummy);

					#region set swiss values
					// The detail copy already carries the relation ID set above. Its recomputed
					// VAT uses the unsigned posting amounts, unlike the signed summary sums.
					if (withDetails)
					{
						dtPosting.ImportRow(current);
						decimal amount2 = (decimal)current["amount"];
						decimal vatAmountCalculated = 0;
						vatAmountCalculated = TzFormat.CalcVATAmount(amount2, (decimal)current["vatPercent"], (decimal)current["vatQuote"], false, ref amount2, ref vatAmountCalculated);
						dtPosting.Rows[dtPosting.Rows.Count - 1]["vatAmountCalculated"] = Math.Round(vatAmountCalculated, 2);

						decimal postVatFc = (decimal)current["FcAmount"];
						decimal postVatFcCalculated = 0;
						postVatFcCalculated = TzFormat.CalcVATAmount(postVatFc, (decimal)current["vatPercent"], (decimal)current["vatQuote"], false, ref postVatFc, ref postVatFcCalculated);
						dtPosting.Rows[dtPosting.Rows.Count - 1]["postVatFcCalculated"] = Math.Round(postVatFcCalculated, 2);
					}

					#endregion
				}
			}

			// The difference is computed VAT minus booked VAT. For example, computed 77.00 and
			// booked 76.95 give 0.05.
			foreach (DataRow accountResult in m_dataMember.Rows)
			{
				accountResult["difference"] = (decimal)accountResult["vatCalculatedAmount"] - (decimal)accountResult["vatAmount"];
				accountResult["fcDifference"] = (decimal)accountResult["vatCalculatedFcAmount"] - (decimal)accountResult["vatFcAmount"];
			}


			// Renaming makes the detail columns carry the same names as the summary keys before
			// the relations are added. The detail table is handed over even when withDetails left
			// it empty.
			dtPosting.Columns["personRoleFID"].ColumnName = "personRole";
			dtPosting.Columns["vatFID"].ColumnName = "vatRel";
			dtPosting.Columns["accountFID"].ColumnName = "accountRel";
			AddRelation(m_dataMember.Columns["vatRel"], dtPosting.Columns["vatRel"]);
			AddRelation(m_dataMember.Columns["accountRel"], dtPosting.Columns["accountRel"]);



			TzReportBase.AddOutReportTable(TZ_CI, dtPosting);

			return TzCommandError.NoError;
		}





		/// <summary>
		/// Create report data
		/// </summary>
		/// <param name="TZ_CI">client info</param>
		/// <returns>zero if successful, otherwise greater than zero</returns>
		internal TzCommandError GetDataMemberNewApproach(TzNetClient TZ_CI)
		{
			// select client data
			TzCommandError err = TzCommandError.NoError;
			// Besides the WebAccess flag, the client's default currency is read. Invoices in any
			// other currency are later converted with dated rates.
			TzDBManager dbmgr = new TzDBManager(TZ_CI, false);

			// select client detail
			TzDataTable dtClient = null;
			dbmgr.Table = TzTable.Client;
			dbmgr.SelFlt = dbmgr.SelFlt.Empty | TzClientFilter.WebAccess;
			dbmgr.FrnFlt = dbmgr.FrnFlt.Empty | TzClientFrnFilter.DefaultCurrencyFID;
			dbmgr.Criteria.Add(TzClientFilter.ClientID, TzSQLOperator.Equal, TZ_CI.ClientID, true);

			err = dbmgr.dbSelect(out dtClient);
			if (err != TzCommandError.NoError)
				return err;

			bool isSwissRounded = dtClient.Rows[0][TzClientFilter.WebAccess].BooleanValue;
			int defaultCurrencyFID = dtClient.Rows[0][TzClientFrnFilter.DefaultCurrencyFID].IntValue;

			// select vat accounts
			DataTable dtAccountVat = null;
			dbmgr.Table = TzTable.GLAccountVat;
			dbmgr.SelFlt = dbmgr.SelFlt.Empty | TzVATFilter.AccountVatID | TzVATFilter.OrderNum;
			dbmgr.FrnFlt = dbmgr.FrnFlt.Empty | TzVATFrnFilter.Code | TzVATFrnFilter.Text | TzVATFrnFilter.Percent | TzVATFrnFilter.Quote | TzVATFrnFilter.IsInputTax;
			dbmgr.Criteria.Add(TzVATFilter.ClientID, TzSQLOperator.Equal, TZ_CI.ClientID, true);
			dbmgr.Criteria.Add(TzVATFrnFilter.VatPeriodFID, TzSQLOperator.Equal, TZ_CI.VatPeriodID, true);
			// The code's period and rate are those of the VAT period the parameter gives, as the other VAT selections set it.
			dbmgr.SetParam(TzFieldParam.Language, TZ_CI.VatPeriodID);
			dbmgr.Order.Add(TzVATFilter.OrderNum);

			err = dbmgr.dbSelect(out dtAccountVat);
			if (err != TzCommandError.NoError)
				return err;

			// The same filter values as the single-query builder, with DBNull withDetails counted
			// as false.
			DateTime dateFrom = (DateTime)m_reportFilter.Rows[0]["dateFrom"];
			DateTime dateUntil = (DateTime)m_reportFilter.Rows[0]["dateUntil"];
			bool withDetails = !Convert.IsDBNull(m_reportFilter.Rows[0]["withDetails"]) && (bool)m_reportFilter.Rows[0]["withDetails"];

			// create return table
			m_dataMember = new DataTable("VATControl");
			m_dataMember.Columns.Add("accountCode", typeof(string));
			// t_gl_account.code, CHAR(17)
			m_dataMember.Columns.Add("accountName", typeof(string));
			// t_gl_account.text, CHAR(37)
			m_dataMember.Columns.Add("vatRel", typeof(int));
			m_dataMember.Columns.Add("accountRel", typeof(int));
			m_dataMember.Columns.Add("vatCode", typeof(string));
			m_dataMember.Columns.Add("vatPercent", typeof(decimal));
			m_dataMember.Columns.Add("vatQuote", typeof(decimal));
			m_dataMember.Columns.Add("amount", typeof(decimal));
			// t_gl_posting.amount
			m_dataMember.Columns.Add("vatAmount", typeof(decimal));
			// t_gl_posting.vatAmount
			m_dataMember.Columns.Add("vatCalculatedAmount", typeof(decimal));
			// calculatedVatAmount
			m_dataMember.Columns.Add("difference", typeof(decimal));
			// t_gl_posting.vatAmount - calculatedVatAmount
			m_dataMember.Columns.Add("fcAmount", typeof(decimal));
			// t_gl_posting.fcAmount
			m_dataMember.Columns.Add("vatFcAmount", typeof(decimal));
			// t_gl_posting.vatFcAmount
			m_dataMember.Columns.Add("vatCalculatedFcAmount", typeof(decimal));
			m_dataMember.Columns.Add("fcDifference", typeof(decimal));
			// t_gl_posting.vatFcAmount - calculatedVatAmount
			m_dataMember.Columns.Add("invoiceCurrencyFID", typeof(int));
			m_dataMember.Columns.Add("isInputTax", typeof(bool));
			// is input tax?

			// select filter for postings
			TzFilter selFlt = TzFilter.EmptyFilter
				| TzPostingFilter.Amount
				| TzPostingFilter.VatPostingFID
				| TzPostingFilter.FcAmount
				| TzPostingFilter.VatFcAmount
				| TzPostingFilter.IsDebit
				| TzPostingFilter.DocNum
				| TzPostingFilter.InvoiceNum
				| TzPostingFilter.Discount
				| TzPostingFilter.IsCash
				| TzPostingFilter.ContraAccount
				| TzPostingFilter.ClosingTransferID
				| TzPostingFilter.ContraAccountFID;

			// The invoice balance and invoice currency columns are always requested here, whatever
			// the flag.
			TzFilter frnFlt = TzFilter.EmptyFilter
				| TzPostingFrnFilter.VatFID
				| TzPostingFrnFilter.AccountCode
				| TzPostingFrnFilter.AccountFID
				| TzPostingFrnFilter.DocDate
				| TzPostingFrnFilter.DocNum
				| TzPostingFrnFilter.AccountName
				| TzPostingFrnFilter.InvoiceNum
				| TzPostingFrnFilter.InvoiceCustomBalance
				| TzPostingFrnFilter.InvoiceAmountLC
				| TzPostingFrnFilter.InvoicePeriodBalance
				| TzPostingFrnFilter.InvoiceCurrencyFID
				| TzPostingFrnFilter.InvoiceFID;

			DataTable dtPosting = (new TzDataRow(TzTable.Posting)).CreateTableSchema(TzFilter.EmptyFilter | selFlt | frnFlt);
			dtPosting.Columns.Add("vatAmountCalculated", typeof(decimal));
			dtPosting.Columns.Add("postVatFcCalculated", typeof(decimal));

			// select posting-list with available filters
			TzDBDataViewManager dbView = null;
			err = TzDBDataViewManager.GetInstance(TZ_CI, TzDataViewEnum.OldGLPosting, ref dbView);
			if (err != TzCommandError.NoError)
				return err;

			// select current fiscal year
			TzDataTable dtFiscalYearCurrent = null;
			dbmgr.Table = TzTable.FiscalYear;
			// As in the single-query builder, this returns the fiscal year with the earliest
			// start, whose From is the cut-off for old invoices.
			dbmgr.TopValue = 1;
			dbmgr.SelFlt = dbmgr.SelFlt.Empty | TzFiscalYearFilter.From;
			dbmgr.Criteria.Add(TzFiscalYearFilter.ClientID, TzSQLOperator.Equal, TZ_CI.ClientID, true);
			dbmgr.Order.Add(TzFiscalYearFilter.From, SortOrder.Ascending);

			err = dbmgr.dbSelect(out dtFiscalYearCurrent);
			if (err != TzCommandError.NoError)
				return err;

			// select currencies
			DataTable dtCurrency = null;
			DataTable dtCurrencyRate = null;
			// Currencies and rates are loaded only when the flag is set. They are read only inside
			// the flag's invoice branch, so they stay null otherwise.
			if (isSwissRounded)
			{
				// select currencies
				dbmgr.Table = TzTable.Currency;
				dbmgr.SelFlt = dbmgr.SelFlt.Empty | TzCurrencyFilter.CurrencyID | TzCurrencyFilter.Rate | TzCurrencyFilter.Currency | TzCurrencyFilter.Unit;
				dbmgr.Criteria.Add(TzCurrencyFilter.ClientID, TzSQLOperator.Equal, TZ_CI.ClientID, true);
				err = dbmgr.dbSelect(out dtCurrency);
				if (err != TzCommandError.NoError)
					return err;

				// select currency rates
				dbmgr.Table = TzTable.CurrencyRate;
				// Only rates starting on or before dateUntil are loaded, so a rate that begins
				// after the report range is never applied.
				dbmgr.SelFlt = dbmgr.SelFlt.Empty | TzCurrencyRateFilter.CurrencyFID | TzCurrencyRateFilter.Rate | TzCurrencyRateFilter.DateFrom;
				dbmgr.Criteria.Add(TzCurrencyRateFrnFilter.FY, TzSQLOperator.Equal, TZ_CI.ClientID, true);
				dbmgr.Criteria.Add(TzCurrencyRateFilter.DateFrom, TzSQLOperator.LessEqual, dateUntil, true);
				err = dbmgr.dbSelect(out dtCurrencyRate);
				if (err != TzCommandError.NoError)
					return err;
			}

			// Postings are queried once per VAT code. Summary rows are keyed by accountFID within
			// each code, through a new table on every pass.
			for (int cnt = 0; cnt < dtAccountVat.Rows.Count; cnt++)
			{
				// get vat data
				DataRow vat = dtAccountVat.Rows[cnt];
				int vatID = (int)vat["vatID"];
				bool isInputTax = (bool)vat["isInputTax"];

				DataTable dtPost = null;
				Hashtable accountIDAlreadyDone = new Hashtable();
				DataRow account = null;

				// Reset at the top of every pass drops the previous code's criteria; the view's
				// criteria are then added again.
				dbmgr.Reset();
				dbmgr.Table = TzTable.Posting;
				dbView.FillDBManagerCriteria(dbmgr);
				dbmgr.SelFlt = dbmgr.SelFlt.Empty | selFlt;

				// user has user-defined or other type of filter
				dbmgr.FrnFlt = dbmgr.FrnFlt.Empty | frnFlt;

				if (isSwissRounded == false)
				{
					dbmgr.Criteria.Add(TzPostingFrnFilter.DocDate, TzSQLOperator.GreaterEqual, dateFrom, true);
					dbmgr.Criteria.Add(TzPostingFrnFilter.DocDate, TzSQLOperator.LessEqual, dateUntil, true);
					dbmgr.Criteria.Add(TzPostingFilter.VatPostingFID, TzSQLOperator.Equal, vatID, true);
				}
				else
				{
					// The flag's criteria read as date in range AND ((RefDiscountepenseFID = vatID
					// AND Sapf not an invoice, credit note or reminder kind) OR (ClosingTransferID
					// empty AND VatPostingFID = vatID)).
					dbmgr.SelFlt = dbmgr.SelFlt.Empty | selFlt | TzPostingFilter.VatAccountFID;
					dbmgr.FrnFlt = dbmgr.FrnFlt.Empty | frnFlt
						| TzPostingFrnFilter.InvoiceDate
						| TzPostingFrnFilter.CalculatedCustomPostingDate
						| TzPostingFrnFilter.InvoiceAmountFC
						| TzPostingFrnFilter.InvoicePostingsVatFcAmount
						| TzPostingFrnFilter.InvoicePostingsVatAmount
						| TzPostingFrnFilter.InvoicePostingsVatPercent
						| TzPostingFrnFilter.InvoicePostingsVatQuote
						;

					dbmgr.Criteria.Add(TzPostingFrnFilter.DocDate, TzSQLOperator.GreaterEqual, dateFrom, true);
					dbmgr.Criteria.Add(TzPostingFrnFilter.DocDate, TzSQLOperator.LessEqual, dateUntil, true);

					dbmgr.Criteria.BeginGroup();

					// grp1
					dbmgr.Criteria.BeginGroup();
					dbmgr.Criteria.Add(TzPostingFrnFilter.RefDiscountepenseFID, TzSQLOperator.Equal, vatID, true);
					dbmgr.Criteria.Add(TzPostingFilter.Sapf, TzSQLOperator.NotIn,
						new int[] {
							(int)TzSapf.V_Invoice,
							(int)TzSapf.V_CreditNote,
							(int)TzSapf.L_Invoice,
							(int)TzSapf.L_CreditNote,
							(int)TzSapf.L_Reminder
						},
						true);
					dbmgr.Criteria.EndGroup();
					// grp1 - end

					dbmgr.Criteria.GroupOperator(TzSQLGroupOperator.Or);

					// grp2: select booked dues too
					dbmgr.Criteria.BeginGroup();
					dbmgr.Criteria.Add(TzPostingFilter.ClosingTransferID, TzSQLOperator.Equal, Guid.Empty, true);

					dbmgr.Criteria.GroupOperator(TzSQLGroupOperator.And);

					dbmgr.Criteria.Add(TzPostingFilter.VatPostingFID, TzSQLOperator.Equal, vatID, true);
					dbmgr.Criteria.EndGroup();
					// grp2 - end

					dbmgr.Criteria.EndGroup();
				}

				// Rows come back in account, date and number order, which decides the order in
				// which summary rows are created.
				dbmgr.Order.Reset();
				dbmgr.Order.Add(TzPostingFrnFilter.AccountCode);
				dbmgr.Order.Add(TzPostingFrnFilter.DocDate);
				dbmgr.Order.Add(TzPostingFrnFilter.DocNum);

				dbmgr.SetParam(TzFieldParam.AsAtDate, dateUntil);
				dbmgr.SetParam(TzFieldParam.DateFrom, dateFrom);
				dbmgr.SetParam(TzFieldParam.DateUntil, dateUntil);
				err = dbmgr.dbSelect(out dtPost);
				if (err != TzCommandError.NoError)
					return err;

				foreach (DataRow current in dtPost.Rows)
				{
					#region Adjust values if invoice payment exists and set currency rate
					// Invoice payment rows are moved to the contra account, and their VAT is taken
					// from the invoice's VAT in proportion to the amount paid. For example, 540
					// paid on a 1080 invoice with VAT 80 gives rapo 0.5 and VAT 40. A zero invoice
					// amount keeps rapo at 1.
					if (isSwissRounded && (Guid)current["invoiceFID"] != Guid.Empty)
					{
						current["accountFID"] = current["contraAccountFID"];
						current["accountCode"] = current["contraAccount"];

						decimal rapo = 1;
						if ((decimal)current["invoiceAmount"] != 0)
						{
							rapo = (decimal)current["amount"] / (decimal)current["invoiceAmount"];
						}

						current["vatFcAmount"] = rapo * (decimal)current["invoicePostingsVatFcAmount"];
						current["vatAmount"] = rapo * (decimal)current["invoicePostingsVatAmount"];

						current["vatPercent"] = current["invoicePostingsVatPercent"];
						current["vatQuote"] = current["invoicePostingsVatQuote"];

						// For invoices dated before the fiscal year cut-off, the VAT is computed
						// again from the whole invoice amount with this VAT code's rate and quote.
						// These values replace the proportional ones.
						if ((DateTime)current["invoiceDate"] < dtFiscalYearCurrent.Rows[0][TzFiscalYearFilter.From].DateValue)
						{
							decimal rate_2 = (decimal)vat["rate"];
							decimal quote_2 = (decimal)vat["quote"];
							string vatCode_2 = vat["code"].ToString();

							// calc here
							decimal amount = (decimal)current["invoiceAmount"];
							decimal fcAmount = (decimal)current["invoiceAmountFC"];
							decimal vatAmount = 0;
							decimal vatfcAmount = 0;

							if (rate_2 != 100)
							{
								TzFormat.CalcVATAmount(amount, rate_2, quote_2, true, TZ_CI.isVATSwissRounded, ref amount, ref vatAmount);
								TzFormat.CalcVATAmount(fcAmount, rate_2, quote_2, true, TZ_CI.isVATSwissRounded, ref fcAmount, ref vatfcAmount);
							}
							else
							{
								vatAmount = amount;
								vatfcAmount = fcAmount;
							}

							current["vatFcAmount"] = vatfcAmount;
							current["vatAmount"] = vatAmount;
							current["vatPercent"] = rate_2;
							current["vatQuote"] = quote_2;
							current["vatCode"] = vatCode_2;
						}

						// rate_fx and unit_fx stay at 1 for invoices in the default currency, so
						// their local amounts are left as computed.
						decimal rate_fx = 1;
						decimal unit_fx = 1;

						// calculate value rate
						if ((int)current["invoiceCurrencyFID"] != defaultCurrencyFID)
						{
							// set currency
							decimal vatRate = (decimal)current["vatPercent"];
							decimal vatQuote = (decimal)current["vatQuote"];
							decimal fcAmount = (decimal)current["fcAmount"];
							decimal calculatedVatFcAmount = 0;
							if (vatRate != 100)
							{
								TzFormat.CalcVATAmount(fcAmount, vatRate, vatQuote, true, TZ_CI.isVATSwissRounded, ref fcAmount, ref calculatedVatFcAmount);
							}
							else
							{
								calculatedVatFcAmount = fcAmount;
							}
							current["vatFcAmount"] = calculatedVatFcAmount;
						}

						// With any percent other than 100, VAT is taken out to leave net amounts:
						// gross 1080 with VAT 80 becomes 1000. With 100, the amounts stay whole.
						if ((decimal)current["vatPercent"] != 100)
						{
							current["fcAmount"] = (decimal)current["fcAmount"] - (decimal)current["vatFcAmount"];
							current["amount"] = (decimal)current["amount"] - (decimal)current["vatAmount"];
						}

						if ((int)current["invoiceCurrencyFID"] != defaultCurrencyFID)
						{
							// The newest rate starting on or before the document date wins;
							// otherwise the currency's base rate is used. The invariant "d" format
							// gives the date literal that DataTable expressions expect between #
							// signs. The [0] index needs the currency row.
							DataRow[] currencyRates = dtCurrencyRate.Select(
								string.Format("currencyFID = {0} AND dateFrom <=#{1}#", current["invoiceCurrencyFID"], ((DateTime)current["docDate"]).ToString("d", CultureInfo.InvariantCulture)),
								"dateFrom DESC");

							if (currencyRates.Length != 0)
							{
								rate_fx = (decimal)currencyRates[0]["rate"];
							}
							else
							{
								rate_fx = (decimal)dtCurrency.Select(string.Format("currencyID = {0} ", current["invoiceCurrencyFID"]))[0]["rate"];
							}
							unit_fx = (decimal)dtCurrency.Select(string.Format("currencyID = {0} ", current["invoiceCurrencyFID"]))[0]["unit"];

							// A rate other than 1 replaces the local amounts with values converted
							// from the net FC amounts, using the currency's unit.
							if (rate_fx != 1)
							{
								current["amount"] = TzFormat.CalcAmount((decimal)current["fcAmount"], rate_fx, unit_fx, TZ_CI.isKCSwissRounded);
								current["vatAmount"] = TzFormat.CalcAmount((decimal)current["vatfcAmount"], rate_fx, unit_fx, TZ_CI.isKCSwissRounded);
							}
						}
					}
					#endregion

					#region set swiss values
					if (withDetails)
					{
						// The detail row is imported before accumulation and keeps the real
						// account ID (or the contra account for payments), which is the key the
						// summary rows use here.
						dtPosting.ImportRow(current);
						decimal amount = (decimal)current["amount"];
						decimal vatAmountCalculated = 0;
						vatAmountCalculated = TzFormat.CalcVATAmount(amount, (decimal)current["vatPercent"], (decimal)current["vatQuote"], false, ref amount, ref vatAmountCalculated);
						dtPosting.Rows[dtPosting.Rows.Count - 1]["vatAmountCalculated"] = Math.Round(vatAmountCalculated, 2);

						decimal postVatFc = (decimal)current["FcAmount"];
						decimal postVatFcCalculated = 0;
						postVatFcCalculated = TzFormat.CalcVATAmount(postVatFc, (decimal)current["vatPercent"], (decimal)current["vatQuote"], false, ref postVatFc, ref postVatFcCalculated);
						dtPosting.Rows[dtPosting.Rows.Count - 1]["postVatFcCalculated"] = Math.Round(postVatFcCalculated, 2);
					}

					#endregion

					// check if account exists
					if (accountIDAlreadyDone.ContainsKey((int)current["accountFID"]) == false)
					{
						account = m_dataMember.NewRow();
						// set data
						account["accountCode"] = current["accountCode"];
						account["accountName"] = current["accountName"];
						account["vatCode"] = vat["code"];
						account["vatPercent"] = current["vatPercent"];
						account["vatQuote"] = current["vatQuote"];
						account["vatRel"] = current["vatFID"];
						account["accountRel"] = current["accountFID"];

						// initiate values
						account["amount"] = 0;
						account["vatAmount"] = 0;
						account["vatCalculatedAmount"] = 0;

						account["fcAmount"] = 0;
						account["vatFcAmount"] = 0;
						account["vatCalculatedFcAmount"] = 0;

						account["isInputTax"] = isInputTax;

						accountIDAlreadyDone.Add((int)current["accountFID"], account);
						m_dataMember.Rows.Add(account);
					}
					else account = (DataRow)accountIDAlreadyDone[(int)current["accountFID"]];

					// calculate values
					int op = 1;
					if (System.Convert.ToBoolean(current["isDebit"]) == true) op = -1;
					if (isInputTax == true) op = -1 * op;

					account["amount"] = (decimal)account["amount"] + (decimal)current["amount"] * op;
					account["vatAmount"] = Math.Round((decimal)account["vatAmount"] + (decimal)current["vatAmount"] * op, 2);

					account["fcAmount"] = (decimal)account["fcAmount"] + (decimal)current["fcAmount"] * op;
					account["vatFcAmount"] = Math.Round((decimal)account["vatFcAmount"] + (decimal)current["vatFcAmount"] * op, 2);

					decimal amount2 = (decimal)current["amount"] * op;
					decimal vatCalculatedAmount = 0;
					// Expected VAT is recomputed from the signed amount and rounded per posting
					// before it is added to the sum.
					vatCalculatedAmount = TzFormat.CalcVATAmount(amount2, (decimal)current["vatPercent"], (decimal)current["vatQuote"], false, ref amount2, ref vatCalculatedAmount);
					account["vatCalculatedAmount"] = (decimal)account["vatCalculatedAmount"] + Math.Round(vatCalculatedAmount, 2);

					decimal fcAmount2 = (decimal)current["fcAmount"] * op;
					decimal vatCalculatedFcAmount = 0;
					vatCalculatedFcAmount = TzFormat.CalcVATAmount(fcAmount2, (decimal)current["vatPercent"], (decimal)current["vatQuote"], false, ref fcAmount2, ref vatCalculatedFcAmount);
					account["vatCalculatedFcAmount"] = (decimal)account["vatCalculatedFcAmount"] + Math.Round(vatCalculatedFcAmount, 2);
				}
			}

			// As in the single-query builder, the difference is computed VAT minus booked VAT.
			foreach (DataRow accountResult in m_dataMember.Rows)
			{
				accountResult["difference"] = (decimal)accountResult["vatCalculatedAmount"] - (decimal)accountResult["vatAmount"];
				accountResult["fcDifference"] = (decimal)accountResult["vatCalculatedFcAmount"] - (decimal)accountResult["vatFcAmount"];
			}

			// Only the VAT and account columns are renamed, because no person role column is
			// requested in this builder.
			dtPosting.Columns["vatFID"].ColumnName = "vatRel";
			dtPosting.Columns["accountFID"].ColumnName = "accountRel";
			AddRelation(m_dataMember.Columns["vatRel"], dtPosting.Columns["vatRel"]);
			AddRelation(m_dataMember.Columns["accountRel"], dtPosting.Columns["accountRel"]);

			// The detail table is handed over even when withDetails left it empty.
			TzReportBase.AddOutReportTable(TZ_CI, dtPosting);

			return TzCommandError.NoError;
		}
	}
	#endregion
}
