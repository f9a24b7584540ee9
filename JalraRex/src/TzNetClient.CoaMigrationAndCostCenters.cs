using System;
using System.Windows.Forms;
using System.Data;
using IxtaVik;
using TelbeNix;
using System.Collections.Generic;
using System.Web;
using System.Data.SqlServerCe;

namespace JalraRex
{
	public sealed partial class TzNetClient : INetClient, IDisposable, IQueryManager, IDBInfo, IObbenixInstanceManager, IDBInterface, IDBInfoProvider, IErrorManager
	{
		internal TzCommandError bllCoaMigration()
		{
			if (!ds_in.Tables.Contains("Settings"))
				return TzCommandError.csra_InputData_NotFoundTable;
			int sourceCoaFid = (int)ds_in.Tables["Settings"].Rows[0]["coaFID"];
			TzDBManager dbManagerA = new TzDBManager(this);
			dbManagerA.Table = TzTable.ChartOfAccounts;
			dbManagerA.SelFlt = dbManagerA.SelFlt.All;
			dbManagerA.Criteria.Add(TzCOAFilter.ClientFID, TzSQLOperator.Equal, ClientID);
			dbManagerA.Criteria.Add(TzCOAFilter.ID, TzSQLOperator.Equal, sourceCoaFid);
			TzDataTable coaDataTable = null;
			err = dbManagerA.dbSelect(out coaDataTable);
			if (err != 0)
				return err;
			if (coaDataTable.Rows.Count == 0)
				return TzCommandError.csra_CoaNotFoundOrClientError;

			dbManagerA.Table = TzTable.COATreeView;
			dbManagerA.SelFlt = dbManagerA.SelFlt.All;
			dbManagerA.FrnFlt = dbManagerA.FrnFlt.Empty | TzCOATreeViewFrnFilter.Type | TzCOATreeViewFrnFilter.Code;
			dbManagerA.Criteria.Add(TzCOATreeViewFilter.COAFID, TzSQLOperator.Equal, sourceCoaFid);
			dbManagerA.Order.Add(TzCOATreeViewFilter.ParentFID);
			dbManagerA.Order.Add(TzCOATreeViewFilter.Code);
			TzDataTable coaTreeViewDataTable = null;
			err = dbManagerA.dbSelect(out coaTreeViewDataTable);
			if (err != 0)
				return err;

			dbManagerA.Table = TzTable.AccountArea;
			dbManagerA.SelFlt = dbManagerA.SelFlt.All;
			dbManagerA.Criteria.Add(TzAccountAreaFilter.ClientFID, TzSQLOperator.Equal, ClientID);
			dbManagerA.Order.Add(TzAccountAreaFilter.Code);
			TzDataTable accountAreaDataTable = null;
			err = dbManagerA.dbSelect(out accountAreaDataTable);
			if (err != 0)
				return err;

			dbManagerA.Table = TzTable.Account;
			dbManagerA.SelFlt = dbManagerA.SelFlt.All;
			dbManagerA.Criteria.Add(TzAccountFrnFilter.ClientFID, TzSQLOperator.Equal, ClientID);
			TzDataTable accountDataTable = null;
			err = dbManagerA.dbSelect(out accountDataTable);
			if (err != 0)
				return err;

			dbManagerA.Table = TzTable.FiscalYear;
			dbManagerA.SelFlt = dbManagerA.SelFlt.Empty | TzFiscalYearFilter.ID;
			dbManagerA.Criteria.Add(TzFiscalYearFilter.ClientFID, TzSQLOperator.Equal, ClientID);
			dbManagerA.Order.Add(TzFiscalYearFilter.FirstDayOfYear, SortOrder.Ascending);
			DataTable fiscalYearDataTable = null;
			err = dbManagerA.dbSelect(out fiscalYearDataTable);
			if (err != 0)
				return err;

			DataTable defCurrencyDataTable = null;
			dbManagerA.Table = TzTable.Settings;
			dbManagerA.SelFlt = dbManagerA.SelFlt.Empty | TzIsDefaultFilter.IsDefaultCurrencyFID;
			dbManagerA.Criteria.Add(TzIsDefaultFilter.ClientFID, TzSQLOperator.Equal, ClientID);
			err = dbManagerA.dbSelect(out defCurrencyDataTable);
			if (err != 0)
				return err;

			bool erroneusIdList = false;
			coaTreeViewDataTable = CoaTreeBuilder.Sort(coaTreeViewDataTable, null, out erroneusIdList);
			if (erroneusIdList)
				return TzCommandError.csra_CoaTreeViewErroneusIdList;

			COABuilder builder = new COABuilder();
			builder.LoadData(coaDataTable, accountAreaDataTable, coaTreeViewDataTable);
			int newCoaTreeViewID = -1;
			foreach (TzDataRow row in coaTreeViewDataTable.Rows)
				if (newCoaTreeViewID < row.ID)
					newCoaTreeViewID = row.ID;
			newCoaTreeViewID++;
			int newCostCenterID = -1;
			foreach (TzDataRow row in coaTreeViewDataTable.Rows)
				if (newCostCenterID < row.ID)
					newCostCenterID = row.ID;
			newCostCenterID++;
			if (!ds_in.Tables.Contains("MigrationAction"))
				return TzCommandError.csra_InputData_NotFoundTable;
			DataTable migrationActionDataTable = ds_in.Tables["MigrationAction"];
			migrationActionDataTable.Columns.Add("X", typeof(int));
			foreach (DataRow drMigrationAction in migrationActionDataTable.Rows)
			{
				MigrationAction ma = (MigrationAction)Enum.Parse(typeof(MigrationAction), (string)drMigrationAction["action"]);
				drMigrationAction["X"] = (int)ma;
			}
			DataRow[] rows = migrationActionDataTable.Select("", "x DESC");
			List<int>  newAccountsForCompanies = new List<int>();
			foreach (DataRow drMigrationAction in rows)
			{
				MigrationAction ma = (MigrationAction)Enum.Parse(typeof(MigrationAction), (string)drMigrationAction["action"]);
				string key = drMigrationAction.IsNull("key") ? null : (string)drMigrationAction["key"];
				string code = drMigrationAction.IsNull("code") ? null : (string)drMigrationAction["code"];
				string name = drMigrationAction.IsNull("name") ? null : (string)drMigrationAction["name"];
				int type = drMigrationAction.IsNull("type") ? 0 : (int)drMigrationAction["type"];
				string group = drMigrationAction.IsNull("group") ? null : (string)drMigrationAction["group"];
				string parent = drMigrationAction.IsNull("parent") ? null : (string)drMigrationAction["parent"];

				COATreeView item = null;
				if (ma != MigrationAction.Insert)
				{
					item = builder.FindItemByKey(key);
					if (item == null)
						continue;
				}
				if (ma == MigrationAction.Insert)
				{
					item = new COATreeView();
					item.ID = newCoaTreeViewID++;
					item.Name = name;
					item.Code = code;
					item.Type = type;
					COATreeView parentItem = builder.FindItemByKey(group);
					if (parentItem != null)
					{
						item.isCredit = parentItem.isCredit;
						item.CompareFID = parentItem.CompareFID;
					}
					if (type == (int)TzTreeType.Account) // konto
					{
						int accountType = builder.GetAccountType(item, group);
						if (accountType == -1)
						{
							err = TzCommandError.csra_CoaTreeViewNotDefinedType;
							TZ_CI.AddErrorMessage(string.Format("{0}: {1}='{2}', {3}='{4}'",
								TzLocalization.GetEnumText(err),
								TzLocalization.GetEnumText(TzCOATreeViewFilter.Code), item.Code,
								TzLocalization.GetEnumText(TzCOATreeViewFilter.Name), item.Name), null);
							return err;
						}
						TzDataRow newAccountRow = new TzDataRow(TzTable.Account);
						newAccountRow[TzAccountFilter.AccountTypeFID].Value = accountType;
						newAccountRow[TzAccountFilter.CurrencyFID].Value = (int)defCurrencyDataTable.Rows[0]["isDefaultCurrencyFID"];
						dbManagerA.DataRow = newAccountRow;
						dbManagerA.SelFlt = dbManagerA.SelFlt.Empty;
						err = dbManagerA.dbInsert();
						if (err != 0)
							return err;

						dbManagerA.Table = TzTable.Balance;
						dbManagerA.DataRow[TzBalanceFilter.AccountFID].Value = newAccountRow[TzAccountFilter.ID].IntValue;
						dbManagerA.DataRow[TzBalanceFilter.Balance].Value = 0;
						dbManagerA.DataRow[TzBalanceFilter.ValuatedBalance].Value = 0;
						dbManagerA.DataRow[TzBalanceFilter.BeginBalance].Value = 0;
						dbManagerA.DataRow[TzBalanceFilter.ForeignBeginBalance].Value = 0;
						dbManagerA.DataRow[TzBalanceFilter.OpenedBalance].Value = 0;
						dbManagerA.DataRow[TzBalanceFilter.ForeignOpenedBalance].Value = 0;
						DataTable newBalanceDataTable = null;
						for (int i = 0; i < fiscalYearDataTable.Rows.Count; i++)
						{
							dbManagerA.DataRow[TzBalanceFilter.FiscalYearFID].Value = (int)fiscalYearDataTable.Rows[i]["fiscalYearID"];
							err = dbManagerA.dbInsert(out newBalanceDataTable);
							if (err != 0)
								return err;
						}
						item.AccountFID = newAccountRow.ID;
						newAccountsForCompanies.Add(newAccountRow.ID);
					}

				}
				switch (ma)
				{
					case MigrationAction.Delete:
						if (item.Type == (int)TzTreeType.Account)
						{
							dbManagerA.Table = TzTable.Account;
							dbManagerA.DataRow[TzAccountFilter.IsClosed].Value = true;
							dbManagerA.UpdFlt = dbManagerA.UpdFlt.Empty | TzAccountFilter.IsClosed;
							dbManagerA.Criteria.Add(TzAccountFilter.ID, TzSQLOperator.Equal, item.AccountFID);
							err = dbManagerA.dbUpdate();
							if (err != 0)
								return err;
						}
						else
							builder.DeleteItem(item);
						break;
					case MigrationAction.Change:
						if (!String.IsNullOrEmpty(code))
							item.Code = code;
						if (!String.IsNullOrEmpty(name))
							item.Name = name;
						break;
					case MigrationAction.Insert:
						builder.InsertItem(item, group, parent);
						break;
					case MigrationAction.Move:
						builder.MoveItem(item, group, parent);
						break;
				}
			}
			string coaName = coaDataTable.Rows[0]["name"].Value.ToString() + " " + DateTime.Now;
			dbManagerA.Table = TzTable.ChartOfAccounts;
			dbManagerA.UpdFlt = dbManagerA.UpdFlt.Empty | TzCOAFilter.IsActive;
			dbManagerA.DataRow[TzCOAFilter.IsActive].Value = false;
			dbManagerA.Criteria.Add(TzCOAFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
			err = dbManagerA.dbUpdate();
			if (err != 0)
				return err;
			
			dbManagerA.Table = TzTable.ChartOfAccounts;
			dbManagerA.DataRow = coaDataTable.Rows[0];
			dbManagerA.DataRow[TzCOAFilter.Name].Value = coaName;
			dbManagerA.DataRow[TzCOAFilter.IsActive].Value = true;
			dbManagerA.SelFlt = dbManagerA.SelFlt.All;

			TzDataTable newCoaDataTable;
			err = dbManagerA.dbInsert(out newCoaDataTable);
			if (err != 0)
				return err;

			dbManagerA.Table = TzTable.CounterDetail;
			dbManagerA.Criteria.Add(TzCounterDetailFrnFilter.CompanyFID, TzSQLOperator.Equal, sourceCoaFid);
			dbManagerA.SelFlt = dbManagerA.SelFlt.All;
			TzDataTable counterDetailDataTable;
			err = dbManagerA.dbSelect(out counterDetailDataTable);
			if (err != 0)
				return err;
			foreach (TzDataRow rowCD in counterDetailDataTable.Rows)
				rowCD.ID = -1;

			dbManagerA.Table = TzTable.COAView;
			dbManagerA.Criteria.Add(TzCOAViewFilter.COAFID, TzSQLOperator.Equal, sourceCoaFid);
			dbManagerA.SelFlt = dbManagerA.SelFlt.All;
			TzDataTable coaViewDataTable;
			err = dbManagerA.dbSelect(out coaViewDataTable);
			if (err != 0)
				return err;
			Dictionary<int, int> coaViewOldNewID = new Dictionary<int, int>();
			int newId = -1;
			foreach (TzDataRow rowCV in coaViewDataTable.Rows)
			{
				int oldID = --newId;
				coaViewOldNewID.Add(rowCV.ID, oldID);
				rowCV.ID = oldID;
				rowCV[TzCOAViewFilter.COAFID].Value = newCoaDataTable.Rows[0].ID;
			}
			dbManagerA.Table = TzTable.COATreeViewState;
			dbManagerA.Criteria.Add(TzCOATreeViewStateFrnFilter.COAFID, TzSQLOperator.Equal, sourceCoaFid);
			dbManagerA.SelFlt = dbManagerA.SelFlt.All;
			TzDataTable stateDataTable;
			err = dbManagerA.dbSelect(out stateDataTable);
			if (err != 0)
				return err;
			foreach (TzDataRow rowS in stateDataTable.Rows)
			{
				rowS.ID = -1;
				rowS[TzCOATreeViewStateFilter.COAViewFID].Value = coaViewOldNewID[rowS[TzCOATreeViewStateFilter.COAViewFID].IntValue];
			}
			dbManagerA.Table = TzTable.Assignment;
			dbManagerA.Criteria.Add(TzAssignmentFrnFilter.COAFID, TzSQLOperator.Equal, sourceCoaFid);
			dbManagerA.SelFlt = dbManagerA.SelFlt.All;
			TzDataTable assignmentDataTable;
			err = dbManagerA.dbSelect(out assignmentDataTable);
			if (err != 0)
				return err;
			foreach (TzDataRow rowC in assignmentDataTable.Rows)
				rowC.ID = -1;

			TzDataTable newCoaTreeViewDataTable = new TzDataTable(TzTable.COATreeView);
			foreach (TzDataRow row in builder.COATreeView)
			{
				row[TzCOATreeViewFilter.COAFID].Value = newCoaDataTable.Rows[0].ID;
				newCoaTreeViewDataTable.Rows.Add(row);
			}
			erroneusIdList = false;
			newCoaTreeViewDataTable = CoaTreeBuilder.Sort(newCoaTreeViewDataTable, null, out erroneusIdList);
			if (erroneusIdList)
				return TzCommandError.csra_CoaTreeViewErroneusIdList;


			DataSet ds = new DataSet();
			newCoaTreeViewDataTable.ExportToDataSet(ds);
			newCoaDataTable.ExportToDataSet(ds);
			accountAreaDataTable.ExportToDataSet(ds);
			counterDetailDataTable.ExportToDataSet(ds);
			coaViewDataTable.ExportToDataSet(ds);
			stateDataTable.ExportToDataSet(ds);
			assignmentDataTable.ExportToDataSet(ds);
			TzDataManager manager = new TzDataManager(this, true);
			err = manager.Import(TzImportKind.CoaForMigration, TzFilter.EmptyFilter
				| TzTable.ChartOfAccounts
				| TzTable.COAView
				| TzTable.COATreeView
				| TzTable.CounterDetail
				| TzTable.COATreeViewState
				| TzTable.Assignment, ds, false);
			if (err != 0)
				return err;
			dbManagerA.Table = TzTable.COATreeView;
			dbManagerA.SelFlt = dbManagerA.SelFlt.All;
			dbManagerA.Criteria.Add(TzCOATreeViewFrnFilter.ClientFID, TzSQLOperator.Equal, TZ_CI.ClientID);
			dbManagerA.Criteria.Add(TzCOATreeViewFrnFilter.WithAccount, TzSQLOperator.Equal, true);
			err = dbManagerA.dbSelect(out newCoaTreeViewDataTable);
			if (err != 0)
				return err;
			foreach (TzDataRow rowCT in newCoaTreeViewDataTable.Rows)
				if (rowCT[TzCOATreeViewFilter.CompareFID].IntValue != -1 && rowCT[TzCOATreeViewFilter.Type].IntValue == (int)TzTreeType.Account)
				{
					dbManagerA.Table = TzTable.Account;
					dbManagerA.UpdFlt = dbManagerA.UpdFlt.Empty | TzAccountFilter.CompareFID;
					dbManagerA.DataRow[TzAccountFilter.CompareFID].Value = rowCT.ID;
					dbManagerA.Criteria.Add(TzAccountFilter.ID, TzSQLOperator.Equal, rowCT[TzCOATreeViewFilter.CompareFID].IntValue);
					err = dbManagerA.dbUpdate();
					if (err != 0)
						return err;
				}
			return TzCommandError.csra_OK;
		}
		internal TzCommandError bllSaveCoaView()
		{
			TzCommandError EF;
			EF = TzDataManager.CheckInputValues(this, TzTable.COAView, 1, TzFilter.EmptyFilter | TzCOAViewFilter.ID | TzCOAViewFilter.COAFID | TzCOAViewFilter.Name);
			if (EF != 0)
				return EF;

			TzDataRow drCoaOut = new TzDataRow(GetDataTableIn(TzTable.COAView).Rows[0]);
			if (drCoaOut.IsNew)
			{
				if (!Access(TzAccessMethod.Insert))
					return TzCommandError.csra_MethodAccessDenied;
			}
			else if (!Access(TzAccessMethod.Update))
				return TzCommandError.csra_MethodAccessDenied;

			TzDataManager manager = new TzDataManager(this, true);
			EF = manager.ImportLocalRow(drCoaOut);
			if (EF != 0)
				return EF;
			AddOutTable(drCoaOut.ExportToDataTable(), null, true);
			return EF;
		}
		internal TzCommandError bllDeleteCoaView()
		{
			TzCommandError EF;
			TzDBManager dbm = new TzDBManager(this);

			EF = TzDataManager.CheckInputValues(this, TzTable.COAView, 1, TzFilter.EmptyFilter | TzCOAViewFilter.ID);
			if (EF != 0)
				return EF;
			TzDataRow drCoaOut = new TzDataRow(GetDataTableIn(TzTable.COAView).Rows[0]);

			dbm.Table = TzTable.COAView;
			dbm.SelFlt = dbm.SelFlt.Empty | TzCOAViewFilter.COAFID;
			dbm.Criteria.Add(drCoaOut.PKeyEnum, TzSQLOperator.Equal, drCoaOut.PKey.IntValue);
			TzDataTable dtPar;
			EF = dbm.dbSelect(out dtPar);
			if (EF != 0)
				return EF;
			if (dtPar.Rows.Count != 1)
				return TzCommandError.csra_RecordDoesntExist;
			int coaFID = dtPar.Rows[0][TzCOAViewFilter.COAFID].IntValue;
			dbm.Table = TzTable.COAView;
			dbm.SelFlt = dbm.SelFlt.Empty | TzCOAViewFilter.ID;
			dbm.Criteria.Add(TzCOAViewFilter.COAFID, TzSQLOperator.Equal, coaFID);
			int count = 0;
			EF = dbm.dbCount(out count);
			if (EF != 0)
				return EF;
            if (count <= 1)    
                return TzCommandError.crat_COAViewCannotBeDeleted;   

			dbm.Table = TzTable.COAView;
			dbm.Criteria.Add(drCoaOut.PKeyEnum, TzSQLOperator.Equal, drCoaOut.PKey.IntValue);
			EF = dbm.dbDelete();
			if (EF != 0)
				return EF;
			dbm.Table = TzTable.COATreeViewState;
			dbm.Criteria.Add(TzCOATreeViewStateFilter.COAViewFID, TzSQLOperator.Equal, drCoaOut.PKey.IntValue);
			EF = dbm.dbDelete();
			if (EF != 0)
				return EF;
			AddOutTable(drCoaOut.ExportToDataTable(), null, true);
			return EF;
		}
		internal TzCommandError GetCostCenterList()	
		{
			TzCommandError EF;
			TzDBManager dbm = new TzDBManager(this);

			DataTable dtCostCenter = null;
			EF = this.GetCostCenterTable(false, null, false, ref dtCostCenter);
			if (EF != 0)
				return EF;


			dbm.Table = TzTable.CostCenter;
			dbm.SelFlt = dbm.SelFlt.All;
			dbm.FrnFlt = dbm.FrnFlt.Empty | TzCostCenterMethodFrnFilter.Code | TzCostCenterMethodFrnFilter.Name;
			dbm.Criteria.Add(TzCostCenterMethodFrnFilter.ClientFID, TzSQLOperator.Equal, this.ClientID);
			dbm.Order.Add(TzCostCenterMethodFrnFilter.Name);
			DataTable dt = null;
			EF = dbm.dbSelect(out dt);
			if (EF != 0)
				return EF;

			if (!(TzLicenseManager.LicenseInstances[this.login].AllLicenseItems[TzLicenseItemType.CostCenter] as ITzLicenseItem).Licensed)
			{
				dtCostCenter.Rows.Clear();
				dt.Rows.Clear();
			}

			this.ds_out.Tables.Add(dtCostCenter);
			this.ds_out.Tables.Add(dt);

			return TzCommandError.csra_OK;
		}
		internal TzCommandError GetCostCenter()
		{
			TzCommandError EF = CheckOnInputValues(ds_in, "CostCenter", 1
				, "costCenterID", "System.Int32"
			);
			if (EF != 0)
				return EF;

			DataTable dtIn = ds_in.Tables["CostCenter"];

			int costCenterID = (int)dtIn.Rows[0]["costCenterID"];

			TzDBManager dbm = new TzDBManager(this);
			dbm.Table = TzTable.CostCenter;
			dbm.SelFlt = dbm.SelFlt.All;
			dbm.FrnFlt = dbm.FrnFlt.Empty
				| TzCostCenterMethodFrnFilter.Code
				| TzCostCenterMethodFrnFilter.Name;
			dbm.Criteria.Add(TzCostCenterMethodFilter.ID, TzSQLOperator.Equal, costCenterID);
			dbm.Criteria.Add(TzCostCenterMethodFrnFilter.ClientFID, TzSQLOperator.Equal, this.ClientID);

			EF = dbm.dbSelect(out dtIn);
			if (EF != 0)
				return EF;

			this.ds_out.Tables.Add(dtIn);

			return TzCommandError.csra_OK;
		}
		internal TzCommandError DeleteCostCenter()
		{
			TzCommandError EF = CheckOnInputValues(ds_in, "CostCenter", -1
				, "costCenterID", "System.Int32"
				);
			if (EF != 0)
				return EF;

			DataTable dtIn = ds_in.Tables["CostCenter"];

			TzRemover remover = new TzRemover(dtIn);
			EF = remover.Remove(this, ds_out);
			if (EF != 0)
				return EF;

			this.ds_out.Tables.Add(dtIn.Copy());

			return TzCommandError.csra_OK;
		}
	}
}
