/*
 * Moves one database table through a server-side import and export. Init binds dbm to the table,
 * reads its key, client, user and modify-date fields, and must run before Import or Export because
 * it creates hashIDs and sets pKey. Import takes one of two paths. A new client with bulkInsert
 * set gets an in-memory bulk path that drops coincident rows, renumbers keys and writes scripts.
 * Otherwise each row goes through ImportRow, which picks insert, use or replace and ends in
 * AddElement. AddElement fills hashIDs, the map from source key to database key that other lookups
 * depend on. Export reads the client's rows through GetData and adds them to DS_OUT.
 */
using System;
using System.Data;
using System.IO;
using System.Collections;
using System.Collections.Generic ;
using IxtaVik;

using System.Threading;

// Serverseitig
namespace JalraRex
{
    /// <summary>
    /// Base class for a manager that works on the table named by TableEnum. Subclasses adjust its
    /// behaviour through the virtual hooks OnCheckRow, OnImportRow, OnUpdateRow, OnUseRow,
    /// OnFixRow, PrepareExportCriteria, ProcessingDuplicatedRows, InsertOriginalID, KeyColumns and
    /// UseClientIDInGetData.
    /// </summary>
    abstract internal class TzTableManager : TzBaseManager
    {
        /// <summary>
        /// Column name that Export looks for by name; when the export is without user data, it
        /// overwrites this column with -1.
        /// </summary>
        const string STRING_userFID = "userFID";  
      
        #region OverridenProps
        /// <summary>
        /// Looked up anew on every call, so it follows TableEnum. It serves as the key into
        /// DS_IN.Tables and as the stem of the statistics column names.
        /// </summary>
        internal string TableName
        {
            get
            {
                return TzTableProvider.Instance.GetTableName(TableEnum);
            }
        }
        #endregion OverridenProps
        /// <summary>
        /// Maps each source key (int or Guid from the incoming data) to the key the record has in
        /// the database. Only AddElement writes to it, and Init replaces it with an empty table, so
        /// a new Init drops all earlier mappings.
        /// </summary>
        internal Hashtable hashIDs;
        /// <summary>
        /// Holds the last pair passed to AddElement, even a pair with a new ID that is never stored
        /// in hashIDs. Source_ID, DB_ID, LastID and LastGUID read these.
        /// </summary>
        internal object sourceID;
        internal object dbID;
        /// <summary>
        /// OnCheckRow writes the user or client field only when both the matching isHave flag and
        /// this isSet flag are true. Init clears isSetClientFID when the client field is a
        /// reference.
        /// </summary>
        internal bool isSetUserFID = true;
        internal bool isSetClientFID = true;

        /// <summary>
        /// Set in Init from the full update set and the key field. OnUpdateRow starts each update
        /// from a copy of it, so the stored filter itself is never narrowed.
        /// </summary>
        internal TzFilter updFilter;

        /// <summary>
        /// Both key members stay null until Init has read them from dbm.DataRow. LastData,
        /// KeyColumn and ImportRow depend on them.
        /// </summary>
        internal TzDataCell pKey = null;

        internal Enum pKeyEnum = null;

        /// <summary>
        /// Gibt die Tabelle der bereits zugeordneten IDs zurück
        /// </summary>
        internal Hashtable IDs
        {
            get
            {
                return hashIDs;
            }
        }

        /// <summary>
        /// Gibt das PKEY-Feld der Tabelle zurück
        /// </summary>
        internal TzDataCell PKey
        {
            get
            {
                return pKey;
            }
        }

        /// <summary>
        /// Gibt den PKEY der Tabelle zurück
        /// </summary>
        internal Enum PKeyEnum
        {
            get
            {
                return pKeyEnum;
            }
        }

        /// <summary>
        /// Null when the table has no client field. ExistData then adds no client criterion, and
        /// GetData passes null to FindData.
        /// </summary>
        internal Enum enumClientFID = null;

        /// <summary>
        /// Gibt das ClientID-Feld der Tabelle zurück
        /// </summary>
        internal Enum EnumClientFID
        {
            get
            {
                return enumClientFID;
            }
        }

        internal Enum enumUserFID = null;
        internal Enum enumModifyDate = null;

        internal bool isHaveClientFID = false;
        internal bool isHaveUserFID = false;
        internal bool isHaveModifyDate = false;
        /// <summary>
        /// Gives the incoming dataset's table named TableName. It is null when DS_IN is null, and
        /// also when the dataset has no table of that name, because the DataTableCollection indexer
        /// returns null for a missing name.
        /// </summary>
        internal DataTable dt
        {
            get
            {
                if (DS_IN != null)
                    return DS_IN.Tables[TableName];
                else
                    return null;
            }

            // The old table is removed by name before the new one is added, so two tables never
            // carry the same name. When DS_IN is null, the setter does nothing.
            set
            {
                if (DS_IN != null)
                {
                    DS_IN.Tables.Remove(TableName);
                    DS_IN.Tables.Add(value);
                }
            }
        }

        /// <summary>
        /// Reads the property once into a local so the table is looked up only one time; it returns
        /// 0 when there is no table.
        /// </summary>
        internal int CountRows
        {
            get
            {
                DataTable dt = this.dt;

                if (dt != null)
                    return dt.Rows.Count;
                else
                    return 0;
            }
        }
        /// <summary>
        /// Gibt die Source ID des letztes Datensatzes dieses Managers
        /// </summary>
        internal object Source_ID
        {
            get
            {
                return sourceID;
            }
        }

        /// <summary>
        /// When a subclass returns true, OnImportRow keeps the incoming Guid and inserts rows that
        /// carry a key through dbInsertWithID. The bulk path ignores this setting.
        /// </summary>
        internal virtual bool InsertOriginalID
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gibt die DB ID des letztes Datensatzes dieses Managers
        /// </summary>
        internal object DB_ID
        {
            get
            {
                return dbID;
            }
        }
        /// <summary>
        /// Gibt die ID des letztes Datensatzes dieses Managers ZURÜCK
        /// </summary>
        internal int LastID
        {
            get
            {
                // dbID is set by AddElement and must be non-null here, because GetType is called
                // on it. Any key type other than int gives -1.
                if (dbID.GetType() == typeof(int))
                    return (int)dbID;
                else
                    return -1;
            }
        }
        /// <summary>
        /// Gibt die GUID des letztes Datensatzes dieses Managers ZURÜCK
        /// </summary>
        internal Guid LastGUID
        {
            get
            {
                // Same rule as LastID: a non-Guid key gives Guid.Empty.
                if (dbID.GetType() == typeof(Guid))
                    return (Guid)dbID;
                else
                    return Guid.Empty;
            }
        }

        /// <summary>
        /// Read only by the bulk path in Import. When false, coincident rows are not removed before
        /// renumbering.
        /// </summary>
        protected bool checkCoincedence = true;

        /// <summary>
        /// Returns null when there is no incoming table or it lacks the key column.
        /// </summary>
        protected DataColumn KeyColumn
        {
            get
            {
                if (dt == null || !dt.Columns.Contains(pKey.Name))
                    return null;

                return dt.Columns[pKey.Name];
            }
        }

        /// <summary>
        /// PreImport assigns this as the DataTable primary key. Tables with composite keys can
        /// override it to return several columns.
        /// </summary>
        public virtual DataColumn[] KeyColumns
        {
            get
            {
                return new DataColumn[] { this.KeyColumn };
            }
        }

        /// <summary>
        /// Chooses the warning code CoincedenceImportedAndDeleted over CoincedenceDetected.
        /// ProcessingDuplicatedRows then deletes the duplicates from the database, and ImportRow
        /// maps their keys to the kept record's key.
        /// </summary>
        internal bool isRemoveDuplicatedRows = false;

        /// <summary>
        /// Consulted only by the two-argument GetData, which Export uses; the other GetData
        /// overloads always filter by enumClientFID.
        /// </summary>
        protected virtual bool UseClientIDInGetData
        {
            get { return true ; }
        }

        /// <summary>
        /// Set by OnImportRow only when the insert returns exactly one row; otherwise it keeps its
        /// previous value.
        /// </summary>
        protected TzDataRow insertedRow;

        internal TzTableManager()
        {
        }

        /// <summary>
        /// The order matters: dbm.Table must be assigned before dbm.DataRow is read, since that row
        /// supplies the key and the table info.
        /// </summary>
        internal override void Init()
        {
            base.Init();

            hashIDs = new Hashtable();

            // TableInfo decides which optional fields exist. Each one found sets its isHave flag,
            // and OnCheckRow only fills fields that have their flag set.
            dbm.Table = TableEnum;
            pKey = dbm.DataRow.PKey;
            pKeyEnum = dbm.DataRow.PKeyEnum;
            
            if (dbm.DataRow.TableInfo.enumClientFID != null)
            {
                this.isHaveClientFID = true;
                this.enumClientFID = dbm.DataRow.TableInfo.enumClientFID;
                // The client through another table (a reference, e.g. the budget's fiscal year's) is no column to write.
                this.isSetClientFID = !TzField.Get(this.enumClientFID).IsReference;
            }
            if (dbm.DataRow.TableInfo.enumUserFID != null)
            {
                this.isHaveUserFID = true;
                this.enumUserFID = dbm.DataRow.TableInfo.enumUserFID;
            }
            if (dbm.DataRow.TableInfo.enumModifyDate != null)
            {
                this.isHaveModifyDate = true;
                this.enumModifyDate = dbm.DataRow.TableInfo.enumModifyDate;
            }

            // Combines the full update set with the key field through ^, the same operator
            // OnUpdateRow uses to take fields out of the update.
            updFilter = dbm.UpdFlt.All ^ this.PKeyEnum;

            // Reads SaR and discards the value, so only the getter's side effects count here.
            _ = SaR;
        }
        /// <summary>
        /// Adds this manager's table after whatever tables the base already lists.
        /// </summary>
        internal override System.Collections.Generic.List<TzTable> GetTables()
        {
            List<TzTable> list = base.GetTables();

            list.Add(this.TableEnum);

            return list;
        }
        #region Protocol
        // Protokoll
        internal override void StartManager()
        {
            // The protocol starts before the base start, and StopManager runs in the reverse
            // order, so the protocol covers the whole run.
            StartManagerProtocol(TableEnum, dt);
            base.StartManager();
        }

        internal override void ProgressManager()
        {
            ProgressManagerProtocol(errProtocol);
            base.ProgressManager();
        }

        internal override void StopManager(TzCommandError err)
        {
            // The base stop runs first, then the protocol records the end together with the error.
            base.StopManager(err);
            StopManagerProtocol(TableEnum, err);
        }
        #endregion Protocol

        #region Statistics

        protected bool withStatistics = false;

        /// <summary>
        /// OnImportRow raises recordNewCount and OnUpdateRow raises recordChangedCount. Import
        /// writes both into the Statistics table under fieldNew and fieldChanged.
        /// </summary>
        int recordNewCount = 0 ;
        int recordChangedCount = 0 ;

        string fieldNew;
        string fieldChanged;

        /// <summary>
        /// Set by subclasses to enable the bulk path in Import, which also needs a new client and
        /// at least one row.
        /// </summary>
        protected bool bulkInsert = false;

        #endregion Statistics

        /// <summary>
        /// Only for non-local runs: the incoming table gets its primary key when the key column
        /// exists.
        /// </summary>
        internal override TzCommandError PreImport()
        {
            if (!parent.IsLocal)
            {
                try
                {
                    if (dt != null)
                    {
                        // DataTable.PrimaryKey throws when existing rows hold duplicate or null
                        // key values. The empty catch lets such a table still be imported without
                        // a key.
                        string name = pKey.Name;

                        if (dt.Columns.Contains(name))
                            dt.PrimaryKey = KeyColumns;
                    }
                }
                catch (ThreadAbortException)
                {
                    // Thread aborts are passed on; every other exception from setting the key is
                    // ignored.
                    throw;
                }
                catch (Exception)
                {
                }
            }
            return base.PreImport();
        }

        

        /// <summary>
        /// CheckDataTable must succeed first. After that, either the bulk path returns directly, or
        /// the row path runs and statistics may follow. Since the bulk path always returns early,
        /// statistics are written only after the row path or when there is no table.
        /// </summary>
        internal override TzCommandError Import()
        {
            TzCommandError err = TzCommandError.OK;

            if (dt != null)
            {
                err = CheckDataTable(dt, TableEnum);

                if (err != TzCommandError.OK)
                    return err;

                // die Tabelle kann NewClient relativ schnell und vor allem BULK schreiben

                if (parent.IsNewClient && bulkInsert && dt.Rows.Count > 0)
                {
                    // Bulk - Insert wird nun auch für guids unterstützt.
                    // Dabei gibt es aber ein paar Einschränkungen, die aber nicht beachtet / gelöst werden können.
                    // Nur tabellen mit keyColumns in ONE - fields sollten bulkInsert verwenden.



                    TzDataRow row = new TzDataTable(TableEnum).NewRow();

                    // For int keys, new IDs continue from the database's current maximum. For
                    // example, a MAX of 120 gives three rows the IDs 121, 122 and 123; an empty
                    // table returns NULL, and numbering then starts at 1.
                    int max_id = 0;

                    if (row.IsInt)
                    {
                        dbm.Table = TableEnum;
                        // This local is scoped to the if block, so every later dt in the bulk path
                        // is again the incoming table property.
                        System.Data.DataTable dt;
                        string select_sql = string.Format("SELECT MAX({0}) FROM {1}", row.PKey.Name, row.TableName);
                        err = dbm.dbExecToDataTable(select_sql, out dt, null);

                        if (err != TzCommandError.OK)
                            return err;

                        // When the query has no row, or its value is NULL, max_id stays 0.
                        if (dt.Rows.Count > 0 && !dt.Rows[0].IsNull(0))
                            max_id = (int)dt.Rows[0][0];
                    }

                    // Maps the source key of each kept row to the source keys of the duplicates
                    // removed for it. Those duplicates later receive the kept row's new key.
                    Dictionary<object, List<object>> dict_Coincedence = new Dictionary<object, List<object>>();

                    int i = 0;

                    // Coincedenz-Check
                    #region CoincedenceCheck
                    // als erstes alle Duplikate entfernen
                    if (checkCoincedence)
                    {
                        // i advances only when a row has no duplicates. After the duplicates of
                        // row i are removed, the same row is checked again, now matches only
                        // itself, and then i moves on. For example, with A, B and C coinciding, B
                        // and C are removed, then A is passed.
                        while (i < dt.Rows.Count)
                        {
                            TzDataRow r = new TzDataRow(dt.Rows[i]);

                            List<DataRow> rows = r.FindCoincedenceRows(dt);

                            if (err != TzCommandError.OK)
                                break;

                            // The first row of the match list is kept; every row after it is
                            // treated as a duplicate.
                            if (rows != null && rows.Count > 1)
                            {
                                // In a local run, any coincidence aborts the whole import without
                                // writing anything.
                                if (parent.IsLocal)
                                {
                                    return TzCommandError.CoincedenceDetected;
                                }
                                else
                                {
                                    #region AddWarning
                                    // ein WARNING auf jede Zeile setzen, die nicht geschrieben wird

                                    List<object> ids = new List<object>();
                                    dict_Coincedence.Add(r.PKey.Value, ids);

                                    // Each duplicate gets a warning, and its source key is kept
                                    // for the mapping. It is removed from both the match list and
                                    // the incoming table, so neither the copy nor the scripts
                                    // contain it.
                                    while (rows.Count > 1)
                                    {
                                        DataRow _dr = rows[1];

                                        TzDataRow _tr = new TzDataRow(_dr);

                                        err = AddError(new TzWarningItem(this.isRemoveDuplicatedRows ? TzCommandError.CoincedenceImportedAndDeleted : TzCommandError.CoincedenceDetected, _tr));

                                        if (err != TzCommandError.OK)
                                            return err;

                                        ids.Add(_tr.PKey.Value);

                                        rows.Remove(_dr);
                                        dt.Rows.Remove(_dr);
                                    }
                                    #endregion
                                }
                            }
                            else
                                i++;
                        }
                    }
                    #endregion CoincedenceCheck

                    
                    // Built after duplicate removal, so only the kept rows are renumbered and
                    // written.
                    TzDataTable newTable = new TzDataTable(this.dt);  // hier ergibt sich eine Umkopie-Redundanz, da eine neue Tabelle erstellt wird, die mit den Daten der alten Tabelle bestückt wird. Aber im Prinzip ist die Anzahl der Datensätze sehr gering, so dass sich keine zeitlichen oder Speicher-Nachteile ergeben werden.


                    i = 0;

                    // i advances only for kept rows, because RemoveAt shifts the following rows
                    // down into the same index.
                    while (i < newTable.Rows.Count)		// Ggf. sind ja die duplicate-Datensätze nun gelöscht worden. Daher muss hier die Anzahl der Datensätze immer neu referenziert werden.
                    {
                        TzDataRow row2 = newTable.Rows[i];

                        int src_ID = -1;
                        int new_ID = -1;
                        Guid src_GUID = Guid.Empty;

                        // row is the template for the table, so IsInt depends on the table's key
                        // type and is the same for every row.
                        if (row.IsInt)
                        {
                            // The source ID is saved before row2 is renumbered, because it is
                            // needed for the mapping below.
                            src_ID = (int)row2.ID;
                            max_id++;
                            new_ID = max_id;

                            row2.ID = new_ID;
                        }
                        else
                        {
                            // Guid keys always get a fresh Guid here, whatever InsertOriginalID
                            // says.
                            src_GUID = row2.Guid;
                            row2.Guid = Guid.NewGuid();
                        }

                        // The hook also sets the client, user and modify-date fields before the
                        // row is scripted.
                        err = OnCheckRow(row2);
                        if (err != TzCommandError.OK)
                        {
                            // A row refused with NoObjectAccess is dropped without an entry. Any
                            // other error is recorded through AddError, and the import stops only
                            // if AddError itself fails.
                            if (err == TzCommandError.NoObjectAccess)   // dieser Datensatz soll nicht übernommen werden, alle anderen könne weitergehen
                            {
                                err = TzCommandError.OK;
                            }
                            else
                            {
                                err = AddError(new TzErrorItem(err, row2));

                                if (err != TzCommandError.OK)
                                    return err;
                            }
                            // A rejected row keeps its new ID but gets no mapping in hashIDs.
                            newTable.Rows.RemoveAt(i);
                        }
                        else
                        {
                            if (row.IsInt)
                            {
                                // Records source to new ID, for example 7 to 121.
                                err = AddElement(src_ID, new_ID);

                                if (err != TzCommandError.OK)
                                    return err;

                                // FixRow is called only when a subclass has registered FixTags.
                                if (fixRows.Count > 0)
                                    FixRow(row2, new_ID);
                            }
                            else
                            {
                                err = AddElement(src_GUID, row2.Guid);

                                if (err != TzCommandError.OK)
                                    return err;
                            }
                            // By this point row2.PKey holds the new ID, not the source ID, so the
                            // lookup uses the saved source key; the result of AddElement is
                            // ignored here.
                            object src_Key = row.IsInt ? (object)src_ID : (object)src_GUID;
                            // For example, if the duplicates 8 and 9 were removed for source row
                            // 7, they are mapped to 121 as well.
                            if (dict_Coincedence.ContainsKey(src_Key))
                            {
                                List<object> ids = dict_Coincedence[src_Key];

                                foreach (object x in ids)
                                {
                                    AddElement(x, row2.PKey.Value);
                                }

                                // hier braucht MAn nicht zu entfernen, da die Rows garnicht mit drin sind. 

                            }
                            i++;
                        }
                    }

                    

                    // The scripts are split according to the client's BulkInsertLimit; when no
                    // rows remain, nothing is executed.
                    if (newTable.Rows.Count > 0)
                    {
                        string[] scripts = newTable.GenerateDataScripts(null, false, (TZ_CI as TzNetClient).BulkInsertLimit);

                        err = dbm.ExecScripts(scripts);

                        return err;
                    }

                    // Reached when every row was dropped or refused; err is then OK from the loop.
                    return err;
                }


                // normaler Importwege

                foreach (DataRow row in dt.Rows)
                {
                    // Keeping the original DataRow in Tag lets ImportRow read the pre-validation
                    // data stored on it.
                    TzDataRow r = new TzDataRow(row);

                    r.Tag = row;		// Tag = Datarow

                    // With allowErrors set, ImportRow records most errors through AddError, so a
                    // non-OK result here usually means the recording itself failed.
                    err = ImportRow(r, true);
                    if (err != TzCommandError.OK)
                    {

                        // NoObjectAccess skips only this row; any other error stops the loop and
                        // is returned.
                        if (err == TzCommandError.NoObjectAccess)	// Revison-Fall
                        {
                            err = TzCommandError.OK;
                        }
                        else
                            break;
                    }

                }
            }

            // Skipped for local runs and after any error. It needs an output table named
            // Statistics that already has a first row.
            if (
                    err == TzCommandError.OK &&
                    withStatistics &&
                    !parent.IsLocal)
            {
                DataTable dtStatistics = TZ_CI.ds_out.Tables["Statistics"];

                // Spalten

                fieldNew = TableName.ToLower() + "New";
                // For example, a table named Account gives the columns accountNew and
                // accountChanged.
                fieldChanged = TableName.ToLower() + "Changed";

                dtStatistics.Columns.Add(fieldNew, typeof(int));
                dtStatistics.Columns.Add(fieldChanged, typeof(int));


                // Werte

                dtStatistics.Rows[0][fieldNew] = recordNewCount;
                dtStatistics.Rows[0][fieldChanged] = recordChangedCount;
            }

            return err;
        }

        /// <summary>
        /// Does nothing while parent.clientID is -1.
        /// </summary>
        internal override TzCommandError Export()
        {
            TzCommandError err = 0;

            // PrepareExportCriteria can narrow the export. GetData then applies the criteria, plus
            // the client filter when UseClientIDInGetData allows it.
            if (parent.clientID != -1)
            {
                TzCriteria crit = new TzCriteria();

                // Criteria - Erstellung
                err = PrepareExportCriteria(crit);

                if (err != TzCommandError.OK)
                    return err;

                // Datensätze holen

                DataTable dt_Exp = null;

                err = GetData(ref dt_Exp, crit);

                if (err != 0)
                    return err;


                // NewClient - Daten werden hier rausgeschnitten
                if (!parent.withUserData)
                {
                    // -1 is the same value OnCheckRow treats as "no user" on import, replacing it
                    // with parent.userID.
                    if (dt_Exp != null && dt_Exp.Rows.Count > 0 && dt_Exp.Columns.Contains(STRING_userFID))
                        foreach (DataRow rx in dt_Exp.Rows)
                        {
                            rx[STRING_userFID] = -1;
                        }
                }

                // AnonymizeData is applied to every exported table before it is added to DS_OUT.
                DS_OUT.Tables.Add(AnonymizeData(dt_Exp));
            }
            return err;
        }
        /// <summary>
        /// The default adds no criteria, so the client filter alone limits the export.
        /// </summary>
        internal virtual TzCommandError PrepareExportCriteria(TzCriteria criteria)
        {
            return TzCommandError.OK;
        }

        #region Data

        /// <summary>
        /// Holt alle Daten der Tabelle
        /// </summary>
        /// <param name="dt">out dt</param>
        /// <returns>Fehler</returns>
        internal TzCommandError GetData(ref DataTable dt)
        {
            // Reads every row of the table for the current client, through the enumClientFID
            // filter.
            return parent.FindData(ref dt, TableEnum, enumClientFID, null, null, null, null, false);
        }
        /// <summary>
        ///  Holt alle Daten, die den Kriterien entsprechen
        /// </summary>
        /// <param name="dt">out dt</param>
        /// <param name="criteria">Kriterium</param>
        /// <returns>Fehler</returns>
        internal TzCommandError GetData(ref DataTable dt, TzCriteria criteria)
        {
            // Same as the overload above, but only rows that match the criteria are returned.
            return parent.FindData(ref dt, TableEnum, (UseClientIDInGetData) ? enumClientFID : null, criteria, null, null, null, false);
        }
        /// <summary>
        ///  Holt alle Daten, die den Kriterien entsprechen und sortiert diese
        /// </summary>
        /// <param name="dt">out dt</param>
        /// <param name="criteria">Kriterien</param>
        /// <param name="order">Sortierung</param>
        /// <returns></returns>
        internal TzCommandError GetData(ref DataTable dt, TzCriteria criteria, TzOrder order)
        {
            // The order is passed on to FindData for sorting; the client filter always applies.
            return parent.FindData(ref dt, TableEnum, enumClientFID, criteria, order, null, null, false);
        }

        internal TzCommandError LastData(ref DataTable dt)
        {
            // Fetches the record last passed to AddElement, using its database key. Key types
            // other than int and Guid give General.
            if (pKey.Type == typeof(int))
                return GetData(ref dt, new TzCriteria(this.PKeyEnum, TzSQLOperator.Equals, LastID));
            
            if (pKey.Type == typeof(Guid))
                return GetData(ref dt, new TzCriteria(this.PKeyEnum, TzSQLOperator.Equals, this.LastGUID));

            return TzCommandError.General;
        }

        internal TzCommandError ExistData(ref bool exist)
        {
            TzCommandError err = TzCommandError.OK;

            // Only the key column is selected, since only the count is needed. With a client
            // field, only this client's rows are counted.
            dbm.Table = TableEnum;
            dbm.SelFlt = dbm.SelFlt.Empty | pKeyEnum;

            if (enumClientFID != null)
                dbm.Criteria.Add(enumClientFID, TzSQLOperator.Equals, parent.clientID, true);

            int recCount = 0;
            err = dbm.dbCount(out recCount);

            if (err != TzCommandError.OK)
                return err;

            // exist is written only on success; on error it keeps the caller's value.
            exist = recCount > 0;

            return err;
        }
        #endregion Data

        /// <summary>
        /// Sends one incoming row to insert, use or replace. sID stays the source key, while dID
        /// becomes the database key found along the way. The matching handler then records the
        /// mapping through AddElement, and the finally block reports progress on every exit,
        /// including early returns.
        /// </summary>
        public virtual TzCommandError ImportRow(TzDataRow row, bool allowErrors)
        {
            TzCommandError err = TzCommandError.OK;

            try
            {
                object sID = row.PKey.Value;
                object dID = row.PKey.Value;

                bool isNEW = IsNewID(sID);
                bool isVirtual = IsVirtualID(sID);

                // A source key that is already mapped was imported before, so it is skipped. New
                // IDs (-1 or Guid.Empty) are never in hashIDs, so they are always processed.
                if (!isNEW)
                {
                    if (IDs.Contains(sID))
                        return TzCommandError.OK;
                }

                // HOOK
                err = OnCheckRow(row);

                if (err == TzCommandError.OK)
                {
                    DataTable dt = null;
                    TzCoincidenceAction action = TzCoincidenceAction.Insert;

                    bool duplicatedFromClient = false;

                    System.Data.DataRow dr = row.Tag as DataRow;

                    // Sonderfall: Wenn die Zeile schonmal validiert wurde, wird das Ergebnis einfach übernommen

                    if (dr != null &&
                        TzPreValidator.GetValidationSource(dr) == TzValidatedFrom.Server &&
                        TzPreValidator.GetValidationSourceClientGuid(dr) == parent.clientGUID &&
                        parent.clientID != -1)
                    {
                        // A row already validated by the server for this same client reuses the
                        // stored ID without querying the database.
                        action = TzCoincidenceAction.Use;

                        dID = TzPreValidator.GetValidationID(dr);
                    }
                    else
                    {
                        // Non-local runs always check for coincidence. Local runs check only for
                        // new or virtual IDs, or for a real ID that the key lookup below does not
                        // find.
                        bool performLocalDBexec = !parent.IsLocal  | isNEW | isVirtual  ;

                        // For a local row with an existing ID, the row found by key lands in dt.
                        // It then goes through the duplicate branch below with that key, so
                        // GetAction decides how an edit of an existing record is applied.
                        if (parent.IsLocal && !performLocalDBexec)
                        {
                            dbm.Table = TableEnum;
                            dbm.SelFlt = dbm.SelFlt.Empty | dbm.DataRow.PKeyEnum;
                            dbm.Criteria.Add(dbm.DataRow.PKeyEnum, TzSQLOperator.Equals, dID, true);

                            err = dbm.dbSelect(out dt);

                            if (err != 0)
                                goto end;

                            if (dt != null && dt.Rows.Count == 0)
                            {
                                // im Fall GERADE geschrieben in Verbundtabelle
                                performLocalDBexec = true;
                            }
                        }

                        if (performLocalDBexec)
                        {
                            err = row.CheckCoincedence(dbm, out dt);

                            if (err != 0)
                                goto end;

                            // In a local run, an insert that coincides with an existing record is
                            // refused.
                            if (parent.IsLocal && dt != null && dt.Rows.Count > 0)
                            {
                                return TzCommandError.CoincedenceDetected;
                            }
                        }
                        
                        

                        // keine Kurdublette vorhanden

                        if (dt == null ||
                            dt.Rows.Count == 0)
                        {
                            action = TzCoincidenceAction.Insert;
                        }

                            // Dublette vorhanden
                        else
                        {
                            // aber möglicherweise auch ein Sync, in dem dann soviele Zeilen als Dubletten gefunden werden, wieviele Datensätze enthalten sind.
                            // die erste Zeile sollte natürlich identisch sein.

                            if (parent.isClientVerify &&
                                dt.Rows.Count > 1)
                            {
                                // In client verification with several matches, the match that is
                                // the row itself is removed, and the rest are handled as
                                // duplicates while dID stays the source key. Without client
                                // verification, or with one match, the first column of the first
                                // match becomes dID.
                                foreach (DataRow r in dt.Rows)
                                {
                                    if (r[row.PKeyEnum.ToString()].Equals(dID))
                                    {
                                        dt.Rows.Remove(r);
                                        break;
                                    }
                                }

                                // The duplicates get warnings and, when isRemoveDuplicatedRows is
                                // set, are deleted from the database. Their rows stay in dt for
                                // the mapping done after the handler runs.
                                err = ProcessingDuplicatedRows(dt);

                                if (err != 0)
                                    goto end;

                                duplicatedFromClient = true;
                            }
                            else
                            {
                                // erste Zeile soll verwendet werden
                                dID = dt.Rows[0][0];
                            }

                            // Coinzedenz-Aktion bestimmen 
                            err = GetAction(row, out action);

                            // An error from GetAction returns at once, so it skips AddError and
                            // the NoObjectAccess handling below; progress is still reported.
                            if (err != TzCommandError.OK)
                                return err;
                        }
                    }


                    switch (action)
                    {
                        #region Insert
                        case TzCoincidenceAction.Insert:
                            // OnImportRow maps the source key to the newly inserted key.
                            err = OnImportRow(row);
                            break;
                        #endregion Insert

                        #region Use
                        case TzCoincidenceAction.Use:
                            // No database write happens here, only the mapping sID to dID.
                            err = OnUseRow(sID, dID);
                            break;
                        #endregion Use

                        #region Replace
                        case TzCoincidenceAction.Replace:
                            // In a local run, a replace is refused when the row now coincides with
                            // a record other than the one being updated.
                            if (parent.IsLocal)
                            {
                                err = row.CheckCoincedence(dbm, out dt);

                                if (err != 0)
                                    break;

                                if (dt.Rows.Count > 0 &&
                                    !dt.Rows[0][0].Equals(dID))
                                {
                                    return TzCommandError.CoincedenceDetected;
                                }
                            }

                            // Updates the record dID with the row's assigned fields and maps sID
                            // to dID.
                            err = OnUpdateRow(dID, row);

                            break;
                        #endregion Replace
                    }


                    if (err == TzCommandError.OK)
                    {
                        // this.dbID is the key the handler just passed to AddElement.
                        if (fixRows.Count > 0)
                            FixRow(row, (int)this.dbID);

                        // Each duplicate left in dt after the row itself was removed is mapped to
                        // dID. For example, duplicates 8 and 9 kept for record 5 make both 8 and 9
                        // point to 5.
                        if (duplicatedFromClient && this.isRemoveDuplicatedRows)
                        {
                            // nun müssen bei der Verbindungstabelle natürlich auch die Duplikate entfernt werden
                            int count = dt.Rows.Count;

                            // Every remaining duplicate is mapped to the kept database ID.
                            for (int i = 0; i < count; i++)
                            {
                                TzDataRow r2 = new TzDataRow(dt.Rows[i]);

                                this.AddElement(r2.PKey.Value, dID) ;
                            }
                        }
                    }
                }

            // Reached both by goto on query errors and by falling through; NoObjectAccess counts
            // as success in either case.
            end:

                if (err == TzCommandError.NoObjectAccess)	// Revison-Fall
                {
                    err = TzCommandError.OK;
                }

                // With allowErrors set, the error is recorded, and AddError's result becomes the
                // return value.
                if (allowErrors)
                {
                    if (err != TzCommandError.OK)
                        err = AddError(new TzErrorItem(err, row));
                }

            }
            finally
            {
                // Runs on every exit, including the early returns above.
                parent.ProgressManager();
            }

            return err;
        }

        #region RangeTetsing

        /// <summary>
        /// Issues a warning for each duplicate row and collects their keys. When
        /// isRemoveDuplicatedRows is set, it deletes all of them with a single InList criterion.
        /// </summary>
        internal virtual TzCommandError ProcessingDuplicatedRows(DataTable dt_Temp)
        {
            TzCommandError err = TzCommandError.OK;

                int count = dt_Temp.Rows.Count ;

                ArrayList ids = new ArrayList(count) ;

                for (int i = 0; i < count ; i++)
			    {
                    TzDataRow row = new TzDataRow(dt_Temp.Rows[i]);

                    // Only Account rows reload their user and group references from the database
                    // for this client before the warning is issued.
                    if (row.TableEnum == TzTable.Account)
                    {
                        // Importe aus dem NC haben keine FRNs 
                        // daher Suche auf halbem Wege (nach dem Uploda) nach den FRNs und korrigieren 
                        // hier nur ACCOUNT - Korrektur

                        this.dbm.Table = this.TableEnum;
                        dbm.SelFlt = dbm.SelFlt.Empty;
                        dbm.FrnFlt = dbm.FrnFlt.Empty | TzAccountFrnFilter.UserFID | TzAccountFrnFilter.GroupFID;
                        dbm.Criteria.Add(this.PKey.Enum, TzSQLOperator.Equals, row.PKey.Value, true);
                        dbm.Criteria.Add(TzAccountFrnFilter.ClientFID, TzSQLOperator.Equals, parent.clientID, true);

                        TzDataTable td = null;
                        err = dbm.dbSelect(out td);

                        if (err != TzCommandError.OK)
                            return err;

                        // The references are copied only when exactly one record matches;
                        // otherwise the row keeps its own values.
                        if (td.Rows.Count == 1)
                        {
                            row[TzAccountFrnFilter.UserFID].Value = td.Rows[0][TzAccountFrnFilter.UserFID].Value;
                            row[TzAccountFrnFilter.GroupFID].Value = td.Rows[0][TzAccountFrnFilter.GroupFID].Value;
                        }
                    }

                    err = AddError(new TzWarningItem(this.isRemoveDuplicatedRows ? TzCommandError.CoincedenceImportedAndDeleted : TzCommandError.CoincedenceDetected, row));

				    if (err != TzCommandError.OK)
					    return err;

                    ids.Add(row.PKey.Value);
			    }

                // Without removal, the duplicates stay in the database and only the warnings
                // remain.
                if (this.isRemoveDuplicatedRows)
                {
                    this.dbm.Table = this.TableEnum;
                    this.dbm.Criteria.Add(this.PKey.Enum, TzSQLOperator.InList, ids, true);
                    err = this.dbm.dbDelete();
                    return err;
                }
                else
                {
                    return err;
                }
        }

        /// <summary>
        /// Inserts the row and maps its source key to the inserted key. In a local run, Create
        /// access is required first.
        /// </summary>
        internal virtual TzCommandError OnImportRow(TzDataRow row)
        {
            TzCommandError err = TzCommandError.OK;

            if (parent.IsLocal)
            {
                if (!TZ_CI.Access(TzAccessMethod.Create))
                    return TzCommandError.NoAccessError;
            }

            TzDataTable dt_New = null;

            // The source key is captured before a Guid key is replaced below, so the mapping uses
            // the incoming value.
            object sourceID = row.PKey.Value;

            // A Guid key is new in the database as the bulk import gives it (an int key is
            // numbered by dbInsert), unless the manager keeps the original ID.
            if (row.IsGuid && !this.InsertOriginalID)
                row.Guid = Guid.NewGuid();

            // The key field is added to the select filter so the returned row carries the new key.
            dbm.DataRow = row;
            dbm.SelFlt = dbm.SelFlt | row.PKeyEnum;

            // dbInsertWithID is used only when InsertOriginalID is true and the row carries a key
            // (Guid not empty, or int of 0 and above). Every other case goes through dbInsert.
            if (
                    (row.IsGuid && row.Guid != Guid.Empty)
                    ||
                    (row.IsInt && row.ID >= 0)
                )

            {
                if (this.InsertOriginalID)
                    err = dbm.dbInsertWithID(out dt_New);
                else
                    err = dbm.dbInsert(out dt_New);
            }
            else
            {
              
                err = dbm.dbInsert(out dt_New);
            }


            if (err != 0)
                return err;

            // The mapping is made only when the insert returns exactly one row.
            if (dt_New != null && dt_New.Rows.Count == 1)
            {
                this.insertedRow = dt_New.Rows[0];

                object value_new = this.insertedRow.PKey.Value;

                err = AddElement(sourceID, value_new);

                if (err != TzCommandError.OK)
                    return err;
            }

            // The counter rises on every successful insert, even when no row was returned to map.
            if (err == TzCommandError.OK)
                recordNewCount++;

            return err;
        }



        /// <summary>
        /// Fills the fields the server controls before a row is written. The client field gets
        /// parent.clientID; the modify date is set only in local runs.
        /// </summary>
        internal virtual TzCommandError OnCheckRow(TzDataRow row)
        {
            if (isHaveClientFID && isSetClientFID)
            {
                row[enumClientFID].Value = parent.clientID;
            }
            if (isHaveUserFID && isSetUserFID)
            {
                // Local runs always use the current user. Remote runs translate the incoming user
                // ID through the User table mapping.
                if (parent.IsLocal)
                {
                    row[enumUserFID].Value = parent.userID;
                }
                else
                {
                    // Hier erfolgt Tool-seitig das aufsuchen der passenden userID !
                    int user = row[enumUserFID].IntValue;

                    // -1 marks a user that is not set, as written by Export without user data.
                    // Such a value, or a user that cannot be found, becomes parent.userID.
                    int new_user = -1;

                    if (user == -1)
                    {
                        // WININI-User nur für hier aktive Schnittstellen
                        new_user = parent.userID;
                    }
                    else
                    {
                        // FindID leaves new_user at -1 when the User mapping has no entry for the
                        // user.
                        parent.FindID(TzTable.User, user, ref new_user);

                        // wenn der User nicht auf dem Server existiert, dann NewClient-user von Flags nehmen 
                        if (new_user == -1)
                            new_user = parent.userID;
                    }

                    row[enumUserFID].Value = new_user;
                }
            }
            if (isHaveModifyDate)
            {
                // DateTime.Now is local time.
                if (parent.IsLocal)
                    row[enumModifyDate].Value = DateTime.Now;
            }

            return TzCommandError.OK;
        }

        /// <summary>
        /// Called by FixRow once tag.dbID holds the new key; the base does nothing.
        /// </summary>
        internal virtual void OnFixRow(FixTag tag)
        {

        }

        /// <summary>
        /// Updates the record with key dbID and maps the row's source key to dbID. In a local run,
        /// Modify access is required first.
        /// </summary>
        internal virtual TzCommandError OnUpdateRow(object dbID, TzDataRow row)
        {
            TzCommandError err = TzCommandError.OK;



            if (parent.IsLocal)
            {
                if (!TZ_CI.Access(TzAccessMethod.Modify))
                    return TzCommandError.NoAccessError;
            }

            object sourceID = row.PKey.Value;

            dbm.DataRow = row;

            // The copy keeps the narrowing below from changing updFilter. For example, with
            // updFilter {Name, Amount} and only Name assigned, only Name is written.
            dbm.UpdFlt = new TzFilter(this.updFilter);

            TzFilter undefined = TzFilter.EmptyFilter;

            // Fields the incoming row never assigned are taken out of the update, so they keep
            // their stored values (each field itself: | would take a member named All for all of them).
            foreach (Enum f in this.updFilter)
            {
                TzDataCell cell = row[f];

                if (!cell.Assigned)
                    undefined.Add(f);
            }

            if (undefined.Count > 0)
                dbm.UpdFlt = dbm.UpdFlt ^ undefined;

            // The record is selected by its database key, not by the row's source key.
            dbm.Criteria.Add(row.PKeyEnum, TzSQLOperator.Equals, dbID, true);

            err = dbm.dbUpdate();



            if (err != TzCommandError.OK)
                return err;

            err = AddElement(sourceID, dbID);

            if (err == TzCommandError.OK)
                recordChangedCount++;

            return err;
        }

        /// <summary>
        /// Only records the mapping; the database is left unchanged.
        /// </summary>
        internal virtual TzCommandError OnUseRow(object sourceID, object dbID)
        {
            return AddElement(sourceID, dbID);
        }

        #region IDTesting
        /// <summary>
        /// -1 and Guid.Empty mark a new ID; any other value or type does not. id must not be null,
        /// because GetType is called on it.
        /// </summary>
        public bool IsNewID(object id)
        {
            Type type = id.GetType();

            if (type == typeof(int) && (int)id == -1)
                return true;

            if (type == typeof(Guid) && (Guid)id == Guid.Empty)
                return true;

            return false;
        }

        /// <summary>
        /// Prüft, ob es sich um eine künstliche ID handelt wie -2, -4, 0 etc.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool IsVirtualID(object id)
        {
            // -1 is not virtual, since it is the new marker, and Guid keys are never virtual.
            if (id.GetType() == typeof(int))
            {
                if ((int)id < -1 || (int)id == 0)
                    return true;
            }

            return false;
        }

        #endregion IDTesting


        /// <summary>
        /// Records that sourceID stands for dbID. A repeated source key with the same dbID is
        /// accepted, while a different dbID gives Object_Error_List and the first mapping stays.
        /// </summary>
        public virtual TzCommandError AddElement(object sourceID, object dbID)
        {
            TzCommandError err = TzCommandError.OK;
            // Counts every call, including new IDs that are not stored.
            errProtocol.counter++;

            // Set before the new-ID check, so DB_ID and LastID reflect even an unmapped insert.
            this.sourceID = sourceID;
            this.dbID = dbID;

            // Es ist nicht möglich die NEW-ID mit einer echten Id zu matchen (obsolet)
            if (IsNewID(this.sourceID))
                return TzCommandError.OK;

            // Boxed ints and Guids compare by value in the Hashtable, and a missing key gives
            // null.
            object id = hashIDs[this.sourceID];

            if (id == null)
                hashIDs.Add(this.sourceID, this.dbID);
            else
            {
                // For example, mapping 7 to 121 and then 7 to 130 fails, while mapping 7 to 121
                // twice succeeds.
                if (!this.dbID.Equals(id))
                    return TzCommandError.Object_Error_List;
            }

            return err;
        }

        /// <summary>
        /// Sucht den Zeilen - Datensatz, der dem PKEY entspricht
        /// </summary>
        /// <param name="ID">PreKey-Wert (kann type int oder GUID sein)</param>
        /// <returns>Datarow bei Erfolg, sonst null</returns>
        internal TzDataRow FindTableRow(object ID)
        {
            // Uses the table's key field.
            return FindTableRow(this.PKeyEnum, ID);
        }
        /// <summary>
        /// Sucht den Zeilen - Datensatz, der dem PKEY entspricht
        /// </summary>
        /// <param name="enumField"></param>
        /// <param name="FID">PreKey-Wert</param>
        /// <returns>Datarow bei Erfolg, sonst null</returns>
        internal TzDataRow FindTableRow(Enum enumField, object FID)
        {
            // Searches only the incoming table, never the database.
            if (this.dt == null || this.dt.Rows.Count == 0)
                return null;

            TzTableInfo info = TzTableProvider.Instance[this.TableEnum];

            // Guid values are quoted in the filter, for example "Field = 'value'", while int
            // values stay bare.
            string b = String.Empty;
            if (info[enumField].Type == typeof(Guid))
                b = "'";

            // CurrentRows leaves out rows that were deleted from the DataTable.
            DataRow[] rows = this.dt.Select(info[enumField].Name + " = " + b + FID + b, "", DataViewRowState.CurrentRows);

            // Zero or several matches both give null.
            if (rows != null && rows.Length == 1)
            {
                return new TzDataRow(rows[0]);
            }

            return null;
        }

        /// <summary>
        /// Dictionary.Add throws when the same row already has a tag.
        /// </summary>
        protected void AddFixTag(TzDataRow row, FixTag tag) 
        {
            this.fixRows.Add(row, tag);
        }

        /// <summary>
        /// Rows without a tag are ignored; for a tagged row, the new key is stored in the tag
        /// before OnFixRow runs.
        /// </summary>
        protected void FixRow(TzDataRow row, int dbID)
        {
            if (this.fixRows.ContainsKey(row))
            {
                FixTag tag = this.fixRows[row];
                tag.dbID = dbID;
                this.OnFixRow(tag);
            }
        }



        /// <summary>
        /// Keyed by TzDataRow and empty until AddFixTag is called. Import and ImportRow call FixRow
        /// only when it holds entries.
        /// </summary>
        protected Dictionary<TzDataRow, FixTag> fixRows = new Dictionary<TzDataRow, FixTag>();

        #endregion RangeTetsing
    }
}
