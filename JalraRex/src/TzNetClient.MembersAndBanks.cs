/*
 * Holds the per-connection state of a network client session and implements its request handlers
 * for client users, user deletion, client feature flags, banks and bank accounts. The state
 * includes synchronization events, a query queue, the login and client context, and a lock-guarded
 * SQL command. Most handlers follow one path: check the input tables in ds_in, read or write
 * through TzDBManager, TzDataManager or TzRemover, then hand results to the output dataset with
 * AddOutTable. Every handler returns a TzCommandError and stops at the first step that is not
 * None, so later steps of a multi-step operation are skipped. Handlers that need a specific
 * database first prepare sqlHelper through InitSQL, SetClientDB or FindDB.
 */
#region Using directives
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Net.Security;
using System.Threading;
using System.IO;
using System.Data;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Linq;
using IxtaVik;
using IBAN = IxtaVik.IBAN;
using System.Drawing.Imaging;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Runtime.InteropServices;
#endregion
#pragma warning disable CS1998
#pragma warning disable 168,162

namespace JalraRex
{
  #region TzNetClient
  public sealed partial class TzNetClient : INetClient, IDisposable, IQueryManager, IDBInfo, IObbenixInstanceManager, IDBInterface, IDBInfoProvider, IErrorManager
	{
		#region member variables (private)
		private readonly System.Guid id = Guid.NewGuid();
    private Guid pid = Guid.Empty;

    private AutoResetEvent processThreadSync = new AutoResetEvent(false);
    private ManualResetEvent syncThread = new ManualResetEvent(false);
		private ManualResetEvent syncAbort = new ManualResetEvent(false);
    /// <summary>
    /// Starts signaled, as does waitQueryEvent below; the other events here start unsignaled.
    /// </summary>
    private ManualResetEvent syncWork = new ManualResetEvent(true);
    private ManualResetEvent waitQueryEvent = new ManualResetEvent(true);

    private ManualResetEvent workEvent = new ManualResetEvent(false);
    private ManualResetEvent breakEvent = new ManualResetEvent(false);
    private ManualResetEvent resetEvent = new ManualResetEvent(false);
    private object resetEventSync = new object();
    private object breakEventSync = new object();
    private ManualResetEvent sendEvent = new ManualResetEvent(false);
    private AutoResetEvent sendingEvent = new AutoResetEvent(false);
    private ManualResetEvent verifyEvent = new ManualResetEvent(false);
    private ManualResetEvent allowAbortEvent = new ManualResetEvent(false);

    private TzQueryQueue queryQueue = new TzQueryQueue();
		private object syncAbortObj = new object();
    private object syncSqlCmd = new object();

    /// <summary>
    /// Every read and write takes the syncSqlCmd lock, so threads sharing this session always see a
    /// whole command reference.
    /// </summary>
    private SqlCommand sqlCmd
    {
      get
      {
        lock (syncSqlCmd)
        {
          return _sqlCmd;
        }
      }
      set
      {
        lock (syncSqlCmd)
        {
          _sqlCmd = value;
        }
      }
    }

    private DataSet _dsIn = new DataSet();
    private DataSet _dsOut = new DataSet();
    private object queueMethodsSync = new object();
    private System.Collections.Queue queueMethods = new System.Collections.Queue();
    private TzVersion loginVersion = new TzVersion();
    private DateTime lastTimeStamp = DateTime.MinValue;
    private DateTime loginTime = DateTime.MinValue;
    private CmdInfo cmdInfo = new CmdInfo();

    private byte queryVersion = TzQuery.QUERY_VERSION;
    private bool queryUseCompression = TzQuery.WithCompression;

    /// <summary>
    /// These identifiers start at -1 and the GUIDs start empty until a login or client selection
    /// sets them.
    /// </summary>
    private int userID = -1;
    private int clientID = -1;
    private Guid clientGUID = Guid.Empty;
    private int clientID_Save = -1;
    private Guid clientGUID_Save = Guid.Empty;
    private int fiscalYearID = -1;
    private int vatPeriodID = -1;
    private int locLanguageID = -1;
    private string login = String.Empty;
    private string userName = String.Empty;
    private string installationCode = String.Empty;
    public string AppID { get; set; } = "OBBENIX Client";

    private bool isAutoSetContraAccount = true;
    private bool allowKick = true;
    private int prePreviousFiscalYearID = -1;
    private int previousFiscalYearID = -1;
    private int nextFiscalYearID = -1;

    private string dbBackupRestorePath = TzTypesSettings.ObbenixBackupPath;

		TzQuery m_query = new TzQuery();
    TzDataRow clientRow = new TzClientDataRow();
    List<TzNetClient> asyncNetClients = new List<TzNetClient>();
    internal TzCommandAttribute commandInfo = TzAttributProvider.GetCommandAttribute(TzCommand.DoNothing);
    internal int repLanguageID = -1;
    private object syncClose = new object();
    private List<string> cacheInstances = new List<string>();
		#endregion

		#region properties (public)
    internal int BulkInsertLimit { get; private set; }

    internal List<TzNetClient> AsyncNetClients
    {
      get
      {
        return asyncNetClients;
      }
    }

    internal TzServer Server2
    {
      get
      {
        return server2;
      }
    }

    internal Guid ClientGUID
    {
      get
      {
        return clientGUID;
      }
    }

    internal ObbenixInstance InstanceSettings
    {
      get
      {
        return instanceSettings;
      }
    }

    internal string Login
    {
      get
      {
        return login;
      }
    }

    internal bool IsAborted
    {
      get
      {
        return isAborted;
      }
    }

    internal bool CanSaveConfigs { get; set; }

    #region INetClient Members

    public INetClient TZ_CI => this;
	
	  public bool IsRunning
    {
      get { return running; }
    }

    /// <summary>
    /// Returns the TLS stream when isSSL is set and the raw network stream otherwise, so callers
    /// can read and write without checking the transport.
    /// </summary>
    private Stream NetStream
    {
      get
      {
        if (isSSL)
        {
          return sslStream;
        }
        else
        {
          return networkStream;
        }
      }
    }

    internal TcpClient TcpClient => tcpClient;
    #endregion
    #endregion

    #region constructor
    /// <summary>
    /// Stores the server in both server and server2 (Server2 exposes the second) before Init runs,
    /// so Init can already use the server and the socket.
    /// </summary>
    public TzNetClient(TzServer server, TcpClient tcpClient)
    {
      this.server = server;
      this.server2 = server;
      this.tcpClient = tcpClient;
			Init();
    }
    #endregion

    #region member methods (private)

    #region client users
    /// <summary>
    /// Runs in two steps: it collects the distinct user IDs linked to clientID, then loads the
    /// login and ID of the active users among them. dtUser stays null if the first query fails.
    /// </summary>
    internal TzCommandError GetClientUsers(TzNetClient TZ_CI, int clientID, out DataTable dtUser)
    {
      TzDBManager DBM = new TzDBManager(TZ_CI);
      dtUser = null;

      //Get User Clients
      TzDataTable dtUserClient = null;
      DBM.Table = TzTable.UserClient;
      DBM.SelFlt = DBM.SelFlt.Empty | TzUserClientFilter.UserFID;
      DBM.Criteria.Add(TzUserClientFilter.ClientFID, TzSQLOperator.Equal, clientID);
      err = DBM.dbSelect(out dtUserClient);
      if (err != TzCommandError.None)
      {
        return err;
      }

      List<int> user = new List<int>();
      // Removes duplicates, so link rows with UserFID 3, 5 and 3 give the list [3, 5] for the IN
      // criterion.
      foreach (TzDataRow row in dtUserClient.Rows)
      {
        if (!user.Contains(row[TzUserClientFilter.UserFID].IntValue))
        {
          user.Add(row[TzUserClientFilter.UserFID].IntValue);
        }
      }

      //Get Users
      DBM.Table = TzTable.User;
      DBM.SelFlt = DBM.SelFlt.Empty | TzUserAccountFilter.Login |
        TzUserAccountFilter.ID;
      DBM.Criteria.Add(TzUserAccountFilter.IsInactive, TzSQLOperator.Equal, false);
      DBM.Criteria.Add(TzUserAccountFilter.ID, TzSQLOperator.In, user);
      err = DBM.dbSelect(out dtUser);
      if (err != TzCommandError.None)
      {
        return err;
      }
      return TzCommandError.None;
    }
    #endregion

    #region user
    /// <summary>
    /// Deletes the account in the database chosen by user.dbID: first the user row, then its client
    /// and fiscal-year links, then dependent data through TzRemover. If autoDeleteUser is set, it
    /// finally drops the login through sqlHelper. A failing step returns at once and leaves the
    /// later deletions undone.
    /// </summary>
    internal TzCommandError DeleteUserAccount(MasterDB.UserAccount user, bool autoDeleteUser = true)
    {
      ObbenixDB obbenixDB = InstanceSettings.DBSettings[user.dbID];
      if ((err = sqlHelper.InitSQL(obbenixDB, null, true, true, false, false)) != TzCommandError.None)
        return err;
      TzDBManager DBM = sqlHelper.DBM;

      DBM.Table = TzTable.User;
      DBM.Criteria.Add(TzUserAccountFilter.ID, TzSQLOperator.Equal, user.userID);
      if ((err = DBM.dbDelete()) != TzCommandError.None)
      {
        return err;
      }

      DBM.Table = TzTable.UserClient;
      DBM.Criteria.Add(TzUserClientFilter.UserFID, TzSQLOperator.Equal, user.userID);
      if ((err = DBM.dbDelete()) != TzCommandError.None)
      {
        return err;
      }

      DBM.Table = TzTable.UserFiscalYear;
      DBM.Criteria.Add(TzUserFiscalYearFilter.UserFID, TzSQLOperator.Equal, user.userID);
      if ((err = DBM.dbDelete()) != TzCommandError.None)
      {
        return err;
      }

      // The remover works from the user's row exported as a table and writes its results into
      // ds_out.
      TzRemover r = new TzRemover(user.Row.ExportToDataTable());

      if ((err = r.Remove(this, ds_out)) != TzCommandError.None)
      {
        return err;
      }

      if (autoDeleteUser)
        sqlHelper.DeleteUser(user.login, user.dbID);
      return err;
    }
    #endregion

    #region Client Features
    /// <summary>
    /// Makes the four feature flags agree across every cached user-client row of one client and
    /// license, where the license name is matched without regard to case. A flag that is true on
    /// any row is set to true on all of them. If no row has a flag set, or there are no rows,
    /// nothing is written.
    /// </summary>
    internal TzCommandError CheckClientFeatures(string licenseName, TzSQLHelper sqlHelper, Guid clientGUID)
    {
      TzCommandError err = TzCommandError.None;

      List<TzDataRow> userClients = sqlHelper.UserClientCache.UserClients
        .Where(x =>
          x[TzUserClientFrnFilter.ClientGuid].GuidValue == clientGUID &&
          x[TzUserClientFrnFilter.licenseName].StringTrimValue.EqualNoCase(licenseName)).ToList();

      TzFilter filter = TzFilter.EmptyFilter;
      // Builds the union of set flags. For example, if row A has Compenserate and row B has
      // UseControlCenter, the filter holds both and both rows get both.
      foreach (TzDataRow userClient in userClients)
      {
        if (userClient[TzUserClientFilter.Compenserate].BooleanValue)
          filter |= TzUserClientFilter.Compenserate;
        if (userClient[TzUserClientFilter.IsNotValueDay].BooleanValue)
          filter |= TzUserClientFilter.IsNotValueDay;
        if (userClient[TzUserClientFilter.UseControlCenter].BooleanValue)
          filter |= TzUserClientFilter.UseControlCenter;
        if (userClient[TzUserClientFilter.ConvertOrigAmountTo1StRepCurr].BooleanValue)
          filter |= TzUserClientFilter.ConvertOrigAmountTo1StRepCurr;
      }

      if (filter.Count == 0)
        return TzCommandError.None;

      // Updates the cached row objects too, not only the database, so they match what the update
      // writes.
      foreach (TzDataRow userClient in userClients)
      {
        foreach (Enum fil in filter)
        {
          userClient[fil].Value = true;
        }
      }


      TzDBManager dbm = sqlHelper.DBM;
      dbm.Table = TzTable.UserClient;
      // Turns off the license check and lets the manager set the database ID itself for this
      // internal update.
      dbm.CheckLicense = false;
      dbm.AutoSetDBID = true;
      foreach (Enum fil in filter)
      {
        dbm.DataRow[fil].Value = true;
      }
      dbm.SelFlt = dbm.SelFlt.All;
      dbm.FrnFlt = dbm.FrnFlt.All;
      // UpdFlt limits the UPDATE to the flag columns in the union, and the IN criterion limits it
      // to the matched row IDs.
      dbm.UpdFlt = filter;
      dbm.Criteria.Add(TzUserClientFilter.ID, TzSQLOperator.In, userClients.Select(x => x.ID).ToArray());
      err = dbm.dbUpdate(out TzDataTable dtUserClientUpdate);
      if (err != TzCommandError.None)
        return err;

      // A count mismatch is only logged. The cache is still refreshed from the rows the update
      // returned.
      if (dtUserClientUpdate.Rows.Count != userClients.Count)
        TzServer.LogMessage("TzNetClient.CheckClientFeatures", $"Updated rows count not equal to count. Database: '{sqlHelper.DBID}'");

      sqlHelper.UserClientCache.Refresh(dtUserClientUpdate);

      return err;
    }
    #endregion

    #region Banks
    /// <summary>
    /// Lists the banks of the current ClientID. The Banks data view adds its own settings to the
    /// manager through FillDBManager and then fills the table.
    /// </summary>
    internal TzCommandError bllGetBanks()
    {
      TzCommandError err = TzCommandError.None;

      TzDBManager DBM = new TzDBManager(this, TzTable.Bank);
      DBM.Criteria.Add(TzBankFilter.ClientFID, TzSQLOperator.Equal, this.ClientID);

      TzDBDataViewManager lvm = null;
      err = TzDBDataViewManager.GetInstance(this, TzDataViewEnum.Banks, ref lvm);
      if (err != TzCommandError.None) return err;
      lvm.FillDBManager(DBM);
      DataTable dt = null;
      err = lvm.FillDBTable(DBM, ref dt);
      if (err != TzCommandError.None) return err;
      this.AddOutTable(dt);
      return err;
    }

    /// <summary>
    /// Expects a "Client" input table with one row holding a Guid column clientGUID. If no database
    /// is known for that GUID, it returns None and adds no output table.
    /// </summary>
    internal TzCommandError bllGetBanksByClientID()
    {
      TzCommandError err = CheckOnInputValues(TZ_CI.ds_in, "Client", 1,
        new object[] { "clientGUID", "System.Guid" });
      if (err != TzCommandError.None) return err;

      Guid clientGuid = (Guid)TZ_CI.ds_in.Tables["Client"].Rows[0]["clientGuid"];

      if (sqlHelper.FindDB(clientGuid) == null)
        return TzCommandError.None;
      err = sqlHelper.InitSQL(null, null, true, true, false, false);
      if (err != TzCommandError.None) return err;

      TzDBManager DBM = new TzDBManager(this, TzTable.Bank);
      
      // Selects every bank column except the client foreign key and the ID column.
      DBM.SelFlt = DBM.SelFlt.All ^ TzBankFilter.ClientFID ^ TzBankFilter.IDFilter;
      DBM.Criteria.Add(TzBankFilter.ClientFID, TzSQLOperator.Equal, sqlHelper.ClientCache.FindClient(clientGuid).ID);

      DataTable dt = null;
      err = DBM.dbSelect(out dt);
      if (err != TzCommandError.None) return err;
      this.AddOutTable(dt);

      return err;
    }

    /// <summary>
    /// Saves one bank row, which must carry every bank column except ClientFID. It imports the row
    /// through TzDataManager and sends the row back as the output table.
    /// </summary>
    internal TzCommandError bllSaveBank()
    {
      TzCommandError err = TzCommandError.None;

      TzDataManager DM = new TzDataManager(this, true);

      TzTable table = TzTable.Bank;
      err = TzDataManager.CheckInputValues(this, table, 1,
        new TzFilter(typeof(TzBankFilter)).All ^ TzBankFilter.ClientFID);

      if (err != TzCommandError.None) return err;

      TzDataRow row = new TzDataRow(GetDataTableIn(table).Rows[0]);

      err = DM.ImportLocalRow(row);
      if (err != TzCommandError.None) return err;

      this.AddOutTable(row.ExportToDataTable());

      return err;
    }

    /// <summary>
    /// Only the bank ID column is required. TzRemover deletes the given rows and writes its results
    /// into ds_out.
    /// </summary>
    internal TzCommandError bllDeleteBank()
    {
      TzCommandError err = TzCommandError.None;
      TzTable table = TzTable.Bank;
      string tablename = TzTableProvider.Instance.GetTableName(table);
      err = TzDataManager.CheckInputValues(this, table, -1,
        TzFilter.EmptyFilter |
        TzBankFilter.IDFilter);
      if (err != TzCommandError.None) return err;

      DataTable dtBank = GetDataTableIn(table);

      err = new TzRemover(dtBank).Remove(this, ds_out);
      if (err != TzCommandError.None) return err;
      // A copy of the input table is returned, so the output table does not share the input
      // DataTable.
      this.AddOutTable(dtBank.Copy());

      return err;
    }

    /// <summary>
    /// Synchronizes an uploaded bank file into each client listed in the input "Client" table. For
    /// every GUID it finds the database and client ID, switches sqlHelper to that client database,
    /// and runs a TzBankSynchronizer on the same bank table. A failure stops the loop, and clients
    /// already processed stay synchronized.
    /// </summary>
    internal TzCommandError bllSynchronizeBankFile()
    {
      TzCommandError err = TzCommandError.None;
      err = TzDataManager.CheckInputValues(this, TzTable.Client, -1,
        TzFilter.EmptyFilter |
        TzClientFilter.GUIDFilter);
      if (err != TzCommandError.None) return err;

      DataTable dtBankFile;
      err = TzBankSynchronizationTable.GetBankTable(ds_in, out dtBankFile);
      if (err != TzCommandError.None)
        return err;

      foreach (DataRow row in ds_in.Tables["Client"].Rows)
      {
        sqlHelper.FindDB((Guid)row["GUID"], out int clientID, false);
        sqlHelper.SetClientDB((Guid)row["GUID"]);
        TzDataRow client = new TzDataRow(row);
        client.ID = clientID;

        TzBankSynchronizer synchronizer = new TzBankSynchronizer(this, dtBankFile);
        err = synchronizer.Synchronize(client.PKey.IntValue);
        if (err != TzCommandError.None)
          return err;
      }

      return err;
    }
    #endregion

    #region Bank Accounts
    /// <summary>
    /// Lists the current client's bank accounts through the BankAccount data view. It adds the
    /// cash-account flag from the account type and passes language and fiscal year as parameters.
    /// </summary>
    internal TzCommandError bllGetBankAccounts()
    {
      TzCommandError err = TzCommandError.None;

      TzDBManager DBM = new TzDBManager(this, TzTable.BankAccount);
      DBM.FrnFlt = DBM.FrnFlt.Empty |
        TzBankAccountFrnFilter.AccountTypeIsCashAccount;
      DBM.Criteria.Add(TzBankAccountFilter.ClientFID, TzSQLOperator.Equal, this.ClientID);
      DBM.SetParam(TzFieldParam.LanguageID, LocLanguageID);
      DBM.SetParam(TzFieldParam.FiscalYearID, FiscalYearID);

      TzDBDataViewManager lvm = null;
      err = TzDBDataViewManager.GetInstance(this, TzDataViewEnum.BankAccount, ref lvm);
      if (err != TzCommandError.None) return err;      lvm.FillDBManager(DBM);
      DataTable dt = null;
      err = lvm.FillDBTable(DBM, ref dt);
      if (err != TzCommandError.None) return err;

      this.AddOutTable(dt);
      return err;
    }

    /// <summary>
    /// Saves one bank account and returns the stored row as read back from the database. Before
    /// importing, a non-empty ElectronicCno is normalized and, when new or changed, checked as an
    /// IBAN to fill the bank and account number. After importing, bllCheckIsInactiveBankAccount
    /// runs for the saved ID.
    /// </summary>
    internal TzCommandError bllSaveBankAccount()
    {
      TzCommandError err = TzCommandError.None;

      TzDataManager DM = new TzDataManager(this, true);

      TzTable table = TzTable.BankAccount;
      err = TzDataManager.CheckInputValues(this, table, 1,
        new TzFilter(typeof(TzBankAccountFilter)).All ^ TzBankAccountFilter.ClientFID);
      if (err != TzCommandError.None) return err;

      TzDataRow r = new TzDataRow(GetDataTableIn(table).Rows[0]);
      TzDBManager DBM = new TzDBManager(this);
      bool isCheckDuplicate = false;

      // Normalization upper-cases the text and removes all whitespace, for example "ch93 0076
      // 2011" becomes "CH9300762011".
      if (r[TzBankAccountFilter.ElectronicCno].StringTrimValue != String.Empty)
      {
        string eCno = r[TzBankAccountFilter.ElectronicCno].StringTrimValue.ToUpper();
        eCno = System.Text.RegularExpressions.Regex.Replace(eCno, @"\s", "");
        r[TzBankAccountFilter.ElectronicCno].Value = eCno;
        isCheckDuplicate = true;
      }

      // For an existing account (ID not -1), the IBAN is checked again only if the stored value
      // differs from the normalized input. A missing stored row skips the check. New accounts are
      // always checked.
      if (isCheckDuplicate && r.ID != -1)
      {
        TzDataTable DBDT = null;
        DBM.Table = TzTable.BankAccount;
        DBM.SelFlt = DBM.SelFlt.All;
        DBM.Criteria.Add(TzBankAccountFilter.IDFilter, TzSQLOperator.Equal, r.ID);
        err = DBM.dbSelect(out DBDT);
        if (err != TzCommandError.None) return err;

        isCheckDuplicate = DBDT.Rows.Count > 0 ? DBDT.Rows[0][TzBankAccountFilter.ElectronicCno].StringTrimValue != r[TzBankAccountFilter.ElectronicCno].StringTrimValue : false;
      }

      if (isCheckDuplicate)
      {
        IBAN.IBANNumber IBAN;
        int bankFID;

        err = bllGetIbanInfo(r[TzBankAccountFilter.ElectronicCno].StringTrimValue, out IBAN, out bankFID);
        if (err != TzCommandError.None) return err;

        // A value that fails IBAN validation is cleared rather than rejected, and the save goes
        // on.
        if (!IBAN.IsCorrect)
          r[TzBankAccountFilter.ElectronicCno].Value = string.Empty;

        // The bank is filled in only when a matching bank exists. A typed-in account number is
        // kept, and the IBAN's number is used only when the field is blank.
        if (IBAN.IsCorrect && bankFID != -1)
        {
          r[TzBankAccountFilter.BankFID].Value = bankFID;
          if (r[TzBankAccountFilter.AccountNumber].StringTrimValue == String.Empty)
            r[TzBankAccountFilter.AccountNumber].Value = IBAN.AccountNumber;
        }
      }

      err = DM.ImportLocalRow(r);
      if (err != TzCommandError.None) return err;

      err = bllCheckIsInactiveBankAccount(r.ID);
      if (err != TzCommandError.None) return err;

      TzDataTable outBA = null;
      DBM.Table = TzTable.BankAccount;
      DBM.SelFlt = DBM.SelFlt.All;
      DBM.Criteria.Add(TzBankAccountFilter.IDFilter, TzSQLOperator.Equal, r.ID);
      err = DBM.dbSelect(out outBA);
      if (err != TzCommandError.None)
      {
        return err;
      }
      else
      {
        this.AddOutTable(outBA);
      }

      return err;
    }

    /// <summary>
    /// Same flow as bllDeleteBank, for bank accounts: only the ID column is required, and a copy of
    /// the input table is returned.
    /// </summary>
    internal TzCommandError bllDeleteBankAccount()
    {
      TzCommandError err = TzCommandError.None;
      TzTable table = TzTable.BankAccount;
      string tablename = TzTableProvider.Instance.GetTableName(table);
      err = TzDataManager.CheckInputValues(this, table, -1,
        TzFilter.EmptyFilter |
        TzBankAccountFilter.IDFilter);
      if (err != TzCommandError.None) return err;

      DataTable dt = GetDataTableIn(table);

      err = new TzRemover(dt).Remove(this, ds_out);
      if (err != TzCommandError.None) return err;
      this.AddOutTable(dt.Copy());

      return err;
    }

    /// <summary>
    /// Loads the current client's bank accounts with all columns and foreign columns, ordered by
    /// Code, into dtBankAccount.
    /// </summary>
    internal TzCommandError bllGetBankAccountTable(bool isInactive, List<int> linkedBA, ref DataTable dtBankAccount)
    {
      TzCommandError err = TzCommandError.None;

      TzDBManager dbm = new TzDBManager(this);
      dbm.Table = TzTable.BankAccount;
      dbm.SelFlt = dbm.SelFlt.All;
      dbm.FrnFlt = dbm.FrnFlt.All;
      dbm.Criteria.Add(TzBankAccountFilter.ClientFID, TzSQLOperator.Equal, this.ClientID);
      dbm.Order.Add(TzBankAccountFilter.Code);

      dbm.SetParam(TzFieldParam.LanguageID, LocLanguageID);
      dbm.SetParam(TzFieldParam.FiscalYearID, FiscalYearID);

      // When isInactive is true, the rows are limited to (IsInactive = false OR ID IN linkedBA).
      // With linkedBA null, only active accounts remain. The group is closed and the operator is
      // reset to And for any later criteria.
      if (isInactive)
      {
        dbm.Criteria.BeginGroup();
        dbm.Criteria.Add(TzBankAccountFilter.IsInactive, TzSQLOperator.Equal, false);

        if (linkedBA != null)
        {
          dbm.Criteria.GroupOperator(TzSQLGroupOperator.Or);
          dbm.Criteria.Add(TzBankAccountFilter.IDFilter, TzSQLOperator.In, linkedBA);
        }

        dbm.Criteria.EndGroup();
        dbm.Criteria.GroupOperator(TzSQLGroupOperator.And);
      }
      err = dbm.dbSelect(out dtBankAccount);
      if (err != TzCommandError.None)
        return err;

      // Masks accounts marked unknown for users without ReadCondidential access to bank accounts:
      // IsUnknown stays true and AccountGroupNo becomes 0. For all other rows IsUnknown is set to
      // false, so the flag only survives where the mask applies.
      foreach (DataRow row in dtBankAccount.Rows)
      {
        TzDataRow r = new TzDataRow(row);
        if (r[TzBankAccountFrnFilter.IsUnknown].BooleanValue && !Access(TzAccessArea.BankAccount, TzAccessMethod.ReadCondidential))
        {
          r[TzBankAccountFrnFilter.IsUnknown].Value = true;
          r[TzBankAccountFrnFilter.AccountGroupNo].Value = 0;
        }
        else
        {
          r[TzBankAccountFrnFilter.IsUnknown].Value = false;
        }

        // The changes are made on a TzDataRow wrapper, so they must be exported back into the
        // DataTable row to take effect.
        r.ExportToDataRow(row);
      }
      return TzCommandError.None;
    }


    /// <summary>
    /// Does nothing for ID -1. Otherwise it reloads the account and expects a row to exist. If the
    /// account is inactive, it removes only its LinkedJournal and LinkedGroup entries, without the
    /// account row itself.
    /// </summary>
    internal TzCommandError bllCheckIsInactiveBankAccount(int bankAccountID)
    {
      TzCommandError err = TzCommandError.None;
      if (bankAccountID != -1)
      {
        TzDBManager DBM = new TzDBManager(this);
        TzDataTable outBA = null;
        DBM.Table = TzTable.BankAccount;
        DBM.SelFlt = DBM.SelFlt.All;
        DBM.Criteria.Add(TzBankAccountFilter.IDFilter, TzSQLOperator.Equal, bankAccountID);
        err = DBM.dbSelect(out outBA);

        if (err != TzCommandError.None)
        {
          return err;
        }

        if (outBA.Rows[0][TzBankAccountFilter.IsInactive].BooleanValue)
        {
          List<Enum> tableList = new List<Enum>();
          tableList.Add(TzTable.LinkedJournal);
          tableList.Add(TzTable.LinkedGroup);
          TzRemover r = new TzRemover(outBA.Export(), tableList) { ShowTopItem = false };

          err = r.Remove(this, ds_out);
          if (err != TzCommandError.None)
          {
            return err;
          }
        }
      }
      return TzCommandError.None;
    }

    /// <summary>
    /// Checks one ElectronicCno without saving anything. It returns an "IbanResult" table with one
    /// row: isCorrect, the account number parsed from the IBAN, and bankFID, which is -1 when the
    /// IBAN is invalid or no bank matches.
    /// </summary>
    internal TzCommandError bllProcessIBAN()
    {
      TzTable tableIn = TzTable.BankAccount;
      TzCommandError err = TzDataManager.CheckInputValues(this, tableIn, 1,
        new TzFilter(typeof(TzBankAccountFilter)).Empty |
        TzBankAccountFilter.ElectronicCno);
      if (err != TzCommandError.None) return err;

      TzDataRow r = new TzDataRow(GetDataTableIn(tableIn).Rows[0]);
      string ibanString = r[TzBankAccountFilter.ElectronicCno].StringTrimValue;
      IBAN.IBANNumber IBAN;
      int bankFID;
      err = bllGetIbanInfo(ibanString, out IBAN, out bankFID);
      if (err != TzCommandError.None) return err;

      DataTable IBANResult = new DataTable("IbanResult");
      IBANResult.Columns.Add("isCorrect", typeof(bool));
      IBANResult.Columns.Add("accountNumber", typeof(string));
      IBANResult.Columns.Add("bankFID", typeof(int));
      IBANResult.Rows.Add(IBANResult.NewRow());
      IBANResult.Rows[0]["isCorrect"] = IBAN.IsCorrect;
      IBANResult.Rows[0]["accountNumber"] = IBAN.AccountNumber;
      IBANResult.Rows[0]["bankFID"] = bankFID;

      AddOutTable(IBANResult);

      return TzCommandError.None;
    }

    /// <summary>
    /// Parses the IBAN and sets bankFID to -1. Only for a valid IBAN does it look up a bank of the
    /// current client with the same clearing number and country code, and then takes the first
    /// match's ID. An invalid IBAN still returns None, so callers must read IsCorrect.
    /// </summary>
    private TzCommandError bllGetIbanInfo(string ibanString, out IBAN.IBANNumber ibanNumber, out int bankFID)
    {
      ibanNumber = new IBAN.IBANNumber(ibanString);
      bankFID = -1;

      if (ibanNumber.IsCorrect)
      {
        TzDataTable banks = null;
        TzDBManager bankManager = new TzDBManager(this);
        bankManager.Table = TzTable.Bank;
        bankManager.SelFlt = bankManager.SelFlt.All;
        bankManager.Criteria.Add(TzBankFilter.ClientFID, TzSQLOperator.Equal, ClientID);
        bankManager.Criteria.Add(TzBankFilter.ClearingNumber, TzSQLOperator.Equal, ibanNumber.ClearingNumber);
        bankManager.Criteria.Add(TzBankFrnFilter.CountryCode, TzSQLOperator.Equal, ibanNumber.CountryCode);

        TzCommandError err = bankManager.dbSelect(out banks);
        if (err != TzCommandError.None) return err;

        if (banks.Rows.Count > 0)
          bankFID = banks.Rows[0].ID;
      }

      return TzCommandError.None;
    }
    #endregion

    #endregion



  }
  #endregion
}
#pragma warning restore 168,162
#pragma warning restore CS1998
