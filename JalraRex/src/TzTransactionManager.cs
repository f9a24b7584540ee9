/*
 * Sets up the manager that imports transactions, postings, invoices, payments and payment runs
 * from the incoming DataSet, and reports their progress and errors. Init must run first: it
 * creates the error protocols, number arrays and hashtables, and resolves the table and field
 * names. The dt_ properties use those names to look up tables in DS_IN. PreImport then puts
 * primary keys on the incoming tables, runs the base preparation and loads fiscal years and client
 * settings from the fiscal-year and client managers. StartManager, ProgressManager and StopManager
 * report progress for all five tables.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Collections;

using System.Net.Http;
using System.Net.Http.Headers;
using IxtaVik;
using TelbeNix;

namespace JalraRex
{
    internal partial class TzTransactionManager : TzBaseManager
    {
        #region preparation

        // Felder
        internal Guid lastTransactionID;
        internal Guid lastInvoiceID;
        internal bool isLastInsert;
        /// <summary>
        /// Init creates this and the other three hashtables as new, empty instances.
        /// </summary>
        internal Hashtable hashTransactions;	
        internal Hashtable hashInvoices;
        internal Hashtable hashPayments;		//mydoc -			Zahlungen
        internal Hashtable hashPaymentRuns;		//mydoc -			Zahlläufe
        /// <summary>
        /// Init does not set this field, so it starts as null.
        /// </summary>
        internal TzDataTable lastCurrencyRate;	//mydoc -			letzte Währungsdatei mit ihrem Kurs

        /// <summary>
        /// Nothing in this part of the class sets this flag, so it keeps its default value of
        /// false.
        /// </summary>
        private bool allowBookClosedFY;         //mydoc -			ob auf abgeschlossene GJs gebucht werden darf
        private DataTable dtJoker;
        private DataTable dt_FiscalYears;       //mydoc -			Geschäftsjahre
        private DataTable dt_VATRates;
        //mydoc -			Steuersätze
        private Dictionary<int, int> dict_CostCenterAccounts;
        /// <summary>
        /// PreImport reads this from the client row and then lets parent.addMissingCCPosting
        /// override it when that has a value.
        /// </summary>
        private bool addMissingCCPosting;
        //mydoc -			ob eine KST-Erweiterungsbuchung aufgrund einer fehlenden vorhanden ist, eventuell angelegt werden soll
        private DataTable dt_CostCenterMethods;
        private HashSet<int> hashCCM;
        private Dictionary<int, List<DataRow>> dictCCM;
        private TzErrorProtocol transactionErrors;
        //mydoc -			Errorprotokolle
        private TzErrorProtocol postingErrors;
        private TzErrorProtocol invoiceErrors;
        private TzErrorProtocol paymentErrors;
        private TzErrorProtocol paymentRunErrors;
        /// <summary>
        /// Init creates both number dictionaries empty. dictNumbers holds one array per int key,
        /// and fyNumbers holds a list of arrays per key.
        /// </summary>
        private Dictionary<int, TzTransactionNumberArray> dictNumbers;
        //mydoc -			Dictionary für Buchungsnummern
        private Dictionary<int, List<TzTransactionNumberArray>> fyNumbers;
        private TzNumberArray salesInvoiceNumbers;
        //mydoc -			Arrays für Ausgangsrechnungen
        private TzNumberArray purchaseInvoiceNumbers;
        //mydoc -			Arrays für Eingangsrechnungen
        private HashSet<Guid> linkedTransactionIDs;
        //mydoc -			hier stehen die TransactionIDs alle Buchungen, die bereits Verknüpfungen haben. Wird für Validierung gebraucht
        private HashSet<Guid> originTransactionIDs;
        //mydoc -			hier stehen die TransactionIDs alle Buchungen, die bereits Olein_id haben. Wird für Validierung gebraucht
        private HashSet<Guid> bankLinkTransactionIDs;
        //mydoc -			hier stehen die TransactionIDs alle Buchungen, die bereits Verknüpfungen haben. Wird für Validierung gebraucht
        private HashSet<Guid> recurrentInvoiceIDs;
        //mydoc -			hier stehen die InvoiceIDs alle Rechnungen, die recurring sind. Wird für Validierung gebraucht

        private DataRelation relTransactionInvoice;
        //mydoc -			eine Relation

        // freie Rechnungsnummern
        private TzCharacterNumberArray salesInvoiceFreeNumbers;
        //mydoc -			Arrays für Ausgangsrechnungen
        private TzCharacterNumberArray purchaseInvoiceFreeNumbers;
        //mydoc -			Arrays für Eingangsrechnungen
        private bool incSalesInvFreeNumber;
        private bool incPurchaseInvFreeNumber;

        /// <summary>
        /// Init creates a new BalanceManager for each run.
        /// </summary>
        BalanceManager balanceManager;
        #region Mandalink
        private bool isMandalinkActive;
        #endregion Mandalink

        // Feldnamen
        private string transactionTableName;
        private string postingTableName;
        private string invoiceTableName;
        private string paymentTableName;
        private string paymentRunTableName;
        /// <summary>
        /// Init fills these column short names from the filter enums through TzAttributProvider.
        /// PreImport uses the ID names to build primary keys.
        /// </summary>
        private string transactionID_name;
        private string transactionFID_name;
        private string transactionTypeFID_name;
        private string postingTypeFID_name;
        private string docDate_name;
        private string docDateUntil_name;
        private string postingIndex_name;
        private string invoiceID_name;
        private string invoiceFID_name;
        private string invoiceDate_name;
        private string paymentID_name;
        private string paymentRunID_name;
        private string vatID_name;
        private string vatFID_name;
        private string vatPeriodFID_name;
        private string fyDateFrom_name;
        private string fyDateUntil_name;
        private string fiscalYearsBegin;
        private string fiscalYearsEnd;

        #region Mandalink
        private ArrayList mandalinkTransactionIDs;
        #endregion Mandalink

        private PostingComparer postingComparer;
        private List<FY> listFiscalYears;

        // Zähler
        private int transactionNewCount;
        private int transactionChangedCount;
        private int invoiceNewCount;
        private int invoiceChangedCount;
        private int transactionErrorsCount;
        private int transactionRowsCount;
        private int postingErrorsCount;
        private int postingRowsCount;
        private int invoiceErrorsCount;
        private int invoiceRowsCount;
        private int paymentErrorsCount;
        private int paymentRowsCount;
        private int paymentRunErrorsCount;
        private int paymentRunRowsCount;

        // Die folgenden Datentabellen sind Properties, die sie zurueckliefern unter heranziehung der DataSets aus denene sie Tabellen extrahieren
        // die DataSets werden bei Komandoaufruf uebergeben
        internal DataTable dt_Transactions
        {
            get
            {
                if (DS_IN != null)
                    return DS_IN.Tables[transactionTableName];
                else
                    return null;
            }
        }
        internal DataTable dt_Postings
        {
            get
            {
                if (DS_IN != null)
                    return DS_IN.Tables[postingTableName];
                else
                    return null;
            }
        }
        internal DataTable dt_Invoices
        {
            get
            {
                if (DS_IN != null)
                    return DS_IN.Tables[invoiceTableName];
                else
                    return null;
            }
        }
        internal DataTable dt_Payments
        {
            get
            {
                if (DS_IN != null)
                    return DS_IN.Tables[paymentTableName];
                else
                    return null;
            }
        }
        internal DataTable dt_PaymentRuns
        {
            get
            {
                if (DS_IN != null)
                    return DS_IN.Tables[paymentRunTableName];
                else
                    return null;
            }
        }


        /// <summary>
        /// Tells the base manager that Transaction is the main table of this manager.
        /// </summary>
        internal override TzTable TableEnum
        {
            get { return TzTable.Transaction; }
        }

        //mydoc -			allgemeine methoden
        internal override List<TzTable> GetTables()
        {

            List<TzTable> tables = base.GetTables();

            tables.Add(TzTable.Transaction);
            tables.Add(TzTable.Posting);
            tables.Add(TzTable.Invoice);
            tables.Add(TzTable.Payment);
            tables.Add(TzTable.PaymentRun);

            return tables;

        }
        /// <summary>
        /// Registers each table with the row source it reads from, then runs the base start. A
        /// table whose property returns null is passed on as null.
        /// </summary>
        internal override void StartManager()
        {
            // Tabellenfortschritt
            StartManagerProtocol(TzTable.Transaction, dt_Transactions);
            StartManagerProtocol(TzTable.Posting, dt_Postings);
            StartManagerProtocol(TzTable.Invoice, dt_Invoices);
            StartManagerProtocol(TzTable.Payment, dt_Payments);
            StartManagerProtocol(TzTable.PaymentRun, dt_PaymentRuns);

            base.StartManager();
        }

        /// <summary>
        /// Repeats one pattern for each of the five protocols. First it moves pending validator
        /// errors into the protocol, then it reports only if the error count or the row counter
        /// changed since the last report. Example: with stored values 2 errors and 500 rows, and a
        /// protocol now at 2 errors and 600 rows, the counter differs, so both values are stored
        /// and the protocol is reported. At 2 and 500 nothing is sent.
        /// </summary>
        internal override void ProgressManager()
        {
            // The validator's errors are moved in before the comparison so that they count toward
            // the change check in the same call.
            if (parent.validator != null)
                parent.validator.MoveValidationErrors(transactionErrors);
            if (transactionErrors.Count != transactionErrorsCount ||
                transactionErrors.counter != transactionRowsCount)
            {
                transactionErrorsCount = transactionErrors.Count;
                transactionRowsCount = transactionErrors.counter;
                ProgressManagerProtocol(transactionErrors);
            }

            if (parent.validator != null)
                parent.validator.MoveValidationErrors(postingErrors);
            if (postingErrors.Count != postingErrorsCount ||
                postingErrors.counter != postingRowsCount)
            {
                postingErrorsCount = postingErrors.Count;
                postingRowsCount = postingErrors.counter;
                ProgressManagerProtocol(postingErrors);
            }
            if (parent.validator != null)
                parent.validator.MoveValidationErrors(invoiceErrors);
            if (invoiceErrors.Count != invoiceErrorsCount ||
                invoiceErrors.counter != invoiceRowsCount)
            {
                invoiceErrorsCount = invoiceErrors.Count;
                invoiceRowsCount = invoiceErrors.counter;
                ProgressManagerProtocol(invoiceErrors);
            }
            if (parent.validator != null)
                parent.validator.MoveValidationErrors(paymentErrors);
            if (paymentErrors.Count != paymentErrorsCount ||
                paymentErrors.counter != paymentRowsCount)
            {
                paymentErrorsCount = paymentErrors.Count;
                paymentRowsCount = paymentErrors.counter;
                ProgressManagerProtocol(paymentErrors);
            }
            if (parent.validator != null)
                parent.validator.MoveValidationErrors(paymentRunErrors);
            if (paymentRunErrors.Count != paymentRunErrorsCount ||
                paymentRunErrors.counter != paymentRunRowsCount)
            {
                paymentRunErrorsCount = paymentRunErrors.Count;
                paymentRunRowsCount = paymentRunErrors.counter;
                ProgressManagerProtocol(paymentRunErrors);
            }
            // Base progress runs last, after the per-table protocols are brought up to date.
            base.ProgressManager();
        }


        /// <summary>
        /// Unlike StartManager, the base stop runs first here, and then each table is closed with
        /// the same error code.
        /// </summary>
        internal override void StopManager(TzCommandError err)
        {
            base.StopManager(err);

            // Tabellenfortschritt
            StopManagerProtocol(TzTable.Transaction, err);
            StopManagerProtocol(TzTable.Posting, err);
            StopManagerProtocol(TzTable.Invoice, err);
            StopManagerProtocol(TzTable.Payment, err);
            StopManagerProtocol(TzTable.PaymentRun, err);

        }
        /// <summary>
        /// Calls base.Init first. This matters because transactionErrors below takes errProtocol,
        /// which is set there.
        /// </summary>
        internal override void Init()
        {
            base.Init();

            postingComparer = new PostingComparer();
            period = 10000;
            lastTransactionID = Guid.Empty;
            lastInvoiceID = Guid.Empty;
            isLastInsert = false;

            //mydoc -			Errorprotokolle
            transactionErrors = errProtocol;

            postingErrors = new TzErrorProtocol(TzTable.Posting);
            invoiceErrors = new TzErrorProtocol(TzTable.Invoice);
            paymentErrors = new TzErrorProtocol(TzTable.Payment);
            paymentRunErrors = new TzErrorProtocol(TzTable.PaymentRun);

            // Creates an empty table with the VATRate schema. It holds no rows at this point.
            dt_VATRates = new TzDataRow(TzTable.VATRate).CreateTableSchema();

            //mydoc -			Dictionary für Buchungsnummern
            dictNumbers = new Dictionary<int, TzTransactionNumberArray>();
            fyNumbers = new Dictionary<int, List<TzTransactionNumberArray>>();

            //mydoc -			Arrays für Ausgangsrechnungen
            salesInvoiceNumbers = new TzNumberArray();
            //mydoc -			Arrays für Eingangsrechnungen
            purchaseInvoiceNumbers = new TzNumberArray();

            // freie Rechnungsnummern
            //mydoc -			Arrays für freie Ausgangsrechnungsnummern
            salesInvoiceFreeNumbers = new TzCharacterNumberArray();
            //mydoc -			Arrays für freie Eingangsrechnungsnummern
            purchaseInvoiceFreeNumbers = new TzCharacterNumberArray();

            //mydoc -			Hashtables für Transactions, Invoices, Payments und PaymentRuns
            hashTransactions = new Hashtable();
            hashInvoices = new Hashtable();
            hashPayments = new Hashtable();
            hashPaymentRuns = new Hashtable();
            balanceManager = new BalanceManager();

            // Tabellennamen
            transactionTableName = TzTableProvider.Instance.GetTableName(TzTable.Transaction);
            postingTableName = TzTableProvider.Instance.GetTableName(TzTable.Posting);
            invoiceTableName = TzTableProvider.Instance.GetTableName(TzTable.Invoice);
            paymentTableName = TzTableProvider.Instance.GetTableName(TzTable.Payment);
            paymentRunTableName = TzTableProvider.Instance.GetTableName(TzTable.PaymentRun);

            // Feldnamen
            transactionID_name = TzAttributProvider.GetShortName(TzTransactionFilter.TransactionID);
            transactionFID_name = TzAttributProvider.GetShortName(TzPostingFilter.TransactionFID);
            transactionTypeFID_name = TzAttributProvider.GetShortName(TzTransactionFilter.ReleaseStatus);
            postingTypeFID_name = TzAttributProvider.GetShortName(TzPostingFilter.PostingTypeFID);
            docDate_name = TzAttributProvider.GetShortName(TzTransactionFilter.DocumentDate);
            docDateUntil_name = TzAttributProvider.GetShortName(TzFiscalYearFilter.DocDateUntil);
            postingIndex_name = TzAttributProvider.GetShortName(TzPostingFilter.PostingIndex);
            invoiceID_name = TzAttributProvider.GetShortName(TzInvoiceFilter.InvoiceID);
            invoiceFID_name = TzAttributProvider.GetShortName(TzPostingFilter.InvoiceFID);
            invoiceDate_name = TzAttributProvider.GetShortName(TzInvoiceFilter.InvoiceDate);
            paymentID_name = TzAttributProvider.GetShortName(TzPaymentFilter.PaymentID);
            paymentRunID_name = TzAttributProvider.GetShortName(TzPaymentRunFilter.PaymentRunID);
            vatID_name = TzAttributProvider.GetShortName(TzVATFilter.VATID);
            vatFID_name = TzAttributProvider.GetShortName(TzVATRateFilter.VATFID);
            vatPeriodFID_name = TzAttributProvider.GetShortName(TzVATRateFilter.VATPeriodFID);
            fyDateFrom_name = TzAttributProvider.GetShortName(TzFiscalYearFilter.DateFrom);
            fyDateUntil_name = TzAttributProvider.GetShortName(TzFiscalYearFilter.DateUntil);

            #region Mandalink
            // Starts with an empty list of Mandalink transaction IDs.
            mandalinkTransactionIDs = new ArrayList();
            #endregion Mandalink
        }

        /// <summary>
        /// Returns the first error found. It puts primary keys on the incoming tables, runs the
        /// base preparation, then loads fiscal years and client settings.
        /// </summary>
        internal override TzCommandError PreImport()
        {
            // erst mal sicherheitshalber die DataTables auf alle Fälle haben
            try
            {
                if (dt_Transactions != null) dt_Transactions.PrimaryKey = new DataColumn[] { dt_Transactions.Columns[transactionID_name] };
            }
            catch (System.Threading.ThreadAbortException)
            {
                throw;
            }
            catch (Exception)
            {
            }
            try
            {
                if (dt_Invoices != null) dt_Invoices.PrimaryKey = new DataColumn[] { dt_Invoices.Columns[invoiceID_name] };
            }
            catch (System.Threading.ThreadAbortException)
            {
                throw;
            }
            catch (Exception)
            {
            }
            try
            {
                if (dt_Payments != null) dt_Payments.PrimaryKey = new DataColumn[] { dt_Payments.Columns[paymentID_name] };
            }
            catch (System.Threading.ThreadAbortException)
            {
                throw;
            }
            catch (Exception)
            {
            }
            try
            {
                if (dt_PaymentRuns != null) dt_PaymentRuns.PrimaryKey = new DataColumn[] { dt_PaymentRuns.Columns[paymentRunID_name] };
            }
            catch (System.Threading.ThreadAbortException)
            {
                throw;
            }
            catch (Exception)
            {
            }

            // dann jetzt erst die Base-Klasse aufrufen ......
            TzCommandError err = base.PreImport();
            if (err != TzCommandError.None)
                return err;

            // holen der FYs
            TzBaseManager mgr = parent.GetManager(TzTable.FiscalYear);
            if (mgr != null) ((TzFiscalYearManager)mgr).GetData(ref dt_FiscalYears);

            if (dt_FiscalYears == null)
                return TzCommandError.MissingOrInvalidDataTable;

            // Mandanteneinstellungen holen
            mgr = parent.GetManager(TzTable.Client);
            if (mgr != null)
            {
                TzClientManager clientMgr = (TzClientManager)mgr;
                DataTable dt = null;
                clientMgr.GetData(ref dt);
                incSalesInvFreeNumber = (bool)dt.Rows[0]["incSalesInvFreeNum"];
                incPurchaseInvFreeNumber = (bool)dt.Rows[0]["incPurchaseInvFreeNum"];
                addMissingCCPosting = (bool)dt.Rows[0]["autoCreateCCPosting"];
            }
            else return TzCommandError.MissingOrInvalidDataTable;

            // A value set on the parent overrides the client setting for adding missing CC
            // postings.
            if (parent.addMissingCCPosting.HasValue)
                addMissingCCPosting = parent.addMissingCCPosting.Value;

            // err is always TzCommandError.None here, because every earlier error has already
            // returned.
            return err;
        }
        #endregion preparation
    }
}
