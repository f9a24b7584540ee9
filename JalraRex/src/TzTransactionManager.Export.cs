/*
 * Builds the export data set DS_OUT for one client by querying each table named in
 * parent.TableFilter and adding the resulting DataTables in a fixed order: transactions and
 * postings, invoices, payments, payment runs, periods, bank links, then balances.
 * parent.ExportKind picks the criteria: Range filters on parent.fiscalYearID, Mandalink compares
 * dates with parent.mandalinkDocDate through OE, and any other kind adds no condition to most
 * queries. Most queries go through parent.FindData, but Period and BankLink in Full or
 * client-verify mode use the shared dbm object instead. The Transaction block sets
 * isTransacLinkFilled, and the partial Period and BankLink queries run only when it is true. The
 * first non-Ok result is returned at once, and any tables added before it stay in DS_OUT.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.ComponentModel;
using IxtaVik;
using TelbeNix;
using ZenveRa;

namespace JalraRex
{
    internal partial class TzTransactionManager : TzBaseManager
    {
        internal override TzCommandError Export()
        {
            TzCommandError res = TzCommandError.Ok;
            TzCriteria crit = null;
            DataTable dt = null;
            DataTable dtDoctor = null;

            // Called before any criteria are built, ahead of the reads of FYBegin, FYEnd and
            // IsFirstFY further down.
            parent.GetFYDates();

            // Stays false when Transaction is not in the filter or no transaction rows come back,
            // so the partial Period and BankLink queries are then skipped.
            bool isTransacLinkFilled = false;
            var filledTransacIDs = new HashSet<Guid>();
            // With clientID -1 no table is queried and Export returns Ok with DS_OUT unchanged.
            if (parent.clientID != -1)
            {
                //Transaction
                if (parent.TableFilter.Contains(TzTable.Transaction))
                {
                    crit = new TzCriteria();
                    // The switch has no default, so Full and any other kind leave crit empty and
                    // FindData gets no condition.
                    switch (parent.ExportKind)
                    {
                        case TzExportKind.Range:
                            crit.Add(TzTransactionFilter.FiscalYearID, TzSQLOperator.E, parent.fiscalYearID);
                            break;
                        case TzExportKind.Mandalink:
                            crit.Add(TzTransactionFilter.DocDate, TzSQLOperator.OE, parent.mandalinkDocDate);
                            break;
                    }
                    // Rows are ordered by DocDate, then OpNum, then CreationDateTime to break
                    // ties.
                    TzOrder ord = new TzOrder();
                    ord.Add(TzTransactionFilter.DocDate);
                    ord.Add(TzTransactionFilter.OpNum);
                    ord.Add(TzTransactionFilter.CreationDateTime);

                    res = parent.FindData(ref dt, TzTable.Transaction, TzTransactionFrnFilter.ID, crit, ord);
                    if (res != TzCommandError.Ok)
                    {
                        return res;
                    }

                    foreach (DataRow row in dt.Rows)
                    {
                        // The unboxing cast throws InvalidCastException if a row holds DBNull in
                        // this column, and the HashSet keeps each ID only once.
                        filledTransacIDs.Add((Guid)row[transactionID_name]);
                    }

                    DS_OUT.Tables.Add(AnonymizeData(dt));

                    // Full and client-verify exports never set the flag, because their Period and
                    // BankLink branches do not read it.
                    if (parent.ExportKind != TzExportKind.Full && !parent.isClientVerify)
                    {
                        isTransacLinkFilled = dt.Rows.Count > 0;
                    }

                    //Posting
                    crit = new TzCriteria();
                    switch (parent.ExportKind)
                    {
                        case TzExportKind.Range:
                            crit.Add(TzPostingFrnFilter.FiscalYearID, TzSQLOperator.E, parent.fiscalYearID);
                            break;
                        case TzExportKind.Mandalink:
                            crit.Add(TzPostingFrnFilter.CreationDate, TzSQLOperator.OE, parent.mandalinkDocDate);
                            break;
                    }

                    // Starts the ref argument from null, so FindData fills a new table for
                    // postings.
                    dtDoctor = null;
                    res = parent.FindData(ref dtDoctor, TzTable.Posting, TzPostingFrnFilter.SourceID, crit);
                    if (res != TzCommandError.Ok)
                    {
                        return res;
                    }
                    DS_OUT.Tables.Add(AnonymizeData(dtDoctor));
                }

                //Invoice
                if (parent.TableFilter.Contains(TzTable.Invoice))
                {
                    crit = new TzCriteria();
                    var altColumns = new Dictionary<TzFieldParam, object>();
                    // dt still refers to the transaction table, which now belongs to DS_OUT, so it
                    // is reset to null before FindData fills the invoice table.
                    dt = null;

                    // The Range criteria read as FiscalYearID E fiscalYearID Or (DocDate GOE
                    // FYBegin And DocDate L FYEnd plus one day). For the first fiscal year the GOE
                    // condition is left out and the inner group keeps only the upper bound.
                    if (parent.ExportKind == TzExportKind.Range)
                    {
                        crit.BeginGroup();
                        crit.Add(TzInvoiceFrnFilter.FiscalYearID, TzSQLOperator.E, parent.fiscalYearID);
                        crit.GroupOperator(TzSQLGroupOperator.Or);
                        crit.BeginGroup();
                        if (!parent.IsFirstFY)
                        {
                            crit.Add(TzInvoiceFrnFilter.DocDate, TzSQLOperator.GOE, parent.FYBegin);
                            crit.GroupOperator(TzSQLGroupOperator.And);
                        }
                        crit.Add(TzInvoiceFrnFilter.DocDate, TzSQLOperator.L, parent.FYEnd.AddDays(1));
                        crit.EndGroup();
                        crit.EndGroup();
                        // FYEnd is passed to FindData under DefaultValue.
                        altColumns.Add(TzFieldParam.DefaultValue, parent.FYEnd);
                        res = parent.FindData(ref dt, TzTable.Invoice, TzInvoiceFilter.ClientFID, crit, null, altColumns);
                        if (res != TzCommandError.Ok)
                        {
                            return res;
                        }

                        // For a later fiscal year, a second query finds earlier invoices and
                        // merges their period balances into dt.
                        if (!parent.IsFirstFY)
                        {
                            // Reset and Clear let the objects be reused, and Clear is required
                            // because Dictionary.Add throws ArgumentException on the DefaultValue
                            // key already added above.
                            crit.Reset();
                            altColumns.Clear();

                            // Three conditions on IsAccounting, DocDate and DueDate are added one
                            // after another, then an And group requiring TotalAmount NE 0 Or
                            // TotalAmountFC NE 0.
                            crit.Add(TzInvoiceFilter.IsAccounting, TzSQLOperator.E, false);
                            crit.Add(TzInvoiceFilter.DocDate, TzSQLOperator.L, parent.FYBegin);
                            crit.Add(TzInvoiceFrnFilter.DueDate, TzSQLOperator.L, parent.FYBegin);
                            crit.GroupOperator(TzSQLGroupOperator.And);
                            crit.BeginGroup();
                            crit.Add(TzInvoiceFrnFilter.TotalAmount, TzSQLOperator.NE, 0);
                            crit.GroupOperator(TzSQLGroupOperator.Or);
                            crit.Add(TzInvoiceFrnFilter.TotalAmountFC, TzSQLOperator.NE, 0);
                            crit.EndGroup();
                            altColumns.Add(TzFieldParam.DefaultValue, parent.FYEnd);
                            // MinValue is the day before FYBegin and MaxValue is
                            // TzDataColumn.SqlMinDateTime, both passed to FindData with
                            // DefaultValue FYEnd.
                            altColumns.Add(TzFieldParam.MinValue, parent.FYBegin.AddDays(-1));
                            altColumns.Add(TzFieldParam.MaxValue, TzDataColumn.SqlMinDateTime);
                            DataTable dtpre = null;
                            // The last argument combines EmptyFilter, TotalAmount and
                            // TotalAmountFC with the bitwise Or operator.
                            res = parent.FindData(ref dtpre, TzTable.Invoice, TzInvoiceFilter.ClientFID, crit, null, altColumns, TzFilter.EmptyFilter | TzInvoiceFrnFilter.TotalAmount | TzInvoiceFrnFilter.TotalAmountFC);
                            if (res != TzCommandError.Ok)
                            {
                                return res;
                            }
                            foreach (DataRow pre_row in dtpre.Rows)
                            {
                                // Matches on invoiceNum and personRoleFID among rows not deleted,
                                // for example invoiceNum 42 and personRoleFID 7 give the filter
                                // "invoiceNum = 42 AND personRoleFID = 7 AND isDeleted = false".
                                DataRow[] find_rows = dt.Select(string.Format("invoiceNum = {0} AND personRoleFID = {1} AND isDeleted = false", pre_row["invoiceNum"], pre_row["personRoleFID"]));
                                DataRow row;
                                if (find_rows.Length != 0)
                                {
                                    // Only the first match is updated when several rows fit, and
                                    // its totals are overwritten with the earlier period balances.
                                    row = find_rows[0];
                                    row["totalAmount"] = pre_row["periodBalance"];
                                    row["totalAmountFC"] = pre_row["periodBalanceFC"];
                                }
                                else
                                {
                                    // Without a match, the earlier row itself takes its period
                                    // balances as totals and is then imported into dt as a new
                                    // row.
                                    row = pre_row;
                                    row["totalAmount"] = pre_row["periodBalance"];
                                    row["totalAmountFC"] = pre_row["periodBalanceFC"];
                                    dt.ImportRow(row);
                                }
                            }
                        }
                    }
                    else if (parent.ExportKind == TzExportKind.Mandalink)
                    {
                        // Mandalink keeps invoices where ModificationDate OE mandalinkDocDate, Or
                        // DocDate L DateBegin, Or DocDate OE mandalinkDocDate, with
                        // mandalinkDocDate passed as DefaultValue.
                        crit.BeginGroup();
                        crit.Add(TzInvoiceFrnFilter.ModificationDate, TzSQLOperator.OE, parent.mandalinkDocDate);
                        crit.GroupOperator(TzSQLGroupOperator.Or);
                        crit.Add(TzInvoiceFilter.DocDate, TzSQLOperator.L, parent.DateBegin);
                        crit.GroupOperator(TzSQLGroupOperator.Or);
                        crit.Add(TzInvoiceFrnFilter.DocDate, TzSQLOperator.OE, parent.mandalinkDocDate);
                        crit.EndGroup();
                        altColumns.Add(TzFieldParam.DefaultValue, parent.mandalinkDocDate);
                        res = parent.FindData(ref dt, TzTable.Invoice, TzInvoiceFilter.ClientFID, crit, null, altColumns);
                        if (res != TzCommandError.Ok)
                        {
                            return res;
                        }
                    }
                    else
                    {
                        // Other kinds, Full included, query with empty criteria and an empty
                        // altColumns dictionary.
                        res = parent.FindData(ref dt, TzTable.Invoice, TzInvoiceFilter.ClientFID, crit, null, altColumns);
                        if (res != TzCommandError.Ok)
                        {
                            return res;
                        }
                    }

                    DS_OUT.Tables.Add(AnonymizeData(dt));
                }

                //Payment
                if (parent.TableFilter.Contains(TzTable.Payment))
                {
                    crit = new TzCriteria();
                    switch (parent.ExportKind)
                    {
                        case TzExportKind.Range:
                            crit.Add(TzPaymentFrnFilter.FiscalYearID, TzSQLOperator.E, parent.fiscalYearID);
                            break;
                        case TzExportKind.Mandalink:
                            crit.Add(TzPaymentFrnFilter.DocDate, TzSQLOperator.OE, parent.mandalinkDocDate);
                            break;
                    }

                    dt = null;
                    // Same pattern as transactions: one condition picked by kind, a new table, and
                    // an anonymized copy added to DS_OUT.
                    res = parent.FindData(ref dt, TzTable.Payment, TzPaymentFrnFilter.ExportKind, crit);
                    if (res != TzCommandError.Ok)
                    {
                        return res;
                    }
                    DS_OUT.Tables.Add(AnonymizeData(dt));
                }

                //PaymentRun
                if (parent.TableFilter.Contains(TzTable.PaymentRun))
                {
                    crit = new TzCriteria();
                    switch (parent.ExportKind)
                    {
                        case TzExportKind.Range:
                            crit.Add(TzPaymentRunFrnFilter.FiscalYearID, TzSQLOperator.E, parent.fiscalYearID);
                            break;
                        case TzExportKind.Mandalink:
                            crit.Add(TzPaymentRunFrnFilter.EffectiveDate, TzSQLOperator.OE, parent.mandalinkDocDate);
                            break;
                    }

                    dt = null;
                    // Payment runs filter Mandalink exports on EffectiveDate instead of DocDate.
                    res = parent.FindData(ref dt, TzTable.PaymentRun, TzPaymentRunFrnFilter.ExportKind, crit);
                    if (res != TzCommandError.Ok)
                    {
                        return res;
                    }
                    DS_OUT.Tables.Add(AnonymizeData(dt));
                }

                //Period
                if (parent.TableFilter.Contains(TzTable.Period))
                {
                    DataTable dtPeriod = null;

                    // Full and client-verify exports read every period where the client matches
                    // either DoctorClientOutsideID or DebtorClientOutsideID, with no date
                    // condition.
                    if (parent.ExportKind == TzExportKind.Full || parent.isClientVerify)
                    {
                        // dbm is shared state. Setting its Table resets its Criteria (and each select
                        // clears them), so the BankLink branch below starts from none.
                        dbm.Table = TzTable.Period;
                        dbm.SelFlt = dbm.SelFlt.All;
                        dbm.Criteria.Add(TzTransactionLinkFrnFilter.DoctorClientOutsideID, TzSQLOperator.E, parent.clientID);
                        dbm.Criteria.GroupOperator(TzSQLGroupOperator.Or);
                        dbm.Criteria.Add(TzTransactionLinkFrnFilter.DebtorClientOutsideID, TzSQLOperator.E, parent.clientID);
                        res = dbm.dbSelect(out dtPeriod);
                        if (res != TzCommandError.Ok)
                            return res;
                    }
                    else
                    {
                        // Without exported transactions dtPeriod stays null and no Period table is
                        // added.
                        if (isTransacLinkFilled)
                        {
                            crit = new TzCriteria();
                            switch (parent.ExportKind)
                            {
                                // Range keeps links whose FiscalYearID or EffectiveFYid equals
                                // fiscalYearID.
                                case TzExportKind.Range:
                                    {
                                        crit.Add(TzTransactionLinkFrnFilter.FiscalYearID, TzSQLOperator.E, parent.fiscalYearID);
                                        crit.GroupOperator(TzSQLGroupOperator.Or);
                                        crit.Add(TzTransactionLinkFrnFilter.EffectiveFYid, TzSQLOperator.E, parent.fiscalYearID);
                                        break;
                                    }
                                case TzExportKind.Mandalink:
                                    {
                                        // Mandalink builds two groups joined by And: the client on
                                        // either the doctor or debtor side, and either DocDate or
                                        // EffectiveDate OE mandalinkDocDate.
                                        crit.GroupOperator(TzSQLGroupOperator.And);
                                        crit.BeginGroup();
                                        crit.Add(TzTransactionLinkFrnFilter.DoctorClientOutsideID, TzSQLOperator.E, parent.clientID);
                                        crit.GroupOperator(TzSQLGroupOperator.Or);
                                        crit.Add(TzTransactionLinkFrnFilter.DebtorClientOutsideID, TzSQLOperator.E, parent.clientID);
                                        crit.EndGroup();
                                        crit.GroupOperator(TzSQLGroupOperator.And);
                                        crit.BeginGroup();
                                        crit.Add(TzTransactionLinkFrnFilter.DocDate, TzSQLOperator.OE, parent.mandalinkDocDate);
                                        crit.GroupOperator(TzSQLGroupOperator.Or);
                                        crit.Add(TzTransactionLinkFrnFilter.EffectiveDate, TzSQLOperator.OE, parent.mandalinkDocDate);
                                        crit.EndGroup();
                                        break;
                                    }
                            }

                            res = parent.FindData(ref dtPeriod, TzTable.Period, TzTransactionLinkFrnFilter.DoctorClientOutsideID, crit);
                            if (res != TzCommandError.Ok)
                            {
                                return res;
                            }
                        }
                    }
                    // Unlike the tables above, the Period table is added without passing through
                    // AnonymizeData.
                    if (dtPeriod != null) DS_OUT.Tables.Add(dtPeriod);
                }

                //BankLink
                if (parent.TableFilter.Contains(TzTable.BankLink))
                {
                    DataTable dtBankLink = null;

                    // Full and client-verify exports read every bank link for the client by
                    // JournalClientOutsideID alone.
                    if (parent.ExportKind == TzExportKind.Full || parent.isClientVerify)
                    {
                        // Setting Table resets dbm's criteria, so the Period conditions added
                        // through dbm above do not carry over here.
                        dbm.Table = TzTable.BankLink;
                        dbm.SelFlt = dbm.SelFlt.All;
                        dbm.Criteria.Add(TzBankLinkFrnFilter.JournalClientOutsideID, TzSQLOperator.E, parent.clientID);
                        res = dbm.dbSelect(out dtBankLink);
                        if (res != TzCommandError.Ok)
                            return res;
                    }
                    else
                    {
                        // Uses the same gate as Period, so a partial export with no transactions
                        // adds no BankLink table.
                        if (isTransacLinkFilled)
                        {
                            crit = new TzCriteria();
                            switch (parent.ExportKind)
                            {
                                case TzExportKind.Range:
                                    {
                                        crit.Add(TzBankLinkFrnFilter.FiscalYearID, TzSQLOperator.E, parent.fiscalYearID);
                                        break;
                                    }
                                case TzExportKind.Mandalink:
                                    {
                                        // Mandalink adds the client and the payment date condition
                                        // one after the other with no explicit group operator.
                                        crit.Add(TzBankLinkFrnFilter.JournalClientOutsideID, TzSQLOperator.E, parent.clientID);
                                        crit.Add(TzBankLinkFrnFilter.PaymentDocDate, TzSQLOperator.OE, parent.mandalinkDocDate);
                                        break;
                                    }
                            }

                            res = parent.FindData(ref dtBankLink, TzTable.BankLink, TzBankLinkFrnFilter.JournalClientOutsideID, crit);
                            if (res != TzCommandError.Ok)
                            {
                                return res;
                            }
                        }
                    }
                    if (dtBankLink != null) DS_OUT.Tables.Add(dtBankLink);
                }

                // Balance
                if (parent.ExportKind == TzExportKind.Full)
                {
                    crit = new TzCriteria();

                    DataTable dtBalance = null;

                    res = parent.FindData(ref dtBalance, TzTable.Balance, TzBalanceFrnFilter.FiscalYearID, crit);
                    if (res != TzCommandError.Ok)
                    {
                        return res;
                    }

                    DS_OUT.Tables.Add(dtBalance);

                    // Invoice balance
                    crit = new TzCriteria();

                    // Invoice balances are fetched the same way as the balance table just above.
                    DataTable dtInvoiceBalance = null;

                    res = parent.FindData(ref dtInvoiceBalance, TzTable.InvoiceBalance, TzInvoiceBalanceFrnFilter.FiscalYearID, crit);
                    if (res != TzCommandError.Ok)
                    {
                        return res;
                    }

                    DS_OUT.Tables.Add(dtInvoiceBalance);
                }
            }

            // Every failing query returns early, so res is always Ok when this line is reached.
            return res;
        }
    }
}
