using System;
using System.Collections.Generic;
using IxtaVik;


namespace JalraRex
{
    public sealed partial class TzNetClient : IxtaVik.INetClient, System.IDisposable, IxtaVik.IQueryManager, IxtaVik.IDBInfo, IxtaVik.IObbenixInstanceManager, IxtaVik.IDBInterface, IxtaVik.IDBInfoProvider, IxtaVik.IErrorManager
    {
		internal IxtaVik.TzCommandError bllGetCOATreeView()
        {
            IxtaVik.TzCommandError status = IxtaVik.TzCommandError.ceNone;

            bool isCoaTreeViewRequired = (bool)this.ds_in.Tables["COATreeView"].Rows[0]["IsCoaTreeViewRequired"];
            bool showInactiveAccounts = (bool)this.ds_in.Tables["COATreeView"].Rows[0]["IsShowInactivAccounts"];
            int coaViewID = (int)this.ds_in.Tables["COATreeView"].Rows[0]["coaViewFID"];
            int accAreaID = (int)this.ds_in.Tables["COATreeView"].Rows[0]["accAreaFID"];
            int coaID = (int)this.ds_in.Tables["COATreeView"].Rows[0]["coaFID"];
            bool acc = false;
            bool acc2 = false;
            bool acc3 = false;
            bool acc4 = false;
            bool acc5 = false;
            bool acc6 = false;
            bool acc7 = false;

            acc = Access(IxtaVik.TzAccessArea.aaCoaAccount, IxtaVik.TzAccessMethod.amRead);
            acc2 = Access(IxtaVik.TzAccessArea.aaCoaTotalTree, IxtaVik.TzAccessMethod.amRead);
            acc3 = Access(IxtaVik.TzAccessArea.aaCoaMainElemRef, IxtaVik.TzAccessMethod.amRead);
            acc4 = Access(IxtaVik.TzAccessArea.aaCoaRegion, IxtaVik.TzAccessMethod.amRead);
            acc5 = Access(IxtaVik.TzAccessArea.aaCoaOtherCp, IxtaVik.TzAccessMethod.amRead);
            acc6 = Access(IxtaVik.TzAccessArea.aaCoaTotalAccount, IxtaVik.TzAccessMethod.amRead);
            acc7 = Access(IxtaVik.TzAccessArea.aaCoaTotalOtherCp, IxtaVik.TzAccessMethod.amRead);

            // Fill table 'COATreeView'
            IxtaVik.TzDBManager dbm = new IxtaVik.TzDBManager(this, IxtaVik.TzTable.tblCOATreeView);

            if (isCoaTreeViewRequired)
            {
                dbm.SelFlt = dbm.SelFlt.All;
                dbm.FrnFlt = (dbm.FrnFlt.Empty |
                    IxtaVik.TzCOATreeViewFrnFilter.accountIsInactive |
                    IxtaVik.TzCOATreeViewFrnFilter.mainElemName |
                    IxtaVik.TzCOATreeViewFrnFilter.totalAccCount |
                    IxtaVik.TzCOATreeViewFrnFilter.totalOtherAccCount |
                    IxtaVik.TzCOATreeViewFrnFilter.otherCashPointName |
                    IxtaVik.TzCOATreeViewFrnFilter.otherCashPointID);
                dbm.Criteria.Add(IxtaVik.TzCOATreeViewFilter.coaFID, IxtaVik.TzSQLOperator.soEqual, coaID);
                dbm.Criteria.Add(IxtaVik.TzCOATreeViewFilter.accAreaFID, IxtaVik.TzSQLOperator.soEqual, accAreaID);
                dbm.Order.Add(IxtaVik.TzCOATreeViewFilter.orderID);

                System.Data.DataTable dt;

                status = dbm.dbSelect(out dt);
                if (status != IxtaVik.TzCommandError.ceNone) { return status; }

                bool boolSortCoaTreeviewIsError = false;
                IxtaVik.TzDataTable sortedTable = CoaTreeBuilder.Sort(dt, null, out boolSortCoaTreeviewIsError);

                for (int i = 0; i < sortedTable.Rows.Count; i++)
                {
                    IxtaVik.TzDataRow currentDataTypeRow = sortedTable.Rows[i];
                    IxtaVik.TzTreeItemType currentItemType = (IxtaVik.TzTreeItemType)currentDataTypeRow[IxtaVik.TzCOATreeViewFilter.itemType].IntValue;
                    switch (currentItemType)
                    {
                        case IxtaVik.TzTreeItemType.Account:
                            if (!acc)
                            {
                                sortedTable.Rows.RemoveAt(i);
                                i--;
                                continue;
                            }
                            if (!showInactiveAccounts)
                            {
                                if (currentDataTypeRow[IxtaVik.TzCOATreeViewFrnFilter.accountIsInactive].BooleanValue)
                                {
                                    sortedTable.Rows.RemoveAt(i);
                                    i--;
                                    continue;
                                }
                            }
                            break;
                        case IxtaVik.TzTreeItemType.TotalesAccount:
                            if (!acc2)
                            {
                                sortedTable.Rows.RemoveAt(i);
                                i--;
                                continue;
                            }
                            break;
                        case IxtaVik.TzTreeItemType.TotalesOtherCp:
                            if (!acc3)
                            {
                                sortedTable.Rows.RemoveAt(i);
                                i--;
                                continue;
                            }
                            break;
                        case IxtaVik.TzTreeItemType.Group:
                            if (!acc4)
                            {
                                sortedTable.Rows.RemoveAt(i);
                                i--;
                                continue;
                            }
                            break;
                        case IxtaVik.TzTreeItemType.MainElementReference:
                            if (!acc5)
                            {
                                sortedTable.Rows.RemoveAt(i);
                                i--;
                                continue;
                            }
                            break;
                        case IxtaVik.TzTreeItemType.OtherCp:
                            if (!acc6)
                            {
                                sortedTable.Rows.RemoveAt(i);
                                i--;
                                continue;
                            }
                            break;
                        case IxtaVik.TzTreeItemType.OtherCpTotal:
                            if (!acc7)
                            {
                                sortedTable.Rows.RemoveAt(i);
                                i--;
                                continue;
                            }
                            break;
                    }
                }

                AddOutTable(sortedTable.Export());
                if (boolSortCoaTreeviewIsError)
                {
                    AddOutTable(new System.Data.DataTable("COATreeViewErrors"));
                }
            }

            // Fill table 'COATreeViewState'
            if (Access(IxtaVik.TzAccessArea.aaCoaRegion, IxtaVik.TzAccessMethod.amRead))
            {
                dbm.Table = IxtaVik.TzTable.tblCOATreeViewState;
                dbm.SelFlt = dbm.SelFlt.All;
                dbm.Criteria.Add(IxtaVik.TzCOATreeViewStateFilter.viewFID, IxtaVik.TzSQLOperator.soEqual, coaViewID);
                dbm.Criteria.Add(IxtaVik.TzCOATreeViewStateFrnFilter.coaFID, IxtaVik.TzSQLOperator.soEqual, coaID);
                dbm.Criteria.Add(IxtaVik.TzCOATreeViewStateFrnFilter.accAreaFID, IxtaVik.TzSQLOperator.soEqual, accAreaID);

                System.Data.DataTable dtb;
                status = dbm.dbSelect(out dtb);
                if (status != IxtaVik.TzCommandError.ceNone) { return status; }

                AddOutTable(dtb);
            }

            return status;
        }


        internal IxtaVik.TzCommandError bllGetCOATree()
        {
            IxtaVik.TzCommandError status = CheckOnInputValues(ds_in, "COA", 1, "clientGUID", "System.Guid", "dateFrom", "System.DateTime", "dateUntil", "System.DateTime", "generateMonths", "System.Boolean", "plainBalance", "System.Boolean", "withoutMirrors", "System.Boolean");
            if (status != IxtaVik.TzCommandError.ceNone) { return status; }

            System.Guid clientGuid = (System.Guid)this.ds_in.Tables["COA"].Rows[0]["clientGUID"];
            System.DateTime dateFrom = (System.DateTime)this.ds_in.Tables["COA"].Rows[0]["dateFrom"];
            System.DateTime dateUntil = (System.DateTime)this.ds_in.Tables["COA"].Rows[0]["dateUntil"];
            bool generateMonths = (bool)this.ds_in.Tables["COA"].Rows[0]["generateMonths"];
            bool plainBalance = (bool)this.ds_in.Tables["COA"].Rows[0]["plainBalance"];
            bool withoutMirrors = (bool)this.ds_in.Tables["COA"].Rows[0]["withoutMirrors"];

            if (clientGuid == Guid.Empty)
                clientGuid = this.clientGUID;
                
            int clientID = -1;
            IxtaVik.ObbenixDB clientDB = sqlHelper.FindDB(clientGuid, out clientID, false);

            status = sqlHelper.InitSQL(clientDB, null, true, true, false, false, true);
            if (status != IxtaVik.TzCommandError.ceNone) { return status; }

            IxtaVik.TzDBManager dbm = new IxtaVik.TzDBManager(this, IxtaVik.TzTable.tblCOATreeView);

            // Fill table 'COATreeView'           
            dbm.SelFlt = dbm.SelFlt.All;
            dbm.FrnFlt = (dbm.FrnFlt.Empty |
                IxtaVik.TzCOATreeViewFrnFilter.otherCashPointID |
                IxtaVik.TzCOATreeViewFrnFilter.accountIsInactive |
                IxtaVik.TzCOATreeViewFrnFilter.subLedgerActIsInactive |
                IxtaVik.TzCOATreeViewFrnFilter.otherCashPointIsInactive |
                IxtaVik.TzCOATreeViewFrnFilter.regrouping1IsInactive |
                IxtaVik.TzCOATreeViewFrnFilter.regrouping2IsInactive |
                IxtaVik.TzCOATreeViewFrnFilter.regrouping3IsInactive);
            dbm.Criteria.Add(IxtaVik.TzCOATreeViewFrnFilter.clientID, IxtaVik.TzSQLOperator.soEqual, clientID);
            dbm.Order.Add(IxtaVik.TzCOATreeViewFilter.coaFID);
            dbm.Order.Add(IxtaVik.TzCOATreeViewFilter.accAreaFID);
            dbm.Order.Add(IxtaVik.TzCOATreeViewFilter.orderID);

            System.Data.DataTable dtCoaTreeView = null;
            status = dbm.dbSelect(out dtCoaTreeView);
            if (status != IxtaVik.TzCommandError.ceNone)
            {
                return status;
            }

            bool coaTreeviewErrorIsError = false; //no values available here
            dtCoaTreeView = CoaTreeBuilder.Sort(dtCoaTreeView, null, out coaTreeviewErrorIsError).Export();


            // Fill table 'ChartsOfAccount'
            dbm.Table = IxtaVik.TzTable.tblCOA;
            dbm.SelFlt = dbm.SelFlt.All;
            dbm.Criteria.Add(IxtaVik.TzCOAFilter.clientFID, IxtaVik.TzSQLOperator.soEqual, clientID);
            dbm.Order.Add(IxtaVik.TzCOAFilter.isActive, System.Windows.Forms.SortOrder.Descending);
            dbm.Order.Add(IxtaVik.TzCOAFilter.name, System.Windows.Forms.SortOrder.Ascending);

            System.Data.DataTable dtChartsOfAccount;
            status = dbm.dbSelect(out dtChartsOfAccount);
            if (status != IxtaVik.TzCommandError.ceNone)
            {
                return status;
            }

            // Fill table 'ChartsOfAccountView'
            dbm.Table = IxtaVik.TzTable.tblCOAView;
            dbm.SelFlt = dbm.SelFlt.All;
            dbm.Criteria.Add(IxtaVik.TzCOAViewFrnFilter.clientFID, IxtaVik.TzSQLOperator.soEqual, clientID);
            dbm.Order.Add(IxtaVik.TzCOAViewFilter.name, System.Windows.Forms.SortOrder.Ascending);

            System.Data.DataTable dtChartsOfAccountView;
            status = dbm.dbSelect(out dtChartsOfAccountView);
            if (status != IxtaVik.TzCommandError.ceNone)
            {
                return status;
            }

            // Fill table 'AccountArea'
            dbm.Table = IxtaVik.TzTable.tblAccountArea;
            dbm.SelFlt = dbm.SelFlt.All;
            dbm.Criteria.Add(IxtaVik.TzAccountAreaFilter.clientFID, IxtaVik.TzSQLOperator.soEqual, clientID);
            dbm.Order.Add(IxtaVik.TzAccountAreaFilter.name, System.Windows.Forms.SortOrder.Ascending);

            System.Data.DataTable dtAccountAreas;
            status = dbm.dbSelect(out dtAccountAreas);
            if (status != IxtaVik.TzCommandError.ceNone)
            {
                return status;
            }

            // Fill table 'CounterDetaills'
            dbm.Table = IxtaVik.TzTable.tblCounterDetail;
            dbm.SelFlt = dbm.SelFlt.All;
            dbm.Criteria.Add(IxtaVik.TzCounterDetailFrnFilter.clientFID, IxtaVik.TzSQLOperator.soEqual, clientID);

            System.Data.DataTable dtCounterDetaills;
            status = dbm.dbSelect(out dtCounterDetaills);
            if (status != IxtaVik.TzCommandError.ceNone)
            {
                return status;
            }


            System.Data.DataTable dtAccounts = null;
            System.Data.DataTable dtAccountsBalance = null;
            System.Data.DataTable dtAccountsBalanceCF = null;
            System.Data.DataTable dtAccountsBalanceMonths = null;

            List<string> additionalColumns = new List<string>();
            additionalColumns.Add("balanceCF");

            // initialize variables for balance calculation
            System.DateTime FirstDate_FYColumn = System.DateTime.MinValue;
            System.DateTime LastCompletedFiscalYearEndDate = dateFrom.AddDays(-1);

            IxtaVik.TzDataTable dtFiscalYearsTableBefore = null;
            dbm.Table = IxtaVik.TzTable.tblFiscalYear;
            dbm.SelFlt = (dbm.SelFlt.Empty | IxtaVik.TzFiscalYearFilter.fiscalYearID | IxtaVik.TzFiscalYearFilter.dateUntil | IxtaVik.TzFiscalYearFilter.dateFrom);
            dbm.Criteria.Add(IxtaVik.TzFiscalYearFilter.clientFID, IxtaVik.TzSQLOperator.soEqual, clientID);
            dbm.Criteria.Add(IxtaVik.TzFiscalYearFilter.dateUntil, IxtaVik.TzSQLOperator.soLessOrEqual, LastCompletedFiscalYearEndDate);
            dbm.Order.Add(IxtaVik.TzFiscalYearFilter.dateUntil, System.Windows.Forms.SortOrder.Descending);

            status = dbm.dbSelect(out dtFiscalYearsTableBefore);
            if (status != IxtaVik.TzCommandError.ceNone) { return status; }

            if (dtFiscalYearsTableBefore.Rows.Count > 0)
                FirstDate_FYColumn = dtFiscalYearsTableBefore.Rows[dtFiscalYearsTableBefore.Rows.Count - 1]["dateFrom"].DateTimeValue;
            else
                FirstDate_FYColumn = LastCompletedFiscalYearEndDate;


            status = OnAT.GetAccountTable(this, ref dtAccounts, clientID);

            if (status != IxtaVik.TzCommandError.ceNone) { return status; }

            status = TzReportCalculator.GetAccountsBalance(this, clientID, true, TableColumnToArray(dtAccounts, IxtaVik.TzAccountFilter.accountID), dateFrom, dateUntil, ref dtAccountsBalance);
            if (status != IxtaVik.TzCommandError.ceNone) { return status; }

            // get values BEFORE the periode starts -> to get "balanceCF" - even if "plainBalance" is true, because the table 'COATreeViewBalance' is needed
            status = TzReportCalculator.GetAccountsBalance(this, clientID, true, TableColumnToArray(dtAccounts, IxtaVik.TzAccountFilter.accountID), FirstDate_FYColumn, LastCompletedFiscalYearEndDate, ref dtAccountsBalanceCF);
            if (status != IxtaVik.TzCommandError.ceNone) { return status; }

            // column for budget
            dtAccountsBalance.Columns.Add("budget", typeof(decimal));
            dtAccountsBalanceCF.Columns.Add("budget", typeof(decimal));
            additionalColumns.Add("budget");

            // fill current budget values as budget column
            System.Data.DataTable dtAccountBudgets = null;
            dbm.Table = IxtaVik.TzTable.tblBudgetPeriod;
            dbm.SelFlt = (dbm.SelFlt | IxtaVik.TzBudgetPeriodFilter.amount | IxtaVik.TzBudgetPeriodFilter.accountFID | IxtaVik.TzBudgetPeriodFilter.periodDate);
            dbm.Criteria.Add(IxtaVik.TzBudgetPeriodFrnFilter.clientFID, IxtaVik.TzSQLOperator.soEqual, clientID);
            dbm.Criteria.Add(IxtaVik.TzBudgetPeriodFrnFilter.isVisibleCCCUser, IxtaVik.TzSQLOperator.soEqual, true);
            dbm.Criteria.Add(IxtaVik.TzBudgetPeriodFilter.periodDate, IxtaVik.TzSQLOperator.soGreaterOrEqual, dateFrom);
            dbm.Criteria.Add(IxtaVik.TzBudgetPeriodFilter.periodDate, IxtaVik.TzSQLOperator.soLessOrEqual, dateUntil);

            status = dbm.dbSelect(out dtAccountBudgets);
            if (status != IxtaVik.TzCommandError.ceNone) { return status; }

            // fill budged column
            foreach (System.Data.DataRow row in dtAccountsBalance.Rows)
            {
                row["budget"] = 0;
                foreach (var budgetRow in dtAccountBudgets.Select("accountFID = " + row["accountID"]))
                {
                    row["budget"] = (decimal)row["budget"] + (decimal)budgetRow["amount"];
                }
            }

            // create monthly values
            if (generateMonths)
            {
                // get monthly data from SQL 
                status = Balance.dbGetMonthlyAccountBalances(this, ref dtAccountsBalanceMonths, TableRowsToList(dtAccounts, "accountID"), dateFrom, dateUntil);
                if (status != IxtaVik.TzCommandError.ceNone) { return status; }

                // create date
                List<System.DateTime[]> dates = IxtaVik.DateHelper.GetDateColumns(dateFrom, dateUntil);

                // columns for months
                for (int i = 1; i <= dates.Count; i++)
                {
                    string columnName = GetBalanceColumnName(i);
                    dtAccountsBalance.Columns.Add(columnName, typeof(decimal));
                    additionalColumns.Add(columnName);

                    string columnName2 = GetBudgetColumnName(i);
                    dtAccountsBalance.Columns.Add(columnName2, typeof(decimal));
                    additionalColumns.Add(columnName2);
                }

                // balanceCF = saldo from 'CarriedForward'  (initialize calculation)
                foreach (System.Data.DataRow dtAccount in dtAccountsBalance.Rows)
                {
                    AddAmount(dateFrom, dates, dtAccountsBalance, (int)dtAccount["accountID"], (decimal)dtAccount["balanceCF"], dateFrom.Year, dateFrom.Month);
                }
                // add the values for months
                foreach (System.Data.DataRow row in dtAccountsBalanceMonths.Rows)
                {
                    System.Data.DataRow account = dtAccountsBalance.Select("accountID = " + (int)row["accountFID"])[0];

                    decimal amount = (decimal)row["amount"];

                    if ((int)account["accTypeFID"] == (int)TzAccountType.Passive || (int)account["accTypeFID"] == (int)TzAccountType.Expense)
                        amount = -amount;

                    AddAmount(dateFrom, dates, dtAccountsBalance, (int)row["accountFID"], amount, (int)row["year"], (int)row["month"]);
                }

                // calculate budged for each month and account
                foreach (System.Data.DataRow account in dtAccountsBalance.Rows)
                {
                    for (int i = 1; i <= dates.Count; i++)
                    {
                        account[GetBudgetColumnName(i)] = 0;
                        System.DateTime budgetDate = dates[i - 1][1];
                        foreach (var budgetRow in dtAccountBudgets.Select("accountFID = " + account["accountID"]))
                        {
                            if ((System.DateTime)budgetRow["periodDate"] <= budgetDate)
                            {
                                account[GetBudgetColumnName(i)] = (decimal)account[GetBudgetColumnName(i)] + (decimal)budgetRow["amount"];
                            }
                        }
                    }
                }
            }

            // calculate Balance 
            System.Data.DataTable returnTable = dtCoaTreeView.Copy();
            status = OnAT.FillCOABalance(this, plainBalance, withoutMirrors, -1, -1, new TzDataTable(dtChartsOfAccount), dtAccountsBalance, dtAccountsBalanceCF, additionalColumns, ref returnTable);
            if (status != IxtaVik.TzCommandError.ceNone) { return status; }

            // copy some values that are not imported by 'OnAT.FillCOABalance' to table 'COATreeView'
            foreach (System.Data.DataRow dtRow in dtCoaTreeView.Rows)
            {
                System.Data.DataRow[] resultRows = returnTable.Select("coaTreeViewID = " + dtRow["coaTreeViewID"]);
                if (resultRows.Length > 0)
                    resultRows[0]["noAccBalance"] = dtRow["noAccBalance"];
            }

            // SWITCH web or local context
            dtCoaTreeView = returnTable;

            // output: full tree
            AddOutTable(dtCoaTreeView);

            // output: charts of accounts definition
            AddOutTable(dtChartsOfAccount);

            // output: account areas
            AddOutTable(dtAccountAreas);

            // output: counter details
            AddOutTable(dtCounterDetaills);

            // output: charts of accounts additional information and parameters
            AddOutTable(dtChartsOfAccountView);

            return status;
        }

        private void AddAmount(System.DateTime dateFrom, System.Collections.Generic.List<System.DateTime[]> dates, System.Data.DataTable dtAccounts, int accountID, decimal amount, int year, int month)
        {
            System.Data.DataRow account = dtAccounts.Select("accountID = " + accountID)[0];
            System.DateTime refDate = new System.DateTime(year, month, 1);
            for (int i = 1; i <= dates.Count; i++)
            {
                System.DateTime to = dates[i - 1][1];
                if (System.Convert.IsDBNull(account[GetBalanceColumnName(i)]))
                    account[GetBalanceColumnName(i)] = 0;

                if (
                    (dateFrom.Year == year && dateFrom.Month == month)
                    || ((to.Year == year && to.Month == month) || (dateFrom <= refDate && to >= refDate))
                    )
                    account[GetBalanceColumnName(i)] = (decimal)account[GetBalanceColumnName(i)] + amount;
            }
        }

        private static string GetBalanceColumnName(int i)
        {
            return "balance" + i;
        }

        private static string GetBudgetColumnName(int i)
        {
            return "budget" + i;
        }

        internal IxtaVik.TzCommandError bllNewCOATreeView(ref IxtaVik.TzDataRow dr, int intCoaTreeViewID_Dst, bool boolInsertOrNext)
        {
            IxtaVik.TzCommandError Status = IxtaVik.TzCommandError.ceNone;

            IxtaVik.TzTreeItemType currentItemType = (IxtaVik.TzTreeItemType)dr[IxtaVik.TzCOATreeViewFilter.itemType].IntValue;
            switch (currentItemType)
            {
                case IxtaVik.TzTreeItemType.Account:
                    if (!Access(IxtaVik.TzAccessArea.aaCoaAccount, IxtaVik.TzAccessMethod.amWrite)) return (IxtaVik.TzCommandError.ceNoAccessWrite);
                    break;
                case IxtaVik.TzTreeItemType.TotalesAccount:
                    if (!Access(IxtaVik.TzAccessArea.aaCoaTotalTree, IxtaVik.TzAccessMethod.amWrite)) return (IxtaVik.TzCommandError.ceNoAccessWrite);
                    break;
                case IxtaVik.TzTreeItemType.TotalesOtherCp:
                    if (!Access(IxtaVik.TzAccessArea.aaCoaMainElemRef, IxtaVik.TzAccessMethod.amWrite)) return (IxtaVik.TzCommandError.ceNoAccessWrite);
                    break;
                case IxtaVik.TzTreeItemType.Group:
                    if (!Access(IxtaVik.TzAccessArea.aaCoaRegion, IxtaVik.TzAccessMethod.amWrite)) return (IxtaVik.TzCommandError.ceNoAccessWrite);
                    break;
                case IxtaVik.TzTreeItemType.MainElementReference:
                    if (!Access(IxtaVik.TzAccessArea.aaCoaOtherCp, IxtaVik.TzAccessMethod.amWrite)) return (IxtaVik.TzCommandError.ceNoAccessWrite);
                    break;
                case IxtaVik.TzTreeItemType.OtherCp:
                    if (!Access(IxtaVik.TzAccessArea.aaCoaTotalAccount, IxtaVik.TzAccessMethod.amWrite)) return (IxtaVik.TzCommandError.ceNoAccessWrite);
                    break;
                case IxtaVik.TzTreeItemType.OtherCpTotal:
                    if (!Access(IxtaVik.TzAccessArea.aaCoaTotalOtherCp, IxtaVik.TzAccessMethod.amWrite)) return (IxtaVik.TzCommandError.ceNoAccessWrite);
                    break;
					
            }
			
            int intCoaTreeViewIDNew = -1;

            dr[IxtaVik.TzCOATreeViewFilter.coaTreeViewID].Value = -1;

            IxtaVik.TzDataTable dtExistingCurrent = null;
            System.Data.DataTable dtInsertedCurrent = null;

            IxtaVik.TzDBManager dbManager = new IxtaVik.TzDBManager(this, false);
                       
            // Checks if coaFID and accAreaFID are assigned
            int iCoaFID = dr[IxtaVik.TzCOATreeViewFilter.coaFID].IntValue;
            int iAccAreaFID = dr[IxtaVik.TzCOATreeViewFilter.accAreaFID].IntValue;

            //For Update
            int rowsUpdate = 0;

            dbManager.Table = IxtaVik.TzTable.tblCOA;
            dbManager.SelFlt = (dbManager.SelFlt.Empty | IxtaVik.TzCOAFilter.COAID);
            dbManager.Criteria.Add(IxtaVik.TzCOAFilter.clientFID, IxtaVik.TzSQLOperator.soEqual, this.ClientID);
            dbManager.Criteria.Add(IxtaVik.TzCOAFilter.COAID, IxtaVik.TzSQLOperator.soEqual, iCoaFID);

            System.Data.DataTable dtpExistCoa = null;
            Status = dbManager.dbSelect(out dtpExistCoa);
            if (Status != IxtaVik.TzCommandError.ceNone)
            {
                return Status;
            }

            if (dtpExistCoa.Rows.Count == 0)
            {
                return IxtaVik.TzCommandError.ceData;
            }

            dbManager.Table = IxtaVik.TzTable.tblAccountArea;
            dbManager.SelFlt = (dbManager.SelFlt.Empty | IxtaVik.TzAccountAreaFilter.accountAreaID);
            dbManager.Criteria.Add(IxtaVik.TzAccountAreaFilter.clientFID, IxtaVik.TzSQLOperator.soEqual, this.ClientID);
            dbManager.Criteria.Add(IxtaVik.TzAccountAreaFilter.accountAreaID, IxtaVik.TzSQLOperator.soEqual, iAccAreaFID);

            System.Data.DataTable dtpExistedAccAreaID = null;
            Status = dbManager.dbSelect(out dtpExistedAccAreaID);
            if (Status != IxtaVik.TzCommandError.ceNone)
            {
                return Status;
            }

            if (dtpExistedAccAreaID.Rows.Count == 0)
            {
                return IxtaVik.TzCommandError.ceData;
            }

            if (intCoaTreeViewID_Dst == -1)
            {
                //New CoaTreeView is always added as last element in its hierarcy.
                //Adding new CoaTreeView creates a new Row in database.
                dbManager.Table = IxtaVik.TzTable.tblCOATreeView;
                dbManager.SelFlt = dbManager.SelFlt.All;
                dbManager.Criteria.Add(IxtaVik.TzCOATreeViewFilter.coaFID, IxtaVik.TzSQLOperator.soEqual, iCoaFID);
                dbManager.Criteria.Add(IxtaVik.TzCOATreeViewFilter.accAreaFID, IxtaVik.TzSQLOperator.soEqual, iAccAreaFID);
                dbManager.Criteria.Add(IxtaVik.TzCOATreeViewFilter.parentID, IxtaVik.TzSQLOperator.soEqual, 0);
                dbManager.Criteria.Add(IxtaVik.TzCOATreeViewFilter.nextID, IxtaVik.TzSQLOperator.soEqual, 0);

                IxtaVik.TzDataTable dtpExistedCurrent = null;

                Status = dbManager.dbSelect(out dtpExistedCurrent);
                if (Status != IxtaVik.TzCommandError.ceNone)
                {
                    return Status;
                }

                //****************
                //Inserting Row
                //****************

                //Inserting Row because Parent and Next field is "0"

                //Inserts a new row but without already known information
                dr[IxtaVik.TzCOATreeViewFilter.parentID].Value = 0;
                dr[IxtaVik.TzCOATreeViewFilter.nextID].Value = 0;

                
                
                Status = CreateCOATreeViewElement(dr, ref dtInsertedCurrent);
                if (Status != IxtaVik.TzCommandError.ceNone)
                {
                    return Status;
                }

                intCoaTreeViewIDNew = (int)dtInsertedCurrent.Rows[0]["coaTreeViewID"];

                if (dtpExistedCurrent.Rows.Count != 0)
                {
                    //Updating Row

                    //Inserted value of existed row is not known at first time of insertion so update is required

                    dr[IxtaVik.TzCOATreeViewFilter.nextID].Value = intCoaTreeViewIDNew;

                    dbManager.DataRow = dr;
                    dbManager.SelFlt = dbManager.SelFlt.All;
                    dbManager.UpdFlt = dbManager.UpdFlt.Empty | IxtaVik.TzCOATreeViewFilter.nextID;
                    dbManager.Criteria.Add(IxtaVik.TzCOATreeViewFilter.coaTreeViewID, IxtaVik.TzSQLOperator.soEqual, dtpExistedCurrent.Rows[0].ID);

                    rowsUpdate = 0;
                    Status = dbManager.dbUpdate(out rowsUpdate);

                    if (Status != IxtaVik.TzCommandError.ceNone)
                    {
                        return Status;
                    }
                }
            }
            else
            {
                //Replacing Element

                //Checks if the replacing element will be the first element
                IxtaVik.TzDataTable dtReplacingElement = null;
                if (intCoaTreeViewID_Dst != -1)
                {
                    dbManager.Table = IxtaVik.TzTable.tblCOATreeView;
                    dbManager.SelFlt = dbManager.SelFlt.All;
                    dbManager.Criteria.Add(IxtaVik.TzCOATreeViewFilter.coaFID, IxtaVik.TzSQLOperator.soEqual, iCoaFID);
                    dbManager.Criteria.Add(IxtaVik.TzCOATreeViewFilter.accAreaFID, IxtaVik.TzSQLOperator.soEqual, iAccAreaFID);
                    dbManager.Criteria.Add(IxtaVik.TzCOATreeViewFilter.coaTreeViewID, IxtaVik.TzSQLOperator.soEqual, intCoaTreeViewID_Dst);

                    Status = dbManager.dbSelect(out dtReplacingElement);
                    if (Status != IxtaVik.TzCommandError.ceNone)
                    {
                        return Status;
                    }

                    if (dtReplacingElement.Rows.Count == 0)
                    {
                        return IxtaVik.TzCommandError.ceData;
                    }
                }

                //Checks if the target is a group; if so the element is appended as its last child
                if (dtReplacingElement.Rows[0][IxtaVik.TzCOATreeViewFilter.itemType].IntValue == (int)IxtaVik.TzTreeItemType.Group)
                {
                    if (boolInsertOrNext)
                    {
                        dbManager.Table = IxtaVik.TzTable.tblCOATreeView;
                        dbManager.SelFlt = dbManager.SelFlt.All;
                        dbManager.Criteria.Add(IxtaVik.TzCOATreeViewFilter.coaFID, IxtaVik.TzSQLOperator.soEqual, iCoaFID);
                        dbManager.Criteria.Add(IxtaVik.TzCOATreeViewFilter.accAreaFID, IxtaVik.TzSQLOperator.soEqual, iAccAreaFID);
                        dbManager.Criteria.Add(IxtaVik.TzCOATreeViewFilter.parentID, IxtaVik.TzSQLOperator.soEqual, intCoaTreeViewID_Dst);
                        dbManager.Criteria.Add(IxtaVik.TzCOATreeViewFilter.nextID, IxtaVik.TzSQLOperator.soEqual, 0);

                        Status = dbManager.dbSelect(out dtExistingCurrent);
                        if (Status != IxtaVik.TzCommandError.ceNone)
                        {
                            return Status;
                        }

                        dr[IxtaVik.TzCOATreeViewFilter.nextID].Value = 0;
                        dr[IxtaVik.TzCOATreeViewFilter.parentID].Value = intCoaTreeViewID_Dst;

                        Status = CreateCOATreeViewElement(dr, ref dtInsertedCurrent);
                        if (Status != IxtaVik.TzCommandError.ceNone)
                        {
                            return Status;
                        }

                        intCoaTreeViewIDNew = (int)dtInsertedCurrent.Rows[0]["coaTreeViewID"];

                        if (dtExistingCurrent.Rows.Count != 0)
                        {
                            dr[IxtaVik.TzCOATreeViewFilter.nextID].Value = intCoaTreeViewIDNew;

                            dbManager.DataRow = dr;
                            dbManager.SelFlt = dbManager.SelFlt.All;
                            dbManager.UpdFlt = (dbManager.UpdFlt.Empty | IxtaVik.TzCOATreeViewFilter.nextID);
                            dbManager.Criteria.Add(IxtaVik.TzCOATreeViewFilter.coaTreeViewID, IxtaVik.TzSQLOperator.soEqual, dtExistingCurrent.Rows[0].ID);

                            rowsUpdate = 0;
                            Status = dbManager.dbUpdate(out rowsUpdate);
                            if (Status != IxtaVik.TzCommandError.ceNone)
                            {
                                return Status;
                            }
                        }

                        dr[IxtaVik.TzCOATreeViewFilter.coaTreeViewID].Value = intCoaTreeViewIDNew;
                        return Status;
                    }
                }

                dr[IxtaVik.TzCOATreeViewFilter.nextID].Value = intCoaTreeViewID_Dst;
                dr[IxtaVik.TzCOATreeViewFilter.parentID].Value = dtReplacingElement.Rows[0][IxtaVik.TzCOATreeViewFilter.parentID].IntValue;

                Status = CreateCOATreeViewElement(dr, ref dtInsertedCurrent);
                if (Status != IxtaVik.TzCommandError.ceNone)
                {
                    return Status;
                }

                intCoaTreeViewIDNew = (int)dtInsertedCurrent.Rows[0]["coaTreeViewID"];

                //*****************
                //Updating Row
                //*****************
                //Replace next id in all rows with the replaced id 
                dbManager.Table = IxtaVik.TzTable.tblCOATreeView;
                dbManager.UpdFlt = dbManager.UpdFlt.Empty | IxtaVik.TzCOATreeViewFilter.nextID;
                dbManager.DataRow[IxtaVik.TzCOATreeViewFilter.nextID].Value = intCoaTreeViewIDNew;
                dbManager.Criteria.Add(IxtaVik.TzCOATreeViewFilter.coaFID, IxtaVik.TzSQLOperator.soEqual, iCoaFID);
                dbManager.Criteria.Add(IxtaVik.TzCOATreeViewFilter.accAreaFID, IxtaVik.TzSQLOperator.soEqual, iAccAreaFID);
                dbManager.Criteria.Add(IxtaVik.TzCOATreeViewFilter.nextID, IxtaVik.TzSQLOperator.soEqual, intCoaTreeViewID_Dst);
                dbManager.Criteria.Add(IxtaVik.TzCOATreeViewFilter.coaTreeViewID, IxtaVik.TzSQLOperator.soNotEqual, intCoaTreeViewIDNew);

                rowsUpdate = 0;
                Status = dbManager.dbUpdate(out rowsUpdate);

                if (Status != IxtaVik.TzCommandError.ceNone)
                {
                    return Status;
                }
            }

            dr.Import(dtInsertedCurrent.Rows[0]);

            return Status;
        }

    }
}
