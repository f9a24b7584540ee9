/*
 * Builds the one-row data set behind an official VAT return, with a tax column, a "net_" base
 * column and a "rate_" average-rate column for each VAT group code, all computed over a date
 * window. GetFilter puts VAT codes, group details, VAT groups, client flags, currencies and rates
 * into the outgoing filter tables. CreateFilter adds the form's own filter columns and defaults.
 * GetDataMember reads the Client, VatGroupDetail and VAT tables back by name, queries postings,
 * gives them signs and optionally converts them, subtracts totals held by saved report filters of
 * the same fiscal year, and books every posting to group codes, then removes those tables.
 * Instance caches of VAT periods, VAT rows, rates and group codes are filled on first use, so
 * lookups made per posting do not query again. SaveReportFilter rewrites the current period's
 * mapping of VAT codes to groups from the input data set.
 */
#region Using directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Windows.Forms;

using IxtaVik;

#endregion


namespace JalraRex
{
	/// <summary>
	/// Class that represent Official VAT Report class.
	/// </summary>
	internal class TzVATOfficialReport: TzGLReport
	{
        #region members

        /// <summary>
        /// Rate rows keyed first by VAT period ID, then by VAT code ID. GetVATRate fills this in
        /// one query on its first call. No member of this class resets it, so later calls read that
        /// first load.
        /// </summary>
        private Dictionary<int, Dictionary<int, TzDataRow>> dictVatRates;

        /// <summary>
        /// The client's VAT periods, ordered by start date with the newest first. GetVATPeriodID
        /// loads them once and walks them to find the period a date falls into.
        /// </summary>
        private TzDataTable dtVATPeriodCashe;

        /// <summary>
        /// Distinct trimmed group codes keyed by VAT code ID and then by VAT period ID.
        /// GetGroupCodes loads them once from all of the client's group details.
        /// </summary>
        private Dictionary<int, Dictionary<int, IList<string>>> dictCodes;

        // <vatID, <periodID, vatRow>>
        private Dictionary<int, Dictionary<int, TzDataRow>> dictVatCache;

        #endregion
        #region properties

        internal override TzReportType Type
		{
			get { return TzReportType.OfficialVATReport; }
		}

		internal override Boolean Singleton
		{
			get { return false; }
		}

		#endregion

		#region methods

		/// <summary>
		/// The base filter is built first, so row 0 of m_reportFilter exists before the code below
		/// adds columns and seeds that row. Any failure from the base or from GetDates is returned
		/// unchanged.
		/// </summary>
		internal override TzCommandError CreateFilter(TzNetClient TZ_CI)
		{
			TzCommandError nRet;

			// Create Out filter.
			// We need the NetClient in oder to go to the DataBase
			nRet = base.CreateFilter(TZ_CI);
			if (nRet != TzCommandError.Ok) return nRet;

			//adding the columns for Dates
			DateTime dtDateFrom = DateTime.Now;
			DateTime dtDateUntil = DateTime.Now;

			// The current VAT period's bounds become the default window. GetDataMember later
			// clamps the user's window against these same bounds.
			nRet = SQLTransaction.GetDates(TZ_CI, ref dtDateFrom, ref dtDateUntil);
			if (nRet != TzCommandError.Ok) return nRet;

			m_reportFilter.Columns.Add("dateFrom", typeof(DateTime));
			m_reportFilter.Columns.Add("dateUntil", typeof(DateTime));
			m_reportFilter.Columns.Add("emptyBlank", typeof(bool));
			m_reportFilter.Columns.Add("creatorName", typeof(string));
			m_reportFilter.Columns.Add("creatorPhone", typeof(string));
			m_reportFilter.Columns.Add("creatorDetails", typeof(string));
			m_reportFilter.Columns.Add("vatSimplefied", typeof(bool));
			m_reportFilter.Columns.Add("deductPreviousReports", typeof(bool));
			m_reportFilter.Columns.Add("offsetTop", typeof(int));
			m_reportFilter.Columns.Add("offsetLeft", typeof(int));
			m_reportFilter.Columns.Add("isRatePreprinted", typeof(bool));
			m_reportFilter.Columns.Add("isReconciliation", typeof(bool));

			// Adding all the different VAT codes needed
			// for the official report
			DataTable dtVAT = TzReportBase.GetOutReportFilterTable(TZ_CI, "Vat");
			// Adds one decimal column per VAT code in the Vat helper table, named after the code's
			// numeric ID and defaulting to 0, so the filter can carry an amount for each code.
			foreach (DataRow vat in dtVAT.Rows)
			{
				m_reportFilter.Columns.Add(vat["vatID"].ToString(), typeof(Decimal));
				m_reportFilter.Columns[vat["vatID"].ToString()].DefaultValue = 0;
			}
			
			m_reportFilter.Columns.Add("currencyFID", typeof(int));
			m_reportFilter.Columns.Add("exchangeRate", typeof(decimal));

			DataRow row = m_reportFilter.Rows[0];

			// The client's simplified-VAT flag is copied from row 0 of the Client helper table, so
			// that table must hold at least one row.
			DataTable dtClient = TzReportBase.GetOutReportFilterTable(TZ_CI, "Client");
			row["vatSimplefied"] = dtClient.Rows[0]["vatSimplefied"];
			row["dateFrom"] = dtDateFrom;
			row["dateUntil"] = dtDateUntil;
			row["emptyBlank"] = false;
			// Deduction of earlier saved reports starts switched on. When building data, this both
			// moves the window start to the period start and subtracts the saved totals.
			row["deductPreviousReports"] = true;
			row["creatorName"] = String.Empty;
			row["creatorPhone"] = String.Empty;
			row["creatorDetails"] = String.Empty;
			row["isRatePreprinted"] = false;
			row["isReconciliation"] = false;

			// Sentinel defaults read by GetDataMemberOldApproach: currencyFID -1 keeps the
			// client's own currency, and an exchangeRate of 0 means the currency's dated rates are
			// used instead of a fixed rate.
			row["currencyFID"] = -1;
			row["exchangeRate"] = 0;

			row["offsetTop"] = 0;
			row["offsetLeft"] = 0;

			return TzCommandError.Ok;
		}

		/// <summary>
		/// The result comes from GetDataMemberOldApproach. It fetches every posting for the groups'
		/// VAT codes in one query and books each posting to group codes by the VAT period that its
		/// date and rate select.
		/// </summary>
		internal override TzCommandError GetDataMember(TzNetClient TZ_CI)
		{
            return GetDataMemberOldApproach(TZ_CI);
		}

        /// <summary>
        /// Builds the same result row in a different way: it queries postings once per VAT code,
        /// pro-rates invoice VAT by the paid share, and converts foreign-currency invoices itself.
        /// It ignores the filter's currencyFID and exchangeRate and adds no currencyCode column.
        /// </summary>
        internal TzCommandError GetDataMemberNewApproach(TzNetClient TZ_CI)
        {
            #region prepare

            TzCommandError nRet = TzCommandError.Ok;

            // A filter without this column gets it here before the client's flag is written into
            // row 0.
            if (!m_reportFilter.Columns.Contains("vatSimplefied"))
            {
                m_reportFilter.Columns.Add("vatSimplefied", typeof(bool));
            }
            DataTable dtClient = TzReportBase.GetOutReportFilterTable(TZ_CI, "Client");
            // Payment-based VAT switches the posting query and the amount handling below from
            // plain document-date sums to invoice-driven pro-rating.
            bool vatPaymentBased = (bool)dtClient.Rows[0]["vatPaymentBased"];
            m_reportFilter.Rows[0]["vatSimplefied"] = dtClient.Rows[0]["vatSimplefied"];
            bool bDeduct = (bool)m_reportFilter.Rows[0]["deductPreviousReports"];

            DataTable dtGroupDetail = TzReportBase.GetOutReportFilterTable(TZ_CI, "VatGroupDetail");

            //retrieve client currency
            TzDBManager dbm = new TzDBManager(TZ_CI, false);
            TzDataTable dtClientCurrency = null;

            dbm.Table = TzTable.Clients;
            dbm.FrnFlt = dbm.FrnFlt.Empty | TzClientFrnFilter.Currency;
            dbm.Criteria.Add(TzClientFilter.TzClientID, TzSQLOperator.Equal, TZ_CI.ClientID, true);
            nRet = dbm.dbSelect(out dtClientCurrency);
            if (nRet != TzCommandError.Ok) return nRet;
            // The client's own currency ID, taken from row 0 of the selection, decides later
            // whether an invoice needs conversion.
            int clientCurrencyID = dtClientCurrency.Rows[0][TzClientFrnFilter.Currency].IntValue;
            
            DateTime dtDateFrom = DateTime.Now; // vat period startdate
            DateTime dtDateUntil = DateTime.Now; // vat period enddate

            nRet = SQLTransaction.GetDates(TZ_CI, ref dtDateFrom, ref dtDateUntil);
            if (nRet != TzCommandError.Ok) return nRet;
  
            // With deduction on, the start is the later of the filter start and the period start,
            // and earlier saved reports are expected to cover the part before it. Without
            // deduction, the filter start is used as given. The end is always the earlier of the
            // two ends. Example: filter from day 1, period from day 5, deduction on: the window
            // starts on day 5.
            if (bDeduct)
            {
                dtDateFrom = ((DateTime)m_reportFilter.Rows[0]["dateFrom"]).Date > dtDateFrom.Date ?
                    ((DateTime)m_reportFilter.Rows[0]["dateFrom"]).Date : dtDateFrom.Date;
            }
            else dtDateFrom = ((DateTime)m_reportFilter.Rows[0]["dateFrom"]).Date;
            dtDateUntil = ((DateTime)m_reportFilter.Rows[0]["dateUntil"]).Date < dtDateUntil.Date ?
                ((DateTime)m_reportFilter.Rows[0]["dateUntil"]).Date : dtDateUntil.Date;
            #endregion

            #region saved report values

            // get the saved report filters of the GL reports folder (59) for the current fiscal year
            TzDataTable dtRepFilters = null;
            dbm.Table = TzTable.ReportFilters;
            dbm.FrnFlt = dbm.FrnFlt.Empty | TzReportFilterFrnFilter.ReportType;
            dbm.Criteria.Add(TzReportFilterFrnFilter.FolderID, TzSQLOperator.Equal, 59, true);
            dbm.Criteria.Add(TzReportFilterFrnFilter.FiscalYearID, TzSQLOperator.Equal, TZ_CI.FiscalYearID, true);
            nRet = dbm.dbSelect(out dtRepFilters);
            if (nRet != TzCommandError.Ok) return nRet;

            DataTable dtRetainedEarningsFilter = null;
            // Each saved filter body is deserialized into a table. The first one fixes the merged
            // schema, and later ones only add the columns it lacks. Row 0 of each is imported, so
            // the merged table ends with one row per saved filter, holding null wherever that
            // filter had no such column.
            foreach (DataRow repFilter in dtRepFilters.Rows)
            {
                DataTable tblReportFilter = null;
                SQLTransaction.GetTableFromBytes((byte[])repFilter["filterBody"], "ReportFilter", ref tblReportFilter);

                if (dtRetainedEarningsFilter == null)
                {
                    dtRetainedEarningsFilter = new DataTable();
                    dtRetainedEarningsFilter = tblReportFilter.Clone();
                }
                else
                {
                    foreach (DataColumn column in tblReportFilter.Columns)
                    {
                        if (dtRetainedEarningsFilter.Columns.Contains(column.ColumnName))
                        {
                            continue;
                        }
                        dtRetainedEarningsFilter.Columns.Add(column.ColumnName, column.DataType);
                    }
                }
                dtRetainedEarningsFilter.ImportRow(tblReportFilter.Rows[0]);

            }
            #endregion

            // amounts per vat code
            DataTable dtVatAmounts = new DataTable();
            // Holds one row, keyed by columns named after the VAT code ID (tax) and "net_" plus
            // that ID (base). A code's columns are created the first time it is met, so a code
            // shared by several groups is queried once.
            dtVatAmounts.Rows.Add(dtVatAmounts.NewRow());

            #region create sums (vat codes)

            #region construct dtResultTable from groupCodes

            TzDataTable dtPeriodGroups = null;
            dbm.Table = TzTable.VATPeriodGroups;
            dbm.SelFlt = dbm.SelFlt.All;
            dbm.FrnFlt = dbm.FrnFlt.Empty | TzVATPeriodGroupFrnFilter.InvariantCode;
            dbm.Criteria.Add(TzVATPeriodGroupFilter.TzVATPeriodID, TzSQLOperator.Equal, TZ_CI.VatPeriodID, true);
            nRet = dbm.dbSelect(out dtPeriodGroups);
            if (nRet != TzCommandError.Ok) return nRet;

            // The single result row. Each group code later gets a tax column, a "net_" column and
            // a "rate_" column, each starting at zero.
            DataTable dtResultTable = new DataTable("VatGroup");
            dtResultTable.Rows.Add(dtResultTable.NewRow());

            // Outside edit mode, columns are created for every VAT group in the table, not only
            // for those linked to the current period, and the check on saved filters below runs.
            if (!LastGetForEdit)
            {
                TzDataTable dtVatGroupIDs = null;
                dbm.Table = TzTable.VATGroups;
                dbm.SelFlt = dbm.SelFlt.All;
                nRet = dbm.dbSelect(out dtVatGroupIDs);
                if (nRet != TzCommandError.Ok) return nRet;

                foreach (TzDataRow drVATGroupID in dtVatGroupIDs.Rows)
                {
                    dtResultTable.Columns.Add(
                        drVATGroupID[TzVATGroupFilter.InvariantCode].StringTrimValue, typeof(decimal));
                    dtResultTable.Columns[drVATGroupID[TzVATGroupFilter.InvariantCode].StringTrimValue].DefaultValue = 0;
                    dtResultTable.Rows[0][drVATGroupID[TzVATGroupFilter.InvariantCode].StringTrimValue] = 0;
                    dtResultTable.Columns.Add("net_"+drVATGroupID[TzVATGroupFilter.InvariantCode].StringTrimValue, typeof(decimal));
                    dtResultTable.Columns["net_" + drVATGroupID[TzVATGroupFilter.InvariantCode].StringTrimValue].DefaultValue = 0;
                    dtResultTable.Rows[0]["net_" + drVATGroupID[TzVATGroupFilter.InvariantCode].StringTrimValue] = 0;
                    dtResultTable.Columns.Add("rate_"+drVATGroupID[TzVATGroupFilter.InvariantCode].StringTrimValue, typeof(decimal));
                    dtResultTable.Columns["rate_" + drVATGroupID[TzVATGroupFilter.InvariantCode].StringTrimValue].DefaultValue = 0;
                    dtResultTable.Rows[0]["rate_" + drVATGroupID[TzVATGroupFilter.InvariantCode].StringTrimValue] = 0;
                }

                // A saved non-zero value for a group that exists but is not linked to the current
                // period cannot be deducted anywhere. Each such value goes through
                // ProcessNotCompatible, which either logs it and continues or ends the method with
                // its error.
                if (bDeduct && dtRetainedEarningsFilter != null)
                {
                    //check values from saved report
                    foreach (DataColumn resultColumn in dtRetainedEarningsFilter.Columns)
                    {
                        foreach (TzDataRow codeRow in dtVatGroupIDs.Rows)
                        {
                            // does group exists in new(fresh fetched) groupCode table
                            if (codeRow[TzVATGroupFilter.InvariantCode].StringTrimValue == resultColumn.ColumnName)
                            {
                                bool bExists = false;

                                //check if group is used in the current period
                                foreach (TzDataRow periodRow in dtPeriodGroups.Rows)
                                {
                                    if (periodRow[TzVATPeriodGroupFrnFilter.InvariantCode].StringTrimValue == resultColumn.ColumnName)
                                    {
                                        bExists = true;
                                        break;
                                    }
                                }
                                if (!bExists)
                                {
                                    foreach (DataRow filterRow in dtRetainedEarningsFilter.Rows)
                                    {
                                        if (!filterRow.IsNull(resultColumn) &&
                                            (decimal)filterRow[resultColumn] != 0)
                                        {
                                            nRet = ProcessNotCompatible(TZ_CI, String.Format("Group {0} with value {1} does not exist in current period", resultColumn.ColumnName, (decimal)filterRow[resultColumn]));
                                            if (nRet != TzCommandError.Ok) return nRet;
                                        }
                                    }
                                }
                            }
                        }                        
                    }
                }
            }
            #endregion

            #region deduct saved report values

            // Period groups that still lack columns (in edit mode, all of them) get three zeroed
            // columns. Then each saved row's tax and "net_" values for the code are subtracted,
            // while "rate_" values are left alone. Example: saved rows holding 120 and 30 start
            // the code at -150, so 400 from postings leaves 250.
            foreach (TzDataRow periodRow in dtPeriodGroups.Rows)
            {
                if (!dtResultTable.Columns.Contains(periodRow[
                    TzVATPeriodGroupFrnFilter.InvariantCode].StringTrimValue))
                {
                    dtResultTable.Columns.Add(periodRow[
                            TzVATPeriodGroupFrnFilter.InvariantCode].StringTrimValue, typeof(decimal));
                    dtResultTable.Columns[periodRow[
                            TzVATPeriodGroupFrnFilter.InvariantCode].StringTrimValue].DefaultValue = 0;
                    dtResultTable.Rows[0][periodRow[
                            TzVATPeriodGroupFrnFilter.InvariantCode].StringTrimValue] = 0;
                    dtResultTable.Columns.Add("net_" + periodRow[
                            TzVATPeriodGroupFrnFilter.InvariantCode].StringTrimValue, typeof(decimal));
                    dtResultTable.Columns["net_" + periodRow[
                            TzVATPeriodGroupFrnFilter.InvariantCode].StringTrimValue].DefaultValue = 0;
                    dtResultTable.Rows[0]["net_" + periodRow[
                            TzVATPeriodGroupFrnFilter.InvariantCode].StringTrimValue] = 0;
                    dtResultTable.Columns.Add("rate_" + periodRow[
                            TzVATPeriodGroupFrnFilter.InvariantCode].StringTrimValue, typeof(decimal));
                    dtResultTable.Columns["rate_" + periodRow[
                            TzVATPeriodGroupFrnFilter.InvariantCode].StringTrimValue].DefaultValue = 0;
                    dtResultTable.Rows[0]["rate_" + periodRow[
                            TzVATPeriodGroupFrnFilter.InvariantCode].StringTrimValue] = 0;
                }

                if (bDeduct && dtRetainedEarningsFilter != null)
                {
                    foreach (DataRow filterRow in dtRetainedEarningsFilter.Rows)
                    {
                        if (dtRetainedEarningsFilter.Columns.Contains(periodRow[
                            TzVATPeriodGroupFrnFilter.InvariantCode].StringTrimValue) &&
                            !filterRow.IsNull(periodRow[
                            TzVATPeriodGroupFrnFilter.InvariantCode].StringTrimValue))
                        {
                            dtResultTable.Rows[0][periodRow[
                                TzVATPeriodGroupFrnFilter.InvariantCode].StringTrimValue] =
                                    (decimal)dtResultTable.Rows[0][periodRow[
                                    TzVATPeriodGroupFrnFilter.InvariantCode].StringTrimValue] -
                                    (decimal)filterRow[periodRow[
                                    TzVATPeriodGroupFrnFilter.InvariantCode].StringTrimValue];
                        }

                        if (dtRetainedEarningsFilter.Columns.Contains("net_" + periodRow[
                            TzVATPeriodGroupFrnFilter.InvariantCode].StringTrimValue) &&
                            !filterRow.IsNull("net_" + periodRow[
                            TzVATPeriodGroupFrnFilter.InvariantCode].StringTrimValue))
                        {
                            dtResultTable.Rows[0]["net_" + periodRow[
                            TzVATPeriodGroupFrnFilter.InvariantCode].StringTrimValue] =
                                (decimal)dtResultTable.Rows[0]["net_" + periodRow[
                                TzVATPeriodGroupFrnFilter.InvariantCode].StringTrimValue] -
                                (decimal)filterRow["net_" + periodRow[
                                TzVATPeriodGroupFrnFilter.InvariantCode].StringTrimValue];
                        }
                    }
                }
            }

            #endregion

            #endregion

            #region fill groups-info
            // Keyed by group ID, this collects a running sum of VAT rates and a count of VAT
            // codes, from which an average rate is written into "rate_" plus the group code.
            DataTable dtVatGroups = new DataTable();
            dtVatGroups.Columns.Add("rate", typeof(decimal));
            dtVatGroups.Columns.Add("vatItemsCount", typeof(int));
            Hashtable groups = new Hashtable();

            #region get Informations for each vat code

            // creates Hashtable from vat codes
            Hashtable textIndex = SQLTransaction.TableToIntHash(TzReportBase.GetOutReportFilterTable(
                TZ_CI, "VAT"), "vatID");

            // get viewRow
            // used to improve selection of side-TzPostings, to select
            // only Postings between tabel-specific range.
            TzDBDataViewManager viewR = null;
            // The VAT report data view adds its own criteria to each posting query through
            // FillDBManagerCriteria.
            nRet = TzDBDataViewManager.GetInstance(TZ_CI, TzDataViewEnum.VATReport, ref viewR);
            if (nRet != TzCommandError.Ok) return nRet;

            // get the start date of the first fiscal year
            TzDataTable fiscalYear = null;
            // With TopValue 1 and an ascending DateFrom order, the query returns the start of the
            // client's earliest fiscal year. Invoices dated before it are revalued further down.
            dbm.Table = TzTable.FiscalYears;
            dbm.TopValue = 1;
            dbm.SelFlt = dbm.SelFlt.Empty | TzFiscalYearFilter.DateFrom;
            dbm.Criteria.Add(TzFiscalYearFilter.ClientID, TzSQLOperator.Equal, TZ_CI.ClientID, true);
            dbm.Order.Add(TzFiscalYearFilter.DateFrom, SortOrder.Ascending);
            nRet = dbm.dbSelect(out fiscalYear);
            if (nRet != TzCommandError.Ok) return nRet;

            DataTable currencies = null;
            DataTable rates = null;
            // Currencies, and all rates dated up to the window end, are loaded only for
            // payment-based VAT, because only that branch converts invoice amounts.
            if (vatPaymentBased)
            {
                dbm.Table = TzTable.Currencies;
                dbm.SelFlt = dbm.SelFlt.Empty | TzCurrencyFilter.CurrencyID | TzCurrencyFilter.Rate | TzCurrencyFilter.Unit;
                dbm.Criteria.Add(TzCurrencyFilter.ClientID, TzSQLOperator.Equal, TZ_CI.ClientID, true);
                nRet = dbm.dbSelect(out currencies);
                if (nRet != TzCommandError.Ok) return nRet;

                dbm.Table = TzTable.CurrencyRates;
                dbm.SelFlt = dbm.SelFlt.Empty | TzCurrencyRateFilter.CurrencyFID | TzCurrencyRateFilter.Rate | TzCurrencyRateFilter.DateFrom;
                dbm.Criteria.Add(TzCurrencyRateFrnFilter.ClientID, TzSQLOperator.Equal, TZ_CI.ClientID, true);
                dbm.Criteria.Add(TzCurrencyRateFilter.DateFrom, TzSQLOperator.LessThanOrEqualTo, dtDateUntil, true);
                nRet = dbm.dbSelect(out rates);
                if (nRet != TzCommandError.Ok) return nRet;
            }
            #endregion

            #endregion

            // Averages the rate per group over its group-detail rows. Example: a group holding
            // codes rated 8 and 2 gets a "rate_" of 8 after its first row and 5 after its second.
            foreach (DataRow row in dtGroupDetail.Rows)
            {
                Guid groupFID = (Guid)row["vatGroupFID"];
                DataRow newVatGroups;
                if (!groups.Contains(groupFID))
                {
                    newVatGroups = dtVatGroups.NewRow();
                    newVatGroups["rate"] = 0;
                    newVatGroups["vatItemsCount"] = 0;
                    groups.Add(groupFID, newVatGroups);
                }
                newVatGroups = (DataRow)groups[groupFID];
               

                // A group detail whose VAT code is not in the VAT helper table ends the whole
                // build with VATReportMissingVatCode.
                if (!textIndex.ContainsKey((Int32)row["vatFID"]))
                {
                    return TzCommandError.VATReportMissingVatCode;
                }

                newVatGroups["rate"] = (decimal)newVatGroups["rate"] +
                    (decimal)((DataRow)textIndex[(Int32)row["vatFID"]])["rate"];
                newVatGroups["vatItemsCount"] = (Int32)newVatGroups["vatItemsCount"] + 1;
                dtResultTable.Rows[0]["rate_" + row["groupCode"].ToString()] = (decimal)newVatGroups["rate"] /
                    (decimal)(Int32)newVatGroups["vatItemsCount"];



                // Postings are queried once per VAT code. Later group rows with the same code
                // reuse the stored totals in dtVatAmounts.
                if (!dtVatAmounts.Columns.Contains(row["vatFID"].ToString()))
                {
                    decimal fVatAmount = 0;
                    decimal fVatNetAmount = 0;
                    #region get post-informations
                    DataTable debitCreditPostings = null;
                    // Reset clears the previous code's criteria and column choices before the next
                    // posting query is assembled.
                    dbm.Reset();
                    dbm.Table = TzTable.Postings;
                    viewR.FillDBManagerCriteria(dbm);

                    // Document-date mode groups by document posting and sums amount and VAT amount
                    // over the window.
                    if (!vatPaymentBased)
                    {
                        dbm.Criteria.Add(TzPostingFilter.VATCode, TzSQLOperator.Equal, (Int32)row["vatFID"], true);

                        dbm.SelFlt = dbm.SelFlt.Empty | TzPostingFilter.DocPostingID;
                        dbm.SumFlt = dbm.SumFlt.Empty | TzPostingFilter.Amount | TzPostingFilter.VATAmount;
                        dbm.GrpFlt = dbm.GrpFlt.Empty | TzPostingFilter.DocPostingID;
                        dbm.Criteria.Add(TzPostingFrnFilter.DocDate, TzSQLOperator.GreaterThanOrEqualTo, dtDateFrom, true);
                        dbm.Criteria.Add(TzPostingFrnFilter.DocDate, TzSQLOperator.LessThanOrEqualTo, dtDateUntil, true);
                    }
                    else
                    {
                        dbm.SelFlt = dbm.SelFlt.Empty | TzPostingFilter.DocPostingID | TzPostingFilter.VATPercent
                                    | TzPostingFilter.VATQuote | TzPostingFilter.Amount | TzPostingFilter.FCAmount
                                    | TzPostingFilter.VATAmount | TzPostingFilter.VATFCAmount | TzPostingFilter.InvoiceFID;
                        dbm.FrnFlt = dbm.FrnFlt.Empty | TzPostingFrnFilter.InvoiceAmount | TzPostingFrnFilter.DocDate | TzPostingFrnFilter.InvoiceDate |
                                     TzPostingFrnFilter.InvoiceAmountFC | TzPostingFrnFilter.InvoiceCurrencyFID | TzPostingFrnFilter.InvoicePostingsVatAmount |
                                     TzPostingFrnFilter.InvoicePostingsVatFcAmount | TzPostingFrnFilter.InvoicePostingsVatPercent | TzPostingFrnFilter.InvoicePostingsVatQuote;

                        dbm.Criteria.Add(TzPostingFrnFilter.DocDate, TzSQLOperator.GreaterThanOrEqualTo, dtDateFrom, true);
                        dbm.Criteria.Add(TzPostingFrnFilter.DocDate, TzSQLOperator.LessThanOrEqualTo, dtDateUntil, true);
                        // The nested groups keep postings in the window that either settle an
                        // invoice whose VAT postings use this code and whose document type is
                        // outside the listed IDs, or carry no invoice and use this code directly.
                        dbm.Criteria.BeginGroup();
                        dbm.Criteria.BeginGroup();
                        dbm.Criteria.Add(TzPostingFrnFilter.InvoicePostingsVATCode, TzSQLOperator.Equal, (Int32)row["vatFID"], true);
                        dbm.Criteria.Add(TzPostingFilter.DocTypeID, TzSQLOperator.NotIn, new int[] { 2, 5, 4, 8, 7 }, true);
                        dbm.Criteria.EndGroup();
                        dbm.Criteria.GroupOperator(TzSQLGroupOperator.Or);
                        dbm.Criteria.BeginGroup();
                        dbm.Criteria.Add(TzPostingFilter.InvoiceFID, TzSQLOperator.Equal, Guid.Empty, true);
                        dbm.Criteria.GroupOperator(TzSQLGroupOperator.And);
                        dbm.Criteria.Add(TzPostingFilter.VATCode, TzSQLOperator.Equal, (Int32)row["vatFID"], true);
                        dbm.Criteria.EndGroup();
                        dbm.Criteria.EndGroup();
                    }
                    dbm.SetParam(TzFieldParam.Date, dtDateUntil);
                    dbm.SetParam(TzFieldParam.FromDate, dtDateFrom);
                    dbm.SetParam(TzFieldParam.UntilDate, dtDateUntil);

                    nRet = dbm.dbSelect(out debitCreditPostings);
                    if (nRet != TzCommandError.Ok) return nRet;

                    foreach (DataRow postingRow in debitCreditPostings.Rows)
                    {
                        // A payment linked to an invoice carries the invoice's VAT in proportion
                        // to the paid share. Example: invoice 1000 with VAT 80, payment 250: the
                        // share is 0.25, so vatAmount becomes 20. A zero invoice amount leaves the
                        // share at 1.
                        if (vatPaymentBased && (Guid)postingRow["invoiceFID"] != Guid.Empty)
                        {
                            decimal percentage = 1;
                            if ((decimal)postingRow["invoiceAmount"] != 0)
                            {
                                percentage = (decimal)postingRow["amount"] / (decimal)postingRow["invoiceAmount"];
                            }
                            postingRow["vatFcAmount"] =
                                percentage * (decimal)postingRow["invoicePostingsVatFcAmount"];
                            postingRow["vatAmount"] =
                                percentage * (decimal)postingRow["invoicePostingsVatAmount"];

                            postingRow["vatPercent"] =
                                postingRow["invoicePostingsVatPercent"];
                            postingRow["vatQuote"] =
                                postingRow["invoicePostingsVatQuote"];

                            // Invoices dated before the earliest fiscal year start are revalued,
                            // replacing the pro-rated figures. VAT is computed on the whole
                            // invoice amount with this code's rate and quote in the current VAT
                            // period, or 0 when no rate row exists. A 100 percent rate makes the
                            // whole amount VAT.
                            if ((DateTime)postingRow["invoiceDate"] < fiscalYear.Rows[0][TzFiscalYearFilter.DateFrom].DateValue)
                            {
                                decimal vatPercent = 0M;
                                decimal vatQuote = 0M;
                                TzDataTable vatrate = null;
                                dbm.Table = TzTable.VATRates;
                                dbm.SelFlt = dbm.SelFlt.All;
                                dbm.Criteria.Add(TzVATRateFilter.TzVATFID, TzSQLOperator.Equal, (Int32)row["vatFID"], true);
                                dbm.Criteria.Add(TzVATRateFilter.TzVATPeriod, TzSQLOperator.Equal, TZ_CI.VatPeriodID, true);
                                nRet = dbm.dbSelect(out vatrate);
                                if (nRet != TzCommandError.Ok) return nRet;
                                if (vatrate.Rows.Count > 0)
                                {
                                    vatPercent = vatrate.Rows[0][TzVATRateFilter.TzVATRate].DecimalValue;
                                    vatQuote = vatrate.Rows[0][TzVATRateFilter.TzVATQuote].DecimalValue;
                                }

                                decimal total = (decimal)postingRow["invoiceAmount"];
                                decimal totalFC = (decimal)postingRow["invoiceAmountFC"];
                                decimal vatAmountPeriod = 0, vatFcAmountPeriod = 0; // new vatAmounts, just by increasing the vatPercent-rate instead of recalculation of vatPostings

                                if (vatPercent == 100M)
                                {
                                    vatAmountPeriod = total;
                                    vatFcAmountPeriod = totalFC;
                                }
                                else
                                {
                                    TzFormat.CalcVATAmount(total, vatPercent, vatQuote, true, TZ_CI.isVATSwissRounded, ref total, ref vatAmountPeriod);
                                    TzFormat.CalcVATAmount(totalFC, vatPercent, vatQuote, true, TZ_CI.isVATSwissRounded, ref totalFC, ref vatFcAmountPeriod);
                                }

                                postingRow["vatFcAmount"] = vatFcAmountPeriod;
                                postingRow["vatAmount"] = vatAmountPeriod;

                                postingRow["vatPercent"] = vatPercent;
                                postingRow["vatQuote"] = vatQuote;
                            }

                            // adjust amount and fcAmount
                            decimal dExchangeQuote = 1M, dExchangeRate = 1M;
                            // For an invoice in another currency, the foreign VAT is recomputed
                            // from the posting's own foreign amount, using the percent and quote
                            // chosen above.
                            if ((Int32)postingRow["invoiceCurrencyFID"] != clientCurrencyID)
                            {
                                decimal vatPercent = (decimal)postingRow["vatPercent"];
                                decimal vatQuote = (decimal)postingRow["vatQuote"];
                                decimal fcAmount = (decimal)postingRow["fcAmount"];
                                decimal fcVatAmount = 0;
                                if (vatPercent == 100)
                                {
                                    fcVatAmount = fcAmount;
                                }
                                else
                                {
                                    TzFormat.CalcVATAmount(fcAmount, vatPercent, vatQuote, true, TZ_CI.isVATSwissRounded, ref fcAmount, ref fcVatAmount);
                                }
                                postingRow["vatFcAmount"] = fcVatAmount;
                            }

                            // Below 100 percent, VAT is subtracted from amount and fcAmount to
                            // leave the base. At 100 percent, both stay unchanged.
                            if ((decimal)postingRow["vatPercent"] != 100)
                            {
                                postingRow["fcAmount"] = ((decimal)postingRow["fcAmount"])
                                    - ((decimal)postingRow["vatFcAmount"]);
                                postingRow["amount"] = ((decimal)postingRow["amount"])
                                    - ((decimal)postingRow["vatAmount"]);
                            }


                            if ((Int32)postingRow["invoiceCurrencyFID"] != clientCurrencyID)
                            {
                                // The rate is the newest currency rate dated on or before the
                                // document date. It is found with a DataTable.Select date literal
                                // in invariant format, sorted descending. Without such a rate, the
                                // currency's own rate is used, and the currency unit always serves
                                // as the quote.
                                DataRow[] xrates = rates.Select(string.Format("currencyFID = {0} AND dateFrom <={1}", postingRow["invoiceCurrencyFID"], "#" + ((DateTime)postingRow["docDate"]).ToString("d", CultureInfo.InvariantCulture) + "#"), "dateFrom DESC");// get last exchrate
                                if (xrates.Length > 0)
                                {
                                    dExchangeRate = (decimal)xrates[0]["rate"];
                                }
                                else
                                {
                                    dExchangeRate = (decimal)currencies.Select(string.Format("currencyID = {0} ", postingRow["invoiceCurrencyFID"]))[0]["rate"];
                                }
                                dExchangeQuote = (decimal)currencies.Select(string.Format("currencyID = {0} ", postingRow["invoiceCurrencyFID"]))[0]["unit"];
                                // A rate of exactly 1 keeps the local amounts computed above. Any
                                // other rate recomputes amount and VAT from the foreign figures.
                                if (dExchangeRate != 1)
                                {
                                    postingRow["amount"] = TzFormat.CalcAmount((decimal)postingRow["fcAmount"], dExchangeRate, dExchangeQuote, TZ_CI.isKCSwissRounded);
                                    postingRow["vatAmount"] = TzFormat.CalcAmount((decimal)postingRow["vatfcAmount"], dExchangeRate, dExchangeQuote, TZ_CI.isKCSwissRounded);
                                }
                            }
                        }

                        // Debits reduce and credits raise both the VAT total and the base total of
                        // the code.
                        if ((Boolean)postingRow["isDebit"])
                        {
                            fVatAmount -= (decimal)postingRow["vatAmount"];
                            fVatNetAmount -= (decimal)postingRow["amount"]; // baseAmount
                        }
                        else
                        {
                            fVatAmount += (decimal)postingRow["vatAmount"];
                            fVatNetAmount += (decimal)postingRow["amount"]; // baseAmount
                        }
                    }
                    dtVatAmounts.Columns.Add(row["vatFID"].ToString(), typeof(decimal));
                    dtVatAmounts.Rows[0][row["vatFID"].ToString()] = fVatAmount;
                    dtVatAmounts.Columns.Add("net_" + row["vatFID"].ToString(), typeof(decimal));
                    dtVatAmounts.Rows[0]["net_" + row["vatFID"].ToString()] = fVatNetAmount;
                    #endregion
                }

                // Only groups that have a result column receive the code's totals. A code listed
                // in two groups is added to both.
                if (dtResultTable.Columns.Contains(row["groupCode"].ToString()))
                {
                    dtResultTable.Rows[0][
                        "net_" + row["groupCode"].ToString()] = (decimal)dtResultTable.Rows[0][
                        "net_" + row["groupCode"].ToString()] + (decimal)dtVatAmounts.Rows[0]
                        ["net_" + row["vatFID"].ToString()];
                    dtResultTable.Rows[0][row["groupCode"].ToString()] = (decimal)dtResultTable.Rows[0]
                        [row["groupCode"].ToString()] + (decimal)dtVatAmounts.Rows[0]
                        [row["vatFID"].ToString()];
                }
            }


            #region add meta data

            // Header data for the form: the window, the print options and the creator text are
            // copied onto the result row.
            dtResultTable.Columns.Add("date", typeof(DateTime));
            dtResultTable.Rows[0]["date"] = dtDateUntil;

            dtResultTable.Columns.Add("dateFrom", typeof(DateTime));
            dtResultTable.Rows[0]["dateFrom"] = dtDateFrom;

            dtResultTable.Columns.Add("dateUntil", typeof(DateTime));
            dtResultTable.Rows[0]["dateUntil"] = dtDateUntil;

            dtResultTable.Columns.Add("emptyBlank", typeof(bool));
            dtResultTable.Rows[0]["emptyBlank"] = m_reportFilter.Rows[0]["emptyBlank"];

            dtResultTable.Columns.Add("creatorName", typeof(string));
            dtResultTable.Rows[0]["creatorName"] = m_reportFilter.Rows[0]["creatorName"];

            dtResultTable.Columns.Add("creatorPhone", typeof(string));
            dtResultTable.Rows[0]["creatorPhone"] = m_reportFilter.Rows[0]["creatorPhone"];

            dtResultTable.Columns.Add("creatorDetails", typeof(string));
            dtResultTable.Rows[0]["creatorDetails"] = m_reportFilter.Rows[0]["creatorDetails"];
            // A blank creatorDetails falls back to the name and phone joined by a space. If name
            // and phone are both blank, the name takes the details. Example: all three empty gives
            // a single space in both details and name.
            if (dtResultTable.Rows[0]["creatorDetails"].ToString().Trim() == String.Empty)
            {
                dtResultTable.Rows[0]["creatorDetails"] =
                    dtResultTable.Rows[0]["creatorName"] + " " + dtResultTable.Rows[0]["creatorPhone"];
            }
            if (dtResultTable.Rows[0]["creatorName"].ToString().Trim() == String.Empty &&
                dtResultTable.Rows[0]["creatorPhone"].ToString().Trim() == String.Empty)
            {
                dtResultTable.Rows[0]["creatorName"] = dtResultTable.Rows[0]["creatorDetails"];
            }

            dtResultTable.Columns.Add("vatSimplefied", typeof(string));
            dtResultTable.Rows[0]["vatSimplefied"] = m_reportFilter.Rows[0]["vatSimplefied"];

            dtResultTable.Columns.Add("printDate", typeof(DateTime));
            dtResultTable.Rows[0]["printDate"] = DateTime.Now;
            #endregion

            // The helper tables are removed from the outgoing set once their data has been read.
            TzReportBase.RemoveOutReportFilterTable(TZ_CI, "VatGroupDetail");
            TzReportBase.RemoveOutReportFilterTable(TZ_CI, "Vat");
            TzReportBase.RemoveOutReportFilterTable(TZ_CI, "VATGroup");
            TzReportBase.RemoveOutReportFilterTable(TZ_CI, "Client");


            m_dataMember = dtResultTable;



            // Result columns that the filter does not yet have are appended together with their
            // values. Columns the filter already has keep the filter's value.
            foreach (DataColumn column in m_dataMember.Columns)
            {
                if (!m_reportFilter.Columns.Contains(column.ColumnName))
                {
                    m_reportFilter.Columns.Add(column.ColumnName, column.DataType);
                    m_reportFilter.Rows[0][column.ColumnName] = m_dataMember.Rows[0][column.ColumnName];
                }
            }
            return nRet;
        }


        /// <summary>
        /// Builds the result row by fetching all postings for the groups' VAT codes in one query.
        /// For payment-based VAT it adds carried-over invoices and pro-rates by open balance. It
        /// can convert to a chosen currency, then books each posting to the group codes of the VAT
        /// period that its date and rate select.
        /// </summary>
        internal TzCommandError GetDataMemberOldApproach(TzNetClient TZ_CI)
        {
            #region prepare

            TzCommandError nRet = TzCommandError.Ok;

            if (!m_reportFilter.Columns.Contains("vatSimplefied"))
            {
                m_reportFilter.Columns.Add("vatSimplefied", typeof(bool));
            }
            DataTable dtClient = TzReportBase.GetOutReportFilterTable(TZ_CI, "Client");
            bool vatPaymentBased = (bool)dtClient.Rows[0]["vatPaymentBased"];
            m_reportFilter.Rows[0]["vatSimplefied"] = dtClient.Rows[0]["vatSimplefied"];
            bool bDeduct = (bool)m_reportFilter.Rows[0]["deductPreviousReports"];
            // Uses CreateFilter's sentinels: a currencyFID of -1 keeps the client currency, and an
            // exchangeRate of 0 asks for dated rates.
            Int32 nCurrencyFID = (Int32)m_reportFilter.Rows[0]["currencyFID"];
            Decimal dExchangeRate = (Decimal)m_reportFilter.Rows[0]["exchangeRate"];

            DataTable dtGroupDetail = TzReportBase.GetOutReportFilterTable(TZ_CI, "VatGroupDetail");

            DateTime dtDateFrom = DateTime.Now; // vat period startdate
            DateTime dtDateUntil = DateTime.Now; // vat period enddate

            nRet = SQLTransaction.GetDates(TZ_CI, ref dtDateFrom, ref dtDateUntil);

            if (nRet != TzCommandError.Ok) return nRet;

            // Example without deduction: a filter of day 1 to day 40 against a period of day 10 to
            // day 30 gives day 1 to day 30. With deduction, the same inputs give day 10 to day 30.
            if (bDeduct)
            {
                dtDateFrom = ((DateTime)m_reportFilter.Rows[0]["dateFrom"]).Date > dtDateFrom.Date ?
                    ((DateTime)m_reportFilter.Rows[0]["dateFrom"]).Date : dtDateFrom.Date;
            }
            else dtDateFrom = ((DateTime)m_reportFilter.Rows[0]["dateFrom"]).Date;
            dtDateUntil = ((DateTime)m_reportFilter.Rows[0]["dateUntil"]).Date < dtDateUntil.Date ?
                ((DateTime)m_reportFilter.Rows[0]["dateUntil"]).Date : dtDateUntil.Date;

            #endregion

            #region setup basic QM variables for currency handling

            TzDBManager dbm = new TzDBManager(TZ_CI, false);
            TzCurrencyDailyRateManager mgrCurrency = null;
            Decimal dClientUnit = 1.0M;
            String strClientIsoCode = String.Empty;

            //get the default currency of the client
            //(needed to compare with input currency-id to know if additional handling is needed)
            TzDataTable dtClientCurrency;
            // The client's default currency comes from the defaults table, and row 0 is read. A
            // requested currency equal to it is handled like -1, with no conversion.
            dbm.Table = TzTable.IsDefaults;
            dbm.SelFlt = dbm.SelFlt.Empty | TzIsDefaultFilter.CurrencyFID;
            dbm.FrnFlt = dbm.FrnFlt.Empty | TzIsDefaultFrnFilter.CurrencySymbol;
            dbm.Criteria.Add(TzIsDefaultFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID, true);
            nRet = dbm.dbSelect(out dtClientCurrency);
            if (nRet != TzCommandError.Ok) return nRet;

            if (nCurrencyFID != -1 &&
                dtClientCurrency.Rows[0][TzIsDefaultFilter.CurrencyFID].IntValue != nCurrencyFID) // do not need any currency-handling for standard-currency
            {
                // this is needed in case of valuated postings for a specific exchangeCurrency/Rate
                TzDataTable dtCurrency;
                TzDataTable dtExchRate = null;

                // The requested currency's symbol and unit are kept. The symbol is stamped on the
                // result and compared with saved reports, and the unit scales the conversion of
                // every posting.
                dbm.Table = TzTable.Currencies;
                dbm.SelFlt = dbm.SelFlt.Empty | TzCurrencyFilter.Symbol | TzCurrencyFilter.Rate | TzCurrencyFilter.Unit | TzCurrencyFilter.CurrencyID;
                dbm.Criteria.Add(TzCurrencyFilter.CurrencyID, TzSQLOperator.Equal, nCurrencyFID, true);
                nRet = dbm.dbSelect(out dtCurrency);
                if (nRet != TzCommandError.Ok) return nRet;

                strClientIsoCode = dtCurrency.Rows[0][TzCurrencyFilter.Symbol].StringTrimValue;
                dClientUnit = dtCurrency.Rows[0][TzCurrencyFilter.Unit].DecimalValue;
                
                // Without a fixed rate, all dated rates of the currency are loaded for lookup by
                // date. With one, the currency row's rate is overwritten and null is passed as the
                // dated rates.
                if (dExchangeRate == 0)
                {
                    dbm.Table = TzTable.CurrencyRates;
                    dbm.SelFlt = dbm.SelFlt.Empty | TzCurrencyRateFilter.DateFrom | TzCurrencyRateFilter.Rate | TzCurrencyRateFilter.CurrencyFID;
                    dbm.Criteria.Add(TzCurrencyRateFilter.CurrencyFID, TzSQLOperator.Equal, nCurrencyFID, true);
                    nRet = dbm.dbSelect(out dtExchRate);
                    if (nRet != TzCommandError.Ok) return nRet;
                }
                else
                {
                    dtCurrency.Rows[0][TzCurrencyFilter.Rate].Value = dExchangeRate; //overwrite rate from current rate-tab (not the day-related)
                }
                // mgrCurrency exists only when a different currency was requested. Left null, it
                // skips conversion in the posting loop.
                mgrCurrency = new TzCurrencyDailyRateManager();
                mgrCurrency.AddData(dtCurrency, dtExchRate);
            }
            #endregion setup basic QM variables for currency handling

            #region createsums (vatcodes)

            // get the saved report filters of the GL reports folder (59) for the current fiscal year
            TzDataTable dtRepFilters = null;
            dbm.Table = TzTable.ReportFilters;
            dbm.FrnFlt = dbm.FrnFlt.Empty | TzReportFilterFrnFilter.ReportType;
            dbm.Criteria.Add(TzReportFilterFrnFilter.FolderID, TzSQLOperator.Equal, 59, true);
            dbm.Criteria.Add(TzReportFilterFrnFilter.FiscalYearID, TzSQLOperator.Equal, TZ_CI.FiscalYearID, true);
            nRet = dbm.dbSelect(out dtRepFilters);
            if (nRet != TzCommandError.Ok) return nRet;

            DataTable dtRetainedEarningsFilter = null; 
            // Merges every saved filter of folder 59 and the current fiscal year into one table.
            // The first body sets the columns, later bodies add the missing ones, and each
            // contributes its row 0.
            foreach (DataRow repFilter in dtRepFilters.Rows)
            {
                DataTable tblReportFilter = null;
                SQLTransaction.GetTableFromBytes((byte[])repFilter["filterBody"], "ReportFilter", ref tblReportFilter);
                
                if (dtRetainedEarningsFilter == null)
                {
                    dtRetainedEarningsFilter = new DataTable();
                    dtRetainedEarningsFilter = tblReportFilter.Clone();
                }
                else
                {
                    foreach (DataColumn column in tblReportFilter.Columns)
                    {
                        if(dtRetainedEarningsFilter.Columns.Contains(column.ColumnName))
                        {
                            continue;
                        }
                        dtRetainedEarningsFilter.Columns.Add(column.ColumnName, column.DataType);
                    }
                }
                dtRetainedEarningsFilter.ImportRow(tblReportFilter.Rows[0]);
            }

            #region construct dtResultTable from groupCodes

            TzDataTable dtPeriodGroups = null;
            dbm.Table = TzTable.VATPeriodGroups;
            dbm.SelFlt = dbm.SelFlt.All;
            dbm.FrnFlt = dbm.FrnFlt.Empty | TzVATPeriodGroupFrnFilter.InvariantCode;
            dbm.Criteria.Add(TzVATPeriodGroupFilter.TzVATPeriodID, TzSQLOperator.Equal, TZ_CI.VatPeriodID, true);
            nRet = dbm.dbSelect(out dtPeriodGroups);
            if (nRet != TzCommandError.Ok) return nRet;

            DataTable dtResultTable = new DataTable("VatGroup");
            dtResultTable.Rows.Add(dtResultTable.NewRow());

            // Outside edit mode, every VAT group gets zeroed columns, and saved values of groups
            // not linked to this period are checked.
            if (!LastGetForEdit)
            {
                TzDataTable dtVatGroupIDs = null;
                dbm.Table = TzTable.VATGroups;
                dbm.SelFlt = dbm.SelFlt.All;
                nRet = dbm.dbSelect(out dtVatGroupIDs);
                if (nRet != TzCommandError.Ok) return nRet;

                foreach (TzDataRow drVATGroupID in dtVatGroupIDs.Rows)
                {
                    dtResultTable.Columns.Add(
                        drVATGroupID[TzVATGroupFilter.InvariantCode].StringTrimValue, typeof(decimal));
                    dtResultTable.Columns[drVATGroupID[TzVATGroupFilter.InvariantCode].StringTrimValue].DefaultValue = 0;
                    dtResultTable.Rows[0][drVATGroupID[TzVATGroupFilter.InvariantCode].StringTrimValue] = 0;
                    dtResultTable.Columns.Add("net_" + drVATGroupID[TzVATGroupFilter.InvariantCode].StringTrimValue, typeof(decimal));
                    dtResultTable.Columns["net_" + drVATGroupID[TzVATGroupFilter.InvariantCode].StringTrimValue].DefaultValue = 0;
                    dtResultTable.Rows[0]["net_" + drVATGroupID[TzVATGroupFilter.InvariantCode].StringTrimValue] = 0;
                    dtResultTable.Columns.Add("rate_" + drVATGroupID[TzVATGroupFilter.InvariantCode].StringTrimValue, typeof(decimal));
                    dtResultTable.Columns["rate_" + drVATGroupID[TzVATGroupFilter.InvariantCode].StringTrimValue].DefaultValue = 0;
                    dtResultTable.Rows[0]["rate_" + drVATGroupID[TzVATGroupFilter.InvariantCode].StringTrimValue] = 0;
                }

                // Each non-zero saved value of a known group missing from the current period goes
                // through ProcessNotCompatible. An error result stops the build at once.
                if (bDeduct && dtRetainedEarningsFilter != null)
                {
                    //check values from saved report
                    foreach (DataColumn resultColumn in dtRetainedEarningsFilter.Columns)
                    {
                        foreach (TzDataRow codeRow in dtVatGroupIDs.Rows)
                        {
                            // does group exists in new(fresh fetched) groupCode table
                            if (codeRow[TzVATGroupFilter.InvariantCode].StringTrimValue == resultColumn.ColumnName)
                            {
                                bool bExists = false;

                                //check if group is used in the current period
                                foreach (TzDataRow periodRow in dtPeriodGroups.Rows)
                                {
                                    if (periodRow[TzVATPeriodGroupFrnFilter.InvariantCode].StringTrimValue == resultColumn.ColumnName)
                                    {
                                        bExists = true;
                                        break;
                                    }
                                }
                                if (!bExists)
                                {
                                    foreach (DataRow filterRow in dtRetainedEarningsFilter.Rows)
                                    {
                                        if (!filterRow.IsNull(resultColumn) &&
                                            (decimal)filterRow[resultColumn] != 0)
                                        {
                                            nRet = ProcessNotCompatible(TZ_CI, String.Format("Group {0} with value {1} does not exist in current period", resultColumn.ColumnName, (decimal)filterRow[resultColumn]));
                                            if (nRet != TzCommandError.Ok) return nRet;
                                        }
                                    }
                                }
                            }
                        }                        
                    }
                }
            }
            #endregion

            #region deduct saved report values

            // Creates the missing columns for each period group. With deduction on, it then
            // subtracts every saved row's tax and "net_" value for that code from the starting
            // zero.
            foreach (TzDataRow periodRow in dtPeriodGroups.Rows)
            {
                if (!dtResultTable.Columns.Contains(periodRow[
                    TzVATPeriodGroupFrnFilter.InvariantCode].StringTrimValue))
                {
                    dtResultTable.Columns.Add(periodRow[
                            TzVATPeriodGroupFrnFilter.InvariantCode].StringTrimValue, typeof(decimal));
                    dtResultTable.Columns[periodRow[
                            TzVATPeriodGroupFrnFilter.InvariantCode].StringTrimValue].DefaultValue = 0;
                    dtResultTable.Rows[0][periodRow[
                            TzVATPeriodGroupFrnFilter.InvariantCode].StringTrimValue] = 0;
                    dtResultTable.Columns.Add("net_" + periodRow[
                            TzVATPeriodGroupFrnFilter.InvariantCode].StringTrimValue, typeof(decimal));
                    dtResultTable.Columns["net_" + periodRow[
                            TzVATPeriodGroupFrnFilter.InvariantCode].StringTrimValue].DefaultValue = 0;
                    dtResultTable.Rows[0]["net_" + periodRow[
                            TzVATPeriodGroupFrnFilter.InvariantCode].StringTrimValue] = 0;
                    dtResultTable.Columns.Add("rate_" + periodRow[
                            TzVATPeriodGroupFrnFilter.InvariantCode].StringTrimValue, typeof(decimal));
                    dtResultTable.Columns["rate_" + periodRow[
                            TzVATPeriodGroupFrnFilter.InvariantCode].StringTrimValue].DefaultValue = 0;
                    dtResultTable.Rows[0]["rate_" + periodRow[
                            TzVATPeriodGroupFrnFilter.InvariantCode].StringTrimValue] = 0;
                }

                if (bDeduct && dtRetainedEarningsFilter != null)
                {
                    foreach (DataRow filterRow in dtRetainedEarningsFilter.Rows)
                    {
                        // A saved report made in a currency other than this run's goes through
                        // ProcessNotCompatible. Here an empty string means the client currency,
                        // and a null saved code is first written as empty. The check runs once per
                        // saved row for every period group.
                        if (filterRow.Table.Columns.Contains("currencyCode"))
                        {
                            if (filterRow.IsNull("currencyCode"))
                            {
                                filterRow["currencyCode"] = String.Empty;
                            }
                            if ((string)filterRow["currencyCode"] != strClientIsoCode)
                            {
                                nRet = ProcessNotCompatible(TZ_CI, String.Format("Saved period currency {0} is not equal to current currency {1}", filterRow["currencyCode"], strClientIsoCode));
                                if (nRet != TzCommandError.Ok) return nRet;
                            }
                        }

                        // Example: saved rows holding 60 and 40 for a code, plus postings of 250
                        // booked later, leave 150 in that code's tax column.
                        if (dtRetainedEarningsFilter.Columns.Contains(periodRow[
                            TzVATPeriodGroupFrnFilter.InvariantCode].StringTrimValue) &&
                            !filterRow.IsNull(periodRow[
                            TzVATPeriodGroupFrnFilter.InvariantCode].StringTrimValue))
                        {
                            dtResultTable.Rows[0][periodRow[
                                TzVATPeriodGroupFrnFilter.InvariantCode].StringTrimValue] =
                                    (decimal)dtResultTable.Rows[0][periodRow[
                                    TzVATPeriodGroupFrnFilter.InvariantCode].StringTrimValue] -
                                    (decimal)filterRow[periodRow[
                                    TzVATPeriodGroupFrnFilter.InvariantCode].StringTrimValue];
                        }

                        if (dtRetainedEarningsFilter.Columns.Contains("net_" + periodRow[
                            TzVATPeriodGroupFrnFilter.InvariantCode].StringTrimValue) &&
                            !filterRow.IsNull("net_" + periodRow[
                            TzVATPeriodGroupFrnFilter.InvariantCode].StringTrimValue))
                        {
                            dtResultTable.Rows[0]["net_" + periodRow[
                            TzVATPeriodGroupFrnFilter.InvariantCode].StringTrimValue] =
                                (decimal)dtResultTable.Rows[0]["net_" + periodRow[
                                TzVATPeriodGroupFrnFilter.InvariantCode].StringTrimValue] -
                                (decimal)filterRow["net_" + periodRow[
                                TzVATPeriodGroupFrnFilter.InvariantCode].StringTrimValue];
                        }
                    }
                }
            }

            #endregion

            #region fill groups-info

            DataTable dtVatGroups = new DataTable();
            dtVatGroups.Columns.Add("rate", typeof(decimal));
            dtVatGroups.Columns.Add("vatItemsCount", typeof(int));
            Hashtable groups = new Hashtable();

            // creates Hashtable from vat codes
            Hashtable textIndex = SQLTransaction.TableToIntHash(TzReportBase.GetOutReportFilterTable(
                TZ_CI, "VAT"), "vatID");

            // get viewRow
            // used to improve selection of side-TzPostings, to select
            // only Postings between tabel-specific range.
            TzDBDataViewManager viewR = null;
            // The VAT report data view contributes its criteria to the posting query that follows.
            nRet = TzDBDataViewManager.GetInstance(TZ_CI, TzDataViewEnum.VATReport, ref viewR);
            if (nRet != TzCommandError.Ok) return nRet;

            // get the start date of the first fiscal year
            TzDataTable fiscalYear = null;
            // Ascending order with a single row returns the start of the earliest fiscal year on
            // record. It is the cut-off for carried-over invoices.
            dbm.Table = TzTable.FiscalYears;
            dbm.TopValue = 1;
            dbm.SelFlt = dbm.SelFlt.Empty | TzFiscalYearFilter.DateFrom;
            dbm.Criteria.Add(TzFiscalYearFilter.ClientID, TzSQLOperator.Equal, TZ_CI.ClientID, true);
            dbm.Order.Add(TzFiscalYearFilter.DateFrom, SortOrder.Ascending);
            nRet = dbm.dbSelect(out fiscalYear);
            if (nRet != TzCommandError.Ok) return nRet;

            #endregion

            #region get post-informations

            DataTable debitCreditPostings = null;

            // vat codes used in the groups
            List<int> vatIDs = new List<int>();
            // Distinct VAT code IDs across all group details. They serve as the IN list for both
            // posting queries below.
            foreach (DataRow row in dtGroupDetail.Rows)
            {
                if (!vatIDs.Contains((Int32)row["vatFID"]))
                {
                    vatIDs.Add((Int32)row["vatFID"]);
                }
            }

            // Reset clears criteria, ordering and column choices left from earlier queries on this
            // manager.
            dbm.Reset();
            dbm.Table = TzTable.Postings;
            viewR.FillDBManagerCriteria(dbm);
            dbm.Criteria.Add(TzPostingFilter.VATCode, TzSQLOperator.In, vatIDs, true);
            dbm.SelFlt = dbm.SelFlt.Empty | TzPostingFilter.DocPostingID | TzPostingFilter.VATCode
                | TzPostingFilter.Amount | TzPostingFilter.VATAmount | TzPostingFilter.VATPercent;
            dbm.FrnFlt = dbm.FrnFlt.Empty | TzPostingFrnFilter.DocDate | TzPostingFrnFilter.InvoiceDate;

            // Document-date mode keeps postings dated inside the window.
            if (!vatPaymentBased)
            {
                dbm.Criteria.Add(TzPostingFrnFilter.DocDate, TzSQLOperator.GreaterThanOrEqualTo, dtDateFrom, true);
                dbm.Criteria.Add(TzPostingFrnFilter.DocDate, TzSQLOperator.LessThanOrEqualTo, dtDateUntil, true);
            }
            else
            {
                dbm.FrnFlt = dbm.FrnFlt | TzPostingFrnFilter.InvoiceCustomBalanceNoValuation | TzPostingFrnFilter.InvoiceCustomBalance |
                             TzPostingFrnFilter.InvoiceAmount | TzPostingFrnFilter.InvoicePeriodBalance | TzPostingFrnFilter.InvoicePeriodBalanceNoValuation;

                // Payment-based mode keeps a posting dated inside the window whose invoice custom
                // balance is zero or whose non-valuated custom balance differs from the invoice
                // amount. It also keeps any posting whose invoice period balance differs from the
                // invoice amount.
                dbm.Criteria.BeginGroup();
                dbm.Criteria.BeginGroup();
                dbm.Criteria.Add(TzPostingFrnFilter.DocDate, TzSQLOperator.GreaterThanOrEqualTo, dtDateFrom, true);
                dbm.Criteria.Add(TzPostingFrnFilter.DocDate, TzSQLOperator.LessThanOrEqualTo, dtDateUntil, true);
                dbm.Criteria.BeginGroup();
                dbm.Criteria.Add(TzPostingFrnFilter.InvoiceCustomBalance, TzSQLOperator.Equal, 0, true);
                dbm.Criteria.GroupOperator(TzSQLGroupOperator.Or);
                dbm.Criteria.Add(TzPostingFrnFilter.InvoiceCustomBalanceNoValuation, TzSQLOperator.NotEqual, TzPostingFrnFilter.InvoiceAmount, true);
                dbm.Criteria.EndGroup();
                dbm.Criteria.EndGroup();

                dbm.Criteria.GroupOperator(TzSQLGroupOperator.Or);
                dbm.Criteria.Add(TzPostingFrnFilter.InvoicePeriodBalance, TzSQLOperator.NotEqual, TzPostingFrnFilter.InvoiceAmount, true);
                dbm.Criteria.EndGroup();
            }
            dbm.SetParam(TzFieldParam.Date, dtDateUntil);
            dbm.SetParam(TzFieldParam.FromDate, dtDateFrom);
            dbm.SetParam(TzFieldParam.UntilDate, dtDateUntil);

            nRet = dbm.dbSelect(out debitCreditPostings);
            if (nRet != TzCommandError.Ok) return nRet;

            // The non-valuated balances take over the plain balance column names, so the
            // pro-rating loop below reads the non-valuated figures.
            if (vatPaymentBased)
            {
                debitCreditPostings.Columns.Remove("invoiceCustomBalance");
                debitCreditPostings.Columns.Remove("invoicePeriodBalance");
                debitCreditPostings.Columns["invoiceCustomBalanceNoValuation"].ColumnName = "invoiceCustomBalance";
                debitCreditPostings.Columns["invoicePeriodBalanceNoValuation"].ColumnName = "invoicePeriodBalance";

                // add the invoices of former fiscal years, paid within this period
                DateTime dtFiscalYearStart = fiscalYear.Rows[0][TzFiscalYearFilter.DateFrom].DateValue;
                TzDataTable dtInvoices = null;
                dbm.Table = TzTable.Postings;
                dbm.SelFlt = dbm.SelFlt.Empty | TzPostingFilter.DocPostingID | TzPostingFilter.Amount
                    | TzPostingFilter.VATAmount | TzPostingFilter.InvoiceFID;
                dbm.FrnFlt = dbm.FrnFlt.Empty | TzPostingFrnFilter.InvoiceCustomBalanceNoValuation | TzPostingFrnFilter.InvoiceAmount |
                             TzPostingFrnFilter.DocDate | TzPostingFrnFilter.InvoicePeriodBalance | TzPostingFrnFilter.InvoiceDate |
                             TzPostingFrnFilter.InvoiceDebitCredit | TzPostingFrnFilter.InvoiceVATCode | TzPostingFrnFilter.InvoicePeriodBalanceNoValuation;
                // Looks for window payments on non-cancelled invoices dated before the earliest
                // fiscal year start, where the invoice VAT code is in the list and the
                // non-valuated period balance differs from the invoice amount. Distinct rows
                // ordered by invoice ID keep each invoice's rows together.
                dbm.Criteria.Add(TzPostingFrnFilter.DocDate, TzSQLOperator.GreaterThanOrEqualTo, dtDateFrom, true);
                dbm.Criteria.Add(TzPostingFrnFilter.DocDate, TzSQLOperator.LessThanOrEqualTo, dtDateUntil, true);
                dbm.Criteria.Add(TzPostingFrnFilter.InvoiceDate, TzSQLOperator.LessThan, dtFiscalYearStart, true);
                dbm.Criteria.Add(TzPostingFilter.InvoiceFID, TzSQLOperator.NotEqual, Guid.Empty, true);
                dbm.Criteria.Add(TzPostingFrnFilter.InvoicePeriodBalanceNoValuation, TzSQLOperator.NotEqual, TzPostingFrnFilter.InvoiceAmount, true);
                dbm.Criteria.Add(TzPostingFrnFilter.InvoiceVATCode, TzSQLOperator.In, vatIDs, true);
                dbm.Criteria.Add(TzPostingFrnFilter.IsCancelled, TzSQLOperator.Equal, false, true);
                dbm.SetParam(TzFieldParam.Date, dtDateUntil);
                dbm.SetParam(TzFieldParam.FromDate, dtDateFrom);
                dbm.SetParam(TzFieldParam.UntilDate, dtDateUntil);
                dbm.Order.Add(TzPostingFilter.InvoiceFID);
                nRet = dbm.dbSelectDistinct(out dtInvoices);
                if (nRet != TzCommandError.Ok) return nRet;

                Guid lastInvoiceID = Guid.Empty;
                foreach (TzDataRow invoiceRow in dtInvoices.Rows)
                {
                    TzDataRow drVatRate;
                    // Rate and quote come from the VAT period holding the payment date. With no
                    // matching period or rate row, both are 0.
                    nRet = GetVATRate(TZ_CI, invoiceRow[TzPostingFrnFilter.InvoiceVATCode].IntValue, invoiceRow[TzPostingFrnFilter.DocDate].DateValue, out drVatRate);
                    if (nRet != TzCommandError.Ok) return nRet;

                    decimal vatPercent = drVatRate == null ? 0M : drVatRate[TzVATRateFilter.TzVATRate].DecimalValue;
                    decimal vatQuote = drVatRate == null ? 0M : drVatRate[TzVATRateFilter.TzVATQuote].DecimalValue;

                    // Only the first row of each invoice creates a synthetic posting at the top of
                    // the table. Its docDate is the invoice date and it leaves invoiceDate null,
                    // so later period lookups use the invoice date.
                    if (lastInvoiceID != invoiceRow[TzPostingFilter.InvoiceFID].GuidValue)
                    {
                        lastInvoiceID = invoiceRow[TzPostingFilter.InvoiceFID].GuidValue;

                        DataRow newRow = debitCreditPostings.NewRow();
                        newRow["vatFID"] = invoiceRow[TzPostingFrnFilter.InvoiceVATCode].IntValue;
                        newRow["docDate"] = invoiceRow[TzPostingFrnFilter.InvoiceDate].DateValue;
                        newRow["invoiceAmount"] = invoiceRow[TzPostingFrnFilter.InvoiceAmount].Value;
                        newRow["invoicePeriodBalance"] = invoiceRow[TzPostingFrnFilter.InvoicePeriodBalanceNoValuation].Value;

                        decimal netAmount = invoiceRow[TzPostingFrnFilter.InvoiceAmount].DecimalValue;
                        decimal vatAmount = 0;
                        // At a 100 percent rate, both amount and vatAmount are set to the full
                        // invoice amount. Otherwise CalcVATAmount writes the base and the VAT back
                        // through its ref arguments.
                        if (vatPercent == 100M)
                        {
                            vatAmount = netAmount;
                        }
                        else
                        {
                            TzFormat.CalcVATAmount(invoiceRow[TzPostingFrnFilter.InvoiceAmount].DecimalValue, vatPercent, vatQuote, true, TZ_CI.isVATSwissRounded, ref netAmount, ref vatAmount);
                        }
                        newRow["amount"] = netAmount;
                        newRow["vatAmount"] = vatAmount;
                        newRow["vatPercent"] = vatPercent;
                        // An invoice debit/credit value of 2 makes the synthetic row a credit, and
                        // any other value makes it a debit.
                        newRow["isDebit"] = !(invoiceRow[TzPostingFrnFilter.InvoiceDebitCredit].IntValue == 2);
                        debitCreditPostings.Rows.InsertAt(newRow, 0);
                    }
                }
            }

            foreach (DataRow postingRow in debitCreditPostings.Rows)
            {
                // Pro-rating applies only in payment-based mode and only to rows that have an
                // invoice amount.
                if (vatPaymentBased && !Convert.IsDBNull(postingRow["invoiceAmount"]))
                {
                    // Rows dated outside the window, such as the synthetic ones, are scaled by the
                    // period balance. Rows inside it are scaled by the custom balance. Either
                    // balance is used only when it and the invoice amount are non-zero and differ.
                    if ((DateTime)postingRow["docDate"] < dtDateFrom || (DateTime)postingRow["docDate"] > dtDateUntil)
                    {
                        if ((decimal)postingRow["invoiceAmount"] != 0 &&
                            (decimal)postingRow["invoicePeriodBalance"] != 0 &&
                            (decimal)postingRow["invoicePeriodBalance"] != (decimal)postingRow["invoiceAmount"])
                        {
                            // The factor is one minus the balance's share of the invoice. Example:
                            // invoice 1000, balance 250: the factor is 0.75, so an amount of 800
                            // becomes 600.
                            decimal percentage = 1 - (decimal)postingRow["invoicePeriodBalance"] / (decimal)postingRow["invoiceAmount"];
                            postingRow["amount"] = percentage * (decimal)postingRow["amount"];
                            postingRow["vatAmount"] = percentage * (decimal)postingRow["vatAmount"];
                        }
                    }
                    else if ((decimal)postingRow["invoiceAmount"] != 0 &&
                        (decimal)postingRow["invoiceCustomBalance"] != 0 &&
                        (decimal)postingRow["invoiceCustomBalance"] != (decimal)postingRow["invoiceAmount"])
                    {
                        decimal percentage = 1 - (decimal)postingRow["invoiceCustomBalance"] / (decimal)postingRow["invoiceAmount"];
                        postingRow["amount"] = percentage * (decimal)postingRow["amount"];
                        postingRow["vatAmount"] = percentage * (decimal)postingRow["vatAmount"];
                    }
                }

                // Converts VAT and base with the rate valid on the document date and the requested
                // currency's unit.
                if (mgrCurrency != null)
                {
                    postingRow["vatAmount"] = TzFormat.CalcFCAmount((decimal)postingRow["vatAmount"], mgrCurrency.GetRate(nCurrencyFID, (DateTime)postingRow["docDate"]), dClientUnit);
                    postingRow["amount"] = TzFormat.CalcFCAmount((decimal)postingRow["amount"], mgrCurrency.GetRate(nCurrencyFID, (DateTime)postingRow["docDate"]), dClientUnit);
                }

                // Debits are negated, so credits add to the group totals and debits reduce them.
                if ((Boolean)postingRow["isDebit"])
                {
                    postingRow["vatAmount"] = -(decimal)postingRow["vatAmount"];
                    postingRow["amount"] = -(decimal)postingRow["amount"];
                }
            }

            #endregion

			// Averages each group's VAT rates into its "rate_" column. A VAT code missing from the
			// VAT helper table ends the build with VATReportMissingVatCode.
			foreach (DataRow row in dtGroupDetail.Rows)
			{
				Guid groupFID = (Guid)row["vatGroupFID"];
				DataRow newVatGroups;
				if (!groups.Contains(groupFID))
				{
                    newVatGroups = dtVatGroups.NewRow();
                    newVatGroups["rate"] = 0;
                    newVatGroups["vatItemsCount"] = 0;
                    groups.Add(groupFID, newVatGroups);
				}
				newVatGroups = (DataRow)groups[groupFID];
               

				if (!textIndex.ContainsKey((Int32)row["vatFID"]))
				{
					return TzCommandError.VATReportMissingVatCode;
				}

				newVatGroups["rate"] = (decimal)newVatGroups["rate"] +
					(decimal)((DataRow)textIndex[(Int32)row["vatFID"]])["rate"];
				newVatGroups["vatItemsCount"] = (Int32)newVatGroups["vatItemsCount"] + 1;
				dtResultTable.Rows[0]["rate_" + row["groupCode"].ToString()] = (decimal)newVatGroups["rate"] /
					(decimal)(Int32)newVatGroups["vatItemsCount"];
			}

            // Each posting's period comes from its document date, or from its invoice date when
            // VAT is payment-based and that date is present. The lookup falls back to the current
            // period when the code's rate in the dated period differs from the posting's percent.
            foreach (DataRow postingRow in debitCreditPostings.Rows)
            {
                int vatPeriodID;
                nRet = GetVATPeriodID(TZ_CI,
                    !vatPaymentBased || postingRow.IsNull("invoiceDate") ? (DateTime)postingRow["docDate"] : (DateTime)postingRow["invoiceDate"],
                    (Int32)postingRow["vatFID"], (decimal)postingRow["vatPercent"], out vatPeriodID);
                if (nRet != TzCommandError.Ok) return nRet;

                IList<string> codes;
                nRet = GetGroupCodes(TZ_CI, (Int32)postingRow["vatFID"], vatPeriodID, out codes);
                if (nRet != TzCommandError.Ok) return nRet;

                // A posting whose VAT code has no groups in the chosen period adds nothing. Group
                // codes that lack a result column are skipped, while each remaining code receives
                // the base and the VAT.
                if (codes != null)
                {
                    foreach (string code in codes)
                    {
                        if (!dtResultTable.Columns.Contains(code)) continue;
                        dtResultTable.Rows[0]["net_" + code] = (decimal)dtResultTable.Rows[0]["net_" + code] + (decimal)postingRow["amount"];
                        dtResultTable.Rows[0][code] = (decimal)dtResultTable.Rows[0][code] + (decimal)postingRow["vatAmount"];
                    }
                }
            }
			#endregion

			#region add meta data

			// Copies the window, the print options and the creator text from the filter onto the
			// result row for the form header.
			dtResultTable.Columns.Add("date", typeof(DateTime));
			dtResultTable.Rows[0]["date"] = dtDateUntil;

			dtResultTable.Columns.Add("dateFrom", typeof(DateTime));
			dtResultTable.Rows[0]["dateFrom"] = dtDateFrom;

			dtResultTable.Columns.Add("dateUntil", typeof(DateTime));
			dtResultTable.Rows[0]["dateUntil"] = dtDateUntil;

			dtResultTable.Columns.Add("emptyBlank", typeof(bool));
			dtResultTable.Rows[0]["emptyBlank"] = m_reportFilter.Rows[0]["emptyBlank"];

			dtResultTable.Columns.Add("creatorName", typeof(string));
			dtResultTable.Rows[0]["creatorName"] = m_reportFilter.Rows[0]["creatorName"];

			dtResultTable.Columns.Add("creatorPhone", typeof(string));
			dtResultTable.Rows[0]["creatorPhone"] = m_reportFilter.Rows[0]["creatorPhone"];

			dtResultTable.Columns.Add("creatorDetails", typeof(string));
			dtResultTable.Rows[0]["creatorDetails"] = m_reportFilter.Rows[0]["creatorDetails"];
			// Blank details become the name and phone joined by a space. When name and phone are
			// both blank, the name takes the details text.
			if (dtResultTable.Rows[0]["creatorDetails"].ToString().Trim() == String.Empty)
			{
				dtResultTable.Rows[0]["creatorDetails"] =
					dtResultTable.Rows[0]["creatorName"] + " " + dtResultTable.Rows[0]["creatorPhone"];
			}
			if (dtResultTable.Rows[0]["creatorName"].ToString().Trim() == String.Empty &&
				dtResultTable.Rows[0]["creatorPhone"].ToString().Trim() == String.Empty)
			{
				dtResultTable.Rows[0]["creatorName"] = dtResultTable.Rows[0]["creatorDetails"];
			}

			dtResultTable.Columns.Add("vatSimplefied", typeof(string));
			dtResultTable.Rows[0]["vatSimplefied"] = m_reportFilter.Rows[0]["vatSimplefied"];

			dtResultTable.Columns.Add("printDate", typeof(DateTime));
			dtResultTable.Rows[0]["printDate"] = DateTime.Now;
            #endregion

            TzReportBase.RemoveOutReportFilterTable(TZ_CI, "VatGroupDetail");
			TzReportBase.RemoveOutReportFilterTable(TZ_CI, "Vat");
			TzReportBase.RemoveOutReportFilterTable(TZ_CI, "VATGroup");
			TzReportBase.RemoveOutReportFilterTable(TZ_CI, "Client");


			m_dataMember = dtResultTable;
			// currencyCode is empty in client currency, otherwise it holds the requested symbol.
			// This is the value the check against saved reports compares.
			m_dataMember.Columns.Add("currencyCode");
			m_dataMember.Rows[0]["currencyCode"] = strClientIsoCode; //if Exchanged Report, then total values are not in client-currency, so add this info also to the export


            // Appends the result columns that the filter lacks, with their values. Existing filter
            // columns such as the dates keep their current contents.
            foreach (DataColumn column in m_dataMember.Columns)
            {
                if (!m_reportFilter.Columns.Contains(column.ColumnName))
                {
                    m_reportFilter.Columns.Add(column.ColumnName, column.DataType);
                    m_reportFilter.Rows[0][column.ColumnName] = m_dataMember.Rows[0][column.ColumnName];
                }
            }
            return nRet;
        }
        /// <summary>
        /// Logs the incompatibility every time. The run continues only when the input data set has
        /// a VATReportSettings table with a withCompatibilityWarning column whose row 0 is false. A
        /// missing table or column, or a true value, returns VATReportIsNotCompatible.
        /// </summary>
        private TzCommandError ProcessNotCompatible(TzNetClient TZ_CI, string message)
        {
            TzServer.LogMessage("VAT Report", String.Format("VAT Report is not compatible with saved periods: {0}", message));
            if (TZ_CI.ds_in.Tables.Contains("VATReportSettings") &&
            				TZ_CI.ds_in.Tables["VATReportSettings"].Columns.Contains("withCompatibilityWarning") &&
            				!(bool)TZ_CI.ds_in.Tables["VATReportSettings"].Rows[0]["withCompatibilityWarning"])
            {
                TzServer.LogMessage("VAT Report", "Ignored by user");
            	return TzCommandError.Ok;
            }
            else 
            {
                return TzCommandError.VATReportIsNotCompatible;
            }
        }

        /// <summary>
        /// Looks up the rate row of a VAT code in the VAT period that holds the given date.
        /// drVatRate stays null when no period starts on or before the date, or when that period
        /// has no rate for the code.
        /// </summary>
        private TzCommandError GetVATRate(TzNetClient TZ_CI, int vatID, DateTime docDate, out TzDataRow drVatRate)
        {
            drVatRate = null;

            Int32 periodID;
            // A vatID of -1 asks for the plain date-based period and skips the rate comparison.
            TzCommandError nRet = GetVATPeriodID(TZ_CI, docDate, -1, 0, out periodID);
            if (nRet != TzCommandError.Ok) return nRet;

            if (periodID == -1) return TzCommandError.Ok;

            // On first use, loads every rate row of the client and files it under period and code.
            // Dictionary.Add throws if the same code appears twice in one period.
            if (dictVatRates == null)
            {
                dictVatRates = new Dictionary<int, Dictionary<int, TzDataRow>>();

                TzDBManager dbm = new TzDBManager(TZ_CI, false);
                
                dbm.Table = TzTable.VATRates;
                dbm.SelFlt = dbm.SelFlt.Empty | TzVATRateFilter.TzVATFID |
                    TzVATRateFilter.TzVATPeriod | TzVATRateFilter.TzVATRate |
                    TzVATRateFilter.TzVATQuote;
                dbm.Criteria.Add(TzVATRateFrnFilter.TzClientID, TzSQLOperator.Equal, TZ_CI.ClientID, true);
                TzDataTable dtVatRates;
                nRet = dbm.dbSelect(out dtVatRates);
                if (nRet != TzCommandError.Ok) return nRet;

                foreach (TzDataRow drVatRates in dtVatRates.Rows)
                {
                    Dictionary<int, TzDataRow> subDictVatRates;
                    if(!dictVatRates.TryGetValue(drVatRates[TzVATRateFilter.TzVATPeriod].IntValue, out subDictVatRates))
                    {
                        subDictVatRates = new Dictionary<int,TzDataRow>();
                        dictVatRates.Add(drVatRates[TzVATRateFilter.TzVATPeriod].IntValue, subDictVatRates);
                    }

                    subDictVatRates.Add(drVatRates[TzVATRateFilter.TzVATFID].IntValue, drVatRates);
                }
            }

            if (dictVatRates.ContainsKey(periodID) && dictVatRates[periodID].ContainsKey(vatID))
            {
                drVatRate = dictVatRates[periodID][vatID];
            }

            return TzCommandError.Ok;
        }

        /// <summary>
        /// Finds the period whose start is the latest one on or before docDate, or -1 if none
        /// starts that early. With a real vatID, the current period is returned instead when the
        /// VAT cache has no row for the code in that period or that row's rate differs from rate.
        /// </summary>
        private TzCommandError GetVATPeriodID(TzNetClient TZ_CI, DateTime docDate, int vatID, decimal rate, out Int32 vatPeriodID)
        {
            vatPeriodID = -1;
            if (dtVATPeriodCashe == null)
            {
                TzDBManager dbm = new TzDBManager(TZ_CI, false);
                dbm.Table = TzTable.VATPeriods;
                dbm.SelFlt = dbm.SelFlt.Empty | TzVATPeriodFilter.TzClientFID |
                    TzVATPeriodFilter.TzVATPeriodID | TzVATPeriodFilter.TzDateFrom;
                dbm.Criteria.Add(TzVATPeriodFilter.TzClientFID, TzSQLOperator.Equal, TZ_CI.ClientID, true);
				dbm.Order.Add(TzVATPeriodFilter.TzDateFrom, System.Windows.Forms.SortOrder.Descending);

                TzCommandError nRet = dbm.dbSelect(out dtVATPeriodCashe);
                if (nRet != TzCommandError.Ok) return nRet;
            }


            if (dictVatCache == null)
            {
                TzCommandError nRet = FillVatCache(TZ_CI);
                if (nRet != TzCommandError.Ok) return nRet;
            }

            // The walk goes from the newest start backwards, and the first start not after docDate
            // wins. Example: starts on day 30, day 15 and day 1, with a docDate of day 20: the
            // period starting on day 15 is chosen.
            foreach (TzDataRow dataRow in dtVATPeriodCashe.Rows)
            {
                if (dataRow[TzVATPeriodFilter.TzDateFrom].DateValue <= docDate)
                {
                    if (vatID != -1)
                    {
                        // Example: a posting at 6 percent whose code is rated 5 in the dated
                        // period is booked to TZ_CI.VatPeriodID.
                        if (!dictVatCache.ContainsKey(vatID) ||
                            !dictVatCache[vatID].ContainsKey(dataRow.ID) ||
                            dictVatCache[vatID][dataRow.ID][TzVATFrnFilter.TzVATRate].DecimalValue != rate)
                        {
                            vatPeriodID = TZ_CI.VatPeriodID;
                            break;
                        }
                    }
                    vatPeriodID = dataRow.ID;
                    break;
                }
            }
            return TzCommandError.Ok;
        }

        /// <summary>
        /// Returns the group codes linked to a VAT code in a VAT period, loading every group detail
        /// of the client on the first call. Unknown combinations return null codes with Ok.
        /// </summary>
        private TzCommandError GetGroupCodes(TzNetClient TZ_CI, int vatFID, int vatPeriodFID, out IList<string> codes)
        { 
            codes = null;
            if (dictCodes == null)
            {
                dictCodes = new Dictionary<int, Dictionary<int, IList<string>>>();

                TzDBManager dbm = new TzDBManager(TZ_CI, false);
                dbm.Table = TzTable.VATGroupDetails;
                dbm.SelFlt = dbm.SelFlt.Empty | TzVATGroupDetailFilter.TzVATFID;
                dbm.FrnFlt = dbm.FrnFlt.Empty | TzVATGroupDetailFrnFilter.InvariantCode | TzVATGroupDetailFrnFilter.TzVATPeriodID;
                dbm.Criteria.Add(TzVATGroupDetailFrnFilter.TzClientID, TzSQLOperator.Equal, TZ_CI.ClientID, true);
                TzDataTable dtGroupDetails;
                TzCommandError nRet = dbm.dbSelect(out dtGroupDetails);
                if (nRet != TzCommandError.Ok) return nRet;

                foreach (TzDataRow drGroupDetail in dtGroupDetails.Rows)
                {
                    Dictionary<int, IList<string>> subDictCodes;
                    if (!dictCodes.TryGetValue(
                        drGroupDetail[TzVATGroupDetailFilter.TzVATFID].IntValue, out subDictCodes))
                    {
                        subDictCodes = new Dictionary<int, IList<string>>();

                        dictCodes.Add(
                            drGroupDetail[TzVATGroupDetailFilter.TzVATFID].IntValue, subDictCodes);
                    }
                    IList<string> subCodes;
                    if(!subDictCodes.TryGetValue(
                        drGroupDetail[TzVATGroupDetailFrnFilter.TzVATPeriodID].IntValue, out subCodes))
                    {
                        subCodes = new List<string>();

                        subDictCodes.Add(
                            drGroupDetail[TzVATGroupDetailFrnFilter.TzVATPeriodID].IntValue, subCodes);
                    }
                    // The same code linked twice for one VAT code and period is listed once, so a
                    // posting is not counted twice into a group.
                    if (!subCodes.Contains(drGroupDetail[TzVATGroupDetailFrnFilter.InvariantCode].StringTrimValue))
                    {
                        subCodes.Add(drGroupDetail[TzVATGroupDetailFrnFilter.InvariantCode].StringTrimValue);
                    }
                }
            }

            if (dictCodes.ContainsKey(vatFID) && dictCodes[vatFID].ContainsKey(vatPeriodFID))
            {
                codes = dictCodes[vatFID][vatPeriodFID];
            }
            return TzCommandError.Ok;
        }

        /// <summary>
        /// Files every VAT row of the client under its ID and then its period, keeping the row's
        /// rate for GetVATPeriodID. Dictionary.Add throws if one code has two rows in the same
        /// period.
        /// </summary>
        private TzCommandError FillVatCache(TzNetClient TZ_CI)
        {
            dictVatCache = new Dictionary<int, Dictionary<int, TzDataRow>>();

            TzDBManager dbm = new TzDBManager(TZ_CI, false);
            dbm.Table = TzTable.VAT;
            dbm.SelFlt = dbm.SelFlt.Empty | TzVATFilter.TzVATID;
            dbm.FrnFlt = dbm.FrnFlt.Empty | TzVATFrnFilter.TzVATRate | TzVATFrnFilter.TzVATPeriodFID;
            dbm.Criteria.Add(TzVATFilter.TzClientFID, TzSQLOperator.Equal, TZ_CI.ClientID, true);

            TzDataTable dtVatRows;
            TzCommandError nRet = dbm.dbSelect(out dtVatRows);
            if (nRet != TzCommandError.Ok) return nRet;

            foreach (TzDataRow drVat in dtVatRows.Rows)
            {
                if (!dictVatCache.ContainsKey(drVat.ID))
                {
                    dictVatCache.Add(drVat.ID, new Dictionary<int, TzDataRow>());
                }
                dictVatCache[drVat.ID].Add(drVat[TzVATFrnFilter.TzVATPeriodFID].IntValue, drVat);
            }
            return TzCommandError.Ok;
        }

		#region GetFilter

		/// <summary>
		/// Puts the helper tables that GetDataMember reads into the outgoing filter set, then lets
		/// the base class fill the filter. Any failed query returns at once. VAT codes and group
		/// details are added before the later queries, while client, currencies, rates and groups
		/// are added only after all of them succeed.
		/// </summary>
		internal override TzCommandError GetFilter(TzNetClient TZ_CI, System.Data.DataTable dtFilter)
		{
			TzCommandError nRet = TzCommandError.Ok;

			// Get Columns Config into the OutReport
			TzDBManager dbm = new TzDBManager(TZ_CI, false);
			DataTable dtVat = null;
			dbm.Table = TzTable.VAT;
			dbm.SelFlt = dbm.SelFlt.Empty | TzVATFilter.TzVATID | TzVATFilter.TzVATName;
			dbm.FrnFlt = dbm.FrnFlt.Empty | TzVATFrnFilter.TzVATRate;
			// Only VAT codes that have a rate in the current VAT period are listed, ordered by
			// name.
			dbm.Criteria.Add(TzVATFrnFilter.TzVATPeriodFID, TzSQLOperator.Equal, TZ_CI.VatPeriodID, true);
			dbm.Criteria.Add(TzVATFilter.TzClientFID, TzSQLOperator.Equal, TZ_CI.ClientID, true);
			dbm.Order.Add(TzVATFilter.TzVATName);
			nRet = dbm.dbSelect(out dtVat);
			if (nRet != TzCommandError.Ok) return nRet;
			TzReportBase.AddOutReportFilterTable(TZ_CI, dtVat);

			DataTable dtVatPeriodGroups = null;
			dbm.Table = TzTable.VATPeriodGroups;
			dbm.SelFlt = dbm.SelFlt.All;
			dbm.Criteria.Add(TzVATPeriodGroupFilter.TzVATPeriodID, TzSQLOperator.Equal, TZ_CI.VatPeriodID, true);
			nRet = dbm.dbSelect(out dtVatPeriodGroups);
			if (nRet != TzCommandError.Ok) return nRet;

			DataTable dtVatGroupDetails = null;
			dbm.Table = TzTable.VATGroupDetails;
			dbm.SelFlt = dbm.SelFlt.All;
			dbm.FrnFlt = dbm.FrnFlt.Empty | TzVATGroupDetailFrnFilter.TzVATGroupFID | TzVATGroupDetailFrnFilter.InvariantCode;
			// Group details are limited to this period's period groups through an IN list of their
			// IDs.
			dbm.Criteria.Add(TzVATGroupDetailFilter.TzVATPeriodGroupID, TzSQLOperator.In,
				SQLTransaction.TableColumnToArray(dtVatPeriodGroups, TzVATPeriodGroupFilter.TzVATPeriodGroupID), true);
			nRet = dbm.dbSelect(out dtVatGroupDetails);
			if (nRet != TzCommandError.Ok) return nRet;
			TzReportBase.AddOutReportFilterTable(TZ_CI, dtVatGroupDetails);

			DataTable dtVatGroups = null;
			dbm.Table = TzTable.VATGroups;
			dbm.SelFlt = dbm.SelFlt.All;
			dbm.Criteria.Add(TzVATGroupFilter.TzVATGroupID, TzSQLOperator.In,
				SQLTransaction.TableColumnToArray(dtVatPeriodGroups, TzVATPeriodGroupFilter.TzVATGroupID), true);
			dbm.Order.Add(TzVATGroupFilter.InvariantCode);
			nRet = dbm.dbSelect(out dtVatGroups);
			if (nRet != TzCommandError.Ok) return nRet;
			// Each group gets a "name" column that copies its "code".
			dtVatGroups.Columns.Add("name", typeof(string));
			foreach (DataRow row in dtVatGroups.Rows)
			{
				row["name"] = row["code"];
			}

			DataTable dtClient = null;
			dbm.Table = TzTable.Clients;
			dbm.SelFlt = dbm.SelFlt.Empty | TzClientFilter.VatSimplefied | TzClientFilter.VatPaymentBased;
			dbm.Criteria.Add(TzClientFilter.TzClientID, TzSQLOperator.Equal, TZ_CI.ClientID, true);
			nRet = dbm.dbSelect(out dtClient);
			if (nRet != TzCommandError.Ok) return nRet;

			DataTable dtCurrency = null;
			dbm.Table = TzTable.Currencies;
			dbm.SelFlt = dbm.SelFlt.All;
			dbm.Criteria.Add(TzCurrencyFilter.ClientID, TzSQLOperator.Equal, TZ_CI.ClientID, true);
			dbm.Order.Add(TzCurrencyFilter.Symbol);
			nRet = dbm.dbSelect(out dtCurrency);
			if (nRet != TzCommandError.Ok) return nRet;

			DataTable dtExchangeRate = null;
			dbm.Table = TzTable.CurrencyRates;
			dbm.SelFlt = dbm.SelFlt.All;
			dbm.FrnFlt = dbm.FrnFlt | TzCurrencyRateFrnFilter.Currency;
			dbm.Criteria.Add(TzCurrencyRateFrnFilter.ClientID, TzSQLOperator.Equal, TZ_CI.ClientID, true);
			nRet = dbm.dbSelect(out dtExchangeRate);
			if (nRet != TzCommandError.Ok) return nRet;

			TzReportBase.AddOutReportFilterTable(TZ_CI, dtClient);
			TzReportBase.AddOutReportFilterTable(TZ_CI, dtCurrency);
			TzReportBase.AddOutReportFilterTable(TZ_CI, dtExchangeRate);
			TzReportBase.AddOutReportFilterTable(TZ_CI, dtVatGroups);

			nRet = base.GetFilter(TZ_CI, dtFilter);
			if (nRet != TzCommandError.Ok) return nRet;

			// The preprinted-rate option is kept only when the blank form is chosen and the client
			// uses simplified VAT. In every other case it is cleared.
			if (!(Boolean)FilterRow["emptyBlank"] ||
				!(Boolean)dtClient.Rows[0]["vatSimplefied"])
			{
				FilterRow["isRatePreprinted"] = false;
			}

			// A filter without the deduction column gets it, switched on.
			if (!m_reportFilter.Columns.Contains("deductPreviousReports"))
			{
				m_reportFilter.Columns.Add("deductPreviousReports", typeof(bool));
				m_reportFilter.Rows[0]["deductPreviousReports"] = true;
			}
			return TzCommandError.Ok;
		} // GetFilter

		#endregion


		#region SaveReportFilter

		/// <summary>
		/// After the base save, rewrites the current VAT period's mapping of VAT codes to groups
		/// from the input table VATGroupDetail. If the input check does not return Ok, the mapping
		/// is left untouched and the method still returns Ok.
		/// </summary>
		internal override TzCommandError SaveReportFilter(TzNetClient TZ_CI)
		{
			TzCommandError nRet = base.SaveReportFilter(TZ_CI);
			if (nRet != TzCommandError.Ok) return nRet;

			nRet = SQLTransaction.CheckOnInputValues(TZ_CI.ds_in, "VATGroupDetail", -1,
				"vatFID", typeof(Int32).FullName, "vatGroupFID", typeof(Guid).FullName);
			if (nRet == TzCommandError.Ok)
			{
				TzDBManager dbm = new TzDBManager(TZ_CI, false);
				dbm.Table = TzTable.VATGroupDetails;
				dbm.Criteria.Add(TzVATGroupDetailFrnFilter.TzVATPeriodID, TzSQLOperator.Equal, TZ_CI.VatPeriodID, true);
				// All existing group details of the current period are deleted before the input
				// rows are inserted.
				nRet = dbm.dbDelete();
				if (nRet != TzCommandError.Ok) return nRet;

				DataTable dtVatGroupDetails = TZ_CI.ds_in.Tables["VATGroupDetail"];
				DataTable dtVatGroup = null;
				foreach (DataRow drVatGroupDetail in dtVatGroupDetails.Rows)
				{
					TzDataTable dtVatPeriods = null;
					dbm.Table = TzTable.VATPeriodGroups;
					dbm.SelFlt = dbm.SelFlt.Empty | TzVATPeriodGroupFilter.TzVATPeriodGroupID;
					dbm.Criteria.Add(TzVATPeriodGroupFilter.TzVATPeriodID, TzSQLOperator.Equal, TZ_CI.VatPeriodID, true);
					dbm.Criteria.Add(TzVATPeriodGroupFilter.TzVATGroupID, TzSQLOperator.Equal,
						drVatGroupDetail["vatGroupFID"], true);
					nRet = dbm.dbSelect(out dtVatPeriods);
					if (nRet != TzCommandError.Ok) return nRet;
					// A group not linked to the current period stops the loop with
					// VATGroupDetailMissing. The delete and any inserts already made stay in
					// place.
					if (dtVatPeriods.Rows.Count < 1)
					{
						return TzCommandError.VATGroupDetailMissing;
					}
					dbm.Reset();
					dbm.Table = TzTable.VATGroupDetails;
					// The new detail links the period-group row found above to the input VAT code.
					dbm.DataRow[TzVATGroupDetailFilter.TzVATPeriodGroupID].Value =
						dtVatPeriods.Rows[0][TzVATPeriodGroupFilter.TzVATPeriodGroupID].Value;
					dbm.DataRow[TzVATGroupDetailFilter.TzVATFID].Value = (Int32)drVatGroupDetail["vatFID"];
					nRet = dbm.dbInsert(out dtVatGroup);
					if (nRet != TzCommandError.Ok) return nRet;
				}
			}
			return TzCommandError.Ok;
		} // SaveReportFilter

		#endregion
		#endregion
	}
}
