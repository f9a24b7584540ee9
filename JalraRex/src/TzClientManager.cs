/*
 * Imports, updates and exports the client row, and publishes the resulting client identity to
 * parent. Import takes one of three paths. A new client must supply exactly one row, which goes
 * through OnImportRow. An existing client without verification uses the base import. With
 * isClientVerify set, only the stored version is updated. After any of these, the client is
 * reselected by GUID into refreshTable, which EndImport uses to refresh the client cache.
 * OnImportRow and OnUpdateRow make the client name unique and warn when they change it, and
 * OnImportRow replaces a GUID that is empty or already cached.
 */
using System;
using IxtaVik;

namespace JalraRex
	{
	class TzClientManager : TzTableManager
		{
		/// <summary>
		/// Holds the client row reread at the end of Import. It stays null if Import never reached
		/// that select, and EndImport then skips the cache refresh.
		/// </summary>
		private TzDataTable refreshTable;

		internal override TzTable TableEnum
			{
			get
				{
				return TzTable.TableClients;
				}
			}

		internal override void Init()
			{
			base.Init();
			enumClientFID = TzClientFilter.ID_ClientID;
			}

		internal override TzCommandError Import()
			{
			TzCommandError err = TzCommandError.CmdErrorNone;

			if(parent.IsNewClient)
				{
				if(dt == null)
					return TzCommandError.CmdErrorImportDataTableIsNull;

				// A null table and an empty table give the same error. More than one row is
				// refused, because this path creates exactly one client from the first row.
				int rowCount = dt.Rows.Count;

				if(rowCount == 0)
					return TzCommandError.CmdErrorImportDataTableIsNull;
				else if(rowCount > 1)
					return TzCommandError.CmdErrorImportTooManyRows;

				err = OnImportRow(new TzDataRow(dt.Rows[0]));

				if(err != TzCommandError.CmdErrorNone)
					return err;
				}
			// An existing client's row is written as the other tables' rows are (OnUpdateRow).
			else if(!parent.isClientVerify)
				{
				err = base.Import();

				if(err != TzCommandError.CmdErrorNone)
					return err;
				}
			else
				{
				String fileVersion = TzUtils.GetFileVersion();
				// Update client version
				dbm.Table                                              = TzTable.TableClients;
				// Only the version column is written, and only for the row whose GUID equals
				// parent.clientGUID.
				dbm.DataRow[TzClientFilter.ID_ClientSlibVersion].Value = fileVersion;
				dbm.UpdFlt                                             = dbm.UpdFlt.Empty | TzClientFilter.ID_ClientSlibVersion;

				dbm.Criteria.Add(TzClientFilter.ID_ClientGUID, TzSQLOperator.Equal, parent.clientGUID);
				err = dbm.dbUpdate();

				if(err != TzCommandError.CmdErrorNone)
					return err;
				}

			// get imported table
			dbm.Table = TzTable.TableClients;
			dbm.AutoSetDBID = true;
			dbm.SelFlt = dbm.SelFlt.All;
			// All foreign columns are selected except the folder and Outlook ones listed. XOR
			// against the full filter clears their bits.
			dbm.FrnFlt = dbm.FrnFlt.All ^ (TzFilter.EmptyFilter | 
						TzClientFrnFilter.ID_ARFolderID | TzClientFrnFilter.ID_APFolderID | TzClientFrnFilter.ID_FAFolderID |
						TzClientFrnFilter.ID_STFolderID | TzClientFrnFilter.ID_OutlookID | 
						TzClientFrnFilter.ID_OutlookFolderID1 | TzClientFrnFilter.ID_OutlookFolderID2 |
						TzClientFrnFilter.ID_GWSupplierFolderID);
			dbm.Criteria.Add(TzClientFilter.ID_ClientGUID, TzSQLOperator.Equal, parent.clientGUID);
			err = dbm.dbSelect(out refreshTable);

			return err;
			}

		internal override void EndImport()
			{
			base.EndImport();

			if(refreshTable != null)
				(TZ_CI as TzNetClient).sqlHelper.ClientCache.Refresh(refreshTable.Rows[0], false);
			}

		internal override TzCommandError OnImportRow(TzDataRow row)
			{
			// The base row check runs before any of the changes below; its error ends the import
			// of this row.
			TzCommandError err = base.OnCheckRow(row);

			if(err != TzCommandError.CmdErrorNone)
				return err;

			if(row[TzClientFilter.ID_ClientCreateSlibVersion].StringTrimValue == "0.0.0.0")
				{
				row[TzClientFilter.ID_ClientCreateSlibVersion].Value = TzUtils.GetFileVersion();
				row[TzClientFilter.ID_ClientKeyDate].Value           = DateTime.Now;
				}

			row[TzClientFilter.ID_ClientSlibVersion].Value = TzUtils.GetFileVersion();

			parent.isSendGlobalDataNeeded = true;

			// Migration and restore keep the imported name as it is. Only other imports pass it
			// through CheckName.
			if(parent.isMigration == false && parent.isRestore == false)
				{
				String col_name_value = row[TzClientFilter.ID_ClientName].StringTrimValue;
				String col_name_new_value = (TZ_CI as TzNetClient).sqlHelper.CheckName(col_name_value, true);
				// A name that differs from CheckName's result, ignoring case, is replaced, and a
				// warning is recorded first. If recording the warning fails, the row is not
				// imported.
				if(!col_name_value.EqualNoCase(col_name_new_value))
					{
					err = AddError(new TzWarningItem(TzCommandError.CmdWarnClientImportNameReplaced, row));

					if(err != TzCommandError.CmdErrorNone)
						return err;

					// Takeover the new generated unique name
					row[TzClientFilter.ID_ClientName].Value = col_name_new_value;
					}
				}

			Guid cltGUID = row[TzClientFilter.ID_ClientGUID].GuidValue;

			// A fresh GUID is generated when the imported one is empty or already belongs to a
			// cached client, so the new client never shares an existing GUID.
			if(cltGUID == Guid.Empty || parent.TZ_CI.sqlHelper.ClientCache.FindClient(cltGUID) != null)
				row[TzClientFilter.ID_ClientGUID].Value = Guid.NewGuid();

			err = base.OnImportRow(row);

			if(err != TzCommandError.CmdErrorNone)
				return err;

			// The new client's ID, GUID and name become parent's. The other managers filter their
			// PostImport and Import queries by parent.clientID.
			parent.clientID   = (int)dbID;
			parent.clientGUID = row[TzClientFilter.ID_ClientGUID].GuidValue;
			parent.clientName = row[TzClientFilter.ID_ClientName].StringTrimValue;

			return err;
			}

		internal override TzCommandError OnUpdateRow(object dbID, TzDataRow row)
			{
			parent.isSendGlobalDataNeeded = true;

			String col_name_value = row[TzClientFilter.ID_ClientName].StringTrimValue;
			// The client's own name (its row of the client cache, by its GUID) is taken by no other client.
			TzDataRow cachedRow = (TZ_CI as TzNetClient).sqlHelper.ClientCache[row[TzClientFilter.ID_ClientGUID].GuidValue];
			// If the name equals, ignoring case, the name cached for this client's GUID, it is
			// kept without calling CheckName. This stops the client's own current name from being
			// treated as taken; any other name goes through CheckName.
			String col_name_new_value = cachedRow != null && col_name_value.EqualNoCase(cachedRow[TzClientFilter.ID_ClientName].StringTrimValue)
				? col_name_value : (TZ_CI as TzNetClient).sqlHelper.CheckName(col_name_value, true);

			if(!col_name_value.EqualNoCase(col_name_new_value))
				{
				TzCommandError err = AddError(new TzWarningItem(TzCommandError.CmdWarnClientImportNameReplaced, row));

				if(err != TzCommandError.CmdErrorNone)
					return err;

				// Takeover the new generated unique name
				row[TzClientFilter.ID_ClientName].Value = col_name_new_value;
				}

			return base.OnUpdateRow(dbID, row);
			}

		internal override TzCommandError Export()
			{
			if(parent.clientID == -1)
				{
				TzDataRow row = new TzDataRow(TableEnum);

				// With no client, a single default row is exported with number "1", name "Client"
				// and doc-book not allowed.
				row[TzClientFilter.ID_ClientNo].Value            = "1"; 
				row[TzClientFilter.ID_ClientName].Value          = "Client";
				row[TzClientFilter.ID_ClientAllowDocBook].Value  = false;

				DS_OUT.Tables.Add(row.ExportPrimaryToDataTable());
				return TzCommandError.CmdErrorNone;
				}

			return base.Export();
			}

		internal override bool OnGetImportCheckLicense()
			{
			// Whether the import checks the license follows parent.checkLicense alone.
			return parent.checkLicense;
			}
		}
	}
