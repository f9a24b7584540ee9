using System;
using System.Collections.Generic;
using System.Data;

using IxtaVik;

namespace JalraRex {
    public sealed partial class TzNetClient : INetClient, IDisposable {

        #region - Account Commands -

        /// <summary>
        /// Hole die Informationen für einen einzelnen Account - zum Beispiel im Einrichtungsdialog
        /// </summary>
        internal TzCommandError bllGetAccountInfo() {
            TzCommandError commandError = TzCommandError.PerformingCommand;

            int accountID = Convert.ToInt32(ds_in.Tables["AccountInfo"].Rows[0]["accountID"]);

            TzDBManager dbm = new TzDBManager(this, TzTable.Account);
            dbm.SelFlt = dbm.SelFlt.All;
            dbm.FrnFlt = dbm.FrnFlt.Empty | TzAccountFrnFilter.AccTypeName;
            dbm.Criteria.Add(TzAccountFilter.AccountID, TzSQLOperator.Equal, accountID, true);
            dbm.SetParam(TzFieldParam.FiscalYearID, FiscalYearID);

            DataTable dt_account1 = null;
            commandError = dbm.dbSelect(out dt_account1);
            if(commandError != TzCommandError.OK) { return commandError; }

            if(dt_account1 == null || dt_account1.Rows.Count != 1) 
                return TzCommandError.PerformingCommand;

            dbm.Table = TzTable.COATreeView;
            dbm.SelFlt = dbm.SelFlt.All;
            dbm.Criteria.Add(TzCOATreeViewFrnFilter.Master, TzSQLOperator.Equal, 1, true);
            dbm.Criteria.Add(TzCOATreeViewFilter.AccountFID, TzSQLOperator.Equal, accountID, true);
            dbm.Criteria.Add(TzCOATreeViewFilter.Type, TzSQLOperator.Equal, (byte)TzTreeViewType.Account, true);
            
            DataTable dt_coatreeview = null;
            commandError = dbm.dbSelect(out dt_coatreeview);
            if(commandError != TzCommandError.OK) { return commandError; }

            if(dt_coatreeview == null)
                return TzCommandError.PerformingCommand;

            ds_out.Tables.Add(dt_coatreeview);
            dt_account1.TableName = "Account";
            ds_out.Tables.Add(dt_account1);

            return TzCommandError.OK; // succeeded
        }

        /// <summary>
        /// Hole die Accounts
        /// </summary>
        internal TzCommandError bllGetAccounts() {

            TzCommandError commandError = TzCommandError.OK;
            DataTable dt_account = null;

            if(ds_in.Tables.Contains("Account")) {
                commandError= this.CheckOnInputValues(ds_in, "Account", 1,
                     "clientGUID", "System.Guid",
                     "dateFrom", "System.DateTime",
                     "dateUntil", "System.DateTime"
                 );
                if(commandError != TzCommandError.OK) return commandError;

                DataTable dt_next = null;

                Guid clientGUID= (Guid)ds_in.Tables["Account"].Rows[0]["clientGUID"];
                DateTime dateFrom= (DateTime)ds_in.Tables["Account"].Rows[0]["dateFrom"]; 
                DateTime dateUntil = (DateTime)ds_in.Tables["Account"].Rows[0]["dateUntil"]; 

                int intDatabaseID =-1;
                ObbenixDB db= sqlHelper.FindDB(clientGUID, out intDatabaseID);

                commandError = sqlHelper.InitSQL(db);        
                if(commandError != TzCommandError.OK) return commandError;

                commandError = OnAT.GetAccountTable(this, ref dt_account, intDatabaseID );
                if(commandError != TzCommandError.OK) return commandError;

                commandError = TzReportCalculator.GetAccountsBalance(this, intDatabaseID, false, TableColumnToArray(dt_account, TzAccountFilter.AccountID), dateFrom, dateUntil, ref dt_next);
                if(commandError != TzCommandError.OK) return commandError;

                dt_account.Columns.Add("postingsCount", typeof(int));
                dt_account.Columns.Add("debitPostingsCount", typeof(int));
                dt_account.Columns.Add("creditPostingsCount", typeof(int));
                dt_account.Columns.Add("debitAmount", typeof(decimal));
                dt_account.Columns.Add("creditAmount", typeof(decimal));
                dt_account.Columns.Add("balanceCF", typeof(decimal));
                dt_account.Columns.Add("balanceCFFC", typeof(decimal));

                foreach(DataRow dr in dt_account.Rows) {
                    DataRow[] dataRows= dt_next.Select("accountID =" + dr["accountID"]);

                    dr["postingsCount"]			= dataRows[0]["postingsCount"];
                    dr["debitPostingsCount"]	= dataRows[0]["debitPostingsCount"];
                    dr["creditPostingsCount"]	= dataRows[0]["creditPostingsCount"];
                    dr["debitAmount"]			= dataRows[0]["debitAmount"];
                    dr["creditAmount"]          = dataRows[0]["creditAmount"];

                    if( ((int)dr["accTypeFID"]) == 2 || ((int)dr["accTypeFID"]) == 3) {
                        dr["balance"]       = -((decimal)dataRows[0]["balance"]);
                        dr["balanceFC"]     = -((decimal)dataRows[0]["balanceFC"]);
                        dr["balanceCF"]     = -((decimal)dataRows[0]["balanceCF"]);
                        dr["balanceCFFC"]   = -((decimal)dataRows[0]["balanceCFFC"]);
                    } else {
                        dr["balance"]       = dataRows[0]["balance"];
                        dr["balanceFC"]     = dataRows[0]["balanceFC"];
                        dr["balanceCF"]     = dataRows[0]["balanceCF"];
                        dr["balanceCFFC"]   = dataRows[0]["balanceCFFC"];
                    }
                }
            } else {
                
                // all databases
                commandError = sqlHelper.InitSQL(null);
                if(commandError != TzCommandError.OK) return commandError;

                commandError= OnAT.GetAccountTable(this, ref dt_account, -1);
                if(commandError != TzCommandError.OK) return commandError;
            }

            AddOutTable(dt_account, null, true);
            return TzCommandError.OK;
        }

        /// <summary>
        /// Hole die Beträge für die Kostenstellen - Amounts
        /// </summary>
        internal TzCommandError bllGetCCAmounts() {

            TzCommandError commandError = TzCommandError.OK;

            commandError= this.CheckOnInputValues(ds_in, "CC", 1,
                "clientGUID", "System.Guid",
                "ccCode", "System.String", -1,
                "dateFrom", "System.DateTime",
                "dateUntil", "System.DateTime"
                );
            if(commandError != TzCommandError.OK) return commandError;

            DataTable dt_in = ds_in.Tables["CC"];
            
            Guid clientGUID= (Guid)dt_in.Rows[0]["clientGUID"];
            string strCcCode= (string)dt_in.Rows[0]["ccCode"];
            DateTime dateFrom= (DateTime)dt_in.Rows[0]["dateFrom"]; 
            DateTime dateUntil = (DateTime)dt_in.Rows[0]["dateUntil"]; 
            
            int intDatabaseID =-1;
            ObbenixDB db= sqlHelper.FindDB(clientGUID, out intDatabaseID);

            commandError = sqlHelper.InitSQL(db);    
            if(commandError != TzCommandError.OK) return commandError;

            DataTable dt_amounts = null;
            // Lese Salden
            commandError = TzReportCalculator.GetCostCenterAmount(this, null, strCcCode, strCcCode, dateFrom, dateUntil, intDatabaseID, ref dt_amounts);
            if(commandError != TzCommandError.OK) return commandError;

            // Lese Budgets
            DataTable dt_budgets = null;
            commandError = TzReportCalculator.GetCostCenterBudget(this, null, strCcCode, strCcCode, -1, dateFrom, dateUntil, intDatabaseID, ref dt_budgets);
            if(commandError != TzCommandError.OK) return commandError;
            
            // Gleiche Spalten untereinander an:
            dt_amounts.Columns["amount"].ColumnName = "balAmount";
            dt_amounts.Columns["balAmount"].DefaultValue = 0;
            dt_amounts.Columns["fcAmount"].ColumnName = "balFcAmount";
            dt_amounts.Columns["balFcAmount"].DefaultValue = 0;

            DataColumn colBudgetAmount = dt_amounts.Columns.Add("budgetAmount", typeof(decimal));
            colBudgetAmount.DefaultValue = 0;

            // zunächst Iteration über die Salden, daraus wird eine Hashliste und setze 0 = DBNull
            Dictionary<int, DataRow> hashlist = new Dictionary<int,DataRow>();
            foreach(DataRow dr in dt_amounts.Rows) {
                hashlist.Add(((int)dr["accountFID"]), dr);
                decimal balAmount = (decimal)dr["balAmount"];
                decimal balFcAmount = (decimal)dr["balFcAmount"];
                dr["balAmount"] = (balAmount == 0 ? DBNull.Value : (object)balAmount);
                dr["balFcAmount"] = (balFcAmount == 0 ? DBNull.Value : (object)balFcAmount);

            }
            // jetzt die Budgets anfügen
            foreach(DataRow dr in dt_budgets.Rows) {

                int intAccountID = (int)dr["accountFID"];
                if(!hashlist.ContainsKey(intAccountID)) {
                    // neue Zeile, da noch kein Saldo vorhanden aber eine Planung
                    DataRow newDr = dt_amounts.NewRow();
                    newDr["accountFID"] = dr["accountFID"];
                    newDr["code"]      = dr["code"];
                    newDr["balAmount"]  = DBNull.Value;
                    newDr["balFcAmount"]= DBNull.Value;
                    dt_amounts.Rows.Add(newDr);
                    hashlist.Add(intAccountID, newDr);
                }
                // Wert Budget
                decimal budAmount = (decimal)dr["amount"];
                hashlist[intAccountID]["budgetAmount"]= (budAmount == 0 ? DBNull.Value : (object)budAmount);
            }

            // sortieren:
            dt_amounts.DefaultView.Sort = "code";
            dt_amounts = dt_amounts.DefaultView.ToTable("CCAmounts");

            // output:
            TZ_CI.AddOutTable(dt_amounts, null, true);

            return commandError;
        }

        internal TzCommandError GetAccountCOAParents() {
            TzCommandError commandError = TzCommandError.OK;

            commandError= this.CheckOnInputValues(ds_in, "Account", 1,
                "accountID", typeof(int)
                );
            if(commandError != TzCommandError.OK) return commandError;

            TzDBManager dbm = new TzDBManager(this, false);
            
            TzDataTable dt_account1= null;

            dbm.Table = TzTable.Account;
            dbm.SelFlt = dbm.SelFlt.All;
            dbm.Criteria.Add(TzAccountFilter.AccountID, TzSQLOperator.Equal, ds_in.Tables["Account"].Rows[0]["accountID"], true);
            commandError = dbm.dbSelect(out dt_account1);
            if(commandError != TzCommandError.OK) return commandError;

            TzDataTable dt_coatreeview = new TzDataTable(TzTable.COATreeView);
            
            TzDataRow newDr = null;
            while(newDr == null || newDr[TzCOATreeViewFilter.ParentFID].IntValue != -1) {
                TzDataTable dt_coatreeview_nextrow= null;

                dbm.Table = TzTable.COATreeView;
                dbm.SelFlt = dbm.SelFlt.All;
                if(newDr == null) {
                    dbm.Criteria.Add(TzCOATreeViewFilter.AccountFID, TzSQLOperator.Equal, ds_in.Tables["Account"].Rows[0]["accountID"], true);
                    dbm.Criteria.Add(TzCOATreeViewFrnFilter.Master, TzSQLOperator.Equal, true, true);
                } else {
                    dbm.Criteria.Add(TzCOATreeViewFilter.ID, TzSQLOperator.Equal, newDr[TzCOATreeViewFilter.ParentFID].Value, true);
                }

                commandError = dbm.dbSelect(out dt_coatreeview_nextrow);
                if(commandError != TzCommandError.OK) return commandError;

                if(dt_coatreeview_nextrow.Rows.Count > 0) {
                    newDr = dt_coatreeview_nextrow.Rows[0];

                    dt_coatreeview.Rows.Add(newDr);

                } else {
                    newDr = null;
                    break;
                }

            }


            AddOutTable( dt_account1);
            AddOutTable(dt_coatreeview);

            return TzCommandError.OK; // Erfolg
        }

        /// <summary>
        /// Lege einen neuen Account an - falls noch keine COATreeView-Zeile existiert, dann lege diese an
        /// </summary>
        internal TzCommandError bllNewAccount() {
            TzCommandError commandError = TzCommandError.OK;

            commandError = TzDataManager.CheckInputValues(this, TzTable.Account, 1, new TzFilter(typeof(TzAccountFilter)).All);
            if(commandError != TzCommandError.OK) return commandError;
            commandError = TzDataManager.CheckInputValues(this, TzTable.COATreeView, 1, new TzFilter(typeof(TzCOATreeViewFilter)).All);
            if(commandError != TzCommandError.OK) return commandError;
            if(!this.Access(TzAccessArea.AccountChartCreateAccounts, TzAccessMethod.New))
                return TzCommandError.AccessDenied;

            TzDBManager dbm = new TzDBManager(this, false);
            TzDataRow dr_account = new TzDataRow(this.GetDataTableIn(TzTable.Account).Rows[0]);
            TzDataRow dr_coatreeview = new TzDataRow(this.GetDataTableIn(TzTable.COATreeView).Rows[0]);
            
            TzAccountTypeEnum accType = (TzAccountTypeEnum)dr_account[TzAccountFilter.AccountTypeFID].IntValue;
            if(accType != TzAccountTypeEnum.Liabilities &&
               accType != TzAccountTypeEnum.Assets &&
               accType != TzAccountTypeEnum.Revenue &&
               accType != TzAccountTypeEnum.Expense)
                return TzCommandError.InvalidParameter;

            string coaCode = dr_account[TzAccountFrnFilter.COACode].StringValue;
            int intFoundParentCOAID = 0;
            int intFoundPrecCOAID = -1;
            int foundCoaFID = -1;
            int foundAccAreaFID = -1;

            // check for valid coa

            dbm.Table = TzTable.COA;
            dbm.SelFlt = dbm.SelFlt.Empty | TzCOAFilter.ID;
            dbm.Criteria.Add(TzCOAFilter.IsMaster, TzSQLOperator.Equal, true, true);
            dbm.Criteria.Add(TzCOAFilter.ClientFID, TzSQLOperator.Equal, this.ClientID, true);
            TzDataTable dt_coa_client = null;
            commandError = dbm.dbSelect(out dt_coa_client);
            if(commandError != TzCommandError.OK) return commandError;
            if(dt_coa_client.Rows.Count == 0) { return TzCommandError.MasterCOAisMissing; }
            foundCoaFID = dt_coa_client.Rows[0].ID;

            dbm.Table = TzTable.AccountArea;
            dbm.SelFlt = dbm.SelFlt.Empty | TzAccountAreaFilter.ID;
            dbm.Criteria.Add(TzAccountAreaFilter.ClientFID, TzSQLOperator.Equal, this.ClientID, true);

            TzDataTable dt_accArea_client = null;
            commandError = dbm.dbSelect(out dt_accArea_client);
            if(commandError != TzCommandError.OK) return commandError;
            if(dt_accArea_client.Rows.Count == 0) { return TzCommandError.AccountAreaIsMissing; }
            foundAccAreaFID = dt_accArea_client.Rows[0].ID;

            dbm.Table = TzTable.COATreeView;
            dbm.Criteria.Add(TzCOATreeViewFilter.FrnCode, TzSQLOperator.Equal, coaCode, true);
            dbm.Criteria.Add(TzCOATreeViewFilter.CoaFID, TzSQLOperator.Equal, foundCoaFID, true);
            dbm.Criteria.Add(TzCOATreeViewFilter.Type, TzSQLOperator.Equal, (int)TzTreeType.Account, true);


            int intFoundCommand = 0;
            commandError = dbm.dbCount(out intFoundCommand);
            if(commandError != TzCommandError.OK) return commandError;
            if(intFoundCommand != 0) {
                return TzCommandError.AccountCOACodeExisting;
            }

            string newCoaCode = null;
            System.Data.DataTable dt_settings = ds_in.Tables["Settings"];
            if(dt_settings != null && dt_settings.Rows.Count == 1) {
                newCoaCode = dt_settings.Rows[0]["parentCode"].ToString();
            }

            if(!string.IsNullOrEmpty(newCoaCode)) {
                dbm.Table = TzTable.COATreeView;
                dbm.SelFlt = dbm.SelFlt.Empty | TzCOATreeViewFilter.ID | TzCOATreeViewFilter.AccAreaFID;
                dbm.Criteria.Add(TzCOATreeViewFilter.CoaFID, TzSQLOperator.Equal, foundCoaFID, true);
                dbm.Criteria.Add(TzCOATreeViewFilter.FrnCode, TzSQLOperator.Equal, newCoaCode, true);
                dbm.Criteria.Add(TzCOATreeViewFilter.Type, TzSQLOperator.Equal, (int)TzTreeType.Group, true);
                TzDataTable dt_coa_CoaSetting = null;
                commandError = dbm.dbSelect(out dt_coa_CoaSetting);
                if(commandError != TzCommandError.OK) return commandError;

                if(dt_coa_CoaSetting.Rows.Count > 0) {
                    intFoundParentCOAID = dt_coa_CoaSetting.Rows[0].ID;
                    foundAccAreaFID = dt_coa_CoaSetting.Rows[0][TzCOATreeViewFilter.AccAreaFID].IntValue;
                    intFoundPrecCOAID = 0;
                } else {
                    dbm.Table = TzTable.COATreeView;
                    dbm.SelFlt = dbm.SelFlt.Empty | TzCOATreeViewFilter.ID | TzCOATreeViewFilter.AccAreaFID | TzCOATreeViewFilter.ParentFID;
                    dbm.Criteria.Add(TzCOATreeViewFilter.CoaFID, TzSQLOperator.Equal, foundCoaFID, true);
                    dbm.Criteria.Add(TzCOATreeViewFilter.FrnCode, TzSQLOperator.Equal, newCoaCode, true);

                    dt_coa_CoaSetting = null;
                    commandError = dbm.dbSelect(out dt_coa_CoaSetting);
                    if(commandError != TzCommandError.OK) return commandError;

                    if(dt_coa_CoaSetting.Rows.Count > 0) {
                        intFoundPrecCOAID = dt_coa_CoaSetting.Rows[0].ID;
                        intFoundParentCOAID = dt_coa_CoaSetting.Rows[0][TzCOATreeViewFilter.ParentFID].IntValue;
                        foundAccAreaFID = dt_coa_CoaSetting.Rows[0][TzCOATreeViewFilter.AccAreaFID].IntValue;
                    }
                }
            }

            DataTable dt_account= dr_account.CreateTableSchema();
            DataTable dt_coatreeview = dr_coatreeview.CreateTableSchema();

            if(intFoundPrecCOAID >= 0) {
                // Tree muss verlängert werden
                dbm.Table = TzTable.COATreeView;
                dbm.SelFlt = dbm.SelFlt.All;
                if(intFoundPrecCOAID == 0) {
                    dbm.Criteria.Add(TzCOATreeViewFilter.DescCount, TzSQLOperator.Equal, 0, true);
                    dbm.Criteria.Add(TzCOATreeViewFilter.ParentFID, TzSQLOperator.Equal, intFoundParentCOAID, true);
                    dbm.Criteria.Add(TzCOATreeViewFilter.CoaFID, TzSQLOperator.Equal, foundCoaFID, true);
                } else {
                    dbm.Criteria.Add(TzCOATreeViewFilter.ID, TzSQLOperator.Equal, intFoundPrecCOAID, true);
                }
                TzDataTable dt_coatree_close = null;
                commandError = dbm.dbSelect(out dt_coatree_close);
                if(commandError != TzCommandError.OK) return commandError;

                if(dt_coatree_close.Rows.Count > 0) {
                    TzDataRow dr_close = dt_coatree_close.Rows[0];
                    dr_close[TzCOATreeViewFilter.DescCount].Value = -2;
                    dr_close.ExportToDataRow(dt_coatreeview);
                }
            } else {
                dbm.Table = TzTable.COATreeView;
                dbm.SelFlt = dbm.SelFlt.All;
                dbm.Criteria.Add(TzCOATreeViewFilter.ParentFID, TzSQLOperator.Equal, intFoundParentCOAID, true);

                TzDataTable dt_coatree_nextcommandrow = null;
                commandError = dbm.dbSelect(out dt_coatree_nextcommandrow);
                if(commandError != TzCommandError.OK) return commandError;

                if(dt_coatree_nextcommandrow.Rows.Count > 0) {
                    bool blnChangeExisting;
                    dt_coatree_nextcommandrow = CoaTreeBuilder.Sort(dt_coatree_nextcommandrow, null, out blnChangeExisting);
                    int cc = dt_coatree_nextcommandrow.Rows.Count;
                    intFoundPrecCOAID = dt_coatree_nextcommandrow.Rows[cc - 1].ID;
                }
            }

            dr_coatreeview.ID = -2;
            dr_coatreeview[TzCOATreeViewFilter.Type].Value = 1;
            dr_coatreeview[TzCOATreeViewFilter.AccAreaFID].Value = foundAccAreaFID;
            dr_coatreeview[TzCOATreeViewFilter.CoaFID].Value = foundCoaFID;
            dr_coatreeview[TzCOATreeViewFilter.ParentFID].Value = intFoundParentCOAID;
            dr_coatreeview[TzCOATreeViewFilter.DescCount].Value = intFoundPrecCOAID;
            dr_coatreeview[TzCOATreeViewFilter.FrnCode].Value = dr_account[TzAccountFrnFilter.COACode].Value;
            dr_coatreeview[TzCOATreeViewFilter.FrnName].Value = dr_account[TzAccountFrnFilter.COAName].Value;
            dr_coatreeview.ExportToDataRow(dt_coatreeview);

            dr_account.ID = -2;
            dr_account[TzAccountFilter.CoaFID].Value = dr_coatreeview.ID;
            dr_account[TzAccountFilter.AccountTypeFID].Value = Convert.ToInt32(accType);
            dr_account.ExportToDataRow(dt_account);

            using(System.Data.DataSet ds_tmp = new System.Data.DataSet("Import")) {
                ds_tmp.Tables.Add(dt_account);
                ds_tmp.Tables.Add(dt_coatreeview);

                TzDataManager dataManager = new TzDataManager(this, true);
                commandError = dataManager.Import(TzImportKind.NewAccount, TzFilter.EmptyFilter | TzTable.COATreeView | TzTable.Account, ds_tmp);
                if(commandError != TzCommandError.OK) return commandError;

                // Rows
                int realAccID = (int)((TzAccountManager)dataManager.GetManager(TzTable.Account)).hashIDs[dr_account.ID];
                int realCoaTreeID = (int)((TzCOATreeViewManager)dataManager.GetManager(TzTable.COATreeView)).hashIDs[dr_coatreeview.ID];

                // The tree item is the account's item (as the account is the item's).
                dbm.Table = TzTable.COATreeView;
                dbm.DataRow[TzCOATreeViewFilter.AccountFID].Value = realAccID;
                dbm.UpdFlt = dbm.UpdFlt.Empty | TzCOATreeViewFilter.AccountFID;
                dbm.Criteria.Add(TzCOATreeViewFilter.ID, TzSQLOperator.Equal, realCoaTreeID, true);
                commandError = dbm.dbUpdate();
                if(commandError != TzCommandError.OK) return commandError;

                // The account's balance row in each fiscal year of the client (as SaveCOATreeItem makes them).
                dbm.Table = TzTable.FiscalYear;
                dbm.SelFlt = dbm.SelFlt.Empty | TzFiscalYearFilter.ID;
                dbm.Criteria.Add(TzFiscalYearFilter.ClientFID, TzSQLOperator.Equal, this.ClientID, true);
                TzDataTable dt_fiscalYears = null;
                commandError = dbm.dbSelect(out dt_fiscalYears);
                if(commandError != TzCommandError.OK) return commandError;
                foreach(TzDataRow dr_fiscalYear in dt_fiscalYears.Rows) {
                    dbm.Table = TzTable.Balance;
                    dbm.DataRow[TzBalanceFilter.AccountFID].Value = realAccID;
                    dbm.DataRow[TzBalanceFilter.FiscalYearFID].Value = dr_fiscalYear.ID;
                    commandError = dbm.dbInsert();
                    if(commandError != TzCommandError.OK) return commandError;
                }

                dbm.Table = TzTable.Account;
                dbm.SelFlt = dbm.SelFlt.All;
                dbm.FrnFlt = dbm.FrnFlt.Empty;
                dbm.Criteria.Add(TzAccountFilter.AccountID, TzSQLOperator.Equal, realAccID, true);
                DataTable dt_account2 = null;
                commandError = dbm.dbSelect(out dt_account2);
                if(commandError != TzCommandError.OK) return commandError;

                dbm.Table = TzTable.COATreeView;
                dbm.SelFlt = dbm.SelFlt.All;
                dbm.FrnFlt = dbm.FrnFlt.Empty;
                dbm.Criteria.Add(TzCOATreeViewFilter.ID, TzSQLOperator.Equal, realCoaTreeID, true);
                DataTable dt_coatreeview2 = null;
                commandError = dbm.dbSelect(out dt_coatreeview2);
                if(commandError != TzCommandError.OK) return commandError;

                this.AddOutTable(dt_account2, null, true);
                this.AddOutTable(dt_coatreeview2, null, true);
            }

            return commandError;

        }

        /// <summary>
        /// Account Information for starting balance
        /// </summary>
        internal TzCommandError GetAccountStartingBalance() {
            TzCommandError commandError = TzCommandError.OK;

            if((commandError = this.CheckOnInputValues(ds_in, "AccountArea", 1,
                "accAreaID", "System.Int32"
                ))!= TzCommandError.OK) return commandError;

            int intAccAreaID = (int)ds_in.Tables["AccountArea"].Rows[0]["accAreaID"];

            TzDataTable dt_account = null;

            TzDBManager dbm = new TzDBManager(this, TzTable.Account);
            dbm.SelFlt = dbm.SelFlt.Empty | 
                TzAccountFilter.AccountID | TzAccountFilter.StartingBalance | TzAccountFilter.StartingBalanceFC
                | TzAccountFilter.AccountTypeFID | TzAccountFilter.Code
                ;
            dbm.FrnFlt = dbm.FrnFlt.Empty |
                TzAccountFrnFilter.COACode | TzAccountFrnFilter.COAName
                | TzAccountFrnFilter.COAExtCode | TzAccountFrnFilter.COAAreaExtCode
                | TzAccountFrnFilter.AccAreaName | TzAccountFrnFilter.AccAreaExtCode
                | TzAccountFrnFilter.RestrictionFlag
                ;
            dbm.Criteria.Add(TzAccountFrnFilter.AccAreaFID, TzSQLOperator.Equal, intAccAreaID, true);
            dbm.SetParam(TzFieldParam.LanguageID, LocLanguageID);
            commandError = dbm.dbSelect(out dt_account);
            if(commandError != TzCommandError.OK) return commandError;

            // Check for hidden rows
            for(int i = 0; i < dt_account.Rows.Count; i++) {
                // Restricted accounts
                if(dt_account.Rows[i][TzAccountFrnFilter.RestrictionFlag].BooleanValue == true) {
                    if(!Access(TzAccessArea.StartingBalanceRestrictedAccounts, TzAccessMethod.View)) {
                        dt_account.Rows.RemoveAt(i);
                        --i;
                        continue;
                    }
                }
            }

            AddOutTable(dt_account);

            return TzCommandError.OK;
        }

        internal TzCommandError SaveAccountStartingBalance() {
            TzCommandError commandError = TzCommandError.OK;

            if((commandError = this.CheckOnInputValues(ds_in, "Account", -1,
                "accountID", "System.Int32",
                "startingBalance", "System.Decimal",
                "startingBalanceFC", "System.Decimal"
                ))!= TzCommandError.OK) return commandError;

            decimal accTypeSumm = 0;
            decimal accTypeSummFC = 0;

            TzDataTable dtAccounts = new TzDataTable(ds_in.Tables["Account"]);
            TzDBManager dbm = new TzDBManager(this, false);
            foreach(TzDataRow dr_account in dtAccounts) {
                DataTable dtAccount = null;

                dbm.Reset();
                dbm.DataRow = dr_account;
                dbm.UpdFlt = dbm.UpdFlt.Empty | TzAccountFilter.StartingBalanceFC;
                dbm.SelFlt = dbm.SelFlt.Empty | TzAccountFilter.AccountTypeFID;
                dbm.Criteria.Add(TzAccountFilter.AccountID, TzSQLOperator.Equal, dr_account.PKey.IntValue, true);
                commandError = dbm.dbUpdate(out dtAccount);

                if(commandError != TzCommandError.OK) return commandError;

                commandError = TzResultManager.SetStartingBalance(this, dr_account.PKey.IntValue, dr_account[TzAccountFilter.StartingBalance].DecimalValue);
                if(commandError != TzCommandError.OK) return commandError;

                if(dtAccount.Rows.Count > 0) {
                    switch((TzAccountTypeEnum)(int)dtAccount.Rows[0]["accTypeFID"]) {
                        case TzAccountTypeEnum.Liabilities:
                            accTypeSumm += dr_account[TzAccountFilter.StartingBalance].DecimalValue;
                            break;
                        case TzAccountTypeEnum.Assets:
                            accTypeSumm -= dr_account[TzAccountFilter.StartingBalance].DecimalValue;
                            break;
                        case TzAccountTypeEnum.Revenue:
                            accTypeSummFC += dr_account[TzAccountFilter.StartingBalance].DecimalValue;
                            break;
                        case TzAccountTypeEnum.Expense:
                            accTypeSummFC -= dr_account[TzAccountFilter.StartingBalance].DecimalValue;
                            break;
                    }
                }

            }
            return TzCommandError.OK;
        }

        /// <summary>
        /// Fügt die gesuchten Accounts in eine Tabelle
        /// </summary>
        /// <param name="dt">Rückgabe für die Accounts</param>
        internal TzCommandError dbSelectAAA(ref DataTable dt, bool usage, int intAccAreaFID, int intCoaFID, int intAccountID) {
            TzDBManager dbm = new TzDBManager(this, false);
            if(!usage) {
                dbm.CommandText +=
                    "SELECT accountFID, code, name FROM CoaTreeView WHERE accAreaFID = @accAreaID AND type = 1 ";
                dbm.CommandText +=
                    "AND coaFID = (SELECT coaID FROM Coa WHERE isMaster = 1 AND clientFID = (SELECT clientFID FROM AccountArea WHERE accAreaID = @accAreaID) ) ";
                dbm.CommandText +=
                    "AND accountFID NOT IN ";
                dbm.CommandText +=
                    "(SELECT accountFID FROM CoaTreeView WHERE coaFID = @coaFID AND accAreaFID = @accAreaID AND type = 1 AND accountFID <> @accountFID )";

            } else {
                dbm.CommandText +=
                    "SELECT accountFID, code, name FROM CoaTreeView WHERE accAreaFID = @accAreaID AND coaFID = @coaFID AND type = 1 ";
                dbm.CommandText +=
                    "AND accountFID NOT IN ";
                dbm.CommandText +=
                    "(SELECT accountFID FROM CoaTreeView WHERE coaFID = @coaFID AND accAreaFID = @accAreaID AND type = 4 AND accountFID <> @accountFID )";
            }
            dbm.CommandParameters.AddWithValue("@accAreaID", intAccAreaFID);
            dbm.CommandParameters.AddWithValue("@accountFID", intAccountID);
            dbm.CommandParameters.AddWithValue("@coaFID", intCoaFID);
            return dbm.dbFill("COATreeView", out dt);
        }
        #endregion
    }
}
