/*
 * Loads, saves, deletes and applies per-user saved data views for grid-style lists, and exports or
 * imports the rows such a view selects. Static GetInstance overloads build the subclass for a view
 * type, then either load a view by ID from the database or apply the view sent in ds_in and act on
 * its Action (Delete, Reset, Save, ChangeView). The view object is shared through
 * TZ_CI.CurrentView, so the manager created for a type picks up whatever view the client last
 * worked with. FillDBManager and FillDBTable turn the view's select, criteria and order items into
 * a query, reading large results through a per-user temporary table when a subclass enables
 * virtual mode. Export runs that query and then, for each ImportSettings row, builds an export set
 * and either imports it into another client database or places it in ds_out.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using IxtaVik;

namespace JalraRex
{
	//#############################################################################
	// ------------------------------------------------------------------------ //
	// CLASS:			TzDBDataViewManager										//
	// PURPOSE:			To implement DataViewManager control.					//
	// ------------------------------------------------------------------------ //
	//#############################################################################
	internal abstract class TzDBDataViewManager : SQLTransaction
	{
		#region Member Variables

		/// <summary>
		/// Client context shared by every query; it holds ds_in, ds_out, the current user, client,
		/// fiscal year and the CurrentView slot.
		/// </summary>
		protected TzNetClient TZ_CI;

		/// <summary>
		/// The view being worked on; it is shared with TZ_CI.CurrentView, and Delete can replace it
		/// with a fresh instance.
		/// </summary>
		protected TzDataView m_dataView;

		/// <summary>
		/// Set from the view's DefaultID on Reset, or from its own ID on Save, inside GetInstance.
		/// </summary>
		private Guid m_defaultID = Guid.Empty;

		#endregion

		#region DataViewType

		/// <summary>
		/// View type fixed by each subclass. It keys the select and order field rows, while the
		/// view header and report links use the view object's own DataViewEnum.
		/// </summary>
		protected abstract TzDataViewEnum DataViewType { get; }

		#endregion

		#region Constructor

		/// <summary>
		/// Reuses the client's current view when its type matches; otherwise it takes a new view
		/// for the type and makes that current. WasChanged is true only in the second case, which
		/// later forces FillDBTable to rebuild the temporary table. DataViewType is read here,
		/// before a derived constructor body runs, so overrides must return a constant.
		/// </summary>
		protected TzDBDataViewManager(TzNetClient TZ_CI)
		{
			this.TZ_CI = TZ_CI;
			if (TZ_CI.CurrentViewType == DataViewType)
			{
				m_dataView = TZ_CI.CurrentView;
				WasChanged = false;
			}
			else
			{
				m_dataView = TzAttributProvider.GetDataView(DataViewType);
				TZ_CI.CurrentView = m_dataView;
				WasChanged = true;
			}

		}
		#endregion

		#region HasStatic
		/// <summary>
		/// When true, the static view is listed in the view list and a Static entry is added to it
		/// if none is stored.
		/// </summary>
		protected virtual bool HasStatic
		{
			get
			{
				return false;
			}
		}
		#endregion

		#region WasChanged

		/// <summary>
		/// Set by the constructor and then overwritten by GetInstance from RefreshDataViewFromDS;
		/// it controls saving and the rebuild of the temporary table.
		/// </summary>
		private bool WasChanged { get; set; }

		#endregion

		#region WithSchema

		/// <summary>
		/// The setter sets the flag to true whatever value is assigned.
		/// </summary>
		internal bool WithSchema
		{
			get { return m_dataView.WithSchema; }
			set { m_dataView.WithSchema = true; }
		}

		#endregion

		#region ID

		internal Guid ID
		{
			get { return m_dataView.ID; }
		}

		#endregion

		#region AlwaysWithSchema
		/// <summary>
		/// When true, GetInstance fills the report schema even when the caller passed fillSchema
		/// false.
		/// </summary>
		protected virtual bool AlwaysWithSchema
		{
			get { return false; }
		}
		#endregion

		#region TempTableName

		/// <summary>
		/// Same name as the static GetTempTableName for this client context.
		/// </summary>
		public string TempTableName
		{
			get { return GetTempTableName(TZ_CI); }
		}

		#endregion

		#region DataViewEnum

		internal TzDataViewEnum DataViewEnum
		{
			get { return m_dataView.DataViewEnum; }
		}

		#endregion

		#region IsStatic

		internal bool IsStatic
		{
			get { return m_dataView.State == TzDataViewState.Static; }
		}

		#endregion

		#region ClientFID
		/// <summary>
		/// Client key written to and matched in every view, select, order, criteria and report row;
		/// an override changes the scope under which views are stored.
		/// </summary>
		protected virtual int ClientFID
		{
			get { return TZ_CI.ClientID; }
		}
		#endregion

		#region UseFiscalYearFilerOnExport
		/// <summary>
		/// Export adds fiscal-year criteria and passes the current fiscal year to the exporter only
		/// when this is true; otherwise the exporter gets -1.
		/// </summary>
		protected virtual bool UseFiscalYearFilerOnExport
		{
			get { return true; }
		}
		#endregion

		#region DataView

		internal TzDataView DataView
		{
			get { return m_dataView; }
		}

		#endregion

		#region External Functions
		//#########################################################################
		// Get DataView from DB by ID
		//#########################################################################
		private TzCommandError GetDataViewFromDB(Guid dataViewID)
		{
			// Loads the view header (if an ID is given), its select fields and, for non-static
			// views, its order and criteria, then refreshes the view from those tables. With an
			// empty ID only select and order rows are read, and tbCritField stays null.
			TzCommandError ret = TzCommandError.Ok;
			TzDBManager dbm = new TzDBManager(TZ_CI);
			DataTable tbSelectField = null, tbOrderField = null, tbCritField = null;

			// initialize data view
			if (dataViewID != Guid.Empty)
			{
				DataTable dtDataView = null;
				dbm.Table = TzTable.DataView;
				dbm.SelFlt = dbm.SelFlt.All;
				dbm.FrnFlt = dbm.FrnFlt.Empty;
				dbm.Criteria.Add(TzDataViewFilter.ID, TzSQLOperator.Equal, dataViewID);
				ret = dbm.dbSelect(out dtDataView);
				if (ret != TzCommandError.Ok) return ret;

				// An ID with no stored row ends the load; the view is left as it was.
				if (dtDataView.Rows.Count == 0) return TzCommandError.DBNoDataView;
				m_dataView.RefreshDataView(dtDataView, null, null, null);

				// State is checked after RefreshDataView, so it reflects the stored row, not the
				// state the view had before.
				if (m_dataView.State != TzDataViewState.Static)
				{
					ret = SelectCriteriaField(dbm, ref tbCritField);
					if (ret != TzCommandError.Ok) return ret;
				}
			}
			// initialize select 
			ret = SelectSelectField(dbm, ref tbSelectField);
			if (ret != TzCommandError.Ok) return ret;

			if (m_dataView.State != TzDataViewState.Static)
			{
				// initialize order 
				ret = SelectOrderField(dbm, ref tbOrderField);
				if (ret != TzCommandError.Ok) return ret;
			}

			// Tables not read above are passed as null.
			m_dataView.RefreshFromTables(tbSelectField, tbOrderField, tbCritField);

			TZ_CI.CurrentView = m_dataView;

			return ret;
		}

		//##########################################################################
		// Initialize DataView
		//##########################################################################
		protected virtual TzCommandError InitDataViewFromDB()
		{
			// Loads the view by its current ID and then rebuilds the list of views the user can
			// choose from.
			TzCommandError ret = TzCommandError.Ok;

			ret = GetDataViewFromDB(m_dataView.ID);
			if (ret != TzCommandError.Ok) return ret;

			ret = RefreshViewsTableFromDB();

			return ret;
		}

		protected virtual TzFilter GetExportFilter()
		{
			// Exports only the view's own table.
			return TzFilter.EmptyFilter | m_dataView.Table;
		}

		protected virtual TzFilter GetImportFilter(DataSet ds)
		{
			// Builds an import filter from the non-empty tables of the data set. Each table in the
			// available filter list whose name matches one of them is OR-ed in; for example, if
			// only a Partner table has rows, only its flag is set.
			TzFilter result = TzFilter.EmptyFilter;
			var tableNames = new List<string>();

			foreach (DataTable dt in ds.Tables)
				if (dt.Rows.Count > 0) tableNames.Add(dt.TableName);

			foreach (TzTable tbl in TzDataManager.AvaliableTableFilter)
				if (tableNames.Contains(TzTableProvider.Instance.GetTableName(tbl))) result |= tbl;

			return result;
		}

		// ***************************************************************
		// RefreshViewsTableFromDB
		// ***************************************************************
		private TzCommandError RefreshViewsTableFromDB()
		{
			// Starts as Error, but the result always comes from SelectViewList.
			TzCommandError ret = TzCommandError.Error;
			DataTable dtViews = null;
			TzDBManager dbm = new TzDBManager(TZ_CI);

			ret = SelectViewList(dbm, ref dtViews);
			if (ret != TzCommandError.Ok) return ret;

			// Default is inserted last at index 0, so the list reads Default, Main, then the
			// stored views in SelectViewList's order.
			m_dataView.SetViewsTable(dtViews);
			m_dataView.ViewsTable.Rows.Insert(0, TzDataView.CreateRow(TzDataViewState.Main));
			m_dataView.ViewsTable.Rows.Insert(0, TzDataView.CreateRow(TzDataViewState.Default));
			// The first Static row found decides the rest: if the current view is static it takes
			// that row's ID, so a static view reuses the stored one; if no Static row exists, a
			// synthetic one is put at the top, above Default.
			if (HasStatic)
			{
				bool hasExisting = false;
				foreach (TzDataRow dataRow in m_dataView.ViewsTable.Rows)
				{
					if (dataRow[TzDataViewFilter.State].IntValue == (int)IxtaVik.TzDataViewState.Static)
					{
						hasExisting = true;
						if (m_dataView.State != IxtaVik.TzDataViewState.Static) break;
						m_dataView.ID = dataRow[TzDataViewFilter.ID].GuidValue;
						break;
					}
				}

				if (!hasExisting)
					m_dataView.ViewsTable.Rows.Insert(0, TzDataView.CreateRow(IxtaVik.TzDataViewState.Static));
			}
			return ret;
		}
		//##########################################################################
		// Save DataView in DB
		//##########################################################################
		private TzCommandError SaveDataViewToDB()
		{
			// Writes the view header, then replaces its select, order and criteria rows, its
			// report link, and finally reloads the view list. Each step stops at the first error,
			// so an earlier step's changes stay in place when a later one fails.
			TzCommandError ret = TzCommandError.Ok;
			TzDBManager dbm = new TzDBManager(TZ_CI);

			// save dataview 
			if (m_dataView.State == TzDataViewState.New || m_dataView.State == TzDataViewState.Static)
			{
				ret = SaveDataView(dbm);
				if (ret != TzCommandError.Ok) return ret;
			}

			if (m_dataView.State != TzDataViewState.Static)
			{
				// delete order
				ret = DeleteOrder(dbm);
				if (ret != TzCommandError.Ok) return ret;

				// Criteria are kept as they are for temporary filters and for the Default view;
				// the same test guards the save of criteria items below.
				if (!m_dataView.TempFilter && m_dataView.State != TzDataViewState.Default)
				{
					// delete current criteria
					ret = DeleteCurrentCriteria(dbm);
					if (ret != TzCommandError.Ok) return ret;
				}
			}
			// delete select
			ret = DeleteSelect(dbm);
			if (ret != TzCommandError.Ok) return ret;

			// Every item is visited once; each of the three Save helpers checks on its own whether
			// its part of the item is set.
			foreach (TzDataViewItem di in m_dataView)
			{
				// save select
				ret = SaveSelectItem(dbm, di);
				if (ret != TzCommandError.Ok) return ret;

				if (m_dataView.State != TzDataViewState.Static)
				{
					// save order
					ret = SaveOrderItem(dbm, di);
					if (ret != TzCommandError.Ok) return ret;

					// save criteria
					if (!m_dataView.TempFilter && m_dataView.State != TzDataViewState.Default)
					{
						ret = SaveCriteriaItem(dbm, di);
						if (ret != TzCommandError.Ok) return ret;
					}
				}
			}

			// delete and save report
			dbm.Table = TzTable.DataViewReport;
			dbm.Criteria.Add(TzDataViewReportFilter.DataViewEnumFID, TzSQLOperator.Equal, (int)m_dataView.DataViewEnum);
			dbm.Criteria.Add(TzDataViewReportFilter.ClientFID, TzSQLOperator.Equal, ClientFID);
			dbm.Criteria.Add(TzDataViewReportFilter.UserFID, TzSQLOperator.Equal, TZ_CI.UserID);
			dbm.Criteria.Add(TzDataViewReportFrnFilter.LanguageFID, TzSQLOperator.Equal, TZ_CI.RepLanguageID);

			ret = dbm.dbDelete();
			if (ret != TzCommandError.Ok) return ret;

			// A ReportBodyFID of -1 means no report is chosen, so only the delete happens.
			if (m_dataView.ReportBodyFID != -1)
			{
				// Reset clears the delete criteria so the insert starts from an empty row.
				dbm.Reset();
				dbm.Table = TzTable.DataViewReport;
				dbm.DataRow[TzDataViewReportFilter.DataViewEnumFID].Value = (int)m_dataView.DataViewEnum;
				dbm.DataRow[TzDataViewReportFilter.ReportBodyFID].Value = m_dataView.ReportBodyFID;
				dbm.DataRow[TzDataViewReportFilter.ClientFID].Value = ClientFID;
				dbm.DataRow[TzDataViewReportFilter.UserFID].Value = TZ_CI.UserID;

				ret = dbm.dbInsert();
				if (ret != TzCommandError.Ok) return ret;
			}

			// Reset reloads the list through InitDataViewFromDB, so the list is only refreshed
			// here for other actions.
			if (m_dataView.Action != TzDVActionEnum.Reset)
			{
				ret = RefreshViewsTableFromDB();
				return ret;
			}

			return ret;
		}
		//#########################################################################
		// Save DataView to DB
		//#########################################################################
		private TzCommandError SaveDataView(TzDBManager dbm)
		{
			TzCommandError ret = TzCommandError.Ok;
			DataTable dt = null;

			// The saved view is never marked default here; DeleteDataViewFromDB is where a default
			// is set.
			m_dataView.Default = false;
			// A static view is kept to one stored row per user and client: if one exists its ID is
			// taken, so the code below updates it instead of inserting.
			if (m_dataView.State == TzDataViewState.Static)
			{
				// look for an already stored static view
				DataTable dtStatic = null;
				dbm.Table = TzTable.DataView;
				dbm.SelFlt = dbm.SelFlt.Empty | TzDataViewFilter.ID;
				dbm.Criteria.Add(TzDataViewFilter.UserFID, TzSQLOperator.Equal, TZ_CI.UserID);
				dbm.Criteria.Add(TzDataViewFilter.ClientFID, TzSQLOperator.Equal, ClientFID);
				dbm.Criteria.Add(TzDataViewFilter.State, TzSQLOperator.Equal, (int)TzDataViewState.Static);
				ret = dbm.dbSelect(out dtStatic);
				if (ret != TzCommandError.Ok) return ret;

				if (dtStatic.Rows.Count > 0)
					m_dataView.ID = (Guid)dtStatic.Rows[0]["dataViewID"];
			}
			m_dataView.UserFID = TZ_CI.UserID;
			m_dataView.ClientFID = ClientFID;
			dbm.DataRow = m_dataView.GetDataRow();
			dbm.SelFlt = dbm.SelFlt.All;
			dbm.FrnFlt = dbm.FrnFlt.Empty;
			// An empty ID means a new row; the generated dataViewID is read from the inserted row
			// and kept in the view.
			if (m_dataView.ID == Guid.Empty)
			{
				ret = dbm.dbInsert(out dt);
				if (ret != TzCommandError.Ok) return ret;
				m_dataView.ID = (Guid)dt.Rows[0]["dataViewID"];
			}
			else
			{
				// The update writes all columns except owner, ID, client and state, so a saved
				// view cannot move to another user, client or state.
				dbm.UpdFlt = dbm.UpdFlt.All ^ TzDataViewFilter.UserFID ^ TzDataViewFilter.ID ^ TzDataViewFilter.ClientFID ^ TzDataViewFilter.State;
				dbm.Criteria.Add(TzDataViewFilter.ID, TzSQLOperator.Equal, m_dataView.ID);
				ret = dbm.dbUpdate(out dt);
			}
			return ret;
		}
		//#########################################################################
		// Save SelectItem in DB
		//#########################################################################
		private TzCommandError SaveSelectItem(TzDBManager dbm, TzDataViewItem item)
		{
			// Only items with a select field are written. The DataViewId rule (the view ID for
			// New, Guid.Empty otherwise) must match DeleteSelect and SelectSelectField, or saved
			// select rows will not be found or replaced.
			TzCommandError ret = TzCommandError.Ok;
			if (item.SelectField != null)
			{
				dbm.Table = TzTable.SelectField;
				item.SelectField.DataRow[TzSelectFieldFilter.ClientFID].Value = ClientFID;
				item.SelectField.DataRow[TzSelectFieldFilter.UserFID].Value = TZ_CI.UserID;
				item.SelectField.DataRow[TzSelectFieldFilter.DVEnumFID].Value = (int)DataViewType;
				item.SelectField.DataRow[TzSelectFieldFilter.DataViewId].Value = m_dataView.State == TzDataViewState.New ? m_dataView.ID : Guid.Empty;
				dbm.DataRow = item.SelectField.DataRow;
				ret = dbm.dbInsert();
				return ret;
			}

			return ret;
		}
		//#########################################################################
		// Save OrderItem in DB
		//#########################################################################
		private TzCommandError SaveOrderItem(TzDBManager dbm, TzDataViewItem item)
		{
			TzCommandError ret = TzCommandError.Ok;

			// Only items marked as ordered get an order row; the row is tied to the view ID.
			if (item.OrderField != null && item.OrderField.IsOrdered)
			{
				dbm.Table = TzTable.OrderField;
				item.OrderField.DataRow[TzOrderFieldFilter.ClientFID].Value = ClientFID;
				item.OrderField.DataRow[TzOrderFieldFilter.UserFID].Value = TZ_CI.UserID;
				item.OrderField.DataRow[TzOrderFieldFilter.DVEnumFID].Value = (int)DataViewType;
				item.OrderField.DataRow[TzOrderFieldFilter.DataViewId].Value = m_dataView.ID;
				dbm.DataRow = item.OrderField.DataRow;
				ret = dbm.dbInsert();
				return ret;
			}
			return ret;
		}
		//#########################################################################
		// Save CriteriaItem in DB
		//#########################################################################
		private TzCommandError SaveCriteriaItem(TzDBManager dbm, TzDataViewItem item)
		{
			TzCommandError ret = TzCommandError.Ok;

			// Disabled criteria are not stored. Client-dependent rows get the current client key
			// and fiscal-year-dependent rows the current fiscal year, so DeleteCurrentCriteria and
			// SelectCriteriaField only touch those of the current client or year.
			if (item.CriteriaField != null && item.CriteriaField.Enabled)
			{
				dbm.Table = TzTable.CriteriaField;
				item.CriteriaField.DataRow[TzCriteriaFieldFilter.DataViewId].Value = m_dataView.ID;
				if (item.CriteriaField.DependentType == TzFilterDependentType.Client)
					item.CriteriaField.DataRow[TzCriteriaFieldFilter.ClientFID].Value = ClientFID;
				if (item.CriteriaField.DependentType == TzFilterDependentType.FiscalYear)
					item.CriteriaField.DataRow[TzCriteriaFieldFilter.FiscalYearFID].Value = TZ_CI.FiscalYearID;

				dbm.DataRow = item.CriteriaField.DataRow;
				ret = dbm.dbInsert();
				return ret;
			}
			return ret;
		}
		//#########################################################################
		// Delete DataView from DB by ID
		//#########################################################################
		private TzCommandError DeleteDataViewFromDB()
		{
			// Removes the view header and every criteria row of the view, clears the current view,
			// then makes the first remaining view the default and loads it, or loads a fresh view
			// when none remain.
			TzCommandError ret = TzCommandError.Ok;
			TzDBManager dbm = new TzDBManager(TZ_CI);

			ret = DeleteDataView(dbm);
			if (ret != TzCommandError.Ok) return ret;

			ret = DeleteCriteria(dbm);
			if (ret != TzCommandError.Ok) return ret;

			DataTable dtDataView = null;
			ret = SelectViewList(dbm, ref dtDataView);
			if (ret != TzCommandError.Ok) return ret;

			// CurrentView stays null until the reload below succeeds; an error on the way returns
			// with it still null.
			TZ_CI.CurrentView = null;
			if (dtDataView.Rows.Count > 0)
			{
				// SelectViewList orders by State descending and then Name, so the new default is
				// the first row in that order.
				Guid newDefaultID = (Guid)dtDataView.Rows[0]["dataViewID"];
				dbm.DataRow[TzDataViewFilter.IsDefault].Value = true;
				dbm.UpdFlt = dbm.UpdFlt.Empty | TzDataViewFilter.IsDefault;
				dbm.Criteria.Add(TzDataViewFilter.ID, TzSQLOperator.Equal, newDefaultID);
				ret = dbm.dbUpdate(out dtDataView);
				if (ret != TzCommandError.Ok) return ret;

				// The ID is taken from the first remaining view read above.
				m_dataView.ID = newDefaultID;
				ret = InitDataViewFromDB();
				if (ret != TzCommandError.Ok) return ret;
			}
			else
			{
				// No stored view is left, so a fresh view is loaded by whatever ID GetDataView
				// gives it.
				m_dataView = TzAttributProvider.GetDataView(DataViewType);
				ret = InitDataViewFromDB();
				if (ret != TzCommandError.Ok) return ret;
			}

			TZ_CI.CurrentView = m_dataView;
			return ret;
		}
		//#########################################################################
		// Delete DataView from DB
		//#########################################################################
		private TzCommandError DeleteDataView(TzDBManager dbm)
		{
			// Deletes the header row only; item rows are removed by the callers.
			dbm.Table = TzTable.DataView;
			dbm.Criteria.Add(TzDataViewFilter.ID, TzSQLOperator.Equal, m_dataView.ID);
			return dbm.dbDelete();
		}
		//#########################################################################
		// Delete Select from DB
		//#########################################################################
		private TzCommandError DeleteSelect(TzDBManager dbm)
		{
			// Uses the same key as SaveSelectItem, including the New-only DataViewId rule.
			dbm.Table = TzTable.SelectField;
			dbm.Criteria.Add(TzSelectFieldFilter.DVEnumFID, TzSQLOperator.Equal, (int)DataViewType);
			dbm.Criteria.Add(TzSelectFieldFilter.UserFID, TzSQLOperator.Equal, TZ_CI.UserID);
			dbm.Criteria.Add(TzSelectFieldFilter.ClientFID, TzSQLOperator.Equal, ClientFID);
			dbm.Criteria.Add(TzSelectFieldFilter.DataViewId, TzSQLOperator.Equal, m_dataView.State == TzDataViewState.New ? m_dataView.ID : Guid.Empty);
			return dbm.dbDelete();
		}
		//#########################################################################
		// Delete Order from DB
		//#########################################################################
		private TzCommandError DeleteOrder(TzDBManager dbm)
		{
			dbm.Table = TzTable.OrderField;
			dbm.Criteria.Add(TzOrderFieldFilter.DVEnumFID, TzSQLOperator.Equal, (int)DataViewType);
			dbm.Criteria.Add(TzOrderFieldFilter.UserFID, TzSQLOperator.Equal, TZ_CI.UserID);
			dbm.Criteria.Add(TzOrderFieldFilter.ClientFID, TzSQLOperator.Equal, ClientFID);
			dbm.Criteria.Add(TzOrderFieldFilter.DataViewId, TzSQLOperator.Equal, m_dataView.ID);
			return dbm.dbDelete();
		}
		//#########################################################################
		// Delete Criteria from DB
		//#########################################################################
		private TzCommandError DeleteCriteria(TzDBManager dbm)
		{
			// Deletes every criteria row of the view, unlike DeleteCurrentCriteria, which keeps
			// rows of other clients and fiscal years.
			dbm.Table = TzTable.CriteriaField;
			dbm.Criteria.Add(TzCriteriaFieldFilter.DataViewId, TzSQLOperator.Equal, m_dataView.ID);

			return dbm.dbDelete();
		}

		private TzCommandError DeleteCurrentCriteria(TzDBManager dbm)
		{
			// Matches criteria rows of this view that are either client- and year-independent
			// (both keys -1) or belong to the current client or the current fiscal year, the same
			// set that SelectCriteriaField reads.
			dbm.Table = TzTable.CriteriaField;
			dbm.Criteria.Add(TzCriteriaFieldFilter.DataViewId, TzSQLOperator.Equal, m_dataView.ID);
			// adding group operator and, begin group + first filter expression.
			dbm.Criteria.GroupOperator(TzSQLGroupOperator.AND);
			dbm.Criteria.BeginGroup();

			// Adding expression with get id from client and from fiscal year filter.
			dbm.Criteria.BeginGroup();
			dbm.Criteria.GroupOperator(TzSQLGroupOperator.AND);
			dbm.Criteria.Add(TzCriteriaFieldFilter.ClientFID, TzSQLOperator.Equal, -1);
			dbm.Criteria.Add(TzCriteriaFieldFilter.FiscalYearFID, TzSQLOperator.Equal, -1);
			dbm.Criteria.EndGroup();

			// Adding expression with get id from current client and current fiscal year id.
			dbm.Criteria.GroupOperator(TzSQLGroupOperator.OR);
			dbm.Criteria.Add(TzCriteriaFieldFilter.ClientFID, TzSQLOperator.Equal, ClientFID);
			dbm.Criteria.GroupOperator(TzSQLGroupOperator.OR);
			dbm.Criteria.Add(TzCriteriaFieldFilter.FiscalYearFID, TzSQLOperator.Equal, TZ_CI.FiscalYearID);
			dbm.Criteria.EndGroup();

			return dbm.dbDelete();
		}

		//#########################################################################
		// Select DataViewInfo from DB
		//#########################################################################
		private TzCommandError SelectViewList(TzDBManager dbm, ref DataTable dtDataView)
		{
			// Lists the user's views of this view type that belong to the current client or to all
			// clients (client -1); static views are left out unless HasStatic is true.
			TzCommandError ret = TzCommandError.Error;
			dtDataView = null;

			dbm.Table = TzTable.DataView;
			dbm.SelFlt = dbm.SelFlt.All ^ TzDataViewFilter.UserFID;
			dbm.FrnFlt = dbm.FrnFlt.Empty;

			dbm.Criteria.Add(TzDataViewFilter.UserFID, TzSQLOperator.Equal, TZ_CI.UserID);
			dbm.Criteria.Add(TzDataViewFilter.DataViewEnumFID, TzSQLOperator.Equal, Convert.ToInt32(m_dataView.DataViewEnum));
			if (!HasStatic)
				dbm.Criteria.Add(TzDataViewFilter.State, TzSQLOperator.NotEqual, (int)TzDataViewState.Static);
			dbm.Criteria.GroupOperator(TzSQLGroupOperator.AND);
			dbm.Criteria.BeginGroup();
			dbm.Criteria.Add(TzDataViewFilter.ClientFID, TzSQLOperator.Equal, ClientFID);
			dbm.Criteria.GroupOperator(TzSQLGroupOperator.OR);
			dbm.Criteria.Add(TzDataViewFilter.ClientFID, TzSQLOperator.Equal, -1);
			dbm.Criteria.EndGroup();


			dbm.Order.Add(TzDataViewFilter.State, SortOrder.Descending); //should be shown on first place of list
			dbm.Order.Add(TzDataViewFilter.Name, SortOrder.Ascending);
			ret = dbm.dbSelect(out dtDataView);

			return ret;
		}
		//#########################################################################
		// Select SelectField from DB
		//#########################################################################
		private TzCommandError SelectSelectField(TzDBManager dbm, ref DataTable dtSelectField)
		{
			// Select fields are keyed by view type, user and client, and by the view ID only for
			// New views.
			dbm.Table = TzTable.SelectField;
			dbm.SelFlt = dbm.SelFlt.All;
			dbm.FrnFlt = dbm.FrnFlt.Empty;
			dbm.Criteria.Add(TzSelectFieldFilter.DVEnumFID, TzSQLOperator.Equal, (int)DataViewType);
			dbm.Criteria.Add(TzSelectFieldFilter.UserFID, TzSQLOperator.Equal, TZ_CI.UserID);
			dbm.Criteria.Add(TzSelectFieldFilter.ClientFID, TzSQLOperator.Equal, ClientFID);
			dbm.Criteria.Add(TzSelectFieldFilter.DataViewId, TzSQLOperator.Equal, m_dataView.State == TzDataViewState.New ? m_dataView.ID : Guid.Empty);

			return dbm.dbSelect(out dtSelectField);
		}
		//#########################################################################
		// Select OrderField from DB
		//#########################################################################
		private TzCommandError SelectOrderField(TzDBManager dbm, ref DataTable dtOrderField)
		{
			// Order rows are always keyed by the view ID, as written by SaveOrderItem.
			dbm.Table = TzTable.OrderField;
			dbm.SelFlt = dbm.SelFlt.All;
			dbm.FrnFlt = dbm.FrnFlt.Empty;
			dbm.Criteria.Add(TzOrderFieldFilter.DVEnumFID, TzSQLOperator.Equal, (int)DataViewType);
			dbm.Criteria.Add(TzOrderFieldFilter.UserFID, TzSQLOperator.Equal, TZ_CI.UserID);
			dbm.Criteria.Add(TzOrderFieldFilter.ClientFID, TzSQLOperator.Equal, ClientFID);
			dbm.Criteria.Add(TzOrderFieldFilter.DataViewId, TzSQLOperator.Equal, m_dataView.ID);

			return dbm.dbSelect(out dtOrderField);
		}
		//#########################################################################
		// Select CriteriaField from DB
		//#########################################################################
		private TzCommandError SelectCriteriaField(TzDBManager dbm, ref DataTable dtCriteriaField)
		{
			dbm.Table = TzTable.CriteriaField;
			dbm.SelFlt = dbm.SelFlt.All;
			dbm.FrnFlt = dbm.FrnFlt.Empty;
			dbm.Criteria.Add(TzCriteriaFieldFilter.DataViewId, TzSQLOperator.Equal, m_dataView.ID);

			// adding group operator and, begin group + first filter expression.
			dbm.Criteria.GroupOperator(TzSQLGroupOperator.AND);

			dbm.Criteria.BeginGroup();
			// Adding expression with get id from client and from fiscal year filter.
			dbm.Criteria.BeginGroup();
			dbm.Criteria.GroupOperator(TzSQLGroupOperator.AND);
			dbm.Criteria.Add(TzCriteriaFieldFilter.ClientFID, TzSQLOperator.Equal, -1);
			dbm.Criteria.Add(TzCriteriaFieldFilter.FiscalYearFID, TzSQLOperator.Equal, -1);
			dbm.Criteria.EndGroup();

			// Adding expression with get id from current client and current fiscal year id.
			dbm.Criteria.GroupOperator(TzSQLGroupOperator.OR);
			dbm.Criteria.Add(TzCriteriaFieldFilter.ClientFID, TzSQLOperator.Equal, ClientFID);
			dbm.Criteria.GroupOperator(TzSQLGroupOperator.OR);
			dbm.Criteria.Add(TzCriteriaFieldFilter.FiscalYearFID, TzSQLOperator.Equal, TZ_CI.FiscalYearID);
			dbm.Criteria.EndGroup();

			return dbm.dbSelect(out dtCriteriaField);
		}

		private TzCommandError CheckDataSet()
		{
			// Checks the four input tables in turn and returns the first error.
			TzCommandError result = TzCommandError.Ok;
			result = CheckOnInputValues(TZ_CI.ds_in, "DataView", 1, "dataViewID", typeof(Guid), "dataViewEnumFID", typeof(int)
																  , "name", typeof(string), 32
																  , "topValue", typeof(int)
																  , "comment", typeof(string), 128
																  , "isDefault", typeof(bool));
			if (result != TzCommandError.Ok) return result;

			result = CheckOnInputValues(TZ_CI.ds_in, "SelectField", -1, "itemFID", typeof(int), "isVisible", typeof(bool), "fieldOrder", typeof(int));
			if (result != TzCommandError.Ok) return result;

			result = CheckOnInputValues(TZ_CI.ds_in, "CriteriaField", -1, "itemFID", typeof(int), "firstValue", typeof(string), 256
																		, "lastValue", typeof(string), 256
																		, "singleValue", typeof(string), 256);
			if (result != TzCommandError.Ok) return result;

			result = CheckOnInputValues(TZ_CI.ds_in, "OrderField", -1, "itemFID", typeof(int), "isASC", typeof(bool), "isOrdered", typeof(bool));
			if (result != TzCommandError.Ok) return result;

			return TzCommandError.Ok;
		}

		private bool RefreshDataViewFromDS()
		{
			// Applies each part of ds_in to the view only when its table passes the check, so a
			// missing table leaves that part unchanged. The result is true when any part reports a
			// change.
			bool isOrderedChanged = false, isCriteriaChanged = false, isSelectChanged = false;
			if (CheckOnInputValues(TZ_CI.ds_in, "DataView", 1, "dataViewID", typeof(Guid), "dataViewEnumFID", typeof(int)
															, "name", typeof(string), 32
															, "topValue", typeof(int)
															, "comment", typeof(string), 128
															, "isDefault", typeof(bool)
															, "state", typeof(int)
															, "useImmediate", typeof(bool)) == TzCommandError.Ok)
			{
				// WasChanged is set only when the DataView table is valid; otherwise it keeps the
				// value the constructor gave it.
				WasChanged = m_dataView.RefreshDataView(TZ_CI.ds_in.Tables["DataView"], TZ_CI.ds_in.Tables["DataViewInfo"], TZ_CI.ds_in.Tables["LastEntries"], TZ_CI.ds_in.Tables["SelectedItems"]);
			}
			if (CheckOnInputValues(TZ_CI.ds_in, "DataViewReports", -1, "reportID", typeof(Guid), "reportBodyFID", typeof(int)) == TzCommandError.Ok)
				m_dataView.SetReportsTable(TZ_CI.ds_in.Tables["DataViewReports"]);

			if (CheckOnInputValues(TZ_CI.ds_in, "SelectField", -1, "itemFID", typeof(int), "isVisible", typeof(bool), "fieldOrder", typeof(int)) == TzCommandError.Ok)
			{
				isSelectChanged = m_dataView.RefreshSelectFiled(TZ_CI.ds_in.Tables["SelectField"]);
			}
			// Static views carry only select fields; order and criteria are ignored for them.
			if (m_dataView.State != TzDataViewState.Static)
			{
				if (CheckOnInputValues(TZ_CI.ds_in, "OrderField", -1, "itemFID", typeof(int), "isASC", typeof(bool), "isOrdered", typeof(bool)) == TzCommandError.Ok)
				{
					isOrderedChanged = m_dataView.RefreshOrderFiled(TZ_CI.ds_in.Tables["OrderField"]);
				}

				// The Default view never keeps criteria from the client; they are cleared instead.
				if (m_dataView.State != TzDataViewState.Default)
				{
					if (CheckOnInputValues(TZ_CI.ds_in, "CriteriaField", -1, "itemFID", typeof(int), "firstValue", typeof(string), 256
																		  , "lastValue", typeof(string), 256
																		  , "singleValue", typeof(string), 256
																		  , "isEqual", typeof(bool)
																		  , "isEmpty", typeof(bool)
																		  , "isInverted", typeof(bool)) == TzCommandError.Ok)
					{
						isCriteriaChanged = m_dataView.RefreshCriteriaFiled(TZ_CI.ds_in.Tables["CriteriaField"]);
					}
				}
				else
					m_dataView.ResetCriteria();
			}
			return isOrderedChanged | isSelectChanged | isCriteriaChanged || WasChanged;
		}

		internal void PrepareToSend()
		{
			// Writes the view into ds_out for the client.
			m_dataView.PrepareDataSet(TZ_CI.ds_out);
		}

		public void Hold()
		{
			// While held, GetInstance loads this view by ID from the database instead of applying
			// ds_in.
			m_dataView.Hold = true;
		}
		public void Unhold()
		{
			m_dataView.Hold = false;
		}

		#endregion

		#region DataViewManager Functions

		internal TzCommandError FillDBManager(TzDBManager dbm)
		{
			// Both dates are replaced by GetDates before use.
			DateTime startDate = DateTime.Now;
			DateTime endDate = DateTime.Now;
			TzCommandError ret = GetDates(TZ_CI, ref startDate, ref endDate);
			if (ret != TzCommandError.Ok) return ret;

			// Fills select, criteria and order from the view but leaves the table and TopValue as
			// they are.
			m_dataView.SetSelectField(dbm.SelFlt, dbm.FrnFlt);
			m_dataView.SetCriteriaField(dbm.Criteria, startDate, endDate);
			m_dataView.SetOrderField(dbm.Order);
			return TzCommandError.Ok;
		}

		internal virtual TzCommandError FillDBManager(TzDBManager dbm, bool onlyVisible)
		{
			DateTime startDate = DateTime.Now;
			DateTime endDate = DateTime.Now;
			TzCommandError ret = TzCommandError.Ok;
			// The view's table is set only when no data row is on the manager yet.
			if (dbm.DataRow == null)
			{
				dbm.Table = m_dataView.Table;
			}
			m_dataView.SetSelectField(dbm.SelFlt, dbm.FrnFlt, onlyVisible);
			ret = GetDates(TZ_CI, ref startDate, ref endDate);
			if (ret != TzCommandError.Ok) return ret;
			// A criteria value that cannot be parsed throws FormatException, which is returned as
			// WrongValueToExport instead of being thrown.
			try
			{
				m_dataView.SetCriteriaField(dbm.Criteria, startDate, endDate);
			}
			catch (FormatException)
			{
				return TzCommandError.WrongValueToExport;
			}
			m_dataView.SetOrderField(dbm.Order);
			dbm.TopValue = m_dataView.TopValue;
			return TzCommandError.Ok;
		}

		internal TzCommandError FillDBManagerCriteria(TzDBManager dbm)
		{
			// Applies only the view's criteria, for callers that build their own select and order.
			DateTime startDate = DateTime.Now;
			DateTime endDate = DateTime.Now;
			TzCommandError ret = GetDates(TZ_CI, ref startDate, ref endDate);
			if (ret != TzCommandError.Ok) return ret;

			m_dataView.SetCriteriaField(dbm.Criteria, startDate, endDate);
			return TzCommandError.Ok;
		}

		internal virtual TzCommandError FillDBTable(TzDBManager dbm, ref DataTable dtTable)
		{
			// Reads the range the view asks for.
			return FillDBTable(dbm, ref dtTable, true);
		}

		internal virtual TzCommandError FillDBTable(TzDBManager dbm, ref DataTable dtTable, bool selectRange)
		{
			// Fills dtTable from the query in dbm, either directly or through the per-user
			// temporary table, and records the row count in the view.
			TzCommandError ret = TzCommandError.Ok;
			dbm.TopValue = m_dataView.TopValue;

			// A direct query is used in top mode, for static views, for non-virtual requests, and
			// always when the subclass does not enable virtual view.
			if (m_dataView.TopSelectionMode
				|| m_dataView.State == TzDataViewState.Static
				|| m_dataView.IsNotVirtualrequest
				|| !IsVirtualView)
			{
				// there is no to create temporary table
				ret = dbm.dbSelect(out dtTable);
				if (ret != TzCommandError.Ok) return ret;

				m_dataView.RowsCount = dtTable.Rows.Count;
				m_dataView.LastEntriesTable.Rows.Clear();
				return ret;
			}

			// check on existing temporary table
			bool existTempTable;
			ret = dbm.dbCheckTableOnExisting(TempTableName, out existTempTable);
			if (ret != TzCommandError.Ok) 
				return ret;

			// create temporary table
			if (WasChanged || !existTempTable || m_dataView.RowsCount == -1)
			{
				ret = dbm.dbCheckAndDeleteTable(TempTableName);
				if (ret != TzCommandError.Ok) return ret;

				ret = dbm.dbCreateTemporary(TempTableName);
				if (ret != TzCommandError.Ok) return ret;
				int rowCount;
				ret = dbm.dbInsertIntoTable(TempTableName, m_dataView.ImmediateCriteriaField, out rowCount);
				if (ret != TzCommandError.Ok) return ret;

				m_dataView.RowsCount = rowCount;
			}

			// Without virtual mode the whole table is read, whatever the caller asked.
			if (!m_dataView.VirtualModeOn)
				selectRange = false;

			int selectRangeIndexMin, selectRangeIndexMax;
			m_dataView.GetSelectIndexes(out selectRangeIndexMin, out selectRangeIndexMax);
			// A full read is a range starting at 0 with an end one past the count; with 50 rows
			// dbSelectAll gets 1 and 51.
			if (!selectRange)
			{
				selectRangeIndexMin = 0;
				selectRangeIndexMax = m_dataView.RowsCount + 1;
			}
			// Last-entries mode queries dbm directly instead of the temporary table.
			if (m_dataView.IsLastEntriesMode)
				ret = dbm.dbSelect(out dtTable);
			else
				ret = dbm.dbSelectAll(TempTableName, selectRangeIndexMin + 1, selectRangeIndexMax, out dtTable);
			if (ret != TzCommandError.Ok) return ret;

			m_dataView.LastEntriesTable.Rows.Clear();
			return ret;
		}

		//##########################################################################
		// Virutal View
		//##########################################################################
		internal virtual bool IsVirtualView
		{
			// Subclasses return true to read their lists through the temporary table in
			// FillDBTable.
			get { return false; }
		}

		internal virtual TzCommandError FillSchema()
		{
			TzCommandError ret = TzCommandError.Ok;
			// A view type without report types has no report schema.
			if (m_dataView.ReportTypes.Length == 0) return TzCommandError.Ok;

			// select list of reports				
			DataTable dtReports = null;
			TzDBManager dbmReport = new TzDBManager(TZ_CI);
			ret = TzReportsManager.SelectReportList(true, dbmReport, TzReportGroup.DataView, m_dataView.ReportTypes, TZ_CI.ClientID, TZ_CI.FiscalYearID, TZ_CI.VatPeriodID, TZ_CI.RepLanguageID, TzReportHelper.GetNotAllowedGroups(TZ_CI), TzReportHelper.GetNotAllowedTypes(TZ_CI), ref dtReports);
			if (ret != TzCommandError.Ok) return ret;

			m_dataView.SetReportsTable(dtReports);

			// Reads the report the user last chose for this view type, client and report language;
			// ReportBodyFID is changed only if such a link exists.
			TzDataTable dtCurrentReport = null;
			dbmReport.Table = TzTable.DataViewReport;
			dbmReport.SelFlt = dbmReport.SelFlt.Empty | TzDataViewReportFilter.ReportBodyFID;
			dbmReport.Criteria.Add(TzDataViewReportFilter.DataViewEnumFID, TzSQLOperator.Equal, (int)m_dataView.DataViewEnum);
			dbmReport.Criteria.Add(TzDataViewReportFilter.ClientFID, TzSQLOperator.Equal, ClientFID);
			dbmReport.Criteria.Add(TzDataViewReportFilter.UserFID, TzSQLOperator.Equal, TZ_CI.UserID);
			dbmReport.Criteria.Add(TzDataViewReportFrnFilter.LanguageFID, TzSQLOperator.Equal, TZ_CI.RepLanguageID);

			ret = dbmReport.dbSelect(out dtCurrentReport);
			if (ret != TzCommandError.Ok) return ret;

			if (dtCurrentReport.Rows.Count > 0)
				m_dataView.ReportBodyFID = dtCurrentReport.Rows[0][TzDataViewReportFilter.ReportBodyFID].IntValue;

			return TzCommandError.Ok;
		}

		/// <summary>
		/// Hook for subclasses to adjust the export set before it is checked or imported;
		/// isForImport is true when the settings row names a client.
		/// </summary>
		protected virtual void OnPrepareExportedDS(TzNetClient TZ_CI, DataRow drImportSettings, DataSet ds, bool isForImport)
		{
		}

		/// <summary>
		/// Hook for subclasses to check the export set against one target client; a non-Ok result
		/// is recorded in the client error protocol.
		/// </summary>
		protected virtual TzCommandError OnCheckImportedDS(TzNetClient TZ_CI, DataSet ds, Guid clientGuid)
		{
			return TzCommandError.Ok;
		}
		#endregion

		#region External Function Calls

		internal static string GetTempTableName(TzNetClient TZ_CI)
		{
			// Names the table per user and client; user 7 in client 3 gives "DV_7_3", and a client
			// ID of 0 or less gives the shared name "DV".
			if (TZ_CI.ClientID > 0)
				return "DV_" + TZ_CI.UserID + "_" + TZ_CI.ClientID;
			else
				return "DV";
		}

		internal static TzCommandError bllGet(TzNetClient TZ_CI)
		{
			// The action to run comes from the view in ds_in, so this method and the two below
			// only differ by name.
			TzCommandError ret = TzCommandError.Ok;

			TzDBDataViewManager dvm = null;
			ret = GetInstance(TZ_CI, ref dvm);

			return ret;
		}

		internal static TzCommandError bllOnSave(TzNetClient TZ_CI)
		{
			TzCommandError ret = TzCommandError.Ok;

			TzDBDataViewManager dvm = null;
			ret = GetInstance(TZ_CI, ref dvm);
			return ret;
		}

		internal static TzCommandError bllOnDelete(TzNetClient TZ_CI)
		{
			TzCommandError ret = TzCommandError.Ok;

			TzDBDataViewManager dvm = null;
			ret =GetInstance(TZ_CI, ref dvm);
			return ret;
		}

		internal static TzCommandError Export(TzNetClient TZ_CI)
		{
			TzCommandError ret = TzCommandError.Ok;
			TzDBDataViewManager dvm = null;
			// Keeps a copy of the output tables so they can be restored after ds_out is cleared
			// for each export below.
			DataSet dSet = TZ_CI.ds_out.Copy();

			// Schema is not filled, so nothing is written to ds_out here.
			ret = GetInstance(TZ_CI, ref dvm, false);
			if (ret != TzCommandError.Ok)
				return ret;

			TzDBManager dbm = new TzDBManager(TZ_CI, dvm.m_dataView.Table);
			DataTable dt = null;
			
			ret = dvm.FillDBManager(dbm, true);
			if (ret != TzCommandError.Ok)
				return ret;

			// With no visible select field the whole row is exported.
			if (dbm.SelFlt == dbm.SelFlt.Empty) dbm.SelFlt = dbm.SelFlt.All; 
			FillCriteria(dbm, TZ_CI.ClientID, TZ_CI.FiscalYearID, TZ_CI.VatPeriodID, dvm.UseFiscalYearFilerOnExport);
			dbm.SetParam(TzFieldParam.LanguageFID, TZ_CI.LocLanguageID);
			dbm.SetParam(TzFieldParam.ClientFID, TZ_CI.ClientID);
			dbm.SetParam(TzFieldParam.FiscalYearFID, TZ_CI.FiscalYearID);
			dbm.SetParam(TzFieldParam.VATPeriodFID, TZ_CI.VatPeriodID);

			// When items are selected, the selected range is read; their itemNum values index rows
			// of that result.
			ret = dvm.FillDBTable(dbm, ref dt, dvm.m_dataView.SelectedItems.Rows.Count > 0);
			if (ret != TzCommandError.Ok) return ret;

			DataTable selectedRows;
			if (dvm.m_dataView.SelectedItems.Rows.Count > 0)
			{
				selectedRows = dt.Clone();
				foreach (DataRow dataRow in dvm.m_dataView.SelectedItems.Rows)
				{
					selectedRows.ImportRow(dt.Rows[(int)dataRow["itemNum"]]);
				}
			}
			else
			{
				selectedRows = dt;
			}
			// The selection is used once and then cleared.
			dvm.m_dataView.SelectedItems.Rows.Clear();

			DataSet selectedDataSet = new DataSet();
			selectedDataSet.Tables.Add(selectedRows);

			TzFilter csvFilter = TzFilter.EmptyFilter;
			Guid clientGuid = Guid.Empty;
			TzImporterActionEnum tableAction = TzImporterActionEnum.NotDefined;
			TzImporterActionEnum actionWithExportedDS = TzImporterActionEnum.NotDefined;
			bool validateExportedDS = true;

			// Each ImportSettings row names a target client (GUID; empty means export to the
			// caller), an ignore filter, an import action, whether to check the export set, and a
			// document handling kind.
			ret = CheckOnInputValues(TZ_CI.ds_in, "ImportSettings", -1, "GUID",typeof(Guid)
																			, "ignoreFilter",typeof(string), -1 
																			, "action",typeof(int)
																			, "checkExportedDS", typeof(bool)
																			, "docHandlingKind", typeof(int));
			if (ret != TzCommandError.Ok) return ret;
			DataTable importTable = TZ_CI.ds_in.Tables["ImportSettings"];
			
			TzValidationExporter exporter = null;
			foreach (DataRow row in importTable.Rows)
			{
				clientGuid = (Guid)row["GUID"];
				csvFilter.String = row["ignoreFilter"].ToString();
				tableAction = (TzImporterActionEnum) (int) row["action"];
				validateExportedDS = (bool)row["checkExportedDS"];
				TzDocHandlingKind tableDocHandlingKind = (TzDocHandlingKind) (int) row["docHandlingKind"];
				// The exported data is built only for the first settings row and again whenever
				// the action differs from the previous row's; rows with the same action in a row
				// reuse the export set, unless the branch below has already emptied it.
				if (exporter == null || tableAction != actionWithExportedDS || exporter.ExportDataSet.Tables.Count == 0)
				{
					exporter = new TzValidationExporter(TZ_CI, TZ_CI.ClientGUID, dvm.UseFiscalYearFilerOnExport ? TZ_CI.FiscalYearID : -1, TZ_CI.VatPeriodID);
					ret = exporter.Export(dvm.GetExportFilter(), selectedDataSet, csvFilter);
					if (ret != TzCommandError.Ok) return ret;
					// The output starts again from the copy taken at the start, plus the tables
					// added from the export set below.
					TZ_CI.ds_out.Clear();

					foreach (DataTable table in dSet.Tables)
						TZ_CI.AddOutTable(table, null, true);

					dvm.OnPrepareExportedDS(TZ_CI, row, exporter.ExportDataSet, clientGuid != Guid.Empty);


					TzErrorProtocol errorProtocol = new TzErrorProtocol(TzTable.Client);

					TzCommandError localError = TzCommandError.Ok;
					// Checks the export set against the client of every settings row, not only the
					// current one. The checkExportedDS flag of the current row decides whether any
					// check runs, and the last failing check sets the error returned.
					foreach (DataRow clientRow in importTable.Rows)
					{
						Guid checkedClientGuid = (Guid)clientRow["GUID"];

						if (!validateExportedDS) continue;
						ret = dvm.OnCheckImportedDS(TZ_CI, exporter.ExportDataSet, checkedClientGuid);
						if (ret == TzCommandError.Ok) continue;

						localError = ret;
						ret = TZ_CI.sqlHelper.SetClientDB(checkedClientGuid);
						if (ret != TzCommandError.Ok) return ret;

						TzDataTable dtClientData = null;
						TzDBManager dbmClientData = new TzDBManager(TZ_CI, false)
						                            {
							                            Table = TzTable.Client
						                            };

						dbmClientData.SelFlt = dbmClientData.SelFlt.All;
						dbmClientData.Criteria.Add(TzClientFilter.GUID, TzSQLOperator.Equal, checkedClientGuid);
						ret = dbmClientData.dbSelect(out dtClientData);
						if (ret != TzCommandError.Ok) return ret;

						errorProtocol.Add(new TzErrorItem(localError, dtClientData.Rows[0]));
					}

					// Any failed check stops the export with the protocol of failing clients in
					// the output.
					if (localError != TzCommandError.Ok)
					{
						TZ_CI.AddOutTable(errorProtocol.ToDataTable(), null, true);
						return TzCommandError.ClientDBIsWrong;
					}
				}

				// A settings row with a client GUID imports the export set into that client's
				// database instead of returning it.
				if (clientGuid != Guid.Empty)
				{
					ret = TZ_CI.sqlHelper.SetClientDB(clientGuid);
					if (ret != TzCommandError.Ok) return ret;
					TZ_CI.ds_out.Tables.Clear();

					TzDataManager dataManager = new TzDataManager(TZ_CI, false)
					                            {
														withValidation = false,
                                                        withUserData =  false,
														defaultClientGUID = clientGuid, 
						                                dvAction = tableAction,
                                                        notAlertedErrors = new TzErrorProtocol(dvm.m_dataView.Table),
                                                        docHandlingKind = tableDocHandlingKind
					                            };

					ret = dataManager.Import(TzImportKind.ByDataViewMenu
					                         , dvm.GetImportFilter(exporter.ExportDataSet)
					                         ,exporter.ExportDataSet
					                         , false);


					// Import errors, or errors the import only collected, end the export with
					// ClientDBIsWrong and an error table; MultiBankDataIsForbidden is returned as
					// it is without that table.
					if (ret != TzCommandError.Ok || dataManager.notAlertedErrors.Count > 0)
					{
                        if (ret != TzCommandError.Ok)
                        {
							if (ret == TzCommandError.MultiBankDataIsForbidden)
							{
								return ret;
							}
                            TzDataTable dtClientData = null;

                            TzDBManager dbmClientData = new TzDBManager(TZ_CI, false)
                            {
                                Table = TzTable.Client
                            };

                            TzCommandError curErr = ret;

                            dbmClientData.SelFlt = dbmClientData.SelFlt.All;
                            dbmClientData.Criteria.Add(TzClientFilter.GUID, TzSQLOperator.Equal, clientGuid);
                            ret = dbmClientData.dbSelect(out dtClientData);
                            if (ret != TzCommandError.Ok) return ret;

                            dataManager.notAlertedErrors.Add(new TzErrorItem(curErr, dtClientData.Rows[0]));
                        }

						TZ_CI.AddOutTable(dataManager.notAlertedErrors.ToDataTable(), null, true);
						return TzCommandError.ClientDBIsWrong;
					}

				}

				//copy global tables to new list
				if (clientGuid == Guid.Empty)
				{
					// Moves each table out of the export set instead of copying it, since a
					// DataTable can belong to only one DataSet. Any table already in ds_out with
					// the same name is dropped first so Add does not throw. Afterwards the export
					// set is empty, which is why a later settings row builds a new exporter. The
					// loop body runs once before the count test, so an
					// empty export set would fail at Tables[0].
					do
					{
						DataTable workingTable = exporter.ExportDataSet.Tables[0];
						exporter.ExportDataSet.Tables.RemoveAt(0);

						if (TZ_CI.ds_out.Tables.Contains(workingTable.TableName))
						{
							TZ_CI.ds_out.Tables.Remove(workingTable.TableName);
						}
						TZ_CI.ds_out.Tables.Add(workingTable);
					}
					while (exporter.ExportDataSet.Tables.Count > 0);
				}
				
				// Remembered so the next settings row can reuse the export set when its action is
				// the same.
				actionWithExportedDS = tableAction;

			}
			return ret;
		}
		#endregion

		#region GetInstance

		internal static TzCommandError GetInstance(TzNetClient TZ_CI, ref TzDBDataViewManager dvm)
		{
			// The view type comes from the single DataView row of ds_in; this path also handles
			// the refresh setting.
			TzCommandError ret = CheckOnInputValues(TZ_CI.ds_in, "DataView", 1, "dataViewEnumFID", typeof(int));
			if (ret != TzCommandError.Ok) return ret;
			TzDataViewEnum viewType = (TzDataViewEnum)(int)TZ_CI.ds_in.Tables["DataView"].Rows[0]["dataViewEnumFID"];
			return GetInstance(TZ_CI, viewType, ref dvm);
		}

		internal static TzCommandError GetInstance(TzNetClient TZ_CI, ref TzDBDataViewManager dvm, bool fillSchema)
		{
			// Like the overload above, but the caller chooses fillSchema and the temporary table
			// is never dropped.
			TzCommandError ret = CheckOnInputValues(TZ_CI.ds_in, "DataView", 1, "dataViewEnumFID", typeof(int));
			if (ret != TzCommandError.Ok) return ret;
			TzDataViewEnum viewType = (TzDataViewEnum)(int)TZ_CI.ds_in.Tables["DataView"].Rows[0]["dataViewEnumFID"];
			return GetInstance(TZ_CI, viewType, fillSchema, Guid.Empty, ref dvm);
		}

		internal static TzCommandError GetInstance(TzNetClient TZ_CI, Guid dataViewID, ref TzDBDataViewManager dvm)
		{
			// Builds a manager for a stored view. dvm stays null, and Ok is still returned, when
			// the ID is empty or no view row has it, so callers must check dvm.
			dvm = null;
			if (dataViewID != Guid.Empty)
			{
				TzDataTable dtFieldList = null;
				TzDBManager dbm = new TzDBManager(TZ_CI, false);
				dbm.Table = TzTable.DataView;
				dbm.SelFlt = dbm.SelFlt.All;
				dbm.Criteria.Add(TzDataViewFilter.ID, TzSQLOperator.Equal, dataViewID);
				TzCommandError ret = dbm.dbSelect(out dtFieldList);
				if (ret != TzCommandError.Ok) return ret;

				if (dtFieldList.Rows.Count > 0)
					return GetInstance(TZ_CI, (TzDataViewEnum)dtFieldList.Rows[0][TzDataViewFilter.DataViewEnumFID].IntValue, false, dataViewID, ref dvm);
			}
			return TzCommandError.Ok;
		}

		internal static TzCommandError GetInstance(TzNetClient TZ_CI, TzDataViewEnum dvEnum ,ref TzDBDataViewManager dvm)
		{
			bool refresh = false;
			// A refresh flag in the Settings table drops the temporary table, so the next
			// FillDBTable rebuilds it.
			DataTable settingsTable = TZ_CI.ds_in.Tables["Settings"];
			if ((settingsTable != null) && (settingsTable.Rows.Count > 0) && settingsTable.Columns.Contains("refresh"))
				refresh = (bool)settingsTable.Rows[0]["refresh"];
			if (refresh)
			{
				TzDBManager dbm = new TzDBManager(TZ_CI);
				TzCommandError ret = dbm.dbCheckAndDeleteTable(GetTempTableName(TZ_CI));
				if (ret != TzCommandError.Ok) return ret;
			}

			return GetInstance(TZ_CI, dvEnum, true, Guid.Empty, ref dvm);
		}

		internal static TzCommandError GetInstance(TzNetClient TZ_CI, TzDataViewEnum dvEnum ,bool fillSchema, ref TzDBDataViewManager dvm)
		{
			return GetInstance(TZ_CI, dvEnum, fillSchema, Guid.Empty, ref dvm);
		}

		internal static TzCommandError GetInstance(TzNetClient TZ_CI, TzDataViewEnum dvEnum, bool fillSchema, Guid dataViewID, ref TzDBDataViewManager dvm)
		{
			// Creates the manager, then either loads a view from the database or applies ds_in and
			// runs its Action, and finally fills the schema and writes the view to ds_out if
			// asked.
			TzCommandError ret = TzCommandError.Ok;

			ret = CreateDVManagerByType(TZ_CI, dvEnum, out dvm);
			if (ret != TzCommandError.Ok) return ret;

			// A held current view of the same type wins over both the ID argument and ds_in.
			if ((TZ_CI.CurrentView != null) && (TZ_CI.CurrentView.DataViewEnum == dvm.DataViewEnum) && TZ_CI.CurrentView.Hold)
			{
				dataViewID = TZ_CI.CurrentView.ID;
			}

			// Stays Data when the view is loaded from the database; otherwise it is the mode the
			// client sent, restored after the schema is filled.
			TzDataViewMode oldMode = TzDataViewMode.Data;
			if (dataViewID != Guid.Empty)
			{
				// Get DataView from DataBase
				dvm.m_dataView.ID = dataViewID;
				ret = dvm.InitDataViewFromDB();
				if (ret != TzCommandError.Ok) return ret;
			}
			else
			{
				dvm.WasChanged = dvm.RefreshDataViewFromDS();
				oldMode = dvm.m_dataView.Mode;
				switch (dvm.m_dataView.Action)
				{
					// Delete from DataBase
					case TzDVActionEnum.Delete:
						ret = dvm.DeleteDataViewFromDB();
						break;
					// Reset DataView
					case TzDVActionEnum.Reset:
						dvm.m_defaultID = dvm.m_dataView.DefaultID;
						// The first case reads (saved and not Main) or New: such views reset view
						// and items; other non-static views reset view, select and order. Either
						// way the default view ID is then loaded.
						if (dvm.m_dataView.ID != Guid.Empty && dvm.m_dataView.State != TzDataViewState.Main
						    || dvm.m_dataView.State == TzDataViewState.New)
						{
							dvm.m_dataView.ResetView();
							dvm.m_dataView.ResetItems();
						}
						else if (dvm.m_dataView.State != TzDataViewState.Static)
						{
							 dvm.m_dataView.ResetView();
							 dvm.m_dataView.ResetSelect();
							 dvm.m_dataView.ResetOder();
						}

						dvm.m_dataView.ID = dvm.m_defaultID;
						ret = dvm.InitDataViewFromDB();
						break;
					// Save DataView to DataBase
					case TzDVActionEnum.Save:
						dvm.m_defaultID = dvm.m_dataView.ID;
						// Saving writes to the database only when ds_in changed something.
						if (dvm.WasChanged)
							ret = dvm.SaveDataViewToDB();
						break;
					// Only change of View
					case TzDVActionEnum.ChangeView:
						// A saved view drops its items before loading, while an empty ID keeps
						// them.
						if (dvm.m_dataView.ID != Guid.Empty)
							dvm.m_dataView.ResetItems();
						ret = dvm.InitDataViewFromDB();
						break;
				}
				if (ret != TzCommandError.Ok)
					return ret;
			}

			// This reads (fillSchema and WithSchema and mode not Data) or AlwaysWithSchema, so
			// AlwaysWithSchema fills the schema even when fillSchema is false.
			if (fillSchema && (dvm.m_dataView.WithSchema && dvm.m_dataView.Mode != TzDataViewMode.Data) || dvm.AlwaysWithSchema)
			{
				ret = dvm.FillSchema();
				if (ret != TzCommandError.Ok) return ret;
			}

			if (fillSchema)
			{
				// The mode is set back to what the client sent before the view goes to ds_out.
				dvm.m_dataView.Mode = oldMode;
				dvm.PrepareToSend();
			}

			return ret;
		}

		internal static TzCommandError CreateDVManagerByType(TzNetClient TZ_CI, TzDataViewEnum dvEnum, out TzDBDataViewManager dvm)
		{
			TzCommandError ret = TzCommandError.Ok;
			// Each view type maps to its own manager; the constructor may change
			// TZ_CI.CurrentView. An unknown type gives a null manager and Error.
			switch (dvEnum)
			{
				case TzDataViewEnum.Bank: dvm = new TzBankDVManager(TZ_CI); break;
				case TzDataViewEnum.BankAccount: dvm = new TzBankAccountDVManager(TZ_CI); break;
				case TzDataViewEnum.Country: dvm = new TzCountryDVManager(TZ_CI); break;
				case TzDataViewEnum.Currency: dvm = new TzCurrencyDVManager(TZ_CI); break;
				case TzDataViewEnum.Depreciation: dvm = new TzDepreciationDVManager(TZ_CI); break;
				case TzDataViewEnum.Language: dvm = new TzLanguageDVManager(TZ_CI); break;
				case TzDataViewEnum.NumRange: dvm = new TzNumRangeDVManager(TZ_CI); break;
				case TzDataViewEnum.Partner: dvm = new TzPartnerDVManager(TZ_CI); break;
				case TzDataViewEnum.ReminderFee: dvm = new TzReminderFeeDVManager(TZ_CI); break;
				case TzDataViewEnum.VAT: dvm = new TzVATDVManager(TZ_CI); break;
				case TzDataViewEnum.ZipCode: dvm = new TzZipCodeDVManager(TZ_CI); break;
				case TzDataViewEnum.Interest: dvm = new TzInterestDVManager(TZ_CI); break;
				case TzDataViewEnum.PaymentType: dvm = new TzPayTypeDVManager(TZ_CI); break;
				case TzDataViewEnum.PaymentTerm: dvm = new TzPayTermDVManager(TZ_CI); break;
				case TzDataViewEnum.FiscalYear: dvm = new TzFiscalYearDVManager(TZ_CI); break;
				case TzDataViewEnum.Posting: dvm = new TzPostingDVManager(TZ_CI); break;
				case TzDataViewEnum.RecurrentPosting: dvm = new TzRecurrentPostingDVManager(TZ_CI); break;
				case TzDataViewEnum.StandingOrder: dvm = new TzStandingOrderDVManager(TZ_CI); break;
				case TzDataViewEnum.Valuation: dvm = new TzValuationDVManager(TZ_CI); break;
				case TzDataViewEnum.Account: dvm = new TzAccountDVManager(TZ_CI); break;
				case TzDataViewEnum.Party: dvm = new TzPartyDVManager(TZ_CI); break;
				case TzDataViewEnum.Debtor: dvm = new TzDebtorDVManager(TZ_CI); break;
				case TzDataViewEnum.Creditor: dvm = new TzCreditorDVManager(TZ_CI); break;
				case TzDataViewEnum.ReceivablesInvoice: dvm = new TzReceivablesInvoiceDVManager(TZ_CI); break;
				case TzDataViewEnum.PayablesInvoice: dvm = new TzPayablesInvoiceDVManager(TZ_CI); break;
				case TzDataViewEnum.Reminder: dvm = new TzReminderDVManager(TZ_CI); break;
				case TzDataViewEnum.ReceivablesManualPayments: dvm = new TzReceivablesManualPaymentsDVManager(TZ_CI); break;
				case TzDataViewEnum.PayablesManualPayments: dvm = new TzPayablesManualPaymentsDVManager(TZ_CI); break;
				case TzDataViewEnum.ReceivablesPaymentRuns: dvm = new TzReceivablesPaymentRunsDVManager(TZ_CI); break;
				case TzDataViewEnum.ReceivablesPaymentOrder: dvm = new TzReceivablesPaymentOrderDVManager(TZ_CI); break;
				case TzDataViewEnum.ReceivablesESRPayments: dvm = new TzReceivablesESRPaymentsDVManager(TZ_CI); break;
				case TzDataViewEnum.PayablesPaymentRuns: dvm = new TzPayablesPaymentRunsDVManager(TZ_CI); break;
				case TzDataViewEnum.PayablesPaymentOrder: dvm = new TzPayablesPaymentOrderDVManager(TZ_CI); break;
				case TzDataViewEnum.FRTree: dvm = new TzFRTreeViewDVManager(TZ_CI); break;
				case TzDataViewEnum.CashFlow: dvm = new TzCashFlowDVManager(TZ_CI); break;
				case TzDataViewEnum.FListCoa: dvm = new TzCOATreeViewDVManager(TZ_CI); break;
				default:
					dvm = null;
					return TzCommandError.Error;
			}
			return ret;
		}
		#endregion

		#region help functions

		private static void FillCriteria(TzDBManager dbm, int clientFID, int fiscalYearFID, int vatPeriodFID, bool useFiscalYear)
		{
			// For every filter field of the query's table that links to the client, fiscal year or
			// VAT period ID, adds an equality criterion with the current value; fiscal year is
			// skipped when useFiscalYear is false.
			foreach (Enum f in TzTableProvider.Instance[dbm.Table].Filter)
			{
				CheckCriteriaEnum(dbm.Criteria, f, TzClientFilter.ID, clientFID);
				if (useFiscalYear)
				{
					CheckCriteriaEnum(dbm.Criteria, f, TzFiscalYearFilter.ID, fiscalYearFID);
				}
				CheckCriteriaEnum(dbm.Criteria, f, TzVATPeriodFilter.ID, vatPeriodFID);
			}
		}

		private static void CheckCriteriaEnum(TzCriteria criteria, Enum field, Enum valueField, object value)
		{
			// A field not linked to valueField leaves the criteria unchanged.
			if (TzTableInfo.IsLinkedTo(field, valueField))
			{
				criteria.Add(field, TzSQLOperator.Equal, value);
			}
		}

		#endregion

	}
}
