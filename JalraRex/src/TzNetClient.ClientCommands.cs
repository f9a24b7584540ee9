/*
 * Carries out the server side of client (company database) commands: deleting, importing,
 * exporting, cloning and verifying clients, setting default values and the client pass key, and
 * reporting export filters and archive use. Most commands read their parameters from named tables
 * in ds_in and check them with CheckOnInputValues or TzDataManager.CheckInputValues. They return a
 * TzCommandError and stop at the first result other than NONE. Results go back through ds_out,
 * mostly via AddOutTable. Commands that work on another client's database first point sqlHelper at
 * it with InitSQL and then use sqlHelper.DBM or a new TzDBManager.
 */
namespace JalraRex
{
  using System;
  using System.Collections.Generic;
  using System.Data;
  using System.Linq;
  using System.Windows.Forms;
  using IxtaVik;
  using TelbeNix;
  using MasterDB;

  public sealed partial class TzNetClient
  {
    #region Class internal helper methods

    /// <summary>
    /// Returns error unchanged in every case. Only for the two accounts-closing-booking "not found"
    /// errors, and only when metadata is given, it also adds an error-protocol table to TZ_CI's
    /// output holding the localized text of the item type.
    /// </summary>
    private static TzCommandError GenerateActivationError(
      TzNetClient TZ_CI, TzCommandError error, ActivationErrorMetadata errorMetadata)
    {
      if (error == TzCommandError.AccountsClosingBookingNotFoundInClient
        || error == TzCommandError.AccountsClosingBookingNotFoundInCompany)
      {
        if (errorMetadata != null)
        {
          TzErrorProtocol errors = new TzErrorProtocol(TzTable.NULL);
          string itemType = TzLocalization.GetEnumText(errorMetadata.ItemType);
          errors.Add(new TzErrorItem(error, new TzGenericErrorDataRow(itemType)));

          TZ_CI.AddOutTable(errors.ToDataTable());
        }
      }
      return error;
    }
    #endregion

    #region Class internal functional methods

    #region Client management

    internal TzCommandError bllDeleteClient()
    {
      // The chained assignment sets both the local error and the shared err field, so returning
      // err below gives the same value.
      TzCommandError error = err = CheckOnInputValues(ds_in, "Client", -1,
        "GUID", "System.Guid",
        "removeDMS", "System.Boolean");
      if (error != TzCommandError.NONE) return err;

      // Collects the master rows of the clients deleted in the loop further down.
      List<TzDataRow> deletedClients = new List<TzDataRow>();
      {
        #region Structure

        DataTable dtIn = ds_in.Tables["Client"];

        //Security checks
        if (dtIn.Rows.Count == 1 && (Guid)dtIn.Rows[0]["GUID"] == ClientGUID)
        {
          if (!Access(TzAccessArea.USERS_CLIENTSDELETE, TzAccessMethod.FULL))
            return TzCommandError.AccessViolation;
        }
        else if (!Access(TzAccessArea.MASTER_CLIENTDELETE, TzAccessMethod.FULL))
          return TzCommandError.AccessViolation;

        #region Collect Clients
        /// <summary>
        ///  All net clients working on the clients to be deleted.
        /// This should usually be one client.
        /// </summary>
        HashSet<INetClient> deletedNetClients = new HashSet<INetClient>();
        /// <summary>
        ///  All clientGUIDs of the clients to be deleted.
        /// That will usually be only this client, but there can be several.
        /// </summary>
        HashSet<Guid> clientGUIDs = new HashSet<Guid>();
        /// <summary>
        /// Login of each affected user and the name of his current client.
        /// </summary>
        Dictionary<string, string> dictUserClient = new Dictionary<string, string>();
        // Each net client working on any of the listed clients is recorded once. These are
        // informed after the deletion.
        foreach (object objClientGUID in dtIn.Rows)
        {
          Guid clientGUID = (Guid)((DataRow)objClientGUID)["GUID"];
          clientGUIDs.Add(clientGUID);
          foreach (INetClient nc in Server2.FindClientsByClientGUID(clientGUID))
          {
            if (!deletedNetClients.Contains(nc))
              deletedNetClients.Add(nc);
          }
        }
        // Users whose current client is one of the clients to be deleted.
        var activeUsersToBreakUp = sqlHelper.UserAccounts
          .Where(x =>
          {
            bool ret = clientGUIDs.Contains(x.currClientGUID);
            if (ret == true)
            {
              dictUserClient.Add(
                x.login,
                sqlHelper.ClientCache[x.currClientGUID][TzClientFilter.NAME].StringTrimValue);
            }
            return ret;
          }
          ).ToList();
        #endregion
        #region Check active User
        // All checks run before anything is deleted, so a refusal leaves every listed client
        // untouched.
        foreach (UserAccount au in activeUsersToBreakUp)
        {
          // The deleting user may hold one of these clients open themselves; only other users who
          // are logged in block the deletion.
          if (TzIxtaVikHelper.EqualNoCase(Login, au.login) == false)
          {
            //  There is another user than the one
            //  deleting the client.
            if (Server.CheckIsLogined(au.login))
            {
              // The client that is currently affected is in use. It cannot be deleted.
              error = AddErrorMessage(TzLocalization.CreateText(510024,
                "This client '{0}' is in process of user '{1}' and " +
                "can not be deleted.",
                dictUserClient[au.login], au.name)
                , string.Empty);

              return error;
            }
          }
        }
        #endregion Check active User

        #endregion

        #region Delete Client

        // Clients are deleted one row at a time. If a later row fails, clients from earlier rows
        // stay deleted.
        foreach (DataRow dr in dtIn.Rows)
        {
          Guid guid = (Guid)dr["GUID"];
          bool removeDMS = (bool)dr["removeDMS"];

          TzDataRow masterDBDR;
          ObbenixDB db;
          // FindDB also hands back the client's master row, which supplies the name used for the
          // document folder and the ID passed to DeleteClient.
          db = sqlHelper.FindDB(guid, out masterDBDR);
          if (db == null)
          {
            error = TzCommandError.RecordNotFound;
            return error;
          }

          deletedClients.Add(masterDBDR);
          string dmsClientName = masterDBDR[TzClientFilter.NAME].StringValue;
          int dmsClientID = masterDBDR.ID;
          #region Init SQL

          // sqlHelper is switched to this client's database before DeleteClient runs against it.
          err = sqlHelper.InitSQL(db);
          if (err != TzCommandError.NONE)
          {
            error = err;
            return error;
          }

          #endregion
          #region Client delete

          err = DeleteClient(dmsClientID, true, true);
          if (err != TzCommandError.NONE)
          {
            error = err;
            return error;
          }

          #endregion
          // The folder is removed only after the database delete has succeeded, so a failed delete
          // keeps its documents.
          if (removeDMS == true)
          {
            // The client has already been deleted in the database, its folders can now be cleared as well.
            OnTransactionFileManager.DeletePath(dmsClientName);
          }
        }

        #endregion
        #region Recalculate activation of affectected users

        // Each affected user's current client is gone. SetDefaultClient, starting from Guid.Empty,
        // picks a new current client for them.
        foreach (UserAccount au in activeUsersToBreakUp)
        {
          Guid userClientguid = Guid.Empty;
          err = SetDefaultClient(ref userClientguid, au.login);
          if (err != TzCommandError.NONE)
          {
            error = err;
            return error;
          }
        }
        #endregion

        #region Inform other clients
        // Net clients found before the deletion receive the new client list.
        foreach (INetClient nc in deletedNetClients)
        {
          nc.SendGlobalClients(this);
        }
        #endregion
      }
      return TzCommandError.NONE;
    }
    internal TzCommandError bllImportPrepare()
    {
      // Only forwards to GetDBStoragesAndClients, which fills the output with the storages and
      // clients an import can target.
      return GetDBStoragesAndClients();
    }
    internal TzCommandError bllImportClient()
    {
      TzCommandError error = TzCommandError.NONE;
      DataSet ds = ds_in;
      DataSet ds_out = this.ds_out;

      // When a client is open, its SQL connection is set up and its configuration is saved before
      // the import starts.
      if (ClientGUID != Guid.Empty)
      {
        error = sqlHelper.InitSQL();
        if (error != TzCommandError.NONE) return error;

        error = SaveClientConfig();
        if (error != TzCommandError.NONE) return error;
      }

      #region Check/Read import settings

      // These defaults apply unless ImportSettings holds exactly one row. Zero rows or several
      // rows leave them unchanged.
      TzImportSettings tzIS = new TzImportSettings();
      tzIS.TableFilter = TzDataManager.DefTableFilter;
      tzIS.withConfirmation = true;
      tzIS.ignoreErrors = false;
      DataTable dt = ds.Tables["ImportSettings"];
      if (dt != null && dt.Rows.Count == 1)
      {
        TzConfigManager.Deserialize(tzIS, dt);
      }
      ObbenixDB remoteDBManager;
      // The DBStorage ID is first looked up in the database cache. The result is used only for a
      // DATABASE import.
      remoteDBManager = sqlHelper.dbCache[tzIS.DBStorage];

      // Any import kind other than DATABASE goes into the currently open client's database,
      // whatever storage was named.
      if (tzIS.ImportKind != TzImportKind.DATABASE)
      {
        remoteDBManager = sqlHelper.FindDB(ClientGUID);
      }
      else if (remoteDBManager == null)
      {
        //The storage is not cached yet, so load it by its ID
        remoteDBManager = ObbenixDB.FromID(tzIS.DBStorage);
        remoteDBManager.GetCredentialsFrom(sqlHelper.serverCache[remoteDBManager.Instance]);
      }
      #endregion

      // Guid.Empty is passed as the client GUID argument.
      return ImportClient(ds, remoteDBManager, tzIS, Guid.Empty);
    }

    internal TzCommandError bllExportClient()
    {
      TzCommandError error = TzCommandError.NONE;
      DataSet ds = ds_in;
      DataSet ds_out = this.ds_out;

      // The open client's configuration is saved first, so the export sees its current settings.
      if (ClientGUID != Guid.Empty)
      {
        error = SaveClientConfig();
        if (error != TzCommandError.NONE) return error;
      }

      #region Check/Init export settings

      // Default export settings are used unless ExportSettings holds exactly one row.
      TzExportSettings tzES = new TzExportSettings();
      DataTable dt;
      dt = ds.Tables["ExportSettings"];
      if (dt != null && dt.Rows.Count == 1)
      {
        TzConfigManager.Deserialize(tzES, dt);
      }
      #endregion

      #region Client export
      error = ExportClient(ds_out, tzES);
      if (error != TzCommandError.NONE) return error;
      #endregion

      // With documents included, the result of the document export is returned and the use flags
      // below stay as exported.
      if (tzES.IsExportDocs)
      {
        return OnTransactionFileManager.ExportDocuments(this, ClientName);
      }
      // Documents are not exported, so switch off their use
      DataTable userClients = ds_out.Tables["UserClient"];
      // Each exported UserClient row gets its scan, e-invoice and DMS viewer flags switched off,
      // because the export carries no documents for them.
      if (userClients != null && userClients.Rows.Count > 0)
      {
        foreach(DataRow userClient in userClients.Rows)
        {
          userClient["useObbenixScan"] = false;
          userClient["useEInvoice"] = false;
          userClient["useDMSViewer"] = false;
        }
      }
      return error;
    }

    internal TzCommandError bllSetDefault()
    {
      DataSet ds = ds_in;
      DataSet ds_out = this.ds_out;

      // The input table name is the DEFAULT table's own name, taken from the table provider.
      string island = TzTableProvider.Instance.GetTableName(TzTable.DEFAULT);
      bool isInt = true, isDec = true, isDat = true;

      TzCommandError error = CheckOnInputValues(ds, island, 1,
        "defEnum", typeof(Int32).ToString(),
        "defTable", typeof(Int32).ToString());
      if (error != TzCommandError.NONE) return error;

      // The type of defValue is found by trial in a fixed order: Int32, then Decimal, then
      // DateTime, then String up to postingTextLength. The first check that passes decides the
      // type. For example, a value of 12.5 fails Int32, passes Decimal, and leaves isInt false and
      // isDec true.
      error = CheckOnInputValues(ds, island, 1,
        "defValue", typeof(Int32).ToString());
      if (error != TzCommandError.NONE)
      {
        isInt = false;

        error = CheckOnInputValues(ds, island, 1,
          "defValue", typeof(Decimal).ToString());

        if (error != TzCommandError.NONE)
        {
          isDec = false;

          error = CheckOnInputValues(ds, island, 1,
            "defValue", typeof(DateTime).ToString());

          if (error != TzCommandError.NONE)
          {
            isDat = false;

            error = CheckOnInputValues(ds, island, 1,
              "defValue", typeof(String).ToString(), postingTextLength);
          }
        }
        // Only when all four checks fail is the error returned.
        if (error != TzCommandError.NONE) return error;
      }

      DataTable dt = ds.Tables[island];

      TzTable defTable = (TzTable)(Int32)dt.Rows[0]["defTable"];
      Int32 defEnum = (Int32)dt.Rows[0]["defEnum"];

      int defIntValue = -1;
      decimal defDecValue = 0;
      DateTime defDateValue = DateTime.MinValue;
      string defStringValue = string.Empty;

      // The flags of later types stay true once an earlier type has matched, so this else-if
      // chain, not the flags alone, picks the one value that is read.
      if (isInt)
        defIntValue = (Int32)dt.Rows[0]["defValue"];
      else if (isDec)
        defDecValue = (Decimal)dt.Rows[0]["defValue"];
      else if (isDat)
        defDateValue = (DateTime)dt.Rows[0]["defValue"];
      else
        defStringValue = (string)dt.Rows[0]["defValue"];

      DataTable dtOut = null;
      TzDBManager dbMgr = new TzDBManager(this);

      switch (defTable)
      {
        // Fiscal-year defaults always update the currently selected fiscal year (FiscalYearID).
        // Only CURRENCYID and PERIODEID select a column, and both take the integer value.
        case TzTable.FISCALYEAR:
        {
          TzFiscalYearFilter fyEnum = (TzFiscalYearFilter)defEnum;
          dbMgr.Table = TzTable.FISCALYEAR;
          dbMgr.SelFlt = dbMgr.SelFlt.Empty | TzFiscalYearFilter.PERIODEID | TzFiscalYearFilter.CURRENCYID;
          dbMgr.Criteria.Add(TzFiscalYearFilter.ID, TzSQLOperator.EQUAL, FiscalYearID, true);
          switch (fyEnum)
          {
            case TzFiscalYearFilter.CURRENCYID:
              dbMgr.UpdFlt = dbMgr.UpdFlt.Empty | TzFiscalYearFilter.CURRENCYID;
              dbMgr.DataRow[TzFiscalYearFilter.CURRENCYID].Value = defIntValue;
              break;
            case TzFiscalYearFilter.PERIODEID:
              dbMgr.UpdFlt = dbMgr.UpdFlt.Empty | TzFiscalYearFilter.PERIODEID;
              dbMgr.DataRow[TzFiscalYearFilter.PERIODEID].Value = defIntValue;
              break;
          }
          error = dbMgr.dbUpdate(out dtOut);
          if (error != TzCommandError.NONE) return error;

          break;
        }
        case TzTable.DEFAULT:
        {
          TzIsDefaultFilter isDefEnum = (TzIsDefaultFilter)defEnum;
          // A default currency is also passed to SetDefaultCurrency for the client before the
          // DEFAULT row itself is written.
          if (isDefEnum.Equals(TzIsDefaultFilter.CURRENCYID))
          {
            error = SetDefaultCurrency(ClientID, defIntValue);
            if (error != TzCommandError.NONE) return error;
          }
          dbMgr.Table = defTable;
          // The value goes into the column named by defEnum, using the type found above. SelFlt
          // and UpdFlt both cover just that column.
          if (isInt)
            dbMgr.DataRow[isDefEnum].Value = defIntValue;
          else if (isDec)
            dbMgr.DataRow[isDefEnum].Value = defDecValue;
          else if (isDat)
            dbMgr.DataRow[isDefEnum].Value = defDateValue;
          else
            dbMgr.DataRow[isDefEnum].Value = defStringValue;

          dbMgr.SelFlt = dbMgr.SelFlt.Empty | isDefEnum;
          dbMgr.UpdFlt = dbMgr.UpdFlt.Empty | isDefEnum;
          dbMgr.Criteria.Add(TzIsDefaultFilter.CLIENTID, TzSQLOperator.EQUAL, ClientID, true);
          error = dbMgr.dbUpdate(out dtOut);
          if (error != TzCommandError.NONE) return error;

          break;
        }
      }

      if (error != TzCommandError.NONE) return error;

      // The updated row or rows from dbUpdate are returned. For a defTable other than the two
      // cases above, dtOut is still null here.
      AddOutTable(dtOut);
   
      return error;
    }

    internal TzCommandError bllGetExportFilters()
    {
      // Resets the shared err field, which also carries this method's result.
      err = TzCommandError.NONE;

      // One TzDBManager is reused for every query. Table, SelFlt and Order are set again before
      // each select.
      TzDBManager dbMgr = new TzDBManager(this, TzTable.COA);
      dbMgr.SelFlt = dbMgr.SelFlt.Empty | TzCOAFilter.ID;
      dbMgr.SelFlt |= TzCOAFilter.NAME;
      dbMgr.Criteria.Add(TzCOAFilter.CLIENTID, TzSQLOperator.EQUAL, clientID, true);
      DataTable filters = null;
      err = dbMgr.dbSelect(out filters);
      if (err != TzCommandError.NONE) return err;

      const string cTN = "CoaTreeView";
      DataTable coaTreeView = new DataTable(cTN); 
      coaTreeView.Columns.Add("id", typeof(Int32));
      coaTreeView.Columns.Add("name", typeof(String));

      // Each TzTreeItemType value becomes a row only when GetEnumText reports localizeIt as true.
      // Other values are left out of the tree list.
      foreach (TzTreeItemType treeItem in new TzFilter(typeof(TzTreeItemType)).All)
      {
        bool localizeIt;
        string treeName = TzLocalization.GetEnumText(treeItem, out localizeIt);
        if (localizeIt == true)
        {
          DataRow drtemp = coaTreeView.NewRow();
          drtemp["id"] = (Int32)treeItem;
          drtemp["name"] = treeName;
          coaTreeView.Rows.Add(drtemp);
        }
      }

      dbMgr.Table = TzTable.ACCOUNTAREA;
      dbMgr.SelFlt = dbMgr.SelFlt.Empty | TzAccountAreaFilter.ID;
      dbMgr.SelFlt |= TzAccountAreaFilter.NAME;
      dbMgr.Criteria.Add(TzAccountAreaFilter.CLIENTID, TzSQLOperator.EQUAL, clientID, true);
      DataTable accountAreaInfo = null;
      err = dbMgr.dbSelect(out accountAreaInfo);
      if (err != TzCommandError.NONE) return err;

      dbMgr.Table = TzTable.FISCALYEAR;
      dbMgr.SelFlt = dbMgr.SelFlt.Empty | TzFiscalYearFilter.ID;
      dbMgr.SelFlt |= TzFiscalYearFilter.NAME;
      dbMgr.Criteria.Add(TzFiscalYearFilter.CLIENTID, TzSQLOperator.EQUAL, clientID, true);
      // Sorted ascending by fiscal year, so row 0 is the earliest year and the last row is the
      // latest.
      dbMgr.Order.Add(TzFiscalYearFilter.FISCALYEAR, SortOrder.Ascending);
      DataTable fiscalYearInfo = null;
      err = dbMgr.dbSelect(out fiscalYearInfo);
      if (err != TzCommandError.NONE) return err;

      dbMgr.Table = TzTable.FISCALYEAR;
      dbMgr.SelFlt = dbMgr.SelFlt.Empty | TzFiscalYearFilter.FROMDATE;
      dbMgr.SelFlt |= TzFiscalYearFilter.TODATE;
      dbMgr.Criteria.Add(TzFiscalYearFilter.CLIENTID, TzSQLOperator.EQUAL, clientID, true);
      dbMgr.Order.Add(TzFiscalYearFilter.FISCALYEAR, SortOrder.Ascending);
      TzDataTable periodeInfo = null;
      err = dbMgr.dbSelect(out periodeInfo);
      if (err != TzCommandError.NONE) return err;

      //from-date of the first and to-date of the last fiscal year
      var minPeriod = periodeInfo.Rows.Count - 1;
      DateTime periodeFrom = periodeInfo.Rows[0][TzFiscalYearFilter.FROMDATE].DateTimeValue;
      DateTime periodeTo = periodeInfo.Rows[minPeriod][TzFiscalYearFilter.TODATE].DateTimeValue;

      // A single-row table that spans the document dates from the start of the first fiscal year
      // to the end of the last one.
      DataTable fiscalYearUsedInfo = new DataTable("FiscalYearInfo");
      fiscalYearUsedInfo.Columns.Add("docdateFrom", typeof(DateTime));
      fiscalYearUsedInfo.Columns.Add("docdateUntil", typeof(DateTime));
      DataRow drNew = fiscalYearUsedInfo.NewRow();
      drNew["docdateFrom"] = periodeFrom;
      drNew["docdateUntil"] = periodeTo;
      fiscalYearUsedInfo.Rows.Add(drNew);

      dbMgr.Table = TzTable.MANDALINK;
      dbMgr.SelFlt = dbMgr.SelFlt.All;
      dbMgr.Criteria.Add(TzMandaLinkFilter.CLIENTID, TzSQLOperator.EQUAL, clientID, true);
      DataTable mandaLinkInfo = null;
      err = dbMgr.dbSelect(out mandaLinkInfo);
      if (err != TzCommandError.NONE) return err;

      // Six tables are added in a fixed order: accounts, tree types, account areas, fiscal years,
      // date span, then links.
      AddOutTable(filters);
      AddOutTable(coaTreeView);
      AddOutTable(accountAreaInfo);
      AddOutTable(fiscalYearInfo);
      AddOutTable(fiscalYearUsedInfo);
      AddOutTable(mandaLinkInfo);

      return err;
    }

    internal TzCommandError bllVerifyClient()
    {
      TzCommandError error = CheckOnInputValues(ds_in, "VerifySettings", 1,
        "toVerify", typeof(Boolean).ToString());
      if (error != TzCommandError.NONE) return error;

      // With toVerify set, the client's data is exported into a temporary dataset and imported
      // straight back, with validation off, in verify mode.
      if ((bool)ds_in.Tables["VerifySettings"].Rows[0]["toVerify"])
      {
        #region Export of current client data

        TzExportSettings expSettings = new TzExportSettings();
        expSettings.ExportKind = TzExportKind.MODULE;
        // XOR toggles the CLIENT flag in the default table filter. When the default includes
        // CLIENT, the client table itself is left out of the round trip.
        expSettings.TableFilter = TzTypesSettings.DefaultTableFilter ^ TzTable.CLIENT;
        expSettings.SystemDataState = System.Windows.Forms.CheckState.Unchecked;

        TzDataManager classDM = new TzDataManager(this);
        classDM.isClientVerify = true;
        classDM.withValidation = false;
        classDM.clientID = this.ClientID;
        classDM.systemDataState = System.Windows.Forms.CheckState.Unchecked;
        classDM.docHandlingKind = TzDocHandlingKind.CANCEL;

        using (var ds = new DataSet())
        {
          error = classDM.Export(expSettings, ds);
          if (error != TzCommandError.NONE) return error;
          // The import uses the same filter as the export, so exactly the exported tables are
          // rewritten.
          error = classDM.Import(TzImportKind.MODULE, expSettings.TableFilter, ds, false);
          if (error != TzCommandError.NONE) return error;
        }
        #endregion
      }
      #region Update version of current client data

      // This runs whether or not toVerify was set. It stamps the client row with the running file
      // version.
      TzDBManager dBM = new TzDBManager(this);
      dBM.Table = TzTable.CLIENT;
      dBM.DataRow[TzClientFilter.LASTVERIFYVERSION].Value = TzUtils.GetFileVersion();
      dBM.UpdFlt = dBM.UpdFlt.Empty | TzClientFilter.LASTVERIFYVERSION;
      dBM.Criteria.Add(TzClientFilter.GUID, TzSQLOperator.EQUAL, ClientGUID, true);
      error = dBM.dbUpdate();
      if (error != TzCommandError.NONE) return error;

      dBM.Table = TzTable.CLIENT;
      dBM.AutoSetDBID = true;
      dBM.SelFlt = dBM.SelFlt.All;
      // All foreign fields are read back except the database login, password, sizes, state,
      // backup, version and instance fields.
      dBM.FrnFlt = dBM.FrnFlt.All ^ (TzFilter.EmptyFilter
        | TzClientFrnFilter.DBLOGIN
        | TzClientFrnFilter.DBPASS
        | TzClientFrnFilter.DBSIZE
        | TzClientFrnFilter.LOGSIZE
        | TzClientFrnFilter.DBSTATE
        | TzClientFrnFilter.LASTBACKUP
        | TzClientFrnFilter.DBVERSION
        | TzClientFrnFilter.INSTANCE);

      dBM.Criteria.Add(TzClientFilter.GUID, TzSQLOperator.EQUAL, ClientGUID, true);
      error = dBM.dbSelect(out TzDataTable dtClient);
      if (error != TzCommandError.NONE) return error;

      if (error == TzCommandError.NONE)
      {
        // Update Client Information;
        sqlHelper.ClientCache.Refresh(dtClient.Rows[0]);
      }

      #endregion

      return error;
    }

    internal TzCommandError bllCloneClient()
    {
      TzCommandError error = CheckOnInputValues(ds_in, "Client", 1,
        "clientGUID", typeof(Guid).ToString());
      if (error != TzCommandError.NONE) return error;

      // The source client's master row and database are looked up by its GUID. A missing master
      // row ends with RecordNotFound.
      Guid guid = (Guid)TZ_CI.ds_in.Tables["Client"].Rows[0]["clientGUID"];
      TzDataRow drc = null;
      ObbenixDB db = sqlHelper.FindDB(guid, out drc);
      if (drc == null) return TzCommandError.RecordNotFound;

      error = sqlHelper.InitSQL(db);
      if (error != TzCommandError.NONE) return error;
      TzDBManager dbMgr = sqlHelper.DBM;

      dbMgr.Table = TzTable.USERCLIENT;
      dbMgr.SelFlt = dbMgr.SelFlt.Empty | TzUserClientFilter.ID;
      // The current user must already be linked to the source client in USERCLIENT. Otherwise
      // cloning is refused.
      dbMgr.Criteria.Add(TzUserClientFilter.CLIENTID, TzSQLOperator.EQUAL, drc.ID, true);
      dbMgr.Criteria.Add(TzUserClientFilter.USERID, TzSQLOperator.EQUAL, UserID, true);
      error = dbMgr.dbSelect(out DataTable dtUsrAccess);
      if (error != TzCommandError.NONE) return error;
      if (dtUsrAccess.Rows.Count == 0)
        return TzCommandError.AccessViolation;

      using (DataSet dsTemp = TzTypesSettings.CreateDS())
      {
        TzExportSettings expSettings = new TzExportSettings();
        // A DATABASE-kind export of the source client fills dsTemp. Importing it back as DATABASE
        // creates the copy.
        expSettings.ExportKind = TzExportKind.DATABASE;
        expSettings.SystemDataState = System.Windows.Forms.CheckState.Unchecked;

        TzDataManager classDM = new TzDataManager(this);
        classDM.withValidation = false;
        classDM.clientID = drc.ID;
        error = classDM.Export(expSettings, dsTemp);
        if (error != TzCommandError.NONE) return error;
        string sourceDBName = (string)dsTemp.Tables["Client"].Rows[0]["name"];
        //build a unique name for the copy
        string clientCopyDesc = TZ_CI.GetLocalizationString(520111, "_copy");
        string targetDBName = sourceDBName + clientCopyDesc;
        //a name without the suffix first tries its copy's name unnumbered, then numbered as a copy's copy
        string copyName = sourceDBName.Contains(clientCopyDesc) ? sourceDBName : targetDBName;
        if (copyName.Contains(clientCopyDesc))
        {
          // The name is cut at the last suffix. Any number after it is read and incremented.
          // "Acme_copy" starts at 1 and "Acme_copy3" starts at 4, and both yield "Acme" as prefix.
          int index = copyName.LastIndexOf(clientCopyDesc);
          if (index > 0)
          {
            string prefix = copyName.Substring(0, index);
            int sufix = copyName == sourceDBName ? 1 : 0;
            int sufixIndex = index + clientCopyDesc.Length;
            // If the text after the suffix is not a number, TryParse sets sufix to 0.
            if (sufixIndex < copyName.Length && Int32.TryParse(copyName.Substring(sufixIndex, copyName.Length - sufixIndex), out sufix))
              sufix++;
            do
            {
              // Candidates are "prefix + suffix + number" except for a first copy that still has
              // no number. For "Acme" the candidates are "Acme_copy", then "Acme_copy1",
              // "Acme_copy2" and so on.
              targetDBName = copyName == sourceDBName || sufix > 0 ? prefix + clientCopyDesc + sufix : copyName;
              dbMgr.Table = TzTable.CLIENT;
              dbMgr.SelFlt = dbMgr.SelFlt.Empty | TzClientFilter.NAME;
              dbMgr.FrnFlt = dbMgr.FrnFlt.Empty;
              // LIKE with a trailing "%" treats a name as taken when any existing client name
              // starts with it. For example, "Acme_copy1" is skipped while "Acme_copy12" exists.
              dbMgr.Criteria.Add(TzClientFilter.NAME, TzSQLOperator.LIKE, targetDBName + "%", true);

              error = dbMgr.dbSelect(out DataTable dtCheckName);
              if (error != TzCommandError.NONE) return error;
              if (dtCheckName.Rows.Count == 0) break;
              sufix++;
            } while (sufix < Int32.MaxValue);
          }
        }
        // The copy gets the new name, and its scan, e-invoice, archive and DMS viewer flags are
        // switched off in the first UserClient row.
        dsTemp.Tables["Client"].Rows[0]["name"] = targetDBName;
        dsTemp.Tables["UserClient"].Rows[0]["useObbenixScan"] = false;
        dsTemp.Tables["UserClient"].Rows[0]["useEInvoice"] = false;
        dsTemp.Tables["UserClient"].Rows[0]["useDocuWare"] = false;
        dsTemp.Tables["UserClient"].Rows[0]["useDMSViewer"] = false;

            error = classDM.Import(TzImportKind.DATABASE, expSettings.TableFilter, dsTemp, false);
        if (error != TzCommandError.NONE) return error;

        // The source client's document folder is copied under the new name, after the import has
        // succeeded.
        OnTransactionFileManager.CopyPath(sourceDBName, targetDBName);

        dbMgr.Table = TzTable.CLIENT;
        // Creation date and client version are stamped on the client row whose ID classDM.clientID
        // holds after the import.
        dbMgr.UpdFlt = dbMgr.UpdFlt.Empty | TzClientFilter.CLIENTCREATIONDATE;
        dbMgr.UpdFlt |= TzClientFilter.CLIENTVERSION;
        dbMgr.DataRow[TzClientFilter.CLIENTVERSION].Value = TzUtils.GetFileVersion();
        dbMgr.DataRow[TzClientFilter.CLIENTCREATIONDATE].Value = DateTime.Now;
        dbMgr.Criteria.Add(TzClientFilter.ID, TzSQLOperator.EQUAL, classDM.clientID, true);
        error = dbMgr.dbUpdate();
        if (error != TzCommandError.NONE) return error;
      }
      return error;
    }

    internal TzCommandError bllSetClientPass()
    {
      TzCommandError error = TzDataManager.CheckInputValues(this, "Client", 1, "clientGUID", "passKey");
      if (error != TzCommandError.NONE) return error;

      DataTable clientTable = ds_in.Tables["Client"];
      Guid clientGUID = (Guid)clientTable.Rows[0]["clientGUID"];
      string passKey = (string)clientTable.Rows[0]["passKey"];
      // Only a non-empty key is encoded. An empty or null key is stored as given.
      if (string.IsNullOrEmpty(passKey) == false)
      {
        passKey = TzUtils.EncodePassKey(passKey);
      }

      // The current login must have a user-client entry, or the command ends with RecordNotFound.
      if (sqlHelper.FindUserClient(Login) == null)
        return TzCommandError.RecordNotFound;

      TzDataRow drc = sqlHelper.ClientCache.FindClient(clientGUID);
      if (drc == null) return TzCommandError.RecordNotFound;

      // The connection is opened through the client's DSN name from the cache rather than through
      // a database object.
      error = sqlHelper.InitSQL(null, drc[TzClientFrnFilter.DSN_NAME].StringTrimValue);
      if (error != TzCommandError.NONE) return error;
      TzDBManager dbMgr = sqlHelper.DBM;

      dbMgr.Table = TzTable.CLIENT;
      dbMgr.DataRow[TzClientFilter.CHANGEUSERID].Value = UserID;
      dbMgr.DataRow[TzClientFilter.CHANGEDATETIME].Value = DateTime.Now;
      dbMgr.DataRow[TzClientFilter.PASS].Value = passKey;
      dbMgr.UpdFlt = dbMgr.UpdFlt.Empty | TzClientFilter.CHANGEUSERID;
      dbMgr.UpdFlt |= TzClientFilter.CHANGEDATETIME;
      dbMgr.UpdFlt |= TzClientFilter.PASS;
      dbMgr.Criteria.Add(TzClientFilter.GUID, TzSQLOperator.EQUAL, clientGUID, true);
      error = dbMgr.dbUpdate();
      if (error != TzCommandError.NONE) return error;

      // The cached client row is given the same values that were written, so the cache matches the
      // database without a reload.
      drc[TzClientFilter.CHANGEUSERID].Value = dbMgr.DataRow[TzClientFilter.CHANGEUSERID].Value;
      drc[TzClientFilter.CHANGEDATETIME].Value = dbMgr.DataRow[TzClientFilter.CHANGEDATETIME].Value;
      drc[TzClientFilter.PASS].Value = dbMgr.DataRow[TzClientFilter.PASS].Value;

      return error;
    }

    internal TzCommandError bllCheckClientsArchive()
    {
      TzCommandError error = TzDataManager.CheckInputValues(this, "Client", -1, "clientID");
      if (error != TzCommandError.NONE) return error;

      DataTable dt = ds_in.Tables["Client"];

      TzDBManager dbMgr = new TzDBManager(this);
      dbMgr.Table = TzTable.USERCLIENT;
      dbMgr.SelFlt = dbMgr.SelFlt.Empty | TzUserClientFilter.CLIENTID;
      // Counts USERCLIENT rows for the given clients that have at least one archive feature on:
      // the CLIENTID match AND (scan OR e-invoice OR DMS viewer).
      dbMgr.Criteria.Add(TzUserClientFilter.CLIENTID, TzSQLOperator.IN, TableColumnToArray(dt, TzClientFilter.GUID), true);
      dbMgr.Criteria.GroupOperator(TzSQLGroupOperator.AND);
      dbMgr.Criteria.BeginGroup();
      dbMgr.Criteria.Add(TzUserClientFilter.USETOPALSCAN, TzSQLOperator.EQUAL, true, true);
      dbMgr.Criteria.GroupOperator(TzSQLGroupOperator.OR);
      dbMgr.Criteria.Add(TzUserClientFilter.USEEINVOICE, TzSQLOperator.EQUAL, true, true);
      dbMgr.Criteria.GroupOperator(TzSQLGroupOperator.OR);
      dbMgr.Criteria.Add(TzUserClientFilter.USEDMSVIEWER, TzSQLOperator.EQUAL, true, true);
      dbMgr.Criteria.EndGroup();

      int archiveIsUsed = 0;
      error = dbMgr.dbCount(out archiveIsUsed);
      if (error != TzCommandError.NONE) return error;

      // Returns a one-row Settings table whose isArchiveUsed column is true when at least one such
      // row exists.
      DataTable dtOut = ds_out.Tables.Add("Settings");
      dtOut.Columns.Add("isArchiveUsed", typeof(Boolean));
      dtOut.Rows.Add(archiveIsUsed > 0);
      return error;
    }

    #endregion

    #endregion
  }
}
