/*
 * Builds the reply for creating a new chart-of-accounts tree item. It validates the input row,
 * checks the caller's New right for the requested item type, confirms that the parent chart
 * belongs to the current client, and then fills ds_out with the lookup tables for that type. One
 * TzDBManager serves every query; its Table, SelFlt and criteria are set again before each
 * dbSelect. Defaults gathered along the way are collected in a TzCOATreeViewSettingsConfig and
 * sent as a "Settings" table. Any failing step returns its error at once, so ds_out may already
 * hold some tables when an error comes back.
 */
using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;
using IxtaVik;

namespace JalraRex
{
    public sealed partial class TzNetClient : INetClient
    {
        /// <summary>
        /// Returns OK once all output tables are added. Returns SystemNoAccess when the right for
        /// the item type is missing, and NewCOATreeItemParentItemDoesNotBelongToThisClient when the
        /// chart row is absent or belongs to another client. Returns SystemNDEFINED for an unlisted
        /// type or an account area not found exactly once. Any error from the input check or from a
        /// query is passed through unchanged.
        /// </summary>
        internal TzCommandError bllNewCOATreeItem()
        {
            TzCommandError tErr = TzCommandError.OK;

            // Check on input values
            string sIn = "COATreeView";
            // The input check covers table "COATreeView" in ds_in with the listed column name and
            // type pairs: coaFID, accAreaFID and coaTreeViewID as int, and type as Byte. If the
            // check fails, its error is returned before any row is read.
            tErr = this.CheckOnInputValues(this.ds_in, sIn
                                                      , 1, new object[]{"coaFID", typeof(int) 
                                                                       ,"accAreaFID", typeof(int)
                                                                       ,"type", typeof(Byte)
                                                                       ,"coaTreeViewID", typeof(int)});
            if (tErr != TzCommandError.OK) return tErr;

            DataTable dtCOATreeViewIn = this.ds_in.Tables[sIn];
            // Only the first input row is used. The type column holds a Byte, so it is unboxed as
            // Byte and then converted to the item type enum.
            TzTreeItemType eType = (TzTreeItemType)(Byte)dtCOATreeViewIn.Rows[0]["type"];
            // drIn gives filter-keyed access to the input row. Every later criterion takes its
            // values from drIn, and the row goes back to the caller at the end.
            TzDataRow drIn = new TzDataRow(dtCOATreeViewIn.Rows[0]);

            // Access functions for new items
            switch (eType)
            {
                // Each listed type checks its own access area with method New. A type not listed
                // here passes this switch unchecked and still runs the parent and forerunner
                // queries. The default branch of the second switch then rejects it with
                // SystemNDEFINED.
                case TzTreeItemType.COAItem:
                    if (!this.Access(TzAccessArea.COatree, TzAccessMethod.New))
                        return TzCommandError.SystemNoAccess;
                    break;
                case TzTreeItemType.MasterAccount:
                    if (!this.Access(TzAccessArea.COaTreeAccountsNewAccount, TzAccessMethod.New))
                        return TzCommandError.SystemNoAccess;
                    break;
                case TzTreeItemType.OffsetAccount:
                    if (!this.Access(TzAccessArea.COaTreeAccountsNewOffsetAccount, TzAccessMethod.New))
                        return TzCommandError.SystemNoAccess;
                    break;
                case TzTreeItemType.AccAccount:
                    if (!this.Access(TzAccessArea.COaTreeAccountsNewAccAccount, TzAccessMethod.New))
                        return TzCommandError.SystemNoAccess;
                    break;
                case TzTreeItemType.OffsetAccAccount:
                    if (!this.Access(TzAccessArea.COaTreeAccountsNewOffsetAccAccount, TzAccessMethod.New))
                        return TzCommandError.SystemNoAccess;
                    break;
                case TzTreeItemType.Condensator:
                    if (!this.Access(TzAccessArea.COaTreeAccountsNewCondensator, TzAccessMethod.New))
                        return TzCommandError.SystemNoAccess;
                    break;
                case TzTreeItemType.Compare:
                    if (!this.Access(TzAccessArea.COaTreeAccountsNewCompare, TzAccessMethod.New))
                        return TzCommandError.SystemNoAccess;
                    break;
            }

            //----------------------------------------------------------

            TzDBManager dbManager = new TzDBManager(this, TzTable.COATreeView);
            // Receives the COA row of the chart named by coaFID. Its clientFID is checked against
            // ClientID, and its masterAccounts flag is read further down.
            TzDataTable dtCOATreeViewParent = null;

            // Check if parent item exists in this client
            dbManager.Table = TzTable.COA;
            // Only the masterAccounts and clientFID columns are selected, because nothing else
            // from the chart row is used.
            dbManager.SelFlt = dbManager.SelFlt.Empty | TzCOAFilter.masterAccounts | TzCOAFilter.clientFID;
            dbManager.Criteria.Add(TzCOAFilter.fid, TzSQLOperator.Equal, drIn[TzCOATreeViewFilter.coaFID].IntValue);
            tErr = dbManager.dbSelect(out dtCOATreeViewParent); // get data from db
            if (tErr != TzCommandError.OK) return tErr;
            // A missing chart row and a chart of another client give the same error. For example,
            // coaFID 7 with clientFID 3 is refused while ClientID is 5.
            if (dtCOATreeViewParent.Rows.Count < 1
                || dtCOATreeViewParent.Rows[0][TzCOAFilter.clientFID].IntValue != this.ClientID)
                return TzCommandError.NewCOATreeItemParentItemDoesNotBelongToThisClient;

            // Used in the MasterAccount case: when it is true, no master account table is sent.
            bool bMasterAccounts = dtCOATreeViewParent.Rows[0][TzCOAFilter.masterAccounts].BooleanValue;

            // Serialize default settings for new COATreeItems
            TzCOATreeViewSettingsConfig tCOATreeViewSettings = new TzCOATreeViewSettingsConfig();

            // Get information about forerunner 
            if (drIn[TzCOATreeViewFilter.coaTreeViewFID].IntValue != -1)
            {

                // Runs only when coaTreeViewFID is not -1, which stands for no preceding item. The
                // preceding tree item's compareFID and isCredit then become the new item's compare
                // and debit/credit defaults.
                dbManager.Table = TzTable.COATreeView;
                dbManager.SelFlt = dbManager.SelFlt.Empty |
                                   TzCOATreeViewFilter.compareFID |
                                   TzCOATreeViewFilter.isCredit |
                                   TzCOATreeViewFilter.type |
                                   TzCOATreeViewFilter.accountFID;
                dbManager.Criteria.Add(TzCOATreeViewFilter.coaTreeViewFID, TzSQLOperator.Equal, drIn[TzCOATreeViewFilter.coaTreeViewFID].IntValue);
                DataTable dtPrevCOATreeView = null;
                tErr = dbManager.dbSelect(out dtPrevCOATreeView); // get data from db
                if (tErr != TzCommandError.OK) return tErr;

                // If the FID matches no row, the defaults keep the values the new settings object
                // starts with.
                if (dtPrevCOATreeView.Rows.Count != 0)
                {
                    tCOATreeViewSettings.compareFIDDefault = (int)dtPrevCOATreeView.Rows[0]["compareFID"];
                    tCOATreeViewSettings.debitCreditDefault = (bool)dtPrevCOATreeView.Rows[0]["isCredit"];
                }
            }

            // Adds the type-specific tables. The default branch returns SystemNDEFINED for any
            // type not named in a case.
            switch (eType)
            {
                case TzTreeItemType.MasterAccount:
                    {
                        // keyCurrency
                        DataTable dtClientSetting = null;
                        // The key currency is the default currency FID from the client settings of
                        // ClientID, read from the first returned row.
                        dbManager.Table = TzTable.ClientSetting;
                        dbManager.SelFlt = dbManager.SelFlt.Empty | TzIsDefaultFilter.IsDefaultCurrencyFID;
                        dbManager.Criteria.Add(TzIsDefaultFilter.clientFID, TzSQLOperator.Equal, this.ClientID);
                        tErr = dbManager.dbSelect(out dtClientSetting); // get data from db
                        if (tErr != TzCommandError.OK) return tErr;
                        tCOATreeViewSettings.keyCurrency = (int)dtClientSetting.Rows[0]["isDefaultCurrencyFID"];

                        // If the forerunning element is an account take additional config from that
                        if (drIn[TzCOATreeViewFilter.coaTreeViewFID].IntValue != -1)
                        {
                            // The preceding item is queried again here because its type decides
                            // whether account settings are copied as defaults.
                            dbManager.Table = TzTable.COATreeView;
                            dbManager.SelFlt = dbManager.SelFlt.Empty | TzCOATreeViewFilter.compareFID |
                                                                        TzCOATreeViewFilter.isCredit |
                                                                        TzCOATreeViewFilter.type |
                                                                        TzCOATreeViewFilter.accountFID;
                            dbManager.Criteria.Add(TzCOATreeViewFilter.coaTreeViewFID, TzSQLOperator.Equal, drIn[TzCOATreeViewFilter.coaTreeViewFID].IntValue);
                            DataTable dtPrevCOATreeView = null;
                            tErr = dbManager.dbSelect(out dtPrevCOATreeView); // get data from db
                            if (tErr != TzCommandError.OK) return tErr;

                            // Account defaults are copied only when the preceding item is itself a
                            // MasterAccount. A preceding Condensator, for example, leaves
                            // accTypeDefault, isMoneyAccDefault and vatFIDDefault as the settings
                            // object starts them.
                            if (dtPrevCOATreeView.Rows.Count != 0 
                                && (Byte)dtPrevCOATreeView.Rows[0]["type"] == (Byte)TzTreeItemType.MasterAccount)
                            {
                                dbManager.Table = TzTable.Account;
                                dbManager.SelFlt = dbManager.SelFlt.Empty | TzAccountFilter.vatFID |
                                                                            TzAccountFilter.isMoneyAcc |
                                                                            TzAccountFilter.accTypeFID;
                                // The accountFID of the preceding tree row links it to its Account
                                // record, from which type, money flag and VAT defaults are read.
                                dbManager.Criteria.Add(TzAccountFilter.accountFID, TzSQLOperator.Equal, (int)dtPrevCOATreeView.Rows[0]["accountFID"]);
                                DataTable dtAccount = null;
                                tErr = dbManager.dbSelect(out dtAccount); // get data from db
                                if (tErr != TzCommandError.OK) return tErr;

                                tCOATreeViewSettings.accTypeDefault = (int)dtAccount.Rows[0]["accTypeFID"];
                                tCOATreeViewSettings.isMoneyAccDefault = (bool)dtAccount.Rows[0]["isMoneyAcc"];
                                tCOATreeViewSettings.vatFIDDefault = (int)dtAccount.Rows[0]["vatFID"];
                            }
                        }

                        // Table with master accounts
                        if (!bMasterAccounts)
                        {
                            // Sent only for charts whose masterAccounts flag is false. dbSelectAAA
                            // is called for this area and chart with false as its second argument,
                            // and the result is named "MasterAccount".
                            DataTable dtAAAtree = null;
                            tErr = this.dbSelectAAA(ref dtAAAtree, false, drIn[TzCOATreeViewFilter.accAreaFID].IntValue, drIn[TzCOATreeViewFilter.coaFID].IntValue, 0);
                            if (tErr != TzCommandError.OK) return tErr;
                            dtAAAtree.TableName = "MasterAccount";
                            this.ds_out.Tables.Add(dtAAAtree);
                        }

                        // Table with currencies
                        DataTable dtCurrency = null;
                        // Lists the currencies of this client, ordered by descr.
                        dbManager.Table = TzTable.Currency;
                        dbManager.SelFlt = dbManager.SelFlt.Empty | TzCurrencyFilter.fid
                                                                  | TzCurrencyFilter.descr
                                                                  | TzCurrencyFilter.shortName;
                        dbManager.Criteria.Add(TzCurrencyFilter.clientFID, TzSQLOperator.Equal, this.ClientID);
                        dbManager.Order.Add(TzCurrencyFilter.descr);
                        tErr = dbManager.dbSelect(out dtCurrency); // get data from db
                        if (tErr != TzCommandError.OK) return tErr;

                        // Table with Costcenter
                        DataTable dtCostCenter = null;
                        // The cost center table is fetched through GetCostCenterTable and renamed
                        // "Costcenter" before it is output.
                        tErr = this.GetCostCenterTable(false, null, true, ref dtCostCenter);
                        if (tErr != TzCommandError.OK) return tErr;

                        // Table with VAT
                        DataTable dtVATCode = null;
                        // Lists the VAT groups of this client, read from the client VAT view and
                        // ordered by descr.
                        dbManager.Table = TzTable.VATGroup_View_Client;
                        dbManager.SelFlt = dbManager.SelFlt.Empty | TzVATFilter.fid | TzVATFilter.descr;
                        dbManager.Criteria.Add(TzVATFilter.clientFID, TzSQLOperator.Equal, this.ClientID);
                        dbManager.Order.Add(TzVATFilter.descr);
                        tErr = dbManager.dbSelect(out dtVATCode); // get data from db
                        if (tErr != TzCommandError.OK) return tErr;

                        // CreditDebit
                        dbManager.Table = TzTable.AccountArea;
                        // Only the balanceOrNominal flag of the input account area is read. It
                        // decides which creditDebit values the account type list is filtered to.
                        dbManager.SelFlt = dbManager.SelFlt.Empty |
                                           TzAccountAreaFilter.balanceOrNominal;
                        dbManager.Criteria.Add(TzAccountAreaFilter.fid, TzSQLOperator.Equal, drIn[TzCOATreeViewFilter.accAreaFID].IntValue);
                        DataTable dtAccountArea = null;
                        tErr = dbManager.dbSelect(out dtAccountArea); // get data from db
                        if (tErr != TzCommandError.OK) return tErr;
                        // No matching area and several matching areas both end with
                        // SystemNDEFINED, so the flag below is always read from a single row.
                        if (dtAccountArea == null
                            || dtAccountArea.Rows.Count != 1)
                            return TzCommandError.SystemNDEFINED;

                        ArrayList alDC = new ArrayList();
                        // When balanceOrNominal is true the list is {1, 2}, so only account types
                        // whose creditDebit is 1 or 2 are returned. When it is false the list is
                        // {3, 4}.
                        if ((bool)dtAccountArea.Rows[0]["balanceOrNominal"])
                        {
                            alDC.Add(1);
                            alDC.Add(2);
                        }
                        else
                        {
                            alDC.Add(3);
                            alDC.Add(4);
                        }

                        // Table with Account Types
                        DataTable dtAccType = null;
                        dbManager.Table = TzTable.AccountType;
                        // Selects all account type columns plus the foreign name column. The
                        // languageFID parameter is set to LocLanguageID.
                        dbManager.SelFlt = dbManager.SelFlt.All;
                        dbManager.FrnFlt = dbManager.FrnFlt.Empty | TzAccountTypeFrnFilter.name;
                        dbManager.SetParam(TzFieldParam.languageFID, this.LocLanguageID);
                        dbManager.Criteria.Add(TzAccountTypeFilter.creditDebit, TzSQLOperator.In, alDC);
                        tErr = dbManager.dbSelect(out dtAccType); // get data from db
                        if (tErr != TzCommandError.OK) return tErr;

                        // Three of the four tables are renamed before output. The currency table
                        // is added without a name set here.
                        dtCostCenter.TableName = "Costcenter";
                        dtVATCode.TableName = "VATCode";
                        dtAccType.TableName = "AccountType";
                         
                        AddOutTable(dtCurrency, null);
                        AddOutTable(dtCostCenter, null);
                        AddOutTable(dtVATCode);
                        AddOutTable(dtAccType);
                    }
                    break;

                // Lists the MasterAccount tree items of this chart and account area (accountFID,
                // name, shortName) as table "MasterAccount".
                case TzTreeItemType.AccAccount:
                    {
                        dbManager.Table = TzTable.COATreeView;
                        dbManager.SelFlt = dbManager.SelFlt.Empty | TzCOATreeViewFilter.accountFID |
                                                                    TzCOATreeViewFilter.name |
                                                                    TzCOATreeViewFilter.shortName;
                        dbManager.Criteria.Add(TzCOATreeViewFilter.coaFID, TzSQLOperator.Equal, drIn[TzCOATreeViewFilter.coaFID].IntValue);
                        dbManager.Criteria.Add(TzCOATreeViewFilter.accAreaFID, TzSQLOperator.Equal, drIn[TzCOATreeViewFilter.accAreaFID].IntValue);
                        dbManager.Criteria.Add(TzCOATreeViewFilter.type, TzSQLOperator.Equal, (Byte)TzTreeItemType.MasterAccount);
                        DataTable dtMasterAccount = null;
                        tErr = dbManager.dbSelect(out dtMasterAccount); // get data from db
                        if (tErr != TzCommandError.OK) return tErr;

                        dtMasterAccount.TableName = "MasterAccount";
                        this.ds_out.Tables.Add(dtMasterAccount);
                    }
                    break;

                case TzTreeItemType.OffsetAccount:
                    {
                        DataTable dtAAAtree = null;
                        // Same selection as in the MasterAccount case, but with true as the second
                        // argument. It is sent under the same "MasterAccount" name, and here it is
                        // sent regardless of the chart's masterAccounts flag.
                        tErr = this.dbSelectAAA(ref dtAAAtree, true, drIn[TzCOATreeViewFilter.accAreaFID].IntValue, drIn[TzCOATreeViewFilter.coaFID].IntValue, 0);
                        if (tErr != TzCommandError.OK) return tErr;
                        dtAAAtree.TableName = "MasterAccount";
                        this.ds_out.Tables.Add(dtAAAtree);
                    }
                    break;

                // These types need no type-specific table; they get only the common tables below.
                case TzTreeItemType.COAItem:
                case TzTreeItemType.Compare:
                case TzTreeItemType.Condensator:
                case TzTreeItemType.OffsetAccAccount:
                    break;
                default: return TzCommandError.SystemNDEFINED;
            }

            //----------------------------------------------------------
            if (eType != TzTreeItemType.OffsetAccAccount)
            {
                // Runs for every type except OffsetAccAccount. The tree items of this chart and
                // area that are not OffsetAccAccount are sent as "Compare", sorted by name
                // ascending.
                DataTable dtCOATreeViewNewCompares = null;
                dbManager.Table = TzTable.COATreeView;
                dbManager.SelFlt = dbManager.SelFlt.Empty | TzCOATreeViewFilter.coaTreeViewFID |
                                                            TzCOATreeViewFilter.name |
                                                            TzCOATreeViewFilter.shortName;
                dbManager.Criteria.Add(TzCOATreeViewFilter.coaFID, TzSQLOperator.Equal, drIn[TzCOATreeViewFilter.coaFID].IntValue);
                dbManager.Criteria.Add(TzCOATreeViewFilter.accAreaFID, TzSQLOperator.Equal, drIn[TzCOATreeViewFilter.accAreaFID].IntValue);
                dbManager.Criteria.Add(TzCOATreeViewFilter.type, TzSQLOperator.NotEqual, (Byte)TzTreeItemType.OffsetAccAccount);
                dbManager.Order.Add(TzCOATreeViewFilter.name, SortOrder.Ascending);
                tErr = dbManager.dbSelect(out dtCOATreeViewNewCompares); // get data from db
                if (tErr != TzCommandError.OK) return tErr;

                dtCOATreeViewNewCompares.TableName = "Compare";
                this.ds_out.Tables.Add(dtCOATreeViewNewCompares);
            }

            // Holds every default gathered above: compare and debit/credit from the preceding
            // item, plus the key currency and account defaults in the MasterAccount case.
            DataTable dtCOATreeViewSettings = TzConfigManager.Serialize(tCOATreeViewSettings, "Settings");
            this.ds_out.Tables.Add(dtCOATreeViewSettings);

            // Reset FID of the new item
            drIn[TzCOATreeViewFilter.coaTreeViewFID].Value = -1;

            // The input row is echoed back as a table, with its coaTreeViewFID set to -1 on the
            // line above, which marks it as a new item.
            this.ds_out.Tables.Add(drIn.ExportToDataTable());

            // The partner, depreciation, interest and liquidity group type lists are sent for
            // COAItem, MasterAccount, Condensator, Compare and OffsetAccount. AccAccount and
            // OffsetAccAccount get none of them.
            if (eType == TzTreeItemType.COAItem
                || eType == TzTreeItemType.MasterAccount
                || eType == TzTreeItemType.Condensator
                || eType == TzTreeItemType.Compare
                || eType == TzTreeItemType.OffsetAccount)
            {
                
                DataTable dtPartner = null;
                // Lists the partners of this client with their names, creditor/debtor number and
                // FID.
                dbManager.Table = TzTable.PartnerView;
                dbManager.SelFlt = dbManager.SelFlt.Empty | TzPartnerFilter.fullName |
                                                            TzPartnerFilter.shortName |
                                                            TzPartnerFilter.creditorDebitorNo |
                                                            TzPartnerFilter.fid;
                dbManager.Criteria.Add(TzPartnerFilter.clientFID, TzSQLOperator.Equal, this.ClientID);
                tErr = dbManager.dbSelect(out dtPartner); // get data from db
                if (tErr != TzCommandError.OK) return tErr;

                DataTable dtDepreciation = null;
                // Lists the depreciation entries of this client by description, short name and
                // FID.
                dbManager.Table = TzTable.Depreciation;
                dbManager.SelFlt = dbManager.SelFlt.Empty | 
                                              TzDepreciationFilter.descr | 
                                              TzDepreciationFilter.shortName | 
                                              TzDepreciationFilter.fid;
                dbManager.Criteria.Add(TzDepreciationFilter.clientFID, TzSQLOperator.Equal, this.ClientID);
                tErr = dbManager.dbSelect(out dtDepreciation); // get data from db
                if (tErr != TzCommandError.OK) return tErr;

                DataTable dtInterest = null;
                // Lists the interest table entries of this client by description and FID.
                dbManager.Table = TzTable.InterestTableView;
                dbManager.SelFlt = dbManager.SelFlt.Empty | 
                                              TzInterestFilter.descr | 
                                              TzInterestFilter.fid;
                dbManager.Criteria.Add(TzInterestFilter.clientFID, TzSQLOperator.Equal, this.ClientID);
                tErr = dbManager.dbSelect(out dtInterest); // get data from db
                if (tErr != TzCommandError.OK) return tErr;

                DataTable dtLiquidityGroupType = null;
                // No client criterion is added for liquidity group types. Their foreign groupType
                // text uses LocLanguageID through the languageFID parameter.
                dbManager.Table = TzTable.LiquidityGroupType;
                dbManager.SelFlt = dbManager.SelFlt.Empty | TzLiquidityGroupTypeFilter.groupTypeFID;
                dbManager.FrnFlt = dbManager.FrnFlt.Empty | TzLiquidityGroupTypeFrnFilter.groupType;
                dbManager.SetParam(TzFieldParam.languageFID, this.LocLanguageID);
                tErr = dbManager.dbSelect(out dtLiquidityGroupType); // get data from db
                if (tErr != TzCommandError.OK) return tErr;
                
                AddOutTable(dtPartner);
                AddOutTable(dtDepreciation);
                AddOutTable(dtInterest);
                AddOutTable(dtLiquidityGroupType);
            }
            // Reached only after every query above has succeeded.
            return TzCommandError.OK;
        }
    }
}
