/*
 * Builds the set of reference tables that a transaction editor loads, and deletes a single
 * transaction together with the records that depend on it. GetTransactionTables reads the optional
 * input transaction in TZ_CI.ds_out and resolves its number range and rate. It then adds accounts,
 * cost centers, VAT, texts, currency rates, number ranges, default settings, a UserSettings row,
 * templates and reports to the output. DeleteTransactionByID first runs its checks, then removes
 * links, bank, recurrent and report rows, postings, invoice balances and documents, and finally
 * flags or removes the transaction and may give its number back to its range. Each method builds
 * its queries on one TzDBManager, setting Table, filters and criteria again for each query. Each
 * returns the first error it meets and skips every step after it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using TelbeNix;
using ZenveRa;
using IxtaVik;

namespace JalraRex
{
    internal partial class OnAT : TransactionCommon
    {
        /// <summary>
        /// Returns TzCommandError.None once every table is in the output, or the first failing
        /// step's error. A General transaction skips the cost center, cost center method, VAT and
        /// exchange-rate steps. Every other type also trims account VAT references and copies
        /// posting rates onto the accounts.
        /// </summary>
        internal static TzCommandError GetTransactionTables(TzNetClient TZ_CI, DataTable dt_Posting, TzTransactionType Type)
        {
            TzCommandError objError = TzCommandError.None;
            DataSet dsOut = TZ_CI.ds_out;
            // The manager is created for FiscalYear but is pointed at a different table before
            // each query below, so that first table is never queried directly.
            TzDBManager dbManager = new TzDBManager(TZ_CI, TzTable.FiscalYear);

            DataTable dt_InputTransaction = dsOut.Tables["Transaction"];
            // The number range is looked up only when the output holds exactly one transaction
            // row. With no row or several rows, this step is skipped and the rows are left as they
            // are.
            if (dt_InputTransaction != null && dt_InputTransaction.Rows.Count == 1)
            {
                TzDataRow tx = new TzDataRow(dt_InputTransaction.Rows[0]);

                int transactionNumber = tx[TzTransactionFilter.Number].IntValue;
                // An empty guid or a number of zero or less means the transaction has no saved
                // identity yet. Such a row gets no number range resolved.
                if (tx.Guid != System.Guid.Empty && transactionNumber > 0)
                {
                    DateTime transactionDate = tx[TzTransactionFilter.Date].DateValue;
                    int transactionRateID = tx[TzTransactionFrnFilter.CurrencyRateFID].IntValue;

                    TzDataTable numRangeRow = null;
                    TzDataTable frnNumRangeRow = null;

                    // numRangeRow and frnNumRangeRow are filled by reference, and
                    // transactionRateID goes in and may come back changed. Only numRangeRow and
                    // the returned rate are used afterwards.
                    objError = OnMDNumRange.GetByDocDateAndDocNum(TZ_CI, transactionDate, transactionNumber, ref numRangeRow, ref frnNumRangeRow, ref transactionRateID);
                    if (objError != TzCommandError.None)
                    {
                        return objError;
                    }

                    // When the lookup reports no error, numRangeRow is taken to hold at least one
                    // row, and its first row's ID becomes the transaction's range.
                    tx[TzTransactionFilter.NumRangeFID].Value = numRangeRow.Rows[0].ID;
                    tx[TzTransactionFrnFilter.CurrencyRateFID].Value = transactionRateID;

                    // The single row is cleared and exported again from tx, so the output table
                    // ends up holding the updated range and rate in place of the original values.
                    dt_InputTransaction.Clear();
                    tx.ExportToDataRow(dt_InputTransaction);
                }
            }

            DataTable dt_Account = null;
            // The account table is built from the postings, and it is added to the output only
            // when the call returns one.
            objError = GetAccountTable(TZ_CI, Type, null, false, false, dt_Posting, ref dt_Account, -1);
            if (objError != TzCommandError.None)
            {
                return objError;
            }
            if (dt_Account != null)
            {
                dsOut.Tables.Add(dt_Account);
            }

            if (Type != TzTransactionType.General)
            {
                DataTable dt_CostCenter = null;
                List<int> idList = new List<int>();
                // Collects the distinct cost center IDs used by the postings, where -1 means none.
                // Example: postings with 5, -1, 5 and 7 give [5, 7].
                foreach (DataRow row in dt_Posting.Rows)
                {
                    if ((int)row["costCenterFID"] != -1)
                    {
                        if (!idList.Contains((int)row["costCenterFID"]))
                        {
                            idList.Add((int)row["costCenterFID"]);
                        }
                    }
                }
                // Only the cost centers in idList are requested. The resulting table goes into the
                // output through AddOutTable, unlike the account table, which was added to the
                // DataSet directly.
                objError = TZ_CI.GetCostCenterTable(true, idList, null, false, true, ref dt_CostCenter);
                if (objError != TzCommandError.None)
                {
                    return objError;
                }

                TZ_CI.AddOutTable(dt_CostCenter);

                // All cost center methods of the client are loaded, ordered by sequence and then
                // by account.
                dbManager.Table = TzTable.CostCenterMethod;
                dbManager.SelFlt = dbManager.SelFlt.All;
                dbManager.Criteria.Add(TzCostCenterMethodFrnFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
                dbManager.Order.Add(TzCostCenterMethodFilter.Sequence);
                dbManager.Order.Add(TzCostCenterMethodFrnFilter.AccountFID);
                TzDataTable dt_CostCenterMethod = null;
                objError = dbManager.dbSelect(out dt_CostCenterMethod);
                if (objError != TzCommandError.None)
                {
                    return objError;
                }
                TZ_CI.AddOutTable(dt_CostCenterMethod);

                DataTable dt_VAT = null;
                objError = OnAT.GetVATTable(TZ_CI, dt_Posting, ref dt_VAT);
                if (objError != TzCommandError.None)
                {
                    return objError;
                }
                if (dt_VAT != null)
                {
                    TZ_CI.AddOutTable(dt_VAT);
                }

                // Any account whose vatFID is missing from the loaded VAT table is set to -1, so
                // no account points at a VAT row the output lacks. Example: VAT ids {3, 4} and an
                // account with vatFID 9 give -1, while vatFID 3 is kept.
                var tmpSet = new HashSet<int>();
                foreach (DataRow row in dt_VAT.Rows)
                {
                    tmpSet.Add((int)row["vatID"]);
                }
                foreach (DataRow row in dt_Account.Rows)
                {
                    if (!tmpSet.Contains((int)row["vatFID"]))
                    {
                        row["vatFID"] = -1;
                    }
                }

                if (dt_Posting != null && dt_Posting.Rows.Count > 0)
                {
                    // Only the first exchange rate seen for each currency counts, and later
                    // postings in the same currency are ignored. A first rate other than 1 is
                    // written into currencyRate on every account in that currency. Example:
                    // currency 2 at 1.10 and then at 1.20 gives 1.10. Currency 1 at rate 1 leaves
                    // its accounts alone.
                    var tmpCurForExRate = new Dictionary<int, decimal>();
                    foreach (DataRow row in dt_Posting.Rows)
                    {
                        var currencyFID = (int)row["currencyFID"];
                        if (!tmpCurForExRate.ContainsKey(currencyFID))
                        {
                            var exchangeRate = (decimal)row["exchangeRate"];
                            tmpCurForExRate.Add(currencyFID, exchangeRate);

                            if (exchangeRate != 1)
                            {
                                // DataTable.Select takes a filter expression, and here the
                                // currency ID is written as a quoted literal.
                                var accountRowsWithCurrency = dt_Account.Select("currencyFID = '" + currencyFID + "'");
                                foreach (DataRow rx in accountRowsWithCurrency)
                                {
                                    rx["currencyRate"] = exchangeRate;
                                }
                            }
                        }
                    }
                }
            }

            #region Autotext
            // All auto texts of the current client are loaded.
            dbManager.Table = TzTable.AutoText;
            DataTable dt_AutoText = null;
            dbManager.SelFlt = dbManager.SelFlt.All;
            dbManager.Criteria.Add(TzAutoTextFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
            objError = dbManager.dbSelect(out dt_AutoText);
            if (objError != TzCommandError.None)
            {
                return objError;
            }
            TZ_CI.AddOutTable(dt_AutoText);
            #endregion

            #region Currency
            TzDataTable dt_CrUnpExcRate = null;
            // GetCurrencyRate supplies the currency rate table, which is added to the output
            // unchanged.
            objError = GetCurrencyRate(TZ_CI, out dt_CrUnpExcRate);
            if (objError != TzCommandError.None)
            {
                return objError;
            }
            TZ_CI.AddOutTable(dt_CrUnpExcRate);
            #endregion

            // Every number range of the current fiscal year is loaded with its country code,
            // ordered by range code, so the editor can offer them.
            dbManager.Table = TzTable.NumRange;
            dbManager.SelFlt = dbManager.SelFlt.All;
            dbManager.FrnFlt = dbManager.FrnFlt.Empty | TzNumRangeFrnFilter.CountryCode;
            dbManager.Criteria.Add(TzNumRangeFilter.FiscalYearFID, TzSQLOperator.Equal, TZ_CI.FiscalYearID);
            dbManager.Order.Add(TzNumRangeFilter.RangeCode);
            DataTable dt_NumRange = null;
            objError = dbManager.dbSelect(out dt_NumRange);
            if (objError != TzCommandError.None)
            {
                return objError;
            }
            TZ_CI.AddOutTable(dt_NumRange);

            TzDataRow rowSetting = null;
            DataTable dt_RecurrentSetting = null;
            // Loads the client's default settings row together with its currency code. That row is
            // added to the output under its own name, and its first row supplies the key currency
            // below.
            dbManager.Table = TzTable.IsDefault;
            dbManager.SelFlt = dbManager.SelFlt.Empty.All;
            dbManager.FrnFlt = dbManager.FrnFlt.Empty | TzIsDefaultFrnFilter.CurrencyCode;
            dbManager.Criteria.Add(TzIsDefaultFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
            objError = dbManager.dbSelect(out dt_RecurrentSetting);
            if (objError != TzCommandError.None)
            {
                return objError;
            }
            if (dt_RecurrentSetting != null)
            {
                dsOut.Tables.Add(dt_RecurrentSetting);
            }
            // This line expects the settings query to return at least one row.
            rowSetting = new TzDataRow(dt_RecurrentSetting.Rows[0]);

            // UserSettings holds one row. The key currency comes from the defaults row, and the
            // two number range flags come from the user's write and read access to
            // TransactionYearTakeOver.
            DataTable dt_UserSettings = new DataTable("UserSettings");
            dt_UserSettings.Columns.Add("keyCurrencyID", typeof(int));
            dt_UserSettings.Columns.Add("keyCurrencyCode", typeof(string));
            dt_UserSettings.Columns.Add("isNumRangeEditable", typeof(bool));
            dt_UserSettings.Columns.Add("isNumRangeSelectable", typeof(bool));
            DataRow row_UserSettings = dt_UserSettings.NewRow();
            row_UserSettings["keyCurrencyID"] = rowSetting[TzIsDefaultFilter.CurrencyFID].IntValue;
            row_UserSettings["keyCurrencyCode"] = rowSetting[TzIsDefaultFrnFilter.CurrencyCode].StringTrimValue;
            row_UserSettings["isNumRangeEditable"] = TZ_CI.Access(TzAccessArea.TransactionYearTakeOver, TzAccessMethod.Write);
            row_UserSettings["isNumRangeSelectable"] = TZ_CI.Access(TzAccessArea.TransactionYearTakeOver, TzAccessMethod.Read);
            dt_UserSettings.Rows.Add(row_UserSettings);
            dsOut.Tables.Add(dt_UserSettings);

            // The manager is reset before this query, so that the parameters and criteria set next
            // describe only the last-transaction lookup.
            dbManager.Reset();
            DataTable dt_LastTransaction = null;
            dbManager.Table = TzTable.Transaction;
            dbManager.SelFlt = dbManager.SelFlt.Empty | TzTransactionFilter.TransactionID;
            // MaxValue on ModifyDatetime, together with IsDeleted false, asks for the id of the
            // most recently modified live transaction. The fiscal year, user and transaction type
            // are passed as parameters.
            dbManager.Criteria.Add(TzTransactionFilter.ModifyDatetime, TzSQLOperator.Equal, TzCriteriaFilter.MaxValue);
            dbManager.Criteria.Add(TzTransactionFilter.IsDeleted, TzSQLOperator.Equal, false);
            dbManager.SetParam(TzFieldParam.FYearID, TZ_CI.FiscalYearID);
            dbManager.SetParam(TzFieldParam.LoginID, TZ_CI.UserID);
            dbManager.SetParam(TzFieldParam.TType, Convert.ToInt32(Type));
            objError = dbManager.dbSelect(out dt_LastTransaction);
            if (objError != TzCommandError.None)
            {
                return objError;
            }
            // The column is added after the row already exists. It is filled with Guid.Empty when
            // no transaction is found, so readers never see DBNull.
            dt_UserSettings.Columns.Add("lastTransactionFID", typeof(System.Guid));
            if (dt_LastTransaction.Rows.Count > 0)
            {
                dt_UserSettings.Rows[0]["lastTransactionFID"] = dt_LastTransaction.Rows[0]["transactionID"];
            }
            else
            {
                dt_UserSettings.Rows[0]["lastTransactionFID"] = Guid.Empty;
            }

            const TzReportGroup reportGroupId = TzReportGroup.BTR_Transaction;
            // Read access to report selection decides the template filter below. Templates come
            // from the current client when the user has access, and from ClientFID -1 otherwise.
            bool userCanChange = TZ_CI.Access(TzAccessArea.TransactionReportSelection, TzAccessMethod.Read);

            int transactionEditorTypeFID = -1;
            // The editor type comes from the input Transaction table only when CheckOnInputValues
            // accepts its first row as an Int32. Otherwise it stays -1 and filters templates on
            // that value.
            if (SQLTransaction.CheckOnInputValues(TZ_CI.ds_in, "Transaction", 1, "transactionEditorTypeFID", "System.Int32") == TzCommandError.None)
            {
                transactionEditorTypeFID = (int)TZ_CI.ds_in.Tables["Transaction"].Rows[0]["transactionEditorTypeFID"];
            }

            dbManager.Table = TzTable.Template;
            dbManager.SelFlt = dbManager.SelFlt.Empty | TzTemplateFilter.TemplateID | TzTemplateFilter.Description | TzTemplateFilter.IsDefault;
            dbManager.Criteria.Add(TzTemplateFilter.TemplateGroupFID, TzSQLOperator.Equal, transactionEditorTypeFID);
            dbManager.Criteria.Add(TzTemplateFilter.ClientFID, TzSQLOperator.Equal, userCanChange ? TZ_CI.ClientID : -1);
            dbManager.Order.Add(TzTemplateFilter.Description);
            DataTable dt_TransactionTemplate = null;
            objError = dbManager.dbSelect(out dt_TransactionTemplate);
            if (objError != TzCommandError.None)
            {
                return objError;
            }
            TZ_CI.AddOutTable(dt_TransactionTemplate);

            DataTable dt_ReportList = null;
            // Transaction-type reports of the BTR_Transaction group are listed for the client, VAT
            // period and report language, leaving out the types GetNotAllowedTypes returns. The
            // result is renamed TransactionReport before it is added to the output.
            objError = TzReportsManager.SelectReportList(true, dbManager, reportGroupId,
                new TzReportType[] { TzReportType.Transaction }, TZ_CI.ClientID, -1, TZ_CI.VatPeriodID, TZ_CI.RepLanguageID,
                null, TzReportHelper.GetNotAllowedTypes(TZ_CI), ref dt_ReportList);
            if (objError != TzCommandError.None)
            {
                return objError;
            }
            dt_ReportList.TableName = "TransactionReport";
            TZ_CI.AddOutTable(dt_ReportList);

            return objError;
        }

        /// <summary>
        /// Deletes the transaction with this guid under clientID. A soft delete sets IsDeleted,
        /// while a physical delete removes the row. When no matching row exists, the method returns
        /// None without doing anything. The same happens for a soft delete of a transaction that is
        /// already flagged. A physical delete of a flagged row goes ahead.
        /// </summary>
        internal static TzCommandError DeleteTransactionByID(TzNetClient TZ_CI, int clientID, Guid guidTransactionID, bool deletePhysically)
        {
            #region Init
            TzCommandError objError = TzCommandError.None;

            TzDBManager dbManager = new TzDBManager(TZ_CI, false);

            TzDataTable dt_Transaction = null;
            dbManager.Table = TzTable.Transaction;
            dbManager.SelFlt = dbManager.SelFlt.All;
            dbManager.FrnFlt = dbManager.FrnFlt.Empty | TzTransactionFrnFilter.WithDocFile;
            dbManager.Criteria.Add(TzTransactionFilter.TransactionID, TzSQLOperator.Equal, guidTransactionID);
            dbManager.Criteria.Add(TzTransactionFrnFilter.ClientFID, TzSQLOperator.Equal, clientID);
            objError = dbManager.dbSelect(out dt_Transaction);
            // A missing transaction also ends here with None, so a caller cannot tell "not found"
            // from a successful delete.
            if (objError != TzCommandError.None || dt_Transaction.Rows.Count == 0)
            {
                return objError;
            }
            TzDataRow dr_Transaction = dt_Transaction.Rows[0];
            var isDeleted = dr_Transaction[TzTransactionFilter.IsDeleted].BooleanValue;

            if (!deletePhysically && isDeleted)
            {
                return TzCommandError.None; // Already deleted
            }

            // When the caller's current view is Transaction_AT, that view's temp table is checked
            // and deleted before any data is changed.
            if (TZ_CI.CurrentView != null && TZ_CI.CurrentView.DataViewEnum == TzDataViewEnum.Transaction_AT)
            {
                TzDBDataViewManager dvm = null;
                objError = TzDBDataViewManager.CreateDVManagerByType(TZ_CI, TzDataViewEnum.Transaction_AT, out dvm);
                if (objError != TzCommandError.None)
                {
                    return objError;
                }

                objError = dbManager.dbCheckAndDeleteTable(dvm.TempTableName);
                if (objError != TzCommandError.None)
                {
                    return objError;
                }
            }

            #endregion
            //TZ-53340 Data di chiusura valida -- inizio
            #region Date Check
            dbManager.Table = TzTable.MandaLink;
            // Loads the client's closing record. Only its first row is compared with the
            // transaction.
            dbManager.SelFlt = dbManager.SelFlt.All;
            dbManager.Criteria.Add(TzMandaLinkFilter.ClientFID, TzSQLOperator.Equal, clientID);
            TzDataTable dt_MandaLink = null;
            objError = dbManager.dbSelect(out dt_MandaLink);
            if (objError != TzCommandError.None)
            {
                return objError;
            }

            if (dt_MandaLink.Rows.Count > 0)
            {
                TzDataRow tmpMandaLink = dt_MandaLink.Rows[0];
                // Deletion is refused only when both checks hold: the date is on or before the
                // last closed transaction date, and the last change is on or before the closing
                // creation time. Example: closing at Mar 31 with creation Apr 5 10:00. A
                // transaction dated Mar 20 and modified Apr 2 is refused, but one modified Apr 6
                // passes.
                if ((dr_Transaction[TzTransactionFilter.Date].DateValue <= tmpMandaLink[TzMandaLinkFilter.LastTransactionDate].DateValue) && dr_Transaction[TzTransactionFilter.ModifyDatetime].DateTimeValue <= tmpMandaLink[TzMandaLinkFilter.LastTransactionCreationDatetime].DateTimeValue)
                {
                    return TzCommandError.ParameterNotValidForDate;
                }
            }
            #endregion
            //TZ-53340 Data di chiusura valida -- fine
            #region  Variabili
            DateTime transactionDate = dr_Transaction[TzTransactionFilter.Date].DateValue;
            // These values are read before any row is deleted, because the posting cleanup and the
            // number range rollback below still need them.
            int transactionNumber = dr_Transaction[TzTransactionFilter.Number].IntValue;
            TzTransactionType transactionType = (TzTransactionType)dr_Transaction[TzTransactionFilter.TransactionType].IntValue;
            int numberRangeID = dr_Transaction[TzTransactionFilter.NumRangeFID].IntValue;
            bool afterVATPeriod = dr_Transaction[TzTransactionFilter.AfterVATPeriod].BooleanValue;
            bool existDocFiles = dr_Transaction[TzTransactionFrnFilter.WithDocFile].BooleanValue;
            #endregion

            #region BatchCheck
            // The client flag is read for TZ_CI.ClientID, which is not the clientID parameter used
            // by the other queries.
            dbManager.Table = TzTable.Client;
            dbManager.SelFlt = dbManager.SelFlt.Empty | TzClientFilter.AllowBookClosedFY;
            dbManager.Criteria.Add(TzClientFilter.ClientID, TzSQLOperator.Equal, TZ_CI.ClientID);
            DataTable dt_Client = null;
            objError = dbManager.dbSelect(out dt_Client);
            if (objError != TzCommandError.None)
            {
                return objError;
            }

            dbManager.Table = TzTable.FiscalYear;
            dbManager.SelFlt = dbManager.SelFlt.Empty | TzFiscalYearFilter.IsClosed | TzFiscalYearFilter.FYBeginDate | TzFiscalYearFilter.FYEndDate;
            dbManager.Criteria.Add(TzFiscalYearFilter.FiscalYearID, TzSQLOperator.Equal, TZ_CI.FiscalYearID);
            TzDataTable dt_FiscalYear = null;
            objError = dbManager.dbSelect(out dt_FiscalYear);
            if (objError != TzCommandError.None)
            {
                return objError;
            }

            DataTable dt_Settings = TZ_CI.ds_in.Tables["Settings"];
            // withWarning and delLinkedDoc are read from the first Settings row when those columns
            // exist. If they are missing, withWarings is false and deleteLinkedDocuments is null.
            bool withWarings = dt_Settings != null && dt_Settings.Columns.Contains("withWarning") ? (bool)dt_Settings.Rows[0]["withWarning"] : false;
            bool? deleteLinkedDocuments = dt_Settings != null && dt_Settings.Columns.Contains("delLinkedDoc") ? (bool?)dt_Settings.Rows[0]["delLinkedDoc"] : null;

            // The closed-year and out-of-period checks run only for a soft delete. A physical
            // delete skips them.
            if (!deletePhysically)
            {
                bool fyIsClosed = dt_FiscalYear.Rows[0][TzFiscalYearFilter.IsClosed].BooleanValue;
                DateTime fyBeginDate = dt_FiscalYear.Rows[0][TzFiscalYearFilter.FYBeginDate].DateValue;
                DateTime fyEndDate = dt_FiscalYear.Rows[0][TzFiscalYearFilter.FYEndDate].DateValue;
                var transactionIsOutOfFiscalYear = transactionDate < fyBeginDate || transactionDate > fyEndDate;

                var allowBookClosedFY = (bool)dt_Client.Rows[0]["allowBookClosedFY"];

                if (fyIsClosed)
                {
                    // In a closed fiscal year the delete is refused if warnings were requested, if
                    // the user cannot write FiscalYearReopen, or if the client does not allow
                    // booking in closed years. All three must allow it.
                    if (withWarings || !TZ_CI.SAR.Access(TzAccessArea.FiscalYearReopen, TzAccessMethod.Write) || !allowBookClosedFY)
                    {
                        return TzCommandError.FiscalYearClosed;
                    }
                }

                if (transactionIsOutOfFiscalYear)
                {
                    // A date outside the current fiscal year needs write access to
                    // FiscalYearReopen. Even with that access, the delete is refused when warnings
                    // were requested.
                    if (!TZ_CI.SAR.Access(TzAccessArea.FiscalYearReopen, TzAccessMethod.Write))
                    {
                        return TzCommandError.Validation_Transaction_NotDocDateInFiscalYearPeriod;
                    }
                    else
                    {
                        if (withWarings)
                        {
                            return TzCommandError.Validation_Transaction_NotDocDateInFiscalYearPeriod;
                        }
                    }
                }
            }
            #endregion

            #region TransactionLink
            // Any link that starts from this transaction blocks the deletion before anything has
            // been deleted.
            TzDataTable dt_TransactionLink = null;
            dbManager.Table = TzTable.TransactionLink;
            dbManager.SelFlt = dbManager.SelFlt.Empty | TzTransactionLinkFilter.FromTransactionID | TzTransactionLinkFilter.ToTransactionID;
            dbManager.Criteria.Add(TzTransactionLinkFilter.FromTransactionID, TzSQLOperator.Equal, guidTransactionID);
            objError = dbManager.dbSelect(out dt_TransactionLink);
            if (objError != TzCommandError.None)
            {
                return objError;
            }
            if (dt_TransactionLink.Rows.Count > 0)
            {
                return TzCommandError.Validation_Transaction_LinksFound;
            }

            // Past the check above, only links that point to this transaction can remain. They are
            // read so the transactions on their other side are known before the links themselves
            // are deleted.
            dt_TransactionLink = null;
            dbManager.Table = TzTable.TransactionLink;
            dbManager.SelFlt = dbManager.SelFlt.Empty | TzTransactionLinkFilter.FromTransactionID | TzTransactionLinkFilter.ToTransactionID;
            dbManager.Criteria.Add(TzTransactionLinkFilter.FromTransactionID, TzSQLOperator.Equal, guidTransactionID);
            dbManager.Criteria.GroupOperator(TzSQLGroupOperator.Or);
            dbManager.Criteria.Add(TzTransactionLinkFilter.ToTransactionID, TzSQLOperator.Equal, guidTransactionID);
            objError = dbManager.dbSelect(out dt_TransactionLink);
            if (objError != TzCommandError.None)
            {
                return objError;
            }
            dbManager.Table = TzTable.TransactionLink;
            dbManager.Criteria.Add(TzTransactionLinkFilter.FromTransactionID, TzSQLOperator.Equal, guidTransactionID);
            dbManager.Criteria.GroupOperator(TzSQLGroupOperator.Or);
            dbManager.Criteria.Add(TzTransactionLinkFilter.ToTransactionID, TzSQLOperator.Equal, guidTransactionID);
            objError = dbManager.dbDelete();
            if (objError != TzCommandError.None)
            {
                return objError;
            }
            if (dt_TransactionLink.Rows.Count > 0)
            {
                List<Guid> guidTransactions = new List<Guid>();
                foreach (TzDataRow drow in dt_TransactionLink.Rows)
                {
                    // Collects, without duplicates, the transactions on the other side of each
                    // link. Example: links P→X and Q→X, where X is this transaction, give [P, Q].
                    if (drow[TzTransactionLinkFilter.FromTransactionID].GuidValue != guidTransactionID && !guidTransactions.Contains(drow[TzTransactionLinkFilter.FromTransactionID].GuidValue))
                    {
                        guidTransactions.Add(drow[TzTransactionLinkFilter.FromTransactionID].GuidValue);
                    }

                    if (drow[TzTransactionLinkFilter.ToTransactionID].GuidValue != guidTransactionID && !guidTransactions.Contains(drow[TzTransactionLinkFilter.ToTransactionID].GuidValue))
                    {
                        guidTransactions.Add(drow[TzTransactionLinkFilter.ToTransactionID].GuidValue);
                    }
                }
                dbManager.Table = TzTable.Posting;
                dbManager.UpdFlt = dbManager.UpdFlt.Empty | TzPostingFilter.AfterOpenItem;
                // The postings of those linked transactions get AfterOpenItem set back to false,
                // because their links to this transaction no longer exist.
                dbManager.DataRow[TzPostingFilter.AfterOpenItem].Value = false;
                dbManager.Criteria.Add(TzPostingFilter.TransactionID, TzSQLOperator.Contains, guidTransactions);
                objError = dbManager.dbUpdate();
                if (objError != TzCommandError.None)
                {
                    return objError;
                }
            }
            #endregion TransactionLink

            #region Bank
            // Bank links of this transaction are deleted.
            dbManager.Table = TzTable.BankLink;
            dbManager.Criteria.Add(TzBankLinkFilter.TransactionID, TzSQLOperator.Equal, guidTransactionID);
            objError = dbManager.dbDelete();
            if (objError != TzCommandError.None)
            {
                return objError;
            }
            #endregion

            #region RecurrentTransaction
            // Recurrent-transaction links of this transaction are deleted.
            dbManager.Table = TzTable.RecurrentTransactionLink;
            dbManager.Criteria.Add(TzRecurrentTransactionLinkFilter.TransactionID, TzSQLOperator.Equal, guidTransactionID);
            objError = dbManager.dbDelete();
            if (objError != TzCommandError.None)
            {
                return objError;
            }
            #endregion

            #region ReportTransaction
            // Report rows that refer to this transaction are deleted.
            dbManager.Table = TzTable.ReportTransaction;
            dbManager.Criteria.Add(TzReportTransactionFilter.TransactionID, TzSQLOperator.Equal, guidTransactionID);
            objError = dbManager.dbDelete();
            if (objError != TzCommandError.None)
            {
                return objError;
            }
            #endregion ReportTransaction

            #region OnPosting

            // Postings are removed before the transaction row, and their cleanup takes the date,
            // posted flag (a posted transaction's balances are taken back), fiscal year and type
            // read from the transaction.
            objError = DeletePostingsByTransactionGuid(TZ_CI, clientID, guidTransactionID, transactionDate, dr_Transaction[TzTransactionFilter.isPosted].BooleanValue, dr_Transaction[TzTransactionFilter.FiscalYearFID].IntValue, transactionType, deletePhysically);
            if (objError != TzCommandError.None)
            {
                return objError;
            }
            #endregion

            #region InvoiceBalance

            // Invoice balance rows exist only for invoices, so they are deleted only for that
            // transaction type.
            if (transactionType == TzTransactionType.Invoice)
            {
                dbManager.Table = TzTable.InvoiceBalance;
                dbManager.Criteria.Add(TzInvoiceBalanceFilter.TransactionID, TzSQLOperator.Equal, guidTransactionID);
                objError = dbManager.dbDelete();
                if (objError != TzCommandError.None)
                {
                    return objError;
                }
            }
            #endregion

            #region Delete Document

            // Linked documents are handled only when the transaction has document files and was
            // not already flagged as deleted.
            if (existDocFiles && !isDeleted)
            {
                objError = OnTransactionFileManager.IsLinkedDocumentExists(TZ_CI, guidTransactionID, guidTransactionID, out var linkedDocumentExist);
                if (objError != TzCommandError.None)
                {
                    return objError;
                }

                // With no delLinkedDoc setting, any linked document blocks the delete. At that
                // point links, bank, recurrent, report and posting rows are already gone. A true
                // setting deletes the linked documents, and false calls LinkTransactionDocument
                // with true instead.
                if (deleteLinkedDocuments == null)
                {
                    // Se non devo cancellare, blocco la cancellazione se ho documenti.
                    if (linkedDocumentExist)
                    {
                        return TzCommandError.Validation_Transaction_LinkedDocumentsFound;
                    }
                }
                else if (linkedDocumentExist)
                {
                    if ((bool)deleteLinkedDocuments)
                    {
                        objError = OnTransactionFileManager.DeleteLinkedDocument(TZ_CI, guidTransactionID, guidTransactionID);
                    }
                    else
                    {
                        objError = OnTransactionFileManager.LinkTransactionDocument(TZ_CI, guidTransactionID, guidTransactionID, true, null, null);
                    }

                    if (objError != TzCommandError.None)
                    {
                        return objError;
                    }
                }
            }
            #endregion //FileExist

            #region Delete Transaction
            // A physical delete removes the row. A soft delete updates only IsDeleted, the
            // modifier and the modify time.
            if (deletePhysically)
            {
                dbManager.Table = TzTable.Transaction;
                dbManager.Criteria.Add(TzTransactionFilter.TransactionID, TzSQLOperator.Equal, guidTransactionID);
                objError = dbManager.dbDelete();
                if (objError != TzCommandError.None)
                {
                    return objError;
                }
            }
            else
            {
                dbManager.Table = TzTable.Transaction;
                dbManager.DataRow[TzTransactionFilter.IsDeleted].Value = true;
                dbManager.DataRow[TzTransactionFilter.ModifierID].Value = TZ_CI.UserID;
                dbManager.DataRow[TzTransactionFilter.ModifyDatetime].Value = DateTime.Now;
                dbManager.UpdFlt = dbManager.UpdFlt.Empty | TzTransactionFilter.IsDeleted | TzTransactionFilter.ModifierID | TzTransactionFilter.ModifyDatetime;
                dbManager.Criteria.Add(TzTransactionFilter.TransactionID, TzSQLOperator.Equal, guidTransactionID);
                objError = dbManager.dbUpdate();
                if (objError != TzCommandError.None)
                {
                    return objError;
                }
            }
            #endregion

            #region TransactionVerification
            // Skipped when the transaction was already flagged as deleted, because the earlier
            // soft delete already ran this step for the same number.
            if (!isDeleted)
            {
                // Deleting transaction N rolls back only the number range whose next number is
                // N+1, so a number is reclaimed only when this was the last one issued; the range
                // is matched by fiscal year, the transaction's own range and next number. Example:
                // deleting 42 finds a range whose next number is 43 and sets it back to 42.
                int transactionVerificationNumber = transactionNumber + 1;
                dbManager.Table = TzTable.NumRange;
                dbManager.SelFlt = dbManager.SelFlt.All;
                dbManager.Criteria.Add(TzNumRangeFilter.FiscalYearFID, TzSQLOperator.Equal, TZ_CI.FiscalYearID);
                dbManager.Criteria.Add(TzNumRangeFilter.NumberRangeID, TzSQLOperator.Equal, numberRangeID);
                dbManager.Criteria.Add(TzNumRangeFilter.NextNumber, TzSQLOperator.Equal, transactionVerificationNumber);
                TzDataTable dt_NextNumRange = null;
                objError = dbManager.dbSelect(out dt_NextNumRange);
                if (objError != TzCommandError.None)
                {
                    return objError;
                }

                // With no matching range, for example when a higher number has been issued since,
                // the range is left unchanged and the number is not reused.
                if (dt_NextNumRange.Rows.Count > 0)
                {
                    int nextNumRangeId = dt_NextNumRange.Rows[0].ID;
                    dbManager.Table = TzTable.NumRange;
                    dbManager.UpdFlt = dbManager.UpdFlt.Empty | TzNumRangeFilter.NextNumber;
                    dbManager.DataRow[TzNumRangeFilter.NextNumber].Value = transactionNumber;
                    dbManager.Criteria.Add(TzNumRangeFilter.NumberRangeID, TzSQLOperator.Equal, nextNumRangeId);
                    objError = dbManager.dbUpdate();
                    if (objError != TzCommandError.None)
                    {
                        return objError;
                    }
                }
            }
            #endregion
            return TzCommandError.None;
        }
    }
}
