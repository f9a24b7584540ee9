using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IxtaVik;

namespace JalraRex
{
    /// <summary>
    /// Base of the managers that import and export the tables of a client (TzDataManager runs
    /// them one table after the other): the session, data sets and rights of the data manager, a
    /// TzDBManager of its own, the error protocol of the table and the progress messages
    /// (ImporterStart/Process/Stop with a "Manager" table) the client shows.
    /// </summary>
    internal abstract class TzBaseManager
    {
        internal TzDataManager parent;
        internal TzDBManager dbm;
        protected TzErrorProtocol errProtocol;
        /// <summary>When the last progress went out, and how many ms apart progress is sent.</summary>
        internal DateTime time;
        internal int period = 1000;
        private readonly Dictionary<TzErrorProtocol, int> sentErrors = new Dictionary<TzErrorProtocol, int>();

        internal abstract TzTable TableEnum { get; }

        /// <summary>Setting the data manager makes the manager ready (Init).</summary>
        internal TzDataManager DataManager
        {
            get { return parent; }
            set
            {
                parent = value;
                Init();
            }
        }

        internal INetClient TZ_CI { get { return parent.TZ_CI; } }
        internal DataSet DS_IN { get { return parent.DS_IN; } }
        internal DataSet DS_OUT { get { return parent.DS_OUT; } }
        internal SaR SaR { get { return parent.SaR; } }

        internal bool isExistErrors { get { return errProtocol != null && errProtocol.Any(e => e.IsError); } }

        internal virtual void Init()
        {
            dbm = new TzDBManager(TZ_CI, false);
            dbm.CheckLicense = OnGetImportCheckLicense();
            dbm.AutoResetCheckLicense = false;
            errProtocol = new TzErrorProtocol(TableEnum);
            sentErrors.Clear();
        }

        /// <summary>The tables the manager works on (for the progress list); the subclasses add theirs.</summary>
        internal virtual List<TzTable> GetTables()
        {
            return new List<TzTable>();
        }

        /// <summary>Whether the manager's imports check the licence (off unless a manager says so).</summary>
        internal virtual bool OnGetImportCheckLicense()
        {
            return false;
        }

        internal virtual TzCommandError PreImport() { return TzCommandError.OK; }
        internal virtual TzCommandError Import() { return TzCommandError.OK; }
        internal virtual TzCommandError PostImport() { return TzCommandError.OK; }
        internal virtual TzCommandError Export() { return TzCommandError.OK; }
        /// <summary>After all tables were imported without a stop.</summary>
        internal virtual void EndImport() { }

        #region Protocol
        internal virtual void StartManager() { time = DateTime.Now; }
        internal virtual void ProgressManager() { time = DateTime.Now; }
        internal virtual void StopManager(TzCommandError err) { }

        /// <summary>Tells the client that the table starts, with its number of rows.</summary>
        internal void StartManagerProtocol(TzTable table, DataTable dt)
        {
            SendProtocol(TzCommand.ImporterStart, table, "rows", dt == null ? 0 : dt.Rows.Count, null);
        }

        /// <summary>Tells the client how far the protocol's table is, with the errors not sent yet.</summary>
        internal void ProgressManagerProtocol(TzErrorProtocol protocol)
        {
            SendProtocol(TzCommand.ImporterProcess, protocol.Table, "counter", protocol.counter, protocol);
        }

        internal void StopManagerProtocol(TzTable table, TzCommandError err)
        {
            SendProtocol(TzCommand.ImporterStop, table, "err", (int)err, errProtocol != null && errProtocol.Table == table ? errProtocol : null);
        }

        private void SendProtocol(TzCommand cmd, TzTable table, string column, int value, TzErrorProtocol protocol)
        {
            using (TzQuery query = TZ_CI.CreateQuery(cmd))
            {
                query.QueryType = TzQueryType.Naked;
                DataTable manager = query.DS.Tables.Add("Manager");
                manager.Columns.Add("table", typeof(int));
                manager.Columns.Add(column, typeof(int));
                if (cmd == TzCommand.ImporterProcess)
                    manager.Columns.Add("errors", typeof(int));
                DataRow row = manager.Rows.Add((int)table, value);
                if (protocol != null)
                {
                    if (cmd == TzCommand.ImporterProcess)
                        row["errors"] = protocol.Count;
                    int sent;
                    sentErrors.TryGetValue(protocol, out sent);
                    DataTable errors = protocol.ToDataTable();
                    for (int i = sent - 1; i >= 0; i--)
                        errors.Rows.RemoveAt(i);
                    if (errors.Rows.Count > 0)
                        query.DS.Tables.Add(errors);
                    sentErrors[protocol] = protocol.Count;
                }
                if (!TZ_CI.SendQuery(query))
                    query.AutoDisposingDS = true;
            }
        }
        #endregion

        #region Errors
        /// <summary>
        /// Gives the manager the row of a failed import to complete before it is reported; the error
        /// it returns is the one recorded.
        /// </summary>
        internal virtual TzCommandError ErrorProcessing(TzDataRow row, TzCommandError error)
        {
            return error;
        }

        /// <summary>Records an error or warning in the manager's protocol (see the other overload).</summary>
        internal TzCommandError AddError(TzErrorItem item)
        {
            return AddError(errProtocol, item);
        }

        /// <summary>
        /// Records an error or warning in protocol (and in the data manager's collecting protocol).
        /// A warning, or an error when errors only get reported (ErrorHandling.Continue), gives OK so
        /// the import goes on; otherwise the error stops it.
        /// </summary>
        internal TzCommandError AddError(TzErrorProtocol protocol, TzErrorItem item)
        {
            if (item.Row != null && item.IsError)
                ErrorProcessing(item.Row, item.Error);
            protocol.Add(item);
            if (parent.notAlertedErrors != null && parent.notAlertedErrors != protocol)
                parent.notAlertedErrors.Add(item);
            return !item.IsError || parent.errHandling == TzDataManager.ErrorHandling.Continue ? TzCommandError.OK : item.Error;
        }
        #endregion

        /// <summary>
        /// What becomes of an imported row that matches a row already there: the kinds of import
        /// that replace data (Replace, Update, Restore, ReplaceClient, ReplaceCompany) and a local
        /// save (a client's edited row, found by its key) overwrite it, every other kind uses the
        /// row that is there.
        /// </summary>
        internal virtual TzCommandError GetAction(TzDataRow row, out TzCoincidenceAction action)
        {
            switch (parent.IsLocal ? TzImportKind.Update : parent.ImportKind)
            {
                case TzImportKind.Replace:
                case TzImportKind.Update:
                case TzImportKind.Restore:
                case TzImportKind.ReplaceClient:
                case TzImportKind.ReplaceCompany:
                    action = TzCoincidenceAction.Replace;
                    break;
                default:
                    action = TzCoincidenceAction.Use;
                    break;
            }
            return TzCommandError.OK;
        }

        #region Tables
        /// <summary>An import table needs the key column of its table, with a value in every row.</summary>
        internal TzCommandError CheckDataTable(DataTable dt, TzTable table)
        {
            if (dt == null)
                return TzCommandError.OK;
            Enum key = TzTableProvider.Instance[table].PKey;
            if (key == null)
                return TzCommandError.OK;
            string name = TzField.Get(key).Name;
            if (!dt.Columns.Contains(name))
                return TzCommandError.CheckInput_ColumnNotFound;
            foreach (DataRow row in dt.Rows)
                if (row.RowState != DataRowState.Deleted && row.IsNull(name))
                    return TzCommandError.CheckInput_ColumnValNull;
            return TzCommandError.OK;
        }

        private static readonly string[] personalWords = { "name", "street", "address", "city", "zip", "phone", "fax", "mail", "web", "iban", "title", "remark", "comment" };

        /// <summary>
        /// The export table, with the personal texts (names, addresses, phone numbers, e-mail ...)
        /// replaced by the data manager's "Anonymized" text when the export is anonymized.
        /// </summary>
        internal DataTable AnonymizeData(DataTable dt)
        {
            if (dt == null || !parent.isAnonymized)
                return dt;
            foreach (DataColumn column in dt.Columns)
            {
                if (column.DataType != typeof(string) || column.ReadOnly || !personalWords.Any(w => column.ColumnName.IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0))
                    continue;
                foreach (DataRow row in dt.Rows)
                    if (row.RowState != DataRowState.Deleted && !row.IsNull(column) && ((string)row[column]).Length > 0)
                        row[column] = parent.strAnonymized;
            }
            return dt;
        }
        #endregion
    }
}
