/*
 * Deletes a client's rows from its client-scoped tables, can drop its database and clear its cache
 * entries, and reads template settings for the current user and client. DeleteClient reuses one
 * TzDBManager for every table: it sets Table, adds a ClientFID criterion, runs dbDelete, and stops
 * at the first error code. Report rows and the client row are selected first and handed to
 * TzRemover together with ds_out. The database ID, the client Guid and the drop decision then go
 * to ClearCacheAfterDeleteClient, either at once or through QueueMethod. bllGetTemplateSettings
 * checks the 'Settings' input table, calls GetTemplateSettings for the requested form type and
 * adds the rows found to the output.
 */
using System;
using System.Data;
using IxtaVik;
using TelbeNix;

using System.Security.Cryptography;

using System.Collections.Generic;
using System.Net.Http;



namespace JalraRex
{
    public sealed partial class TzNetClient : INetClient
    {
        #region Clients Manage

        /// <summary>
        /// Removes all data of one client, table by table, and returns the first error code it
        /// meets. deleteDB is only a request: it is honoured only when the database reports no
        /// remaining clients and no error. When clearCache is false, the database and the cache are
        /// left as they are. No transaction is opened in this method, so an error part-way leaves
        /// the tables handled before it already emptied.
        /// </summary>
        internal TzCommandError DeleteClient(int intClientID, bool deleteDB = false, bool clearCache = true)
        {
            TzCommandError lError = TzCommandError.NoError;

            // One manager is reused for the whole run. Each step sets Table and adds a ClientFID
            // criterion on it before calling dbDelete or dbSelect.
            IxtaVik.TzDBManager TzDBMng = new TzDBManager(this);
            TzDBMng.Table = TzTable.TzReportTitle;
            // Every criterion in this method compares a ClientFID-style column, or the client ID
            // itself, with intClientID using Equal. The reminder tables use InvoiceClientFID
            // instead.
            TzDBMng.Criteria.Add(TzReportTitleFrnFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;


            // Report rows are not deleted with dbDelete. They are selected in full and passed to
            // TzRemover below.
            System.Data.DataTable dt_ReportText = null;

            TzDBMng.Table = TzTable.TzReport;
            TzDBMng.SelFlt = TzDBMng.SelFlt.All;
            TzDBMng.Criteria.Add(TzReportFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            // SelFlt.All is set just before this call, so the selected table carries every column
            // that TzRemover may need.
            lError = TzDBMng.dbSelect(out dt_ReportText);
            if (lError != TzCommandError.NoError)
                return lError;

            // TzRemover runs only when the client has reports. With zero rows the step is skipped
            // and deletion goes on with the budget tables.
            if (dt_ReportText.Rows.Count > 0)
            {
                // TzRemover gets this client and the output data set ds_out, and its error code
                // ends the method just like a failed dbDelete.
                lError = new TzRemover(dt_ReportText).Remove(this, this.ds_out);
                if (lError != TzCommandError.NoError)
                    return lError;
            }

            // Several tables are deleted just ahead of the table whose name they extend:
            // BudgetPeriod before Budget, ReminderDetail before Reminder, PaymentOrderDetail
            // before PaymentOrder, and VATRate before VAT. Follow the same pattern when adding a
            // table to this list.
            TzDBMng.Table = TzTable.TzBudgetPeriod;
            TzDBMng.Criteria.Add(TzBudgetPeriodFrnFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            TzDBMng.Table = TzTable.TzBudget;
            TzDBMng.Criteria.Add(TzBudgetFrnFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            // The reminder block removes ReminderDetail, then Reminder, ReminderMessage and
            // ReminderMessageTitle. Reminder and ReminderMessageTitle filter on InvoiceClientFID,
            // not ClientFID.
            TzDBMng.Table = TzTable.TzReminderDetail;
            TzDBMng.Criteria.Add(TzReminderDetailFrnFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            TzDBMng.Table = TzTable.TzReminder;
            TzDBMng.Criteria.Add(TzReminderFrnFilter.InvoiceClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            TzDBMng.Table = TzTable.TzReminderMessage;
            TzDBMng.Criteria.Add(TzReminderMessageFrnFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            TzDBMng.Table = TzTable.TzReminderMessageTitle;
            TzDBMng.Criteria.Add(TzReminderMessageTitleFrnFilter.InvoiceClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            TzDBMng.Table = TzTable.TzPayment;
            TzDBMng.Criteria.Add(TzPaymentFrnFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            TzDBMng.Table = TzTable.TzPaymentRun;
            TzDBMng.Criteria.Add(TzPaymentRunFrnFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            TzDBMng.Table = TzTable.TzInvoiceBalance;
            TzDBMng.Criteria.Add(TzInvoiceBalanceFrnFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            // InvoiceBalance is handled one step before Invoice, and Payment and PaymentRun come
            // earlier still.
            TzDBMng.Table = TzTable.TzInvoice;
            TzDBMng.Criteria.Add(TzInvoiceFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            TzDBMng.Table = TzTable.TzPosting;
            TzDBMng.Criteria.Add(TzPostingFrnFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            TzDBMng.Table = TzTable.TzTransactionLink;
            TzDBMng.Criteria.Add(TzTransactionLinkFrnFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            TzDBMng.Table = TzTable.TzRecurrentTransactionLink;
            TzDBMng.Criteria.Add(TzRecurrentTransactionLinkFrnFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            TzDBMng.Table = TzTable.TzTransaction;
            TzDBMng.Criteria.Add(TzTransactionFrnFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            TzDBMng.Table = TzTable.TzPaymentOrderInvoice;
            TzDBMng.Criteria.Add(TzPaymentOrderInvoiceFrnFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            TzDBMng.Table = TzTable.TzPaymentOrderTransaction;
            TzDBMng.Criteria.Add(TzPaymentOrderTransactionFrnFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            TzDBMng.Table = TzTable.TzPaymentOrderDetail;
            TzDBMng.Criteria.Add(TzPaymentOrderDetailFrnFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            TzDBMng.Table = TzTable.TzPaymentOrder;
            TzDBMng.Criteria.Add(TzPaymentOrderFrnFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            TzDBMng.Table = TzTable.TzBankLink;
            TzDBMng.Criteria.Add(TzBankLinkFrnFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            // Debtor, Creditor, Person and PayMethod are deleted before Party in this sequence.
            TzDBMng.Table = TzTable.TzDebtor;
            TzDBMng.Criteria.Add(TzDebtorFrnFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            TzDBMng.Table = TzTable.TzCreditor;
            TzDBMng.Criteria.Add(TzCreditorFrnFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            TzDBMng.Table = TzTable.TzPerson;
            TzDBMng.Criteria.Add(TzPersonFrnFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            TzDBMng.Table = TzTable.TzPayMethod;
            TzDBMng.Criteria.Add(TzPayMethodFrnFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            TzDBMng.Table = TzTable.TzParty;
            TzDBMng.Criteria.Add(TzPartyFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            TzDBMng.Table = TzTable.TzCostCenterMethod;
            TzDBMng.Criteria.Add(TzCostCenterMethodFrnFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            TzDBMng.Table = TzTable.TzCostCenter;
            TzDBMng.Criteria.Add(TzCostCenterFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            TzDBMng.Table = TzTable.TzAssignment;
            TzDBMng.Criteria.Add(TzAssignmentFrnFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            TzDBMng.Table = TzTable.TzAccount;
            TzDBMng.Criteria.Add(TzAccountFrnFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            TzDBMng.Table = TzTable.TzBalance;
            TzDBMng.Criteria.Add(TzBalanceFrnFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            TzDBMng.Table = TzTable.TzCounterDetail;
            TzDBMng.Criteria.Add(TzCounterDetailFrnFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            // The COA tree-view state, tree view and view tables are deleted before the COA table
            // itself.
            TzDBMng.Table = TzTable.TzCOATreeViewState;
            TzDBMng.Criteria.Add(TzCOATreeViewStateFrnFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            TzDBMng.Table = TzTable.TzCOATreeView;
            TzDBMng.Criteria.Add(TzCOATreeViewFrnFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            TzDBMng.Table = TzTable.TzCOAView;
            TzDBMng.Criteria.Add(TzCOAViewFrnFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            TzDBMng.Table = TzTable.TzCOA;
            TzDBMng.Criteria.Add(TzCOAFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            TzDBMng.Table = TzTable.TzAccountArea;
            TzDBMng.Criteria.Add(TzAccountAreaFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            TzDBMng.Table = TzTable.TzBank;
            TzDBMng.Criteria.Add(TzBankFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            TzDBMng.Table = TzTable.TzBankAccount;
            TzDBMng.Criteria.Add(TzBankAccountFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            TzDBMng.Table = TzTable.TzCurrencyRate;
            TzDBMng.Criteria.Add(TzCurrencyRateFrnFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            TzDBMng.Table = TzTable.TzCurrency;
            TzDBMng.Criteria.Add(TzCurrencyFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            TzDBMng.Table = TzTable.TzCountry;
            TzDBMng.Criteria.Add(TzCountryFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            TzDBMng.Table = TzTable.TzDepreciation;
            TzDBMng.Criteria.Add(TzDepreciationFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            TzDBMng.Table = TzTable.TzNumRange;
            TzDBMng.Criteria.Add(TzNumRangeFrnFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            TzDBMng.Table = TzTable.TzInterestRate;
            TzDBMng.Criteria.Add(TzInterestRateFrnFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            TzDBMng.Table = TzTable.TzInterest;
            TzDBMng.Criteria.Add(TzInterestFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            TzDBMng.Table = TzTable.TzLanguage;
            TzDBMng.Criteria.Add(TzLanguageFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            TzDBMng.Table = TzTable.TzPartner;
            TzDBMng.Criteria.Add(TzPartnerFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            TzDBMng.Table = TzTable.TzPayTermDetail;
            TzDBMng.Criteria.Add(TzPayTermDetailFrnFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            TzDBMng.Table = TzTable.TzPayTerm;
            TzDBMng.Criteria.Add(TzPayTermFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            TzDBMng.Table = TzTable.TzReminderFee;
            TzDBMng.Criteria.Add(TzReminderFeeFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            TzDBMng.Table = TzTable.TzVATRate;
            TzDBMng.Criteria.Add(TzVATRateFrnFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            TzDBMng.Table = TzTable.TzVATGroupDetail;
            TzDBMng.Criteria.Add(TzVATGroupDetailFrnFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            TzDBMng.Table = TzTable.TzVATPeriodGroup;
            TzDBMng.Criteria.Add(TzVATPeriodGroupFrnFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            TzDBMng.Table = TzTable.TzVATPeriod;
            TzDBMng.Criteria.Add(TzVATPeriodFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            TzDBMng.Table = TzTable.TzVAT;
            TzDBMng.Criteria.Add(TzVATFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            TzDBMng.Table = TzTable.TzUserClient;
            TzDBMng.Criteria.Add(TzUserClientFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            TzDBMng.Table = TzTable.TzUserFiscalYear;
            TzDBMng.Criteria.Add(TzUserFiscalYearFrnFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            // FiscalYear is handled after UserFiscalYear and UserClient. It is the last table
            // deleted before the client row is processed.
            TzDBMng.Table = TzTable.TzFiscalYear;
            TzDBMng.Criteria.Add(TzFiscalYearFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            //clean-up, and look for client data base so that it can be deleted if it is no longer used
            System.Data.DataTable dt_Clients = null;
            // The client row is read before it is removed, because its Server, Database and Guid
            // values are needed after TzRemover deletes it.
            TzDBMng.Table = TzTable.TzClient;
            TzDBMng.SelFlt = TzDBMng.SelFlt.All;
            TzDBMng.Criteria.Add(TzClientFilter.ID, TzSQLOperator.Equal, intClientID, true);

            // The ID criterion selects at most the one row of this client, with all columns
            // because SelFlt.All is set again.
            lError = TzDBMng.dbSelect(out dt_Clients);
            if (lError != TzCommandError.NoError)
                return lError;

            // Precondition: the client ID must exist. Rows[0] is read without checking the row
            // count.
            TzDataRow dr_Client = new TzDataRow(dt_Clients.Rows[0]);

            // IsDefault and MandaLink rows are removed after the client row has been read, and
            // before TzRemover deletes that row.
            TzDBMng.Table = TzTable.TzIsDefault;
            TzDBMng.Criteria.Add(TzIsDefaultFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            TzDBMng.Table = TzTable.TzMandaLink;
            TzDBMng.Criteria.Add(TzMandaLinkFilter.ClientFID, TzSQLOperator.Equal, intClientID, true);
            lError = TzDBMng.dbDelete();
            if (lError != TzCommandError.NoError)
                return lError;

            // The same TzRemover path used for reports now deletes the client row itself.
            lError = new TzRemover(dt_Clients).Remove(this, ds_out);
            if (lError != TzCommandError.NoError)
                return lError;


            // GetDBInfo fills db through the ref parameter. Its CountClients, Error and ID values
            // drive the drop decision and the cache arguments below.
            ObbenixDB db = null;
            this.GetDBInfo(ref db, false);

            string sqlDBName = TzTypesSettings.CreateDbName(
                dr_Client[TzClientFilter.Server].StringTrimValue,
                dr_Client[TzClientFilter.Database].StringTrimValue);
            // The Guid is taken from the saved row, because the row itself has already been
            // removed. It is the key for both cache deletions.
            Guid clientGuid = dr_Client[TzClientFilter.Guid].GuidValue;

            // The database is dropped only if all three conditions hold. Example: a caller passes
            // deleteDB true, but db.CountClients is 1, so deleteDB becomes false and only the
            // caches are cleared.
            deleteDB = deleteDB && (db.CountClients == 0) && (db.Error==TzCommandError.NoError);
            // With clearCache false, no cleanup is scheduled at all, even when deleteDB came out
            // true.
            if (clearCache)
            {
                // The order of the array elements is a contract: ClearCacheAfterDeleteClient reads
                // index 0 as a string ID, index 1 as a Guid and index 2 as a bool.
                object[] arg = new object[] { db.ID, clientGuid, deleteDB };
                // For a system login, the cleanup runs right away. Otherwise it is queued, and the
                // callback runs it only when the queued call reports NoError.
                if (isSysLogin)
                    ClearCacheAfterDeleteClient(arg);
                else
                    QueueMethod((e, x) => {
                        // A queued call that fails skips the cleanup. The drop decision and the
                        // cache entries are then left as they are.
                        if (e == TzCommandError.NoError)
                            ClearCacheAfterDeleteClient(x);
                    }, arg);
            }
            // NoError is returned as soon as the cleanup is scheduled, so the result of queued
            // work never reaches the caller.
            return TzCommandError.NoError;
        }

        /// <summary>
        /// Performs the deferred cleanup from DeleteClient. It either drops the client's database
        /// or removes the client's cache entries, but never does both.
        /// </summary>
        private void ClearCacheAfterDeleteClient(object x)
        {
            // x is expected to be the three-element array built in DeleteClient. A different
            // layout fails at the casts below.
            object[] y = x as object[];
            // The database is looked up again by its ID in instanceSettings, not taken from the
            // object that DeleteClient held.
            ObbenixDB db = instanceSettings.DBSettings.GetDB((string)y[0]);
            Guid clientGuid = (Guid)y[1];
            // deleteDB already combines the caller's request with the check that no clients remain
            // and that there is no database error.
            bool deleteDB = (bool)y[2];
            bool clearCache = true;
            // When deleteDB is false, only the cache branch below runs.
            if (deleteDB)
            {
                string message;
                // DBDelete returns its error code and fills message with details.
                TzCommandError tzErr = this.DBDelete(db, true, out message);
                // After a successful drop, the cache deletions are skipped. The cache is cleared
                // only when no drop was requested or when the drop failed.
                if (tzErr == TzCommandError.NoError)
                    clearCache = false;
                else
                {
                    // The failure text holds the database object as formatted by string.Format and
                    // the message from DBDelete. After logging, the code falls through to clear
                    // the caches.
                    message = string.Format("Delete db '{0}' failed. Message: {1}", db, message);
                    TzServer.LogMessage("TzNetClient.NewDatabase", message);
                }
            }
            // Both caches are keyed by the client Guid saved before the client row was removed.
            if (clearCache)
            {
                this.sqlHelper.UserClientCache.Delete(clientGuid);
                this.sqlHelper.ClientCache.Delete(clientGuid);
            }
        }
        #endregion

        #region Template Manage

        /// <summary>
        /// Handles a template-settings request. It reads the form type from the input data set,
        /// loads the matching rows and adds them to the output.
        /// </summary>
        internal TzCommandError bllGetTemplateSettings()
        {
            // Checks the 'Settings' input table with the count argument 1, and checks that it has
            // an int parameter named typeFID. Any error from this check is returned before the
            // table is read.
            TzCommandError tzErr = this.CheckInputValues(ds_in, "Settings", 1, new TzParameter[] {
                                                                                new TzParameter("typeFID", typeof(int)),}                                                                                 );
            if (tzErr != TzCommandError.NoError)
                return tzErr;

            // Reads typeFID from the first row, unboxes it to int, then casts it to
            // TzTemplateSettingsType. The value -1 asks GetTemplateSettings for all forms.
            TzTemplateSettingsType type = (TzTemplateSettingsType)(int)ds_in.Tables["Settings"].Rows[0]["typeFID"];
            TzDataTable dt_TemplateSettings = null;

            // On error, the method returns before anything is added to the output.
            tzErr = this.GetTemplateSettings(type, ref dt_TemplateSettings);
            if (tzErr != TzCommandError.NoError)
                return tzErr;

            // The selected table is added to the output, even if it has no rows.
            this.AddOutTable(dt_TemplateSettings);

            return tzErr;
        }

        /// <summary>
        /// Selects template settings in two scopes: rows for the current user with ClientFID -1,
        /// and rows for the current client with UserFID -1. Results are sorted by form, then by
        /// Prio. The incoming value of dt_TemplateSettings is ignored, because dbSelect replaces
        /// it.
        /// </summary>
        internal TzCommandError GetTemplateSettings(TzTemplateSettingsType type, ref TzDataTable dt_TemplateSettings)
        {
            TzCommandError tzErr = TzCommandError.NoError;

            IxtaVik.TzDBManager TzDBMng = new TzDBManager(this);
            TzDBMng.Table = TzTable.TzTemplateSettings;
            TzDBMng.SelFlt = TzDBMng.SelFlt.All;
            // A type of -1 adds no form filter, so rows for every form are returned. Any other
            // value limits the rows to that FormFID.
            if ((int)type != -1)
                TzDBMng.Criteria.Add(TzTemplateSettingsFilter.FormFID, TzSQLOperator.Equal, (int)type, true);


            // The outer group keeps the two scope groups together as one condition next to the
            // optional form criterion.
            TzDBMng.Criteria.BeginGroup();
            TzDBMng.Criteria.BeginGroup();
            // First scope: ClientFID -1 together with the current user ID, taken from TZ_CI.
            TzDBMng.Criteria.Add(TzTemplateSettingsFilter.ClientFID, TzSQLOperator.Equal, -1, true);
            TzDBMng.Criteria.Add(TzTemplateSettingsFilter.UserFID, TzSQLOperator.Equal, this.TZ_CI.UserID, true);
            TzDBMng.Criteria.EndGroup();
            // Or joins the two scope groups, so a row matching either scope is returned.
            TzDBMng.Criteria.GroupOperator(TzSQLGroupOperator.Or);
            TzDBMng.Criteria.BeginGroup();
            // Second scope: the current client ID together with UserFID -1. For example, with
            // ClientID 3 and UserID 7, the rows matched are those with (ClientFID -1, UserFID 7)
            // or (ClientFID 3, UserFID -1).
            TzDBMng.Criteria.Add(TzTemplateSettingsFilter.ClientFID, TzSQLOperator.Equal, this.TZ_CI.ClientID, true);
            TzDBMng.Criteria.Add(TzTemplateSettingsFilter.UserFID, TzSQLOperator.Equal, -1, true);
            TzDBMng.Criteria.EndGroup();
            TzDBMng.Criteria.EndGroup();

            // Rows are ordered by FormFID first, then by Prio within each form. This groups each
            // form's rows together in priority order.
            TzDBMng.Order.Add(TzTemplateSettingsFilter.FormFID);
            TzDBMng.Order.Add(TzTemplateSettingsFilter.Prio);

            // The error code of the select is returned unchanged, and dt_TemplateSettings holds
            // whatever dbSelect produced.
            tzErr = TzDBMng.dbSelect(out dt_TemplateSettings);
            return tzErr;
        }
        #endregion
    }
}
