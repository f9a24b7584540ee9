using System;
using System.Data;

using IxtaVik;
using TelbeNix;

namespace JalraRex
{
    /// <summary>
    /// Takes over a client's defaults into another client: its IsDefault settings with the master
    /// data they point to (countries, languages, currencies, payment terms, report languages, texts
    /// and reminder settings), read by an export of the source client as import data.
    /// </summary>
    internal class TzDefaultsManager
    {
        private readonly TzNetClient TZ_CI;

        internal TzDefaultsManager(TzNetClient TZ_CI)
        {
            this.TZ_CI = TZ_CI;
        }

        /// <summary>The tables of the defaults.</summary>
        internal static TzFilter DefaultsTableFilter
        {
            get
            {
                return TzFilter.EmptyFilter | TzTable.IsDefault | TzTable.RepLanguage | TzTable.DefaultText | TzTable.Country
                    | TzTable.Language | TzTable.Currency | TzTable.CurrencyRate | TzTable.PayTerm | TzTable.PayTermDetail
                    | TzTable.ReminderFee | TzTable.ReminderMessage | TzTable.ReminderMessageTitle | TzTable.AutoText;
            }
        }

        /// <summary>
        /// Adds the defaults of the source client to ds: the tables ds does not hold yet (what the
        /// import data brings itself stays). The session's database is the target client's again
        /// afterwards, or the one it had for a client that does not exist yet (Guid.Empty).
        /// </summary>
        internal TzCommandError PrepareDefaults(Guid sourceClientGuid, Guid targetClientGuid, DataSet ds)
        {
            // A source client the server does not know is refused, as OnAT's commit of deletions refuses a client's GUID it does not find.
            if (TZ_CI.sqlHelper.ClientCache.FindClient(sourceClientGuid) == null)
                return TzCommandError.TzClientNotFound;
            TzCommandError err;
            ObbenixDB sessionDB = TZ_CI.sqlHelper.DB;
            using (DataSet dsSource = new DataSet())
            {
                TzDataManager manager = new TzDataManager(TZ_CI, false);
                manager.defaultClientGUID = sourceClientGuid;
                manager.withValidation = false;
                manager.Reset();
                TzExportSettings settings = new TzExportSettings();
                settings.TableFilter = DefaultsTableFilter;
                settings.SystemDataState = System.Windows.Forms.CheckState.Unchecked;
                settings.WithUserData = false;
                err = manager.Export(settings, dsSource);

                // The source client's database stays the session's only until the export is done.
                TzCommandError dbErr = TzCommandError.OK;
                if (targetClientGuid != Guid.Empty)
                    dbErr = TZ_CI.sqlHelper.SetClientDB(targetClientGuid);
                else if (sessionDB != null && !TzIxtaVikHelper.EqualNoCase(sessionDB.ID, TZ_CI.sqlHelper.DB.ID))
                    dbErr = TZ_CI.sqlHelper.InitSQL(sessionDB);
                if (err == TzCommandError.OK)
                    err = dbErr;
                if (err != TzCommandError.OK)
                    return err;

                foreach (DataTable table in dsSource.Tables)
                {
                    if (!ds.Tables.Contains(table.TableName))
                        ds.Tables.Add(table.Copy());
                }
            }
            return err;
        }
    }
}
