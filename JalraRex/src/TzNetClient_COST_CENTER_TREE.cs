/*
 * Server-side handlers for account areas and the cost-center tree, all working on the current
 * request. Each reads its input from ds_in, either directly or after
 * TzDataManager.CheckInputValues has checked it. Each then queries or changes the database through
 * TzDBManager or TzDataManager and adds result tables to the output with AddOutTable. Handlers
 * stop at the first non-OK TzCommandError and return it, so later steps do not run. Cost centers
 * under one parent form a chain: each row's SiblingId holds the ID of the item after it, and 0
 * ends the chain. Moving an item relinks its old predecessor, its new predecessor and the item
 * itself.
 */
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Threading;
using System.Runtime.InteropServices;
using System.Data;
using System.Data.SqlClient;
using System.Security.Cryptography.X509Certificates;

using IxtaVik;
using ZenveRa;

using System.Windows.Forms;

namespace JalraRex
{
	public sealed partial class TzNetClient : INetClient, IDisposable, IQueryManager, IDBInfo, IObbenixInstanceManager, IDBInterface, IDBInfoProvider, IErrorManager
	{
		private const string ClientCustomSettingsName = "CustomSettings";

		private TimerEx initSocketTimer;
		/// <summary>
		/// Volatile, so a write made on one thread is seen by reads on other threads without a
		/// lock.
		/// </summary>
		private volatile bool isAlive;
		private TzNetClient parent;
		private IServer server;
		private TzServer server2;
		private TcpClient tcpClient;
		private IPEndPoint remoteInfo;

		private SaR sar;
		private NetworkStream networkStream;
		private SslStream sslStream;
		private System.Threading.Thread processThread;

		private Object verifyObject;
		private bool verifyCancel;
		private TzCommand verifyCmd;
		private string verifyClientPassKey;

		private TzQuery _readQuery;

		private TzQuery _sendQuery;

		private SqlCommand _sqlCmd;

		private bool isSSL;
		private bool isSysLogin;
		private bool isUUL;
		private bool isLogined;
		private bool isDropNeeded;
		private bool isStartNeeded;
		private bool isRestartNeeded;
		private bool isClientIDChanged;

		private TzDataView _currentView;

		private Dictionary<TzCommand, CmdEventHandler> dictHandlers;
		private List<IServerCmdPlugin> listServerCmdManager;
		/// <summary>
		/// Volatile for the same reason as isAlive: these flags are read across threads without a
		/// lock.
		/// </summary>
		private volatile bool isAborted;
		private volatile bool running;
		private ObbenixInstance instanceSettings;
		private X509Certificate2 sslCertificate;
		private SslPolicyErrors sslPolicyErrors;
		internal bool isInternal;
		internal TzSQLHelper sqlHelper;
		internal TzCommandError err;
		internal string certThumbprint;
		internal string serverCertThumbprint;
		internal bool isDebug;
		internal bool noUserClients;
		internal bool hideUserClients;
		internal bool isAsync;
		private bool isClosePending;
		private TimerEx closeTimer;
		private TzCommand prevCmd;

		internal const int amountTrancate = 2;
		internal const int exchangeTrancate = 6;
		internal const int postingTextLength = 64;
		internal const int balanceCFstringID = 35068;
		internal const int positngStringID = 520069;
		internal const int hiddenStringID = 520096;

		/// <summary>
		/// Returns the result of GetAccAreas unchanged.
		/// </summary>
		internal TzCommandError bllGetAccArea()
		{
			return GetAccAreas();
		}

		/// <summary>
		/// Saves one incoming account-area row. The row from GetDataTableIn goes through
		/// TzDataManager.ImportLocalRow, and the row exported after that import is added to the
		/// output.
		/// </summary>
		internal TzCommandError bllSaveAccArea()
		{
			TzCommandError ret = TzCommandError.OK;

			TzDataManager manager = new TzDataManager(this, true);

			TzTable table = TzTable.AccountArea;

			// XOR clears AdcMandtNr from the full filter, so the check covers every account-area
			// field except that one.
			ret = TzDataManager.CheckInputValues(this, table, 1, new TzFilter(typeof(TzAccountAreaFilter)).All ^ TzAccountAreaFilter.AdcMandtNr);
			if (ret != TzCommandError.OK)
				return ret;

			TzDataRow uRow = new TzDataRow(GetDataTableIn(table).Rows[0]);

			ret = manager.ImportLocalRow(uRow);
			if (ret != TzCommandError.OK)
				return ret;

			AddOutTable(uRow.ExportToDataTable());

			return ret;
		}

		/// <summary>
		/// Deletes one account area in a fixed order. It reads the area's accounts, deletes those
		/// accounts and their balances, and updates currencies through Aac1 and then Aac2. It then
		/// deletes type-3 counter details and both COA tree-view tables, and finally the area row
		/// itself.
		/// </summary>
		internal TzCommandError bllDeleteAccArea()
		{
			TzCommandError ret = TzCommandError.OK;

			TzTable table = TzTable.AccountArea;
			string tableName = TzTableProvider.Instance.GetTableName(table);

			ret = TzDataManager.CheckInputValues(this, table, 1, TzFilter.EmptyFilter | TzAccountAreaFilter.Aac);
			if (ret != TzCommandError.OK)
				return ret;

			DataTable dTable = ds_in.Tables[tableName];
			TzDataRow dRow = new TzDataRow(dTable.Rows[0]);

			TzDBManager manager = null;

			DataTable deletedAccountAreaTable = null;

			// The accounts are selected before any delete. Once the Account rows are gone, the
			// same sub-select would find nothing and TzRemover at the end would get no rows.
			manager = new TzDBManager(this, TzTable.Account);
			manager.SelFlt = manager.SelFlt.Empty | TzAccountFilter.Aac;
			manager.Criteria.Add(TzAccountFilter.Aac, TzSQLOperator.In, TzCriteriaFilter.SubSelect1, true);
			// Filter5 gets the area ID and CAdcMandtNr the session's client number. The same pair
			// is set again before every later SubSelect1 step.
			manager.SetParam(TzFieldParam.Filter5, dRow.ID);
			manager.SetParam(TzFieldParam.CAdcMandtNr, ClientID);

			ret = manager.dbSelect(out deletedAccountAreaTable);
			if (ret != TzCommandError.OK)
				return ret;

			// Criteria and parameters are added again for the delete rather than reused from the
			// select above.
			manager.Table = TzTable.Account;
			manager.Criteria.Add(TzAccountFilter.Aac, TzSQLOperator.In, TzCriteriaFilter.SubSelect1, true);
			manager.SetParam(TzFieldParam.Filter5, dRow.ID);
			manager.SetParam(TzFieldParam.CAdcMandtNr, ClientID);

			ret = manager.dbDelete();
			if (ret != TzCommandError.OK)
				return ret;

			manager.Table = TzTable.Balance;
			manager.Criteria.Add(TzBalanceFilter.Aac, TzSQLOperator.In, TzCriteriaFilter.SubSelect1, true);
			manager.SetParam(TzFieldParam.Filter5, dRow.ID);
			manager.SetParam(TzFieldParam.CAdcMandtNr, ClientID);

			ret = manager.dbDelete();
			if (ret != TzCommandError.OK)
				return ret;

			manager.Table = TzTable.Currency;
			// The |= adds Aac1 to whatever UpdFlt already holds, so this update writes that
			// column. The next step ORs in Aac2 the same way.
			manager.UpdFlt |= TzCurrencyFilter.Aac1;
			manager.Criteria.Add(TzCurrencyFilter.Aac1, TzSQLOperator.In, TzCriteriaFilter.SubSelect1, true);
			manager.SetParam(TzFieldParam.Filter5, dRow.ID);
			manager.SetParam(TzFieldParam.CAdcMandtNr, ClientID);
			DataTable updatedCurrencyTable = null;

			ret = manager.dbUpdate(out updatedCurrencyTable);
			if (ret != TzCommandError.OK)
				return ret;

			manager.Table = TzTable.Currency;
			manager.UpdFlt |= TzCurrencyFilter.Aac2;
			manager.Criteria.Add(TzCurrencyFilter.Aac2, TzSQLOperator.In, TzCriteriaFilter.SubSelect1, true);
			manager.SetParam(TzFieldParam.Filter5, dRow.ID);
			manager.SetParam(TzFieldParam.CAdcMandtNr, ClientID);

			ret = manager.dbUpdate(out updatedCurrencyTable);
			if (ret != TzCommandError.OK)
				return ret;

			// Unlike the steps above, this one uses SubSelect with a Type parameter of 3 and sets
			// no client number.
			manager.Table = TzTable.CounterDetail;
			manager.Criteria.Add(TzCounterDetailFilter.Aac, TzSQLOperator.In, TzCriteriaFilter.SubSelect, true);
			manager.SetParam(TzFieldParam.Type, (byte)3);
			manager.SetParam(TzFieldParam.Filter5, dRow.ID);

			ret = manager.dbDelete();
			if (ret != TzCommandError.OK)
				return ret;

			// The tree-view tables and the area row are matched directly on the area ID, not
			// through a sub-select.
			manager.Table = TzTable.COATreeViewLen;
			manager.Criteria.Add(TzCOATreeViewFilter.Aac, TzSQLOperator.Equal, dRow.ID, true);

			ret = manager.dbDelete();
			if (ret != TzCommandError.OK)
				return ret;

			manager.Table = TzTable.COATreeViewState;
			manager.Criteria.Add(TzCOATreeViewStateFrnFilter.Aac, TzSQLOperator.Equal, dRow.ID, true);

			ret = manager.dbDelete();
			if (ret != TzCommandError.OK)
				return ret;

			// The area row is deleted last, after every dependent step has succeeded. A failure
			// part way therefore leaves the area row in place.
			manager.Table = TzTable.AccountArea;
			manager.Criteria.Add(TzAccountAreaFilter.Aac, TzSQLOperator.Equal, dRow.ID, true);

			ret = manager.dbDelete();
			if (ret != TzCommandError.OK)
				return ret;

			// TzRemover gets the accounts captured before the deletes and works against ds_out. It
			// is skipped when the area had no accounts.
			if (deletedAccountAreaTable.Rows.Count > 0)
			{
				ret = new TzRemover(deletedAccountAreaTable).Remove(this, ds_out);
				if (ret != TzCommandError.OK)
					return ret;
			}

			// Copy gives the output its own table, since a DataTable can belong to only one
			// DataSet.
			AddOutTable(dTable.Copy());

			return ret;
		}

		/// <summary>
		/// Lists the client's account areas with only the Aac, Text and C columns. Rows are ordered
		/// by C descending and then by Text, so areas with a larger C come first and ties are
		/// sorted by Text.
		/// </summary>
		internal TzCommandError GetAccAreas()
		{
			TzCommandError ret = TzCommandError.OK;

			TzDBManager manager = new TzDBManager(this, TzTable.AccountArea);
			manager.SelFlt = manager.SelFlt.Empty | TzAccountAreaFilter.Aac | TzAccountAreaFilter.Text | TzAccountAreaFilter.C;
			manager.Criteria.Add(TzAccountAreaFilter.AdcMandtNr, TzSQLOperator.Equal, ClientID, true);
			manager.Order.Add(TzAccountAreaFilter.C, System.Windows.Forms.SortOrder.Descending);
			manager.Order.Add(TzAccountAreaFilter.Text);

			DataTable accAreaTable = null;
			ret = manager.dbSelect(out accAreaTable);
			if (ret != TzCommandError.OK)
				return ret;

			AddOutTable(accAreaTable);

			return ret;
		}

		/// <summary>
		/// Returns the client's cost centers whose T flag is false, as a flat table with every
		/// column plus the foreign Len column. The tree shape lives in each row's ParentId and
		/// SiblingId columns.
		/// </summary>
		internal TzCommandError bllGetCCTreeItems()
		{
			TzDBManager manager = new TzDBManager(this, false);
			manager.Table = TzTable.CostCenter;
			manager.SelFlt = manager.SelFlt.All;
			manager.FrnFlt = manager.FrnFlt.Empty | TzCostCenterFrnFilter.Len;
			manager.Criteria.Add(TzCostCenterFilter.T, TzSQLOperator.Equal, false, true);
			manager.Criteria.Add(TzCostCenterFilter.AdcMandtNr, TzSQLOperator.Equal, ClientID, true);

			TzDataTable cCTreeViewTable = null;

			TzCommandError ret = manager.dbSelect(out cCTreeViewTable);
			if (ret != TzCommandError.OK)
				return ret;

			AddOutTable(cCTreeViewTable);

			return ret;
		}

		/// <summary>
		/// Validates where a new cost center would go. A non-zero ParentId must match exactly one
		/// item of this client with T false. A non-zero SiblingId must match one whose ParentId
		/// equals that parent. Either check failing gives Error, and 0 skips the check. Once both
		/// pass, the result comes from GetAllCostCenters, called with the incoming row's ID.
		/// </summary>
		internal TzCommandError bllNewCCTreeItem()
		{
			TzCommandError ret = TzCommandError.OK;

			TzCommandError resCommErr = TzDataManager.CheckInputValues(this, TzTable.CostCenter, 1,
				TzFilter.EmptyFilter | TzCostCenterFilter.SiblingId | TzCostCenterFilter.ParentId);
			if (resCommErr != TzCommandError.OK)
				return resCommErr;

			TzDataTable dTable = new TzDataTable(TzTable.CostCenter, ds_in);
			TzDataRow dRow = dTable.Rows[0];

			int parentId = dRow[TzCostCenterFilter.ParentId].IntValue;
			int insertBeforeSiblingId = dRow[TzCostCenterFilter.SiblingId].IntValue;

			TzDBManager manager = new TzDBManager(this, false);
			TzDataTable resTable = null;

			// Get the parent item
			if (parentId != 0)
			{
				manager.Table = TzTable.CostCenter;
				manager.SelFlt = manager.SelFlt.Empty | TzCostCenterFilter.ID;
				manager.Criteria.Add(TzCostCenterFilter.ID, TzSQLOperator.Equal, parentId, true);
				manager.Criteria.Add(TzCostCenterFilter.T, TzSQLOperator.Equal, false, true);
				manager.Criteria.Add(TzCostCenterFilter.AdcMandtNr, TzSQLOperator.Equal, ClientID, true);

				ret = manager.dbSelect(out resTable);
				if (ret != TzCommandError.OK)
					return ret;

				if (resTable.Rows.Count != 1)
					return TzCommandError.Error;
			}

			// Get the insertBeforeSibling item
			if (insertBeforeSiblingId != 0)
			{
				manager.Table = TzTable.CostCenter;
				manager.SelFlt = manager.SelFlt.Empty | TzCostCenterFilter.ID | TzCostCenterFilter.ParentId;
				manager.Criteria.Add(TzCostCenterFilter.ID, TzSQLOperator.Equal, insertBeforeSiblingId, true);
				manager.Criteria.Add(TzCostCenterFilter.T, TzSQLOperator.Equal, false, true);
				manager.Criteria.Add(TzCostCenterFilter.AdcMandtNr, TzSQLOperator.Equal, ClientID, true);

				resTable = null;
				ret = manager.dbSelect(out resTable);
				if (ret != TzCommandError.OK)
					return ret;

				if (resTable.Rows.Count != 1)
					return TzCommandError.Error;

				// Example: a request to insert before item 7 under parent 3 fails with Error when
				// item 7's ParentId is 5.
				if (resTable.Rows[0][TzCostCenterFilter.ParentId].IntValue != parentId)
					return TzCommandError.Error;
			}

			ret = GetAllCostCenters(dRow.ID);

			return ret;
		}

		/// <summary>
		/// Moves one cost center to a new parent and position in three updates. The old predecessor
		/// skips over the item, the new predecessor points at it, and the item takes the requested
		/// ParentId and SiblingId. Changed rows are collected in resTable with the moved item
		/// first, and returned together.
		/// </summary>
		internal TzCommandError bllMoveCCTreeItem()
		{
			TzCommandError ret = TzCommandError.OK;

			TzCommandError resCommErr = TzDataManager.CheckInputValues(this, TzTable.CostCenter, 1,
				TzFilter.EmptyFilter | TzCostCenterFilter.ID | TzCostCenterFilter.SiblingId | TzCostCenterFilter.ParentId);
			if (resCommErr != TzCommandError.OK)
				return resCommErr;

			TzDataTable dTable = new TzDataTable(TzTable.CostCenter, ds_in);
			TzDataRow dRow = dTable.Rows[0];

			int parentId = dRow[TzCostCenterFilter.ParentId].IntValue;
			int insertBeforeSiblingId = dRow[TzCostCenterFilter.SiblingId].IntValue;

			TzDataTable resTable = new TzDataTable(TzTable.CostCenter);
			TzDataTable itemTable = null;

			TzDBManager manager = new TzDBManager(this, false);

			// Check if item died in meantime
			manager.Table = TzTable.CostCenter;
			manager.SelFlt = manager.SelFlt.All;
			manager.Criteria.Add(TzCostCenterFilter.ID, TzSQLOperator.Equal, dRow.ID, true);
			manager.Criteria.Add(TzCostCenterFilter.T, TzSQLOperator.Equal, false, true);
			manager.Criteria.Add(TzCostCenterFilter.AdcMandtNr, TzSQLOperator.Equal, ClientID, true);

			itemTable = null;
			ret = manager.dbSelect(out itemTable);
			if (ret != TzCommandError.OK)
				return ret;

			// A vanished item is reported as CanceledByUser, not Error.
			if (itemTable.Rows.Count != 1)
				return TzCommandError.CanceledByUser;

			// From here dRow is the stored row, so its SiblingId is the item's current successor
			// rather than the requested one. The requested values were read into parentId and
			// insertBeforeSiblingId before this.
			dRow = itemTable.Rows[0];

			// Get the parent item
			if (parentId != 0)
			{
				manager.Table = TzTable.CostCenter;
				manager.SelFlt = manager.SelFlt.Empty | TzCostCenterFilter.ID;
				manager.Criteria.Add(TzCostCenterFilter.ID, TzSQLOperator.Equal, parentId, true);
				manager.Criteria.Add(TzCostCenterFilter.T, TzSQLOperator.Equal, false, true);
				manager.Criteria.Add(TzCostCenterFilter.AdcMandtNr, TzSQLOperator.Equal, ClientID, true);

				itemTable = null;
				ret = manager.dbSelect(out itemTable);
				if (ret != TzCommandError.OK)
					return ret;

				if (itemTable.Rows.Count != 1)
					return TzCommandError.Error;
			}

			// Get the insertBeforeSibling item
			if (insertBeforeSiblingId != 0)
			{
				manager.Table = TzTable.CostCenter;
				manager.SelFlt = manager.SelFlt.Empty | TzCostCenterFilter.ID | TzCostCenterFilter.ParentId;
				manager.Criteria.Add(TzCostCenterFilter.ID, TzSQLOperator.Equal, insertBeforeSiblingId, true);
				manager.Criteria.Add(TzCostCenterFilter.T, TzSQLOperator.Equal, false, true);
				manager.Criteria.Add(TzCostCenterFilter.AdcMandtNr, TzSQLOperator.Equal, ClientID, true);

				itemTable = null;
				ret = manager.dbSelect(out itemTable);
				if (ret != TzCommandError.OK)
					return ret;

				if (itemTable.Rows.Count != 1)
					return TzCommandError.Error;

				if (itemTable.Rows[0][TzCostCenterFilter.ParentId].IntValue != parentId)
					return TzCommandError.Error;
			}

			// siblingId is the item's old successor, which the old predecessor must point at once
			// the item leaves the chain.
			int siblingId = dRow[TzCostCenterFilter.SiblingId].IntValue;

			// Get the item whose sibling is the moved item
			manager.Table = TzTable.CostCenter;
			manager.SelFlt = manager.SelFlt.Empty | TzCostCenterFilter.ID;
			// The old predecessor is found by SiblingId alone, with no ParentId criterion.
			manager.Criteria.Add(TzCostCenterFilter.SiblingId, TzSQLOperator.Equal, dRow.ID, true);
			manager.Criteria.Add(TzCostCenterFilter.T, TzSQLOperator.Equal, false, true);
			manager.Criteria.Add(TzCostCenterFilter.AdcMandtNr, TzSQLOperator.Equal, ClientID, true);

			itemTable = null;
			ret = manager.dbSelect(out itemTable);
			if (ret != TzCommandError.OK)
				return ret;

			// More than one row means two items claim the moved item as their successor, so the
			// move is refused.
			if (itemTable.Rows.Count > 1)
				return TzCommandError.Error;		// Something goes wrong

			// No row means the item was first in its old chain, so nothing needs unlinking.
			if (itemTable.Rows.Count == 1)
			{
				int prevSiblingId = itemTable.Rows[0].ID;
				manager.Table = TzTable.CostCenter;
				manager.SelFlt = manager.SelFlt.All;
				manager.UpdFlt = manager.UpdFlt.Empty | TzCostCenterFilter.SiblingId;
				// manager.DataRow carries the new value, and UpdFlt limits the write to SiblingId.
				manager.DataRow[TzCostCenterFilter.SiblingId].Value = siblingId;
				manager.Criteria.Add(TzCostCenterFilter.ID, TzSQLOperator.Equal, prevSiblingId, true);

				itemTable = null;
				ret = manager.dbUpdate(out itemTable);
				if (ret != TzCommandError.OK)
					return ret;

				// The row returned by dbUpdate goes into the result. It ends up after the moved
				// item, which is inserted at index 0 later.
				resTable.Rows.Add(itemTable.Rows[0]);
			}

			// Get the item that comes before      
			manager.Table = TzTable.CostCenter;
			manager.SelFlt = manager.SelFlt.Empty | TzCostCenterFilter.ID;
			// With insertBeforeSiblingId 0 this finds the last item under the new parent, so the
			// moved item is appended at the end.
			manager.Criteria.Add(TzCostCenterFilter.ParentId, TzSQLOperator.Equal, parentId, true);
			manager.Criteria.Add(TzCostCenterFilter.SiblingId, TzSQLOperator.Equal, insertBeforeSiblingId, true);
			// The moved item is left out: moved to its own place, it still points at that sibling.
			manager.Criteria.Add(TzCostCenterFilter.ID, TzSQLOperator.NotEqual, dRow.ID, true);
			manager.Criteria.Add(TzCostCenterFilter.T, TzSQLOperator.Equal, false, true);
			manager.Criteria.Add(TzCostCenterFilter.AdcMandtNr, TzSQLOperator.Equal, ClientID, true);

			itemTable = null;
			ret = manager.dbSelect(out itemTable);
			if (ret != TzCommandError.OK)
				return ret;

			if (itemTable.Rows.Count > 1)
				return TzCommandError.Error;		// Something goes wrong

			// No row means the new place is the head of the chain or the parent has no children,
			// and no predecessor changes.
			if (itemTable.Rows.Count == 1)
			{
				int prevSiblingId = itemTable.Rows[0].ID;
				manager.Table = TzTable.CostCenter;
				manager.SelFlt = manager.SelFlt.All;
				manager.FrnFlt = manager.FrnFlt.Empty | TzCostCenterFrnFilter.Len;
				manager.UpdFlt = manager.UpdFlt.Empty | TzCostCenterFilter.SiblingId;
				manager.DataRow[TzCostCenterFilter.SiblingId].Value = dRow.ID;
				manager.Criteria.Add(TzCostCenterFilter.ID, TzSQLOperator.Equal, prevSiblingId, true);

				itemTable = null;
				ret = manager.dbUpdate(out itemTable);
				if (ret != TzCommandError.OK)
					return ret;

				resTable.Rows.Add(itemTable.Rows[0]);
			}

			// Estabilish new links
			dRow[TzCostCenterFilter.ParentId].Value = parentId;
			dRow[TzCostCenterFilter.SiblingId].Value = insertBeforeSiblingId;

			// dRow is the stored row with ParentId and SiblingId replaced. SelFlt.All returns
			// every column, while UpdFlt restricts the write to those two fields.
			manager.DataRow = dRow;
			manager.SelFlt = manager.SelFlt.All;
			manager.FrnFlt = manager.FrnFlt.Empty | TzCostCenterFrnFilter.Len;
			manager.UpdFlt = manager.UpdFlt.Empty | TzCostCenterFilter.SiblingId | TzCostCenterFilter.ParentId;
			manager.Criteria.Add(TzCostCenterFilter.ID, TzSQLOperator.Equal, dRow.ID, true);

			itemTable = null;
			ret = manager.dbUpdate(out itemTable);
			if (ret != TzCommandError.OK)
				return ret;

			if (itemTable.Rows.Count != 1)
				return TzCommandError.Error;		// Something goes wrong

			dRow = itemTable.Rows[0];

			// Inserting at 0 puts the moved item ahead of the predecessor rows added earlier, so
			// the output holds at most three rows.
			resTable.Rows.Insert(0, dRow);

			AddOutTable(resTable);

			return ret;
		}
	}
}
