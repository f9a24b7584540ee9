/*
 * Implements the server-side payment order commands: listing orders for a payables or receivables
 * dashboard, loading one order with its details, transactions, invoices, the client's bank
 * accounts and the payments it can hold, saving an order built from a list of payments, and
 * producing an order's output string. Each command reads its input from TZ_CI.ds_in and hands its
 * result tables back through TZ_CI. A TzCommandError of NoError means success, and any other value
 * stops the command at the first failing step. Which orders and payments a caller may see follows
 * the person role (Debtor or Creditor) tied to an order type, checked against the receivables or
 * payables access area. Saving builds all rows in memory and imports them in one call at the end,
 * and the generate commands then turn a stored order into its string.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing.Design;

using IxtaVik;
using IxtaVik.PaymentOrder;

namespace JalraRex
{
    internal partial class OnPayment : SQLTransaction
    {
        #region method GetPaymentOrderList
        /// <summary>
        /// List of all existing payment orders.
        /// Does not chech on payment orders in other rights levels.
        /// </summary>
        /// <param name="TZ_CI">Client with input/output dataset</param>
        /// <returns>Error on operation</returns>
        internal static TzCommandError GetPaymentOrderList(TzNetClient TZ_CI)
        {
            TzCommandError error = TzCommandError.WrongInputValues;

            // GetInstance fills dbBuffer through the ref parameter; its DataViewEnum decides both
            // the privilege check and which order types are listed below.
            TzDBDataViewManager dbBuffer = null;
            error = TzDBDataViewManager.GetInstance(TZ_CI, ref dbBuffer);
            if (error != TzCommandError.NoError)
            {
                return error;
            }

            List<int> orderTypes = new List<int>();
            TzDBManager dbm;
            // Only the two contact dashboards are checked here: payables need view rights on
            // FI_PayblesPayments, receivables on FI_ReceivableBooking; any other view passes
            // without a check.
            switch (dbBuffer.DataViewEnum)
            {
                case TzDataViewEnum.Ger_ContactPayblesDashboard:
                    if (!TZ_CI.Access(TzAccessArea.FI_PayblesPayments, TzAccessMethod.View))
                    {
                        return TzCommandError.NoPrivileges;
                    }
                    break;
                case TzDataViewEnum.Ger_ContactReceivablesDashboard:
                    if (!TZ_CI.Access(TzAccessArea.FI_ReceivableBooking, TzAccessMethod.View))
                    {
                        return TzCommandError.NoPrivileges;
                    }
                    break;
            }

            // Every order type carrying a TzPersonRoleAttribute is matched to the view: Debtor
            // types go to the receivables dashboard, Creditor types to the payables dashboard.
            // Types without the attribute are never listed, and for any view other than these two
            // no type is collected.
            foreach (TzPaymentOrderType ot in Enum.GetValues(typeof(TzPaymentOrderType)))
            {
                TzPersonRoleAttribute pra = TzAttributProvider.GetAttribute<TzPersonRoleAttribute>(ot);
                if (pra != null)
                {
                    if (dbBuffer.DataViewEnum == TzDataViewEnum.Ger_ContactReceivablesDashboard && pra.PersonRole == TzPersonRole.Debtor)
                    {
                        orderTypes.Add((int)ot);
                    }
                    if (dbBuffer.DataViewEnum == TzDataViewEnum.Ger_ContactPayblesDashboard && pra.PersonRole == TzPersonRole.Creditor)
                    {
                        orderTypes.Add((int)ot);
                    }
                }
            }

            dbm = new TzDBManager(TZ_CI, TzTable.PaymentOrder);
            // The cost accounting database parameter gets the fiscal year ID, the same value the
            // criterion below filters on.
            dbm.SetParam(TzFieldParam.CostAccountingDB, TZ_CI.FiscalYearID);
            // Zahlauftrag nur in dieser Datenbank
            dbm.Criteria.Add(TzPaymentOrderFilter.FiscalYearID, TzSQLOperator.Equal, TZ_CI.FiscalYearID, true);
            // Restricts the result to the order types collected above, so one dashboard does not
            // show the other side's orders.
            dbm.Criteria.Add(TzPaymentOrderFilter.OrderType, TzSQLOperator.In, orderTypes, true);
            DataTable res = null;
            // The data view first shapes the manager with FillDBManager, then runs the select into
            // res; only that one table is returned to the client.
            dbBuffer.FillDBManager(dbm, true);
            error = dbBuffer.FillDBTable(dbm, ref res);
            if (error != TzCommandError.NoError)
            {
                return error;
            }
            TZ_CI.AddOutTable(res);
            return TzCommandError.NoError;
        }
        #endregion

        #region method GetPaymentOrder
        /// <summary>
        /// Return an existing payment order.<para>
        /// Input:  Dataset with at least the payment order ID, or the orderType if a new order should be made</para>
        /// Output: DataTable PaymentOrder<para>
        ///         DataTable PaymentOrderDetail</para>
        /// </summary>
        /// <param name="TZ_CI">Client with input/output dataset</param>
        /// <returns>Error on operation</returns>
        internal static TzCommandError GetPaymentOrder(TzNetClient TZ_CI)
        {
            // orderType and showAll are required in the first PaymentOrder row; they steer the
            // payment list built at the end, whether or not an existing order is loaded.
            TzCommandError error = CheckOnInputValues(TZ_CI.ds_in, TzTable.PaymentOrder.ToString(), 1, "orderType", typeof(Int32), "showAll", typeof(Boolean));
            if (error != TzCommandError.NoError)
            {
                return error;
            }
            // One manager serves every select in this method and in GetPaymentOrderPayments, with
            // Table, SelFlt and Criteria set anew before each query.
            TzDBManager dbm = new TzDBManager(TZ_CI, false);
            Boolean showAll = (Boolean)TZ_CI.ds_in.Tables[TzTable.PaymentOrder.ToString()].Rows[0]["showAll"];
            TzPaymentOrderType orderTypeToGet = (TzPaymentOrderType)((Int32)TZ_CI.ds_in.Tables[TzTable.PaymentOrder.ToString()].Rows[0]["orderType"]);
            // Stays empty for a new order; filled from the order's details so its own payments can
            // be merged into the payment list.
            ArrayList paymentIDs = new ArrayList();
            // The same input check doubles as a probe: if a Guid paymentOrderID is present, the
            // stored order is loaded; otherwise only bank accounts and open payments are returned.
            if (CheckOnInputValues(TZ_CI.ds_in, TzTable.PaymentOrder.ToString(), 1, "paymentOrderID", typeof(Guid)) == TzCommandError.NoError)
            {
                Guid paymentOrderID = (Guid)TZ_CI.ds_in.Tables[TzTable.PaymentOrder.ToString()].Rows[0]["paymentOrderID"];
                TzDataTable dataTable = null;
                // Das 'Kopfteil' des Zahlwesens zuerst
                dbm.Table = TzTable.PaymentOrder;
                dbm.SelFlt = dbm.SelFlt.All;
                // Both client and ID must match, so an order of another client is treated as not
                // existing.
                dbm.Criteria.Add(TzPaymentOrderFrnFilter.ClientID, TzSQLOperator.Equal, TZ_CI.ClientID, true);
                dbm.Criteria.Add(TzPaymentOrderFilter.PaymentOrderID, TzSQLOperator.Equal, paymentOrderID, true);
                error = dbm.dbSelect(out dataTable);
                if (error != TzCommandError.NoError)
                {
                    return error;
                }
                // A null or empty result ends the command with RecordNotExists before any detail
                // is read.
                if (dataTable == null || dataTable.Rows.Count == 0)
                {
                    return TzCommandError.RecordNotExists;
                }
                TZ_CI.AddOutTable(dataTable);
                // Die Details
                TzDataTable dtOrderDetails = null;
                dbm.Table = TzTable.PaymentOrderDetail;
                dbm.SelFlt = dbm.SelFlt.All;
                dbm.Criteria.Add(TzPaymentOrderDetailFilter.PaymentOrderID, TzSQLOperator.Equal, paymentOrderID, true);
                error = dbm.dbSelect(out dtOrderDetails);
                if (error != TzCommandError.NoError)
                {
                    return error;
                }
                TZ_CI.AddOutTable(dtOrderDetails);
                // The PaymentID column of the details lists the payments already in this order;
                // GetPaymentOrderPayments adds them to its result even when they no longer pass
                // its filters.
                paymentIDs = TableColumnToArray(dtOrderDetails.Export(), TzPaymentOrderDetailFilter.PaymentID);
                // Die Transaktionen
                TzDataTable dtOrderTransactions = null;
                // Transactions and invoices are read by the same payment order ID; the output then
                // holds header, details, transactions and invoices in that order, followed by bank
                // accounts and payments.
                dbm.Table = TzTable.PaymentOrderTransactionFrn;
                dbm.SelFlt = dbm.SelFlt.All;
                dbm.Criteria.Add(TzPaymentOrderTransactionFrnFilter.PaymentOrderID, TzSQLOperator.Equal, paymentOrderID, true);
                error = dbm.dbSelect(out dtOrderTransactions);
                if (error != TzCommandError.NoError)
                {
                    return error;
                }
                TZ_CI.AddOutTable(dtOrderTransactions);
                // Die Rechnungen
                TzDataTable dtOrderInvoices = null;
                dbm.Table = TzTable.PaymentOrderInvoiceFrn;
                dbm.SelFlt = dbm.SelFlt.All;
                dbm.Criteria.Add(TzPaymentOrderInvoiceFrnFilter.PaymentOrderID, TzSQLOperator.Equal, paymentOrderID, true);
                error = dbm.dbSelect(out dtOrderInvoices);
                if (error != TzCommandError.NoError)
                {
                    return error;
                }
                TZ_CI.AddOutTable(dtOrderInvoices);
            }

            // Die Bankkonten holen
            TzDataTable dtBankAccounts = null;
            // Bank accounts of the client are returned for a new order as well as an existing one.
            dbm.Table = TzTable.BankAccount;
            dbm.SelFlt = dbm.SelFlt.All;
            dbm.Criteria.Add(TzBankAccountFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID, true);
            error = dbm.dbSelect(out dtBankAccounts);
            if (error != TzCommandError.NoError)
            {
                return error;
            }
            TZ_CI.AddOutTable(dtBankAccounts);

            DataTable dtResult;
            // paymentIDs is empty when no order ID was given, so then only the filtered open
            // payments come back.
            error = GetPaymentOrderPayments(TZ_CI, dbm, orderTypeToGet, showAll, paymentIDs, out dtResult);
            if (error != TzCommandError.NoError)
            {
                return error;
            }
            TZ_CI.AddOutTable(dtResult);

            return error;
        }
        #endregion

        #region method GetPaymentOrderPayments
        /// <summary>
        /// Return a list of payments available for payments treatment.
        /// Input:  PaymentOrder/orderType
        /// Output: DataTable Payment
        /// </summary>
        /// <param name="TZ_CI">Client with input/output dataset</param>
        /// <returns>Error on operation</returns>
        internal static TzCommandError GetPaymentOrderPayments(TzNetClient TZ_CI)
        {
            // Same required inputs as GetPaymentOrder, but no order is loaded, so an empty ID list
            // is passed on and only payments passing the filters are returned.
            TzCommandError error = CheckOnInputValues(TZ_CI.ds_in,
                                                      "PaymentOrder", 1, "orderType", typeof(Int32), "showAll", typeof(Boolean));
            if (error != TzCommandError.NoError)
            {
                return error;
            }
            TzDBManager dbm = new TzDBManager(TZ_CI, false);
            Boolean showAll = (Boolean)TZ_CI.ds_in.Tables["PaymentOrder"].Rows[0]["showAll"];
            TzPaymentOrderType orderTypeToGet = (TzPaymentOrderType)((Int32)TZ_CI.ds_in.Tables["PaymentOrder"].Rows[0]["orderType"]);
            DataTable dtResult;
            error = GetPaymentOrderPayments(TZ_CI, dbm, orderTypeToGet, showAll, new ArrayList(), out dtResult);
            if (error != TzCommandError.NoError)
            {
                return error;
            }
            TZ_CI.AddOutTable(dtResult);
            return error;
        }

        /// <summary>
        /// Builds the payment list for one order type in two selects: first the payments that pass
        /// the role, privilege and status filters, then the payments named in paymentIDs, whose
        /// rows are imported when missing from the first result.
        /// </summary>
        private static TzCommandError GetPaymentOrderPayments(TzNetClient TZ_CI, TzDBManager dbm, TzPaymentOrderType orderType, Boolean showAll, ArrayList paymentIDs, out DataTable dtPayments)
        {
            TzCommandError error = TzCommandError.NoError;
            dtPayments = null;
            // Belegung der Liste nach Auftragstyp
            TzPersonRole personRole = TzPersonRole.None;
            // Foreign fields joined into each payment row: descriptions, partner, dates, formatted
            // amounts, rate, currency, drawdate, bank customer number and reference. The same
            // filter is set for the second select, so its rows fit the first table for ImportRow.
            TzFilter flt = new TzFilter(typeof(TzPaymentFrnFilter)).Empty
                                            | TzPaymentFrnFilter.PaymentOperationDescription
                                            | TzPaymentFrnFilter.PaymentOperationPartner
                                            | TzPaymentFrnFilter.PaymentValueDate
                                            | TzPaymentFrnFilter.PaymentBookingDate
                                            | TzPaymentFrnFilter.FormattedMoney
                                            | TzPaymentFrnFilter.FormattedForeign
                                            | TzPaymentFrnFilter.PaymentRate
                                            | TzPaymentFrnFilter.PaymentForeignCurrency
                                            | TzPaymentFrnFilter.MoneyCurrencyCode_ISO4217_Alpha
                                            | TzPaymentFrnFilter.PaymentApportionmentDrawdate
            | TzPaymentFrnFilter.BankCustomerNumber
            | TzPaymentFrnFilter.PaymentReference;

            dbm.Table = TzTable.Payment;
            dbm.SelFlt = dbm.SelFlt.All;
            dbm.FrnFlt = flt;
            // All criteria up to EndGroup form one group; the switch adds the type-specific
            // PaymentToHide condition to it.
            dbm.Criteria.BeginGroup();
            // Each case fixes the person role and checks the matching access area: bank wires and
            // cheque wires are Debtor payments checked against FI_ReceivableBooking; cash,
            // internal cash and member bank wires are Creditor payments checked against
            // FI_PayblesPayments. A type not listed keeps TzPersonRole.None and gets no privilege
            // check.
            switch (orderType)
            {
                case TzPaymentOrderType.BankWire:
                case TzPaymentOrderType.InternalBankWire:
                    personRole = TzPersonRole.Debtor;
                    if (!TZ_CI.Access(TzAccessArea.FI_ReceivableBooking, TzAccessMethod.View))
                    {
                        return TzCommandError.NoPrivileges;
                    }
                    // Zahlstatus ausgeblendet lassen
                    dbm.Criteria.Add(TzPaymentFrnFilter.PaymentToHide, TzSQLOperator.Equal, (Int32)TzPaymentToHide.BankWire, true);
                    break;
                case TzPaymentOrderType.ChequeWire:
                    personRole = TzPersonRole.Debtor;
                    if (!TZ_CI.Access(TzAccessArea.FI_ReceivableBooking, TzAccessMethod.View))
                    {
                        return TzCommandError.NoPrivileges;
                    }
                    // Zahlstatus ausgeblendet lassen
                    dbm.Criteria.Add(TzPaymentFrnFilter.PaymentToHide, TzSQLOperator.Equal, (Int32)TzPaymentToHide.Cash, true);
                    break;
                case TzPaymentOrderType.Cash:
                    personRole = TzPersonRole.Creditor;
                    if (!TZ_CI.Access(TzAccessArea.FI_PayblesPayments, TzAccessMethod.View))
                    {
                        return TzCommandError.NoPrivileges;
                    }
                    // Zahlstatus ausgeblendet lassen
                    dbm.Criteria.Add(TzPaymentFrnFilter.PaymentToHide, TzSQLOperator.Equal, (Int32)TzPaymentToHide.Cash, true);
                    break;
                case TzPaymentOrderType.InternalCash:
                    // InternalCash needs its own license for the caller's login; without it
                    // ModuleNotLicensed is returned before the privilege check.
                    if (!IxtaVik.TzLicenseManager.LicenseInstances[TZ_CI.Login].IsLicesed(TzLicenseItemType.OnPaymentInternalCash))
                    {
                        return TzCommandError.ModuleNotLicensed;
                    }
                    personRole = TzPersonRole.Creditor;
                    if (!TZ_CI.Access(TzAccessArea.FI_PayblesPayments, TzAccessMethod.View))
                    {
                        return TzCommandError.NoPrivileges;
                    }
                    // Zahlstatus ausgeblendet lassen
                    dbm.Criteria.Add(TzPaymentFrnFilter.PaymentToHide, TzSQLOperator.Equal, (Int32)TzPaymentToHide.BankWire, true);
                    break;
                // MemberBankWire adds no PaymentToHide condition.
                case TzPaymentOrderType.MemberBankWire:
                    personRole = TzPersonRole.Creditor;
                    if (!TZ_CI.Access(TzAccessArea.FI_PayblesPayments, TzAccessMethod.View))
                    {
                        return TzCommandError.NoPrivileges;
                    }
                    break;
            }
            // Die Zahlstatus wählen
            dbm.Criteria.Add(TzPaymentFrnFilter.FiscalYearID, TzSQLOperator.Equal, TZ_CI.FiscalYearID, true);
            dbm.Criteria.Add(TzPaymentFilter.PostingStock, TzSQLOperator.Equal, (Int32)TzPostingStock.Valid, true);
            dbm.Criteria.Add(TzPaymentFilter.PostingPersonRole, TzSQLOperator.Equal, (Int32)personRole, true);
            dbm.Criteria.Add(TzPaymentFrnFilter.PaymentIsBusy, TzSQLOperator.Equal, false, true);
            dbm.Criteria.Add(TzPaymentFrnFilter.PaymentIsHidden, TzSQLOperator.Equal, false, true);
            dbm.Criteria.Add(TzPaymentFilter.MoneyAmount, TzSQLOperator.Unlike, 0, true);
            dbm.Criteria.Add(TzPaymentFilter.ForeignAmount, TzSQLOperator.Unlike, 0, true);
            // Without showAll the list is limited to payments whose CreditIsPayable is false; with
            // showAll that condition is dropped.
            if (!showAll)
            {
                dbm.Criteria.Add(TzPaymentFrnFilter.CreditIsPayable, TzSQLOperator.Equal, false, true);
            }
            dbm.Criteria.EndGroup();

            error = dbm.dbSelect(out dtPayments);
            if (error != TzCommandError.NoError)
            {
                return error;
            }

            // fehlende Posten des Zahlauftrages hinzufügen, damit der Auftrag vollständig bleibt
            dbm.Table = TzTable.Payment;
            dbm.SelFlt = dbm.SelFlt.All;
            dbm.FrnFlt = flt;
            dbm.Criteria.Add(TzPaymentFilter.PaymentID, TzSQLOperator.In, paymentIDs, true);
            DataTable dtIn;
            error = dbm.dbSelect(out dtIn);
            if (error != TzCommandError.NoError)
            {
                return error;
            }
            foreach (DataRow r in dtIn.Rows)
            {
                // Matches on paymentID in dtPayments, so a payment found by both selects appears
                // once. Example: the filtered list holds A and B, the order holds B and C; only C
                // is imported, giving A, B, C.
                if (dtPayments.Select(String.Format("paymentID = '{0}'", r["paymentID"])).Length == 0)
                {
                    dtPayments.ImportRow(r);
                }
            }

            return error;
        }
        #endregion

        #region method SavePaymentOrder
        /// <summary>
        /// Save a payment order
        /// Input:  PaymentOrder with
        ///             optional paymentOrderID to save an order
        ///             text for this order
        ///             orderSettings with the XML for order settings
        ///         Payment list with "paymentID" for all payments to treat
        ///         DataRow Payment for all PaymentID in PaymentOrder
        /// </summary>
        /// <param name="TZ_CI">Client with input/output dataset</param>
        /// <param name="paymentOrderID">ID of the new order, or empty Guid, if there was an error on save</param>
        /// <returns>Error on operation</returns>
        internal static TzCommandError SavePaymentOrder(TzNetClient TZ_CI)
        {
            // This command overload discards the ID of the saved order.
            Guid paymentOrderID;
            return SavePaymentOrder(TZ_CI, out paymentOrderID);
        }

        internal static TzCommandError SavePaymentOrder(TzNetClient TZ_CI, out Guid paymentOrderID)
        {
            // Stays Guid.Empty when a check fails before the input is read; after a successful
            // import it holds the ID reported by the payment order manager.
            paymentOrderID = Guid.Empty;
            // The header row is checked for paymentOrderID, text (255 passed as its length) and
            // orderSettings; the Payment table for its Guid paymentID column.
            TzCommandError error = CheckOnInputValues(TZ_CI.ds_in, TzTable.PaymentOrder.ToString(), 1,
                                                      "paymentOrderID", typeof(Guid),
                                                      "text", typeof(String), 255,
                                                      "orderSettings", typeof(String), -1);
            if (error != TzCommandError.NoError)
            {
                return error;
            }
            error = CheckOnInputValues(TZ_CI.ds_in, TzTable.Payment.ToString(), -1,
                                       "paymentID", typeof(Guid));
            if (error != TzCommandError.NoError)
            {
                return error;
            }
            // The header table is copied, while dtPayments refers to the input table itself; only
            // its paymentID values are read.
            DataTable dtIn = TZ_CI.ds_in.Tables[TzTable.PaymentOrder.ToString()].Copy();
            DataTable dtPayments = TZ_CI.ds_in.Tables[TzTable.Payment.ToString()];

            paymentOrderID = (Guid)dtIn.Rows[0]["paymentOrderID"];
            String text = (String)dtIn.Rows[0]["text"];
            String orderSettingsString = (String)dtIn.Rows[0]["orderSettings"];
            // The order type is taken from the parsed settings, not from an input column; it
            // decides transaction numbering and dispatch numbering below.
            IPaymentOrderSettings orderSettings = PaymentOrderSettingsManager.SettingsFromString(orderSettingsString);
            TzPaymentOrderType orderType = orderSettings.OrderType;

            TzDBManager dbm = new TzDBManager(TZ_CI, false);
            // Four in-memory tables collect the rows to save: header, one detail per payment,
            // transactions and invoice links. These rows reach the database only in the single
            // import at the end.
            TzDataTable dtPostings = new TzDataTable(TzTable.PaymentOrderDetail);
            TzDataTable dtTransaction = new TzDataTable(TzTable.PaymentOrderTransactionFrn);
            TzDataTable dtInvoices = new TzDataTable(TzTable.PaymentOrderInvoiceFrn);
            TzDataTable dtAccountingNumbers = new TzDataTable(TzTable.PaymentOrder);
            TzDataRow drAccountingNumber;
            // Neuer Auftrag
            if (paymentOrderID == Guid.Empty)
            {
                // An empty ID creates a new header; any other ID must name an existing order of
                // this client, otherwise RecordNotExists.
                TzDataTable allOrders = null;
                DateTime date = DateTime.Now;
                // To the second, as the order's message id (GetOrderID) carries it: a status report finds the order by it.
                date = date.AddTicks(-(date.Ticks % TimeSpan.TicksPerSecond));
                dbm.Table = TzTable.PaymentOrder;
                dbm.SelFlt = dbm.SelFlt.Empty | TzPaymentOrderFilter.Number;
                dbm.Criteria.Add(TzPaymentOrderFrnFilter.ClientID, TzSQLOperator.Equal, TZ_CI.ClientID, true);
                // Höchste Belegnummer ermitteln
                dbm.Order.Add(TzPaymentOrderFilter.Number);
                error = dbm.dbSelect(out allOrders);
                if (error != TzCommandError.NoError)
                {
                    return error;
                }
                // The client's existing numbers are read sorted by Number and collected; the new
                // number is LastNum plus one, or 1 when the client has no order yet. Example:
                // LastNum 5 gives 6.
                TzNumberArray numbers = new TzNumberArray(1);
                foreach (TzDataRow r in allOrders.Rows)
                {
                    numbers.Add(r[TzPaymentOrderFilter.Number].IntValue);
                }
                Int32 intNumber = (allOrders.Rows.Count == 0) ? 1 : numbers.LastNum + 1;

                // The new header gets a fresh Guid, the truncated date, the order type, the number
                // and draw status NA.
                drAccountingNumber = new TzDataRow(TzTable.PaymentOrder);
                drAccountingNumber.Guid = Guid.NewGuid();
                drAccountingNumber[TzPaymentOrderFilter.Date].Value = date;
                drAccountingNumber[TzPaymentOrderFilter.OrderType].Value = (Int32)orderType;
                drAccountingNumber[TzPaymentOrderFilter.Number].Value = intNumber;
                drAccountingNumber[TzPaymentOrderFilter.DrawProcessStatus].Value = (Int32)TzDrawProcessStatus.NA;
                dtAccountingNumbers.Rows.Add(drAccountingNumber);
            }
            else
            {
                dbm.Table = TzTable.PaymentOrder;
                dbm.SelFlt = dbm.SelFlt.All;
                dbm.Criteria.Add(TzPaymentOrderFrnFilter.ClientID, TzSQLOperator.Equal, TZ_CI.ClientID, true);
                dbm.Criteria.Add(TzPaymentOrderFilter.PaymentOrderID, TzSQLOperator.Equal, paymentOrderID, true);
                error = dbm.dbSelect(out dtAccountingNumbers);
                if (error != TzCommandError.NoError)
                {
                    return error;
                }
                if (dtAccountingNumbers.Rows.Count == 0)
                {
                    return TzCommandError.RecordNotExists;
                }
                // For an existing order the stored row is updated in place; its date, number and
                // type are left as stored.
                drAccountingNumber = dtAccountingNumbers.Rows[0];
            }
            // text und bereitgestellter Datensatzkopf sind immer gleich
            drAccountingNumber[TzPaymentOrderFilter.Text].Value = text;
            drAccountingNumber[TzPaymentOrderFilter.OrderSettings].Value = orderSettingsString;
            // Text, settings and fiscal year are written on every save, new or existing.
            drAccountingNumber[TzPaymentOrderFilter.FiscalYearID].Value = TZ_CI.FiscalYearID;

            // detailPos numbers the details; transaction numbers start at 0 for Cash and at 1 for
            // every other type and continue across all payments of this save.
            Int32 detailPos = 1;
            Int32 transactionpos = (orderType == TzPaymentOrderType.Cash) ? 0 : 1;

            // Caches the last dispatch number used per booking date in this save, so the database
            // is queried once per date.
            Dictionary<DateTime, Int32> dateToDispatchNumber = new Dictionary<DateTime, Int32>();

            foreach (DataRow drPayment in dtPayments.Rows)
            {
                TzDataTable dt = null;
                dbm.Table = TzTable.Payment;
                dbm.SelFlt = dbm.SelFlt.All;
                dbm.FrnFlt = dbm.FrnFlt.Empty
                                        | TzPaymentFrnFilter.PaymentBookingDate
                                        | TzPaymentFrnFilter.FormattedMoney
                                        | TzPaymentFrnFilter.PaymentRate
                                        | TzPaymentFrnFilter.FormattedForeign
                                        | TzPaymentFrnFilter.PaymentForeignCurrency;
                // Every input paymentID must exist as a Payment row; otherwise the save stops with
                // RecordNotExists.
                dbm.Criteria.Add(TzPaymentFilter.PaymentID, TzSQLOperator.Equal, (Guid)drPayment["paymentID"], true);
                error = dbm.dbSelect(out dt);
                if (error != TzCommandError.NoError)
                {
                    return error;
                }
                if (dt == null || dt.Rows.Count == 0)
                {
                    return TzCommandError.RecordNotExists;
                }

                // Only the first row of the result is used.
                TzDataRow payment = dt.Rows[0];

                // Daten aus Zahlpositionen ermitteln

                DataTable dtPostingData = null;
                dbm.Table = TzTable.Posting;
                dbm.SelFlt = dbm.SelFlt.Empty
                                            | TzPostingFilter.PostingID
                                            | TzPostingFilter.PostingDate
                                            | TzPostingFilter.BookingNumber
                                            | TzPostingFilter.PostingText
                                            | TzPostingFilter.PostingNarration
                                            | TzPostingFilter.PostingRate
                                            | TzPostingFilter.PostingMoneyAmount
                                            | TzPostingFilter.PostingForeignAmount
                                            | TzPostingFilter.PaymentID
                                            | TzPostingFilter.TransactionFID | TzPostingFilter.InvoiceFID | TzPostingFilter.PostingTypeFID | TzPostingFilter.VATAmount | TzPostingFilter.IsDebit
                ;
                dbm.FrnFlt = dbm.FrnFlt.Empty
                                            | TzPostingFrnFilter.PostingPartner
                                            | TzPostingFrnFilter.PostingMemberPartnerNumber
                                            | TzPostingFrnFilter.PostingPartialPayment
                                            | TzPostingFrnFilter.PostingDiscountMoneyAmount
                                            | TzPostingFrnFilter.PostingDiscountForeignAmount
                                            | TzPostingFrnFilter.PostingDiscountExpired
                                            | TzPostingFrnFilter.PaymentGLAccountID
                                            | TzPostingFrnFilter.PartyFID
                                            | TzPostingFrnFilter.PayMethodFID | TzPostingFrnFilter.PayTypeFID
                ;
                // All postings of the payment, with the posting and partner fields the order
                // needs.
                dbm.Criteria.Add(TzPostingFilter.PaymentID, TzSQLOperator.Equal, payment.Guid, true);
                error = dbm.dbSelect(out dtPostingData);
                if (error != TzCommandError.NoError)
                {
                    return error;
                }

                Dictionary<Guid, Guid> dispatchIDs = null;
                // Only payables settings pass their three combine options; any other settings pass
                // false for all three. PreparePostings fills dispatchIDs, whose keys become
                // posting IDs on invoice rows and whose values become transaction Guids below.
                if (orderSettings is PayblesOrderSettings)
                {
                    error = PreparePostings(TZ_CI, dtPostingData, (TzPersonRole)payment[TzPaymentFilter.PostingPersonRole].IntValue,
                                            ((PayblesOrderSettings)orderSettings).CombineRoterES,
                                            ((PayblesOrderSettings)orderSettings).CombineFremdwahrung,
                                            ((PayblesOrderSettings)orderSettings).CombineIBAN,
                                            ref dispatchIDs);
                    if (error != TzCommandError.NoError)
                    {
                        return error;
                    }
                }
                else
                {
                    error = PreparePostings(TZ_CI, dtPostingData, (TzPersonRole)payment[TzPaymentFilter.PostingPersonRole].IntValue, false, false, false, ref dispatchIDs);
                    if (error != TzCommandError.NoError)
                    {
                        return error;
                    }
                }

                // Checked after PreparePostings, so a payment whose posting table is empty at that
                // point stops the whole save with PostingIsEmpty.
                if (dtPostingData.Rows.Count == 0)
                {
                    return TzCommandError.PostingIsEmpty;
                }

                // One detail row per payment links the payment to the header's Guid.
                TzDataRow detail = new TzDataRow(TzTable.PaymentOrderDetail);
                detail.Guid = Guid.NewGuid();
                detail[TzPaymentOrderDetailFilter.PaymentOrderID].Value = drAccountingNumber.Guid;
                detail[TzPaymentOrderDetailFilter.PaymentID].Value = (Guid)drPayment["paymentID"];

                // Fortlaufende Paymentexport-Nummer ermitteln und in die Liste schreiben
                DateTime paymentDate = payment[TzPaymentFrnFilter.PaymentBookingDate].DateValue;
                // For every type except InternalBankWire and MemberBankWire the dispatch number
                // runs per booking date: the first payment of a date continues after the highest
                // DispatchNumber stored for this type, client and an order date equal to that
                // booking date; later payments of that date count on from the cache. Example:
                // stored maximum 4 gives 5, the next payment of that date 6.
                if (orderType != TzPaymentOrderType.InternalBankWire && orderType != TzPaymentOrderType.MemberBankWire)
                {
                    if (dateToDispatchNumber.ContainsKey(paymentDate))
                    {
                        detailPos = dateToDispatchNumber[paymentDate];
                        // Pre-increment stores the number used now, so the next payment of the
                        // same date starts from it.
                        dateToDispatchNumber[paymentDate] = ++detailPos;
                    }
                    else
                    {
                        dbm.Table = TzTable.PaymentOrderDetail;
                        dbm.SelFlt = dbm.SelFlt.Empty | TzPaymentOrderDetailFilter.DispatchNumber;
                        dbm.Criteria.Add(TzPaymentOrderDetailFrnFilter.PaymentOrderType, TzSQLOperator.Equal, (Int32)orderType, true);
                        dbm.Criteria.Add(TzPaymentOrderDetailFrnFilter.ClientID, TzSQLOperator.Equal, TZ_CI.ClientID, true);
                        dbm.Criteria.Add(TzPaymentOrderDetailFrnFilter.PaymentOrderDate, TzSQLOperator.Equal, paymentDate, true);
                        dbm.Order.Add(TzPaymentOrderDetailFilter.DispatchNumber, SortOrder.Descending);
                        TzDataTable allPayments;
                        error = dbm.dbSelect(out allPayments);
                        if (error != TzCommandError.NoError)
                        {
                            return error;
                        }
                        if (allPayments.Rows.Count > 0)
                        {
                            detailPos = allPayments.Rows[0][TzPaymentOrderDetailFilter.DispatchNumber].IntValue + 1;
                        }
                        else
                        {
                            detailPos = 1;
                        }
                        dateToDispatchNumber.Add(paymentDate, detailPos);
                    }
                }

                // For the two excluded types no lookup happens and the post-increment alone
                // numbers the details 1, 2, 3 in input order; for the others detailPos is set
                // above before each use.
                detail[TzPaymentOrderDetailFilter.DispatchNumber].Value = detailPos++;
                dtPostings.Rows.Add(detail);

                // Postings that PreparePostings put under the same ID share one transaction row
                // within this payment; each posting still gets its own invoice row pointing at
                // that transaction.
                Dictionary<Guid, TzDataRow> usedOrderTransactions = new Dictionary<Guid, TzDataRow>();
                foreach (Guid orderPostingID in dispatchIDs.Keys)
                {
                    TzDataRow orderTransaction;
                    if (usedOrderTransactions.ContainsKey(dispatchIDs[orderPostingID]))
                    {
                        orderTransaction = usedOrderTransactions[dispatchIDs[orderPostingID]];
                    }
                    else
                    {
                        orderTransaction = new TzDataRow(TzTable.PaymentOrderTransactionFrn);
                        orderTransaction[TzPaymentOrderTransactionFilter.PaymentOrderDetailID].Value = detail.Guid;
                        // transactionpos continues across payments: a Cash order with two
                        // transactions in the first payment and one in the second numbers them 0,
                        // 1, 2.
                        orderTransaction[TzPaymentOrderTransactionFilter.Number].Value = transactionpos++;
                        orderTransaction.Guid = dispatchIDs[orderPostingID];
                        usedOrderTransactions.Add(orderTransaction.Guid, orderTransaction);
                        dtTransaction.Rows.Add(orderTransaction);
                    }
                    TzDataRow dr = new TzDataRow(TzTable.PaymentOrderInvoiceFrn);
                    dr[TzPaymentOrderInvoiceFilter.PostingID].Value = orderPostingID;
                    dr[TzPaymentOrderInvoiceFilter.PaymentOrderTransactionID].Value = orderTransaction.Guid;
                    dtInvoices.Rows.Add(dr);
                }
            }

            // The four tables are exported into one DataSet and imported in a single call with
            // PaymentOrder as the table filter.
            DataSet ds = new DataSet();
            dtAccountingNumbers.ExportToDataSet(ds);
            dtPostings.ExportToDataSet(ds);
            dtTransaction.ExportToDataSet(ds);
            dtInvoices.ExportToDataSet(ds);

            TzDataManager dataManager = new TzDataManager(TZ_CI, true);
            error = dataManager.Import(TzImportKind.Default, TzFilter.EmptyFilter | TzTable.PaymentOrder, ds, false);
            if (error != TzCommandError.NoError)
            {
                return error;
            }

            // The PaymentOrder manager comes from the same TzDataManager that ran the import.
            TzPaymentOrderManager paymentOrderManager = dataManager.GetManager(TzTable.PaymentOrder) as TzPaymentOrderManager;
            // The returned ID is the manager's lastpaymentOrderID, for new and existing orders
            // alike.
            paymentOrderID = paymentOrderManager.lastpaymentOrderID;

            return TzCommandError.NoError;
        }
        #endregion

        #region method GeneratePaymentOrder
        /// <summary>
        /// Generates a payment order. The file content is passed as part of the result data on success.
        /// Input:  PaymentOrder with one or more paymentOrderIDs
        /// Output: Column "orderString" with the generated order.
        /// </summary>
        /// <param name="TZ_CI">Client with input/output dataset</param>
        /// <returns>Error on operation</returns>
        internal static TzCommandError GeneratePaymentOrder(TzNetClient TZ_CI)
        {
            TzCommandError error = CheckOnInputValues(TZ_CI.ds_in, "PaymentOrder", -1, "paymentOrderID", typeof(Guid));
            if (error != TzCommandError.NoError)
            {
                return error;
            }
            // Only the first row's paymentOrderID is used; the string is dropped here because it
            // reaches the client through the output table.
            Guid paymentOrderID = (Guid)TZ_CI.ds_in.Tables["PaymentOrder"].Rows[0]["paymentOrderID"];
            String orderString;
            return GeneratePaymentOrder(TZ_CI, paymentOrderID, out orderString);
        }

        /// <summary>
        /// Generates a payment order. The file content is passed as part of the result data on success.
        /// </summary>
        /// <param name="TZ_CI">Client with input/output dataset</param>
        /// <param name="paymentOrderID">ID of the payment order to generate.</param>
        /// <param name="orderString">Content string of the generated order.</param>
        /// <returns>Error on operation</returns>
        internal static TzCommandError GeneratePaymentOrder(TzNetClient TZ_CI, Guid paymentOrderID, out String orderString)
        {
            orderString = String.Empty;
            // Generation runs first and its error is returned unchanged; the order row is read
            // afterwards.
            TzCommandError error = GeneratePaymentOrderString(TZ_CI, paymentOrderID, out orderString);
            if (error != TzCommandError.NoError)
            {
                return error;
            }
            TzDBManager dbm = new TzDBManager(TZ_CI, false);
            dbm.Table = TzTable.PaymentOrder;
            dbm.SelFlt = dbm.SelFlt.All;
            dbm.Criteria.Add(TzPaymentOrderFrnFilter.ClientID, TzSQLOperator.Equal, TZ_CI.ClientID, true);
            dbm.Criteria.Add(TzPaymentOrderFilter.PaymentOrderID, TzSQLOperator.Equal, paymentOrderID, true);
            DataTable dt;
            error = dbm.dbSelect(out dt);
            if (error != TzCommandError.NoError)
            {
                return error;
            }
            // An order that does not exist for this client is reported as RecordNotExists.
            if (dt == null || dt.Rows.Count == 0)
            {
                return TzCommandError.RecordNotExists;
            }
            TzDataRow dr = new TzDataRow(dt.Rows[0]);
            // The access area to check follows the person role attribute of the stored order type;
            // a type without the attribute counts as None.
            TzPersonRoleAttribute pra = TzAttributProvider.GetAttribute<TzPersonRoleAttribute>((TzPaymentOrderType)dr[TzPaymentOrderFilter.OrderType].IntValue);
            TzPersonRole pr = (pra != null) ? pra.PersonRole : TzPersonRole.None;
            if (pr == TzPersonRole.Debtor && !TZ_CI.Access(TzAccessArea.FI_ReceivableBooking, TzAccessMethod.View))
            {
                return TzCommandError.NoPrivileges;
            }
            if (pr == TzPersonRole.Creditor && !TZ_CI.Access(TzAccessArea.FI_PayblesPayments, TzAccessMethod.View))
            {
                return TzCommandError.NoPrivileges;
            }
            // Any role other than Debtor or Creditor ends with WrongInputValues, even after a
            // successful generation.
            if (pr != TzPersonRole.Debtor && pr != TzPersonRole.Creditor)
            {
                return TzCommandError.WrongInputValues;
            }
            // The header row goes to ds_out directly, with an added orderString column holding the
            // generated content.
            dt.Columns.Add("orderString", typeof(String));
            dt.Rows[0]["orderString"] = orderString;
            TZ_CI.ds_out.Tables.Add(dt);
            return error;
        }
        #endregion

    }
}
