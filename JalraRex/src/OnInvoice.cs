namespace JalraRex
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Windows.Forms;
    using TelbeNix;
    using IxtaVik;
    using IxtaVik.ESR;

    /// <summary>
    /// Contains only static command handlers. It derives from SQLTransaction, yet still calls that
    /// class's helpers (GetDates, GetDocDates, CheckOnInputValues, TableColumnToArray) through the
    /// qualified class name.
    /// </summary>
    internal class OnInvoice : SQLTransaction
    {
        /// <summary>
        /// Loads every non-deleted invoice of the session's client, ordered by invoice number, with
        /// a compact set of joined balance, status and party columns. A user who may view only one
        /// of the two invoice kinds gets the other kind filtered out instead of an error.
        /// </summary>
        internal static TzCommandError bllLoadInvoices(TzNetClient TZ_CI)
        {
            TzCommandError error = TzCommandError.NONE;
            // Viewing debitor invoices and viewing creditor invoices are separate rights. Both are
            // read once here and used twice: for the early rejection and for the role exclusions
            // below.
            bool canViewDebitor = TZ_CI.Access(TzAccessArea.cINVOICE, TzAccessMethod.cVIEW);
            bool canViewCreditor = TZ_CI.Access(TzAccessArea.cINVOICECREDITOR, TzAccessMethod.cVIEW);
            // Only a user with neither right is rejected outright. A user with one right continues
            // and gets a narrowed result.
            if (!canViewDebitor && !canViewCreditor)
            {
                return TzCommandError.cACCESS_RIGHTS_INSUFFICIENT;
            }
            TzDBManager manager = new TzDBManager(TZ_CI, TzTable.Invoice);
            manager.SelFlt = manager.SelFlt.All;
            // Starts from an empty set of joined columns and adds only the currency, fiscal-year,
            // status, document-number, balance, payslip, close-date and party columns. SelFlt.All
            // above already returns every base invoice column.
            manager.FrnFlt = manager.FrnFlt.Empty | TzInvoiceFrnFilter.InvoiceCurrencyFID | TzInvoiceFrnFilter.FiscalYearFID | TzInvoiceFrnFilter.InvoiceStatus | TzInvoiceFrnFilter.InvoiceDocNum | TzInvoiceFrnFilter.InvoiceBalance | TzInvoiceFrnFilter.InvoiceBalanceFC | TzInvoiceFrnFilter.InvoiceTotalAmountFC | TzInvoiceFrnFilter.CloseInvoiceDate | TzInvoiceFrnFilter.PayslipCode | TzInvoiceFrnFilter.FiscalYearShortName | TzInvoiceFrnFilter.PartyNum | TzInvoiceFrnFilter.PartyName;
            manager.Criteria.Add(TzInvoiceFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
            manager.Criteria.Add(TzInvoiceFilter.IsDeleted, TzSQLOperator.Equal, false);
            // Excludes the role the user may not see. Example: with only the creditor right,
            // canViewDebitor is false, so a PersonRoleFID != debitor criterion is added and only
            // creditor rows come back. Both exclusions can never apply together, because that case
            // already returned above.
            if (!canViewDebitor)
            {
                manager.Criteria.Add(TzInvoiceFilter.PersonRoleFID, TzSQLOperator.Unequal, (int)TzPersonRole.cDEBITOR);
            }
            if (!canViewCreditor)
            {
                manager.Criteria.Add(TzInvoiceFilter.PersonRoleFID, TzSQLOperator.Unequal, (int)TzPersonRole.cCREDITOR);
            }
            // The session's fiscal year is passed as a query parameter, not as a row criterion, so
            // invoices from every fiscal year of the client still qualify.
            manager.SetParam(TzFieldParam.ActiveFYFID, TZ_CI.FiscalYearID);
            manager.Order.Add(TzInvoiceFilter.InvoiceNum);
            DataTable dataTable = null;
            // On failure the error is returned at once and nothing is added to the output.
            error = manager.dbSelect(out dataTable);
            if (error != TzCommandError.NONE)
            {
                return error;
            }
            // The selected table goes to the output set under the name the manager gave it.
            TZ_CI.AddOutTable(dataTable, null, true);
            return error;
        }

        /// <summary>
        /// Returns invoices shaped by the session's current data view. The view manager supplies
        /// the columns, filters and sort, and this method adds only the client restriction, the
        /// fiscal-year parameter and the access check that matches the view.
        /// </summary>
        internal static TzCommandError bllGetInvoices(TzNetClient TZ_CI)
        {
            TzCommandError commandError = TzCommandError.cERROR;
            TzDBDataViewManager dataViewManager = null;
            // Resolves the data view manager for this session. If that fails, its error code is
            // passed straight back.
            commandError = TzDBDataViewManager.GetInstance(TZ_CI, ref dataViewManager);
            if (commandError != TzCommandError.NONE)
            {
                return commandError;
            }
            DataTable dataTable;
            TzDataViewEnum dataViewEnum = dataViewManager.DataViewEnum;
            // The access check depends on the view: the debitor invoice view needs the invoice
            // view right, and the creditor invoice view needs the creditor view right. Any other
            // view value reaches the query with no role-specific check in this method.
            if (dataViewEnum != TzDataViewEnum.cDV_INVOICE)
            {
                if ((dataViewEnum == TzDataViewEnum.cDV_INVOICECREDITOR) && !TZ_CI.Access(TzAccessArea.cINVOICECREDITOR, TzAccessMethod.cVIEW))
                {
                    return TzCommandError.cACCESS_RIGHTS_INSUFFICIENT;
                }
            }
            else if (!TZ_CI.Access(TzAccessArea.cINVOICE, TzAccessMethod.cVIEW))
            {
                return TzCommandError.cACCESS_RIGHTS_INSUFFICIENT;
            }
            TzDBManager manager = new TzDBManager(TZ_CI, TzTable.Invoice);
            manager.SetParam(TzFieldParam.ActiveFYFID, TZ_CI.FiscalYearID);
            manager.Criteria.Add(TzInvoiceFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
            dataTable = null;
            // The view manager first copies its settings into the prepared manager, on top of the
            // client criterion and the fiscal-year parameter set above, and only then runs the
            // select. That is why the manager must be fully prepared before this call.
            dataViewManager.FillDBManager(manager, true);
            commandError = dataViewManager.FillDBTable(manager, ref dataTable);
            if (commandError != TzCommandError.NONE)
            {
                return commandError;
            }
            TZ_CI.AddOutTable(dataTable, null, true);
            return commandError;
        }

        /// <summary>
        /// Builds the main invoice list from an optional single-row InvoiceFilter input table.
        /// Party, currency, role, open status, discount date, date range and explicit invoice IDs
        /// each add criteria only when their column is present. Access rights then exclude unseen
        /// roles and reject an explicitly requested role the user may not view.
        /// </summary>
        internal static TzCommandError bllGetInvoiceList(TzNetClient TZ_CI)
        {
            TzCommandError error = TzCommandError.NONE;
            DataSet ds_in = TZ_CI.ds_in;
            DataSet ds_out = TZ_CI.ds_out;
            DataTable table = null;
            // Same two-right model as bllLoadInvoices: with either right the method continues, and
            // the missing one becomes an exclusion criterion further down.
            bool canViewDebitor = TZ_CI.Access(TzAccessArea.cINVOICE, TzAccessMethod.cVIEW);
            bool canViewCreditor = TZ_CI.Access(TzAccessArea.cINVOICECREDITOR, TzAccessMethod.cVIEW);
            if (!canViewDebitor && !canViewCreditor)
            {
                return TzCommandError.cACCESS_RIGHTS_INSUFFICIENT;
            }
            TzDBManager manager = new TzDBManager(TZ_CI, TzTable.Invoice);
            manager.SelFlt = manager.SelFlt.All;
            // Requests a broad set of joined columns: party, payment, currency, fiscal year,
            // status, balance, down payment, credit note, due date, free text, signing, DMS and
            // bank-line details. Callers can then show the list without follow-up queries.
            // BlnDiscCurrent and BlnDiscToDate are included here and added again later when a
            // filter table exists.
            manager.FrnFlt = manager.FrnFlt.Empty | TzInvoiceFrnFilter.PartyNum | TzInvoiceFrnFilter.PartyName | TzInvoiceFrnFilter.LastPaymentDate | TzInvoiceFrnFilter.PaymentCount | TzInvoiceFrnFilter.PartyShortName | TzInvoiceFrnFilter.InvoiceCurrencyFID | TzInvoiceFrnFilter.CurrencyCode | TzInvoiceFrnFilter.PayslipCode | TzInvoiceFrnFilter.FiscalYearShortName | TzInvoiceFrnFilter.PayTermCode | TzInvoiceFrnFilter.PayTermDays | TzInvoiceFrnFilter.IsLocked | TzInvoiceFrnFilter.CardNum | TzInvoiceFrnFilter.PartyIBAN | TzInvoiceFrnFilter.IsOffline | TzInvoiceFrnFilter.PayslipAmount | TzInvoiceFrnFilter.GkonFrom | TzInvoiceFrnFilter.GkonTo | TzInvoiceFrnFilter.DebitorBillFrom | TzInvoiceFrnFilter.InvoiceStatus | TzInvoiceFrnFilter.InvoiceAbsCurrencyFID | TzInvoiceFrnFilter.InvoiceDocNum | TzInvoiceFrnFilter.IsClosed | TzInvoiceFrnFilter.CondensedPaymentMethodFID | TzInvoiceFrnFilter.IsDebtorCollective | TzInvoiceFrnFilter.IsCreditorCollective | TzInvoiceFrnFilter.ReasonForReminder | TzInvoiceFrnFilter.IsAT | TzInvoiceFrnFilter.FiscalYearFID | TzInvoiceFrnFilter.HasDownPayments | TzInvoiceFrnFilter.DownPaymentBalance | TzInvoiceFrnFilter.DownPaymentAmount | TzInvoiceFrnFilter.InvoiceBalance | TzInvoiceFrnFilter.InvoiceBalanceFC | TzInvoiceFrnFilter.InvoiceTotalAmountFC | TzInvoiceFrnFilter.HasRelatedCreditNotes | TzInvoiceFrnFilter.RelatedCreditNotesBalance | TzInvoiceFrnFilter.RelatedCreditNotesAmount | TzInvoiceFrnFilter.DueDateAvailability | TzInvoiceFrnFilter.IsDueDateWarning | TzInvoiceFrnFilter.IsOpen | TzInvoiceFrnFilter.CloseInvoiceDate | TzInvoiceFrnFilter.PaymentTagFID | TzInvoiceFrnFilter.Schonfrist | TzInvoiceFrnFilter.FreeText1 | TzInvoiceFrnFilter.FreeText2 | TzInvoiceFrnFilter.FreeText3 | TzInvoiceFrnFilter.FreeText4 | TzInvoiceFrnFilter.CustomSelection | TzInvoiceFrnFilter.OriginalInvoiceFID | TzInvoiceFrnFilter.IsRestricted | TzInvoiceFrnFilter.IsWaitForAccept | TzInvoiceFrnFilter.PrimaryFIDFName | TzInvoiceFrnFilter.PrimaryFIDWithOrWthoutDMSFile | TzInvoiceFrnFilter.AccountItInstituteName | TzInvoiceFrnFilter.AccountItNamesForColumnGenerationPreview | TzInvoiceFrnFilter.AccountItFIDsForColumnGenerationPreview | TzInvoiceFrnFilter.PrimaryFIDAccountItError | TzInvoiceFrnFilter.InvoiceFIDsForProofOfSending | TzInvoiceFrnFilter.DebitorIDs | TzInvoiceFrnFilter.LinkedForeignCurrencyTransaction | TzInvoiceFrnFilter.BlnDiscToDate | TzInvoiceFrnFilter.BlnDiscCurrent;
            // These locals hold the defaults used when the filter table or one of its columns is
            // missing: -1 for party and currency means no filter, and TzPersonRole.All means no
            // role filter.
            bool selectNextFY = false;
            int partyID = -1;
            int personRoleID = (int)TzPersonRole.All;
            int currencyID = -1;
            DateTime discountDate = System.DateTime.Now;
            DateTime dateFrom = System.DateTime.Now;
            DateTime dateUntil = System.DateTime.Now;
            // Overwrites dateFrom and dateUntil with the session's period. The open-status cases
            // below cap the invoice date with this session dateUntil, because the filter's own
            // dateFrom and dateUntil are read only afterwards.
            error = SQLTransaction.GetDates(TZ_CI, ref dateFrom, ref dateUntil);
            if (error != TzCommandError.NONE)
            {
                return error;
            }
            // Every filter value is read from row 0 only, so additional rows in the filter table
            // are ignored. Each cast is a direct unboxing, so a present column must hold a value
            // of the expected type in row 0.
            if (ds_in.Tables.Contains("InvoiceFilter"))
            {
                DataTable filterTable = ds_in.Tables["InvoiceFilter"];
                if (filterTable.Columns.Contains("partyFID"))
                {
                    // A partyFID column always adds the party criterion, even when it holds -1.
                    // This differs from currency and role, which have sentinel values meaning "no
                    // filter".
                    partyID = (int) filterTable.Rows[0]["partyFID"];
                    manager.Criteria.Add(TzInvoiceFilter.PartyFID, TzSQLOperator.Equal, partyID);
                }
                if (filterTable.Columns.Contains("currencyFID"))
                {
                    // currencyFID -1 means any currency. Any other value is matched against the
                    // absolute invoice currency joined column, not the base currency column.
                    currencyID = (int) filterTable.Rows[0]["currencyFID"];
                    if (currencyID != -1)
                    {
                        manager.Criteria.Add(TzInvoiceFrnFilter.InvoiceAbsCurrencyFID, TzSQLOperator.Equal, currencyID);
                    }
                }
                if (filterTable.Columns.Contains("personRoleFID"))
                {
                    // personRoleFID equal to TzPersonRole.All adds nothing. Whatever value was
                    // read is still used by the access switch below, so a requested creditor role
                    // without the creditor right ends in an error rather than an empty list.
                    personRoleID = (int) filterTable.Rows[0]["personRoleFID"];
                    if (personRoleID != (int)TzPersonRole.All)
                    {
                        manager.Criteria.Add(TzInvoiceFilter.PersonRoleFID, TzSQLOperator.Equal, personRoleID);
                    }
                }
                if (filterTable.Columns.Contains("selectNextFY"))
                {
                    // selectNextFY has to be read before the openStatus switch, because every case
                    // there uses it to decide whether to cap the invoice date at the period end.
                    selectNextFY = (bool) filterTable.Rows[0]["selectNextFY"];
                }
                if (filterTable.Columns.Contains("openStatus"))
                {
                    // Maps the open-status code to criteria. cAll only caps the date, while the
                    // three open variants also require a nonzero balance in the matching balance
                    // column. A code outside these four cases adds no criterion at all.
                    switch (((TzInvoiceSelectEnum) ((int) filterTable.Rows[0]["openStatus"])))
                    {
                        case TzInvoiceSelectEnum.cAll:
                            if (!selectNextFY)
                            {
                                manager.Criteria.Add(TzInvoiceFilter.InvoiceDate, TzSQLOperator.SmallerOrEqual, dateUntil);
                            }
                            break;

                        case TzInvoiceSelectEnum.cOpen:
                            // Open means the base-currency balance is not zero. A negative
                            // balance, such as an overpayment, also counts as open.
                            manager.Criteria.Add(TzInvoiceFrnFilter.InvoiceBalance, TzSQLOperator.Unequal, 0);
                            if (!selectNextFY)
                            {
                                manager.Criteria.Add(TzInvoiceFilter.InvoiceDate, TzSQLOperator.SmallerOrEqual, dateUntil);
                            }
                            break;

                        case TzInvoiceSelectEnum.cOpenFC:
                            // Foreign-currency variant: the open balance in the invoice currency
                            // must be nonzero.
                            manager.Criteria.Add(TzInvoiceFrnFilter.InvoiceOpenBalanceFC, TzSQLOperator.Unequal, 0);
                            if (!selectNextFY)
                            {
                                manager.Criteria.Add(TzInvoiceFilter.InvoiceDate, TzSQLOperator.SmallerOrEqual, dateUntil);
                            }
                            break;

                        case TzInvoiceSelectEnum.cOpenCustom:
                            // Custom variant: it uses the InvoiceCustomBalance joined column,
                            // whose calculation is defined by the query layer.
                            manager.Criteria.Add(TzInvoiceFrnFilter.InvoiceCustomBalance, TzSQLOperator.Unequal, 0);
                            if (!selectNextFY)
                            {
                                manager.Criteria.Add(TzInvoiceFilter.InvoiceDate, TzSQLOperator.SmallerOrEqual, dateUntil);
                            }
                            break;
                    }
                }
                // Without a DiscDate column, the discount date stays at the current time taken
                // when the method started.
                if (filterTable.Columns.Contains("DiscDate"))
                {
                    discountDate = (DateTime) filterTable.Rows[0]["DiscDate"];
                }
                // Once a filter table exists, the two discount balance columns are OR-ed in again
                // and the BlnDiscDate parameter is always set, so those columns are computed for
                // the chosen or default date.
                manager.FrnFlt = manager.FrnFlt | TzInvoiceFrnFilter.BlnDiscCurrent | TzInvoiceFrnFilter.BlnDiscToDate;
                manager.SetParam(TzFieldParam.BlnDiscDate, discountDate);
                // An explicit range needs both columns and adds both bounds. An open-status case
                // may already have added a SmallerOrEqual cap from the session period, so the
                // invoice date must satisfy both caps.
                if (filterTable.Columns.Contains("dateFrom") && filterTable.Columns.Contains("dateUntil"))
                {
                    dateFrom = (DateTime) filterTable.Rows[0]["dateFrom"];
                    dateUntil = (DateTime) filterTable.Rows[0]["dateUntil"];
                    manager.Criteria.Add(TzInvoiceFilter.InvoiceDate, TzSQLOperator.GreaterOrEqual, dateFrom);
                    manager.Criteria.Add(TzInvoiceFilter.InvoiceDate, TzSQLOperator.SmallerOrEqual, dateUntil);
                }
                if (filterTable.Columns.Contains("invoiceID"))
                {
                    // Collects every invoiceID value of the filter table into an array and passes
                    // it with the Like operator, so this is the one filter that reads more than
                    // row 0.
                    manager.Criteria.Add(TzInvoiceFilter.InvoiceFID, TzSQLOperator.Like, SQLTransaction.TableColumnToArray(filterTable, "invoiceID"));
                }
            }
            // Applied after the filter table, so these exclusions hold whatever role the filter
            // requested.
            if (!canViewDebitor)
            {
                manager.Criteria.Add(TzInvoiceFilter.PersonRoleFID, TzSQLOperator.Unequal, (int)TzPersonRole.cDEBITOR);
            }
            if (!canViewCreditor)
            {
                manager.Criteria.Add(TzInvoiceFilter.PersonRoleFID, TzSQLOperator.Unequal, (int)TzPersonRole.cCREDITOR);
            }
            // Rejects an explicitly requested role the user cannot view. Example: personRoleFID =
            // creditor and no creditor right returns cACCESS_RIGHTS_INSUFFICIENT. cBOTH passes if
            // either right exists, and the exclusions above still narrow it.
            switch ((TzPersonRole) personRoleID)
            {
                case TzPersonRole.cCREDITOR:
                    if (!canViewCreditor)
                    {
                        return TzCommandError.cACCESS_RIGHTS_INSUFFICIENT;
                    }
                    break;

                case TzPersonRole.cDEBITOR:
                    if (!canViewDebitor)
                    {
                        return TzCommandError.cACCESS_RIGHTS_INSUFFICIENT;
                    }
                    break;

                case TzPersonRole.cBOTH:
                    if (!canViewCreditor && !canViewDebitor)
                    {
                        return TzCommandError.cACCESS_RIGHTS_INSUFFICIENT;
                    }
                    break;
            }
            // The client restriction, sort, fiscal-year parameter and deleted flag are added last,
            // so they hold for every filter combination.
            manager.Criteria.Add(TzInvoiceFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
            manager.Order.Add(TzInvoiceFilter.InvoiceNum);
            manager.SetParam(TzFieldParam.ActiveFYFID, TZ_CI.FiscalYearID);
            manager.Criteria.Add(TzInvoiceFilter.IsDeleted, TzSQLOperator.Equal, false);
            error = manager.dbSelect(out table);
            if (error != TzCommandError.NONE)
            {
                return error;
            }
            // The table goes out even when it has no rows; an empty result is not an error.
            TZ_CI.AddOutTable(table, null, true);
            return TzCommandError.NONE;
        }

        /// <summary>
        /// Builds the invoice list used for payment entry. It follows bllGetInvoiceList, with a
        /// different joined-column set (pay method type and code, linked transaction status), a
        /// single invoiceFID Guid filter, no selectNextFY flag and no custom open status.
        /// </summary>
        internal static TzCommandError bllGetPaymentInvoiceList(TzNetClient TZ_CI)
        {
            TzCommandError error = TzCommandError.NONE;
            DataSet ds_in = TZ_CI.ds_in;
            DataSet ds_out = TZ_CI.ds_out;
            DataTable table = null;
            bool canViewDebitor = TZ_CI.Access(TzAccessArea.cINVOICE, TzAccessMethod.cVIEW);
            bool canViewCreditor = TZ_CI.Access(TzAccessArea.cINVOICECREDITOR, TzAccessMethod.cVIEW);
            if (!canViewDebitor && !canViewCreditor)
            {
                return TzCommandError.cACCESS_RIGHTS_INSUFFICIENT;
            }
            TzDBManager manager = new TzDBManager(TZ_CI, TzTable.Invoice);
            manager.SelFlt = manager.SelFlt.All;
            // Joins the columns payment entry needs: currency, payslip, foreign-currency balance
            // and open balance, pay method, bank, lock and offline flags, discount and due-date
            // columns, and the linked transaction status.
            manager.FrnFlt = manager.FrnFlt.Empty | TzInvoiceFrnFilter.InvoiceCurrencyFID | TzInvoiceFrnFilter.PayslipCode | TzInvoiceFrnFilter.FiscalYearShortName | TzInvoiceFrnFilter.InvoiceBalanceFC | TzInvoiceFrnFilter.LinkedForeignCurrencyTransaction | TzInvoiceFrnFilter.InvoiceOpenBalanceFC | TzInvoiceFrnFilter.InvoiceDocNum | TzInvoiceFrnFilter.CardNum | TzInvoiceFrnFilter.FiscalYearFID | TzInvoiceFrnFilter.IsLocked | TzInvoiceFrnFilter.PartyIBAN | TzInvoiceFrnFilter.IsOffline | TzInvoiceFrnFilter.PayslipAmount | TzInvoiceFrnFilter.PayMethodType | TzInvoiceFrnFilter.PayMethodCode | TzInvoiceFrnFilter.CurrencyCode | TzInvoiceFrnFilter.IsDebtorCollective | TzInvoiceFrnFilter.IsDueDateWarning | TzInvoiceFrnFilter.InvoiceAbsCurrencyFID | TzInvoiceFrnFilter.BlnDiscCurrent | TzInvoiceFrnFilter.BlnDiscToDate | TzInvoiceFrnFilter.DueDateAvailability | TzInvoiceFrnFilter.HasDownPayments | TzInvoiceFrnFilter.CondensedPaymentMethodFID | TzInvoiceFrnFilter.ReasonForReminder | TzInvoiceFrnFilter.InvoiceBalance | TzInvoiceFrnFilter.PaymentCount | TzInvoiceFrnFilter.LinkedTransactionStatusFID;
            int partyID = -1;
            int personRoleID = (int)TzPersonRole.All;
            int currencyID = -1;
            DateTime discountDate = System.DateTime.Now;
            DateTime dateFrom = System.DateTime.Now;
            DateTime dateUntil = System.DateTime.Now;
            // The session period fills dateFrom and dateUntil. dateUntil is the cap the
            // open-status cases use, unless the filter table later supplies its own range.
            error = SQLTransaction.GetDates(TZ_CI, ref dateFrom, ref dateUntil);
            if (error != TzCommandError.NONE)
            {
                return error;
            }
            // All values come from row 0 of the optional InvoiceFilter table, using the same
            // sentinels as the main list: -1 for party and currency, All for role.
            if (ds_in.Tables.Contains("InvoiceFilter"))
            {
                DataTable filterTable = ds_in.Tables["InvoiceFilter"];
                if (filterTable.Columns.Contains("partyFID"))
                {
                    partyID = (int) filterTable.Rows[0]["partyFID"];
                    manager.Criteria.Add(TzInvoiceFilter.PartyFID, TzSQLOperator.Equal, partyID);
                }
                if (filterTable.Columns.Contains("currencyFID"))
                {
                    currencyID = (int) filterTable.Rows[0]["currencyFID"];
                    if (currencyID != -1)
                    {
                        manager.Criteria.Add(TzInvoiceFrnFilter.InvoiceAbsCurrencyFID, TzSQLOperator.Equal, currencyID);
                    }
                }
                if (filterTable.Columns.Contains("personRoleFID"))
                {
                    personRoleID = (int) filterTable.Rows[0]["personRoleFID"];
                    if (personRoleID != (int)TzPersonRole.All)
                    {
                        manager.Criteria.Add(TzInvoiceFilter.PersonRoleFID, TzSQLOperator.Equal, personRoleID);
                    }
                }
                // Unlike the main list, this takes one invoice ID from row 0, cast to Guid, and
                // matches it with Equal.
                if (filterTable.Columns.Contains("invoiceFID"))
                {
                    manager.Criteria.Add(TzInvoiceFilter.InvoiceFID, TzSQLOperator.Equal, (Guid) filterTable.Rows[0]["invoiceFID"]);
                }
                if (filterTable.Columns.Contains("openStatus"))
                {
                    // There is no selectNextFY here, so every handled status caps the invoice date
                    // at the period end. cOpenCustom is not handled and, like unknown codes, adds
                    // nothing.
                    switch (((TzInvoiceSelectEnum) ((int) filterTable.Rows[0]["openStatus"])))
                    {
                        case TzInvoiceSelectEnum.cAll:
                            manager.Criteria.Add(TzInvoiceFilter.InvoiceDate, TzSQLOperator.SmallerOrEqual, dateUntil);
                            break;

                        case TzInvoiceSelectEnum.cOpen:
                            manager.Criteria.Add(TzInvoiceFrnFilter.InvoiceBalance, TzSQLOperator.Unequal, 0);
                            manager.Criteria.Add(TzInvoiceFilter.InvoiceDate, TzSQLOperator.SmallerOrEqual, dateUntil);
                            break;

                        case TzInvoiceSelectEnum.cOpenFC:
                            manager.Criteria.Add(TzInvoiceFrnFilter.InvoiceOpenBalanceFC, TzSQLOperator.Unequal, 0);
                            manager.Criteria.Add(TzInvoiceFilter.InvoiceDate, TzSQLOperator.SmallerOrEqual, dateUntil);
                            break;
                    }
                }
                // Without a DiscDate column the discount date stays at the current time. The
                // parameter is set only when the filter table exists.
                if (filterTable.Columns.Contains("DiscDate"))
                {
                    discountDate = (DateTime) filterTable.Rows[0]["DiscDate"];
                }
                manager.FrnFlt = manager.FrnFlt | TzInvoiceFrnFilter.BlnDiscCurrent | TzInvoiceFrnFilter.BlnDiscToDate;
                manager.SetParam(TzFieldParam.BlnDiscDate, discountDate);
                // Both bounds must be present. The filter's dateUntil adds a second cap next to
                // the one from the open-status case.
                if (filterTable.Columns.Contains("dateFrom") && filterTable.Columns.Contains("dateUntil"))
                {
                    dateFrom = (DateTime) filterTable.Rows[0]["dateFrom"];
                    dateUntil = (DateTime) filterTable.Rows[0]["dateUntil"];
                    manager.Criteria.Add(TzInvoiceFilter.InvoiceDate, TzSQLOperator.GreaterOrEqual, dateFrom);
                    manager.Criteria.Add(TzInvoiceFilter.InvoiceDate, TzSQLOperator.SmallerOrEqual, dateUntil);
                }
            }
            // These role exclusions and the explicit-role check below work exactly as in
            // bllGetInvoiceList.
            if (!canViewDebitor)
            {
                manager.Criteria.Add(TzInvoiceFilter.PersonRoleFID, TzSQLOperator.Unequal, (int)TzPersonRole.cDEBITOR);
            }
            if (!canViewCreditor)
            {
                manager.Criteria.Add(TzInvoiceFilter.PersonRoleFID, TzSQLOperator.Unequal, (int)TzPersonRole.cCREDITOR);
            }
            switch ((TzPersonRole) personRoleID)
            {
                case TzPersonRole.cCREDITOR:
                    if (!canViewCreditor)
                    {
                        return TzCommandError.cACCESS_RIGHTS_INSUFFICIENT;
                    }
                    break;

                case TzPersonRole.cDEBITOR:
                    if (!canViewDebitor)
                    {
                        return TzCommandError.cACCESS_RIGHTS_INSUFFICIENT;
                    }
                    break;

                case TzPersonRole.cBOTH:
                    if (!canViewCreditor && !canViewDebitor)
                    {
                        return TzCommandError.cACCESS_RIGHTS_INSUFFICIENT;
                    }
                    break;
            }
            // The client, order, fiscal-year and deleted criteria are appended last and hold for
            // every filter combination.
            manager.Criteria.Add(TzInvoiceFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
            manager.Order.Add(TzInvoiceFilter.InvoiceNum);
            manager.SetParam(TzFieldParam.ActiveFYFID, TZ_CI.FiscalYearID);
            manager.Criteria.Add(TzInvoiceFilter.IsDeleted, TzSQLOperator.Equal, false);
            error = manager.dbSelect(out table);
            if (error != TzCommandError.NONE)
            {
                return error;
            }
            TZ_CI.AddOutTable(table, null, true);
            return TzCommandError.NONE;
        }

        /// <summary>
        /// Finds a single non-deleted invoice of the client by its invoice number and role. It then
        /// returns that invoice through GetInvoice without additional data, and returns an error
        /// when zero or several invoices match.
        /// </summary>
        internal static TzCommandError bllFindInvoice(TzNetClient TZ_CI)
        {
            TzCommandError error = TzCommandError.NONE;
            TzDBManager manager = new TzDBManager(TZ_CI, false);
            // Validates the Invoice input table against a row-count argument of 1 and the two
            // required columns, InvoiceNum and PersonRoleFID, before any row is read.
            error = TzDataManager.CheckInputValues(TZ_CI, TzTable.Invoice, 1, TzFilter.EmptyFilter | TzInvoiceFilter.InvoiceNum | TzInvoiceFilter.PersonRoleFID);
            if (error != TzCommandError.NONE)
            {
                return error;
            }
            DataTable dataTableIn = TZ_CI.GetDataTableIn(TzTable.Invoice);
            TzDataRow row = new TzDataRow(dataTableIn.Rows[0]);
            TzPersonRole personRole = (TzPersonRole) row[TzInvoiceFilter.PersonRoleFID].IntValue;
            bool canViewDebitor = TZ_CI.Access(TzAccessArea.cINVOICE, TzAccessMethod.cVIEW);
            bool canViewCreditor = TZ_CI.Access(TzAccessArea.cINVOICECREDITOR, TzAccessMethod.cVIEW);
            // The access check uses the requested role: creditor needs the creditor right, debitor
            // the debitor right, and cBOTH either one.
            switch (personRole)
            {
                case TzPersonRole.cCREDITOR:
                    if (!canViewCreditor)
                    {
                        return TzCommandError.cACCESS_RIGHTS_INSUFFICIENT;
                    }
                    break;

                case TzPersonRole.cDEBITOR:
                    if (!canViewDebitor)
                    {
                        return TzCommandError.cACCESS_RIGHTS_INSUFFICIENT;
                    }
                    break;

                case TzPersonRole.cBOTH:
                    if (!canViewCreditor && !canViewDebitor)
                    {
                        return TzCommandError.cACCESS_RIGHTS_INSUFFICIENT;
                    }
                    break;
            }
            manager.Table = TzTable.Invoice;
            // Selects only the invoice ID with no joined columns, because this query only has to
            // identify the row. GetInvoice reloads the full invoice itself.
            manager.SelFlt = manager.SelFlt.Empty | TzInvoiceFilter.InvoiceFID;
            manager.FrnFlt = manager.FrnFlt.Empty;
            manager.Criteria.Add(TzInvoiceFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
            manager.Criteria.Add(TzInvoiceFilter.InvoiceNum, TzSQLOperator.Equal, row[TzInvoiceFilter.InvoiceNum].IntValue);
            manager.Criteria.Add(TzInvoiceFilter.PersonRoleFID, TzSQLOperator.Equal, (int) personRole);
            manager.Criteria.Add(TzInvoiceFilter.IsDeleted, TzSQLOperator.Equal, false);
            dataTableIn = null;
            error = manager.dbSelect(out dataTableIn);
            if (error != TzCommandError.NONE)
            {
                return error;
            }
            // Zero and more than one match are reported as separate error codes, so the caller can
            // tell a missing number from an ambiguous one.
            if (dataTableIn.Rows.Count == 0)
            {
                return TzCommandError.cNO_INVOICE_FOUND;
            }
            if (dataTableIn.Rows.Count > 1)
            {
                return TzCommandError.cMORE_THEN_ONE_INVOICE_FOUND;
            }
            // The single result row, holding just the ID, becomes the row GetInvoice works from.
            // GetInvoice reloads the invoice by that Guid and takes PartyFID from the reloaded
            // data.
            row = new TzDataRow(dataTableIn.Rows[0]);
            return GetInvoice(TZ_CI, row, false);
        }

        /// <summary>
        /// Same as bllFindInvoice, but it matches the free-text invoice number after trimming
        /// instead of the numeric invoice number. The uniqueness rule and the hand-off to
        /// GetInvoice are the same.
        /// </summary>
        internal static TzCommandError bllFindFreeInvoice(TzNetClient TZ_CI)
        {
            TzCommandError error = TzCommandError.NONE;
            TzDBManager manager = new TzDBManager(TZ_CI, false);
            error = TzDataManager.CheckInputValues(TZ_CI, TzTable.Invoice, 1, TzFilter.EmptyFilter | TzInvoiceFilter.InvoiceFreeNum | TzInvoiceFilter.PersonRoleFID);
            if (error != TzCommandError.NONE)
            {
                return error;
            }
            DataTable dataTableIn = TZ_CI.GetDataTableIn(TzTable.Invoice);
            TzDataRow row = new TzDataRow(dataTableIn.Rows[0]);
            TzPersonRole personRole = (TzPersonRole) row[TzInvoiceFilter.PersonRoleFID].IntValue;
            bool canViewDebitor = TZ_CI.Access(TzAccessArea.cINVOICE, TzAccessMethod.cVIEW);
            bool canViewCreditor = TZ_CI.Access(TzAccessArea.cINVOICECREDITOR, TzAccessMethod.cVIEW);
            switch (personRole)
            {
                case TzPersonRole.cCREDITOR:
                    if (!canViewCreditor)
                    {
                        return TzCommandError.cACCESS_RIGHTS_INSUFFICIENT;
                    }
                    break;

                case TzPersonRole.cDEBITOR:
                    if (!canViewDebitor)
                    {
                        return TzCommandError.cACCESS_RIGHTS_INSUFFICIENT;
                    }
                    break;

                case TzPersonRole.cBOTH:
                    if (!canViewCreditor && !canViewDebitor)
                    {
                        return TzCommandError.cACCESS_RIGHTS_INSUFFICIENT;
                    }
                    break;
            }
            manager.Table = TzTable.Invoice;
            manager.SelFlt = manager.SelFlt.Empty | TzInvoiceFilter.InvoiceFID;
            manager.FrnFlt = manager.FrnFlt.Empty;
            manager.Criteria.Add(TzInvoiceFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
            // The input free number is trimmed before the Equal comparison, so surrounding spaces
            // in the request do not prevent a match.
            manager.Criteria.Add(TzInvoiceFilter.InvoiceFreeNum, TzSQLOperator.Equal, row[TzInvoiceFilter.InvoiceFreeNum].StringTrimValue);
            manager.Criteria.Add(TzInvoiceFilter.PersonRoleFID, TzSQLOperator.Equal, (int) personRole);
            manager.Criteria.Add(TzInvoiceFilter.IsDeleted, TzSQLOperator.Equal, false);
            dataTableIn = null;
            error = manager.dbSelect(out dataTableIn);
            if (error != TzCommandError.NONE)
            {
                return error;
            }
            if (dataTableIn.Rows.Count == 0)
            {
                return TzCommandError.cNO_INVOICE_FOUND;
            }
            if (dataTableIn.Rows.Count > 1)
            {
                return TzCommandError.cMORE_THEN_ONE_INVOICE_FOUND;
            }
            row = new TzDataRow(dataTableIn.Rows[0]);
            return GetInvoice(TZ_CI, row, false);
        }

        /// <summary>
        /// Loads one invoice for editing. With an empty transaction ID it works from the input
        /// Invoice row as a new invoice; otherwise it loads the stored invoice whose ID equals that
        /// transaction ID, checks the view right for its role, and optionally adds the payment
        /// postings. Both paths end in GetInvoice and then OnAT.AnalizeDefNumRange.
        /// </summary>
        internal static TzCommandError bllGetInvoice(TzNetClient TZ_CI)
        {
            TzCommandError error = TzCommandError.NONE;
            TzDBManager manager = new TzDBManager(TZ_CI, false);
            DataSet ds_in = TZ_CI.ds_in;
            DataSet ds_out = TZ_CI.ds_out;
            // Two input tables are required: a Transaction table holding TransactionFID and an
            // Invoice table, both checked with a row-count argument of 1. The Invoice table needs
            // no specific column at this point.
            error = TzDataManager.CheckInputValues(TZ_CI, TzTable.Transaction, 1, TzFilter.EmptyFilter | TzTransactionFilter.TransactionFID);
            if (error != TzCommandError.NONE)
            {
                return error;
            }
            error = TzDataManager.CheckInputValues(TZ_CI, TzTable.Invoice, 1, TzFilter.EmptyFilter);
            if (error != TzCommandError.NONE)
            {
                return error;
            }
            TzDataRow transactionRow = new TzDataRow(TZ_CI.GetDataTableIn(TzTable.Transaction).Rows[0]);
            // The transaction row's Guid is used as the invoice ID below, so an invoice and its
            // transaction share one identifier.
            Guid transactionID = transactionRow.Guid;
            // Whether GetInvoice also loads parties, pay terms and users comes from the
            // TransactionStatus column of the input transaction row, read as a boolean.
            bool withAdditionalData = transactionRow[TzTransactionFrnFilter.TransactionStatus].BooleanValue;
            TzDataRow inputInvoiceRow = new TzDataRow(TZ_CI.GetDataTableIn(TzTable.Invoice).Rows[0]);
            TzDataRow invoiceRow = null;
            // Guid.Empty means there is no stored invoice, so the input row must also carry
            // PersonRoleFID, which GetInvoice needs.
            if (transactionID == Guid.Empty)
            {
                error = TzDataManager.CheckInputValues(TZ_CI, TzTable.Invoice, 1, TzFilter.EmptyFilter | TzInvoiceFilter.PersonRoleFID);
                if (error != TzCommandError.NONE)
                {
                    return error;
                }
                invoiceRow = inputInvoiceRow;
            }
            else
            {
                manager.Table = TzTable.Invoice;
                manager.SelFlt = manager.SelFlt.All;
                // Looks up the stored invoice by ID within the client, with all base columns.
                // Deleted invoices are not excluded here.
                manager.Criteria.Add(TzInvoiceFilter.InvoiceFID, TzSQLOperator.Equal, transactionID);
                manager.Criteria.Add(TzInvoiceFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
                TzDataTable invoices = null;
                error = manager.dbSelect(out invoices);
                if (error != TzCommandError.NONE)
                {
                    return error;
                }
                // Any count other than one, including zero, is reported as cRECORD_NOT_FOUND.
                if (invoices.Rows.Count != 1)
                {
                    return TzCommandError.cRECORD_NOT_FOUND;
                }
                invoiceRow = new TzDataRow(invoices.Rows[0], false);
                // The right depends on the stored row's role: a debitor invoice needs the invoice
                // view right, and any other role needs the creditor view right.
                TzAccessArea accessArea = (invoiceRow[TzInvoiceFilter.PersonRoleFID].IntValue == (int)TzPersonRole.cDEBITOR) ? TzAccessArea.cINVOICE : TzAccessArea.cINVOICECREDITOR;
                if (!TZ_CI.Access(accessArea, TzAccessMethod.cVIEW))
                {
                    return TzCommandError.cACCESS_RIGHTS_INSUFFICIENT;
                }
                // The payment postings are loaded only when the Invoice input table has a
                // withPaymentPostings column of type Boolean in its row. The column's value itself
                // is not read.
                if (SQLTransaction.CheckOnInputValues(TZ_CI.ds_in, "Invoice", 1, new object[] { "withPaymentPostings", "System.Boolean" }) == TzCommandError.NONE)
                {
                    manager.Table = TzTable.Posting;
                    manager.SelFlt = manager.SelFlt.All;
                    // Selects postings that reference this invoice but belong to a different
                    // transaction, so the invoice's own postings are excluded and payments and
                    // other linked bookings remain.
                    manager.Criteria.Add(TzPostingFilter.InvoiceFID, TzSQLOperator.Equal, transactionID);
                    manager.Criteria.Add(TzPostingFilter.TransactionFID, TzSQLOperator.Unequal, transactionID);
                    manager.Criteria.Add(TzPostingFrnFilter.IsDeleted, TzSQLOperator.Equal, false);
                    manager.SetParam(TzFieldParam.ActiveFYFID, TZ_CI.FiscalYearID);
                    DataTable paymentPostings = null;
                    error = manager.dbSelect(out paymentPostings);
                    if (error != TzCommandError.NONE)
                    {
                        return error;
                    }
                    // The table is renamed before output so the caller can tell it from ordinary
                    // Posting tables.
                    paymentPostings.TableName = "PaymentPosting";
                    TZ_CI.AddOutTable(paymentPostings, null, true);
                }
            }
            // The currency and original payslip code always come from the input row, overwriting
            // the stored values. A payslip code supplied by the client therefore switches
            // GetInvoice into its payslip branch even for a stored invoice.
            invoiceRow[TzInvoiceFrnFilter.InvoiceCurrencyFID].Value = inputInvoiceRow[TzInvoiceFrnFilter.InvoiceCurrencyFID].Value;
            invoiceRow[TzInvoiceFilter.OriginalPayslipCode].Value = inputInvoiceRow[TzInvoiceFilter.OriginalPayslipCode].Value;
            error = GetInvoice(TZ_CI, invoiceRow, withAdditionalData);
            if (error != TzCommandError.NONE)
            {
                return error;
            }
            // The invoice output is already written at this point; a failure in the number-range
            // analysis is still returned as the command's result.
            return OnAT.AnalizeDefNumRange(TZ_CI);
        }

        /// <summary>
        /// Saves a new or changed invoice together with its transaction and postings. It checks
        /// rights, recurrent-transaction locks and free-number duplicates first, then imports
        /// everything in one TzDataManager call and reloads the stored invoice, transaction,
        /// postings, number range and fiscal-year defaults for the client.
        /// </summary>
        internal static TzCommandError bllSaveInvoice(TzNetClient TZ_CI)
        {
            // Requires a single Invoice row with its ID, party, pay method, currency and role
            // columns.
            TzCommandError error = TzDataManager.CheckInputValues(TZ_CI, TzTable.Invoice, 1, TzFilter.EmptyFilter | TzInvoiceFilter.InvoiceFID | TzInvoiceFilter.PartyFID | TzInvoiceFilter.PayMethodFID | TzInvoiceFilter.CurrencyFID | TzInvoiceFilter.PersonRoleFID);
            if (error != TzCommandError.NONE)
            {
                return error;
            }
            DataSet ds_in = TZ_CI.ds_in;
            DataSet ds_out = TZ_CI.ds_out;
            TzDBManager manager = new TzDBManager(TZ_CI, false);
            // The Transaction and Posting tables are optional at this point; a null lookup is
            // handled in the import step.
            DataTable invoiceTable = ds_in.Tables["Invoice"];
            DataTable transactionTable = ds_in.Tables["Transaction"];
            DataTable postingTable = ds_in.Tables["Posting"];
            TzDataRow row = new TzDataRow(invoiceTable.Rows[0]);
            DateTime invoiceDate = row[TzInvoiceFilter.InvoiceDate].DateValue;
            TzPersonRole personRole = (TzPersonRole) row[TzInvoiceFilter.PersonRoleFID].IntValue;
            string freeNum = row[TzInvoiceFilter.InvoiceFreeNum].StringTrimValue;
            bool isRestricted = row[TzInvoiceFrnFilter.IsRestricted].BooleanValue;
            bool isWaitForAccept = row[TzInvoiceFrnFilter.IsWaitForAccept].BooleanValue;
            Enum creatorFilter = null;
            // The incoming Guid is kept as the previous invoice ID for the UserSettings output,
            // before the import can assign a new ID.
            Guid previousInvoiceID = row.Guid;
            // Selects which user-fiscal-year creator flag OnAT.TransactionRowProcessing receives.
            // Roles other than debitor and creditor leave it null.
            switch (personRole)
            {
                case TzPersonRole.cDEBITOR:
                    creatorFilter = TzUserFiscalYearFilter.IsDebitorInvoiceCreator;
                    break;

                case TzPersonRole.cCREDITOR:
                    creatorFilter = TzUserFiscalYearFilter.IsCreditorInvoiceCreator;
                    break;
            }
            // A debitor invoice is checked against the invoice area and every other role against
            // the creditor area. Either the add or the change right is enough; the method does not
            // check which of the two applies.
            TzAccessArea accessArea = (personRole == TzPersonRole.cDEBITOR) ? TzAccessArea.cINVOICE : TzAccessArea.cINVOICECREDITOR;
            if (!TZ_CI.Access(accessArea, TzAccessMethod.cADD) && !TZ_CI.Access(accessArea, TzAccessMethod.cCHANGE))
            {
                return TzCommandError.cACCESS_RIGHTS_INSUFFICIENT;
            }
            DateTime dateFrom = System.DateTime.Now;
            DateTime dateUntil = System.DateTime.Now;
            error = SQLTransaction.GetDates(TZ_CI, ref dateFrom, ref dateUntil);
            if (error != TzCommandError.NONE)
            {
                return error;
            }
            // An invoice dated before the start of the session period in the first fiscal year is
            // treated as an opening item: its transaction and postings are dropped and only the
            // invoice row is imported.
            bool isBeforeFirstFiscalYear = (invoiceDate < dateFrom) && TZ_CI.IsFirstFiscalYear;
            TzDataTable existingInvoices = null;
            manager.Table = TzTable.Invoice;
            manager.SelFlt = manager.SelFlt.Empty | TzInvoiceFilter.InvoiceNum | TzInvoiceFilter.IsCreatedFromDMS;
            manager.Criteria.Add(TzInvoiceFilter.InvoiceFID, TzSQLOperator.Equal, row.Guid);
            // Looks the ID up with no client criterion and only reads the invoice number and DMS
            // flag. The invoice counts as existing when any row is found.
            error = manager.dbSelect(out existingInvoices);
            if (error != TzCommandError.NONE)
            {
                return error;
            }
            bool invoiceExists = existingInvoices.Rows.Count > 0;
            Guid recurrentTransactionID = Guid.Empty;
            DataTable recurrentPostings = null;
            int numRangeID;
            if (invoiceExists)
            {
                // Finds the recurrent transaction that generated or references this invoice.
                // Sorting by the deleted flag in descending order puts deleted recurrent postings
                // first, and only the first row's recurrent transaction ID is used.
                manager.Table = TzTable.RecurrentPosting;
                manager.SelFlt = manager.SelFlt.Empty | TzRecurrentPostingFilter.RecurrentTransactionFID;
                manager.FrnFlt = manager.FrnFlt.Empty | TzRecurrentPostingFrnFilter.IsDeleted;
                manager.Criteria.Add(TzRecurrentPostingFilter.ReferenceID, TzSQLOperator.Equal, row.Guid);
                manager.Order.Add(TzRecurrentPostingFrnFilter.IsDeleted, SortOrder.Descending);
                error = manager.dbSelectDistinct(out recurrentPostings);
                if (error != TzCommandError.NONE)
                {
                    return error;
                }
                if (recurrentPostings.Rows.Count > 0)
                {
                    recurrentTransactionID = (Guid) recurrentPostings.Rows[0]["recurrentTransactionFID"];
                }
                manager.Table = TzTable.RecurrentTransaction;
                manager.SelFlt = manager.SelFlt.Empty;
                manager.FrnFlt = manager.FrnFlt.Empty | TzRecurrentTransactionFrnFilter.IsLastGenerated;
                // If no recurrent posting was found, the criterion compares against Guid.Empty.
                manager.Criteria.Add(TzRecurrentTransactionFilter.RecurrentTransactionFID, TzSQLOperator.Equal, recurrentTransactionID);
                TzDataTable recurrentTransactions;
                error = manager.dbSelect(out recurrentTransactions);
                if (error != TzCommandError.NONE)
                {
                    return error;
                }
                // An invoice whose recurrent transaction is marked as last generated cannot be
                // saved and returns cERR_DOCUMENT_RECTRANS_DELETE_INVOICE.
                if ((recurrentTransactions.Rows.Count > 0) && recurrentTransactions.Rows[0][TzRecurrentTransactionFrnFilter.IsLastGenerated].BooleanValue)
                {
                    return TzCommandError.cERR_DOCUMENT_RECTRANS_DELETE_INVOICE;
                }
            }
            // Restricted or waiting-for-acceptance invoices get extra checks. The
            // non-short-circuit | evaluates both booleans, which makes no difference for plain
            // bools.
            if (isRestricted | isWaitForAccept)
            {
                // Such an invoice may not be tied to a recurrent transaction; the recurrent
                // postings found are returned with the error so the caller can show them.
                if (recurrentTransactionID != Guid.Empty)
                {
                    TZ_CI.AddOutTable(recurrentPostings, null, true);
                    return TzCommandError.cINVOICE_IS_NOT_ALLOWED_TO_BE_DELETED_WITH_PDF_SIGNATURE;
                }
                TzDataTable clients = null;
                manager.Table = TzTable.Client;
                // Reads two client flags that decide below how a duplicate free number is
                // reported.
                manager.SelFlt = manager.SelFlt.Empty | TzClientFilter.IsCheckPartyPaymentMethod | TzClientFilter.IsCheckInvoiceNumLimit;
                manager.Criteria.Add(TzClientFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
                error = manager.dbSelect(out clients);
                if (error != TzCommandError.NONE)
                {
                    return error;
                }
                manager.Table = TzTable.Invoice;
                // Counts other non-deleted invoices of the same client and role with the same free
                // number. The current invoice's ID is excluded, so saving an invoice again does
                // not count as a duplicate of itself.
                manager.Criteria.Add(TzInvoiceFilter.PersonRoleFID, TzSQLOperator.Equal, (int) personRole);
                manager.Criteria.Add(TzInvoiceFilter.InvoiceFreeNum, TzSQLOperator.Equal, freeNum);
                manager.Criteria.Add(TzInvoiceFilter.InvoiceFID, TzSQLOperator.Unequal, row.Guid);
                manager.Criteria.Add(TzInvoiceFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
                manager.Criteria.Add(TzInvoiceFilter.IsDeleted, TzSQLOperator.Equal, false);
                int duplicateCount = 0;
                error = manager.dbCount(out duplicateCount);
                if (error != TzCommandError.NONE)
                {
                    return error;
                }
                // The else branch is reached only when exactly one flag is set and it matches the
                // role. Example: IsCheckPartyPaymentMethod set, IsCheckInvoiceNumLimit clear and
                // role creditor returns cERR_INVOICENUM_DUPLICATE. With both flags set, or
                // neither, or a non-matching flag, the first branch applies, and it reports
                // cFREE_CODE_DUPLICATE only for a non-empty, restricted, not waiting free number.
                if (duplicateCount > 0)
                {
                    bool checkCreditor = clients.Rows[0][TzClientFilter.IsCheckPartyPaymentMethod].BooleanValue;
                    bool checkDebitor = clients.Rows[0][TzClientFilter.IsCheckInvoiceNumLimit].BooleanValue;
                    if ((!checkCreditor && !checkDebitor) || ((checkCreditor && (personRole != TzPersonRole.cCREDITOR)) || (checkDebitor && (personRole != TzPersonRole.cDEBITOR))))
                    {
                        if ((!string.IsNullOrEmpty(freeNum) & isRestricted) && !isWaitForAccept)
                        {
                            return TzCommandError.cFREE_CODE_DUPLICATE;
                        }
                    }
                    else
                    {
                        return TzCommandError.cERR_INVOICENUM_DUPLICATE;
                    }
                }
            }
            // -1 stays the number range when the transaction is skipped for an opening item. The
            // later NumRange query then searches for -1.
            numRangeID = -1;
            // The import set is disposed when the block ends; all reloading and output happen
            // inside the block.
            using (DataSet importSet = new DataSet())
            {
                // The invoice row is always imported. The transaction and posting tables are
                // either added below or removed from the input.
                importSet.Tables.Add(row.ExportToDataTable());
                if (isBeforeFirstFiscalYear)
                {
                    // For an opening item, the transaction and posting tables are removed from
                    // ds_in itself, so no later step in the same request sees them.
                    if (transactionTable != null)
                    {
                        ds_in.Tables.Remove(transactionTable);
                    }
                    if (postingTable != null)
                    {
                        ds_in.Tables.Remove(postingTable);
                    }
                }
                else if ((transactionTable != null) && (transactionTable.Rows.Count == 1) && (postingTable != null))
                {
                    TzDataRow transactionRow = new TzDataRow(transactionTable.Rows[0]);
                    // Lets OnAT.TransactionRowProcessing prepare the transaction row with the
                    // role's creator flag. The number range it sets on the row is read right
                    // afterwards.
                    error = OnAT.TransactionRowProcessing(TZ_CI, transactionRow, creatorFilter, null);
                    if (error != TzCommandError.NONE)
                    {
                        return error;
                    }
                    numRangeID = transactionRow[TzTransactionFrnFilter.NumRangeFID].IntValue;
                    importSet.Tables.Add(transactionRow.ExportToDataTable());
                    // The postings are added as a copy, because a DataTable can belong to only one
                    // DataSet and the original stays in ds_in.
                    importSet.Tables.Add(postingTable.Copy());
                }
                else
                {
                    return TzCommandError.cMISSING_INPUT_TABLE;
                }
                TzDataManager dataManager = new TzDataManager(TZ_CI, true);
                // Imports the invoice and, if present, the transaction and postings with the
                // cUpdateOnly kind and the Transaction table filter. The transaction manager
                // created by the import then holds the resulting IDs.
                error = dataManager.Import(TzImportKind.cUpdateOnly, TzFilter.EmptyFilter | TzTable.Transaction, importSet, false);
                if (error != TzCommandError.NONE)
                {
                    return error;
                }
                // lastInvoiceID, lastTransactionID, isLastInsert and lastCurrencyRate are read
                // from this manager for the reload and the UserSettings table.
                TzTransactionManager transactionManager = dataManager.GetManager(TzTable.Transaction) as TzTransactionManager;
                int dmsKind;
                // Only an invoice that already existed and was created from a DMS document gets
                // its document updated, and only when the DMS check passes. The invoice number
                // passed is the one stored before this save.
                if (invoiceExists && existingInvoices.Rows[0][TzInvoiceFilter.IsCreatedFromDMS].BooleanValue && (OnTransactionFileManager.CheckDMS(TZ_CI, out dmsKind, null) == TzCommandError.NONE))
                {
                    error = OnTransactionFileManager.UpdateInvoiceDocument(TZ_CI, transactionManager.lastInvoiceID, existingInvoices.Rows[0][TzInvoiceFilter.InvoiceNum].IntValue);
                    if (error != TzCommandError.NONE)
                    {
                        return error;
                    }
                }
                // Reloads the saved invoice with balance, lock and fiscal-year columns so the
                // caller gets the values computed by the database, not the submitted ones.
                manager.Table = TzTable.Invoice;
                manager.SelFlt = manager.SelFlt.All;
                manager.FrnFlt = manager.FrnFlt.Empty | TzInvoiceFrnFilter.InvoiceBalance | TzInvoiceFrnFilter.InvoiceBalanceFC | TzInvoiceFrnFilter.IsLocked | TzInvoiceFrnFilter.FiscalYearFID;
                manager.Criteria.Add(TzInvoiceFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
                manager.Criteria.Add(TzInvoiceFilter.InvoiceFID, TzSQLOperator.Equal, transactionManager.lastInvoiceID);
                manager.SetParam(TzFieldParam.ActiveFYFID, TZ_CI.FiscalYearID);
                invoiceTable = null;
                error = manager.dbSelect(out invoiceTable);
                if (error != TzCommandError.NONE)
                {
                    return error;
                }
                manager.Table = TzTable.Transaction;
                manager.SelFlt = manager.SelFlt.All;
                manager.FrnFlt = manager.FrnFlt.Empty;
                // The transaction is reloaded within the session's fiscal year. For an opening
                // item no transaction was imported, so this table may be empty.
                manager.Criteria.Add(TzTransactionFilter.FiscalYearFID, TzSQLOperator.Equal, TZ_CI.FiscalYearID);
                manager.Criteria.Add(TzTransactionFilter.TransactionFID, TzSQLOperator.Equal, transactionManager.lastInvoiceID);
                transactionTable = null;
                error = manager.dbSelect(out transactionTable);
                if (error != TzCommandError.NONE)
                {
                    return error;
                }
                manager.Table = TzTable.Posting;
                manager.SelFlt = manager.SelFlt.All;
                manager.FrnFlt = manager.FrnFlt.Empty;
                manager.Criteria.Add(TzPostingFilter.TransactionFID, TzSQLOperator.Equal, transactionManager.lastInvoiceID);
                postingTable = null;
                error = manager.dbSelect(out postingTable);
                if (error != TzCommandError.NONE)
                {
                    return error;
                }
                // Returns the number range used by the transaction, or the -1 lookup when no
                // transaction was processed.
                manager.Table = TzTable.NumRange;
                manager.SelFlt = manager.SelFlt.All;
                manager.Criteria.Add(TzNumRangeFilter.NumRangeFID, TzSQLOperator.Equal, numRangeID);
                manager.Criteria.Add(TzNumRangeFrnFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
                DataTable numRanges = null;
                error = manager.dbSelect(out numRanges);
                if (error != TzCommandError.NONE)
                {
                    return error;
                }
                // Adds the fiscal-year defaults to ds_out directly, ahead of the invoice tables
                // added below.
                error = OnAT.GetFiscalYearDefaults(TZ_CI, TZ_CI.ds_out);
                if (error != TzCommandError.NONE)
                {
                    return error;
                }
                // UserSettings reports the newest and previous invoice and transaction IDs and
                // whether the import inserted. The previous transaction slot is filled from the
                // incoming invoice ID.
                DataTable userSettings = new DataTable("UserSettings");
                userSettings.Rows.Add(userSettings.NewRow());
                userSettings.Columns.Add("lastTransactionFID", typeof(Guid));
                userSettings.Columns.Add("previousTransactionFID", typeof(Guid));
                userSettings.Columns.Add("lastInvoiceFID", typeof(Guid));
                userSettings.Columns.Add("previousInvoiceFID", typeof(Guid));
                userSettings.Columns.Add("isLastInsert", typeof(bool));
                userSettings.Rows[0]["lastTransactionFID"] = transactionManager.lastTransactionID;
                userSettings.Rows[0]["lastInvoiceFID"] = transactionManager.lastInvoiceID;
                userSettings.Rows[0]["previousInvoiceFID"] = previousInvoiceID;
                userSettings.Rows[0]["previousTransactionFID"] = previousInvoiceID;
                userSettings.Rows[0]["isLastInsert"] = transactionManager.isLastInsert;
                // The currency rate table is added only when the import produced one.
                if (transactionManager.lastCurrencyRate != null)
                {
                    TZ_CI.AddOutTable(transactionManager.lastCurrencyRate);
                }
                TZ_CI.AddOutTable(invoiceTable, null, true);
                TZ_CI.AddOutTable(transactionTable, null, true);
                TZ_CI.AddOutTable(postingTable, null, true);
                TZ_CI.AddOutTable(userSettings, null, true);
                TZ_CI.AddOutTable(numRanges, null, true);
            }
            return error;
        }

        /// <summary>
        /// Deletes one or more invoices named by invoiceID rows. It runs a validation pass over all
        /// of them first, then soft-deletes each through DeleteInvoiceByID, rolls the client's
        /// free-number counters back where possible, and finally removes the rows with TzRemover.
        /// </summary>
        internal static TzCommandError bllDeleteInvoice(TzNetClient TZ_CI)
        {
            DataSet ds_in = TZ_CI.ds_in;
            DataSet ds_out = TZ_CI.ds_out;
            // A row-count argument of -1 accepts any number of Invoice rows, each of which must
            // carry an invoiceID Guid column.
            TzCommandError error = SQLTransaction.CheckOnInputValues(TZ_CI.ds_in, "Invoice", -1, new object[] { "invoiceID", "System.Guid" });
            if (error != TzCommandError.NONE)
            {
                return error;
            }
            DataTable inputTable = TZ_CI.ds_in.Tables["Invoice"];
            DataTable settingsTable = TZ_CI.ds_in.Tables["Settings"];
            // withWarning defaults to true. Only a Settings table with at least one row and a
            // withWarning column can turn it off, and then later warnings no longer stop the
            // deletion.
            bool withWarning = ((settingsTable != null) && (settingsTable.Rows.Count > 0)) && settingsTable.Columns.Contains("withWarning") ? ((bool) settingsTable.Rows[0]["withWarning"]) : true;
            DataTable invoices = null;
            TzDBManager manager = new TzDBManager(TZ_CI, TzTable.Invoice);
            manager.SelFlt = manager.SelFlt.Empty | TzInvoiceFilter.InvoiceNum | TzInvoiceFilter.InvoiceFreeNum | TzInvoiceFilter.PersonRoleFID | TzInvoiceFilter.InvoiceFID | TzInvoiceFilter.IsDeleted;
            manager.FrnFlt = manager.FrnFlt.Empty | TzInvoiceFrnFilter.IsPDFSigned | TzInvoiceFrnFilter.InvoiceCurrencyFID | TzInvoiceFrnFilter.LastPaymentDate | TzInvoiceFrnFilter.PaymentCount;
            // Loads all requested invoices of the client, including already deleted ones, so the
            // second pass can report cERR_INVOICE_ALREADY_DELETED.
            manager.Criteria.Add(TzInvoiceFilter.InvoiceFID, TzSQLOperator.Like, SQLTransaction.TableColumnToArray(inputTable, "invoiceID"));
            manager.Criteria.Add(TzInvoiceFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
            // Sorted by invoice number in descending order so that DeleteInvoiceByID can roll the
            // next-number counter back step by step. Example: with next number 59, deleting 58
            // sets it to 58, and then deleting 57 sets it to 57.
            manager.Order.Add(TzInvoiceFilter.InvoiceNum, SortOrder.Descending);
            error = manager.dbSelect(out invoices);
            if (error != TzCommandError.NONE)
            {
                return error;
            }
            DateTime docDateFrom = System.DateTime.MinValue;
            DateTime docDateUntil = System.DateTime.MinValue;
            // The document period limits which payments count as recent in the check below.
            error = SQLTransaction.GetDocDates(TZ_CI, ref docDateFrom, ref docDateUntil);
            if (error != TzCommandError.NONE)
            {
                return error;
            }
            TzErrorProtocol errorProtocol = new TzErrorProtocol(TzTable.Invoice);
            // First pass, with no changes yet: a missing delete right stops everything at once,
            // PDF-signed invoices are collected, and invoices with payments outside the document
            // period stop the command when withWarning is on.
            foreach (DataRow row in invoices.Rows)
            {
                TzDataRow invoiceRow = new TzDataRow(row);
                TzAccessArea accessArea = (invoiceRow[TzInvoiceFilter.PersonRoleFID].IntValue == (int)TzPersonRole.cDEBITOR) ? TzAccessArea.cINVOICE : TzAccessArea.cINVOICECREDITOR;
                if (!TZ_CI.Access(accessArea, TzAccessMethod.cDELETE))
                {
                    return TzCommandError.cACCESS_RIGHTS_INSUFFICIENT;
                }
                // A signed invoice does not stop the loop. All signed invoices are gathered first
                // and reported together below.
                if (invoiceRow[TzInvoiceFrnFilter.IsPDFSigned].BooleanValue)
                {
                    errorProtocol.Add(new TzErrorItem(TzCommandError.cERR_DELETE_PDF_SIGNED, invoiceRow));
                }
                DateTime lastPaymentDate = invoiceRow[TzInvoiceFrnFilter.LastPaymentDate].DateValue;
                if (invoiceRow[TzInvoiceFrnFilter.PaymentCount].IntValue > 0)
                {
                    // Only invoices with at least one payment are checked. A last payment dated
                    // outside the document period returns cERR_DELETE_LASTDOCUMENTS unless
                    // warnings are switched off.
                    if ((lastPaymentDate < docDateFrom) || (lastPaymentDate > docDateUntil))
                    {
                        if (withWarning)
                        {
                            return TzCommandError.cERR_DELETE_LASTDOCUMENTS;
                        }
                    }
                }
            }
            // If any invoice is signed, the whole command fails with the protocol table and
            // nothing is deleted.
            if (errorProtocol.Count > 0)
            {
                TZ_CI.AddOutTable(errorProtocol.ToDataTable(), null, true);
                return TzCommandError.cERROR_INFO_PROTOCOL;
            }
            manager.Table = TzTable.IsDefault;
            // Loads the client's default free debitor and free creditor codes. Row 0 is read
            // without a count check, so the client is expected to have a defaults row.
            manager.SelFlt = manager.SelFlt.Empty | TzIsDefaultFilter.IsDefaultFID | TzIsDefaultFilter.FreeDebitorCode | TzIsDefaultFilter.FreeCreditorCode;
            manager.Criteria.Add(TzIsDefaultFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
            TzDataTable defaults = null;
            error = manager.dbSelect(out defaults);
            if (error != TzCommandError.NONE)
            {
                return error;
            }
            TzDataRow defaultRow = defaults.Rows[0];
            FreeNumData debitorFreeNum = new FreeNumData(defaultRow[TzIsDefaultFilter.FreeDebitorCode].StringTrimValue);
            FreeNumData creditorFreeNum = new FreeNumData(defaultRow[TzIsDefaultFilter.FreeCreditorCode].StringTrimValue);
            // The sets collect deleted free numbers that share the default code's free part, per
            // role, without duplicates.
            HashSet<FreeNumData> debitorFreeNums = new HashSet<FreeNumData>();
            HashSet<FreeNumData> creditorFreeNums = new HashSet<FreeNumData>();
            // Clone copies only the schema; rows are imported as each deletion succeeds, so
            // TzRemover later receives exactly the invoices this pass handled.
            DataTable removeTable = invoices.Clone();
            foreach (DataRow row in invoices.Rows)
            {
                TzDataRow invoiceRow = new TzDataRow(row);
                TzPersonRole personRole = (TzPersonRole) invoiceRow[TzInvoiceFilter.PersonRoleFID].IntValue;
                bool isDeleted = invoiceRow[TzInvoiceFilter.IsDeleted].BooleanValue;
                string freeNum = invoiceRow[TzInvoiceFilter.InvoiceFreeNum].StringTrimValue;
                // An already deleted invoice stops the loop here. Invoices processed earlier in
                // this pass stay soft-deleted, but the removal and the counter update below do not
                // run.
                if (isDeleted)
                {
                    return TzCommandError.cERR_INVOICE_ALREADY_DELETED;
                }
                // Soft-deletes the invoice (deletePhysically false) and passes withWarning on, so
                // a recurrent-transaction warning can stop the command at this point.
                error = DeleteInvoiceByID(TZ_CI, TZ_CI.ClientID, invoiceRow.Guid, false, withWarning);
                if (error != TzCommandError.NONE)
                {
                    return error;
                }
                // A free number is collected only if its free part equals the default code's free
                // part, ignoring case. Non-debitor roles are all compared against the creditor
                // default.
                if (!string.IsNullOrEmpty(freeNum))
                {
                    FreeNumData item = new FreeNumData(freeNum);
                    if (personRole == TzPersonRole.cDEBITOR)
                    {
                        if ((StringComparer.OrdinalIgnoreCase.Compare(debitorFreeNum.free, item.free) == 0) && !debitorFreeNums.Contains(item))
                        {
                            debitorFreeNums.Add(item);
                        }
                    }
                    else if ((StringComparer.OrdinalIgnoreCase.Compare(creditorFreeNum.free, item.free) == 0) && !creditorFreeNums.Contains(item))
                    {
                        creditorFreeNums.Add(item);
                    }
                }
                removeTable.ImportRow(row);
            }
            // updateFilter collects only the default columns that actually changed, so the update
            // below writes only those.
            TzFilter updateFilter = TzFilter.EmptyFilter;
            if (debitorFreeNums.Count > 0)
            {
                bool debitorChanged = false;
                List<FreeNumData> list = new List<FreeNumData>(debitorFreeNums.Count);
                foreach (FreeNumData data in debitorFreeNums)
                {
                    list.Add(data);
                }
                // After sorting, the counter moves down one step at a time as long as the list's
                // head is exactly one below it. Example: counter 13 and head 12 sets the counter
                // to 12; the next head must then be 11 for it to move again, and any gap stops the
                // loop.
                list.Sort();
                while (list.Count > 0)
                {
                    FreeNumData first = list[0];
                    if (debitorFreeNum.num != (first.num + 1))
                    {
                        break;
                    }
                    debitorFreeNum.num = first.num;
                    list.RemoveAt(0);
                    debitorChanged = true;
                }
                // The changed counter is written back as text through FreeNumData.ToString.
                if (debitorChanged)
                {
                    updateFilter |= TzIsDefaultFilter.FreeDebitorCode;
                    defaultRow[TzIsDefaultFilter.FreeDebitorCode].Value = debitorFreeNum.ToString();
                }
            }
            if (creditorFreeNums.Count > 0)
            {
                bool creditorChanged = false;
                List<FreeNumData> list = new List<FreeNumData>(creditorFreeNums.Count);
                foreach (FreeNumData data in creditorFreeNums)
                {
                    list.Add(data);
                }
                list.Sort();
                while (list.Count > 0)
                {
                    FreeNumData first = list[0];
                    if (creditorFreeNum.num != (first.num + 1))
                    {
                        break;
                    }
                    creditorFreeNum.num = first.num;
                    list.RemoveAt(0);
                    creditorChanged = true;
                }
                if (creditorChanged)
                {
                    updateFilter |= TzIsDefaultFilter.FreeCreditorCode;
                    defaultRow[TzIsDefaultFilter.FreeCreditorCode].Value = creditorFreeNum.ToString();
                }
            }
            // The defaults row is updated only when at least one counter moved.
            if (updateFilter.Count > 0)
            {
                manager.DataRow = defaultRow;
                manager.UpdFlt = updateFilter;
                manager.Criteria.Add(TzIsDefaultFilter.IsDefaultFID, TzSQLOperator.Equal, defaultRow.ID);
                error = manager.dbUpdate();
                if (error != TzCommandError.NONE)
                {
                    return error;
                }
            }
            // TzRemover receives the deleted invoice rows with Posting and Transaction as custom
            // procedures and writes its results to ds_out.
            if (removeTable.Rows.Count > 0)
            {
                List<Enum> customProcedures = new List<Enum>();
                customProcedures.Add(TzTable.Posting);
                customProcedures.Add(TzTable.Transaction);
                error = new TzRemover(removeTable, customProcedures).Remove(TZ_CI, TZ_CI.ds_out, false);
                if (error != TzCommandError.NONE)
                {
                    return error;
                }
            }
            return TzCommandError.NONE;
        }

        /// <summary>
        /// Produces an export of invoices from the current data view, with a fixed column set, plus
        /// one row per referenced party with that party's summed open balance for the resolved
        /// role. The party ID columns are removed before output.
        /// </summary>
        internal static TzCommandError bllGetInvoicesForCustomExport(TzNetClient TZ_CI)
        {
            TzCommandError error = TzCommandError.cERROR;
            TzDBDataViewManager dataViewManager = null;
            error = TzDBDataViewManager.GetInstance(TZ_CI, ref dataViewManager);
            if (error != TzCommandError.NONE)
            {
                return error;
            }
            // The role starts as cBOTH and becomes debitor or creditor only for the two invoice
            // views. Other views keep cBOTH and pass without a rights check here.
            TzPersonRole role = TzPersonRole.cBOTH;
            TzDataViewEnum dataViewEnum = dataViewManager.DataViewEnum;
            if (dataViewEnum != TzDataViewEnum.cDV_INVOICE)
            {
                if (dataViewEnum == TzDataViewEnum.cDV_INVOICECREDITOR)
                {
                    if (!TZ_CI.Access(TzAccessArea.cINVOICECREDITOR, TzAccessMethod.cVIEW))
                    {
                        return TzCommandError.cACCESS_RIGHTS_INSUFFICIENT;
                    }
                    role = TzPersonRole.cCREDITOR;
                }
            }
            else
            {
                if (!TZ_CI.Access(TzAccessArea.cINVOICE, TzAccessMethod.cVIEW))
                {
                    return TzCommandError.cACCESS_RIGHTS_INSUFFICIENT;
                }
                role = TzPersonRole.cDEBITOR;
            }
            TzDBManager manager = new TzDBManager(TZ_CI, TzTable.Invoice);
            manager.SetParam(TzFieldParam.ActiveFYFID, TZ_CI.FiscalYearID);
            manager.Criteria.Add(TzInvoiceFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
            DataTable dataTable = null;
            // The view settings are applied first, and the fixed select and joined columns below
            // then replace whatever columns the view set.
            dataViewManager.FillDBManager(manager, true);
            manager.SelFlt = manager.SelFlt.Empty | TzInvoiceFilter.InvoiceNum | TzInvoiceFilter.InvoiceFreeNum | TzInvoiceFilter.InvoiceDate | TzInvoiceFilter.TotalAmount | TzInvoiceFilter.DueDate | TzInvoiceFilter.PartyFID | TzInvoiceFilter.PersonRoleFID;
            manager.FrnFlt = manager.FrnFlt.Empty | TzInvoiceFrnFilter.InvoiceCurrencyFID | TzInvoiceFrnFilter.InvoiceBalance | TzInvoiceFrnFilter.InvoiceBalanceFC | TzInvoiceFrnFilter.InvoiceTotalAmountFC | TzInvoiceFrnFilter.CurrencyCode | TzInvoiceFrnFilter.ServiceEndDate;
            // The third argument, false, is passed where bllGetInvoices uses the two-argument
            // form.
            error = dataViewManager.FillDBTable(manager, ref dataTable, false);
            if (error != TzCommandError.NONE)
            {
                return error;
            }
            // Collects each party ID once. List.Contains makes this quadratic, which only matters
            // for very large result sets.
            List<int> intPartyIDs = new List<int>();
            foreach (DataRow row in dataTable.Rows)
            {
                if (!intPartyIDs.Contains((int) row["partyFID"]))
                {
                    intPartyIDs.Add((int) row["partyFID"]);
                }
            }
            DataTable parties = null;
            manager.Table = TzTable.Party;
            manager.SelFlt = manager.SelFlt.Empty | TzPartyFilter.PartyNum | TzPartyFilter.PartyFID | TzPartyFilter.PersonTypeFID;
            manager.FrnFlt = manager.FrnFlt.Empty;
            manager.Criteria.Add(TzPartyFilter.PartyFID, TzSQLOperator.Like, intPartyIDs);
            error = manager.dbSelect(out parties);
            if (error != TzCommandError.NONE)
            {
                return error;
            }
            // Adds a balance and role column to each party row; both are filled inside the loop.
            parties.Columns.Add("invoicesBalance", typeof(decimal));
            parties.Columns.Add("personRoleFID", typeof(decimal));
            // Runs one open-invoice query per party. The balances are summed in code from the
            // joined balance column of each open invoice with the resolved role.
            foreach (DataRow partyRow in parties.Rows)
            {
                DataTable table = null;
                manager.Table = TzTable.Invoice;
                manager.FrnFlt = manager.FrnFlt.Empty | TzInvoiceFrnFilter.InvoiceBalance;
                manager.Criteria.Add(TzInvoiceFilter.PartyFID, TzSQLOperator.Equal, partyRow["partyID"]);
                manager.Criteria.Add(TzInvoiceFrnFilter.IsOpen, TzSQLOperator.Equal, 1);
                manager.Criteria.Add(TzInvoiceFilter.PersonRoleFID, TzSQLOperator.Equal, (int) role);
                manager.SetParam(TzFieldParam.ActiveFYFID, TZ_CI.FiscalYearID);
                error = manager.dbSelect(out table);
                if (error != TzCommandError.NONE)
                {
                    return error;
                }
                decimal balance = decimal.Zero;
                foreach (DataRow invoiceRow in table.Rows)
                {
                    balance += (decimal) invoiceRow["balance"];
                }
                partyRow["personRoleFID"] = (int) role;
                partyRow["invoicesBalance"] = balance;
            }
            // The internal ID columns were needed only for the lookups and are removed from both
            // tables before they are output.
            dataTable.Columns.Remove("partyFID");
            parties.Columns.Remove("partyID");
            TZ_CI.AddOutTable(dataTable, null, true);
            TZ_CI.AddOutTable(parties, null, true);
            return error;
        }

        /// <summary>
        /// Builds the output for one invoice: the invoice table, its payment methods and default
        /// texts, plus a transaction, a pay-term fallback and flag columns. Depending on the row it
        /// also derives e-invoice postings and accounts, or payslip amounts and pay methods.
        /// dr_Invoice can be changed in place, and its Guid decides whether a stored invoice is
        /// reloaded.
        /// </summary>
        internal static TzCommandError GetInvoice(TzNetClient TZ_CI, TzDataRow dr_Invoice, bool withAdditionalData)
        {
            TzCommandError error = TzCommandError.NONE;
            TzDBManager manager = new TzDBManager(TZ_CI, false);
            Guid invoiceID = dr_Invoice.Guid;
            TzPersonRole personRole = (TzPersonRole) dr_Invoice[TzInvoiceFilter.PersonRoleFID].IntValue;
            string originalPayslipCode = dr_Invoice[TzInvoiceFilter.OriginalPayslipCode].StringTrimValue;
            int currencyID = dr_Invoice[TzInvoiceFrnFilter.InvoiceCurrencyFID].IntValue;
            int partyID = dr_Invoice[TzInvoiceFilter.PartyFID].IntValue;
            bool isCreatedFromDMS = dr_Invoice[TzInvoiceFrnFilter.IsCreatedFromDMS].BooleanValue;
            string additionalText = dr_Invoice[TzInvoiceFrnFilter.AdditionalText].StringTrimValue;
            bool isEInvoice = false;
            bool isFromPayslip = false;
            bool askParty = false;
            bool askAccounts = false;
            // A non-empty related invoice ID marks an e-invoice and takes precedence; otherwise a
            // stored original payslip code marks a payslip invoice. At most one of the two flags
            // is set.
            if (!string.IsNullOrEmpty(dr_Invoice[TzInvoiceFrnFilter.RelatedInvoiceFID].StringTrimValue))
            {
                isEInvoice = true;
            }
            else if (!string.IsNullOrEmpty(originalPayslipCode))
            {
                isFromPayslip = true;
            }
            // Additional data means the parties for the role, all client pay terms ordered by
            // code, and the users linked to the client, all added to the output before the invoice
            // itself.
            if (withAdditionalData)
            {
                error = OnPartyCommon.GetPartiesForInvoice(TZ_CI, personRole);
                if (error != TzCommandError.NONE)
                {
                    return error;
                }
                manager.Table = TzTable.PayTerm;
                manager.SelFlt = manager.SelFlt.All;
                manager.Criteria.Add(TzPayTermFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
                manager.Order.Add(TzPayTermFilter.Code);
                DataTable payTerms = null;
                error = manager.dbSelect(out payTerms);
                if (error != TzCommandError.NONE)
                {
                    return error;
                }
                TZ_CI.AddOutTable(payTerms, null, true);
                DataTable userClients = null;
                manager.Table = TzTable.UserClient;
                manager.SelFlt = manager.SelFlt.Empty | TzUserClientFilter.UserFID;
                manager.Criteria.Add(TzUserClientFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
                // A distinct list of the client's user IDs restricts which user accounts are
                // returned below.
                error = manager.dbSelectDistinct(out userClients);
                if (error != TzCommandError.NONE)
                {
                    return error;
                }
                manager.Table = TzTable.UserAccount;
                manager.SelFlt = manager.SelFlt.Empty | TzUserAccountFilter.UserFID | TzUserAccountFilter.LoginName | TzUserAccountFilter.FullName;
                manager.Criteria.Add(TzUserAccountFilter.Closed, TzSQLOperator.Equal, false);
                manager.Criteria.Add(TzUserAccountFilter.UserFID, TzSQLOperator.Like, SQLTransaction.TableColumnToArray(userClients, TzUserClientFilter.UserFID));
                // -1 means no creator. When a creator exists, an And group operator and a
                // criterion on that user ID are added.
                if (dr_Invoice[TzInvoiceFilter.CreatorFID].IntValue != -1)
                {
                    manager.Criteria.GroupOperator(TzSQLGroupOperator.And);
                    manager.Criteria.Add(TzUserAccountFilter.UserFID, TzSQLOperator.Equal, dr_Invoice[TzInvoiceFilter.CreatorFID].IntValue);
                }
                DataTable users = null;
                error = manager.dbSelect(out users);
                if (error != TzCommandError.NONE)
                {
                    return error;
                }
                TZ_CI.AddOutTable(users, null, true);
            }
            DataTable loadedInvoice = null;
            DataTable payMethods = null;
            DataTable invoiceTable = null;
            // A new invoice (empty Guid) is output from the input row as it stands; a stored one
            // is reloaded with a very broad set of joined columns.
            if (invoiceID == Guid.Empty)
            {
                invoiceTable = dr_Invoice.ExportToDataTable();
            }
            else
            {
                manager.Table = TzTable.Invoice;
                manager.SelFlt = manager.SelFlt.All;
                manager.FrnFlt = manager.FrnFlt.Empty | TzInvoiceFrnFilter.PartyNum | TzInvoiceFrnFilter.PartyName | TzInvoiceFrnFilter.LastPaymentDate | TzInvoiceFrnFilter.PaymentCount | TzInvoiceFrnFilter.PartyShortName | TzInvoiceFrnFilter.InvoiceCurrencyFID | TzInvoiceFrnFilter.CurrencyCode | TzInvoiceFrnFilter.PayslipCode | TzInvoiceFrnFilter.FiscalYearShortName | TzInvoiceFrnFilter.PayTermCode | TzInvoiceFrnFilter.PayTermDays | TzInvoiceFrnFilter.IsLocked | TzInvoiceFrnFilter.CardNum | TzInvoiceFrnFilter.PartyIBAN | TzInvoiceFrnFilter.IsOffline | TzInvoiceFrnFilter.PayslipAmount | TzInvoiceFrnFilter.GkonFrom | TzInvoiceFrnFilter.GkonTo | TzInvoiceFrnFilter.DebitorBillFrom | TzInvoiceFrnFilter.InvoiceStatus | TzInvoiceFrnFilter.InvoiceAbsCurrencyFID | TzInvoiceFrnFilter.InvoiceDocNum | TzInvoiceFrnFilter.IsClosed | TzInvoiceFrnFilter.CondensedPaymentMethodFID | TzInvoiceFrnFilter.IsDebtorCollective | TzInvoiceFrnFilter.IsCreditorCollective | TzInvoiceFrnFilter.ReasonForReminder | TzInvoiceFrnFilter.IsAT | TzInvoiceFrnFilter.FiscalYearFID | TzInvoiceFrnFilter.HasDownPayments | TzInvoiceFrnFilter.DownPaymentBalance | TzInvoiceFrnFilter.DownPaymentAmount | TzInvoiceFrnFilter.InvoiceBalance | TzInvoiceFrnFilter.InvoiceBalanceFC | TzInvoiceFrnFilter.InvoiceOpenBalanceFC | TzInvoiceFrnFilter.LinkedForeignCurrencyTransaction | TzInvoiceFrnFilter.InvoiceTotalAmountFC | TzInvoiceFrnFilter.HasRelatedCreditNotes | TzInvoiceFrnFilter.RelatedCreditNotesBalance | TzInvoiceFrnFilter.RelatedCreditNotesAmount | TzInvoiceFrnFilter.DueDateAvailability | TzInvoiceFrnFilter.IsDueDateWarning | TzInvoiceFrnFilter.IsPDFSigned | TzInvoiceFrnFilter.IsEInvoiceReceived | TzInvoiceFrnFilter.EInvoiceStatusFID | TzInvoiceFrnFilter.IsOpen | TzInvoiceFrnFilter.CloseInvoiceDate | TzInvoiceFrnFilter.InPaymentDate | TzInvoiceFrnFilter.PaymentTagFID | TzInvoiceFrnFilter.Schonfrist | TzInvoiceFrnFilter.FreeText1 | TzInvoiceFrnFilter.FreeText2 | TzInvoiceFrnFilter.FreeText3 | TzInvoiceFrnFilter.FreeText4 | TzInvoiceFrnFilter.CustomSelection | TzInvoiceFrnFilter.OriginalInvoiceFID | TzInvoiceFrnFilter.IsRestricted | TzInvoiceFrnFilter.IsWaitForAccept | TzInvoiceFrnFilter.PrimaryFIDFName | TzInvoiceFrnFilter.PrimaryFIDWithOrWthoutDMSFile | TzInvoiceFrnFilter.AccountItInstituteName | TzInvoiceFrnFilter.AccountItNamesForColumnGenerationPreview | TzInvoiceFrnFilter.AccountItFIDsForColumnGenerationPreview | TzInvoiceFrnFilter.PrimaryFIDAccountItError | TzInvoiceFrnFilter.InvoiceFIDsForProofOfSending | TzInvoiceFrnFilter.DebitorIDs | TzInvoiceFrnFilter.PrintDueDate | TzInvoiceFrnFilter.AccountItAmount;
                manager.Criteria.Add(TzInvoiceFilter.InvoiceFID, TzSQLOperator.Equal, invoiceID);
                manager.Criteria.Add(TzInvoiceFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
                manager.SetParam(TzFieldParam.ActiveFYFID, TZ_CI.FiscalYearID);
                error = manager.dbSelect(out invoiceTable);
                if (error != TzCommandError.NONE)
                {
                    return error;
                }
                // The party ID is taken from the stored row, and a copy is kept because the
                // payslip branch later rebuilds the output row from it.
                if (invoiceTable.Rows.Count > 0)
                {
                    TzDataRow invoiceRow = new TzDataRow(invoiceTable.Rows[0]);
                    partyID = invoiceRow[TzInvoiceFilter.PartyFID].IntValue;
                    loadedInvoice = invoiceTable.Copy();
                    manager.Table = TzTable.RecurrentPosting;
                    manager.SelFlt = manager.SelFlt.Empty | TzRecurrentPostingFilter.RecurrentTransactionFID;
                    manager.Criteria.Add(TzRecurrentPostingFilter.ReferenceID, TzSQLOperator.Equal, invoiceID);
                    TzDataTable recurrentPostings;
                    error = manager.dbSelect(out recurrentPostings);
                    if (error != TzCommandError.NONE)
                    {
                        return error;
                    }
                    // Adds an isRecurrentGenerated column only when a referencing recurrent
                    // transaction exists and is found. It is true when that transaction is marked
                    // as last generated.
                    if (recurrentPostings.Rows.Count > 0)
                    {
                        Guid recurrentTransactionID = recurrentPostings.Rows[0][TzRecurrentPostingFilter.RecurrentTransactionFID].GuidValue;
                        manager.Table = TzTable.RecurrentTransaction;
                        manager.SelFlt = manager.SelFlt.Empty;
                        manager.FrnFlt = manager.FrnFlt.Empty | TzRecurrentTransactionFrnFilter.IsLastGenerated;
                        manager.Criteria.Add(TzRecurrentTransactionFilter.RecurrentTransactionFID, TzSQLOperator.Equal, recurrentTransactionID);
                        TzDataTable recurrentTransactions;
                        error = manager.dbSelect(out recurrentTransactions);
                        if (error != TzCommandError.NONE)
                        {
                            return error;
                        }
                        if (recurrentTransactions.Rows.Count > 0)
                        {
                            invoiceTable.Columns.Add(TzInvoiceFrnFilter.IsRecurrentGenerated.ToString(), typeof(bool));
                            invoiceTable.Rows[0]["isRecurrentGenerated"] = recurrentTransactions.Rows[0][TzRecurrentTransactionFrnFilter.IsLastGenerated].BooleanValue;
                        }
                    }
                }
            }
            // E-invoice branch: it resolves the creditor, pay method and accounts for the incoming
            // document and, when input postings exist, turns them into bookable postings with VAT,
            // a rounding line and a generated text.
            if (isEInvoice)
            {
                TzDataTable creditors = null;
                manager.Table = TzTable.CreditorInvoice;
                manager.SelFlt = manager.SelFlt.Empty | TzCreditorFilter.PartyFID | TzCreditorFilter.PayMethodFID | TzCreditorFilter.DefaultAccountFID;
                manager.FrnFlt = manager.FrnFlt.Empty | TzCreditorFrnFilter.PersonTypeFID;
                manager.Criteria.Add(TzCreditorFrnFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
                // With no party yet (-1), the creditor is found through the e-invoice's related
                // invoice ID; otherwise through the party.
                if (dr_Invoice[TzInvoiceFilter.PartyFID].IntValue == -1)
                {
                    manager.Criteria.Add(TzCreditorFilter.InvoiceID, TzSQLOperator.Equal, dr_Invoice[TzInvoiceFrnFilter.RelatedInvoiceFID].StringTrimValue);
                }
                else
                {
                    manager.Criteria.Add(TzCreditorFilter.PartyFID, TzSQLOperator.Equal, dr_Invoice[TzInvoiceFilter.PartyFID].IntValue);
                }
                error = manager.dbSelect(out creditors);
                if (error != TzCommandError.NONE)
                {
                    return error;
                }
                // No matching creditor sets askParty further down, so the client is asked to
                // choose a party.
                if (creditors.Rows.Count > 0)
                {
                    partyID = creditors.Rows[0][TzCreditorFilter.PartyFID].IntValue;
                    int payMethodID = creditors.Rows[0][TzCreditorFilter.PayMethodFID].IntValue;
                    dr_Invoice[TzInvoiceFilter.PartyFID].Value = partyID;
                    // A nonzero condensed payment method type narrows the choice to the party's
                    // pay methods of that type. The first one is used unless several exist and a
                    // more specific match is found.
                    if (dr_Invoice[TzInvoiceFrnFilter.CondensedPaymentMethodFID].IntValue != 0)
                    {
                        TzDataTable partyPayMethods = null;
                        manager.Table = TzTable.PayMethod;
                        manager.SelFlt = manager.SelFlt.Empty | TzPayMethodFilter.PayMethodFID | TzPayMethodFilter.ParticipantNum | TzPayMethodFilter.IBAN;
                        manager.Criteria.Add(TzPayMethodFilter.PartyFID, TzSQLOperator.Equal, partyID);
                        manager.Criteria.Add(TzPayMethodFilter.Type, TzSQLOperator.Equal, dr_Invoice[TzInvoiceFrnFilter.CondensedPaymentMethodFID].IntValue);
                        error = manager.dbSelect(out partyPayMethods);
                        if (error != TzCommandError.NONE)
                        {
                            return error;
                        }
                        if (partyPayMethods.Rows.Count > 0)
                        {
                            payMethodID = partyPayMethods.Rows[0][TzPayMethodFilter.PayMethodFID].IntValue;
                            if (partyPayMethods.Rows.Count > 1)
                            {
                                switch (((TzPaymentType) dr_Invoice[TzInvoiceFrnFilter.CondensedPaymentMethodFID].IntValue))
                                {
                                    case TzPaymentType.cPAYSLIP:
                                        foreach (TzDataRow payMethodRow in partyPayMethods.Rows)
                                        {
                                            string participantNum = payMethodRow[TzPayMethodFilter.ParticipantNum].StringTrimValue;
                                            string payslipReference = dr_Invoice[TzInvoiceFrnFilter.PayslipReference].StringTrimValue;
                                            // Matches the participant number against the payslip
                                            // reference, directly or after right-padding either
                                            // side with '0' to 15 characters. Example: participant
                                            // "0101234" padded becomes "010123400000000", which
                                            // matches a reference written that way.
                                            if ((participantNum == payslipReference) || (participantNum.PadRight(15, '0') == payslipReference) || (participantNum == payslipReference.PadRight(15, '0')))
                                            {
                                                payMethodID = payMethodRow[TzPayMethodFilter.PayMethodFID].IntValue;
                                                break;
                                            }
                                        }
                                        break;

                                    case TzPaymentType.cIBAN:
                                        foreach (TzDataRow payMethodRow in partyPayMethods.Rows)
                                        {
                                            // Several IBAN pay methods: the one whose IBAN equals
                                            // the invoice's party IBAN wins, and without a match
                                            // the first remains.
                                            if (payMethodRow[TzPayMethodFilter.IBAN].StringTrimValue == dr_Invoice[TzInvoiceFrnFilter.PartyIBAN].StringTrimValue)
                                            {
                                                payMethodID = payMethodRow[TzPayMethodFilter.PayMethodFID].IntValue;
                                                break;
                                            }
                                        }
                                        break;
                                }
                            }
                        }
                    }
                    dr_Invoice[TzInvoiceFilter.PayMethodFID].Value = payMethodID;
                    TzDataTable payMethod = null;
                    manager.Table = TzTable.PayMethod;
                    manager.SelFlt = manager.SelFlt.Empty | TzPayMethodFilter.AccountFID;
                    manager.FrnFlt = manager.FrnFlt.Empty | TzPayMethodFrnFilter.AccountCode;
                    manager.Criteria.Add(TzPayMethodFilter.PayMethodFID, TzSQLOperator.Equal, payMethodID);
                    manager.Criteria.Add(TzPayMethodFrnFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
                    error = manager.dbSelect(out payMethod);
                    if (error != TzCommandError.NONE)
                    {
                        return error;
                    }
                    // If the chosen pay method no longer exists for the client, the command
                    // returns cERR_PAYMETHOD_DELETED.
                    if (payMethod.Rows.Count == 0)
                    {
                        return TzCommandError.cERR_PAYMETHOD_DELETED;
                    }
                    TzDataTable parties = null;
                    manager.Table = TzTable.Party;
                    manager.SelFlt = manager.SelFlt.Empty | TzPartyFilter.PartyNum | TzPartyFilter.PersonTypeFID | TzPartyFilter.PartyShortName | TzPartyFilter.PartyName;
                    manager.Criteria.Add(TzPartyFilter.PartyFID, TzSQLOperator.Equal, partyID);
                    error = manager.dbSelect(out parties);
                    if (error != TzCommandError.NONE)
                    {
                        return error;
                    }
                    TzDataTable defaults = null;
                    manager.Table = TzTable.IsDefault;
                    // Reads the client's default rounding, VAT deviation, discount and negative
                    // discount accounts, plus the next creditor invoice number used in the
                    // generated text.
                    manager.SelFlt = manager.SelFlt.Empty | TzIsDefaultFilter.Transaction03XAccountFID | TzIsDefaultFilter.Transaction09XAccountFID | TzIsDefaultFilter.Transaction19XAccountFID | TzIsDefaultFilter.NextCreditorInvoiceNum | TzIsDefaultFilter.Transaction29XAccountFID;
                    manager.FrnFlt = manager.FrnFlt.Empty | TzIsDefaultFrnFilter.JoinFixedStockAccountFID | TzIsDefaultFrnFilter.JoinExpIncAccountFID | TzIsDefaultFrnFilter.JoinExpIncSelfProductionAccountFID | TzIsDefaultFrnFilter.JoinTransaction29XAccountFID;
                    manager.Criteria.Add(TzIsDefaultFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
                    error = manager.dbSelect(out defaults);
                    if (error != TzCommandError.NONE)
                    {
                        return error;
                    }
                    int roundingAccountID = defaults.Rows[0][TzIsDefaultFilter.Transaction03XAccountFID].IntValue;
                    string roundingAccountCode = defaults.Rows[0][TzIsDefaultFrnFilter.JoinFixedStockAccountFID].StringTrimValue;
                    int vatDeviationAccountID = defaults.Rows[0][TzIsDefaultFilter.Transaction09XAccountFID].IntValue;
                    int discountAccountID = defaults.Rows[0][TzIsDefaultFilter.Transaction19XAccountFID].IntValue;
                    int negativeDiscountAccountID = defaults.Rows[0][TzIsDefaultFilter.Transaction29XAccountFID].IntValue;
                    int payMethodAccountID = payMethod.Rows[0][TzPayMethodFilter.AccountFID].IntValue;
                    string payMethodAccountCode = payMethod.Rows[0][TzPayMethodFrnFilter.AccountCode].StringTrimValue;
                    decimal totalAmount = dr_Invoice[TzInvoiceFilter.TotalAmount].DecimalValue;
                    // Postings are built only when the input carries a Posting table, with any row
                    // count.
                    if (TzDataManager.CheckInputValues(TZ_CI, TzTable.Posting, -1, TzFilter.EmptyFilter) == TzCommandError.NONE)
                    {
                        TzDataTable postings = new TzDataTable(TZ_CI.ds_in.Tables["Posting"]);
                        int postingIndex = 1;
                        // An empty posting table produces no derived postings, but it is still
                        // output below.
                        if (postings.Rows.Count > 0)
                        {
                            // Inserts the counter posting at index 0 for the full invoice amount
                            // on the pay method account. Its side is true when the total is
                            // negative. Because it sits at index 0, the loop below starts at 1 and
                            // skips it.
                            TzDataRow posting = postings.NewRow();
                            postings.Rows.Insert(0, posting);
                            posting[TzPostingFilter.Amount].Value = System.Math.Abs(totalAmount);
                            posting[TzPostingFilter.AmountFC].Value = System.Math.Abs(totalAmount);
                            posting[TzPostingFilter.PostingSide].Value = totalAmount < decimal.Zero;
                            posting[TzPostingFilter.AccountFID].Value = payMethodAccountID;
                            posting[TzPostingFrnFilter.AccountCode].Value = payMethodAccountCode;
                            // postingIndex numbers the postings in order; the counter posting gets
                            // 1.
                            posting[TzPostingFilter.PostingTypeIndex].Value = postingIndex++;
                            DataTable accounts = null;
                            manager.Table = TzTable.Account;
                            manager.SelFlt = manager.SelFlt.Empty | TzAccountFilter.Code | TzAccountFilter.AccountFID;
                            manager.FrnFlt = manager.FrnFlt.Empty | TzAccountFrnFilter.VATFID;
                            manager.Criteria.Add(TzAccountFrnFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
                            error = manager.dbSelect(out accounts);
                            if (error != TzCommandError.NONE)
                            {
                                return error;
                            }
                            DataTable vats = null;
                            manager.Table = TzTable.VAT;
                            manager.SelFlt = manager.SelFlt.All;
                            manager.FrnFlt = manager.FrnFlt | TzVATFrnFilter.Rate | TzVATFrnFilter.Quote | TzVATFrnFilter.AccountFID;
                            manager.Criteria.Add(TzVATFrnFilter.VATPeriodFID, TzSQLOperator.Equal, TZ_CI.VatPeriodID);
                            manager.SetParam(TzFieldParam.Language, TZ_CI.VatPeriodID);
                            manager.Criteria.Add(TzVATFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
                            error = manager.dbSelect(out vats);
                            if (error != TzCommandError.NONE)
                            {
                                return error;
                            }
                            // The number of products the creditor party has is used below to flag
                            // lines that found no product mapping.
                            int productCount = 0;
                            manager.Table = TzTable.PartyProduct;
                            manager.Criteria.Add(TzPartyProductFilter.PartyFID, TzSQLOperator.Equal, creditors.Rows[0][TzCreditorFilter.PartyFID].Value);
                            error = manager.dbCount(out productCount);
                            if (error != TzCommandError.NONE)
                            {
                                return error;
                            }
                            decimal postingsTotal = decimal.Zero;
                            // Removing a row and stepping i back keeps the index on the row that
                            // moved into position i, so no row is skipped.
                            for (int i = 1; i < postings.Rows.Count; i++)
                            {
                                posting = postings.Rows[i];
                                EInvoicePostingType postingType = (EInvoicePostingType) posting[TzPostingFrnFilter.InvoicePostingTypeFID].IntValue;
                                // Financial discount article lines and zero-amount lines are
                                // dropped entirely.
                                if (postingType == EInvoicePostingType.cFinDiscArticle)
                                {
                                    postings.Rows.RemoveAt(i);
                                    i--;
                                }
                                else if (posting["amount"].DecimalValue == decimal.Zero)
                                {
                                    postings.Rows.RemoveAt(i);
                                    i--;
                                }
                                else
                                {
                                    posting[TzPostingFilter.PostingTypeIndex].Value = postingIndex++;
                                    // The signed amount is summed before Math.Abs is applied
                                    // below, so the total can be compared with the invoice total
                                    // for rounding.
                                    postingsTotal += posting["amount"].DecimalValue;
                                    TzDataTable partyProducts = null;
                                    manager.Table = TzTable.PartyProduct;
                                    manager.SelFlt = manager.SelFlt.Empty | TzPartyProductFilter.AccountFID;
                                    manager.FrnFlt = manager.FrnFlt.Empty | TzPartyProductFrnFilter.ProductFID;
                                    manager.Criteria.Add(TzPartyProductFilter.PartyFID, TzSQLOperator.Equal, creditors.Rows[0][TzCreditorFilter.PartyFID].Value);
                                    // A product of the creditor party whose code equals the line's
                                    // account code supplies that line's account in the default
                                    // case.
                                    manager.Criteria.Add(TzPartyProductFilter.ProductCode, TzSQLOperator.Equal, posting[TzPostingFrnFilter.AccountCode].Value);
                                    error = manager.dbSelect(out partyProducts);
                                    if (error != TzCommandError.NONE)
                                    {
                                        return error;
                                    }
                                    // The creditor's default account is the fallback for every
                                    // line.
                                    int accountID = creditors.Rows[0][TzCreditorFilter.DefaultAccountFID].IntValue;
                                    switch (postingType)
                                    {
                                        // Discount lines use the discount account when positive
                                        // and the negative discount account otherwise.
                                        case EInvoicePostingType.cDebitDiscount:
                                            if (posting[TzPostingFilter.Amount].DecimalValue > decimal.Zero)
                                            {
                                                accountID = discountAccountID;
                                            }
                                            else
                                            {
                                                accountID = negativeDiscountAccountID;
                                            }
                                            break;

                                        case EInvoicePostingType.cVOTDeviation:
                                            accountID = vatDeviationAccountID;
                                            break;

                                        default:
                                            if (partyProducts.Rows.Count > 0)
                                            {
                                                accountID = partyProducts.Rows[0][TzPartyProductFilter.AccountFID].IntValue;
                                            }
                                            else
                                            {
                                                // Flags a line when no product matched, a default
                                                // account exists and the party has products at all.
                                                // Such a line keeps the default account.
                                                posting[TzPostingFrnFilter.BankAccountIsError].Value = (accountID != -1) && (productCount > 0);
                                            }
                                            break;
                                    }
                                    if (totalAmount > decimal.Zero)
                                    {
                                        posting[TzPostingFilter.PostingSide].Value = posting[TzPostingFilter.Amount].DecimalValue > decimal.Zero;
                                    }
                                    else
                                    {
                                        posting[TzPostingFilter.PostingSide].Value = posting[TzPostingFilter.Amount].DecimalValue < decimal.Zero;
                                    }
                                    // Amounts are stored as absolute values after the sign has
                                    // been turned into the side flag.
                                    posting[TzPostingFilter.Amount].Value = System.Math.Abs(posting[TzPostingFilter.Amount].DecimalValue);
                                    posting[TzPostingFilter.AmountFC].Value = System.Math.Abs(posting[TzPostingFilter.AmountFC].DecimalValue);
                                    // Looks the chosen account up in the client's accounts loaded
                                    // above.
                                    DataRow[] accountRows = accounts.Select("accountID = " + accountID);
                                    if (accountRows.Length != 0)
                                    {
                                        string accountCode = accountRows[0]["code"].ToString();
                                        int vatID = (int) accountRows[0]["vatFID"];
                                        posting[TzPostingFilter.AccountFID].Value = accountID;
                                        posting[TzPostingFrnFilter.AccountCode].Value = accountCode;
                                        // vatFID -1 means the account carries no VAT, and the line
                                        // keeps its plain amount.
                                        if (vatID != -1)
                                        {
                                            DataRow[] vatRows = vats.Select("vatID = " + vatID);
                                            if (vatRows.Length != 0)
                                            {
                                                int vatAccountID = (int) vatRows[0]["accountFID"];
                                                string vatAccountCode = (string) vatRows[0]["code"];
                                                decimal vatRate = (decimal) vatRows[0]["rate"];
                                                decimal vatQuote = (decimal) vatRows[0]["quote"];
                                                // A line VAT rate other than -1 overrides the VAT
                                                // code's rate.
                                                if (posting[TzPostingFilter.VATRate].DecimalValue != -1M)
                                                {
                                                    vatRate = posting[TzPostingFilter.VATRate].DecimalValue;
                                                }
                                                decimal amount = posting[TzPostingFilter.Amount].DecimalValue;
                                                decimal vatAmount = decimal.Zero;
                                                // TzFormat.CalcVATAmount receives the amount, rate,
                                                // quote, a true flag and the session's
                                                // Swiss-rounding setting, and returns the resulting
                                                // amount and VAT amount through the ref arguments;
                                                // both are written to the posting.
                                                TzFormat.CalcVATAmount(amount, vatRate, vatQuote, true, TZ_CI.isVATSwissRounded, ref amount, ref vatAmount);
                                                posting[TzPostingFilter.VATFID].Value = vatID;
                                                posting[TzPostingFilter.VATAccountFID].Value = vatAccountID;
                                                posting[TzPostingFrnFilter.VATAccountCode].Value = vatAccountCode;
                                                posting[TzPostingFilter.VATRate].Value = vatRate;
                                                posting[TzPostingFilter.VATQuote].Value = vatQuote;
                                                posting[TzPostingFilter.TransactionAmountVAT].Value = vatAmount;
                                                posting[TzPostingFilter.Amount].Value = amount;
                                                posting[TzPostingFilter.AmountVAT].Value = vatAmount;
                                                posting[TzPostingFilter.AmountFC].Value = amount;
                                            }
                                        }
                                    }
                                    else if (postingType == EInvoicePostingType.cAccountIt)
                                    {
                                        askAccounts = true;
                                    }
                                    else
                                    {
                                        posting[TzPostingFrnFilter.AccountCode].Value = string.Empty;
                                    }
                                }
                            }
                            // If the line total differs from the invoice total and a rounding
                            // account is configured, the difference goes to a rounding posting.
                            // Example: total 100.00 and lines summing to 99.95 give a difference
                            // of 0.05 with side true.
                            if ((System.Math.Abs(totalAmount) != System.Math.Abs(postingsTotal)) && (roundingAccountID != -1))
                            {
                                decimal difference = System.Math.Abs(totalAmount) - System.Math.Abs(postingsTotal);
                                TzDataRow roundingPosting = postings.NewRow();
                                postings.Rows.Add(roundingPosting);
                                roundingPosting[TzPostingFilter.TransactionTextDefault].Value = TzLocalization.CreateText(510169, "VAT rounding difference", new object[0]);
                                // The rounding posting is numbered with the new row count, which
                                // places it after every other posting.
                                roundingPosting[TzPostingFilter.PostingTypeIndex].Value = postings.Rows.Count;
                                roundingPosting[TzPostingFilter.Amount].Value = System.Math.Abs(difference);
                                roundingPosting[TzPostingFilter.AmountFC].Value = System.Math.Abs(difference);
                                roundingPosting[TzPostingFrnFilter.AccountCode].Value = roundingAccountCode;
                                roundingPosting[TzPostingFilter.AccountFID].Value = roundingAccountID;
                                bool postingSide;
                                if (totalAmount > decimal.Zero)
                                {
                                    postingSide = difference > decimal.Zero;
                                }
                                else
                                {
                                    postingSide = difference < decimal.Zero;
                                }
                                roundingPosting[TzPostingFilter.PostingSide].Value = postingSide;
                                if (posting["amount"].DecimalValue == decimal.Zero)
                                {
                                    postings.Rows.Remove(posting);
                                }
                            }
                            // The fields needed for the invoice text template are collected in a
                            // throwaway single-row table: party, next creditor invoice number,
                            // free number, total and a fixed currency code literal.
                            int nextInvoiceNum = defaults.Rows[0][TzIsDefaultFilter.NextCreditorInvoiceNum].IntValue;
                            DataRow jokerRow = new DataTable {
                                Columns = { { "partyNum", typeof(string) }, { "partyShortName", typeof(string) }, { "partyName", typeof(string) }, { "invoiceNum", typeof(string) }, { "freeInvoiceNum", typeof(string) }, { "currencyCode", typeof(string) }, { "totalAmount", typeof(string) }, { "personRoleFID", typeof(int) }, { "docNum", typeof(string) } }
                            }.NewRow();
                            jokerRow["partyNum"] = parties.Rows[0][TzPartyFilter.PartyNum].IntValue;
                            jokerRow["partyShortName"] = parties.Rows[0][TzPartyFilter.PartyShortName].StringTrimValue;
                            jokerRow["partyName"] = parties.Rows[0][TzPartyFilter.PartyName].StringTrimValue;
                            jokerRow["invoiceNum"] = nextInvoiceNum;
                            jokerRow["freeInvoiceNum"] = dr_Invoice[TzInvoiceFilter.InvoiceFreeNum].StringTrimValue;
                            jokerRow["currencyCode"] = "CHF";
                            jokerRow["totalAmount"] = dr_Invoice[TzInvoiceFilter.TotalAmount].DecimalValue;
                            jokerRow["personRoleFID"] = (int) TzPersonRole.cCREDITOR;
                            jokerRow["docNum"] = 0;
                            DataTable invoiceTexts = null;
                            // Row textIndex 1 of the invoice default texts is the template.
                            // Without it the template is empty and so is the resulting text.
                            error = OnDefaultText.GetTextByType(TZ_CI, TzJokerType.cInvoice, ref invoiceTexts, -1);
                            if (error != TzCommandError.NONE)
                            {
                                return error;
                            }
                            string textTemplate = string.Empty;
                            DataRow[] textRows = invoiceTexts.Select("textIndex = 1");
                            if (textRows.Length != 0)
                            {
                                textTemplate = textRows[0]["text"].ToString();
                            }
                            // The joker-resolved text becomes both the invoice text and the
                            // default text of the counter posting at index 0.
                            string invoiceText = TzJokerManager.GetString(textTemplate, typeof(TzInvoiceJokers), jokerRow);
                            dr_Invoice[TzInvoiceFilter.InvoiceText].Value = invoiceText;
                            postings.Rows[0][TzPostingFilter.TransactionTextDefault].Value = invoiceText;
                        }
                        TZ_CI.AddOutTable(postings);
                    }
                }
                else
                {
                    askParty = true;
                }
                // The output table is rebuilt from dr_Invoice, which now carries the resolved
                // party, pay method and text.
                invoiceTable = dr_Invoice.ExportToDataTable();
            }
            // Loads the party's pay methods for the invoice's role, ordered by code and with bank
            // details, whenever a party is known.
            if ((partyID != -1) && (payMethods == null))
            {
                manager.Table = TzTable.PayMethod;
                manager.SelFlt = manager.SelFlt.All;
                manager.FrnFlt = TzFilter.EmptyFilter | TzPayMethodFrnFilter.AccountCode | TzPayMethodFrnFilter.AccountName | TzPayMethodFrnFilter.AccountCurrencyFID | TzPayMethodFrnFilter.CurrencyCode | TzPayMethodFrnFilter.BankZipCode | TzPayMethodFrnFilter.BankCountry | TzPayMethodFrnFilter.BankName | TzPayMethodFrnFilter.BankLocation | TzPayMethodFrnFilter.BankBIC;
                manager.Criteria.Add(TzPayMethodFrnFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
                manager.Criteria.Add(TzPayMethodFilter.PartyFID, TzSQLOperator.Equal, partyID);
                manager.Criteria.Add(TzPayMethodFilter.PersonRoleFID, TzSQLOperator.Equal, (int) personRole);
                manager.Order.Add(TzPayMethodFilter.Code);
                manager.SetParam(TzFieldParam.ActiveFYFID, TZ_CI.FiscalYearID);
                manager.SetParam(TzFieldParam.BankLanguageFID, TZ_CI.LocLanguageID);
                error = manager.dbSelect(out payMethods);
                if (error != TzCommandError.NONE)
                {
                    return error;
                }
            }
            // Payslip branch: it parses the original payslip code, finds creditor pay methods by
            // its participant numbers, and then either adjusts the stored invoice or builds a new
            // invoice row from the code's amount and currency.
            if (isFromPayslip)
            {
                ESRNumber esrNumber = null;
                try
                {
                    esrNumber = new ESRNumber(originalPayslipCode);
                }
                catch (ESRException ex)
                {
                    // A code that cannot be parsed ends the command with the parser's own error
                    // code.
                    return ex.CommandError;
                }
                int esrCurrencyID = -1;
                manager.Table = TzTable.Currency;
                manager.SelFlt = manager.SelFlt.Empty | TzCurrencyFilter.CurrencyFID | TzCurrencyFilter.Rate;
                manager.Criteria.Add(TzCurrencyFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
                manager.Criteria.Add(TzCurrencyFilter.Code, TzSQLOperator.Equal, esrNumber.CurrencyCode);
                DataTable currencies = null;
                error = manager.dbSelect(out currencies);
                if (error != TzCommandError.NONE)
                {
                    return error;
                }
                // If no client currency has the code's currency code, esrCurrencyID stays -1 and
                // no currency filter is applied below.
                if (currencies.Rows.Count > 0)
                {
                    esrCurrencyID = (int) currencies.Rows[0]["currencyID"];
                }
                bool payMethodFound = false;
                // The unique participant number is tried first; the plain participant number is
                // used only if that finds nothing.
                if (esrNumber.UniquePartyNum != string.Empty)
                {
                    manager.Table = TzTable.PayMethod;
                    manager.SelFlt = manager.SelFlt.All;
                    manager.FrnFlt = TzFilter.EmptyFilter | TzPayMethodFrnFilter.AccountCode | TzPayMethodFrnFilter.AccountName | TzPayMethodFrnFilter.AccountCurrencyFID | TzPayMethodFrnFilter.CurrencyCode | TzPayMethodFrnFilter.BankZipCode | TzPayMethodFrnFilter.BankCountry | TzPayMethodFrnFilter.BankName | TzPayMethodFrnFilter.BankLocation | TzPayMethodFrnFilter.BankBIC;
                    if (esrCurrencyID != -1)
                    {
                        manager.Criteria.Add(TzPayMethodFrnFilter.AccountCurrencyFID, TzSQLOperator.Equal, esrCurrencyID);
                    }
                    manager.Criteria.Add(TzPayMethodFilter.PersonRoleFID, TzSQLOperator.Equal, (int) TzPersonRole.cCREDITOR);
                    manager.Criteria.Add(TzPayMethodFilter.ParticipantNum, TzSQLOperator.Equal, esrNumber.UniquePartyNum);
                    // currencyID comes from the invoice row. -1 means no currency criterion.
                    if (currencyID != -1)
                    {
                        manager.Criteria.Add(TzPayMethodFrnFilter.CurrencyFID, TzSQLOperator.Equal, currencyID);
                    }
                    manager.Criteria.Add(TzPayMethodFrnFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
                    manager.Order.Add(TzPayMethodFilter.Code);
                    manager.SetParam(TzFieldParam.BankLanguageFID, TZ_CI.LocLanguageID);
                    manager.SetParam(TzFieldParam.ActiveFYFID, TZ_CI.FiscalYearID);
                    DataTable uniquePartyPayMethods;
                    error = manager.dbSelect(out uniquePartyPayMethods);
                    if (error != TzCommandError.NONE)
                    {
                        return error;
                    }
                    if (uniquePartyPayMethods.Rows.Count > 0)
                    {
                        payMethods = uniquePartyPayMethods;
                        payMethodFound = true;
                    }
                }
                if ((esrNumber.PartyNum != string.Empty) && !payMethodFound)
                {
                    manager.Table = TzTable.PayMethod;
                    manager.SelFlt = manager.SelFlt.All;
                    manager.FrnFlt = TzFilter.EmptyFilter | TzPayMethodFrnFilter.AccountCode | TzPayMethodFrnFilter.AccountName | TzPayMethodFrnFilter.AccountCurrencyFID | TzPayMethodFrnFilter.CurrencyCode | TzPayMethodFrnFilter.BankZipCode | TzPayMethodFrnFilter.BankCountry | TzPayMethodFrnFilter.BankName | TzPayMethodFrnFilter.BankLocation | TzPayMethodFrnFilter.BankBIC;
                    if (esrCurrencyID != -1)
                    {
                        manager.Criteria.Add(TzPayMethodFrnFilter.AccountCurrencyFID, TzSQLOperator.Equal, esrCurrencyID);
                    }
                    manager.Criteria.Add(TzPayMethodFilter.PersonRoleFID, TzSQLOperator.Equal, (int) TzPersonRole.cCREDITOR);
                    manager.Criteria.Add(TzPayMethodFilter.ParticipantNum, TzSQLOperator.Equal, esrNumber.PartyNum);
                    if (currencyID != -1)
                    {
                        manager.Criteria.Add(TzPayMethodFrnFilter.CurrencyFID, TzSQLOperator.Equal, currencyID);
                    }
                    manager.Criteria.Add(TzPayMethodFrnFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
                    manager.Order.Add(TzPayMethodFilter.Code);
                    manager.SetParam(TzFieldParam.BankLanguageFID, TZ_CI.LocLanguageID);
                    manager.SetParam(TzFieldParam.ActiveFYFID, TZ_CI.FiscalYearID);
                    DataTable partyPayMethods;
                    error = manager.dbSelect(out partyPayMethods);
                    if (error != TzCommandError.NONE)
                    {
                        return error;
                    }
                    if (partyPayMethods.Rows.Count > 0)
                    {
                        payMethods = partyPayMethods;
                        payMethodFound = true;
                    }
                }
                // An empty pay method table replaces null, so the later steps always have a table.
                if (payMethods == null)
                {
                    payMethods = new TzDataTable(TzTable.PayMethod).Export();
                }
                // Stored invoice: its reloaded row replaces the output row and receives the
                // reference number as its payslip code.
                if (loadedInvoice != null)
                {
                    invoiceTable.Rows.Clear();
                    invoiceTable.ImportRow(loadedInvoice.Rows[0]);
                    invoiceTable.Rows[0]["payslipCode"] = esrNumber.ReferenceNum;
                    if (esrNumber.Amount != string.Empty)
                    {
                        decimal loadedTotal = (decimal) loadedInvoice.Rows[0]["totalAmount"];
                        decimal loadedTotalFC = (decimal) loadedInvoice.Rows[0]["totalAmountFC"];
                        // The total is compared with the amount in the code, using the base total
                        // when both totals are equal and the foreign total otherwise. On a
                        // mismatch the paid part is kept. Example: total 200 and balance 50 means
                        // 150 paid; a code amount of 180 gives balance 180 - 150 = 30 and total
                        // 180.
                        if (((esrNumber.DecimalAmount != loadedTotal) && (loadedTotal == loadedTotalFC)) || ((esrNumber.DecimalAmount != loadedTotalFC) && (loadedTotal != loadedTotalFC)))
                        {
                            invoiceTable.Rows[0]["balance"] = esrNumber.DecimalAmount - ((decimal) invoiceTable.Rows[0]["totalAmount"] - (decimal) invoiceTable.Rows[0]["balance"]);
                            invoiceTable.Rows[0]["balanceFC"] = esrNumber.DecimalAmount - ((decimal) invoiceTable.Rows[0]["totalAmountFC"] - (decimal) invoiceTable.Rows[0]["balanceFC"]);
                            invoiceTable.Rows[0]["totalAmount"] = esrNumber.DecimalAmount;
                            invoiceTable.Rows[0]["totalAmountFC"] = esrNumber.DecimalAmount;
                        }
                    }
                    // The stored invoice's party must own one of the found pay methods. That pay
                    // method is assigned; if none matches, the command returns
                    // cERR_PAYSLIP_PARTY_MISMATCH.
                    if ((payMethods != null) && (payMethods.Rows.Count > 0))
                    {
                        bool partyMismatch = true;
                        foreach (DataRow payMethodRow in payMethods.Rows)
                        {
                            if ((int) loadedInvoice.Rows[0]["partyFID"] == (int) payMethodRow["partyFID"])
                            {
                                invoiceTable.Rows[0]["payMethodFID"] = (int) payMethodRow["payMethodID"];
                                partyMismatch = false;
                                break;
                            }
                        }
                        if (partyMismatch)
                        {
                            return TzCommandError.cERR_PAYSLIP_PARTY_MISMATCH;
                        }
                    }
                }
                else
                {
                    // New invoice: builds a table from the input cells that differ from their
                    // defaults, then makes sure every column written below exists.
                    invoiceTable = new DataTable("Invoice");
                    invoiceTable.Rows.Add(invoiceTable.NewRow());
                    foreach (TzDataCell cell in dr_Invoice.Cells)
                    {
                        if (!cell.IsDefValue)
                        {
                            if (!invoiceTable.Columns.Contains(cell.Name))
                            {
                                invoiceTable.Columns.Add(cell.Name, cell.Type);
                            }
                            invoiceTable.Rows[0][cell.Name] = cell.Value;
                        }
                    }
                    if (!invoiceTable.Columns.Contains("invoiceID"))
                    {
                        invoiceTable.Columns.Add("invoiceID", typeof(Guid));
                    }
                    if (!invoiceTable.Columns.Contains("totalAmount"))
                    {
                        invoiceTable.Columns.Add("totalAmount", typeof(decimal));
                    }
                    if (!invoiceTable.Columns.Contains("totalAmountFC"))
                    {
                        invoiceTable.Columns.Add("totalAmountFC", typeof(decimal));
                    }
                    if (!invoiceTable.Columns.Contains("originalPayslipCode"))
                    {
                        invoiceTable.Columns.Add("originalPayslipCode", typeof(string));
                    }
                    if (!invoiceTable.Columns.Contains("payslipCode"))
                    {
                        invoiceTable.Columns.Add("payslipCode", typeof(string));
                    }
                    if (!invoiceTable.Columns.Contains("personRoleFID"))
                    {
                        invoiceTable.Columns.Add("personRoleFID", typeof(int));
                    }
                    if (!invoiceTable.Columns.Contains("balance"))
                    {
                        invoiceTable.Columns.Add("balance", typeof(decimal));
                    }
                    if (!invoiceTable.Columns.Contains("balanceFC"))
                    {
                        invoiceTable.Columns.Add("balanceFC", typeof(decimal));
                    }
                    if (!invoiceTable.Columns.Contains("currencyFID"))
                    {
                        invoiceTable.Columns.Add("currencyFID", typeof(int));
                    }
                    if (!invoiceTable.Columns.Contains("partyFID"))
                    {
                        invoiceTable.Columns.Add("partyFID", typeof(int));
                    }
                    // Both currency totals and balances start at the amount from the code; the
                    // role is creditor.
                    invoiceTable.Rows[0]["totalAmount"] = esrNumber.DecimalAmount;
                    invoiceTable.Rows[0]["totalAmountFC"] = esrNumber.DecimalAmount;
                    invoiceTable.Rows[0]["balance"] = esrNumber.DecimalAmount;
                    invoiceTable.Rows[0]["balanceFC"] = esrNumber.DecimalAmount;
                    invoiceTable.Rows[0]["originalPayslipCode"] = originalPayslipCode;
                    invoiceTable.Rows[0]["payslipCode"] = esrNumber.ReferenceNum;
                    invoiceTable.Rows[0]["personRoleFID"] = (int) TzPersonRole.cCREDITOR;
                    invoiceTable.Rows[0]["invoiceID"] = invoiceID;
                    invoiceTable.Rows[0]["currencyFID"] = esrCurrencyID;
                    invoiceTable.Rows[0]["partyFID"] = partyID;
                    if (esrCurrencyID != -1)
                    {
                        DataTable clientDefaults = null;
                        manager.Table = TzTable.IsDefault;
                        manager.SelFlt = manager.SelFlt.Empty | TzIsDefaultFilter.IsDefaultCurrencyFID;
                        manager.Criteria.Add(TzIsDefaultFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
                        error = manager.dbSelect(out clientDefaults);
                        if (error != TzCommandError.NONE)
                        {
                            return error;
                        }
                        // For a currency other than the client's default, the base total and
                        // balance are converted with the currency's rate while the foreign values
                        // stay unchanged. Example: 100 at rate 0.95 gives 95.
                        if (esrCurrencyID != (int) clientDefaults.Rows[0]["isDefaultCurrencyFID"])
                        {
                            invoiceTable.Rows[0]["totalAmount"] = esrNumber.DecimalAmount * (decimal) currencies.Rows[0]["rate"];
                            invoiceTable.Rows[0]["balance"] = esrNumber.DecimalAmount * (decimal) currencies.Rows[0]["rate"];
                        }
                    }
                    // Exactly one matching pay method also fixes the invoice's pay method and
                    // party.
                    if ((payMethods != null) && (payMethods.Rows.Count == 1))
                    {
                        if (!invoiceTable.Columns.Contains("payMethodFID"))
                        {
                            invoiceTable.Columns.Add("payMethodFID", typeof(int));
                        }
                        invoiceTable.Rows[0]["payMethodFID"] = payMethods.Rows[0]["payMethodID"];
                        invoiceTable.Rows[0]["partyFID"] = payMethods.Rows[0]["partyFID"];
                    }
                }
                // Reloads all creditor pay methods of every party involved, and marks which ones
                // the payslip found (isWished) and which belong to the found or invoice party
                // (isGenerated).
                if (payMethods != null)
                {
                    List<int> wishedPayMethodIDs = new List<int>();
                    List<int> payMethodPartyIDs = new List<int>();
                    foreach (DataRow payMethodRow in payMethods.Rows)
                    {
                        int payMethodID = (int) payMethodRow["payMethodID"];
                        int payMethodPartyID = (int) payMethodRow["partyFID"];
                        wishedPayMethodIDs.Add(payMethodID);
                        if (!payMethodPartyIDs.Contains(payMethodPartyID))
                        {
                            payMethodPartyIDs.Add(payMethodPartyID);
                        }
                    }
                    if (partyID != -1)
                    {
                        // The invoice party is added even when it is already in the list.
                        payMethodPartyIDs.Add(partyID);
                    }
                    manager.Table = TzTable.PayMethod;
                    manager.SelFlt = manager.SelFlt.All;
                    manager.FrnFlt = TzFilter.EmptyFilter | TzPayMethodFrnFilter.AccountCode | TzPayMethodFrnFilter.AccountName | TzPayMethodFrnFilter.AccountCurrencyFID | TzPayMethodFrnFilter.CurrencyCode | TzPayMethodFrnFilter.BankZipCode | TzPayMethodFrnFilter.BankCountry | TzPayMethodFrnFilter.BankName | TzPayMethodFrnFilter.BankLocation | TzPayMethodFrnFilter.BankBIC;
                    manager.Criteria.Add(TzPayMethodFilter.PersonRoleFID, TzSQLOperator.Equal, (int) TzPersonRole.cCREDITOR);
                    manager.Criteria.Add(TzPayMethodFrnFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
                    manager.Criteria.Add(TzPayMethodFilter.PartyFID, TzSQLOperator.Like, payMethodPartyIDs);
                    manager.Order.Add(TzPayMethodFilter.PartyFID);
                    // Ordered by party, then payment method kind in descending order, then code.
                    manager.Order.Add(TzPayMethodFrnFilter.PaymentMethodKind, SortOrder.Descending);
                    manager.Order.Add(TzPayMethodFilter.Code);
                    manager.SetParam(TzFieldParam.BankLanguageFID, TZ_CI.LocLanguageID);
                    manager.SetParam(TzFieldParam.ActiveFYFID, TZ_CI.FiscalYearID);
                    error = manager.dbSelect(out payMethods);
                    if (error != TzCommandError.NONE)
                    {
                        return error;
                    }
                    string wishedColumn = TzAttributProvider.GetShortName(TzPayMethodFrnFilter.IsWishedInvoicePayMethod);
                    string generatedColumn = TzAttributProvider.GetShortName(TzPayMethodFrnFilter.IsInvoicePayMethod);
                    payMethods.Columns.Add(wishedColumn, typeof(bool));
                    payMethods.Columns.Add(generatedColumn, typeof(bool));
                    foreach (DataRow payMethodRow in payMethods.Rows)
                    {
                        int payMethodID = (int) payMethodRow["payMethodID"];
                        payMethodRow["isWished"] = wishedPayMethodIDs.Contains(payMethodID);
                        payMethodRow["isGenerated"] = wishedPayMethodIDs.Contains(payMethodID) || ((int) payMethodRow["partyFID"] == partyID);
                    }
                }
            }
            // The text type is credit note when the input transaction's editor type is either
            // credit note editor; otherwise it is invoice.
            TzJokerType jokerType = TzJokerType.cInvoice;
            if (TzDataManager.CheckInputValues(TZ_CI, TzTable.Transaction, 1, TzFilter.EmptyFilter | TzTransactionFrnFilter.TransactionEditorTypeFID) == TzCommandError.NONE)
            {
                TzTransactionEditorType editorType = (TzTransactionEditorType) (int) TZ_CI.GetDataTableIn(TzTable.Transaction).Rows[0]["transactionEditorTypeFID"];
                jokerType = ((editorType == TzTransactionEditorType.cCreditNoteDebitor) || (editorType == TzTransactionEditorType.cCreditNoteCreditor)) ? TzJokerType.cCreditNote : TzJokerType.cInvoice;
            }
            DataTable defaultTexts = null;
            error = OnDefaultText.GetTextByType(TZ_CI, jokerType, ref defaultTexts, -1);
            if (error != TzCommandError.NONE)
            {
                return error;
            }
            // Builds a transaction row for the invoice, sharing its Guid and date, and fills it
            // through OnAT.GetTransaction.
            TzDataRow transactionRow = new TzDataRow(TzTable.Transaction);
            transactionRow.Guid = dr_Invoice.Guid;
            transactionRow[TzTransactionFilter.TransactionSetID].Value = 0;
            transactionRow[TzTransactionFilter.TransactionDate].Value = dr_Invoice[TzInvoiceFilter.InvoiceDate].Value;
            transactionRow[TzTransactionFilter.TransactionType].Value = TzTransactionType.cINVOICE;
            error = OnAT.GetTransaction(TZ_CI, transactionRow);
            if (error != TzCommandError.NONE)
            {
                return error;
            }
            // A missing payTermFID column is added as -1, so the cast below always finds an int.
            if ((invoiceTable.Rows.Count > 0) && !invoiceTable.Columns.Contains("payTermFID"))
            {
                invoiceTable.Columns.Add("payTermFID", typeof(int));
                invoiceTable.Rows[0]["payTermFID"] = -1;
            }
            // With no pay term but a known party, the party's creditor record supplies the pay
            // term, if one exists.
            if ((invoiceTable.Rows.Count > 0) && (((int) invoiceTable.Rows[0]["payTermFID"]) == -1) && (((int) invoiceTable.Rows[0]["partyFID"]) != -1))
            {
                int invoicePartyID = (int) invoiceTable.Rows[0]["partyFID"];
                manager.Table = TzTable.CreditorInvoice;
                manager.SelFlt = manager.SelFlt.Empty | TzCreditorFilter.PayTermFID;
                manager.Criteria.Add(TzCreditorFilter.PartyFID, TzSQLOperator.Equal, invoicePartyID);
                TzDataTable partyPayTerms = null;
                error = manager.dbSelect(out partyPayTerms);
                if (error != TzCommandError.NONE)
                {
                    return error;
                }
                if (partyPayTerms.Rows.Count > 0)
                {
                    invoiceTable.Rows[0]["payTermFID"] = partyPayTerms.Rows[0]["payTermFID"].IntValue;
                }
            }
            // The flag columns (isGenerated, askParty, askAccounts, isEInvoice, isCreatedFromDMS,
            // additionalText) are added only when they apply, so callers must treat a missing
            // column as false or empty.
            if (isFromPayslip)
            {
                if (!invoiceTable.Columns.Contains("isGenerated"))
                {
                    invoiceTable.Columns.Add("isGenerated", typeof(bool));
                }
                invoiceTable.Rows[0]["isGenerated"] = true;
            }
            if (askParty)
            {
                if (!invoiceTable.Columns.Contains("askParty"))
                {
                    invoiceTable.Columns.Add("askParty", typeof(bool));
                }
                invoiceTable.Rows[0]["askParty"] = true;
            }
            if (askAccounts)
            {
                if (!invoiceTable.Columns.Contains("askAccounts"))
                {
                    invoiceTable.Columns.Add("askAccounts", typeof(bool));
                }
                invoiceTable.Rows[0]["askAccounts"] = true;
            }
            if (isEInvoice)
            {
                if (!invoiceTable.Columns.Contains("isEInvoice"))
                {
                    invoiceTable.Columns.Add("isEInvoice", typeof(bool));
                }
                invoiceTable.Rows[0]["isEInvoice"] = true;
            }
            if (isCreatedFromDMS)
            {
                if (!invoiceTable.Columns.Contains("isCreatedFromDMS"))
                {
                    invoiceTable.Columns.Add("isCreatedFromDMS", typeof(bool));
                }
                invoiceTable.Rows[0]["isCreatedFromDMS"] = true;
            }
            if (!string.IsNullOrWhiteSpace(additionalText))
            {
                if (!invoiceTable.Columns.Contains("additionalText"))
                {
                    invoiceTable.Columns.Add("additionalText", typeof(string));
                }
                invoiceTable.Rows[0]["additionalText"] = additionalText;
            }
            // The invoice, its pay methods and the default texts are output last, after any tables
            // added earlier.
            TZ_CI.AddOutTable(invoiceTable, null, true);
            if (payMethods != null)
            {
                TZ_CI.AddOutTable(payMethods, null, true);
            }
            TZ_CI.AddOutTable(defaultTexts, null, true);
            return TzCommandError.NONE;
        }

        /// <summary>
        /// Deletes one invoice: it first deletes its transaction through OnAT, then its recurrent
        /// setup and DMS link, then marks the invoice deleted or removes it, removes its reminder
        /// details and empty reminders, and finally rolls back the next invoice number when this
        /// was the last one issued. With withWarning set, a recurrent link stops it with a warning
        /// code.
        /// </summary>
        internal static TzCommandError DeleteInvoiceByID(TzNetClient TZ_CI, int clientID, Guid guidInvoiceID, bool deletePhysically = false, bool withWarning = false)
        {
            // The transaction is deleted under the invoice's Guid, since invoice and transaction
            // share the ID. This happens before the invoice itself is even looked up.
            TzCommandError error = OnAT.DeleteTransactionByID(TZ_CI, clientID, guidInvoiceID, deletePhysically);
            if (error != TzCommandError.NONE)
            {
                return error;
            }
            TzDBManager manager = new TzDBManager(TZ_CI, false);
            TzDataTable table = null;
            manager.Table = TzTable.Invoice;
            manager.SelFlt = manager.SelFlt.All;
            manager.FrnFlt = manager.FrnFlt.Empty;
            manager.Criteria.Add(TzInvoiceFilter.InvoiceFID, TzSQLOperator.Equal, guidInvoiceID);
            manager.Criteria.Add(TzInvoiceFilter.ClientFID, TzSQLOperator.Equal, clientID);
            error = manager.dbSelect(out table);
            // If no invoice row exists, error is still NONE, so the method reports success once
            // the transaction deletion is done.
            if ((error != TzCommandError.NONE) || (table.Rows.Count == 0))
            {
                return error;
            }
            DataTable settingsTable = TZ_CI.ds_in.Tables["Settings"];
            // The delLinkedDoc setting is three-state: a missing column gives null, which refuses
            // deletion while a linked document exists; true deletes the document; false calls
            // LinkTransactionDocument with its boolean argument set to true.
            bool? deleteLinkedDocument = ((settingsTable != null) && settingsTable.Columns.Contains("delLinkedDoc")) ? (bool?) settingsTable.Rows[0]["delLinkedDoc"] : null;
            TzDataRow row = table.Rows[0];
            bool isDeleted = row[TzInvoiceFilter.IsDeleted].BooleanValue;
            bool isCreatedFromDMS = row[TzInvoiceFilter.IsCreatedFromDMS].BooleanValue;
            int invoiceNum = row[TzInvoiceFilter.InvoiceNum].IntValue;
            TzPersonRole personRole = (TzPersonRole) row[TzInvoiceFilter.PersonRoleFID].IntValue;
            manager.Table = TzTable.RecurrentPosting;
            manager.SelFlt = manager.SelFlt.Empty | TzRecurrentPostingFilter.RecurrentTransactionFID;
            manager.Criteria.Add(TzRecurrentPostingFilter.ReferenceID, TzSQLOperator.Equal, guidInvoiceID);
            DataTable recurrentPostings = null;
            error = manager.dbSelectDistinct(out recurrentPostings);
            if (error != TzCommandError.NONE)
            {
                return error;
            }
            // A recurrent link stops the deletion with a warning when warnings are on; otherwise
            // the recurrent postings, transactions and links of every referenced recurrent
            // transaction are deleted.
            if (recurrentPostings.Rows.Count > 0)
            {
                if (withWarning)
                {
                    return TzCommandError.cERR_DOCUMENT_RECTRANS_DELETE_INVOICE_WARNING;
                }
                manager.Table = TzTable.RecurrentPosting;
                manager.Criteria.Add(TzRecurrentPostingFilter.RecurrentTransactionFID, TzSQLOperator.Like, SQLTransaction.TableColumnToArray(recurrentPostings, TzRecurrentPostingFilter.RecurrentTransactionFID));
                error = manager.dbDelete();
                if (error != TzCommandError.NONE)
                {
                    return error;
                }
                manager.Table = TzTable.RecurrentTransaction;
                manager.Criteria.Add(TzRecurrentTransactionFilter.RecurrentTransactionFID, TzSQLOperator.Like, SQLTransaction.TableColumnToArray(recurrentPostings, TzRecurrentPostingFilter.RecurrentTransactionFID));
                error = manager.dbDelete();
                if (error != TzCommandError.NONE)
                {
                    return error;
                }
                manager.Table = TzTable.RecurrentTransactionLink;
                manager.Criteria.Add(TzRecurrentTransactionLinkFilter.RecurrentTransactionFID, TzSQLOperator.Like, SQLTransaction.TableColumnToArray(recurrentPostings, TzRecurrentPostingFilter.RecurrentTransactionFID));
                error = manager.dbDelete();
                if (error != TzCommandError.NONE)
                {
                    return error;
                }
            }
            // The DMS document handling runs only for DMS-created invoices that are not deleted
            // yet.
            if (isCreatedFromDMS && !isDeleted)
            {
                bool exist;
                error = OnTransactionFileManager.IsLinkedDocumentExists(TZ_CI, guidInvoiceID, guidInvoiceID, out exist);
                if (error != TzCommandError.NONE)
                {
                    return error;
                }
                if (!deleteLinkedDocument.HasValue)
                {
                    if (exist)
                    {
                        return TzCommandError.cERR_DOCUMENT_INVOICE_DELETION;
                    }
                }
                else if (exist)
                {
                    if (deleteLinkedDocument.Value)
                    {
                        error = OnTransactionFileManager.DeleteLinkedDocument(TZ_CI, guidInvoiceID, guidInvoiceID);
                    }
                    else
                    {
                        error = OnTransactionFileManager.LinkTransactionDocument(TZ_CI, guidInvoiceID, guidInvoiceID, true, null, null);
                    }
                    if (error != TzCommandError.NONE)
                    {
                        return error;
                    }
                }
            }
            // bllDeleteInvoice always passes false, so the invoice is normally only flagged
            // deleted, with the user and time of the change recorded.
            if (deletePhysically)
            {
                manager.Table = TzTable.Invoice;
                manager.Criteria.Add(TzInvoiceFilter.InvoiceFID, TzSQLOperator.Equal, guidInvoiceID);
                error = manager.dbDelete();
                if (error != TzCommandError.NONE)
                {
                    return error;
                }
            }
            else
            {
                manager.Table = TzTable.Invoice;
                manager.DataRow[TzInvoiceFilter.IsDeleted].Value = true;
                manager.DataRow[TzInvoiceFilter.MutatorFID].Value = TZ_CI.UserID;
                manager.DataRow[TzInvoiceFilter.MutationDate].Value = System.DateTime.Now;
                manager.UpdFlt = manager.UpdFlt.Empty | TzInvoiceFilter.IsDeleted | TzInvoiceFilter.MutatorFID | TzInvoiceFilter.MutationDate;
                manager.Criteria.Add(TzInvoiceFilter.InvoiceFID, TzSQLOperator.Equal, guidInvoiceID);
                error = manager.dbUpdate();
                if (error != TzCommandError.NONE)
                {
                    return error;
                }
            }
            DataTable reminderDetails = null;
            manager.Table = TzTable.ReminderDetail;
            manager.SelFlt = manager.SelFlt.All;
            manager.Criteria.Add(TzReminderDetailFilter.InvoiceFID, TzSQLOperator.Equal, guidInvoiceID);
            error = manager.dbSelect(out reminderDetails);
            if (error != TzCommandError.NONE)
            {
                return error;
            }
            // Each reminder is processed once even if several detail rows tie it to this invoice.
            // The invoice's details for that reminder are deleted, and the reminder is deleted
            // once it has no details left.
            Hashtable hashtable = new Hashtable();
            foreach (DataRow detailRow in reminderDetails.Rows)
            {
                if (!hashtable.ContainsKey((Guid) detailRow["reminderFID"]))
                {
                    hashtable.Add((Guid) detailRow["reminderFID"], detailRow);
                    manager.Reset();
                    manager.Table = TzTable.ReminderDetail;
                    manager.Criteria.Add(TzReminderDetailFilter.InvoiceFID, TzSQLOperator.Equal, guidInvoiceID);
                    manager.Criteria.Add(TzReminderDetailFilter.ReminderFID, TzSQLOperator.Equal, (Guid) detailRow["reminderFID"]);
                    error = manager.dbDelete();
                    if (error != TzCommandError.NONE)
                    {
                        return error;
                    }
                    DataTable remainingDetails = null;
                    manager.Reset();
                    manager.Table = TzTable.ReminderDetail;
                    manager.SelFlt = manager.SelFlt.All;
                    manager.Criteria.Add(TzReminderDetailFilter.ReminderFID, TzSQLOperator.Equal, (Guid) detailRow["reminderFID"]);
                    error = manager.dbSelect(out remainingDetails);
                    if (error != TzCommandError.NONE)
                    {
                        return error;
                    }
                    if (remainingDetails.Rows.Count == 0)
                    {
                        manager.Reset();
                        manager.Table = TzTable.Reminder;
                        manager.Criteria.Add(TzReminderFilter.ReminderFID, TzSQLOperator.Equal, (Guid) detailRow["reminderFID"]);
                        error = manager.dbDelete();
                        if (error != TzCommandError.NONE)
                        {
                            return error;
                        }
                    }
                }
            }
            // An invoice that was already deleted does not touch the counter again.
            if (!isDeleted)
            {
                // The counter moves back only if it still equals this number plus one. Example:
                // deleting 57 while the next number is 58 sets it to 57; with the next number at
                // 60 nothing changes.
                int nextInvoiceNum = invoiceNum + 1;
                manager.Table = TzTable.IsDefault;
                manager.SelFlt = manager.SelFlt.Empty | TzIsDefaultFilter.IsDefaultFID;
                manager.Criteria.Add(TzIsDefaultFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
                if (personRole == TzPersonRole.cDEBITOR)
                {
                    manager.SelFlt = manager.SelFlt | TzIsDefaultFilter.NextDebitorInvoiceNum;
                    manager.Criteria.Add(TzIsDefaultFilter.NextDebitorInvoiceNum, TzSQLOperator.Equal, nextInvoiceNum);
                }
                else
                {
                    manager.SelFlt = manager.SelFlt | TzIsDefaultFilter.NextCreditorInvoiceNum;
                    manager.Criteria.Add(TzIsDefaultFilter.NextCreditorInvoiceNum, TzSQLOperator.Equal, nextInvoiceNum);
                }
                TzDataTable defaults = null;
                error = manager.dbSelect(out defaults);
                if (error != TzCommandError.NONE)
                {
                    return error;
                }
                if (defaults.Rows.Count > 0)
                {
                    int id = defaults.Rows[0].ID;
                    manager.Table = TzTable.IsDefault;
                    if (personRole == TzPersonRole.cDEBITOR)
                    {
                        manager.UpdFlt = manager.UpdFlt.Empty | TzIsDefaultFilter.NextDebitorInvoiceNum;
                        manager.DataRow[TzIsDefaultFilter.NextDebitorInvoiceNum].Value = invoiceNum;
                    }
                    else
                    {
                        manager.UpdFlt = manager.UpdFlt.Empty | TzIsDefaultFilter.NextCreditorInvoiceNum;
                        manager.DataRow[TzIsDefaultFilter.NextCreditorInvoiceNum].Value = invoiceNum;
                    }
                    manager.Criteria.Add(TzIsDefaultFilter.IsDefaultFID, TzSQLOperator.Equal, id);
                    error = manager.dbUpdate();
                    if (error != TzCommandError.NONE)
                    {
                        return error;
                    }
                }
            }
            return TzCommandError.NONE;
        }

        /// <summary>
        /// Builds per-party business statistics for the requested role: invoice turnover and counts
        /// for the current, previous and second-previous fiscal year and for all years, the current
        /// open balance, and average payment days over closed invoices. A party with both roles
        /// gets one row per role when cBOTH is requested.
        /// </summary>
        internal static TzCommandError GetCourseOfBusiness(TzNetClient TZ_CI)
        {
            TzCommandError commandError = TzDataManager.CheckInputValues(TZ_CI, TzTable.Invoice, 1, TzFilter.EmptyFilter | TzInvoiceFilter.PersonRoleFID);
            if (commandError != TzCommandError.NONE)
            {
                return commandError;
            }
            TzDBManager dBManager = new TzDBManager(TZ_CI, false);
            // cBOTH loads every party of the client; debitor or creditor loads only parties having
            // that role.
            TzPersonRole personRole = (TzPersonRole) TZ_CI.GetDataTableIn(TzTable.Invoice).Rows[0]["personRoleFID"];
            DataTable dtPartyList = null;
            dBManager.Table = TzTable.Party;
            dBManager.SelFlt = dBManager.SelFlt.Empty | TzPartyFilter.PartyFID | TzPartyFilter.PartyNum | TzPartyFilter.PersonTypeFID | TzPartyFilter.PartyShortName | TzPartyFilter.PartyName | TzPartyFilter.FirstCommuncationFIDEmail | TzPartyFilter.PartyNameLine1 | TzPartyFilter.PartyNameLine2;
            dBManager.FrnFlt = dBManager.FrnFlt.Empty | TzPartyFrnFilter.IsHaveBuyingBranch | TzPartyFrnFilter.IsHaveDebitor | TzPartyFrnFilter.IsHaveCreditor;
            dBManager.Criteria.Add(TzPartyFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
            if (personRole == TzPersonRole.cDEBITOR)
            {
                dBManager.Criteria.Add(TzPartyFrnFilter.IsHaveDebitor, TzSQLOperator.Equal, 1);
            }
            else if (personRole == TzPersonRole.cCREDITOR)
            {
                dBManager.Criteria.Add(TzPartyFrnFilter.IsHaveCreditor, TzSQLOperator.Equal, 1);
            }
            commandError = dBManager.dbSelect(out dtPartyList);
            if (commandError != TzCommandError.NONE)
            {
                return commandError;
            }
            // Every statistic starts at 0 so the additions below work and parties without invoices
            // still show zeros.
            dtPartyList.Columns.Add("turnoverCY", typeof(decimal));
            dtPartyList.Columns.Add("turnoverPY", typeof(decimal));
            dtPartyList.Columns.Add("turnoverPPY", typeof(decimal));
            dtPartyList.Columns.Add("turnoverAY", typeof(decimal));
            dtPartyList.Columns.Add("invoiceCountCY", typeof(int));
            dtPartyList.Columns.Add("invoiceCountPY", typeof(int));
            dtPartyList.Columns.Add("invoiceCountPPY", typeof(int));
            dtPartyList.Columns.Add("invoiceCountAY", typeof(int));
            dtPartyList.Columns.Add("currentBalance", typeof(decimal));
            dtPartyList.Columns.Add("averagePaymentDaysAY", typeof(int));
            dtPartyList.Columns.Add("averagePaymentDaysCY", typeof(int));
            dtPartyList.Columns.Add("closeInvoiceCountCY", typeof(int));
            dtPartyList.Columns.Add("closeInvoiceCountAY", typeof(int));
            dtPartyList.Columns.Add("personRoleFID", typeof(int));
            List<int> intPartyIDs = new List<int>();
            // partyRows maps party ID and role to the output row that receives that role's
            // figures. Each party ID must appear only once in the party list.
            Dictionary<int, Dictionary<TzPersonRole, DataRow>> partyRows = new Dictionary<int, Dictionary<TzPersonRole, DataRow>>();
            List<DataRow> additionalRows = new List<DataRow>();
            foreach (DataRow row in dtPartyList.Rows)
            {
                intPartyIDs.Add((int) row["partyID"]);
                row["turnoverCY"] = 0;
                row["turnoverPY"] = 0;
                row["turnoverPPY"] = 0;
                row["turnoverAY"] = 0;
                row["invoiceCountCY"] = 0;
                row["invoiceCountPY"] = 0;
                row["invoiceCountPPY"] = 0;
                row["invoiceCountAY"] = 0;
                row["currentBalance"] = 0;
                row["averagePaymentDaysAY"] = 0;
                row["averagePaymentDaysCY"] = 0;
                row["closeInvoiceCountCY"] = 0;
                row["closeInvoiceCountAY"] = 0;
                Dictionary<TzPersonRole, DataRow> roleRows = new Dictionary<TzPersonRole, DataRow>();
                // With cBOTH, a party with both roles keeps its row as debitor and gets a copied
                // row as creditor. A party with neither flag gets no role entry.
                if (personRole == TzPersonRole.cBOTH)
                {
                    if (((bool) row["isHaveDebtor"]) && !((bool) row["isHaveCreditor"]))
                    {
                        row["personRoleFID"] = (int) TzPersonRole.cDEBITOR;
                        roleRows.Add(TzPersonRole.cDEBITOR, row);
                    }
                    else if (!((bool) row["isHaveDebtor"]) && ((bool) row["isHaveCreditor"]))
                    {
                        row["personRoleFID"] = (int) TzPersonRole.cCREDITOR;
                        roleRows.Add(TzPersonRole.cCREDITOR, row);
                    }
                    else if (((bool) row["isHaveDebtor"]) && ((bool) row["isHaveCreditor"]))
                    {
                        row["personRoleFID"] = (int) TzPersonRole.cDEBITOR;
                        roleRows.Add(TzPersonRole.cDEBITOR, row);
                        DataRow creditorRow = dtPartyList.NewRow();
                        foreach (DataColumn column in dtPartyList.Columns)
                        {
                            creditorRow[column] = row[column];
                        }
                        creditorRow["personRoleFID"] = (int) TzPersonRole.cCREDITOR;
                        roleRows.Add(TzPersonRole.cCREDITOR, creditorRow);
                        additionalRows.Add(creditorRow);
                    }
                }
                else
                {
                    row["personRoleFID"] = (int) personRole;
                    roleRows.Add(personRole, row);
                }
                partyRows.Add((int) row["partyID"], roleRows);
            }
            // The copied rows are added after the loop, because adding rows to a DataTable while
            // enumerating its rows is not allowed.
            foreach (DataRow row in additionalRows)
            {
                dtPartyList.Rows.Add(row);
            }
            DateTime period = System.DateTime.Now;
            DateTime end = System.DateTime.Now;
            // period and end receive the session period. dateLimit and currentPeriod keep these
            // values because period and end are reused for earlier years.
            commandError = SQLTransaction.GetDates(TZ_CI, ref period, ref end);
            if (commandError != TzCommandError.NONE)
            {
                return commandError;
            }
            DateTime dateLimit = end;
            DateTime currentPeriod = period;
            DataTable fiscalYears = null;
            dBManager.Table = TzTable.FiscalYear;
            dBManager.SelFlt = dBManager.SelFlt.Empty | TzFiscalYearFilter.DateFrom | TzFiscalYearFilter.DateUntil;
            // Fiscal years starting on or before the current period start, newest first: row 0 is
            // the current year, row 1 the previous, row 2 the one before.
            dBManager.Criteria.Add(TzFiscalYearFilter.DateFrom, TzSQLOperator.SmallerOrEqual, period.Date);
            dBManager.Criteria.Add(TzFiscalYearFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
            dBManager.Order.Add(TzFiscalYearFilter.DateFrom, SortOrder.Descending);
            commandError = dBManager.dbSelect(out fiscalYears);
            if (commandError != TzCommandError.NONE)
            {
                return commandError;
            }
            DataTable dtTurnover = null;
            commandError = GetTurnOver(dBManager, intPartyIDs, personRole, period, end, dateLimit, out dtTurnover);
            if (commandError != TzCommandError.NONE)
            {
                return commandError;
            }
            foreach (DataRow row in dtTurnover.Rows)
            {
                // The turnover table has one row per party and role. totalAmount is the sum, and
                // the invoiceID column carries the count requested in GetTurnOver.
                partyRows[(int) row["partyFID"]][(TzPersonRole) ((int) row["personRoleFID"])]["turnoverCY"] = row["totalAmount"];
                partyRows[(int) row["partyFID"]][(TzPersonRole) ((int) row["personRoleFID"])]["invoiceCountCY"] = row["invoiceID"];
            }
            // When earlier fiscal years are missing, the oldest bucket takes everything before the
            // last known start. Example: with only two years, PPY gets all invoices dated before
            // the previous year's start.
            if (fiscalYears.Rows.Count > 1)
            {
                period = (DateTime) fiscalYears.Rows[1]["dateFrom"];
                end = (DateTime) fiscalYears.Rows[1]["dateUntil"];
                commandError = GetTurnOver(dBManager, intPartyIDs, personRole, period, end, dateLimit, out dtTurnover);
                if (commandError != TzCommandError.NONE)
                {
                    return commandError;
                }
                foreach (DataRow row in dtTurnover.Rows)
                {
                    partyRows[(int) row["partyFID"]][(TzPersonRole) ((int) row["personRoleFID"])]["turnoverPY"] = row["totalAmount"];
                    partyRows[(int) row["partyFID"]][(TzPersonRole) ((int) row["personRoleFID"])]["invoiceCountPY"] = row["invoiceID"];
                }
                if (fiscalYears.Rows.Count > 2)
                {
                    period = (DateTime) fiscalYears.Rows[2]["dateFrom"];
                    end = (DateTime) fiscalYears.Rows[2]["dateUntil"];
                    commandError = GetTurnOver(dBManager, intPartyIDs, personRole, period, end, dateLimit, out dtTurnover);
                    if (commandError != TzCommandError.NONE)
                    {
                        return commandError;
                    }
                    foreach (DataRow row in dtTurnover.Rows)
                    {
                        partyRows[(int) row["partyFID"]][(TzPersonRole) ((int) row["personRoleFID"])]["turnoverPPY"] = row["totalAmount"];
                        partyRows[(int) row["partyFID"]][(TzPersonRole) ((int) row["personRoleFID"])]["invoiceCountPPY"] = row["invoiceID"];
                    }
                }
                else
                {
                    commandError = GetTurnOver(dBManager, intPartyIDs, personRole, null, period, dateLimit, out dtTurnover);
                    if (commandError != TzCommandError.NONE)
                    {
                        return commandError;
                    }
                    foreach (DataRow row in dtTurnover.Rows)
                    {
                        partyRows[(int) row["partyFID"]][(TzPersonRole) ((int) row["personRoleFID"])]["turnoverPPY"] = row["totalAmount"];
                        partyRows[(int) row["partyFID"]][(TzPersonRole) ((int) row["personRoleFID"])]["invoiceCountPPY"] = row["invoiceID"];
                    }
                }
            }
            else
            {
                // With only the current year, PY gets every invoice dated before the current
                // period start.
                commandError = GetTurnOver(dBManager, intPartyIDs, personRole, null, period, dateLimit, out dtTurnover);
                if (commandError != TzCommandError.NONE)
                {
                    return commandError;
                }
                foreach (DataRow row in dtTurnover.Rows)
                {
                    partyRows[(int) row["partyFID"]][(TzPersonRole) ((int) row["personRoleFID"])]["turnoverPY"] = row["totalAmount"];
                    partyRows[(int) row["partyFID"]][(TzPersonRole) ((int) row["personRoleFID"])]["invoiceCountPY"] = row["invoiceID"];
                }
            }
            // All years: no date bounds, only the dateLimit cap.
            commandError = GetTurnOver(dBManager, intPartyIDs, personRole, null, null, dateLimit, out dtTurnover);
            if (commandError != TzCommandError.NONE)
            {
                return commandError;
            }
            foreach (DataRow row in dtTurnover.Rows)
            {
                partyRows[(int) row["partyFID"]][(TzPersonRole) ((int) row["personRoleFID"])]["turnoverAY"] = row["totalAmount"];
                partyRows[(int) row["partyFID"]][(TzPersonRole) ((int) row["personRoleFID"])]["invoiceCountAY"] = row["invoiceID"];
            }
            DataTable openInvoices = null;
            dBManager.Reset();
            dBManager.Table = TzTable.Invoice;
            dBManager.SelFlt = dBManager.SelFlt.Empty | TzInvoiceFilter.PartyFID | TzInvoiceFilter.PersonRoleFID;
            // The open balance sums InvoiceCustomBalance with the discount date set to dateLimit.
            dBManager.FrnFlt = dBManager.FrnFlt.Empty | TzInvoiceFrnFilter.InvoiceCustomBalance;
            dBManager.Criteria.Add(TzInvoiceFilter.InvoiceDate, TzSQLOperator.SmallerOrEqual, dateLimit);
            dBManager.Criteria.Add(TzInvoiceFilter.PartyFID, TzSQLOperator.Like, intPartyIDs);
            if (personRole != TzPersonRole.cBOTH)
            {
                dBManager.Criteria.Add(TzInvoiceFilter.PersonRoleFID, TzSQLOperator.Equal, (int) personRole);
            }
            dBManager.Criteria.Add(TzInvoiceFrnFilter.InvoiceCustomBalance, TzSQLOperator.Unequal, 0);
            dBManager.Criteria.Add(TzInvoiceFilter.IsDeleted, TzSQLOperator.Equal, false);
            dBManager.SetParam(TzFieldParam.BlnDiscDate, dateLimit);
            commandError = dBManager.dbSelect(out openInvoices);
            if (commandError != TzCommandError.NONE)
            {
                return commandError;
            }
            foreach (DataRow row in openInvoices.Rows)
            {
                DataRow partyRow = partyRows[(int) row["partyFID"]][(TzPersonRole) ((int) row["personRoleFID"])];
                partyRow["currentBalance"] = ((decimal) partyRow["currentBalance"]) + ((decimal) row["customBalance"]);
            }
            DataTable closedInvoices = null;
            dBManager.Table = TzTable.Invoice;
            dBManager.SelFlt = dBManager.SelFlt.Empty | TzInvoiceFilter.InvoiceDate | TzInvoiceFilter.PartyFID | TzInvoiceFilter.PersonRoleFID;
            dBManager.FrnFlt = dBManager.FrnFlt.Empty | TzInvoiceFrnFilter.InPaymentDate;
            dBManager.Criteria.Add(TzInvoiceFilter.InvoiceDate, TzSQLOperator.SmallerOrEqual, dateLimit);
            dBManager.Criteria.Add(TzInvoiceFilter.PartyFID, TzSQLOperator.Like, intPartyIDs);
            if (personRole != TzPersonRole.cBOTH)
            {
                dBManager.Criteria.Add(TzInvoiceFilter.PersonRoleFID, TzSQLOperator.Equal, (int) personRole);
            }
            // Closed invoices are those with a zero custom balance; their payment dates feed the
            // averages.
            dBManager.Criteria.Add(TzInvoiceFrnFilter.InvoiceCustomBalance, TzSQLOperator.Equal, 0);
            dBManager.Criteria.Add(TzInvoiceFilter.IsDeleted, TzSQLOperator.Equal, false);
            dBManager.SetParam(TzFieldParam.BlnDiscDate, dateLimit);
            dBManager.SetParam(TzFieldParam.ActiveFYFID, TZ_CI.FiscalYearID);
            commandError = dBManager.dbSelect(out closedInvoices);
            if (commandError != TzCommandError.NONE)
            {
                return commandError;
            }
            foreach (DataRow row in closedInvoices.Rows)
            {
                DateTime invoiceDate = (DateTime) row["invoiceDate"];
                // Without an in-payment date, the invoice date is used, so the invoice counts with
                // 0 days.
                DateTime paymentDate = invoiceDate;
                if (!row.IsNull("inPaymentDate"))
                {
                    paymentDate = (DateTime) row["inPaymentDate"];
                }
                // TimeSpan.Days counts whole days, and the sums are divided later.
                TimeSpan paymentSpan = paymentDate.Subtract(invoiceDate);
                DataRow partyRow = partyRows[(int) row["partyFID"]][(TzPersonRole) ((int) row["personRoleFID"])];
                partyRow["closeInvoiceCountAY"] = ((int) partyRow["closeInvoiceCountAY"]) + 1;
                partyRow["averagePaymentDaysAY"] = ((int) partyRow["averagePaymentDaysAY"]) + paymentSpan.Days;
                // Invoices dated on or after the current period start also count for the current
                // year.
                if (invoiceDate >= currentPeriod)
                {
                    partyRow["closeInvoiceCountCY"] = ((int) partyRow["closeInvoiceCountCY"]) + 1;
                    partyRow["averagePaymentDaysCY"] = ((int) partyRow["averagePaymentDaysCY"]) + paymentSpan.Days;
                }
            }
            foreach (DataRow row in dtPartyList.Rows)
            {
                if (((int) row["closeInvoiceCountAY"]) != 0)
                {
                    // Integer division turns the sum into a truncated average. Example: 10, 20 and
                    // 31 days sum to 61, and 61 / 3 = 20.
                    row["averagePaymentDaysAY"] = ((int) row["averagePaymentDaysAY"]) / ((int) row["closeInvoiceCountAY"]);
                }
                if (((int) row["closeInvoiceCountCY"]) != 0)
                {
                    row["averagePaymentDaysCY"] = ((int) row["averagePaymentDaysCY"]) / ((int) row["closeInvoiceCountCY"]);
                }
            }
            TZ_CI.AddOutTable(dtPartyList, null, true);
            return TzCommandError.NONE;
        }

        /// <summary>
        /// Returns non-deleted invoices grouped by party and role, with the summed total amount and
        /// the invoice count, for the given parties and role, capped at dateLimit. The dates are
        /// objects so callers can pass null to leave a bound open.
        /// </summary>
        public static TzCommandError GetTurnOver(TzDBManager dbm, List<int> intPartyIDs, TzPersonRole personRole, object dateFrom, object dateUntil, DateTime dateLimit, out DataTable dtTurnover)
        {
            TzCommandError error = TzCommandError.NONE;
            dtTurnover = null;
            // Resets the shared manager first, because the caller reuses it for several windows.
            dbm.Reset();
            dbm.Table = TzTable.Invoice;
            dbm.SumFlt = dbm.SumFlt.Empty | TzInvoiceFilter.TotalAmount;
            dbm.CountFlt = dbm.CountFlt.Empty | TzInvoiceFilter.InvoiceFID;
            dbm.SelFlt = dbm.SelFlt.Empty | TzInvoiceFilter.PartyFID | TzInvoiceFilter.PersonRoleFID;
            dbm.GrpFlt = dbm.GrpFlt.Empty | TzInvoiceFilter.PartyFID | TzInvoiceFilter.PersonRoleFID;
            if (personRole != TzPersonRole.cBOTH)
            {
                dbm.Criteria.Add(TzInvoiceFilter.PersonRoleFID, TzSQLOperator.Equal, (int) personRole);
            }
            dbm.Criteria.Add(TzInvoiceFilter.PartyFID, TzSQLOperator.Like, intPartyIDs);
            dbm.Criteria.Add(TzInvoiceFilter.InvoiceDate, TzSQLOperator.SmallerOrEqual, dateLimit);
            dbm.Criteria.Add(TzInvoiceFilter.IsDeleted, TzSQLOperator.Equal, false);
            // Both bounds give an inclusive range. Only an end bound gives a strict "before"
            // filter, which is how GetCourseOfBusiness collects all earlier invoices. With
            // neither, only the dateLimit cap applies.
            if (dateFrom != null)
            {
                dbm.Criteria.Add(TzInvoiceFilter.InvoiceDate, TzSQLOperator.GreaterOrEqual, dateFrom);
                if (dateUntil != null)
                {
                    dbm.Criteria.Add(TzInvoiceFilter.InvoiceDate, TzSQLOperator.SmallerOrEqual, dateUntil);
                }
            }
            else if (dateUntil != null)
            {
                dbm.Criteria.Add(TzInvoiceFilter.InvoiceDate, TzSQLOperator.Smaller, dateUntil);
            }
            error = dbm.dbSelect(out dtTurnover);
            if (error != TzCommandError.NONE)
            {
                return error;
            }
            return TzCommandError.NONE;
        }

        /// <summary>
        /// Finds the newest payment posting for an invoice up to the session period end, and
        /// returns a transaction row with its ID, the payment type, and an editor type chosen from
        /// the payment kind and role.
        /// </summary>
        internal static TzCommandError GetLastPayment(TzNetClient TZ_CI)
        {
            TzCommandError error = TzDataManager.CheckInputValues(TZ_CI, TzTable.Invoice, 1, TzFilter.EmptyFilter | TzInvoiceFilter.InvoiceFID);
            if (error != TzCommandError.NONE)
            {
                return error;
            }
            TzDBManager dBManager = new TzDBManager(TZ_CI, false);
            TzDataRow row = new TzDataTable(TZ_CI.GetDataTableIn(TzTable.Invoice)).Rows[0];
            DateTime dateFrom = System.DateTime.MinValue;
            DateTime dateUntil = System.DateTime.MinValue;
            error = SQLTransaction.GetDates(TZ_CI, ref dateFrom, ref dateUntil);
            if (error != TzCommandError.NONE)
            {
                return error;
            }
            dBManager.Table = TzTable.Posting;
            // TopValue 1 combined with the descending transaction date keeps only the latest
            // payment.
            dBManager.TopValue = 1;
            dBManager.SelFlt = dBManager.SelFlt.Empty | TzPostingFilter.TransactionFID;
            dBManager.FrnFlt = dBManager.FrnFlt.Empty | TzPostingFrnFilter.PersonRoleFID | TzPostingFrnFilter.PaymentKindFID;
            dBManager.Criteria.Add(TzPostingFilter.InvoiceFID, TzSQLOperator.Equal, row.Guid);
            dBManager.Criteria.Add(TzPostingFrnFilter.TransactionTypeFID, TzSQLOperator.Equal, (int)TzTransactionType.cPAYMENT);
            dBManager.Criteria.Add(TzPostingFrnFilter.TransactionDate, TzSQLOperator.SmallerOrEqual, dateUntil);
            dBManager.Order.Add(TzPostingFrnFilter.TransactionDate, SortOrder.Descending);
            TzDataTable payments;
            error = dBManager.dbSelect(out payments);
            if (error != TzCommandError.NONE)
            {
                return error;
            }
            // An invoice without such a payment returns cINVOICE_NO_PAYMENT_FOUND.
            if (payments.Rows.Count == 0)
            {
                return TzCommandError.cINVOICE_NO_PAYMENT_FOUND;
            }
            TzDataRow transactionRow = new TzDataRow(TzTable.Transaction);
            transactionRow[TzTransactionFilter.TransactionFID].Value = payments.Rows[0][TzPostingFilter.TransactionFID].GuidValue;
            transactionRow[TzTransactionFilter.TransactionType].Value = TzTransactionType.cPAYMENT;
            TzPersonRole personRole = (TzPersonRole) payments.Rows[0][TzPostingFrnFilter.PersonRoleFID].IntValue;
            int paymentKind = payments.Rows[0][TzPostingFrnFilter.PaymentKindFID].IntValue;
            // Kinds 1 and 3 pick a bank editor type by role, with creditor taking one type and
            // every other role the other; kind 2 picks the cash type. Any other kind leaves the
            // editor type unset.
            if (paymentKind == 1)
            {
                if (personRole == TzPersonRole.cCREDITOR)
                {
                    transactionRow[TzTransactionFrnFilter.TransactionEditorTypeFID].Value = TzTransactionEditorType.cPayrecBank6;
                }
                else
                {
                    transactionRow[TzTransactionFrnFilter.TransactionEditorTypeFID].Value = TzTransactionEditorType.cPayrecBank5;
                }
            }
            if (paymentKind == 3)
            {
                if (personRole == TzPersonRole.cCREDITOR)
                {
                    transactionRow[TzTransactionFrnFilter.TransactionEditorTypeFID].Value = TzTransactionEditorType.cPayoutBank8;
                }
                else
                {
                    transactionRow[TzTransactionFrnFilter.TransactionEditorTypeFID].Value = TzTransactionEditorType.cPayoutBank7;
                }
            }
            if (paymentKind == 2)
            {
                transactionRow[TzTransactionFrnFilter.TransactionEditorTypeFID].Value = TzTransactionEditorType.cCASH_TRANSACTION;
            }
            TZ_CI.AddOutTable(transactionRow.ExportToDataTable(), null, true);
            return error;
        }

        /// <summary>
        /// Lists invoices for both roles whose amounts the invoice calculator would recalculate,
        /// and outputs them.
        /// </summary>
        internal static TzCommandError SelectRecalculationInvoices(TzNetClient TZ_CI)
        {
            TzCommandError error = TzCommandError.NONE;
            DataTable dtInvoices = null;
            error = TzInvoiceCalculator.SelectRecalculatedAmounts(TZ_CI, TzPersonRole.cBOTH, ref dtInvoices);
            if (error != TzCommandError.NONE)
            {
                return error;
            }
            TZ_CI.AddOutTable(dtInvoices, null, true);
            return TzCommandError.NONE;
        }

        /// <summary>
        /// Recalculates the amounts of the listed invoices for both roles through the invoice
        /// calculator. The Invoice input may hold any number of invoiceID rows.
        /// </summary>
        internal static TzCommandError RecalculateInvoiceAmounts(TzNetClient TZ_CI)
        {
            TzCommandError error = SQLTransaction.CheckOnInputValues(TZ_CI.ds_in, "Invoice", -1, new object[] { "invoiceID", "System.Guid" });
            if (error != TzCommandError.NONE)
            {
                return error;
            }
            DataTable dtInvoicesToRec = TZ_CI.ds_in.Tables["Invoice"];
            error = TzInvoiceCalculator.UpdateRecalculatedAmounts(TZ_CI, TzPersonRole.cBOTH, dtInvoicesToRec);
            if (error != TzCommandError.NONE)
            {
                return error;
            }
            return TzCommandError.NONE;
        }

        /// <summary>
        /// Lists invoices for both roles that have duplicate postings, as the invoice calculator
        /// reports them.
        /// </summary>
        internal static TzCommandError SelectDuplicateRecalculationInvoices(TzNetClient TZ_CI)
        {
            TzCommandError error = TzCommandError.NONE;
            DataTable dtInvoices = null;
            error = TzInvoiceCalculator.SelectInvoicesWithDuplicatePostings(TZ_CI, TzPersonRole.cBOTH, ref dtInvoices);
            if (error != TzCommandError.NONE)
            {
                return error;
            }
            TZ_CI.AddOutTable(dtInvoices, null, true);
            return TzCommandError.NONE;
        }

        /// <summary>
        /// Lets the invoice calculator recalculate, for both roles, invoices with duplicate
        /// postings; no input table is read.
        /// </summary>
        internal static TzCommandError RecalculateDuplicateInvoiceAmounts(TzNetClient TZ_CI)
        {
            TzCommandError error = TzCommandError.NONE;
            error = TzInvoiceCalculator.UpdateInvoicesWithDuplicatePostings(TZ_CI, TzPersonRole.cBOTH);
            if (error != TzCommandError.NONE)
            {
                return error;
            }
            return TzCommandError.NONE;
        }
    }
}
