/*
 * Builds the text of one payment order file for a given payment order ID, returning an error code
 * and handing the text back through an out parameter. One TzDBManager is reused for every query by
 * setting Table, SelFlt, FrnFlt and Criteria before each dbSelect. First it loads the order
 * header, details, transactions, invoice links, the client's CHF currency row, the default message
 * texts, the client and its default accounts. For each detail it then loads the payment, payment
 * run, bank account and bank, and for each of that detail's transactions it prepares the postings
 * and calls CreateOrderRecord, which fills the shared orderedTransactions list and adds to
 * controlAmount. After each detail, the EZAG, direct debit, pain.001 and pain.008 formats move the
 * collected records into a per-format container and clear the list; DTA and LSV keep them until
 * the end. If any invoice produced errors, an error table is output and no text is built;
 * otherwise a format-specific serializer writes orderString.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Collections;
using IxtaVik;
using IxtaVik.ESR;
using IxtaVik.PaymentOrder;

namespace JalraRex
{
    #region OnPayment

    internal partial class OnPayment : SQLTransaction
    {


        #region internal static methods

        /// <summary>
        /// Returns TzCommandError.None with the finished text in orderString, or the first failing
        /// error code. orderString stays empty on early returns, except that the LSV currency check
        /// and the direct debit serialization can return only after all details are processed.
        /// </summary>
        internal static TzCommandError GeneratePaymentOrderString(TzNetClient TZ_CI, Guid paymentOrderID, out string orderString)
        {
            // Holds the result of each query in turn; any value other than None is returned at
            // once.
            TzCommandError tzCommandError = TzCommandError.None;
            orderString = String.Empty;
            TzDBManager DBMan = new TzDBManager(TZ_CI, false);


            TzDataTable paymentOrderDataTable;
            DBMan.Table = TzTable.PaymentOrder;
            DBMan.SelFlt = DBMan.SelFlt.All;
            // Selects the order header row for this ID; the header's order type and settings drive
            // every later branch.
            DBMan.Criteria.Add(TzPaymentOrderFilter.PaymentOrderID, TzSQLOperator.Equal, paymentOrderID, true);
            tzCommandError = DBMan.dbSelect(out paymentOrderDataTable);
            if (tzCommandError != TzCommandError.None)
            {
                return tzCommandError;
            }

            TzDataTable paymentOrderDetailDataTable;
            DBMan.Table = TzTable.PaymentOrderDetail;
            DBMan.SelFlt = DBMan.SelFlt.All;
            DBMan.Criteria.Add(TzPaymentOrderDetailFilter.PaymentOrderID, TzSQLOperator.Equal, paymentOrderID, true);
            // Details are processed in giro participation number order. For EZAG and DebitBlanco
            // orders, the shared order object takes its giro number and date from the first detail
            // in this order.
            DBMan.Order.Add(TzPaymentOrderDetailFilter.GiroParticipationNumber);

            tzCommandError = DBMan.dbSelect(out paymentOrderDetailDataTable);
            if (tzCommandError != TzCommandError.None)
            {
                return tzCommandError;
            }

            TzDataTable paymentOrderTransactionDataTable;
            DBMan.Table = TzTable.PaymentOrderTransaction;
            DBMan.SelFlt = DBMan.SelFlt.All;
            DBMan.Criteria.Add(TzPaymentOrderTransactionFrnFilter.PaymentOrderID, TzSQLOperator.Equal, paymentOrderID, true);
            // Transactions are processed in TransactionID order, so records are produced in that
            // order for every format.
            DBMan.Order.Add(TzPaymentOrderTransactionFilter.TransactionID);
            
            tzCommandError = DBMan.dbSelect(out paymentOrderTransactionDataTable);
            if (tzCommandError != TzCommandError.None)
            {
                return tzCommandError;
            }

            TzDataTable paymentOrderInvoiceDataTable;
            DBMan.Table = TzTable.PaymentOrderInvoice;
            DBMan.SelFlt = DBMan.SelFlt.All;
            // Invoice links tie each transaction to its invoices; they are matched by transaction
            // ID inside the detail loop.
            DBMan.Criteria.Add(TzPaymentOrderInvoiceFrnFilter.PaymentOrderID, TzSQLOperator.Equal, paymentOrderID, true);

            tzCommandError = DBMan.dbSelect(out paymentOrderInvoiceDataTable);
            if (tzCommandError != TzCommandError.None)
            {
                return tzCommandError;
            }


            // Header row for the order; the order ID selects a single row, which is read as
            // Rows[0].
            TzDataRow orderTableRow = paymentOrderDataTable.Rows[0];
            TzPaymentOrderType orderType = (TzPaymentOrderType)orderTableRow[TzPaymentOrderFilter.OrderType].IntValue;
            // Parses the stored settings string. Later code casts the result to the settings class
            // of the order type, e.g. PayblesOrderSettings_DTA for DTA or
            // ReceivablesOrderSettings_LSV for LSV.
            IPaymentOrderSettings settings =
                PaymentOrderSettingsManager.SettingsFromString(orderTableRow[TzPaymentOrderFilter.OrderSettings].StringTrimValue);

            // Collects a copy of each detail's bank account row. It is output at the end, and its
            // first row supplies the pain.008 SenderId.
            TzDataTable dataTableClientBankAccount = new TzDataTable(TzTable.BankAccount);
            DBMan.Table = TzTable.Currency;
            DBMan.SelFlt = DBMan.SelFlt.All;
            DBMan.Criteria.Add(TzCurrencyFilter.ClientID, TzSQLOperator.Equal, TZ_CI.ClientID, true);
            // Reads the client's currency row named CHF; the table is passed to CreateOrderRecord
            // as exchangeRateTable.
            DBMan.Criteria.Add(TzCurrencyFilter.CurrencyName, TzSQLOperator.Equal, "CHF", true);
            DataTable exchangeRateTable;
            tzCommandError = DBMan.dbSelect(out exchangeRateTable);
            if (tzCommandError != TzCommandError.None)
            {
                return tzCommandError;
            }

            //preparing the messages
            TzJokerType jokerType = TzJokerType.PaymentPayble_DTA;

            // Stays null, and jokerType keeps its DTA default, if the order type matches no case
            // below.
            Type jokerEnumType = null;

            // Picks the default text type and joker enum for the order type, then checks view
            // access. Payable types need PaymentPayble and receivable types need
            // PaymentReceivable. DTA shares the PAIN001 joker enum, and DebitBlanco shares the LSV
            // texts and jokers.
            switch (orderType)
            {
                case TzPaymentOrderType.PayblesESR:
                    jokerType = TzJokerType.PaymentPayble_Pain001;
                    jokerEnumType = typeof(TzPAIN001Jokers);
                    if (!TZ_CI.Access(TzAccessArea.PaymentPayble, TzAccessMethod.View))
                    {
                        return TzCommandError.AccessDenied;
                    }
                    break;
                case TzPaymentOrderType.PayblesDTA:
                    jokerType = TzJokerType.PaymentPayble_DTA;
                    jokerEnumType = typeof(TzPAIN001Jokers);
                    if (!TZ_CI.Access(TzAccessArea.PaymentPayble, TzAccessMethod.View))
                    {
                        return TzCommandError.AccessDenied;
                    }
                    break;
                case TzPaymentOrderType.PayblesESRPostal:
                    jokerType = TzJokerType.PaymentPayble_EZAG;
                    jokerEnumType = typeof(TzEZAGJokers);
                    if (!TZ_CI.Access(TzAccessArea.PaymentPayble, TzAccessMethod.View))
                    {
                        return TzCommandError.AccessDenied;
                    }
                    break;
                case TzPaymentOrderType.ReceivablesLSV:
                    jokerType = TzJokerType.PaymentReceivable_LSV;
                    jokerEnumType = typeof(TzLSVJokers);
                    if (!TZ_CI.Access(TzAccessArea.PaymentReceivable, TzAccessMethod.View))
                    {
                        return TzCommandError.AccessDenied;
                    }
                    break;
                case TzPaymentOrderType.ReceivablesDebitBlanco:
                    jokerType = TzJokerType.PaymentReceivable_LSV;
                    jokerEnumType = typeof(TzLSVJokers);
                    if (!TZ_CI.Access(TzAccessArea.PaymentReceivable, TzAccessMethod.View))
                    {
                        return TzCommandError.AccessDenied;
                    }
                    break;
                case TzPaymentOrderType.ReceivablesDebitBlancoDirect:
                    jokerType = TzJokerType.PaymentReceivable_DebitBlancoDirect;
                    jokerEnumType = typeof(TzPAIN008Jokers);
                    if (!TZ_CI.Access(TzAccessArea.PaymentReceivable, TzAccessMethod.View))
                    {
                        return TzCommandError.AccessDenied;
                    }
                    break;
            }

            DataTable textTable = null;
            // Loads the default texts for the chosen type; each row carries a textIndex and a
            // text.
            tzCommandError = OnDefaultText.GetTextByType(TZ_CI, jokerType, ref textTable, -1);
            if (tzCommandError != TzCommandError.None)
            {
                return tzCommandError;
            }
            // A single row with four message columns is set to empty strings first, so any line
            // without a default text is passed on as empty rather than DBNull.
            DataTable dataTableMessage = new DataTable();
            dataTableMessage.Columns.Add("messageLine1", typeof(string));
            dataTableMessage.Columns.Add("messageLine2", typeof(string));
            dataTableMessage.Columns.Add("messageLine3", typeof(string));
            dataTableMessage.Columns.Add("messageLine4", typeof(string));
            dataTableMessage.Rows.Add(dataTableMessage.NewRow());
            dataTableMessage.Rows[0]["messageLine1"] = String.Empty;
            dataTableMessage.Rows[0]["messageLine2"] = String.Empty;
            dataTableMessage.Rows[0]["messageLine3"] = String.Empty;
            dataTableMessage.Rows[0]["messageLine4"] = String.Empty;


            foreach (DataRow row in textTable.Rows)
            {
                // The column name is built from textIndex, so a text with index 2 goes to
                // messageLine2; only indexes 1 to 4 have columns.
                dataTableMessage.Rows[0]["messageLine" + row["textIndex"].ToString()] = row["text"];
            }

            //preparing client
            TzDataTable clientTable;
            DBMan.Table = TzTable.Client;
            DBMan.SelFlt = DBMan.SelFlt.All;
            // Adds the commercial register place, which is later passed as the fourth address
            // argument of FillPostalAddress.
            DBMan.FrnFlt = DBMan.FrnFlt.Empty | TzClientFrnFilter.CommercialRegisterPlace;
            DBMan.Criteria.Add(TzClientFilter.ClientID, TzSQLOperator.Equal, TZ_CI.ClientID, true);
            tzCommandError = DBMan.dbSelect(out clientTable);
            if (tzCommandError != TzCommandError.None)
            {
                return tzCommandError;
            }

            DataTable bankAccounts;
            // Reads the client's default account and currency settings into bankAccounts, which is
            // passed to every CreateOrderRecord call.
            DBMan.Table = TzTable.IsDefault;
            DBMan.SelFlt = DBMan.SelFlt.Empty
                | TzIsDefaultFilter.BankAccountFID
                | TzIsDefaultFilter.IsDefaultDebitorAccount
                | TzIsDefaultFilter.BaseCurrency
                | TzIsDefaultFilter.IsDefaultCurrencyFID;
            DBMan.FrnFlt = DBMan.FrnFlt.Empty | TzIsDefaultFrnFilter.CurrencyName | TzIsDefaultFrnFilter.defCountryFID | TzIsDefaultFrnFilter.useDebtorFreeInvoiceNum;
            DBMan.Criteria.Add(TzIsDefaultFilter.ClientID, TzSQLOperator.Equal, TZ_CI.ClientID, true);
            tzCommandError = DBMan.dbSelect(out bankAccounts);
            if (tzCommandError != TzCommandError.None)
            {
                return tzCommandError;
            }
            

            //build payment orders for each payment order detail
            TzErrorProtocol ErrorProtocol = new TzErrorProtocol(TzTable.Invoice);

            // Accumulated by reference across all CreateOrderRecord calls; only the DTA trailer
            // record reads it.
            decimal controlAmount = 0;
            // Records returned through CreateOrderRecord. The block after each detail moves them
            // into the detail's container and clears the list, except for DTA and LSV, which
            // gather all details' records here.
            ArrayList orderedTransactions = new ArrayList();
            // Holds at most one order object: one is created only while the list is empty, and
            // later details reuse esrOrders[0].
            ArrayList esrOrders = new ArrayList();
            List<ZALVILIX.ICreditorPayment> pain001Orders = new List<ZALVILIX.ICreditorPayment>();
            List<ZALVILIX.DebtorPayment> pain008Orders = new List<ZALVILIX.DebtorPayment>();
            // Overwritten by each detail whose bank row exists, so the pain.008 manager choice at
            // the end uses the last such detail's value.
            bool pfCode = false;
            // Null until the first transaction's type fixes it for the whole order, across all
            // details.
            bool? isPain008XSingleCollection = null;

            foreach (TzDataRow paymentOrderDetailRow in paymentOrderDetailDataTable.Rows)
            {
                DBMan.Table = TzTable.Payment;
                DBMan.SelFlt = DBMan.SelFlt.All;
                DBMan.FrnFlt = DBMan.FrnFlt.Empty
                    | TzPaymentFrnFilter.InvoiceReference
                    | TzPaymentFrnFilter.PostalAccount
                    | TzPaymentFrnFilter.ClientName
                    | TzPaymentFrnFilter.NonESRIsPredefine
                    | TzPaymentFrnFilter.NonESRDebitBlanco;
                // Payment rows for this detail; the first row supplies the document date and the
                // payment ID for the posting query.
                DBMan.Criteria.Add(TzPaymentFilter.PaymentOrderDetailID, TzSQLOperator.Equal, paymentOrderDetailRow[TzPaymentOrderDetailFilter.PaymentOrderDetailID].GuidValue, true);

                DataTable paymentTable;
                tzCommandError = DBMan.dbSelect(out paymentTable);
                if (tzCommandError != TzCommandError.None)
                {
                    return tzCommandError;
                }

                DataTable paymentRunTable;
                DBMan.Table = TzTable.PaymentRun;
                DBMan.SelFlt = DBMan.SelFlt.All;
                DBMan.FrnFlt = DBMan.FrnFlt.All;
                // Payment run for this detail; its first row gives the bank account, the value
                // date and the document date used as execution or collection date.
                DBMan.Criteria.Add(TzPaymentRunFilter.PaymentOrderDetailID, TzSQLOperator.Equal, paymentOrderDetailRow[TzPaymentOrderDetailFilter.PaymentOrderDetailID].GuidValue, true);
                tzCommandError = DBMan.dbSelect(out paymentRunTable);
                if (tzCommandError != TzCommandError.None)
                {
                    return tzCommandError;
                }

                DBMan.Table = TzTable.BankAccount;
                DBMan.SelFlt = DBMan.SelFlt.All;
                DBMan.FrnFlt = DBMan.FrnFlt.Empty
                    | TzBankAccountFrnFilter.GiroParticipantNumber
                    | TzBankAccountFrnFilter.accountCurrency;
                // The bank account comes from the payment run, so a detail whose run has no row
                // fails here.
                DBMan.Criteria.Add(TzBankAccountFilter.BankAccountID, TzSQLOperator.Equal, (int)paymentRunTable.Rows[0]["bankAccountFID"], true);

                TzDataTable dataTableBankAccount;
                tzCommandError = DBMan.dbSelect(out dataTableBankAccount);
                if (tzCommandError != TzCommandError.None)
                {
                    return tzCommandError;
                }

                // A detail without a readable bank account stops the whole order with
                // CouldNotReadDataRecord.
                if (dataTableBankAccount == null || dataTableBankAccount.Rows.Count == 0)
                {
                    return TzCommandError.CouldNotReadDataRecord;
                }

                // Keeps a copy of the account row for the output table and for the pain.008
                // SenderId.
                dataTableClientBankAccount.Rows.Add(new TzDataRow(dataTableBankAccount.Rows[0], false));

                // Stays null for EZAG orders, which skip the bank lookup; pain.001 and pain.008
                // reject a missing bank row later.
                TzDataTable dataTableBank = null;

                // EZAG orders need no bank record; every other type reads the clearing number and
                // directory entry of the account's bank.
                if (orderType != TzPaymentOrderType.PayblesESRPostal)
                {
                    DBMan.Table = TzTable.Bank;
                    DBMan.SelFlt = DBMan.SelFlt.Empty
                        | TzBankFilter.BCNumber
                        | TzBankFilter.DirectoryEntry
                        ;
                    DBMan.Criteria.Add(TzBankFilter.BankFID, TzSQLOperator.Equal, dataTableBankAccount.Rows[0][TzBankAccountFilter.BankFID].IntValue, true);

                    tzCommandError = DBMan.dbSelect(out dataTableBank);
                    if (tzCommandError != TzCommandError.None)
                    {
                        return tzCommandError;
                    }

                    if (dataTableBank.Rows.Count > 0)
                    {
                        // Derives pfCode from the bank's clearing number; it later selects the
                        // express service level and the pain.008 manager.
                        pfCode = IsPFCode(dataTableBank.Rows[0][TzBankFilter.BCNumber].StringTrimValue);
                    }
                }

                // Reset for each detail and advanced by CreateOrderRecord through ref.
                int orderCount = 0;

                // Distinct transaction types seen in this detail, used to choose the pain.001
                // payment method and to reject mixing.
                var orderedTransactionTypes = new List<TzPaymentType>();
                foreach (TzDataRow paymentTransactionRow in paymentOrderTransactionDataTable.Rows)
                {
                    // Only transactions belonging to the current detail are processed here.
                    if (paymentTransactionRow[TzPaymentOrderTransactionFilter.PaymentOrderDetailID].GuidValue != paymentOrderDetailRow.Guid) continue;


                    // Invoice IDs linked to this transaction, used to limit the posting query.
                    var invoiceFIDs = new List<Guid>();
                    foreach (TzDataRow invoiceRow in paymentOrderInvoiceDataTable.Rows)
                    {
                        if (invoiceRow[TzPaymentOrderInvoiceFilter.PaymentOrderTransactionID].GuidValue == paymentTransactionRow.Guid)
                        {
                            invoiceFIDs.Add(invoiceRow[TzPaymentOrderInvoiceFilter.InvoiceID].GuidValue);
                        }
                    }

                    // A DataTable: PreparePostings replaces its rows, which a TzDataTable's row list would not follow.
                    DataTable dataTablePosting = null;
                    DBMan.Table = TzTable.Posting;
                    DBMan.SelFlt = DBMan.SelFlt.Empty
                        | TzPostingFilter.OpenGrossAmount
                        | TzPostingFilter.InvoiceFID
                        | TzPostingFilter.IsCreditMarker
                        | TzPostingFilter.PostingStatusID
                        | TzPostingFilter.VDatetime
                        | TzPostingFilter.BDatetime
                        | TzPostingFilter.PaymentDiscountMaxValueDate
                        | TzPostingFilter.PaymentDiscountMaxPaymentDeliveryDays
                        | TzPostingFilter.PaymentID
                        | TzPostingFilter.TransactionFID | TzPostingFilter.PostingTypeFID | TzPostingFilter.Amount | TzPostingFilter.FCAmount | TzPostingFilter.ExchangeRate | TzPostingFilter.VATAmount | TzPostingFilter.IsDebit
                        ;
                    DBMan.FrnFlt = DBMan.FrnFlt.Empty
                        | TzPostingFrnFilter.InvoiceReference
                        | TzPostingFrnFilter.ClientReferenceName
                        | TzPostingFrnFilter.Language
                        | TzPostingFrnFilter.ESRIsLink
                        | TzPostingFrnFilter.ESRTechnicalMethod
                        | TzPostingFrnFilter.CurrencyName
                        | TzPostingFrnFilter.IsAddressAlias
                        | TzPostingFrnFilter.PartyFID | TzPostingFrnFilter.CurrencyCode
                        | TzPostingFrnFilter.PayMethodFID | TzPostingFrnFilter.PayTypeFID
                        ;
                    // Uses the payment ID of the first payment row for this detail.
                    DBMan.Criteria.Add(TzPostingFilter.PaymentID, TzSQLOperator.Equal, (Guid)paymentTable.Rows[0]["paymentID"], true);
                    DBMan.Criteria.Add(TzPostingFilter.InvoiceFID, TzSQLOperator.Contains, invoiceFIDs, true);


                    tzCommandError = DBMan.dbSelect(out dataTablePosting);
                    if (tzCommandError != TzCommandError.None)
                    {
                        return tzCommandError;
                    }

                    Dictionary<Guid, Guid> prepareGuids = null;
                    // Only PayblesOrderSettings carries the combine options for red slips, foreign
                    // currency and IBAN; other settings prepare postings with all three off.
                    var settingsSwiss = settings as PayblesOrderSettings;
                    if (settingsSwiss != null)
                    {
                        // with combine options
                        tzCommandError = PreparePostings(
                            TZ_CI, dataTablePosting
                            , TzAttributProvider.GetAttribute<TzPersonRoleAttribute>(orderType).PersonRole
                            , settingsSwiss.CombineRoterES
                            , settingsSwiss.CombineFremdwahrung
                            , settingsSwiss.CombineIBAN
                            , ref prepareGuids
                        );
                    }
                    else
                    {
                        // The person role comes from the TzPersonRoleAttribute attached to the
                        // order type value.
                        tzCommandError = PreparePostings(
                            TZ_CI, dataTablePosting
                            , TzAttributProvider.GetAttribute<TzPersonRoleAttribute>(orderType).PersonRole
                            , false, false, false
                            , ref prepareGuids
                        );
                    }

                    if (tzCommandError != TzCommandError.None)
                    {
                        return tzCommandError;
                    }

                    // A transaction left with no posting after preparation produces no record and
                    // no error.
                    if (dataTablePosting.Rows.Count == 0)
                    {
                        continue;
                    }
                    // After preparation one posting per transaction is expected; more than one
                    // ends the order with Undefined.
                    if (dataTablePosting.Rows.Count > 1)
                    {
                        System.Diagnostics.Debugger.Break();
                        return TzCommandError.Undefined;
                    }

                    DataTable dataTableInvoice;
                    DBMan.Table = TzTable.Invoice;
                    DBMan.SelFlt = DBMan.SelFlt.Empty
                        | TzInvoiceFilter.DebitorPersonReference
                        | TzInvoiceFilter.ClientReference
                        | TzInvoiceFilter.Reference
                        | TzInvoiceFilter.DocumentDate
                        | TzInvoiceFilter.InvoiceDate
                        | TzInvoiceFilter.GrossAmount
                        | TzInvoiceFilter.OpenGrossAmount
                        | TzInvoiceFilter.ESRPostalAccount
                        | TzInvoiceFilter.Text
                        | TzInvoiceFilter.ESRReference
                        | TzInvoiceFilter.OutputMethodID
                        | TzInvoiceFilter.PayMethodFID | TzInvoiceFilter.PartyFID | TzInvoiceFilter.TotalAmount | TzInvoiceFilter.PayslipCode
                        ;
                    DBMan.FrnFlt = DBMan.FrnFlt.Empty
                        | TzInvoiceFrnFilter.DebitorName
                        | TzInvoiceFrnFilter.CreditorName
                        | TzInvoiceFrnFilter.PaymentStatusName
                        | TzInvoiceFrnFilter.InvoiceTypeName
                        | TzInvoiceFrnFilter.CurrencyName
                        | TzInvoiceFrnFilter.ESRReferenceIntermediate
                        | TzInvoiceFrnFilter.ESRReferenceFormatted
                        | TzInvoiceFrnFilter.CurrencyCode
                        ;
                    // The invoice is taken from the single prepared posting, not from the invoice
                    // link rows.
                    DBMan.Criteria.Add(TzInvoiceFilter.InvoiceFID, TzSQLOperator.Equal, dataTablePosting.Rows[0]["invoiceFID"], true);

                    tzCommandError = DBMan.dbSelect(out dataTableInvoice);
                    if (tzCommandError != TzCommandError.None)
                    {
                        return tzCommandError;
                    }

                    if (dataTableInvoice == null
                        || dataTableInvoice.Rows.Count == 0)
                    {
                        return TzCommandError.CouldNotReadDataRecord;
                    }

                    // Starts as a single None; a result that is still a single None counts as
                    // success and is cleared below, and anything else is logged per invoice.
                    var tzCommandErrors = new List<TzCommandError>() { TzCommandError.None };
                    try
                    {
                        TzPaymentType transactionType;
                        // The transaction ID is passed by ref as serviceID, so CreateOrderRecord
                        // can change it for its own use.
                        int serviceID = paymentTransactionRow[TzPaymentOrderTransactionFilter.TransactionID].IntValue;
                        // Builds this transaction's record or records and returns the type it used
                        // through transactionType.
                        tzCommandErrors = CreateOrderRecord(
                            TZ_CI, settings, dataTableMessage
                            , dataTableInvoice.Rows[0]
                            , (TzPaymentOrderType)orderTableRow[TzPaymentOrderFilter.OrderType].IntValue
                            , ref orderCount, ref serviceID
                            , ref controlAmount
                            , orderTableRow
                            , paymentOrderDetailRow
                            , paymentTransactionRow
                            , orderedTransactions
                            , dataTablePosting.Rows[0]
                            , jokerEnumType
                            , paymentTable
                            , paymentRunTable
                            , bankAccounts
                            , clientTable
                            , dataTableBank
                            , dataTableBankAccount
                            , exchangeRateTable
                            , out transactionType
                            , pfCode
                        );

                        // The first transaction of the whole order decides whether pain.008 output
                        // is a single-collection message.
                        if (!isPain008XSingleCollection.HasValue)
                        {
                            isPain008XSingleCollection = transactionType == TzPaymentType.NonESRDebitBlancoDirect;
                        }

                        if (orderType == TzPaymentOrderType.ReceivablesDebitBlancoDirect
                            && isPain008XSingleCollection.Value != (transactionType == TzPaymentType.NonESRDebitBlancoDirect))
                        {
                            // all must be the same because of Sammelbelastung must be the same: X is singles on Postfinance Accounts
                            return TzCommandError.PaymentOrderCollectiveDebitDirectMixedType;
                        }


                        // Records each distinct type once; e.g. two NonESRIsPredefine transactions
                        // leave a list of one entry.
                        if (!orderedTransactionTypes.Contains(transactionType))
                        {
                            orderedTransactionTypes.Add(transactionType);
                        }

                        // A single None means no error for this invoice, so nothing is added to
                        // the protocol.
                        if (tzCommandErrors.Count == 1 && tzCommandErrors[0] == TzCommandError.None)
                        {
                            tzCommandErrors.Clear();
                        }
                    }
                    catch (ESRException ex)
                    {
                        // An ESRException from record creation becomes a single protocol entry
                        // carrying its command error.
                        tzCommandErrors = new List<TzCommandError>() { ex.CommandError };
                    }


                    if (tzCommandErrors.Count > 0)
                    {
                        foreach (TzCommandError command in tzCommandErrors)
                        {
                            // Each error is logged together with a copy of the invoice row, so the
                            // output table names the failing invoice.
                            ErrorProtocol.Add(new TzErrorItem(command, new TzDataRow(dataTableInvoice.Rows[0])));
                        }
                    }
                }

                // EZAG and DebitBlanco put all details into one order object. It is created on the
                // first detail and takes that detail's date and giro number; later details must
                // have the same date.
                if (orderType == TzPaymentOrderType.PayblesESRPostal
                    || orderType == TzPaymentOrderType.ReceivablesDebitBlanco)
                {
                    EZAG.EZAGPaymentOrder EZAGOrder = null;
                    TzDirectDebitPaymentOrder directDebitOrder = null;
                    if (esrOrders.Count == 0)
                    {
                        if (orderType == TzPaymentOrderType.PayblesESRPostal)
                        {
                            // The EZAG due date is the payment's document date, without its time.
                            EZAGOrder = new EZAG.EZAGPaymentOrder(((DateTime)paymentTable.Rows[0]["docDate"]).Date
                                , paymentOrderDetailRow[TzPaymentOrderDetailFilter.GiroParticipationNumber].StringTrimValue);
                            esrOrders.Add(EZAGOrder);
                        }
                        else
                        {
                            // The direct debit order uses the run's value date, the giro number as
                            // an integer and the SenderID from
                            // ReceivablesOrderSettings_DebitDirect.
                            directDebitOrder = new TzDirectDebitPaymentOrder(
                                ((DateTime)paymentRunTable.Rows[0]["valueDate"]).Date
                                , paymentOrderDetailRow[TzPaymentOrderDetailFilter.GiroParticipationNumber].IntValue
                                , (settings as ReceivablesOrderSettings_DebitDirect).SenderID);
                            esrOrders.Add(directDebitOrder);
                        }
                    }
                    else
                    {
                        if (orderType == TzPaymentOrderType.PayblesESRPostal)
                        {
                            EZAGOrder = esrOrders[0] as EZAG.EZAGPaymentOrder;
                        }
                        else
                        {
                            directDebitOrder = esrOrders[0] as TzDirectDebitPaymentOrder;
                        }
                    }
                    if (orderType == TzPaymentOrderType.PayblesESRPostal)
                    {
                        // For EZAG the date is compared once per detail, even when the detail
                        // added no records.
                        if (((DateTime)paymentTable.Rows[0]["docDate"]).Date != EZAGOrder.DueDate)
                        {
                            return TzCommandError.PaymentOrderDateValueMismatch;
                        }
                        foreach (EZAG.PaymentRecord transactionRecord in orderedTransactions)
                        {
                            EZAGOrder.Add(transactionRecord);
                        }
                    }
                    else
                    {
                        foreach (TzDirectDebitPostalRecord transactionRecord in orderedTransactions)
                        {
                            // For direct debit the value date is compared per record, so a detail
                            // without records is not checked.
                            if (((DateTime)paymentRunTable.Rows[0]["valueDate"]).Date != directDebitOrder.DueDate)
                            {
                                return TzCommandError.PaymentOrderDateValueMismatch;
                            }
                            directDebitOrder.AddRecord(transactionRecord);
                        }
                    }
                    // Clears the list so that the next detail's records are not added twice.
                    orderedTransactions.Clear();

                }

                // Each pain.001 detail becomes one creditor payment block holding that detail's
                // records.
                if (orderType == TzPaymentOrderType.PayblesESR)
                {
                    var payblesOrder = settings as PayblesOrderSettings_Pain001;
                    // A detail may not combine NonESRIsPredefine with any other type: a type list
                    // of NonESRIsPredefine plus one more type has Count 2 and is rejected.
                    if (orderedTransactionTypes.Contains(TzPaymentType.NonESRIsPredefine) && orderedTransactionTypes.Count > 1)
                    {
                        return TzCommandError.SEPANonESRXandInvoiceMix;
                    }

                    ZALVILIX.ICreditorPayment transaction = new ZALVILIX.CreditorPayment();

                    // The payment information ID is built from the order header and the detail.
                    transaction.PmtInfId = TzPaymentOrderHelper.GetOrderDetailID(orderTableRow, paymentOrderDetailRow);
                    // The method is NonESR when the detail contains NonESRIsPredefine; after the
                    // check above, that is then its only type.
                    transaction.PmtMtd = orderedTransactionTypes.Contains(TzPaymentType.NonESRIsPredefine)
                        ? ZALVILIX.PaymentMethodCode.CreditTransferNonESR
                        : ZALVILIX.PaymentMethodCode.CreditTransferESR;

                    // Batch booking and express priority come from the pain.001 settings of the
                    // order.
                    transaction.BtchBookg = payblesOrder.IsBatchBooking;
                    // The requested execution date is the payment run's document date.
                    transaction.ReqdExctnDt = ((DateTime)paymentRunTable.Rows[0]["docDate"]).Date;
                    if (payblesOrder.IsExpressPayment)
                    {
                        transaction.InstrPrty = ZALVILIX.PriorityCode.High;
                    }

                    // The client is the debtor of a creditor transfer; its name and address fill
                    // the debtor block.
                    transaction.Dbtr.Nm = clientTable.Rows[0][TzClientFilter.ClientName].StringTrimValue;

                    FillPostalAddress(true, true, transaction.Dbtr.PstlAdr
                        , clientTable.Rows[0][TzClientFilter.Address1].StringTrimValue
                        , clientTable.Rows[0][TzClientFilter.ZipCode].StringTrimValue
                        , clientTable.Rows[0][TzClientFilter.City].StringTrimValue
                        , clientTable.Rows[0][TzClientFrnFilter.CommercialRegisterPlace].StringTrimValue
                    );
                    
                    // IBAN Pflicht, Postkonto nicht möglich
                    transaction.DbtrAcct.IBAN = dataTableBankAccount.Rows[0][TzBankAccountFilter.IBAN].StringTrimValue.Replace(" ", string.Empty);

                    transaction.Tp = payblesOrder.CashAccountType;

                    // A bank row is required here for the BIC; for pain.001 a missing bank is only
                    // reported at this point.
                    if (dataTableBank == null || dataTableBank.Rows.Count == 0)
                    {
                        return TzCommandError.PaymentOrderBankMissing;
                    }
                    transaction.Bank.BICFI = dataTableBank.Rows[0][TzBankFilter.DirectoryEntry].StringTrimValue;

                    // The detail's records are expected to be creditor payment details and are
                    // added in transaction order.
                    foreach (ZALVILIX.ICreditorPaymentDetail transactionRecord in orderedTransactions)
                    {
                        transaction.CdtTrfTxInf.Add(transactionRecord);
                    }
                    pain001Orders.Add(transaction);
                    orderedTransactions.Clear();
                }

                //LSV and DebitDirect
                if (orderType == TzPaymentOrderType.ReceivablesDebitBlancoDirect)
                {
                    // Each pain.008 detail becomes one debtor payment block, with the client as
                    // creditor.
                    var receivablesOrder = settings as ReceivablesOrderSettings_Pain008;
                    ZALVILIX.DebtorPayment transaction = new ZALVILIX.DebtorPayment();

                    transaction.PmtInfId = TzPaymentOrderHelper.GetOrderDetailID(orderTableRow, paymentOrderDetailRow);
                    // The requested collection date is the payment run's document date.
                    transaction.ReqdColltnDt = ((DateTime)paymentRunTable.Rows[0]["docDate"]).Date;

                    transaction.Cdtr.Nm = clientTable.Rows[0][TzClientFilter.ClientName].StringTrimValue;

                    FillPostalAddress(true, false, transaction.Cdtr.PstlAdr
                        , clientTable.Rows[0][TzClientFilter.Address1].StringTrimValue
                        , clientTable.Rows[0][TzClientFilter.ZipCode].StringTrimValue
                        , clientTable.Rows[0][TzClientFilter.City].StringTrimValue
                        , clientTable.Rows[0][TzClientFrnFilter.CommercialRegisterPlace].StringTrimValue
                    );

                    if (dataTableBank == null || dataTableBank.Rows.Count == 0)
                    {
                        return TzCommandError.PaymentOrderBankMissing;
                    }
                    transaction.CdtrAgt.BICFI = dataTableBank.Rows[0][TzBankFilter.DirectoryEntry].StringTrimValue;
                    transaction.CdtrAgt.BC = dataTableBank.Rows[0][TzBankFilter.BCNumber].StringTrimValue;
                    // The creditor identification is set unless the order is a single-collection
                    // message, i.e. also when no transaction has fixed the flag yet.
                    if (isPain008XSingleCollection != true)
                    {
                        transaction.CdtrAgt.Id = dataTableBankAccount.Rows[0][TzBankAccountFilter.CreditorIdentification].StringTrimValue;
                    }
                    // The SenderId is taken from the first collected account row, which belongs to
                    // the first detail, not from the current detail.
                    transaction.SenderId = dataTableClientBankAccount.Rows[0][TzBankAccountFilter.GiroParticipantNumber].StringTrimValue;

                    // Banks recognised by IsPFCode get the express direct debit service level; all
                    // others get the plain one.
                    if (pfCode)
                    {
                        transaction.PmtTpInf.SvcLvl = ZALVILIX.DebtorServiceLevel.DirectDebitExpress;
                    }
                    else
                    {
                        transaction.PmtTpInf.SvcLvl = ZALVILIX.DebtorServiceLevel.DirectDebit;
                    }

                    // An account without IBAN is identified by its postal account number instead.
                    if (string.IsNullOrWhiteSpace(dataTableBankAccount.Rows[0][TzBankAccountFilter.IBAN].StringTrimValue))
                    {
                        transaction.CdtrAcct.Id = dataTableBankAccount.Rows[0][TzBankAccountFilter.PostalAccountNumber].StringTrimValue;
                    }
                    else
                    {
                        transaction.CdtrAcct.IBAN = dataTableBankAccount.Rows[0][TzBankAccountFilter.IBAN].StringTrimValue.Replace(" ", string.Empty);
                    }

                    transaction.PmtTpInf.LclInstrm = receivablesOrder.DebtorInstrument;

                    foreach (ZALVILIX.DebtorPaymentDetail transactionRecord in orderedTransactions)
                    {
                        transaction.DrctDbtTxInf.Add(transactionRecord);
                    }
                    pain008Orders.Add(transaction);
                    orderedTransactions.Clear();
                }
            }

            // Errors collected for any invoice stop the run before serialization; the protocol is
            // output as a table and the bank account table is not.
            if (ErrorProtocol.Count > 0)
            {
                TZ_CI.AddOutTable(ErrorProtocol.ToDataTable(), null, true);
                return TzCommandError.PaymentOrderErrorDetected;
            }

            // Serializes by order type from the records and containers built above.
            switch (orderType)
            {
                case TzPaymentOrderType.PayblesDTA:
                    //if order is a DTA, add transaction number 8XX to control sum
                    TA890PaymentRecord record890 = new TA890PaymentRecord();
                    var settingsDTA = settings as PayblesOrderSettings_DTA;
                    // The trailer carries the sum of all record amounts accumulated in
                    // controlAmount.
                    record890.Amount = (double)controlAmount;
                    record890.SetTransactionNumber(String.Empty, String.Empty);
                    record890.Currency = String.Empty;
                    record890.DataFileCreatorID = settingsDTA.CreatorID;
                    record890.DataFileSenderID = settingsDTA.SenderID;
                    record890.CreationDate.DateTime = DateTime.Now;

                    // The trailer follows all transaction rows, e.g. 5 transaction rows give
                    // sequence number 6; the count includes transactions skipped for having no
                    // posting.
                    record890.EntrySequenceNumber = paymentOrderTransactionDataTable.Rows.Count + 1;

                    orderedTransactions.Add(record890);

                    // The DTA text is built from every detail's records with the 890 trailer last.
                    PaymentDataFactory.generateDTAString(orderedTransactions, out orderString);
                    break;
                case TzPaymentOrderType.ReceivablesLSV:
                    var settingsLSV = settings as ReceivablesOrderSettings_LSV;
                    // The LSV order uses the sender and creator IDs and the test flag from the LSV
                    // settings, dated now.
                    var LSVOrder = new TzLSVPlusOrder(settingsLSV.SenderID, settingsLSV.CreatorID
                        , DateTime.Now, settingsLSV.IsTest);
                    foreach (TzLSVPlus875Record record in orderedTransactions)
                    {
                        LSVOrder.AddRecord(record);
                    }
                    // The check runs on the order after all records are added.
                    if (!LSVOrder.IsSameCurrency())
                    {
                        return TzCommandError.LSVOneCurrencyPerOrder;
                    }
                    // Appends to the empty initial orderString.
                    orderString += LSVOrder.ToString();
                    break;
                case TzPaymentOrderType.PayblesESRPostal:
                    // esrOrders holds the single shared EZAG order.
                    foreach (EZAG.EZAGPaymentOrder record in esrOrders)
                    {
                        orderString += record.ToString();
                    }
                    break;
                case TzPaymentOrderType.ReceivablesDebitBlanco:
                    foreach (TzDirectDebitPaymentOrder record in esrOrders)
                    {
                        // An ESRException while writing the direct debit order is returned as its
                        // command error instead of a text.
                        try
                        {
                            orderString += record.ToString();
                        }
                        catch (ESRException ex)
                        {
                            return ex.CommandError;
                        }
                    }
                    break;
                case TzPaymentOrderType.PayblesESR:
                    // The message header party is the client, with the same address fields as the
                    // payment blocks.
                    ZALVILIX.IParty debtor = new ZALVILIX.Party();
                    debtor.Nm = clientTable.Rows[0][TzClientFilter.ClientName].StringTrimValue;

                    FillPostalAddress(true, true, debtor.PstlAdr
                        , clientTable.Rows[0][TzClientFilter.Address1].StringTrimValue
                        , clientTable.Rows[0][TzClientFilter.ZipCode].StringTrimValue
                        , clientTable.Rows[0][TzClientFilter.City].StringTrimValue
                        , clientTable.Rows[0][TzClientFrnFilter.CommercialRegisterPlace].StringTrimValue
                    );

                    // pain.001 messages are written with the pain_001_001_03_ch_02 manager.
                    ZALVILIX.pain_001_001Manager manager
                        = new ZALVILIX.pain_001_001_03_ch_02Manager(debtor);

                    // The software name and the file version identify the producing application in
                    // the message.
                    manager.SoftwareName = "Obbenix Financial Accounting";
                    manager.SoftwareVersion = TzUtils.GetFileVersion();
                    // The message ID is built from the order header row.
                    manager.MessageID = TzPaymentOrderHelper.GetOrderID(paymentOrderDataTable.Rows[0]);
                    foreach (ZALVILIX.ICreditorPayment order in pain001Orders)
                    {
                        manager.AddPayment(order);
                    }
                    orderString = manager.Serialize();
                    break;

                case TzPaymentOrderType.ReceivablesDebitBlancoDirect:
                    ZALVILIX.Party debtor2 = new ZALVILIX.Party();
                    debtor2.Nm = clientTable.Rows[0][TzClientFilter.ClientName].StringTrimValue;

                    FillPostalAddress(true, false, debtor2.PstlAdr
                        , clientTable.Rows[0][TzClientFilter.Address1].StringTrimValue
                        , clientTable.Rows[0][TzClientFilter.ZipCode].StringTrimValue
                        , clientTable.Rows[0][TzClientFilter.City].StringTrimValue
                        , clientTable.Rows[0][TzClientFrnFilter.CommercialRegisterPlace].StringTrimValue
                    );

                    ZALVILIX.pain_008_001Manager manager2 = null;
                    // Not single collection uses the ch_03 manager; single collection with pfCode
                    // uses chsdd_02; single collection otherwise uses ch_01.
                    if (!isPain008XSingleCollection.Value)
                    {
                        manager2 = new ZALVILIX.pain_008_001_02_ch_03Manager(debtor2);
                    }
                    else if (pfCode)
                    {
                        manager2 = new ZALVILIX.pain_008_001_02_chsdd_02Manager(debtor2);
                    }
                    else
                    {
                        manager2 = new ZALVILIX.pain_008_001_02_ch_01Manager(debtor2);
                    }


                    manager2.SoftwareName = "Obbenix Financial Accounting";
                    manager2.SoftwareVersion = TzUtils.GetFileVersion();
                    manager2.MessageID = TzPaymentOrderHelper.GetOrderID(paymentOrderDataTable.Rows[0]);

                    foreach (ZALVILIX.DebtorPayment order in pain008Orders)
                    {
                        manager2.AddPayment(order);
                    }
                    orderString = manager2.Serialize();
                    break;
            }

            // On success the bank account rows of all details are returned as an output table.
            TZ_CI.AddOutTable(dataTableClientBankAccount);
            return TzCommandError.None;
        }
        #endregion
    }
    #endregion
}
