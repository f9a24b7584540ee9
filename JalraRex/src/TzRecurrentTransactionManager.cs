/*
 * Imports and exports standing transactions ("Dauerbuchungen") together with their posting lines,
 * and reports progress for both tables. Import walks every transaction row of the incoming data
 * set. For each one it fills missing dates from the client's latest fiscal year, maps user,
 * account, cost and tax references to local IDs, and checks that the postings balance and have at
 * least two lines. It then either inserts the transaction or overwrites a matching stored one, all
 * inside a savepoint, and records an original-ID to stored-ID pair in hashTransactions. Export
 * queries both tables for the current client and adds anonymized copies to DS_OUT. Init must run
 * before Import, Export or ProgressManager, because it creates the protocols, the hashtable and
 * the column names they use.
 */
#region USING Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.IO;
using System.Windows.Forms;

using IxtaVik;

#endregion

namespace JalraRex
{
    /// <summary>
    /// Der RecurrentTransactionManager enthält alle Methoden, um Dauerbuchungen
    /// zu bearbeiten.
    /// </summary>
    /// ****************************************************************************************
    class TzRecurrentTransactionManager : TzBaseManager
    {
        #region FIELDS: PROPERTIES

        /// <summary>
        /// ID written by the most recent successful ImportTransaction call; it is set in the
        /// finally block only when no error occurred.
        /// </summary>
        internal Guid lastRecurrentTransactionID;
        /// <summary>
        /// Maps each incoming transaction Guid to the Guid it was stored under. Import skips rows
        /// whose Guid is already a key, and AddElement rejects duplicates.
        /// </summary>
        internal Hashtable hashTransactions;

        /// <summary>
        /// Protocol for transaction rows; ImportTransaction adds warnings and failed rows to it,
        /// and AddElement increases its counter for each recorded transaction.
        /// </summary>
        private TzErrorProtocol transactionErrors;
        /// <summary>
        /// Protocol for posting rows; ProgressManager reports it separately from the transaction
        /// protocol.
        /// </summary>
        private TzErrorProtocol postingErrors;

        /// <summary>
        /// Table names resolved in Init; the dt_ properties use them to look up tables in DS_IN.
        /// </summary>
        private string recurrentTransactionTableName;
        private string recurrentPostingTableName;

        /// <summary>
        /// Short column names resolved in Init. GetPostings uses the foreign-key name to filter
        /// postings and the posting-index name to sort them.
        /// </summary>
        private string recurrentTransactionID_name;
        private string recurrentTransactionFID_name;

        private string dateValue_name;
        private string dateFrom_name;
        private string dateUntil_name;
        private string valueDate_name;
        private string beginDate_name;
        private string endDate_name;
        private string postingIndex_name;
        private string accountID_name;

        /// <summary>
        /// Count and counter of transactionErrors at the last report; ProgressManager only reports
        /// again when one of them has changed.
        /// </summary>
        private int transactionErrorsCount;
        private int transactionRowsCount;

        /// <summary>
        /// Same change-detection pair for postingErrors.
        /// </summary>
        private int postingErrorsCount;
        private int postingRowsCount;

        #endregion

        #region INIT

        /// <summary>
        /// Identifies this manager by its main table, the standing transaction table.
        /// </summary>
        internal override TzTable TableEnum
        {
            get { return TzTable.RecurrentTransactionTable; }
        }
        /// <summary>
        /// Returns null when no input data set is loaded; the DataTableCollection string indexer
        /// also yields null when the data set has no table of that name, so callers must check for
        /// null.
        /// </summary>
        internal DataTable dt_RecurrentTransactions
        {
            get
            {
                if (DS_IN == null)
                    return null;
                return DS_IN.Tables[recurrentTransactionTableName];
            }
        }
        /// <summary>
        /// Posting table of the input data set, or null as for dt_RecurrentTransactions.
        /// GetPostings treats null as "no postings".
        /// </summary>
        internal DataTable dt_RecurrentPostings
        {
            get
            {
                if (DS_IN == null)
                    return null;
                return DS_IN.Tables[recurrentPostingTableName];
            }
        }

        /// <summary>
        /// Extends the base list with both tables this manager handles, transactions first, then
        /// postings.
        /// </summary>
        internal override List<TzTable> GetTables()
        {
            List<TzTable> tableEnumList = base.GetTables();
            tableEnumList.Add(TzTable.RecurrentTransactionTable);
            tableEnumList.Add(TzTable.RecurrentPostingTable);
            return tableEnumList;
        }

        /// <summary>
        /// Opens a protocol for each of the two tables before the base class starts.
        /// </summary>
        internal override void StartManager()
        {
            this.StartManagerProtocol(TzTable.RecurrentTransactionTable, dt_RecurrentTransactions);
            this.StartManagerProtocol(TzTable.RecurrentPostingTable, dt_RecurrentPostings);
            base.StartManager();
        }

        /// <summary>
        /// Runs periodically during a job; each protocol is reported only when its error count or
        /// row counter differs from the cached values.
        /// </summary>
        internal override void ProgressManager()
        {
            // Validation errors are moved into the protocol first, so that the change check below
            // already sees them.
            if (parent.validator != null)
                parent.validator.MoveValidationErrors(transactionErrors);

            // Example: 3 errors and 40 rows last time, now 3 errors and 41 rows, so the counter
            // differs and a report is sent; the cache is then 3 and 41.
            if (transactionErrors.Count != transactionErrorsCount ||
                transactionErrors.counter != transactionRowsCount)
            {
                transactionErrorsCount = transactionErrors.Count;
                transactionRowsCount = transactionErrors.counter;
                this.ProgressManagerProtocol(transactionErrors);
            }

            if (parent.validator != null)
                parent.validator.MoveValidationErrors(postingErrors);

            if (postingErrors.Count != postingErrorsCount ||
                postingErrors.counter != postingRowsCount)
            {
                postingErrorsCount = postingErrors.Count;
                postingRowsCount = postingErrors.counter;
                this.ProgressManagerProtocol(postingErrors);
            }

            // The base progress handling runs after both table reports.
            base.ProgressManager();
        }

        /// <summary>
        /// The base class is stopped first, then the protocols of both tables are closed with the
        /// same error code.
        /// </summary>
        internal override void StopManager(TzCommandError err)
        {
            base.StopManager(err);

            this.StopManagerProtocol(TzTable.RecurrentTransactionTable, err);
            this.StopManagerProtocol(TzTable.RecurrentPostingTable, err);
        }

        /// <summary>
        /// Must run before any import or export, because every other method relies on the
        /// protocols, the hashtable and the column names set here.
        /// </summary>
        internal override void Init()
        {
            // Base initialisation comes first; the fields below are then set for this manager.
            base.Init();

            period = 10000;
            // Transaction protocol uses TableEnum, which is the standing transaction table.
            transactionErrors = new TzErrorProtocol(TableEnum);
            postingErrors = new TzErrorProtocol(TzTable.RecurrentPostingTable);

            // A fresh table per Init, so rows skipped by Import are only those already handled
            // since this Init.
            hashTransactions = new Hashtable();

            // Physical table names used by the dt_ properties to find the input tables.
            recurrentTransactionTableName = TzTableProvider.Instance.GetTableName(TzTable.RecurrentTransactionTable);
            recurrentPostingTableName = TzTableProvider.Instance.GetTableName(TzTable.RecurrentPostingTable);

            // Short names are fetched once here, so GetPostings does not have to resolve them per
            // call.
            recurrentTransactionID_name = TzAttributProvider.GetShortName(TzRecurrentTransactionFilter.RecurrentTransactionID);
            recurrentTransactionFID_name = TzAttributProvider.GetShortName(TzRecurrentPostingFilter.RecurrentTransactionFID);

            valueDate_name = TzAttributProvider.GetShortName(TzRecurrentTransactionFrnFilter.ValueDate);
            beginDate_name = TzAttributProvider.GetShortName(TzRecurrentTransactionFrnFilter.BeginDate);
            endDate_name = TzAttributProvider.GetShortName(TzRecurrentTransactionFrnFilter.EndDate);

            dateValue_name = TzAttributProvider.GetShortName(TzRecurrentTransactionFilter.DateValue);
            dateFrom_name = TzAttributProvider.GetShortName(TzRecurrentTransactionFilter.DateFrom);
            dateUntil_name = TzAttributProvider.GetShortName(TzRecurrentTransactionFilter.DateUntil);

            postingIndex_name = TzAttributProvider.GetShortName(TzRecurrentPostingFilter.PostingIndex);

            accountID_name = TzAttributProvider.GetShortName(TzAccountFilter.AccountID);
        }

        #endregion

        /// <summary>
        /// Adds nothing to the base pre-import step.
        /// </summary>
        internal override TzCommandError PreImport()
        {
            return base.PreImport();
        }

        /// <summary>
        /// Imports every transaction row of the input table in table order. Per-row failures are
        /// logged and the loop continues; it only stops early when logging itself fails.
        /// </summary>
        internal override TzCommandError Import()
        {
            // Stays NoError when the input table is missing or empty.
            TzCommandError err = TzCommandError.NoError;

            // Dauerbuchungen importieren
            if (dt_RecurrentTransactions != null)
            {
                // Each row is stamped with the current client's ID before ImportTransaction runs,
                // because matching and insertion use that client.
                foreach (DataRow dr in dt_RecurrentTransactions.Rows)
                {
                    // Rows whose Guid is already in hashTransactions were handled earlier and are
                    // skipped.
                    TzDataRow row_Transaction = new TzDataRow(dr);

                    // Schon behandelte Daueruchung? => dann überspringe
                    if (hashTransactions.ContainsKey(row_Transaction.Guid))
                        continue;

                    // ClientFID auf den aktuellen Client setzen
                    row_Transaction[TzRecurrentTransactionFilter.ClientFID].Value = parent.clientID;

                    //
                    // Dauerbuchung importieren
                    //
                    err = this.ImportTransaction(row_Transaction);

                    // A failed row goes to the transaction protocol. Only if AddError itself
                    // returns an error does Import stop and return it; otherwise err is reset to
                    // AddError's result and the next row follows.
                    if (err != TzCommandError.NoError)
                    {
                        err = this.AddError(transactionErrors, new TzErrorItem(err, row_Transaction));

                        if (err != TzCommandError.NoError)
                            return err;
                    }
                }
            }

            // Returns the err of the last handled row, which after a logged failure is the result
            // of AddError.
            return err;
        }

        /// <summary>
        /// Adds nothing to the base post-import step.
        /// </summary>
        internal override TzCommandError PostImport()
        {
            return base.PostImport();
        }

        /// <summary>
        /// Nothing is exported without a selected client or when the table filter excludes standing
        /// transactions; in that case NoError is returned and DS_OUT stays unchanged.
        /// </summary>
        internal override TzCommandError Export()
        {
            TzCommandError err = TzCommandError.NoError;

            TzCriteria crit = null;
            DataTable dt_Transactions = null;

            // Both tables are exported only together: the transaction query comes first, then the
            // posting query, and either failure returns at once.
            if (parent.clientID != -1 && parent.TableFilter.Contains(TzTable.RecurrentTransactionTable))
            {
                // Dauerbuchungen exportieren

                crit = new TzCriteria();
                // For a single-client export the query is limited to the current client; every
                // other export kind passes an empty criteria set and so selects all clients.
                switch (parent.ExportKind)
                {
                    case TzExportKind.SingleClient:
                        crit.Add(TzRecurrentTransactionFilter.ClientFID, TzSQLOperator.Equal, parent.clientID);
                        break;
                    default:
                        break;
                }

                // FindData fills dt_Transactions through the ref parameter; on error nothing is
                // added to DS_OUT.
                err = parent.FindData(ref dt_Transactions, TzTable.RecurrentTransactionTable, TzRecurrentTransactionFilter.ClientFID,
                    crit, null, null, null, false);

                if (err != TzCommandError.NoError)
                    return err;

                // The anonymized copy of the result goes into the output set, not the raw query
                // table.
                DS_OUT.Tables.Add(this.AnonymizeData(dt_Transactions));

                // Postings have no client column of their own, so the client restriction uses the
                // foreign-key client filter.
                crit = new TzCriteria();
                switch (parent.ExportKind)
                {
                    case TzExportKind.SingleClient:
                        crit.Add(TzRecurrentPostingFrnFilter.ClientFID, TzSQLOperator.Equal, parent.clientID);
                        break;
                    default:
                        break;
                }

                // Cleared before reuse so FindData builds a new table for the postings instead of
                // working with the transaction table just added to DS_OUT.
                dt_Transactions = null;

                err = parent.FindData(ref dt_Transactions, TzTable.RecurrentPostingTable, TzRecurrentPostingFrnFilter.ClientFID,
                    crit, null, null, null, false);

                if (err != TzCommandError.NoError)
                    return err;

                // Postings are added after their transactions, so DS_OUT holds the transaction
                // table first.
                DS_OUT.Tables.Add(this.AnonymizeData(dt_Transactions));
            }

            return err;
        }

        #region IMPORT

        /// <summary>
        /// Zeile entsprechend filtern und anschließend 
        /// in die Datenbank schreiben.
        /// </summary>
        /// <param name="row_Transaction"></param>
        /// <returns></returns>
        /// ****************************************************************************************
        private TzCommandError ImportTransaction(TzDataRow row_Transaction)
        {
            // Must stay NoError until the finally block, which decides from it alone whether to
            // commit or roll back.
            TzCommandError err = TzCommandError.NoError;

            // All database writes of one transaction sit between SavePoint and Commit or Rollback
            // under this name.
            string savepoint = "transactionPoint";

            // transactionID is the Guid from the input file; it is used to find the postings and
            // as the hashtable key. newTransactionID is the Guid the row is stored under, unless a
            // matching stored transaction supplies its own.
            Guid transactionID = row_Transaction.Guid;
            Guid newTransactionID = Guid.NewGuid();

            // The stored timestamp is the import time, not the time carried in the file.
            row_Transaction[TzRecurrentTransactionFilter.TimeStamp].Value = DateTime.Now;

            //
            //	Valutadatum ermitteln
            //
            if (parent.IsLocal == false &&
                row_Transaction[TzRecurrentTransactionFilter.DateFrom].DateValue == SqlDateTime.MinValue.Value &&
                row_Transaction[TzRecurrentTransactionFilter.DateUntil].DateValue == SqlDateTime.MinValue.Value &&
                row_Transaction[TzRecurrentTransactionFilter.DateValue].DateValue == SqlDateTime.MinValue.Value)
            {
                // Remote data without any of the three dates filled (all equal to
                // SqlDateTime.MinValue) gets its dates from the text fields, read against the
                // newest fiscal year of the client: one row, ordered by begin date descending.
                TzDataTable DT_FiscalYear = null;
                this.dbm.Table = TzTable.FiscalYearTable;
                this.dbm.TopValue = 1;
                this.dbm.SelFlt = this.dbm.SelFlt.All;
                this.dbm.Criteria.Add(TzFiscalYearFilter.ClientFID, TzSQLOperator.Equal, parent.clientID);
                this.dbm.Order.Add(TzFiscalYearFilter.DateBegin, SortOrder.Descending);
                err = this.dbm.dbSelect(out DT_FiscalYear);

                // A failed select or a client without any fiscal year stops this entry before
                // Rows[0] is read below.
                if (err != TzCommandError.NoError)
                    return err;
                if (DT_FiscalYear.Rows.Count == 0)
                    return TzCommandError.FiscalYearNotFound;

                // The date manager is bounded by the fiscal year's begin and end. It turns the
                // trimmed begin, end and value date strings into dates, which then replace the
                // three empty date columns.
                TzDateTimeJockerManager DateManager = new TzDateTimeJockerManager(
                    DT_FiscalYear.Rows[0][TzFiscalYearFilter.DateBegin].DateValue,
                    DT_FiscalYear.Rows[0][TzFiscalYearFilter.DateEnd].DateValue);

                DateTime convBeginDate = new DateTime();
                DateManager.GetDate(row_Transaction[TzRecurrentTransactionFrnFilter.BeginDate].StringTrimValue,
                    out convBeginDate);

                DateTime convEndDate = new DateTime();
                DateManager.GetDate(row_Transaction[TzRecurrentTransactionFrnFilter.EndDate].StringTrimValue,
                    out convEndDate);

                DateTime convValueDate = new DateTime();
                DateManager.GetDate(row_Transaction[TzRecurrentTransactionFrnFilter.ValueDate].StringTrimValue,
                    out convValueDate);

                // ValueDateFID setzen
                row_Transaction[TzRecurrentTransactionFilter.DateFrom].Value = convBeginDate;
                // From here on the three date columns are filled, and FindTransaction compares
                // them directly.
                row_Transaction[TzRecurrentTransactionFilter.DateUntil].Value = convEndDate;
                row_Transaction[TzRecurrentTransactionFilter.DateValue].Value = convValueDate;
            }

            // Rejects a period that ends before it starts, e.g. DateFrom 31.12. and DateUntil
            // 01.01. of the same year; nothing has been written yet, so no rollback is needed.
            if (row_Transaction[TzRecurrentTransactionFilter.DateFrom].DateValue >
                row_Transaction[TzRecurrentTransactionFilter.DateUntil].DateValue)
                return TzCommandError.TransactionOutOfPeriod;
            //
            //	Benutzerkennzeichen prüfen
            //
            if (parent.IsLocal)
            {
                // Local imports always belong to the user running the import.
                row_Transaction[TzRecurrentTransactionFilter.UserFID].Value = parent.userID;
            }
            else
            {
                // Remote user IDs are mapped to local ones. -1 or an ID that FindID cannot map
                // falls back to the current user, so UserFID never stays -1.
                int tmpUserID = row_Transaction[TzRecurrentTransactionFilter.UserFID].IntValue;
                int currUserID = -1;
                if (tmpUserID == -1)
                {
                    currUserID = parent.userID;
                }
                else
                {
                    parent.FindID(TzTable.UserTable, tmpUserID, ref currUserID);
                    if (currUserID == -1)
                        currUserID = parent.userID;
                }
                row_Transaction[TzRecurrentTransactionFilter.UserFID].Value = currUserID;
            }

            //
            //	Konto 1 prüfen
            //
            int currAccountFID_1 = row_Transaction[TzRecurrentTransactionFilter.AccountFID1].IntValue;
            // FindID maps the incoming account ID to the local one. When it fails, a local import
            // stops with AccountNotFound, while a remote import substitutes the default deferral
            // account and logs an AccountNotFilled warning.
            int tmpAccountFID_1 = -1;
            if (parent.FindID(TzTable.AccountTable, currAccountFID_1, ref tmpAccountFID_1))
            {
                currAccountFID_1 = tmpAccountFID_1;
            }
            else
            {
                if (parent.IsLocal)
                    return TzCommandError.AccountNotFound;

                // The warning's AddError result is not checked, so the import carries on with the
                // default account.
                currAccountFID_1 = parent.defDeferralAccountFID;
                AddError(transactionErrors, new TzWarningItem(
                    TzCommandError.AccountNotFilled, row_Transaction));
            }

            //
            //	Konto 2 prüfen
            //
            int currAccountFID_2 = row_Transaction[TzRecurrentTransactionFilter.AccountFID2].IntValue;
            // Same mapping for the second account; a remote fallback uses the default accrual
            // account and logs a CounterAccountNotFilled warning.
            int tmpAccountFID_2 = -1;
            if (parent.FindID(TzTable.AccountTable, currAccountFID_2, ref tmpAccountFID_2))
            {
                currAccountFID_2 = tmpAccountFID_2;
            }
            else
            {
                if (parent.IsLocal)
                    return TzCommandError.AccountNotFound;

                currAccountFID_2 = parent.defAccrualAccountFID;
                AddError(transactionErrors, new TzWarningItem(
                    TzCommandError.CounterAccountNotFilled, row_Transaction));
            }

            // Both mapped accounts must exist as account rows, because their account types drive
            // the synchronisation below.
            TzDataRow row_Account_1 = parent.FindRow(TzTable.AccountTable,
                TzAccountFilter.AccountID, currAccountFID_2);
            if (row_Account_1 == null)
                return TzCommandError.AccountNotFound;

            TzDataRow row_Account_2 = parent.FindRow(TzTable.AccountTable,
                TzAccountFilter.AccountID, currAccountFID_1);
            if (row_Account_2 == null)
                return TzCommandError.AccountNotFound;

            // Buchungskonten in die Dauerbuchung einsetzen
            row_Transaction[TzRecurrentTransactionFilter.AccountFID1].Value = currAccountFID_1;
            // The mapped account IDs are written back before the synchronisation, which may
            // overwrite them again.
            row_Transaction[TzRecurrentTransactionFilter.AccountFID2].Value = currAccountFID_2;

            #region Buchungskonten synchronisieren

            // If the row in row_Account_1 is not a Profit account, AccountFID2 becomes
            // currAccountFID_1 when row_Account_2 is Profit, or the default accrual account
            // otherwise.
            if (row_Account_1[TzAccountFilter.AccountTypeFID].IntValue != (int)TzAccountType.Profit)
            {
                if (row_Account_2[TzAccountFilter.AccountTypeFID].IntValue == (int)TzAccountType.Profit)
                {
                    row_Transaction[TzRecurrentTransactionFilter.AccountFID2].Value =
                        currAccountFID_1;
                }
                else
                {
                    row_Transaction[TzRecurrentTransactionFilter.AccountFID2].Value =
                        parent.defAccrualAccountFID;
                }
            }

            // If the row in row_Account_2 is not a Loss account, AccountFID1 becomes
            // currAccountFID_2 when row_Account_1 is Loss, or the default deferral account
            // otherwise. Both blocks read the local variables, not the fields the first block may
            // have changed.
            if (row_Account_2[TzAccountFilter.AccountTypeFID].IntValue != (int)TzAccountType.Loss)
            {
                if (row_Account_1[TzAccountFilter.AccountTypeFID].IntValue == (int)TzAccountType.Loss)
                {
                    row_Transaction[TzRecurrentTransactionFilter.AccountFID1].Value =
                        currAccountFID_2;
                }
                else
                {
                    row_Transaction[TzRecurrentTransactionFilter.AccountFID1].Value =
                        parent.defDeferralAccountFID;
                }
            }

            #endregion

            // The postings of this transaction are copied into a separate table so that
            // PreparePostings can change and renumber them without touching the input data set.
            TzDataTable dt_CurrPostings = new TzDataTable(TzTable.RecurrentPostingTable);

            // Postings are looked up by the original file Guid, sorted by posting index when that
            // column exists.
            DataRow[] postings = this.GetPostings(transactionID);

            // A standing transaction needs at least two posting lines; with fewer it is rejected
            // before any change.
            if (postings.Length < 2)
                return TzCommandError.TransactionMinRows;

            dt_CurrPostings.Clear();
            foreach (DataRow dr_Element in postings)
            {
                TzDataRow dr = new TzDataRow(dr_Element);
                dt_CurrPostings.Rows.Add(dr);
            }

            // PreparePostings maps references, gives each line a new Guid, checks the balance and
            // sets posting index and counter account; any failure stops the import of this
            // transaction.
            err = this.PreparePostings(dt_CurrPostings);
            if (err != TzCommandError.NoError)
                return err;


            //
            //	Kennzeichen setzen
            //
            TzCoincidenceAction action = TzCoincidenceAction.None;
            // Stays null when no stored transaction matches; action None then leads to an insert.
            TzDataRow existingTransactionRow = null;

            // Lokal -> ID bleibt, Action wird automatisch FullOverwrite
            if (parent.IsLocal)
            {
                // A local import identifies the stored transaction by its own Guid. If one exists,
                // its Guid is kept and the row is overwritten.
                DataTable dt_Existing = null;

                err = parent.FindData(ref dt_Existing, TzTable.RecurrentTransactionTable,
                    TzRecurrentTransactionFilter.ClientFID,
                    new TzCriteria(TzRecurrentTransactionFilter.RecurrentTransactionID,
                        TzSQLOperator.Equal, transactionID), null, null, null, false);

                if (dt_Existing.Rows.Count > 0)
                {
                    existingTransactionRow = new TzDataRow(dt_Existing.Rows[0]);
                    newTransactionID = existingTransactionRow.Guid;
                    action = TzCoincidenceAction.FullOverwrite;
                }
            }
            // Remote -> ID wird ggf. gesucht
            else
            {
                // Remote imports look for an equal transaction by content, because their Guids
                // come from another database.
                action = TzCoincidenceAction.FullOverwrite;

                if (action == TzCoincidenceAction.FullOverwrite ||
                    action == TzCoincidenceAction.MultOverwrite)
                {
                    # region Daueruebuchung suchen

                    // A new client has no stored transactions, so the search is skipped and the
                    // row is always inserted.
                    if (parent.IsNewClient == false)
                    {
                        // A detached copy of the row serves as the search template;
                        // FindTransaction replaces it with the first stored row whose header and
                        // postings match, or with null.
                        existingTransactionRow = new TzDataRow(row_Transaction, false);
                        err = this.FindTransaction(parent.clientID, ref existingTransactionRow, dt_CurrPostings);
                        if (err != TzCommandError.NoError)
                            return err;
                    }

                    #endregion

                    // Without a match the row is inserted with the freshly generated Guid; with a
                    // match it is stored under the existing Guid.
                    if (existingTransactionRow == null)
                    {
                        action = TzCoincidenceAction.None;
                    }
                    else
                    {
                        newTransactionID = existingTransactionRow.Guid;
                    }
                }
            }

            // From here on, every path runs through the finally block, which commits or rolls back
            // the savepoint depending on err.
            try
            {
                // Starts the savepoint that the finally block commits or rolls back.
                parent.SavePoint(savepoint);

                //
                //	Infosatz in die Zieltabelle schreiben
                //
                switch (action)
                {

                    // Insert path: the transaction row first, then each posting carrying the new
                    // Guid as its foreign key.
                    case TzCoincidenceAction.None:
                    {
                        // A local insert requires Create permission. The assignment to err makes
                        // the finally block roll back even though nothing was written yet.
                        if (parent.IsLocal)
                            if (TZ_CI.Access(TzAccessArea.RecurrentTransaction, TzAccessMethod.Create) == false)
                                return err = TzCommandError.NoGranted;

                        // The row is stored under newTransactionID, not the file Guid, so the
                        // hashtable maps file ID to stored ID.
                        row_Transaction.Guid = newTransactionID;
                        this.dbm.DataRow = row_Transaction;
                        err = this.dbm.dbInsertWithID();
                        if (err != TzCommandError.NoError)
                            return err;

                        // Buchungsposten zu der Dauerbuchung speichern
                        foreach (TzDataRow dr in dt_CurrPostings.Rows)
                        {
                            // The foreign key is set on the row after it is handed to dbm but
                            // before the insert runs, so the inserted posting carries the stored
                            // transaction's Guid.
                            this.dbm.DataRow = dr;
                            dr[TzRecurrentPostingFilter.RecurrentTransactionFID].Value = newTransactionID;

                            err = this.dbm.dbInsertWithID();
                            if (err != TzCommandError.NoError)
                                return err;

                            // Called without a hashtable, this adds nothing and leaves the posting
                            // counter unchanged.
                            AddElement(postingErrors, null, null, null);
                        }
                        break;

                    }
                    // Overwrite path: the old postings are deleted, the header is updated, and the
                    // prepared postings are inserted again, all inside the same savepoint.
                    case TzCoincidenceAction.FullOverwrite:
                    {
                        // A local overwrite requires Update permission; as above, err is set so
                        // the rollback runs.
                        if (parent.IsLocal)
                            if (TZ_CI.Access(TzAccessArea.RecurrentTransaction, TzAccessMethod.Update) == false)
                                return err = TzCommandError.NoGranted;

                        // Buchungsposten löschen
                        this.dbm.Table = TzTable.RecurrentPostingTable;
                        // Every stored posting of the matched transaction is deleted before the
                        // new ones are written, so the stored lines are replaced, not merged.
                        this.dbm.Criteria.Add(TzRecurrentPostingFilter.RecurrentTransactionFID, TzSQLOperator.Equal, newTransactionID);

                        err = this.dbm.dbDelete();
                        if (err != TzCommandError.NoError)
                            return err;

                        //
                        //	Einzelsatz aktualisieren
                        //
                        this.dbm.DataRow = row_Transaction;
                        // All columns except the primary key are updated, for the row whose ID is
                        // the matched Guid.
                        this.dbm.UpdFlt = this.dbm.UpdFlt.All ^ TzRecurrentTransactionFilter.RecurrentTransactionID;
                        this.dbm.Criteria.Add(TzRecurrentTransactionFilter.RecurrentTransactionID, TzSQLOperator.Equal, newTransactionID);

                        // A failed update returns after the postings were already deleted; the
                        // non-NoError err makes the finally block roll back that deletion as well.
                        err = this.dbm.dbUpdate();
                        if (err != TzCommandError.NoError)
                            return err;

                        // Buchungsposten zu der Dauerbuchung speichern
                        foreach (TzDataRow dr in dt_CurrPostings.Rows)
                        {
                            // Same as in the insert path: each prepared posting is re-inserted
                            // under the matched transaction's Guid.
                            this.dbm.DataRow = dr;
                            dr[TzRecurrentPostingFilter.RecurrentTransactionFID].Value = newTransactionID;

                            err = this.dbm.dbInsertWithID();
                            if (err != TzCommandError.NoError)
                                return err;

                            // As in the insert path, this call adds no entry and changes no
                            // counter.
                            AddElement(postingErrors, null, null, null);
                        }
                        break;
                    }
                    // This case writes nothing and still commits as a success.
                    case TzCoincidenceAction.MultOverwrite:
                        break;
                }
            }
            finally
            {
                // Protokoll schreiben
                if (err == TzCommandError.NoError)
                {
                    // Recording happens only on success. The file Guid is added to
                    // hashTransactions, so Import skips it on a later pass; if that Guid is
                    // already a key, AddElement returns HashtableRowExists and the savepoint is
                    // rolled back.
                    lastRecurrentTransactionID = newTransactionID;
                    err = this.AddElement(transactionErrors, hashTransactions, transactionID, newTransactionID);
                }

                //Transaktion committen/rückgängig machen
                if (err != TzCommandError.NoError)
                    parent.RollbackPoint(savepoint);
                else
                    parent.CommitPoint(savepoint);
            }

            // Returns the value after the finally block, so a duplicate hashtable key after a
            // successful write is reported as an error.
            return err;
        }

        /// <summary>
        /// Buchungszeilen überprüfen.
        /// </summary>
        /// <returns></returns>
        /// ****************************************************************************************
        private TzCommandError PreparePostings(TzDataTable dt_CurrPostings)
        {
            // Signed sum of all non-tax amounts; income lines count positive, the others negative.
            decimal SUM = 0;

            // Counter account found for the first posting line; -1 means the other lines do not
            // reduce to a single account.
            int counterAccount = -1;
            int accountFID_2 = -1;

            // First pass: remaps references, normalises amounts and builds the balance sum for
            // every line.
            foreach (TzDataRow dr in dt_CurrPostings.Rows)
            {
                // Buchungszeile eine neue ID setzen
                dr.Guid = Guid.NewGuid();

                // Amounts are rounded to 2 decimals and the exchange rate to 6 before any check,
                // so the balance test compares rounded values.
                bool debitFlag = dr[TzRecurrentPostingFilter.IncomeFlag].BooleanValue;
                decimal amount = Decimal.Round(dr[TzRecurrentPostingFilter.Amount].DecimalValue, 2);
                decimal eAmount = Decimal.Round(dr[TzRecurrentPostingFilter.EAmount].DecimalValue, 2);
                decimal currency = Decimal.Round(dr[TzRecurrentPostingFilter.Currency].DecimalValue, 6);
                int accountFID = dr[TzRecurrentPostingFilter.AccountFID].IntValue;

                #region Kontobezug

                // -1 means "no account" and is kept as is; any other ID must map to a local
                // account, or the whole transaction fails with PostingAccountNotFound.
                if (accountFID != -1)
                {
                    int tmpAccountFID = -1;
                    if (parent.FindID(TzTable.AccountTable, accountFID, ref tmpAccountFID))
                    {
                        accountFID = tmpAccountFID;
                    }
                    else
                    {
                        return TzCommandError.PostingAccountNotFound;
                    }
                }
                #endregion
                // AccountFID wieder in die Zeile einsetzen
                dr[TzRecurrentPostingFilter.AccountFID].Value = accountFID;

                #region Kostenstelle

                // The cost centre follows the same rule: -1 stays, an unmapped ID fails with
                // CostNotFound.
                int costFID = dr[TzRecurrentPostingFilter.CostFID].IntValue;

                if (costFID != -1)
                {
                    int tmpCostFID = -1;
                    if (parent.FindID(TzTable.CostTable, costFID, ref tmpCostFID))
                    {
                        costFID = tmpCostFID;
                    }
                    else
                    {
                        return TzCommandError.CostNotFound;
                    }
                }

                #endregion
                // CostFID wieder in die Zeile einsetzen
                dr[TzRecurrentPostingFilter.CostFID].Value = costFID;

                #region MwSt-Schlüssel
                // The tax key reference is a Guid; Guid.Empty stays, an unmapped Guid fails with
                // MwstKeyNotFound.
                Guid mwst = dr[TzRecurrentPostingFilter.MwstFID].GuidValue;

                if (mwst != Guid.Empty)
                {
                    Guid tmpMwst = Guid.Empty;
                    if (parent.FindID(TzTable.MwstTable, mwst, ref tmpMwst))
                    {
                        mwst = tmpMwst;
                    }
                    else
                    {
                        return TzCommandError.MwstKeyNotFound;
                    }
                }

                #endregion
                // MwStFID wieder in die Zeile einsetzen
                dr[TzRecurrentPostingFilter.MwstFID].Value = mwst;

                // A zero rate is stored as 1, so the line is treated as being in the home
                // currency.
                if (currency == decimal.Zero)
                    currency = decimal.One;

                // Kurs wieder in die Zeile einsetzen
                dr[TzRecurrentPostingFilter.Currency].Value = currency;

                // Betrag wieder in die Zeile einsetzen
                dr[TzRecurrentPostingFilter.Amount].Value = amount;

                // EBetrag
                if (currency == decimal.One)
                    dr[TzRecurrentPostingFilter.EAmount].Value = dr[TzRecurrentPostingFilter.Amount].Value;
                else
                    dr[TzRecurrentPostingFilter.EAmount].Value = eAmount;

                // Lines with tax key Tax are left out of the balance. Example: income 100.00 and
                // non-income 100.00 give 100 - 100 = 0.
                if (dr[TzRecurrentPostingFilter.TaxKeyFID].IntValue != (int)TzTaxKey.Tax)
                {
                    int creditMultiplicator = (debitFlag == true ? 1 : -1);
                    SUM += amount * creditMultiplicator;
                }
            }

            // Because every amount is rounded to cents, any non-zero sum is at least 0.01 and
            // fails; e.g. 100.00 against 99.99 leaves 0.01, which gives TransactionOutOfBalance.
            if (Math.Abs(SUM) >= (decimal)0.01)
                return TzCommandError.TransactionOutOfBalance;


            //
            //	Unequality prüfen
            //

            // Mindestens 2 Zeilen notwendig
            if (dt_CurrPostings.Rows.Count < 2)
                return TzCommandError.TransactionMinRows;


            #region Ausgleich prüfen, Reihenfolge festlegen, PostingIndex

            int level = 0;
            int firstAccountFID = -1;

            // Ausgleichsverknüpfung
            foreach (TzDataRow dr in dt_CurrPostings.Rows)
            {
                // Every line received a new Guid in the first pass, so this check holds for each
                // line and level runs from 1 to the row count.
                if (dr.Guid != Guid.Empty)
                {
                    ++level;
                    dr["postingIndex"].Value = level;

                    switch (level)
                    {
                        case 1:
                            // The first line's account is the reference account. The inner scan
                            // looks for one other account that all remaining lines share,
                            // tolerating lines that also use the reference account.
                            firstAccountFID = dr["accountFID"].IntValue;

                            // Example accounts A,B,B give counter B. A,A,B: A is taken first, then
                            // replaced by B because it equals the reference. A,B,C: B is taken, C
                            // differs and B is not the reference, so the result is -1.
                            foreach (TzDataRow drOtherPosting in dt_CurrPostings.Rows)
                            {
                                // Ist diese Zeile, dann tue nichts
                                if (drOtherPosting != dr &&
                                    (counterAccount == -1 ||
                                    counterAccount == drOtherPosting[TzRecurrentPostingFilter.AccountFID].IntValue))
                                {
                                    counterAccount = drOtherPosting[TzRecurrentPostingFilter.AccountFID].IntValue;
                                }
                                else if (drOtherPosting != dr &&
                                    counterAccount != drOtherPosting[TzRecurrentPostingFilter.AccountFID].IntValue &&
                                    drOtherPosting[TzRecurrentPostingFilter.AccountFID].IntValue != firstAccountFID)
                                {
                                    if (counterAccount == firstAccountFID)
                                    {
                                        counterAccount = drOtherPosting[TzRecurrentPostingFilter.AccountFID].IntValue;
                                    }
                                    else
                                    {
                                        counterAccount = -1;
                                        break;
                                    }
                                }
                            }
                            // The result becomes the first line's counter account and is kept for
                            // later lines that book to the reference account.
                            accountFID_2 = counterAccount;
                            break;
                        default:
                            // Later lines on the reference account get the found counter account;
                            // every other line gets the reference account. For A,B,B this gives B,
                            // A, A.
                            if ((int)dr[TzRecurrentPostingFilter.AccountFID].Value == firstAccountFID)
                                counterAccount = accountFID_2;
                            else
                                counterAccount = firstAccountFID;
                            break;
                    }

                    // CounterAccount setzen
                    dr[TzRecurrentPostingFilter.CounterAccountFID].Value = counterAccount;
                }
            }
            #endregion

            // Reaching this point means all lines are mapped, balanced, indexed and linked.
            return TzCommandError.NoError;
        }

        /// <summary>
        /// Sucht von der Dauerbuchung die ID heraus. 
        /// Wenn nichts gefunden wird ist die transaction = null. 
        /// </summary>
        /// <param name="transaction"></param>
        /// <returns></returns>
        /// ****************************************************************************************
        private TzCommandError FindTransaction(int clientFID, ref TzDataRow transaction, TzDataTable dtPostings)
        {
            // On return, transaction is null or the first stored row whose header and postings
            // equal the prepared data.
            TzCommandError err = TzCommandError.NoError;

            // Dauerbuchungstabelle durchsuchen und passende Dauerbuchungen finden
            this.dbm.Table = TzTable.RecurrentTransactionTable;
            // A candidate must match the three dates, the description, both accounts and the
            // client exactly.
            this.dbm.SelFlt = this.dbm.SelFlt.All;

            this.dbm.Criteria.Add(TzRecurrentTransactionFilter.DateFrom, TzSQLOperator.Equal, transaction[TzRecurrentTransactionFilter.DateFrom].Value);
            this.dbm.Criteria.Add(TzRecurrentTransactionFilter.DateUntil, TzSQLOperator.Equal, transaction[TzRecurrentTransactionFilter.DateUntil].Value);
            this.dbm.Criteria.Add(TzRecurrentTransactionFilter.DateValue, TzSQLOperator.Equal, transaction[TzRecurrentTransactionFilter.DateValue].Value);
            this.dbm.Criteria.Add(TzRecurrentTransactionFilter.Description, TzSQLOperator.Equal, transaction[TzRecurrentTransactionFilter.Description].Value);
            this.dbm.Criteria.Add(TzRecurrentTransactionFilter.AccountFID1, TzSQLOperator.Equal, transaction[TzRecurrentTransactionFilter.AccountFID1].Value);
            this.dbm.Criteria.Add(TzRecurrentTransactionFilter.AccountFID2, TzSQLOperator.Equal, transaction[TzRecurrentTransactionFilter.AccountFID2].Value);

            this.dbm.Criteria.Add(TzRecurrentTransactionFilter.ClientFID, TzSQLOperator.Equal, clientFID);

            TzDataTable dt_Transactions = null;

            err = this.dbm.dbSelect(out dt_Transactions);
            if (err != TzCommandError.NoError)
                return err;

            // The template is dropped here, so a caller always gets either null or a stored row.
            transaction = null;
            if (dt_Transactions.Rows.Count > 0)
            {
                // Candidates are checked in query order and the first one whose posting lines
                // match wins.
                foreach (TzDataRow dr in dt_Transactions.Rows)
                {
                    TzDataTable dt_Postings2 = null;
                    this.dbm.Table = TzTable.RecurrentPostingTable;
                    this.dbm.SelFlt = this.dbm.SelFlt.All;
                    // Postings of each candidate are loaded by its primary key.
                    this.dbm.Criteria.Add(TzRecurrentPostingFilter.RecurrentTransactionFID, TzSQLOperator.Equal, dr.PKey.Value);

                    err = this.dbm.dbSelect(out dt_Postings2);
                    if (err != TzCommandError.NoError)
                        return err;

                    // Compares against the prepared postings, so posting index and counter account
                    // must already be set by PreparePostings for a match.
                    if (this.ComparePosting(dtPostings, dt_Postings2))
                    {
                        transaction = dr;
                        break;
                    }
                }
            }
            else
                transaction = null;

            return err;
        }

        /// <summary>
        /// Vergleicht zwei Postin.
        /// </summary>
        /// <param name="dtCurrentPosting"></param>
        /// <param name="dtComparePosting"></param>
        /// ****************************************************************************************
        private bool ComparePosting(TzDataTable dtCurrentPosting, TzDataTable dtComparePosting)
        {
            // Tables of different size never match.
            if (dtCurrentPosting.Rows.Count != dtComparePosting.Rows.Count)
                return false;

            // Each current line must have an equal line in the other table. Matches are not
            // consumed, so two identical current lines can both match the same stored line.
            foreach (TzDataRow drCurrentPosting in dtCurrentPosting.Rows)
            {
                if (this.GetEqualPosting(drCurrentPosting, dtComparePosting) != null)
                    continue;
                else
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the first row of dtPosting that equals drPosting in index, account, amounts,
        /// counter account, cost centre, rate, trimmed booking text, income flag and trimmed tax
        /// key, or null when none does. The row Guid is not compared.
        /// </summary>
        private TzDataRow GetEqualPosting(TzDataRow drPosting, TzDataTable dtPosting)
        {
            foreach (TzDataRow drEqualPosting in dtPosting.Rows)
            {
                if (drEqualPosting[TzRecurrentPostingFilter.PostingIndex].IntValue ==
                    drPosting[TzRecurrentPostingFilter.PostingIndex].IntValue &&
                    drEqualPosting[TzRecurrentPostingFilter.AccountFID].IntValue ==
                    drPosting[TzRecurrentPostingFilter.AccountFID].IntValue &&
                    drEqualPosting[TzRecurrentPostingFilter.Amount].DecimalValue ==
                    drPosting[TzRecurrentPostingFilter.Amount].DecimalValue &&
                    drEqualPosting[TzRecurrentPostingFilter.CounterAccountFID].IntValue ==
                    drPosting[TzRecurrentPostingFilter.CounterAccountFID].IntValue &&
                    drEqualPosting[TzRecurrentPostingFilter.CostFID].IntValue ==
                    drPosting[TzRecurrentPostingFilter.CostFID].IntValue &&
                    drEqualPosting[TzRecurrentPostingFilter.Currency].DecimalValue ==
                    drPosting[TzRecurrentPostingFilter.Currency].DecimalValue &&
                    drEqualPosting[TzRecurrentPostingFilter.EAmount].DecimalValue ==
                    drPosting[TzRecurrentPostingFilter.EAmount].DecimalValue &&
                    drEqualPosting[TzRecurrentPostingFilter.BookingText].StringTrimValue ==
                    drPosting[TzRecurrentPostingFilter.BookingText].StringTrimValue &&
                    drEqualPosting[TzRecurrentPostingFilter.IncomeFlag].BooleanValue ==
                    drPosting[TzRecurrentPostingFilter.IncomeFlag].BooleanValue &&
                    drEqualPosting[TzRecurrentPostingFilter.TaxKey].StringTrimValue ==
                    drPosting[TzRecurrentPostingFilter.TaxKey].StringTrimValue)
                {
                    return drEqualPosting;
                }
            }

            return null;
        }

        /// <summary>
        /// Deletes data linked to a standing transaction, but only if a transaction with that ID
        /// exists; otherwise it returns the select's result without deleting anything.
        /// </summary>
        private TzCommandError DeleteTransaction(Guid transactionID)
        {
            TzCommandError err = TzCommandError.NoError;

            dbm.Table = TzTable.RecurrentTransactionTable;
            dbm.SelFlt = this.dbm.SelFlt.All;
            dbm.FrnFlt = this.dbm.FrnFlt.Empty;
            // The existence check reads all columns with no foreign columns.
            dbm.Criteria.Add(TzRecurrentTransactionFilter.RecurrentTransactionID, TzSQLOperator.Equal, transactionID);

            TzDataTable dt_Transactions = null;
            err = dbm.dbSelect(out dt_Transactions);
            if (err != TzCommandError.NoError)
                return err;

            try
            {
                if (dt_Transactions.Rows.Count > 0)
                {
                    // Linked booking rows are removed first, then the posting rows; a failure in
                    // the first delete returns before the second.
                    dbm.Table = TzTable.BookingLinkTable;
                    dbm.Criteria.Add(TzRecurrentTransactionFilter.RecurrentTransactionID, TzSQLOperator.Equal, transactionID);
                    err = dbm.dbDelete();
                    if (err != TzCommandError.NoError)
                        return err;

                    dbm.Table = TzTable.PostingTable;
                    dbm.Criteria.Add(TzRecurrentPostingFilter.RecurrentTransactionFID, TzSQLOperator.Equal, transactionID);
                    err = dbm.dbDelete();
                    // Returns the result of the second delete.
                    return err;
                }
            }
            finally
            {
            }

            return err;
        }

        #endregion

        #region HELPER

        /// <summary>
        /// Gibt in einem DataRow-Array alle Elemente zurück, die 
        /// dieser Dauerbuchung zugeordnet sind.
        /// </summary>
        /// <param name="transactionFID"></param>
        /// <returns></returns>
        /// ****************************************************************************************
        private DataRow[] GetPostings(Guid transactionFID)
        {
            // Without an input posting table there are no postings, so ImportTransaction then
            // rejects the transaction as having fewer than two lines.
            if (dt_RecurrentPostings == null)
                return new DataRow[] { };

            // Sorting by posting index keeps the file's line order when the column exists;
            // otherwise the table's own row order is used.
            if (dt_RecurrentPostings.Columns.Contains(postingIndex_name))
            {
                // The filter compares the foreign-key column with the Guid's string form in
                // quotes; CurrentRows leaves out deleted rows.
                return dt_RecurrentPostings.Select(
                    recurrentTransactionFID_name + " = '" + transactionFID + "'",
                    postingIndex_name + " ASC", DataViewRowState.CurrentRows);
            }
            else
            {
                return dt_RecurrentPostings.Select(
                    recurrentTransactionFID_name + " = '" + transactionFID + "'",
                    "", DataViewRowState.CurrentRows);
            }
        }

        /// <summary>
        /// Fügt ein neues Element in Hashtable ein und erhöht den 
        /// RowCount um 1.
        /// </summary>
        /// <param name="hash"></param>
        /// <param name="oldID"></param>
        /// <param name="newID"></param>
        /// <returns></returns>
        /// ****************************************************************************************
        private TzCommandError AddElement(TzErrorProtocol errProtocol,
            Hashtable hash, object oldID, object newID)
        {
            // Stays NoError when there is nothing to add.
            TzCommandError err = TzCommandError.NoError;

            // With a null hashtable the call does nothing: no entry and no counter change.
            if (hash != null)
            {
                try
                {
                    // Hashtable.Add throws on a key that is already present, which is reported as
                    // HashtableRowExists; the counter is only raised after a successful add.
                    hash.Add(oldID, newID);
                    errProtocol.counter++;
                }
                catch (Exception)
                {
                    // Any exception from Add, such as a duplicate key, ends up here.
                    return TzCommandError.HashtableRowExists;
                }
            }

            // NoError both after a successful add and when no hashtable was passed.
            return err;
        }

        #endregion


    }
}
