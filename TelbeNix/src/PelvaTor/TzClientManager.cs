using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using FenvaVikAPI;
using IxtaVik;

namespace PelvaTor
{
	/// <summary>
	/// The desktop clients' client of the application server (base of the spreadsheet add-in's
	/// manager): logs in, keeps the global client, fiscal year and VAT period of the session and
	/// loads the client's master data and balances over the query protocol. Balances are cached
	/// per client and dates until ResetBalancesCache. The manager's thread runs it as its
	/// application context (Application.Run(manager)); Dispose ends that message loop.
	/// </summary>
	public class TzClientManager : TzBaseClientManager
	{
		private readonly ApplicationContext context = new ApplicationContext();
		private Control loopInvoker;
		private readonly Dictionary<string, DataRowList<COA>> coaCache = new Dictionary<string, DataRowList<COA>>();
		private readonly Dictionary<string, DataRowList<Account>> accountCache = new Dictionary<string, DataRowList<Account>>();

		public bool DefLoadCOAMonthsBalance { get; set; }
		public bool DefLoadCOAPlainBalance { get; set; }
		public bool DefLoadCOAMirrorsBalance { get; set; }

		public DataRowList<Client> Clients { get; } = new DataRowList<Client>();
		private Client globalClient;
		private Client namedClient;
		private readonly Client noClient = new Client();
		private readonly FiscalYear noFiscalYear = new FiscalYear();
		/// <summary>The global client and its fiscal year; empty ones (ID -1) while none is chosen. Its name is the manager's ClientName.</summary>
		public Client Client { get { return globalClient ?? noClient; } private set { globalClient = value; ClientName = value == null ? null : value.Name; } }
		public FiscalYear FiscalYear { get { return Client.FiscalYear ?? noFiscalYear; } }
		public VATPeriod VatPeriod { get; private set; }

		public DataRowList<Country> Countries { get; } = new DataRowList<Country>();
		public DataRowList<Currency> Currencies { get; } = new DataRowList<Currency>();
		public DataRowList<Language> Languages { get; } = new DataRowList<Language>();
		public DataRowList<Bank> Banks { get; } = new DataRowList<Bank>();
		public DataRowList<VAT> VATCodes { get; } = new DataRowList<VAT>();
		public DataRowList<Party> Parties { get; } = new DataRowList<Party>();
		public DataRowList<Invoice> Invoices { get; } = new DataRowList<Invoice>();
		public DataRowList<Transaction> Transactions { get; } = new DataRowList<Transaction>();
		public DataRowList<Account> Accounts { get; private set; } = new DataRowList<Account>();
		public DataRowList<COA> COAs { get; private set; } = new DataRowList<COA>();

		/// <summary>The context of the message loop the asking thread runs (the end of the loop is posted to that thread).</summary>
		public static implicit operator ApplicationContext(TzClientManager manager)
		{
			manager.loopInvoker = new Control();
			IntPtr handle = manager.loopInvoker.Handle;
			return manager.context;
		}

		protected override bool Done()
		{
			bool done = base.Done();
			Control invoker = loopInvoker;
			if (invoker != null && invoker.InvokeRequired)
				invoker.BeginInvoke(new MethodInvoker(context.ExitThread));
			else
				context.ExitThread();
			return done;
		}

		#region Queries
		/// <summary>A one-row input table of the given columns (name, value pairs).</summary>
		protected static DataTable InputTable(string name, params object[] columns)
		{
			DataTable table = new DataTable(name);
			for (int i = 0; i < columns.Length; i += 2)
				table.Columns.Add((string)columns[i], columns[i + 1].GetType());
			DataRow row = table.NewRow();
			for (int i = 0; i < columns.Length; i += 2)
				row[i / 2] = columns[i + 1];
			table.Rows.Add(row);
			return table;
		}

		/// <summary>Sends a command (with its input tables) and hands the answer's DataSet to read.</summary>
		protected TzCommandError Query(TzCommand cmd, Action<DataSet> read, params DataTable[] input)
		{
			if (!IsConnected || !IsLogined)
				return TzCommandError.DISCONNECT_REQUIRED;
			using (TzQuery query = new TzQuery(cmd))
			{
				foreach (DataTable table in input)
					query.DS.Tables.Add(table);
				query.Empty = input.Length == 0;
				using (TzQuery reply = ProcessQuery(query, false))
				{
					if (reply.Result == TzCommandError.OK && read != null)
						read(reply.DS);
					return reply.Result;
				}
			}
		}

		/// <summary>The rows of an answer's table (by the entity's table) as entities.</summary>
		protected static DataRowList<T> ReadList<T>(DataSet ds, DataRowList<T> list = null, string tableName = null) where T : TzDataRow, new()
		{
			list = list ?? new DataRowList<T>();
			list.Clear();
			DataTable table = tableName != null ? ds.Tables[tableName] : FindTable(ds, new T().TableName);
			if (table != null)
				foreach (DataRow row in table.Rows)
					list.Add(ReadRow<T>(row));
			return list;
		}

		protected static T ReadRow<T>(DataRow row) where T : TzDataRow, new()
		{
			T item = new T();
			item.Import(row);
			return item;
		}

		protected static DataTable FindTable(DataSet ds, string name)
		{
			return ds.Tables.Cast<DataTable>().FirstOrDefault(t => string.Equals(t.TableName, name, StringComparison.OrdinalIgnoreCase));
		}

		protected static object Cell(DataRow row, string column)
		{
			return row.Table.Columns.Contains(column) && row[column] != DBNull.Value ? row[column] : null;
		}
		#endregion

		#region Global client, fiscal year and VAT period
		protected override void OnLogined(TzQuery query)
		{
			base.OnLogined(query);
			if (FindTable(query.DS, "Current") != null)
				ReadClients(query.DS);
			else
				Query(TzCommand.GetGlobalClients, ReadClients);
		}

		/// <summary>
		/// Reads the user's clients with their fiscal years and VAT periods and the current ones
		/// (the "Current" table) from an answer that has them.
		/// </summary>
		private void ReadClients(DataSet ds)
		{
			DataTable fiscalYears = FindTable(ds, new FiscalYear().TableName);
			DataTable vatPeriods = FindTable(ds, new VATPeriod().TableName);
			DataTable userClients = FindTable(ds, "RecentClient");
			ReadList(ds, Clients);
			foreach (Client client in Clients)
			{
				client.FiscalYears.Clear();
				client.VatPeriods.Clear();
				if (fiscalYears != null)
					client.FiscalYears.AddRange(fiscalYears.Rows.Cast<DataRow>().Where(r => Equals(Cell(r, "clientGUID"), client.GUID)).Select(ReadRow<FiscalYear>).OrderBy(fy => fy.DateFrom));
				if (vatPeriods != null)
					client.VatPeriods.AddRange(vatPeriods.Rows.Cast<DataRow>().Where(r => Equals(Cell(r, "clientGUID"), client.GUID)).Select(ReadRow<VATPeriod>).OrderBy(vp => vp.DateFrom));
				// Each client's year as the server picks it for the client (ApplyUserClient): its user row's (RecentClient),
				// else the first not ended, else the last; the current client's is the one chosen (ReadCurrent).
				object fiscalYearFID = userClients == null ? null : userClients.Rows.Cast<DataRow>().Where(r => Equals(Cell(r, "clientGUID"), client.GUID)).Select(r => Cell(r, "fiscalYearFID")).FirstOrDefault();
				client.FiscalYear = client.FiscalYears.FirstOrDefault(fy => fiscalYearFID != null && fy.ID == Convert.ToInt32(fiscalYearFID))
					?? client.FiscalYears.FirstOrDefault(fy => fy.DateUntil > DateTime.Today) ?? client.FiscalYears.LastOrDefault();
			}
			ReadCurrent(ds);
		}

		private void ReadCurrent(DataSet ds)
		{
			DataTable current = FindTable(ds, "Current");
			if (current == null || current.Rows.Count == 0)
				return;
			DataRow row = current.Rows[0];
			object clientGUID = Cell(row, "currClientGUID");
			object clientFID = Cell(row, "currClientFID");
			if (clientGUID != null || clientFID != null)
				Client = Clients.FirstOrDefault(c => clientGUID != null ? Equals(c.GUID, clientGUID) : c.ID == Convert.ToInt32(clientFID));
			if (globalClient == null)
				return;
			object fiscalYearFID = Cell(row, "currFiscalYearFID");
			if (fiscalYearFID != null)
				Client.FiscalYear = Client.FiscalYears.FirstOrDefault(fy => fy.ID == Convert.ToInt32(fiscalYearFID));
			object vatPeriodFID = Cell(row, "currVatPeriodFID");
			if (vatPeriodFID != null)
				VatPeriod = Client.VatPeriods.FirstOrDefault(vp => vp.ID == Convert.ToInt32(vatPeriodFID));
		}

		public TzCommandError SetGlobalClient(Client client)
		{
			if (client == null)
				return TzCommandError.COM_E_CLIENT_NOT_FOUND;
			return Query(TzCommand.SetGlobalClient, ReadClients, InputTable("Current", "currClientGUID", client.GUID, "currClientName", client.Name));
		}

		public TzCommandError SetGlobalClientByName(string clientName)
		{
			return SetGlobalClient(Clients.FirstOrDefault(c => c.Name == clientName));
		}

		public TzCommandError SetGlobalClientByCode(string clientCode)
		{
			return SetGlobalClient(Clients.FirstOrDefault(c => c.Code == clientCode));
		}

		public TzCommandError SetGlobalFiscalYear(FiscalYear fiscalYear)
		{
			if (fiscalYear == null)
				return TzCommandError.WrongInputValues;
			return Query(TzCommand.SetGlobalFiscalYear, ReadCurrent, InputTable("Current", "currFiscalYearFID", fiscalYear.ID, "currFiscalYearDateFrom", fiscalYear.DateFrom));
		}

		public TzCommandError SetGlobalVATPeriod(VATPeriod period)
		{
			if (period == null)
				return TzCommandError.WrongInputValues;
			TzCommandError error = Query(TzCommand.SetGlobalVatPeriod, null, InputTable("Current", "currVatPeriodFID", period.ID, "currVatPeriodDateFrom", period.DateFrom));
			if (error == TzCommandError.OK)
				VatPeriod = period;
			return error;
		}

		/// <summary>The client of a name, the global client for an empty name; msg is "OK" or an "#error" text.</summary>
		public Client FindClientByName(string clientName, out string msg)
		{
			Client client = namedClient = string.IsNullOrEmpty(clientName) ? globalClient : Clients.FirstOrDefault(c => c.Name == clientName);
			msg = client == null ? "#error: Please enter valid Client" : "OK";
			return client;
		}

		public Client FindClient(Guid guid)
		{
			return Clients.FirstOrDefault(c => c.GUID == guid);
		}

		/// <summary>The global client for no ID; clients of two databases may share an ID: the one last found by its name (a cell's) comes first.</summary>
		public Client FindClient(int clientID)
		{
			return clientID <= 0 ? globalClient : namedClient != null && namedClient.ID == clientID ? namedClient : Clients.FirstOrDefault(c => c.ID == clientID);
		}
		#endregion

		#region Master data of the global client
		public TzCommandError LoadCountries()
		{
			return Query(TzCommand.GetCountries, ds => ReadList(ds, Countries));
		}

		/// <summary>The currencies with their daily rates.</summary>
		public TzCommandError LoadCurrencies()
		{
			return Query(TzCommand.CurrencyGet, ds =>
			{
				ReadList(ds, Currencies);
				DataTable rates = FindTable(ds, new CurrencyRate().TableName);
				if (rates != null)
					foreach (Currency currency in Currencies)
						currency.DailyRates.AddRange(rates.Rows.Cast<DataRow>().Select(ReadRow<CurrencyRate>).Where(r => r.CurrencyFID == currency.ID));
			}, InputTable("Settings", "withDailyRates", true));
		}

		public TzCommandError LoadLanguages()
		{
			return Query(TzCommand.LanguageGet, ds => ReadList(ds, Languages));
		}

		public TzCommandError LoadBanks()
		{
			return Query(TzCommand.GetBanks, ds => ReadList(ds, Banks));
		}

		public TzCommandError LoadVATCodes()
		{
			return Query(TzCommand.VatGet, ds => ReadList(ds, VATCodes));
		}

		public TzCommandError LoadParties()
		{
			return Query(TzCommand.LoadParties, ds => ReadList(ds, Parties));
		}

		/// <summary>
		/// The global client's invoices of the debtors (person role 2, as the server filters them)
		/// or the creditors up to the value date (DateTime.MinValue: any date), only the open ones
		/// when isOpen.
		/// </summary>
		public TzCommandError LoadInvoicesByValueDate(DateTime valueDate, bool isDebtor, bool isOpen)
		{
			return Query(TzCommand.LoadInvoices, ds =>
			{
				ReadList(ds, Invoices);
				Invoices.RemoveAll(i => (i.PersonRoleFID == 2) != isDebtor || (valueDate != DateTime.MinValue && i.InvoiceDate > valueDate) || (isOpen && i.Balance == 0));
			});
		}

		/// <summary>The transactions of the global fiscal year with their postings.</summary>
		public TzCommandError LoadTransactions()
		{
			return Query(TzCommand.LoadTransactions, ds =>
			{
				ReadList(ds, Transactions);
				DataTable postings = FindTable(ds, new Posting().TableName);
				if (postings != null)
					foreach (Transaction transaction in Transactions)
						transaction.Postings.AddRange(postings.Rows.Cast<DataRow>().Select(ReadRow<Posting>).Where(p => p.TransactionFID == transaction.ID));
			});
		}
		#endregion

		#region Balances
		public void ResetBalancesCache()
		{
			coaCache.Clear();
			accountCache.Clear();
		}

		private static string CacheKey(Client client, DateTime dateFrom, DateTime dateUntil)
		{
			return client.GUID + "|" + dateFrom.Ticks + "|" + dateUntil.Ticks;
		}

		/// <summary>The accounts of the global client (clientID -1) or a client with their balances in its fiscal year.</summary>
		public TzCommandError LoadAccounts(int clientID)
		{
			Client client = FindClient(clientID);
			if (client == null || client.FiscalYear == null)
				return TzCommandError.COM_E_CLIENT_NOT_FOUND;
			return LoadAccountsByDates(client.FiscalYear.DateFrom, client.FiscalYear.DateUntil, clientID);
		}

		/// <summary>The accounts of a client with their balances between two dates (cached).</summary>
		public TzCommandError LoadAccountsByDates(DateTime dateFrom, DateTime dateUntil, int clientID)
		{
			Client client = FindClient(clientID);
			if (client == null)
				return TzCommandError.COM_E_CLIENT_NOT_FOUND;
			string key = CacheKey(client, dateFrom, dateUntil);
			DataRowList<Account> accounts;
			if (accountCache.TryGetValue(key, out accounts))
			{
				Accounts = accounts;
				return TzCommandError.OK;
			}
			TzCommandError error = Query(TzCommand.GetAccounts, ds => accounts = ReadList<Account>(ds), InputTable("Account", "clientGUID", client.GUID, "dateFrom", dateFrom, "dateUntil", dateUntil));
			if (error == TzCommandError.OK)
				Accounts = accountCache[key] = accounts;
			return error;
		}

		public Account FindAccount(string code, DateTime dateFrom, DateTime dateUntil, int clientID)
		{
			if (LoadAccountsByDates(dateFrom, dateUntil, clientID) != TzCommandError.OK)
				return null;
			return Accounts.FirstOrDefault(a => a.Code == code);
		}

		/// <summary>The charts of accounts of a client with their trees and balances between two dates (cached).</summary>
		public TzCommandError LoadCOATreeByDates(DateTime dateFrom, DateTime dateUntil, int clientID)
		{
			Client client = FindClient(clientID);
			if (client == null)
				return TzCommandError.COM_E_CLIENT_NOT_FOUND;
			string key = CacheKey(client, dateFrom, dateUntil);
			DataRowList<COA> coas;
			if (coaCache.TryGetValue(key, out coas))
			{
				COAs = coas;
				return TzCommandError.OK;
			}
			// GetCOATree answers the tree without its accounts: the account items take theirs from the accounts of those dates.
			TzCommandError error = LoadAccountsByDates(dateFrom, dateUntil, clientID);
			DataRowList<Account> accounts = Accounts;
			if (error == TzCommandError.OK)
				error = Query(TzCommand.GetCOATree, ds => coas = ReadCOAs(ds, accounts, DefLoadCOAPlainBalance), InputTable("COA", "clientGUID", client.GUID, "dateFrom", dateFrom, "dateUntil", dateUntil,
					"generateMonths", DefLoadCOAMonthsBalance, "plainBalance", DefLoadCOAPlainBalance, "withoutMirrors", !DefLoadCOAMirrorsBalance));
			if (error == TzCommandError.OK)
				COAs = coaCache[key] = coas;
			return error;
		}

		/// <summary>The charts (active first, as the server orders them) with their tree items under their parents and their accounts.</summary>
		private static DataRowList<COA> ReadCOAs(DataSet ds, DataRowList<Account> accounts, bool plain)
		{
			DataRowList<COA> coas = ReadList<COA>(ds);
			DataRowList<AccountArea> areas = ReadList<AccountArea>(ds);
			DataRowList<COAView> views = ReadList<COAView>(ds);
			foreach (COA coa in coas)
			{
				coa.COAViews.AddRange(views.Where(v => v.CoaFID == coa.ID));
				coa.AccountAreas.AddRange(areas);
			}
			DataTable treeView = FindTable(ds, new COATreeView().TableName);
			if (treeView == null)
				return coas;
			Dictionary<int, COATreeView> items = new Dictionary<int, COATreeView>();
			List<COATreeView> ordered = new List<COATreeView>();
			foreach (DataRow row in treeView.Rows)
			{
				COATreeView item = ReadRow<COATreeView>(row);
				item.Account = accounts.FirstOrDefault(a => a.ID == item.AccountFID && item.AccountFID > 0);
				// The server signs an item's balance by its side (isCredit) and answers the other amounts of a plain tree unsigned: the balance carried forward takes the balance's sign.
				// An account's item and its mirror's are signed as the account list signs the account (liabilities and revenue credit-positive), whichever side the chart
				// shows them on, so that they add up to the account's balance.
				int side = (item.Type == (int)TzTreeItemType.Account || item.Type == (int)TzTreeItemType.AccountMirror) && item.Account != null && item.IsCredit != (item.Account.AccTypeFID == (int)TzAccountTypeEnum.Liability || item.Account.AccTypeFID == (int)TzAccountTypeEnum.Revenue) ? -1 : 1;
				item.Balance = side * Convert.ToDecimal(Cell(row, "balance") ?? 0m);
				item.BalanceCF = side * Convert.ToDecimal(Cell(row, "balanceCF") ?? 0m) * (plain && item.IsCredit ? -1 : 1);
				item.Budget = Convert.ToDecimal(Cell(row, "budget") ?? 0m);
				item.AccountArea = areas.FirstOrDefault(a => a.ID == item.AccAreaFID);
				items[item.ID] = item;
				ordered.Add(item);
			}
			foreach (COATreeView item in ordered)
			{
				COATreeView parent, group;
				if (item.GroupID > 0 && items.TryGetValue(item.GroupID, out group))
					item.Group = group;
				if (item.ParentID > 0 && items.TryGetValue(item.ParentID, out parent))
					parent.Nodes.Add(item);
				else
				{
					COA coa = coas.FirstOrDefault(c => c.ID == item.CoaFID);
					if (coa != null)
						coa.Nodes.Add(item);
				}
			}
			return coas;
		}

		public COATreeView[] FindCOAItems(string code, DateTime dateFrom, DateTime dateUntil, int clientID = -1)
		{
			if (LoadCOATreeByDates(dateFrom, dateUntil, clientID) != TzCommandError.OK || COAs.Count == 0)
				return new COATreeView[0];
			return COAs[0].TreeItems.Where(i => i.Code == code).ToArray();
		}

		public COATreeView FindCOAItem(string code, DateTime dateFrom, DateTime dateUntil, int clientID = -1)
		{
			return FindCOAItems(code, dateFrom, dateUntil, clientID).FirstOrDefault();
		}

		/// <summary>Balance and budget of an account on a cost center; res is "OK" or an "#error" text.</summary>
		public CCDataAmount GetCCAmounts(string clientName, string code, string ccCode, DateTime dateFrom, DateTime dateUntil, out string res)
		{
			Client client = FindClientByName(clientName, out res);
			if (client == null)
				return null;
			CCDataAmount amounts = null;
			TzCommandError error = Query(TzCommand.GetCCAmounts, ds =>
			{
				DataTable table = ds.Tables.Count > 0 ? ds.Tables[0] : null;
				DataRow row = table == null ? null : table.Rows.Cast<DataRow>().FirstOrDefault(r => Convert.ToString(Cell(r, "code")) == code);
				if (row != null)
				{
					amounts = new CCDataAmount();
					amounts.balAmount = Convert.ToDecimal(Cell(row, "balAmount") ?? 0m);
					amounts.balFcAmount = Convert.ToDecimal(Cell(row, "balFcAmount") ?? 0m);
					amounts.budgetAmount = Convert.ToDecimal(Cell(row, "budgetAmount") ?? 0m);
				}
			}, InputTable("CC", "clientGUID", client.GUID, "ccCode", ccCode ?? string.Empty, "dateFrom", dateFrom, "dateUntil", dateUntil));
			// The server answers a row for every account of the client on a known cost centre: no row, an unknown account or cost centre.
			res = error != TzCommandError.OK ? "#error: " + GetErrorMessage(error) : amounts == null ? "#error: Please enter valid Code" : "OK";
			return error == TzCommandError.OK ? amounts : null;
		}

		/// <summary>
		/// The balance of a financial report line (name) under its group (subnodeName) between two
		/// dates, and its formula when it is a formula line.
		/// </summary>
		public TzCommandError GetFrValueByNameDatesAndClient(string subnodeName, string name, DateTime dateFrom, DateTime dateUntil, out decimal value, out string formula, int clientID)
		{
			decimal found = 0;
			string foundFormula = null;
			Client client = FindClient(clientID);
			if (client == null)
			{
				value = 0;
				formula = null;
				return TzCommandError.COM_E_CLIENT_NOT_FOUND;
			}
			TzCommandError error = Query(TzCommand.GetFRTreeViewData, ds =>
			{
				DataTable table = ds.Tables.Count > 0 ? ds.Tables[0] : null;
				if (table == null)
					return;
				DataRow[] rows = table.Rows.Cast<DataRow>().ToArray();
				DataRow group = rows.FirstOrDefault(r => Convert.ToString(Cell(r, "name")) == subnodeName);
				DataRow line = rows.FirstOrDefault(r => Convert.ToString(Cell(r, "name")) == name
					&& (group == null || Equals(Cell(r, "parentID"), Cell(group, table.Columns[0].ColumnName))));
				if (line == null)
					return;
				found = Convert.ToDecimal(Cell(line, "balance") ?? 0m);
				foundFormula = Convert.ToString(Cell(line, "formula"));
			}, InputTable("FrTree", "clientGUID", client.GUID, "dateFrom", dateFrom, "dateUntil", dateUntil));
			value = found;
			formula = foundFormula;
			return error;
		}
		#endregion
	}

	/// <summary>The amounts of an account on a cost center (the answer of GetCCAmounts).</summary>
	public class CCDataAmount
	{
		public decimal balAmount;
		public decimal balFcAmount;
		public decimal budgetAmount;
	}
}
