/*
 * Adds a valuation date and a daily-rates flag to the report filter kept by TzGLReport, and builds
 * the valuation data from them. CreateFilter and GetFilter both read the current fiscal year's
 * posting start and valuation window, then clamp the posting start into that window to get a
 * default date. GetDataMember passes the two filter values to OnAT.GetValuation and links the
 * returned valuation and account tables through a shared key column. SaveReportFilter writes a
 * date sent by the client back as the fiscal year's posting start, which becomes the next default
 * date. The filter methods call their base version first and stop if it fails.
 */
using System;
using System.Data;

namespace JalraRex
{
    class TzGLValuationReport : TzGLReport
    {
        // --------------------------------------------------------------------
        internal override IxtaVik.TzReportType
               Type
        {
            get
            {
                return IxtaVik.TzReportType.rep_GLValuation;
            }
        }
        // --------------------------------------------------------------------
        internal override IxtaVik.TzCommandError
               CreateFilter(TzNetClient TZ_CI)
        {
            // The base filter is built first, and the two columns below are added only when that
            // succeeds.
            var errCode = base.CreateFilter(TZ_CI);
            if (errCode != IxtaVik.TzCommandError.err_None)
            {
                return errCode;
            }

            m_reportFilter.Columns.Add("valuationDate", typeof(DateTime));
            m_reportFilter.Columns.Add("usedailyRates", typeof(bool));

            IxtaVik.TzDBManager DB = new IxtaVik.TzDBManager(TZ_CI, false);
            IxtaVik.TzDataTable dt = null;
            DB.Table = IxtaVik.TzFiscalYearTable.BaseName;
            // SelFlt starts empty and the three date fields are ORed in, so the select reads only
            // these columns.
            DB.SelFlt = DB.SelFlt.Empty
                      |  IxtaVik.TzFiscalYearFilter.PostingFrom
                      |  IxtaVik.TzFiscalYearFilter.ValuationFrom
                      |  IxtaVik.TzFiscalYearFilter.ValuationTo;

            // The query is limited to the client's current fiscal year, and Rows[0] below requires
            // it to return at least one row.
            DB.Criteria.Add(IxtaVik.TzFiscalYearFilter.FiscalYearID, IxtaVik.TzSQLOperator.Equal, TZ_CI.FiscalYearID, true);
            errCode = DB.dbSelect(out dt);
            if (errCode != IxtaVik.TzCommandError.err_None)
            {
                return errCode;
            }

            // Clamp example: a posting start of 15 Jan with a window of 1 Feb to 30 Jun gives 1
            // Feb, and a posting start of 1 Aug gives 30 Jun. The upper bound is checked last, so
            // it wins if ValuationFrom is later than ValuationTo.
            DateTime fiscalYearStart = dt.Rows[0][IxtaVik.TzFiscalYearFilter.PostingFrom].DateValue;

            if (fiscalYearStart < dt.Rows[0][IxtaVik.TzFiscalYearFilter.ValuationFrom].DateValue)
            {
                fiscalYearStart = dt.Rows[0][IxtaVik.TzFiscalYearFilter.ValuationFrom].DateValue;
            }
            if (fiscalYearStart > dt.Rows[0][IxtaVik.TzFiscalYearFilter.ValuationTo].DateValue)
            {
                fiscalYearStart = dt.Rows[0][IxtaVik.TzFiscalYearFilter.ValuationTo].DateValue;
            }

            FilterRow["valuationDate"] = fiscalYearStart;
            // The daily-rates flag starts as false.
            FilterRow["usedailyRates"] = false;

            return IxtaVik.TzCommandError.err_None;
        }
        // --------------------------------------------------------------------
        internal override IxtaVik.TzCommandError
               GetFilter(TzNetClient TZ_CI, DataTable dtFilter)
        {
            var errCode = base.GetFilter(TZ_CI, dtFilter);
            if (errCode != IxtaVik.TzCommandError.err_None)
            {
                return errCode;
            }

            IxtaVik.TzDBManager DB = new IxtaVik.TzDBManager(TZ_CI, false);
            IxtaVik.TzDataTable dt = null;
            DB.Table = IxtaVik.TzFiscalYearTable.BaseName;
            DB.SelFlt = DB.SelFlt.Empty
                      |  IxtaVik.TzFiscalYearFilter.PostingFrom
                      |  IxtaVik.TzFiscalYearFilter.ValuationFrom
                      |  IxtaVik.TzFiscalYearFilter.ValuationTo;

            DB.Criteria.Add(IxtaVik.TzFiscalYearFilter.FiscalYearID, IxtaVik.TzSQLOperator.Equal, TZ_CI.FiscalYearID, true);
            errCode = DB.dbSelect(out dt);
            if (errCode != IxtaVik.TzCommandError.err_None)
            {
                return errCode;
            }

            // This uses the same clamp as CreateFilter, so both methods get the same default date
            // from the same fiscal-year row.
            DateTime fiscalYearStart = dt.Rows[0][IxtaVik.TzFiscalYearFilter.PostingFrom].DateValue;

            if (fiscalYearStart < dt.Rows[0][IxtaVik.TzFiscalYearFilter.ValuationFrom].DateValue)
            {
                fiscalYearStart = dt.Rows[0][IxtaVik.TzFiscalYearFilter.ValuationFrom].DateValue;
            }
            if (fiscalYearStart > dt.Rows[0][IxtaVik.TzFiscalYearFilter.ValuationTo].DateValue)
            {
                fiscalYearStart = dt.Rows[0][IxtaVik.TzFiscalYearFilter.ValuationTo].DateValue;
            }

            // Only the date is refreshed here, and only without a filter of the client's (dtFilter),
            // whose date base.GetFilter took; usedailyRates keeps whatever value FilterRow already holds.
            if (dtFilter == null)
                FilterRow["valuationDate"] = fiscalYearStart;

            // errCode here can only be err_None, since the select above succeeded.
            return errCode;
        }
        // --------------------------------------------------------------------
        internal override IxtaVik.TzCommandError
               GetDataMember(TzNetClient TZ_CI)
        {
            DataTable dtValuation = null;
            DataTable dtAccounts = null;

            // The DateTime and bool casts throw if either filter value is DBNull, so both must be
            // set first, as CreateFilter does.
            var errCode = OnAT.GetValuation(TZ_CI,
                                            (DateTime)FilterRow["valuationDate"],
                                            (bool)FilterRow["usedailyRates"],
                                            ref dtValuation,
                                            ref dtAccounts);

            if (errCode != IxtaVik.TzCommandError.err_None)
            {
                return errCode;
            }

            m_dataMember = dtValuation;
            // Both key columns are renamed to the same name so that AddRelation can pair each
            // valuation row with its account rows.
            m_dataMember.Columns["accountID"].ColumnName = "accountRel";
            dtAccounts.Columns["accountFID"].ColumnName = "accountRel";

            AddRelation(m_dataMember.Columns["accountRel"], dtAccounts.Columns["accountRel"]);

            // The account table is added as an extra output table next to m_dataMember.
            AddOutReportTable(TZ_CI, dtAccounts);

            return IxtaVik.TzCommandError.err_None;
        }
        // --------------------------------------------------------------------
        internal override IxtaVik.TzCommandError
               SaveReportFilter(TzNetClient TZ_CI)
        {
            var errCode = base.SaveReportFilter(TZ_CI);
            if (errCode != IxtaVik.TzCommandError.err_None)
            {
                return errCode;
            }

            // This checks the client's ValuationInfo input for a DateTime valuationDate. If the
            // check fails, the update is skipped and the method still returns err_None.
            errCode = SQLTransaction.CheckOnInputValues(TZ_CI.ds_in,
                                                        "ValuationInfo",
                                                        1,
                                                        "valuationDate", "System.DateTime");
            if (errCode == IxtaVik.TzCommandError.err_None)
            {
                IxtaVik.TzDBManager DB = new IxtaVik.TzDBManager(TZ_CI, false);
                DB.Table = IxtaVik.TzFiscalYearTable.BaseName;
                // UpdFlt holds only PostingFrom, so the update changes just that column of the
                // fiscal year.
                DB.UpdFlt = DB.UpdFlt.Empty | IxtaVik.TzFiscalYearFilter.PostingFrom;
                // The saved date becomes the posting start that CreateFilter and GetFilter read
                // and clamp, so it sets the next default valuation date.
                DB.DataRow[IxtaVik.TzFiscalYearFilter.PostingFrom].Value = (DateTime)TZ_CI.ds_in.Tables["ValuationInfo"].Rows[0]["valuationDate"];
                DB.Criteria.Add(IxtaVik.TzFiscalYearFilter.FiscalYearID, IxtaVik.TzSQLOperator.Equal, TZ_CI.FiscalYearID, true);
                errCode = DB.dbUpdate();
                if (errCode != IxtaVik.TzCommandError.err_None)
                {
                    return errCode;
                }
            }


            return IxtaVik.TzCommandError.err_None;
        }
    }
}
