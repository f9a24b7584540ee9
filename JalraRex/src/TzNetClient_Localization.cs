/*
 * Handles server commands that manage UI languages and their translated strings. Each bll method
 * reads a Global input table, validates it, runs TzDBManager steps one after another, returns the
 * first non-OK TzCommandError it gets and appends results through AddOutTable. Language ID 1 is
 * the English master: its Localization rows define the full set of stringIDs, delete refuses it,
 * and importing ID 1 also rebuilds LocTreeItem. ImportLocalization and ProcessLocalization
 * reconcile a language's stored strings against that master set. Export writes the same tables to
 * XML that import reads back.
 */
namespace JalraRex
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Data;
	using System.IO;
	using System.Xml;

	using IxtaVik;
	using JalraRex.MasterDB;

	public sealed partial class TzNetClient
	{
		/// <summary>
		/// Switches the session language to currLocLanguageFID after confirming that language
		/// exists, and stores the choice on the user's account. Returns three tables in this order:
		/// all languages sorted by name, the user's account row limited to currLocLanguageFID, and
		/// the Localization rows for LocLanguageID.
		/// </summary>
		internal TzCommandError bllSetLocalizationLanguage(System.Data.DataSet ds_in, System.Data.DataSet ds_out)
		{
			TzDBManager dbm = new TzDBManager(this);
			TzCommandError intRet = TzCommandError.OK;
			// check on input values
			if ((intRet = CheckOnInputValues(ds_in, "Global", 1, new object[] {
			               "currLocLanguageFID", typeof(int)
			           })) != TzCommandError.OK)
				return intRet;

			int intCurrLocLanguageFID = (int)ds_in.Tables["Global"].Rows[0]["currLocLanguageFID"];

			// check if locLanguage exists
			dbm.Table = TzTable.LocLanguage;
			dbm.SelFlt = dbm.SelFlt.All;
			dbm.Criteria.Add(TzLocLanguageFilter.locLanguageID, TzSQLOperator.Equals, intCurrLocLanguageFID);
			DataTable dtLocLanguage = null;

			if ((intRet = dbm.dbSelect(out dtLocLanguage)) != TzCommandError.OK)
				return intRet;

			// An empty result means the requested ID is unknown, and nothing is saved in that
			// case.
			if (dtLocLanguage.Rows.Count == 0)
				return TzCommandError.LocLanguageDoesNotExist;

			// save user
			UserAccount account = sqlHelper.UserService.GetUser(this.Login, false, true);
			// The user loaded by Login gets the new ID and is saved with a filter that names only
			// currLocLanguageFID.
			account.currLocLanguageFID = intCurrLocLanguageFID;

			if ((intRet = sqlHelper.UserService.SaveUser(account, TzFilter.EmptyFilter
			              | TzUserAccountFilter.currLocLanguageFID, false)) != TzCommandError.OK)
				return intRet;

			DataTable dtUserAccount = null;

			// When UserID is set, the UserAccount row is also updated directly and the updated row
			// is the one returned. With UserID -1 the returned table is exported from the
			// in-memory account instead and holds only currLocLanguageFID.
			if (UserID != -1)
			{
				dbm.Table = TzTable.UserAccount;
				dbm.SelFlt = dbm.SelFlt.Empty | TzUserAccountFilter.currLocLanguageFID;
				dbm.UpdFlt = dbm.UpdFlt.Empty | TzUserAccountFilter.currLocLanguageFID;
				dbm.DataRow[TzUserAccountFilter.currLocLanguageFID].Value = intCurrLocLanguageFID;
				dbm.Criteria.Add(TzUserAccountFilter.userAccountID, TzSQLOperator.Equals, UserID);

				if ((intRet = dbm.dbUpdate(out dtUserAccount)) != TzCommandError.OK)
					return intRet;
			}
			else
				dtUserAccount = account.Row.ExportToDataTable(TzFilter.EmptyFilter | TzUserAccountFilter.currLocLanguageFID);

			// update current LocLanguageID
			locLanguageID = intCurrLocLanguageFID;

			// select all LocLanguages
			dbm.Table = TzTable.LocLanguage;
			dbm.SelFlt = dbm.SelFlt.All;
			dbm.Order.Add(TzLocLanguageFilter.name);

			DataTable dtAllLocLanguages = null;

			if ((intRet = dbm.dbSelect(out dtAllLocLanguages)) != TzCommandError.OK)
				return intRet;

			// The languages table is added before the user and localization tables, which fixes
			// the output order.
			AddOutTable(dtAllLocLanguages, null);

			// select all Localization by locLanguageFID
			DataTable dtLocalization = null;

			dbm.Table = TzTable.Localization;
			dbm.SelFlt = dbm.SelFlt.All;
			// Reads LocLanguageID, not intCurrLocLanguageFID, to pick which language's strings are
			// returned.
			dbm.Criteria.Add(TzLocalizationFilter.locLanguageFID, TzSQLOperator.Equals, LocLanguageID);

			if ((intRet = dbm.dbSelect(out dtLocalization)) != TzCommandError.OK)
				return intRet;

			AddOutTable(dtUserAccount, null);
			AddOutTable(dtLocalization, null);

			return intRet;
		}

		/// <summary>
		/// Creates or renames a language from one Global row. A new language is inserted and then
		/// filled with a copy of every Localization row of templateLocLanguageFID. An existing
		/// language has only its name and version updated. Either way the resulting LocLanguage row
		/// is returned. The input check requires templateLocLanguageFID even when an update will
		/// not use it.
		/// </summary>
		internal TzCommandError bllSaveLocalizationLanguage(System.Data.DataSet ds_in, System.Data.DataSet ds_out)
		{
			TzDBManager dbm = new TzDBManager(this);
			TzCommandError intRet = TzCommandError.OK;
			// check on input values
			if ((intRet = CheckOnInputValues(ds_in, "Global", 1, new object[] {
			               "locLanguageFID", typeof(int),
			               "name", "System.String", 35,
			               "version", "System.String", 128,
			               "templateLocLanguageFID", typeof(int)
			           })) != TzCommandError.OK)
				return intRet;

			int intLocLanguageFID = (int)ds_in.Tables["Global"].Rows[0]["locLanguageFID"];

			TzDataRow dr = new TzDataRow(TzTable.LocLanguage);
			dr[TzLocLanguageFilter.name].Value = ds_in.Tables["Global"].Rows[0]["name"].ToString();
			dr[TzLocLanguageFilter.version].Value = ds_in.Tables["Global"].Rows[0]["version"].ToString();

			dr[TzLocLanguageFilter.locLanguageID].Value = intLocLanguageFID;

			// An ID of -1 selects creation; any other value is treated as the key of an existing
			// language.
			if (dr.ID == -1)
			{
				int templateLocLanguageFID = (int)ds_in.Tables["Global"].Rows[0]["templateLocLanguageFID"];

				// new
				dbm.Table = TzTable.LocLanguage;
				dbm.DataRow = dr;
				dbm.SelFlt = dbm.SelFlt.All;

				DataTable dt = null;

				if ((intRet = dbm.dbInsert(out dt)) != TzCommandError.OK)
					return intRet;

				// The generated key is read from the row dbInsert returns and becomes the target
				// of the string copy below.
				int newLocLanguageID = (int)dt.Rows[0]["locLanguageID"];

				// If the template language has no strings, the new language starts empty, because
				// the copy does not check that the template exists.
				if ((intRet = dbDuplicateByLocLanguageFID(newLocLanguageID, templateLocLanguageFID)) != TzCommandError.OK)
					return intRet;

				AddOutTable(dt, null);
			}
			else
			{
				// update
				DataTable dt = null;

				dbm.DataRow = dr;
				dbm.SelFlt = dbm.SelFlt.All;
				// Only name and version are written; the key appears only in the criteria.
				dbm.UpdFlt = dbm.UpdFlt.Empty | TzLocLanguageFilter.name | TzLocLanguageFilter.version;
				dbm.Criteria.Add(TzLocLanguageFilter.locLanguageID, TzSQLOperator.Equals, dr.ID);

				if ((intRet = dbm.dbUpdate(out dt)) != TzCommandError.OK)
					return intRet;

				AddOutTable(dt, null);
			}

			return intRet;
		}

		/// <summary>
		/// Imports a language from the XML bytes produced by bllExportLocalizationLanguage. Then
		/// returns all languages ordered by name and the Localization rows for LocLanguageID.
		/// </summary>
		internal TzCommandError bllImportLocalizationLanguage(System.Data.DataSet ds_in, System.Data.DataSet ds_out)
		{
			TzCommandError intRet = CheckInputValues(ds_in, "Global", 1,
			                        new TzParameter("locLanguage", typeof(byte[])));

			if (intRet != TzCommandError.OK)
				return intRet;

			TzDBManager dbm = new TzDBManager(this);

			byte[] binary = (byte[])ds_in.Tables["Global"].Rows[0]["locLanguage"];

			MemoryStream myStrm = null;

			try
			{
				myStrm = new MemoryStream(binary);
				DataSet ds = null;

				try
				{
					ds = new DataSet();
					// XmlReadMode.Auto uses the inline schema that export writes, so column types
					// come back as they were stored.
					ds.ReadXml(myStrm, XmlReadMode.Auto);
				}
				catch (XmlException)
				{
					// Malformed XML is reported as InvalidInputData; other exceptions from reading
					// are not caught here.
					intRet = TzCommandError.InvalidInputData;
				}

				if (intRet == TzCommandError.OK)
					intRet = ImportLocalization(dbm, ds);
			}
			finally
			{
				// The stream is closed whether parsing and import succeed or throw.
				if (myStrm != null)
				{
					myStrm.Close();
					myStrm = null;
				}
			}

			if (intRet != TzCommandError.OK)
				return intRet;

			// select all LocLanguages
			dbm.Table = TzTable.LocLanguage;
			dbm.SelFlt = dbm.SelFlt.All;
			dbm.Order.Add(TzLocLanguageFilter.name);

			TzDataTable dtAllLocLanguages = null;

			if ((intRet = dbm.dbSelect(out dtAllLocLanguages)) != TzCommandError.OK)
				return intRet;

			// select all Localization by locLanguageFID
			DataTable dtLocalization = null;

			dbm.Table = TzTable.Localization;
			dbm.SelFlt = dbm.SelFlt.All;
			dbm.Criteria.Add(TzLocalizationFilter.locLanguageFID, TzSQLOperator.Equals, LocLanguageID);

			if ((intRet = dbm.dbSelect(out dtLocalization)) != TzCommandError.OK)
				return intRet;

			AddOutTable(dtAllLocLanguages);
			AddOutTable(dtLocalization, null);

			return intRet;
		}

		/// <summary>
		/// Serializes one language to XML bytes, returned in a single-row Global table with a
		/// locLanguage column. The DataSet named Localization holds the LocLanguage row and its
		/// strings, limited to stringID, text and tooltip and ordered by stringID. For language 1
		/// the whole LocTreeItem table is added too, which ImportLocalization reads back.
		/// </summary>
		internal TzCommandError bllExportLocalizationLanguage(System.Data.DataSet ds_in, System.Data.DataSet ds_out)
		{
			TzDBManager dbm = new TzDBManager(this);

			// check on input values
			TzCommandError intRet = CheckInputValues(ds_in, "Global", 1,
			                        new TzParameter("locLanguageID", typeof(int)));

			if (intRet != TzCommandError.OK)
				return intRet;

			int intLocLanguageFID = (int)ds_in.Tables["Global"].Rows[0]["locLanguageID"];

			// check if locLanguage exists
			DataTable dtLocLanguage = null;

			dbm.Table = TzTable.LocLanguage;
			dbm.SelFlt = dbm.SelFlt.All;
			dbm.Criteria.Add(TzLocLanguageFilter.locLanguageID, TzSQLOperator.Equals, intLocLanguageFID);

			if ((intRet = dbm.dbSelect(out dtLocLanguage)) != TzCommandError.OK)
				return intRet;

			if (dtLocLanguage.Rows.Count == 0)
				return TzCommandError.LocLanguageDoesNotExist;

			// get Localization
			DataTable dtLocalization = null;

			dbm.Table = TzTable.Localization;
			dbm.SelFlt = dbm.SelFlt.Empty
			             | TzLocalizationFilter.stringID
			             | TzLocalizationFilter.text
			             | TzLocalizationFilter.tooltip;

			dbm.Criteria.Add(TzLocalizationFilter.locLanguageFID, TzSQLOperator.Equals, intLocLanguageFID);
			dbm.Order.Add(TzLocalizationFilter.stringID);

			if ((intRet = dbm.dbSelect(out dtLocalization)) != TzCommandError.OK)
				return intRet;

			DataSet ds = new DataSet("Localization");
			ds.Tables.Add(dtLocLanguage);
			ds.Tables.Add(dtLocalization);

			// if English
			if (intLocLanguageFID == 1)
			{
				// get LocTreeItems
				DataTable dtLocTreeItem = null;

				// Only the English master carries LocTreeItem, matching the import path that
				// rebuilds that table when the incoming language ID is 1.
				dbm.Table = TzTable.LocTreeItem;
				dbm.SelFlt = dbm.SelFlt.All;
				// Import renumbers rows in the order they appear here. It can only resolve a
				// locTreeItemFID or module reference to a row that came earlier in that order.
				dbm.Order.Add(TzLocTreeItemFilter.version);
				dbm.Order.Add(TzLocTreeItemFilter.name);
				dbm.Order.Add(TzLocTreeItemFilter.date, System.Windows.Forms.SortOrder.Descending);
				dbm.Order.Add(TzLocTreeItemFilter.locTreeItemID);

				if ((intRet = dbm.dbSelect(out dtLocTreeItem)) != TzCommandError.OK)
					return intRet;

				// The DateTime column is replaced by a string column holding only yyyy-MM-dd, so
				// any time-of-day part is dropped from the export.
				dtLocTreeItem.Columns.Add("strDate", typeof(string));

				foreach (DataRow dr in dtLocTreeItem.Rows)
					dr["strDate"] = ((DateTime)dr["date"]).ToString("yyyy-MM-dd");

				dtLocTreeItem.Columns.Remove("date");

				dtLocTreeItem.Columns["strDate"].ColumnName = "date";

				ds.Tables.Add(dtLocTreeItem);
			}

			MemoryStream myStrm = null;

			myStrm = new MemoryStream();
			// WriteSchema embeds the table schema alongside the data for the import side.
			ds.WriteXml(myStrm, XmlWriteMode.WriteSchema);
			myStrm.Close();

			// MemoryStream.ToArray still returns the written bytes after Close.
			byte[] binary = myStrm.ToArray();

			DataTable dtTable = new DataTable("Global");
			dtTable.Columns.Add("locLanguage", typeof(byte[]));

			DataRow drRow = dtTable.NewRow();

			drRow["locLanguage"] = binary;
			dtTable.Rows.Add(drRow);

			AddOutTable(dtTable, null);

			return intRet;
		}

		/// <summary>
		/// Deletes every language listed in the Global rows together with their strings, and moves
		/// any user whose current language was deleted back to language 1. Returns language 1 with
		/// its strings. The session's locLanguageID is set to 1 regardless of which language it
		/// held before. Listing language 1 aborts the whole request before anything is deleted.
		/// </summary>
		internal TzCommandError bllDeleteLocalizationLanguage(System.Data.DataSet ds_in, System.Data.DataSet ds_out)
		{
			TzCommandError intRet = TzCommandError.OK;

			// check on input values
			if ((intRet = CheckOnInputValues(ds_in, "Global", -1, new object[] {
			               "locLanguageID", typeof(int)
			           })) != TzCommandError.OK)
				return intRet;

			// An empty list is reported as LocLanguageDoesNotExist rather than treated as success.
			DataTable dtGlobal = ds_in.Tables["Global"];

			// if noting to delete
			if (dtGlobal.Rows.Count == 0)
				return TzCommandError.LocLanguageDoesNotExist;

			// check if not English
			ArrayList arlLocLanguageFID = new ArrayList();

			foreach (DataRow dr in dtGlobal.Rows)
			{
				int intLocalizationID = (int)dr["locLanguageID"];

				if (intRet != TzCommandError.OK)
					return intRet;

				// This check runs for every row before any delete, so a single entry of 1 blocks
				// all the others.
				if (intLocalizationID == 1)
					return TzCommandError.CannotDeleteEnglishLoc;

				arlLocLanguageFID.Add(intLocalizationID);
			}

			// delete from LocLanguage
			TzDBManager dbm = new TzDBManager(this);

			dbm.Table = TzTable.LocLanguage;
			dbm.Criteria.Add(TzLocLanguageFilter.locLanguageID, TzSQLOperator.InList, arlLocLanguageFID);

			if ((intRet = dbm.dbDelete()) != TzCommandError.OK)
				return intRet;

			// delete from Localization
			dbm.Table = TzTable.Localization;
			dbm.Criteria.Add(TzLocalizationFilter.locLanguageFID, TzSQLOperator.InList, arlLocLanguageFID);

			if ((intRet = dbm.dbDelete()) != TzCommandError.OK)
				return intRet;

			// update UserAccount's currLocLanguageFID
			dbm.Table = TzTable.UserAccount;
			// Users are switched to language 1 only where their currLocLanguageFID is in the
			// deleted list.
			dbm.SelFlt = dbm.SelFlt.Empty | TzUserAccountFilter.currLocLanguageFID;
			dbm.UpdFlt = dbm.UpdFlt.Empty | TzUserAccountFilter.currLocLanguageFID;

			dbm.DataRow[TzUserAccountFilter.currLocLanguageFID].Value = 1;
			dbm.Criteria.Add(TzUserAccountFilter.currLocLanguageFID, TzSQLOperator.InList, arlLocLanguageFID);

			DataTable dtTable = null;

			if ((intRet = dbm.dbUpdate(out dtTable)) != TzCommandError.OK)
				return intRet;

			// get English LocLanguage after deleting
			dbm.Table = TzTable.LocLanguage;
			dbm.SelFlt = dbm.SelFlt.All;
			dbm.Criteria.Add(TzLocLanguageFilter.locLanguageID, TzSQLOperator.Equals, 1);

			DataTable dtLocLanguage = null;

			if ((intRet = dbm.dbSelect(out dtLocLanguage)) != TzCommandError.OK)
				return intRet;

			// get English Localization after deleting
			dbm.Table = TzTable.Localization;
			dbm.SelFlt = dbm.SelFlt.All;
			dbm.Criteria.Add(TzLocalizationFilter.locLanguageFID, TzSQLOperator.Equals, 1);

			DataTable dtLocalization = null;

			if ((intRet = dbm.dbSelect(out dtLocalization)) != TzCommandError.OK)
				return intRet;

			locLanguageID = 1;

			AddOutTable(dtLocLanguage, null);
			AddOutTable(dtLocalization, null);

			return intRet;
		}

		/// <summary>
		/// Writes a parsed import DataSet into the database. If the language's ID is 1 it is the
		/// English master: LocTreeItem is replaced, the language row is inserted or updated, and
		/// every other language is reconciled to its stringIDs. Otherwise the stored English
		/// strings act as the template, and the language, matched by trimmed name, is updated or
		/// created and then reconciled against them.
		/// </summary>
		internal TzCommandError ImportLocalization(TzDBManager dbm, DataSet ds)
		{
			TzCommandError intRet = TzCommandError.OK;

			TzDataTable dtLocLanguage = new TzDataTable(TzTable.LocLanguage, ds.Tables["LocLanguage"]);
			TzDataTable dtLocalization = new TzDataTable(TzTable.Localization, ds.Tables["Localization"]);

			// The set must hold exactly one LocLanguage row and at least one Localization row; any
			// other shape is rejected before anything is written.
			if (dtLocLanguage == null || dtLocLanguage.Rows.Count != 1
			    || dtLocalization == null || dtLocalization.Rows.Count == 0)
				return TzCommandError.InvalidInputData;

			TzDataTable dt = null;

			if (dtLocLanguage.Rows[0].ID == 1)
			{
				// update LocTreeItems
				TzDataTable dtLocTreeItem = new TzDataTable(TzTable.LocTreeItem, ds);

				dbm.Table = TzTable.LocTreeItem;

				// The whole LocTreeItem table is cleared and its identity reset. The imported rows
				// are then inserted with explicit IDs between dbIdentityOn and dbIdentityOff.
				if ((intRet = dbm.dbDelete()) != TzCommandError.OK)
					return intRet;

				dbm.Table = TzTable.LocTreeItem;

				if ((intRet = dbm.dbIdentityReset()) != TzCommandError.OK)
					return intRet;

				dbm.Table = TzTable.LocTreeItem;

				if ((intRet = dbm.dbIdentityOn()) != TzCommandError.OK)
					return intRet;

				Dictionary<int, int> map = new Dictionary<int, int>(dtLocTreeItem.Rows.Count);
				// IDs are renumbered from 1 in row order, and map records old ID to new. Example:
				// rows with IDs 40, 52 and 55, where 55's locTreeItemFID is 52, become 1, 2 and 3,
				// and that reference becomes 2. A reference to a row not yet seen returns
				// GeneralSystemError, and a repeated old ID makes Dictionary.Add throw.
				int iLocTreeItemID = 1;

				foreach (TzDataRow dr in dtLocTreeItem.Rows)
				{
					// The row's own ID is mapped before its references are resolved, so a row may
					// point to itself.
					map.Add(dr.ID, iLocTreeItemID);
					dr.ID = iLocTreeItemID;
					iLocTreeItemID++;

					int iLocTreeItemFID = dr[TzLocTreeItemFilter.locTreeItemFID].IntValue;

					if (iLocTreeItemFID > 0)
					{
						if (!map.ContainsKey(iLocTreeItemFID))
							return TzCommandError.GeneralSystemError;

						dr[TzLocTreeItemFilter.locTreeItemFID].Value = map[iLocTreeItemFID];
					}

					// The module column is remapped through the same dictionary, so it too must
					// name an earlier LocTreeItem row.
					int iLocTreeItemModuleFID = dr[TzLocTreeItemFilter.module].IntValue;

					if (iLocTreeItemModuleFID > 0)
					{
						if (!map.ContainsKey(iLocTreeItemModuleFID))
							return TzCommandError.GeneralSystemError;

						dr[TzLocTreeItemFilter.module].Value = map[iLocTreeItemModuleFID];
					}

					dbm.DataRow = dr;

					if ((intRet = dbm.dbInsertWithID()) != TzCommandError.OK)
						return intRet;
				}

				dbm.Table = TzTable.LocTreeItem;

				if ((intRet = dbm.dbIdentityOff()) != TzCommandError.OK)
					return intRet;

				// update LocLanguage
				dbm.Table = TzTable.LocLanguage;
				dbm.SelFlt = dbm.SelFlt.All;
				dbm.Criteria.Add(TzLocLanguageFilter.locLanguageID, TzSQLOperator.Equals, 1);

				int iCount = 0;

				if ((intRet = dbm.dbCount(out iCount)) != TzCommandError.OK)
					return intRet;

				// With no stored language 1, the language row and all imported strings are
				// inserted as they are, with locLanguageFID forced to 1 and no reconciliation.
				if (iCount == 0)
				{
					// insert new Loc
					dbm.Table = TzTable.LocLanguage;
					dbm.SelFlt = dbm.SelFlt.All;
					dbm.DataRow = dtLocLanguage.Rows[0];

					if ((intRet = dbm.dbInsert(out dt)) != TzCommandError.OK)
						return intRet;

					foreach (TzDataRow dr in dtLocalization.Rows)
					{
						dr[TzLocalizationFilter.locLanguageFID].Value = 1;

						dbm.DataRow = dr;
						dbm.SelFlt = dbm.SelFlt.Empty;

						if ((intRet = dbm.dbInsert()) != TzCommandError.OK)
							return intRet;
					}
				}
				else
				{
					// update Loc
					dbm.DataRow = dtLocLanguage.Rows[0];
					dbm.SelFlt = dbm.SelFlt.All;
					// XOR removes locLanguageID from the update set, so every other column is
					// written while the key stays fixed.
					dbm.UpdFlt = dbm.UpdFlt.All ^ TzLocLanguageFilter.locLanguageID;
					dbm.Criteria.Add(TzLocLanguageFilter.locLanguageID, TzSQLOperator.Equals, 1);

					if ((intRet = dbm.dbUpdate(out dt)) != TzCommandError.OK)
						return intRet;

					// process Localization
					Hashtable table_Template = new Hashtable(dtLocalization.Rows.Count);

					// The imported English rows become the template keyed by stringID. A repeated
					// stringID aborts with Error before any string is written.
					foreach (TzDataRow dr in dtLocalization.Rows)
					{
						int stringID = dr[TzLocalizationFilter.stringID].IntValue;

						if (table_Template.ContainsKey(stringID))
						{
							intRet = TzCommandError.Error;
							return intRet;
						}

						table_Template.Add(stringID, dr);
					}

					// Reconciles the stored English strings to the import: stringIDs absent from
					// it are deleted, new ones inserted, and changed text or tooltip updated.
					if ((intRet = ProcessLocalization(dbm, 1, table_Template, dtLocalization)) != TzCommandError.OK)
						return intRet;

					// process other Localizations
					dbm.Table = TzTable.LocLanguage;
					dbm.SelFlt = dbm.SelFlt.All;
					dbm.Criteria.Add(TzLocLanguageFilter.locLanguageID, TzSQLOperator.NotEquals, 1);

					TzDataTable dtAllLocalization = null;

					if ((intRet = dbm.dbSelect(out dtAllLocalization)) != TzCommandError.OK)
						return intRet;

					foreach (TzDataRow dr in dtAllLocalization.Rows)
					{
						int intLocLanguageID = dr.ID;

						// Each other language is reconciled against an empty incoming set. It
						// loses stringIDs dropped from English and gets the English text for new
						// ones, while its existing translations stay.
						if ((intRet = ProcessLocalization(dbm, intLocLanguageID, table_Template,
						                                  new TzDataTable(TzTable.Localization))) != TzCommandError.OK)
							return intRet;
					}
				}
			}
			else
			{
				// check if new or update LocLanguage
				int currLocalizationID = -1;

				// exists?
				TzDataTable dtAllLocalization = null;

				dbm.Table = TzTable.Localization;
				dbm.SelFlt = dbm.SelFlt.All;
				// The current English strings in the database form the template, so a non-English
				// import can only supply stringIDs that English already has.
				dbm.Criteria.Add(TzLocalizationFilter.locLanguageFID, TzSQLOperator.Equals, 1);
				dbm.Order.Add(TzLocalizationFilter.stringID);

				if ((intRet = dbm.dbSelect(out dtAllLocalization)) != TzCommandError.OK)
					return intRet;

				Hashtable table_Template = new Hashtable(dtAllLocalization.Rows.Count);

				foreach (TzDataRow dr in dtAllLocalization.Rows)
				{
					int stringID = dr[TzLocalizationFilter.stringID].IntValue;

					if (table_Template.ContainsKey(stringID))
					{
						intRet = TzCommandError.Error;
						return intRet;
					}

					table_Template.Add(stringID, dr);
				}

				dbm.Table = TzTable.LocLanguage;
				dbm.SelFlt = dbm.SelFlt.All;
				dbm.Criteria.Add(TzLocLanguageFilter.name, TzSQLOperator.Equals,
				                 dtLocLanguage.Rows[0][TzLocLanguageFilter.name].StringTrimValue);

				if ((intRet = dbm.dbSelect(out dt)) != TzCommandError.OK)
					return intRet;

				// Exactly one name match updates that language; no match or several matches insert
				// a new one.
				if (dt != null && dt.Rows.Count == 1)
				{
					// update
					dbm.DataRow = dtLocLanguage.Rows[0];
					dbm.SelFlt = dbm.SelFlt.All;
					dbm.UpdFlt = dbm.UpdFlt.All ^ TzLocLanguageFilter.locLanguageID;
					dbm.Criteria.Add(TzLocLanguageFilter.locLanguageID, TzSQLOperator.Equals, dt.Rows[0].ID);

					if ((intRet = dbm.dbUpdate(out dt)) != TzCommandError.OK)
						return intRet;

					// currLocalizationID takes the key of the updated or inserted row for the
					// reconciliation below.
					currLocalizationID = dt.Rows[0].ID;
				}
				else
				{
					// insert
					dbm.Table = TzTable.LocLanguage;
					dbm.SelFlt = dbm.SelFlt.All;
					dbm.DataRow[TzLocLanguageFilter.name].Value
					    = dtLocLanguage.Rows[0][TzLocLanguageFilter.name].StringTrimValue;
					dbm.DataRow[TzLocLanguageFilter.version].Value
					    = dtLocLanguage.Rows[0][TzLocLanguageFilter.version].StringTrimValue;

					if ((intRet = dbm.dbInsert(out dt)) != TzCommandError.OK)
						return intRet;

					currLocalizationID = dt.Rows[0].ID;
				}

				// Imported strings whose stringID is not in English are ignored. English stringIDs
				// missing from the import are filled with English text where the language has
				// none.
				if ((intRet = ProcessLocalization(dbm, currLocalizationID, table_Template, dtLocalization)) != TzCommandError.OK)
					return intRet;
			}

			return intRet;
		}

		/// <summary>
		/// Copies every Localization row of the template language to the new language in one INSERT
		/// ... SELECT. Each copy gets a fresh NewID() key and keeps its stringID, text and tooltip,
		/// and both language IDs are passed as parameters.
		/// </summary>
		internal TzCommandError dbDuplicateByLocLanguageFID(int intLocLanguageFID_New, int intLocLanguageFID_Template)
		{
			TzDBManager dbm = new TzDBManager(this);

			dbm.CommandText = @"INSERT INTO Localization (localizationID,locLanguageFID, stringID, text, tooltip) (SELECT NewID() AS localizationID,@locLanguageFIDnew AS locLanguageFID, stringID, text, tooltip FROM Localization WHERE locLanguageFID = @locLanguageFIDtemplate)";

			dbm.CommandParameters.AddWithValue("@locLanguageFIDnew", intLocLanguageFID_New);
			dbm.CommandParameters.AddWithValue("@locLanguageFIDtemplate", intLocLanguageFID_Template);

			return dbm.dbExec();
		}

		/// <summary>
		/// Loads the Localization rows for intStringID in the session's LocLanguageID into
		/// dtLocalization. When at least one row exists, the first row's text goes into strText;
		/// with no match strText keeps the caller's value and the result is still OK.
		/// </summary>
		internal TzCommandError dbGetStringByID(int intStringID, ref DataTable dtLocalization, ref string strText)
		{
			TzDBManager dbm = new TzDBManager(this);

			dbm.CommandText = @"SELECT * FROM Localization WHERE stringID = @stringID AND locLanguageFID = @locLanguageFID";

			dbm.CommandParameters.AddWithValue("@stringID", intStringID);
			dbm.CommandParameters.AddWithValue("@locLanguageFID", LocLanguageID);

			TzCommandError err = dbm.dbFill("Localization", out dtLocalization);

			if (err != TzCommandError.OK)
				return err;

			if (dtLocalization.Rows.Count > 0)
				strText = (string)dtLocalization.Rows[0]["text"];

			return err;
		}

		/// <summary>
		/// Reconciles one language's stored strings against the template's stringIDs, deleting
		/// stored rows whose stringID is not in the template. For each template stringID, an
		/// incoming row is inserted if the language lacks it, or updates text and tooltip when
		/// either differs after trimming. With no incoming row, the template row is inserted only
		/// if the language lacks it. Example: template 10, 11, 12, stored 10, 13 and incoming 10,
		/// 11 deletes 13, may update 10, inserts 11 from the import and inserts 12 from the
		/// template.
		/// </summary>
		private TzCommandError ProcessLocalization(TzDBManager dbm, int currLocLanguageID, Hashtable table_Template, TzDataTable dt_Localization_New)
		{
			TzCommandError intRet = TzCommandError.OK;

			// get Localization for current LocLanguageID
			TzDataTable dtLocalization = null;

			dbm.Table = TzTable.Localization;
			dbm.SelFlt = dbm.SelFlt.All;
			dbm.Criteria.Add(TzLocalizationFilter.locLanguageFID, TzSQLOperator.Equals, currLocLanguageID);

			if ((intRet = dbm.dbSelect(out dtLocalization)) != TzCommandError.OK)
				return intRet;

			ArrayList listStringID_Delete = new ArrayList();
			Hashtable table = new Hashtable(dtLocalization.Rows.Count);
			Hashtable table_New = new Hashtable(dt_Localization_New.Rows.Count);

			int id;

			foreach (TzDataRow locRow in dtLocalization.Rows)
			{
				id = locRow[TzLocalizationFilter.stringID].IntValue;

				if (!table_Template.Contains(id))
					listStringID_Delete.Add(id);

				// Hashtable.Add throws if the language already holds two rows with the same
				// stringID.
				table.Add(id, locRow);
			}

			foreach (TzDataRow locRow in dt_Localization_New.Rows)
			{
				id = locRow[TzLocalizationFilter.stringID].IntValue;
				// Rows in the incoming set are keyed by stringID, so two rows with the same
				// stringID in the import return an error code; the English import path checks for
				// duplicates before calling here, and the other-language path is checked here.
				if (table_New.ContainsKey(id))
					return TzCommandError.Error;

				table_New.Add(id, locRow);
			}

			if (listStringID_Delete.Count > 0)
			{
				dbm.Table = TzTable.Localization;
				dbm.Criteria.Add(TzLocalizationFilter.locLanguageFID, TzSQLOperator.Equals, currLocLanguageID);
				dbm.Criteria.Add(TzLocalizationFilter.stringID, TzSQLOperator.InList, listStringID_Delete);

				if ((intRet = dbm.dbDelete()) != TzCommandError.OK)
					return intRet;
			}

			object row_current, row_new;

			// Incoming stringIDs outside the template are never visited here, so they are not
			// written.
			foreach (int stringID in table_Template.Keys)
			{
				row_current = table[stringID];
				row_new = table_New[stringID];

				// check new localized strings
				if (row_new != null)
				{
					// there is no localization in DB
					if (row_current == null)
					{
						dbm.DataRow = (TzDataRow)row_new;
						dbm.DataRow[TzLocalizationFilter.locLanguageFID].Value = currLocLanguageID;
						dbm.SelFlt = dbm.SelFlt.Empty;

						if ((intRet = dbm.dbInsert()) != TzCommandError.OK)
							return intRet;
					}
					else
					{
						// check if changed
						TzDataRow drNew = (TzDataRow)row_new;

						dbm.DataRow = row_current as TzDataRow;

						string strCurrText = dbm.DataRow[TzLocalizationFilter.text].StringTrimValue;
						string strCurrTooltip = dbm.DataRow[TzLocalizationFilter.tooltip].StringTrimValue;

						string strNewText = drNew[TzLocalizationFilter.text].StringTrimValue;
						string strNewTooltip = drNew[TzLocalizationFilter.tooltip].StringTrimValue;

						// if not changed
						if (strNewText == strCurrText && strNewTooltip == strCurrTooltip)
							continue;

						// update

						Guid localizationID = dbm.DataRow.Guid;

						// The trimmed values are what get written, and only text and tooltip; the
						// row is located by its localizationID Guid.
						dbm.DataRow[TzLocalizationFilter.text].Value = strNewText;
						dbm.DataRow[TzLocalizationFilter.tooltip].Value = strNewTooltip;
						dbm.SelFlt = dbm.SelFlt.Empty;
						dbm.UpdFlt = TzFilter.EmptyFilter | TzLocalizationFilter.text | TzLocalizationFilter.tooltip;

						dbm.Criteria.Add(TzLocalizationFilter.localizationID, TzSQLOperator.Equals, localizationID);

						if ((intRet = dbm.dbUpdate()) != TzCommandError.OK)
							return intRet;
					}
				}
				else
				{
					// insert default
					if (row_current == null)
					{
						dbm.DataRow = (TzDataRow)table_Template[stringID];
						// This sets locLanguageFID on the shared template row itself. Each later
						// use sets it again, so the loop over other languages inserts with the
						// right ID.
						dbm.DataRow[TzLocalizationFilter.locLanguageFID].Value = currLocLanguageID;
						dbm.SelFlt = dbm.SelFlt.Empty;

						if ((intRet = dbm.dbInsert()) != TzCommandError.OK)
							return intRet;
					}
				}
			}

			return intRet;
		}
	}
}
