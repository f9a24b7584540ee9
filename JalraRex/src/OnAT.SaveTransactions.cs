/*
 * Saves a batch of transactions from the client's input dataset. When a single transaction names a
 * source transaction, it is first given a new FID. Each transaction row then gets its fiscal year,
 * number range and document number through TransactionRowProcessing. Transactions, postings and
 * the optional link and invoice tables are inserted in one import. Postings that settle another
 * transaction's invoice then cause the existing payments for that invoice to be re-saved through
 * OnPayment with the new payment rate, reusing TZ_CI's input and output datasets. Finally the last
 * inserted transaction is reported back in a UserSettings table.
 */
using System;
using System.Linq;
using System.Data;
using System.Collections.Generic;
using IxtaVik;
using ZenveRa;

namespace JalraRex
{
    partial class OnAT : TransactionCommon
    {
        /// <summary>
        /// Returns the first code other than NoError from any step and skips every later step.
        /// Transaction and Posting tables must be present in ds_in. RecurrentTransactionLink and
        /// TransactionLink are used only when their column checks pass, and Invoice only when the
        /// table exists.
        /// </summary>
        internal static TzCommandError bllSaveTransactions(TzNetClient TZ_CI)
        {
            TzCommandError result = TzCommandError.NoError;
            DataSet ds_in = TZ_CI.ds_in;
            // This manager is used only for reads and payment lookups in the posting loop; the
            // insert itself goes through the separate TzDataManager created below.
            TzDBManager local_dbMan = new TzDBManager(TZ_CI, false);

            TzDataTable dtTransaction = new TzDataTable(ds_in.Tables["Transaction"]);
            TzDataTable dtPosting = new TzDataTable(ds_in.Tables["Posting"]);
            TzDataTable dtInvoice = null;
            TzDataTable dtRecTransLink = null;
            TzDataTable dtTransLink = null;
            // The check covers every recurrent-link field except RecurrentTransactionFID, because
            // the XOR clears that one flag from All; if the check fails, the table is left out of
            // the import without an error.
            if (TzDataManager.CheckInputValues(TZ_CI, TzTable.RecurrentTransactionLink, -1, new TzFilter(typeof(TzRecurrentTransactionLinkFilter)).All ^ TzRecurrentTransactionLinkFilter.RecurrentTransactionFID) == TzCommandError.NoError)
                dtRecTransLink = new TzDataTable(ds_in.Tables["RecurrentTransactionLink"]);
            TzDataTable newLnkTable = null;
            // TransactionLink is taken only when originTransactionFID and linkedTransactionFID
            // exist as Guid columns; otherwise it is skipped without an error.
            if (TransactionCommon.CheckOnInputValues(TZ_CI.ds_in, "TransactionLink", -1, "originTransactionFID", "System.Guid", "linkedTransactionFID", "System.Guid") == TzCommandError.NoError)
                dtTransLink = new TzDataTable(ds_in.Tables["TransactionLink"]);

            if (ds_in.Tables.Contains("Invoice"))
                dtInvoice = new TzDataTable(ds_in.Tables["Invoice"]);

            // Keyed by number range ID and passed to every TransactionRowProcessing call below, so
            // all rows in this batch share one set of number arrays per range.
            Dictionary<int, TzTransactionNumberArray> dictNumbers = new Dictionary<int, TzTransactionNumberArray>();

            // Maps each transaction's FID to its row so the posting loop can read the document
            // date of the transaction a posting belongs to.
            Dictionary<Guid, TzDataRow> dictTransactions = new Dictionary<Guid, TzDataRow>();

            // A copy is recognised only when the batch has exactly one transaction and
            // FrnFromTransactionFID is set. The transaction then gets a fresh FID, every posting
            // is repointed to it, and a ReportTransaction row pairing the two FIDs is queued for
            // the import.
            if (dtTransaction.Rows.Count == 1 && dtTransaction.Rows[0][TzTransactionFrnFilter.FrnFromTransactionFID].GuidValue != Guid.Empty)
            {
                Guid newTransactionFID = Guid.NewGuid();
                Guid oldTransactionFID = dtTransaction.Rows[0][TzTransactionFrnFilter.FrnFromTransactionFID].GuidValue;
                dtTransaction.Rows[0][TzTransactionFilter.FID].Value = newTransactionFID;
                foreach (TzDataRow drPos in dtPosting.Rows)
                {
                    drPos[TzPostingFilter.TransactionFID].Value = newTransactionFID;
                }
                if (dtInvoice != null)
                    dtInvoice.Rows[0][TzInvoiceFilter.TransactionFID].Value = newTransactionFID;
                newLnkTable = new TzDataTable(TzTable.ReportTransaction);
                TzDataRow newLnkRow = newLnkTable.NewRow();
                newLnkRow[TzReportTransactionFilter.OldTransactionFID].Value = newTransactionFID;
                newLnkRow[TzReportTransactionFilter.NewTransactionFID].Value = oldTransactionFID;
                newLnkTable.Rows.Add(newLnkRow);
            }

            //begin - pre processing
            foreach (TzDataRow dr_Transaction in dtTransaction.Rows)
            {
                dictTransactions[dr_Transaction.Guid] = dr_Transaction;
                // The row is changed in place: fiscal year, number range and document number are
                // written back into it. No defEnum is passed, so no user setting is updated here.
                result = TransactionRowProcessing(TZ_CI, dr_Transaction, null, dictNumbers);
                if (result != TzCommandError.NoError)
                    return result;
            }
            //end - pre processing

            DataSet ds = new DataSet();
            ds.Tables.Add(dtTransaction.Export());
            ds.Tables.Add(dtPosting.Export());
            if (dtInvoice != null)
                ds.Tables.Add(dtInvoice.Export());
            if (dtTransLink != null)
                ds.Tables.Add(dtTransLink.Export());

            // All tables go into one DataSet for a single Insert import. The filter starts with
            // Transaction and gains ReportTransaction or RecurrentTransactionLink only when those
            // tables were added.
            TzDataManager manDat = new TzDataManager(TZ_CI, true);
            TzFilter filter = TzFilter.EmptyFilter | TzTable.Transaction;
            if (newLnkTable != null)
            {
                ds.Tables.Add(newLnkTable.Export());
                filter = filter | TzTable.ReportTransaction;
            }
            if (dtRecTransLink != null)
            {
                ds.Tables.Add(dtRecTransLink.Export());
                filter = filter | TzTable.RecurrentTransactionLink;
            }

            result = manDat.Import(TzImportKind.Insert, filter, ds, false);
            if (result != TzCommandError.NoError)
                return result;

            ds.Dispose();
            ds = null;

            // Defaults to true. It is overridden only when ValuationSettings has exactly one row
            // and a withWarnings column, and the cast needs a real bool value in that cell. It
            // must be read here, before the loop below clears TZ_CI.ds_in.
            bool withWarnings = true;
            DataTable dtSettings = TZ_CI.ds_in.Tables["ValuationSettings"];
            if (dtSettings != null)
                if (dtSettings.Rows.Count == 1)
                    if (dtSettings.Columns.Contains("withWarnings"))
                        withWarnings = (bool)TZ_CI.ds_in.Tables["ValuationSettings"].Rows[0]["withWarnings"];

            foreach (TzDataRow drPost in dtPosting.Rows)
            {
                Guid invoiceFID = drPost[TzPostingFilter.InvoiceFID].GuidValue;
                Guid transFID = drPost[TzPostingFilter.TransactionFID].GuidValue;
                // Selects postings that point at an invoice other than their own transaction, have
                // no open item left and carry a nonzero payment amount. Example: invoiceFID X,
                // transactionFID Y, openItem 0, pmtAmount 100 qualifies; the same posting with
                // pmtAmount 0 is skipped.
                if (transFID != invoiceFID
                 && invoiceFID != Guid.Empty
                 && drPost[TzPostingFilter.OpenItem].DecimalValue == 0
                 && drPost[TzPostingFilter.PmtAmount].DecimalValue != 0)
                {
                    // The dictionary indexer throws if the posting's transaction is not in this
                    // batch, so every qualifying posting must belong to one of the input
                    // transactions.
                    DateTime invDate = dictTransactions[transFID][TzTransactionFilter.DocDate].DateValue;

                    // lade offene Posten
                    local_dbMan.Table = TzTable.Posting;
                    local_dbMan.SelFlt = local_dbMan.SelFlt.Empty | TzPostingFilter.TransactionFID;
                    local_dbMan.FrnFlt = local_dbMan.FrnFlt.Empty | TzPostingFrnFilter.Type | TzPostingFrnFilter.DirectDebit;
                    // Looks for khType postings on the same invoice that are dated on or after the
                    // new transaction's document date and are not account book entries.
                    local_dbMan.Criteria.Add(TzPostingFrnFilter.TransactionDate, TzSQLOperator.GreaterOrEqual, invDate, true);
                    local_dbMan.Criteria.Add(TzPostingFrnFilter.TransactionType, TzSQLOperator.Equal, (int)TzPostingType.khType, true);
                    local_dbMan.Criteria.Add(TzPostingFrnFilter.AccountBookEntry, TzSQLOperator.Equal, false);
                    local_dbMan.Criteria.Add(TzPostingFilter.InvoiceFID, TzSQLOperator.Equal, invoiceFID);
                    TzDataTable dtPostings;
                    result = local_dbMan.dbSelectDistinct(out dtPostings);
                    if (result != TzCommandError.NoError)
                        return result;

                    foreach (TzDataRow drPostList in dtPostings.Rows)
                    {
                        // Every match that is not a direct-debit payment is handled. With warnings
                        // on, the call stops with InvalidImport, although the insert above has
                        // already run. Otherwise that payment is loaded and saved again.
                        if (drPostList[TzPostingFrnFilter.Type].IntValue != (int)TzPostingType.Payment || !drPostList[TzPostingFrnFilter.DirectDebit].BooleanValue)
                        {
                            if (withWarnings)
                                return TzCommandError.InvalidImport;
                            Guid transactionFID = drPostList[TzPostingFilter.TransactionFID].GuidValue;

                            DataTable dtPosGeneral = null;
                            DataTable dtPosRel = null;
                            DataTable dtAccModel = null;
                            DataTable dtAccPmt = null;
                            DataTable dtAccGrp = null;

                            // Only dtPosGeneral and dtPosRel are used further; the other three
                            // tables filled here are not read.
                            result = OnPayment.GetPaymentDetail(TZ_CI, transactionFID, false, ref dtPosGeneral, ref dtPosRel, ref dtAccModel, ref dtAccPmt, ref dtAccGrp);
                            if (result != TzCommandError.NoError)
                                return result;

                            // Only relation rows for this invoice change: they take the new
                            // posting's payment rate, and toPayKC is recalculated from toPay with
                            // that rate.
                            foreach (DataRow dr in dtPosRel.Rows)
                            {
                                if ((Guid)dr["invoiceFID"] == invoiceFID)
                                {
                                    dr["paymentRate"] = drPost[TzPostingFilter.PmtRate].Value;
                                    dr["toPayKC"] = TzFormat.CalcAmount((decimal)dr["toPay"], drPost[TzPostingFilter.PmtRate].DecimalValue, 1m, false);
                                }
                            }

                            // SavePayment reads its input from TZ_CI.ds_in, so both datasets are
                            // emptied and refilled with just this payment's tables. From here on
                            // the original input tables are no longer in ds_in.
                            TZ_CI.ds_in.Tables.Clear();
                            TZ_CI.ds_out.Tables.Clear();

                            local_dbMan.Table = TzTable.Transaction;
                            local_dbMan.SelFlt = local_dbMan.SelFlt.All;
                            local_dbMan.Criteria.Add(TzTransactionFilter.FID, TzSQLOperator.Equal, transactionFID);
                            TzDataTable tabTransaction;
                            result = local_dbMan.dbSelect(out tabTransaction);
                            if (result != TzCommandError.NoError)
                                return result;

                            // A payment-run row is loaded only for Payment-type postings, looked
                            // up by the same FID as the transaction.
                            if (drPostList[TzPostingFrnFilter.Type].IntValue == (int)TzPostingType.Payment)
                            {
                                local_dbMan.Table = TzTable.PaymentRun;
                                local_dbMan.SelFlt = local_dbMan.SelFlt.All;
                                local_dbMan.Criteria.Add(TzPaymentRunFilter.FID, TzSQLOperator.Equal, transactionFID);
                                DataTable tabPmtRun;
                                result = local_dbMan.dbSelect(out tabPmtRun);
                                if (result != TzCommandError.NoError)
                                    return result;
                                TZ_CI.ds_in.Tables.Add(tabPmtRun);
                            }
                            TZ_CI.ds_in.Tables.Add(dtPosGeneral);
                            TZ_CI.ds_in.Tables.Add(dtPosRel);
                            // SavePayment receives the payment run (if any), the general and
                            // relation postings and the transaction table.
                            tabTransaction.ExportToDataSet(TZ_CI.ds_in);

                            result = OnPayment.SavePayment(TZ_CI.ds_in, TZ_CI.ds_out, TZ_CI);
                            if (result != TzCommandError.NoError)
                                return result;

                            // Cleared again so the next matching posting starts with empty
                            // datasets.
                            TZ_CI.ds_in.Tables.Clear();
                            TZ_CI.ds_out.Tables.Clear();
                        }
                    }
                }
            }

            // Read after the import, so lastTransactionID and isLastInsert describe the insert
            // done above.
            TzTransactionManager manTra = manDat.GetManager(TzTable.Transaction) as TzTransactionManager;

            // A one-row UserSettings table reports the last inserted transaction, with
            // previousTransactionFID set to an empty Guid. The row is added before the columns are
            // defined, and the values are assigned to it afterwards.
            DataTable dtUsrSet = new DataTable("UserSettings");
            dtUsrSet.Rows.Add(dtUsrSet.NewRow());
            dtUsrSet.Columns.Add("previousTransactionFID", typeof(System.Guid));
            dtUsrSet.Columns.Add("lastTransactionFID", typeof(System.Guid));
            dtUsrSet.Columns.Add("isLastInsert", typeof(bool));
            dtUsrSet.Rows[0]["lastTransactionFID"] = manTra.lastTransactionID;
            dtUsrSet.Rows[0]["previousTransactionFID"] = Guid.Empty;
            dtUsrSet.Rows[0]["isLastInsert"] = manTra.isLastInsert;

            TZ_CI.AddOutTable(dtUsrSet, null, true);
            return result;
        }

        /// <summary>
        /// Resolves the fiscal year, number range and document number for one transaction row and
        /// writes them back into the row. When defEnum is given, the resolved range ID is also
        /// stored in the user's fiscal-year record, in the column named by defEnum. A null
        /// dictNumbers gets a fresh dictionary, so number arrays are then not shared with other
        /// calls.
        /// </summary>
        internal static TzCommandError TransactionRowProcessing(TzNetClient TZ_CI, TzDataRow dr_Transaction, Enum defEnum, Dictionary<int, TzTransactionNumberArray> dictNumbers = null)
        {
            if (dictNumbers == null)
                dictNumbers = new Dictionary<int, TzTransactionNumberArray>();

            TzCommandError result = TzCommandError.NoError;
            TzDBManager local_dbMan = new TzDBManager(TZ_CI, false);

            // A FiscalYearFID of -1 means the session's fiscal year is used.
            int fiscalYearID = dr_Transaction[TzTransactionFilter.FiscalYearFID].IntValue;
            if (fiscalYearID == -1)
                fiscalYearID = TZ_CI.FiscalYearID;
            int docNum = dr_Transaction[TzTransactionFilter.DocNum].IntValue;
            DateTime docDate = dr_Transaction[TzTransactionFilter.DocDate].DateValue;
            bool withWarnings = dr_Transaction[TzTransactionFrnFilter.FrnWithWarnings].BooleanValue;

            DateTime dtFromYearOpen = DateTime.MinValue;
            DateTime dtFromYearClose = DateTime.MinValue;
            DateTime dtToYear10 = DateTime.MinValue;
            DateTime dtToYearClose = DateTime.MinValue;

            // Only dtFromYearOpen and dtFromYearClose are used below; they decide whether the
            // document date falls outside the chosen year.
            result = GetDates(TZ_CI, ref dtFromYearOpen, ref dtFromYearClose, ref dtToYear10, ref dtToYearClose, fiscalYearID);
            if (result != TzCommandError.NoError)
                return result;

            // A docNum of -1 means no number was supplied, so the number check flag is turned off.
            if (docNum == -1)
                dr_Transaction[TzTransactionFrnFilter.FrnCheckDocNum].Value = false;

            int numRangeID = dr_Transaction[TzTransactionFrnFilter.FrnNumRange].IntValue;
            // A date after the year's close is moved to the client's fiscal year that contains
            // docDate, but only for Insert and ImportInsert; other commands reset the range to -1.
            // A date before the year's opening also resets the range. A range of -1 is later
            // resolved from the date.
            if (docDate > dtFromYearClose)
            {
                if (TZ_CI.Cmd == TzCommand.Insert || TZ_CI.Cmd == TzCommand.ImportInsert) // auch nur bei neuen Datensätzen anpassen
                {
                    local_dbMan.Table = TzTable.FiscalYear;
                    local_dbMan.SelFlt = local_dbMan.SelFlt.Empty | TzFiscalYearFilter.FID | TzFiscalYearFilter.Number;
                    local_dbMan.Criteria.Add(TzFiscalYearFilter.FromDate, TzSQLOperator.LessOrEqual, docDate);
                    local_dbMan.Criteria.Add(TzFiscalYearFilter.ToDate, TzSQLOperator.GreaterOrEqual, docDate);
                    local_dbMan.Criteria.Add(TzFiscalYearFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
                    TzDataTable tabFiscYear = null;
                    result = local_dbMan.dbSelect(out tabFiscYear);
                    if (result != TzCommandError.NoError)
                        return result;

                    if (tabFiscYear.Rows.Count == 0)
                        return TzCommandError.Result_21;
                    fiscalYearID = tabFiscYear.Rows[0].ID;

                    // The requested range ID is tried in the new year first. If it is not there,
                    // its name is read from the session year and a range with the same name is
                    // looked for in the new year. Example: range 7 is missing in the new year,
                    // range 7 in the session year is named X, so the new year's range named X is
                    // used.
                    if (numRangeID != -1)
                    {
                        local_dbMan.Table = TzTable.NumRange;
                        local_dbMan.SelFlt = local_dbMan.SelFlt.Empty | TzNumRangeFilter.FID;
                        local_dbMan.Criteria.Add(TzNumRangeFilter.FID, TzSQLOperator.Equal, numRangeID);
                        local_dbMan.Criteria.Add(TzNumRangeFilter.FiscalYearFID, TzSQLOperator.Equal, fiscalYearID);
                        local_dbMan.Criteria.Add(TzNumRangeFrnFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);

                        TzDataTable tabNumR = null;
                        result = local_dbMan.dbSelect(out tabNumR);
                        if (result != TzCommandError.NoError)
                            return result;

                        if (tabNumR.Rows.Count == 0)
                        {
                            local_dbMan.Table = TzTable.NumRange;
                            local_dbMan.SelFlt = local_dbMan.SelFlt.Empty | TzNumRangeFilter.FID | TzNumRangeFilter.NumRange;
                            local_dbMan.Criteria.Add(TzNumRangeFilter.FID, TzSQLOperator.Equal, numRangeID);
                            local_dbMan.Criteria.Add(TzNumRangeFilter.FiscalYearFID, TzSQLOperator.Equal, TZ_CI.FiscalYearID);
                            local_dbMan.Criteria.Add(TzNumRangeFrnFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
                            tabNumR = null;
                            result = local_dbMan.dbSelect(out tabNumR);
                            if (result != TzCommandError.NoError)
                                return result;

                            numRangeID = -1;
                            if (tabNumR.Rows.Count > 0)
                            {
                                string numRange = tabNumR.Rows[0][TzNumRangeFilter.NumRange].StringTrimValue;
                                local_dbMan.Table = TzTable.NumRange;
                                local_dbMan.SelFlt = local_dbMan.SelFlt.Empty | TzNumRangeFilter.FID;
                                local_dbMan.Criteria.Add(TzNumRangeFilter.NumRange, TzSQLOperator.Equal, numRange);
                                local_dbMan.Criteria.Add(TzNumRangeFilter.FiscalYearFID, TzSQLOperator.Equal, fiscalYearID);
                                local_dbMan.Criteria.Add(TzNumRangeFrnFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
                                tabNumR = null;
                                result = local_dbMan.dbSelect(out tabNumR);
                                if (result != TzCommandError.NoError)
                                    return result;
                                if (tabNumR.Rows.Count > 0)
                                    numRangeID = tabNumR.Rows[0].ID;
                            }
                        }
                    }
                    // If no range was found, the fiscal year's Number value becomes the range ID
                    // and docNum is reset to -1.
                    if (numRangeID == -1)
                    {
                        numRangeID = tabFiscYear.Rows[0][TzFiscalYearFilter.Number].IntValue;
                        dr_Transaction[TzTransactionFilter.DocNum].Value = docNum = -1;
                    }
                }
                else
                    numRangeID = -1;
            }
            else if (docDate < dtFromYearOpen)
                numRangeID = -1;

            // An unresolved range is resolved from the date and number. The fiscal year is taken
            // from the first row of the returned table.
            if (numRangeID == -1)
            {
                TzDataTable tabFiscalYear = null;
                TzDataTable tabDocTypeSetting = null;
                result = OnMDNumRange.GetByDocDateAndDocNum(TZ_CI, docDate, docNum, ref tabFiscalYear, ref tabDocTypeSetting, ref numRangeID);
                if (result != TzCommandError.NoError)
                    return result;
                fiscalYearID = tabFiscalYear.Rows[0].ID;
            }
            // Loads every range of the year in StartNum order. Each gets a number array, reused
            // from dictNumbers if one exists; a new array is linked to the array of the range
            // before it in that order.
            local_dbMan.Table = TzTable.NumRange;
            local_dbMan.SelFlt = local_dbMan.SelFlt.All;
            local_dbMan.Criteria.Add(TzNumRangeFilter.FiscalYearFID, TzSQLOperator.Equal, fiscalYearID);
            local_dbMan.Order.Add(TzNumRangeFilter.StartNum);
            TzDataTable tabNumRanges = null;
            result = local_dbMan.dbSelect(out tabNumRanges);
            if (result != TzCommandError.NoError)
                return result;

            TzTransactionNumberArray actNumberArray = null;
            TzTransactionNumberArray prevNumberArray = null;
            foreach (TzDataRow drNumRange in tabNumRanges.Rows)
            {
                TzTransactionNumberArray arrayToAdd = null;
                if (dictNumbers.ContainsKey(drNumRange.ID))
                    arrayToAdd = dictNumbers[drNumRange.ID];
                else
                {
                    arrayToAdd = new TzTransactionNumberArray(drNumRange.ID, drNumRange[TzNumRangeFilter.StartNum].IntValue, drNumRange[TzNumRangeFilter.StopNum].IntValue, prevNumberArray);
                    dictNumbers.Add(drNumRange.ID, arrayToAdd);
                }
                prevNumberArray = arrayToAdd;
                if (drNumRange.ID == numRangeID)
                    actNumberArray = arrayToAdd;
            }
            // If the chosen range is not among the year's ranges, the range is cleared to -1 and
            // the document number is kept.
            if (actNumberArray == null)
                numRangeID = -1;
            else
            {
                // A number is drawn only when the row has a non-empty FID that no stored
                // transaction of this client has yet. Rows that are already stored, or that have
                // an empty FID, keep their docNum unchanged.
                if (docNum <= 0)
                {
                    if (dr_Transaction.Guid != Guid.Empty)
                    {
                        local_dbMan.Table = TzTable.Transaction;
                        local_dbMan.SelFlt = local_dbMan.SelFlt.Empty | TzTransactionFilter.FID;
                        local_dbMan.Criteria.Add(TzTransactionFilter.FID, TzSQLOperator.Equal, dr_Transaction.Guid);
                        local_dbMan.Criteria.Add(TzTransactionFrnFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
                        System.Data.DataTable dtTransactions = null;
                        result = local_dbMan.dbSelect(out dtTransactions);
                        if (result != TzCommandError.NoError)
                            return result;

                        if (dtTransactions.Rows.Count == 0)
                        {
                            // Add returns the number actually assigned, which is what the row
                            // keeps.
                            docNum = actNumberArray.CurrNum;
                            docNum = actNumberArray.Add(docNum);
                        }
                    }
                }
                else if (docNum < actNumberArray.StartNum)
                {
                    // A supplied number below the range start is rejected only when warnings are
                    // on; otherwise processing continues with that number.
                    if (withWarnings)
                    {
                        return TzCommandError.Result_46;
                    }
                }
                if (docNum > 0)
                {
                    TzTransactionNumberArray prevArray = null;
                    // For a number outside the active range, the code looks for another range
                    // covering it. If one exists, that range's ID is used.
                    if (docNum < actNumberArray.StartNum)
                    {
                        // Example: known ranges start at 1, 1000 and 2000, the active range starts
                        // at 2000 and docNum is 1500; the range starting at 1000 is chosen.
                        // dictNumbers may also hold ranges from other years processed earlier in
                        // the same batch.
                        prevArray = dictNumbers.Values.Where(r => r.StartNum <= docNum).OrderByDescending(r => r.StartNum).FirstOrDefault();
                    }
                    else if (docNum > actNumberArray.StopNum)
                    {
                        // Example: ranges 1–999, 1000–1999 and 2000–2999, the active range is
                        // 1–999 and docNum is 2500; the first range by StartNum with StopNum at
                        // least 2500 is 2000–2999.
                        prevArray = dictNumbers.Values.Where(r => r.StopNum >= docNum).OrderBy(r => r.StartNum).FirstOrDefault();
                    }

                    if (prevArray != null)
                    {
                        numRangeID = prevArray.NumRangeID;
                    }
                }
            }
            // The results go back into the caller's row, and bllSaveTransactions later inserts
            // that row.
            dr_Transaction[TzTransactionFrnFilter.FrnNumRange].Value = numRangeID;
            dr_Transaction[TzTransactionFilter.FiscalYearFID].Value = fiscalYearID;
            dr_Transaction[TzTransactionFilter.DocNum].Value = docNum;

            // When defEnum is given, the user's UserFiscalYear record for this year is found, or
            // created if missing. Then only the column named by defEnum is updated with the range
            // ID, and the update result is returned.
            if (defEnum != null)
            {
                local_dbMan.Table = TzTable.UserFiscalYear;
                local_dbMan.SelFlt = local_dbMan.SelFlt.Empty | TzUserFiscalYearFilter.FID;
                local_dbMan.Criteria.Add(TzUserFiscalYearFilter.UserFID, TzSQLOperator.Equal, TZ_CI.UserID);
                local_dbMan.Criteria.Add(TzUserFiscalYearFilter.FiscalYearFID, TzSQLOperator.Equal, fiscalYearID);

                TzDataTable tabUserFiscalYear = null;
                result = local_dbMan.dbSelect(out tabUserFiscalYear);
                if (result != TzCommandError.NoError)
                    return result;

                int userFiscalYearFID = -1;
                if (tabUserFiscalYear.Rows.Count == 0)
                {
                    result = TZ_CI.CreateUserFiscalYear_by_FiscalYear(fiscalYearID, out userFiscalYearFID);
                    if (result != TzCommandError.NoError)
                        return result;
                }
                else
                    userFiscalYearFID = tabUserFiscalYear.Rows[0].ID;

                local_dbMan.Table = TzTable.UserFiscalYear;
                // The update filter holds only defEnum, so no other column of the user's
                // fiscal-year record is written.
                local_dbMan.UpdFlt = local_dbMan.UpdFlt.Empty | defEnum;
                local_dbMan.DataRow[defEnum].Value = numRangeID;
                local_dbMan.Criteria.Add(TzUserFiscalYearFilter.FID, TzSQLOperator.Equal, userFiscalYearFID);
                result = local_dbMan.dbUpdate();

                return result;
            }

            return result;
        }
    }
}
