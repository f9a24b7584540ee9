using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using FenvaVikAPI;
using FenvaVikAPI.DataView;
using IxtaVik;

namespace TelneZaClient
{
	/// <summary>
	/// The client of the application server that the REST server's sessions use (base of its
	/// RestClientManager): logs in and loads/saves the FenvaVikAPI entities over the query protocol.
	/// The session, global client and master data lists are the desktop client's (PelvaTor); this
	/// class adds the user, the saves and deletes, reports and data views.
	/// </summary>
	public class TzClientManager : PelvaTor.TzClientManager
	{
		/// <summary>A login drops an older session of the same user instead of failing.</summary>
		public bool IsDropUser { get; set; }

		/// <summary>Errors are shown in message boxes; without a GUI they only come back as results.</summary>
		public bool WithGUI
		{
			get { return withMessages; }
			set { withMessages = value; }
		}

		/// <summary>Commands may run while others are still waiting for their answers.</summary>
		public bool IsAsyncCommands { get; set; }

		/// <summary>Cached account balances are dropped after every save that books.</summary>
		public bool AutoResetBalanceCache { get; set; }

		/// <summary>The server ended the session (its login was taken over or it was kicked).</summary>
		public bool IsKicked { get; private set; }

		/// <summary>The session's language (LCID).</summary>
		public int LocalizationID { get; set; } = 0x409;

		public UserAccount UserAccount { get; private set; } = new UserAccount();
		public DataRowList<UserAccount> UserAccounts { get; } = new DataRowList<UserAccount>();
		private readonly Defaults defaults = new Defaults();
		/// <summary>The default number ranges of the session's fiscal year and their current numbers, as the server has them now.</summary>
		public Defaults Defaults { get { LoadDefaults(); return defaults; } }
		public DataRowList<Interest> Interests { get; } = new DataRowList<Interest>();
		public DataRowList<Partner> Partners { get; } = new DataRowList<Partner>();
		public DataRowList<Depreciation> Depreciations { get; } = new DataRowList<Depreciation>();
		public DataRowList<BankAccount> BankAccounts { get; } = new DataRowList<BankAccount>();
		public DataRowList<Budget> Budgets { get; } = new DataRowList<Budget>();
		public DataRowList<PayType> PayTypes { get; } = new DataRowList<PayType>();
		public DataRowList<PayTerm> PayTerms { get; } = new DataRowList<PayTerm>();
		public DataRowList<NumRange> NumRanges { get; } = new DataRowList<NumRange>();
		public DataRowList<CostCenter> CostCenters { get; } = new DataRowList<CostCenter>();
		public DataRowList<Payment> ManualPayments { get; } = new DataRowList<Payment>();
		public DataRowList<Report> Reports { get; } = new DataRowList<Report>();
		public DataRowList<RepLanguage> RepLanguages { get; } = new DataRowList<RepLanguage>();
		public DataRowList<ReportJob> ReportJobs { get; } = new DataRowList<ReportJob>();
		public DataRowList<FrTree> FrTrees { get; } = new DataRowList<FrTree>();

		#region Session
		/// <summary>The sessions run without a display: messages come back as results, no message window.</summary>
		protected override void Init()
		{
			clientSettings = OnCreateSettings();
		}

		/// <summary>Connects to serverIP (address[:port]) and logs in; false with the server's message.</summary>
		public bool Login2(string serverIP, string userName, string password, out string message)
		{
			ServerAddress = serverIP;
			LoginName = userName;
			clientSettings.Password = password;
			IsKicked = false;
			bool done = Login(null, true);
			message = done ? null : LoginMsg;
			return done;
		}

		/// <summary>Logs out (when logged in) and closes the connection.</summary>
		public void Logout2()
		{
			if (IsLogined && IsConnected)
				Logout();
			IsLogined = false;
			Disconnect(false);
		}

		protected override void OnDisconnectRequired()
		{
			IsKicked = true;
			base.OnDisconnectRequired();
		}
		#endregion

		#region Queries
		/// <summary>An entity's row as the one-row input table of its table.</summary>
		private static DataTable RowTable(TzDataRow row)
		{
			return row.ExportToDataTable();
		}

		/// <summary>Sends the entity and reads the answer's row of its table back into it.</summary>
		private TzCommandError Send<T>(TzCommand cmd, T row) where T : TzDataRow
		{
			return Query(cmd, ds => ReadBack(ds, row), RowTable(row));
		}

		/// <summary>
		/// Sends a find query (the row's key cells set by key) and gives the first row the answer has
		/// (null when none), the rest of the answer read into it by read.
		/// </summary>
		private TzCommandError Find<T>(TzCommand cmd, out T found, Action<T> key, Action<DataSet, T> read = null) where T : TzDataRow, new()
		{
			T input = new T();
			key(input);
			T row = null;
			TzCommandError error = Query(cmd, ds =>
			{
				row = ReadList<T>(ds).FirstOrDefault();
				if (row != null && read != null)
					read(ds, row);
			}, RowTable(input));
			found = row;
			return error == TzCommandError.OK && row == null ? TzCommandError.InvDataRecord : error;
		}

		private TzCommandError Load<T>(TzCommand cmd, DataRowList<T> list) where T : TzDataRow, new()
		{
			return Query(cmd, ds => ReadList(ds, list));
		}

		private TzCommandError Booked(TzCommandError error)
		{
			if (error == TzCommandError.OK && AutoResetBalanceCache)
				ResetBalancesCache();
			return error;
		}
		#endregion

		#region User
		/// <summary>
		/// The server's users, each once with its profile (its ID in the session's client database,
		/// its group): GetObbenixUsers lists a user once for each of its open sessions, and the system
		/// logins.
		/// </summary>
		public TzCommandError LoadUserAccounts()
		{
			DataRowList<UserAccount> sessions = new DataRowList<UserAccount>();
			TzCommandError error = Load(TzCommand.GetObbenixUsers, sessions);
			UserAccounts.Clear();
			foreach (string login in sessions.Where(u => !u[TzUserAccountFrnFilter.IsSystem].BooleanValue).Select(u => u.Login).Distinct(StringComparer.OrdinalIgnoreCase))
			{
				UserAccount user = new UserAccount();
				if (error == TzCommandError.OK)
					error = Query(TzCommand.GetProfile, ds => ReadBack(ds, user), InputTable("UserAccount", "login", login));
				UserAccounts.Add(user);
			}
			return error;
		}

		/// <summary>The profile of the logged-in user (or of the given one).</summary>
		public TzCommandError LoadUserProfile(UserAccount user)
		{
			UserAccount profile = user ?? new UserAccount();
			TzCommandError error = Query(TzCommand.GetProfile, ds => ReadBack(ds, profile), InputTable("UserAccount", "login", user == null || string.IsNullOrEmpty(user.Login) ? LoginName : user.Login));
			if (error == TzCommandError.OK)
				UserAccount = profile;
			return error;
		}

		/// <summary>The profile's name, e-mail and phone (the other fields as the server has them) through the profile change.</summary>
		public TzCommandError SaveUserProfile(IUserAccount user)
		{
			UserAccount row = user as UserAccount;
			if (row == null)
				return TzCommandError.WrongInputValues;
			TzCommandError error = LoadUserProfile(null);
			if (error != TzCommandError.OK)
				return error;
			UserAccount.Name = row.Name;
			UserAccount.Email = row.Email;
			UserAccount.Phone = row.Phone;
			UserAccount profile = UserAccount;
			error = Query(TzCommand.ChangeProfile, ds => ReadBack(ds, profile), ProfileTable(false, string.Empty, string.Empty));
			if (error == TzCommandError.OK)
				row.Import(profile);
			return error;
		}

		/// <summary>
		/// The user's own password, through the profile change (the server checks the old password
		/// there); the profile goes with it as the server has it.
		/// </summary>
		public TzCommandError ChangeUserPassword(string oldPassword, string newPassword)
		{
			TzCommandError error = LoadUserProfile(null);
			if (error != TzCommandError.OK)
				return error;
			return Query(TzCommand.ChangeProfile, null, ProfileTable(true, oldPassword, newPassword));
		}

		/// <summary>The profile change's input: the loaded profile's fields, with or without a new password.</summary>
		private DataTable ProfileTable(bool changePassword, string oldPassword, string newPassword)
		{
			DataTable table = InputTable("UserAccount", "login", LoginName, "changePassword", changePassword, "passwordUser", oldPassword, "passwordNew", newPassword, "passwordConfirm", newPassword);
			foreach (string field in new[] { "name", "street", "zipCode", "city", "country", "businessEMail", "businessEMail2", "privateEMail", "businessPhone", "mobilePhone" })
				table.Rows[0][table.Columns.Add(field, typeof(string))] = UserAccount[field].StringValue;
			return table;
		}

		public TzCommandError GetUserCustomSettings(string applicationID, ref string settings, UserAccount user)
		{
			string read = settings;
			TzCommandError error = Query(TzCommand.GetUserCustomSettings, ds =>
			{
				DataTable table = FindTable(ds, "UserAccount");
				if (table != null && table.Rows.Count > 0)
					read = Convert.ToString(table.Rows[0]["settings"]);
			}, InputTable("UserAccount", "applicationID", applicationID, "userID", SettingsUser(user).ID));
			settings = read;
			return error;
		}

		public TzCommandError SaveUserCustomSettings(string applicationID, string settings, UserAccount user)
		{
			return Query(TzCommand.SaveUserCustomSettings, null, InputTable("UserAccount", "userID", SettingsUser(user).ID, "applicationID", applicationID, "settings", settings ?? string.Empty));
		}

		/// <summary>The given user, else the session's own as its profile gives it now (its ID in the session's client database).</summary>
		private UserAccount SettingsUser(UserAccount user)
		{
			if (user == null)
				LoadUserProfile(null);
			return user ?? UserAccount;
		}
		#endregion

		#region Clients and fiscal years
		/// <summary>
		/// A new client is made (NewClient), then the user's clients are read again, the new one among
		/// them, with the session's own client (none: none) chosen again; a changed one, the session's current client, is imported
		/// over its row (ImportClient as an update: the server's client manager takes the changes) and the session's list takes it.
		/// </summary>
		public TzCommandError SaveClient(Client client)
		{
			if (client.IsNew)
			{
				TzCommandError error = Send(TzCommand.NewClient, client);
				return error == TzCommandError.OK ? SetGlobalClient(Client) : error;
			}
			TzCommandError saved = Query(TzCommand.ImportClient, ds => ReadBack(ds, client), RowTable(client), InputTable("ImportSettings", "ImportKind", (int)TzImportKind.Update, "withConfirmation", false));
			if (saved == TzCommandError.OK)
				Clients.FirstOrDefault(c => c.GUID == client.GUID)?.Import(client);
			return saved;
		}

		/// <summary>Reloads the user's clients with their fiscal years (client's list included).</summary>
		public TzCommandError LoadFiscalYears(Client client)
		{
			if (client == null)
				return TzCommandError.COM_E_CLIENT_NOT_FOUND;
			return Query(TzCommand.GetGlobalClients, null) == TzCommandError.OK ? SetGlobalClient(client) : TzCommandError.COM_E_CLIENT_NOT_FOUND;
		}

		/// <summary>Saves a year; a new one joins the client's years (as a reload of the clients reads them), so the session can choose it.</summary>
		public TzCommandError SaveFiscalYear(FiscalYear fiscalYear)
		{
			TzCommandError error = Booked(Send(TzCommand.SaveFY, fiscalYear));
			if (error == TzCommandError.OK && Client.FiscalYears.All(fy => fy.ID != fiscalYear.ID))
				Client.FiscalYears.Insert(Client.FiscalYears.Count(fy => fy.DateFrom < fiscalYear.DateFrom), fiscalYear);
			return error;
		}

		public TzCommandError DeleteFiscalYear(FiscalYear fiscalYear)
		{
			return Query(TzCommand.DeleteFY, null, InputTable("FiscalYear", "fiscalYearID", fiscalYear.ID));
		}
		#endregion

		#region Master data
		public TzCommandError LoadInterests() { return Load(TzCommand.InterestGet, Interests); }
		public TzCommandError LoadPartners() { return Load(TzCommand.PartnerGet, Partners); }
		public TzCommandError LoadDepreciations() { return Load(TzCommand.DepreciationGet, Depreciations); }
		public TzCommandError LoadBankAccounts() { return Load(TzCommand.GetBankAccounts, BankAccounts); }
		public TzCommandError LoadBudgets() { return Load(TzCommand.BudgetGetList, Budgets); }
		public TzCommandError LoadPayTypes() { return Load(TzCommand.PayTypeGet, PayTypes); }
		public TzCommandError LoadPayTerms() { return Load(TzCommand.PayTermGet, PayTerms); }
		public TzCommandError LoadNumRanges() { return Load(TzCommand.NumRangeGet, NumRanges); }

		/// <summary>
		/// The defaults' number ranges: the server numbers every kind of booking (simple and compound
		/// ones, invoices, manual and ESR payments, payment runs) that has no range of its own from
		/// its fiscal year's default range (IsDefault), each with that range's current number.
		/// </summary>
		public TzCommandError LoadDefaults()
		{
			TzCommandError error = LoadNumRanges();
			NumRange range = NumRanges.FirstOrDefault(r => r[TzNumRangeFrnFilter.IsDefault].BooleanValue);
			int id = range == null ? 0 : range.ID, current = range == null ? 0 : range.CurrNum;
			defaults.DefSimpleNumRangeFID = defaults.DefCompoundNumRangeFID = defaults.DefPurchaseInvoiceNumRangeFID = defaults.DefSalesInvoiceNumRangeFID = defaults.DefPurchaseManualNumRangeFID
				= defaults.DefSalesManualNumRangeFID = defaults.DefPurchasePaymentRunNumRangeFID = defaults.DefSalesPaymentRunNumRangeFID = defaults.DefESRPaymentNumRangeFID = id;
			defaults.DefSimpleCurrNum = defaults.DefCompoundCurrNum = defaults.DefPurchaseInvoiceCurrNum = defaults.DefSalesInvoiceCurrNum = defaults.DefPurchaseManualCurrNum
				= defaults.DefSalesManualCurrNum = defaults.DefPurchasePaymentRunCurrNum = defaults.DefSalesPaymentRunCurrNum = defaults.DefESRPaymentCurrNum = current;
			return error;
		}
		public TzCommandError LoadCostCenters() { return Load(TzCommand.GetCCTreeItems, CostCenters); }

		public TzCommandError SaveBank(Bank bank) { return Send(TzCommand.SaveBank, bank); }
		public TzCommandError DeleteBank(Bank bank) { return Send(TzCommand.DeleteBank, bank); }
		public TzCommandError SaveBankAccount(BankAccount account) { return Send(TzCommand.SaveBankAccount, account); }
		public TzCommandError DeleteBankAccount(BankAccount account) { return Send(TzCommand.DeleteBankAccount, account); }
		public TzCommandError SaveCostCenter(CostCenter costCenter) { return Send(TzCommand.SaveCCTreeItem, costCenter); }

		public VAT FindVAT(string code)
		{
			if (VATCodes.Count == 0)
				LoadVATCodes();
			return VATCodes.FirstOrDefault(v => v.Code == code);
		}

		/// <summary>
		/// The VAT share of a gross amount (or of the net amount when not inclusive) at the code's
		/// rate, into the posting with the code's account; the posting's amount is the net amount
		/// (the server books amount and VAT amount apart).
		/// </summary>
		public void FillVATPostingAmount(Posting posting, VAT vat, decimal grossAmount, decimal grossFcAmount, bool isInclusive)
		{
			if (vat == null)
				return;
			decimal rate = vat.Rate / 100m;
			decimal factor = isInclusive ? rate / (1m + rate) : rate;
			posting.VatFID = vat.ID;
			posting.VatAccountFID = vat.AccountFID;
			posting.VatPercent = vat.Rate;
			posting.VatAmount = Math.Round(grossAmount * factor, 2);
			posting.VatFcAmount = Math.Round(grossFcAmount * factor, 2);
			posting.Amount = isInclusive ? grossAmount - posting.VatAmount : grossAmount;
			posting.FcAmount = isInclusive ? grossFcAmount - posting.VatFcAmount : grossFcAmount;
		}

		public TzCommandError GetCustomClientSettings(string name, out string value)
		{
			string read = null;
			TzCommandError error = Query(TzCommand.ClientSettingsGet, ds =>
			{
				DataTable table = FindTable(ds, "ClientSettings");
				DataRow row = table == null ? null : table.Rows.Cast<DataRow>().FirstOrDefault(r => Convert.ToString(Cell(r, "name")) == name);
				read = row == null ? null : Convert.ToString(Cell(row, "value"));
			});
			value = read;
			return error;
		}

		public TzCommandError GetCustomClientSettingsNames(out string[] names)
		{
			string[] read = new string[0];
			TzCommandError error = Query(TzCommand.ClientSettingsGet, ds =>
			{
				DataTable table = FindTable(ds, "ClientSettings");
				if (table != null)
					read = table.Rows.Cast<DataRow>().Select(r => Convert.ToString(Cell(r, "name"))).ToArray();
			});
			names = read;
			return error;
		}

		public TzCommandError SaveCustomClientSettings(string name, string value)
		{
			return Query(TzCommand.ClientSettingsSave, null, InputTable("ClientSettings", "name", name, "value", value ?? string.Empty));
		}
		#endregion

		#region Chart of accounts
		/// <summary>The tree of the global client in its current fiscal year.</summary>
		public TzCommandError LoadCOATree()
		{
			if (FiscalYear == null)
				return TzCommandError.COM_E_CLIENT_NOT_FOUND;
			return LoadCOATreeByDates(FiscalYear.DateFrom, FiscalYear.DateUntil, -1);
		}

		/// <summary>
		/// A tree item as the chart's save takes it (SaveCOATreeItem): the item's row with the save's
		/// columns (its key as the source item, not moved, its type as a byte: an account item is
		/// TypeAccount there), its assignment and, for an account item, its account (the code and name
		/// the item's: a chart whose items edit their accounts updates the account with them); the saved
		/// rows are read back. The cached trees and accounts are dropped, also after a refused save (its
		/// caller changed the cached item), so the next load gives what is stored.
		/// </summary>
		public TzCommandError SaveCOATreeView(COATreeView item)
		{
			TzTreeItemType type = item.Type == (int)TzTreeItemType.Account ? TzTreeItemType.TypeAccount : (TzTreeItemType)item.Type;
			List<DataTable> tables = new List<DataTable> { With(RowTable(item), "coaTreeViewID_Src", item.ID, "coaTreeViewID_Dst", -1, "action", false, "type", (byte)type,
				"name2usage", item.Name2Usage, "linesBefore", item.LinesBefore, "isInvisible", item.IsInvisible, "pageBefore", item.PageBefore), InputTable("Assignment", "capitalPartnerFID", item.CapitalPartnerFID,
				"interestFID", item.InterestFID, "liquidityGroupFID", item.LiquidityGroupFID, "privatePartnerFID", item.PrivatePartnerFID, "depreciationFID", item.DepreciationFID) };
			Account account = item.Account;
			if (account != null)
			{
				// the account's balance is a figure of the loaded dates, and no column of the account keeps a cost centre
				DataTable stored = RowTable(account);
				stored.Columns.Remove(account[TzAccountFilter.Balance].Name);
				tables.Add(With(stored, "code", item.Code, "name", item.Name, "accTypeFID", account.AccTypeFID, "currencyFID", account.CurrencyFID, "vatFID", account.VatFID,
					"costCenterFID", -1, "noAccDetails", account.NoAccDetails, "isCcRequired", account.IsCcRequired,
					"noZeroPrint", account[TzAccountFilter.NoZeroPrint].BooleanValue, "noDirectPosting", account.NoDirectPosting, "startingBalance", account.StartingBalance,
					"startingBalanceFC", account.StartingBalanceFC, "inclInValuation", account.InclInValuation));
			}
			TzCommandError error = Query(TzCommand.SaveCOATreeItem, ds =>
			{
				ReadBack(ds, item);
				if (account != null)
					ReadBack(ds, account);
			}, tables.ToArray());
			ResetBalancesCache();
			return error;
		}

		/// <summary>The one-row table with the columns given (name, value pairs) set, each of its value's type.</summary>
		private static DataTable With(DataTable table, params object[] columns)
		{
			for (int i = 0; i < columns.Length; i += 2)
			{
				string name = (string)columns[i];
				if (table.Columns.Contains(name))
					table.Columns.Remove(name);
				table.Columns.Add(name, columns[i + 1].GetType());
				table.Rows[0][name] = columns[i + 1];
			}
			return table;
		}

		public TzCommandError LoadFrTrees()
		{
			return Query(TzCommand.GetFRTrees, ds =>
			{
				ReadList(ds, FrTrees);
				DataTable views = FindTable(ds, new FrTreeView().TableName);
				if (views == null)
					return;
				List<KeyValuePair<DataRow, FrTreeView>> items = views.Rows.Cast<DataRow>().Select(r => new KeyValuePair<DataRow, FrTreeView>(r, ReadRow<FrTreeView>(r))).ToList();
				foreach (KeyValuePair<DataRow, FrTreeView> item in items)
				{
					int parentID = Convert.ToInt32(Cell(item.Key, "tz_ParentFID") ?? -1);
					FrTreeView parent = items.Select(i => i.Value).FirstOrDefault(v => v.ID == parentID && parentID > 0);
					if (parent != null)
						parent.Nodes.Add(item.Value);
					else
					{
						FrTree tree = FrTrees.FirstOrDefault(t => t.ID == Convert.ToInt32(Cell(item.Key, "tz_FKTree") ?? -1));
						if (tree != null)
							tree.Nodes.Add(item.Value);
					}
				}
				// an item with items under it is a group, the others are formulas
				foreach (FrTreeView view in items.Select(i => i.Value).Where(v => v.Nodes.Count == 0))
					view.ItemType = (TzMisTreeViewItemType)1;
			});
		}

		public TzCommandError CheckFormula(string formula, out string message)
		{
			decimal amount;
			return CalcFormulaDatesAndClient(formula, FiscalYear == null ? DateTime.Today : FiscalYear.DateFrom, FiscalYear == null ? DateTime.Today : FiscalYear.DateUntil, out amount, out message);
		}

		/// <summary>A formula's value between two dates for the global client; its problem in message.</summary>
		public TzCommandError CalcFormulaDatesAndClient(string formula, DateTime dateFrom, DateTime dateUntil, out decimal amount, out string message)
		{
			decimal value = 0m;
			string msg = null;
			TzCommandError error = Query(TzCommand.FormulaCalc, ds =>
			{
				DataTable table = FindTable(ds, "FRFormula");
				if (table == null || table.Rows.Count == 0)
					return;
				object v = Cell(table.Rows[0], "value");
				value = v == null ? 0m : Convert.ToDecimal(v);
				msg = Convert.ToString(Cell(table.Rows[0], "message"));
			}, InputTable("FRFormula", "formula", formula ?? string.Empty, "dateFrom", dateFrom, "dateUntil", dateUntil, "clientGUID", Client == null ? Guid.Empty : Client.GUID));
			amount = value;
			message = msg;
			return error;
		}

		/// <summary>The postings of an account between two dates (BalancePosting rows), from the account's statement.</summary>
		public TzCommandError GetAccountPostings(int accountID, DateTime dateFrom, DateTime dateUntil, out IData data)
		{
			DataRowList<BalancePosting> postings = new DataRowList<BalancePosting>();
			TzCommandError error = Query(TzCommand.GetAccountStatement, ds => ReadList(ds, postings, ds.Tables.Count > 0 ? ds.Tables[0].TableName : null),
				InputTable("Search", "accountID", accountID, "dateFrom", dateFrom, "dateUntil", dateUntil));
			data = postings;
			return error;
		}
		#endregion

		#region Transactions, parties, invoices, payments
		public TzCommandError LoadTransaction(Transaction transaction) { return Query(TzCommand.GetTransaction, ds => ReadTransaction(ds, transaction), RowTable(transaction)); }

		/// <summary>A transaction with its postings from the answer that has both.</summary>
		private static void ReadTransaction(DataSet ds, Transaction transaction)
		{
			ReadBack(ds, transaction);
			ReadList(ds, transaction.Postings);
		}

		public TzCommandError SaveTransaction(Transaction transaction)
		{
			return Booked(Query(TzCommand.SaveTransaction, ds => ReadBack(ds, transaction), RowTable(transaction), ListTable(transaction.Postings)));
		}

		public TzCommandError DeleteTransaction(Transaction transaction)
		{
			return Booked(Query(TzCommand.DeleteTransaction, null, InputTable("Transaction", "transactionID", transaction.Guid)));
		}

		/// <summary>The rows of a list as one input table (of the list's entity table).</summary>
		private static DataTable ListTable<T>(DataRowList<T> rows) where T : TzDataRow, new()
		{
			DataTable table = new T().ExportToDataTable().Clone();
			foreach (T row in rows)
				row.ExportToDataRow(table);
			return table;
		}

		private static void ReadBack(DataSet ds, TzDataRow row, string tableName = null)
		{
			DataTable table = FindTable(ds, tableName ?? row.TableName);
			if (table != null && table.Rows.Count > 0)
				row.Import(table.Rows[0]);
		}

		private static TzPersonRole Role(bool debtorOrCreditor)
		{
			return debtorOrCreditor ? TzPersonRole.Debtor : TzPersonRole.Creditor;
		}

		public TzCommandError FindTransaction(int docNum, out Transaction transaction)
		{
			return Find(TzCommand.FindTransaction, out transaction, t => t[TzTransactionFilter.DocumentFID].Value = docNum, ReadTransaction);
		}

		public TzCommandError LoadParty(Party party)
		{
			return Query(TzCommand.GetParty, ds => ReadParty(ds, party), RowTable(party), InputTable("Settings", "withAdditionalData", true));
		}

		/// <summary>A party with its contact person, debtor and creditor (their persons and pay methods) from an answer of GetParty's tables.</summary>
		private static void ReadParty(DataSet ds, Party party)
		{
			ReadBack(ds, party);
			ReadBack(ds, party.Person, "PartyPerson");
			ReadBack(ds, party.Debtor);
			ReadBack(ds, party.Debtor.Person, "DebtorPerson");
			ReadBack(ds, party.Creditor);
			ReadBack(ds, party.Creditor.Person, "CreditorPerson");
			party.Debtor.PayMethods.Clear();
			party.Creditor.PayMethods.Clear();
			DataTable payMethods = FindTable(ds, new PayMethod().TableName);
			if (payMethods != null)
				foreach (PayMethod method in payMethods.Rows.Cast<DataRow>().Select(ReadRow<PayMethod>))
					(method[TzPayMethodFilter.PersonRoleFID].IntValue == (int)TzPersonRole.Creditor ? party.Creditor.PayMethods : party.Debtor.PayMethods).Add(method);
		}
		public TzCommandError SaveParty(Party party)
		{
			party.Person[TzPersonFilter.PersonRole].Value = (int)TzPersonRole.CompanyContactPerson;
			return Query(TzCommand.SaveParty, ds => ReadBack(ds, party), RowTable(party), RowTable(party.Person));
		}
		public TzCommandError DeleteParty(Party party) { return Send(TzCommand.DeleteParty, party); }
		public TzCommandError SaveDebtor(Debtor debtor) { return SaveRole(TzCommand.SaveDebtor, debtor, debtor.PartyFID, debtor.Person, debtor.PayMethods); }
		public TzCommandError DeleteDebtor(Debtor debtor) { return Send(TzCommand.DeleteDebtor, debtor); }
		public TzCommandError SaveCreditor(Creditor creditor) { return SaveRole(TzCommand.SaveCreditor, creditor, creditor.PartyFID, creditor.Person, creditor.PayMethods); }

		/// <summary>
		/// A debtor or creditor with its person (the party's in that role: the server sets them for a
		/// new role only) and pay methods, as the server saves them; the saved rows are read back.
		/// </summary>
		private TzCommandError SaveRole(TzCommand cmd, TzDataRow role, int partyFID, Person person, DataRowList<PayMethod> payMethods)
		{
			person[TzPersonFilter.PartyFID].Value = partyFID;
			person[TzPersonFilter.PersonRole].Value = (int)Role(cmd == TzCommand.SaveDebtor);
			return Query(cmd, ds =>
			{
				ReadBack(ds, role);
				ReadBack(ds, person);
				if (FindTable(ds, new PayMethod().TableName) != null)
					ReadList(ds, payMethods);
			}, RowTable(role), RowTable(person), ListTable(payMethods));
		}
		public TzCommandError DeleteCreditor(Creditor creditor) { return Send(TzCommand.DeleteCreditor, creditor); }

		public TzCommandError FindParty(int partyNum, out Party party)
		{
			return Find(TzCommand.FindParty, out party, p => p[TzPartyFilter.PartyNumber].Value = partyNum, ReadParty);
		}

		public TzCommandError FindFreeParty(string freePartyNum, out Party party)
		{
			return Find(TzCommand.FindFreeParty, out party, p => p[TzPartyFilter.PartyFreeNumber].Value = freePartyNum, ReadParty);
		}

		public TzCommandError LoadInvoices() { return Load(TzCommand.LoadInvoices, Invoices); }
		/// <summary>
		/// An invoice with its booking (the transaction of the invoice's key, as GetInvoice reads
		/// it) and the postings that paid it.
		/// </summary>
		public TzCommandError LoadInvoice(Invoice invoice)
		{
			DataTable invoiceTable = RowTable(invoice);
			invoiceTable.Columns.Add("withPaymentPostings", typeof(bool));
			invoiceTable.Rows[0]["withPaymentPostings"] = true;
			return Query(TzCommand.GetInvoice, ds =>
			{
				ReadBack(ds, invoice);
				ReadBack(ds, invoice.Transaction);
				ReadList(ds, invoice.Transaction.Postings);
				ReadList(ds, invoice.PaymentPostings, "PaymentPosting");
			}, invoiceTable, RowTable(new Transaction { ID = invoice.ID }));
		}
		public TzCommandError SaveInvoice(Invoice invoice)
		{
			return Booked(Query(TzCommand.SaveInvoice, ds => ReadBack(ds, invoice), RowTable(invoice), RowTable(invoice.Transaction), ListTable(invoice.Transaction.Postings)));
		}
		public TzCommandError DeleteInvoice(Invoice invoice) { return Booked(Send(TzCommand.DeleteInvoice, invoice)); }

		public TzCommandError FindInvoice(int invoiceNum, bool debtorOrCreditor, out Invoice invoice)
		{
			return Find(TzCommand.FindInvoice, out invoice, i => { i.InvoiceNum = invoiceNum; i.PersonRoleFID = (int)Role(debtorOrCreditor); });
		}

		public TzCommandError FindFreeInvoice(string freeInvoiceNum, bool debtorOrCreditor, out Invoice invoice)
		{
			return Find(TzCommand.FindFreeInvoice, out invoice, i => { i[TzInvoiceFilter.InvoiceFreeNum].Value = freeInvoiceNum; i.PersonRoleFID = (int)Role(debtorOrCreditor); });
		}

		/// <summary>The manual payments of both sides in the current fiscal year.</summary>
		public TzCommandError LoadManualPayments()
		{
			DataRowList<Payment> both = new DataRowList<Payment>();
			TzCommandError error = LoadManualPayments(true);
			both.AddRange(ManualPayments);
			if (error == TzCommandError.OK)
				error = LoadManualPayments(false);
			ManualPayments.InsertRange(0, both);
			return error;
		}

		/// <summary>The manual payments of one side in the current fiscal year, each with its booking and details.</summary>
		public TzCommandError LoadManualPayments(bool debtorOrCreditor)
		{
			TzCommandError error = LoadPayments(Role(debtorOrCreditor), ManualPayments);
			foreach (Payment payment in ManualPayments)
				if (error == TzCommandError.OK)
					error = ReadDetails(payment);
			return error;
		}

		/// <summary>The payments of the role (All: both sides) in the current fiscal year, as LoadPayments selects them.</summary>
		private TzCommandError LoadPayments(TzPersonRole role, DataRowList<Payment> payments)
		{
			DateTime dateFrom = FiscalYear == null ? DateTime.MinValue : FiscalYear.DateFrom;
			DateTime dateUntil = FiscalYear == null ? DateTime.MaxValue : FiscalYear.DateUntil;
			return Query(TzCommand.LoadPayments, ds => ReadList(ds, payments), InputTable("Payment", "personRoleFID", (int)role, "withFiscalYear", true, "dateFrom", dateFrom, "dateUntil", dateUntil));
		}

		/// <summary>The manual payment of the payment's ID (either side, current fiscal year) with its booking and details.</summary>
		public TzCommandError LoadManualPayment(Payment payment)
		{
			DataRowList<Payment> payments = new DataRowList<Payment>();
			TzCommandError error = LoadPayments(TzPersonRole.All, payments);
			Payment found = payments.FirstOrDefault(p => p.ID == payment.ID);
			if (error != TzCommandError.OK || found == null)
				return error == TzCommandError.OK ? TzCommandError.InvDataRecord : error;
			payment.Import(found);
			return ReadDetails(payment);
		}

		/// <summary>
		/// A payment's booking (the transaction of the payment's key, sent with the payment's row, whose type
		/// and role the server reads a payment's booking by) and its details, the booking's postings on invoices.
		/// </summary>
		private TzCommandError ReadDetails(Payment payment)
		{
			payment.Transaction.ID = payment.ID;
			TzCommandError error = Query(TzCommand.GetTransaction, ds => ReadTransaction(ds, payment.Transaction), RowTable(payment.Transaction), RowTable(payment));
			payment.PaymentDetails.Clear();
			payment.PaymentDetails.AddRange(payment.Transaction.Postings.Where(p => p.InvoiceFID != Guid.Empty).Select(p => new PaymentDetail { InvoiceFID = p.InvoiceFID, Amount = p.Amount }));
			return error;
		}

		/// <summary>
		/// A manual payment is booked as its transaction (with the payment's row); a new one is sent
		/// with its new key, by which the server finds the payment it makes of the transaction, and as a
		/// payment (a REST transaction comes as a booking on G/L accounts). A payment given by its
		/// details alone is booked as the server reads a payment: its amount on its money account,
		/// each detail's amount on the open item of its invoice (its posting on the party's account: on
		/// the side of the party's role, a debtor's debit, a creditor's credit, the other side for a
		/// negative total). The payment answers the key of its saved booking.
		/// </summary>
		public TzCommandError SaveManualPayment(Payment payment)
		{
			payment.Transaction.TransactionTypeFID = (int)TzTransactionType.Payment;
			if (payment.Transaction.ID == Guid.Empty)
				payment.Transaction.ID = Guid.NewGuid();
			payment.ID = payment.Transaction.ID;
			if (payment.Transaction.Postings.Count == 0)
			{
				Posting money = new Posting { AccountFID = payment.AccountFID, Amount = payment.Amount, FcAmount = payment.Amount, ExchangeRate = 1, IsDebit = payment.PersonRoleFID == (int)TzPersonRole.Debtor, Text = payment.Text };
				payment.Transaction.Postings.Add(money);
				foreach (PaymentDetail detail in payment.PaymentDetails)
				{
					Invoice invoice = new Invoice { ID = detail.InvoiceFID };
					TzCommandError error = LoadInvoice(invoice);
					if (error != TzCommandError.OK)
						return error;
					List<Posting> postings = invoice.Transaction.Postings.OrderBy(p => p.PostingIndex).ToList();
					Posting open = postings.FirstOrDefault(p => p.IsDebit == ((invoice.PersonRole == TzPersonRole.Debtor) == (invoice.TotalAmount >= 0))) ?? postings.First();
					money.ContraAccountFID = open.AccountFID;
					payment.Transaction.Postings.Add(new Posting { AccountFID = open.AccountFID, ContraAccountFID = payment.AccountFID, InvoiceFID = invoice.ID, Amount = detail.Amount, FcAmount = detail.Amount, ExchangeRate = 1, IsDebit = !open.IsDebit, Text = payment.Text, PostingIndex = payment.Transaction.Postings.Count });
				}
			}
			foreach (Posting posting in payment.Transaction.Postings)
				posting.TransactionFID = payment.Transaction.ID;
			TzCommandError saved = Booked(Query(TzCommand.SaveTransaction, ds => ReadBack(ds, payment.Transaction), RowTable(payment.Transaction), ListTable(payment.Transaction.Postings), RowTable(payment)));
			payment.ID = payment.Transaction.ID;
			return saved;
		}

		/// <summary>A manual payment is deleted with its booking, the transaction of the payment's key.</summary>
		public TzCommandError DeleteManualPayment(Payment payment) { return DeleteTransaction(new Transaction { ID = payment.ID }); }
		#endregion

		#region Reports
		/// <summary>The reports the user may print, the report collections (the jobs the print tasks run) and the report languages.</summary>
		public TzCommandError LoadReports()
		{
			TzCommandError error = Query(TzCommand.qmReportCollectionsForLanguageAndClient, ds =>
			{
				ReadList(ds, Reports);
				ReportJobs.Clear();
				DataTable collections = FindTable(ds, "ReportCollection");
				if (collections != null)
					ReportJobs.AddRange(collections.Rows.Cast<DataRow>().Select(r => new ReportJob { Id = Convert.ToInt32(r["reportCollectionID"]), Name = Convert.ToString(Cell(r, "name")), Description = Convert.ToString(Cell(r, "generalCaption")) }));
			});
			if (error == TzCommandError.OK)
				Query(TzCommand.qmRepLanguageForClient, ds => ReadList(ds, RepLanguages));
			return error;
		}

		public TzCommandError GetReportFilter(Report report, out IReportFilter filter)
		{
			IReportFilter read = report.CreateReportFilter();
			TzCommandError error = Query(TzCommand.GetReportFilter, ds =>
			{
				DataTable table = FindTable(ds, "ReportFilter");
				if (table != null && table.Rows.Count > 0 && read is TzDataRow)
					((TzDataRow)read).Import(table.Rows[0]);
			}, RowTable(report));
			filter = read;
			return error;
		}

		public TzCommandError SaveReportFilter(Report report, IReportFilter filter)
		{
			return Query(TzCommand.ReportCollectionGetFilter, null, RowTable(report), FilterTable(filter));
		}

		public TzCommandError PrintReport(Report report, int printType, string filePath)
		{
			return Print(report, null, printType, filePath);
		}

		public TzCommandError PrintReportFilter(Report report, IReportFilter filter, int printType, string filePath)
		{
			return Print(report, filter, printType, filePath);
		}

		public TzCommandError PrintSavedReportFilter(Report report, IReportFilter filter, int printType, string filePath)
		{
			TzCommandError error = SaveReportFilter(report, filter);
			return error == TzCommandError.OK ? Print(report, null, printType, filePath) : error;
		}

		private static DataTable FilterTable(IReportFilter filter)
		{
			TzDataRow row = filter as TzDataRow;
			DataTable table = row != null ? row.ExportToDataTable() : new DataTable();
			table.TableName = "ReportFilter";
			return table;
		}

		/// <summary>
		/// The server runs the report (ReportCreate: its data set); List & Label exports it to filePath
		/// in the target printType numbers (the REST server's ReportPrintType: Pdf 0, Html 1, ...).
		/// </summary>
		private TzCommandError Print(Report report, IReportFilter filter, int printType, string filePath)
		{
			if (!IsConnected || !IsLogined)
				return TzCommandError.DISCONNECT_REQUIRED;
			using (TzQuery query = new TzQuery(TzCommand.ReportCreate))
			{
				query.DS.Tables.Add(RowTable(report));
				if (filter != null)
					query.DS.Tables.Add(FilterTable(filter));
				using (TzQuery reply = ProcessQuery(query, false))
				using (TzReportManagerCore reports = new TzReportManagerCore())
				{
					string message;
					if (reply.Result == TzCommandError.OK && !reports.Export(reply.DS, filePath, (combit.ListLabel21.LlExportTarget)printType, false, out message))
						return TzCommandError.ReportCreationCommandFailed;
					return reply.Result;
				}
			}
		}
		#endregion

		#region Data views
		/// <summary>
		/// A page (startIndex, itemsCount) of the debtors' or creditors' invoices data view
		/// (TzDataViewReceivablesInvoice, TzDataViewPayablesInvoice), whose rows GetInvoices answers
		/// in the view's table, and the list's total count.
		/// </summary>
		public TzCommandError GetDataView<TView, TItem>(object manager, int topValue, int startIndex, int itemsCount, out IList<TItem> list, out int totalItemsCount) where TView : TzDataView, new() where TItem : new()
		{
			return ReadDataView<TView, TItem>(TzCommand.GetInvoices, manager, topValue, startIndex, itemsCount, out list, out totalItemsCount);
		}

		/// <summary>
		/// A page (startIndex, itemsCount) of the posting data view (TzDataViewPosting), whose rows
		/// GetTransactions answers in the view's table, and the list's total count.
		/// </summary>
		public TzCommandError GetVirtualDataView<TView, TItem>(object manager, int topValue, int startIndex, int itemsCount, out IList<TItem> list, out int totalItemsCount) where TView : TzDataView, new() where TItem : new()
		{
			return ReadDataView<TView, TItem>(TzCommand.GetTransactions, manager, topValue, startIndex, itemsCount, out list, out totalItemsCount);
		}

		private TzCommandError ReadDataView<TView, TItem>(TzCommand command, object manager, int topValue, int startIndex, int itemsCount, out IList<TItem> list, out int totalItemsCount) where TView : TzDataView, new() where TItem : new()
		{
			TView view = new TView();
			List<TItem> items = new List<TItem>();
			int total = 0;
			TzCommandError error = Query(command, ds =>
			{
				DataTable data = ds.Tables.Contains(view.Table.ToString()) ? ds.Tables[view.Table.ToString()] : ds.Tables.Count > 0 ? ds.Tables[0] : null;
				if (data == null)
					return;
				total = data.ExtendedProperties.Contains("totalCount") ? Convert.ToInt32(data.ExtendedProperties["totalCount"]) : data.Rows.Count;
				foreach (DataRow row in data.Rows.Cast<DataRow>().Skip(startIndex).Take(itemsCount > 0 ? itemsCount : int.MaxValue))
				{
					TItem item = new TItem();
					foreach (var property in typeof(TItem).GetProperties().Where(p => p.CanWrite && data.Columns.Contains(p.Name)))
						if (row[property.Name] != DBNull.Value)
							property.SetValue(item, Convert.ChangeType(row[property.Name], Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType));
					items.Add(item);
				}
			}, DataViewTables(view, manager as DataViewManager<TItem>, topValue, startIndex, itemsCount));
			list = items;
			totalItemsCount = total;
			return error;
		}

		/// <summary>
		/// A data view's request: the view (a temporary one: the server applies its filter without
		/// storing it) and the manager's shown columns, order and filter, each field named as the
		/// view's column; a filter's =, >= and <= are the server's single, first and last values.
		/// The columns and the order (the view's own without any) and the filter (none without one)
		/// are always sent: the session keeps the last it was given. The session's work table of the
		/// view is made anew (Settings refresh), so the rows are the ledger's of now.
		/// </summary>
		private static DataTable[] DataViewTables<TItem>(TzDataView view, DataViewManager<TItem> fields, int topValue, int startIndex, int itemsCount)
		{
			List<DataTable> tables = new List<DataTable> { InputTable("DataView", "dataViewEnumFID", (int)view.DataViewEnum, "topValue", topValue, "startIndex", startIndex, "itemsCount", itemsCount,
				"dataViewID", Guid.Empty, "name", string.Empty, "comment", string.Empty, "isDefault", false, "state", (int)TzDataViewState.TEMP, "useImmediate", false), InputTable("Settings", "refresh", true) };
			if (fields == null)
				return tables.ToArray();
			Func<string, TzDataViewItem> column = name => view.FirstOrDefault(i => string.Equals(i.Field.ToString(), name, StringComparison.OrdinalIgnoreCase));
			List<string> shown = fields.SelectFields.Select(f => f.Name).ToList();
			tables.Add(Rows("SelectField", new[] { "itemFID", "isVisible", "fieldOrder" }, new[] { typeof(int), typeof(bool), typeof(int) }, view.Where(i => i.SelectField != null)
				.Select(i => shown.Count == 0 ? new object[] { i.ItemFID, i.SelectField.IsVisible, i.SelectField.FieldOrder } : new object[] { i.ItemFID, shown.FindIndex(n => column(n) == i) >= 0, shown.FindIndex(n => column(n) == i) })));
			tables.Add(Rows("OrderField", new[] { "itemFID", "isASC", "isOrdered" }, new[] { typeof(int), typeof(bool), typeof(bool) }, fields.OrderFields.Count == 0
				? view.Where(i => i.OrderField != null && i.OrderField.IsOrdered).Select(i => new object[] { i.ItemFID, i.OrderField.IsASC, true })
				: fields.OrderFields.Where(f => column(f.Name) != null).Select(f => new object[] { column(f.Name).ItemFID, f.IsAscending, true })));
			tables.Add(Rows("CriteriaField", new[] { "itemFID", "firstValue", "lastValue", "singleValue", "isEqual", "isEmpty", "isInverted" }, new[] { typeof(int), typeof(string), typeof(string), typeof(string), typeof(bool), typeof(bool), typeof(bool) },
					fields.FilterFields.Where(f => column(f.Name) != null).GroupBy(f => column(f.Name)).Select(g => new object[] { g.Key.ItemFID,
						Value(g, FilterOperation.GreaterThanOrEquals), Value(g, FilterOperation.LessThanOrEquals), Value(g, FilterOperation.Equals), false, false, false })));
			return tables.ToArray();
		}

		private static object Value(IEnumerable<FilterField> filter, FilterOperation operation)
		{
			return filter.Where(f => f.Operation == operation).Select(f => TzDataViewItem.ToText(f.Value)).DefaultIfEmpty(DBNull.Value).First();
		}

		private static DataTable Rows(string name, string[] columns, Type[] types, IEnumerable<object[]> rows)
		{
			DataTable table = new DataTable(name);
			for (int i = 0; i < columns.Length; i++)
				table.Columns.Add(columns[i], types[i]);
			foreach (object[] row in rows)
				table.Rows.Add(row);
			return table;
		}
		#endregion
	}
}
