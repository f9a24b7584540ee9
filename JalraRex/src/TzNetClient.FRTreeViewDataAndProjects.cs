using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IxtaVik;

namespace JalraRex
{
    public sealed partial class TzNetClient : INetClient
    {
#region Private Methods

        private TzCommandError FixFRTreeView(TzDataTable dtFRTreeView, int treeFID, ref Int32 treeItemID)
        {
            TzCommandError result = TzCommandError.None;

            ArrayList newIDs = new ArrayList();

            TzDBManager dbm = new TzDBManager(this, false);

            Hashtable htFormulaID = new Hashtable();

            foreach (TzDataRow tvRow in dtFRTreeView.Rows)
            {
                if (tvRow[TzFRTreeViewFilter.ParentID].IntValue != -1)
                {
                    tvRow[TzFRTreeViewFilter.ParentID].Value = (int)htFormulaID[tvRow[TzFRTreeViewFilter.ParentID].IntValue];
                }

                int oldPKey = tvRow.PKey.IntValue;

                dbm.Reset();
                TzDataTable dtResult = null;
                dbm.DataRow = tvRow;

                dbm.DataRow[TzFRTreeViewFilter.FormulaReportID].Value = treeFID;
                dbm.SelFlt = dbm.SelFlt.Empty | TzFRTreeViewFilter.HeaderID;

                if (tvRow.PKey.IntValue == -1)
                {
                    result = dbm.dbInsert(out dtResult);
                    if (result != TzCommandError.None)
                    {
                        return result;
                    }
                    
                    treeItemID = tvRow.PKey.IntValue;
                }
                else
                {
                    dbm.UpdFlt = dbm.UpdFlt.All ^ TzFRTreeViewFilter.FormulaReportID ^ TzFRTreeViewFilter.HeaderID;
                    dbm.Criteria.Add(TzFRTreeViewFilter.HeaderID, TzSQLOperator.Equal, tvRow.PKey.IntValue);
                    result = dbm.dbUpdate(out dtResult);
                    if (result != TzCommandError.None)
                    {
                        return result;
                    }
                }

                htFormulaID.Add(oldPKey, dtResult.Rows[0].PKey.IntValue);

                newIDs.Add(dtResult.Rows[0].PKey.IntValue);
            }

            dbm.Table = TzTable.FRTreeView;
            dbm.Criteria.Add(TzFRTreeViewFilter.FormulaReportID, TzSQLOperator.Equal, treeFID);

            if (newIDs.Count > 0)
            {
                dbm.Criteria.Add(TzFRTreeViewFilter.HeaderID, TzSQLOperator.IsNot, newIDs);
            }
            
            result = dbm.dbDelete();
            if (result != TzCommandError.None)
            {
                return result;
            }

            dbm.Table = TzTable.FRFormulaItem;

            dbm.Criteria.BeginGroup();
            dbm.Criteria.Add(TzFRFormulaItemFrnFilter.FormulaRepoFID, TzSQLOperator.Equal, treeFID);

            if (newIDs.Count > 0)
            {
                dbm.Criteria.Add(TzFRFormulaItemFilter.FormulaTreeFID, TzSQLOperator.IsNot, newIDs);
            }

            dbm.Criteria.EndGroup();
            dbm.Criteria.GroupOperator(TzSQLGroupOperator.Or_);
            dbm.Criteria.Add(TzFRFormulaItemFrnFilter.TreeFID, TzSQLOperator.Equal, 0);

            result = dbm.dbDelete();
            if (result != TzCommandError.None)
            {
                return result;
            }

            return TzCommandError.None;
        }

        internal TzCommandError bllGetFRTreeViewData()
        {
            TzCommandError result = TzCommandError.Generic;

            result = CheckOnInputValues(ds_in, "FrTree", 1,
                "clientGUID", "System.Guid", 
                "dateFrom", "System.DateTime",
                "dateUntil", "System.DateTime");

            if (result != TzCommandError.None)
            {
                return result;
            }

            Guid clientGUID = (Guid)ds_in.Tables["FrTree"].Rows[0]["clientGUID"];
            DateTime dateFrom = (DateTime)ds_in.Tables["FrTree"].Rows[0]["dateFrom"];
            DateTime dateUntil = (DateTime)ds_in.Tables["FrTree"].Rows[0]["dateUntil"];

            int clientID = -1;
            ObbenixDB db = sqlHelper.FindDB(clientGUID, out clientID, false);
            result = sqlHelper.InitSQL(db);

            if (result != TzCommandError.None)
            {
                return result;
            }

            DataTable dtTreeViewData = null;
            result = GetMonthlyAccountBalances(clientID, dateFrom, dateUntil, out dtTreeViewData);
            if (result != TzCommandError.None)
            {
                return result;
            }

            this.AddOutTable(dtTreeViewData);

            return result;
        }

        public TzCommandError GetMonthlyAccountBalances(Int32 clientID, DateTime dateFrom, DateTime dateUntil, out DataTable dtCOATreeView)
        {
            TzCommandError result = TzCommandError.None;

            TzDBManager dbm = new TzDBManager(this, false);

            dtCOATreeView = new DataTable("COATreeView");
            dtCOATreeView.Columns.Add("code", typeof(String));
            dtCOATreeView.Columns.Add("name", typeof(String));
            dtCOATreeView.Columns.Add("name2", typeof(String));
            dtCOATreeView.Columns.Add("balance", typeof(Decimal));
            dtCOATreeView.Columns.Add("balanceCF", typeof(Decimal));
            dtCOATreeView.Columns.Add("average", typeof(Decimal));
            dtCOATreeView.Columns.Add("average2", typeof(Decimal));
            dtCOATreeView.Columns.Add("difference", typeof(Decimal));
         
            DataTable dtAccount = null;
            dbm.Table = TzTable.Account;
            // The starting balance is the previous year's balance of a first fiscal year (COAItemManager.BuildCOA).
            dbm.SelFlt = dbm.SelFlt.Empty | TzAccountFilter.ID | TzAccountFilter.Code | TzAccountFilter.Name | TzAccountFilter.StartingBalance;
            dbm.FrnFlt = dbm.FrnFlt.Empty | TzAccountFrnFilter.AccTypeFID;
            dbm.Criteria.Add(TzAccountFrnFilter.ClientFID, TzSQLOperator.Equal, clientID);
            result = dbm.dbSelect(out dtAccount);
            if (result != TzCommandError.None) return result;

            DataTable dtBalance = null;
            result = Balance.dbGetMonthlyAccountBalances(this, ref dtBalance, TableRowsToList(dtAccount, "accountID"), dateFrom, dateUntil);
            if (result != TzCommandError.None) return result;

            TzDataTable dtFY = null;
            dbm.Table = TzTable.FiscalYear;
            dbm.SelFlt = dbm.SelFlt.Empty | TzFiscalYearFilter.Description | TzFiscalYearFilter.DateUntil | TzFiscalYearFilter.DateFrom;
            dbm.Criteria.Add(TzFiscalYearFilter.ClientFID, TzSQLOperator.Equal, clientID);
            dbm.Criteria.Add(TzFiscalYearFilter.DateUntil, TzSQLOperator.GreaterOrEqual, dateFrom);
            dbm.Order.Add(TzFiscalYearFilter.DateUntil);
            result = dbm.dbSelect(out dtFY);
            if (result != TzCommandError.None) return result;

            dtAccount.Columns.Add("balance", typeof(Decimal));
            dtAccount.Columns.Add("balanceCF", typeof(Decimal));
            dtAccount.Columns.Add("average", typeof(Decimal));
            dtAccount.Columns.Add("average2", typeof(Decimal));
            dtAccount.Columns.Add("difference", typeof(Decimal));

            DataTable dtBalanceCF = null;
            ArrayList accounts = new ArrayList();

            foreach (DataRow row in dtAccount.Rows)
            {
                if (((int)row["accTypeFID"]) == TzAccountType.Asset || (int)row["accTypeFID"] == TzAccountType.Liability)
                {
                    accounts.Add((int)row["accountID"]);
                }
            }

            result = TzReportCalculator.GetAccountsBalance(this, clientID, accounts, dateFrom, dateFrom, true, false, true, ref dtBalanceCF);
            if (result != TzCommandError.None) return result;

            List<string> monthlyColumnsNames = new List<string>();
            monthlyColumnsNames.AddRange(new string[] { "balance", "balanceCF", "average", "average2", "difference" });

            List<string> totalColumns = new List<string>();
            int difMonth = (dateUntil.Year - dateFrom.Year) * 12 + (dateUntil.Month - dateFrom.Month) + 1;

            foreach (DataRow row in dtAccount.Rows)
            {
                TzDataRow tzAccRow = new TzDataRow(row);
                DataRow[] monthlyBalances = dtBalance.Select("accountFID = " + tzAccRow.PKey.IntValue, "year, month");

                decimal currentBalance = 0;
                decimal balanceCF = 0;
                if (((int)row["accTypeFID"]) == TzAccountType.Liability || (int)row["accTypeFID"] == TzAccountType.Asset)
                {
                    DataRow[] rowBalCF = dtBalanceCF.Select("accountID = " + tzAccRow.PKey.IntValue);
                    if (rowBalCF.Length > 0)
                    {
                        currentBalance = (decimal)rowBalCF[0]["balanceCF"];
                    }
                }

                if (((int)row["accTypeFID"]) == TzAccountType.Liability || (int)row["accTypeFID"] == TzAccountType.Income)
                {
                    currentBalance *= -1;
                }

                balanceCF = currentBalance;

                decimal balanceCFtemp = currentBalance;

                DateTime currentDate = new DateTime(dateFrom.Year, dateFrom.Month, 1);
                DateTime maxDate = new DateTime(dateUntil.Year, dateUntil.Month, 1);

                int monthlyIndex = 0;
                decimal sumOfBalanceMonthly = 0;
                DataRow dr = null;

                while (currentDate <= maxDate)
                {
                    string currentMonthName = String.Format("{0}.{1}", currentDate.Year, currentDate.Month);

                    if (!totalColumns.Contains(currentMonthName))
                    {
                        totalColumns.Add(currentMonthName);

                        dtAccount.Columns.Add(currentMonthName, typeof(Decimal));
                        dtCOATreeView.Columns.Add(currentMonthName, typeof(Decimal));
                    }

                    dr = null;

                    if (monthlyIndex < monthlyBalances.Length)
                    {
                        dr = monthlyBalances[monthlyIndex];

                        if ((int)dr["year"] == currentDate.Year && (int)dr["month"] == currentDate.Month)
                        {
                            monthlyIndex++;
                        }
                        else
                        {
                            dr = null;
                        }
                    }

                    if (dr != null)
                    {
                        if (((int)row["accTypeFID"]) == TzAccountType.Liability || (int)row["accTypeFID"] == TzAccountType.Income)
                        {
                            currentBalance -= (decimal)dr["amount"];
                        }
                        else
                        {
                            currentBalance += (decimal)dr["amount"];
                        }
                    }

                    currentDate = currentDate.AddMonths(1);

                    sumOfBalanceMonthly += currentBalance;

                    row[currentMonthName] = currentBalance;
                }

                sumOfBalanceMonthly = (sumOfBalanceMonthly + balanceCF) / (difMonth + 1);

                balanceCFtemp = currentBalance - balanceCFtemp;
                
                row["balance"] = currentBalance;
                row["balanceCF"] = balanceCF;
                row["average"] = sumOfBalanceMonthly;
                row["average2"] = balanceCFtemp / 2;
                row["difference"] = balanceCFtemp;
            }

            TzDataTable dtCOA = null;
            dbm.Table = TzTable.COA;
            dbm.SelFlt = dbm.SelFlt.All;
            dbm.Criteria.Add(TzCOAFilter.ClientFID, TzSQLOperator.Equal, clientID);
            dbm.Criteria.Add(TzCOAFilter.IsSubAccount, TzSQLOperator.Equal, true);
            result = dbm.dbSelect(out dtCOA);

            if (result != TzCommandError.None) return result;

            monthlyColumnsNames.AddRange(totalColumns);

            TzNetClient.COAItemManager coam = new COAItemManager(this, monthlyColumnsNames.ToArray());

            result = coam.BuildCOA(dtCOA.Rows[0], dtAccount, dtAccount.Copy());
            if (result != TzCommandError.None) return result;

            Hashtable htSubAccounts = new Hashtable();

            foreach (COAItem item in coam.TopLevelItems)
            {
                AddItem(item, htSubAccounts, dtCOATreeView, monthlyColumnsNames.ToArray());
            }

            foreach (DataRow row in dtCOATreeView.Rows)
            {
                row["difference"] = ((decimal)row["balance"]) - ((decimal)row["balanceCF"]);
                row["average2"] = ((decimal)row["difference"]) / 2;

                decimal sumOfBalanceMonthly = 0;

                foreach (string currentMonthName in totalColumns)
                {
                    sumOfBalanceMonthly += (decimal)row[currentMonthName];
                }

                row["average"] = (sumOfBalanceMonthly + ((decimal)row["balanceCF"])) / (difMonth + 1);
            }

            return TzCommandError.None;
        }

        private void AddItem(COAItem item, Hashtable ht, DataTable dt, string[] columnNames)
        {
            DataRow row = null;

            if (item.Type == TzTreeItemType.SubAccount)
            {
                return;
            }
            else
            {
                row = dt.NewRow();
                dt.Rows.Add(row);
            }

            row["code"] = item.Code;
            row["name"] = item.Name;
            row["name2"] = item.Name2;

            foreach (string monthlyColumnName in columnNames)
            {
                row[monthlyColumnName] = (decimal)item.BalanceItems[monthlyColumnName];
            }

            foreach (COAItem subItem in item.Items)
            {
                AddItem(subItem, ht, dt, columnNames);
            }
        }

        internal TzCommandError bllGetProjectList()
        {
            TzCommandError result = TzCommandError.Generic;

            TzDBManager dbm = new TzDBManager(this, false);

            DataTable dtProjects = null;

            result = GetCostCenterTable(false, true, true, ref dtProjects);
            if (result != TzCommandError.None)
            {
                return result;
            }

            ds_out.Tables.Add(dtProjects);

            return TzCommandError.None;

        }

        internal TzCommandError bllSaveProject()
        {
            TzCommandError result = TzCommandError.None;

            result = CheckOnInputValues(ds_in, "CostCenter", 1,
                "costCenterID", "System.Int32",
                "code", "System.String", 16, 1,
                "name", "System.String", postingTextLength,
                "comment", "System.String", 128,
                "startDate", "System.DateTime",
                "endDate", "System.DateTime");
            if (result != TzCommandError.None) return result;

            DataTable dtCostCenter = ds_in.Tables["Costcenter"];

            TzDBManager dbm = new TzDBManager(this, false);

            TzDataRow cc = new TzDataRow(TzTable.CostCenter);
            cc.Import(dtCostCenter.Rows[0]);
            cc[TzCostCenterFilter.IsActive].Value = true;

            Int32 count = 0;

            dbm.Table = TzTable.CostCenter;
            dbm.SelFlt = dbm.SelFlt.All;
            dbm.Criteria.Add(TzCostCenterFilter.ClientFID, TzSQLOperator.Equal, ClientID);
            dbm.Criteria.Add(TzCostCenterFilter.Code, TzSQLOperator.Equal, cc[TzCostCenterFilter.Code].StringTrimValue);
            dbm.Criteria.Add(TzCostCenterFilter.ID, TzSQLOperator.NotEqual, cc[TzCostCenterFilter.ID].IntValue);

            result = dbm.dbCount(out count);
            if (result != TzCommandError.None) return result;

            if (count > 0) return TzCommandError.CostCenterDuplConstraint;

            if (cc.PKey.IntValue != -1)
            {
                dbm.Table = TzTable.Posting;
                dbm.SelFlt = dbm.SelFlt.All;
                dbm.Criteria.Add(TzPostingFilter.CostCenterFID, TzSQLOperator.Equal, cc.PKey.IntValue);
                dbm.Criteria.BeginGroup();
                dbm.Criteria.Add(TzPostingFrnFilter.PostingDate, TzSQLOperator.Less, cc[TzCostCenterFilter.ValidDateFrom].DateValue);
                dbm.Criteria.GroupOperator(TzSQLGroupOperator.Or_);
                dbm.Criteria.Add(TzPostingFrnFilter.PostingDate, TzSQLOperator.Greater, cc[TzCostCenterFilter.ValidDateUntil].DateValue);
                dbm.Criteria.EndGroup();
                dbm.Criteria.Add(TzPostingFrnFilter.IsPosted, TzSQLOperator.Equal, false);

                result = dbm.dbCount(out count);
                if (result != TzCommandError.None) return result;

                if (count > 0) return TzCommandError.RecordInUse;
            }

            cc[TzCostCenterFilter.ClientFID].Value = ClientID;

            dbm.Table = TzTable.CostCenter;
            dbm.DataRow = cc;
            dbm.SelFlt = dbm.SelFlt.All;
            dbm.FrnFlt = dbm.FrnFlt.Empty | TzCostCenterFrnFilter.ClientID;

            if (cc.PKey.IntValue != -1)
            {
                if (!Access(TzAccessMethod.Modify))
                {
                    return TzCommandError.Access_Method;
                }

                dbm.UpdFlt = dbm.UpdFlt.All ^ TzCostCenterFilter.ID ^ TzCostCenterFilter.ClientFID;
                dbm.Criteria.Add(TzCostCenterFilter.ID, TzSQLOperator.Equal, cc.PKey.IntValue);
                result = dbm.dbUpdate(out dtCostCenter);
                if (result != TzCommandError.None)
                {
                    return result;
                }
            }
            else
            {
                if (!Access(TzAccessMethod.Add))
                {
                    return TzCommandError.Access_Method;
                }

                result = dbm.dbInsert(out dtCostCenter);
                if (result != TzCommandError.None)
                {
                    return result;
                }
            }

            if (result != TzCommandError.None)
            {
                return result;
            }

            result = CheckIsInactiveCostCenter(cc.ID);
            if (result != TzCommandError.None)
            {
                return result;
            }

            ds_out.Tables.Add(dtCostCenter);

            return TzCommandError.None;
        }

        internal TzCommandError bllDeleteProject()
        {
            TzCommandError result = TzCommandError.None;

            result = CheckOnInputValues(ds_in, "CostCenter", -1, "costCenterID", "System.Int32");
            if (result != TzCommandError.None) return result;

            DataTable dtCostCenter = ds_in.Tables["CostCenter"];
            
            TzRemover remover = new TzRemover(dtCostCenter);

            result = remover.Remove(this, ds_out);
            if (result != TzCommandError.None) return result;

            ds_out.Tables.Add(dtCostCenter.Copy());

            return TzCommandError.None;
        }

#endregion

        internal TzCommandError bllGetClientList()
        {
            TzDataTable tblClients = null;
            if (isSysLogin)
            {
                tblClients = TzDataTable.FromList(sqlHelper.ClientCache.Clients, "Client");
            }
            else
            {
                tblClients = GetUserClients();
            }

            AddOutTable(tblClients);

            return err;
        }
        
        internal TzDataTable GetUserClients()
        {
            var userClientRecords = from i in sqlHelper.UserClientCache.UserClients
                                    where TzIxtaVikHelper.EqualNoCase(i[TzUserClientFrnFilter.Login].StringTrimValue, login)
                                    select i;

            HashSet<Guid> addedClients = new System.Collections.Generic.HashSet<Guid>();
            List<TzDataRow> listClients = new List<TzDataRow>();

            foreach (TzDataRow userClientRow in userClientRecords)
            {
                Guid rClientID = userClientRow[TzUserClientFrnFilter.ClientID].GuidValue;
                if (!addedClients.Contains(rClientID))
                {
                    addedClients.Add(rClientID);

                    TzDataRow row = sqlHelper.ClientCache[rClientID];

                    // extend client with extra field access_levels
                    row[TzClientFrnFilter.AccessLLedger].Value = userClientRow == null ? false : userClientRow[TzUserClientFilter.AccessLLedger].Value;
                    row[TzClientFrnFilter.AccessLMaster].Value = userClientRow == null ? false : userClientRow[TzUserClientFilter.AccessLMaster].Value;
                    row[TzClientFrnFilter.AccessLInvoicing].Value = userClientRow == null ? false : userClientRow[TzUserClientFilter.AccessLSalary].Value;
                    row[TzClientFrnFilter.AccessLPurchasing].Value = userClientRow == null ? false : userClientRow[TzUserClientFilter.AccessLAutomaticProcesses].Value;
                    row[TzClientFrnFilter.AccessLWaterfall].Value = userClientRow == null ? false : userClientRow[TzUserClientFilter.AccessLWaterfall].Value;
                    row[TzClientFrnFilter.AccessLAccount].Value = userClientRow == null ? false : userClientRow[TzUserClientFilter.AccessLAccount].Value;
                    row[TzClientFrnFilter.AccessLInvestment].Value = row[TzClientFilter.InvestorFID].IntValue != 0 ||
                        row[TzClientFrnFilter.AccessLLedger].BooleanValue ||
                        row[TzClientFrnFilter.AccessLMaster].BooleanValue ||
                        row[TzClientFrnFilter.AccessLInvoicing].BooleanValue;

                    listClients.Add(row);
                }
            }

            listClients.Sort(delegate(TzDataRow x, TzDataRow y) { return String.Compare(x[TzClientFilter.Name].StringTrimValue, y[TzClientFilter.Name].StringTrimValue); });
            return TzDataTable.FromList(listClients, "Client");
        }

        internal void GetDBStoragesAndClients(string login, out List<TzDataRow> clients, out List<ObbenixDB> dbStorages, out List<string> instances)
        {
            clients = new List<TzDataRow>();
            dbStorages = new List<ObbenixDB>();
            instances = new List<string>();
            HashSet<string> instancesHash = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            HashSet<string> dbStoragesHash = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            bool isAdmin = sqlHelper.UserService.GetUser(login, false, true).IsAdmin;

            HashSet<Guid> addedClients = new System.Collections.Generic.HashSet<Guid>();
            foreach (var userClientRow in sqlHelper.UserClientCache.UserClients.FindAll(x => TzIxtaVikHelper.EqualNoCase(x[TzUserClientFrnFilter.Login].StringTrimValue, login)))
            {                
				addedClients.Add(userClientRow[TzUserClientFrnFilter.ClientID].GuidValue);
            }

            foreach (var client in sqlHelper.ClientCache.Clients.OrderBy(c => c[TzClientFrnFilter.ServerName].StringTrimValue))
            {
                if (addedClients.Contains(client[TzClientFilter.GUID].GuidValue))
                {
                    clients.Add(client);
                }
            }

            // sort by name
            clients = clients.OrderBy(c => c[TzClientFilter.Name].StringTrimValue).ToList();

            List<string> dbs = null;
            if (isAdmin)
            {
                dbs = InstanceSettings.GetDatabases(true).Select(db => db.ID).ToList();
            }
            else
            {
                dbs = clients.Select(c => c[TzClientFrnFilter.ServerName].StringTrimValue).OrderBy(s => s).ToList();
            }

            foreach (string srvDB in dbs)
            {
                if (dbStoragesHash.Contains(srvDB))
                {
                    continue;
                }

                dbStoragesHash.Add(srvDB);

                ObbenixDB tDB = ObbenixDB.FromID(srvDB, false);

                if (!instancesHash.Contains(tDB.Instance))
                {
                    instancesHash.Add(tDB.Instance);

                    // add DBStorage to save on instances load
                    ObbenixDB tDB2 = new ObbenixDB(tDB, false, false);
                    tDB2.Database = String.Empty;
                    dbStorages.Add(tDB2);
                }

                dbStorages.Add(tDB);
            }

            if (dbStorages.Count == 0 && isAdmin)
            {
                foreach (ObbenixSQLServer tSrv in InstanceSettings.DBSettings.Servers)
                {
                    ObbenixDB tDB = new ObbenixDB();
                    tDB.Server = tSrv;
                    tDB.Database = String.Empty;
                    tDB.Instance = tSrv.Name;

                    dbStorages.Add(tDB);
                    instancesHash.Add(tSrv.Name);
                }
            }

            foreach (string v in instancesHash.OrderBy(v => v))
            {
                instances.Add(v);
            }
        }

        internal TzCommandError GetDBStoragesAndClients()
        {
            List<TzDataRow> clients;
            List<ObbenixDB> dbStorages;
            List<string> instances;
            GetDBStoragesAndClients(this.Login, out clients, out dbStorages, out instances);

            DataTable dtDBs = ds_out.Tables.Add("DB");
            dtDBs.Columns.Add("instance", typeof(string));
            dtDBs.Columns.Add("database", typeof(string));
                    
            DataTable dtInstance = ds_out.Tables.Add("Instance");
            dtInstance.Columns.Add("name", typeof(string));

            TzFilter flt = TzFilter.EmptyFilter | TzClientFilter.ID | TzClientFilter.Name | TzClientFilter.Type | TzClientFilter.GUID | TzClientFrnFilter.ServerName;

            DataTable dtClients = new TzDataTable(TzTable.Client).Export(flt);
            this.TZ_CI.AddOutTable(dtClients);
            foreach (TzDataRow r in clients)
            {
                r.ExportToDataRow(dtClients, flt);
            }

            foreach (string i in instances)
            {
                dtInstance.Rows.Add(new object[] { i });
            }

            foreach (ObbenixDB db in dbStorages)
            {
                dtDBs.Rows.Add(new object[] { db.Instance, db.Database });
            }

            return err;
        }
    }
}
