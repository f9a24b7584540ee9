/*
 * Saves one chart-of-accounts tree item from the input data set ds_in and returns the affected
 * rows in ds_out. The method first validates the input row and checks the access right for the
 * item's type. It then confirms the chart belongs to the current client and checks that the item's
 * code is not already taken. Depending on the type, it creates or updates the linked account, or
 * rejects a duplicate. It then inserts the tree item through bllNewCOATreeView, or updates it and
 * passes code and name changes on to its AccountRef items. Finally it returns the affected tree
 * rows and the account, computes a balance, and inserts, updates or deletes the item's assignment
 * row. One dbManager instance is reused for every query, and each step sets its Table, filters and
 * criteria before calling it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows.Forms;
using IxtaVik;

namespace JalraRex
{
    using System.ComponentModel.DataAnnotations;


    public sealed partial class TzNetClient : INetClient
    {
        /// <summary>
        /// Every database call is followed by an error-code check that returns at once, so the
        /// first non-_OK code is the result. Writes done before that point are not undone by this
        /// method.
        /// </summary>
        internal TzCommandError bllSaveCOATreeItem()
        {
            TzCommandError ec;

            // The same name serves both the input validation and the lookup of the input table in
            // ds_in.
            string tableName = "COATreeView";
            #region Check input data set

            // Each field is given as a name and a type, and string fields add a number after the
            // type (for example 255 for name and 22 for code). The data set must pass this check
            // before any row is read.
            if ((ec = CheckOnInputValues(ds_in, tableName, 1,
                #region Data row
                "coaTreeViewID_Src", typeof(int),
                "coaTreeViewID_Dst", typeof(int),
                "action", typeof(bool),
                "coaFID", typeof(int),
                "accAreaFID", typeof(int),
                "accountFID", typeof(int),
                "name", typeof(string), 255,
                "name2", typeof(string), 255,
                "name2usage", typeof(bool),
                "code", typeof(string), 22,
                "remarks", typeof(string), 256,
                "type", typeof(byte),
                "linesBefore", typeof(int),
                "isInvisible", typeof(bool),
                "pageBefore", typeof(bool),
                "isCredit", typeof(bool),
                "compareFID", typeof(int),
                "noAccBalance", typeof(bool)
            #endregion
                )) != TzCommandError._OK) return ec;
            #endregion

            // drIn gives raw access to the control columns that belong to the request, not to the
            // stored tree row: the source ID, the destination ID and the action flag.
            DataTable dtInTVItem = ds_in.Tables[tableName];
            DataRow drIn = dtInTVItem.Rows[0];
            // drAccount starts empty. It is filled from the Account input table only for
            // TypeAccount items, so account reads in other branches see an empty row.
            TzDataRow drAccount = new TzDataRow(TzTable.Account);
            // drCOATreeView wraps the same first input row and is the row later inserted or
            // updated. Its key and audit fields are overwritten before saving.
            TzDataRow drCOATreeView = new TzDataRow(dtInTVItem.Rows[0]);

            TzDBManager dbManager = new TzDBManager(this, TzTable.COATreeView);

            // A source ID of -1 skips the parent lookup below. The destination ID and the move
            // flag are used only when a new item is inserted.
            int coaTreeViewID_Src = (int)drIn["coaTreeViewID_Src"];
            int coaTreeViewID_Dst = (int)drIn["coaTreeViewID_Dst"];
            bool isActionMove = (bool)drIn["action"];
            // A key of -1 marks a new item. Both the access method and the uniqueness check depend
            // on this flag.
            bool isNewItem = drCOATreeView[TzCOATreeViewFilter.PKey].IntValue == -1;
            int coaFID = drCOATreeView[TzCOATreeViewFilter.COAFID].IntValue;
            // The type column is stored as a byte, so it is unboxed as byte before the cast to the
            // enum; unboxing straight to the enum would fail at run time.
            TzTreeItemType treeItemType = (TzTreeItemType)(byte)drIn["type"];

            #region Check Access-Rights
            // A new item needs Insert rights on its area and an existing item needs Update rights.
            TzAccessMethod accMethod = isNewItem
                ? TzAccessMethod.Insert
                : TzAccessMethod.Update;


            // Each item type maps to its own access area. A type value that matches none of these
            // cases passes without a rights check.
            switch (treeItemType)
            {
                case TzTreeItemType.TypeAccount:
                    if (!Access(TzAccessArea.COATreeView_GroupItem_EditAccount, accMethod))
                        return TzCommandError.AccessMethodNotAllowed;
                    break;

                case TzTreeItemType.AccountRef:
                    if (!Access(TzAccessArea.COATreeView_GroupItem_EditAccountRef, accMethod))
                        return TzCommandError.AccessMethodNotAllowed;
                    break;

                case TzTreeItemType.Artificial:
                    if (!Access(TzAccessArea.COATreeView_GroupItem_EditArtificial, accMethod))
                        return TzCommandError.AccessMethodNotAllowed;
                    break;

                case TzTreeItemType.Group:
                    if (!Access(TzAccessArea.COATreeView_GroupItem_EditGroup, accMethod))
                        return TzCommandError.AccessMethodNotAllowed;
                    break;

                case TzTreeItemType.Article:
                    if (!Access(TzAccessArea.COATreeView_GroupItem_EditArticle, accMethod))
                        return TzCommandError.AccessMethodNotAllowed;
                    break;

                case TzTreeItemType.PosCounter:
                    if (!Access(TzAccessArea.COATreeView_GroupItem_EditPosCounter, accMethod))
                        return TzCommandError.AccessMethodNotAllowed;
                    break;

                case TzTreeItemType.Comment:
                    if (!Access(TzAccessArea.COATreeView_GroupItem_EditComment, accMethod))
                        return TzCommandError.AccessMethodNotAllowed;
                    break;
            }
            #endregion


            TzDataTable tdWork = null;
            // Loads the chart header for coaFID, reading only its NoCOAEdit flag and its ClientID.
            dbManager.Table = TzTable.COAStruct;

            dbManager.SelFlt = TzFilter.EmptyFilter | TzCOAFilter.NoCOAEdit | TzCOAFilter.ClientID;
            dbManager.Criteria.Add(TzCOAFilter.COAID, TzSQLOperator.Equal, coaFID, true);

            ec = dbManager.dbSelect(out tdWork);
            if (ec != TzCommandError._OK) return ec;

            #region Check first returned row - are any rows at all - and is it correct set for current client
            // An unknown chart and a chart owned by another client both give COANotClientConform,
            // so the save cannot touch another client's tree.
            if (tdWork.Rows.Count == 0 || tdWork.Rows[0][TzCOAFilter.ClientID].IntValue != ClientID) return TzCommandError.COANotClientConform;
            #endregion

            // When this flag is true, TypeAccount saves write Account rows and Artificial items
            // are refused. When it is false, a TypeAccount save only records the existing account
            // ID so that its row can be returned.
            bool noCOAEdit = tdWork.Rows[0][TzCOAFilter.NoCOAEdit].BooleanValue;

            if (treeItemType == TzTreeItemType.TypeAccount)
            {
                #region If it is update procedure, start with check of input
                // Account items also need a one-row Account table. It is checked the same way and
                // then copied into drAccount.
                if ((ec = CheckOnInputValues(ds_in, TzTable.Account.ToString(), 1,
                    #region Data row
                    "accTypeFID", typeof(int),
                    "currencyFID", typeof(int),
                    "vatFID", typeof(int),
                    "costCenterFID", typeof(int),
                    "noAccDetails", typeof(bool),
                    "isCcRequired", typeof(bool),
                    "noZeroPrint", typeof(bool),
                    "noDirectPosting", typeof(bool),
                    "startingBalance", typeof(decimal),
                    "startingBalanceFC", typeof(decimal),
                    "inclInValuation", typeof(bool)
                    #endregion
                    )) != TzCommandError._OK) return ec;
                #endregion

                // Update Account-Part
                drAccount.Import(ds_in.Tables[TzTable.Account.ToString()].Rows[0]);
            }



            #region if it is not new COATreeView item, check if parent item is correct
            // These defaults apply when there is no source item: currency -1, the enum's default
            // type, and balanceOrNominal set to true. With these values the first clause of the
            // recalculation test further down cannot match.
            int currencyFID_Compare = -1;
            TzAccountTypeEnum accTypeFID_Compare = default(TzAccountTypeEnum);
            bool balanceOrNominal = true;
            if (coaTreeViewID_Src != -1)
            {
                TzDataTable tdCOATree_Src = null;
                dbManager.Table = TzTable.COATreeView;
                // The currency, account type and balance/nominal flag come from foreign columns of
                // the source item.
                dbManager.FrnFlt = TzFilter.EmptyFilter | TzCOATreeViewFrnFilter.CurrencyFID | TzCOATreeViewFrnFilter.BalanceOrNominal | TzCOATreeViewFrnFilter.AccTypeFID;
                dbManager.Criteria.Add(TzCOATreeViewFilter.PKey, TzSQLOperator.Equal, coaTreeViewID_Src, true);
                ec = dbManager.dbSelect(out tdCOATree_Src);
                if (ec != TzCommandError._OK) return ec;
                // A source ID that matches no row is reported as a corrupt parent and not treated
                // as "no source".
                if (tdCOATree_Src.Rows.Count == 0)
                    return TzCommandError.Source_Parent_Corrupt;

                // These three values are compared later, with the account's currency and with the
                // type of the updated row.
                currencyFID_Compare = tdCOATree_Src.Rows[0]["currencyFID"].IntValue;
                accTypeFID_Compare = (TzAccountTypeEnum)tdCOATree_Src.Rows[0]["accTypeFID"].IntValue;
                balanceOrNominal = tdCOATree_Src.Rows[0]["balanceOrNominal"].BooleanValue;
            }
            #endregion
            TzDataTable tdRES = null;
            int accountID = -1;
            int accountID_DstPar = -1;

            #region Check SNr. position, that is it is free
            // The code must be unique only for types not excluded here, such as TypeAccount, Group
            // and PosCounter. Comment, AccountRef, Artificial and Article items may share a code.
            if (treeItemType != TzTreeItemType.Comment && treeItemType != TzTreeItemType.AccountRef && treeItemType != TzTreeItemType.Artificial && treeItemType != TzTreeItemType.Article)
            {
                int dataCount = 0;
                // Counts items in the same chart with the same code, ignoring Artificial and
                // AccountRef items. The key exclusion is tied to isNewItem != true, so an existing
                // item does not count itself. Example: saving item 42 with code "1000" while
                // another account item already has "1000" gives a count of 1 and SNR_NotPossible.
                ec = dbManager.SetTable(TzTable.COATreeView)
                    .AddCriteria(TzCOATreeViewFilter.Code, TzSQLOperator.Equal, drCOATreeView[TzCOATreeViewFilter.Code].Value)
                    .AddCriteria(TzCOATreeViewFilter.COAFID, TzSQLOperator.Equal, drCOATreeView[TzCOATreeViewFilter.COAFID].Value)
                    .AddCriteria(TzCOATreeViewFilter.TreeItemType, TzSQLOperator.NotEqual, (int)TzTreeItemType.Artificial)
                    .AddCriteria(TzCOATreeViewFilter.TreeItemType, TzSQLOperator.NotEqual, (int)TzTreeItemType.AccountRef)
                    .AddCriteria(isNewItem != true, TzCOATreeViewFilter.PKey, TzSQLOperator.NotEqual, drCOATreeView.ID)
                    .dbCount(out dataCount);

                if (ec != TzCommandError._OK) return ec;

                if (dataCount != 0)
                    return TzCommandError.SNR_NotPossible;
            }
            #endregion



            #region Checks for saving specific item
            switch (treeItemType)
            {
                #region TzTreeItemType.TypeAccount
                // Only this branch writes Account rows, and only when the chart's noCOAEdit flag
                // is set.
                case TzTreeItemType.TypeAccount:

                    if (noCOAEdit)
                    {
                        // An AccountFID of -1 means the tree item has no account yet, so a new
                        // Account row is inserted.
                        if (drCOATreeView[TzCOATreeViewFilter.AccountFID].IntValue == -1)
                        {
                            // The foreign-currency starting balance is held aside and inserted as
                            // 0. It is then set through SetStartingBalance once the new account ID
                            // exists, and written back into the row so that later reads see the
                            // entered value.
                            var newBalanceFC = drAccount[TzAccountFilter.StartingBalanceFC].DecimalValue;
                            drAccount[TzAccountFilter.StartingBalanceFC].Value = 0;
                            dbManager.DataRow = drAccount;
                            dbManager.SelFlt = TzAccountFilter.AccountID;
                            ec = dbManager.dbInsert(out tdRES);
                            if (ec != TzCommandError._OK) return ec;
                            // drAccount is replaced by the inserted row, which carries the
                            // generated AccountID used below.
                            drAccount = tdRES.Rows[0];

                            ec = TzResultManager.SetStartingBalance(this, drAccount[TzAccountFilter.AccountID].IntValue, newBalanceFC, ClientID);
                            if (ec != TzCommandError._OK) return ec;

                            drAccount[TzAccountFilter.StartingBalanceFC].Value = newBalanceFC;

                            accountID = drAccount[TzAccountFilter.AccountID].IntValue;
                            // Reads the IDs of all the client's fiscal years, ordered by start
                            // date, so that balance rows can be created for each one.
                            dbManager.Table = TzTable.FiscalYear;
                            dbManager.SelFlt = TzFiscalYearFilter.FynAFID;
                            dbManager.Criteria.Add(TzFiscalYearFilter.ClientFID, TzSQLOperator.Equal, ClientID, true);
                            dbManager.Order.Add(TzFiscalYearFilter.YearFromDate, SortOrder.Ascending);
                            DataTable tdtFynAFIDs = null;
                            ec = dbManager.dbSelect(out tdtFynAFIDs);
                            if (ec != TzCommandError._OK) return ec;
                            // One zero-filled BalanceSumsFynA row is built and inserted once per
                            // fiscal year, changing only FynAFID on each pass. Example: three
                            // fiscal years give three inserts; a client with no fiscal year gets
                            // none.
                            dbManager.Table = TzTable.BalanceSumsFynA;
                            dbManager.DataRow[TzBalanceFilter.AccountFID].Value = drAccount[TzAccountFilter.AccountID].IntValue;
                            dbManager.DataRow[TzBalanceFilter.DebitLocAmount].Value = 0;
                            dbManager.DataRow[TzBalanceFilter.CreditLocAmount].Value = 0;
                            dbManager.DataRow[TzBalanceFilter.DiffDebitLocAmount].Value = 0;
                            dbManager.DataRow[TzBalanceFilter.DiffCreditLocAmount].Value = 0;
                            dbManager.DataRow[TzBalanceFilter.DebitForAmount].Value = 0;
                            dbManager.DataRow[TzBalanceFilter.CreditForAmount].Value = 0;
                            DataTable dtRes = null;
                            for (int i = 0; i < tdtFynAFIDs.Rows.Count; i++)
                            {
                                dbManager.DataRow[TzBalanceFilter.FynAFID].Value = (int)tdtFynAFIDs.Rows[i]["fiscalYearID"];
                                ec = dbManager.dbInsert(out dtRes);
                                if (ec != TzCommandError._OK) return ec;
                            }

                            // Links the tree item to the new account before it is saved.
                            drCOATreeView[TzCOATreeViewFilter.AccountFID].Value = drAccount[TzAccountFilter.AccountID].IntValue;

                            // Remembered so that the account can be pointed back at the tree item
                            // once bllNewCOATreeView has assigned its key.
                            accountID_DstPar = drAccount[TzAccountFilter.AccountID].IntValue;
                        }
                        else
                        {
                            #region Check that the account is linked to the client's COA
                            // An existing account may be edited only if some item of this chart
                            // already references it. Otherwise the save fails with
                            // COANotClientConform.
                            int linkedCount = 0;
                            dbManager.Table = TzTable.COATreeView;
                            dbManager.Criteria.Add(TzCOATreeViewFilter.COAFID, TzSQLOperator.Equal, coaFID, true);
                            dbManager.Criteria.Add(TzCOATreeViewFilter.AccountFID, TzSQLOperator.Equal, drAccount[TzAccountFilter.AccountID].IntValue, true);
                            ec = dbManager.dbCount(out linkedCount);
                            if (ec != TzCommandError._OK) return ec;
                            if (linkedCount == 0)
                                return TzCommandError.COANotClientConform;
                            #endregion

                            #region Check whether account type and "noAccDetails" are unchanged, because they cannot be changed for system relevant accounts
                            // For any type other than Revenue, an account referenced by one of the
                            // client's fiscal-year rows cannot be saved and gives
                            // AccountAssignedToFynA. Revenue accounts skip this check.
                            if (drAccount[TzAccountFilter.AccTypeFID].IntValue != TzAccountType.Revenue.IntValue())
                            {
                                int count = 0;
                                dbManager.Table = TzTable.FiscalYear;
                                dbManager.Criteria.Add(TzFiscalYearFilter.ClientFID, TzSQLOperator.Equal, ClientID, true);
                                dbManager.Criteria.Add(TzFiscalYearFilter.AccountFID, TzSQLOperator.Equal, drCOATreeView[TzCOATreeViewFilter.AccountFID].IntValue, true);
                                ec = dbManager.dbCount(out count);
                                if (ec != TzCommandError._OK) return ec;
                                if (count > 0)
                                    return TzCommandError.AccountAssignedToFynA;
                            }
                            #endregion

                            #region Check currency of connected COATreeView items
                            // A currency that differs from the source item's currency is allowed
                            // only if the account has no postings. With no source item the compare
                            // value is -1, so any real currency triggers the check. Example:
                            // source currency 3 and account currency 5 lead to the posting lookup.
                            if (currencyFID_Compare != drAccount[TzAccountFilter.CurrencyFID].IntValue)
                            {
                                bool used = false;
                                DataTable dataTableResult = null;
                                ArrayList aList = new ArrayList();


                                aList.Add(drCOATreeView[TzCOATreeViewFilter.AccountFID].IntValue);
                                // The posting check is given a one-element list holding the tree
                                // item's AccountFID and an empty string as its last argument.
                                ec = TransactionCommon.Posting.dbIsAccountsUsedInPostings(this, ref dataTableResult, ref used, aList, string.Empty);
                                if (ec != TzCommandError._OK) return ec;
                                if (used) return TzCommandError.AccountPosted;
                            }
                            #endregion

                            accountID = drAccount[TzAccountFilter.AccountID].IntValue;

                            #region Deallocating of starting balance from Work area
                            // Reads the account type as it is stored now. If the incoming type
                            // differs, the starting balance is cleared to 0 before the update.
                            TzDataTable tsr = null;
                            dbManager.Table = TzTable.Account;
                            dbManager.SelFlt = TzAccountFilter.AccTypeFID;
                            dbManager.Criteria.Add(TzAccountFilter.AccountID, TzSQLOperator.Equal, drAccount[TzAccountFilter.AccountID].IntValue, true);
                            ec = dbManager.dbSelect(out tsr);
                            if (ec != TzCommandError._OK) return ec;

                            if (!(tsr.Rows[0][TzAccountFilter.AccTypeFID].IntValue == drAccount[TzAccountFilter.AccTypeFID].IntValue))
                            {
                                ec = TzResultManager.SetStartingBalance(this, drAccount[TzAccountFilter.AccountID].IntValue, 0);
                                if (ec != TzCommandError._OK) return ec;
                            }
                            #endregion

                            // Updates every Account column except the key, the back-link to the
                            // tree item and StartingBalanceFC. The XOR removes these flags from
                            // All. The foreign-currency balance is then written only through
                            // SetStartingBalance.
                            dbManager.DataRow = drAccount;
                            dbManager.SelFlt = dbManager.SelFlt.Empty;
                            dbManager.UpdFlt = (TzFilter)TzAccountFilter.All ^
                                               TzAccountFilter.AccountID ^
                                               TzAccountFilter.COATreeViewFID ^
                                               TzAccountFilter.StartingBalanceFC;
                            dbManager.Criteria.Add(TzAccountFilter.AccountID, TzSQLOperator.Equal, drAccount[TzAccountFilter.AccountID].IntValue, true);
                            ec = dbManager.dbUpdate(out tdRES);
                            if (ec != TzCommandError._OK) return ec;

                            // This call uses the three-argument form of SetStartingBalance; the
                            // new-account path above uses a form that also takes ClientID.
                            ec = TzResultManager.SetStartingBalance(this, drAccount[TzAccountFilter.AccountID].IntValue, drAccount[TzAccountFilter.StartingBalanceFC].DecimalValue);
                            if (ec != TzCommandError._OK) return ec;
                        }
                    }
                    else
                    {
                        // When the chart is not editable, the account is not written. Its ID is
                        // still recorded so that its row is returned in ds_out.
                        if (drCOATreeView[TzCOATreeViewFilter.AccountFID].IntValue != -1)
                        {
                            accountID = drAccount[TzAccountFilter.AccountID].IntValue;
                        }
                    }
                    break;
                #endregion

                #region TzTreeItemType.Artificial
                case TzTreeItemType.Artificial:
                    // Artificial items cannot be saved at all in a chart whose noCOAEdit flag is
                    // set.
                    if (noCOAEdit) return TzCommandError.NotPossible4ArtificialItem;

                    // For a new Artificial item, any existing Artificial item in the same chart
                    // with the same AccountFID blocks the save with Artificial_AlreadyExist. Edits
                    // to an existing Artificial item skip this check.
                    if (drCOATreeView.PKey.IntValue == -1)
                    {
                        // Check, if artifical item with the same account exists. Don't allow to create a new one with the same account
                        dbManager.Table = TzTable.COATreeView;
                        dbManager.SelFlt = TzCOATreeViewFilter.PKey;
                        dbManager.Criteria.Add(TzCOATreeViewFilter.AccountFID, TzSQLOperator.Equal, drCOATreeView[TzCOATreeViewFilter.AccountFID].IntValue, true);
                        dbManager.Criteria.Add(TzCOATreeViewFilter.COAFID, TzSQLOperator.Equal, drCOATreeView[TzCOATreeViewFilter.COAFID].IntValue, true);
                        dbManager.Criteria.Add(TzCOATreeViewFilter.TreeItemType, TzSQLOperator.Equal, (byte)TzTreeItemType.Artificial, true);

                        TzDataTable tdResult = null;
                        ec = dbManager.dbSelect(out tdResult);
                        if (ec != TzCommandError._OK) return ec;
                        if (tdResult != null && tdResult.Rows.Count != 0)
                            return TzCommandError.Artificial_AlreadyExist;
                    }

                    break;
                #endregion

                #region TzTreeItemType.Article
                case TzTreeItemType.Article:
                    // A new Article is refused when its parent in the same chart already has an
                    // Article, so a parent gains no second Article through this path. The error
                    // code returned is PosCounter_AlreadyExist.
                    if (isNewItem)
                    {
                        dbManager.Table = TzTable.COATreeView;
                        dbManager.SelFlt = TzCOATreeViewFilter.PKey;
                        dbManager.Criteria.Add(TzCOATreeViewFilter.COAFID, TzSQLOperator.Equal, drCOATreeView[TzCOATreeViewFilter.COAFID].IntValue, true);
                        dbManager.Criteria.Add(TzCOATreeViewFilter.COATreeViewParentFID_l, TzSQLOperator.Equal, drCOATreeView[TzCOATreeViewFilter.COATreeViewParentFID_l].IntValue, true);
                        dbManager.Criteria.Add(TzCOATreeViewFilter.TreeItemType, TzSQLOperator.Equal, (byte)TzTreeItemType.Article, true);
                        dbManager.Order.Add(TzCOATreeViewFilter.Code, SortOrder.Ascending);
                        int count = 0;
                        ec = dbManager.dbCount(out count);
                        if (ec != TzCommandError._OK) return ec;
                        if (count > 0) return TzCommandError.PosCounter_AlreadyExist;
                    }
                    break;
                #endregion
            }
            #endregion


            #region Set additional fields
            // isNewItem and the uniqueness check have already read the incoming key. From here on
            // the row carries the source ID as its key, and that value is what the output lookup
            // and the assignment use.
            drCOATreeView[TzCOATreeViewFilter.PKey].Value = coaTreeViewID_Src;
            // Stamps the saving user and the local time on the row.
            drCOATreeView[TzCOATreeViewFilter.ChangedUserFID].Value = UserID;
            drCOATreeView[TzCOATreeViewFilter.ChangedTimestamp].Value = DateTime.Now;
            #endregion

            // Collects the IDs of tree rows to send back. The saved item's own ID is inserted at
            // the front just before the final select.
            List<int> lsCheckForFormat = new System.Collections.Generic.List<int>();

            if (isNewItem)
            {
                // The row is passed by ref so that it comes back with the key given by the insert.
                // The destination ID and the move flag decide where the new item goes.
                ec = bllNewCOATreeView(ref drCOATreeView, coaTreeViewID_Dst, isActionMove);
                if (ec != TzCommandError._OK) return ec;

                // Set only when an account was created above. It points the new account's
                // COATreeViewFID at the tree item's new key.
                if (accountID_DstPar != -1)
                {
                    dbManager.Table = TzTable.Account;
                    dbManager.DataRow[TzAccountFilter.COATreeViewFID].Value = drCOATreeView[TzCOATreeViewFilter.PKey].IntValue;
                    dbManager.UpdFlt = TzAccountFilter.COATreeViewFID;
                    dbManager.Criteria.Add(TzAccountFilter.AccountID, TzSQLOperator.Equal, accountID_DstPar, true);
                    ec = dbManager.dbUpdate(out tdRES);
                    if (ec != TzCommandError._OK) return ec;
                }

                #region Check, if TzTreeItemType.AccountRef points to an account item - it has to be reformatted too
                // A new AccountRef item also returns the TypeAccount item in the same chart that
                // holds the same AccountFID, so that the client can refresh both rows.
                // coatreeViewFIDParent_New holds that AccountFID value.
                if (treeItemType == TzTreeItemType.AccountRef)
                {
                    int coatreeViewFIDParent_New = drCOATreeView[TzCOATreeViewFilter.AccountFID].IntValue;
                    dbManager.Table = TzTable.COATreeView;
                    dbManager.SelFlt = TzCOATreeViewFilter.PKey;
                    dbManager.Criteria.Add(TzCOATreeViewFilter.COAFID, TzSQLOperator.Equal, coaFID, true);
                    dbManager.Criteria.Add(TzCOATreeViewFilter.AccountFID, TzSQLOperator.Equal, coatreeViewFIDParent_New, true);
                    dbManager.Criteria.Add(TzCOATreeViewFilter.TreeItemType, TzSQLOperator.Equal, (int)TzTreeItemType.TypeAccount, true);

                    TzDataTable tdResult = null;
                    ec = dbManager.dbSelect(out tdResult);
                    if (ec != TzCommandError._OK) return ec;
                    // Only the first matching account item is added to the list.
                    if (tdResult.Rows.Count > 0)
                        lsCheckForFormat.Add(tdResult.Rows[0].ID);
                }
                #endregion
            }
            else
            {
                #region Update COATreeView data row
                // Snapshot of the code and names before the update. It is compared with the
                // AccountRef items' names further down.
                TzDataTable tsrRes = null;
                dbManager.Table = TzTable.COATreeView;
                dbManager.SelFlt = TzFilter.EmptyFilter | TzCOATreeViewFilter.COATreeViewID |
                                    TzCOATreeViewFilter.Code |
                                    TzCOATreeViewFilter.Name |
                                    TzCOATreeViewFilter.Name2;
                dbManager.Criteria.Add(TzCOATreeViewFilter.COATreeViewID, TzSQLOperator.Equal, drCOATreeView[TzCOATreeViewFilter.COATreeViewID].IntValue, true);
                ec = dbManager.dbSelect(out tsrRes);
                if (ec != TzCommandError._OK) return ec;

                dbManager.DataRow = drCOATreeView;
                // The update returns AccountFID and COAFID plus foreign columns for the bookmark
                // flag, the balance/nominal flag and the account type. The later checks read these
                // from tdRES.
                dbManager.SelFlt = TzFilter.EmptyFilter | TzCOATreeViewFilter.AccountFID |
                                   TzCOATreeViewFilter.COAFID;
                dbManager.FrnFlt = TzFilter.EmptyFilter | TzCOATreeViewFrnFilter.BookMark |
                                    TzCOATreeViewFrnFilter.BalanceOrNominal |
                                    TzCOATreeViewFrnFilter.AccTypeFID;
                // The key, type, AccFID, chart, parent and SNr are excluded from the update, so an
                // existing item cannot be moved or retyped through this path.
                dbManager.UpdFlt = (TzFilter)TzCOATreeViewFilter.All ^
                                   TzCOATreeViewFilter.COATreeViewID ^
                                   TzCOATreeViewFilter.TreeItemType ^
                                   TzCOATreeViewFilter.AccFID ^
                                   TzCOATreeViewFilter.COAFID ^       
                                   TzCOATreeViewFilter.COATreeViewParentFID_l ^
                                   TzCOATreeViewFilter.SNr;
                dbManager.Criteria.Add(TzCOATreeViewFilter.COATreeViewID, TzSQLOperator.Equal, drCOATreeView[TzCOATreeViewFilter.COATreeViewID].IntValue, true);
                ec = dbManager.dbUpdate(out tdRES);
                if (ec != TzCommandError._OK) return ec;

                #region #region Check TzAccountType
                // The account type and balance/nominal flag of the updated row are compared with
                // the source values read earlier.
                TzAccountTypeEnum accTypeFID_Dst = (TzAccountTypeEnum)tdRES.Rows[0][TzCOATreeViewFrnFilter.AccTypeFID].IntValue;
                bool balaOrNominDst = tdRES.Rows[0][TzCOATreeViewFrnFilter.BalanceOrNominal].BooleanValue;

                // Recalculates client balances when any of three cases holds. (a) The source is
                // not flagged and has type Revenue or Expense. (b) The source is flagged with
                // Balance_Expenses or Balance_Revenue while the updated row is flagged with
                // Revenue or Expense. (c) The updated row is not flagged and has Balance_Expenses
                // or Balance_Revenue. Example: source flagged Balance_Revenue and target flagged
                // Expense matches (b).
                if (!balanceOrNominal &&
                        (accTypeFID_Compare == TzAccountTypeEnum.Revenue ||
                         accTypeFID_Compare == TzAccountTypeEnum.Expense) ||
                    (balanceOrNominal &&
                        ((accTypeFID_Compare == TzAccountTypeEnum.Balance_Expenses ||
                          accTypeFID_Compare == TzAccountTypeEnum.Balance_Revenue) &&
                         (balaOrNominDst &&
                          (accTypeFID_Dst == TzAccountTypeEnum.Revenue ||
                           accTypeFID_Dst == TzAccountTypeEnum.Expense))) ||
                     !balaOrNominDst &&
                        (accTypeFID_Dst == TzAccountTypeEnum.Balance_Expenses ||
                         accTypeFID_Dst == TzAccountTypeEnum.Balance_Revenue)))
                {
                    // The recalculation runs for the client in TZ_CI and only its error code is
                    // checked.
                    TzBalanceRecalculator balRecal = new TzBalanceRecalculator(TZ_CI);
                    bool completed;
                    ec = balRecal.UpdateClientBalance(TZ_CI.ClientID, out completed);
                    if (ec != TzCommandError._OK) return ec;
                }
                #endregion

                #region If Bookmark exists on this item, go through all bookmark items existed earlier and check them
                // When the updated item carries a bookmark, every AccountRef item in the same
                // chart with the same AccountFID receives the new code.
                if (tdRES.Rows[0][TzCOATreeViewFrnFilter.BookMark].BooleanValue)
                {
                    // Look for counterpart
                    TzDataTable tdMarkCounterPart = null;
                    dbManager.Table = TzTable.COATreeView;
                    dbManager.SelFlt = TzFilter.EmptyFilter | TzCOATreeViewFilter.PKey |
                                       TzCOATreeViewFilter.Code |
                                       TzCOATreeViewFilter.Name |
                                       TzCOATreeViewFilter.Name2;

                    dbManager.Criteria.Add(TzCOATreeViewFilter.COAFID, TzSQLOperator.Equal, tdRES.Rows[0][TzCOATreeViewFilter.COAFID].IntValue, true);
                    dbManager.Criteria.Add(TzCOATreeViewFilter.AccountFID, TzSQLOperator.Equal, tdRES.Rows[0][TzCOATreeViewFilter.AccountFID].IntValue, true);
                    dbManager.Criteria.Add(TzCOATreeViewFilter.TreeItemType, TzSQLOperator.Equal, ((int)TzTreeItemType.AccountRef), true);

                    ec = dbManager.dbSelect(out tdMarkCounterPart);
                    if (ec != TzCommandError._OK) return ec;

                    // The code is always copied to the reference. Name and Name2 are copied only
                    // if the reference's trimmed name matched the item's old name, so references
                    // with their own wording keep it. Example: old name "Cash"; a reference named
                    // "Cash" is renamed, and one named "Petty cash" is not.
                    foreach (TzDataRow row in tdMarkCounterPart.Rows)
                    {
                        dbManager.DataRow = drCOATreeView;
                        dbManager.SelFlt = TzFilter.EmptyFilter | TzCOATreeViewFilter.PKey |
                                           TzCOATreeViewFilter.Code;
                        dbManager.UpdFlt = TzCOATreeViewFilter.Code;

                        if (row[TzCOATreeViewFilter.Name].StringTrimValue == tsrRes.Rows[0][TzCOATreeViewFilter.Name].StringTrimValue)
                            dbManager.UpdFlt |= TzCOATreeViewFilter.Name;
                        if (row[TzCOATreeViewFilter.Name2].StringTrimValue == tsrRes.Rows[0][TzCOATreeViewFilter.Name2].StringTrimValue)
                            dbManager.UpdFlt |= TzCOATreeViewFilter.Name2;

                        dbManager.Criteria.Add(TzCOATreeViewFilter.COATreeViewID, TzSQLOperator.Equal, row.ID, true);
                        ec = dbManager.dbUpdate(out tdRES);
                        if (ec != TzCommandError._OK) return ec;

                        // Each updated reference is returned so that the client can refresh it.
                        lsCheckForFormat.Add(row.ID);
                    }
                }
                #endregion
                #endregion
            }

            // The saved item goes first, so the caller can find it at the front of the list passed
            // to the final select.
            lsCheckForFormat.Insert(0, drCOATreeView.ID);
            TzDataTable tdFormattedResult = null;
            dbManager.Table = TzTable.COATreeView;
            dbManager.SelFlt = TzCOATreeViewFilter.All;
            dbManager.FrnFlt = TzFilter.EmptyFilter | TzCOATreeViewFrnFilter.COATreeViewParentCode |
                                TzCOATreeViewFrnFilter.BookMark;
            // Returns all listed rows, limited to the current client, together with the parent
            // code and the bookmark flag.
            dbManager.Criteria.Add(TzCOATreeViewFilter.COATreeViewID, TzSQLOperator.In, lsCheckForFormat, true);
            dbManager.Criteria.Add(TzCOATreeViewFrnFilter.ClientFID, TzSQLOperator.Equal, ClientID, true);
            ec = dbManager.dbSelect(out tdFormattedResult);
            if (ec != TzCommandError._OK) return ec;
            ds_out.Tables.Add(tdFormattedResult);
            // The key is captured here because the assignment at the end must point at this tree
            // item.
            int coaTreeViewIDCaptured = drCOATreeView.PKey.IntValue;

            // accountID is set only by the TypeAccount branch. Other types return no account row.
            if (accountID != -1)
            {
                TzDataTable tdOrigAcc = null;
                dbManager.Table = TzTable.Account;

                dbManager.SelFlt = TzAccountFilter.All;
                dbManager.FrnFlt = TzFilter.EmptyFilter | TzAccountFrnFilter.Client |
                                   TzAccountFrnFilter.FiscalYear |
                                   TzAccountFrnFilter.Total4COA |
                                   TzAccountFrnFilter.CurrencyMDiv |
                                   TzAccountFrnFilter.CurrencyMRate |
                                   TzAccountFrnFilter.CurrencyMthd |
                                   TzAccountFrnFilter.Currency;

                // These parameters supply the client, fiscal year and language to the foreign
                // columns, including the COA total checked below.
                dbManager.SetParam(TzFieldParam.ClientFID, ClientID);
                dbManager.SetParam(TzFieldParam.FYNAFID, FiscalYearID);
                dbManager.SetParam(TzFieldParam.LanguageFID, LocLanguageID);
                dbManager.Criteria.Add(TzAccountFilter.AccountID, TzSQLOperator.Equal, accountID, true);

                ec = dbManager.dbSelect(out tdOrigAcc);
                if (ec != TzCommandError._OK) return ec;

                // Extra steps run when the account is flagged IsDebt.
                if (tdOrigAcc.Rows[0][TzAccountFilter.IsDebt].BooleanValue)
                {
                    #region Special Case IsDebt
                    // A non-zero COA total blocks the save with
                    // AccountIsDebtCannotBeRemovedFromCOA.
                    if (tdOrigAcc.Rows[0][TzAccountFrnFilter.Total4COA].DecimalValue != 0)
                        return TzCommandError.AccountIsDebtCannotBeRemovedFromCOA;

                    // Fetched once and used for both debtors and creditors. A non-_OK value means
                    // linked partners stop the save with that code.
                    TzCommandError allowErrorIsDossierAssigned = this.readQuery.IsAllowError(TzCommandError.MergePartners_DelAssocPartner);

                    dbManager.Table = TzTable.Debtor;
                    dbManager.SelFlt = TzDebtorFilter.DebtorID;
                    dbManager.Criteria.Add(TzDebtorFilter.AccountFID, TzSQLOperator.Equal, accountID, true);
                    dbManager.Criteria.Add(TzDebtorFrnFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID, true);
                    TzDataTable tdRes;
                    ec = dbManager.dbSelect(out tdRes);
                    if (ec != TzCommandError._OK) return ec;
                    // When the request allows it, the AccountFID of the debtors linked to this
                    // account is rewritten, selected by their ID list.
                    if (tdRes.Rows.Count > 0)
                    {
                        if (allowErrorIsDossierAssigned != TzCommandError._OK) return allowErrorIsDossierAssigned;

                        dbManager.Table = TzTable.Debtor;
                        dbManager.UpdFlt = TzDebtorFilter.AccountFID;
                        dbManager.Criteria.Add(TzDebtorFilter.DebtorID, TzSQLOperator.In, TzIxtaVikHelper.ToIntList(tdRes), true);
                        ec = dbManager.dbUpdate();
                        if (ec != TzCommandError._OK) return ec;
                    }
                    #endregion

                    #region Special Case IsCred
                    TzDataTable tdResCred;
                    dbManager.Table = TzTable.Creditor;
                    dbManager.SelFlt = TzCreditorFilter.CreditorID;
                    dbManager.Criteria.Add(TzCreditorFilter.AccountFID, TzSQLOperator.Equal, accountID, true);
                    dbManager.Criteria.Add(TzCreditorFrnFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID, true);
                    ec = dbManager.dbSelect(out tdResCred);
                    if (ec != TzCommandError._OK) return ec;

                    // The same rule applies to creditors linked to the account.
                    if (tdResCred.Rows.Count > 0)
                    {
                        if (allowErrorIsDossierAssigned != TzCommandError._OK) return allowErrorIsDossierAssigned;

                        dbManager.Table = TzTable.Creditor;
                        dbManager.UpdFlt = TzCreditorFilter.AccountFID;
                        dbManager.Criteria.Add(TzCreditorFilter.CreditorID, TzSQLOperator.In, TzIxtaVikHelper.ToIntList(tdResCred), true);
                        ec = dbManager.dbUpdate();
                        if (ec != TzCommandError._OK) return ec;
                    }
                    #endregion

                    #region Special Case IsLot
                    // References from these tables and default filters are passed to the remover
                    // as allowed errors. The remover then runs on the exported account row and
                    // writes its results into ds_out.
                    var allowedErrors = new List<Enum>();
                    allowedErrors.Add(TzTable.COATreeView);
                    allowedErrors.Add(TzTable.StockItem);
                    allowedErrors.Add(TzTable.Debtor);
                    allowedErrors.Add(TzTable.Creditor);
                    allowedErrors.Add(TzTable.VatRate);
                    allowedErrors.Add(TzTable.BankAccount);
                    allowedErrors.Add(TzTable.VehicleCo);
                    allowedErrors.Add(TzTable.VehicleLogBook);
                    allowedErrors.Add(TzIsDefaultFilter.DfltCred);
                    allowedErrors.Add(TzIsDefaultFilter.DfltDebt);

                    var reAccount = new TzRemover(tdOrigAcc.Export(), allowedErrors) { ShowTopItem = false };
                    ec = reAccount.Remove(this, ds_out, false);
                    if (ec != TzCommandError._OK) return ec;
                    #endregion

                    #region Special Case IsBank
                    // The account is refused if any non-deleted bank account still references it,
                    // and this check runs after the remover step.
                    int count = 0;
                    dbManager.Table = TzTable.BankAccount;
                    dbManager.SelFlt = TzBankAccountFilter.All;
                    dbManager.Criteria.Add(TzBankAccountFilter.AccountFID, TzSQLOperator.Equal, tdOrigAcc.Rows[0].ID, true);
                    dbManager.Criteria.Add(TzBankAccountFilter.IsDeleted, TzSQLOperator.Equal, false, true);
                    ec = dbManager.dbCount(out count);
                    if (ec != TzCommandError._OK) return ec;
                    if (count > 0)
                        return TzCommandError.BankAccount_Exists_4_Account;

                    #endregion
                }

                // The full account row is returned alongside the tree rows.
                AddOutTable(tdOrigAcc);
            }

            // A one-row table with "balance" and "balanceFC" decimal columns. Both columns are
            // filled further down.
            DataRow drRow = new DataTable("Balance")
                {
                    Columns = { { "balance", typeof(decimal) }, { "balanceFC", typeof(decimal) } }
                }.NewRow();

            string strAccListAcc = "";

            if (treeItemType == TzTreeItemType.Group && ec != TzCommandError._OK) return ec;

            // For an Article, the balance covers the TypeAccount items under the same parent in
            // the same chart. TableRowsToList turns their accountFID column into a list string.
            if (treeItemType == TzTreeItemType.Article)
            {
                TzDataTable tdRes;
                dbManager.Table = TzTable.COATreeView;
                dbManager.SelFlt = TzCOATreeViewFilter.AccountFID;
                dbManager.Criteria.Add(TzCOATreeViewFilter.COATreeViewParentFID_l, TzSQLOperator.Equal, drCOATreeView[TzCOATreeViewFilter.COATreeViewParentFID_l].IntValue, true);
                dbManager.Criteria.Add(TzCOATreeViewFilter.COAFID, TzSQLOperator.Equal, drCOATreeView[TzCOATreeViewFilter.COAFID].IntValue, true);
                dbManager.Criteria.Add(TzCOATreeViewFilter.TreeItemType, TzSQLOperator.Equal, ((byte)TzTreeItemType.TypeAccount), true);

                ec = dbManager.dbSelect(out tdRes);
                if (ec != TzCommandError._OK) return ec;

                strAccListAcc = TableRowsToList(tdRes, "accountFID");
            }

            decimal decBalance = 0;
            decimal decBalanceFC = 0;

            // For a PosCounter, the counter detail rows of this item supply the tree item and
            // account IDs for CalculateBalance in the current fiscal year. With no detail rows,
            // the balance stays 0.
            if (treeItemType == TzTreeItemType.PosCounter)
            {
                TzDataTable tdRes;
                dbManager.Table = TzTable.CounterDetail;
                dbManager.SelFlt |= TzFilter.EmptyFilter | TzCounterDetailFilter.COATreeViewFID | TzCounterDetailFilter.AccountFID;
                dbManager.Criteria.Add(TzCounterDetailFilter.CounterFID, TzSQLOperator.Equal, drCOATreeView[TzCOATreeViewFilter.PKey].IntValue, true);

                ec = dbManager.dbSelect(out tdRes);
                if (ec != TzCommandError._OK) return ec;

                if (tdRes.Rows.Count != 0)
                    ec = Balance.CalculateBalance(this, ref decBalance, ref decBalanceFC, tdRes, FiscalYearID);
                else
                {
                    drRow["balance"] = 0;
                    drRow["balanceFC"] = 0;
                }
            }
            else
            {
                // For other types, the balance is computed only when an account list was built,
                // which happens for Articles; otherwise both values stay 0.
                decBalance = 0;
                if (strAccListAcc.Length != 0)
                {
                    ec = Balance.CalculateBalanceByAccountListAndFiscalYearFID(this, ref decBalance, ref decBalanceFC, strAccListAcc, FiscalYearID);
                    if (ec != TzCommandError._OK) return ec;
                }
                drRow["balance"] = decBalance;
                drRow["balanceFC"] = decBalanceFC;
            }

            // Written again after either branch, so the row always ends with the final decimal
            // values, including those from the PosCounter path.
            drRow["balance"] = decBalance;
            drRow["balanceFC"] = decBalanceFC;

            // Save assignment
            #region Save Assignment
            if (treeItemType == TzTreeItemType.TypeAccount ||
                 treeItemType == TzTreeItemType.AccountRef ||
                 treeItemType == TzTreeItemType.PosCounter ||
                 treeItemType == TzTreeItemType.Article ||
                 treeItemType == TzTreeItemType.Group)
            {
                // Only these five types carry an assignment. The request must then include a
                // one-row Assignment table with the five partner, interest, liquidity and
                // depreciation FIDs.
                if ((ec = CheckOnInputValues(ds_in, TzTable.Assignment.ToString(), 1,
                        #region Data row
                        "capitalPartnerFID", typeof(int),
                        "interestFID", typeof(int),
                        "liquidityGroupFID", typeof(int),
                        "privatePartnerFID", typeof(int),
                        "depreciationFID", typeof(int)
                        #endregion
                        )) != TzCommandError._OK) return ec;

                // The assignment starts with key -1 and is tied to the captured tree item key, so
                // one assignment row belongs to one tree item.
                TzDataRow drInAssigment = new TzDataRow(TzTable.Assignment);
                drInAssigment.Import(ds_in.Tables[TzTable.Assignment.ToString()].Rows[0]);
                drInAssigment.PKey.Value = -1;
                drInAssigment[TzAssignmentFilter.COATreeViewFID].Value = coaTreeViewIDCaptured;

                DataTable dtAssigment = null;
                dbManager.Table = TzTable.Assignment;
                #region Organize SELect
                dbManager.SelFlt = TzAssignmentFilter.AssignmentID;
                dbManager.Criteria.Add(TzAssignmentFilter.COATreeViewFID, TzSQLOperator.Equal, drInAssigment[TzAssignmentFilter.COATreeViewFID].IntValue, true);
                #endregion
                ec = dbManager.dbSelect(out dtAssigment);
                if (ec != TzCommandError._OK) return ec;

                // If an assignment already exists for the item, its key is taken, and the steps
                // below update or delete it instead of inserting a new one.
                if (dtAssigment.Rows.Count > 0)
                    drInAssigment.PKey.Value = (int)dtAssigment.Rows[0]["assignmentID"];

                // If all five FIDs are -1, an existing assignment is deleted and no new one is
                // created. If there is no existing assignment, the method falls through to the
                // final return.
                if (drInAssigment[TzAssignmentFilter.CapitalPartnerFID].IntValue == -1 &&
                    drInAssigment[TzAssignmentFilter.InterestFID].IntValue == -1 &&
                    drInAssigment[TzAssignmentFilter.DepreciationFID].IntValue == -1 &&
                    drInAssigment[TzAssignmentFilter.LiquidityGroupFID].IntValue == -1 &&
                    drInAssigment[TzAssignmentFilter.PrivatePartnerFID].IntValue == -1)
                {
                    if (drInAssigment.PKey.IntValue != -1)
                    {
                        dbManager.Criteria.Add(TzAssignmentFilter.PKey, TzSQLOperator.Equal, drInAssigment.PKey.IntValue, true);
                        ec = dbManager.dbDelete();
                        return ec;
                    }
                }
                else
                {
                    dbManager.DataRow = drInAssigment;

                    // With key -1 a new assignment is inserted. Otherwise every column except the
                    // key and the tree item link is updated. Either way, that call's code is the
                    // method's result.
                    if (drInAssigment.PKey.IntValue == -1)
                    {
                        ec = dbManager.dbInsert();
                        return ec;
                    }
                    else
                    {

                        dbManager.UpdFlt = (TzFilter)TzAssignmentFilter.All ^ TzAssignmentFilter.PKey ^ TzAssignmentFilter.COATreeViewFID;
                        dbManager.Criteria.Add(TzAssignmentFilter.PKey, TzSQLOperator.Equal, drInAssigment.PKey.IntValue, true);

                        ec = dbManager.dbUpdate();
                        return ec;
                    }
                }
            }
            #endregion

            // Reached by types without an assignment, and by an empty assignment with no existing
            // row. The result is the last error code set above.
            return ec;
        }
    }
}
