/*
 * Imports tree-view expansion states for the chart of accounts and then repairs them for the
 * current client. Import runs the base import, then takes each of the client's COA views. For each
 * view it selects tree-view nodes of model kind 2 that belong to the view's COA and whose
 * report-column type is not 1. A node of type 0 gets a new expanded state; for any other type,
 * duplicate states for the same node and view are deleted down to one. Finally, states whose view
 * and tree view point to different COAs are deleted. OnCheckRow maps each imported row's view and
 * tree-view references to database IDs.
 */
using IxtaVik;

namespace JalraRex
	{
	class TzCOATreeViewStateManager : TzTableManager
		{
		internal override TzTable TableEnum
			{
			get
				{
				return TzTable.TableCOATreeViewState;
				}
			}

		// **********************************
		// Import data
		// **********************************
		internal override TzCommandError Import()
			{
			// The base import runs first, so the repair steps below also see the rows just
			// imported. Its error stops everything.
			TzCommandError err = base.Import();
			if(err != TzCommandError.CmdErrorNone)
				return err;

			#region Check camouflaged first node
			dbm.Table = TzTable.TableCOAViews;
			dbm.SelFlt = dbm.SelFlt.Empty | TzCOAViewFilter.ID_COAViewID | TzCOAViewFilter.ID_COAViewCOAID;
			dbm.Criteria.Add(TzCOAViewFrnFilter.ID_COAViewClientID, TzSQLOperator.Equal, parent.clientID);

			TzDataTable resultDt = null;
			err = dbm.dbSelect(out resultDt);
			if(err != TzCommandError.CmdErrorNone)
				return err;

			foreach(TzDataRow row in resultDt.Rows)
				{
				// row.ID is the view's database ID. It is used below both as a criterion and as
				// the view of any new state.
				int viewDBID = row.ID;
				int coaDBID  = row[TzCOAViewFilter.ID_COAViewCOAID].IntValue;

				// Find root entry of treeview state
				dbm.Table = TzTable.TableCOATreeView;
				dbm.SelFlt = dbm.SelFlt.Empty | TzCOATreeViewFilter.ID_COATreeViewID;
				dbm.FrnFlt = dbm.FrnFlt.Empty | TzCOATreeViewFrnFilter.ID_COATreeViewTVRepColType;

				dbm.Criteria.Add(TzCOATreeViewFilter.ID_COATreeViewModelKind, TzSQLOperator.Equal, 2);
				dbm.Criteria.Add(TzCOATreeViewFilter.ID_COATreeViewCOAID, TzSQLOperator.Equal, coaDBID);
				dbm.Criteria.Add(TzCOATreeViewFrnFilter.ID_COATreeViewClientID, TzSQLOperator.Equal, parent.clientID);
				dbm.Criteria.Add(TzCOATreeViewFrnFilter.ID_COATreeViewTVRepColType, TzSQLOperator.NotEqual, 1);

				// The view's database ID is passed to the select as the CommandType parameter.
				dbm.SetParam(TzFieldParam.CommandType, viewDBID );

				// Find first node
				TzDataTable resultCamouflagedDt = null;
				err = dbm.dbSelect(out resultCamouflagedDt);
				if(err != TzCommandError.CmdErrorNone)
					return err;
				
				foreach(TzDataRow camouflagedRow in resultCamouflagedDt.Rows)
					{
					int repColType = camouflagedRow[TzCOATreeViewFrnFilter.ID_COATreeViewTVRepColType].IntValue;

					int newStateID  = camouflagedRow.ID;

					// For report-column type 0, a new state marked expanded is added for this node
					// and view through OnImportRow. Any failure ends the whole import.
					if(repColType == 0)
						{
						TzDataRow newRow = new TzDataRow(TzTable.TableCOATreeViewState);

						newRow[TzCOATreeViewStateFilter.ID_COATreeViewStateTVID].Value         = newStateID;
						newRow[TzCOATreeViewStateFilter.ID_COATreeViewStateViewID].Value       = viewDBID;
						newRow[TzCOATreeViewStateFilter.ID_COATreeViewStateExpanded].Value     = true;

						err = OnImportRow(newRow);

						if(err != TzCommandError.CmdErrorNone)
							return err;
						}
					else
						{
						dbm.Table = TzTable.TableCOATreeViewState;
						dbm.SelFlt = dbm.SelFlt.Empty | TzCOATreeViewStateFilter.ID_COATreeViewStateID;

						dbm.Criteria.Add(TzCOATreeViewStateFilter.ID_COATreeViewStateTVID, TzSQLOperator.Equal, newStateID);
						dbm.Criteria.Add(TzCOATreeViewStateFilter.ID_COATreeViewStateViewID, TzSQLOperator.Equal, viewDBID);

						TzDataTable sameTVIDStateDt = null;

						err = dbm.dbSelect(out sameTVIDStateDt);
						if(err != TzCommandError.CmdErrorNone)
							return err;

						// No existing state for this node and view means there is nothing to
						// remove.
						if(sameTVIDStateDt.Rows.Count == 0)
							continue;

						dbm.Table = TzTable.TableCOATreeViewState;

						dbm.Criteria.Add(TzCOATreeViewStateFilter.ID_COATreeViewStateTVID, TzSQLOperator.Equal, newStateID);
						dbm.Criteria.Add(TzCOATreeViewStateFilter.ID_COATreeViewStateViewID, TzSQLOperator.Equal, viewDBID);

						// Exclude this one
						dbm.Criteria.Add(TzCOATreeViewStateFilter.ID_COATreeViewStateID, TzSQLOperator.NotEqual, sameTVIDStateDt.Rows[0].ID);

						err = dbm.dbDelete();
						if(err != TzCommandError.CmdErrorNone)
							return err;
						}
					}
				}
			#endregion

			// Delete data with undefined relationships
			dbm.Table = TzTable.TableCOATreeViewState;
			// This criterion compares two foreign columns with each other rather than with a
			// value. The delete's error is the method's result.
			dbm.Criteria.Add(TzCOATreeViewStateFrnFilter.ID_COATreeViewStateFrnViewCOAID, TzSQLOperator.NotEqual, TzCOATreeViewStateFrnFilter.ID_COATreeViewStateFrnTVCOAID);
			err = dbm.dbDelete();

			return err;
			}

		/// <summary>
		/// Handle reference on import
		/// </summary>
		/// <param name="row">Row with reference columns</param>
		/// <returns>Error, TzCommandError.CmdErrorNone if no error</returns>
		internal override TzCommandError OnCheckRow(TzDataRow row)
			{
			// The base check runs first. Its error stays the result only when both lookups below
			// succeed; a failed lookup overwrites it.
			TzCommandError err = base.OnCheckRow(row);

			int view_new_id = row[TzCOATreeViewStateFilter.ID_COATreeViewStateViewID].IntValue;
			int view_dbid   = -1;

			// The tree view is looked up only after the view is found. A missing view therefore
			// reports CmdErrorImportTableCOAViewNotAvailable and leaves the tree-view ID unmapped.
			if(parent.FindID(TzTable.TableCOAViews, view_new_id, ref view_dbid))
				{
				row[TzCOATreeViewStateFilter.ID_COATreeViewStateViewID].Value = view_dbid;

				int tv_new_id = row[TzCOATreeViewStateFilter.ID_COATreeViewStateTVID].IntValue;
				int tv_dbid   = -1;

				if(parent.FindID(TzTable.TableCOATreeView, tv_new_id, ref tv_dbid))
					row[TzCOATreeViewStateFilter.ID_COATreeViewStateTVID].Value = tv_dbid;
				else
					{
					err = TzCommandError.CmdErrorImportTableCOATreeViewNotAvailable;
					}
				}
			else
				{
				err = TzCommandError.CmdErrorImportTableCOAViewNotAvailable;
				}

			// In this case just give out a warning and don't import the row
			if(err != TzCommandError.CmdErrorNone && parent.IsNewClient)
				{
				// For a new client, any error, including one from the base check, is recorded as a
				// warning for the row and replaced by CmdErrorDataRowIsNotValid. For an existing
				// client the error is returned unchanged.
				AddError(new TzWarningItem(err, row));
				err = TzCommandError.CmdErrorDataRowIsNotValid;
				return err;
				}

			return err;
			}
		}
	}
