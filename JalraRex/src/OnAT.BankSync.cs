/*
 * Builds the list of postings for one bank account and returns it, and stores the link between a
 * bank entry ID and a posting. GetBankSyncPostings reads the Settings, DateFilter and optional
 * Invoice and PostingFilter tables from the request. It reuses one TzDBManager for a chain of
 * selects and merges three sources into dtPostings: synthetic balance rows, postings found through
 * payment-order IDs, then date-range postings not already taken. Two Guid sets are shared across
 * those stages so that a merged posting is not added again by the date-range stage. A final pass
 * fills in missing payment-order IDs from the most recent matching order row. SetBankLink replaces
 * the link for one entry ID by deleting first and then inserting.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Linq;
using IxtaVik;

namespace JalraRex
{
    internal partial class OnAT : TransactionCommon
    {      
        /// <summary>
        /// Settings must supply bankAccountID and withBalance, and a DateFilter table with dateFrom
        /// and dateUntil columns is required as well; any failed input check is returned unchanged
        /// as the command result.
        /// </summary>
        internal static TzCommandError GetBankSyncPostings(TzNetClient TZ_CI)
        {
            TzCommandError terror = SQLTransaction.CheckInputValues(TZ_CI.ds_in, "Settings", 1,
                new TzParameter("bankAccountID", typeof(int)),
                new TzParameter("withBalance", typeof(bool))
            );
            if (terror != TzCommandError.eNone) { return terror; }
            terror = SQLTransaction.CheckInputValues(TZ_CI.ds_in, "DateFilter", -1,
                    new TzParameter("dateFrom", typeof(DateTime)),
                    new TzParameter("dateUntil", typeof(DateTime))
                );
            if (terror != TzCommandError.eNone) { return terror; }

            // Only the first Settings row is read.
            int intBankAccountID = (int)TZ_CI.ds_in.Tables["Settings"].Rows[0]["bankAccountID"];
            bool withBalance = (bool)TZ_CI.ds_in.Tables["Settings"].Rows[0]["withBalance"];
            // One TzDBManager is reused for every query below, and each block sets Table, SelFlt,
            // FrnFlt and Criteria again before its own select.
            TzDBManager dbm = new TzDBManager(TZ_CI, false);
            dbm.Table = TzTable.BankAccount;
            dbm.SelFlt = dbm.SelFlt.Empty | TzBankAccountFilter.AccountID;
            // Looks up the AccountID column of the requested bank account. The posting queries
            // below match on that AccountID, not on bankAccountID itself.
            dbm.Criteria.Add(TzBankAccountFilter.BankAccountID, TzSQLOperator.eEqual, intBankAccountID, true);
            TzDataTable dtBankInfo;
            terror = dbm.dbSelect(out dtBankInfo);
            if (terror != TzCommandError.eNone) { return terror; }
            // An unknown bank account ends the command with eNoObjects before any posting is read.
            if (dtBankInfo.Rows.Count == 0) { return TzCommandError.eNoObjects; }

            TzDataTable dtPostingsTemp;
            // The same foreign-field selection is used by every posting query, so rows from the
            // date-range query and the payment-order queries have the same columns when merged
            // into dtPostings.
            TzFilter postingFilter = TzFilter.EmptyFilter |
                                        TzPostingFrnFilter.PostingDate |
                                        TzPostingFrnFilter.BankAccount |
                                        TzPostingFrnFilter.Currency |
                                        TzPostingFrnFilter.Subaccount |
                                        TzPostingFrnFilter.Purpose |
                                        TzPostingFrnFilter.Amount |
                                        TzPostingFrnFilter.Date |
                                        TzPostingFrnFilter.Department |
                                        TzPostingFrnFilter.Project |
                                        TzPostingFrnFilter.SubaccountName |
                                        TzPostingFrnFilter.PostingBankAccount;

            // Rows go into the result in this order: balance rows, then payment-order postings,
            // then the remaining date-range postings.
            TzDataTable dtPostings = new TzDataTable(TzTable.PostingFrn_1);
            HashSet<Guid> foundPostings = new HashSet<Guid>();
            // foundPostings is keyed by the row's Guid property and foundPostingsLanratia by the
            // Guid column. A posting is skipped only when it is in either set.
            HashSet<Guid> foundPostingsLanratia = new HashSet<Guid>();

            // Invoice input is optional. When it has payslipCode values, the matching invoices are
            // returned as their own out table, independent of the posting list.
            if (SQLTransaction.CheckInputValues(TZ_CI.ds_in, "Invoice", -1,
                    new TzParameter("payslipCode", typeof(string))
                ) == TzCommandError.eNone)
            {
                if (TZ_CI.ds_in.Tables["Invoice"].Rows.Count > 0)
                {
                    ArrayList columnValues = SQLTransaction.TableColumnToArray(TZ_CI.ds_in.Tables["Invoice"], "payslipCode");
                    dbm.Table = TzTable.Invoice;
                    dbm.SelFlt = dbm.SelFlt.Empty | TzInvoiceFilter.PAYSLIPCODE;
                    dbm.Criteria.Add(TzInvoiceFilter.PAYSLIPCODE, TzSQLOperator.eIN, columnValues, true);
                    TzDataTable dtInvoices;
                    terror = dbm.dbSelectSplit(out dtInvoices, columnValues, false);
                    if (terror != TzCommandError.eNone) { return terror; }
                    TZ_CI.AddOutTable(dtInvoices);
                }
            }

            // Without date ranges no date-range query runs and dtPostingsTemp stays an empty
            // table, so the result holds only postings found through PostingFilter.
            if (TZ_CI.ds_in.Tables["DateFilter"].Rows.Count > 0)
            {
                dbm.Table = TzTable.PostingFrn_1;
                dbm.SelFlt = dbm.SelFlt.All;
                dbm.FrnFlt = postingFilter;
                dbm.Criteria.Add(TzPostingFilter.BankAccountID, TzSQLOperator.eEqual, dtBankInfo.Rows[0][TzBankAccountFilter.AccountID].IntValue, true);
                // Only non-payment postings of this account are taken.
                dbm.Criteria.Add(TzPostingFrnFilter.IsPayment, TzSQLOperator.eEqual, false, true);
                dbm.Criteria.GroupOperator(TzSQLGroupOperator.eAND);
                dbm.Criteria.BeginGroup();

                // Each range is half-open (PostingDate >= dateFrom and < dateUntil), and the
                // ranges are OR-ed inside one outer group. For example, ranges 1 Jan–1 Feb and 1
                // Mar–1 Apr select January and March postings, but nothing dated 1 Feb itself.
                foreach (DataRow row in TZ_CI.ds_in.Tables["DateFilter"].Rows)
                {
                    DateTime startDate = (DateTime)row["dateFrom"];
                    DateTime endDate = (DateTime)row["dateUntil"];

                    dbm.Criteria.BeginGroup();

                    dbm.Criteria.Add(TzPostingFrnFilter.PostingDate, TzSQLOperator.eGreaterThanEqual, startDate, true);

                    dbm.Criteria.GroupOperator(TzSQLGroupOperator.eAND);

                    dbm.Criteria.Add(TzPostingFrnFilter.PostingDate, TzSQLOperator.eLessThan, endDate, true);

                    dbm.Criteria.EndGroup();

                    dbm.Criteria.GroupOperator(TzSQLGroupOperator.eOR);
                }

                // Sets AND again after the OR left by the loop's last range, before the outer
                // group is closed.
                dbm.Criteria.GroupOperator(TzSQLGroupOperator.eAND);
                dbm.Criteria.EndGroup();
                // The PostingDate order holds only within the date-range part, which is appended
                // after the payment-order postings.
                dbm.Order.Add(TzPostingFrnFilter.PostingDate);

                terror = dbm.dbSelect(out dtPostingsTemp);
                if (terror != TzCommandError.eNone) { return terror; }

                // Adds two synthetic rows per range, in dateFrom order. The opening row at
                // dateFrom comes from balanceCF/balanceCFFC, and the closing row at dateUntil
                // comes from balance/balanceFC. Two ranges give four rows, all placed before any
                // real posting.
                if (withBalance)
                {
                    List<int> bankAccountID = new List<int> { dtBankInfo.Rows[0][TzBankAccountFilter.AccountID].IntValue };
                    foreach (DataRow row in TZ_CI.ds_in.Tables["DateFilter"].Select("", "dateFrom"))
                    {
                        DateTime startDate = (DateTime)row["dateFrom"];
                        DateTime endDate = (DateTime)row["dateUntil"];
                        DataTable dtBalance = null;
                        // The balance is read for the single account in bankAccountID, so only the
                        // first row of dtBalance is used.
                        terror = TzReportCalculator.GetAccountsBalance(TZ_CI, bankAccountID, startDate, endDate, ref dtBalance, false);
                        if (terror != TzCommandError.eNone) { return terror; }

                        TzDataRow dataRow = dtPostings.NewRow();
                        dataRow[TzPostingFrnFilter.PostingDate].Value = startDate;
                        dataRow[TzPostingFrnFilter.IsBalanceRow].Value = true;
                        dataRow[TzPostingFrnFilter.Opening].Value = true;
                        dataRow[TzPostingFrnFilter.Currency].Value = dtBalance.Rows[0]["currencyCode"];
                        dataRow[TzPostingFrnFilter.Amount_C].Value = (decimal)dtBalance.Rows[0]["balanceCF"];
                        dataRow[TzPostingFrnFilter.FcAmt_C].Value = (decimal)dtBalance.Rows[0]["balanceCFFC"];
                        dtPostings.Rows.Add(dataRow);

                        dataRow = dtPostings.NewRow();
                        dataRow[TzPostingFrnFilter.PostingDate].Value = endDate;
                        dataRow[TzPostingFrnFilter.IsBalanceRow].Value = true;
                        dataRow[TzPostingFrnFilter.Opening].Value = false;
                        dataRow[TzPostingFrnFilter.Currency].Value = dtBalance.Rows[0]["currencyCode"];
                        dataRow[TzPostingFrnFilter.Amount_C].Value = (decimal)dtBalance.Rows[0]["balance"];
                        dataRow[TzPostingFrnFilter.FcAmt_C].Value = (decimal)dtBalance.Rows[0]["balanceFC"];
                        dtPostings.Rows.Add(dataRow);
                    }
                }
            }
            else
            {
                dtPostingsTemp = new TzDataTable(TzTable.PostingFrn_1);
            }

            if (SQLTransaction.CheckInputValues(TZ_CI.ds_in, "PostingFilter", -1,
                    new TzParameter("paymentOrderTransactionID", typeof(string)),
                    new TzParameter("paymentOrderDetailID", typeof(string))
                ) == TzCommandError.eNone)
            {
                // For each filter row, BankLink rows whose Id equals either given ID for this
                // client are looked up. If links exist, their postings are loaded; otherwise the
                // IDs are parsed and the postings are found through PaymentOrderInvoice.
                foreach (DataRow row in TZ_CI.ds_in.Tables["PostingFilter"].Rows)
                {
                    string paymentOrderTransactionID = (string)row["paymentOrderTransactionID"];
                    string paymentOrderDetailID = (string)row["paymentOrderDetailID"];

                    // Blank IDs are left out of parsing and tagging below, but both values still
                    // go into the BankLink query.
                    bool validPaymentOrderIDFilters = !String.IsNullOrWhiteSpace(paymentOrderTransactionID);
                    bool validPaymentOrderDetailIDFilters = !String.IsNullOrWhiteSpace(paymentOrderDetailID);

                    dbm.Table = TzTable.BankLink;
                    dbm.SelFlt = dbm.SelFlt.Empty | TzBankLinkFilter.PostingFID;
                    dbm.Criteria.Add(TzBankLinkFrnFilter.ClientNum, TzSQLOperator.eEqual, TZ_CI.ClientID, true);
                    dbm.Criteria.BeginGroup();
                    dbm.Criteria.Add(TzBankLinkFilter.Id, TzSQLOperator.eEqual, paymentOrderTransactionID, true);
                    dbm.Criteria.GroupOperator(TzSQLGroupOperator.eOR);
                    dbm.Criteria.Add(TzBankLinkFilter.Id, TzSQLOperator.eEqual, paymentOrderDetailID, true);
                    dbm.Criteria.EndGroup();
                    DataTable dtBankLinks;
                    terror = dbm.dbSelect(out dtBankLinks);
                    if (terror != TzCommandError.eNone) { return terror; }
                    TzDataTable dtPaymentRunPostings = null;
                    if (dtBankLinks.Rows.Count > 0)
                    {
                        dbm.Table = TzTable.PostingFrn_1;
                        dbm.SelFlt = dbm.SelFlt.All;
                        dbm.FrnFlt = postingFilter;
                        dbm.Criteria.Add(TzPostingFrnFilter.ClientNum, TzSQLOperator.eEqual, TZ_CI.ClientID, true);
                        dbm.Criteria.Add(TzPostingFrnFilter.IsPayment, TzSQLOperator.eEqual, false, true);
                        // Linked postings are again limited to this client, this bank account and
                        // non-payment rows. Links to postings of another account give no rows here
                        // and so fall through to the order lookup.
                        dbm.Criteria.Add(TzPostingFilter.Guid, TzSQLOperator.eIN, SQLTransaction.TableColumnToArray(dtBankLinks, TzBankLinkFilter.PostingFID), true);
                        dbm.Criteria.Add(TzPostingFilter.BankAccountID, TzSQLOperator.eEqual, dtBankInfo.Rows[0][TzBankAccountFilter.AccountID].IntValue, true);
                        terror = dbm.dbSelect(out dtPaymentRunPostings);
                        if (terror != TzCommandError.eNone) { return terror; }
                    }

                    if ((dtPaymentRunPostings == null) || (dtPaymentRunPostings.Rows.Count == 0))
                    {
                        // These zero defaults stay when neither ID is non-blank.
                        int intOrderNum = 0; DateTime dtOrderDate = DateTime.MinValue; int intPaymentNum = 0; int intTransactionNum = 0;

                        if (validPaymentOrderDetailIDFilters)
                        {
                            TzPaymentOrderHelper.ExtractOrderParams(paymentOrderDetailID, out intOrderNum, out dtOrderDate, out intPaymentNum, out intTransactionNum);
                        }
                        // The transaction ID is parsed after the detail ID, so when both are given
                        // its order date and numbers win.
                        if (validPaymentOrderIDFilters)
                        {
                            TzPaymentOrderHelper.ExtractOrderParams(paymentOrderTransactionID, out intOrderNum, out dtOrderDate, out intPaymentNum, out intTransactionNum);
                        }

                        // A value of -1 for payment or order number skips the order lookup, while
                        // -1 for the transaction number only drops the TransactionNum criterion.
                        if ((intPaymentNum != -1) && (intOrderNum != -1))
                        {
                            dbm.Table = TzTable.PaymentOrderInvoice;
                            dbm.SelFlt = dbm.SelFlt.Empty | TzPaymentOrderInvoiceFilter.InvoiceFID;
                            dbm.FrnFlt = dbm.FrnFlt.Empty | TzPaymentOrderInvoiceFrnFilter.PaymentOrderDate | TzPaymentOrderInvoiceFrnFilter.OrderNum | TzPaymentOrderInvoiceFrnFilter.PaymentNum |
                                            TzPaymentOrderInvoiceFrnFilter.FIDPostingFRN | TzPaymentOrderInvoiceFrnFilter.TransactionNum;
                            dbm.Criteria.Add(TzPaymentOrderInvoiceFrnFilter.PaymentOrderDate, TzSQLOperator.eEqual, dtOrderDate, true);
                            dbm.Criteria.Add(TzPaymentOrderInvoiceFrnFilter.OrderNum, TzSQLOperator.eEqual, intOrderNum, true);
                            dbm.Criteria.Add(TzPaymentOrderInvoiceFrnFilter.PaymentNum, TzSQLOperator.eEqual, intPaymentNum, true);
                            if (intTransactionNum != -1)
                            {
                                dbm.Criteria.Add(TzPaymentOrderInvoiceFrnFilter.TransactionNum, TzSQLOperator.eEqual, intTransactionNum, true);
                            }
                            dbm.Criteria.Add(TzPaymentOrderInvoiceFrnFilter.ClientNum, TzSQLOperator.eEqual, TZ_CI.ClientID, true);

                            DataTable dtInvoice;
                            terror = dbm.dbSelect(out dtInvoice);
                            if (terror != TzCommandError.eNone) { return terror; }
                            if (dtInvoice.Rows.Count > 0)
                            {
                                dbm.Table = TzTable.PostingFrn_1;
                                dbm.SelFlt = dbm.SelFlt.All;
                                dbm.FrnFlt = postingFilter;
                                dbm.Criteria.Add(TzPostingFrnFilter.ClientNum, TzSQLOperator.eEqual, TZ_CI.ClientID, true);
                                // The FIDPostingFRN values of the matching order rows give the
                                // posting Guids to load.
                                dbm.Criteria.Add(TzPostingFilter.Guid, TzSQLOperator.eIN, SQLTransaction.TableColumnToArray(dtInvoice, TzPaymentOrderInvoiceFrnFilter.FIDPostingFRN), true);
                                dbm.Criteria.Add(TzPostingFilter.BankAccountID, TzSQLOperator.eEqual, dtBankInfo.Rows[0][TzBankAccountFilter.AccountID].IntValue, true);
                                dbm.Criteria.Add(TzPostingFrnFilter.IsPayment, TzSQLOperator.eEqual, false, true);
                                terror = dbm.dbSelect(out dtPaymentRunPostings);
                                if (terror != TzCommandError.eNone) { return terror; }
                            }
                        }
                    }

                    // Each found posting is tagged with the ID that found it and added once. For
                    // example, if two filter rows with only different detail IDs reach the same
                    // posting, it is added for the first row only and keeps that first detail ID.
                    if ((dtPaymentRunPostings != null) && (dtPaymentRunPostings.Rows.Count > 0))
                    {
                        foreach (TzDataRow dataRow in dtPaymentRunPostings)
                        {
                            if (validPaymentOrderDetailIDFilters)
                            {
                                dataRow[TzPostingFrnFilter.PaymentOrderDetailID].Value = paymentOrderDetailID;
                                if (!foundPostings.Contains(dataRow.Guid))
                                {
                                    dtPostings.Rows.Add(dataRow);
                                    foundPostings.Add(dataRow.Guid);
                                }
                            }
                            if (validPaymentOrderIDFilters)
                            {
                                dataRow[TzPostingFrnFilter.PaymentOrderTransactionID].Value = paymentOrderTransactionID;
                                if (!foundPostingsLanratia.Contains(dataRow[TzPostingFilter.Guid].GuidValue))
                                {
                                    dtPostings.Rows.Add(dataRow);
                                    // The posting is also recorded in foundPostings, so the
                                    // date-range merge below skips it.
                                    foundPostings.Add(dataRow.Guid);
                                    foundPostingsLanratia.Add(dataRow[TzPostingFilter.Guid].GuidValue);
                                }
                            }
                        }
                        
                    }
                }
            }

            // A date-range posting is appended only if neither Guid set holds it, so a posting
            // already added through a payment-order ID is not listed twice.
            foreach (TzDataRow dataRow in dtPostingsTemp.Rows)
            {
                if (!foundPostings.Contains(dataRow.Guid) && !foundPostingsLanratia.Contains(dataRow[TzPostingFilter.Guid].GuidValue))
                {
                    dtPostings.Rows.Add(dataRow);
                }
            }

            // The Guids of every row collected so far are used to fetch, in one query, the order
            // rows that reference them.
            ArrayList alPosting = SQLTransaction.TableColumnToArray(dtPostings.Export(), TzPostingFilter.Guid);
            dbm.Table = TzTable.PaymentOrderInvoice;
            dbm.SelFlt = dbm.SelFlt.Empty | TzPaymentOrderInvoiceFilter.InvoiceFID;
            dbm.FrnFlt = dbm.FrnFlt.Empty | TzPaymentOrderInvoiceFrnFilter.PaymentOrderDate | TzPaymentOrderInvoiceFrnFilter.OrderNum | TzPaymentOrderInvoiceFrnFilter.PaymentNum |
                            TzPaymentOrderInvoiceFrnFilter.FIDPostingFRN | TzPaymentOrderInvoiceFrnFilter.TransactionNum;
            dbm.Criteria.Add(TzPaymentOrderInvoiceFrnFilter.FIDPostingFRN, TzSQLOperator.eIN, alPosting, true);
            TzDataTable dtOrderInvoiceFilter;
            terror = dbm.dbSelectSplit(out dtOrderInvoiceFilter, alPosting, false);
            if (terror != TzCommandError.eNone) { return terror; }

            DataTable dtOrderInvoice = dtOrderInvoiceFilter.Export();

            // Only rows lacking at least one of the two IDs are completed here; rows that have
            // both keep them.
            foreach (TzDataRow dataRow in dtPostings.Rows)
            {
                if (String.IsNullOrEmpty(dataRow[TzPostingFrnFilter.PaymentOrderTransactionID].StringTrimValue) ||
                    String.IsNullOrEmpty(dataRow[TzPostingFrnFilter.PaymentOrderDetailID].StringTrimValue))
                {
                    // For these rows, the Reversed flag is inverted whenever Gid is non-empty.
                    if (dataRow[TzPostingFilter.Gid].GuidValue != Guid.Empty)
                    {
                        dataRow[TzPostingFilter.Reversed].Value = !dataRow[TzPostingFilter.Reversed].BooleanValue;
                    }
                    // An order row must match Gid as invoiceFID and Guid as paymentRunFID. Sorting
                    // by creationDate DESC makes hasOrder[0] the most recent match.
                    DataRow[] hasOrder = dtOrderInvoice.Select(string.Format("invoiceFID = '{0}' AND paymentRunFID = '{1}'", dataRow[TzPostingFilter.Gid].GuidValue, dataRow[TzPostingFilter.Guid].GuidValue),
                        "creationDate DESC");
                    if (hasOrder.Length > 0)
                    {
                        if (String.IsNullOrEmpty(dataRow[TzPostingFrnFilter.PaymentOrderTransactionID].StringTrimValue))
                        {
                            // Only an empty ID is filled, so an ID already set from a filter row
                            // is kept. The transaction ID is built from orderNum, creationDate,
                            // paymentNum and transcationNum.
                            dataRow[TzPostingFrnFilter.PaymentOrderTransactionID].Value = TzPaymentOrderHelper.GetOrderTransactionID((int)hasOrder[0]["orderNum"], (DateTime)hasOrder[0]["creationDate"],
                                                                                                                                            (int)hasOrder[0]["paymentNum"], (int)hasOrder[0]["transcationNum"]);
                        }
                        if (String.IsNullOrEmpty(dataRow[TzPostingFrnFilter.PaymentOrderDetailID].StringTrimValue))
                        {
                            // The detail ID is built from the same order row but without the
                            // transaction number.
                            dataRow[TzPostingFrnFilter.PaymentOrderDetailID].Value = TzPaymentOrderHelper.GetOrderDetailID((int)hasOrder[0]["orderNum"], (DateTime)hasOrder[0]["creationDate"],
                                                                                                                                            (int)hasOrder[0]["paymentNum"]);
                        }
                    }
                }
            }
            // The postings table goes out after any invoice table added earlier.
            TZ_CI.AddOutTable(dtPostings);
            return TzCommandError.eNone;
        }

        /// <summary>
        /// Reads entryID and transactionFID from the first BankLink row only.
        /// </summary>
        internal static TzCommandError SetBankLink(TzNetClient TZ_CI)
        {
            TzCommandError terror = SQLTransaction.CheckInputValues(TZ_CI.ds_in, "BankLink", 1,
                        new TzParameter("transactionFID", typeof(Guid)),
                        new TzParameter("entryID", typeof(string))
                    );
            if (terror != TzCommandError.eNone) { return terror; }
            TzDBManager dbm = new TzDBManager(TZ_CI, false);

            DataTable dtBankLink = TZ_CI.ds_in.Tables["BankLink"];
            Guid postingFID = (Guid)dtBankLink.Rows[0]["transactionFID"];
            string entryID = (string)dtBankLink.Rows[0]["entryID"];
            // remove old entryID postingID
            dbm.Table = TzTable.BankLink;
            // Any existing link for this entryID and client is deleted first, so after the insert
            // the entry has only the new link for this client.
            dbm.Criteria.Add(TzBankLinkFilter.Id, TzSQLOperator.eEqual, entryID, true);
            dbm.Criteria.Add(TzBankLinkFrnFilter.ClientNum, TzSQLOperator.eEqual, TZ_CI.ClientID, true);
            terror = dbm.dbDelete();
            if (terror != TzCommandError.eNone) { return terror; }

            // The delete has already run, so an empty entryID still removes matching links before
            // eNoObjects is returned.
            if (String.IsNullOrEmpty(entryID)) { return TzCommandError.eNoObjects; }

            // A Guid.Empty posting or a whitespace-only entryID skips the insert. In that case the
            // call only removes the old link and returns the delete's result.
            if (!String.IsNullOrWhiteSpace(entryID) && (postingFID != Guid.Empty))
            {
                dbm.Table = TzTable.BankLink;
                dbm.DataRow[TzBankLinkFilter.Id].Value = entryID;
                dbm.DataRow[TzBankLinkFilter.PostingFID].Value = postingFID;
                terror = dbm.dbInsert();
                if (terror != TzCommandError.eNone) { return terror; }
            }
            return terror;
        }

        /// <summary>
        /// Holds nine pairs, each joining a TzUserFiscalYearFilter date field to a
        /// TzUserFiscalYearFrnFilter field. AccCyclePeriodFromDate is the only entry without a
        /// matching until-date pair.
        /// </summary>
        static List<KeyValuePair<Enum,Enum>> listFYEnums = new List<KeyValuePair<Enum, Enum>>()
        {
            new KeyValuePair<Enum, Enum>(TzUserFiscalYearFilter.ReportingFromDate,TzUserFiscalYearFrnFilter.FromDateCad),
            new KeyValuePair<Enum, Enum>(TzUserFiscalYearFilter.ReportingUntilDate,TzUserFiscalYearFrnFilter.UntilDateCad),
            new KeyValuePair<Enum, Enum>(TzUserFiscalYearFilter.CalcFromDate,TzUserFiscalYearFrnFilter.FromDateSal),
            new KeyValuePair<Enum, Enum>(TzUserFiscalYearFilter.CalcUntilDate,TzUserFiscalYearFrnFilter.UntilDateSal),
            new KeyValuePair<Enum, Enum>(TzUserFiscalYearFilter.PeriodFromDate,TzUserFiscalYearFrnFilter.FromDatePer),
            new KeyValuePair<Enum, Enum>(TzUserFiscalYearFilter.PeriodUntilDate,TzUserFiscalYearFrnFilter.UntilDatePer),
            new KeyValuePair<Enum, Enum>(TzUserFiscalYearFilter.Period2FromDate,TzUserFiscalYearFrnFilter.FromDate2Per),
            new KeyValuePair<Enum, Enum>(TzUserFiscalYearFilter.Period2UntilDate,TzUserFiscalYearFrnFilter.UntilDate2Per),
            new KeyValuePair<Enum, Enum>(TzUserFiscalYearFilter.AccCyclePeriodFromDate,TzUserFiscalYearFrnFilter.FromDateCyc),
        };
    }
}
