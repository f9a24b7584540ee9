/*
 * Handles the party requests of a client connection. Each method reads its input tables from
 * TZ_CI.ds_in and checks them. It then runs queries through a TzDBManager set up with table,
 * column filters, criteria and order, and appends result tables with TZ_CI.AddOutTable; any
 * TzCommandError other than NoError ends the method at once. OnPartyCommon covers party lists,
 * turnover and payment statistics, invoice and posting lookups, debtor/creditor saving and turning
 * free numbers into party numbers, while the nested OnParty, OnDebtor, OnCreditor and
 * OnPartyProduct handle single-party find, load, save and delete, role removal and party products.
 * Shared helpers tie the paths together: GetParty reloads a party after find and save, GetTurnOver
 * is called repeatedly by GetPartyDetail on one TzDBManager, and role-specific columns are renamed
 * to contraAccFID, payMethodFID and payTermFID so debtor and creditor results have one shape.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Data;
using IxtaVik;

#endregion Using

namespace JalraRex
{
    /// <summary>
    /// Summary description for OnPartyCommon.
    /// </summary>
    internal class OnPartyCommon : SQLTransaction
    {
        /*****************************************************************************
         *  MODULNAME:      OnPartyCommon
         *  TYPE:           Class
         *  BASE CLASS:     SQLTransaction
         *
         *  description:    Common Bussiness logic for Party
         *
        *****************************************************************************/

       #region Business Logic

        #region Party

        #region bllLoadParties
        internal static TzCommandError bllLoadParties(TzNetClient TZ_CI)
        {
            // Loads every party of the current client, ordered by party number, as one output
            // table. The select filter takes all Party columns, and the foreign filter adds the
            // employee, debtor, creditor, partner and freight columns on top of them, so the table
            // shows which roles each party holds.
            TzCommandError resultError = TzCommandError.NoError;
            TzDBManager dbm = new TzDBManager(TZ_CI, TzTable.Party);
            dbm.SelFlt = dbm.SelFlt.All;
            dbm.FrnFlt = dbm.FrnFlt.Empty | TzPartyFrnFilter.Employee | TzPartyFrnFilter.Debtor | TzPartyFrnFilter.Creditor | TzPartyFrnFilter.Partner | TzPartyFrnFilter.Freight;

            dbm.Criteria.Add(TzPartyFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);

            dbm.Order.Add(TzPartyFilter.PartyNumber);

            DataTable dtOut = null;
            resultError = dbm.dbSelect(out dtOut);
            if (resultError != TzCommandError.NoError)
                return resultError;

            TZ_CI.AddOutTable(dtOut);

            return resultError;
        }
        #endregion bllLoadParties

        #region bllGetParties
        /// <summary>
        /// Returns the client's parties in the column layout of a data view. The column set is not
        /// chosen here: FillDBManager copies it into dbm from the TzDBDataViewManager instance, and
        /// FillDBTable runs the query. Only the client criterion is added, so every party of the
        /// client is returned.
        /// </summary>
        internal static TzCommandError bllGetParties(TzNetClient TZ_CI)
        {
            TzCommandError resultError = TzCommandError.NoError;

            #region Business Logic
            TzDBManager dbm = new TzDBManager(TZ_CI, TzTable.Party);

            dbm.Criteria.Add(TzPartyFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);

            TzDBDataViewManager dbdvm = null;
            // GetInstance first asks for the view bound to this connection. If that call returns
            // an error, the Party3ValueLists view is used instead, and only a failure of this
            // second call ends the method. SelectPartyByID uses the same two-step fallback.
            resultError = TzDBDataViewManager.GetInstance(TZ_CI, ref dbdvm);
            if (resultError != TzCommandError.NoError)
            {
                resultError = TzDBDataViewManager.GetInstance(TZ_CI, TzDataViewEnum.Party3ValueLists, ref dbdvm);
                if (resultError != TzCommandError.NoError)
                    return resultError;
            }

            // Runs after the client criterion is added and before FillDBTable, because FillDBTable
            // receives this same dbm and queries with whatever the view has put into it.
            dbdvm.FillDBManager(dbm, true);

            DataTable dt_Out = null;
            resultError = dbdvm.FillDBTable(dbm, ref dt_Out);
            if (resultError != TzCommandError.NoError)
                return resultError;

            TZ_CI.AddOutTable(dt_Out);
            #endregion Business Logic

            #region End and Recover
            return resultError;
            #endregion End and Recover
        }
        #endregion bllGetParties

        #region bllGetExtParties
        /// <summary>
        /// Get parties for a choice (OpenInvoice, OnAccount, Credit-, DebitInvoice, OpenCheque).
        /// </summary>
        /// <param name="TZ_CI"></param>
        /// <returns></returns>
        internal static TzCommandError bllGetExtParties(TzNetClient TZ_CI)
        {
            TzCommandError resultError = TzCommandError.NoError;

            #region Check Input
            // Settings must exist with exactly one row and a personRoleFID column. A missing
            // table, zero rows or several rows all give ParamIn before any query runs.
            DataTable dtSettings = TZ_CI.ds_in.Tables["Settings"];
            if (dtSettings == null || dtSettings.Rows.Count != 1
                || !dtSettings.Columns.Contains("personRoleFID"))
                return TzCommandError.ParamIn;

            // The double cast first unboxes the cell as Int32 and then converts it to the enum, so
            // the column must hold an Int32. Any other numeric type in the cell would throw
            // InvalidCastException instead of returning ParamIn.
            TzPersonRole personRole = (TzPersonRole)(int)dtSettings.Rows[0]["personRoleFID"];

            //TZ 1441
            bool withPayMethods = (bool)dtSettings.Rows[0]["withPayMethods"];
            #endregion Check Input

            // Created without a table and left idle until the pay-method branch sets Table,
            // because GetPartiesForInvoice builds its own manager for the party list.
            TzDBManager dbm = new TzDBManager(TZ_CI, false);

            // Get all parties for choice
            resultError = OnPartyCommon.GetPartiesForInvoice(TZ_CI, personRole);
            if (resultError != TzCommandError.NoError)
                return resultError;

            //TZ 1441
            // only open or credit debit invoice or open cheque
            // select payMethods for parties on Input
            if (withPayMethods)
            {
                // Only when the settings ask for pay methods is a second output table built. It
                // lists the client's pay methods belonging to the requested role, ordered by code
                // caption, with the fiscal year and the local language passed as query parameters.
                DataTable dtxPayMethods = null;
                dbm.Table = TzTable.PayMethod;
                dbm.SelFlt = dbm.SelFlt.All;
                dbm.FrnFlt = dbm.FrnFlt.All;
                dbm.Criteria.Add(TzPayMethodFilter.BelongsTo, TzSQLOperator.Equal, (int)personRole, true);

                // Creditor pay methods are limited to IsToDebit = false, and every other role to
                // IsToCredit = false. For example, a Debtor request keeps only the rows whose
                // IsToCredit flag is false.
                if (personRole == TzPersonRole.Creditor)
                {
                    dbm.Criteria.Add(TzPayMethodFrnFilter.IsToDebit, TzSQLOperator.Equal, false, true);
                }
                else
                {
                    dbm.Criteria.Add(TzPayMethodFrnFilter.IsToCredit, TzSQLOperator.Equal, false, true);
                }

                dbm.Criteria.Add(TzPayMethodFrnFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
                dbm.Order.Add(TzPayMethodFrnFilter.CodeCaption);
                dbm.SetParam(TzFieldParam.FiscalYearFID, TZ_CI.FiscalYearID);
                dbm.SetParam(TzFieldParam.LanguageFID, TZ_CI.LocLanguageID);
                resultError = dbm.dbSelect(out dtxPayMethods);

                if (resultError != TzCommandError.NoError)
                    return resultError;

                TZ_CI.AddOutTable(dtxPayMethods);
            }

            return resultError;
        }
        #endregion bllGetExtParties

        #region SavePerson
        /// <summary>
        /// Save a person.
        /// </summary>
        /// <param name="TZ_CI"></param>
        /// <param name="intPartyFID"></param>
        /// <param name="personRole"></param>
        /// <param name="boolIsNewPerson">Is new person to WriteInBase?</param>
        /// <returns></returns>
        private static TzCommandError SavePerson(TzNetClient TZ_CI, int intPartyFID, TzPersonRole personRole, bool boolIsNewPerson)
        {
            // Inserts or updates the person of role personRole on party intPartyFID, taking the
            // values from the first row of the input Person table. The table the database call
            // returns is added to ds_out.
            TzCommandError resultError = TzCommandError.NoError;

            // CheckOnInputValues takes column name and type pairs, with a maximum length after
            // each string column. For example, email may hold up to 60 characters and salutation
            // up to 128. The first failing check is returned before the input table is read.
            if ((resultError = CheckOnInputValues(TZ_CI.ds_in, TzTable.Person.ToString(), (int)TzTableParam.AttributCheck
                    , "isMale", "System.Boolean"
                    , "firstName", "System.String", 50
                    , "middleName", "System.String", 50
                    , "lastName", "System.String", 50
                    , "titleSuffix", "System.String", 50
                    , "title", "System.String", 50
                    , "jobTitle", "System.String", 50
                    , "telephone", "System.String", 50
                    , "mobile", "System.String", 50
                    , "email", "System.String", 60
                    , "salutation", "System.String", 128)) != TzCommandError.NoError)
                return resultError;

            DataTable dt = TZ_CI.ds_in.Tables[TzTable.Person.ToString()];
            TzDataRow dr = new TzDataRow(TzTable.Person);
            dr.Import(dt.Rows[0]);

            // Party and role always come from the arguments, so any partyFID or personRole values
            // in the input row are overwritten and never reach the database.
            dr[TzPersonFilter.PartyFID].Value = intPartyFID;
            dr[TzPersonFilter.PersonRole].Value = (int)personRole;

            TzDBManager dbm = new TzDBManager(TZ_CI, false);
            dbm.DataRow = dr;
            dbm.SelFlt = dbm.SelFlt.All;

            if (boolIsNewPerson)
            {
                resultError = dbm.dbInsert(out dt);
            }
            else
            {
                // XOR with All removes the key and both link columns from the update set, so an
                // update changes only the person's data fields. The row to update is found by
                // party and role, not by PersonID.
                dbm.UpdFlt = dbm.UpdFlt.All
                    ^ TzPersonFilter.PersonID
                    ^ TzPersonFilter.PersonRole
                    ^ TzPersonFilter.PartyFID;
                dbm.Criteria.Add(TzPersonFilter.PartyFID, TzSQLOperator.Equal, dr[TzPersonFilter.PartyFID].IntValue);
                dbm.Criteria.Add(TzPersonFilter.PersonRole, TzSQLOperator.Equal, dr[TzPersonFilter.PersonRole].IntValue);
                resultError = dbm.dbUpdate(out dt);
            }
            if (resultError != TzCommandError.NoError)
                return resultError;

            // The null check skips adding a table when the insert or update returns none. A
            // returned table goes into ds_out directly rather than through AddOutTable.
            if (dt != null)
                TZ_CI.ds_out.Tables.Add(dt);

            return TzCommandError.NoError;
        }
        #endregion SaveContact

        #region GetPartyDetail
        public static TzCommandError GetPartyDetail(TzNetClient TZ_CI)
        {
            TzCommandError resultError = TzCommandError.NoError;

            #region Check Input
            // Builds turnover and payment statistics for one party in one role, then outputs them
            // as a PartyTurnover table followed by the party's invoices. The first Party row must
            // carry partyID and personRoleFID as Int32.
            resultError = CheckOnInputValues(TZ_CI.ds_in, TzTable.Party.ToString(), (int)TzTableParam.AttributCheck
                , "partyID", "System.Int32"
                , "personRoleFID", "System.Int32");
            if (resultError != TzCommandError.NoError)
                return resultError;

            int intPartyID = (int)TZ_CI.ds_in.Tables[TzTable.Party.ToString()].Rows[0]["partyID"];
            TzPersonRole personRole = (TzPersonRole)(int)TZ_CI.ds_in.Tables[TzTable.Party.ToString()].Rows[0]["personRoleFID"];
            #endregion Check Input

            #region Business Logic
            TzPartyTurnover tPartyTurnover = new TzPartyTurnover();

            #region GetLimitDates
            // Both values are only initial placeholders. GetDates overwrites them with the current
            // period's start and end before either is used.
            DateTime currentDateFrom = DateTime.Now;
            DateTime currentDateUntil = DateTime.Now;
            resultError = GetDates(TZ_CI, ref currentDateFrom, ref currentDateUntil);
            if (resultError != TzCommandError.NoError)
                return resultError;

            // smallerDateLimit, the current period end, caps every later query, so invoices dated
            // after the current period are never counted. currentYearFrom keeps the period start
            // because currentDateFrom is reused below for earlier fiscal years.
            DateTime smallerDateLimit = currentDateUntil;
            DateTime currentYearFrom = currentDateFrom;
            #endregion GetLimitDates

            //get current fiscal year
            TzDBManager dbm = new TzDBManager(TZ_CI, false);
            DataTable dtFiscal = null;
            dbm.Table = TzTable.FiscalYear;
            // Fetches only the dates of the client's fiscal years that start on or before the
            // current period start, newest first. Row 0 is the newest such year, row 1 the one
            // before it and row 2 the one before that. Row 0's dates are never read, because the
            // current window comes from GetDates.
            dbm.SelFlt = dbm.SelFlt.Empty | TzFiscalYearFilter.DateFrom | TzFiscalYearFilter.DateUntil;
            dbm.Criteria.Add(TzFiscalYearFilter.DateFrom, TzSQLOperator.LessThanEqual, currentDateFrom.Date);
            dbm.Criteria.Add(TzFiscalYearFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
            dbm.Order.Add(TzFiscalYearFilter.DateFrom, System.Windows.Forms.SortOrder.Descending);
            resultError = dbm.dbSelect(out dtFiscal);
            if (resultError != TzCommandError.NoError)
                return resultError;

            #region get TurnOver
            decimal currentTurnover;
            currentTurnover = new decimal();
            int invoiceCount = 0;
            // First call: invoices dated from the current period start through its end, summed
            // into TurnoverCY and counted into InvoiceCountCY.
            resultError = GetTurnOver(dbm, intPartyID, personRole, currentDateFrom, currentDateUntil
                                        , smallerDateLimit, out currentTurnover, out invoiceCount);
            if (resultError != TzCommandError.NoError)
                return resultError;

            tPartyTurnover.TurnoverCY = currentTurnover;
            tPartyTurnover.InvoiceCountCY = invoiceCount;

            // How many fiscal years came back decides the split. With three or more rows, PY and
            // PPY come from rows 1 and 2. With exactly two rows, PPY covers everything dated
            // before row 1's start. With one row or none, PY covers everything before the current
            // period start and PPY stays zero.
            if (dtFiscal.Rows.Count > 1)
            {
                // currentDateFrom is overwritten here, and the two-row fallback further down
                // relies on it now holding row 1's start date.
                currentDateFrom = (DateTime)dtFiscal.Rows[1]["dateFrom"];
                currentDateUntil = (DateTime)dtFiscal.Rows[1]["dateUntil"];
                resultError = GetTurnOver(dbm, intPartyID, personRole, currentDateFrom, currentDateUntil
                                            , smallerDateLimit, out currentTurnover, out invoiceCount);
                if (resultError != TzCommandError.NoError)
                    return resultError;

                tPartyTurnover.TurnoverPY = currentTurnover;
                tPartyTurnover.InvoiceCountPY = invoiceCount;

                if (dtFiscal.Rows.Count > 2)
                {
                    currentDateFrom = (DateTime)dtFiscal.Rows[2]["dateFrom"];
                    currentDateUntil = (DateTime)dtFiscal.Rows[2]["dateUntil"];
                    resultError = GetTurnOver(dbm, intPartyID, personRole, currentDateFrom, currentDateUntil
                                                , smallerDateLimit, out currentTurnover, out invoiceCount);
                    if (resultError != TzCommandError.NoError)
                        return resultError;

                    tPartyTurnover.TurnoverPPY = currentTurnover;
                    tPartyTurnover.InvoiceCountPPY = invoiceCount;
                }
                else
                {
                    // A null dateFrom makes GetTurnOver use a strict "before dateUntil" bound.
                    // This call therefore sums all invoices dated before the previous fiscal
                    // year's start.
                    resultError = GetTurnOver(dbm, intPartyID, personRole, null, currentDateFrom
                                                , smallerDateLimit, out currentTurnover, out invoiceCount);
                    if (resultError != TzCommandError.NoError)
                        return resultError;

                    tPartyTurnover.TurnoverPPY = currentTurnover;
                    tPartyTurnover.InvoiceCountPPY = invoiceCount;
                }
            }
            else
            {
                // With at most one fiscal year row, currentDateFrom still holds the current period
                // start, so PY takes everything dated before it.
                resultError = GetTurnOver(dbm, intPartyID, personRole, null, currentDateFrom
                                            , smallerDateLimit, out currentTurnover, out invoiceCount);
                if (resultError != TzCommandError.NoError)
                    return resultError;

                tPartyTurnover.TurnoverPY = currentTurnover;
                tPartyTurnover.InvoiceCountPY = invoiceCount;
            }

            // AY passes neither bound, so only the smallerDateLimit cap and the party, role and
            // ceased filters apply. It covers all invoices up to the end of the current period.
            resultError = GetTurnOver(dbm, intPartyID, personRole, null, null, smallerDateLimit
                                        , out currentTurnover, out invoiceCount);
            if (resultError != TzCommandError.NoError)
                return resultError;

            tPartyTurnover.TurnoverAY = currentTurnover;
            tPartyTurnover.InvoiceCountAY = invoiceCount;
            #endregion get TurnOver

            #region Current Balance
            DataTable dtBalance = null;
            // Sums customBalance over the party's non-ceased invoices in this role, up to the
            // limit, whose balance is not zero. smallerDateLimit is also passed as the CutoffDate
            // query parameter. For example, open balances of 100 and -30 give a CurrentBalance of
            // 70.
            dbm.Reset();
            dbm.Table = TzTable.Invoice;
            dbm.FrnFlt = dbm.FrnFlt.Empty | TzInvoiceFrnFilter.CustomBalance;
            dbm.Criteria.Add(TzInvoiceFilter.InvoiceDate, TzSQLOperator.LessThanEqual, smallerDateLimit);
            dbm.Criteria.Add(TzInvoiceFilter.PartyFID, TzSQLOperator.Equal, intPartyID);
            dbm.Criteria.Add(TzInvoiceFilter.BelongsTo, TzSQLOperator.Equal, (int)personRole);
            dbm.Criteria.Add(TzInvoiceFrnFilter.CustomBalance, TzSQLOperator.Unequal, 0);
            dbm.Criteria.Add(TzInvoiceFilter.CeasedInd, TzSQLOperator.Equal, false);
            dbm.SetParam(TzFieldParam.CutoffDate, smallerDateLimit);
            resultError = dbm.dbSelect(out dtBalance);
            if (resultError != TzCommandError.NoError)
                return resultError;

            foreach (DataRow dr in dtBalance.Rows)
            {
                tPartyTurnover.CurrentBalance += (decimal)dr["customBalance"];
            }
            #endregion Current Balance

            #region mean of Payment Days
            // Selects the closed invoices, those with customBalance zero, up to the limit. Only
            // their invoice date and the inPaymentDate column are read, to average the days until
            // payment.
            DataTable dtMean = null;
            dbm.Table = TzTable.Invoice;
            dbm.SelFlt = dbm.SelFlt.Empty | TzInvoiceFilter.InvoiceDate;
            dbm.FrnFlt = dbm.FrnFlt.Empty | TzInvoiceFrnFilter.DateInPayment;
            dbm.Criteria.Add(TzInvoiceFilter.InvoiceDate, TzSQLOperator.LessThanEqual, smallerDateLimit);
            dbm.Criteria.Add(TzInvoiceFilter.PartyFID, TzSQLOperator.Equal, intPartyID);
            dbm.Criteria.Add(TzInvoiceFilter.BelongsTo, TzSQLOperator.Equal, (int)personRole);
            dbm.Criteria.Add(TzInvoiceFrnFilter.CustomBalance, TzSQLOperator.Equal, 0);
            dbm.Criteria.Add(TzInvoiceFilter.CeasedInd, TzSQLOperator.Equal, false);
            dbm.SetParam(TzFieldParam.CutoffDate, smallerDateLimit);
            dbm.SetParam(TzFieldParam.FiscalYearFID, TZ_CI.FiscalYearID);
            resultError = dbm.dbSelect(out dtMean);
            if (resultError != TzCommandError.NoError)
                return resultError;

            TimeSpan spanDays;
            DateTime invoiceDate, inPaymentDate;
            foreach (DataRow dr in dtMean.Rows)
            {
                invoiceDate = (DateTime)dr["invoiceDate"];
                // If inPaymentDate is null, the span is zero days, so such an invoice still counts
                // toward the average as paid without delay.
                inPaymentDate = invoiceDate;
                if (!dr.IsNull("inPaymentDate"))
                    inPaymentDate = (DateTime)dr["inPaymentDate"];
                spanDays = inPaymentDate.Subtract(invoiceDate);

                // The AveragePaymentDays fields hold running sums of days at this point. They are
                // divided by the matching counts after the loop.
                tPartyTurnover.CloseInvoiceCountAY += 1;
                tPartyTurnover.AveragePaymentDaysAY = tPartyTurnover.AveragePaymentDaysAY + spanDays.Days;

                // CY counts only invoices dated on or after the current period start. No upper
                // bound is needed here because the query already capped dates at smallerDateLimit.
                if (invoiceDate >= currentYearFrom)
                {
                    tPartyTurnover.CloseInvoiceCountCY += 1;
                    tPartyTurnover.AveragePaymentDaysCY = tPartyTurnover.AveragePaymentDaysCY + spanDays.Days;
                }
            }

            // Integer division truncates: two closed invoices paid after 10 and 15 days give 25 /
            // 2 = 12. The zero check leaves the average at 0 when no invoice is closed, instead of
            // dividing by zero.
            if (tPartyTurnover.CloseInvoiceCountAY != 0)
                tPartyTurnover.AveragePaymentDaysAY = tPartyTurnover.AveragePaymentDaysAY / tPartyTurnover.CloseInvoiceCountAY;

            if (tPartyTurnover.CloseInvoiceCountCY != 0)
                tPartyTurnover.AveragePaymentDaysCY = tPartyTurnover.AveragePaymentDaysCY / tPartyTurnover.CloseInvoiceCountCY;
            #endregion AveragePaymentDays

            #region Get Invoices
            // The statistics table is added before the invoice table, so it comes first in the
            // output.
            TZ_CI.AddOutTable(tPartyTurnover);

            // OPEN ITEMS? ISOPEN
            bool boolIsOpen = true;
            // isOpen is optional. Without a valid Boolean column the default true keeps only
            // invoices with an open balance.
            if (CheckOnInputValues(TZ_CI.ds_in, TzTable.Party.ToString(), (int)TzTableParam.AttributCheck
                    , "isOpen", "System.Boolean") == TzCommandError.NoError)
            {
                boolIsOpen = (bool)TZ_CI.ds_in.Tables[TzTable.Party.ToString()].Rows[0]["isOpen"];
            }

            // GET PARTY DOCUMENTS
            DataTable dt_Posting = null, dt_Invoice = null;

            // Guid.Empty selects the party branch of the private GetPartyInvoices. Only the
            // invoice table is output here; the empty posting table is dropped.
            resultError = GetPartyInvoices(TZ_CI, intPartyID, personRole, Guid.Empty, boolIsOpen, smallerDateLimit
                , out dt_Posting, out dt_Invoice);
            if (resultError != TzCommandError.NoError)
                return resultError;

            TZ_CI.AddOutTable(dt_Invoice);
            #endregion Get Invoices
            #endregion Business Logic

            #region End and Recover
            return TzCommandError.NoError;
            #endregion End and Recover
        }
		#endregion GetPartyDetail

        #region GetPartyInvoices
        public static TzCommandError GetPartyInvoices(TzNetClient TZ_CI)
        {
            TzCommandError resultError = TzCommandError.NoError;

            // Every input is optional and checked on its own. The party, role, open flag and GUID
            // keep these defaults when a column is missing or has the wrong type. partyID and
            // personRoleFID are only read together, and the method returns ParamIn unless a party
            // or an invoice GUID arrived.
            int intPartyID = -1;
            TzPersonRole personRole = TzPersonRole.CompanyContactPerson;
            bool boolIsOpen = true;
            Guid guidInvoiceID = Guid.Empty;

            #region Check Input
            if (CheckOnInputValues(TZ_CI.ds_in, TzTable.Party.ToString(), (int)TzTableParam.AttributCheck
                    , "partyID", "System.Int32"
                    , "personRoleFID", "System.Int32") == TzCommandError.NoError)
            {
                intPartyID = (int)TZ_CI.ds_in.Tables[TzTable.Party.ToString()].Rows[0]["partyID"];
                personRole = (TzPersonRole)(int)TZ_CI.ds_in.Tables[TzTable.Party.ToString()].Rows[0]["personRoleFID"];
            }

            // OPEN ITEMS? ISOPEN
            if (CheckOnInputValues(TZ_CI.ds_in, TzTable.Party.ToString(), (int)TzTableParam.AttributCheck
                    , "isOpen", "System.Boolean") == TzCommandError.NoError)
            {
                boolIsOpen = (bool)TZ_CI.ds_in.Tables[TzTable.Party.ToString()].Rows[0]["isOpen"];
            }

            // Invoice GUID?
            if (CheckOnInputValues(TZ_CI.ds_in, TzTable.Party.ToString(), (int)TzTableParam.AttributCheck
                    , "invoiceID", "System.Guid") == TzCommandError.NoError)
            {
                guidInvoiceID = (Guid)TZ_CI.ds_in.Tables[TzTable.Party.ToString()].Rows[0]["invoiceID"];
            }

            //check if invoiceID was transferred, or partyID and Rolle
            if (intPartyID == -1
                && guidInvoiceID == Guid.Empty)
                return TzCommandError.ParamIn;
            #endregion Check Input

            #region GetLimitDates
            DateTime currentDateFrom = DateTime.Now;
            DateTime currentDateUntil = DateTime.Now;
            // Only the period end from GetDates is used, as the latest invoice date shown.
            resultError = GetDates(TZ_CI, ref currentDateFrom, ref currentDateUntil);
            if (resultError != TzCommandError.NoError)
                return resultError;
            #endregion GetLimitDates

            #region Business Logic: GET PARTY DOCUMENTS
            DataTable dt_Posting, dt_Invoice;

            // If both a GUID and a party are sent, the GUID wins in the private overload and the
            // invoice table comes back empty. Both tables are always output, one of them empty.
            resultError = GetPartyInvoices(TZ_CI, intPartyID, personRole, guidInvoiceID, boolIsOpen
                , currentDateUntil, out dt_Posting, out dt_Invoice);
            if (resultError != TzCommandError.NoError)
                return resultError;

            TZ_CI.AddOutTable(dt_Posting);
            TZ_CI.AddOutTable(dt_Invoice);
            #endregion Business Logic: GET PARTY DOCUMENTS

            #region End and Recover
            return TzCommandError.NoError;
            #endregion End and Recover
        }
        #endregion GetPartyInvoices

        #region private GetPartyInvoices
        private static TzCommandError GetPartyInvoices(TzNetClient TZ_CI
            , int intPartyFID, TzPersonRole personRole, Guid guidInvoiceID, bool boolIsOpen, DateTime dateLimit
            , out DataTable dtPosting, out DataTable dtInvoice)
        {
            // Returns two tables. A non-empty guidInvoiceID gives the postings of that invoice and
            // an empty Invoice table; otherwise the result is the party's invoices and an empty
            // Posting table. Both out tables start as new named tables, so the unfilled one is not
            // null.
            TzCommandError resultError = TzCommandError.NoError;
            TzDBManager dbm = new TzDBManager(TZ_CI, false);

            dtPosting = new DataTable("Posting");
            dtInvoice = new DataTable("Invoice");

            #region Invoice GUID given
            if (guidInvoiceID != Guid.Empty)
            {
                // First query: postings whose PostingRef equals the invoice GUID, ordered by
                // posting date. The select and foreign filters here must match those of the second
                // query, because rows from that query are imported into this table.
                dbm.Table = TzTable.Posting;
                dbm.SelFlt = dbm.SelFlt.Empty
                    | TzPostingFilter.PostingID
                    | TzPostingFilter.DebitFC
                    | TzPostingFilter.DebitLC
                    | TzPostingFilter.CreditFC
                    | TzPostingFilter.CreditLC
                    | TzPostingFilter.VATFC
                    | TzPostingFilter.VATLC
                    | TzPostingFilter.InvoiceNo
                    | TzPostingFilter.PostingTypeFID
                    | TzPostingFilter.PostingDate
                    | TzPostingFilter.PostingRef;
                dbm.FrnFlt = dbm.FrnFlt.Empty
                    | TzPostingFrnFilter.AccountCode
                    | TzPostingFrnFilter.AccountFID
                    | TzPostingFrnFilter.CheckNo
                    | TzPostingFrnFilter.AccountCaption
                    | TzPostingFrnFilter.AccountTypeFID
                    | TzPostingFrnFilter.CurrencyCode
                    | TzPostingFrnFilter.CurrencyFID
                    | TzPostingFrnFilter.DebitCreditFID
                    | TzPostingFrnFilter.VATPercent
                    | TzPostingFrnFilter.CreditPaymentCaption
                    | TzPostingFrnFilter.DebitPaymentCaption;
                dbm.Criteria.Add(TzPostingFilter.PostingRef, TzSQLOperator.Equal, guidInvoiceID);
                dbm.Order.Add(TzPostingFilter.PostingDate);
                resultError = dbm.dbSelect(out dtPosting);
                if (resultError != TzCommandError.NoError)
                    return resultError;

                //save premsied guid
                HashSet<Guid> hsePremisdExportsGuids = new HashSet<Guid>();
                // Records the row Guid of each posting already found, so the second query cannot
                // add the same posting twice.
                foreach (DataRow dr in dtPosting.Rows)
                {
                    hsePremisdExportsGuids.Add((new TzDataRow(dr)).Guid);
                }

                // split off postings
                DataTable dtPostings;
                // Second query: postings linked to the invoice through InvoiceFID, leaving out
                // SplitOff postings and foreign ones. The rows are ordered by check number,
                // reference and date.
                dbm.Table = TzTable.Posting;
                dbm.SelFlt = dbm.SelFlt.Empty
                    | TzPostingFilter.PostingID
                    | TzPostingFilter.DebitFC
                    | TzPostingFilter.DebitLC
                    | TzPostingFilter.CreditFC
                    | TzPostingFilter.CreditLC
                    | TzPostingFilter.VATFC
                    | TzPostingFilter.VATLC
                    | TzPostingFilter.InvoiceNo
                    | TzPostingFilter.PostingTypeFID
                    | TzPostingFilter.PostingDate
                    | TzPostingFilter.PostingRef;
                dbm.FrnFlt = dbm.FrnFlt.Empty
                    | TzPostingFrnFilter.AccountCode
                    | TzPostingFrnFilter.AccountFID
                    | TzPostingFrnFilter.CheckNo
                    | TzPostingFrnFilter.AccountCaption
                    | TzPostingFrnFilter.AccountTypeFID
                    | TzPostingFrnFilter.CurrencyCode
                    | TzPostingFrnFilter.CurrencyFID
                    | TzPostingFrnFilter.DebitCreditFID
                    | TzPostingFrnFilter.VATPercent
                    | TzPostingFrnFilter.CreditPaymentCaption
                    | TzPostingFrnFilter.DebitPaymentCaption;
                dbm.Criteria.Add(TzPostingFilter.InvoiceFID, TzSQLOperator.Equal, guidInvoiceID);
                dbm.Criteria.Add(TzPostingFilter.PostingTypeFID, TzSQLOperator.Unequal, (int)TzPostingType.SplitOff);
                dbm.Criteria.Add(TzPostingFrnFilter.IsForeign, TzSQLOperator.Equal, false);
                dbm.Order.Add(TzPostingFrnFilter.CheckNo);
                dbm.Order.Add(TzPostingFilter.PostingRef);
                dbm.Order.Add(TzPostingFilter.PostingDate);
                resultError = dbm.dbSelect(out dtPostings);
                if (resultError != TzCommandError.NoError)
                    return resultError;

                //add guid to postings
                foreach (DataRow dr in dtPostings.Rows)
                {
                    // Appends only postings not already taken. For example, if the first query
                    // found postings with Guids A and B and the second finds B and C, only C is
                    // imported, after A and B.
                    if (!hsePremisdExportsGuids.Contains(new TzDataRow(dr).Guid))
                        dtPosting.ImportRow(dr);
                }

            }
            #endregion Invoice GUID given

            #region Party given
            else
            {
                #region Add Party Documents [Invoices]
                dbm.Table = TzTable.Invoice;
                dbm.SelFlt = dbm.SelFlt.Empty
                    | TzInvoiceFilter.DebitFC
                    | TzInvoiceFilter.DebitLC
                    | TzInvoiceFilter.BrCreditFC
                    | TzInvoiceFilter.CreditLC
                    | TzInvoiceFilter.VATLC
                    | TzInvoiceFilter.VATFC
                    | TzInvoiceFilter.InvoiceDate
                    | TzInvoiceFilter.InvoiceNo
                    | TzInvoiceFilter.InvoiceFID;
                dbm.FrnFlt = dbm.FrnFlt.Empty
                    | TzInvoiceFrnFilter.ExcRate
                    | TzInvoiceFrnFilter.StampFee
                    | TzInvoiceFrnFilter.CustomBalance
                    | TzInvoiceFrnFilter.CustomBalanceFC
                    | TzInvoiceFrnFilter.CurrencyCode;

                // Invoices of the party in the given role up to dateLimit, leaving out ceased
                // ones. With boolIsOpen, only invoices with a non-zero balance are kept. dateLimit
                // is also passed as the CutoffDate parameter.
                dbm.Criteria.Add(TzInvoiceFilter.PartyFID, TzSQLOperator.Equal, intPartyFID);
                dbm.Criteria.Add(TzInvoiceFilter.BelongsTo, TzSQLOperator.Equal, (int)personRole);
                if (boolIsOpen)
                {
                    dbm.Criteria.Add(TzInvoiceFrnFilter.CustomBalance, TzSQLOperator.Unequal, 0);
                }
                dbm.Criteria.Add(TzInvoiceFilter.InvoiceDate, TzSQLOperator.LessThanEqual, dateLimit);
                dbm.Criteria.Add(TzInvoiceFilter.CeasedInd, TzSQLOperator.Equal, false);
                dbm.SetParam(TzFieldParam.CutoffDate, dateLimit);
                resultError = dbm.dbSelect(out dtInvoice);
                if (resultError != TzCommandError.NoError)
                    return resultError;
                // Renames the computed balance columns so the output exposes them as balance and
                // balanceFC. The foreign filter above must keep both columns: otherwise the
                // indexer returns null and the rename throws.
                dtInvoice.Columns["customBalance"].ColumnName = "balance";
                dtInvoice.Columns["customBalanceFC"].ColumnName = "balanceFC";

                #endregion Add Party Documents
            }
            #endregion Party given

            #region End and Recover
            return TzCommandError.NoError;
            #endregion End and Recover
        }
        #endregion private GetPartyInvoices

        #region GetTurnOver
        public static TzCommandError GetTurnOver(TzDBManager dbm, int intPartyID, TzPersonRole personRole, object dateFrom, object dateUntil
            , DateTime dateLimit, out decimal decTurnover, out int intInvoiceCount)
        {
            // Sums BrCreditFC and counts the invoices of one party in a date window. It reuses the
            // caller's dbm and calls Reset before each of its two queries, so whatever the caller
            // had set up is not kept. Every query is capped at dateLimit and skips ceased
            // invoices.
            TzCommandError resultError = TzCommandError.NoError;
            decTurnover = new decimal();
            intInvoiceCount = 0;
            DataTable dtux = null;

            dbm.Reset();
            dbm.Table = TzTable.Invoice;
            dbm.SelFlt = dbm.SelFlt.Empty
                | TzInvoiceFilter.BrCreditFC;

            // CompanyContactPerson as the role means no BelongsTo filter, so the invoices of every
            // role of the party are included.
            if (personRole != TzPersonRole.CompanyContactPerson)
                dbm.Criteria.Add(TzInvoiceFilter.BelongsTo, TzSQLOperator.Equal, (int)personRole);

            dbm.Criteria.Add(TzInvoiceFilter.PartyFID, TzSQLOperator.Equal, intPartyID);
            dbm.Criteria.Add(TzInvoiceFilter.InvoiceDate, TzSQLOperator.LessThanEqual, dateLimit, true);
            dbm.Criteria.Add(TzInvoiceFilter.CeasedInd, TzSQLOperator.Equal, false);

            // Window rules: with dateFrom, InvoiceDate >= dateFrom and, if dateUntil is given, <=
            // dateUntil, both inclusive. With only dateUntil, InvoiceDate < dateUntil, an
            // exclusive bound for "everything before". With neither, only the dateLimit cap
            // applies.
            if (dateFrom != null)
            {
                dbm.Criteria.Add(TzInvoiceFilter.InvoiceDate, TzSQLOperator.GreaterThanEqual, dateFrom, true);
                if (dateUntil != null)
                    dbm.Criteria.Add(TzInvoiceFilter.InvoiceDate, TzSQLOperator.LessThanEqual, dateUntil, true);
            }
            else
            {
                if (dateUntil != null)
                    dbm.Criteria.Add(TzInvoiceFilter.InvoiceDate, TzSQLOperator.LessThan, dateUntil, true);
            }

            // dbSum returns one row whose column is named by the short name of BrCreditFC. A
            // DBNull sum, as when no invoice matches, leaves the turnover at zero.
            resultError = dbm.dbSum(out dtux);
            if (resultError != TzCommandError.NoError)
                return resultError;

            if (dtux.Rows.Count > 0 
                && !Convert.IsDBNull(dtux.Rows[0][TzAttributProvider.GetShortName(TzInvoiceFilter.BrCreditFC)]))
                decTurnover = (decimal)dtux.Rows[0][TzAttributProvider.GetShortName(TzInvoiceFilter.BrCreditFC)];

            // The count query repeats the same filters so the count matches the rows summed above.
            // Changing one of the two filter sets without the other makes count and sum disagree.
            dbm.Reset();
            dbm.Table = TzTable.Invoice;
            dbm.Criteria.Add(TzInvoiceFilter.InvoiceDate, TzSQLOperator.LessThanEqual, dateLimit);
            dbm.Criteria.Add(TzInvoiceFilter.PartyFID, TzSQLOperator.Equal, intPartyID);
            if (personRole != TzPersonRole.CompanyContactPerson)
                dbm.Criteria.Add(TzInvoiceFilter.BelongsTo, TzSQLOperator.Equal, (int)personRole);

            if (dateFrom != null)
            {
                dbm.Criteria.Add(TzInvoiceFilter.InvoiceDate, TzSQLOperator.GreaterThanEqual, dateFrom, true);
                if (dateUntil != null)
                    dbm.Criteria.Add(TzInvoiceFilter.InvoiceDate, TzSQLOperator.LessThanEqual, dateUntil, true);
            }
            else
            {
                if (dateUntil != null)
                    dbm.Criteria.Add(TzInvoiceFilter.InvoiceDate, TzSQLOperator.LessThan, dateUntil, true);
            }
            dbm.Criteria.Add(TzInvoiceFilter.CeasedInd, TzSQLOperator.Equal, false);

            resultError = dbm.dbCount(out intInvoiceCount);
            if (resultError != TzCommandError.NoError)
                return resultError;

            return TzCommandError.NoError;
        }
        #endregion
        #endregion Party

        #region Debtor/Creditor

        #region SaveDebtorOrCreditor
        /// <summary>
        /// Save a Debtor or a Creditor.
        /// </summary>
        /// <param name="TZ_CI"></param>
        /// <param name="personRole"></param>
        /// <returns></returns>
        internal static TzCommandError SaveDebtorOrCreditor(TzNetClient TZ_CI, TzPersonRole personRole)
        {
            DataSet ds_in = TZ_CI.ds_in;
            DataSet ds_out = TZ_CI.ds_out;

            // Saves the debtor or creditor data of one party, then echoes the stored party, role
            // row and role person. The role selects the table and its PartyFID filter; any other
            // role returns ParamIn before the input is checked.
            TzDBManager dbm = new TzDBManager(TZ_CI, false);
            TzCommandError resultError = TzCommandError.NoError;

            // check input of deb/cre
            TzTable eTable;
            Type tDebCrefilter;
            Enum eDebCreFilter;
            switch (personRole)
            {
                case TzPersonRole.Debtor:
                    eTable = TzTable.Debtor;
                    tDebCrefilter = typeof(TzDebtorFilter);
                    eDebCreFilter = TzDebtorFilter.PartyFID;

                    break;
                case TzPersonRole.Creditor:
                    eTable = TzTable.Creditor;
                    tDebCrefilter = typeof(TzCreditorFilter);
                    eDebCreFilter = TzCreditorFilter.PartyFID;
                    break;

                default:
                    return TzCommandError.ParamIn;
            }
            // Every column of the role's filter must be present and valid in the input table of
            // that name, otherwise its error is returned.
            resultError = TzDataManager.CheckInputValues(TZ_CI, eTable, (int)TzTableParam.AttributCheck, new TzFilter(tDebCrefilter).All);
            if (resultError != TzCommandError.NoError)
                return resultError;



            // Only the first rows of the role and Person input tables are used, while the whole
            // PayMethod input table is passed on to SavePayMethods.
            TzDataTable dtDeb = new TzDataTable(eTable, ds_in);
            TzDataTable dtPerson = new TzDataTable(TzTable.Person, ds_in);
            TzDataTable dtPayMethods = new TzDataTable(TzTable.PayMethod, ds_in);

            TzDataRow drDeb = dtDeb.Rows[0];
            TzDataRow drPerson = dtPerson.Rows[0];
            int partyFID = drDeb[eDebCreFilter].IntValue;

            // ID -1 marks a new role record. Both rows then get fresh IDs from their table info,
            // and the person is linked to the party and role. Existing records keep the person's
            // link columns as sent.
            if (drDeb.ID == -1)
            {
                drDeb.ID = drDeb.TableInfo.NewID();
                drPerson.ID = drPerson.TableInfo.NewID();

                drPerson[TzPersonFilter.PartyFID].Value = partyFID;
                drPerson[TzPersonFilter.PersonRole].Value = (int)personRole;
            }

            #region Pay Methods
            // The role and person rows go to OnPayMethod.SavePayMethods together with the pay
            // methods. An error from that call stops the method before anything is reloaded.
            resultError = OnPayMethod.SavePayMethods(TZ_CI, personRole, drDeb, drPerson, dtPayMethods);
            if (resultError != TzCommandError.NoError)
                return resultError;

            #endregion Pay Methods

            //get party, debtor, person and payment methods of deb
            dbm.Table = TzTable.Party;
            dbm.SelFlt = dbm.SelFlt.All;
            dbm.FrnFlt = dbm.FrnFlt.All;
            // Reloads the party by ID within this client, with all columns and foreign columns, so
            // the output reflects the stored state.
            dbm.Criteria.Add(TzPartyFilter.PartyID, TzSQLOperator.Equal, partyFID);
            dbm.Criteria.Add(TzPartyFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
            DataTable dt_Party = null;
            resultError = dbm.dbSelect(out dt_Party);
            if (resultError != TzCommandError.NoError)
                return resultError;

            // Renames the role-specific columns to contraAccFID, payMethodFID and payTermFID and
            // provides noDefaultVAT, giving the layout GetPartiesForInvoice also produces. Debtors
            // have no noDefaultVAT column of their own, so one is added with default false.
            switch (personRole)
            {
                case TzPersonRole.Debtor:
                    dt_Party.Columns["debtorAccountFID"].ColumnName = "contraAccFID";
                    dt_Party.Columns["debtorPaymethodFID"].ColumnName = "payMethodFID";
                    dt_Party.Columns["debtorPayTermFID"].ColumnName = "payTermFID";
                    dt_Party.Columns.Add("noDefaultVAT", typeof(bool)).DefaultValue = false;
                    break;
                case TzPersonRole.Creditor:
                    dt_Party.Columns["creditorAccountFID"].ColumnName = "contraAccFID";
                    dt_Party.Columns["creditorPaymethodFID"].ColumnName = "payMethodFID";
                    dt_Party.Columns["creditorPayTermFID"].ColumnName = "payTermFID";
                    dt_Party.Columns["creditorNoDefaultVAT"].ColumnName = "noDefaultVAT";
                    break;
            }
            // Then the role row and the person of this role for the same party are loaded. The
            // three tables are output in the order party, role, person.
            dbm.Table = eTable;
            dbm.SelFlt = dbm.SelFlt.All;
            dbm.FrnFlt = dbm.FrnFlt.All;
            dbm.Criteria.Add(eDebCreFilter, TzSQLOperator.Equal, partyFID);
            DataTable dt_Deb = null;
            resultError = dbm.dbSelect(out dt_Deb);
            if (resultError != TzCommandError.NoError)
                return resultError;

            dbm.Table = TzTable.Person;
            dbm.SelFlt = dbm.SelFlt.All;
            dbm.Criteria.Add(TzPersonFilter.PartyFID, TzSQLOperator.Equal, partyFID);
            dbm.Criteria.Add(TzPersonFilter.PersonRole, TzSQLOperator.Equal, (int)personRole);
            DataTable dt_Person = null;
            resultError = dbm.dbSelect(out dt_Person);
            if (resultError != TzCommandError.NoError)
                return resultError;

            TZ_CI.AddOutTable(dt_Party);
            TZ_CI.AddOutTable(dt_Deb);
            TZ_CI.AddOutTable(dt_Person);

            return resultError;

        }
        #endregion SaveDebtorOrCreditor

        #region CopyPartyFreeNumbers
        internal static TzCommandError CopyPartyFreeNumbers(TzNetClient TZ_CI)
        {
            // Replaces the number of each party of the client with the numeric value of its free
            // number, or reports why that is not possible. No party is updated unless every party
            // with a non-empty free number passes all checks.
            TzCommandError resultError = TzCommandError.NoError;

            TzDBManager dbm = new TzDBManager(TZ_CI, false);
            TzDataTable dtInput = null;

            // First collects the party numbers of parties without a free number, meaning empty or
            // null. These numbers stay as they are and block any free number that converts to the
            // same value.
            dbm.Table = TzTable.Party;
            dbm.SelFlt = dbm.SelFlt.All;
            dbm.Criteria.Add(TzPartyFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
            dbm.Criteria.Add(TzPartyFilter.PartyFreeNumber, TzSQLOperator.EqualToOrNull, "");
            dbm.Order.Add(TzPartyFilter.PartyNumber);

            resultError = dbm.dbSelect(out dtInput);

            if (resultError != TzCommandError.NoError)
                return resultError;

            TzNumberArray numberArray = new TzNumberArray();

            foreach (TzDataRow dr in dtInput.Rows)
            {
                int partyNumber = dr[TzPartyFilter.PartyNumber].IntValue;
                // Add counts as successful only when it returns the number passed in. Any other
                // result aborts the whole run with InternalError, before any row is checked.
                if (numberArray.Add(partyNumber) != partyNumber)
                {
                    return TzCommandError.InternalError;
                }
            }

            // Second query: parties whose free number is not empty, ordered by free number. Their
            // rows are checked one by one below.
            dbm.Table = TzTable.Party;
            dbm.SelFlt = dbm.SelFlt.All;
            dbm.Criteria.Add(TzPartyFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
            dbm.Criteria.GroupOperator(TzSQLGroupOperator.OpenBracket);
            dbm.Criteria.Add(TzPartyFilter.PartyFreeNumber, TzSQLOperator.NotLike, "");
            dbm.Order.Add(TzPartyFilter.PartyFreeNumber);

            resultError = dbm.dbSelect(out dtInput);

            if (resultError != TzCommandError.NoError)
                return resultError;

            TzDataTable dtUpdatePrepared = new TzDataTable(TzTable.Party);
            TzDataTable dtUpdateErrors = new TzDataTable(TzTable.Party);
            List<string> hsPartyStringNumber = new List<string>();

            foreach (TzDataRow dr in dtInput.Rows)
            {
                // intPartyNumber starts as the current number, so a row whose free number is empty
                // keeps its number and is never queued for update.
                int intCurrentPartyNumber = dr[TzPartyFilter.PartyNumber].IntValue;
                int intPartyNumber = intCurrentPartyNumber; // set default number
                string strPartyFreeNumber = dr[TzPartyFilter.PartyFreeNumber].StringTrimValue;
                TzCopyPartyFreeNumStatus copyStatus = TzCopyPartyFreeNumStatus.NoError;

                // Each continue inside the try still runs the finally block. That block is where a
                // failed row gets its status column set and joins the error table.
                try
                {
                    // check party-number
                    if (hsPartyStringNumber.Contains(strPartyFreeNumber))
                    {
                        // Duplicates are detected on the trimmed text. The second party with the
                        // same free number gets ErrorDuplicatePartyNumber, while the first one is
                        // still processed normally.
                        copyStatus = TzCopyPartyFreeNumStatus.ErrorDuplicatePartyNumber;
                        continue;
                    }

                    hsPartyStringNumber.Add(strPartyFreeNumber);
                    if (!string.IsNullOrEmpty(strPartyFreeNumber))
                    {
                        if (!Int32.TryParse(strPartyFreeNumber, out intPartyNumber))
                        {
                            // A free number that is not Int32 text, for example one with letters
                            // or a value above Int32.MaxValue, gives ErrorConvertNumber.
                            copyStatus = TzCopyPartyFreeNumStatus.ErrorConvertNumber;
                            continue;
                        }

                        // when number convert to int equals partynumber, there no need to update
                        bool boolIsEqual = intCurrentPartyNumber == intPartyNumber;

                        // check if number already exist in table
                        if (numberArray.Contains(intPartyNumber))
                        {
                            // A value already held by a party without a free number, or produced
                            // by an earlier free number, gives ErrorPartyNumberExists. For
                            // example, party 12 with free number "0007" fails if another party
                            // already has number 7.
                            copyStatus = TzCopyPartyFreeNumStatus.ErrorPartyNumberExists;
                            continue;
                        }

                        // save for check if number converted from freenumber already exist
                        if (numberArray.Add(intPartyNumber) != intPartyNumber)
                        {
                            copyStatus = TzCopyPartyFreeNumStatus.ErrorPartyNumberExists;
                            continue;
                        }

                        // no need to update data
                        if (boolIsEqual)
                            continue;

                        // prepare update data
                        dr[TzPartyFilter.PartyNumber].Value = intPartyNumber;
                        // A free number that converts to the row's own current number is reserved
                        // in numberArray but not updated. Any other value is written into the
                        // row's PartyNumber and queued here.
                        dtUpdatePrepared.Rows.Add(dr);
                    }
                }
                finally
                {
                    // Runs for every row, including those left by continue. Rows with a status
                    // other than NoError get that status and are collected for the error response.
                    if (copyStatus != TzCopyPartyFreeNumStatus.NoError)
                    {
                        dr[TzPartyFrnFilter.CopyPartyFreeNumStatus].Value = copyStatus;
                        dtUpdateErrors.Rows.Add(dr);
                    }
                }
            }

            // Errors take priority: if any row failed, only the error rows are returned, with
            // their primary key and status columns, and no party is updated.
            if (dtUpdateErrors.Rows.Count > 0)
            {
                // send data with errors
                TzTableInfo ti = TzTableProvider.Instance[dtUpdateErrors.Table];
                TZ_CI.AddOutTable(dtUpdateErrors.Export(TzFilter.EmptyFilter | ti.FilterPrimary | TzPartyFrnFilter.CopyPartyFreeNumStatus));
            }
            else if (dtUpdatePrepared.Rows.Count > 0)
            {
                foreach (TzDataRow dr in dtUpdatePrepared.Rows)
                {
                    // update data
                    dbm.DataRow = dr;
                    // Each queued party gets only its PartyNumber updated, found by PartyID. The
                    // first failing update ends the method, and the parties updated before it keep
                    // their new numbers.
                    dbm.UpdFlt = dbm.UpdFlt.Empty | TzPartyFilter.PartyNumber;
                    dbm.Criteria.Add(TzPartyFilter.PartyID, TzSQLOperator.Equal, dr.ID);
                    resultError = dbm.dbUpdate();
                    if (resultError != TzCommandError.NoError)
                        return resultError;
                }
            }
            return TzCommandError.NoError;
        }
        #endregion CopyPartyFreeNumbers

        #region GetPartiesForInvoice
        /// <summary>
        /// Get parties for a choice (OpenInvoice, OnAccount, Credit-, DebitInvoice, OpenCheque).
        /// </summary>
        /// <param name="TZ_CI"></param>
        /// <param name="personRole"></param>
        /// <returns></returns>
        internal static TzCommandError GetPartiesForInvoice(TzNetClient TZ_CI, TzPersonRole personRole)
        {
            TzCommandError resultError = TzCommandError.NoError;

            #region Check if Debtor/Creditor right to use in Invoices
            // Returns the parties that can be chosen for an invoice in the given role. Execute
            // rights on the debtor invoice and creditor invoice areas are read up front, but each
            // is checked only inside its own role branch.
            bool boolHasDebtorInvoiceAccess = TZ_CI.Access(TzAccessArea.VIEW_DRINVOICE, TzAccessMethod.EXECUTE);
            bool boolHasCreditorInvoiceAccess = TZ_CI.Access(TzAccessArea.VIEW_KR
                                                                            , TzAccessMethod.EXECUTE);
            #endregion Check if Debtor/Creditor right to use in Invoices

            DataTable dtParties = null;

            #region GetIsDefaultDebCre

            TzDBManager dbm = new TzDBManager(TZ_CI, false);

            //get user-designated debtorFID and creditorFID
            dbm.Table = TzTable.IsDefaultAcc;
            // Reads the client's IsDefaultAcc row. Its DebtorFID and CreditorFID values are used
            // as booleans that decide the sort order, and only the first row is read.
            dbm.SelFlt = TzFilter.EmptyFilter
                | TzIsDefaultFilter.DebtorFID
                | TzIsDefaultFilter.CreditorFID;
            dbm.Criteria.Add(TzIsDefaultFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
            TzDataTable dtIDIA = null;
            resultError = dbm.dbSelect(out dtIDIA);
            if (resultError != TzCommandError.NoError)
                return resultError;

            TzDataRow drIDIA = dtIDIA.Rows[0];

            // True when the flag for the requested role is set; the list is then ordered by free
            // number, otherwise by party number. For example, a Creditor request with CreditorFID
            // false sorts by party number.
            bool boolIsSortingByDesignatedAccountFID =
                (
                (personRole == TzPersonRole.Debtor && drIDIA[TzIsDefaultFilter.DebtorFID].BooleanValue)
                ||
                (personRole == TzPersonRole.Creditor && drIDIA[TzIsDefaultFilter.CreditorFID].BooleanValue)
                );
            #endregion GetIsDefaultDebCre

            dbm.Table = TzTable.Party;
            switch (personRole)
            {
                case TzPersonRole.Debtor:// select debtor
                    // Missing debtor invoice rights give NoAccessRight before any party query.
                    // Employees are left out through IsEmployee, and after the select the debtor
                    // columns are renamed to the neutral names shared with the creditor branch.
                    if (!boolHasDebtorInvoiceAccess)
                        return TzCommandError.NoAccessRight;

                    dbm.SelFlt = dbm.SelFlt.Empty
                        | TzPartyFilter.PartyID
                        | TzPartyFilter.CompanyName1
                        | TzPartyFilter.CompanyName2
                        | TzPartyFilter.PartyNumber
                        | TzPartyFilter.PartyFreeNumber
                        | TzPartyFilter.Street
                        | TzPartyFilter.Zip
                        | TzPartyFilter.City;

                    dbm.FrnFlt = dbm.FrnFlt.Empty
                        | TzPartyFrnFilter.DebtorAccountFID
                        | TzPartyFrnFilter.DebtorPaymethodFID
                        | TzPartyFrnFilter.DebtorPayTermFID
                        | TzPartyFrnFilter.IsDefault;

                    dbm.Criteria.Add(TzPartyFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
                    dbm.Criteria.Add(TzPartyFrnFilter.IsEmployee, TzSQLOperator.Equal, false);

                    //if only user design anyone to sorting
                    if (boolIsSortingByDesignatedAccountFID)
                    {
                        dbm.Order.Add(TzPartyFilter.PartyFreeNumber);
                    }
                    //otherwise sort by partynumber, for best presentation
                    else
                    {
                        dbm.Order.Add(TzPartyFilter.PartyNumber);
                    }
                    resultError = dbm.dbSelect(out dtParties);
                    if (resultError != TzCommandError.NoError)
                        return resultError;

                    dtParties.Columns["debtorAccountFID"].ColumnName = "contraAccFID";
                    dtParties.Columns["debtorPaymethodFID"].ColumnName = "payMethodFID";
                    dtParties.Columns["debtorPayTermFID"].ColumnName = "payTermFID";
                    dtParties.Columns.Add("noDefaultVAT", typeof(bool)).DefaultValue = false;
                    break;

                case TzPersonRole.Creditor:// select creditor
                    // Same as the debtor branch but with the creditor rights, the creditor foreign
                    // columns and the CreditorIsEmployee filter. Here creditorNoDefaultVAT is
                    // renamed instead of a noDefaultVAT column being added.
                    if (!boolHasCreditorInvoiceAccess)
                        return TzCommandError.NoAccessRight;

                    dbm.SelFlt = dbm.SelFlt.Empty
                        | TzPartyFilter.PartyID
                        | TzPartyFilter.CompanyName1
                        | TzPartyFilter.CompanyName2
                        | TzPartyFilter.PartyNumber
                        | TzPartyFilter.PartyFreeNumber
                        | TzPartyFilter.Zip
                        | TzPartyFilter.City
                        | TzPartyFilter.Street;

                    dbm.FrnFlt = dbm.FrnFlt.Empty
                        | TzPartyFrnFilter.CreditorAccountFID
                        | TzPartyFrnFilter.CreditorPaymethodFID
                        | TzPartyFrnFilter.CreditorPayTermFID
                        | TzPartyFrnFilter.CreditorIsDefault
                        | TzPartyFrnFilter.CreditorNoDefaultVAT;
                    dbm.Criteria.Add(TzPartyFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
                    dbm.Criteria.Add(TzPartyFrnFilter.CreditorIsEmployee, TzSQLOperator.Equal, false);

                    //if only user design anyone to sorting
                    if (boolIsSortingByDesignatedAccountFID)
                    {
                        dbm.Order.Add(TzPartyFilter.PartyFreeNumber);
                    }
                    //otherwise sort by partynumber, for best presentation
                    else
                    {
                        dbm.Order.Add(TzPartyFilter.PartyNumber);
                    }

                    resultError = dbm.dbSelect(out dtParties);
                    if (resultError != TzCommandError.NoError)
                        return resultError;

                    dtParties.Columns["creditorAccountFID"].ColumnName = "contraAccFID";
                    dtParties.Columns["creditorPaymethodFID"].ColumnName = "payMethodFID";
                    dtParties.Columns["creditorPayTermFID"].ColumnName = "payTermFID";
                    dtParties.Columns["creditorNoDefaultVAT"].ColumnName = "noDefaultVAT";
                    break;

                default:
                    // Any other role gets the base columns of all the client's parties, ordered by
                    // party number, with no rights check, no employee filter and no renamed
                    // columns.
                    dbm.SelFlt = dbm.SelFlt.Empty
                        | TzPartyFilter.PartyID
                        | TzPartyFilter.CompanyName1
                        | TzPartyFilter.CompanyName2
                        | TzPartyFilter.PartyNumber
                        | TzPartyFilter.PartyFreeNumber
                        | TzPartyFilter.Zip
                        | TzPartyFilter.City
                        | TzPartyFilter.Street;
                    dbm.FrnFlt = dbm.FrnFlt.Empty;

                    dbm.Criteria.Add(TzPartyFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);

                    dbm.Order.Add(TzPartyFilter.PartyNumber);
                    resultError = dbm.dbSelect(out dtParties);
                    if (resultError != TzCommandError.NoError)
                        return resultError;

                    break;
            }
            TZ_CI.AddOutTable(dtParties);
            return resultError;
        }
        #endregion GetPartiesForInvoice
        #endregion Debtor/Creditor
        #region TzPartyTurnover
        /// <summary>
        /// A one-row TzDataTable over the PartyTurnover table. Its properties read and write
        /// columns of that single row; GetPartyDetail fills it and adds it to the output.
        /// </summary>
        private class TzPartyTurnover : TzDataTable
        {
            public TzPartyTurnover() :
                base(TzTable.PartyTurnover)
            {
                // The only row is added before any property is used, because every property reads
                // Rows[0]. All values start at zero, so statistics that are never set come out as
                // zero rather than null.
                Rows.Add(NewRow());

                TurnoverCY = decimal.Zero;
                TurnoverPY = decimal.Zero;
                TurnoverPPY = decimal.Zero;
                TurnoverAY = decimal.Zero;

                InvoiceCountCY = 0;
                InvoiceCountPY = 0;
                InvoiceCountPPY = 0;
                InvoiceCountAY = 0;

                CurrentBalance = decimal.Zero;
                AveragePaymentDaysAY = 0;
                AveragePaymentDaysCY = 0;
                CloseInvoiceCountCY = 0;
                CloseInvoiceCountAY = 0;
            }

            #region publicParams

            public int CloseInvoiceCountCY
            {
                get { return Rows[0]["closeInvoiceCountCY"].IntValue; }
                set { Rows[0]["closeInvoiceCountCY"].Value = value; }
            }

            public int CloseInvoiceCountAY
            {
                get { return Rows[0]["closeInvoiceCountAY"].IntValue; }
                set { Rows[0]["closeInvoiceCountAY"].Value = value; }
            }

            /// <summary>
            /// Holds the sum of payment days while GetPartyDetail loops over closed invoices, and
            /// the truncated average once the loop is done. AveragePaymentDaysCY below works the
            /// same way for the current period.
            /// </summary>
            public int AveragePaymentDaysAY
            {
                get { return Rows[0]["averagePaymentDaysAY"].IntValue; }
                set { Rows[0]["averagePaymentDaysAY"].Value = value; }
            }

            public int AveragePaymentDaysCY
            {
                get { return Rows[0]["averagePaymentDaysCY"].IntValue; }
                set { Rows[0]["averagePaymentDaysCY"].Value = value; }
            }

            /// <summary>
            /// The turnover and invoice count properties are set by GetPartyDetail from GetTurnOver
            /// results; the date window behind each one is chosen there.
            /// </summary>
            public decimal TurnoverCY
            {
                get { return Rows[0]["turnoverCY"].DecimalValue; }
                set { Rows[0]["turnoverCY"].Value = value; }
            }

            public decimal TurnoverPY
            {
                get { return Rows[0]["turnoverPY"].DecimalValue; }
                set { Rows[0]["turnoverPY"].Value = value; }
            }

            public decimal TurnoverPPY
            {
                get { return Rows[0]["turnoverPPY"].DecimalValue; }
                set { Rows[0]["turnoverPPY"].Value = value; }
            }

            public decimal TurnoverAY
            {
                get { return Rows[0]["turnoverAY"].DecimalValue; }
                set { Rows[0]["turnoverAY"].Value = value; }
            }

            public int InvoiceCountCY
            {
                get { return Rows[0]["invoiceCountCY"].IntValue; }
                set { Rows[0]["invoiceCountCY"].Value = value; }
            }

            public int InvoiceCountPY
            {
                get { return Rows[0]["invoiceCountPY"].IntValue; }
                set { Rows[0]["invoiceCountPY"].Value = value; }
            }

            public int InvoiceCountPPY
            {
                get { return Rows[0]["invoiceCountPPY"].IntValue; }
                set { Rows[0]["invoiceCountPPY"].Value = value; }
            }

            public int InvoiceCountAY
            {
                get { return Rows[0]["invoiceCountAY"].IntValue; }
                set { Rows[0]["invoiceCountAY"].Value = value; }
            }

            /// <summary>
            /// Accumulated row by row in GetPartyDetail from the customBalance of open invoices.
            /// </summary>
            public decimal CurrentBalance
            {
                get { return Rows[0]["currentBalance"].DecimalValue; }
                set { Rows[0]["currentBalance"].Value = value; }
            }
            #endregion publicParams

        }
        #endregion TzPartyTurnover

        #endregion

        #region OnParty
        /// <summary>
        /// Nested handler for finding, loading, saving and deleting a single party and for city
        /// lookups. Find, get and save all end in GetParty, which writes the party tables to the
        /// output.
        /// </summary>
        internal class OnParty : SQLTransaction
        {
            #region bllFindParty
            internal static TzCommandError bllFindParty(TzNetClient TZ_CI)
            {
                TzCommandError resultError = TzCommandError.NoError;
                TzDBManager dbm = new TzDBManager(TZ_CI, false);

                #region Check Input
                // Looks up a party of this client by party number. If exactly one party matches,
                // it is returned through GetParty without additional data.
                resultError = TzDataManager.CheckInputValues(
                    TZ_CI, TzTable.Party, (int)TzTableParam.AttributCheck, TzFilter.EmptyFilter
                        | TzPartyFilter.PartyNumber);
                if (resultError != TzCommandError.NoError)
                    return resultError;

                DataTable dt = TZ_CI.GetDataTableIn(TzTable.Party);

                TzDataRow dr = new TzDataRow(dt.Rows[0]);
                #endregion Check Input

                #region Business Logic
                dbm.Table = TzTable.Party;
                dbm.SelFlt = dbm.SelFlt.Empty | TzPartyFilter.PartyID;
                dbm.FrnFlt = dbm.FrnFlt.Empty;

                dbm.Criteria.Add(TzPartyFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
                dbm.Criteria.Add(TzPartyFilter.PartyNumber, TzSQLOperator.Equal, dr[TzPartyFilter.PartyNumber].IntValue);

                dt = null;
                resultError = dbm.dbSelect(out dt);
                if (resultError != TzCommandError.NoError)
                    return resultError;

                // No match gives PartyNumberNotExists and several matches give PartyAlreadyExists.
                // Only a single match goes on to GetParty.
                if (dt.Rows.Count == 0)
                    return TzCommandError.PartyNumberNotExists;
                else if (dt.Rows.Count > 1)
                    return TzCommandError.PartyAlreadyExists;

                // Only PartyID was selected, which is the key GetParty reads from the row.
                dr = new TzDataRow(dt.Rows[0]);
                resultError = OnParty.GetParty(TZ_CI, dr, false);
                #endregion Business Logic

                #region End And Recover
                return resultError;
                #endregion End And Recover
            }
            #endregion bllFindParty

            #region bllFindFreeParty
            internal static TzCommandError bllFindFreeParty(TzNetClient TZ_CI)
            {
                TzCommandError resultError = TzCommandError.NoError;
                TzDBManager dbm = new TzDBManager(TZ_CI, false);

                #region Check Input
                // Same flow as bllFindParty, but the match is on the trimmed free number text
                // instead of the party number.
                resultError = TzDataManager.CheckInputValues(
                    TZ_CI, TzTable.Party, (int)TzTableParam.AttributCheck, TzFilter.EmptyFilter
                        | TzPartyFilter.PartyFreeNumber);
                if (resultError != TzCommandError.NoError)
                    return resultError;

                DataTable dt = TZ_CI.GetDataTableIn(TzTable.Party);

                TzDataRow dr = new TzDataRow(dt.Rows[0]);
                #endregion Check Input

                #region Business Logic
                dbm.Table = TzTable.Party;
                dbm.SelFlt = dbm.SelFlt.Empty | TzPartyFilter.PartyID;
                dbm.FrnFlt = dbm.FrnFlt.Empty;

                dbm.Criteria.Add(TzPartyFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
                dbm.Criteria.Add(TzPartyFilter.PartyFreeNumber, TzSQLOperator.Equal, dr[TzPartyFilter.PartyFreeNumber].StringTrimValue);

                dt = null;
                resultError = dbm.dbSelect(out dt);
                if (resultError != TzCommandError.NoError)
                    return resultError;

                if (dt.Rows.Count == 0)
                    return TzCommandError.PartyNumberNotExists;
                else if (dt.Rows.Count > 1)
                    return TzCommandError.PartyAlreadyExists;

                dr = new TzDataRow(dt.Rows[0]);
                resultError = OnParty.GetParty(TZ_CI, dr, false);
                #endregion Business Logic

                #region End And Recover
                return resultError;
                #endregion End And Recover
            }
            #endregion bllFindFreeParty

            #region bllGetParty
            internal static TzCommandError bllGetParty(TzNetClient TZ_CI)
            {
                TzCommandError resultError = TzCommandError.NoError;
                DataSet ds_in = TZ_CI.ds_in, ds_out = TZ_CI.ds_out;

                #region Check Input
                resultError = TzDataManager.CheckInputValues(
                    TZ_CI, TzTable.Party, (int)TzTableParam.AttributCheck, TzFilter.EmptyFilter
                        | TzPartyFilter.PartyID);
                if (resultError != TzCommandError.NoError)
                    return resultError;

                // Settings must carry withAdditionalData as a Boolean. True makes GetParty also
                // add reminder fees, languages, countries, accounts, banks, bank accounts, pay
                // terms and pay types.
                resultError = CheckOnInputValues(ds_in, "Settings", (int)TzTableParam.AttributCheck
                    , "withAdditionalData", typeof(bool));
                if (resultError != TzCommandError.NoError)
                    return resultError;

                DataTable dt = TZ_CI.GetDataTableIn(TzTable.Party);

                TzDataRow dr = new TzDataRow(dt.Rows[0]);
                bool withAdditionalData = (bool)ds_in.Tables["Settings"].Rows[0]["withAdditionalData"];
                #endregion Check Input

                #region Business Logic
                resultError = OnParty.GetParty(TZ_CI, dr, withAdditionalData);
                #endregion Business Logic

                #region End And Recover
                return resultError;
                #endregion End And Recover
            }
            #endregion bllGetParty

            #region bllSaveParty
            internal static TzCommandError bllSaveParty(TzNetClient TZ_CI)
            {
                TzDBManager dbm = new TzDBManager(TZ_CI, false);
                DataSet ds_in = TZ_CI.ds_in, ds_out = TZ_CI.ds_out;
                TzCommandError resultError = TzCommandError.NoError;

                #region Check Input
                // Saves a party with its contact person and makes sure the zip/city pair exists.
                // It then reloads the party through GetParty and aligns the client's default
                // country and language with it. All Party and Person columns must be valid in the
                // input.
                resultError = TzDataManager.CheckInputValues(
                    TZ_CI, TzTable.Party, (int)TzTableParam.AttributCheck, new TzFilter(typeof(TzPartyFilter)).All);
                if (resultError != TzCommandError.NoError)
                    return resultError;

                resultError = TzDataManager.CheckInputValues(
                    TZ_CI, TzTable.Person, (int)TzTableParam.AttributCheck, new TzFilter(typeof(TzPersonFilter)).All);
                if (resultError != TzCommandError.NoError)
                    return resultError;

                // The client's temporary data-view table is removed before the party data changes;
                // bllDeleteParty does the same before deleting.
                resultError = dbm.dbCheckAndDeleteTable(TzDBDataViewManager.GetTempTableName(TZ_CI));
                if (resultError != TzCommandError.NoError)
                    return resultError;

                DataTable dt_Party = ds_in.Tables[TzTable.Party.ToString()];
                DataTable dt_Person = ds_in.Tables[TzTable.Person.ToString()];
                TzDataRow dr_Party = new TzDataRow(dt_Party.Rows[0]);
                TzDataRow dr_Person = new TzDataRow(dt_Person.Rows[0]);

                // ID -1 means a new party: the party ID, the person ID and the person's PartyFID
                // are all set to 0 before the import.
                if (dr_Party.ID == -1)
                {
                    dr_Party.ID = 0;
                    dr_Person.ID = 0;
                    dr_Person[TzPersonFilter.PartyFID].Value = 0;
                }
                else
                {
                    // the contact person belongs to the saved party (a client sends the person without its party)
                    dr_Person[TzPersonFilter.PartyFID].Value = dr_Party.ID;
                    // When the person comes without an ID on an existing party, the first company
                    // contact person stored for that party in this client, if any, is imported
                    // into dr_Person before the save.
                    if (dr_Person.ID == -1)
                    {
                        dbm.Table = TzTable.Person;

                        dbm.SelFlt = dbm.SelFlt.All;
                        dbm.Criteria.Add(TzPersonFilter.PartyFID, TzSQLOperator.Equal, dr_Party.ID);
                        dbm.Criteria.Add(TzPersonFilter.PersonRole, TzSQLOperator.Equal, (int)TzPersonRole.CompanyContactPerson);
                        dbm.Criteria.Add(TzPersonFrnFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);

                        DataTable dt_Contact = null;
                        resultError = dbm.dbSelect(out dt_Contact);
                        if (resultError != TzCommandError.NoError)
                            return resultError;

                        int intCountContact = dt_Contact.Rows.Count;
                        if (intCountContact > 0)
                            dr_Person.Import(dt_Contact.Rows[0]);
                    }
                }

                // The two single-row tables go to TzDataManager.Import as primary Party and Person
                // data. Afterwards the party manager's LastID is used to find the saved party.
                DataSet dsx = new DataSet();
                dsx.Tables.Add(dr_Party.ExportToDataTable());
                dsx.Tables.Add(dr_Person.ExportToDataTable());

                TzDataManager dm = new TzDataManager(TZ_CI, true);

                resultError = dm.Import(TzImportKind.Primary, TzFilter.EmptyFilter | TzTable.Party | TzTable.Person, dsx, false);
                if (resultError != TzCommandError.NoError)
                    return resultError;

                TzPartyManager man = dm.GetManager(TzTable.Party) as TzPartyManager;
                #endregion Check Input

                #region add ZipCode
                // the country must exist
                if (!string.IsNullOrEmpty(dr_Party[TzPartyFilter.Zip].StringValue))
                {
                    // Runs only when the zip is not empty. The party's country must exist,
                    // otherwise CountryNotExist is returned, and its code with the trimmed zip and
                    // city is then looked up in ZipCode.
                    dbm.Table = TzTable.Countries;
                    dbm.SelFlt = dbm.SelFlt.All ^ TzCountryFilter.ClientFID;
                    dbm.Criteria.Add(TzCountryFilter.CountryID, TzSQLOperator.Equal, dr_Party[TzPartyFilter.CountryFID].IntValue);
                    DataTable dtx_CountryTab = null;
                    resultError = dbm.dbSelect(out dtx_CountryTab);
                    if (resultError != TzCommandError.NoError)
                        return resultError;

                    if (dtx_CountryTab == null || dtx_CountryTab.Rows.Count == 0)
                        return TzCommandError.CountryNotExist;

                    dbm.Table = TzTable.ZipCode;
                    dbm.SelFlt = dbm.SelFlt.Empty | TzZipCodeFilter.ZipCodeID;
                    dbm.Criteria.Add(TzZipCodeFilter.ZipCode, TzSQLOperator.Equal, dr_Party[TzPartyFilter.Zip].StringTrimValue);
                    dbm.Criteria.Add(TzZipCodeFilter.CountryCode, TzSQLOperator.Equal, System.Convert.ToString(dtx_CountryTab.Rows[0]["code"]).Trim());
                    dbm.Criteria.Add(TzZipCodeFilter.CityName, TzSQLOperator.Equal, dr_Party[TzPartyFilter.City].StringTrimValue);
                    DataTable dtx_ZipC = null;
                    resultError = dbm.dbSelect(out dtx_ZipC);
                    if (resultError != TzCommandError.NoError)
                        return resultError;

                    if (dtx_ZipC == null || dtx_ZipC.Rows.Count == 0)
                    {
                        // add ZipCode
                        dbm.DataRow[TzZipCodeFilter.ZipCode].Value = dr_Party[TzPartyFilter.Zip].StringTrimValue;
                        // No matching zip code was found, so a new row is inserted through
                        // dbm.DataRow with the trimmed zip, the trimmed country code and the
                        // trimmed city.
                        dbm.DataRow[TzZipCodeFilter.CountryCode].Value = System.Convert.ToString(dtx_CountryTab.Rows[0]["code"]).Trim();
                        dbm.DataRow[TzZipCodeFilter.CityName].Value = dr_Party[TzPartyFilter.City].StringTrimValue;
                        dbm.SelFlt = dbm.SelFlt.Empty;

                        resultError = dbm.dbInsert(out dtx_ZipC);
                        if (resultError != TzCommandError.NoError)
                            return resultError;
                    }
                }
                #endregion	add ZipCode

                #region Prepare Resultset
                // The party is reloaded by man.LastID rather than from the input row, so the
                // response carries the stored data, including what the import added.
                dr_Party = new TzDataRow(TzTable.Party);
                dr_Party.ID = man.LastID;

                // Call GetParty with drParty for relaoding, because the Insert functions
                // are directly insert the data in base and append the guids to the records
                // For Response back we need to relaod the guids call bllGetParty.
                resultError = OnParty.GetParty(TZ_CI, dr_Party, false);
                if (resultError != TzCommandError.NoError)
                    return resultError;

                // GetParty put the Party table into ds_out, and its first row supplies the country
                // and language just saved.
                dt_Party = TZ_CI.ds_out.Tables[TzTable.Party.ToString()];
                dr_Party = new TzDataRow(dt_Party.Rows[0]);
                int countryFID = dr_Party[TzPartyFilter.CountryFID].IntValue;
                int languageFID = dr_Party[TzPartyFilter.LanguageFID].IntValue;

                dbm.Table = TzTable.IsDefaultAcc;
                dbm.SelFlt = dbm.SelFlt.Empty | TzIsDefaultFilter.IsDefaultAccFID | TzIsDefaultFilter.CountryFID | TzIsDefaultFilter.LanguageFID;
                dbm.Criteria.Add(TzIsDefaultFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
                TzDataTable dt_IDIA = null;
                resultError = dbm.dbSelect(out dt_IDIA);
                if (resultError != TzCommandError.NoError)
                    return resultError;

                // Only default fields that differ from the saved party are added to UpdFlt, and
                // with none different no update runs. For example, the same country with another
                // language updates LanguageFID only.
                dbm.Table = TzTable.IsDefaultAcc;
                dbm.UpdFlt = dbm.UpdFlt.Empty;
                dbm.Criteria.Add(TzIsDefaultFilter.IsDefaultAccFID, TzSQLOperator.Equal, dt_IDIA.Rows[0].ID);

                if (dt_IDIA.Rows[0][TzIsDefaultFilter.CountryFID].IntValue != countryFID)
                {
                    dbm.UpdFlt |= TzIsDefaultFilter.CountryFID;
                    dbm.DataRow[TzIsDefaultFilter.CountryFID].Value = countryFID;
                }
                if (dt_IDIA.Rows[0][TzIsDefaultFilter.LanguageFID].IntValue != languageFID)
                {
                    dbm.UpdFlt |= TzIsDefaultFilter.LanguageFID;
                    dbm.DataRow[TzIsDefaultFilter.LanguageFID].Value = languageFID;
                }

                if (dbm.UpdFlt.Count > 0)
                {
                    resultError = dbm.dbUpdate();
                    if (resultError != TzCommandError.NoError)
                        return resultError;
                }
                #endregion Prepare Resultset
                return resultError;
            }
            #endregion bllSaveParty

            #region bllDeleteParty
            internal static TzCommandError bllDeleteParty(TzNetClient TZ_CI)
            {
                DataSet ds_in = TZ_CI.ds_in, ds_out = TZ_CI.ds_out;
                TzCommandError resultError = TzCommandError.NoError;

                #region Check Input
                string tableName = TzTable.Party.ToString();
                // Deletes the parties listed in the input Party table through TzRemover, after a
                // partyID Int32 check, and echoes a copy of that input table.
                resultError = OnPartyCommon.CheckOnInputValues(ds_in, tableName, -1, "partyID", "System.Int32");
                if (resultError != TzCommandError.NoError)
                    return resultError;

                TzDBManager dbm = new TzDBManager(TZ_CI, false);
                resultError = dbm.dbCheckAndDeleteTable(TzDBDataViewManager.GetTempTableName(TZ_CI));
                if (resultError != TzCommandError.NoError)
                    return resultError;

                DataTable dt = TZ_CI.InTables[tableName];

                TzRemover inv_Remove = new TzRemover(dt);

                resultError = inv_Remove.Remove(TZ_CI, TZ_CI.ds_out);
                if (resultError != TzCommandError.NoError)
                    return resultError;

                TZ_CI.AddOutTable(dt.Copy());
                #endregion Check Input

                #region End And Recover
                return TzCommandError.NoError;
                #endregion End And Recover
            }
            #endregion bllDeleteParty

            #region bllGetCities
            /// <summary>
            /// Get cities for the input ZipCode as table "City" in ds_out.
            /// Used as value list for input cities in Partner/Person module.
            /// </summary>
            /// <param name="TZ_CI"></param>
            /// <returns></returns>
            internal static TzCommandError bllGetCities(TzNetClient TZ_CI)
            {
                // zip and country are cast straight to string, so both must be non-null string
                // cells in row 0 of the City input table; no other check runs. The result lists
                // the city names stored for that zip and country code, in a table renamed to City.
                TzCommandError resultError = TzCommandError.NoError;
                DataSet ds_in = TZ_CI.ds_in, ds_out = TZ_CI.ds_out;

                // #Check Input
                string zipInput = (string)ds_in.Tables[TzTable.City.ToString()].Rows[0]["zip"];
                string countryCodeInput = (string)ds_in.Tables[TzTable.City.ToString()].Rows[0]["country"];

                TzDBManager dbm = new TzDBManager(TZ_CI, TzTable.ZipCode);
                dbm.SelFlt = dbm.SelFlt.Empty | TzZipCodeFilter.CityName;
                dbm.Criteria.Add(TzZipCodeFilter.ZipCode, TzSQLOperator.Equal, zipInput);
                dbm.Criteria.Add(TzZipCodeFilter.CountryCode, TzSQLOperator.Equal, countryCodeInput);

                DataTable dt_TmpZipTab = null;
                resultError = dbm.dbSelect(out dt_TmpZipTab);
                if (resultError != TzCommandError.NoError)
                    return resultError;

                dt_TmpZipTab.TableName = TzTable.City.ToString();

                TZ_CI.AddOutTable(dt_TmpZipTab);
                return resultError;
            }
            #endregion bllGetCities

            #region GetParty
            private static TzCommandError GetParty(TzNetClient TZ_CI, TzDataRow dr_Party, bool withAdditionalData)
            {
                TzCommandError resultError = TzCommandError.NoError;
                // partyID -1 marks a new party: only the input row is returned, together with the
                // defaults and reports. Any other ID loads the party with all of its role data.
                int partyID = dr_Party.PKey.IntValue;
                List<int> bankAccountIDs = new List<int>();
                TzDBManager dbm = new TzDBManager(TZ_CI, false);

                if (partyID != -1)
                {
                    DataTable dt_PartyPerson = new DataTable("PartyPerson");
                    DataTable dt_Debtor = new DataTable("Debtor");
                    DataTable dt_DebtorPerson = new DataTable("DebtorPerson");
                    DataTable dt_PayMethod = new DataTable("PayMethod");
                    DataTable dt_Creditor = new DataTable("Creditor");
                    DataTable dt_CreditorPerson = new DataTable("CreditorPerson");

                    #region Party
                    dbm.Table = TzTable.Party;
                    dbm.SelFlt = dbm.SelFlt.All;
                    dbm.FrnFlt = dbm.FrnFlt.All;
                    dbm.Criteria.Add(TzPartyFilter.PartyID, TzSQLOperator.Equal, partyID);
                    dbm.Criteria.Add(TzPartyFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
                    DataTable dt_Party = null;
                    resultError = dbm.dbSelect(out dt_Party);
                    if (resultError != TzCommandError.NoError)
                        return resultError;

                    // A party that does not exist for this client returns ParamIn before any role
                    // data is read.
                    if (dt_Party.Rows.Count == 0)
                        return TzCommandError.ParamIn;

                    dbm.Table = TzTable.Person;
                    dbm.SelFlt = dbm.SelFlt.All;
                    dbm.FrnFlt = dbm.FrnFlt.Empty;
                    dbm.Criteria.Add(TzPersonFilter.PartyFID, TzSQLOperator.Equal, partyID);
                    dbm.Criteria.Add(TzPersonFilter.PersonRole, TzSQLOperator.Equal, (int)TzPersonRole.CompanyContactPerson);
                    resultError = dbm.dbSelect(out dt_PartyPerson);
                    if (resultError != TzCommandError.NoError)
                        return resultError;

                    // All three Person queries return a Person table. The names PartyPerson,
                    // DebtorPerson and CreditorPerson keep them apart in the output.
                    dt_PartyPerson.TableName = "PartyPerson";
                    #endregion Party

                    #region Debtor
                    dbm.Table = TzTable.Debtor;
                    dbm.SelFlt = dbm.SelFlt.All;
                    dbm.FrnFlt = dbm.FrnFlt.Empty | TzDebtorFrnFilter.AccountCaption;
                    dbm.Criteria.Add(TzDebtorFilter.PartyFID, TzSQLOperator.Equal, partyID);
                    resultError = dbm.dbSelect(out dt_Debtor);
                    if (resultError != TzCommandError.NoError)
                        return resultError;

                    dbm.Table = TzTable.Person;
                    dbm.SelFlt = dbm.SelFlt.All;
                    dbm.FrnFlt = dbm.FrnFlt.Empty;
                    dbm.Criteria.Add(TzPersonFilter.PartyFID, TzSQLOperator.Equal, partyID);
                    dbm.Criteria.Add(TzPersonFilter.PersonRole, TzSQLOperator.Equal, (int)TzPersonRole.Debtor);
                    resultError = dbm.dbSelect(out dt_DebtorPerson);
                    if (resultError != TzCommandError.NoError)
                        return resultError;
                    #endregion Debtor

                    #region PayMethods
                    // Pay methods of the party in every role, ordered by position. The fiscal year
                    // and local language are passed as parameters for the caption columns.
                    dbm.Table = TzTable.PayMethod;
                    dbm.SelFlt = dbm.SelFlt.All;
                    dbm.FrnFlt = dbm.FrnFlt.All;
                    dbm.Criteria.Add(TzPayMethodFilter.PartyFID, TzSQLOperator.Equal, partyID);
                    dbm.Order.Add(TzPayMethodFilter.Position);
                    dbm.SetParam(TzFieldParam.FiscalYearFID, TZ_CI.FiscalYearID);
                    dbm.SetParam(TzFieldParam.LanguageFID, TZ_CI.LocLanguageID);
                    resultError = dbm.dbSelect(out dt_PayMethod);
                    if (resultError != TzCommandError.NoError)
                        return resultError;

                    foreach (DataRow drPayMethod in dt_PayMethod.Rows)
                    {
                        TzDataRow tzPayMethod = new TzDataRow(drPayMethod);
                        // A bank account ID is collected when it is set (not -1), not yet in the
                        // list, and its pay method is either not hidden or the user has
                        // VIEW_PAYROLL execute rights. The list later limits which bank accounts
                        // are loaded.
                        if ((int)drPayMethod["bankAccountFID"] != -1 && !bankAccountIDs.Contains((int)drPayMethod["bankAccountFID"])
                            && (!tzPayMethod[TzPayMethodFrnFilter.IsHidden].BooleanValue
                                || TZ_CI.Access(TzAccessArea.VIEW_PAYROLL, TzAccessMethod.EXECUTE)))
                            bankAccountIDs.Add((int)drPayMethod["bankAccountFID"]);

                        // hide restricted pay methods from users without access
                        if (tzPayMethod[TzPayMethodFrnFilter.IsHidden].BooleanValue
                            && !TZ_CI.Access(TzAccessArea.VIEW_PAYROLL, TzAccessMethod.EXECUTE))
                        {
                            // Hidden pay methods stay in the list for users without payroll view
                            // rights, but with IsHidden true and AccountNo set to 0. Every other
                            // row gets IsHidden written as false, so users with those rights see
                            // no hidden flag.
                            tzPayMethod[TzPayMethodFrnFilter.IsHidden].Value = true;
                            tzPayMethod[TzPayMethodFrnFilter.AccountNo].Value = 0;
                        }
                        else
                        {
                            tzPayMethod[TzPayMethodFrnFilter.IsHidden].Value = false;
                        }
                        // Writes the changed values back into the DataRow that goes to the output.
                        tzPayMethod.ExportToDataRow(drPayMethod);
                    }
                    #endregion PayMethods

                    #region Creditor
                    dbm.Table = TzTable.Creditor;
                    dbm.SelFlt = dbm.SelFlt.All;
                    dbm.FrnFlt = dbm.FrnFlt.Empty | TzCreditorFrnFilter.AccountCaption;
                    dbm.Criteria.Add(TzCreditorFilter.PartyFID, TzSQLOperator.Equal, partyID);
                    resultError = dbm.dbSelect(out dt_Creditor);
                    if (resultError != TzCommandError.NoError)
                        return resultError;

                    dbm.Table = TzTable.Person;
                    dbm.SelFlt = dbm.SelFlt.All;
                    dbm.FrnFlt = dbm.FrnFlt.Empty;
                    dbm.Criteria.Add(TzPersonFilter.PartyFID, TzSQLOperator.Equal, partyID);
                    dbm.Criteria.Add(TzPersonFilter.PersonRole, TzSQLOperator.Equal, (int)TzPersonRole.Creditor);
                    resultError = dbm.dbSelect(out dt_CreditorPerson);
                    if (resultError != TzCommandError.NoError)
                        return resultError;
                    #endregion Creditor

                    TZ_CI.AddOutTable(dt_Party);
                    TZ_CI.AddOutTable(dt_PartyPerson);
                    TZ_CI.AddOutTable(dt_Debtor);
                    dt_DebtorPerson.TableName = "DebtorPerson";
                    TZ_CI.AddOutTable(dt_DebtorPerson);
                    TZ_CI.AddOutTable(dt_Creditor);
                    dt_CreditorPerson.TableName = "CreditorPerson";
                    TZ_CI.AddOutTable(dt_CreditorPerson);
                    TZ_CI.AddOutTable(dt_PayMethod);
                }
                else
                {
                    // New party: the input row itself is returned as the Party table, so the
                    // defaults and reports below still arrive.
                    TZ_CI.AddOutTable(dr_Party.ExportToDataTable());
                }

                #region Defaults
                DataTable dt_IsDefault = null;
                dbm.Table = TzTable.IsDefaultAcc;
                // The client's default accounts, pay terms, pay methods, currency, VAT, reminder
                // fee, country and language are returned in every case, for new and existing
                // parties alike.
                dbm.SelFlt = dbm.SelFlt.Empty
                    | TzIsDefaultFilter.DebtorAccountFID
                    | TzIsDefaultFilter.CreditorAccountFID
                    | TzIsDefaultFilter.ExpenseAccountFID
                    | TzIsDefaultFilter.DebtorPayTermFID
                    | TzIsDefaultFilter.CreditorPayTermFID
                    | TzIsDefaultFilter.DebtorPayMethodFID
                    | TzIsDefaultFilter.CurrencyFID
                    | TzIsDefaultFilter.CreditorPayMethodFID
                    | TzIsDefaultFilter.VatFID
                    | TzIsDefaultFilter.ReminderFeeFID
                    | TzIsDefaultFilter.CountryFID
                    | TzIsDefaultFilter.LanguageFID;
                dbm.Criteria.Add(TzIsDefaultFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
                resultError = dbm.dbSelect(out dt_IsDefault);
                if (resultError != TzCommandError.NoError)
                    return resultError;

                TZ_CI.AddOutTable(dt_IsDefault);
                #endregion Defaults

                #region Get Report
                DataTable dt_Reports = null;
                // Lists the Partner group reports of type Cheque and Statement for the client,
                // fiscal year, VAT period and report language, leaving out the groups and types
                // this user may not use.
                resultError = TzReportsManager.SelectReportList(true,
                    dbm, TzReportGroup.Partner, new TzReportType[] { TzReportType.Cheque, TzReportType.Statement }
                    , TZ_CI.ClientID, TZ_CI.FiscalYearID, TZ_CI.VatPeriodID, TZ_CI.RepLanguageID
                    , TzReportHelper.GetNotAllowedGroups(TZ_CI), TzReportHelper.GetNotAllowedTypes(TZ_CI), ref dt_Reports);
                if (resultError != TzCommandError.NoError)
                    return resultError;

                TZ_CI.AddOutTable(dt_Reports);
                #endregion Get Report

                #region Get Additional Data
                if (withAdditionalData)
                {
                    // Reminders
                    dbm.Table = TzTable.ReminderFee;
                    // Reminder fees of the client, ordered by bar level, with the ClientFID column
                    // itself left out.
                    dbm.SelFlt = dbm.SelFlt.All ^ TzReminderFeeFilter.ClientFID;
                    dbm.Criteria.Add(TzReminderFeeFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
                    dbm.Order.Add(TzReminderFeeFilter.ReminderBarLevel);
                    DataTable dt_Reminder = null;
                    resultError = dbm.dbSelect(out dt_Reminder);
                    if (resultError != TzCommandError.NoError)
                        return resultError;

                    #region languages
                    dbm.Table = TzTable.Language;
                    dbm.SelFlt = dbm.SelFlt.All ^ TzLanguageFilter.ClientFID;
                    dbm.FrnFlt = dbm.FrnFlt.Empty | TzLanguageFrnFilter.LanguageCode;
                    dbm.Criteria.Add(TzLanguageFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
                    dbm.Order.Add(TzLanguageFilter.LanguageCaption);
                    DataTable dtx_Languages = null;
                    resultError = dbm.dbSelect(out dtx_Languages);
                    if (resultError != TzCommandError.NoError)
                        return resultError;
                    #endregion languages

                    #region countries
                    dbm.Table = TzTable.Countries;
                    dbm.SelFlt = dbm.SelFlt.All ^ TzCountryFilter.ClientFID;
                    dbm.FrnFlt = dbm.FrnFlt.Empty | TzCountryFrnFilter.Code;
                    dbm.Criteria.Add(TzCountryFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
                    dbm.Order.Add(TzCountryFilter.Caption);
                    DataTable dtx_Countries = null;
                    resultError = dbm.dbSelect(out dtx_Countries);
                    if (resultError != TzCommandError.NoError)
                        return resultError;
                    #endregion countries

                    #region accounttable
                    DataTable dtx_Accounts = null;
                    resultError = OnAT.GetAccountTable(TZ_CI, ref dtx_Accounts, -1);
                    if (resultError != TzCommandError.NoError)
                        return resultError;
                    #endregion accounttable

                    #region bank
                    dbm.Table = TzTable.Bank;
                    dbm.SelFlt = dbm.SelFlt.Empty | TzBankFilter.RegularValueID | TzBankFilter.ShortName
                        | TzBankFilter.Description | TzBankFilter.Trainee | TzBankFilter.Label | TzBankFilter.CustomerNo;
                    dbm.FrnFlt = dbm.FrnFlt.Empty;
                    dbm.Criteria.Add(TzBankFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
                    dbm.Order.Add(TzBankFilter.ShortName);
                    DataTable dt_Bank = null;
                    resultError = dbm.dbSelect(out dt_Bank);
                    if (resultError != TzCommandError.NoError)
                        return resultError;

                    DataTable dt_BankAccount = null;
                    // Bank accounts are limited to the IDs collected from the visible pay methods.
                    // For a new party that list is empty.
                    resultError = TZ_CI.bllGetBankAccountTable(true, bankAccountIDs, ref dt_BankAccount);
                    if (resultError != TzCommandError.NoError)
                        return resultError;

                    #endregion bank

                    #region paymethods
                    dbm.Table = TzTable.PayTerm;
                    // Reads PayMethodID and BankFID with pay type and bank codes from the client's
                    // PayTerm table, ordered by bank.
                    dbm.SelFlt = dbm.SelFlt.Empty
                        | TzPayTermFilter.PayMethodID | TzPayTermFilter.BankFID;
                    dbm.FrnFlt = dbm.FrnFlt.Empty
                        | TzPayTermFrnFilter.PayTypeCode | TzPayTermFrnFilter.BankCode;
                    dbm.Criteria.Add(TzPayTermFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
                    dbm.Order.Add(TzPayTermFilter.BankFID);
                    DataTable dt_PayTerms = null;
                    resultError = dbm.dbSelect(out dt_PayTerms);
                    if (resultError != TzCommandError.NoError)
                        return resultError;

                    #region PayType
                    DataTable dt_PayType = null;
                    dbm.Table = TzTable.PayType;
                    dbm.SelFlt = dbm.SelFlt.All;
                    dbm.FrnFlt = dbm.FrnFlt.Empty
                        | TzPayTypeFrnFilter.Caption;
                    dbm.SetParam(TzFieldParam.LanguageFID, TZ_CI.LocLanguageID);
                    resultError = dbm.dbSelect(out dt_PayType);
                    if (resultError != TzCommandError.NoError)
                        return resultError;

                    #endregion PayType

                    #endregion paymethods

                    TZ_CI.AddOutTable(dt_Reminder);
                    TZ_CI.AddOutTable(dtx_Languages);
                    TZ_CI.AddOutTable(dtx_Countries);
                    TZ_CI.AddOutTable(dtx_Accounts);
                    TZ_CI.AddOutTable(dt_Bank);
                    TZ_CI.AddOutTable(dt_BankAccount);
                    TZ_CI.AddOutTable(dt_PayTerms);
                    TZ_CI.AddOutTable(dt_PayType);
                }
                #endregion Get Additional Data
                return resultError;
            }
            #endregion GetParty

            #region SelectPartyByID
            internal static TzCommandError SelectPartyByID(TzNetClient TZ_CI, int partyID, ref DataTable dtParty)
            {
                TzCommandError resultError = TzCommandError.NoError;
                // Returns one party in the party data view's columns into dtParty instead of the
                // output. The view falls back to Party3ValueLists as in bllGetParties, the PartyID
                // criterion is added after FillDBManager, and dbSelect runs rather than
                // FillDBTable.
                dtParty = null;

                TzDBDataViewManager dbdvm = null;
                resultError = TzDBDataViewManager.GetInstance(TZ_CI, ref dbdvm);
                if (resultError != TzCommandError.NoError)
                {
                    resultError = TzDBDataViewManager.GetInstance(TZ_CI, TzDataViewEnum.Party3ValueLists, ref dbdvm);
                    if (resultError != TzCommandError.NoError)
                        return resultError;
                }

                TzDBManager dbm = new TzDBManager(TZ_CI, TzTable.Party);
                dbm.Criteria.Add(TzPartyFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
                dbdvm.FillDBManager(dbm, true);
                dbm.Criteria.Add(TzPartyFilter.PartyID, TzSQLOperator.Equal, partyID);

                resultError = dbm.dbSelect(out dtParty);
                return resultError;
            }
            #endregion SelectPartyByID

            #region SelectPartyInfo
            internal static TzCommandError SelectPartyInfo(TzNetClient TZ_CI)
            {
                TzCommandError resultError = TzDataManager.CheckInputValues(
                    TZ_CI, TzTable.Party, (int)TzTableParam.AttributCheck, TzFilter.EmptyFilter
                        | TzPartyFilter.PartyID);
                if (resultError != TzCommandError.NoError)
                    return resultError;

                // The ID comes from the key of the first input row. The output holds the party's
                // summary columns with role flags, country and language codes, account codes and
                // pay term captions.
                int partyID = new TzDataRow(TZ_CI.GetDataTableIn(TzTable.Party).Rows[0]).ID;

                DataTable dt_Party = null;
                TzDBManager dbm = new TzDBManager(TZ_CI, TzTable.Party);
                dbm.Table = TzTable.Party;
                dbm.SelFlt = dbm.SelFlt.Empty
                    | TzPartyFilter.PartyID
                    | TzPartyFilter.PartyNumber
                    | TzPartyFilter.CompanyName2
                    | TzPartyFilter.CompanyName1
                    | TzPartyFilter.FirstName
                    | TzPartyFilter.LastName
                    | TzPartyFilter.Salutation
                    | TzPartyFilter.Zip
                    | TzPartyFilter.City
                    | TzPartyFilter.Street
                    | TzPartyFilter.Telephone
                    | TzPartyFilter.Email
                    | TzPartyFilter.POBox;
                dbm.FrnFlt = dbm.FrnFlt.Empty
                    | TzPartyFrnFilter.Debtor
                    | TzPartyFrnFilter.Creditor
                    | TzPartyFrnFilter.CountryCode
                    | TzPartyFrnFilter.LanguageCode
                    | TzPartyFrnFilter.DebtorAccountCode
                    | TzPartyFrnFilter.CreditorAccountCode
                    | TzPartyFrnFilter.DebtorPayTermCaption
                    | TzPartyFrnFilter.CreditorPayTermCaption;
                dbm.Criteria.Add(TzPartyFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
                dbm.Criteria.Add(TzPartyFilter.PartyID, TzSQLOperator.Equal, partyID);

                resultError = dbm.dbSelect(out dt_Party);
                if (resultError != TzCommandError.NoError)
                    return resultError;

                TZ_CI.AddOutTable(dt_Party);
                return resultError;
            }
            #endregion SelectPartyInfo

            #region bllGetPartyPayslips
            internal static TzCommandError bllGetPartyPayslips(TzNetClient TZ_CI)
            {
                TzCommandError resultError = TzDataManager.CheckInputValues(
                    TZ_CI, TzTable.Party, (int)TzTableParam.AttributCheck, TzFilter.EmptyFilter
                        | TzPartyFilter.PartyID);
                if (resultError != TzCommandError.NoError)
                    return resultError;

                // Returns only the Payslip column of the party's creditor pay methods.
                TzDataRow dr_Party = new TzDataRow(TZ_CI.GetDataTableIn(TzTable.Party).Rows[0]);

                TzDBManager dbm = new TzDBManager(TZ_CI, false);
                dbm.Table = TzTable.PayMethod;
                dbm.SelFlt = dbm.SelFlt.Empty | TzPayMethodFilter.Payslip;
                dbm.Criteria.Add(TzPayMethodFilter.PartyFID, TzSQLOperator.Equal, dr_Party.ID);
                dbm.Criteria.Add(TzPayMethodFilter.BelongsTo, TzSQLOperator.Equal, (int)TzPersonRole.Creditor);

                DataTable dt_PayMethod = null;
                resultError = dbm.dbSelect(out dt_PayMethod);
                if (resultError != TzCommandError.NoError)
                    return resultError;

                TZ_CI.AddOutTable(dt_PayMethod);
                return resultError;
            }
            #endregion bllGetPartyPayslips

        }
        #endregion OnParty
        #region OnDebtor
        internal class OnDebtor : SQLTransaction
        {
            #region bllSaveDebtor
            internal static TzCommandError bllSaveDebtor(TzNetClient TZ_CI)
            {
                // Thin entry point: all debtor saving happens in SaveDebtorOrCreditor with the
                // Debtor role.
                return OnPartyCommon.SaveDebtorOrCreditor(TZ_CI, TzPersonRole.Debtor);
            }
            #endregion bllSaveDebtor

            #region bllDeleteDebtor
            internal static TzCommandError bllDeleteDebtor(TzNetClient TZ_CI)
            {
                DataSet ds_in = TZ_CI.ds_in, ds_out = TZ_CI.ds_out;
                TzCommandError resultError = TzCommandError.NoError;

                #region Check Input
                string tableName = TzTable.Debtor.ToString();
                // Removes a party's debtor role: the debtor row, then the Debtor-role person, then
                // the Debtor pay methods. The input table is echoed afterwards.
                resultError = OnPartyCommon.CheckOnInputValues(ds_in, tableName, 1, "partyFID", "System.Int32");
                if (resultError != TzCommandError.NoError)
                    return resultError;

                DataTable dt = TZ_CI.InTables[tableName];
                int partyFID= (int)dt.Rows[0]["partyFID"];

                TzDBManager dbm = new TzDBManager(TZ_CI, TzTable.Debtor);
                dbm.FrnFlt = dbm.FrnFlt | TzDebtorFrnFilter.HasInvoices;
                dbm.Criteria.Add(TzDebtorFilter.PartyFID, TzSQLOperator.Equal, partyFID);

                DataTable dtx = null;
                resultError = dbm.dbSelect(out dtx);
                if (resultError != TzCommandError.NoError)
                    return resultError;

                // No debtor row gives NoDebtorFoundWithThisID. A true HasInvoices value, read by
                // the enum member's name, gives PartyHasInvoices, and nothing is deleted in either
                // case.
                if (dtx.Rows.Count == 0)
                    return TzCommandError.NoDebtorFoundWithThisID;

                if (Convert.ToBoolean(dtx.Rows[0][TzDebtorFrnFilter.HasInvoices.ToString()]))
                    return TzCommandError.PartyHasInvoices;
                
                // Reset runs before the delete criterion is built on the debtor table. The person
                // and pay-method deletes that follow switch tables on the same manager.
                dbm.Reset();
                dbm.Criteria.Add(TzDebtorFilter.PartyFID, TzSQLOperator.Equal, partyFID);
                resultError = dbm.dbDelete();
                if (resultError != TzCommandError.NoError)
                    return resultError;

                // del Person and PayMethod (-> Transaction_SQL)
                dbm.Table = TzTable.Person;
                dbm.Criteria.Add(TzPersonFilter.PartyFID, TzSQLOperator.Equal, partyFID);
                dbm.Criteria.Add(TzPersonFilter.PersonRole, TzSQLOperator.Equal, (int)TzPersonRole.Debtor);
                resultError = dbm.dbDelete();
                if (resultError != TzCommandError.NoError)
                    return resultError;
                

                dbm.Table = TzTable.PayMethod;
                dbm.Criteria.Add(TzPayMethodFilter.PartyFID, TzSQLOperator.Equal, partyFID);
                dbm.Criteria.Add(TzPayMethodFilter.BelongsTo, TzSQLOperator.Equal, (int)TzPersonRole.Debtor);
                resultError = dbm.dbDelete();
                if (resultError != TzCommandError.NoError)
                    return resultError;
                #endregion Check Input

                TZ_CI.AddOutTable(dt.Copy());

                return resultError;
            }
            #endregion bllDeleteDebtor
        }
        #endregion OnDebtor
        #region OnCreditor
        internal class OnCreditor : SQLTransaction
        {
            #region bllSaveCreditor
            internal static TzCommandError bllSaveCreditor(TzNetClient TZ_CI)
            {
                // Thin entry point: all creditor saving happens in SaveDebtorOrCreditor with the
                // Creditor role.
                return OnPartyCommon.SaveDebtorOrCreditor(TZ_CI, TzPersonRole.Creditor);
            }
            #endregion bllSaveCreditor

            #region bllDeleteCreditor
            internal static TzCommandError bllDeleteCreditor(TzNetClient TZ_CI)
            {
                DataSet ds_in = TZ_CI.ds_in, ds_out = TZ_CI.ds_out;
                TzCommandError resultError = TzCommandError.NoError;

                #region Check Input
                string tableName = TzTable.Creditor.ToString();
                // Mirror of bllDeleteDebtor for the creditor role: the same checks with
                // NoCreditorFoundWithThisID, then deletion of the creditor row, the Creditor-role
                // person and the Creditor pay methods.
                resultError = OnPartyCommon.CheckOnInputValues(ds_in, tableName, 1, "partyFID", "System.Int32");
                if (resultError != TzCommandError.NoError)
                    return resultError;

                DataTable dt = TZ_CI.InTables[tableName];
                int partyFID= (int)dt.Rows[0]["partyFID"];

                TzDBManager dbm = new TzDBManager(TZ_CI, TzTable.Creditor);
                dbm.FrnFlt = dbm.FrnFlt | TzCreditorFrnFilter.HasInvoices;
                dbm.Criteria.Add(TzCreditorFilter.PartyFID, TzSQLOperator.Equal, partyFID);

                DataTable dtx = null;
                resultError = dbm.dbSelect(out dtx);
                if (resultError != TzCommandError.NoError)
                    return resultError;

                if (dtx.Rows.Count == 0)
                    return TzCommandError.NoCreditorFoundWithThisID;

                if (Convert.ToBoolean(dtx.Rows[0][TzCreditorFrnFilter.HasInvoices.ToString()]))
                    return TzCommandError.PartyHasInvoices;

                dbm.Reset();
                dbm.Criteria.Add(TzCreditorFilter.PartyFID, TzSQLOperator.Equal, partyFID);
                resultError = dbm.dbDelete();
                if (resultError != TzCommandError.NoError)
                    return resultError;

                // del Person and PayMethod (-> Transaction_SQL)
                dbm.Table = TzTable.Person;
                dbm.Criteria.Add(TzPersonFilter.PartyFID, TzSQLOperator.Equal, partyFID);
                dbm.Criteria.Add(TzPersonFilter.PersonRole, TzSQLOperator.Equal, (int)TzPersonRole.Creditor);
                resultError = dbm.dbDelete();
                if (resultError != TzCommandError.NoError)
                    return resultError;

                dbm.Table = TzTable.PayMethod;
                dbm.Criteria.Add(TzPayMethodFilter.PartyFID, TzSQLOperator.Equal, partyFID);
                dbm.Criteria.Add(TzPayMethodFilter.BelongsTo, TzSQLOperator.Equal, (int)TzPersonRole.Creditor);
                resultError = dbm.dbDelete();
                if (resultError != TzCommandError.NoError)
                    return resultError;
                #endregion Check Input

                #region Business Logic
                TZ_CI.AddOutTable(dt.Copy());
                #endregion Business Logic

                #region End And Recover
                return resultError;
                #endregion End And Recover
            }
            #endregion bllDeleteCreditor
        }
        #endregion OnCreditor
        #region OnPartyProduct
        internal class OnPartyProduct : SQLTransaction
        {
            #region bllGetList
            internal static TzCommandError bllGetList(TzNetClient TZ_CI)
            {
                TzCommandError resultError = TzCommandError.NoError;

                // #Check Input
                resultError = TzDataManager.CheckInputValues(TZ_CI, TzTable.Party, 1, TzFilter.EmptyFilter | TzPartyFilter.PartyID);
                // Lists the products linked to the input party, ordered by position, with the
                // product caption added.
                if (resultError != TzCommandError.NoError)
                    return resultError;

                TzDataTable dtPartyIn = new TzDataTable(TZ_CI.ds_in.Tables[TzTable.Party.ToString()]);


                #region BusinessLogic
                int partyFID = dtPartyIn.Rows[0].ID;

                TzDBManager dbm = new TzDBManager(TZ_CI, TzTable.PartyProduct);

                DataTable dtx_PartyProduct = null;

                dbm.SelFlt = dbm.SelFlt.All;
                dbm.FrnFlt = dbm.FrnFlt.Empty | TzPartyProductFrnFilter.ProductCaption;
                dbm.Criteria.Add(TzPartyProductFilter.PartyFID, TzSQLOperator.Equal, partyFID);
                dbm.Order.Add(TzPartyProductFilter.Pos);
                resultError = dbm.dbSelect(out dtx_PartyProduct);

                if (resultError != TzCommandError.NoError)
                    return resultError;

                TZ_CI.AddOutTable(dtx_PartyProduct);
                #endregion EndOfLogic

                return resultError;
            }
            #endregion bllGetList

            #region bllSave
            /// <summary>
            /// save TableFID childs
            /// </summary>
            /// <param name="TZ_CI"></param>
            /// <returns></returns>
            internal static TzCommandError bllSave(TzNetClient TZ_CI)
            {
                TzCommandError resultError = TzCommandError.NoError;
                TzDataManager man = new TzDataManager(TZ_CI, true);
                TzTable table = TzTable.PartyProduct;


                // #Check Input
                resultError = TzDataManager.CheckInputValues(TZ_CI, table, 1, new TzFilter(typeof(TzPartyProductFilter)).All);
                if (resultError != TzCommandError.NoError)
                    return resultError;

                // Only the first input row is saved, through ImportLocalRow, after all
                // PartyProduct columns pass the check. The row is then echoed as a table.
                TzDataRow drIn = new TzDataRow(TZ_CI.GetDataTableIn(table).Rows[0]);

                resultError = man.ImportLocalRow(drIn);
                if (resultError != TzCommandError.NoError)
                    return resultError;

                TZ_CI.AddOutTable(drIn.ExportToDataTable());

                return resultError;
            }
            #endregion bllSave

            #region bllDelete
            /// <summary>
            /// delete TableFID childs
            /// </summary>
            /// <param name="TZ_CI"></param>
            /// <returns></returns>
            internal static TzCommandError bllDelete(TzNetClient TZ_CI)
            {
                DataSet ds_in = TZ_CI.ds_in, ds_out = TZ_CI.ds_out;
                TzCommandError resultError = TzCommandError.NoError;

                #region Check input
                string tableName = TzTable.PartyProduct.ToString();
                // Each input row must carry a valid Int32 PartyProductID, and every listed ID is
                // deleted with one IN query.
                resultError = OnPartyCommon.CheckOnInputValues(ds_in, tableName, -1
                                                         , TzAttributProvider.GetShortName(TzPartyProductFilter.PartyProductID), "System.Int32");

                if (resultError != TzCommandError.NoError)
                    return resultError;
                #endregion Check input

                #region Business Logic

                TzDataTable dt = new TzDataTable(TZ_CI.InTables[tableName]);
                List<int> ixs = new List<int>();
                foreach (TzDataRow dri in dt.Rows)
                {
                    ixs.Add(dri.ID);
                }

                // An input table without rows returns NoError without touching the database.
                if (ixs.Count <= 0)
                    return resultError;
                TzDBManager dbm = new TzDBManager(TZ_CI, false);
                dbm.Table = TzTable.PartyProduct;
                dbm.Criteria.Add(TzPartyProductFilter.PartyProductID, TzSQLOperator.In, ixs);
                resultError = dbm.dbDelete();
                #endregion Business Logic


                return resultError;
            }
            #endregion bllDelete
        }
        #endregion OnPartyProduct
    }
}
