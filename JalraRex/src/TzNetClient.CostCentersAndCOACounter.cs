using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using ZenveRa;
using IxtaVik;
using combit.ListLabel21;

namespace JalraRex
{
    /// <summary>
    /// OBBENIX .NET Client. This class performs all server commands.
    /// It must be mentioned that this Client can't be used for insert or update SQLText, because a Criterion may contain an SQL Function.
    /// </summary>
    public sealed partial class TzNetClient : INetClient
    {
        internal TzCommandError SaveCostCenterMethod()
        {
            TzCommandError err = CheckOnInputValues(ds_in, "CostCenterMethod", 1, "costCenterMethodID", typeof(Int32));
            if (err != 0)
            {
                return err;
            }
            DataTable dtRefData = ds_in.Tables["CostCenterMethod"];
            TzDataRow dr_in = new TzDataRow(TzTable.COSTCENTERMETHOD);
            dr_in.PKey.Value = (Int32)dtRefData.Rows[0]["costCenterMethodID"];

            TzDBManager dbm = new TzDBManager(this, false);

            if (dr_in.PKey.IntValue != -1)
            {
                err = CheckOnInputValues(ds_in, "CostCenterMethod", 1, "percentage", typeof(Decimal));
                if (err != 0)
                {
                    return err;
                }
                dr_in[TzCostCenterMethodFilter.Percentage].Value = (Decimal)dtRefData.Rows[0]["percentage"];

                dbm.Table = TzTable.COSTCENTERMETHOD;
                dbm.SelFlt = dbm.SelFlt.Empty | TzCostCenterMethodFilter.CostCenterMasterFID | TzCostCenterMethodFilter.CostCenterChildFID;
                dbm.Criteria.Add(TzCostCenterMethodFilter.CostCenterMethodID, TzSQLOperator.Equal, dr_in.PKey.IntValue, true);
                err = dbm.dbSelect(out dtRefData);
                if (err != 0)
                {
                    return err;
                }

                dr_in[TzCostCenterMethodFilter.CostCenterChildFID].Value = (Int32)dtRefData.Rows[0]["costCenterChildFID"];
                dr_in[TzCostCenterMethodFilter.CostCenterMasterFID].Value = (Int32)dtRefData.Rows[0]["costCenterMasterFID"];
                
                dbm.Table = TzTable.COSTCENTERMETHOD;
                dbm.SelFlt = dbm.SelFlt.Empty | TzCostCenterMethodFilter.CostCenterMethodID | TzCostCenterMethodFilter.Percentage;
                dbm.Criteria.Add(TzCostCenterMethodFilter.CostCenterMasterFID, TzSQLOperator.Equal, dr_in[TzCostCenterMethodFilter.CostCenterMasterFID].IntValue, true);
                err = dbm.dbSelect(out dtRefData);
                if (err != 0)
                {
                    return err;
                }

                Decimal sum = 0m;
                foreach (DataRow dr in dtRefData.Rows)
                {
                    if ((Int32)dr["costCenterMethodID"] == dr_in.PKey.IntValue)
                    {
                        dr["percentage"] = dr_in[TzCostCenterMethodFilter.Percentage].DecimalValue;
                    }
                    
                    sum += (Decimal)dr["percentage"];
                }

                if (sum > 100)
                {
                    return TzCommandError.CanNotSavePercentage;
                }

                dbm.Table = TzTable.COSTCENTERMETHOD;
                dbm.DataRow = dr_in;
                dbm.SelFlt = dbm.SelFlt.Empty | TzCostCenterMethodFilter.CostCenterMethodID | TzCostCenterMethodFilter.Percentage;
                dbm.FrnFlt = dbm.FrnFlt.Empty | TzCostCenterMethodFrnFilter.CostCenterChildFID | TzCostCenterMethodFrnFilter.CostCenterMasterFID;
                dbm.UpdFlt = dbm.UpdFlt.Empty | TzCostCenterMethodFilter.CostCenterMasterFID | TzCostCenterMethodFilter.CostCenterChildFID | TzCostCenterMethodFilter.Percentage;
                dbm.Criteria.Add (TzCostCenterMethodFilter.CostCenterMethodID, TzSQLOperator.Equal, dr_in.PKey.IntValue, true);
                err = dbm.dbUpdate(out dtRefData);
                if (err != 0)
                {
                    return err;
                }
            }
            else
            {
                err = CheckOnInputValues(ds_in, "CostCenterMethod", 1, 
                    "costCenterMasterFID", typeof(Int32), 
                    "costCenterChildFID", typeof(Int32));
                if (err != 0)
                {
                    return err;
                }
                dr_in[TzCostCenterMethodFilter.CostCenterChildFID].Value = (Int32)dtRefData.Rows[0]["costCenterChildFID"];
                dr_in[TzCostCenterMethodFilter.CostCenterMasterFID].Value = (Int32)dtRefData.Rows[0]["costCenterMasterFID"];
                if (dr_in[TzCostCenterMethodFilter.CostCenterChildFID].IntValue == dr_in[TzCostCenterMethodFilter.CostCenterMasterFID].IntValue)
                {
                    return TzCommandError.CostCenterMethod_SameCostCenter;
                }

                DataTable dtCostCenter = null;
                dbm.Table = TzTable.COSTCENTER;
                dbm.FrnFlt = dbm.FrnFlt.Empty | TzCostCenterFrnFilter.Method;
                dbm.Criteria.Add(TzCostCenterFilter.CostCenterID, TzSQLOperator.Equal, dr_in[TzCostCenterMethodFilter.CostCenterChildFID].IntValue, true);
                err = dbm.dbSelect(out dtCostCenter);
                if (err != 0)
                {
                    return err;
                }

                if (Convert.ToBoolean(dtCostCenter.Rows[0]["isMethod"]))
                {
                    return TzCommandError.CostCenterMethodChild_IsInMethod;
                }

                dbm.Table = TzTable.COSTCENTERMETHOD;
                dbm.SelFlt = dbm.SelFlt.Empty | TzCostCenterMethodFilter.CostCenterMethodID;
                dbm.Criteria.Add(TzCostCenterMethodFilter.CostCenterChildFID, TzSQLOperator.Equal, dr_in[TzCostCenterMethodFilter.CostCenterMasterFID].IntValue, true);
                err = dbm.dbSelect(out dtRefData);
                if (err != 0)
                {
                    return err;
                }
                if (dtRefData != null && dtRefData.Rows.Count > 0)
                {
                    return TzCommandError.CostCenterMethodMaster_IsInMethod;
                }

                dbm.Table = TzTable.COSTCENTERMETHOD;
                dbm.SelFlt = dbm.SelFlt.Empty | TzCostCenterMethodFilter.CostCenterMethodID;
                dbm.Criteria.Add(TzCostCenterMethodFilter.CostCenterChildFID, TzSQLOperator.Equal, dr_in[TzCostCenterMethodFilter.CostCenterChildFID].IntValue, true);
                dbm.Criteria.Add(TzCostCenterMethodFilter.CostCenterMasterFID, TzSQLOperator.Equal, dr_in[TzCostCenterMethodFilter.CostCenterMasterFID].IntValue, true);
                err = dbm.dbSelect(out dtRefData);
                if (err != 0)
                {
                    return err;
                }
                if (dtRefData != null && dtRefData.Rows.Count > 0)
                {
                    return TzCommandError.CostCenterMethodChild_AlreadyAssigned;
                }

                dbm.Table = TzTable.COSTCENTERMETHOD;
                dbm.DataRow = dr_in;
                dbm.SelFlt = dbm.SelFlt.Empty | TzCostCenterMethodFilter.CostCenterMethodID | TzCostCenterMethodFilter.Percentage;
                dbm.FrnFlt = dbm.FrnFlt.Empty | TzCostCenterMethodFrnFilter.CostCenterChildFID | TzCostCenterMethodFrnFilter.CostCenterMasterFID;
                err = dbm.dbInsert(out dtRefData);
                if (err != 0)
                {
                    return err;
                }
            }
            ds_out.Tables.Add(dtRefData);

            return TzCommandError.None;
        }

        internal TzCommandError DeleteCostCenterMethod()
        {
            TzCommandError err = CheckOnInputValues(ds_in, "CostCenterMethod", 1, "costCenterMethodID", typeof(Int32));
            if (err != 0)
            {
                return err;
            }
            DataTable dtRefData = ds_in.Tables["CostCenterMethod"];
            int costCenterMethodID = (Int32)dtRefData.Rows[0]["costCenterMethodID"];

            TzDBManager dbm = new TzDBManager(this, false);
            dbm.Table = TzTable.COSTCENTERMETHOD;
            dbm.Criteria.Add(TzCostCenterMethodFilter.CostCenterMethodID, TzSQLOperator.Equal, costCenterMethodID, true);
            err = dbm.dbDelete();
            if (err != 0)
            {
                return err;
            }

            ds_out.Tables.Add(dtRefData.Copy());

            return TzCommandError.None;
        }
        internal TzCommandError GetCostCenterTable(bool isInactive, bool? isProject, bool withoutMethods, bool withoutGroup, ref DataTable dtCostCenter)
        {
            return GetCostCenterTable(isInactive, null, isProject, withoutMethods, withoutGroup, ref dtCostCenter);
        }

        internal TzCommandError GetCostCenterTable(bool isInactive, bool? isProject, bool withoutGroup, ref DataTable dtCostCenter)
        {
            return GetCostCenterTable(isInactive, null, isProject, false, withoutGroup, ref dtCostCenter);
        }

        internal TzCommandError GetCostCenterTable(bool isInactive, List<int> includedCC, bool? isProject, bool withoutMethod, bool withoutGroups, ref DataTable dtCostCenter)
        {
            TzCommandError error = TzCommandError.None;

            TzDBManager dbm = new TzDBManager(this, false);
            dbm.Table = TzTable.COSTCENTER;
            dbm.SelFlt = dbm.SelFlt.All;
            dbm.FrnFlt = dbm.FrnFlt.All;
            dbm.Criteria.Add(TzCostCenterFilter.ClientFID, TzSQLOperator.Equal, ClientID, true);

            if (isProject.HasValue)
            {
                dbm.Criteria.Add(TzCostCenterFilter.IsProject, TzSQLOperator.Equal, isProject.Value, true);
            }
            if (withoutMethod)
            {
                dbm.Criteria.Add(TzCostCenterFrnFilter.Method, TzSQLOperator.Equal, false, true);
            }
            if (withoutGroups)
            {
                dbm.Criteria.Add(TzCostCenterFilter.IsGroup, TzSQLOperator.Equal, false, true);
            }
            if (isInactive)
            {
                dbm.Criteria.BeginGroup();
                dbm.Criteria.Add(TzCostCenterFilter.IsDeactivated, TzSQLOperator.Equal, false, true);
                if (includedCC != null)
                {
                    dbm.Criteria.GroupOperator(TzSQLGroupOperator.Or);
                    dbm.Criteria.Add(TzCostCenterFilter.CostCenterID, TzSQLOperator.Contains, includedCC, true);
                }
                dbm.Criteria.EndGroup();
                dbm.Criteria.GroupOperator(TzSQLGroupOperator.And);
            }
            dbm.Order.Add(TzCostCenterFilter.IDNumber);
            error = dbm.dbSelect(out dtCostCenter);
            if (error != 0)
            {
                return error;
            }

            return TzCommandError.None;
        }

        internal TzCommandError CheckIsInactiveCostCenter(int costCenterID)
        {
            TzCommandError error = TzCommandError.None;
            if (costCenterID != -1)
            {
                TzDBManager dbm = new TzDBManager(this, false);
                TzDataTable dtres;
                dbm.Table = TzTable.COSTCENTER;
                dbm.SelFlt = dbm.SelFlt.All;
                dbm.Criteria.Add(TzCostCenterFilter.CostCenterID, TzSQLOperator.Equal, costCenterID, true);
                error = dbm.dbSelect(out dtres);
                if (error != TzCommandError.None)
                {
                    return error;
                }

                if (dtres.Rows[0][TzCostCenterFilter.IsDeactivated].BooleanValue)
                {
                    List<Enum> rmlist = new List<Enum>();
                    rmlist.Add(TzTable.FAVORITE);
                    TzRemover rm = new TzRemover(dtres.Export(), rmlist);
                    rm.ShowTopItem = false;
                    error = rm.Remove(this, ds_out, false);
                    if (error != TzCommandError.None)
                    {
                        return error;
                    }
                }
            }

            return TzCommandError.None;
        }

        internal TzCommandError GetCostCenterGroupItems(int costCenterID, out List<int> childCostCenters)
        {
            List<int> costCenters = new List<int>();
            costCenters.Add(costCenterID);
            childCostCenters = new List<int>();

            Dictionary<int, List<int>> childCostCentersByPkey;
            TzCommandError error = GetCostCenterGroupItems(costCenters, out childCostCentersByPkey);
            if (error != TzCommandError.None)
            {
                return error;
            }

            childCostCenters = childCostCentersByPkey[costCenterID];

            return TzCommandError.None;
        }

        internal TzCommandError GetCostCenterGroupItems(List<int> costCenters, out Dictionary<int, List<int>> childCostCenters)
        {
            TzCommandError error = TzCommandError.None;

            TzDBManager dbm = new TzDBManager(this, false);

            childCostCenters = new Dictionary<int, List<int>>();
            DataTable dtCostCenter = null;

            dbm.Table = TzTable.COSTCENTER;
            dbm.SelFlt = dbm.SelFlt.Empty | TzCostCenterFilter.CostCenterID | TzCostCenterFilter.GroupFID | TzCostCenterFilter.IsGroup;
            dbm.Criteria.Add(TzCostCenterFilter.ClientFID, TzSQLOperator.Equal, ClientID, true);
            dbm.Criteria.Add(TzCostCenterFilter.IsDeactivated, TzSQLOperator.Equal, false, true);
            error = dbm.dbSelect(out dtCostCenter);
            if (error != TzCommandError.None)
            {
                return error;
            }

            foreach (int costCenter in costCenters)
            {
                if (!childCostCenters.ContainsKey(costCenter))
                {
                    List<int> tempCC = new List<int>();
                    childCostCenters.Add(costCenter, tempCC);
                    DataRow[] rows = dtCostCenter.Select(String.Format("costCenterID = {0}", costCenter));
                    if (rows.Length == 0) // deactivated
                    {
                        continue;
                    }
                    if (!(bool)rows[0]["isGroup"])
                    {
                        tempCC.Add(costCenter);
                    }
                    else
                    {
                        childCostCenters[costCenter] = GetChilds(dtCostCenter, costCenter);
                    }
                }
            }

            return TzCommandError.None;
        }

        private List<int> GetChilds(DataTable dtCostCenter, int currentGroupID)
        {
            List<int> childsID = new List<int>();
            foreach (DataRow row in dtCostCenter.Select(String.Format("groupFID = {0}", currentGroupID)))
            {
                if (!(bool)row["isGroup"])
                {
                    childsID.Add((int)row["costCenterID"]);
                }
                else
                {
                    childsID.AddRange(GetChilds(dtCostCenter, (int)row["costCenterID"]));
                }
            }

            return childsID;
        }

        internal TzCommandError bllGetCOACounter()
        {
            TzCommandError error = TzCommandError.Unknown;
            int counterFID = (int)ds_in.Tables["CounterDetail"].Rows[0]["counterFID"];

            TzDBManager dbm = new TzDBManager(this, TzTable.COUNTERDETAIL);
            dbm.SelFlt = dbm.SelFlt.All;
            dbm.Criteria.Add(TzCounterDetailFilter.CounterFID, TzSQLOperator.Equal, counterFID, true);

            DataTable dtResult = null;
            error = dbm.dbSelect(out dtResult);
            if (error != TzCommandError.None)
            {
                return error;
            }
            if (dtResult != null)
            {
                ds_out.Tables.Add(dtResult);
            }
            return error;
        }

        internal TzCommandError bllSetCOACounter()
        {
            TzCommandError error = TzCommandError.Unknown;

            error = CheckOnInputValues(ds_in, "CounterDetail", 1, "coaTreeViewFID", typeof(int), "counterFID", typeof(int), "state", typeof(int));
            if (error != TzCommandError.None)
            {
                return error;
            }

            ImportExchange ie = new ImportExchange(true);

            DataRow drInput = ds_in.Tables["CounterDetail"].Rows[0];
            error = bllImportCOACounterRow(ie, drInput);
            if (error != TzCommandError.None)
            {
                return error;
            }

            int counterFID = (int)drInput["counterFID"];
            TzDBManager dbm = new TzDBManager(this, TzTable.COUNTERDETAIL);
            dbm.SelFlt = dbm.SelFlt | TzCounterDetailFilter.COATreeViewFID | TzCounterDetailFilter.Blocked;
            dbm.Criteria.Add(TzCounterDetailFilter.CounterFID, TzSQLOperator.Equal, counterFID, true);

            DataTable dtResult = null;
            error = dbm.dbSelect(out dtResult);
            if (error != TzCommandError.None)
            {
                return error;
            }

            COAItemManager manager = new COAItemManager(this);
            error = manager.SetRootItem(counterFID);
            if (error != TzCommandError.None)
            {
                return error;
            }

            DataTable counterResult = ds_in.Tables["CounterDetail"].Copy();
            counterResult.Columns.Add("balance", typeof(decimal));
            counterResult.Rows[0]["balance"] = manager.Balance;

            ds_out.Tables.Add(counterResult);

            return error;
        }

        internal TzCommandError bllImportCOACounterRow(ImportExchange ie, DataRow dr)
        {
            TzCommandError error = TzCommandError.Unknown;

            if (dr == null)
            {
                return error;
            }

            DataColumnCollection dcc = dr.Table.Columns;
            if (!dcc.Contains("counterFID") || !dcc.Contains("coaTreeViewFID") || !dcc.Contains("state"))
            {
                return error;
            }

            int checkdetailFID = (int)dr["counterFID"];
            int checkcoaFID = -1;
            int checkaccareaFID = -1;

            int treeviewFID = (int)dr["coaTreeViewFID"];
            int treeviewcoaFID = -1;
            int treeviewaccareaFID = -1;
            TzTreeItemState state = (TzTreeItemState)Convert.ToByte(dr["state"]);
            TzTreeItemType treeviewType = TzTreeItemType.Default;

            if (checkdetailFID == -1 || treeviewFID == -1)
            {
                return TzCommandError.Unknown;
            }
            if (checkdetailFID == treeviewFID)
            {
                return TzCommandError.Counter_SameItem;
            }

            bool importexchange = false;
            TzData data = ie.Table(TzTable.COATREEVIEW);
            TzDBManager dbm = new TzDBManager(this, TzTable.COATREEVIEW);

            if (data.ht.ContainsKey(checkdetailFID))
            {
                checkdetailFID = (int)data.ht[checkdetailFID];
            }
            if (!importexchange)
            {
                dbm.Table = TzTable.COATREEVIEW;
                dbm.SelFlt = dbm.SelFlt | TzCOATreeViewFilter.COAFID | TzCOATreeViewFilter.AccAreaFID | TzCOATreeViewFilter.Type;
                dbm.Criteria.Add(TzCOATreeViewFilter.COATreeViewID, TzSQLOperator.Equal, checkdetailFID, true);

                DataTable dtTemp = null;
                error = dbm.dbSelect(out dtTemp);
                if (error != TzCommandError.None)
                {
                    return error;
                }
                if (dtTemp == null || dtTemp.Rows.Count == 0)
                {
                    return TzCommandError.Unknown;
                }
                checkcoaFID = (int)dtTemp.Rows[0]["coaFID"];
                checkaccareaFID = (int)dtTemp.Rows[0]["accAreaFID"];
            }

            if (data.ht.ContainsKey(treeviewFID))
            {
                treeviewFID = (int)data.ht[treeviewFID];
            }
            if (!importexchange)
            {
                dbm.Table = TzTable.COATREEVIEW;
                dbm.SelFlt = dbm.SelFlt | TzCOATreeViewFilter.COAFID | TzCOATreeViewFilter.AccAreaFID | TzCOATreeViewFilter.Type;
                dbm.Criteria.Add(TzCOATreeViewFilter.COATreeViewID, TzSQLOperator.Equal, treeviewFID, true);

                DataTable dtTemp = null;
                error = dbm.dbSelect(out dtTemp);
                if (error != TzCommandError.None)
                {
                    return error;
                }
                if (dtTemp == null || dtTemp.Rows.Count == 0)
                {
                    return TzCommandError.Unknown;
                }
                treeviewcoaFID = (int)dtTemp.Rows[0]["coaFID"];
                treeviewaccareaFID = (int)dtTemp.Rows[0]["accAreaFID"];
                treeviewType = (TzTreeItemType)(byte)dtTemp.Rows[0]["type"];
            }

            if (checkcoaFID != treeviewcoaFID || checkaccareaFID != treeviewaccareaFID)
            {
                return TzCommandError.Unknown;
            }
            if (treeviewType == TzTreeItemType.Header || treeviewType == TzTreeItemType.HeaderGroup)
            {
                return TzCommandError.COATreeview_InvalidImport;
            }

            bool cont = true;
            if (treeviewType == TzTreeItemType.Group)
            {
                IList tempparent = new ArrayList();
                tempparent.Add(treeviewFID);
                while (tempparent.Count != 0 & cont)
                {
                    cont = false;
                    dbm.Table = TzTable.COUNTERDETAIL;
                    dbm.SelFlt = dbm.SelFlt | TzCounterDetailFilter.COATreeViewFID;
                    dbm.Criteria.Add(TzCounterDetailFilter.CounterFID, TzSQLOperator.Contains, tempparent, true);
                    dbm.Criteria.Add(TzCounterDetailFrnFilter.COATreeViewType, TzSQLOperator.Equal, (byte)TzTreeItemType.Group, true);

                    DataTable dtTemp = null;
                    error = dbm.dbSelect(out dtTemp);
                    if (error != TzCommandError.None)
                    {
                        return error;
                    }
                    tempparent.Clear();
                    if (dtTemp != null && dtTemp.Rows.Count > 0)
                    {
                        foreach (DataRow tempdr in dtTemp.Rows)
                        {
                            if ((int)tempdr["coaTreeViewFID"] == checkdetailFID)
                            {
                                return TzCommandError.COATreeview_GroupCircular;
                            }
                            if (!tempparent.Contains((int)tempdr["coaTreeViewFID"]))
                            {
                                tempparent.Add((int)tempdr["coaTreeViewFID"]);
                                cont = true;
                            }
                        }
                    }
                }
            }

            dbm.Table = TzTable.COUNTERDETAIL;
            dbm.SelFlt = dbm.SelFlt | TzCounterDetailFilter.CounterDetailID;
            dbm.Criteria.Add(TzCounterDetailFilter.CounterFID, TzSQLOperator.Equal, checkdetailFID, true);
            dbm.Criteria.Add(TzCounterDetailFilter.COATreeViewFID, TzSQLOperator.Equal, treeviewFID, true);

            DataTable dtCounterDetail = null;
            error = dbm.dbSelect(out dtCounterDetail);
            if (error != TzCommandError.None)
            {
                return error;
            }

            int counterDetID = -1;
            bool isBlocked = false;
            if (dtCounterDetail != null && dtCounterDetail.Rows.Count == 1)
            {
                counterDetID = (int)dtCounterDetail.Rows[0]["counterDetID"];
            }
            if (state == TzTreeItemState.Remove)
            {
                dbm.Reset();
                dbm.Criteria.Add(TzCounterDetailFilter.CounterDetailID, TzSQLOperator.Equal, counterDetID, true);
                error = dbm.dbDelete();
            }
            else
            {
                if (state == TzTreeItemState.Include)
                {
                    isBlocked = true;
                }
                if (state == TzTreeItemState.Exclude)
                {
                    isBlocked = false;
                }
                dbm.Reset();
                dbm.DataRow[TzCounterDetailFilter.CounterDetailID].Value = counterDetID;
                dbm.DataRow[TzCounterDetailFilter.CounterFID].Value = checkdetailFID;
                dbm.DataRow[TzCounterDetailFilter.COATreeViewFID].Value = treeviewFID;
                dbm.DataRow[TzCounterDetailFilter.Blocked].Value = isBlocked;
                if (counterDetID == -1)
                {
                    error = dbm.dbInsert(out dtCounterDetail);
                }
                else
                {
                    dbm.UpdFlt = dbm.UpdFlt | TzCounterDetailFilter.Blocked;
                    dbm.Criteria.Add(TzCounterDetailFilter.CounterDetailID, TzSQLOperator.Equal, counterDetID, true);
                    error = dbm.dbUpdate(out dtCounterDetail);
                }
            }

            return error;
        }

        internal TzCommandError bllGetFRTree()
        {
            TzCommandError error = TzCommandError.None;

            DataTable dtFrTree = null;
            int inputClientID = clientID;
            if (TzDataManager.CheckInputValues(this, TzTable.FRTREE, 1, new TzFilter(typeof(TzFRTreeFilter)).Empty | TzFRTreeFilter.ClientFID) == TzCommandError.None)
            {
                inputClientID = (int)ds_in.Tables["FrTree"].Rows[0]["clientFID"];
            }
            TzDBManager dbm = new TzDBManager(this, false);
            dbm.Table = TzTable.FRTREE;
            dbm.SelFlt = dbm.SelFlt.All;
            dbm.Criteria.Add(TzFRTreeFilter.ClientFID, TzSQLOperator.Equal, inputClientID, true);
            dbm.Order.Add(TzFRTreeFilter.Name);
            error = dbm.dbSelect(out dtFrTree);
            if (error != TzCommandError.None)
            {
                return error;
            }

            AddOutTable(dtFrTree);

            return TzCommandError.None;
        }

        internal TzCommandError bllGetFRTrees()
        {
            TzCommandError error = TzCommandError.None;

            DataTable dtFrTree = null;
            TzDBManager dbm = new TzDBManager(this, false);
            dbm.Table = TzTable.FRTREE;
            dbm.SelFlt = dbm.SelFlt.All;
            dbm.Criteria.Add(TzFRTreeFilter.ClientFID, TzSQLOperator.Equal, ClientID, true);
            dbm.Order.Add(TzFRTreeFilter.Name);
            error = dbm.dbSelect(out dtFrTree);
            if (error != TzCommandError.None)
            {
                return error;
            }

            DataTable dtFRTreeView = null;
            dbm.Table = TzTable.FRTREEVIEW;
            dbm.SelFlt = dbm.SelFlt.All;
            dbm.FrnFlt = dbm.FrnFlt.Empty | TzFRTreeViewFrnFilter.COAFID | TzFRTreeViewFrnFilter.AccAreaFID;
            dbm.Criteria.Add(TzFRTreeViewFrnFilter.ClientFID, TzSQLOperator.Equal, ClientID, true);
            error = dbm.dbSelect(out dtFRTreeView);
            if (error != TzCommandError.None)
            {
                return error;
            }

            AddOutTable(dtFrTree);
            AddOutTable(dtFRTreeView);

            return TzCommandError.None;
        }

        internal TzCommandError bllGetFRTreeViewNodata()
        {
            TzCommandError error = TzCommandError.None;
            error = CheckOnInputValues(ds_in, "FRTreeView", 1, "clientGUID", typeof(Guid));
            if (error != TzCommandError.None)
            {
                return error;
            }

            Guid refGuid = (Guid)ds_in.Tables["FRTreeView"].Rows[0]["clientGUID"];
            int refID = -1;
            ObbenixDB refDB = sqlHelper.FindDB(refGuid, out refID, false);

            error = sqlHelper.InitSQL(refDB, null, true, true, false, false, true, null, true, false, null, false, null);
            if (error != TzCommandError.None)
            {
                return error;
            }

            TzDBManager dbm = new TzDBManager(this, false);
            dbm.Table = TzTable.FRTREEVIEW;
            dbm.SelFlt = dbm.SelFlt.All;
            dbm.FrnFlt = dbm.FrnFlt.Empty | TzFRTreeViewFrnFilter.COAFID | TzFRTreeViewFrnFilter.FRTreeName;
            dbm.Criteria.Add(TzFRTreeViewFrnFilter.ClientFID, TzSQLOperator.Equal, refID, true);

            DataTable dt = null;
            error = dbm.dbSelect(out dt);
            if (error != TzCommandError.None)
            {
                return error;
            }
            AddOutTable(dt);

            return TzCommandError.None;
        }
    }
}
