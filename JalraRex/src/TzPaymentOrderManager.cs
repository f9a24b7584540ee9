/*
 * Imports payment orders and their nested details, transactions and invoice links from an input
 * data set into the database, and exports the same four tables to an output data set. The import
 * walks down a four-level tree: each order row selects its detail rows from the input, each detail
 * selects its transactions, and each transaction selects its invoice links. Every inserted row
 * gets a fresh Guid, and its children are re-pointed at that Guid. Foreign keys to persons, fiscal
 * years, payment run details and invoices are remapped to the target database's IDs. For remote
 * imports, PreImport must run first, because the payment run and invoice mappings are borrowed
 * from the transaction manager. Each order is written inside its own save point, which is
 * committed or rolled back as a whole.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IxtaVik;

namespace JalraRex
{
    /// <summary>
    /// Manager for the payment order table group, driven through the base manager's
    /// Start/Progress/Stop and PreImport/Import/PostImport/Export hooks.
    /// </summary>
    class TzPaymentOrderManager : TzBaseManager
    {
        /// <summary>
        /// Error protocol for the order rows; its counter is raised once per order that is imported
        /// and mapped.
        /// </summary>
        private TzErrorProtocol paymentOrderErrors;
        /// <summary>
        /// Error protocol for the detail rows; ImportPaymentOrderDetail passes it to AddElement
        /// once per inserted detail.
        /// </summary>
        private TzErrorProtocol paymentOrderDetailErrors;
        /// <summary>
        /// Error protocol for the transaction rows.
        /// </summary>
        private TzErrorProtocol paymentOrderTransactionErrors;
        /// <summary>
        /// Error protocol for the invoice link rows.
        /// </summary>
        private TzErrorProtocol paymentOrderInvoiceErrors;
        /// <summary>
        /// Guid of the most recently committed order, whether it was newly inserted or matched to
        /// an existing one; reset to Guid.Empty in Init.
        /// </summary>
        internal Guid lastpaymentOrderID;
        /// <summary>
        /// Maps each incoming order Guid to the Guid it was stored under, so that an order already
        /// handled in this run is skipped by Import.
        /// </summary>
        private Hashtable hashPaymentOrders;
        /// <summary>
        /// Old-to-new invoice ID map borrowed from the transaction manager in PreImport; used only
        /// for non-local imports.
        /// </summary>
        private Hashtable hashInvoices;
        /// <summary>
        /// Old-to-new payment run detail ID map, also borrowed from the transaction manager in
        /// PreImport.
        /// </summary>
        private Hashtable hashPaymentRuns;
        /// <summary>
        /// This and the following counters hold the Count and counter last reported for each
        /// protocol, so that ProgressManager reports a protocol only when one of them has changed.
        /// </summary>
        private int paymentOrderErrorsCount;
        private int paymentOrderRowsCount;
        private int paymentOrderDetailErrorsCount;
        private int paymentOrderDetailRowsCount;
        private int paymentOrderTransactionErrorsCount;
        private int paymentOrderTransactionRowsCount;
        private int paymentOrderInvoiceErrorsCount;
        private int paymentOrderInvoiceRowsCount;

        /// <summary>
        /// Identifies this manager by its primary table.
        /// </summary>
        internal override TzTable TableEnum
        {
            get { return TzTable.TzPaymentOrder; }
        }

        /// <summary>
        /// Input order table, looked up by name in DS_IN; null when there is no input data set, or
        /// when the set has no table of that name.
        /// </summary>
        internal DataTable dt_PaymentOrder
        {
            get
            {
                if (DS_IN != null)
                {
                    return (DS_IN.Tables[TzTableProvider.Instance.GetTableName(TzTable.TzPaymentOrder)]);
                }
                return null;
            }
        }

        /// <summary>
        /// Input detail table, resolved by name the same way; GetOrderDetails returns an empty
        /// array when this is null.
        /// </summary>
        internal DataTable dt_PaymentOrderDetail
        {
            get
            {
                if (DS_IN != null)
                {
                    return (DS_IN.Tables[TzTableProvider.Instance.GetTableName(TzTable.TzPaymentOrderDetail)]);
                }
                return null;
            }
        }

        /// <summary>
        /// Input transaction table, resolved by name from DS_IN.
        /// </summary>
        internal DataTable dt_PaymentOrderTransaction
        {
            get
            {
                if (DS_IN != null)
                {
                    return (DS_IN.Tables[TzTableProvider.Instance.GetTableName(TzTable.TzPaymentOrderTransaction)]);
                }
                return null;
            }
        }

        /// <summary>
        /// Input invoice link table, resolved by name from DS_IN.
        /// </summary>
        internal DataTable dt_PaymentOrderInvoice
        {
            get
            {
                if (DS_IN != null)
                {
                    return (DS_IN.Tables[TzTableProvider.Instance.GetTableName(TzTable.TzPaymentOrderInvoice)]);
                }
                return null;
            }
        }

        /// <summary>
        /// Adds the four payment order tables to whatever tables the base manager already declares.
        /// </summary>
        internal override List<TzTable> GetTables()
        {
            List<TzTable> resultList = base.GetTables();
            resultList.Add(TzTable.TzPaymentOrder);
            resultList.Add(TzTable.TzPaymentOrderDetail);
            resultList.Add(TzTable.TzPaymentOrderTransaction);
            resultList.Add(TzTable.TzPaymentOrderInvoice);
            return resultList;
        }

        /// <summary>
        /// Opens a protocol for each of the four input tables before the base start logic runs.
        /// </summary>
        internal override void StartManager()
        {
            this.StartManagerProtocol(TzTable.TzPaymentOrder, this.dt_PaymentOrder);
            this.StartManagerProtocol(TzTable.TzPaymentOrderDetail, this.dt_PaymentOrderDetail);
            this.StartManagerProtocol(TzTable.TzPaymentOrderTransaction, this.dt_PaymentOrderTransaction);
            this.StartManagerProtocol(TzTable.TzPaymentOrderInvoice, this.dt_PaymentOrderInvoice);
            base.StartManager();
        }

        /// <summary>
        /// Periodic progress step, applied to the four protocols in turn. Each protocol first takes
        /// over any pending validation errors. It is then reported only if its error count or row
        /// counter has moved. For example, with stored values 2 and 10 and a current state of 2
        /// errors and 12 rows, the protocol is reported and the stored values become 2 and 12.
        /// </summary>
        internal override void ProgressManager()
        {
            // The validator is optional, so error moving is skipped when the parent has none.
            if (parent.validator != null)
            {
                parent.validator.MoveValidationErrors(this.paymentOrderErrors);
            }
            // Comparing against the last reported numbers avoids emitting a progress entry when
            // nothing changed since the previous tick.
            if (this.paymentOrderErrors.Count != this.paymentOrderErrorsCount || this.paymentOrderErrors.counter != this.paymentOrderRowsCount)
            {
                this.paymentOrderErrorsCount = this.paymentOrderErrors.Count;
                this.paymentOrderRowsCount = this.paymentOrderErrors.counter;
                this.ProgressManagerProtocol(this.paymentOrderErrors);
            }

            if (parent.validator != null)
            {
                parent.validator.MoveValidationErrors(this.paymentOrderDetailErrors);
            }
            if (this.paymentOrderDetailErrors.Count != this.paymentOrderDetailErrorsCount || this.paymentOrderDetailErrors.counter != this.paymentOrderDetailRowsCount)
            {
                this.paymentOrderDetailErrorsCount = this.paymentOrderDetailErrors.Count;
                this.paymentOrderDetailRowsCount = this.paymentOrderDetailErrors.counter;
                this.ProgressManagerProtocol(this.paymentOrderDetailErrors);
            }

            if (parent.validator != null)
            {
                parent.validator.MoveValidationErrors(this.paymentOrderTransactionErrors);
            }
            if (this.paymentOrderTransactionErrors.Count != this.paymentOrderTransactionErrorsCount || this.paymentOrderTransactionErrors.counter != this.paymentOrderTransactionRowsCount)
            {
                this.paymentOrderTransactionErrorsCount = this.paymentOrderTransactionErrors.Count;
                this.paymentOrderTransactionRowsCount = this.paymentOrderTransactionErrors.counter;
                this.ProgressManagerProtocol(this.paymentOrderTransactionErrors);
            }

            if (parent.validator != null)
            {
                parent.validator.MoveValidationErrors(this.paymentOrderInvoiceErrors);
            }
            if (this.paymentOrderInvoiceErrors.Count != this.paymentOrderInvoiceErrorsCount || this.paymentOrderInvoiceErrors.counter != this.paymentOrderInvoiceRowsCount)
            {
                this.paymentOrderInvoiceErrorsCount = this.paymentOrderInvoiceErrors.Count;
                this.paymentOrderInvoiceRowsCount = this.paymentOrderInvoiceErrors.counter;
                this.ProgressManagerProtocol(this.paymentOrderInvoiceErrors);
            }

            base.ProgressManager();
        }

        /// <summary>
        /// The base manager is stopped before the four table protocols are closed with the same
        /// error code.
        /// </summary>
        internal override void StopManager(TzCommandError err)
        {
            base.StopManager(err);
            this.StopManagerProtocol(TzTable.TzPaymentOrder, err);
            this.StopManagerProtocol(TzTable.TzPaymentOrderDetail, err);
            this.StopManagerProtocol(TzTable.TzPaymentOrderTransaction, err);
            this.StopManagerProtocol(TzTable.TzPaymentOrderInvoice, err);
        }

        /// <summary>
        /// Resets the per-run state. The base Init runs first, then the four protocols and the
        /// order map are created. The invoice and payment run maps are not created here; PreImport
        /// fills them in.
        /// </summary>
        internal override void Init()
        {
            base.Init();
            // Guid.Empty means no order has been committed yet in this run.
            this.lastpaymentOrderID = Guid.Empty;
            this.period = 10000;
            // A protocol is created per table so that errors and row counts are reported
            // separately for each level of the tree.
            this.paymentOrderErrors = new TzErrorProtocol(TzTable.TzPaymentOrder);
            this.paymentOrderDetailErrors = new TzErrorProtocol(TzTable.TzPaymentOrderDetail);
            this.paymentOrderTransactionErrors = new TzErrorProtocol(TzTable.TzPaymentOrderTransaction);
            this.paymentOrderInvoiceErrors = new TzErrorProtocol(TzTable.TzPaymentOrderInvoice);
            // A fresh map per run means duplicate detection in Import only covers orders seen in
            // the current run.
            this.hashPaymentOrders = new Hashtable();
        }

        /// <summary>
        /// Links this manager to the transaction manager's ID maps, so that detail and invoice
        /// foreign keys can be translated later.
        /// </summary>
        internal override TzCommandError PreImport()
        {
            // When no transaction manager is registered, the maps are left as they were, and the
            // null check below decides whether import may go on.
            TzBaseManager transactionManager = this.parent.GetManager(TzTable.TzTransaction);
            if (transactionManager != null)
            {
                TzTransactionManager transManager = (TzTransactionManager)transactionManager;
                this.hashInvoices = transManager.hashInvoices;
                this.hashPaymentRuns = transManager.hashPaymentRuns;
            }
            // Import is refused when no invoice map is available; the error code returned is the
            // one the code names for an empty payment run map.
            if (this.hashInvoices == null)
            {
                return TzCommandError.error_hashPaymentRuns_empty;
            }
            return base.PreImport();
        }

        /// <summary>
        /// Imports every order row of the input table. A failed row is recorded as an error and the
        /// loop continues. The loop stops only when AddError itself does not return success. The
        /// result is the status of the last processed row after error recording, or success if the
        /// table is absent.
        /// </summary>
        internal override TzCommandError Import()
        {
            TzCommandError idingerr = TzCommandError.success;
            if (dt_PaymentOrder != null)
            {
                // Input rows are processed in table order; children are pulled in per order by
                // ImportPaymentOrder, not iterated here.
                foreach (DataRow dr in dt_PaymentOrder.Rows)
                {
                    TzDataRow row = new TzDataRow(dr);
                    // An order whose incoming Guid is already in the map was imported earlier in
                    // this run and is skipped without any error.
                    if (hashPaymentOrders.ContainsKey(row.Guid) == false)
                    {
                        idingerr = ImportPaymentOrder(row);
                        if (idingerr != TzCommandError.success)
                        {
                            // The row's error is handed to the order protocol, and the value
                            // AddError returns replaces idingerr, so a recorded error lets the
                            // loop continue.
                            if ((idingerr = AddError(paymentOrderErrors, new TzErrorItem(idingerr, row))) != TzCommandError.success)
                            {
                                return idingerr;
                            }
                        }
                    }//else ignored
                }
            }
            // Because idingerr is overwritten by AddError, a row that failed but was recorded
            // leaves success here unless a later row changes it.
            return (idingerr);
        }

        internal override TzCommandError PostImport()
        {
            return base.PostImport();
        }

        /// <summary>
        /// Exports orders, details, transactions and invoice links, in that order, into DS_OUT.
        /// This happens only when a client is selected (clientID is not -1) and the table filter
        /// includes payment orders. Each table is selected with a criterion chosen by the export
        /// kind, anonymized and added. The first failing query returns its error; tables already
        /// added stay in DS_OUT.
        /// </summary>
        internal override TzCommandError Export()
        {
            TzCommandError errcode = TzCommandError.success;
            TzCriteria locCriteria = null;
            DataTable locData_PaymentOrder = null;
            // With clientID -1, or with payment orders filtered out, nothing is added and success
            // is returned.
            if (parent.clientID != -1 && parent.TableFilter.Contains(TzTable.TzPaymentOrder))
            {
                //PaymentOrder
                locCriteria = new TzCriteria();
                // OnlyFiscalYear restricts rows to the parent's fiscal year, and Unexported keeps
                // rows whose document date is on or after the parent's mandalink date. Any other
                // kind adds no criterion, so every row reachable through the foreign filter is
                // selected.
                switch (parent.ExportKind)
                {
                    case TzExportKind.OnlyFiscalYear:
                        locCriteria.Add(TzPaymentOrderFilter.FiscalYearFID, TzSQLOperator.Equal, parent.fiscalYearID);
                        break;
                    case TzExportKind.Unexported:
                        locCriteria.Add(TzPaymentOrderFilter.DocDate, TzSQLOperator.GreaterThanOrEqual, parent.mandalinkDocDate, true);
                        break;
                    default:
                        break;
                }
                // The same variable is reused for each of the four tables; it is cleared so that
                // FindData fills a new table each time.
                locData_PaymentOrder = null;
                // Orders are selected through their client foreign key; the following levels are
                // reached through their parent's foreign key.
                errcode = parent.FindData(ref locData_PaymentOrder, TzTable.TzPaymentOrder, TzPaymentOrderFrnFilter.ClientFID, locCriteria, null, null, null, false);
                if (errcode != TzCommandError.success)
                {
                    return errcode;
                }
                // The table is anonymized before it is added to the output set.
                DS_OUT.Tables.Add(AnonymizeData(locData_PaymentOrder));
                //PaymentOrderDetail
                locCriteria = new TzCriteria();
                // The detail level repeats the same export-kind rule, using the detail table's own
                // fiscal year and date columns.
                switch (parent.ExportKind)
                {
                    case TzExportKind.OnlyFiscalYear:
                        locCriteria.Add(TzPaymentOrderDetailFrnFilter.FiscalYearFID, TzSQLOperator.Equal, parent.fiscalYearID);
                        break;
                    case TzExportKind.Unexported:
                        locCriteria.Add(TzPaymentOrderDetailFrnFilter.DocDate, TzSQLOperator.GreaterThanOrEqual, parent.mandalinkDocDate, true);
                        break;
                    default:
                        break;
                }
                locData_PaymentOrder = null;
                // Details are selected through their order foreign key.
                errcode = parent.FindData(ref locData_PaymentOrder, TzTable.TzPaymentOrderDetail, TzPaymentOrderDetailFrnFilter.PaymentOrderFID, locCriteria, null, null, null, false);
                if (errcode != TzCommandError.success)
                {
                    return errcode;
                }
                DS_OUT.Tables.Add(AnonymizeData(locData_PaymentOrder));
                //PaymentOrderTransaction
                locCriteria = new TzCriteria();
                switch (parent.ExportKind)
                {
                    case TzExportKind.OnlyFiscalYear:
                        locCriteria.Add(TzPaymentOrderTransactionFrnFilter.FiscalYearFID, TzSQLOperator.Equal, parent.fiscalYearID);
                        break;
                    case TzExportKind.Unexported:
                        locCriteria.Add(TzPaymentOrderTransactionFrnFilter.DocDate, TzSQLOperator.GreaterThanOrEqual, parent.mandalinkDocDate, true);
                        break;
                    default:
                        break;
                }
                locData_PaymentOrder = null;
                // Transactions are selected through their detail foreign key.
                errcode = parent.FindData(ref locData_PaymentOrder, TzTable.TzPaymentOrderTransaction, TzPaymentOrderTransactionFrnFilter.PaymentOrderDetailFID, locCriteria, null, null, null, false);
                if (errcode != TzCommandError.success)
                {
                    return errcode;
                }
                DS_OUT.Tables.Add(AnonymizeData(locData_PaymentOrder));
                //PaymentOrderInvoice
                locCriteria = new TzCriteria();
                switch (parent.ExportKind)
                {
                    case TzExportKind.OnlyFiscalYear:
                        locCriteria.Add(TzPaymentOrderInvoiceFrnFilter.FiscalYearFID, TzSQLOperator.Equal, parent.fiscalYearID);
                        break;
                    case TzExportKind.Unexported:
                        locCriteria.Add(TzPaymentOrderInvoiceFrnFilter.DocDate, TzSQLOperator.GreaterThanOrEqual, parent.mandalinkDocDate, true);
                        break;
                    default:
                        break;
                }
                locData_PaymentOrder = null;
                // Invoice links are selected through their transaction foreign key.
                errcode = parent.FindData(ref locData_PaymentOrder, TzTable.TzPaymentOrderInvoice, TzPaymentOrderInvoiceFrnFilter.PaymentOrderTransactionFID, locCriteria, null, null, null, false);
                if (errcode != TzCommandError.success)
                {
                    return errcode;
                }
                DS_OUT.Tables.Add(AnonymizeData(locData_PaymentOrder));
            }
            // Reaching this line means all four selections succeeded, or nothing was exported at
            // all.
            return errcode;
        }

        /// <summary>
        /// Imports one order together with its whole subtree. The client and fiscal year keys are
        /// remapped, the input's detail rows are collected, and the person role is resolved. The
        /// code then decides whether to insert a new order or overwrite a matching one, and writes
        /// everything inside a named save point. On success the old-to-new Guid pair is stored in
        /// hashPaymentOrders and the save point is committed; otherwise it is rolled back.
        /// </summary>
        private TzCommandError ImportPaymentOrder(TzDataRow row_PaymentOrder)
        {
            TzCommandError idingerr = TzCommandError.success;
            // The same token names the save point in SavePoint, RollbackPoint and CommitPoint, so
            // all three calls must use it.
            String savePointTextToken = "paymentOrderPoint";
            // The incoming Guid is kept, because the input child rows still reference it through
            // their PaymentOrderFID.
            Guid paymentOrderID_Old = row_PaymentOrder.Guid;
            // A new Guid is drawn for the insert case; it is replaced by the existing order's Guid
            // when a match is found.
            Guid paymentOrderID_New = Guid.NewGuid();
            //SET ClientFID
            if (parent.IsLocal)
            {
                // A local import always assigns the order to the current user, whatever the input
                // says.
                row_PaymentOrder[TzPaymentOrderFilter.ClientFID].Value = parent.userID;
            }
            else
            {
                // For a remote import the stored client ID is translated. An ID of -1, or an ID
                // FindID cannot map (userNewID stays -1), falls back to the current user. For
                // example, an input of 42 with no matching person becomes parent.userID.
                Int32 userID = row_PaymentOrder[TzPaymentOrderFilter.ClientFID].IntValue;
                Int32 userNewID = -1;
                if (userID == -1)
                {
                    userNewID = parent.userID;
                }
                else
                {
                    // The FindID return value is not checked here; only whether userNewID was
                    // changed from -1 matters.
                    parent.FindID(TzTable.TzPerson, userID, ref userNewID);
                    if (userNewID == -1)
                    {
                        userNewID = parent.userID;
                    }
                }
                row_PaymentOrder[TzPaymentOrderFilter.ClientFID].Value = userNewID;
            }
            //SET FiscalYearFID
            Int32 fiscalYearID_Old = row_PaymentOrder[TzPaymentOrderFilter.FiscalYearFID].IntValue;
            // When FindID returns false, a local import fails at once, while a remote import tries
            // to derive the fiscal year from the linked transaction.
            Int32 fiscalYearNewID = -1;
            // On success the fiscal year key is rewritten to the target database's ID.
            if (parent.FindID((TzTable.TzFiscalYear), fiscalYearID_Old, ref fiscalYearNewID))
            {
                row_PaymentOrder[TzPaymentOrderFilter.FiscalYearFID].Value = fiscalYearNewID;
            }
            else
            {
                // A local import has no fallback, so an unknown fiscal year is an error.
                if (parent.IsLocal)
                {
                    return TzCommandError.error_fiscalYear_not_found;
                }
                else
                {
                    // The fallback needs the transaction manager's map; without that manager the
                    // import fails with fiscal year not found.
                    TzTransactionManager transManager = parent.GetManager(TzTable.TzTransaction) as TzTransactionManager;
                    if (transManager != null)
                    {
                        // Only the first detail row of the order is consulted; an order with no
                        // details cannot use the fallback.
                        DataRow[] drOrderDetails = GetOrderDetails(paymentOrderID_Old);
                        if (drOrderDetails.Length == 0)
                        {
                            return TzCommandError.error_fiscalYear_not_found;
                        }
                        else
                        {
                            // The detail's paymentRunFID value must appear as a key in the
                            // transaction manager's map; its mapped value is used as a
                            // TransactionID below.
                            if (transManager.hashTransactions.ContainsKey(drOrderDetails[0]["paymentRunFID"]) == false)
                            {
                                return TzCommandError.error_fiscalYear_not_found;
                            }
                            // The shared database helper is pointed at the transaction table and
                            // told to select only the fiscal year column.
                            dbm.Table = TzTable.TzTransaction;
                            dbm.SelFlt = dbm.SelFlt.Empty | TzTransactionFilter.FiscalYearFID;
                            // The transaction is looked up by the ID mapped from the first
                            // detail's paymentRunFID.
                            dbm.Criteria.Add(TzTransactionFilter.TransactionID, TzSQLOperator.Equal, transManager.hashTransactions[drOrderDetails[0]["paymentRunFID"]]);
                            TzDataTable dataTableTemp;
                            idingerr = dbm.dbSelect(out dataTableTemp);
                            if (idingerr != TzCommandError.success)
                            {
                                return idingerr;
                            }
                            // If no transaction matches, the fiscal year cannot be derived and the
                            // order fails.
                            if (dataTableTemp.Rows.Count == 0)
                            {
                                return TzCommandError.error_fiscalYear_not_found;
                            }
                            // The order takes over the fiscal year of that transaction.
                            row_PaymentOrder[TzPaymentOrderFilter.FiscalYearFID].Value = dataTableTemp.Rows[0][TzTransactionFilter.FiscalYearFID].Value;
                        }                        
                    }
                    else
                    {
                        return TzCommandError.error_fiscalYear_not_found;
                    }
                }                
            }
            //Get the PaymentRunDetail
            //this is simply for saving as an object
            TzDataTable dt_CurrOrderDetails = new TzDataTable(TzTable.TzPaymentOrderDetail);
            // Details are selected by the old order Guid, because the input rows have not been
            // re-keyed yet.
            DataRow[] drCurrOrderDetails = GetOrderDetails(paymentOrderID_Old);
            // The detail rows are copied into a separate table so that the write steps can pass
            // them as one object.
            dt_CurrOrderDetails.Clear();
            foreach (DataRow drOrderDetail in drCurrOrderDetails)
            {
                TzDataRow temp = new TzDataRow(drOrderDetail);
                dt_CurrOrderDetails.Rows.Add(temp);
            }
            //Check personRole
            TzPersonRole perRole;
            // The role comes from the order type and later chooses between the sales and purchase
            // access areas.
            idingerr = GetPersonRole(row_PaymentOrder, out perRole);
            if (idingerr != TzCommandError.success)
            {
                return idingerr;
            }
            //Find if PaymentOrder already exist
            TzCoincidenceAction coinciAction = TzCoincidenceAction.insert;
            // Null means no existing order was found, so the insert path is taken.
            TzDataRow existingPaymentOrder = null;
            // A local import matches an existing order by its incoming Guid; a found row turns the
            // insert into an update of that order.
            if (parent.IsLocal)
            {
                DataTable dt_paymentOrder = null;
                // FindData is called with the client foreign filter and a criterion on the order
                // ID equal to the old Guid.
                idingerr = parent.FindData(ref dt_paymentOrder, TzTable.TzPaymentOrder, TzPaymentOrderFrnFilter.ClientFID,
                    new TzCriteria(TzPaymentOrderFilter.PaymentOrderID, TzSQLOperator.Equal, paymentOrderID_Old), null, null, null, false);
                // Only the first matching row is used.
                if (dt_paymentOrder.Rows.Count > 0)
                {
                    existingPaymentOrder = new TzDataRow(dt_paymentOrder.Rows[0]);
                    paymentOrderID_New = existingPaymentOrder.Guid;
                    coinciAction = TzCoincidenceAction.update;
                }                
            }
            else
            {
                // A remote import starts as an update and falls back to insert when no matching
                // order is found.
                coinciAction = TzCoincidenceAction.update;
                if (coinciAction == TzCoincidenceAction.update || coinciAction == TzCoincidenceAction.replace)
                {
                    // A new client has no stored orders, so the lookup is skipped and
                    // existingPaymentOrder stays null, which leads to insert.
                    if (parent.IsNewClient == false)
                    {
                        // The lookup is given a row built from the incoming order, because it
                        // reads DocDate, DocNoExternal and the type from that row.
                        existingPaymentOrder = new TzDataRow(row_PaymentOrder, false);
                        idingerr = FindPaymentOrder(parent.clientID, ref existingPaymentOrder);
                        if (idingerr != TzCommandError.success)
                        {
                            return idingerr;
                        }
                    }
                    // FindPaymentOrder sets its argument to null when nothing matches.
                    if (existingPaymentOrder == null)
                    {
                        coinciAction = TzCoincidenceAction.insert;
                    }
                    else
                    {
                        // The matched order keeps its stored Guid, and that Guid becomes the
                        // parent ID for the re-imported children.
                        paymentOrderID_New = existingPaymentOrder.Guid;
                    }
                }
            }
            //Database actions
            try
            {                
                // Everything written from here on, including the children, belongs to this save
                // point.
                parent.SavePoint(savePointTextToken);
                switch (coinciAction)
                {                    
                    case TzCoincidenceAction.insert:
                        // The access check applies only to local imports; it uses the Add right on
                        // the sales area for customers and the purchase area for every other role.
                        if (parent.IsLocal)
                        {
                            if (TZ_CI.Access(perRole == TzPersonRole.Customer ? TzAccessArea.SalesPaymentOrder : TzAccessArea.PurchasePaymentOrder, TzAccessMethod.Add) == false)
                            {
                                return TzCommandError.error_privileges;
                            }
                        }                        
                        // The order is inserted under its new Guid, and its details are imported
                        // only if that insert succeeded.
                        row_PaymentOrder.Guid = paymentOrderID_New;
                        dbm.DataRow = row_PaymentOrder;
                        idingerr = dbm.dbInsertWithID();
                        if (idingerr == TzCommandError.success)
                        {
                            // A failed detail import leaves its error in idingerr, which sends the
                            // finally block into rollback.
                            idingerr = ImportPaymentOrderDetail(paymentOrderID_New, dt_CurrOrderDetails);
                            if (idingerr != TzCommandError.success)
                            {
                                break;
                            }
                        }
                        break;
                    
                    // The update path checks the Update right on the same area, for local imports
                    // only.
                    case TzCoincidenceAction.update:
                        if (parent.IsLocal)
                        {
                            if (TZ_CI.Access(perRole == TzPersonRole.Customer ? TzAccessArea.SalesPaymentOrder : TzAccessArea.PurchasePaymentOrder, TzAccessMethod.Update) == false)
                            {
                                return TzCommandError.error_privileges;
                            }
                        }
                        // The existing order's children are deleted first, because the update path
                        // re-inserts all of them with fresh Guids.
                        idingerr = DeletePaymentOrder(paymentOrderID_New);
                        if (idingerr == TzCommandError.success)
                        {
                            dbm.DataRow = row_PaymentOrder;
                            // Every column except the primary key is updated; the XOR removes the
                            // ID from the full column set.
                            dbm.UpdFlt = dbm.UpdFlt.All ^ TzPaymentOrderFilter.PaymentOrderID;
                            // The update is aimed at the existing order's Guid, not at the
                            // incoming one.
                            dbm.Criteria.Add(TzPaymentOrderFilter.PaymentOrderID, TzSQLOperator.Equal, paymentOrderID_New);
                            idingerr = dbm.dbUpdate();
                            if (idingerr == TzCommandError.success)
                            {
                                idingerr = ImportPaymentOrderDetail(paymentOrderID_New, dt_CurrOrderDetails);
                            }
                        }                        
                        break;
                }
            }
            catch
            {
                // Any exception in the write steps is turned into an internal error, so the
                // finally block rolls back.
                idingerr = TzCommandError.error_internal;
            }
            finally
            {
                // The order mapping is recorded only after all writes succeeded; a duplicate old
                // Guid makes AddElement fail, which also causes a rollback.
                if (idingerr == TzCommandError.success)
                {
                    // Registering the order in hashPaymentOrders is what lets Import skip this
                    // Guid later and raises the order protocol's counter.
                    idingerr = AddElement(this.paymentOrderErrors, this.hashPaymentOrders, paymentOrderID_Old, paymentOrderID_New);
                }
                if (idingerr != TzCommandError.success)
                {
                    // Rolling back to the named point undoes this order's inserts, updates and
                    // deletes.
                    parent.RollbackPoint(savePointTextToken);
                }
                else
                {
                    // The save point is committed and lastpaymentOrderID is updated only when
                    // every step succeeded.
                    parent.CommitPoint(savePointTextToken);
                    this.lastpaymentOrderID = paymentOrderID_New;
                }
            }
            return idingerr;
        }

        /// <summary>
        /// Writes the detail rows of one order. Each detail is pointed at the order, and its
        /// payment run detail key is translated. The detail is inserted under a new Guid, and then
        /// its transactions are imported under that Guid. The first failure stops the loop and is
        /// returned; an empty table returns success.
        /// </summary>
        private TzCommandError ImportPaymentOrderDetail(Guid paymentOrderID, TzDataTable dt_CurrOrderDetails)
        {
            // The rows are the copies collected in ImportPaymentOrder, so rewriting them leaves
            // the input table untouched.
            foreach (TzDataRow row_drCurrOrderDetail in dt_CurrOrderDetails.Rows)
            {
                // The detail is linked to the new or matched order Guid.
                row_drCurrOrderDetail[TzPaymentOrderDetailFilter.PaymentOrderFID].Value = paymentOrderID;
                // The payment run detail key is read before it is overwritten, because it is the
                // lookup key for the mapping below.
                Guid paymentRunDetailID_Old = row_drCurrOrderDetail[TzPaymentOrderDetailFilter.PaymentRunDetailFID].GuidValue;
                Guid paymentRunDetailID_New = Guid.Empty;
                // A local import maps the key with FindID against the database; a remote import
                // uses the map borrowed from the transaction manager. In both cases a missing
                // mapping fails the detail.
                if (parent.IsLocal)
                {
                    if (parent.FindID(TzTable.TzPaymentRunDetail, paymentRunDetailID_Old, ref paymentRunDetailID_New))
                    {
                        row_drCurrOrderDetail[TzPaymentOrderDetailFilter.PaymentRunDetailFID].Value = paymentRunDetailID_New;
                    }
                    else
                    {
                        return TzCommandError.error_paymentRunDetail_not_found;
                    }
                }
                else
                {
                    if (hashPaymentRuns.ContainsKey(paymentRunDetailID_Old))
                    {
                        row_drCurrOrderDetail[TzPaymentOrderDetailFilter.PaymentRunDetailFID].Value = hashPaymentRuns[paymentRunDetailID_Old];
                    }
                    else
                    {
                        return TzCommandError.error_paymentRunDetail_not_found;
                    }
                }
                //Get PaymentOrderTransactions of actual act
                DataRow[] drCurrOrderTransactions = GetOrderTransactions(row_drCurrOrderDetail.Guid);
                // The transactions have been collected under the old detail Guid, so the detail
                // can now be re-keyed.
                row_drCurrOrderDetail[TzPaymentOrderDetailFilter.PaymentOrderFID].Value = paymentOrderID;
                // Each detail gets a fresh Guid; the transactions are then linked to this value.
                Guid paymentOrderDetailID = Guid.NewGuid();
                row_drCurrOrderDetail.Guid = paymentOrderDetailID;
                dbm.DataRow = row_drCurrOrderDetail;
                // Insert with ID keeps the Guid assigned above instead of letting the database
                // choose one.
                TzCommandError idingerr = dbm.dbInsertWithID();
                if (idingerr != TzCommandError.success)
                {
                    return idingerr;
                }
                // Transactions are written only after their parent detail row exists.
                idingerr = this.ImportPaymentOrderTransactions(paymentOrderDetailID, drCurrOrderTransactions);
                if (idingerr != TzCommandError.success)
                {
                    return idingerr;
                }
                // A null map makes AddElement return success without touching the detail protocol.
                idingerr = AddElement(this.paymentOrderDetailErrors, null, null, null);
                if (idingerr != TzCommandError.success)
                {
                    return idingerr;
                }
            }                
            return TzCommandError.success;
        }

        /// <summary>
        /// Writes the transactions of one detail. Each transaction's invoice links are selected by
        /// its old Guid, then it is re-parented and re-keyed, inserted, and followed by its invoice
        /// links. The loop stops at the first error, and an empty array returns success.
        /// </summary>
        private TzCommandError ImportPaymentOrderTransactions(Guid paymentOrderDetailID, DataRow[] drPaymentOrderTransactions)
        {
            foreach (DataRow drPaymentOrderTransaction in drPaymentOrderTransactions)
            {
                TzDataRow row_drPaymentOrderTransaction = new TzDataRow(drPaymentOrderTransaction);
                // The invoice links must be selected before the Guid is replaced, because they
                // still reference the old transaction Guid.
                DataRow[] drCurrOrderInvoices = GetOrderInvoices(row_drPaymentOrderTransaction.Guid);
                // The transaction is linked to the detail Guid just generated by the caller.
                row_drPaymentOrderTransaction[TzPaymentOrderTransactionFilter.PaymentOrderDetailFID].Value = paymentOrderDetailID;
                Guid paymentOrderTransactionID = Guid.NewGuid();
                row_drPaymentOrderTransaction.Guid = paymentOrderTransactionID;
                dbm.DataRow = row_drPaymentOrderTransaction;
                // Inserted with its explicit new Guid, so that the invoice links can reference it.
                TzCommandError idingerr = dbm.dbInsertWithID();
                if (idingerr != TzCommandError.success)
                {
                    return idingerr;
                }
                idingerr = ImportPaymentOrderInvoices(paymentOrderTransactionID, drCurrOrderInvoices);
                if (idingerr != TzCommandError.success)
                {
                    return idingerr;
                }
                idingerr = this.AddElement(this.paymentOrderTransactionErrors, null, null, null);
                if (idingerr != TzCommandError.success)
                {
                    return idingerr;
                }
            }
            return TzCommandError.success;
        }

        /// <summary>
        /// Writes the invoice links of one transaction. Each link's invoice key is translated, the
        /// link is pointed at the new transaction, and it is inserted. The links keep no Guid of
        /// their own, so a plain insert is used.
        /// </summary>
        private TzCommandError ImportPaymentOrderInvoices(Guid paymentOrderTransactionID, DataRow[] drPaymentOrderInvoices)
        {
            foreach (DataRow drPaymentOrderInvoice in drPaymentOrderInvoices)
            {
                TzDataRow row_drPaymentOrderInvoice = new TzDataRow(drPaymentOrderInvoice);
                // The incoming invoice ID is the lookup key for the translation below.
                Guid invoiceID_Old = row_drPaymentOrderInvoice[TzPaymentOrderInvoiceFilter.InvoiceFID].GuidValue;
                Guid invoiceID_New = Guid.Empty;
                // A local import maps the invoice with FindID; a remote import uses the invoice
                // map from the transaction manager. An unmapped invoice fails with invoice not
                // found.
                if (parent.IsLocal)
                {
                    if (parent.FindID(TzTable.TzInvoice, invoiceID_Old, ref invoiceID_New))
                    {
                        row_drPaymentOrderInvoice[TzPaymentOrderInvoiceFilter.InvoiceFID].Value = invoiceID_New;
                    }
                    else
                    {
                        return TzCommandError.error_invoice_not_found;
                    }
                }
                else
                {
                    if (hashInvoices.ContainsKey(invoiceID_Old))
                    {
                        row_drPaymentOrderInvoice[TzPaymentOrderInvoiceFilter.InvoiceFID].Value = hashInvoices[invoiceID_Old];
                    }
                    else
                    {
                        return TzCommandError.error_invoice_not_found;
                    }
                }                
                // The link is pointed at the transaction's new Guid.
                row_drPaymentOrderInvoice[TzPaymentOrderInvoiceFilter.PaymentOrderTransactionFID].Value = paymentOrderTransactionID;
                dbm.DataRow = row_drPaymentOrderInvoice;
                // Unlike the other levels, no ID is assigned before the insert.
                TzCommandError idingerr = dbm.dbInsert();
                if (idingerr != TzCommandError.success)
                {
                    return idingerr;
                }
                idingerr = AddElement(this.paymentOrderInvoiceErrors, null, null, null);
                if (idingerr != TzCommandError.success)
                {
                    return idingerr;
                }
            }
            return TzCommandError.success;
        }

        /// <summary>
        /// Removes the whole child tree of a stored order, innermost level first: invoice links,
        /// then transactions, then details. The order row itself stays, for the update that
        /// follows. The first failing delete is returned.
        /// </summary>
        private TzCommandError DeletePaymentOrder(Guid paymentOrderID_New)
        {
            TzCommandError idingerr = TzCommandError.success;
            //Delete PaymentOrderInvoice
            dbm.Table = TzTable.TzPaymentOrderInvoice;
            // Invoice links are matched through their foreign filter on the order ID.
            dbm.Criteria.Add(TzPaymentOrderInvoiceFrnFilter.PaymentOrderFID, TzSQLOperator.Equal, paymentOrderID_New);
            if ((idingerr = dbm.dbDelete()) != TzCommandError.success)
            {
                return idingerr;
            }
            //Delete PaymentOrderTransaction
            dbm.Table = TzTable.TzPaymentOrderTransaction;
            // Transactions are matched through their foreign filter on the order ID.
            dbm.Criteria.Add(TzPaymentOrderTransactionFrnFilter.PaymentOrderFID, TzSQLOperator.Equal, paymentOrderID_New);
            if ((idingerr = dbm.dbDelete()) != TzCommandError.success)
            {
                return idingerr;
            }
            //Delete PaymentOrderDetail
            dbm.Table = TzTable.TzPaymentOrderDetail;
            // Details are matched directly on their order foreign key.
            dbm.Criteria.Add(TzPaymentOrderDetailFilter.PaymentOrderFID, TzSQLOperator.Equal, paymentOrderID_New);
            if ((idingerr = dbm.dbDelete()) != TzCommandError.success)
            {
                return idingerr;
            }
            return TzCommandError.success;
        }

        /// <summary>
        /// Derives the person role from the order type's attribute. Creditor is preset, so the out
        /// value is defined even on failure; a type without the attribute is rejected as not
        /// allowed.
        /// </summary>
        private TzCommandError GetPersonRole(TzDataRow row_PaymentOrder, out TzPersonRole personRole)
        {
            personRole = TzPersonRole.Creditor;
            // The stored integer is cast to the order type enum, and the role attribute is read
            // from that enum value.
            TzPersonRoleAttribute persRolAttr = TzAttributProvider.GetAttribute<TzPersonRoleAttribute>((TzPaymentOrderType)row_PaymentOrder[TzPaymentOrderFilter.PaymentOrderTypeEnum].IntValue);
            if (persRolAttr == null)
            {
                return TzCommandError.error_paymentOrderType_not_allowed;
            }
            personRole = persRolAttr.PersonRole;
            return TzCommandError.success;
        }

        /// <summary>
        /// Finds a stored order of the given client that matches the incoming row on document date,
        /// external document number and order type. On return, the ref argument holds the first
        /// match or null. A select error is returned unchanged and leaves the argument as passed
        /// in.
        /// </summary>
        private TzCommandError FindPaymentOrder(Int32 clientFID, ref TzDataRow paymentOrder)
        {
            TzCommandError idingerr = TzCommandError.success;
            dbm.Table = TzTable.TzPaymentOrder;
            // All columns are selected, so that the returned row can serve as the existing order.
            dbm.SelFlt = dbm.SelFlt.All;
            // The three criteria are read from the passed row before it is overwritten.
            dbm.Criteria.Add(TzPaymentOrderFilter.DocDate, TzSQLOperator.Equal, paymentOrder[TzPaymentOrderFilter.DocDate].Value);
            dbm.Criteria.Add(TzPaymentOrderFilter.DocNoExternal, TzSQLOperator.Equal, paymentOrder[TzPaymentOrderFilter.DocNoExternal].Value);
            dbm.Criteria.Add(TzPaymentOrderFilter.PaymentOrderTypeEnum, TzSQLOperator.Equal, paymentOrder[TzPaymentOrderFilter.PaymentOrderTypeEnum].Value);
            dbm.Criteria.Add(TzPaymentOrderFrnFilter.ClientFID, TzSQLOperator.Equal, clientFID);
            TzDataTable dt_paymentOrders = null;
            if ((idingerr = dbm.dbSelect(out dt_paymentOrders)) != TzCommandError.success)
            {
                return idingerr;
            }
            // The argument is cleared first, so any outcome other than a match leaves it null.
            paymentOrder = null;
            if (dt_paymentOrders.Rows.Count > 0)
            {
                paymentOrder = dt_paymentOrders.Rows[0];
            }
            else
            {
                paymentOrder = null;
            }
            return idingerr;
        }

        /// <summary>
        /// Selects the input details that belong to one order Guid, using a DataTable filter
        /// expression on the column's short name. An absent input table yields an empty array.
        /// </summary>
        private DataRow[] GetOrderDetails(Guid paymentOrderFID)
        {
            if (this.dt_PaymentOrderDetail != null)
            {
                // The Guid is written as a quoted string literal in the filter, and only current
                // rows are considered.
                return this.dt_PaymentOrderDetail.Select(TzAttributProvider.GetShortName(TzPaymentOrderDetailFilter.PaymentOrderFID) + " = '" + paymentOrderFID + "'", "", DataViewRowState.CurrentRows);
            }
            //else
            return new DataRow[] { };
        }

        /// <summary>
        /// Selects the input transactions of one detail Guid in the same way; an absent table gives
        /// an empty array.
        /// </summary>
        private DataRow[] GetOrderTransactions(Guid paymentOrderDetailFID)
        {
            if (this.dt_PaymentOrderTransaction != null)
            {
                return this.dt_PaymentOrderTransaction.Select(TzAttributProvider.GetShortName(TzPaymentOrderTransactionFilter.PaymentOrderDetailFID) + " = '" + paymentOrderDetailFID + "'", "", DataViewRowState.CurrentRows);
            }
            //else
            return new DataRow[] { };
        }

        /// <summary>
        /// Selects the input invoice links of one transaction Guid in the same way.
        /// </summary>
        private DataRow[] GetOrderInvoices(Guid paymentOrderTransactionFID)
        {
            if (this.dt_PaymentOrderInvoice != null)
            {
                return this.dt_PaymentOrderInvoice.Select(TzAttributProvider.GetShortName(TzPaymentOrderInvoiceFilter.PaymentOrderTransactionFID) + " = '" + paymentOrderTransactionFID + "'", "", DataViewRowState.CurrentRows);
            }
            //else
            return new DataRow[] { };
        }

        /// <summary>
        /// Records an old-to-new ID pair and counts it in the protocol. With a null map the call
        /// does nothing and returns success.
        /// </summary>
        private TzCommandError AddElement(TzErrorProtocol errProtocol, Hashtable hash, object oldID, object newID)
        {
            TzCommandError error = TzCommandError.success;
            // Only the order level passes a map, so only its protocol counter is raised here.
            if (hash != null)
            {
                try
                {
                    // Hashtable.Add throws on a key that is already present, so a second import of
                    // the same old ID fails; the counter is raised only after a successful add.
                    hash.Add(oldID, newID);
                    errProtocol.counter++;
                }
                catch (Exception)
                {
                    // Any exception from the add, such as a duplicate or a null key, is reported
                    // as error_place_filter.
                    return TzCommandError.error_place_filter;
                }
            }
            return error;
        }
    }
}
