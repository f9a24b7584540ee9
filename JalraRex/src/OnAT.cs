/*
 * Server-side command handlers for accounting transactions. Each static method reads the request
 * from TZ_CI and queries the transaction and posting tables through TzDBManager or a data-view
 * manager. The read handlers return their results with TZ_CI.AddOutTable, while the save handler
 * builds an update dataset for TzDataManager.Import. Every handler returns a TzCommandError and
 * stops at the first non-zero code it gets. The reads filter on TZ_CI.FiscalYearID. Transactions
 * and their postings are usually fetched in two selects that reuse one manager object, and
 * postings are tied back to their transactions by transaction ID.
 */
using System;
using System.Data;
using System.Collections.Generic;
using IxtaVik;

namespace JalraRex
{
    /// <summary>
    /// Contains all transaction related server-actions.
    /// </summary>
    internal partial class OnAT : TransactionCommon
    {
        /// <summary>
        /// Loads all the transactions into a dataset.
        /// </summary>
        /// <param name="TZ_CI">Server-side class handling the command received from the client</param>
        /// <returns>CommandError code - 0 on success</returns>
        internal static TzCommandError bllLoadTransactions(TzNetClient TZ_CI)
        {
            // Stays null when the request has no Transaction table, and then every transaction of
            // the fiscal year is loaded. A present but empty table gives an empty, non-null list,
            // so the ID criterion is still added.
            List<Guid> GuidList = null;

            if (TZ_CI.ds_in.Tables.Contains("Transaction"))
            {
                GuidList = new List<Guid>();
                // Each input row must carry a Guid in transactionID, because the unboxing cast
                // throws on DBNull or any other type.
                foreach (DataRow dr in TZ_CI.ds_in.Tables["Transaction"].Rows)
                    GuidList.Add((Guid)dr["transactionID"]);
            }

            // One manager serves both selects; table and field flags are assigned again before the
            // posting query.
            TzDBManager dbm = new TzDBManager(TZ_CI, false);

            dbm.Table = TzTable.tzTransaction;
            dbm.SelFlt = dbm.SelFlt.All;
            // Besides all transaction fields, only the document type is requested as a foreign
            // field.
            dbm.FrnFlt = dbm.FrnFlt.Empty | TzTransactionFrnFilter.DocType;
            dbm.Order.Add(TzTransactionFilter.DocDate);
            dbm.Criteria.Add(TzTransactionFilter.FiscalYearFID, TzSQLOperator.soEqual, TZ_CI.FiscalYearID, true);
            dbm.Criteria.Add(TzTransactionFilter.IsSimulation, TzSQLOperator.soEqual, false, true);
            // Deleted transactions (DeleteTransaction keeps them marked) are not listed.
            dbm.Criteria.Add(TzTransactionFilter.IsDeleted, TzSQLOperator.soEqual, false, true);
            if (GuidList != null)
                dbm.Criteria.Add(TzTransactionFilter.TransactionID, TzSQLOperator.soIn, GuidList, true);
            // DocumentFID is added to the order after DocDate, so rows come back by document date
            // and then by document.
            dbm.Order.Add(TzTransactionFilter.DocumentFID);
            DataTable dtTransactions = null;
            TzCommandError cmdErr = dbm.dbSelect(out dtTransactions);
            if (cmdErr != 0)
                return cmdErr;

            // Postings use the same fiscal-year, simulation, deletion and ID criteria, read
            // through the posting's foreign fields, plus account, title, cost centre, project and
            // code lookups.
            dbm.Table = TzTable.tzPosting;
            dbm.SelFlt = dbm.SelFlt.All;
            dbm.FrnFlt = dbm.FrnFlt.Empty
                | TzPostingFrnFilter.AccountList
                | TzPostingFrnFilter.AccountIndexList
                | TzPostingFrnFilter.AltAccList
                | TzPostingFrnFilter.TitlePst
                | TzPostingFrnFilter.ITPhPst
                | TzPostingFrnFilter.ITEmPst
                | TzPostingFrnFilter.ITUrPst
                | TzPostingFrnFilter.ITMsPst
                | TzPostingFrnFilter.IsExportPst
                | TzPostingFrnFilter.CostCentreFID
                | TzPostingFrnFilter.ProjectFID
                | TzPostingFrnFilter.AccountCode | TzPostingFrnFilter.CurrencyCode | TzPostingFrnFilter.VATCode;

            dbm.Order.Add(TzPostingFrnFilter.DocDate);
            dbm.Criteria.Add(TzPostingFrnFilter.FiscalYearFID, TzSQLOperator.soEqual, TZ_CI.FiscalYearID, true);
            dbm.Criteria.Add(TzPostingFrnFilter.IsSimulation, TzSQLOperator.soEqual, false, true);
            dbm.Criteria.Add(TzPostingFrnFilter.IsDeleted, TzSQLOperator.soEqual, false, true);
            if (GuidList != null)
                dbm.Criteria.Add(TzPostingFilter.TransactionID, TzSQLOperator.soIn, GuidList, true);
            // Within a document date, postings are ordered by the document-number prefix and then
            // by its numeric part.
            dbm.Order.Add(TzPostingFrnFilter.DocnumPrefixSort);
            dbm.Order.Add(TzPostingFilter.DocnumNumeric);

            DataTable dtPostings = null;
            cmdErr = dbm.dbSelect(out dtPostings);
            if (cmdErr != 0)
                return cmdErr;

            // Both tables are added only after both selects succeed, transactions first and
            // postings second, so an error leaves neither in the output.
            TZ_CI.AddOutTable(dtTransactions, null, true);
            TZ_CI.AddOutTable(dtPostings, null, true);

            return cmdErr;
        }

        /// <summary>
        /// Builds mass-change data from the transaction view: the transactions behind its rows, or
        /// only behind the selected rows if any exist, plus their postings, an account table and a
        /// VAT table.
        /// </summary>
        internal static TzCommandError bllGetTransactionsForMassChange(TzNetClient TZ_CI)
        {
            TzCommandError cmdErr = TzCommandError.NoError;

            DataSet ds_in = TZ_CI.ds_in;
            DataSet ds_out = TZ_CI.ds_out;

            TzDBDataViewManager dvMan = null;
            // The view manager for atTransaction supplies the view's filters and the client's
            // selected items.
            cmdErr = TzDBDataViewManager.GetInstance(TZ_CI, TzDataViewEnum.atTransaction, ref dvMan);
            if (cmdErr != TzCommandError.NoError)
                return cmdErr;

            TzDBManager dbmFiltTrn = new TzDBManager(TZ_CI, TzTable.tzPosting);

            // The view's filters are copied into the posting query first. The field selection is
            // then narrowed to the transaction ID, and the fiscal-year criterion is added.
            cmdErr = dvMan.FillDBManager(dbmFiltTrn, true);
            if (cmdErr != TzCommandError.NoError)
                return cmdErr;
            dbmFiltTrn.SelFlt = dbmFiltTrn.SelFlt.Empty | TzPostingFilter.TransactionID;
            dbmFiltTrn.FrnFlt = dbmFiltTrn.FrnFlt.Empty;
            dbmFiltTrn.Criteria.Add(TzPostingFrnFilter.FiscalYearFID, TzSQLOperator.soEqual, TZ_CI.FiscalYearID, true);

            DataTable dtData = null;
            // The last argument is true only when the view has selected items.
            cmdErr = dvMan.FillDBTable(dbmFiltTrn, ref dtData, dvMan.DataView.SelectedItems.Rows.Count > 0);
            if (cmdErr != TzCommandError.NoError)
                return cmdErr;

            DataTable dtSelectedData = null;
            List<Guid> GuidList = new System.Collections.Generic.List<Guid>();
            if (dvMan.DataView.SelectedItems.Rows.Count > 0)
            {
                // Clone copies the schema without rows. Each selected item's itemNum is used as an
                // index into dtData, so itemNum 0 imports the first result row.
                dtSelectedData = dtData.Clone();
                foreach (DataRow dr in dvMan.DataView.SelectedItems.Rows)
                    dtSelectedData.ImportRow(dtData.Rows[(int)dr["itemNum"]]);
            }
            else
                dtSelectedData = dtData;

            // Several postings share one transaction, so each ID is kept once: postings of
            // transactions A, A, B give the list A, B. Contains is a linear search over the list.
            foreach (DataRow dr in dtSelectedData.Rows)
            {
                Guid id = (Guid)(dr["transactionFID"]);
                if (GuidList.Contains(id))
                    continue;
                else
                    GuidList.Add(id);

            }

            TzDBManager dbm = new TzDBManager(TZ_CI, false);
            dbm.Table = TzTable.tzTransaction;
            dbm.SelFlt = dbm.SelFlt.All;

            // The transaction select is limited by the collected IDs alone and ordered by date,
            // then document.
            dbm.Criteria.Add(TzTransactionFilter.TransactionID, TzSQLOperator.soIn, GuidList, true);
            dbm.Order.Add(TzTransactionFilter.DocDate);
            dbm.Order.Add(TzTransactionFilter.DocumentFID);
            DataTable dtTransactions = null;
            cmdErr = dbm.dbSelect(out dtTransactions);
            if (cmdErr != 0)
                return cmdErr;

            dbm.Table = TzTable.tzPosting;
            dbm.SelFlt = dbm.SelFlt.All;
            // This posting query requests fewer foreign fields than the full load: the account
            // lists, the alternative account list, the title and one IT field.
            dbm.FrnFlt = dbm.FrnFlt.Empty
                | TzPostingFrnFilter.AccountList
                | TzPostingFrnFilter.AccountIndexList
                | TzPostingFrnFilter.AltAccList
                | TzPostingFrnFilter.TitlePst
                | TzPostingFrnFilter.ITPhPst;
            dbm.Criteria.Add(TzPostingFilter.TransactionID, TzSQLOperator.soIn, GuidList, true);
            dbm.Order.Add(TzPostingFrnFilter.DocDate);
            dbm.Order.Add(TzPostingFrnFilter.DocnumPrefixSort);
            dbm.Order.Add(TzPostingFilter.DocnumNumeric);

            DataTable dtPostings = null;
            cmdErr = dbm.dbSelect(out dtPostings);
            if (cmdErr != 0)
                return cmdErr;

            DataTable accountTable = null;
            cmdErr = GetAccountTable(TZ_CI, ref accountTable, -1);
            if (cmdErr != 0)
                return cmdErr;

            DataTable vatTable = null;
            // The VAT table is derived from the postings just selected, so it has to be fetched
            // after them.
            cmdErr = GetVATTable(TZ_CI, dtPostings, ref vatTable);
            if (cmdErr != 0)
                return cmdErr;

            // The four tables are added in a fixed order: transactions, postings, accounts, VAT.
            TZ_CI.AddOutTable(dtTransactions, null, true);
            TZ_CI.AddOutTable(dtPostings, null, true);
            TZ_CI.AddOutTable(accountTable, null, true);
            TZ_CI.AddOutTable(vatTable, null, true);

            return cmdErr;
        }

        /// <summary>
        /// Returns the posting rows of the transaction view. When the user lacks the bypass right,
        /// postings of other users in transactions that touch excluded accounts are masked.
        /// </summary>
        internal static TzCommandError bllGetTransactions(TzNetClient TZ_CI)
        {
            TzCommandError cmdErr = TzCommandError.NoError;

            DataSet ds_in = TZ_CI.ds_in;
            DataSet ds_out = TZ_CI.ds_out;

            TzDBDataViewManager dvMan = null;
            cmdErr = TzDBDataViewManager.GetInstance(TZ_CI, TzDataViewEnum.atTransaction, ref dvMan);
            if (cmdErr != TzCommandError.NoError)
                return cmdErr;

            TzDBManager dbmFiltTrn = new TzDBManager(TZ_CI, TzTable.tzPosting);
            dbmFiltTrn.Criteria.Add(TzPostingFrnFilter.FiscalYearFID, TzSQLOperator.soEqual, TZ_CI.FiscalYearID, true);

            // For a static view, unless ShowAllLastTransaction is set, only postings entered by
            // the current user are listed.
            if (dvMan.IsStatic && !TZ_CI.ShowAllLastTransaction)
                dbmFiltTrn.Criteria.Add(TzPostingFrnFilter.UserID, TzSQLOperator.soEqual, TZ_CI.UserID, true);

            DataTable dtData = null;
            cmdErr = dvMan.FillDBManager(dbmFiltTrn, true);
            if (cmdErr != TzCommandError.NoError)
                return cmdErr;

            cmdErr = dvMan.FillDBTable(dbmFiltTrn, ref dtData);
            if (cmdErr != TzCommandError.NoError)
                return cmdErr;

            // The masking below runs only for users without LimitedAdd access on accounts.
            if (!TZ_CI.Access(TzAccessArea.atAccount, TzAccessMethod.atasLimitedAdd)) //check if the user has bypass access-restrictions on the client
            {
                TzDataTable dt = null;
                // The posting query's manager is reused to select the IDs of the current client's
                // accounts that are marked ExcludedFromBD.
                dbmFiltTrn.Table = TzTable.tzAccount;
                dbmFiltTrn.SelFlt = dbmFiltTrn.SelFlt.Empty | TzAccountFilter.AccountID;
                dbmFiltTrn.Criteria.Add(TzAccountFrnFilter.ExcludedFromBD, TzSQLOperator.soEqual, true, true);
                dbmFiltTrn.Criteria.Add(TzAccountFrnFilter.ClientFID, TzSQLOperator.soEqual, TZ_CI.ClientID, true);
                cmdErr = dbmFiltTrn.dbSelect(out dt);
                if (cmdErr != TzCommandError.NoError)
                    return cmdErr;

                if (dt.Rows.Count > 0) //If any excluded accounts exists
                {
                    HashSet<Guid> transHide = new HashSet<Guid>() { };
                    // Account keys are joined with " , " into one IN list for DataTable.Select.
                    // For example, keys A and B give "accountFID in (A , B) OR vatAccountFID in (A
                    // , B)".
                    string accList = string.Empty;

                    foreach (TzDataRow accRow in dt.Rows)
                    {
                        accList += string.IsNullOrEmpty(accList) ? string.Empty : " , ";
                        accList += accRow.PKey.StringTrimValue;
                    }

                    DataRow[] splittedPostings = dtData.Select(string.Format("accountFID in ({0}) OR vatAccountFID in ({0})", accList));
                    // A transaction is hidden as a whole as soon as any one of its postings uses
                    // an excluded account, either as its account or as its VAT account.
                    if (splittedPostings.Length > 0)
                    {
                        // Starts as "<hidden>" and is passed by ref, so dbGetStringByID can
                        // replace it with the stored text for hiddenStringID.
                        string hiddenText = "<hidden>";
                        DataTable strTable = null;
                        cmdErr = TZ_CI.dbGetStringByID(hiddenStringID, ref strTable, ref hiddenText);
                        if (cmdErr != 0)
                            return cmdErr;

                        foreach (DataRow dr in splittedPostings) //All posting-rows containing restricted accounts. 
                        {
                            // The HashSet gathers each affected transaction once, however many of
                            // its postings matched.
                            Guid transFID = (Guid)dr["transactionFID"];
                            if (!transHide.Contains(transFID))
                                transHide.Add(transFID);
                        }

                        // One new TzPostingDataRow is reused as the source for every masked row.
                        TzDataRow pstDR = new TzPostingDataRow();
                        foreach (DataRow dr in dtData.Rows)
                        {
                            // The current user's own postings stay visible even inside a hidden
                            // transaction. Every other posting of such a transaction is
                            // overwritten in place from pstDR, and its text is set to the hidden
                            // text. The cast assumes userFID holds an int.
                            if ((int)dr["userFID"] != TZ_CI.UserID && transHide.Contains((Guid)dr["transactionFID"])) //All postings in transactions already containing restricted accounts
                            {
                                pstDR.ExportToDataRow(dr);
                                dr["text"] = hiddenText;
                            }
                        }
                    }
                }
            }

            // dtData is sent with any masking applied in place; when no excluded accounts exist,
            // it is sent as read.
            TZ_CI.AddOutTable(dtData, null, true);
            return cmdErr;
        }

        /// <summary>
        /// Selects export fields for every non-simulation transaction of the fiscal year and for
        /// their postings. It applies no ID or view filter.
        /// </summary>
        internal static TzCommandError bllGetTransactionsForExport(TzNetClient TZ_CI)
        {
            TzCommandError cmdErr = TzCommandError.NoError;
            TzDBManager dbmFiltTrn = new TzDBManager(TZ_CI, false);

            DataTable dtTransactions = null;
            dbmFiltTrn.Table = TzTable.tzTransaction;
            // Only the listed transaction columns are read, among them TransactionID and the
            // transaction type.
            dbmFiltTrn.SelFlt = dbmFiltTrn.SelFlt.Empty | TzTransactionFilter.DocDate | TzTransactionFilter.DocumentFID
                | TzTransactionFilter.TransactionFID | TzTransactionFilter.TransactionID | TzTransactionFilter.TransactionTypeEnum;
            dbmFiltTrn.Criteria.Add(TzTransactionFilter.FiscalYearFID, TzSQLOperator.soEqual, TZ_CI.FiscalYearID, true);
            dbmFiltTrn.Criteria.Add(TzTransactionFilter.IsSimulation, TzSQLOperator.soEqual, false, true);
            


            cmdErr = dbmFiltTrn.dbSelect(out dtTransactions);
            if (cmdErr != TzCommandError.NoError)
                return cmdErr;

            DataTable dtPostings = null;
            dbmFiltTrn.Table = TzTable.tzPosting;
            // Postings get inventory, item, quantity, measurement unit and amount fields in local
            // and foreign currency, plus TransactionID to match them to the transactions above.
            dbmFiltTrn.SelFlt = dbmFiltTrn.SelFlt.Empty | TzPostingFilter.InvenTableOwnerFID | TzPostingFilter.InventarySerial
                | TzPostingFilter.CategoryItemFID | TzPostingFilter.KindItemFID | TzPostingFilter.ItemDescription
                | TzPostingFilter.DocnumNumeric | TzPostingFilter.Amount | TzPostingFilter.LocalCurrencyAmount
                | TzPostingFilter.TransactionID | TzPostingFilter.MeasurementUnitFID | TzPostingFilter.Quantity
                | TzPostingFilter.ForeignCurrencyAmount;
            // Foreign fields add account data, external document state, cost centre, export flag,
            // IT posting and account data, and the title.
            dbmFiltTrn.FrnFlt = dbmFiltTrn.FrnFlt.Empty | TzPostingFrnFilter.AccountList | TzPostingFrnFilter.AccountIndexList
                | TzPostingFrnFilter.ExternalDocState | TzPostingFrnFilter.CostCentreFID | TzPostingFrnFilter.IsExportPst
                | TzPostingFrnFilter.ITCPosting | TzPostingFrnFilter.ITCAccount | TzPostingFrnFilter.TitlePst;
            dbmFiltTrn.Criteria.Add(TzPostingFrnFilter.FiscalYearFID, TzSQLOperator.soEqual, TZ_CI.FiscalYearID, true);
            dbmFiltTrn.Criteria.Add(TzPostingFrnFilter.IsSimulation, TzSQLOperator.soEqual, false, true);


            cmdErr = dbmFiltTrn.dbSelect(out dtPostings);
            if (cmdErr != TzCommandError.NoError)
                return cmdErr;

            TZ_CI.AddOutTable(dtTransactions, null, true);
            TZ_CI.AddOutTable(dtPostings, null, true);

            // At this point both selects succeeded, so NoError equals cmdErr.
            return TzCommandError.NoError;
        }

        /// <summary>
        /// Loads one transaction identified by the ID and type sent in the request.
        /// </summary>
        internal static TzCommandError bllGetTransaction(TzNetClient TZ_CI)
        {
            TzCommandError cmdErr = TzCommandError.NoError;
            // The incoming Transaction table is checked for these two fields before its first row
            // is read.
            cmdErr = TzDataManager.CheckInputValues(TZ_CI, TzTable.tzTransaction, 1,
                TzFilter.EmptyFilter | TzTransactionFilter.TransactionID | TzTransactionFilter.TransactionTypeEnum);
            if (cmdErr != TzCommandError.NoError)
                return cmdErr;

            TzDataRow dr = new TzDataRow(TZ_CI.GetDataTableIn(TzTable.tzTransaction).Rows[0]);
            cmdErr = GetTransaction(TZ_CI, dr);
            if (cmdErr != TzCommandError.NoError)
                return cmdErr;

            // Once the transaction is loaded, the result of AnalizeDefNumRange becomes the command
            // result.
            return AnalizeDefNumRange(TZ_CI);
        }

        /// <summary>
        /// Finds a transaction by document number within the current fiscal year, leaving out
        /// simulations and deleted (also replaced) transactions.
        /// </summary>
        internal static TzCommandError bllFindTransaction(TzNetClient TZ_CI)
        {
            TzCommandError cmdErr = TzCommandError.NoError;
            // The request must supply a DocumentFID, which is read from the first row of the
            // incoming Transaction table.
            cmdErr = TzDataManager.CheckInputValues(TZ_CI, TzTable.tzTransaction, 1, TzFilter.EmptyFilter | TzTransactionFilter.DocumentFID);
            if (cmdErr != TzCommandError.NoError)
                return cmdErr;

            DataTable dtTransaction = TZ_CI.GetDataTableIn(TzTable.tzTransaction);
            TzDataRow dr = new TzDataRow(dtTransaction.Rows[0]);

            // find by document number
            TzDBManager dbm = new TzDBManager(TZ_CI, false);
            dbm.Table = TzTable.tzTransaction;
            dbm.SelFlt = dbm.SelFlt.All;
            dbm.Order.Add(TzTransactionFilter.DocDate);
            dbm.Criteria.Add(TzTransactionFilter.FiscalYearFID, TzSQLOperator.soEqual, TZ_CI.FiscalYearID, true);
            dbm.Criteria.Add(TzTransactionFilter.IsSimulation, TzSQLOperator.soEqual, false, true);
            dbm.Criteria.Add(TzTransactionFilter.IsDeleted, TzSQLOperator.soEqual, false, true);
            dbm.Criteria.Add(TzTransactionFilter.DocumentFID, TzSQLOperator.soEqual, dr[TzTransactionFilter.DocumentFID].IntValue, true);

            DataTable dt;
            cmdErr = dbm.dbSelect(out dt);
            if (cmdErr != 0)
                return cmdErr;

            // Exactly one match is required. No match returns TransactionNotFound, and two or more
            // returns MultipleTrnOnSameDocnum: for example, two live transactions on document 1001
            // give that error.
            if (dt.Rows.Count == 0)
                return TzCommandError.TransactionNotFound;
            if (dt.Rows.Count > 1)
                return TzCommandError.MultipleTrnOnSameDocnum;

            dr = new TzDataRow(dt.Rows[0]);
            // The stored row found by the query is passed on, not the request row, so
            // GetTransaction gets all transaction fields.
            return GetTransaction(TZ_CI, dr);
        }

        /// <summary>
        /// Saves mass-changed transactions and postings from the request. They are imported
        /// together with the invoices, payments and payment runs linked to them.
        /// </summary>
        internal static TzCommandError bllSaveMassChangedTransactions(TzNetClient TZ_CI)
        {
            TzCommandError cmdErr = TzCommandError.NoError;

            DataSet ds_in = TZ_CI.ds_in;
            DataSet ds_out = TZ_CI.ds_out;

            TzDBManager dbm = new TzDBManager(TZ_CI, false);

            TzDataTable dtTransaction = new TzDataTable(ds_in.Tables["Transaction"]);
            TzDataTable dtPosting = new TzDataTable(ds_in.Tables["Posting"]);

            List<Guid> invList = new System.Collections.Generic.List<Guid>();
            List<Guid> paymentList = new System.Collections.Generic.List<Guid>();
            // Transactions of type ttEinFak go to the invoice list and ttMassBlock to the payment
            // list; other types join neither list.
            foreach (TzDataRow transDr in dtTransaction.Rows)
            {
                TzTransactionType trnType = (TzTransactionType)transDr[TzTransactionFilter.TransactionTypeEnum].IntValue;
                if (trnType == TzTransactionType.ttEinFak)
                    invList.Add(transDr.Guid);
                else if (trnType == TzTransactionType.ttMassBlock)
                    paymentList.Add(transDr.Guid);
            }

            // The dictionary is shared across all rows, so TransactionRowProcessing keeps its
            // number arrays between calls. The first failing row ends the save before anything is
            // imported.
            Dictionary<int, TzTransactionNumberArray> docNumArrayDictionary = new Dictionary<int, TzTransactionNumberArray>();
            foreach (TzDataRow dr in dtTransaction.Rows)
            {
                cmdErr = TransactionRowProcessing(TZ_CI, dr, null, docNumArrayDictionary);
                if (cmdErr != TzCommandError.NoError)
                    return cmdErr;
            }

            using (DataSet dsUpdate = new DataSet())
            {
                // Export turns the wrapper tables back into plain DataTables for the update set.
                dsUpdate.Tables.Add(dtTransaction.Export());
                dsUpdate.Tables.Add(dtPosting.Export());

                // Invoices are added only for invoice transactions, and only the current client's
                // non-void ones.
                if (invList.Count > 0)
                {
                    dbm.Table = TzTable.tzInvoice;
                    dbm.SelFlt = dbm.SelFlt.All;
                    dbm.FrnFlt = dbm.FrnFlt.Empty;
                    dbm.Criteria.Add(TzInvoiceFilter.TransactionFID, TzSQLOperator.soIn, invList, true);
                    dbm.Criteria.Add(TzInvoiceFilter.ClientFID, TzSQLOperator.soEqual, TZ_CI.ClientID, true);
                    dbm.Criteria.Add(TzInvoiceFilter.IsDocVoid, TzSQLOperator.soEqual, false, true);

                    DataTable dtInvoice = null;
                    cmdErr = dbm.dbSelect(out dtInvoice);
                    if (cmdErr != 0)
                        return cmdErr;

                    dsUpdate.Tables.Add(dtInvoice);
                }

                // Payment transactions bring both their non-void payments and their payment runs
                // for the current client.
                if (paymentList.Count > 0)
                {
                    dbm.Table = TzTable.tzPayment;
                    dbm.SelFlt = dbm.SelFlt.All;
                    dbm.FrnFlt = dbm.FrnFlt.Empty;
                    dbm.Criteria.Add(TzPaymentFilter.TransactionFID, TzSQLOperator.soIn, paymentList, true);
                    dbm.Criteria.Add(TzPaymentFrnFilter.ClientFID, TzSQLOperator.soEqual, TZ_CI.ClientID, true);
                    dbm.Criteria.Add(TzPaymentFrnFilter.IsDocVoid, TzSQLOperator.soEqual, false, true);

                    DataTable dtPayment = null;
                    cmdErr = dbm.dbSelect(out dtPayment);
                    if (cmdErr != 0)
                        return cmdErr;

                    dsUpdate.Tables.Add(dtPayment);

                    dbm.Table = TzTable.tzPaymentRun;
                    dbm.SelFlt = dbm.SelFlt.All;
                    dbm.FrnFlt = dbm.FrnFlt.Empty;
                    dbm.Criteria.Add(TzPaymentRunFilter.TransactionFID, TzSQLOperator.soIn, paymentList, true);
                    dbm.Criteria.Add(TzPaymentRunFrnFilter.ClientFID, TzSQLOperator.soEqual, TZ_CI.ClientID, true);
                    dbm.Criteria.Add(TzPaymentRunFrnFilter.IsDocVoid, TzSQLOperator.soEqual, false, true);

                    DataTable dtPaymentRun = null;
                    cmdErr = dbm.dbSelect(out dtPaymentRun);
                    if (cmdErr != 0)
                        return cmdErr;

                    dsUpdate.Tables.Add(dtPaymentRun);
                }

                TzDataManager dm = new TzDataManager(TZ_CI, true);
                // Every table goes into a single Import call of kind ikMassChange, filtered on the
                // transaction table; dsUpdate is disposed afterwards by the using block.
                cmdErr = dm.Import(TzImportKind.ikMassChange, TzFilter.EmptyFilter | TzTable.tzTransaction, dsUpdate, false);
                if (cmdErr != TzCommandError.NoError)
                    return cmdErr;
            }

            // The current view is cleared only after a successful import; any earlier error return
            // leaves it set.
            TZ_CI.CurrentView = null;
            return cmdErr;
        }

    }
}
