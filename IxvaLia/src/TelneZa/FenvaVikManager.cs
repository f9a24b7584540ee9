/*
 * Keeps one logged-in accounting session per session GUID and exposes it as typed calls that move
 * data between the NorteNix models and the FenvaVikAPI rows. Connect logs a RestClientManager in,
 * keeps the password in a read-only SecureString and registers the instance in a static
 * dictionary. GetFenvaVikManager finds it there again and pushes back its idle timer; when the
 * timer fires, Clean removes the entry, logs out and disposes the client. Almost every other
 * member calls one load, save or delete method on that client, turns any result other than Success
 * into a FenvaVikAPIException, and maps the client's rows through the AutoMapper profile set up in
 * the static constructor. Calls that reload the chart of accounts and then read it back take
 * syncRoot, while syncTimer guards the timer and the disposing flag.
 */
using System;
using System.Net;
using System.Security;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using System.Collections.Concurrent;
using AutoMapper;
using IxtaVik;
using NorteNix.Models;
using FenvaVikAPI.DataView;
using IxvaLia.TelneZa.Helpers;
using Newtonsoft.Json;

namespace IxvaLia.TelneZa
{
    /// <summary>
    /// Each instance holds at most one RestClientManager at a time. Every member that reaches
    /// _manager needs Connect to have been called and no Disconnect since, because a null _manager
    /// makes those calls throw NullReferenceException.
    /// </summary>
    public class FenvaVikManager : IDisposable
    {
        /// <summary>
        /// Taken by the methods that load the chart of accounts, or build statements from it, and
        /// then read _manager.COAs or _manager.Accounts. This way two threads sharing this instance
        /// can't reload the tree between another thread's load and its read.
        /// </summary>
        internal readonly object syncRoot = new object();

        /// <summary>
        /// Registry of live sessions keyed by the string form of SessionID. An entry is added by
        /// Connect and taken out by RemoveFenvaVikManager, which Clean and Dispose both call.
        /// </summary>
        private static ConcurrentDictionary<string, FenvaVikManager> _fenvaVikManagers = new ConcurrentDictionary<string, FenvaVikManager>();
        /// <summary>
        /// Idle limit for sessions without KeepAlive: 30 minutes, or 1,800,000 ms. It is used as
        /// both the first delay and the period of the timer.
        /// </summary>
        private static int CleanDelay = (int)TimeSpan.FromMinutes(30).TotalMilliseconds;
        /// <summary>
        /// Starts as a fresh random GUID for each instance; the SessionID setter can replace it.
        /// </summary>
        private Guid _sessionID = Guid.NewGuid();

        /// <summary>
        /// Client that performs the server calls. It is created on the first Connect, reused on
        /// later ones, and set to null by Disconnect.
        /// </summary>
        private RestClientManager _manager;
        /// <summary>
        /// Password of the last successful login, kept so TryReconnect can log in again; it is made
        /// read-only once filled.
        /// </summary>
        private SecureString _password;
        /// <summary>
        /// Idle timer, created lazily by LastActivity, whose callback is Clean. It is only touched
        /// while syncTimer is held.
        /// </summary>
        private TimerEx _timer;
        /// <summary>
        /// Lock for _timer and _isDisposing. Clean takes it with TryEnter, so the callback never
        /// waits for a caller that is refreshing or stopping the timer.
        /// </summary>
        internal readonly object syncTimer = new object();
        /// <summary>
        /// Set by Dispose and never cleared. Afterwards LastActivity refuses to restart the timer,
        /// and registry lookups for this instance return null.
        /// </summary>
        private bool _isDisposing;

        static FenvaVikManager()
        {
            // AutoMapper's static Mapper is configured once, when this type is first used. Every
            // Mapper.Map call in the class depends on the maps from TelneZaMapperProfile.
            Mapper.Initialize(cfg =>
            {
                cfg.AddProfile<TelneZaMapperProfile>();
            });
        }

        /// <summary>
        /// Registers a manager under its current SessionID and starts or refreshes its idle timer.
        /// If a different instance already holds that ID, the old one is disposed first: its
        /// Dispose removes the key itself, and the indexer assignment then adds the new instance
        /// back. Registering the same instance again only refreshes its timer.
        /// </summary>
        private static void AddFenvaVikManager(FenvaVikManager manager)
        {
            string sessionGuid = manager.SessionID;
            if (_fenvaVikManagers.ContainsKey(sessionGuid))
            {
                FenvaVikManager mm = _fenvaVikManagers[sessionGuid];
                if (mm != manager)
                {
                    mm.Dispose();
                    _fenvaVikManagers[sessionGuid] = manager;
                }
            }
            else
                _fenvaVikManagers.TryAdd(sessionGuid, manager);
            // Called even when the instance was already registered, so a reconnect also counts as
            // activity.
            manager.LastActivity();
        }

        /// <summary>
        /// Counts every registered session, including idle ones whose timer has not fired yet.
        /// </summary>
        public static int ActiveManagersCount
        {
            get { return _fenvaVikManagers.Count; }
        }

        /// <summary>
        /// Returns the registered manager for a session ID and counts the lookup as activity. A
        /// null or empty ID, an unknown ID, or an instance whose Dispose has begun all give null.
        /// For a session without KeepAlive, each successful lookup hands the 30-minute delay to its
        /// timer again.
        /// </summary>
        public static FenvaVikManager GetFenvaVikManager(string SessionID)
        {
            if (string.IsNullOrEmpty(SessionID))
                return null;

            FenvaVikManager manager;
            if (_fenvaVikManagers.TryGetValue(SessionID, out manager))
            {
                if (!manager.LastActivity())
                    return null;

                return manager;
            }
            
            return null;
        }

        /// <summary>
        /// Takes the entry out of the registry before disconnecting, so later lookups miss it even
        /// while the logout is still running. An unknown ID does nothing. It does not set
        /// _isDisposing, so the removed instance can be connected and registered again.
        /// </summary>
        public static void RemoveFenvaVikManager(string SessionID)
        {
            FenvaVikManager obbenixSrvMng;
            if (_fenvaVikManagers.TryRemove(SessionID, out obbenixSrvMng))
            {
                if (obbenixSrvMng != null)
                {
                    obbenixSrvMng.Disconnect();
                    obbenixSrvMng = null;
                    TzUtils.ClearMemory();
                }
            }
        }

        /// <summary>
        /// Registry key in Guid.ToString() form. The setter goes through Guid.Parse, so a string
        /// that is not a GUID throws FormatException. Connect reads the key when it registers the
        /// instance, so a new value must be set before Connect; Clean and Dispose remove by
        /// whatever value it holds then.
        /// </summary>
        public string SessionID
        {
            get { return _sessionID.ToString(); }
            set { _sessionID = Guid.Parse(value); }
        }

        /// <summary>
        /// True only while a client exists and reports itself logged in; false before the first
        /// Connect and after Disconnect.
        /// </summary>
        public bool Connected
        {
            get { return _manager != null && _manager.IsLogined; }
        }

        /// <summary>
        /// Picks the timer period when the timer is created: the token expiration setting when
        /// true, CleanDelay when false. Connect overwrites it from its keepAlive argument.
        /// </summary>
        public bool KeepAlive { get; set; }

        public FenvaVikManager()
        {
            this.KeepAlive = false;
        }

        /// <summary>
        /// Refreshes the idle timer and reports whether the instance may still be used; once
        /// Dispose has started it returns false without touching the timer. The first call creates
        /// the timer with the period KeepAlive selects. Later calls pass CleanDelay to the timer
        /// again only when KeepAlive is false, so a KeepAlive timer keeps the schedule it was
        /// created with. A timer created while KeepAlive was false is not replaced if KeepAlive
        /// later turns true; from then on it is simply no longer reset.
        /// </summary>
        private bool LastActivity()
        {
            lock (syncTimer)
            {
                if (_isDisposing)
                    return false;

                if (_timer == null)
                {
                    if (KeepAlive)
                        _timer = new TimerEx(Clean, GlobalSettings.TokenExpirationMilliSeconds, GlobalSettings.TokenExpirationMilliSeconds);
                    else
                        _timer = new TimerEx(Clean, CleanDelay, CleanDelay);
                }
                else if (!KeepAlive)
                {
                    _timer.Change(CleanDelay, CleanDelay);
                }

                return true;
            }
        }

        /// <summary>
        /// Timer callback that ends an idle session by removing it from the registry, which also
        /// disconnects it.
        /// </summary>
        private void Clean(object state)
        {
            try
            {
                // If syncTimer is held by LastActivity, Disconnect or another tick, this tick is
                // skipped instead of waiting. Otherwise the removal below reaches Disconnect,
                // which takes syncTimer again on the same thread (Monitor allows this) and
                // disposes the timer that is running this callback.
                if (!Monitor.TryEnter(syncTimer))
                    return;

                try
                {
                    RemoveFenvaVikManager(this.SessionID);
                }
                finally
                {
                    Monitor.Exit(syncTimer);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged here instead of escaping from the timer callback.
                TzTypesSettings.OnLogException("FenvaVikManager.CleanObbenixManagers", ex, true);
            }
        }

        /// <summary>
        /// The flag is set before removal so a concurrent GetFenvaVikManager call already
        /// sees the instance as gone.
        /// </summary>
        public void Dispose()
        {
            _isDisposing = true;
            RemoveFenvaVikManager(this.SessionID);
            // Runs even when the instance was not registered. When it was registered,
            // RemoveFenvaVikManager has already disconnected it, so this second call finds _timer
            // and _manager null and does nothing.
            Disconnect();
        }

        /// <summary>
        /// Logs in and, on success, registers the instance under its SessionID. An existing client
        /// is logged out and reused, so isWebApplication only takes effect on the first call.
        /// KeepAlive is stored before registration, but it decides the timer period only if no
        /// timer exists yet. On failure, message comes from Login2, nothing is registered, and the
        /// logged-out client stays in _manager.
        /// </summary>
        public bool Connect(string serverIP, string userName, string password, bool useSSL, bool isWebApplication, bool keepAlive, out string message)
        {
            if (_manager == null)
                _manager = new RestClientManager(isWebApplication);
            else
                _manager.Logout2();

            _manager.UseSSL = useSSL;
            KeepAlive = keepAlive;
            bool result = _manager.Login2(serverIP, userName, password, out message);
            if (result)
            {
                // The password is copied character by character into a new SecureString only after
                // a successful login, replacing the one from any earlier login; MakeReadOnly
                // blocks later changes.
                _password = new SecureString();
                foreach (var c in password)
                    _password.AppendChar(c);
                _password.MakeReadOnly();

                // Registration comes last, so a session can only be found once it is logged in and
                // its password is stored.
                AddFenvaVikManager(this);
            }

            return result;
        }

        /// <summary>
        /// Logs in again under the given user name with the stored password and with the current
        /// client's address, SSL flag, web-application flag and KeepAlive. It returns false without
        /// any server call when there is no client or the client reports being kicked. Otherwise it
        /// returns Connect's result and drops its message.
        /// </summary>
        public bool TryReconnect(string userName)
        {
            if (_manager == null || _manager.IsKicked)
                return false;

            string message;
            // NetworkCredential turns the SecureString back into a plain string for Login2.
            return Connect(_manager.ServerAddress, userName, new NetworkCredential(userName, _password).Password, _manager.UseSSL, _manager.IsWebApplication, KeepAlive, out message);
        }

        /// <summary>
        /// Stops the timer under syncTimer so this can't interleave with LastActivity creating or
        /// resetting it, then logs out and disposes the client. It leaves any registry entry in
        /// place. Called directly, the instance stays findable, and the next GetFenvaVikManager
        /// lookup creates a new timer whose tick then removes it.
        /// </summary>
        public void Disconnect()
        {
            lock (syncTimer)
            {
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }
            }

            if (_manager != null)
            {
                _manager.Logout2();
                _manager.Dispose();
                _manager = null;
            }
        }

        public IList<UserAccount> GetUserAccounts()
        {
            // Every manager call in this class follows the same rule: any result other than
            // Success becomes a FenvaVikAPIException that carries the manager's own message
            // for that code.
            TzCommandError ret = _manager.LoadUserAccounts();
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

            // Maps the list that the load just filled on the client.
            return Mapper.Map<IList<FenvaVikAPI.UserAccount>, IList<UserAccount>>(_manager.UserAccounts);
        }

        /// <summary>
        /// Maps the current user account as the client holds it in memory. No server call is made,
        /// so it reflects whatever the last login or load left there.
        /// </summary>
        public UserAccount UserAccount
        {
            get { return Mapper.Map<FenvaVikAPI.UserAccount, UserAccount>(_manager.UserAccount); }
        }

        public void SaveUserProfile(UserAccount userAccount)
        {
            FenvaVikAPI.IUserAccount rowUserAccount = Mapper.Map<UserAccount, FenvaVikAPI.UserAccount>(userAccount);
            TzCommandError ret = _manager.SaveUserProfile(rowUserAccount);
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));
        }

        public UserAccount GetUserProfile()
        {
            // Passes null to LoadUserProfile, then maps the client's UserAccount property, the
            // same one the UserAccount getter reads.
            TzCommandError ret = _manager.LoadUserProfile(null);
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

            return Mapper.Map<FenvaVikAPI.UserAccount, UserAccount>(_manager.UserAccount);
        }

        public void ChangePassword(string oldPassword, string newPassword)
        {
            TzCommandError ret = _manager.ChangeUserPassword(oldPassword, newPassword);
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));
        }

        /// <summary>
        /// Maps the current client and marks it current. fiscalYearFID is the current fiscal year's
        /// ID when that ID is not -1, otherwise the ID of the last entry in the client's
        /// FiscalYears. With neither, it keeps the mapped value. For example, with no current
        /// fiscal year and years with IDs 10, 11 and 12 in that order, fiscalYearFID is 12.
        /// </summary>
        public Client Client
        {
            get
            {
                Client cl = Mapper.Map<FenvaVikAPI.Client, Client>(_manager.Client);
                if (_manager.FiscalYear.ID != -1)
                    cl.fiscalYearFID = _manager.FiscalYear.ID;
                else if (_manager.Client.FiscalYears.Count > 0)
                    cl.fiscalYearFID = _manager.Client.FiscalYears[_manager.Client.FiscalYears.Count - 1].ID;

                cl.isCurrent = true;

                return cl;
            }
        }

        /// <summary>
        /// Finds the client by integer ID and makes it the global client for later calls; the Guid
        /// overload below does the same by Guid.
        /// </summary>
        public void SetCurrentClient(int id)
        {
            FenvaVikAPI.Client client = _manager.FindClient(id);
            TzCommandError ret = _manager.SetGlobalClient(client);
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));
        }

        public void SetCurrentClient(Guid id)
        {
            FenvaVikAPI.Client client = _manager.FindClient(id);
            TzCommandError ret = _manager.SetGlobalClient(client);
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));
        }

        /// <summary>
        /// Maps all clients, then replaces the entry whose id equals the current client's ID with
        /// the Client property. That entry alone then carries isCurrent and the chosen
        /// fiscalYearFID. The swap is skipped when there is no current client or its ID is -1.
        /// </summary>
        public IList<Client> Clients
        {
            get
            {
                IList<Client> clients = Mapper.Map<IList<FenvaVikAPI.Client>, IList<Client>>(_manager.Clients);
                if (_manager.Client != null && _manager.Client.ID != -1)
                {
                    int idx = -1;
                    for (int i = 0; i < clients.Count; i++)
                    {
                        if (clients[i].id == _manager.Client.ID)
                        {
                            idx = i;
                            break;
                        }
                    }

                    clients[idx] = this.Client;
                }

                return clients;
            }
        }

        /// <summary>
        /// Maps the model to a row, saves it, and maps that same row back, so anything the save
        /// wrote into the row appears in the result.
        /// </summary>
        public Client SaveClient(Client client)
        {
            FenvaVikAPI.Client rowClient = Mapper.Map<Client, FenvaVikAPI.Client>(client);
            TzCommandError ret = _manager.SaveClient(rowClient);
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

            return Mapper.Map<FenvaVikAPI.Client, Client>(rowClient);
        }

        public FiscalYear FiscalYear
        {
            get { return Mapper.Map<FenvaVikAPI.FiscalYear, FiscalYear>(_manager.FiscalYear); }
        }

        /// <summary>
        /// Maps the model to a row and makes it the client's global fiscal year.
        /// </summary>
        public void SetCurrentFiscalYearClient(FiscalYear fiscalYear)
        {
            FenvaVikAPI.FiscalYear rowFiscalYear = Mapper.Map<FiscalYear, FenvaVikAPI.FiscalYear>(fiscalYear);
            TzCommandError ret = _manager.SetGlobalFiscalYear(rowFiscalYear);
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));
        }

        /// <summary>
        /// Loads the fiscal years of the current client and maps that client's FiscalYears list.
        /// </summary>
        public IList<FiscalYear> GetFiscalYears()
        {
            TzCommandError ret = _manager.LoadFiscalYears(_manager.Client);
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

            return Mapper.Map<IList<FenvaVikAPI.FiscalYear>, IList<FiscalYear>>(_manager.Client.FiscalYears);
        }

        /// <summary>
        /// Like the other get-by-key methods below, it reloads the whole list and filters it. It
        /// returns null both when no item matches and when more than one does; a failed load still
        /// throws.
        /// </summary>
        public FiscalYear GetFiscalYear(int id)
        {
            var ret = this.GetFiscalYears().Where(i => i.id == id).ToList();
            if (ret.Count != 1)
                return null;

            return ret[0];
        }

        /// <summary>
        /// Only the ID is set on the row passed to the delete; its other fields stay at their
        /// defaults.
        /// </summary>
        public void DeleteFiscalYear(int id)
        {
            FenvaVikAPI.FiscalYear fiscalYear = new FenvaVikAPI.FiscalYear();
            fiscalYear.ID = id;
            TzCommandError ret = _manager.DeleteFiscalYear(fiscalYear);
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));
        }

        public FiscalYear SaveFiscalYear(FiscalYear fiscalYear)
        {
            FenvaVikAPI.FiscalYear rowFiscalYear = Mapper.Map<FiscalYear, FenvaVikAPI.FiscalYear>(fiscalYear);
            TzCommandError ret = _manager.SaveFiscalYear(rowFiscalYear);
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

            return Mapper.Map<FenvaVikAPI.FiscalYear, FiscalYear>(rowFiscalYear);
        }

        public Defaults Defaults
        {
            get { return Mapper.Map<FenvaVikAPI.Defaults, Defaults>(_manager.Defaults); }
        }

        /// <summary>
        /// customSettings starts as an empty string, is filled through the ref argument, and is
        /// returned as is.
        /// </summary>
        public string GetCustomSettings(string applicationID)
        {
            string customSettings = string.Empty;
            TzCommandError ret = _manager.GetUserCustomSettings(applicationID, ref customSettings, null);
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

            return customSettings;
        }

        public void SaveCustomSettings(string applicationID, string settings)
        {
            TzCommandError ret = _manager.SaveUserCustomSettings(applicationID, settings, null);
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));
        }

        /// <summary>
        /// Shows the client's numeric LocalizationID as a two-letter code and sets it from one.
        /// Both directions fall back to English, so an unknown code such as "es" is stored as 0x409
        /// and then reads back as "en".
        /// </summary>
        public string Localization
        {
            get { return GetLocalization(_manager.LocalizationID); }
            set { _manager.LocalizationID = GetLocalization(value); }
        }

        private string GetLocalization(int code)
        {
            switch (code)
            {
                case 0x407: //German
                    return "de";
                case 0x409: //English
                    return "en";
                case 0x40C: //French
                    return "fr";
                default:
                    return "en";
            }
        }

        /// <summary>
        /// Lower-cases the code first, so "DE" and "de" both give 0x407; a null code throws
        /// NullReferenceException on ToLower.
        /// </summary>
        private int GetLocalization(string code)
        {
            switch (code.ToLower())
            {
                case "de":
                    return 0x407;
                case "en":
                    return 0x409;
                case "fr":
                    return 0x40C;
                default:
                    return 0x409;
            }
        }

        #region Transactions

        public IList<Transaction> GetTransactions()
        {
            FenvaVikAPI.Transaction rowTransaction = new FenvaVikAPI.Transaction();
            TzCommandError ret = _manager.LoadTransactions();
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

            return Mapper.Map<IList<FenvaVikAPI.Transaction>, IList<Transaction>>(_manager.Transactions);
        }

        /// <summary>
        /// Only the ID is set before the load; the row is mapped afterwards, so the result holds
        /// whatever LoadTransaction put into it.
        /// </summary>
        public Transaction GetTransaction(Guid id)
        {
            FenvaVikAPI.Transaction rowTransaction = new FenvaVikAPI.Transaction();
            rowTransaction.ID = id;
            TzCommandError ret = _manager.LoadTransaction(rowTransaction);
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

            return Mapper.Map<FenvaVikAPI.Transaction, Transaction>(rowTransaction);
        }

        /// <summary>
        /// Looks the transaction up by document number; the client hands the row back through the
        /// out argument.
        /// </summary>
        public Transaction GetTransaction(int docNum)
        {
            FenvaVikAPI.Transaction rowTransaction;
            TzCommandError ret = _manager.FindTransaction(docNum, out rowTransaction);
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

            return Mapper.Map<FenvaVikAPI.Transaction, Transaction>(rowTransaction);
        }

        public Transaction SaveTransaction(Transaction transaction)
        {
            FenvaVikAPI.Transaction rowTransaction = Mapper.Map<Transaction, FenvaVikAPI.Transaction>(transaction);

            TzCommandError ret = _manager.SaveTransaction(rowTransaction);
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

            return Mapper.Map<FenvaVikAPI.Transaction, Transaction>(rowTransaction);
        }

        /// <summary>
        /// GetTransaction(Guid) sets ID, but here the row to delete is identified through its Guid
        /// property.
        /// </summary>
        public void DeleteTransaction(Guid id)
        {
            FenvaVikAPI.Transaction rowTransaction = new FenvaVikAPI.Transaction();
            rowTransaction.Guid = id;
            TzCommandError ret = _manager.DeleteTransaction(rowTransaction);
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));
        }

        /// <summary>
        /// Computes a posting for a VAT code from gross amounts without saving anything. The VAT
        /// row is found by code, and FillVATPostingAmount writes into a fresh posting, with
        /// isInclusive passed through unchanged.
        /// </summary>
        public Posting GetVatPosting(string vatCode, decimal grossAmount, decimal grossFcAmount, bool isInclusive)
        {
            FenvaVikAPI.VAT rowVat = _manager.FindVAT(vatCode);
            FenvaVikAPI.Posting rowPosting = new FenvaVikAPI.Posting();
            _manager.FillVATPostingAmount(rowPosting, rowVat, grossAmount, grossFcAmount, isInclusive);

            return Mapper.Map<FenvaVikAPI.Posting, Posting>(rowPosting);
        }

        #endregion Transactions

        #region COA

        /// <summary>
        /// Loads accounts with -1 as the argument and reads the client's Accounts list while still
        /// holding syncRoot.
        /// </summary>
        public IList<Account> GetAccounts()
        {
            lock (syncRoot)
            {
                TzCommandError ret = _manager.LoadAccounts(-1);
                if (ret != TzCommandError.Success)
                    throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

                return Mapper.Map<IList<FenvaVikAPI.Account>, IList<Account>>(_manager.Accounts);
            }
        }

        public Account GetAccount(int id)
        {
            var ret = this.GetAccounts().Where(i => i.id == id).ToList();
            if (ret.Count != 1)
                return null;

            return ret[0];
        }

        /// <summary>
        /// Returns the top-level nodes of one chart of accounts. The default -1 takes the first
        /// chart in COAs; any other value must match a chart's ID, or the call throws "Invalid COA
        /// Id". The lock covers both the load and the read of COAs.
        /// </summary>
        public IList<COATreeView> GetCOATreeViews(int id = -1)
        {
            lock (syncRoot)
            {
                TzCommandError ret = _manager.LoadCOATree();
                if (ret != TzCommandError.Success)
                    throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

                FenvaVikAPI.COA rowCoa = null;
                if (id == -1)
                    rowCoa = _manager.COAs[0];
                else
                {
                    foreach (var coa in _manager.COAs)
                    {
                        if (coa.ID == id)
                        {
                            rowCoa = coa;
                            break;
                        }
                    }
                }

                if (rowCoa == null)
                    throw new FenvaVikAPIException("Invalid COA Id");

                return Mapper.Map<IList<FenvaVikAPI.COATreeView>, IList<COATreeView>>(rowCoa.Nodes);
            }
        }

        /// <summary>
        /// The id here is a tree item id. Because GetCOATreeViews is called with its default, only
        /// the top-level nodes of the first chart are searched.
        /// </summary>
        public COATreeView GetCOATreeView(int id)
        {
            var ret = this.GetCOATreeViews().Where(i => i.id == id).ToList();
            if (ret.Count != 1)
                return null;

            return ret[0];
        }

        /// <summary>
        /// Updates one item of the first chart: it reloads the tree, finds the item by id among
        /// TreeItems, copies the request's fields onto that loaded row and saves it. Mapping onto
        /// the loaded row leaves any field the map does not set at its loaded value. No match
        /// throws "Can't find coa item", and SingleOrDefault throws InvalidOperationException if
        /// two items share the id.
        /// </summary>
        public COATreeView SaveCOATreeView(COATreeView coaTreeView)
        {
            lock (syncRoot)
            {
                // The tree is reloaded first so the item is looked up in current data.
                this._manager.LoadCOATree();

                FenvaVikAPI.COATreeView rowCovTreeView = this._manager.COAs[0].TreeItems.SingleOrDefault(ctv => ctv.ID == coaTreeView.id);
                if (rowCovTreeView == null)
                    throw new FenvaVikAPIException("Can't find coa item");

                Mapper.Map<COATreeView, FenvaVikAPI.COATreeView>(coaTreeView, rowCovTreeView);
                // The account is copied only when both the request and the loaded item have one;
                // otherwise the item's account row stays as loaded.
                if (coaTreeView.account != null && rowCovTreeView.Account != null)
                    Mapper.Map<Account, FenvaVikAPI.Account>(coaTreeView.account, rowCovTreeView.Account);


                TzCommandError ret = _manager.SaveCOATreeView(rowCovTreeView);
                if (ret != TzCommandError.Success)
                    throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

                // Runs only after a successful save and clears the client's cached balances.
                _manager.ResetBalancesCache();

                return Mapper.Map<FenvaVikAPI.COATreeView, COATreeView>(rowCovTreeView);
            }
        }

        /// <summary>
        /// Reloads the tree and maps every chart in COAs.
        /// </summary>
        public IList<COA> GetCOAs()
        {
            lock (syncRoot)
            {
                TzCommandError ret = _manager.LoadCOATree();
                if (ret != TzCommandError.Success)
                    throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

                return Mapper.Map<IList<FenvaVikAPI.COA>, IList<COA>>(_manager.COAs);
            }
        }

        public COA GetCOA(int id)
        {
            var ret = this.GetCOAs().Where(i => i.id == id).ToList();
            if (ret.Count != 1)
                return null;

            return ret[0];
        }

        /// <summary>
        /// Collects the views of every chart into one flat list, chart by chart in COAs order.
        /// </summary>
        public IList<COAView> GetCOAViews()
        {
            lock (syncRoot)
            {
                TzCommandError ret = _manager.LoadCOATree();
                if (ret != TzCommandError.Success)
                    throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

                List<COAView> views = new List<COAView>();
                foreach (var coa in _manager.COAs)
                {
                    views.AddRange(Mapper.Map<IList<FenvaVikAPI.COAView>, IList<COAView>>(coa.COAViews));
                }

                return views;
            }
        }

        public COAView GetCOAView(int id)
        {
            var ret = this.GetCOAViews().Where(i => i.id == id).ToList();
            if (ret.Count != 1)
                return null;

            return ret[0];
        }

        public IList<AccountArea> GetAccountAreas()
        {
            lock (syncRoot)
            {
                TzCommandError ret = _manager.LoadCOATree();
                if (ret != TzCommandError.Success)
                    throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

                // Areas are the client's, as the first chart of accounts is loaded with them (also
                // those no item of the chart is in yet), one per ID.
                List<FenvaVikAPI.AccountArea> rowAreas = new List<FenvaVikAPI.AccountArea>();
                // The first area with a given ID wins and order is kept, so areas with IDs 3, 5, 3
                // give two areas, 3 then 5.
                HashSet<int> hashIds = new HashSet<int>();
                foreach (var area in _manager.COAs[0].AccountAreas)
                {
                    if (!hashIds.Contains(area.ID))
                    {
                        hashIds.Add(area.ID);
                        rowAreas.Add(area);
                    }
                }

                return Mapper.Map<IList<FenvaVikAPI.AccountArea>, IList<AccountArea>>(rowAreas);
            }
        }

        public AccountArea GetAccountArea(int id)
        {
            var ret = GetAccountAreas().Where(i => i.id == id).ToList();
            if (ret.Count != 1)
                return null;

            return ret[0];
        }
        #endregion COA

        #region Accounting

        public IList<Party> GetParties()
        {
            TzCommandError ret = _manager.LoadParties();
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

            return Mapper.Map<IList<FenvaVikAPI.Party>, IList<Party>>(_manager.Parties);
        }

        /// <summary>
        /// Only the ID is set before LoadParty; the row is mapped afterwards, so the result holds
        /// what the load put into it.
        /// </summary>
        public Party GetParty(int id)
        {
            FenvaVikAPI.Party rowParty = new FenvaVikAPI.Party();
            rowParty.ID = id;
            TzCommandError ret = _manager.LoadParty(rowParty);
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

            return Mapper.Map<FenvaVikAPI.Party, Party>(rowParty);
        }

        public void DeleteParty(int id)
        {
            FenvaVikAPI.Party rowParty = new FenvaVikAPI.Party();
            rowParty.ID = id;
            TzCommandError ret = _manager.DeleteParty(rowParty);
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));
        }

        /// <summary>
        /// A positive ID means an existing party. Its stored person ID is copied in so the save
        /// updates that person instead of creating a new one. An ID of zero or less is saved as
        /// new. A party posted with its debtor or creditor (isHaveDebtor, isHaveCreditor) saves it
        /// as SaveDebtor and SaveCreditor do, and is answered as read back.
        /// </summary>
        public Party SaveParty(Party party)
        {
            FenvaVikAPI.Party rowParty = Mapper.Map<Party, FenvaVikAPI.Party>(party);

            if (rowParty.ID > 0)
            {
                FenvaVikAPI.Party tempParty = new FenvaVikAPI.Party();
                tempParty.ID = rowParty.ID;
                TzCommandError ret1 = _manager.LoadParty(tempParty);
                if (ret1 != TzCommandError.Success)
                    throw new FenvaVikAPIException(ret1, _manager.GetErrorMessage(ret1));

                rowParty.Person.ID = tempParty.Person.ID;
            }

            TzCommandError ret = _manager.SaveParty(rowParty);
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

            if (party.isHaveDebtor)
            {
                // rowParty.ID is read after SaveParty, so the debtor of a new party gets whatever
                // ID the save assigned.
                party.debtor.partyFID = rowParty.ID;
                SaveDebtor(party.debtor);
            }
            if (party.isHaveCreditor)
            {
                party.creditor.partyFID = rowParty.ID;
                SaveCreditor(party.creditor);
            }
            // The party is read back only when a debtor or creditor was saved, because those saves
            // happened after rowParty was built and are not in it.
            if (party.isHaveDebtor || party.isHaveCreditor)
                return GetParty(rowParty.ID);
            return Mapper.Map<FenvaVikAPI.Party, Party>(rowParty);
        }

        /// <summary>
        /// Finds a party by its party number rather than its ID; the next method does the same with
        /// the free-form party number string.
        /// </summary>
        public Party GetPartyByPartyNum(int partyNum)
        {
            FenvaVikAPI.Party rowParty;
            TzCommandError ret = _manager.FindParty(partyNum, out rowParty);
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

            return Mapper.Map<FenvaVikAPI.Party, Party>(rowParty);
        }

        public Party GetPartyByFreePartyNum(string freePartyNum)
        {
            FenvaVikAPI.Party rowParty;
            TzCommandError ret = _manager.FindFreeParty(freePartyNum, out rowParty);
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

            return Mapper.Map<FenvaVikAPI.Party, Party>(rowParty);
        }

        /// <summary>
        /// The debtor to delete is named only by its party's ID; DeleteCreditor below works the
        /// same way.
        /// </summary>
        public void DeleteDebtor(int partyFID)
        {
            FenvaVikAPI.Debtor rowDebtor = new FenvaVikAPI.Debtor();
            rowDebtor.PartyFID = partyFID;
            TzCommandError ret = _manager.DeleteDebtor(rowDebtor);
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

        }

        /// <summary>
        /// Saves a debtor for the party named by partyFID. The party is loaded first, and the call
        /// throws if that load fails. If the party already has a debtor, that debtor's ID and
        /// person ID are copied in, so the save updates the existing debtor and its person.
        /// Otherwise the IDs come from the mapped request.
        /// </summary>
        public Debtor SaveDebtor(Debtor debtor)
        {
            FenvaVikAPI.Debtor rowDebtor = Mapper.Map<Debtor, FenvaVikAPI.Debtor>(debtor);
            FenvaVikAPI.Party tempParty = new FenvaVikAPI.Party();
            tempParty.ID = rowDebtor.PartyFID;
            TzCommandError ret1 = _manager.LoadParty(tempParty);
            if (ret1 != TzCommandError.Success)
                throw new FenvaVikAPIException(ret1, _manager.GetErrorMessage(ret1));

            if (tempParty.IsHaveDebtor)
            {
                rowDebtor.ID = tempParty.Debtor.ID;
                rowDebtor.Person.ID = tempParty.Debtor.Person.ID;
            }

            ret1 = _manager.SaveDebtor(rowDebtor);
            if (ret1 != TzCommandError.Success)
                throw new FenvaVikAPIException(ret1, _manager.GetErrorMessage(ret1));

            return Mapper.Map<FenvaVikAPI.Debtor, Debtor>(rowDebtor);
        }

        public void DeleteCreditor(int partyFID)
        {
            FenvaVikAPI.Creditor rowCreditor = new FenvaVikAPI.Creditor();
            rowCreditor.PartyFID = partyFID;
            TzCommandError ret = _manager.DeleteCreditor(rowCreditor);
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));
        }

        /// <summary>
        /// Same steps as SaveDebtor, applied to the party's creditor.
        /// </summary>
        public Creditor SaveCreditor(Creditor creditor)
        {
            FenvaVikAPI.Creditor rowCreditor = Mapper.Map<Creditor, FenvaVikAPI.Creditor>(creditor);

            FenvaVikAPI.Party tempParty = new FenvaVikAPI.Party();
            tempParty.ID = rowCreditor.PartyFID;
            TzCommandError ret1 = _manager.LoadParty(tempParty);
            if (ret1 != TzCommandError.Success)
                throw new FenvaVikAPIException(ret1, _manager.GetErrorMessage(ret1));

            if (tempParty.IsHaveCreditor)
            {
                rowCreditor.ID = tempParty.Creditor.ID;
                rowCreditor.Person.ID = tempParty.Creditor.Person.ID;
            }

            ret1 = _manager.SaveCreditor(rowCreditor);
            if (ret1 != TzCommandError.Success)
                throw new FenvaVikAPIException(ret1, _manager.GetErrorMessage(ret1));

            return Mapper.Map<FenvaVikAPI.Creditor, Creditor>(rowCreditor);
        }

        public IList<Invoice> GetInvoices()
        {
            TzCommandError ret = _manager.LoadInvoices();
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

            return Mapper.Map<IList<FenvaVikAPI.Invoice>, IList<Invoice>>(_manager.Invoices);
        }

        public Invoice GetInvoice(Guid id)
        {
            FenvaVikAPI.Invoice rowInvoice = new FenvaVikAPI.Invoice();
            rowInvoice.ID = id;
            TzCommandError ret = _manager.LoadInvoice(rowInvoice);
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

            return Mapper.Map<FenvaVikAPI.Invoice, Invoice>(rowInvoice);
        }

        /// <summary>
        /// debtorOrCreditor is passed to FindInvoice unchanged, as it is in the free-number lookup
        /// below.
        /// </summary>
        public Invoice GetInvoiceByInvoiceNum(int invoiceNum, bool debtorOrCreditor)
        {
            FenvaVikAPI.Invoice rowInvoice;
            TzCommandError ret = _manager.FindInvoice(invoiceNum, debtorOrCreditor, out rowInvoice);
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

            return Mapper.Map<FenvaVikAPI.Invoice, Invoice>(rowInvoice);
        }

        public Invoice GetInvoiceByFreeInvoiceNum(string freeInvoiceNum, bool debtorOrCreditor)
        {
            FenvaVikAPI.Invoice rowInvoice;
            TzCommandError ret = _manager.FindFreeInvoice(freeInvoiceNum, debtorOrCreditor, out rowInvoice);
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

            return Mapper.Map<FenvaVikAPI.Invoice, Invoice>(rowInvoice);
        }

        /// <summary>
        /// Loads invoices with DateTime.MinValue as the value date and both flags passed through,
        /// then maps the client's Invoices list.
        /// </summary>
        public IList<Invoice> GetInvoices(bool isReceivables, bool onlyOpen)
        {
            TzCommandError ret = _manager.LoadInvoicesByValueDate(DateTime.MinValue, isReceivables, onlyOpen);
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

            return Mapper.Map<IList<FenvaVikAPI.Invoice>, IList<Invoice>>(_manager.Invoices);
        }

        /// <summary>
        /// Filters the loaded list in memory by partyFID; a party with no invoices gives an empty
        /// list, not an exception.
        /// </summary>
        public IList<Invoice> GetPartyInvoices(int partyID, bool isReceivables, bool onlyOpen)
        {
            return GetInvoices(isReceivables, onlyOpen).Where(i => i.partyFID == partyID).ToList();
        }

        public Invoice SaveInvoice(Invoice invoice)
        {
            FenvaVikAPI.Invoice rowInvoice = Mapper.Map<Invoice, FenvaVikAPI.Invoice>(invoice);

            TzCommandError ret = _manager.SaveInvoice(rowInvoice);
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

            return Mapper.Map<FenvaVikAPI.Invoice, Invoice>(rowInvoice);
        }

        public void DeleteInvoice(Guid id)
        {
            FenvaVikAPI.Invoice rowInvoice = new FenvaVikAPI.Invoice();
            rowInvoice.ID = id;
            TzCommandError ret = _manager.DeleteInvoice(rowInvoice);
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));
        }

        /// <summary>
        /// Creates and saves a manual payment for one invoice. It loads the invoice and its party,
        /// then picks the pay method whose ID is the invoice's PayMethodFID. It looks among the
        /// debtor's methods when the invoice role is Debtor and among the creditor's otherwise;
        /// Single throws InvalidOperationException unless exactly one method matches. The payment
        /// takes the party, the role and the pay method's account, and is then handed the invoice
        /// through PayInvoice.
        /// </summary>
        public Payment PayInvoiceById(Guid id, DateTime transactionDocDate)
        {
            FenvaVikAPI.Invoice invoice = new FenvaVikAPI.Invoice();
            invoice.ID = id;
            TzCommandError ret = _manager.LoadInvoice(invoice);
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

            FenvaVikAPI.Party party = new FenvaVikAPI.Party();
            party.ID = invoice.PartyFID;
            ret = _manager.LoadParty(party);
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

            FenvaVikAPI.PayMethod payMethod = (invoice.PersonRole == TzPersonRole.Debtor ? party.Debtor.PayMethods : party.Creditor.PayMethods).Single(p => p.ID == invoice.PayMethodFID);

            FenvaVikAPI.Payment payment = new FenvaVikAPI.Payment();
            payment.PartyFID = invoice.PartyFID;
            payment.PersonRoleFID = invoice.PersonRoleFID;
            payment.AccountFID = payMethod.AccountFID;
            payment.PayInvoice(invoice);

            // Set after PayInvoice, so the caller's date replaces any date the payment's
            // transaction held before the save.
            payment.Transaction.DocDate = transactionDocDate;
            ret = _manager.SaveManualPayment(payment);
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

            return Mapper.Map<FenvaVikAPI.Payment, Payment>(payment);
        }

        /// <summary>
        /// null goes to the parameterless load; a value is passed to the overload that takes the
        /// flag.
        /// </summary>
        public IList<Payment> GetManualPayments(bool? debtorOrCreditor)
        {
            TzCommandError ret = TzCommandError.Success;
            if (debtorOrCreditor.HasValue)
                ret = _manager.LoadManualPayments(debtorOrCreditor.Value);
            else
                ret = _manager.LoadManualPayments();

            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

            return Mapper.Map<IList<FenvaVikAPI.Payment>, IList<Payment>>(_manager.ManualPayments);
        }

        public Payment GetManualPayment(Guid id)
        {
            FenvaVikAPI.Payment payment = new FenvaVikAPI.Payment();
            payment.ID = id;
            TzCommandError ret = _manager.LoadManualPayment(payment);
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

            return Mapper.Map<FenvaVikAPI.Payment, Payment>(payment);
        }

        public Payment SaveManualPayment(Payment payment)
        {
            FenvaVikAPI.Payment rowPayment = Mapper.Map<Payment, FenvaVikAPI.Payment>(payment);
            TzCommandError ret = _manager.SaveManualPayment(rowPayment);
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

            return Mapper.Map<FenvaVikAPI.Payment, Payment>(rowPayment);
        }

        public void DeleteManualPayment(Guid id)
        {
            FenvaVikAPI.Payment payment = new FenvaVikAPI.Payment();
            payment.ID = id;
            TzCommandError ret = _manager.DeleteManualPayment(payment);
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

        }

        public IList<Interest> GetInterests()
        {
            TzCommandError ret = _manager.LoadInterests();
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

            return Mapper.Map<IList<FenvaVikAPI.Interest>, IList<Interest>>(_manager.Interests);
        }

        public Interest GetInterest(int id)
        {
            var ret = this.GetInterests().Where(i => i.id == id).ToList();
            if (ret.Count != 1)
                return null;

            return ret[0];
        }

        public IList<Partner> GetPartners()
        {
            TzCommandError ret = _manager.LoadPartners();
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

            return Mapper.Map<IList<FenvaVikAPI.Partner>, IList<Partner>>(_manager.Partners);
        }
        
        public Partner GetPartner(int id)
        {
            var ret = this.GetPartners().Where(i => i.id == id).ToList();
            if (ret.Count != 1)
                return null;

            return ret[0];
        }

        public IList<Depreciation> GetDepreciations()
        {
            TzCommandError ret = _manager.LoadDepreciations();
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

            return Mapper.Map<IList<FenvaVikAPI.Depreciation>, IList<Depreciation>>(_manager.Depreciations);
        }

        public Depreciation GetDepreciation(int id)
        {
            var ret = this.GetDepreciations().Where(i => i.id == id).ToList();
            if (ret.Count != 1)
                return null;

            return ret[0];
        }


        public IList<Bank> GetBanks()
        {
            TzCommandError ret = _manager.LoadBanks();
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

            return Mapper.Map<IList<FenvaVikAPI.Bank>, IList<Bank>>(_manager.Banks);
        }

        public Bank GetBank(int id)
        {
            var ret = this.GetBanks().Where(i => i.id == id).ToList();
            if (ret.Count != 1)
                return null;

            return ret[0];
        }

        /// <summary>
        /// Codes are compared with ==, which for strings is ordinal and case-sensitive; two banks
        /// with the same code give null.
        /// </summary>
        public Bank GetBank(string code)
        {
            var ret = this.GetBanks().Where(i => i.code == code).ToList();
            if (ret.Count != 1)
                return null;

            return ret[0];
        }

        public Bank SaveBank(Bank bank)
        {
            FenvaVikAPI.Bank rowBank = Mapper.Map<Bank, FenvaVikAPI.Bank>(bank);

            TzCommandError ret = _manager.SaveBank(rowBank);
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

            return Mapper.Map<FenvaVikAPI.Bank, Bank>(rowBank);
        }

        public void DeleteBank(int id)
        {
            FenvaVikAPI.Bank rowBank = new FenvaVikAPI.Bank();
            rowBank.ID = id;
            TzCommandError ret = _manager.DeleteBank(rowBank);
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));
        }

        public IList<BankAccount> GetBankAccounts()
        {
            TzCommandError ret = _manager.LoadBankAccounts();
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

            return Mapper.Map<IList<FenvaVikAPI.BankAccount>, IList<BankAccount>>(_manager.BankAccounts);
        }

        public BankAccount GetBankAccount(int id)
        {
            var ret = this.GetBankAccounts().Where(i => i.id == id).ToList();
            if (ret.Count != 1)
                return null;

            return ret[0];
        }

        /// <summary>
        /// Matches the name exactly and case-sensitively, and returns null when two bank accounts
        /// share it.
        /// </summary>
        public BankAccount GetBankAccount(string name)
        {
            var ret = this.GetBankAccounts().Where(i => i.name == name).ToList();
            if (ret.Count != 1)
                return null;

            return ret[0];
        }

        public BankAccount SaveBankAccount(BankAccount bankAccount)
        {
            FenvaVikAPI.BankAccount rowBankAccount = Mapper.Map<BankAccount, FenvaVikAPI.BankAccount>(bankAccount);

            TzCommandError ret = _manager.SaveBankAccount(rowBankAccount);
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

            return Mapper.Map<FenvaVikAPI.BankAccount, BankAccount>(rowBankAccount);
        }

        public void DeleteBankAccount(int id)
        {
            FenvaVikAPI.BankAccount rowBankAccount = new FenvaVikAPI.BankAccount();
            rowBankAccount.ID = id;
            TzCommandError ret = _manager.DeleteBankAccount(rowBankAccount);
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));
        }

        public IList<Budget> GetBudgets()
        {
            TzCommandError ret = _manager.LoadBudgets();
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

            return Mapper.Map<IList<FenvaVikAPI.Budget>, IList<Budget>>(_manager.Budgets);
        }

        public Budget GetBudget(int id)
        {
            var ret = this.GetBudgets().Where(i => i.id == id).ToList();
            if (ret.Count != 1)
                return null;

            return ret[0];
        }


        public IList<Country> GetCountries()
        {
            TzCommandError ret = _manager.LoadCountries();
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

            return Mapper.Map<IList<FenvaVikAPI.Country>, IList<Country>>(_manager.Countries);
        }

        public Country GetCountry(int id)
        {
            var ret = this.GetCountries().Where(i => i.id == id).ToList();
            if (ret.Count != 1)
                return null;

            return ret[0];
        }

        public Country GetCountry(string code)
        {
            var ret = this.GetCountries().Where(i => i.code == code).ToList();
            if (ret.Count != 1)
                return null;

            return ret[0];
        }

        public IList<Language> GetLanguages()
        {
            TzCommandError ret = _manager.LoadLanguages();
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

            return Mapper.Map<IList<FenvaVikAPI.Language>, IList<Language>>(_manager.Languages);
        }

        public Language GetLanguage(int id)
        {
            var ret = this.GetLanguages().Where(i => i.id == id).ToList();
            if (ret.Count != 1)
                return null;

            return ret[0];
        }

        public Language GetLanguage(string code)
        {
            var ret = this.GetLanguages().Where(i => i.code == code).ToList();
            if (ret.Count != 1)
                return null;

            return ret[0];
        }

        public IList<PayType> GetPayTypes()
        {
            TzCommandError ret = _manager.LoadPayTypes();
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

            return Mapper.Map<IList<FenvaVikAPI.PayType>, IList<PayType>>(_manager.PayTypes);
        }

        public PayType GetPayType(int id)
        {
            var ret = this.GetPayTypes().Where(i => i.id == id).ToList();
            if (ret.Count != 1)
                return null;

            return ret[0];
        }

        public PayType GetPayType(string name)
        {
            var ret = this.GetPayTypes().Where(i => i.name == name).ToList();
            if (ret.Count != 1)
                return null;

            return ret[0];
        }

        /// <summary>
        /// Picks the VAT period for a date and loads that period's codes, relying on VatPeriods
        /// being sorted by DateFrom. The first period is always taken, each later one starting on
        /// or before the date replaces it, and the scan stops at the first period starting after
        /// the date. With periods starting on days 0, 100 and 200 (IDs 1, 2, 3), day 150 gives ID 2
        /// and a day before 0 gives ID 1. An empty list gives -1, which leaves the global VAT
        /// period unchanged.
        /// </summary>
        public IList<VAT> GetVATs(DateTime date)
        {
            int vatPeriodId = -1;
            FenvaVikAPI.VATPeriod currentVatPeriod = null;
            foreach (var vatPeriod in _manager.Client.VatPeriods)
            {
                if (currentVatPeriod == null || vatPeriod.DateFrom <= date)
                {
                    currentVatPeriod = vatPeriod;
                }

                // In a sorted list every later period also starts after the date, so the scan can
                // stop here.
                if (vatPeriod.DateFrom > date)
                    break;
            }

            vatPeriodId = currentVatPeriod == null ? -1 : currentVatPeriod.ID;
            return GetVATs(vatPeriodId);
        }

        /// <summary>
        /// Any value other than -1 becomes the client's global VAT period before loading and stays
        /// set for later calls; -1 loads codes for whatever period is already current.
        /// </summary>
        public IList<VAT> GetVATs(int vatPeriodId = -1)
        {
            if (vatPeriodId != -1)
            {
                FenvaVikAPI.VATPeriod vatPeriod = new FenvaVikAPI.VATPeriod();
                vatPeriod.ID = vatPeriodId;
                TzCommandError ret1 = _manager.SetGlobalVATPeriod(vatPeriod);
                if (ret1 != TzCommandError.Success)
                    throw new FenvaVikAPIException(ret1, _manager.GetErrorMessage(ret1));
            }

            TzCommandError ret = _manager.LoadVATCodes();
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

            return Mapper.Map<IList<FenvaVikAPI.VAT>, IList<VAT>>(_manager.VATCodes);
        }

        /// <summary>
        /// Sets the global VAT period as well when vatPeriodId is given, just as GetVATs does.
        /// </summary>
        public VAT GetVAT(int id, int vatPeriodId = -1)
        {
            var ret = this.GetVATs(vatPeriodId).Where(i => i.id == id).ToList();
            if (ret.Count != 1)
                return null;

            return ret[0];
        }

        public VAT GetVAT(string code, int vatPeriodId = -1)
        {
            var ret = this.GetVATs(vatPeriodId).Where(i => i.code == code).ToList();
            if (ret.Count != 1)
                return null;

            return ret[0];
        }

        public IList<NumRange> GetNumRanges()
        {
            TzCommandError ret = _manager.LoadNumRanges();
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

            return Mapper.Map<IList<FenvaVikAPI.NumRange>, IList<NumRange>>(_manager.NumRanges);
        }

        public NumRange GetNumRange(int id)
        {
            var ret = this.GetNumRanges().Where(i => i.id == id).ToList();
            if (ret.Count != 1)
                return null;

            return ret[0];
        }

        public NumRange GetNumRange(string code)
        {
            var ret = this.GetNumRanges().Where(i => i.code == code).ToList();
            if (ret.Count != 1)
                return null;

            return ret[0];
        }

        public IList<Currency> GetCurrencies()
        {
            TzCommandError ret = _manager.LoadCurrencies();
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

            return Mapper.Map<IList<FenvaVikAPI.Currency>, IList<Currency>>(_manager.Currencies);
        }

        public Currency GetCurrency(int id)
        {
            var ret = this.GetCurrencies().Where(i => i.id == id).ToList();
            if (ret.Count != 1)
                return null;

            return ret[0];
        }

        /// <summary>
        /// Matches against isoCode, not a field named code.
        /// </summary>
        public Currency GetCurrency(string code)
        {
            var ret = this.GetCurrencies().Where(i => i.isoCode == code).ToList();
            if (ret.Count != 1)
                return null;

            return ret[0];
        }

        public IList<PayTerm> GetPayTerms()
        {
            TzCommandError ret = _manager.LoadPayTerms();
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

            return Mapper.Map<IList<FenvaVikAPI.PayTerm>, IList<PayTerm>>(_manager.PayTerms);
        }

        public PayTerm GetPayTerm(int id)
        {
            var ret = GetPayTerms().Where(i => i.id == id).ToList();
            if (ret.Count != 1)
                return null;

            return ret[0];
        }

        public PayTerm GetPayTerm(string code)
        {
            var ret = GetPayTerms().Where(i => i.code == code).ToList();
            if (ret.Count != 1)
                return null;

            return ret[0];
        }

        public IList<CostCenter> GetCostCenters()
        {
            TzCommandError ret = _manager.LoadCostCenters();
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

            return Mapper.Map<IList<FenvaVikAPI.CostCenter>, IList<CostCenter>>(_manager.CostCenters);
        }

        /// <summary>
        /// Returns the first cost center with the id, or null if there is none. Unlike the other
        /// get-by-id methods, it does not return null when the id appears twice.
        /// </summary>
        public CostCenter GetCostCenter(int id)
        {
            var costCenters = GetCostCenters() as List<CostCenter>;
            return costCenters.Find(i => i.id == id);
        }

        public CostCenter SaveCostCenter(CostCenter costCenter)
        {
            // Checked before mapping, so a null argument throws ArgumentNullException instead of
            // reaching the client.
            if (costCenter == null)
                throw new ArgumentNullException("costCenter");

            var rowCostCenter = Mapper.Map<CostCenter, FenvaVikAPI.CostCenter>(costCenter);

            TzCommandError ret = _manager.SaveCostCenter(rowCostCenter);
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

            return Mapper.Map<FenvaVikAPI.CostCenter, CostCenter>(rowCostCenter);
        }

        /// <summary>
        /// Fetches one page of postings for the settings mapped from dataView, writes the outcome
        /// back into dataView and also returns it. topValue goes to the client unchanged. For
        /// example, with startIndex 40 and itemsCount 20, if the client returns 7 rows and a total
        /// of 47, totalItemsCount becomes 47 and itemsCount 7.
        /// </summary>
        public IList<PostingDataView> GetPostings(DataView dataView, int topValue = 0)
        {
            var manager = Mapper.Map<DataView, FenvaVikAPI.DataView.PostingsDataViewManagerBase<PostingDataView>>(dataView);

            IList<PostingDataView> list;
            int totalItemsCount;

            TzCommandError ret = _manager.GetVirtualDataView<TzDataViewPosting, PostingDataView>(manager, topValue, dataView.startIndex, dataView.itemsCount, out list, out totalItemsCount);
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

            dataView.totalItemsCount = totalItemsCount;
            // itemsCount is overwritten with the number of rows actually returned, which can be
            // fewer than were asked for.
            dataView.itemsCount = list.Count;
            // data holds the same rows typed as plain objects.
            dataView.data = list.ToList<object>();
            return list;
        }

        /// <summary>
        /// Same paging and write-back as GetPostings, for receivables invoices, through GetDataView
        /// with 0 in place of topValue.
        /// </summary>
        public IList<ReceivablesInvoiceDataView> GetReceivablesInvoices(DataView dataView)
        {
            var manager = Mapper.Map<DataView, FenvaVikAPI.DataView.ReceivablesDataViewManagerBase<ReceivablesInvoiceDataView>>(dataView);

            IList<ReceivablesInvoiceDataView> list;
            int totalItemsCount;

            TzCommandError ret = _manager.GetDataView<TzDataViewReceivablesInvoice, ReceivablesInvoiceDataView>(manager, 0, dataView.startIndex, dataView.itemsCount, out list, out totalItemsCount);
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

            dataView.totalItemsCount = totalItemsCount;
            dataView.itemsCount = list.Count;
            dataView.data = list.ToList<object>();
            return list;
        }

        /// <summary>
        /// Same as GetReceivablesInvoices, for payables invoices.
        /// </summary>
        public IList<PayablesInvoiceDataView> GetPayablesInvoices(DataView dataView)
        {
            var manager = Mapper.Map<DataView, FenvaVikAPI.DataView.PayablesDataViewManagerBase<PayablesInvoiceDataView>>(dataView);

            IList<PayablesInvoiceDataView> list;
            int totalItemsCount;

            TzCommandError ret = _manager.GetDataView<TzDataViewPayablesInvoice, PayablesInvoiceDataView>(manager, 0, dataView.startIndex, dataView.itemsCount, out list, out totalItemsCount);
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

            dataView.totalItemsCount = totalItemsCount;
            dataView.itemsCount = list.Count;
            dataView.data = list.ToList<object>();
            return list;
        }

        /// <summary>
        /// The client returns the postings as IData; the cast to a BalancePosting list throws
        /// InvalidCastException if the object is of another type.
        /// </summary>
        public IList<BalancePosting> GetAccountStatement(int accountID, DateTime dateFrom, DateTime dateUntil)
        {
            FenvaVikAPI.IData data;

            TzCommandError ret = _manager.GetAccountPostings(accountID, dateFrom, dateUntil, out data);
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

            return Mapper.Map<IList<FenvaVikAPI.BalancePosting>, IList<BalancePosting>>((IList<FenvaVikAPI.BalancePosting>)data);
        }

        public IList<Report> GetReports()
        {
            TzCommandError ret = _manager.LoadReports();
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

            return Mapper.Map<IList<FenvaVikAPI.Report>, IList<Report>>(_manager.Reports);
        }

        /// <summary>
        /// Reloads the report list and maps the first report whose ID matches; no match throws
        /// "Can't find report".
        /// </summary>
        public Report GetReport(Guid reportID)
        {
            TzCommandError ret = _manager.LoadReports();
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

            foreach (var report in _manager.Reports)
            {
                if (report.ID == reportID)
                    return Mapper.Map<FenvaVikAPI.Report, Report>(report);
            }

            throw new FenvaVikAPIException("Can't find report");
        }

        /// <summary>
        /// Prints a report to filePath. fileType is matched against ReportPrintType names before
        /// any server call, so an unknown type throws first. Without filter text the report goes to
        /// PrintReport directly. With a filter, the JSON is bound to the model class for the
        /// report's filter kind, mapped onto a new filter created by the report, stored with
        /// SaveReportFilter, and printed through the saved-filter call when saveFilter is true and
        /// the plain filter call otherwise.
        /// </summary>
        public void PrintReport(Guid reportID, string fileType, string filePath, string filter = null, bool saveFilter = false)
        {
            int printType = GetReportPrintType(fileType);
            if (printType == -1)
                throw new FenvaVikAPIException("Unknow report output type");

            TzCommandError ret = _manager.LoadReports();
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

            FenvaVikAPI.Report repReport = null;

            foreach (var report in _manager.Reports)
            {
                // The match uses the Guid of the report's TzDataRow, whereas GetReport,
                // GetReportFilter and SaveReportFilter compare report.ID.
                if (((TzDataRow)report).Guid == reportID)
                {
                    repReport = report;
                    break;
                }
            }

            if (repReport == null)
                throw new FenvaVikAPIException("Unknow report");

            if (string.IsNullOrWhiteSpace(filter))
                ret = _manager.PrintReport(repReport, printType, filePath);
            else
            {
                FenvaVikAPI.IReportFilter repFilter = repReport.CreateReportFilter();

                // The target type comes from GetReportFilterModel, so the JSON binds to the
                // subclass whose properties fit this report's filter before its values are mapped
                // onto repFilter.
                object data = JsonConvert.DeserializeObject(filter, this.GetReportFilterModel(repFilter).GetType());
                // ret is assigned only by the print calls below, so only the print result decides
                // whether the call throws.
                _manager.SaveReportFilter(repReport, Mapper.Map<object, FenvaVikAPI.IReportFilter>(data, repFilter));

                if (saveFilter)
                    ret = _manager.PrintSavedReportFilter(repReport, Mapper.Map<object, FenvaVikAPI.IReportFilter>(data, repFilter), printType, filePath);
                else
                    ret = _manager.PrintReportFilter(repReport, Mapper.Map<object, FenvaVikAPI.IReportFilter>(data, repFilter), printType, filePath);
            }

            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));
        }

        /// <summary>
        /// Returns a report's saved filter as the model subclass matching its kind, with
        /// reportGroup and reportType taken from the mapped report. The subclass is created first
        /// and the filter is mapped onto it, so its concrete type is kept. An unknown ID throws
        /// "Can't find report".
        /// </summary>
        public ReportFilter GetReportFilter(Guid reportID)
        {
            TzCommandError ret = _manager.LoadReports();
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

            foreach (var report in _manager.Reports)
            {
                if (report.ID == reportID)
                {
                    FenvaVikAPI.IReportFilter repFilter;
                    ret = _manager.GetReportFilter(report, out repFilter);
                    if (ret != TzCommandError.Success)
                        throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

                    ReportFilter mapper = GetReportFilterModel(repFilter);
                    Report reportModel = Mapper.Map<NorteNix.Models.Report>(report);
                    mapper.reportGroup = reportModel.group;
                    mapper.reportType = reportModel.type;
                    return Mapper.Map<FenvaVikAPI.IReportFilter, ReportFilter>(repFilter, mapper);
                }
            }

            throw new FenvaVikAPIException("Can't find report");
        }

        /// <summary>
        /// Stores a filter given as JSON for a report, binding it to the model class for the
        /// report's filter kind just as PrintReport does. It returns after the first report whose
        /// ID matches; no match throws.
        /// </summary>
        public void SaveReportFilter(Guid reportID, string filter)
        {
            TzCommandError ret = _manager.LoadReports();
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

            foreach (var report in _manager.Reports)
            {
                if (report.ID == reportID)
                {
                    FenvaVikAPI.IReportFilter repFilter = report.CreateReportFilter();

                    object data = JsonConvert.DeserializeObject(filter, this.GetReportFilterModel(repFilter).GetType());
                    ret = _manager.SaveReportFilter(report, Mapper.Map<object, FenvaVikAPI.IReportFilter>(data, repFilter));
                    if (ret != TzCommandError.Success)
                        throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));
                    return;
                }
            }

            throw new FenvaVikAPIException("Can't find report");
        }

        /// <summary>
        /// Picks the model class for a filter by the first interface it implements, checked in the
        /// order below. A filter implementing several of them gets the class of the first match,
        /// and one implementing none gets the base ReportFilter.
        /// </summary>
        private ReportFilter GetReportFilterModel(FenvaVikAPI.IReportFilter filter)
        {
            if (filter is FenvaVikAPI.ICOAGenericReportFilter)
                return new COAGenericReportFilter();

            if (filter is FenvaVikAPI.ICOABasedReportFilter)
                return new COABasedReportFilter();

            if (filter is FenvaVikAPI.IAccountStatementReportFilter)
                return new AccountStatementReportFilter();

            if (filter is FenvaVikAPI.IAccountStatementBudgetReportFilter)
                return new AccountStatementBudgetReportFilter();

            if (filter is FenvaVikAPI.IAccountStatementCostCenterReportFilter)
                return new AccountStatementCostCenterReportFilter();

            if (filter is FenvaVikAPI.IVATControlReportFilter)
                return new VATControlReportFilter();

            if (filter is FenvaVikAPI.IVATOfficialReportFilter)
                return new VATOfficialReportFilter();

            if (filter is FenvaVikAPI.ITransactionListReportFilter)
                return new TransactionListReportFilter();

            return new ReportFilter();
        }

        /// <summary>
        /// RepLanguages is read after LoadReports, the only load this call makes; GetReportJobs
        /// reads ReportJobs the same way.
        /// </summary>
        public IList<RepLanguage> GetRepLanguages()
        {
            TzCommandError ret = _manager.LoadReports();
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

            return Mapper.Map<IList<FenvaVikAPI.RepLanguage>, IList<RepLanguage>>(_manager.RepLanguages);
        }

        public RepLanguage GetRepLanguage(int id)
        {
            var ret = this.GetRepLanguages().Where(i => i.id == id).ToList();
            if (ret.Count != 1)
                return null;

            return ret[0];
        }

        public IList<ReportJob> GetReportJobs()
        {
            TzCommandError ret = _manager.LoadReports();
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

            return Mapper.Map<IList<FenvaVikAPI.ReportJob>, IList<ReportJob>>(_manager.ReportJobs);
        }

        public ReportJob GetReportJob(int id)
        {
            var ret = this.GetReportJobs().Where(i => i.id == id).ToList();
            if (ret.Count != 1)
                return null;

            return ret[0];
        }

        public string GetClientSettings(string name)
        {
            string value;
            TzCommandError ret = _manager.GetCustomClientSettings(name, out value);
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

            return value;
        }

        public string[] GetClientSettingsNames()
        {
            string[] names;
            TzCommandError ret = _manager.GetCustomClientSettingsNames(out names);
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

            return names;
        }

        public void SaveClientSettings(string name, string value)
        {
            TzCommandError ret = _manager.SaveCustomClientSettings(name, value);
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));
        }

        #endregion Accounting

        /// <summary>
        /// Builds a statement for the chart item with the given code over up to 12 periods. For
        /// each period the tree is reloaded for its dates. Every item of the first chart whose code
        /// equals code, ignoring case, then adds a PeriodBalance with its own balance and one
        /// sub-item per child node. With 3 periods and a matching item with 2 children, the result
        /// has 3 period balances of 2 sub-items each. If nothing matches in any period, message is
        /// set and the statement comes back empty.
        /// </summary>
        public Statement GetStatement(string code, DateTime date, string periodName, int periodsCount, out string message)
        {
            message = null;

            lock (syncRoot)
            {

                Statement statement = new Statement();
                DatesHelper.PeriodType pType = DatesHelper.GetPeriodByName(periodName);
                // An unknown period name throws ArgumentException before any server call.
                if (pType == DatesHelper.PeriodType.none)
                    throw new System.ArgumentException(string.Format("Unknown period {0}", periodName));

                // Only the upper bound is checked: 13 throws, while 12 or fewer go on to
                // DatesHelper.GetPeriods.
                if (periodsCount > 12)
                    throw new System.ArgumentException(string.Format("Maximum period count is 12. But not {0}", periodsCount));

                // Periods are derived from the date and the fiscal years of the Client property,
                // so they follow the current client.
                List<Period> periods = DatesHelper.GetPeriods(pType, date, Client.fiscalYears, periodsCount);

                bool findCoaTreeItem = false;
                foreach (var periodItem in periods)
                {

                    TzCommandError ret = _manager.LoadCOATreeByDates(periodItem.dateFrom, periodItem.dateUntil, -1);
                    if (ret != TzCommandError.Success)
                        throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

                    foreach (var coaItem in _manager.COAs[0].TreeItems)
                    {
                        if (string.Compare(coaItem.Code, code, true) == 0)
                        {
                            findCoaTreeItem = true;
                            // The balance comes from FindCOAItem for the period's dates, not from
                            // the tree item being iterated.
                            FenvaVikAPI.COATreeView rowCOATreeViewBase = _manager.FindCOAItem(coaItem.Code, periodItem.dateFrom, periodItem.dateUntil);
                            PeriodBalance balanceBase = new PeriodBalance() { period = periodItem };
                            FillStatementItem(balanceBase, rowCOATreeViewBase, periodItem);
                            statement.periodBalances.Add(balanceBase);

                            foreach (var item in coaItem.Nodes)
                            {
                                FenvaVikAPI.COATreeView rowCOATreeView = _manager.FindCOAItem(item.Code, periodItem.dateFrom, periodItem.dateUntil);
                                StatementItem itemBase = new StatementItem();
                                FillStatementItem(itemBase, rowCOATreeView, periodItem);
                                balanceBase.subItems.Add(itemBase);
                            }
                        }
                    }
                }

                // message stays null when the code was found in at least one period.
                if (!findCoaTreeItem)
                    message = _manager.GetErrorMessage(TzCommandError.CantItemFindInCOA);

                return statement;
            }
        }

        /// <summary>
        /// Evaluates a formula for the current client once per period. If any period's evaluation
        /// yields a non-blank message, the call returns null, discarding earlier periods, and
        /// message holds that period's text. Otherwise each period adds its amount together with
        /// its blank message.
        /// </summary>
        public FormulaStatement GetFormula(string formula, DateTime date, string periodName, int periodsCount, out string message)
        {
            message = string.Empty;
            FormulaStatement statement;
            decimal amount;

            lock (syncRoot)
            {
                statement = new FormulaStatement();

                DatesHelper.PeriodType pType = DatesHelper.GetPeriodByName(periodName);
                if (pType == DatesHelper.PeriodType.none)
                    throw new System.ArgumentException(string.Format("Unknown period {0}", periodName));

                if (periodsCount > 12)
                    throw new System.ArgumentException(string.Format("Maximum period count is 12. But not {0}", periodsCount));

                List<Period> periods = DatesHelper.GetPeriods(pType, date, Client.fiscalYears, periodsCount);

                foreach (var periodItem in periods)
                {
                    TzCommandError ret = _manager.CalcFormulaDatesAndClient(formula, periodItem.dateFrom, periodItem.dateUntil, out amount, out message);
                    if (ret != TzCommandError.Success)
                        throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

                    // The out message is checked even when the calculation returned Success.
                    if (!string.IsNullOrWhiteSpace(message))
                        return null;

                    statement.periods.Add(new PeriodFormula() { amount = amount, message = message, period = periodItem });

                }

                return statement;
            }
        }

        /// <summary>
        /// message comes straight from CheckFormula; the call throws only when the result is not
        /// Success.
        /// </summary>
        public void ValidateFormula(string formula, out string message)
        {
            TzCommandError ret = _manager.CheckFormula(formula, out message);
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));
        }

        /// <summary>
        /// Loads the formula trees and rebuilds each as a MisFormulaTree named after it, with its
        /// nodes converted by LoadFrTreeNodes.
        /// </summary>
        public IList<MisFormulaTree> GetFormulasTrees()
        {
            TzCommandError ret = _manager.LoadFrTrees();
            if (ret != TzCommandError.Success)
                throw new FenvaVikAPIException(ret, _manager.GetErrorMessage(ret));

            List<MisFormulaTree> frTrees = new List<MisFormulaTree>();

            foreach (var frTree in _manager.FrTrees)
            {
                MisFormulaTree formulaTree = new MisFormulaTree();
                formulaTree.name = frTree.Name;
                // Nodes is cast with as to the row list type that LoadFrTreeNodes takes.
                LoadFrTreeNodes(formulaTree.subItems, frTree.Nodes as FenvaVikAPI.DataRowList<FenvaVikAPI.FrTreeView>);
                frTrees.Add(formulaTree);
            }

            return frTrees;
        }

        /// <summary>
        /// Converts nodes depth-first, keeping their order. Group items become MisGroup and every
        /// other item type becomes MisFormula, and the node's fields are mapped onto it. Only
        /// groups with children recurse into their own subItems, so children of formula nodes are
        /// not converted.
        /// </summary>
        private void LoadFrTreeNodes(IList<MisTreeItem> nodes, FenvaVikAPI.DataRowList<FenvaVikAPI.FrTreeView> treeNodes)
        {
            foreach (FenvaVikAPI.FrTreeView treeNode in treeNodes)
            {
                MisTreeItem item;
                if (treeNode.ItemType == TzMisTreeViewItemType.Group)
                    item = new MisGroup();
                else
                    item = new MisFormula();

                Mapper.Map(treeNode, item);

                if (item is MisGroup && treeNode.Nodes.Count > 0)
                    LoadFrTreeNodes((item as MisGroup).subItems, treeNode.Nodes as FenvaVikAPI.DataRowList<FenvaVikAPI.FrTreeView>);

                nodes.Add(item);
            }
        }

        /// <summary>
        /// Copies code, name and balance; the balance is the one FindCOAItem produced for the
        /// period's dates.
        /// </summary>
        private void FillStatementItem(StatementItem item, FenvaVikAPI.COATreeView coaItem, Period period)
        {
            item.code = coaItem.Code;
            item.name = coaItem.Name;
            item.amount = coaItem.Balance;
        }

        /// <summary>
        /// Finds the ReportPrintType member whose name equals name, ignoring case, and returns its
        /// numeric value; -1 means no member matched.
        /// </summary>
        private int GetReportPrintType(string name)
        {
            foreach (object type in Enum.GetValues(typeof(ReportPrintType)))
            {
                if (type.ToString().ToLower() == name.ToLower())
                    return (int)type;
            }

            return -1;
        }
    }
}
