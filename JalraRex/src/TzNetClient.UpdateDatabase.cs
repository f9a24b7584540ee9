/*
 * Backs up a database and then brings its schema and data forward one script version at a time.
 * UpdateDatabase first runs an automatic backup and stops if it fails. It then prepares the SQL
 * helper, takes each script file that TzServer returns for the current db.dbVersion, splits its
 * SQL into batches on GO lines and runs them through a new TzDBManager. After the batches, a
 * switch on the script's version string applies data conversions in C#, such as re-hashing user
 * credentials, splitting cost-center postings or merging duplicate user-client rows. Each finished
 * script is recorded in DBInfo, in db.dbVersion and through an InsertDBVersion query before
 * sqlHelper.DoneSQL is called. The err member of this class, not a local, carries the status
 * through the backup, the loop and the exception handler.
 */
using System;
using System.Net.Sockets;
using System.Net.Http;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using IxtaVik;
using TelbeNix;
using LanviRa;

namespace JalraRex
{
    public sealed partial class TzNetClient : INetClient, IDisposable, IQueryManager, IDBInfo, IObbenixInstanceManager, IDBInterface, IDBInfoProvider, IErrorManager
    {
        /// <summary>
        /// Returns TzCommandError.NONE when the backup, every script and every conversion succeed;
        /// otherwise it returns the first error code met. Processing stops at that point, so
        /// scripts already completed stay recorded and later ones are not run. Exceptions are
        /// logged and rethrown rather than turned into a return value. The db argument is changed
        /// in place, because its dbVersion follows each completed script.
        /// </summary>
        internal TzCommandError UpdateDatabase(ObbenixDB db)
        {
            // Logged before anything else, so the log shows that the backup started even if
            // DBBackup throws.
            TzServer.LogMessage(null, string.Format("AutoBackup DB {0} ...", db.ID));
            TzIDBSettings dBSettings = instanceSettings.DBSettings;
            // Stays null unless DBBackup sets it; the finally block prints it only when err is not
            // NONE.
            string backupStr = null;
            // Starting target for the backup. It is passed by ref below, so DBBackup may replace
            // it, and the finally block logs the value it ends up with.
            string destPath = db.Server.GetAutoBackupPath(db);

            try
            {
                // Assigns err, the class member, so the finally block below sees the outcome even
                // when the next lines return early.
                err = DBBackup(db, ref destPath, out backupStr, out string statistics,
                               true, null, true, false);
                // No script runs unless the backup returned NONE; a failed backup ends the method
                // here with the backup's own error code.
                if (err != TzCommandError.NONE)
                {
                    return err;
                }
            }
            finally
            {
                // Runs on success, on the early return and on an exception thrown by DBBackup.
                // With err equal to NONE the result reads OK; otherwise backupStr is printed,
                // which may still be null if the backup threw before setting it, and string.Format
                // prints null as empty text.
                TzServer.LogMessage(null, string.Format("AutoBackup DB {0} Result: {1} Backup: {2}", db.ID,
                                                        err == TzCommandError.NONE ? "OK" : backupStr, destPath));
            }

            // now update the DB (if necessary)
            try
            {
                // The same useFileStream value is passed to all three InitSQL calls in this
                // method.
                bool useFileStream = sqlHelper != null;
                // First preparation, before any script runs, with the tenth argument false; each
                // script re-initializes inside the loop with that argument true.
                if ((err = sqlHelper.InitSQL(db, null, true, true, useFileStream, false, true, null, true,
                                             false, null, false)) != TzCommandError.NONE)
                {
                    return err;
                }

                // Each entry supplies the SqlScript text and the Version that picks the conversion
                // case below. GetScriptFiles is called once with the version db holds on entry;
                // the assignments to db.dbVersion inside the loop come after that call.
                foreach (TzScriptFile scriptFile in TzServer.GetScriptFiles(db.dbVersion))
                {
                    string ver = scriptFile.Version.ToString();
                    TzServer.LogMessage(null, string.Format("Update DB {0} Execute sql script: {1}", db.ID, ver));
                    // Re-initializes for each script. The seventh argument is false only when the
                    // script text contains the %NOTRAN% marker anywhere, including inside an SQL
                    // comment; otherwise it is true, as in the other two calls.
                    if ((err = sqlHelper.InitSQL(
                                    db, null, true, true, useFileStream, false, !scriptFile.SqlScript.Contains("%NOTRAN%"), null, 
                                    true, true, null, false)) != TzCommandError.NONE)
                    {
                        return err;
                    }

                    // A new manager per script, with both license settings switched off, does all
                    // database work for this script and its conversion case, including the DBInfo
                    // version update at the end. Each step sets Table, filters, Criteria or
                    // DataRow on it before the call that uses them.
                    TzDBManager dbm = new TzDBManager(this, false)
                    {
                        AutoResetCheckLicense = false,
                        CheckLicense = false
                    };

                    // we need to process some temp stuff before executing sql commmands
                    HashSet<string> tempVersions = new HashSet<string>();
                    List<object[]> userDatas = new List<object[]>();
                    // Runs before that version's SQL batches, so the credentials are read from
                    // UserAccount as they stand before the script executes, and are written back
                    // only after it.
                    if (ver == "9.0.100.0" && !tempVersions.Contains(ver))
                    {
                        tempVersions.Add(ver);
                        DataTable dt = null;
                        dbm.Table = TzTable.UserAccount;
                        string commandText = "SELECT userID, login, password, rsa FROM [UserAccount]";
                        dbm.Reset();

                        // The four selected columns are read by name from the plain DataTable in
                        // the loop below.
                        err = dbm.dbExecToDataTable(commandText, out dt, "UserAccount");
                        if (err != TzCommandError.NONE)
                        {
                            return err;
                        }

                        foreach (DataRow dr in dt.Rows)
                        {
                            // These casts expect non-null values; a DBNull in rsa, login or
                            // password raises InvalidCastException, which the outer catch logs and
                            // rethrows.
                            string rsa = (string)dr["rsa"];
                            string login = (string)dr["login"];
                            // The stored password bytes are decrypted with the key held in the
                            // same row's rsa column.
                            string decryptedPassword = TzUtils.RSADecryptString(
                                                        (byte[])dr["password"], rsa);
                            // A new salt for each account, so two rows with the same login and
                            // password are hashed with different salts.
                            byte[] userDataSalt = TzUtils.generateSalt();
                            // The login is lower-cased and the plaintext password appended, so
                            // login AbC with password pw gives the input abcpw; the case of the
                            // login does not change the hash.
                            string userDataHash = TzUtils.getHashSHA256(login.ToLower() + decryptedPassword,
                                                                        userDataSalt);
                            // The userID is kept as the boxed database value and used directly as
                            // the criterion in the update case.
                            userDatas.Add(new object[] { dr["userID"], userDataHash, userDataSalt });
                        }
                    }

                    // Splits on lines that contain only GO, with optional whitespace; Multiline
                    // makes ^ and $ match at every line boundary. The text CREATE TABLE T (a int),
                    // a line GO, then INSERT INTO T VALUES (1) yields two batches. The match is
                    // case-sensitive, so a line reading go does not split, and GO followed by
                    // other text on the same line stays inside its batch.
                    string[] scriptCommands = System.Text.RegularExpressions.Regex.Split(scriptFile.SqlScript, @"^\s*GO\s*$",
                                                    System.Text.RegularExpressions.RegexOptions.Multiline);
                    foreach (string commandText in scriptCommands)
                    {
                        string command = commandText.Trim();
                        // Empty pieces, such as the one after a trailing GO line, are skipped.
                        if (command.Length == 0 || string.IsNullOrEmpty(command))
                        {
                            continue;
                        }

                        // Every occurrence of the %DBNAME% placeholder is replaced with the target
                        // database name before the batch runs.
                        command = command.Replace("%DBNAME%", db.Database);

                        dbm.Reset();
                        dbm.CommandText = command;
                        // Each batch is a separate dbExec call; the first failing batch returns
                        // its error at once, so the later batches, the conversion case and the
                        // version record for this script are skipped.
                        err = dbm.dbExec();
                        if (err != TzCommandError.NONE)
                        {
                            return err;
                        }
                    }

                    // C# conversions that follow the SQL batches of specific versions; a version
                    // without a case only has its batches run. Cases that assign err without
                    // returning are checked right after the switch.
                    switch (ver)
                    {
                        case "2.7.209.0": // SAR and Premium release (SAR = UserGroup access rights)
                            // Its result stays in err and is checked after the switch.
                            err = SetDefaultSAR();
                            break;
                        case "2.8.402.0":
                            {
                                // templateSettings
                                TzDataTable dwTable = null;
                                dbm.Table = TzTable.TemplateSettings;
                                dbm.SelFlt = dbm.SelFlt.All;
                                // Every template row is read into dwTable before the delete below,
                                // and every row read here is inserted again afterwards.
                                err = dbm.dbSelect(out dwTable);
                                if (err != TzCommandError.NONE)
                                {
                                    return err;
                                }

                                dbm.Table = TzTable.TemplateSettings;
                                err = dbm.dbDelete();
                                if (err != TzCommandError.NONE)
                                {
                                    return err;
                                }

                                foreach (TzDataRow dwRow in dwTable.Rows)
                                {
                                    TzTemplateSettings ts = new TzTemplateSettings();
                                    // Each row's SettingsValue is deserialized only to recover the
                                    // Name, which is copied into the Name column before the row is
                                    // inserted again.
                                    TzConfigManager.Deserialize(ts, dwRow[TzTemplateSettingsFilter.SettingsValue].StringTrimValue);
                                    dwRow[TzTemplateSettingsFilter.Name].Value = ts.Name;
                                    dbm.DataRow = dwRow;
                                    // The rebuilt row is written with dbInsertWithID, as in the
                                    // other conversions that rebuild TemplateSettings.
                                    err = dbm.dbInsertWithID();
                                    if (err != TzCommandError.NONE)
                                    {
                                        return err;
                                    }
                                }
                                break;
                            }
                        case "3.0.10.0":
                            // UserClient > LastChanged (marking intiialize value => all warnings initialize again)
                            dbm.Table = TzTable.UserClient;
                            // Only lastChanged is in the update filter, so the other UserClient
                            // columns keep their values.
                            dbm.UpdFlt = dbm.UpdFlt.Empty | TzUserClientFilter.lastChanged;
                            // SqlDateTime.MinValue is the smallest value an SQL Server datetime
                            // column accepts, and it is the value written into lastChanged here.
                            dbm.DataRow[TzUserClientFilter.lastChanged].Value = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
                            err = dbm.dbUpdate();
                            if (err != TzCommandError.NONE)
                            {
                                return err;
                            }

                            break;
                        case "4.0.104.1":
                            // update recurring postings
                            string cmd = @"  SELECT *, (SELECT TOP 1 dateFrom FROM FiscalYear WHERE FiscalYear.clientFID = RecurrentTransaction.clientFID ORDER BY dateFrom DESC) as fyDateFrom ,
                                                            (SELECT TOP 1 dateUntil FROM FiscalYear WHERE FiscalYear.clientFID = RecurrentTransaction.clientFID ORDER BY dateFrom DESC) as fyDateUntil  
                                                            FROM RecurrentTransaction";
                            DataTable dt = null;
                            dbm.Reset();

                            // For each RecurrentTransaction row the query adds fyDateFrom and
                            // fyDateUntil, both taken from the client's fiscal year with the
                            // latest dateFrom, since the two subqueries use the same filter and
                            // order.
                            err = dbm.dbExecToDataTable(cmd, out dt, "RecurrentTransaction");
                            if (err != TzCommandError.NONE)
                            {
                                return err;
                            }

                            foreach (DataRow dr in dt.Rows)
                            {
                                // Built per row from that fiscal year's range, it turns the stored
                                // beginDate, endDate and valueDate texts into concrete dates. The
                                // results of GetDate are not checked, so whatever it writes to the
                                // out variable is stored.
                                TzDateTimeJockerManager dt_joc = new TzDateTimeJockerManager((DateTime)dr["fyDateFrom"], (DateTime)dr["fyDateUntil"]);
                                dt_joc.GetDate(dr["beginDate"].ToString(), out DateTime begindate);
                                dt_joc.GetDate(dr["endDate"].ToString(), out DateTime enddate);
                                dt_joc.GetDate(dr["valueDate"].ToString(), out DateTime valuedate);
                                dbm.Table = TzTable.RecurrentTransaction;
                                // Only the three date columns are written, and the criterion aims
                                // the update at the single row with this recurrentTransactionID.
                                dbm.UpdFlt = dbm.UpdFlt.Empty | TzRecurrentTransactionFilter.beginDate | TzRecurrentTransactionFilter.endDate |
                                                    TzRecurrentTransactionFilter.valueDate;
                                dbm.DataRow[TzRecurrentTransactionFilter.beginDate].Value = begindate;
                                dbm.DataRow[TzRecurrentTransactionFilter.endDate].Value = enddate;
                                dbm.DataRow[TzRecurrentTransactionFilter.valueDate].Value = valuedate;
                                dbm.Criteria.Add(TzRecurrentTransactionFilter.recurrentTransactionID, TzSQLOperator.equal, (Guid)dr["recurrentTransactionID"]);

                                err = dbm.dbUpdate();
                                if (err != TzCommandError.NONE)
                                {
                                    return err;
                                }
                            }
                            break;
                        case "4.0.107.0":
                            {
                                // update user groups
                                dbm.Table = TzTable.UserGroup;
                                dbm.SelFlt = dbm.SelFlt.Empty | TzUserGroupFilter.accessRights;
                                // Reads the access-rights string of the user group whose ID is 3.
                                dbm.Criteria.Add(TzUserGroupFilter.ID, TzSQLOperator.equal, 3);

                                // check if cost center
                                TzDataTable dwdt = null;
                                err = dbm.dbSelect(out dwdt);
                                if (err != TzCommandError.NONE)
                                {
                                    return err;
                                }

                                // Rows[0] expects the select to return at least one row; with
                                // none, indexing throws and the outer catch logs and rethrows. The
                                // string is parsed into a SaR, two cost-center areas are set to
                                // none, and SarToString turns it back into the column value.
                                SaR sar = new SaR(dwdt.Rows[0][TzUserGroupFilter.accessRights].StringValue);
                                sar[TzAccessArea.CostCenter].access = TzAccessMethod.none;
                                sar[TzAccessArea.CostCenterDistribution].access = TzAccessMethod.none;
                                dwdt.Rows[0][TzUserGroupFilter.accessRights].Value = sar.SarToString();
                                dbm.DataRow = dwdt.Rows[0];
                                dbm.UpdFlt = dbm.UpdFlt.Empty | TzUserGroupFilter.accessRights;
                                // The criterion is added again for the update, which writes only
                                // accessRights.
                                dbm.Criteria.Add(TzUserGroupFilter.ID, TzSQLOperator.equal, 3);
                                err = dbm.dbUpdate();
                                if (err != TzCommandError.NONE)
                                {
                                    return err;
                                }

                                break;
                            }

                        case "4.2.19.0":
                            dbm.Table = TzTable.TemplateSettings;
                            dbm.SelFlt = dbm.SelFlt.All;
                            // Only rows whose TemplateSettingsType column is 0 are selected and
                            // converted.
                            dbm.Criteria.Add(TzTemplateSettingsFilter.TemplateSettingsType, TzSQLOperator.equal, 0);
                            TzDataTable dtTemplateSettings = null;
                            err = dbm.dbSelect(out dtTemplateSettings);
                            if (err != TzCommandError.NONE)
                            {
                                return err;
                            }
                            if (dtTemplateSettings.Rows.Count > 0)
                            {
                                foreach (TzDataRow dr in dtTemplateSettings.Rows)
                                {
                                    TzImportSettings settingsImport = new TzImportSettings();
                                    // FillData loads the import settings from the row,
                                    // IsRenameFileToBAK is cleared, and the object is serialized
                                    // back into SettingsValue; only that column is updated,
                                    // matched by the row's Guid.
                                    settingsImport.FillData(dr);
                                    settingsImport.IsRenameFileToBAK = false;
                                    dr[TzTemplateSettingsFilter.SettingsValue].Value = TzConfigManager.Serialize(settingsImport);
                                    dbm.DataRow = dr;
                                    dbm.UpdFlt = dbm.UpdFlt.Empty | TzTemplateSettingsFilter.SettingsValue;
                                    dbm.Criteria.Add(TzTemplateSettingsFilter.ID, TzSQLOperator.equal, dr.Guid);
                                    err = dbm.dbUpdate();
                                    if (err != TzCommandError.NONE)
                                    {
                                        return err;
                                    }
                                }
                            }
                            break;
                        case "5.0.0.0":
                            dbm.Table = TzTable.UserClient;
                            // Sorted so that rows of one account and client pair are adjacent and
                            // the most recently changed one comes first, with ties broken by ID;
                            // the first row of each pair is the one kept.
                            dbm.SelFlt = dbm.SelFlt.Empty | TzUserClientFilter.ID | TzUserClientFilter.userAccountID | TzUserClientFilter.clientID;
                            dbm.Order.Add(TzUserClientFilter.userAccountID);
                            dbm.Order.Add(TzUserClientFilter.clientID);
                            dbm.Order.Add(TzUserClientFilter.lastChanged, SortOrder.Descending);
                            dbm.Order.Add(TzUserClientFilter.ID);
                            TzDataTable dtUserClients = null;
                            err = dbm.dbSelect(out dtUserClients);
                            if (err != TzCommandError.NONE)
                            {
                                return err;
                            }

                            Dictionary<string, TzDataRow> dicUA = new Dictionary<string, TzDataRow>();
                            List<int> UAsToDelete = new List<int>();
                            foreach (TzDataRow dr in dtUserClients.Rows)
                            {
                                int userAccountID = dr[TzUserClientFilter.userAccountID].IntValue;
                                int clientID = dr[TzUserClientFilter.clientID].IntValue;
                                // Key such as 5+12 for account 5 and client 12. The first row seen
                                // for a key is kept in dicUA, and every later row with that key is
                                // marked for deletion.
                                string key = userAccountID + "+" + clientID;
                                if (dicUA.ContainsKey(key))
                                {
                                    // Keeps the delete list free of repeated IDs.
                                    if (!UAsToDelete.Contains(dr.ID))
                                    {
                                        UAsToDelete.Add(dr.ID);
                                    }
                                }
                                else
                                {
                                    dicUA.Add(key, dr);
                                }
                            }
                            // The delete runs only when duplicates were found, so an empty
                            // memberIn list is not sent.
                            if (UAsToDelete.Count > 0)
                            {
                                dbm.Table = TzTable.UserClient;
                                dbm.Criteria.Add(TzUserClientFilter.ID, TzSQLOperator.memberIn, UAsToDelete);
                                err = dbm.dbDelete();
                                if (err != TzCommandError.NONE)
                                {
                                    return err;
                                }
                            }
                            // Access rights are reset to their defaults after the duplicates are
                            // removed; the result is checked after the switch.
                            err = SetDefaultSAR();
                            break;
                        case "5.1.110.0":
                            {
                                DataTable dtccm = null;
                                dbm.Table = TzTable.CostCenterMethod;
                                dbm.SelFlt = dbm.SelFlt.Empty | TzCostCenterMethodFilter.costCenterChildFID | TzCostCenterMethodFilter.percentage | TzCostCenterMethodFilter.costCenterMasterFID;
                                // The cost center method rows are loaded once, so the posting loop
                                // can look up the children of a master cost center in memory with
                                // DataTable.Select.
                                err = dbm.dbSelect(out dtccm);
                                if (err != TzCommandError.NONE)
                                {
                                    return err;
                                }

                                DataTable dtPostings = null;
                                dbm.Table = TzTable.Posting;
                                dbm.SelFlt = dbm.SelFlt.All;
                                dbm.FrnFlt = dbm.FrnFlt.Empty | TzPostingFrnFilter.type;
                                dbm.Criteria.Add(TzPostingFilter.costCenterMasterFID, TzSQLOperator.notEqual, (int)TzConstants.UNKNOWN_ID);
                                dbm.Order.Add(TzPostingFilter.employeeTransactionID);
                                dbm.Order.Add(TzPostingFilter.sequence);
                                // Postings with a master cost center set, ordered by employee
                                // transaction and sequence, so all postings of one transaction
                                // arrive together. TzPostingFrnFilter.type adds the type that
                                // becomes currentType below.
                                err = dbm.dbSelect(out dtPostings, TzPostingFilter.employeeTransactionID);
                                if (err != TzCommandError.NONE)
                                {
                                    return err;
                                }

                                // State for the transaction being processed: seq is the next
                                // sequence number to assign, cntSubCostCenters counts the sub
                                // postings inserted so far, and currentType comes from the
                                // transaction's first posting.
                                int seq = 1;
                                Guid currentTransactionID = Guid.Empty;
                                int cntSubCostCenters = 0;
                                int currentType = 0;
                                // if more than 1 posting => set the current transaction to normal with no master cost center
                                TzCommandError SetMultiSequenceTransactionNormal()
                                {
                                    // check if multi sequences
                                    if (currentType != 1 || !(cntSubCostCenters > 1 || seq - 1 - cntSubCostCenters > 2))
                                    {
                                        // The transaction is left alone unless currentType is 1
                                        // and it has more than one sub posting or more than two
                                        // main postings, where seq - 1 is the number of rows
                                        // inserted. Three main postings and one sub posting give
                                        // seq 5 and 5 - 1 - 1 = 3, so the transaction becomes
                                        // normal; two main postings and one sub posting give 2,
                                        // and one sub posting is not more than 1, so nothing
                                        // changes.
                                        return TzCommandError.NONE;
                                    }
                                    // Reads the counters captured from the enclosing loop, so it
                                    // must be called before they are reset for the next
                                    // transaction.
                                    dbm.Table = TzTable.Transaction;
                                    dbm.DataRow[TzTransactionFilter.transactionType].Value = TzTransactionType.normal;
                                    dbm.UpdFlt = dbm.UpdFlt.Empty | TzTransactionFilter.transactionType;
                                    dbm.Criteria.Add(TzTransactionFilter.ID, TzSQLOperator.equal, currentTransactionID);
                                    return dbm.dbUpdate();
                                }
                                foreach (DataRow dr in dtPostings.Rows)
                                {
                                    TzDataRow dwr = new TzDataRow(dr);
                                    // A change of employeeTransactionID starts a new transaction.
                                    // For the first row the previous ID is Guid.Empty, and
                                    // SetMultiSequenceTransactionNormal returns NONE because
                                    // currentType is still 0.
                                    if (dwr[TzPostingFilter.employeeTransactionID].GuidValue != currentTransactionID)
                                    {
                                        err = SetMultiSequenceTransactionNormal();
                                        if (err != TzCommandError.NONE)
                                        {
                                            return err;
                                        }

                                        // Counters restart for the new transaction, and
                                        // currentType is taken from its first posting.
                                        cntSubCostCenters = 0;
                                        seq = 1;
                                        currentTransactionID = dwr[TzPostingFilter.employeeTransactionID].GuidValue;
                                        currentType = dwr[TzPostingFrnFilter.type].IntValue;

                                        // delete all existing postings of transaction
                                        dbm.Table = TzTable.Posting;
                                        // The stored postings of this transaction are deleted, and
                                        // the rows read into dtPostings are then inserted again
                                        // with new sequence numbers.
                                        dbm.Criteria.Add(TzPostingFilter.employeeTransactionID, TzSQLOperator.equal, currentTransactionID);
                                        err = dbm.dbDelete();
                                        if (err != TzCommandError.NONE)
                                        {
                                            return err;
                                        }
                                    }

                                    // The original master cost center is kept in mcc before the
                                    // main posting's own column is cleared.
                                    int mcc = dwr[TzPostingFilter.costCenterMasterFID].IntValue;
                                    // Post-increment: the main posting takes the current seq, and
                                    // seq moves on to the next number.
                                    dwr[TzPostingFilter.sequence].Value = seq++;
                                    dwr[TzPostingFilter.costCenterMasterFID].Value = (int)TzConstants.UNKNOWN_ID;

                                    // insert main posting with original data without cost center master id
                                    dbm.Table = TzTable.Posting;
                                    dbm.DataRow = dwr;
                                    // The main posting keeps its amounts; only its sequence and
                                    // master cost center differ from the stored row.
                                    err = dbm.dbInsert();
                                    if (err != TzCommandError.NONE)
                                    {
                                        return err;
                                    }

                                    if (mcc != (int)TzConstants.UNKNOWN_ID)
                                    {
                                        // DataTable.Select with filter text such as
                                        // costCenterMasterFID = 7, returning the method rows of
                                        // that master.
                                        DataRow[] drCCs = dtccm.Select(string.Format("{0} = {1}", TzCostCenterMethodFilter.costCenterMasterFID.ToString(), mcc));
                                        // Without a method for the master, a single row at 100
                                        // percent that points to the master itself is built.
                                        // NewRow does not add it to dtccm, so later lookups do not
                                        // see it.
                                        if (drCCs.Length == 0)
                                        {
                                            DataRow drnew = dtccm.NewRow();
                                            drnew[TzCostCenterMethodFilter.costCenterMasterFID.ToString()] = mcc;
                                            drnew[TzCostCenterMethodFilter.costCenterChildFID.ToString()] = mcc;
                                            drnew[TzCostCenterMethodFilter.percentage.ToString()] = 100;
                                            drCCs = new DataRow[1] { drnew };
                                        }

                                        foreach (DataRow drCC in drCCs)
                                        {
                                            // Counted once for each sub posting, which feeds the
                                            // check in SetMultiSequenceTransactionNormal.
                                            cntSubCostCenters++;
                                            TzDataRow cc_new = new TzDataRow(drCC);
                                            // Each sub posting is copied from the original DataRow
                                            // dr. Its master cost center becomes the child, its
                                            // type becomes unchecked_calc_cost_center, and it
                                            // takes the next sequence.
                                            TzDataRow tp_new = new TzDataRow(dr);

                                            tp_new[TzPostingFilter.costCenterMasterFID].Value = cc_new[TzCostCenterMethodFilter.costCenterChildFID].Value;
                                            tp_new[TzPostingFilter.transactionType].Value = (int)TzPostingType.unchecked_calc_cost_center;
                                            tp_new[TzPostingFilter.sequence].Value = seq++;

                                            decimal pct = cc_new[TzCostCenterMethodFilter.percentage].DecimalValue;
                                            // Amounts are split by percentage without rounding:
                                            // amount 120 and baseAmount 100 at 30 percent give 36
                                            // and 30. With children at 60 and 40 percent after a
                                            // main posting at sequence 1, the sub postings get
                                            // sequences 2 and 3 and cntSubCostCenters reaches 2.
                                            decimal amount = dwr[TzPostingFilter.amount].DecimalValue * pct / 100;
                                            decimal baseAmount = dwr[TzPostingFilter.baseAmount].DecimalValue * pct / 100;
                                            decimal budgetAmount = 0;
                                            decimal exchangeAmount = 0;
                                            // The tax link and both flag columns are cleared, and
                                            // budget and exchange amounts are zero, so only amount
                                            // and baseAmount carry the share.
                                            tp_new[TzPostingFilter.taxSettingsFID].Value = (int)TzConstants.UNKNOWN_ID;
                                            tp_new[TzPostingFilter.isTaxTransaction].Value = 0;
                                            tp_new[TzPostingFilter.isCostCenterLineTransaction].Value = 0;
                                            tp_new[TzPostingFilter.amount].Value = amount;
                                            tp_new[TzPostingFilter.baseAmount].Value = baseAmount;
                                            tp_new[TzPostingFilter.budgetAmount].Value = budgetAmount;
                                            tp_new[TzPostingFilter.exchangeAmount].Value = exchangeAmount;

                                            // insert splitted sub posting
                                            dbm.Table = TzTable.Posting;
                                            dbm.DataRow = tp_new;
                                            err = dbm.dbInsert();
                                            if (err != TzCommandError.NONE)
                                            {
                                                return err;
                                            }
                                        }
                                    }
                                }

                                // the last transaction has no following posting, so it is checked here
                                err = SetMultiSequenceTransactionNormal();
                                if (err != TzCommandError.NONE)
                                {
                                    return err;
                                }
                            }

                            break;
                        case "6.100.5.0":
                            {
                                // update COAGridColumnJunker 
                                TzDataTable dwgc = null;
                                dbm.Table = TzTable.COAGridColumn;
                                dbm.SelFlt = dbm.SelFlt.All;
                                err = dbm.dbSelect(out dwgc);
                                if (err != TzCommandError.NONE)
                                {
                                    return err;
                                }

                                foreach (TzDataRow dr in dwgc.Rows)
                                {
                                    // Each COAGridColumn row goes through
                                    // OnAT.CheckCOAGridColumnJoker, and the row it returns is
                                    // written back. Only columnType and formatString are updated,
                                    // matched by the original row's ID.
                                    dbm.DataRow = OnAT.CheckCOAGridColumnJoker(dr);
                                    dbm.UpdFlt = dbm.UpdFlt.Empty | TzCOAGridColumnFilter.columnType | TzCOAGridColumnFilter.formatString;
                                    dbm.Criteria.Add(TzCOAGridColumnFilter.ID, TzSQLOperator.equal, dr.ID);
                                    err = dbm.dbUpdate();
                                    if (err != TzCommandError.NONE)
                                    {
                                        return err;
                                    }
                                }
                                break;
                            }
                        case "7.5.2.0":
                            // import/export settings
                            // get all old import settings
                            {
                                TzDataTable dttmpl = null;
                                dbm.Table = TzTable.TemplateSettings;
                                dbm.SelFlt = dbm.SelFlt.All;
                                // Every template row is read before the delete below; each one is
                                // then inserted again with a new Guid, once per target.
                                err = dbm.dbSelect(out dttmpl);
                                if (err != TzCommandError.NONE)
                                {
                                    return err;
                                }

                                // delete old templates;
                                dbm.Table = TzTable.TemplateSettings;
                                err = dbm.dbDelete();
                                if (err != TzCommandError.NONE)
                                {
                                    return err;
                                }

                                // get all userAccounts;
                                TzDataTable dtuA = null;
                                dbm.Table = TzTable.UserAccount;
                                dbm.SelFlt = dbm.SelFlt.Empty | TzUserAccountFilter.ID;
                                err = dbm.dbSelect(out dtuA);
                                if (err != TzCommandError.NONE)
                                {
                                    return err;
                                }
                                // IDs of all user accounts, used when a template's UserAccountFID
                                // is -1.
                                List<int> uaIDs = new List<int>();
                                foreach (TzDataRow uaRow in dtuA.Rows)
                                {
                                    uaIDs.Add(uaRow.ID);
                                }

                                foreach (TzDataRow tplRow in dttmpl.Rows)
                                {
                                    // Types other than importType and exportType match no case, so
                                    // such rows are not inserted again after the delete.
                                    TzTemplateSettingsType type = (TzTemplateSettingsType)tplRow[TzTemplateSettingsFilter.TemplateSettingsType].IntValue;
                                    switch (type)
                                    {
                                        case TzTemplateSettingsType.importType:
                                            TzImportSettings imSet = new TzImportSettings();
                                            imSet.FillData(tplRow);
                                            imSet.Name = tplRow[TzTemplateSettingsFilter.Name].StringTrimValue;
                                            // Payroll imports are copied per user account with no
                                            // client: ImportClient is cleared and UserClientFID is
                                            // set to UNKNOWN_ID.
                                            if (imSet.ImportKind == TzImportKind.PayRoll)
                                            {

                                                imSet.ImportClient = string.Empty;
                                                // new import setting => for all UAs
                                                List<int> tumpIDs = null;
                                                // A UserAccountFID of -1 fans the template out to
                                                // every account, so with accounts 1, 2 and 7 one row
                                                // becomes three rows.
                                                if (tplRow[TzTemplateSettingsFilter.UserAccountFID].IntValue == -1)
                                                {
                                                    tumpIDs = uaIDs;
                                                }
                                                else
                                                {
                                                    tumpIDs = new List<int>();
                                                    tumpIDs.Add(tplRow[TzTemplateSettingsFilter.UserAccountFID].IntValue);
                                                }
                                                foreach (int uaFid in tumpIDs)
                                                {
                                                    dbm.Table = TzTable.TemplateSettings;
                                                    dbm.DataRow = tplRow;
                                                    // The same tplRow is reused for each insert. The new
                                                    // Guid is set before Save, so the saved settings
                                                    // carry the Guid of the row they are stored in, and
                                                    // Guid, SettingsValue and UserAccountFID are
                                                    // overwritten before each insert.
                                                    tplRow.Guid = imSet.GUID = Guid.NewGuid();
                                                    tplRow[TzTemplateSettingsFilter.SettingsValue].Value = imSet.Save();
                                                    tplRow[TzTemplateSettingsFilter.UserAccountFID].Value = uaFid;
                                                    tplRow[TzTemplateSettingsFilter.UserClientFID].Value = (int)TzConstants.UNKNOWN_ID;
                                                    err = dbm.dbInsertWithID();
                                                    if (err != TzCommandError.NONE)
                                                    {
                                                        return err;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                string oldClientName = string.Empty;
                                                int cnFID = (int)TzConstants.UNKNOWN_ID;
                                                // Other imports are tied to a client instead of
                                                // accounts; the client is looked up by a
                                                // clientNumber equal to ImportClient.
                                                if (!string.IsNullOrEmpty(imSet.ImportClient))
                                                {
                                                    TzDataTable dtc = null;
                                                    dbm.Table = TzTable.Client;
                                                    dbm.SelFlt = dbm.SelFlt.Empty | TzClientFilter.ID | TzClientFilter.clientNumber;
                                                    dbm.Criteria.Add(TzClientFilter.clientNumber, TzSQLOperator.equal, imSet.ImportClient);
                                                    err = dbm.dbSelect(out dtc);
                                                    if (err != TzCommandError.NONE)
                                                    {
                                                        return err;
                                                    }
                                                    // When no client matches, oldClientName stays empty
                                                    // and UserClientFID becomes UNKNOWN_ID; a match
                                                    // stores the client's ID and its trimmed
                                                    // clientNumber.
                                                    if (dtc.Rows.Count > 0)
                                                    {
                                                        cnFID = dtc.Rows[0].ID;
                                                        oldClientName = dtc.Rows[0][TzClientFilter.clientNumber].StringTrimValue;
                                                    }
                                                }
                                                dbm.Table = TzTable.TemplateSettings;
                                                dbm.DataRow = tplRow;
                                                imSet.ImportClient = oldClientName;
                                                tplRow.Guid = imSet.GUID = Guid.NewGuid();
                                                tplRow[TzTemplateSettingsFilter.SettingsValue].Value = imSet.Save();
                                                // The account column is set to UNKNOWN_ID, so these
                                                // rows reference only the client.
                                                tplRow[TzTemplateSettingsFilter.UserAccountFID].Value = (int)TzConstants.UNKNOWN_ID;
                                                tplRow[TzTemplateSettingsFilter.UserClientFID].Value = cnFID;
                                                err = dbm.dbInsertWithID();
                                                if (err != TzCommandError.NONE)
                                                {
                                                    return err;
                                                }
                                            }
                                            break;
                                        case TzTemplateSettingsType.exportType:
                                            TzExportSettings exSet = new TzExportSettings();
                                            exSet.FillData(tplRow);
                                            exSet.Name = tplRow[TzTemplateSettingsFilter.Name].StringTrimValue;
                                            // Export templates fan out to accounts in the same way
                                            // as payroll imports, with UserClientFID set to
                                            // UNKNOWN_ID.
                                            List<int> tumIDs = null;
                                            if (tplRow[TzTemplateSettingsFilter.UserAccountFID].IntValue == -1)
                                            {
                                                tumIDs = uaIDs;
                                            }
                                            else
                                            {
                                                tumIDs = new List<int>();
                                                tumIDs.Add(tplRow[TzTemplateSettingsFilter.UserAccountFID].IntValue);
                                            }
                                            foreach (int uaFid in tumIDs)
                                            {
                                                dbm.Table = TzTable.TemplateSettings;
                                                dbm.DataRow = tplRow;
                                                tplRow.Guid = exSet.GUID = Guid.NewGuid();
                                                tplRow[TzTemplateSettingsFilter.SettingsValue].Value = exSet.Save();
                                                tplRow[TzTemplateSettingsFilter.UserAccountFID].Value = uaFid;
                                                tplRow[TzTemplateSettingsFilter.UserClientFID].Value = (int)TzConstants.UNKNOWN_ID;
                                                err = dbm.dbInsertWithID();
                                                if (err != TzCommandError.NONE)
                                                {
                                                    return err;
                                                }
                                            }
                                            break;
                                    }
                                }
                            }
                            break;
                        case "7.6.106.102":
                            {
                                // The SaR list returned for argument 0 is rewritten entry by
                                // entry, and each entry is saved with SetSAR.
                                err = GetSAR(0, out List<SaR> sars);
                                if (err != TzCommandError.NONE)
                                {
                                    return err;
                                }
                                foreach (SaR sar in sars)
                                {
                                    // Group 1 receives full admin rights; every other group is
                                    // adjusted item by item.
                                    if (sar.userGroupID == 1)
                                    {
                                        sar.SetAdminRights();
                                    }
                                    else
                                    {
                                        foreach (TzSarInfo sarItem in sar.Items)
                                        {

                                            if (sarItem.IsSimple)
                                            {
                                                // Simple items keep none as none, and any other
                                                // access becomes write, so read becomes write.
                                                sarItem.access = sarItem.access == TzAccessMethod.none ? TzAccessMethod.none : TzAccessMethod.write;
                                            }
                                        }
                                        foreach (var sarReportItem in sar.ReportItems)
                                        {
                                            if (sarReportItem.IsSimple)
                                            {
                                                sarReportItem.access = sarReportItem.access == TzAccessMethod.none ? TzAccessMethod.none : TzAccessMethod.write;
                                            }
                                        }
                                        // Groups 2 and 3 also lose Variances and Range.
                                        if (sar.userGroupID == 2 || sar.userGroupID == 3)
                                        {
                                            sar[TzAccessArea.Variances].access = TzAccessMethod.none;
                                            sar[TzAccessArea.Range].access = TzAccessMethod.none;
                                        }

                                        // These five areas are set for every group other than 1,
                                        // after the item pass: BankTransaction becomes read and
                                        // the other four become none.
                                        sar[TzAccessArea.BankEMails].access = TzAccessMethod.none;
                                        sar[TzAccessArea.BankTransaction].access = TzAccessMethod.read;
                                        sar[TzAccessArea.BankEMailExtraction].access = TzAccessMethod.none;
                                        sar[TzAccessArea.E_DELEDataExchange].access = TzAccessMethod.none;
                                        sar[TzAccessArea.E_DELEUserConnection].access = TzAccessMethod.none;

                                    }
                                    // Each group is saved as soon as it is adjusted, so an error
                                    // leaves the groups saved before it unchanged by the return.
                                    err = SetSAR(sar);
                                    if (err != TzCommandError.NONE)
                                    {
                                        return err;
                                    }
                                }

                            }
                            break;
                        case "7.6.106.210":
                            // generate dms stores for all existing clients for everyone
                            {
                                TzDataTable userClients = null;
                                dbm.Table = TzTable.UserClient;
                                dbm.SelFlt = TzFilter.EmptyFilter | TzUserClientFilter.clientID;
                                dbm.Criteria.Add(TzUserClientFilter.creditorAccess, TzSQLOperator.equal, true);
                                dbm.Criteria.GroupOperator(TzSQLGroupOperator.or);
                                dbm.Criteria.Add(TzUserClientFilter.debitorAccess, TzSQLOperator.equal, true);
                                // Distinct client IDs of UserClient rows with creditor or debitor
                                // access; GroupOperator(or) joins the two criteria, so either flag
                                // selects the row.
                                err = dbm.dbSelectDistinct(out userClients);
                                if (err != TzCommandError.NONE)
                                {
                                    return err;
                                }
                                DMSManager dms = new DMSManager(null, string.Empty);
                                dms.Activate(DMSType.Obbenix);
                                // Providers[0] and DMSProfilesSettings[0] expect Activate and
                                // AddProfile to have created them. One profile gets a payables
                                // storage whose name comes from localization, with Payables
                                // Storage as the default text.
                                DMSProviderItem dip = dms.Providers[0];
                                dip.AddProfile();
                                dip.Settings.DMSProfilesSettings[0].PayablesSettings = dip.Settings.DMSProfilesSettings[0].CreatePayablesSettings();
                                dip.Settings.DMSProfilesSettings[0].PayablesSettings.Name = TzLocalization.CreateText((int)TzMID.TextPayablesStorage, "Payables Storage");

                                // Serialized once, and the same settings string is stored for
                                // every client found above.
                                string dmsSettings = dms.GetDMSManagerSettings();
                                foreach (var ucRow in userClients.Rows)
                                {
                                    err = OnTransactionFileManager.SetClientSettings(TZ_CI, ucRow[TzUserClientFilter.clientID].IntValue, dmsSettings);
                                    if (err != TzCommandError.NONE)
                                    {
                                        return err;
                                    }
                                }
                            }
                            break;
                        case "9.0.100.0": // 09.2019 OBBENIX 9
                            foreach (object[] data in userDatas)
                            {
                                // Each entry must update exactly one account: any row count other
                                // than 1 returns DB_TZERR_DBUPDATEFIELD, including 0 when no
                                // account has that ID.
                                dbm.Table = TzTable.UserAccount;
                                dbm.UpdFlt = TzFilter.EmptyFilter | TzUserAccountFilter.userData | TzUserAccountFilter.userDataSalt;
                                dbm.Criteria.Add(TzUserAccountFilter.ID, TzSQLOperator.equal, data[0]);
                                dbm.DataRow[TzUserAccountFilter.userData].Value = data[1];
                                dbm.DataRow[TzUserAccountFilter.userDataSalt].Value = data[2];
                                err = dbm.dbUpdate(out int updated);
                                if (err != TzCommandError.NONE)
                                {
                                    return err;
                                }
                                else if (updated != 1)
                                {
                                    return TzCommandError.DB_TZERR_DBUPDATEFIELD;
                                }
                            }
                            break;
                        case "9.0.870.0":
                            // remove all duplicate user clients
                            {
                                dbm.Table = TzTable.UserClient;
                                dbm.SelFlt = dbm.SelFlt.Empty | TzUserClientFilter.ID | TzUserClientFilter.userAccountID | TzUserClientFilter.clientID |
                                                TzUserClientFilter.dmsProfileID | TzUserClientFilter.fiscalYearFID | TzUserClientFilter.vatPeriodFID;
                                dbm.AddOrder(TzUserClientFilter.clientID);
                                dbm.AddOrder(TzUserClientFilter.userAccountID);
                                // Sorted by client, then account, then ID descending, so in each
                                // group the highest ID comes first and is the row kept.
                                dbm.AddOrder(TzUserClientFilter.ID, SortOrder.Descending);
                                err = dbm.dbSelect(out TzDataTable tzDT);
                                if (err != TzCommandError.NONE)
                                {
                                    return err;
                                }
                                Dictionary<string, List<TzDataRow>> pairs = new Dictionary<string, List<TzDataRow>>();
                                foreach (TzDataRow ucRow in tzDT.Rows)
                                {
                                    // Key such as 12:5 for client 12 and account 5. Each list
                                    // keeps the query order, so its first element is the highest
                                    // ID.
                                    string key = ucRow[TzUserClientFilter.clientID].IntValue + ":" + ucRow[TzUserClientFilter.userAccountID].IntValue;
                                    List<TzDataRow> userClients = null;
                                    if (pairs.ContainsKey(key))
                                    {
                                        userClients = pairs[key];
                                    }
                                    else
                                    {
                                        userClients = new List<TzDataRow>();
                                        pairs.Add(key, userClients);
                                    }
                                    userClients.Add(ucRow);
                                }
                                // Only pairs with more than one row are processed; ToList takes a
                                // snapshot of the values before iterating.
                                foreach (List<TzDataRow> ucRows in pairs.Values.ToList<List<TzDataRow>>().Where(l => l.Count > 1))
                                {
                                    // tzRow is the row that remains; its fiscal year, VAT period
                                    // and DMS profile are repaired here when needed.
                                    TzDataRow tzRow = ucRows[0];
                                    TzFilter updFilter = TzFilter.EmptyFilter;
                                    dbm.Table = TzTable.FiscalYear;
                                    dbm.SelFlt = dbm.SelFlt.Empty | TzFiscalYearFilter.ID;
                                    dbm.Criteria.Add(TzFiscalYearFilter.clientFID, TzSQLOperator.equal, tzRow[TzUserClientFilter.clientID].IntValue);
                                    dbm.AddOrder(TzFiscalYearFilter.ID, SortOrder.Descending);
                                    err = dbm.dbSelect(out TzDataTable tzFiscalYears);
                                    if (err != TzCommandError.NONE)
                                    {
                                        return err;
                                    }
                                    HashSet<int> fyIDs = new HashSet<int>();
                                    foreach (TzDataRow fyRow in tzFiscalYears)
                                    {
                                        // IDs of all fiscal years of the client, used to check
                                        // that the kept row points to one of them.
                                        fyIDs.Add(fyRow.ID);
                                    }
                                    dbm.Table = TzTable.VATPeriod;
                                    dbm.SelFlt = dbm.SelFlt.Empty | TzVATPeriodFilter.ID;
                                    dbm.Criteria.Add(TzVATPeriodFilter.clientFID, TzSQLOperator.equal, tzRow[TzUserClientFilter.clientID].IntValue);
                                    dbm.AddOrder(TzVATPeriodFilter.dateFrom, SortOrder.Descending);
                                    err = dbm.dbSelect(out TzDataTable tzVatPeriods);
                                    if (err != TzCommandError.NONE)
                                    {
                                        return err;
                                    }
                                    HashSet<int> vpIDS = new HashSet<int>();
                                    foreach (TzDataRow vpRow in tzVatPeriods)
                                    {
                                        vpIDS.Add(vpRow.ID);
                                    }
                                    List<int> idsToDelete = new List<int>();
                                    // When the kept row's fiscalYearFID is not among the client's
                                    // fiscal years, it is replaced with the first ID the set
                                    // yields, and the column is added to updFilter. The VAT period
                                    // below follows the same rule.
                                    if (!fyIDs.Contains(tzRow[TzUserClientFilter.fiscalYearFID].IntValue))
                                    {
                                        updFilter |= TzUserClientFilter.fiscalYearFID;
                                        tzRow[TzUserClientFilter.fiscalYearFID].Value = fyIDs.ToArray()[0];
                                    }
                                    if (!vpIDS.Contains(tzRow[TzUserClientFilter.vatPeriodFID].IntValue))
                                    {
                                        updFilter |= TzUserClientFilter.vatPeriodFID;
                                        tzRow[TzUserClientFilter.vatPeriodFID].Value = vpIDS.ToArray()[0];
                                    }
                                    bool copiedDMS = false;
                                    // Walks the group with the kept row first. The first non-null
                                    // DMS profile is copied into the kept row only when the kept
                                    // row has none or an empty one, and every row ID is collected
                                    // for deletion.
                                    foreach (TzDataRow ucrow in ucRows)
                                    {
                                        byte[] dmsData = ucrow[TzUserClientFilter.dmsProfileID].BytesValue;
                                        if (!copiedDMS && dmsData != null)
                                        {
                                            if (tzRow[TzUserClientFilter.dmsProfileID].BytesValue == null || tzRow[TzUserClientFilter.dmsProfileID].BytesValue.Length == 0)
                                            {
                                                copiedDMS = true;
                                                tzRow[TzUserClientFilter.dmsProfileID].Value = dmsData;
                                            }
                                        }
                                        idsToDelete.Add(ucrow.ID);
                                    }
                                    if (copiedDMS)
                                    {
                                        updFilter |= TzUserClientFilter.dmsProfileID;
                                    }
                                    // Removes the kept row's ID, which was added first, so only
                                    // the other rows are deleted: for IDs 40, 31 and 17 the delete
                                    // gets 31 and 17.
                                    idsToDelete.RemoveAt(0);
                                    dbm.Table = TzTable.UserClient;
                                    dbm.Criteria.Add(TzUserClientFilter.ID, TzSQLOperator.memberIn, idsToDelete);
                                    err = dbm.dbDelete();
                                    if (err != TzCommandError.NONE)
                                    {
                                        return err;
                                    }
                                    // An update runs only when at least one of the three columns
                                    // changed; a missing row is logged and reported as
                                    // GENERAL_EXCEPTION.
                                    if (updFilter.Count > 0)
                                    {
                                        dbm.DataRow = tzRow;
                                        dbm.UpdFlt = updFilter;
                                        dbm.Criteria.Add(TzUserClientFilter.ID, TzSQLOperator.equal, tzRow.ID);
                                        err = dbm.dbUpdate(out int updated);
                                        if (err != TzCommandError.NONE)
                                        {
                                            return err;
                                        }
                                        else if (updated == 0)
                                        {
                                            TzServer.LogMessage(null, "UserClient for update not found");
                                            return TzCommandError.GENERAL_EXCEPTION;
                                        }
                                    }
                                }
                            }
                            break;
                        // Listed with no conversion, so this version only has its SQL batches run.
                        case "2.7.205.1":
                            break;
                    }
                    // Returns the err left by cases that assign it without returning, such as
                    // those calling SetDefaultSAR.
                    if (err != TzCommandError.NONE)
                    {
                        return err;
                    }

                    // The version is written to DBInfo only after this script's batches and
                    // conversion returned NONE.
                    dbm.Table = TzTable.DBInfo;
                    dbm.DataRow[TzDBInfoFilter.dbVersion].Value = scriptFile.Version.ToString();
                    dbm.UpdFlt = dbm.UpdFlt.Empty | TzDBInfoFilter.dbVersion;
                    err = dbm.dbUpdate();
                    if (err != TzCommandError.NONE)
                    {
                        return err;
                    }

                    // Keeps the in-memory db in step with the DBInfo row just updated.
                    db.dbVersion = scriptFile.Version;

                    // Sends an InsertDBVersion query whose DataSet holds an Info table with one
                    // row, its script column carrying the version string.
                    using (TzQuery qr = CreateQuery(TzCommand.InsertDBVersion))
                    {
                        qr.QueryType = TzQueryType.DataSet;
                        DataTable dt = qr.DS.Tables.Add("Info");
                        dt.Columns.Add("script", typeof(string));

                        DataRow dr = dt.NewRow();
                        dr["script"] = scriptFile.Version.ToString();

                        dt.Rows.Add(dr);
                        SendQuery(qr);
                    }

                    // send command to server that database version was corrected
                    // save everytime after each script => increase current version
                    if ((err = sqlHelper.DoneSQL(err, true)) != TzCommandError.NONE)
                    {
                        // DoneSQL receives err, which is NONE at this point, and its own result
                        // decides whether the next script runs.
                        return err;
                    }
                }

                // close all files
                if ((err = sqlHelper.InitSQL(db, null, true, true, useFileStream, false, true, null, true, true, null, false)) != TzCommandError.NONE)
                {
                    return err;
                }
            }
            catch (Exception ex)
            {
                // GetBaseException gives the innermost exception, so the log shows the root
                // message. The throw without an operand below still rethrows the caught exception
                // with its stack, not the reassigned local.
                ex = ex.GetBaseException();
                TzServer.LogMessage(null, string.Format("Update DB {0} Exception: {1}", db.ID, ex.Message));
                // err becomes CLIENT_EXCEPTION only when no earlier step had stored an error, so
                // the member shows a failure to code that reads it after the exception.
                if (err == TzCommandError.NONE)
                {
                    err = TzCommandError.CLIENT_EXCEPTION;
                }

                throw;
            }

            // Reached only after every script and the final InitSQL returned NONE, so err is NONE
            // here.
            return err;
        }
    }
}
