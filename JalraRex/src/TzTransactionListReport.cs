/*
 * Builds the transaction list report's filter and its posting rows. CreateFilter adds a date range
 * plus posting-type and transaction filters with neutral defaults. GetDataMember either takes
 * posting rows supplied in the request or queries the postings of the current fiscal year,
 * narrowed by those filters.
 */
using System;
using System.Data;
using System.Windows.Forms;
using IxtaVik;

namespace JalraRex
{
    /// <summary>
    /// Transaction List Report
    /// </summary>
    class TzTransactionListReport : TzGLReport
    {
        internal override TzReportType Type { get { return TzReportType.TransactionList; } }
        internal override TzCommandError CreateFilter(TzNetClient TZ_CI)
        {
            TzCommandError error = base.CreateFilter(TZ_CI);
            if (error != TzCommandError.NoError)
                return error;

            //get dates, do not use local machine time
            DateTime dateFrom = DateTime.Now;
            DateTime dateUntil = DateTime.Now;
            error = SQLTransaction.GetDates(TZ_CI, ref dateFrom, ref dateUntil);
            if (error != TzCommandError.NoError)
                return error;

            m_reportFilter.Columns.Add(SQLTransaction.pnDateFrom, typeof(DateTime));
            m_reportFilter.Columns.Add(SQLTransaction.pnDateUntil, typeof(DateTime));

            m_reportFilter.Columns.Add(SQLTransaction.pnPostingTypeFID, typeof(Int32));
            m_reportFilter.Columns.Add(SQLTransaction.pnTransactionFID, typeof(Guid));

            DataRow dr = m_reportFilter.Rows[0];
            // -1 and Guid.Empty mean no restriction, and GetDataMember adds a criterion only for
            // other values.
            dr[SQLTransaction.pnPostingTypeFID] = -1;
            dr[SQLTransaction.pnTransactionFID] = Guid.Empty;
            dr[SQLTransaction.pnDateFrom] = dateFrom;
            dr[SQLTransaction.pnDateUntil] = dateUntil;

            // error is NoError here, since every earlier failure has already returned.
            return error;
        }

        internal override TzCommandError GetDataMember(TzNetClient TZ_CI)
        {
            TzCommandError error = TzCommandError.NoError;
            Int32 PostingTypeFID = (Int32)m_reportFilter.Rows[0][SQLTransaction.pnPostingTypeFID];
            Guid TransactionFID = (Guid)m_reportFilter.Rows[0][SQLTransaction.pnTransactionFID];

            // Posting rows sent in the request are used as they are and no query runs. The table
            // is removed from ds_in because a DataTable can belong to only one DataSet, and it now
            // serves as the data member.
            if (TZ_CI.ds_in.Tables.Contains(SQLTransaction.tbPosting))
            {
                m_dataMember = TZ_CI.ds_in.Tables[SQLTransaction.tbPosting];
                TZ_CI.ds_in.Tables.Remove(SQLTransaction.tbPosting);
            }
            else
            {
                TzDBDataViewManager dataViewManager = null;
                error = TzDBDataViewManager.GetInstance(TZ_CI, TzDataViewEnum.Report_TransactionList, ref dataViewManager);
                if (error != TzCommandError.NoError)
                    return error;

                DateTime dateFrom = DateTime.Now;
                DateTime dateUntil = DateTime.Now;
                error = SQLTransaction.GetDates(TZ_CI, ref dateFrom, ref dateUntil);
                if (error != TzCommandError.NoError)
                    return error;

                // The requested dates are compared with the default range from GetDates by date
                // only. If either date differs, both bounds are added; if both are unchanged, no
                // date criterion is added and every posting of the fiscal year is listed.
                DateTime reqDateFrom = (DateTime)FilterRow[SQLTransaction.pnDateFrom];
                DateTime reqDateUntil = (DateTime)FilterRow[SQLTransaction.pnDateUntil];

                TzDBManager DBMan = new TzDBManager(TZ_CI, TzTable.tbPosting);
                DBMan.Criteria.Add(TzPostingFrnFilter.fiscalYearFId, TzSQLOperator.Equal, TZ_CI.FiscalYearID);
                // A deleted transaction (DeleteTransaction keeps it marked) is in no journal.
                DBMan.Criteria.Add(TzPostingFrnFilter.IsDeleted, TzSQLOperator.Equal, false);
                // A transaction ID takes precedence: when it is set, the posting type is ignored.
                if (TransactionFID != Guid.Empty)
                {
                    // the 'TransactionFID' is initialized as  Guid.Empty
                    DBMan.Criteria.Add(TzPostingFilter.TransactionFID, TzSQLOperator.Equal, TransactionFID);
                }
                else if (PostingTypeFID != -1)
                {
                    // The initialized value of the 'PostingTypeFID'  is -1
                    DBMan.Criteria.Add(TzPostingFrnFilter.PostingTypeFID, TzSQLOperator.Equal, PostingTypeFID);
                }
                if (reqDateFrom.Date != dateFrom.Date ||
                    reqDateUntil.Date != dateUntil.Date)
                {
                    //the date range is partially set
                    DBMan.Criteria.Add(TzPostingFrnFilter.fl_transactionDate, TzSQLOperator.GreaterEqual, reqDateFrom);
                    DBMan.Criteria.Add(TzPostingFrnFilter.fl_transactionDate, TzSQLOperator.LessEqual, reqDateUntil);
                }

                // The transaction-list data view fills in the rest of the query before the select.
                dataViewManager.FillDBManager(DBMan, false);
                error = DBMan.dbSelect(out m_dataMember);
                return error;
            }

            return error;
        }

    }
}
