/*
 * Handles the chart-of-accounts grid-column table during import and export. On import, OnCheckRow
 * maps each row's report-column and base-column references from imported IDs to database IDs
 * through parent.FindID, then copies the from-ID fields from the row that
 * OnAT.CheckCOAGridColumnJoker returns. PostImport then renumbers the client's sort orders into a
 * sequence with no gaps. On export, PrepareExportCriteria adds a date filter for one export kind,
 * and Export writes three fixed rows instead of database data when parent.clientID is -1.
 */
using System;
using IxtaVik;

namespace JalraRex
	{
	class TzCOAGridColumnManager : TzTableManager 
		{
		internal override TzTable TableEnum
		    {
		    get
				{
				return TzTable.TableCOAGridColumn;
				}
		    }

		/// <summary>
		/// A reference of -1 is left unchanged and is not looked up. Any other value must resolve,
		/// or the row is rejected with a table-specific error. The report column is checked first,
		/// so a row with both references unresolved reports only the report-column error.
		/// </summary>
		internal override TzCommandError OnCheckRow(TzDataRow row)
		    {
			int rep_col_new_id = row[TzCOAGridColumnFilter.ID_COAGridColumnRepColID].IntValue;
			int rep_col_dbid   = -1;

			if(rep_col_new_id != -1)
				{
				// On success, the imported ID in the row is overwritten with the database ID that
				// FindID writes into rep_col_dbid.
				if(parent.FindID(TzTable.TableReportColumns, rep_col_new_id, ref rep_col_dbid) == true)
					row[TzCOAGridColumnFilter.ID_COAGridColumnRepColID].Value = rep_col_dbid;
				else
					{
					return TzCommandError.CmdErrorImportTableReportColumnNotAvailable;
					}
				}

			int base_col_new_id = row[TzCOAGridColumnFilter.ID_COAGridColumnBaseColID].IntValue;
			int base_col_dbid   = -1;

			if(base_col_new_id != -1)
				{
				if(parent.FindID(TzTable.TableBaseColumns, base_col_new_id, ref base_col_dbid) == true)
					row[TzCOAGridColumnFilter.ID_COAGridColumnBaseColID].Value = base_col_dbid;
				else
					return TzCommandError.CmdErrorImportTableBaseColumnNotAvailable;
				}

			// JokerEnum
			TzDataRow jokerRow = OnAT.CheckCOAGridColumnJoker(row);

			// Only the two from-ID fields are taken from the row the joker check returns, and they
			// overwrite what the imported row carried. No other field of that row is copied.
			row[TzCOAGridColumnFilter.ID_COAGridColumnFromID].Value        = jokerRow[TzCOAGridColumnFilter.ID_COAGridColumnFromID].Value;
			row[TzCOAGridColumnFilter.ID_COAGridColumnFromIDString].Value  = jokerRow[TzCOAGridColumnFilter.ID_COAGridColumnFromIDString].Value;

			return base.OnCheckRow(row);
			}

		/// <summary>
		/// Post processing after import data
		/// </summary>
		/// <returns>Error, TzCommandError.CmdErrorNone if no error</returns>
		internal override TzCommandError PostImport()
			{
			// Changed sorting order to row no after import data
			TzCommandError err    = TzCommandError.CmdErrorNone;
			// The client's grid columns are read in sort order, and each one's sort order is
			// rewritten as its position. For example, stored orders 0, 2, 5 become 0, 1, 2.
			TzDataTable resultDt  = null;

			dbm.Table = TzTable.TableCOAGridColumn;
			dbm.SelFlt = dbm.SelFlt.Empty | TzCOAGridColumnFilter.ID_COAGridColumnID | TzCOAGridColumnFilter.ID_COAGridColumnSortOrder;

			dbm.Criteria.Add(TzCOAGridColumnFilter.ID_COAGridColumnClientID, TzSQLOperator.Equal, parent.clientID); 
			dbm.Order.Add(TzCOAGridColumnFilter.ID_COAGridColumnSortOrder);

			err = dbm.dbSelect(out resultDt);
			if(err != TzCommandError.CmdErrorNone)
				return err;

			int count = 0; 

			foreach(TzDataRow row in resultDt.Rows)
				{
				// Rows whose sort order already equals their position are not updated.
				if(row[TzCOAGridColumnFilter.ID_COAGridColumnSortOrder].IntValue != count)
					{
					// Table, row, update filter and criteria are all set again for each update, so
					// the update writes only the sort-order column of this one row.
					dbm.Table = TzTable.TableCOAGridColumn;
					row[TzCOAGridColumnFilter.ID_COAGridColumnSortOrder].Value = count;
					dbm.DataRow = row;
					dbm.UpdFlt = dbm.UpdFlt.Empty | TzCOAGridColumnFilter.ID_COAGridColumnSortOrder;
					dbm.Criteria.Add(TzCOAGridColumnFilter.ID_COAGridColumnID, TzSQLOperator.Equal, row.ID);
					err = dbm.dbUpdate();
					if(err != TzCommandError.CmdErrorNone)
						return err;
					}

				// count advances for every row, whether or not it was updated, so it always equals
				// the row's position in the ordered result.
				count++;
				}

			return base.PostImport();
			}

		// **********************************
		// Export data
		// **********************************
		internal override TzCommandError PrepareExportCriteria(TzCriteria criteria)
		    {
			// Export data of mandalink with COA Columns
			if(parent.ExportKind == TzExportKind.ExportObjectWithConfiguration)
				{
				// Only for ExportObjectWithConfiguration with mandalinkModifyDate still at
				// DateTime.MinValue are rows limited to those modified or created after
				// mandalinkDocDate. In every other case the criteria reach the base unchanged.
				if(parent.mandalinkModifyDate == DateTime.MinValue)
					{
					// The group keeps the Or between the two date conditions apart from the other
					// criteria.
					criteria.BeginGroup();

					criteria.Add(TzCOAGridColumnFrnFilter.ID_COAGridColumnModifyDate, TzSQLOperator.Greater, parent.mandalinkDocDate);
					criteria.GroupOperator(TzSQLGroupOperator.Or);
					criteria.Add(TzCOAGridColumnFrnFilter.ID_COAGridColumnCreateDate, TzSQLOperator.Greater, parent.mandalinkDocDate);

					criteria.EndGroup();
					}
				}

			return base.PrepareExportCriteria(criteria);
			}

		// **********************************
		// Export data
		// **********************************
		internal override TzCommandError Export()
			{
			// With no client, the output is a fixed table: IDs 1 to 3 with sort orders 0 to 2. The
			// first two are account-group columns, the second flagged as a separator, and the
			// third is a description column.
			if(parent.clientID == -1)
				{
				TzDataTable table = new TzDataTable(TableEnum);
				TzDataRow   row;

				row = table.NewRow(); 
				row.ID = 1;
				row[TzCOAGridColumnFilter.ID_COAGridColumnSortOrder].Value       = 0;
				row[TzCOAGridColumnFilter.ID_COAGridColumnColumnType].Value      = TzAmountReportColumnType.AccountGroup;    
				table.Rows.Add(row);

				row = table.NewRow(); 
				row.ID = 2;
				row[TzCOAGridColumnFilter.ID_COAGridColumnSortOrder].Value       = 1;
				row[TzCOAGridColumnFilter.ID_COAGridColumnSeparatorColumn].Value = true;
				row[TzCOAGridColumnFilter.ID_COAGridColumnColumnType].Value      = TzAmountReportColumnType.AccountGroup;
				table.Rows.Add(row);

				row = table.NewRow(); 
				row.ID = 3;
				row[TzCOAGridColumnFilter.ID_COAGridColumnSortOrder].Value       = 2;
				row[TzCOAGridColumnFilter.ID_COAGridColumnColumnType].Value      = TzAmountReportColumnType.Description; 
				table.Rows.Add(row);

				DS_OUT.Tables.Add(table.ExportPrimary(null));

				return TzCommandError.CmdErrorNone;
				}

			return base.Export();
		    }
		}
	}
