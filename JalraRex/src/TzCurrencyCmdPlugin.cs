/*
 * Registers and implements the currency commands of one client connection. They list currencies
 * with optional daily rates, list a given client's currencies, save, delete and set a currency's
 * accounts. They also synchronize rates from supplied quotations into each listed client database.
 * The constructor binds each command to an instance method, and every handler reads
 * base.TZ_CI.ds_in and adds result tables to the same client. Each handler returns the first
 * non-Done error and adds output only after the steps before it succeed.
 */
namespace JalraRex
{
    using System;
    using System.Data;
    using System.Windows.Forms;
    using TelbeNix;
    using IxtaVik;

    internal class TzCurrencyCmdPlugin : TzBaseCmdPlugin
    {
        /// <summary>
        /// The six handlers take no parameters; they reach the request through the connection
        /// stored by the base constructor.
        /// </summary>
        public TzCurrencyCmdPlugin(INetClient TZ_CI) : base(TZ_CI)
        {
            TZ_CI.RegisterCmd(TzCommand.CurrencyGet, new CmdEventHandler(this.bllGet));
            TZ_CI.RegisterCmd(TzCommand.CurrencySave, new CmdEventHandler(this.bllSave));
            TZ_CI.RegisterCmd(TzCommand.CurrencyDelete, new CmdEventHandler(this.bllDelete));
            TZ_CI.RegisterCmd(TzCommand.CurrencyGetByClientID, new CmdEventHandler(this.bllGetByClientID));
            TZ_CI.RegisterCmd(TzCommand.CurrencySetAccount, new CmdEventHandler(this.SetCurrencyAccount));
            TZ_CI.RegisterCmd(TzCommand.CurrencySynchronizeRates, new CmdEventHandler(this.SynchronizeRates));
        }

        private TzCommandError bllGet()
        {
            TzDBDataViewManager dvManager = null;
            DataTable table = null;
            TzCommandError done = TzCommandError.Done;
            TzDBManager dbManager = new TzDBManager(base.TZ_CI, TzTable.Currency);
            // Currencies are limited to the connected client before the Currency view manager adds
            // its configuration.
            dbManager.Criteria.Add(TzCurrencyFilter.ClientID, TzSQLOperator.equal, base.TZ_CI.ClientID, true);
            done = TzDBDataViewManager.GetInstance((TzNetClient) base.TZ_CI, TzDataViewEnum.Currency, ref dvManager);
            if (done != TzCommandError.Done)
            {
                return done;
            }
            dvManager.FillDBManager(dbManager, true);
            done = dvManager.FillDBTable(dbManager, ref table);
            if (done != TzCommandError.Done)
            {
                return done;
            }
            // Daily rates are added only when a Settings table passes the check for one boolean
            // withDailyRates row and that value is true. Otherwise only the currencies are
            // returned, without an error.
            if ((SQLTransaction.CheckOnInputValues(base.TZ_CI.ds_in, "Settings", 1, new object[] { "withDailyRates", typeof(bool).ToString() }) == TzCommandError.Done) && ((bool)base.TZ_CI.ds_in.Tables["Settings"].Rows[0]["withDailyRates"]))
            {
                DateTime minDate = DateTime.MinValue;
                DateTime maxDate = DateTime.MaxValue;
                done = SQLTransaction.GetDates(base.TZ_CI, ref minDate, ref maxDate);
                if (done != TzCommandError.Done)
                {
                    return done;
                }
                DataTable rateTable = null;
                // The same manager is retargeted to CurrencyRate, and the currency criterion uses
                // the IDs of the currencies just loaded. Only an upper date bound is set, so the
                // latest rate on or before the period start is fetched too.
                dbManager.Table = TzTable.CurrencyRate;
                dbManager.SelFlt = dbManager.SelFlt.All;
                dbManager.Criteria.Add(TzCurrencyRateFilter.CurrencyFID, TzSQLOperator.inMulti, SQLTransaction.TableColumnToArray(table, TzCurrencyFilter.ID), true);
                dbManager.Criteria.Add(TzCurrencyRateFilter.DateTime, TzSQLOperator.lessEqual, maxDate, true);
                // Ordering by currency and then newest date first groups each currency's rates,
                // which lets the loop below stop at the first rate already in effect at minDate.
                dbManager.Order.Add(TzCurrencyRateFilter.CurrencyFID);
                dbManager.Order.Add(TzCurrencyRateFilter.DateTime, SortOrder.Descending);
                done = dbManager.dbSelect(out rateTable);
                if (done != TzCommandError.Done)
                {
                    return done;
                }
                // Trims each currency's rates to those inside the period plus one opening rate.
                // Rows are kept until the first whose dateFrom is on or before minDate; that row's
                // dateFrom moves to minDate and older rows are removed. Example: minDate 1 March
                // with rates of 10 March, 20 February and 5 January keeps the first two, turns 20
                // February into 1 March and drops 5 January.
                int currentCurrencyFID = -1;
                bool openingRateFound = false;
                for (int i = 0; i < rateTable.Rows.Count; i++)
                {
                    DataRow row = rateTable.Rows[i];
                    if ((currentCurrencyFID == -1) || (currentCurrencyFID != ((int) row["currencyFID"])))
                    {
                        currentCurrencyFID = (int) row["currencyFID"];
                        openingRateFound = false;
                    }
                    if (openingRateFound)
                    {
                        // The post-decrement keeps i on the row that shifts into the removed slot,
                        // so no row is skipped.
                        rateTable.Rows.RemoveAt(i--);
                    }
                    else if (((DateTime) row["dateFrom"]) <= minDate)
                    {
                        row["dateFrom"] = minDate;
                        openingRateFound = true;
                    }
                }
                // When rates are included, the rate table is added to the output before the
                // currency table.
                base.TZ_CI.AddOutTable(rateTable);
            }
            base.TZ_CI.AddOutTable(table);
            return done;
        }

        private TzCommandError bllGetByClientID()
        {
            TzCommandError error = new TzCommandError();
            // The client whose currencies are listed comes from the input Client row, not from the
            // connection's ClientID.
            error = TzDataManager.CheckInputValues(base.TZ_CI, TzTable.Client, 1, TzFilter.EmptyFilter | TzClientFilter.PKey);
            if (error != TzCommandError.Done)
            {
                return error;
            }
            int clientID = (int) base.TZ_CI.ds_in.Tables["Client"].Rows[0]["clientID"];
            TzDBManager manager = new TzDBManager(base.TZ_CI, false) {
                Table = TzTable.Currency
            };
            // Every currency column is selected except ClientID and ID.
            manager.SelFlt = manager.SelFlt.All ^ TzCurrencyFilter.ClientID ^ TzCurrencyFilter.ID;
            manager.Criteria.Add(TzCurrencyFilter.ClientID, TzSQLOperator.equal, clientID, true);
            DataTable table = null;
            error = manager.dbSelect(out table);
            if (error != TzCommandError.Done)
            {
                return error;
            }
            base.TZ_CI.AddOutTable(table, null, true);
            return error;
        }

        private TzCommandError bllSave()
        {
            TzCommandError error = TzCommandError.Done;
            TzDataManager dm = new TzDataManager(base.TZ_CI as TzNetClient, true);
            TzTable table = TzTable.Currency;
            error = TzDataManager.CheckInputValues(base.TZ_CI, table, 1, new TzFilter(typeof(TzCurrencyFilter)).All ^ TzCurrencyFilter.ClientID);
            if (error != TzCommandError.Done)
            {
                return error;
            }
            TzDataRow row = new TzDataRow(base.TZ_CI.GetDataTableIn(table).Rows[0]);
            error = dm.ImportLocalRow(row);
            if (error != TzCommandError.Done)
            {
                return error;
            }
            base.TZ_CI.AddOutTable(row.ExportToDataTable(), null, true);
            return error;
        }

        private TzCommandError SetCurrencyAccount()
        {
            TzCommandError error = TzCommandError.GeneralDatabaseError;
            TzDataManager dm = new TzDataManager(base.TZ_CI as TzNetClient, true);
            // Only the two account fields and ClientID are required; the currency itself is
            // identified by the input row's primary key below.
            error = TzDataManager.CheckInputValues(base.TZ_CI, TzTable.Currency, 1, new TzFilter(typeof(TzCurrencyFilter)).Empty | TzCurrencyFilter.AccountReceivable | TzCurrencyFilter.GainLossAccount | TzCurrencyFilter.ClientID);
            if (error != TzCommandError.Done)
            {
                return error;
            }
            DataTable dataTableIn = base.TZ_CI.GetDataTableIn(TzTable.Currency);
            TzDataRow row = new TzDataRow(dataTableIn.Rows[0]);
            int accountReceivable = row[TzCurrencyFilter.AccountReceivable].IntValue;
            int gainLossAccount = row[TzCurrencyFilter.GainLossAccount].IntValue;
            TzDBManager dbManager = new TzDBManager(base.TZ_CI, false) {
                Table = TzTable.Currency
            };
            dbManager.SelFlt = dbManager.SelFlt.All;
            dbManager.Criteria.Add(TzCurrencyFilter.ID, TzSQLOperator.equal, row.PKey.IntValue, true);
            error = dbManager.dbSelect(out dataTableIn);
            if (error != TzCommandError.Done)
            {
                return error;
            }
            if (dataTableIn.Rows.Count == 0)
            {
                // An unknown currency ID yields CurrencRelatedNotFound rather than empty output.
                return TzCommandError.CurrencRelatedNotFound;
            }
            // The stored row replaces the input one, so only the two account fields change and
            // every other column is written back with its stored value.
            row = new TzDataRow(dataTableIn.Rows[0]);
            row[TzCurrencyFilter.AccountReceivable].Value = accountReceivable;
            row[TzCurrencyFilter.GainLossAccount].Value = gainLossAccount;
            error = dm.ImportLocalRow(row);
            if (error != TzCommandError.Done)
            {
                return error;
            }
            base.TZ_CI.AddOutTable(row.ExportToDataTable(), null, true);
            return error;
        }

        private TzCommandError bllDelete()
        {
            TzCommandError error = TzCommandError.Done;
            TzTable tableEnum = TzTable.Currency;
            string str = TzTableProvider.Instance.GetTableName(tableEnum);
            // Only the ID column is required, and the whole input table is passed to TzRemover.
            error = TzDataManager.CheckInputValues(base.TZ_CI, tableEnum, -1, TzFilter.EmptyFilter | TzCurrencyFilter.ID);
            if (error != TzCommandError.Done)
            {
                return error;
            }
            DataTable dataTableIn = base.TZ_CI.GetDataTableIn(tableEnum);
            TzRemover remover = new TzRemover(dataTableIn);
            error = remover.Remove(base.TZ_CI, base.TZ_CI.ds_out);
            if (error != TzCommandError.Done)
            {
                return error;
            }
            base.TZ_CI.AddOutTable(dataTableIn.Copy(), null, true);
            return error;
        }

        /// <summary>
        /// Applies supplied exchange rates to every client database named in the Client input. Each
        /// client's currencies are matched to Currency input rows by ISO code. For each match, a
        /// rate dated on the Settings date is updated if one exists for that day, or inserted
        /// otherwise. The first failing check or database call ends the run and is returned.
        /// </summary>
        public TzCommandError SynchronizeRates()
        {
            TzCommandError error = TzDataManager.CheckInputValues(base.TZ_CI, TzTable.Client, -1, TzFilter.EmptyFilter | TzClientFilter.ClientDB);
            if (error != TzCommandError.Done)
            {
                return error;
            }
            error = TzDataManager.CheckInputValues(base.TZ_CI, TzTable.Currency, -1, TzFilter.EmptyFilter | TzCurrencyFilter.Isocode | TzCurrencyFilter.Unit | TzCurrencyFilter.Rate);
            if (error != TzCommandError.Done)
            {
                return error;
            }
            error = TzDataManager.CheckInputValues(base.TZ_CI, "Settings", 1, new string[] { "date" });
            if (error != TzCommandError.Done)
            {
                return error;
            }
            DateTime date = (DateTime) base.TZ_CI.ds_in.Tables["Settings"].Rows[0]["date"];
            // Rates are keyed by day, so the time is dropped; 15:30 on a date becomes midnight of
            // that date.
            DateTime rateDate = date.Date;
            DataTable inputCurrencies = base.TZ_CI.ds_in.Tables["Currency"];
            foreach (DataRow row in base.TZ_CI.ds_in.Tables["Client"].Rows)
            {
                TzDataRow data = new TzDataRow(row);
                if (error != TzCommandError.Done)
                {
                    return error;
                }
                int clientID;
                (base.TZ_CI as TzNetClient).sqlHelper.FindDB(data[TzClientFilter.ClientDB].GuidValue, out clientID, false);
                (base.TZ_CI as TzNetClient).sqlHelper.SetClientDB(data[TzClientFilter.ClientDB].GuidValue);
                TzDBManager manager = new TzDBManager(base.TZ_CI, false);
                DataTable clientCurrencies = null;
                manager.Table = TzTable.Currency;
                manager.SelFlt = manager.SelFlt.All;
                manager.Criteria.Add(TzCurrencyFilter.ClientID, TzSQLOperator.equal, clientID, true);
                error = manager.dbSelect(out clientCurrencies);
                if (error != TzCommandError.Done)
                {
                    return error;
                }
                foreach (DataRow currencyRow in clientCurrencies.Rows)
                {
                    // Builds a DataTable.Select expression over the input currencies. The client's
                    // ISO code is upper-cased, and single quotes are doubled as the expression
                    // syntax needs inside a quoted string.
                    DataRow[] inputRows = inputCurrencies.Select(string.Format("isoCode ='{0}'", currencyRow["isoCode"].ToString().ToUpper().Replace("'", "''")));
                    // Currencies with no matching input row are left unchanged. A zero input unit
                    // is skipped because that unit is the divisor below.
                    if ((inputRows.Length != 0) && (((decimal) inputRows[0]["unit"]) != 0M))
                    {
                        DataTable existingRates = null;
                        manager.Table = TzTable.CurrencyRate;
                        manager.SelFlt = manager.SelFlt.All;
                        manager.Criteria.Add(TzCurrencyRateFilter.CurrencyFID, TzSQLOperator.equal, (int) currencyRow["currencyID"], true);
                        manager.Criteria.Add(TzCurrencyRateFilter.DateTime, TzSQLOperator.equal, rateDate, true);
                        error = manager.dbSelect(out existingRates);
                        if (error != TzCommandError.Done)
                        {
                            return error;
                        }
                        // Converts the quoted rate to the client's unit: input rate times client
                        // unit divided by input unit. For example, a rate of 25 quoted per 100
                        // units, for a currency the client keeps per 1 unit, gives 25 × 1 / 100 =
                        // 0.25.
                        decimal rate = (((decimal) inputRows[0]["rate"]) * ((decimal) currencyRow["unit"])) / ((decimal) inputRows[0]["unit"]);
                        manager.Table = TzTable.CurrencyRate;
                        manager.DataRow[TzCurrencyRateFilter.CurrencyFID].Value = currencyRow["currencyID"];
                        manager.DataRow[TzCurrencyRateFilter.Rate].Value = rate;
                        // DocumentDate records when the synchronization ran by the local clock,
                        // while DateTime holds the day the rate applies to.
                        manager.DataRow[TzCurrencyRateFilter.DocumentDate].Value = DateTime.Now;
                        manager.DataRow[TzCurrencyRateFilter.UserID].Value = ((IDBInfo) base.TZ_CI).UserID;
                        manager.DataRow[TzCurrencyRateFilter.DateTime].Value = rateDate;
                        // An existing rate for that day is overwritten in place with the fields in
                        // UpdFlt, so repeated runs for one date keep a single rate per currency.
                        if (existingRates.Rows.Count > 0)
                        {
                            manager.UpdFlt = ((manager.UpdFlt.Empty | TzCurrencyRateFilter.DateTime) | TzCurrencyRateFilter.DocumentDate) | TzCurrencyRateFilter.Rate | TzCurrencyRateFilter.UserID;
                            manager.Criteria.Add(TzCurrencyRateFilter.ID, TzSQLOperator.equal, existingRates.Rows[0]["currencyRateID"], true);
                            error = manager.dbUpdate();
                            if (error == TzCommandError.Done)
                            {
                                continue;
                            }
                            return error;
                        }
                        // No rate exists for that day yet, so a new one is inserted with the
                        // values set above.
                        error = manager.dbInsert();
                        if (error != TzCommandError.Done)
                        {
                            return error;
                        }
                    }
                }
            }
            return TzCommandError.Done;
        }
    }
}
