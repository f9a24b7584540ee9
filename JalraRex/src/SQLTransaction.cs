using System;
using System.Collections;
using System.Data;
using System.IO;
using IxtaVik;

namespace JalraRex
{
    /// <summary>
    /// Base of the command handlers (On*) and data view managers: checks of the input tables, the
    /// dates of a fiscal year, column helpers and the names of the report settings' tables and
    /// columns. The helpers that need the session hand the work to it (TzNetClient).
    /// </summary>
    internal class SQLTransaction
    {
        #region Table and column names of the report settings
        internal const string tbPosting = "Posting";
        internal const string tbRepSettings = "ReportSettings";
        internal const string tbVATReportSettings = "VATReportSettings";
        internal const string tbVATReportDetails = "VATReportDetails";
        internal const string tbVatGroup = "VatGroup";
        internal const string fltRep = "ReportFilter";

        internal const string pnAccCodeFrom = "accCodeFrom";
        internal const string pnAccCodeTo = "accCodeTo";
        internal const string pnCOAFID = "coaFID";
        internal const string pnCreatorDetails = "creatorDetails";
        internal const string pnCreatorName = "creatorName";
        internal const string pnCreatorPhone = "creatorPhone";
        internal const string pnDateFrom = "dateFrom";
        internal const string pnDateUntil = "dateUntil";
        internal const string pnEmptyBlank = "emptyBlank";
        internal const string pnIncludeEmpty = "includeEmpty";
        internal const string pnIncludeInactive = "includeInactive";
        internal const string pnIsRatePreprinted = "isRatePreprinted";
        internal const string pnIsReconciliation = "isReconciliation";
        internal const string pnNewPageOnAccount = "newPagePerAccount";
        internal const string pnPostingTypeFID = "postingTypeFID";
        internal const string pnPrintCurrentDate = "printCurrentDate";
        internal const string pnPrintDate = "printDate";
        internal const string pnSuppressDetail = "suppressDetail";
        internal const string pnSuppressInvisible = "suppressInvisible";
        internal const string pnTransactionFID = "transactionFID";
        internal const string pnUseDCPresentation = "useDCPresentation";
        internal const string fl_includeCCPostings = "includeCCPostings";
        internal const string flRepFlt_DateUntil = "dateUntil";
        internal const string flReport_VatPeriodFID = "vatPeriodFID";
        internal const string flVATReportSettings_WithWarning = "withWarning";
        #endregion

        #region Result and id constants of the older handlers (OnPayMethod)
        internal const TzCommandError cErrNoError = TzCommandError.None;
        internal const TzCommandError cErrNoAccess = TzCommandError.NoAccess;
        internal const TzCommandError cErrEnumOutOfRange = TzCommandError.EnumOutOfRange;
        internal const int cIDUndefined = (int)TzConstants.UNKNOWN_ID;
        #endregion

        #region Fiscal year dates (from the session)
        internal static TzCommandError GetDates(TzNetClient TZ_CI, ref DateTime dateFrom, ref DateTime dateUntil)
        {
            return TZ_CI.GetDates(ref dateFrom, ref dateUntil);
        }

        /// <summary>For command plugins, which hold their session as INetClient (a TzNetClient).</summary>
        internal static TzCommandError GetDates(INetClient TZ_CI, ref DateTime dateFrom, ref DateTime dateUntil)
        {
            return GetDates((TzNetClient)TZ_CI, ref dateFrom, ref dateUntil);
        }

        internal static TzCommandError GetDates(TzNetClient TZ_CI, ref DateTime dateFrom, ref DateTime dateUntil, int intFYID)
        {
            return TZ_CI.GetDates(ref dateFrom, ref dateUntil, intFYID);
        }

        internal static TzCommandError GetDates(TzNetClient TZ_CI, ref DateTime dateFrom, ref DateTime dateUntil, ref DateTime docdateFrom, ref DateTime docdateUntil, int intFYID)
        {
            return TZ_CI.GetDates(ref dateFrom, ref dateUntil, ref docdateFrom, ref docdateUntil, intFYID);
        }

        internal static TzCommandError GetDocDates(TzNetClient TZ_CI, ref DateTime docdateFrom, ref DateTime docdateUntil)
        {
            return TZ_CI.GetDocDates(ref docdateFrom, ref docdateUntil);
        }
        #endregion

        #region Input checks
        /// <summary>
        /// The table exists with rowsCount rows (any number, but at least one, for -1) and each
        /// parameter column exists with its exact type; a string longer than the parameter's
        /// length (when above 0) is too long.
        /// </summary>
        internal static TzCommandError CheckInputValues(DataSet ds, string tableName, int rowsCount, params TzParameter[] parameters)
        {
            DataTable dt = ds == null ? null : ds.Tables[tableName];
            TzCommandError err = ds == null ? TzCommandError.TopApp : CheckRows(dt, rowsCount, false);
            foreach (TzParameter param in parameters)
            {
                if (err == TzCommandError.TopOK)
                    err = CheckColumn(dt, param.name, param.type, param.length > 0 ? param.length : -1, 0);
            }
            return err;
        }

        /// <summary>
        /// fields is a flat list: a column name, its type name ("System.String"), and for a string
        /// a max length (negative: no length check) and optionally an int min length (a shorter
        /// value counts as too long too). The table must have
        /// ShowErrorBox rows (the row count; any number, none too, for -1; any number for 0, the
        /// attribute check).
        /// </summary>
        internal static TzCommandError CheckOnInputValues(DataSet ds_in, string tableName, int ShowErrorBox, params object[] fields)
        {
            DataTable dt = ds_in == null ? null : ds_in.Tables[tableName];
            TzCommandError err = ds_in == null ? TzCommandError.TopApp : CheckRows(dt, ShowErrorBox, true);
            for (int i = 0; i < fields.Length && err == TzCommandError.TopOK; )
            {
                string name = (string)fields[i];
                Type type = Type.GetType(fields[i + 1].ToString());
                i += 2;
                int maxLength = -1, minLength = 0;
                if (type == typeof(string))
                {
                    maxLength = Convert.ToInt32(fields[i++]);
                    if (i < fields.Length && fields[i] is int)
                        minLength = (int)fields[i++];
                }
                err = CheckColumn(dt, name, type, maxLength, minLength);
            }
            return err;
        }

        private static TzCommandError CheckRows(DataTable dt, int rowsCount, bool emptyAllowed)
        {
            if (dt == null)
                return TzCommandError.TopIS_TableNotFound;
            if (rowsCount == -1 ? dt.Rows.Count == 0 && !emptyAllowed : rowsCount > 0 && dt.Rows.Count != rowsCount)
                return TzCommandError.TopIS_TableIsEmpty;
            return TzCommandError.TopOK;
        }

        private static TzCommandError CheckColumn(DataTable dt, string name, Type type, int maxLength, int minLength)
        {
            if (!dt.Columns.Contains(name))
                return TzCommandError.TopIS_ColumnNotFound;
            if (dt.Columns[name].DataType != type)
                return TzCommandError.TopIS_ColumnTypeMismatch;
            if (type == typeof(string) && maxLength >= 0)
            {
                foreach (DataRow row in dt.Rows)
                {
                    int length = row.IsNull(name) ? 0 : ((string)row[name]).Length;
                    if (length > maxLength || length < minLength)
                        return TzCommandError.TopIS_ColumnDataTooLong;
                }
            }
            return TzCommandError.TopOK;
        }
        #endregion

        #region Column helpers
        /// <summary>The values of a column (null for no table or no column name).</summary>
        internal static ArrayList TableColumnToArray(DataTable dt, string strColumnName)
        {
            if (dt == null || string.IsNullOrEmpty(strColumnName))
                return null;
            ArrayList list = new ArrayList(dt.Rows.Count);
            foreach (DataRow row in dt.Rows)
                list.Add(row[strColumnName]);
            return list;
        }

        internal static ArrayList TableColumnToArray(DataTable dt, Enum field)
        {
            return TableColumnToArray(dt, TzAttributProvider.GetShortName(field));
        }

        /// <summary>The values of a column joined with ", " (Guids in quotes).</summary>
        internal static string TableRowsToList(DataTable dt, string strRowName)
        {
            if (dt == null || string.IsNullOrEmpty(strRowName))
                return string.Empty;
            bool quote = dt.Columns[strRowName].DataType == typeof(Guid);
            string[] values = new string[dt.Rows.Count];
            for (int i = 0; i < values.Length; i++)
                values[i] = quote ? "'" + dt.Rows[i][strRowName] + "'" : dt.Rows[i][strRowName].ToString();
            return string.Join(", ", values);
        }

        /// <summary>The rows by the int value of a column.</summary>
        internal static Hashtable TableToIntHash(DataTable dt, string strColumnName)
        {
            Hashtable hash = new Hashtable();
            foreach (DataRow row in dt.Rows)
                hash.Add((int)row[strColumnName], row);
            return hash;
        }

        /// <summary>The index of the first row whose column holds obj, or -1.</summary>
        internal static int FindRowByFieldNameAndValue(DataTable dt, string strField, object obj)
        {
            if (dt == null || strField == null || !dt.Columns.Contains(strField))
                return -1;
            for (int i = 0; i < dt.Rows.Count; i++)
                if (dt.Rows[i][strField].Equals(obj))
                    return i;
            return -1;
        }

        /// <summary>A table of a DataSet stored as XML bytes, taken out of its set.</summary>
        internal static TzCommandError GetTableFromBytes(byte[] btBody, string strTableName, ref DataTable dtDataTable)
        {
            DataSet ds = new DataSet();
            try
            {
                using (MemoryStream stream = new MemoryStream(btBody))
                    ds.ReadXml(stream);
            }
            catch (Exception)
            {
                return TzCommandError.TopApp;
            }
            if (!ds.Tables.Contains(strTableName))
                return TzCommandError.TopIS_TableMissing;
            dtDataTable = ds.Tables[strTableName];
            ds.Tables.Remove(dtDataTable);
            return TzCommandError.TopOK;
        }
        #endregion
    }
}
