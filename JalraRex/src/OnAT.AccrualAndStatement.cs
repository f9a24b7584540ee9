/*
 * Builds accounting data for a client from dataset input. It makes a reversing accrual copy of an
 * existing transaction with its postings, lists recent posting texts that start with a given
 * prefix, and builds an account statement. Each method reads its parameters from the client
 * object's input tables and runs its queries through one TzDBManager, setting Table and SelFlt
 * again before each dbSelect. A required step that fails ends the method with that step's
 * TzCommandError, and results are added to the client's output tables.
 */
using System;
using System.Collections;
using IxtaVik;
using System.Data;

namespace JalraRex
{
    /// <summary>
    /// SQL-Transaktionen fuer Acounting Transaction
    /// </summary>
    internal partial class OnAT : TransactionCommon
    {
        #region Accrual (XA420010)

        #region bllSingleAccrual(TzNetClient TZ_CI)

        /// <summary>
        /// Einzelne Abgrenzung erstellen
        /// </summary>
        /// <param name="TZ_CI"></param>
        internal static TzCommandError bllSingleAccrual(TzNetClient TZ_CI)
        {
            TzCommandError err = TzCommandError.cmdNO_ERROR;

            System.Data.DataSet ds_in  = TZ_CI.ds_in;
            System.Data.DataSet ds_out = TZ_CI.ds_out;

            // Only the first row of the Accrual table is read. The direct casts below need
            // invoiceID as Guid, date as DateTime and isUserDate as bool, and they throw on DBNull
            // or other types.
            System.Data.DataTable dt_in = ds_in.Tables["Accrual"];

            System.Guid invoiceID = (System.Guid)dt_in.Rows[0]["invoiceID"];
            DateTime periodeDate  = (DateTime)dt_in.Rows[0]["date"];
            bool isUserDate = (bool)dt_in.Rows[0]["isUserDate"];

            // One manager serves every query in this method; each query sets Table and SelFlt
            // again before adding its criteria.
            TzDBManager dbMan = new TzDBManager(TZ_CI);

            TzDataTable TZtbl_posting = null;

            /************************************************
             * 1. Ausgangsbeleg eines Buchungsstapels holen *
             ************************************************/
            dbMan.Table  = TzTable.TR_Transaction;
            // All own and foreign columns are loaded so the row can be exported later as a
            // complete transaction copy.
            dbMan.SelFlt = dbMan.SelFlt.All;
            dbMan.FrnFlt = dbMan.FrnFlt.All;

            dbMan.Criteria.Add(TzTransactionFilter.ID, TzSQLOperator.Equal, invoiceID);
            // Filtering on the client as well as the ID means a transaction of another client is
            // not found.
            dbMan.Criteria.Add(TzTransactionFrnFilter.ClientID, TzSQLOperator.Equal, TZ_CI.ClientID);

            err = dbMan.dbSelect(out TZtbl_posting);

            if (err != TzCommandError.cmdNO_ERROR)
                return err;

            if (TZtbl_posting.Rows.Count == 0)
                return TzCommandError.cmdDB_RECORD_NOT_FOUND;

            TzDataRow invoice = TZtbl_posting.Rows[0];
            // The copy gets a fresh Guid; every posting is relinked to it in the loop below, while
            // the source ID stays only in invoiceID.
            invoice.Guid      = System.Guid.NewGuid();

            // The source's OTR number and date are saved before the date is overwritten;
            // accrualNumber feeds the fallback number and invocieDate feeds the sign reversal test
            // in the posting loop.
            int accrualNumber    = invoice[TzTransactionFilter.OTRNumber].IntValue;
            DateTime invocieDate = invoice[TzTransactionFilter.TransactionDate].DateValue;

            #region Ab welchem Datum ist der Beleg im Folgemonat, wird || sonst Issue oder manuelle Buchungen

            // Without a user date, the input date is ignored and the accrual lands on the last day
            // of the source's month: first of the month, plus one month, minus one day. A source
            // on the 15th of a 30-day month gives the 1st, then the 1st of the next month, then
            // the 30th.
            if (!isUserDate)
            {
                // bei Monatswechsel wird automatisch vom letzten Datum des Monats genommen
                DateTime d = new DateTime(invocieDate.Year, invocieDate.Month, 1);
                d = d.AddMonths(1);
                periodeDate = d.AddDays(-1);
                invoice[TzTransactionFilter.TransactionDate].Value = periodeDate;
            }

            else
            {
                // With a user date, the date from the input row is taken unchanged.
                invoice[TzTransactionFilter.TransactionDate].Value = periodeDate;
            }
            #endregion

            #region Geschaeftsjahr des laufenden Monats holen
            /****************************************************
             * 2. Geschaeftsjahr des laufenden Monats holen   *
             ***************************************************/
            dbMan.Table  = TzTable.BA_FiscalYear;
            dbMan.SelFlt = dbMan.SelFlt.Empty | TzFiscalYearFilter.ID;

            dbMan.Criteria.Add(TzFiscalYearFilter.DocumClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
            // The bounds are shifted by one day, so a period date equal to the first or last day
            // of a fiscal year still matches that fiscal year.
            dbMan.Criteria.Add(TzFiscalYearFilter.ToDate, TzSQLOperator.UGreater, periodeDate.Date.AddDays(-1));
            dbMan.Criteria.Add(TzFiscalYearFilter.FromDate, TzSQLOperator.ULess, periodeDate.Date.AddDays(1));

            TzDataTable TZTbl_FiscYear = null;

            err = dbMan.dbSelect(out TZTbl_FiscYear);

            if (err != TzCommandError.cmdNO_ERROR)
                return err;

            // -1 is only a start value; both branches below replace it.
            int fiscalYearID = -1;

            if (TZTbl_FiscYear.Rows.Count == 0)
            {
                // When no fiscal year of the client covers the period date, the client object's
                // current fiscal year ID is used instead.
                fiscalYearID = TZ_CI.FiscalYearID;
            }

            else
            {
                // If several fiscal years match, the first row returned is taken.
                fiscalYearID = TZTbl_FiscYear.Rows[0].ID;
            }

            #endregion
            #region Es wird die FiscalYearFilterID(GeschaeftsjahrID) aus der Tabelle FiscalYear(Geaeftsjahr) holen
            /***************************************************************
             * Es wird die FiscalYearFilterID(GeschaeftsjahrID)            *
             * aus der Tabelle FiscalYear(Geaeftsjahr) fuer den            *
             * aktuellen Client holen                                      *
             **************************************************************/
            dbMan.Table  = TzTable.BA_FiscalYear;
            // This second lookup on the same table uses the chosen ID to read IDFiscalYr; that
            // value, not the row ID, is what the number range lookup below is keyed on.
            dbMan.SelFlt = dbMan.SelFlt.Empty | TzFiscalYearFilter.IDFiscalYr;

            dbMan.Criteria.Add(TzFiscalYearFilter.ID, TzSQLOperator.Equal, fiscalYearID);

            TZTbl_FiscYear = null;

            err = dbMan.dbSelect(out TZTbl_FiscYear);

            if (err != TzCommandError.cmdNO_ERROR)
                return err;

            // Anything other than exactly one row ends the method with record not found, including
            // a fallback ID that does not exist.
            if (TZTbl_FiscYear.Rows.Count != 1)
                return TzCommandError.cmdDB_RECORD_NOT_FOUND;

            int fiscalYearFilterID = TZTbl_FiscYear.Rows[0][TzFiscalYearFilter.IDFiscalYr].IntValue;
            #endregion
            #region Wenn fuer den aktuellen Nutzer ein anderer Geschaeftsjahr definiert ist, wird der benutzt (Also ueberschreibe sie)
            /***************************************************************
             * Wenn fuer den aktuellen Nutzer ein anderer Geschaeftsjahr   *
             * definiert ist, wird der benutzt (Also ueberschreibe sie)    *
             **************************************************************/

            dbMan.Table  = TzTable.SB_UsrFiscYrFilter;
            dbMan.SelFlt = dbMan.SelFlt.Empty | TzUserFiscalYearFilter.BAFiscalYrID;

            // A user-specific entry for this user and fiscal year replaces IDFiscalYr. With
            // several entries the first wins; with none, the value from the fiscal year row stays.
            dbMan.Criteria.Add(TzUserFiscalYearFilter.UserFID, TzSQLOperator.Equal, TZ_CI.UserID);
            dbMan.Criteria.Add(TzUserFiscalYearFilter.ClientFiscalYrID, TzSQLOperator.Equal, fiscalYearID);

            TzDataTable TZTbl_usrFY = null;

            err = dbMan.dbSelect(out TZTbl_usrFY);

            if (err != TzCommandError.cmdNO_ERROR)
                return err;

            if (TZTbl_usrFY.Rows.Count > 0)
            {
                fiscalYearFilterID = TZTbl_usrFY.Rows[0][TzUserFiscalYearFilter.BAFiscalYrID].IntValue;
            }
            #endregion

            #region Wir Holen die OTR-NummerID und den letzen OTRNummeringNumbers
            /***************************************************************
             * Wir Holen die OTR-NummerID und den letzen OTRNummeringNumbers
             * 
             **************************************************************/
            dbMan.Table  = TzTable.BA_OTRNumbRange;
            dbMan.SelFlt = dbMan.SelFlt.Empty | TzNumRangeFilter.OTRNumbering;

            // The number range is looked up by the possibly overridden fiscalYearFilterID.
            dbMan.Criteria.Add(TzNumRangeFilter.BAFiscalYrID, TzSQLOperator.Equal, fiscalYearFilterID);
            // The client column is compared with the client ID.
            dbMan.Criteria.Add(TzNumRangeFilter.DocumClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);

            TzDataTable OTR_NumRange = null;

            err = dbMan.dbSelect(out OTR_NumRange);

            if (err != TzCommandError.cmdNO_ERROR)
                return err;

            // -1 marks that no number range was found. In that case the copy gets the source's OTR
            // number plus one, so a source numbered 41 gives 42; otherwise it gets OTRNumbering
            // unchanged.
            int lastOTRNumber = -1;

            if (OTR_NumRange.Rows.Count == 0)
            {
                // keine OTR-Nummernkreis gefunden
                fiscalYearFilterID = -1;
            }

            else
            {
                lastOTRNumber = OTR_NumRange.Rows[0][TzNumRangeFilter.OTRNumbering].IntValue;
            }
            #endregion

            /***********************
             * 5. Buchungsstapel   *
             **********************/
            invoice[TzTransactionFilter.OTRNumber].Value = (lastOTRNumber == -1 ? accrualNumber + 1 : lastOTRNumber);
            // The copy is typed Standard in both its own and its foreign type column, whatever the
            // source's type was. Its fiscal year and numbering range IDs come from the lookups
            // above.
            invoice[TzTransactionFilter.TransactionTypeFID].Value = (int)TzTransactionType.Standard;
            invoice[TzTransactionFrnFilter.TransactionType].Value = (int)TzTransactionType.Standard;
            invoice[TzTransactionFilter.BAFiscalYrFID].Value = fiscalYearID;
            invoice[TzTransactionFrnFilter.OTRNumberingFID].Value = fiscalYearFilterID;

            /***********************
             * 6. Buchungstabelle  *
             **********************/
            TzDataTable TZtbl_details = null;

            dbMan.Table  = TzTable.TR_Posting;
            dbMan.SelFlt = dbMan.SelFlt.Empty |
                           TzPostingFilter.ID |
                           TzPostingFilter.AccountFID |
                           TzPostingFilter.InvoiceGuid |
                           TzPostingFilter.TaxType |
                           TzPostingFilter.CATFID |
                           TzPostingFilter.Amount |
                           TzPostingFilter.OposAmount |
                           TzPostingFilter.TaxCodeFID |
                           TzPostingFilter.ContraAmount |
                           TzPostingFilter.AmountSum |
                           TzPostingFilter.OposAmountSum |
                           TzPostingFilter.Text |
                           TzPostingFilter.TaxPercent |
                           TzPostingFilter.TransactionGuid |
                           TzPostingFilter.ContraValue |
                           TzPostingFilter.ClosingFCurrTransID |
                           TzPostingFilter.OposFCurrTransactFID |
                           TzPostingFilter.OppIncomeTypeFID |
                           TzPostingFilter.BookSign |
                           TzPostingFilter.TransactionRecord;

            dbMan.FrnFlt = dbMan.FrnFlt.Empty |
                           TzPostingFrnFilter.AccountCode |
                           TzPostingFrnFilter.SearchPosting |
                           TzPostingFrnFilter.Currency |
                           TzPostingFrnFilter.Description |
                           TzPostingFrnFilter.PrimaryAccountDesc |
                           TzPostingFrnFilter.PrimaryAccountCode |
                           TzPostingFrnFilter.CurrCode |
                           TzPostingFrnFilter.CurrSign |
                           TzPostingFrnFilter.ContraValCurrCode |
                           TzPostingFrnFilter.ContraValCurrSign |
                           TzPostingFrnFilter.ClientOTRNumberingFID;

            // Postings of the source are found by its ID in TransactionGuid and sorted by
            // TransactionRecord, so the record-1 row, which becomes DetAccount in the loop, comes
            // before rows with higher record numbers.
            dbMan.Criteria.Add(TzPostingFilter.TransactionGuid, TzSQLOperator.Equal, invoiceID);
            dbMan.Order.Add(TzPostingFilter.TransactionRecord);

            err = dbMan.dbSelect(out TZtbl_details);

            if (err != TzCommandError.cmdNO_ERROR)
                return err;

            // A source without postings is refused with the not-enabled error rather than with
            // record not found.
            if (TZtbl_details.Rows.Count == 0)
                return TzCommandError.bllCREATE_OTR_NOT_ENABLED_FOR_THIS_ACCOUNT;

            /**********************************************************************
             * 7. ID-Nummern holen ueber die Standardverbuchungskonten            *
             **********************************************************************/
            dbMan.Table = TzTable.BA_IsDefault;

            // These are the client's default AR and AP account IDs; the loop reads them from the
            // first row.
            dbMan.SelFlt = dbMan.SelFlt.Empty |
                           TzIsDefaultFilter.ArAccountFID |
                           TzIsDefaultFilter.ApAccountFID;

            dbMan.Criteria.Add(TzIsDefaultFilter.DocumClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);

            TzDataTable TZtbl_IsDefault = null;

            err = dbMan.dbSelect(out TZtbl_IsDefault);

            if (err != TzCommandError.cmdNO_ERROR)
                return err;

            TzDataRow DetAccount = null;

            // Running signed totals of AmountSum and OposAmountSum over all postings, added
            // afterwards to the record-1 posting's amounts.
            decimal amount = 0;
            decimal oposamount = 0;

            foreach (TzDataRow TZrow_details in TZtbl_details.Rows)
            {
                // When the period date is on or after the source date, every posting's BookSign is
                // inverted, so the copy books the reverse of the source; a user date before the
                // source date keeps the signs. The account choice and amountSign below see the
                // flipped sign.
                if ((periodeDate >= invocieDate))
                  TZrow_details[TzPostingFilter.BookSign].Value = !TZrow_details[TzPostingFilter.BookSign].BooleanValue;

                // Record 1 is the counter posting. Its account is replaced by the client's default
                // AR account when its current BookSign is true, otherwise by the default AP
                // account.
                if (TZrow_details[TzPostingFilter.TransactionRecord].IntValue == 1)
                {
                    DetAccount = TZrow_details;

                    // An empty account row is the fallback: if the default ID is -1 or no matching
                    // account of the client exists, the account fields below are filled from this
                    // empty row.
                    var TZTbl_Account = new TzDataRow(TzTable.CA_Account);
                    int ARAPAccountIFFID = -1;
                    if (TZrow_details[TzPostingFilter.BookSign].BooleanValue)
                    {
                        ARAPAccountIFFID = TZtbl_IsDefault.Rows[0][TzIsDefaultFilter.ArAccountFID].IntValue;
                    }
                    else
                    {
                        ARAPAccountIFFID = TZtbl_IsDefault.Rows[0][TzIsDefaultFilter.ApAccountFID].IntValue;
                    }

                    if (ARAPAccountIFFID != -1)
                    {
                        dbMan.Table  = TzTable.CA_Account;
                        dbMan.SelFlt = dbMan.SelFlt.All;
                        dbMan.FrnFlt = dbMan.FrnFlt.Empty |
                                       TzAccountFrnFilter.Code |
                                       TzAccountFrnFilter.Description |
                                       TzAccountFrnFilter.CurrCode |
                                       TzAccountFrnFilter.CurrSign;

                        dbMan.Criteria.Add(TzAccountFilter.ID, TzSQLOperator.Equal, ARAPAccountIFFID);
                        dbMan.Criteria.Add(TzAccountFrnFilter.DocumClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);

                        TzDataTable TZTbl_Temp = null;

                        err = dbMan.dbSelect(out TZTbl_Temp);

                        if (err != TzCommandError.cmdNO_ERROR)
                            return err;

                        /*********************************************
                         * kopiere den Datensatz ueber seine Id      *
                         ********************************************/
                        if (TZTbl_Temp.Rows.Count != 0)
                        {
                            TZTbl_Account = TZTbl_Temp.Rows[0];
                        }
                    }

                    // Only the record-1 posting gets a new Guid here.
                    TZrow_details.Guid = System.Guid.NewGuid();

                    TZrow_details[TzPostingFilter.AccountFID].Value = TZTbl_Account.ID;
                    TZrow_details[TzPostingFrnFilter.AccountCode].Value = TZTbl_Account[TzAccountFrnFilter.Code].StringValue;
                    TZrow_details[TzPostingFrnFilter.AccountDesc].Value = TZTbl_Account[TzAccountFrnFilter.Description].StringValue;
                    TZrow_details[TzPostingFrnFilter.PrimaryAccountCode].Value = TZTbl_Account[TzAccountFilter.PrimaryAccountCode].IntValue;
                    TZrow_details[TzPostingFrnFilter.CurrCode].Value = TZTbl_Account[TzAccountFrnFilter.CurrCode].StringValue;
                    TZrow_details[TzPostingFrnFilter.CurrSign].Value = TZTbl_Account[TzAccountFrnFilter.CurrSign].StringValue;
                }

                // Every posting points to the copy's new Guid and has its invoice link cleared.
                TZrow_details[TzPostingFilter.TransactionGuid].Value = invoice.Guid;
                TZrow_details[TzPostingFilter.InvoiceGuid].Value = System.Guid.Empty;

                // UniersalTax stays as it is, and every other TaxType value becomes NonTaxable.
                if (TZrow_details[TzPostingFilter.TaxType].IntValue == (int)TzTaxType.UniersalTax)
                {
                    TZrow_details[TzPostingFilter.TaxType].Value = (int)TzTaxType.UniersalTax;
                }
                else
                {
                    TZrow_details[TzPostingFilter.TaxType].Value = (int)TzTaxType.NonTaxable;
                }

                // amountSign is +1 for postings on the same side as the record-1 posting and -1
                // for the other side; the record-1 row itself always gets +1.
                int amountSign = ((DetAccount[TzPostingFilter.BookSign].BooleanValue ==
                    TZrow_details[TzPostingFilter.BookSign].BooleanValue) ? 1 : -1);

                // Only positive sums count. For example, record 1 with AmountSum 100 and an
                // opposite-side posting with AmountSum 30 give amount = 100 - 30 = 70.
                if (TZrow_details[TzPostingFilter.AmountSum].DecimalValue > 0)
                {
                    amount += amountSign * TZrow_details[TzPostingFilter.AmountSum].DecimalValue;
                }

                if (TZrow_details[TzPostingFilter.OposAmountSum].DecimalValue > 0)
                {
                    oposamount += amountSign * TZrow_details[TzPostingFilter.OposAmountSum].DecimalValue;
                }

                // Sums and contra values are zeroed and ClosingFCurrTransID and
                // OposFCurrTransactFID are set to -1 on every posting, so the copy carries none of
                // these from the source.
                TZrow_details[TzPostingFilter.AmountSum].Value = 0;
                TZrow_details[TzPostingFilter.OposAmountSum].Value = 0;

                TZrow_details[TzPostingFilter.ClosingFCurrTransID].Value = -1;
                TZrow_details[TzPostingFilter.OposFCurrTransactFID].Value = -1;

                TZrow_details[TzPostingFilter.ContraValue].Value = 0;
                TZrow_details[TzPostingFilter.ContraAmount].Value = 0;
            }

            // The net totals are added on top of the record-1 posting's existing Amount and
            // OposAmount; with the example above, its Amount grows by 70.
            DetAccount[TzPostingFilter.Amount].Value = DetAccount[TzPostingFilter.Amount].DecimalValue + amount;
            DetAccount[TzPostingFilter.OposAmount].Value = DetAccount[TzPostingFilter.OposAmount].DecimalValue + oposamount;

            /******************************************
             * Tabellen in out_DataSet austragen      *
             *****************************************/
            ds_out.Tables.Add(TZtbl_posting.Export());
            // The exported details table goes to the output and is also passed to
            // GetTransactionTables, whose error is returned before AnalizeDefNumRange runs.
            System.Data.DataTable dt_details = TZtbl_details.Export();
            ds_out.Tables.Add(dt_details);

            err = GetTransactionTables(TZ_CI, dt_details, TzTransactionType.Standard);

            if (err != TzCommandError.cmdNO_ERROR)
                return err;

            return AnalizeDefNumRange(TZ_CI);
        }

        #endregion

        /// <summary>
        /// Returns at most 100 distinct posting texts of the client that start with the given text
        /// and belong to the given transaction type, searching the newest postings first.
        /// </summary>
        internal static TzCommandError SelectSimilarText(TzNetClient TZ_CI)
        {
            // The Posting input is checked for the text and transaction type columns before they
            // are read below.
            TzCommandError err = TzDataManager.CheckInputValues(TZ_CI, TzTable.TR_Posting, 1, (TzFilter.EmptyFilter |
                        TzPostingFilter.Text |
                        TzPostingFrnFilter.TransactionType));

            if (err != TzCommandError.cmdNO_ERROR)
                return err;

            System.Data.DataTable myDataTable = null;

            // The type is read from transactionTypeFID and compared with the foreign
            // TransactionType column.
            int transactionTypeFID = (int)TZ_CI.InTables["Posting"].Rows[0]["transactionTypeFID"];
            string text = TZ_CI.InTables["Posting"].Rows[0]["text"].ToString();

            TzDBManager myDBManager = new TzDBManager(TZ_CI);

            myDBManager.Table = TzTable.TR_Posting;
            myDBManager.SelFlt |= TzPostingFilter.Text;
            myDBManager.Criteria.Add(TzPostingFrnFilter.ClientID, TzSQLOperator.Equal, TZ_CI.ClientID);

            myDBManager.Criteria.Add(TzPostingFrnFilter.TransactionType, TzSQLOperator.Equal, transactionTypeFID);
            // This is a prefix match, so "Rent" matches "Rent" and "Rental" but not "Office rent".
            myDBManager.Criteria.Add(TzPostingFilter.Text, TzSQLOperator.Like, $"{text}%");
            // Sorting newest first makes the limit keep the most recently created matches.
            myDBManager.Order.Add(TzPostingFrnFilter.Created, System.Windows.Forms.SortOrder.Descending);

            myDataTable = null;
            myDBManager.TopValue = 100; // innerhalb der top100 suchen

            err = myDBManager.dbSelectDistinct(out myDataTable);

            if (err != TzCommandError.cmdNO_ERROR)
                return err;

            TZ_CI.AddOutTable(myDataTable);

            return TzCommandError.cmdNO_ERROR;
        }

        #region GetAccountStatement (XA420020)

        /// <summary>
        /// Kontoauszug erstellen
        /// </summary>
        /// <param name="TZ_CI"></param>
        internal static TzCommandError GetAccountStatement(TzNetClient TZ_CI)
        {
            // Builds one account's statement for a period, checking the caller's select right for
            // that account's kind before any statement data is read.
            TzCommandError err = TzCommandError.cmdNO_ERROR;

            DataSet ds_in  = TZ_CI.ds_in;
            DataSet ds_out = TZ_CI.ds_out;

            // accountID is required as Int32 in the first Search row; topValue and the dates are
            // optional.
            err = SQLTransaction.CheckOnInputValues(ds_in, "Search", 1,
                                                                new object[] {"accountID",  "System.Int32"});

            if (err != TzCommandError.cmdNO_ERROR)
                return err;

            DataTable dt = ds_in.Tables["Search"];
            // via topValue koennen die Datensaetze limitiert werden
            int topValue = 0;

            // When topValue is missing or not Int32 it stays 0, and it is passed on to
            // GetStatement either way.
            if (SQLTransaction.CheckOnInputValues(ds_in, "Search", 1,
                                                                new object[] {"topValue",  "System.Int32"}) == TzCommandError.cmdNO_ERROR)
                topValue = Convert.ToInt32(dt.Rows[0]["topValue"]);


            TzDBManager DBmanager = new TzDBManager(TZ_CI);

            // Both dates start at the current time and are then replaced either by the input or by
            // GetDates.
            DateTime dateFrom  = System.DateTime.Now;
            DateTime dateUntil = System.DateTime.Now;

            /***********************************************************************
             * Zeitraum holen                                                      *
             ***********************************************************************/
            if (SQLTransaction.CheckOnInputValues(ds_in, "Search", 1,
                                                                new object[] {"dateFrom",  "System.DateTime",
                                                                              "dateUntil", "System.DateTime"}) == TzCommandError.cmdNO_ERROR)
            {
                // The input dates are used only when both dateFrom and dateUntil pass the check;
                // otherwise GetDates fills both, and its error stops the method.
                dateFrom  = Convert.ToDateTime(dt.Rows[0]["dateFrom"]);
                dateUntil = Convert.ToDateTime(dt.Rows[0]["dateUntil"]);
            }
            else
            {
                err = SQLTransaction.GetDates(TZ_CI, ref dateFrom, ref dateUntil);

                if (err != TzCommandError.cmdNO_ERROR)
                    return err;
            }

            int accountId = (int)dt.Rows[0]["accountID"];

            bool SchedulingAccount = false;

            // An accountID of -1 skips the lookup, so the flag stays false and the CLAccount right
            // is checked.
            if (accountId != -1)
            {
                // Prueft die Zugriffsrechte vom Konto je nach access Konfiguration
                DBmanager.Table = TzTable.CA_Account;
                DBmanager.SelFlt = DBmanager.SelFlt.Empty | TzAccountFilter.SchedulingAccount;

                DBmanager.Criteria.Add(TzAccountFilter.ID, TzSQLOperator.Equal, accountId);

                TzDataTable TZTable_ClaAccount = null;

                err = DBmanager.dbSelect(out TZTable_ClaAccount);

                if (err != TzCommandError.cmdNO_ERROR)
                    return err;

                // With no row or several rows, the account counts as not scheduling.
                if (TZTable_ClaAccount != null &&
                    TZTable_ClaAccount.Rows.Count == 1)
                    SchedulingAccount = TZTable_ClaAccount.Rows[0][TzAccountFilter.SchedulingAccount].BooleanValue;
            }

            // Scheduling accounts need the CLASSAccount select right and all others need
            // CLAccount; without it the method returns cmdCLIENT_FORBIDDEN.
            if (SchedulingAccount)
            {
                if (!TZ_CI.Access(TzAccessArea.CLASSAccount, TzAccessMethod.Select))
                    return TzCommandError.cmdCLIENT_FORBIDDEN;
            }

            else
            {
                if (!TZ_CI.Access(TzAccessArea.CLAccount, TzAccessMethod.Select))
                    return TzCommandError.cmdCLIENT_FORBIDDEN;
            }

            DataTable dt_account = null;
            // GetStatement takes a list of account IDs; here the list holds only the requested ID.
            ArrayList account    = new ArrayList();
            account.Add(accountId);

            // The result table is added to the output only when GetStatement succeeds.
            err = GetStatement(TZ_CI, topValue, account, -1, dateFrom, dateUntil, null, false, true, ref dt_account);

            if (err != TzCommandError.cmdNO_ERROR)
                return err;

            TZ_CI.AddOutTable(dt_account);

            return TzCommandError.cmdNO_ERROR;
        }

        #endregion

        #endregion
    }
}
