/*
 * Handles a client's payment orders: creating them, turning bank status reports into stored order,
 * detail and transaction states, setting a state by hand, reading orders for sync, and deleting
 * them. Each method reads the client's in-dataset and returns the first TzCommandError that is not
 * OK. SetOrderState, GetSyncOrders and DeletePaymentOrder look up each order's type, map it to a
 * debtor or creditor role, and require the matching right on ZAHLUNGEN or ZAHLUNGSAUFTRAEGE.
 * States flow downward: the order state is copied to its details and then to their transactions,
 * unless the report gives finer status data that overrides it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.Linq;
using System.Runtime.InteropServices;
using System.Web;

using ZALVILIX;

using IxtaVik;

namespace JalraRex
{
    internal partial class OnPayment : SQLTransaction
    {
        /// <summary>
        /// Creates a payment order in two steps. SavePaymentOrder stores it and returns its ID,
        /// then GeneratePaymentOrder runs for that ID. The generate step runs only if saving
        /// returned OK, and its result is what the caller gets.
        /// </summary>
        internal static TzCommandError CreatePaymentOrder(DataSet ds_in, DataSet ds_out, TzNetClient TZ_CI)
        {
            TzCommandError tzError = TzCommandError.OK;

            Guid paymentOrderID;

            tzError = SavePaymentOrder(TZ_CI, out paymentOrderID);
            if (tzError != TzCommandError.OK) return tzError;

            string manager;
            // Reached only after a successful save, so paymentOrderID is always set here.
            tzError = GeneratePaymentOrder(TZ_CI, paymentOrderID, out manager);

            return tzError;
        }

        /// <summary>
        /// Synchronisiert Zahlungsaufträge.
        /// Verarbeitet die übergebenen Statusdateien und aktualisiert den Status in der Datenbank
        /// </summary>
        /// <param name="TZ_CI">TZ_CI</param>
        /// <returns>TzCommandError.OK</returns>
        internal static TzCommandError SyncPaymentOrder(TzNetClient TZ_CI)
        {
            // The input must hold a DocumentManager table whose manager column carries each status
            // document as a string. Without it the method stops before any access check.
            TzCommandError tzError = CheckOnInputValues(TZ_CI.ds_in, tableName: "DocumentManager", ShowErrorBox: -1, "manager", "System.String", -1);
            if (tzError != TzCommandError.OK)
                return tzError;

            // Syncing changes order states, so update rights on payment orders are needed up
            // front, whatever the order type.
            if (!TZ_CI.Access(TzAccessArea.ZAHLUNGSAUFTRAEGE, TzAccessMethod.UPDATE))
                return TzCommandError.NO_RIGHTS;

            TzDBManager db = new TzDBManager(TZ_CI);
            // Groups status reports by original message ID, so several files that answer the same
            // order are merged and imported once.
            Dictionary<string, pain_002_001Manager> OrderManager = new Dictionary<string, pain_002_001Manager>();
            foreach (DataRow row in TZ_CI.ds_in.Tables["DocumentManager"].Rows)
            {
                // Each string is parsed into a document manager. Rows that do not yield a
                // pain_002_001Manager are skipped without error.
                ZALVILIX.DocumentManager manager = XmlDocumentManager.CreateXmlDocumentManger(row["manager"].ToString());
                if (manager is pain_002_001Manager)
                {
                    pain_002_001Manager payment = manager as pain_002_001Manager;
                    // States are normalised before merging, so a merged report holds states that
                    // are already fixed.
                    TzPaymentOrderHelper.FixStates(payment);
                    // The first report for a message ID becomes the entry, and later ones are
                    // merged into it. Example: three files for one ID give one entry and one
                    // import.
                    if (OrderManager.ContainsKey(payment.GroupInformation.OrgnlMsgId))
                        OrderManager[payment.GroupInformation.OrgnlMsgId].Merge(payment);
                    else
                        OrderManager.Add(payment.GroupInformation.OrgnlMsgId, payment);
                }                
            }
            foreach (var manager in OrderManager.Values)
            {
                // A fresh dataset per report. It stays empty, and nothing is imported, when the ID
                // cannot be parsed or no matching order exists.
                DataSet inDs = new DataSet();
                int number;
                DateTime date;
                // The order number and date are extracted from the original message ID. If
                // extraction fails the report is ignored.
                if (TzPaymentOrderHelper.ExtractOrderNumAndDate(manager.GroupInformation.OrgnlMsgId, out number, out date))
                {
                    db.Table = TzTable.PaymentOrder;
                    db.SelFlt = db.SelFlt.All;
                    db.Criteria.Add(TzPaymentOrderFilter.Number, TzSQLOperator.EqualTo, number);
                    db.Criteria.Add(TzPaymentOrderFilter.Date, TzSQLOperator.EqualTo, date);
                    // Only orders of type 5 or 6 that belong to the current client are matched.
                    db.Criteria.Add(TzPaymentOrderFilter.Type, TzSQLOperator.InList, new List<int>() { 5, 6 });
                    db.Criteria.Add(TzPaymentOrderFrnFilter.Freelancer, TzSQLOperator.EqualTo, TZ_CI.ClientID);
                    TzDataTable orders;
                    tzError = db.dbSelect(out orders);
                    if (tzError != TzCommandError.OK) return tzError;

                    // Only the first matching row is updated. With no match the report is dropped.
                    if (orders.Rows.Count > 0)
                    {
                        TzDataRow order = orders.Rows[0];
                        // The group status, stored as its integer value, becomes the order state,
                        // and its reason becomes the state message.
                        order[TzPaymentOrderFilter.OrderState].Value = (int)manager.GroupInformation.GrpSts;
                        order[TzPaymentOrderFilter.OrderStateMessage].Value = manager.GroupInformation.StatusReason;
                        // Details, transactions and invoices are loaded in full so they can be
                        // changed in memory and passed back through the import. The invoices are
                        // only passed along unchanged.
                        db.Table = TzTable.PaymentOrderDetail;
                        db.SelFlt = db.SelFlt.All;
                        db.Criteria.Add(TzPaymentOrderDetailFilter.ParentID, TzSQLOperator.EqualTo, order.Guid);
                        TzDataTable orderDetails;
                        tzError = db.dbSelect(out orderDetails);
                        if (tzError != TzCommandError.OK) return tzError;
                        db.Table = TzTable.PaymentOrderTransaction;
                        db.SelFlt = db.SelFlt.All;
                        // Transactions are filtered through a foreign-key filter on the parent
                        // order, not on their own parent detail column.
                        db.Criteria.Add(TzPaymentOrderTransactionFrnFilter.ParentID, TzSQLOperator.EqualTo, order.Guid);
                        TzDataTable orderDetailTransactions;
                        tzError = db.dbSelect(out orderDetailTransactions);
                        if (tzError != TzCommandError.OK) return tzError;
                        db.Table = TzTable.PaymentOrderInvoise;
                        db.SelFlt = db.SelFlt.All;
                        db.Criteria.Add(TzPaymentOrderInvoiceFrnFilter.PaymentOrderFID, TzSQLOperator.EqualTo, order.Guid);
                        TzDataTable orderInvoices;
                        tzError = db.dbSelect(out orderInvoices);
                        if (tzError != TzCommandError.OK) return tzError;
                        // A report with no payment-level data, or one with a global group status,
                        // first stamps every detail and transaction. It uses the global status if
                        // set, and otherwise the order state just written. Example: with no
                        // payment infos and no global status, GrpSts is copied down to all rows.
                        if (manager.PaymentsInformation.Count == 0 || manager.GroupInformation.GlobalGrpSts.HasValue)
                        {
                            foreach (TzDataRow row in orderDetails.Rows)
                                row[TzPaymentOrderDetailFilter.State].Value = manager.GroupInformation.GlobalGrpSts.HasValue ? (object)(int)manager.GroupInformation.GlobalGrpSts.Value : order[TzPaymentOrderFilter.OrderState].Value;
                            foreach (TzDataRow row in orderDetailTransactions.Rows)
                                row[TzPaymentOrderTransactionFilter.State].Value = manager.GroupInformation.GlobalGrpSts.HasValue ? (object)(int)manager.GroupInformation.GlobalGrpSts.Value : order[TzPaymentOrderFilter.OrderState].Value;
                        }
                        // Payment-level data refines states per detail and transaction. If a
                        // global status was also set, the blanket values above are overwritten
                        // only for the rows that match.
                        if (manager.PaymentsInformation.Count > 0)
                        {
                            // Keys are built by the helper from the order number, date and
                            // position numbers, so they can be compared with the original IDs in
                            // the report.
                            Dictionary<string, TzDataRow> TzOrderDetailDictionary = new Dictionary<string, TzDataRow>();
                            Dictionary<string, TzDataRow> TzOrderDetailTranactionDictionary = new Dictionary<string, TzDataRow>();
                            foreach (TzDataRow orderDetail in orderDetails.Rows)
                            {
                                string orderDetailID = TzPaymentOrderHelper.GetOrderDetailID(order[TzPaymentOrderFilter.Number].IntValue, order[TzPaymentOrderFilter.Date].DateTimeValue, orderDetail[TzPaymentOrderDetailFilter.PositionNumber].IntValue);
                                // Dictionary.Add throws on a repeated key, so detail position
                                // numbers must be unique per order, and transaction position
                                // numbers unique per detail.
                                TzOrderDetailDictionary.Add(orderDetailID, orderDetail);
                                // Every transaction is scanned once for every detail to find its
                                // parent, so the cost grows with details times transactions.
                                foreach (TzDataRow orderDetailTransaction in orderDetailTransactions.Rows)
                                {
                                    if (orderDetailTransaction[TzPaymentOrderTransactionFilter.ParentID].GuidValue == orderDetail.Guid)
                                    {
                                        string orderDetailTransactionID = TzPaymentOrderHelper.GetOrderTransactionID(
                                            order[TzPaymentOrderFilter.Number].IntValue,
                                            order[TzPaymentOrderFilter.Date].DateTimeValue, 
                                            orderDetail[TzPaymentOrderDetailFilter.PositionNumber].IntValue,
                                            orderDetailTransaction[TzPaymentOrderTransactionFilter.PositionNumber].IntValue);
                                        TzOrderDetailTranactionDictionary.Add(orderDetailTransactionID, orderDetailTransaction);
                                    }
                                }
                            }
                            foreach (IOriginalPaymentInformation orderDetail in manager.PaymentsInformation)
                            {
                                // Payment infos with no ID, or with an ID that matches no detail
                                // of this order, are ignored.
                                if (orderDetail.OrgnlPmtInfId != null && TzOrderDetailDictionary.ContainsKey(orderDetail.OrgnlPmtInfId))
                                {
                                    TzDataRow tzOrderDetail = TzOrderDetailDictionary[orderDetail.OrgnlPmtInfId];
                                    tzOrderDetail[TzPaymentOrderDetailFilter.State].Value = (int)orderDetail.PmtInfSts;
                                    tzOrderDetail[TzPaymentOrderDetailFilter.StateMessage].Value = orderDetail.StatusReason;
                                    // With no transaction-level data, the detail's new state is
                                    // copied to all of its transactions.
                                    if (orderDetail.TxInfAndSts.Count == 0)
                                    {
                                        foreach (TzDataRow tzOrderDetailTransaction in orderDetailTransactions.Rows)
                                        {
                                            if (tzOrderDetailTransaction[TzPaymentOrderTransactionFilter.ParentID].GuidValue == tzOrderDetail.Guid)
                                                tzOrderDetailTransaction[TzPaymentOrderTransactionFilter.State].Value = tzOrderDetail[TzPaymentOrderDetailFilter.State].Value;
                                        }
                                    }
                                    else // set state to all transactions to pending
                                    {
                                        // With transaction data, all transactions of the detail
                                        // first fall back to PendingProcessing. Transactions the
                                        // report does not name therefore end up pending instead of
                                        // keeping an older state.
                                        foreach (TzDataRow tzOrderDetailTransaction in orderDetailTransactions.Rows)
                                        {
                                            if (tzOrderDetailTransaction[TzPaymentOrderTransactionFilter.ParentID].GuidValue == tzOrderDetail.Guid)
                                                tzOrderDetailTransaction[TzPaymentOrderTransactionFilter.State].Value = (int)TransactionStatusCode.PendingProcessing;
                                        }                                       
                                        foreach (IPaymentDetailInformation transactionData in orderDetail.TxInfAndSts)
                                        {
                                            // Report transactions are looked up among all of the
                                            // order's transactions, not only those of the current
                                            // detail. Null or unknown IDs are skipped.
                                            if (transactionData.OrgnlEndToEndId != null && TzOrderDetailTranactionDictionary.ContainsKey(transactionData.OrgnlEndToEndId))
                                            {
                                                TzDataRow tzOrderDetailTransaction = TzOrderDetailTranactionDictionary[transactionData.OrgnlEndToEndId];
                                                tzOrderDetailTransaction[TzPaymentOrderTransactionFilter.State].Value = (int)transactionData.TxSts;
                                                tzOrderDetailTransaction[TzPaymentOrderTransactionFilter.StateMessage].Value = transactionData.StatusReason;
                                            }

                                        }
                                    }                                    
                                }
                            }
                        }
                        // All four tables go into one dataset so the import receives the order,
                        // its details, transactions and invoices together.
                        orders.AppendToDataSet(inDs);
                        orderDetails.AppendToDataSet(inDs);
                        orderDetailTransactions.AppendToDataSet(inDs);
                        orderInvoices.AppendToDataSet(inDs);
                    }
                }
                // Each report is imported on its own. An import error returns at once, and the
                // remaining reports are not processed.
                if (inDs.Tables.Count > 0)
                {
                    // The import runs as PAYMENT_ORDER_SYNC with an empty filter on the
                    // PaymentOrder table and takes the updated rows from inDs.
                    TzDataManager syncImport = new TzDataManager(TZ_CI, true);
                    tzError = syncImport.Import(TzImportKind.PAYMENT_ORDER_SYNC, TzFilter.EmptyFilter | TzTable.PaymentOrder, inDs);
                    if (tzError != TzCommandError.OK) return tzError;
                }

            }
            return TzCommandError.OK;
        }

        /// <summary>
        /// Hält die Funktionalität zur Änderung des Status eines Zahlungsauftrags vor.
        /// </summary>
        /// <param name="TZ_CI">TZ_CI</param>
        /// <returns>TzCommandError.OK</returns>
        internal static TzCommandError SetOrderState(TzNetClient TZ_CI)
        {
            // Each input row needs the order ID, the new state as an integer and a bank message
            // string.
            TzCommandError tzError = CheckOnInputValues(TZ_CI.ds_in, tableName: "PaymentOrder", ShowErrorBox: -1, "paymentOrderID", "System.Guid", "state", "System.Int32", "bankMessage", "System.String", -1);
            if (tzError != TzCommandError.OK)
                return tzError;
            TzDataTable orders = new TzDataTable(TZ_CI.GetDataTableIn(TzTable.PaymentOrder));
            TzDBManager db = new TzDBManager(TZ_CI);

            // Rows are handled one by one. An error on any row returns at once, and later rows are
            // not processed.
            foreach (TzDataRow row in orders.Rows)
            {
                db.Table = TzTable.PaymentOrder;
                // Only the order type is read, and only for orders of the current client. A
                // foreign or unknown ID yields DATASET_EMPTY.
                db.SelFlt = db.SelFlt.Empty | TzPaymentOrderFilter.Type;
                db.Criteria.Add(TzPaymentOrderFrnFilter.Freelancer, TzSQLOperator.EqualTo, TZ_CI.ClientID);
                db.Criteria.Add(TzPaymentOrderFilter.ID, TzSQLOperator.EqualTo, row.Guid);

                TzDataTable dbOrder;
                tzError = db.dbSelect(out dbOrder);
                if (tzError != TzCommandError.OK) return tzError;
                if (dbOrder.Rows.Count == 0) return TzCommandError.DATASET_EMPTY;

                // The order type carries a person-role attribute. Debtor orders need update rights
                // on ZAHLUNGEN and creditor orders on ZAHLUNGSAUFTRAEGE; any other role is
                // rejected as Undefined.
                TzPersonRole role = TzAttributProvider.GetAttribute<TzPersonRoleAttribute>((TzPaymentOrderType)dbOrder.Rows[0][TzPaymentOrderFilter.Type].IntValue).PersonRole;
                if (role == TzPersonRole.Debitor)
                {
                    if (!TZ_CI.Access(TzAccessArea.ZAHLUNGEN, TzAccessMethod.UPDATE))
                        return TzCommandError.NO_RIGHTS;
                }
                else if (role == TzPersonRole.Creditor)
                {
                    if (!TZ_CI.Access(TzAccessArea.ZAHLUNGSAUFTRAEGE, TzAccessMethod.UPDATE))
                        return TzCommandError.NO_RIGHTS;
                }
                else
                    return TzCommandError.Undefined;

                // State and trimmed message are taken from the input row and reused below for
                // details and transactions.
                int state = row[TzPaymentOrderFilter.OrderState].IntValue;
                string stateString = row[TzPaymentOrderFilter.OrderStateMessage].StringTrimValue;
                // The input row itself serves as the data row for all three updates. The update
                // filter decides which of its columns are written.
                db.DataRow = row;
                db.UpdFlt = db.UpdFlt.Empty | TzPaymentOrderFilter.OrderState | TzPaymentOrderFilter.OrderStateMessage;
                // State -2 marks a withdrawn order, so the cancel date is set to the local time
                // and added to the written columns.
                if (state == -2) // zurückgezogen (cancel)
                {
                    db.DataRow[TzPaymentOrderFilter.OrderDataDateCancel].Value = DateTime.Now;
                    db.UpdFlt |= TzPaymentOrderFilter.OrderDataDateCancel;
                }
                db.Criteria.Add(TzPaymentOrderFilter.ID, TzSQLOperator.EqualTo, row.Guid);
                tzError = db.dbUpdate();
                if (tzError != TzCommandError.OK) return tzError;

                db.Table = TzTable.PaymentOrderDetail;
                // The same row gets the detail state columns. With ParentID as the criterion,
                // every detail of the order receives the order's state and message.
                db.DataRow[TzPaymentOrderDetailFilter.State].Value = state;
                db.DataRow[TzPaymentOrderDetailFilter.StateMessage].Value = stateString;
                db.UpdFlt = db.UpdFlt.Empty | TzPaymentOrderDetailFilter.State | TzPaymentOrderDetailFilter.StateMessage;

                db.Criteria.Add(TzPaymentOrderDetailFilter.ParentID, TzSQLOperator.EqualTo, row.Guid);
                tzError = db.dbUpdate();
                if (tzError != TzCommandError.OK) return tzError;

                db.Table = TzTable.PaymentOrderTransaction;
                // Transactions are reached through a foreign-key filter on the parent. Their
                // numbers are therefore read first, and the update then targets that list of
                // numbers.
                db.SelFlt = db.SelFlt.Empty | TzPaymentOrderTransactionFilter.Nr;
                db.Criteria.Add(TzPaymentOrderTransactionFrnFilter.ParentID, TzSQLOperator.EqualTo, row.Guid);
                DataTable idValues;
                tzError = db.dbSelect(out idValues);
                if (tzError != TzCommandError.OK) return tzError;

                db.Table = TzTable.PaymentOrderTransaction;
                db.DataRow[TzPaymentOrderTransactionFilter.State].Value = state;
                db.DataRow[TzPaymentOrderTransactionFilter.StateMessage].Value = stateString;
                db.UpdFlt = db.UpdFlt.Empty | TzPaymentOrderTransactionFilter.State | TzPaymentOrderTransactionFilter.StateMessage;

                db.Criteria.Add(TzPaymentOrderTransactionFilter.Nr, TzSQLOperator.InList, TableColumnToArray(idValues, TzPaymentOrderTransactionFilter.Nr));
                tzError = db.dbUpdate();
                if (tzError != TzCommandError.OK) return tzError;
            }
            // OK when every row was updated, and also when the input table had no rows.
            return tzError;
        }

        /// <summary>
        /// Liest die Zahlungsaufträge für die Synchronisation von der Datenbank
        /// </summary>
        /// <param name="TZ_CI">TZ_CI</param>
        /// <returns>TzCommandError.OK</returns>
        internal static TzCommandError GetSyncOrders(TzNetClient TZ_CI)
        {
            TzCommandError tzError = TzCommandError.OK;
            ArrayList idValues = null;
            // The ID table is optional. If the check fails, its error is discarded and idValues
            // stays null.
            tzError = CheckOnInputValues(TZ_CI.ds_in, tableName: "PaymentOrder", ShowErrorBox: -1, "paymentOrderID", "System.Guid");
            if (tzError == TzCommandError.OK)
                idValues = TableColumnToArray(TZ_CI.ds_in.Tables["PaymentOrder"], TzPaymentOrderFilter.ID);

            TzDBManager db = new TzDBManager(TZ_CI);

            db.Table = TzTable.PaymentOrder;
            db.SelFlt = db.SelFlt.All;
            // Orders are always limited to the current fiscal year.
            db.Criteria.Add(TzPaymentOrderFilter.FiscalYearID, TzSQLOperator.EqualTo, TZ_CI.FiscalYearID);
            // With IDs, only those orders are read. Without them, all active orders whose state is
            // not -1 are read.
            if (idValues != null && idValues.Count > 0)
                db.Criteria.Add(TzPaymentOrderFilter.ID, TzSQLOperator.InList, idValues);
            else
            {
                db.Criteria.Add(TzPaymentOrderFrnFilter.Active, TzSQLOperator.EqualTo, 1);
                db.Criteria.Add(TzPaymentOrderFilter.OrderState, TzSQLOperator.NotEqualTo, -1);
            }

            DataTable orders;
            tzError = db.dbSelect(out orders);

            if (tzError != TzCommandError.OK) return tzError;

            List<Guid> orderIDs = new List<Guid>();

            // Each order's role decides which read right is needed. A single missing right aborts
            // the whole read, not just that order.
            foreach (DataRow row in orders.Rows)
            {
                TzDataRow order = new TzDataRow(row);
                TzPersonRole role = TzAttributProvider.GetAttribute<TzPersonRoleAttribute>((TzPaymentOrderType)order[TzPaymentOrderFilter.Type].IntValue).PersonRole;
                if (role == TzPersonRole.Debitor)
                {
                    if (!TZ_CI.Access(TzAccessArea.ZAHLUNGEN, TzAccessMethod.READ))
                        return TzCommandError.NO_RIGHTS;
                }
                else if (role == TzPersonRole.Creditor)
                {
                    if (!TZ_CI.Access(TzAccessArea.ZAHLUNGSAUFTRAEGE, TzAccessMethod.READ))
                        return TzCommandError.NO_RIGHTS;
                }
                else
                    return TzCommandError.Undefined;

                orderIDs.Add(order.Guid);
            }

            DataTable dtOrderDetails = null;

            // One query fetches ParentID plus the bank connection from a foreign table for all the
            // orders at once.
            db.Table = TzTable.PaymentOrderDetail;
            db.SelFlt = db.SelFlt.Empty | TzPaymentOrderDetailFilter.ParentID;
            db.FrnFlt = db.FrnFlt.Empty | TzPaymentOrderDetailFrnFilter.DC_BankConnectionSettings;
            db.Criteria.Add(TzPaymentOrderDetailFilter.ParentID, TzSQLOperator.InList, orderIDs);
            tzError = db.dbSelect(out dtOrderDetails);

            if (tzError != TzCommandError.OK) return tzError;

            TzDataTable syncOrders = new TzDataTable(orders);

            foreach (TzDataRow order in syncOrders.Rows)
            {
                // The order's bank connection is taken from its first detail. Orders with no
                // details keep their existing value.
                DataRow[] orderDetails = dtOrderDetails.Select(String.Format("paymentOrderFID = '{0}'", order.Guid));
                if (orderDetails.Length > 0)
                    order[TzPaymentOrderFrnFilter.BankConnectionSettingsFID].Value = orderDetails[0]["bankConnectionSettingsFID"];
            }
            // The orders, with all their columns plus the bank connection, are returned as the out
            // table.
            TZ_CI.AddOutTable(syncOrders);
            return TzCommandError.OK;
        }

        /// <summary>
        /// Deletes each listed order with its invoices, transactions and details, after checking
        /// ownership, rights and bank statements.
        /// </summary>
        internal static TzCommandError DeletePaymentOrder(TzNetClient TZ_CI)
        {
            TzCommandError tzError = CheckOnInputValues(TZ_CI.ds_in, tableName: "PaymentOrder", ShowErrorBox: -1, "paymentOrderID", "System.Guid");
            if (tzError != TzCommandError.OK)
                return tzError;

            TzDataTable paymentOrders = new TzDataTable(TZ_CI.ds_in.Tables["PaymentOrder"]);
            foreach (TzDataRow row in paymentOrders.Rows)
            {
                Guid paymentOrderID = row.Guid;
                TzDBManager db = new TzDBManager(TZ_CI);
                db.Table = TzTable.PaymentOrder;
                db.SelFlt = db.SelFlt.Empty | TzPaymentOrderFilter.Type;
                db.Criteria.Add(TzPaymentOrderFrnFilter.Freelancer, TzSQLOperator.EqualTo, TZ_CI.ClientID);
                db.Criteria.Add(TzPaymentOrderFilter.ID, TzSQLOperator.EqualTo, paymentOrderID);

                TzDataTable dbOrder;
                tzError = db.dbSelect(out dbOrder);
                if (tzError != TzCommandError.OK) return tzError;
                if (dbOrder.Rows.Count == 0) return TzCommandError.DATASET_EMPTY;

                TzPersonRole role = TzAttributProvider.GetAttribute<TzPersonRoleAttribute>((TzPaymentOrderType)dbOrder.Rows[0][TzPaymentOrderFilter.Type].IntValue).PersonRole;
                if (role == TzPersonRole.Debitor)
                {
                    if (!TZ_CI.Access(TzAccessArea.ZAHLUNGEN, TzAccessMethod.DELETE))
                        return TzCommandError.NO_RIGHTS;
                }
                else if (role == TzPersonRole.Creditor)
                {
                    if (!TZ_CI.Access(TzAccessArea.ZAHLUNGSAUFTRAEGE, TzAccessMethod.DELETE))
                        return TzCommandError.NO_RIGHTS;
                }
                else
                    return TzCommandError.Undefined;

                // Details already linked to a bank statement block the deletion. A count above
                // zero returns StatementAlreadyExists before anything of this order is deleted.
                db.Table = TzTable.PaymentOrderDetail; // check on active bank statements
                db.Criteria.Add(TzPaymentOrderDetailFilter.ParentID, TzSQLOperator.EqualTo, paymentOrderID);
                db.Criteria.Add(TzPaymentOrderDetailFrnFilter.DC_BankStatment, TzSQLOperator.EqualTo, 1);
                int numBankStatements;
                tzError = db.dbCount(out numBankStatements);
                if (tzError != TzCommandError.OK) return tzError;
                if (numBankStatements > 0) return TzCommandError.StatementAlreadyExists;

                // The order row is deleted first, then its invoices, transactions and details. An
                // error at any step returns at once, skipping the remaining deletes and orders.
                db.Table = TzTable.PaymentOrder; // delete the payment order
                db.Criteria.Add(TzPaymentOrderFilter.ID, TzSQLOperator.EqualTo, paymentOrderID);
                tzError = db.dbDelete();
                if (tzError != TzCommandError.OK) return tzError;

                db.Table = TzTable.PaymentOrderInvoise; // delete the payment order invoices
                db.Criteria.Add(TzPaymentOrderInvoiceFrnFilter.PaymentOrderFID, TzSQLOperator.EqualTo, paymentOrderID);
                tzError = db.dbDelete();
                if (tzError != TzCommandError.OK) return tzError;

                db.Table = TzTable.PaymentOrderTransaction; // delete the payment order transactions
                db.Criteria.Add(TzPaymentOrderTransactionFrnFilter.ParentID, TzSQLOperator.EqualTo, paymentOrderID);
                tzError = db.dbDelete();
                if (tzError != TzCommandError.OK) return tzError;

                db.Table = TzTable.PaymentOrderDetail; // delete the payment order details
                db.Criteria.Add(TzPaymentOrderDetailFilter.ParentID, TzSQLOperator.EqualTo, paymentOrderID);
                tzError = db.dbDelete();
                if (tzError != TzCommandError.OK) return tzError;

            }
            // Returns the result of the last step, which is OK once every listed order has been
            // deleted.
            return tzError;
        }
    } 
}
