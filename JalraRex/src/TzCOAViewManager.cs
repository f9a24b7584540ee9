/*
 * Imports and exports COA views. OnCheckRow maps each view's COA reference to its database ID and
 * rejects the row if the COA is unknown. PostImport then adds a view with a localized name to each
 * of the client's COA objects that has none. With parent.clientID at -1, Export writes one view
 * with ID 1 on COA 1, the same ID the default COA row uses.
 */
using System;
using IxtaVik;

namespace JalraRex
	{
	class TzCOAViewManager : TzTableManager 
		{
		internal override TzTable TableEnum
		    {
		    get
				{
				return TzTable.TableCOAViews;
				}
		    }

		// **********************************
		// Init
		// **********************************
		internal override void Init()
		    {
			base.Init();
			bulkInsert = true;
			}

		internal override TzCommandError OnCheckRow(TzDataRow row)
		    {
			int coa_new_id = row[TzCOAViewFilter.ID_COAViewCOAID].IntValue;
			int coa_dbid   = -1;

			// Unlike the grid-column references, a -1 here is not skipped. Every view must resolve
			// to an imported COA object, or the row is rejected.
			if(parent.FindID(TzTable.TableCOAObjects, coa_new_id, ref coa_dbid) == true)
				row[TzCOAViewFilter.ID_COAViewCOAID].Value = coa_dbid;
			else
				return TzCommandError.CmdErrorImportTableCOAObjectNotAvailable;

			return base.OnCheckRow(row);
			}

		/// <summary>
		/// Post processing after import data
		/// </summary>
		/// <returns>Error, TzCommandError.CmdErrorNone if no error</returns>
		internal override TzCommandError PostImport()
			{
			TzCommandError err    = TzCommandError.CmdErrorNone;

			// Create a view for COA if no one is provided
			dbm.Table = TzTable.TableCOAObjects;
			dbm.SelFlt = dbm.SelFlt.Empty | TzCOAFilter.ID_COAID;
			dbm.Criteria.Add(TzCOAFilter.ID_COAClientID, TzSQLOperator.Equal, parent.clientID);

			TzDataTable resultDt  = null;
			err = dbm.dbSelect(out resultDt);
			if(err != TzCommandError.CmdErrorNone)
				return err;

			foreach(TzDataRow row in resultDt.Rows)
				{
				dbm.Table = TzTable.TableCOAViews;
				dbm.Criteria.Add(TzCOAViewFilter.ID_COAViewCOAID, TzSQLOperator.Equal, row.ID);

				int count = 0;

				// count is the number of views stored for this COA, including any that were just
				// imported.
				err = dbm.dbCount(out count);
				if(err != TzCommandError.CmdErrorNone)
					return err;

				// Only a COA without any view gets the new one, so running this again adds
				// nothing.
				if(count == 0)
					{
					TzDataRow newRow = new TzDataRow(TzTable.TableCOAViews);

					newRow[TzCOAViewFilter.ID_COAViewCOAID].Value   = row.ID;
					newRow[TzCOAViewFilter.ID_COAViewName].Value    = CreateViewName();

					err = OnImportRow(newRow);

					if(err != TzCommandError.CmdErrorNone)
						return err;
					}
				}

			return base.PostImport();
			}

		// **********************************
		// Export data
		// **********************************
		internal override TzCommandError Export()
			{
			if(parent.clientID == -1)
				{
				TzDataRow row = new TzDataRow(TableEnum);

				row[TzCOAViewFilter.ID_COAViewID].Value      = 1;
				row[TzCOAViewFilter.ID_COAViewCOAID].Value   = 1;
				row[TzCOAViewFilter.ID_COAViewName].Value    = CreateViewName();

				DS_OUT.Tables.Add(row.ExportPrimaryToDataTable());
				return TzCommandError.CmdErrorNone;
				}

			return base.Export();
			}

		/// <summary>
		/// The name falls back to "View" when the localized text is null or empty.
		/// </summary>
		private String CreateViewName()
			{
			String name = TzLocalization.GetLocalization(531810).Text;
			
			if(String.IsNullOrEmpty(name))
				name = "View";

			return name;
			}
		}
	}
