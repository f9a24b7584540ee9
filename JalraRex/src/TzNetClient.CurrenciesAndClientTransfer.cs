/*
 * Switches a client's default currency and moves whole clients into and out of databases through
 * DataSets. SetDefaultCurrency reads the client's current default currency and hands both currency
 * IDs to SwitchCurrencies. SwitchCurrencies first runs a series of count checks that can block the
 * switch. If none blocks it, it repoints accounts, rebases every exchange rate of the client on
 * the new currency and updates the default row. ImportClient prepares or creates the target
 * database, runs a TzDataManager import and can delete a source client afterwards; ExportClient
 * configures a TzDataManager export. SafeReplaceClient deletes a client, reimports it from a
 * DataSet and then re-links the users it remembered beforehand.
 */
#region System
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Net.Mail;
using System.Net.Security;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.ServiceProcess;
using System.Web;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Windows.Forms.Design;
#endregion System

#region OBBENIX
using TelbeNix;
using ZenveRa;
using IxtaVik;
#endregion OBBENIX
namespace JalraRex
{
	public sealed partial class TzNetClient : INetClient, IDisposable, IQueryManager, IDBInfo, IObbenixInstanceManager, IDBInterface, IDBInfoProvider, IErrorManager
  {
		#region client settings
		#region commands
    /// <summary>
    /// Reads the client's ISDEFAULT row to learn the currency that is currently the default, so the
    /// caller only has to name the target currency.
    /// </summary>
    internal TzCommandError SetDefaultCurrency(int clientFID, int intCurrencyFID)
    {
      TzCommandError err = TzCommandError.NoError;

      TzDBManager dbMan = new TzDBManager(this, false);
      dbMan.Table = TzTable.ISDEFAULT;
      // Only the CurrencyFID column is needed from the default row.
      dbMan.SelFlt = dbMan.UpdFlt.Empty | TzIsDefaultFilter.CurrencyFID;
      dbMan.Criteria.Add(TzIsDefaultFilter.PKey, TzSQLOperator.Eq, clientFID, true);
      TzDataTable dt_client = null;
      err = dbMan.dbSelect(out dt_client);
      if (err != TzCommandError.NoError)
        return err;
      
      // Rows[0] means the select must return a row for this client; its CurrencyFID becomes the
      // previous currency for the switch.
      return SwitchCurrencies(clientFID, dt_client.Rows[0][TzIsDefaultFilter.CurrencyFID].IntValue, intCurrencyFID);
		}
    #endregion
    #region private
    /// <summary>
    /// Returns the first error met, or NoError; when both IDs are equal nothing is queried or
    /// written.
    /// </summary>
    internal TzCommandError SwitchCurrencies(int clientFID, int intPrevCurrencyFID, int intCurrencyFID)
		{
			TzCommandError err = TzCommandError.NoError;

			if(intPrevCurrencyFID != intCurrencyFID)
			{
				// One TzDBManager serves every query and update below; Table, filters and criteria
				// are set again before each use.
				TzDBManager dbMan = new TzDBManager(this, false);
				int rowsCount = 0;

				//1404 - There are FC transactions for this company, the operation was interrupted
				dbMan.Table = TzTable.TRANSACTIONFRN;
				dbMan.Criteria.Add(TzTransactionFrnFilter.ClientFID, TzSQLOperator.Eq, clientFID, true);
				// Database errors from a count are passed straight back. Every guard runs before
				// the first update, so a blocked switch leaves the data unchanged.
				if((err = dbMan.dbCount(out rowsCount)) != TzCommandError.NoError)
					return err;
				if(rowsCount != 0)
					return TzCommandError.DATABASE_SWITCH_CURRENCY_FOREIGN_CURRENCY_TRANSACTIONS_EXIST;

				//1405 - INVOICE exists for this company, the operation was interrupted
				dbMan.Table = TzTable.INVOICE;
				dbMan.Criteria.Add(TzInvoiceFilter.ClientFID, TzSQLOperator.Eq, clientFID, true);
				if((err = dbMan.dbCount(out rowsCount)) != TzCommandError.NoError)
					return err;
				if(rowsCount != 0)
					return TzCommandError.DATABASE_SWITCH_CURRENCIES_INVOICES_EXIST;

				//1407 - ACCOUNT entries with currency exist, so the operation was interrupted
				dbMan.Table = TzTable.ACCOUNT;
				// Counts only this client's accounts where the original value or the book value is
				// above zero; an account with both at zero or below does not block the switch.
				dbMan.Criteria.Add(TzAccountFrnFilter.ClientFID, TzSQLOperator.Eq, clientFID, true);
				dbMan.Criteria.GroupOperator(TzSQLGroupOperator.BeginAnd);
				dbMan.Criteria.BeginGroup();
				dbMan.Criteria.Add(TzAccountFilter.OrigValue, TzSQLOperator.Gt, 0, true);
				dbMan.Criteria.GroupOperator(TzSQLGroupOperator.Or);
				dbMan.Criteria.Add(TzAccountFilter.BookValue, TzSQLOperator.Gt, 0, true);
				dbMan.Criteria.EndGroup();
				if((err = dbMan.dbCount(out rowsCount)) != TzCommandError.NoError)
					return err;
				if(rowsCount != 0)
					return TzCommandError.DATABASE_SWITCH_CURRENCIES_ACCOUNTS_WITH_CURRENCIES_EXIST;

				//1406 - RECURRENT TRANSACTIONS exists for this company, the operation was interrupted
				dbMan.Table = TzTable.RECURRENTTRANSACTION;
				dbMan.Criteria.Add(TzRecurrentTransactionFilter.ClientFID, TzSQLOperator.Eq, clientFID, true);
				if((err = dbMan.dbCount(out rowsCount)) != TzCommandError.NoError)
					return err;
				if(rowsCount != 0)
					return TzCommandError.DATABASE_SWITCH_CURRENCIES_RECURRENT_TRANSACTION_EXIST;
      
				DataTable fisyears=null;
				dbMan.Table = TzTable.FISCALYEAR;
				dbMan.SelFlt = dbMan.SelFlt.Empty | TzFiscalYearFilter.PKey;
				dbMan.Criteria.Add(TzFiscalYearFilter.ClientFID, TzSQLOperator.Eq, clientFID, true);
				if((err = dbMan.dbSelect(out fisyears)) != TzCommandError.NoError)
					return err;

				//1408 - Table ReportFilter has related rows, so currency changed operation cancelled
				dbMan.Table = TzTable.REPORTFILTER;
				dbMan.Criteria.Add(TzReportFilterFilter.ClientFID, TzSQLOperator.Eq, clientFID, true);
				dbMan.Criteria.Add(TzReportFilterFrnFilter.FilterTableID, TzSQLOperator.Eq, 59, true);
				if((err = dbMan.dbCount(out rowsCount)) != TzCommandError.NoError)
					return err;
				if(rowsCount != 0)
					return TzCommandError.DATABASE_SWITCH_CURRENCIES_REPORT_FILTER_EXIST;

				//update currency in ACCOUNT
				dbMan.Table = TzTable.ACCOUNT;
				// Every ACCOUNT row that still carries the previous currency is moved to the new
				// one.
				dbMan.UpdFlt = dbMan.UpdFlt.Empty | TzAccountFilter.CurrencyFID;
				dbMan.DataRow[TzAccountFilter.CurrencyFID].Value = intCurrencyFID;
				dbMan.Criteria.Add(TzAccountFilter.CurrencyFID, TzSQLOperator.Eq, intPrevCurrencyFID, true);
				if((err = dbMan.dbUpdate()) != TzCommandError.NoError)
					return err;

				//Get new currency details
				TzDataTable dt_newCurrency = null;
				dbMan.Table = TzTable.CURRENCY;
				// The new currency's rates serve as divisors for the rebase, and its switch code
				// and index are handed over to the previous currency in the loop below.
				dbMan.SelFlt = dbMan.SelFlt.Empty | TzCurrencyFilter.ExchRate | TzCurrencyFilter.ExchBValue | TzCurrencyFilter.CurrSwitchCode | TzCurrencyFilter.CurrSwitchIndex;
				dbMan.Criteria.Add(TzCurrencyFilter.PKey, TzSQLOperator.Eq, intCurrencyFID, true);
				if((err = dbMan.dbSelect(out dt_newCurrency)) != TzCommandError.NoError)
					return err;

				decimal newExchRate = dt_newCurrency.Rows[0][TzCurrencyFilter.ExchRate].DecimalValue;
				decimal newExchBValue = dt_newCurrency.Rows[0][TzCurrencyFilter.ExchBValue].DecimalValue;
				int intPrevCurrencySwitchCode = dt_newCurrency.Rows[0][TzCurrencyFilter.CurrSwitchCode].IntValue;
				int intPrevCurrencySwitchIndex = dt_newCurrency.Rows[0][TzCurrencyFilter.CurrSwitchIndex].IntValue;

				// A zero or negative rate is treated as 1, so the divisions below can neither
				// divide by zero nor flip signs.
				newExchRate = (newExchRate > 0 ? newExchRate : 1);
				newExchBValue = (newExchBValue > 0 ? newExchBValue : 1);

				//All the rest currencies exch.rate recalculation
				TzDataTable dt_exchRatesToCalculate=null;
				dbMan.Table = TzTable.CURRENCY;
				dbMan.SelFlt = dbMan.SelFlt.Empty | TzCurrencyFilter.PKey | TzCurrencyFilter.ExchRate | TzCurrencyFilter.ExchBValue | TzCurrencyFilter.CurrSwitchCode | TzCurrencyFilter.CurrSwitchIndex;
				dbMan.Criteria.Add(TzCurrencyFilter.ClientFID, TzSQLOperator.Eq, clientFID, true);
				if((err=dbMan.dbSelect(out dt_exchRatesToCalculate))!=TzCommandError.NoError)
					return err;

				// Each currency of the client is rewritten relative to the new base. For example,
				// with a new-currency rate of 1.5, a currency at 3.0 becomes 2.0, and the new
				// currency itself becomes 1.5 / 1.5 = 1.
				foreach(TzDataRow currencyDr in dt_exchRatesToCalculate.Rows)
				{
					dbMan.Table = TzTable.CURRENCY;
					dbMan.UpdFlt = dbMan.UpdFlt.Empty | TzCurrencyFilter.ExchRate | TzCurrencyFilter.ExchBValue | TzCurrencyFilter.CurrSwitchCode | TzCurrencyFilter.CurrSwitchIndex;
					dbMan.DataRow[TzCurrencyFilter.ExchRate].Value = currencyDr[TzCurrencyFilter.ExchRate].DecimalValue / newExchRate;
					dbMan.DataRow[TzCurrencyFilter.ExchBValue].Value = currencyDr[TzCurrencyFilter.ExchBValue].DecimalValue / newExchBValue;

					// The previous currency takes over the switch code and index read from the new
					// currency, and the new currency gets -1 for both. All other currencies keep
					// their own values.
					if(currencyDr.PKey.IntValue == intPrevCurrencyFID)
					{
						dbMan.DataRow[TzCurrencyFilter.CurrSwitchCode].Value = intPrevCurrencySwitchCode;
						dbMan.DataRow[TzCurrencyFilter.CurrSwitchIndex].Value = intPrevCurrencySwitchIndex;
					}
					else if(currencyDr.PKey.IntValue == intCurrencyFID)
					{
						dbMan.DataRow[TzCurrencyFilter.CurrSwitchCode].Value = -1;
						dbMan.DataRow[TzCurrencyFilter.CurrSwitchIndex].Value = -1;
					}
					else
					{
						dbMan.DataRow[TzCurrencyFilter.CurrSwitchCode].Value = currencyDr[TzCurrencyFilter.CurrSwitchCode].Value;
						dbMan.DataRow[TzCurrencyFilter.CurrSwitchIndex].Value = currencyDr[TzCurrencyFilter.CurrSwitchIndex].Value;
					}

					// Limits this update to the single currency row being processed.
					dbMan.Criteria.Add(TzCurrencyFilter.PKey, TzSQLOperator.Eq, currencyDr.PKey.IntValue, true);
					if((err = dbMan.dbUpdate())!=TzCommandError.NoError)
						return err;
				}
				
				//update default currency
				dbMan.Table = TzTable.ISDEFAULT;
				dbMan.DataRow[TzIsDefaultFilter.CurrencyFID].Value = intCurrencyFID;
				dbMan.UpdFlt = dbMan.UpdFlt.Empty | TzIsDefaultFilter.CurrencyFID;
				// Moves ISDEFAULT rows that point at the previous currency to the new one, which
				// completes the switch.
				dbMan.Criteria.Add(TzIsDefaultFilter.CurrencyFID, TzSQLOperator.Eq, intPrevCurrencyFID, true);
				if((err = dbMan.dbUpdate()) != TzCommandError.NoError)
					return err;

			}
			return TzCommandError.NoError;
		}
    #endregion
    #endregion
    #region Import Properties

    //Imports all the ds_in into the database
    internal TzCommandError ImportClient(DataSet ds, ObbenixDB db, TzImportSettings settings, Guid deleteClientGUID)
    {
      // A missing database is a programming error, so it throws instead of returning an error
      // code.
      if (db == null)
        throw new ArgumentNullException("db");

      ObbenixDB createdDB = null;
      try
      {
        // These logins are passed to InitSQL or NewDatabase. When a source client is to be
        // deleted, they are the distinct logins linked to this.clientGUID in the user-client
        // cache. Otherwise a non-system login restricts the list to itself, and a system login
        // leaves it empty.
        var restrictToLogins = new List<string>();
        if (deleteClientGUID != Guid.Empty)
        {
          restrictToLogins.AddRange(this.sqlHelper.UserClientCache.Where(uc => uc[TzUserClientFrnFilter.CLIENTGUID].GuidValue == this.clientGUID)
                                                                  .Select(u => u[TzUserClientFrnFilter.LOGIN].StringTrimValue).Distinct().ToArray());
        }
        else
        {
          if (!this.IsSysLogin)
            restrictToLogins.Add(this.Login);
        }

        // A database not flagged as new is checked against the server's database names, compared
        // case-insensitively; if its name is absent, it is flagged as new.
        if (!db.IsNew)
		{
					string defaultMasterDBPath = null;
					string defaultFileBase = null;
					bool? isLocal = false;
					List<string> dbNames = new List<string>();
					this.err = GetSqlDatabases(db, dbNames, true, out defaultFileBase, out isLocal, out defaultMasterDBPath);
					if (this.err != TzCommandError.NoError)
						return this.err;
				
					var map = new HashSet<string>(dbNames, StringComparer.OrdinalIgnoreCase);
					db.isNew = !map.Contains(db.Database);
				}

        if (settings.ImportKind == TzImportKind.ImportNewClient)
        {
          // For an existing database that has no settings entry, the database is registered and
          // activated. If activation fails, the registration is removed again; if it succeeds, the
          // instance settings are saved.
          if (!db.IsNew)
          {
            if (this.InstanceSettings.DBSettings[db.ID] == null)
            {
              this.InstanceSettings.DBSettings.AddDB(db, saveCopy: true);
              this.err = this.ActivateDB(db, true, false, false, null);
              if (this.err != TzCommandError.NoError)
              {
                this.InstanceSettings.DBSettings.RemoveDB(db);
                return this.err;
              }
              TzServer.Settings.SaveInstance(this.InstanceSettings, this.OnServerSettingsChanged);
            }

						// Initialises the SQL helper on the existing database, restricted to the
						// logins gathered above.
						this.err=this.sqlHelper.InitSQL(db, null, true, true, false, false, true, null, true, true /*doReIndexDB*/, null, true, restrictToLogins);
						if(this.err!=TzCommandError.NoError)
							return this.err;
					}
					else
          {
						// The DB property is only read; its value is discarded.
						_=this.sqlHelper.DB;
						// createdDB is set before NewDatabase runs, so the finally block can drop
						// a database this call created if any later step fails.
						createdDB = db;
						this.err = this.NewDatabase(this.sqlHelper, ds, restrictToLogins, db);
            if (this.err != TzCommandError.NoError)
              return this.err;
          }
        }

        TzDataManager dataMan = new TzDataManager(this, false);
        // Every kind except ImportIntegrity replaces the caller's table filter with the default
        // one; ImportIntegrity keeps settings.TableFilter as given.
        switch (settings.ImportKind)
        {
          case TzImportKind.ImportNewClient:
            settings.TableFilter = TzDataManager.DefTableFilter;
            break;
          case TzImportKind.MergeClient:
            settings.TableFilter = TzDataManager.DefTableFilter;
            break;
          case TzImportKind.ReplaceCompany:
            settings.TableFilter = TzDataManager.DefTableFilter;
            break;
          case TzImportKind.ImportIntegrity:
            break;
        }
        dataMan.isMigration = settings.isMigration;
        dataMan.isRestore = settings.isRestore;
        dataMan.ignoreErrors = settings.ignoreErrors;
        // Confirmation is asked only for non-system logins, and only when the settings request it.
        dataMan.withConfirmation = !TZ_CI.IsSysLogin && settings.withConfirmation;
        dataMan.templateClientGuid = settings.TemplateClientGuid;
        dataMan.isGLImport = settings.IsGLImport;
        dataMan.systemDataState = settings.SystemDataState;
        dataMan.withUserData = settings.WithUserData;
        dataMan.docHandlingKind = settings.DocHandlingKind;
        dataMan.updateNumRangeFID = settings.UpdateNumRangeFID;
        dataMan.replaceBookingText = settings.ReplaceBookingText;
        dataMan.VATSimplified = settings.VATSimplified;

        if (settings.UseCustomStartNumbers)
        {
          // the flag just indicates that the client is wating for custom start numbers
          dataMan.AddressNum = settings.AddressNum;
          // Custom start numbers are copied only when settings.UseCustomStartNumbers is set;
          // otherwise the data manager keeps its own values.
          dataMan.ReceivablesNum = settings.ReceivablesNum;
          dataMan.PayablesNum = settings.PayablesNum;
        }

				// IsAutoSetContraAccount is a setting on TZ_CI, so the caller's value is saved
				// here and restored in finally, even when the import fails or throws.
				bool createVATChangeErrorSourceConfigurationAccountData = TZ_CI.IsAutoSetContraAccount;
				try
				{
          TZ_CI.IsAutoSetContraAccount = settings.IsAutoSetContraAccount;
          this.err = dataMan.Import(settings.ImportKind, settings.TableFilter, ds, false);
          if (this.err != TzCommandError.NoError)
            return this.err;
				}
				finally
				{
					TZ_CI.IsAutoSetContraAccount = createVATChangeErrorSourceConfigurationAccountData;
				}

        // Refreshes the database information after the import has changed it.
        this.GetDBInfo(ref db, true);

				//after import client to new database. the source client should be deteted.
				if (deleteClientGUID != Guid.Empty)
				{
					// The source client is deleted only after a successful import. FindDB supplies
					// its database and client ID, and the delete runs only if InitSQL on that
					// database succeeds; the delete's result becomes the method's result.
					int clientID = -1;
					ObbenixDB db_source = this.sqlHelper.FindDB(deleteClientGUID, out clientID, false);
					this.err = this.sqlHelper.InitSQL(db_source, null, true, true, false, false, true, null, true, false /*doReIndexDB*/, null, false, null);
					//check that SQLHelper is initialized successfully
					if (this.err == TzCommandError.NoError)
					{
						this.err = this.DeleteClient(clientID, true, true);
					}
				}
			}
			catch(Exception ex)
      {
        // Exceptions are not rethrown: they are logged and turned into a general import failure
        // that the finally block and the caller see through this.err.
        this.err = TzCommandError.DATABASE_IMPORT_GENERAL_FAILURE;
        TzServer.LogException("TzNetClient.ImportClient", ex, true);
      }
			finally
			{
				// Cleanup runs only on error and only for a database this call created; an
				// existing target database is never dropped here. A failed drop is only logged,
				// and the import error is still returned.
				if (this.err != TzCommandError.NoError && createdDB != null)
				{
					this.allowAbortEvent.Reset();
					this.sqlHelper.DoneSQL(this.err, false);
					string message=null;
					if(this.DBDelete(createdDB, true, out message)!=TzCommandError.NoError)
					{
						message=string.Format("Delete db '{0}' failed. Message: {1}", createdDB, message);
						TzServer.LogMessage("TzNetClient.NewDatabase", message);
					}
				}
			}
      return this.err;
    }

    //Export client to the DataSet for remote client
    internal TzCommandError ExportClient(DataSet dsExport, TzExportSettings settings)
    {
      // Returns whatever error Export reports; the settings passed in are changed as well.
      var selMan = new TzDBManager(this, false);
			TzCommandError err = TzCommandError.NoError;

			var dataMan = new TzDataManager(this, false);
			dataMan.withValidation = false;
			dataMan.isMigration = settings.isMigration;
      dataMan.isRestore = settings.isRestore;
      // Every kind except ExportIntegrity gets the default table filter. ExportIntegrity keeps the
      // caller's filter and turns validation on.
      switch (settings.ExportKind)
      {
        case TzExportKind.ExportClient:
          settings.TableFilter = TzDataManager.DefTableFilter;
          break;
        case TzExportKind.ExportNewClient:
          settings.TableFilter = TzDataManager.DefTableFilter;
          break;
        case TzExportKind.ReplaceCompany:
          settings.TableFilter = TzDataManager.DefTableFilter;
          break;
        case TzExportKind.ExportIntegrity:
          dataMan.withValidation = true;
          break;
      }

      // Always exports the client this connection is currently working in.
      dataMan.clientID = this.ClientID;
      err = dataMan.Export(settings, dsExport);

      return err;
    }


    //Delete client not using cascaded delete
    internal TzCommandError SafeReplaceClient(TzDataRow dr_Client, DataSet clientDS, TzImportSettings template)
    {
      // The GUID identifies the client's user links and the in-use check; the name appears only in
      // the error text.
      var clientGUID = dr_Client[TzClientFilter.Guid].GuidValue;
      var clientName = dr_Client[TzClientFilter.Name1].StringValue;

      TzCommandError err = TzCommandError.NoError;

      var dbMan = new TzDBManager(this, false);

			if(this.ds_out!=null)
				this.ds_out.Tables.Clear();

			// User data is copied when there is no template or the template imports a new client;
			// only then may a Client table in clientDS be imported against the table filter.
			bool copyUserData = template == null || template.ImportKind == TzImportKind.ImportNewClient;

      // gather users before deleting client (we remember them when replacing a client)
			List<TzDataRow> clientUserLinks = (from uc in this.sqlHelper.UserClientCache.UserClients
                                         where uc[TzUserClientFrnFilter.CLIENTGUID].GuidValue == clientGUID && !uc[TzUserClientFrnFilter.LOGIN].StringTrimValue.ToUpper().Equals(TzServer.DiagnosisLogin) select uc).ToList();

			//check that the client to overwrite is not in use by other users if the user is no system user.
			if (!this.isSysLogin)
			{
				// A non-system user may not replace a client while another logged-in user working in
				// it (his current client) holds a fiscal year; the user's own login is skipped.
				var overwriteClientUserList = this.sqlHelper.UserAccounts.FindAll(ua => ua.fiscalYearID > 0 && ua.currClientGUID == clientGUID);

        // Only accounts whose current client is this one and that hold a fiscal year are examined.
        foreach (var userAccount in overwriteClientUserList)
        {
					var accountLogin = userAccount.login;
					// Case-insensitive comparison, so the caller's own session never blocks the
					// replacement.
					if(IxtaVik.TzIxtaVikHelper.EqualNoCase(accountLogin, this.login))
						continue;
					
					//failed if some other user have log in to the current client
					if (this.Server.CheckIsLogined(accountLogin))
					{
						// Returns before anything has been deleted, so a refused replacement
						// leaves the client intact.
						var errorMessage = TzLocalization.CreateText(510024, "This client '{0}' is in process of user '{1}' and can not be deleted.", clientName, userAccount.name);
						return this.AddErrorMessage(errorMessage, string.Empty);
					}
        }
      }

			// The old client is removed first; the import below rebuilds it from clientDS.
			err = this.DeleteClient(dr_Client.ID, /* not cylike, but activity based */ false, true);
      if (err != TzCommandError.NoError)
        return err;

			var dataMan = new TzDataManager(this, false);
      {
				dataMan.checkLicense = false;
				dataMan.withValidation = false;
				dataMan.withReporting = false;

				// Starting at -1 lets the import fill in the client, fiscal year and VAT period it
				// creates; the user links below read these values afterwards.
				dataMan.clientID = -1;
        dataMan.fiscalYearID = -1;
        dataMan.vatPeriodID = -1;

				//we restore item by item via dbinsert, so no validation really is needed, at least not for non-glimport
				dataMan.isRestore = true;
        // Without a template the default table filter is used and user data is included.
        var tables = TzDataManager.DefTableFilter;
        if (template != null)
        {
          dataMan.isGLImport = template.IsGLImport;
          dataMan.systemDataState = template.SystemDataState;
          dataMan.withUserData = template.WithUserData;

					tables = template.TableFilter;
				}
				else
				{
					dataMan.withUserData = true;
				}

				// Removes the Client table from the caller's DataSet itself, not from a copy, when
				// user data is not copied and the filter excludes CLIENT.
				if (!copyUserData && !tables.Contains(TzTable.CLIENT) && clientDS.Tables.Contains("Client"))
				{
					clientDS.Tables.Remove("Client");
				}

				err = dataMan.Import(template == null? TzImportKind.ImportNewClient: template.ImportKind, tables, clientDS, false);
        if (err != TzCommandError.NoError)
          return err;
      }

      // the clientFID may have changed (i.e. if guid is not found, duplicate entry is inserted) - need to adapt deleted client users
    	var clientFID = dataMan.clientID;
      {
        // delete user client rows
        dbMan.Table = TzTable.USERCLIENT;
        // Clears any existing links for the rebuilt client before the remembered links are
        // inserted again.
        dbMan.SelFlt = dbMan.SelFlt.All;
        dbMan.Criteria.Add(TzUserClientFilter.ClientFID, TzSQLOperator.Eq, clientFID, true);
        err = dbMan.dbDelete();
        if (err != TzCommandError.NoError)
          return err;
      }

			var dataRows = new List<TzDataRow>();
      //here we copy the data from the deleted client to the in all users that are not sys admin
	    foreach (var userClient in clientUserLinks)
	    {
		    string accountLogin = userClient[TzUserClientFrnFilter.LOGIN].StringTrimValue;
		    int userFID = userClient[TzUserClientFilter.UserFID].IntValue;

        //only insert user 
        dbMan.Table = TzTable.USERCLIENT;
        // The remembered cache row itself is reused as the insert row, with its client, fiscal
        // year and VAT period replaced by the import's new IDs.
        dbMan.DataRow = userClient;
        dbMan.AutoSetDBID = true;
        // but set the new client values
		    dbMan.DataRow[TzUserClientFilter.ClientFID].Value = dataMan.clientID;
        dbMan.DataRow[TzUserClientFilter.FiscalYearFID].Value = dataMan.fiscalYearID;
        dbMan.DataRow[TzUserClientFilter.VatPeriodFID].Value = dataMan.vatPeriodID;
        dbMan.CheckLicense = false;
        dbMan.SelFlt = dbMan.SelFlt.All;
        dbMan.FrnFlt = dbMan.FrnFlt.All;
        TzDataTable newDataTable;
		    err = dbMan.dbInsert(out newDataTable);
		    if (err != TzCommandError.NoError)
		      return err;

        // Inserted rows are collected so the user-client cache is refreshed once at the end
        // instead of once per user.
        dataRows.Add(newDataTable.Rows[0]);
      }

      if (dataRows.Count > 0)
      {
        var insertedRows = TzDataTable.FromList(dataRows);
        this.sqlHelper.UserClientCache.Refresh(insertedRows, false);
      }

      //After replacing client need to refresh the global clients list for other 
      //users who are using the original client.
			if (dataMan.clientGUID != clientGUID)
			{
				// When the rebuilt client's GUID differs from the old one, every session of each
				// remembered login is sent the global client list again.
				foreach (var item in clientUserLinks)
				{
					var accountLogin = item[TzUserClientFrnFilter.LOGIN].StringTrimValue;
					foreach (var userClient in this.Server.FindAllClientsByUserID(accountLogin))
						userClient.SendGlobalClients(null);
				}
			}
			
      // Reached only after the delete, import, link rewrite and cache refresh have all succeeded.
      return TzCommandError.NoError;
    }
    #endregion
  }
}
