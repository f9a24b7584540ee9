/*
 * Builds a change log of the current fiscal year's transactions within a date range. Transaction
 * versions are read in order of last change and grouped by document number. Each version becomes a
 * log row marked created if it is the first version of its document, or edited otherwise, and the
 * last version of a deleted document adds one more row for the deletion. Invoice numbers are
 * chosen per creditor or debitor role from client settings, and the rows are sorted by change time
 * and given amounts from summed postings. CreateFilter must run first, because GetDataMember reads
 * its three filter columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace JalraRex
{
    class TzTransactionLogReport : TzGLReport
    {
        // --------------------------------------------------------------------
        internal override IxtaVik.TzReportType
               Type
        {
            get
            {
                return IxtaVik.TzReportType.rep_TransactionLog;
            }
        }
        // --------------------------------------------------------------------
        internal override IxtaVik.TzCommandError
               CreateFilter(TzNetClient TZ_CI)
        {
            var errCode = base.CreateFilter(TZ_CI);
            if (errCode != IxtaVik.TzCommandError.err_None)
            {
                return errCode;
            }

            // The two DateTime.Now values are only starting values passed by ref to GetDates,
            // which supplies the default period.
            m_reportFilter.Columns.Add("dateFrom", typeof(DateTime));
            m_reportFilter.Columns.Add("dateUntil", typeof(DateTime));
            m_reportFilter.Columns.Add("showOnlyModified", typeof(bool));
            DateTime dtFrom = DateTime.Now;
            DateTime dtUntil = DateTime.Now;

            errCode = TZ_CI.GetDates(ref dtFrom, ref dtUntil);
            if (errCode != IxtaVik.TzCommandError.err_None)
            {
                return errCode;
            }

            FilterRow["dateFrom"] = dtFrom;
            FilterRow["dateUntil"] = dtUntil;
            // showOnlyModified starts as true, which hides documents that have a single version
            // that is not deleted.
            FilterRow["showOnlyModified"] = true;

            return IxtaVik.TzCommandError.err_None;
        }
        // --------------------------------------------------------------------
        internal override IxtaVik.TzCommandError
               GetFilter(TzNetClient TZ_CI, DataTable dtFilter)
        {
            // Only the base filter handling applies here; both paths return the base result.
            var errCode = base.GetFilter(TZ_CI, dtFilter);
            if (errCode != IxtaVik.TzCommandError.err_None)
            {
                return errCode;
            }

            return errCode;
        }
        // --------------------------------------------------------------------
        internal override IxtaVik.TzCommandError
               GetDataMember(TzNetClient TZ_CI)
        {
            var errCode = IxtaVik.TzCommandError.err_None;

            // These casts need the three columns that CreateFilter added.
            DateTime dtFrom  = (DateTime)FilterRow["dateFrom"];
            DateTime dtUntil = (DateTime)FilterRow["dateUntil"];
            bool showOnlyModified = (bool)FilterRow["showOnlyModified"];

            // modifyState holds the TransactionModifyState number and modifyStateName holds its
            // enum name; amount stays empty until the final loop fills it from the postings.
            m_dataMember = new DataTable("Transaction");
            m_dataMember.Columns.Add("transactionID", typeof(Guid));
            m_dataMember.Columns.Add("docNum",        typeof(int));
            m_dataMember.Columns.Add("modifyDate",    typeof(DateTime));
            m_dataMember.Columns.Add("userName",      typeof(string));
            m_dataMember.Columns.Add("modifyState",   typeof(int));
            m_dataMember.Columns.Add("modifyStateName", typeof(string));
            m_dataMember.Columns.Add("isDeleted",       typeof(bool));
            m_dataMember.Columns.Add("amount",           typeof(decimal));
            m_dataMember.Columns.Add("personRole",       typeof(int));
            m_dataMember.Columns.Add("invoiceNum",       typeof(string));

            IxtaVik.TzDBManager DB = new IxtaVik.TzDBManager(TZ_CI, false);
            IxtaVik.TzDataTable dtBld = null;
            // Reads the client's two invoice-booking flags, which decide below which invoice
            // number is shown for creditor and debitor transactions; Rows[0] is read directly, so
            // the client row must exist.
            DB.Table = IxtaVik.TzClientTable.BaseName;
            DB.SelFlt = DB.SelFlt.Empty
                      |  IxtaVik.TzIsDefaultFilter.ProcessChangesForInvoiceBookingFrom
                      |  IxtaVik.TzIsDefaultFilter.ProcessChangesForInvoiceBookingTo;
            DB.Criteria.Add(IxtaVik.TzIsDefaultFilter.ClientID, IxtaVik.TzSQLOperator.Equal, TZ_CI.ClientID, true);
            errCode = DB.dbSelect(out dtBld);
            if (errCode != IxtaVik.TzCommandError.err_None)
            {
                return errCode;
            }

            bool processChangesForInvoiceBookingFrom = dtBld.Rows[0][IxtaVik.TzIsDefaultFilter.ProcessChangesForInvoiceBookingFrom].BooleanValue;
            bool processChangesForInvoiceBookingTo   = dtBld.Rows[0][IxtaVik.TzIsDefaultFilter.ProcessChangesForInvoiceBookingTo].BooleanValue;

            IxtaVik.TzDataTable dt_tmp = null;
            // Loads every transaction version of the fiscal year with the modifying and deleting
            // user names, both invoice numbers and the person role, ordered by time of last
            // change.
            DB.Table = IxtaVik.TzTransactionTable.BaseName;
            DB.SelFlt = DB.SelFlt.All;
            DB.FrnFlt = DB.FrnFlt.Empty
                      |  IxtaVik.TzTransactionFrnFilter.DeletedBy
                      |  IxtaVik.TzTransactionFrnFilter.ModifiedBy
                      |  IxtaVik.TzTransactionFrnFilter.InvoiceFromPerson
                      |  IxtaVik.TzTransactionFrnFilter.InvoiceToPerson
                      |  IxtaVik.TzTransactionFrnFilter.PersonRole;

            DB.Criteria.Add(IxtaVik.TzTransactionFilter.FiscalYearFID, IxtaVik.TzSQLOperator.Equal, TZ_CI.FiscalYearID, true);
            DB.Order.Add(IxtaVik.TzTransactionFilter.DTimeOfLastChange);

            errCode = DB.dbSelect(out dt_tmp);
            if (errCode != IxtaVik.TzCommandError.err_None)
            {
                return errCode;
            }

            DataTable dtPosting = null;
            // Sums Amount and VATAmount, grouped by transaction and BaseAmount, so one transaction
            // can yield several rows; only the first match is used later.
            DB.Table = IxtaVik.TzPostingFrnTable.BaseName;
            DB.SelFlt = DB.SelFlt.Empty | IxtaVik.TzPostingFilter.TransactionFID;
            DB.SelFlt |= IxtaVik.TzPostingFilter.BaseAmount;
            DB.SumFlt = DB.SumFlt.Empty | IxtaVik.TzPostingFilter.Amount;
            DB.SumFlt |= IxtaVik.TzPostingFilter.VATAmount;
            DB.GrpFlt = DB.GrpFlt.Empty | IxtaVik.TzPostingFilter.TransactionFID;
            DB.GrpFlt |= IxtaVik.TzPostingFilter.BaseAmount;
            DB.Criteria.Add(IxtaVik.TzPostingFrnFilter.FiscalYearFID, IxtaVik.TzSQLOperator.Equal, TZ_CI.FiscalYearID, true);

            errCode = DB.dbSelect(out dtPosting);
            if (errCode != IxtaVik.TzCommandError.err_None)
            {
                return errCode;
            }

            // Each list is filled in select order, so within a document index 0 is the earliest
            // change.
            Dictionary<Int32, List<IxtaVik.TzDataRow>> dtBuf = new Dictionary<int, List<IxtaVik.TzDataRow>>();
            foreach (IxtaVik.TzDataRow Row in dt_tmp.Rows)
            {
                int docNumber = Row[IxtaVik.TzTransactionFilter.DocumentNumber].IntValue;
                List<IxtaVik.TzDataRow> Rows = null;
                if (dtBuf.ContainsKey(docNumber))
                {
                    Rows = dtBuf[docNumber];
                }
                else
                {
                    Rows = new List<IxtaVik.TzDataRow>();
                    dtBuf.Add(docNumber, Rows);
                }
                Rows.Add(Row);
            }

            foreach (Int32 docNumber in dtBuf.Keys)
            {
                List<IxtaVik.TzDataRow> Rows = dtBuf[docNumber];
                for (int i = 0; i < Rows.Count; i++)
                {
                    IxtaVik.TzDataRow Row = Rows[i];

                    DateTime modifyDate  = Row[IxtaVik.TzTransactionFilter.DTimeOfLastChange].DateTimeValue;
                    DateTime creationDate = Row[IxtaVik.TzTransactionFilter.DateOfAddition].DateTimeValue;
                    // newRow is built and filled even when it is not listed, because the deletion
                    // row below copies its values.
                    DataRow newRow = m_dataMember.NewRow();
                    // A version is listed only if its DateOfAddition lies within
                    // dateFrom..dateUntil, both ends included. With showOnlyModified it must also
                    // be deleted or belong to a document with two or more versions: a document
                    // with one unchanged version is skipped, while one with three versions lists
                    // all three.
                    if ((creationDate >= dtFrom) && (creationDate <= dtUntil))
                    {
                        if ((!showOnlyModified) || 
                            Row[IxtaVik.TzTransactionFilter.IsEntryDeleted].BooleanValue || 
                            (Rows.Count > 1))
                        {
                            // The row is added before its fields are set; the values written below
                            // still appear in the table because they go into this same DataRow
                            // object.
                            m_dataMember.Rows.Add(newRow);
                        }
                    }

                    // The first version of a document counts as created and every later one as
                    // edited.
                    TransactionModifyState modifyState = TransactionModifyState.created;
                    if (i > 0)
                    {
                        modifyState = TransactionModifyState.edited;
                    }
                    newRow["transactionID"] = Row[IxtaVik.TzTransactionFilter.TransactionID].GuidValue;
                    newRow["docNum"] = docNumber;
                    newRow["modifyDate"] = modifyDate;
                    newRow["userName"] = Row[IxtaVik.TzTransactionFrnFilter.ModifiedBy].StringTrimValue;
                    newRow["isDeleted"] = Row[IxtaVik.TzTransactionFilter.IsEntryDeleted].BooleanValue;
                    newRow["modifyState"] = (int)modifyState;
                    newRow["modifyStateName"] = modifyState.ToString();
                    newRow["personRole"] = Row[IxtaVik.TzTransactionFrnFilter.PersonRole].IntValue;
                    // For creditor transactions processChangesForInvoiceBookingFrom chooses
                    // InvoiceToPerson over InvoiceFromPerson, and for debitor transactions
                    // processChangesForInvoiceBookingTo does the same. Any other role is stored as
                    // Transaction and leaves invoiceNum empty.
                    switch ((IxtaVik.TzPersonRole)Row[IxtaVik.TzTransactionFrnFilter.PersonRole].IntValue)
                    {
                        case IxtaVik.TzPersonRole.CreditorTransaction:
                            {
                                if (processChangesForInvoiceBookingFrom)
                                {
                                    newRow["invoiceNum"] = Row[IxtaVik.TzTransactionFrnFilter.InvoiceToPerson].StringTrimValue;
                                }
                                else
                                {
                                    newRow["invoiceNum"] = Row[IxtaVik.TzTransactionFrnFilter.InvoiceFromPerson].StringTrimValue;
                                }
                            }
                            break;
                        case IxtaVik.TzPersonRole.DebitorTransaction:
                            {
                                if (processChangesForInvoiceBookingTo)
                                {
                                    newRow["invoiceNum"] = Row[IxtaVik.TzTransactionFrnFilter.InvoiceToPerson].StringTrimValue;
                                }
                                else
                                {
                                    newRow["invoiceNum"] = Row[IxtaVik.TzTransactionFrnFilter.InvoiceFromPerson].StringTrimValue;
                                }
                            }
                            break;
                        default:
                            {
                                newRow["personRole"] = (int)IxtaVik.TzPersonRole.Transaction; 
                            }
                            break;
                    }
                    // Only the newest version of a deleted document gets an extra deletion row,
                    // whose time is read from the LastChangedBy column.
                    if ((i == (Rows.Count - 1)) && (Row[IxtaVik.TzTransactionFilter.IsEntryDeleted].BooleanValue))
                    {
                        DateTime deletionDate = Row[IxtaVik.TzTransactionFilter.LastChangedBy].DateTimeValue;

                        // nr takes a copy of the version row as it is now and is then turned into
                        // the deleted entry. So the version entry stays in the row already added
                        // above and the deletion sits in nr.
                        DataRow nr = m_dataMember.NewRow();
                        // Whether the deletion entry is listed depends on the deletion date, and
                        // whether the version entry is listed depends on the creation check above.
                        if ((deletionDate >= dtFrom) && (deletionDate <= dtUntil))
                        {
                            m_dataMember.Rows.Add(nr);
                        }
                        // After the copy, time, user and state are replaced so that the row shows
                        // who deleted the document and when; docNum, transactionID, role and
                        // invoice number stay those of the last version.
                        foreach (DataColumn col in m_dataMember.Columns)
                        {
                            nr[col] = newRow[col];
                        }
                        nr["modifyDate"] = deletionDate;
                        nr["userName"] = Row[IxtaVik.TzTransactionFrnFilter.DeletedBy].StringTrimValue;
                        nr["isDeleted"] = Row[IxtaVik.TzTransactionFilter.IsEntryDeleted].BooleanValue;
                        nr["modifyState"] = (int)TransactionModifyState.deleted;
                        nr["modifyStateName"] = TransactionModifyState.deleted.ToString();
                    }
                }
            }

            dtBuf.Clear();

            // Sorts all listed rows by modifyDate in ascending order, and imports them into an
            // empty clone so that the result table holds them in that order.
            DataRow[] rowsFound = m_dataMember.Select("", "modifyDate");

            DataTable dt = m_dataMember.Clone();

            foreach (DataRow row in rowsFound)
            {
                // Matches postings by transactionID written into the filter text. The amount is
                // Amount plus VATAmount of the first matching group, so 100 and 19 give 119, and
                // it is set before ImportRow so the copy carries it.
                DataRow[] foundRows = dtPosting.Select(String.Format("transactionFID = '{0}'", row["transactionID"]));
                row["amount"] = (decimal)foundRows[0]["amount"] + (decimal)foundRows[0]["vatAmount"];
                dt.ImportRow(row);
            }

            // The sorted copy replaces the unsorted table as the report's data.
            m_dataMember = dt;

            return errCode;
        }

        /// <summary>
        /// The values 0, 1 and 2 go into modifyState and the member names into modifyStateName, so
        /// renaming a member changes the text the report shows.
        /// </summary>
        private enum TransactionModifyState : int
        {
            created = 0,
            edited,
            deleted
        }
    }
}
