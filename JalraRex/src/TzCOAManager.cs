/*
 * Manages the chart-of-accounts object table. Init turns on bulk insert. PrepareExportCriteria
 * limits export to the IDs in the export data filter, but only when that list is non-empty. With
 * parent.clientID at -1, Export writes one default row: ID 1, a localized name and sort rule true.
 */
using System;
using IxtaVik;

namespace JalraRex
	{
	class TzCOAManager : TzTableManager 
		{
		internal override TzTable TableEnum
		    {
		    get
				{
				return TzTable.TableCOAObjects;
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

		// **********************************
		// Export data
		// **********************************
		internal override TzCommandError Export()
			{
			if(parent.clientID == -1)
				{
				TzDataRow row = new TzDataRow(TableEnum);

				row[TzCOAFilter.ID_COAID].Value       = 1;
				row[TzCOAFilter.ID_COAName].Value     = CreateCOAName();
				row[TzCOAFilter.ID_COASortRule].Value = true;

				DS_OUT.Tables.Add(row.ExportPrimaryToDataTable());
				return TzCommandError.CmdErrorNone;
				}

			return base.Export();
			}

		internal override TzCommandError PrepareExportCriteria(TzCriteria criteria)
		    {
			if(parent.exportDataFilter.COA_IDs.Count > 0)
				criteria.Add(TzCOAFilter.ID_COAID, TzSQLOperator.In, parent.exportDataFilter.COA_IDs);

			return base.PrepareExportCriteria(criteria);
			}

		/// <summary>
		/// The name falls back to "COA" when the localized text is null or empty.
		/// </summary>
		private String CreateCOAName()
			{
			String name = TzLocalization.GetLocalization(531811).Text;
			
			if(String.IsNullOrEmpty(name))
				name = "COA";

			return name;
			}
		}
	}
