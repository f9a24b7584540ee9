/*
 * These handlers serve one network client session. They switch the session's active client, fiscal
 * year or VAT period. They read and update a user group's SaR string and push it to that group's
 * connected sessions. They also back up a client to an XML file, optionally encrypted and zipped,
 * and restore a client from such a file. Each handler reads its input from ds_in, checks the
 * required tables and columns first, and returns at the first TzCommandError other than None. The
 * backup temporarily switches the session to the requested client and switches back in a finally
 * block. The restore unpacks and decrypts the uploaded attachment, parses it into a DataSet and
 * hands that to SafeReplaceClient.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using JalraRex;
using JalraRex.MasterDB;
using System.Net.Sockets;
using IxtaVik;
using TelbeNix;
using System.Windows.Forms;


namespace JalraRex
{
    public sealed partial class TzNetClient: INetClient
    {
        #region Backup and Restore

        /// <summary>
        /// The user config is saved before anything else. If a client is already selected, the SQL
        /// layer is re-initialised, that client's client and user-client configs are saved and its
        /// temp table is dropped, all while it is still current. Only then does SetClient switch to
        /// the requested GUID. Any failure returns early, leaving the session on the old client.
        /// </summary>
        internal TzCommandError bllSetGlobalClient()
        {
            TzCommandError f = SaveUserConfig();
            if (f != TzCommandError.None)
            {
                return f;
            }

            f = TZ_CI.CheckInputValues("Current", 1, "currClientGUID");
            if (f != TzCommandError.None)
            {
                return f;
            }

            // The cast relies on the Current table holding a Guid in currClientGUID; the check
            // above only confirmed that one row with that column is present.
            Guid requestedGUID = (Guid)ds_in.Tables["Current"].Rows[0]["currClientGUID"];

            DataTable dt = ds_in.Tables["Current"];

            // The client name is optional and stays null when the column is missing or fails the
            // check.
            string currClientName = null;
            if (TZ_CI.CheckInputValues("Current", 1, "currClientName") == TzCommandError.None)
            {
                currClientName = (string)ds_in.Tables["Current"].Rows[0]["currClientName"];
            }

            if (ClientGUID != Guid.Empty)
            {
                f = sqlHelper.InitSQL(null, null, true, true, false, false, true, null, true, false, null);
                if (f != TzCommandError.None)
                {
                    return f;
                }

                f = SaveClientConfig();
                if (f != TzCommandError.None)
                {
                    return f;
                }

                f = SaveUserClientConfig();
                if (f != TzCommandError.None)
                {
                    return f;
                }

                f = sqlHelper.DBM.dbCheckAndDeleteTable(this.GetTempTableName());
                if (f != TzCommandError.None)
                {
                    return f;
                }
            }

            f = TzCommandError.None;

            CurrentView = null;
            f = SetClient(requestedGUID, currClientName, true, false);
            if (f != TzCommandError.None)
            {
                return f;
            }

            // A successful SetClient is not enough: the handler's result is whatever
            // ApplyUserClient returns after filling ds_out.
            f = ApplyUserClient(ds_out, false);
            return f;
        }

        /// <summary>
        /// The fiscal year ID is required and the start date is optional. After SetGlobalFiscalYear
        /// succeeds, a one-row Current table goes back to the caller with the session's
        /// FiscalYearID and VatPeriodID as they stand after the call.
        /// </summary>
        internal TzCommandError bllSetGlobalFiscalYear()
        {
            DataSet dsIN = ds_in;
            DataSet dsOUT = ds_out;

            TzCommandError f = TZ_CI.CheckInputValues("Current", 1, "currFiscalYearFID");
            if (f != TzCommandError.None)
            {
                return f;
            }

            int requestedFYID = (int)dsIN.Tables["Current"].Rows[0]["currFiscalYearFID"];
            // DateTime.MinValue is passed on when no currFiscalYearDateFrom was supplied.
            DateTime fiscalYearDateFrom = DateTime.MinValue;

            if (TZ_CI.CheckInputValues("Current", 1, "currFiscalYearDateFrom") == TzCommandError.None)
            {
                fiscalYearDateFrom = (DateTime)dsIN.Tables["Current"].Rows[0]["currFiscalYearDateFrom"];
            }

            f = SetGlobalFiscalYear(requestedFYID, fiscalYearDateFrom);
            if (f != TzCommandError.None)
            {
                return f;
            }

            // create values to return to client
            DataTable dtCurrent = new DataTable("Current");

            dtCurrent.Columns.Add("currFiscalYearFID", typeof(int));
            dtCurrent.Columns.Add("currVatPeriodFID", typeof(int));

            DataRow newRow = dtCurrent.NewRow();

            newRow["currFiscalYearFID"] = FiscalYearID;
            newRow["currVatPeriodFID"] = VatPeriodID;

            dtCurrent.Rows.Add(newRow);

            AddOutTable(dtCurrent, null, true);

            return TzCommandError.None;
        }

        /// <summary>
        /// This mirrors the fiscal-year handler with an ID and an optional date, but it adds no
        /// output table; only the error code reports the outcome.
        /// </summary>
        internal TzCommandError bllSetGlobalVatPeriod()
        {
            DataSet dsIN = ds_in;
            DataSet dsOUT = ds_out;

            TzCommandError f = TZ_CI.CheckInputValues("Current", 1, "currVatPeriodFID");
            if (f != TzCommandError.None)
            {
                return f;
            }

            int requestedVPID = (int)dsIN.Tables["Current"].Rows[0]["currVatPeriodFID"];

            // This stays DateTime.MinValue when the request has no currVatPeriodDateFrom.
            DateTime vatPeriodDateFrom = DateTime.MinValue;

            if (TZ_CI.CheckInputValues("Current", 1, "currVatPeriodDateFrom") == TzCommandError.None)
            {
                vatPeriodDateFrom = (DateTime)dsIN.Tables["Current"].Rows[0]["currVatPeriodDateFrom"];
            }

            f = SetGlobalVatPeriod(requestedVPID, vatPeriodDateFrom);
            if (f != TzCommandError.None)
            {
                return f;
            }
          
            return TzCommandError.None;
        }

        /// <summary>
        /// The group is looked up by its trimmed name. UserGroupNotFound is returned when none
        /// matches; otherwise the group's row is exported as an output table.
        /// </summary>
        internal TzCommandError bllGetSaR()
        {
            TzCommandError f = TZ_CI.CheckInputValues(TzTable.UserGroups, 1, TzFilter.EmptyFilter | TzUserGroupFilter.Name);
            if (f != TzCommandError.None)
            {
                return f;
            }
            
            TzDataTable dt = new TzDataTable(TzTable.UserGroups, ds_in);
            TzDataRow dr = dt.Rows[0];

            UserGroup userGroup = sqlHelper.UserGroupService.GetUserGroup(dr[TzUserGroupFilter.Name].StringTrimValue, false, true);

            if (userGroup == null)
            {
                return TzCommandError.UserGroupNotFound;
            }

            AddOutTable(userGroup.Row.ExportToDataTable(), null, true);
            return f;
        }

        /// <summary>
        /// The steps run in this order: find the group by trimmed name, parse the submitted SaR
        /// string, refuse admin groups, store the normalised string, then push it to every
        /// connected session of the group's users.
        /// </summary>
        internal TzCommandError bllSetSaR()
        {
            TzCommandError f = TZ_CI.CheckInputValues(TzTable.UserGroups, 1, TzFilter.EmptyFilter | TzUserGroupFilter.Name | TzUserGroupFilter.SAR);
            if (f != TzCommandError.None)
            {
                return f;
            }

            TzDataTable dt = new TzDataTable(TzTable.UserGroups, ds_in);
            TzDataRow dr = dt.Rows[0];

            string uGroupName = dr[TzUserGroupFilter.Name].StringTrimValue;
            UserGroup userGroup = sqlHelper.UserGroupService.GetUserGroup(dr[TzUserGroupFilter.Name].StringTrimValue, false, true);
            if (userGroup == null)
            {
                return TzCommandError.UserGroupNotFound;
            }

            SaR sr = new SaR();
            // A string that StringToSar rejects yields GeneralCastException. Because parsing comes
            // before the admin check, a malformed string is reported even for an admin group.
            if (!sr.StringToSar(dr[TzUserGroupFilter.SAR].StringValue))
            {
                return TzCommandError.GeneralCastException;
            }

            if (userGroup.IsAdmin)
            {
                return TzCommandError.YouCanNotModifyAsAdmin;
            }

            // The value is stored through SarToString rather than as submitted, so it is kept in
            // the SaR object's own format.
            userGroup.sar = sr.SarToString();

            // The update filter limits the save to the SAR column of the group.
            sqlHelper.UserGroupService.SaveUserGroup(userGroup, TzFilter.EmptyFilter | TzUserGroupFilter.SAR);

            // send to online users
            List<INetClient> clients = new List<INetClient>();

            // Accounts are matched by exact string equality between their userGroup and the
            // trimmed group name. Each matching user's connected sessions get a fresh SaR built
            // from the stored string. The list deduplicates sessions so SendSar runs once per
            // session, even when two accounts lead to the same one.
            foreach (var user in sqlHelper.UserAccounts.Where(p => p.userGroup == uGroupName).ToList())
            {
                foreach (var cl in Server.FindClientsByUserID(user.login))
                {
                    TzNetClient client = cl as TzNetClient;
                    client.sar = new SaR(userGroup.sar);
                    if (!clients.Contains(client))
                    {
                        clients.Add(client);
                    }
                }
            }

            foreach (var client in clients)
            {
                ((TzNetClient)client).SendSar();
            }

            return f;
        }

        /// <summary>
        /// This returns the client list for the system-to-XML template type, which the backup
        /// wizard uses.
        /// </summary>
        internal TzCommandError bllXMLBackupWizard()
        {
            return GetClientList(TzTemplateSettingsType.TZ_TS_TYPE_SYSTEM2XML);
        }

        /// <summary>
        /// Client.GUID and the Settings fileName and useZip values are required. The session is
        /// switched to the requested client, that client is exported into a DataSet, and its
        /// ExportDate is stamped. The XML is written with its schema, encrypted when the client has
        /// a BackupOwner, and optionally zipped together with a documents archive. The result goes
        /// out as the "xmlbackup" attachment with a Result table.
        /// </summary>
        internal TzCommandError bllXMLBackup()
        {
            TzCommandError f = CheckOnInputValues(ds_in, "Client", 1, "GUID", "System.Guid");
            if (f != TzCommandError.None)
            {
                return f;
            }

            f = CheckOnInputValues(ds_in, "Settings", 1, "fileName", typeof(string), -1, "useZip", typeof(bool));
            if (f != TzCommandError.None)
            {
                return f;
            }

            TzDataTable dt = new TzDataTable(TzTable.Clients, ds_in);

            TzDataRow dr = dt.Rows[0];

            // The current client is remembered here so the outer finally can switch the session
            // back.
            Guid curClientGUID = clientGUID;
            Guid reqClientGUID = dr[TzClientFilter.GUID].GuidValue;

            DataTable dTable = ds_in.Tables["Settings"];
            bool useZip = (bool)dTable.Rows[0]["useZip"];
            // Path.GetFileName keeps only the last path segment of the requested name, so the
            // files are created in the temp folder. For example, a fileName of "..\x\data" gives
            // data.xml and data.zip.
            string backupFileName = Path.GetFileName(dTable.Rows[0]["fileName"].ToString());
            // Whether documents are included comes from the instance settings, not from the
            // request.
            bool useBackupDocuments = InstanceSettings.UseBackupDocuments;

            // make files
            string fileNameXML = TzTypesSettings.GetTempFileFullPath(backupFileName + ".xml", true);
            string fileNameZIP = TzTypesSettings.GetTempFileFullPath(backupFileName + ".zip", true);

            f = SetClient(reqClientGUID, null, false, false);
            if (f != TzCommandError.None)
            {
                return f;
            }

            try
            {
                TzTemplateSettings xmlExportTemplate;
                f = GetTemplate(TzTemplateSettingsType.TZ_TS_TYPE_SYSTEM2XML, out xmlExportTemplate);
                if (f != TzCommandError.None)
                {
                    return f;
                }

                // When no stored template exists, a default backup export template with system
                // data unchecked is used.
                if (xmlExportTemplate == null)
                {
                    xmlExportTemplate = new TzExportSettings()
                    {
                        ExportKind = TzExportKind.ExportBackup,
                        SystemDataState = System.Windows.Forms.CheckState.Unchecked
                    };
                }

                using (DataSet ds = new DataSet("Export"))
                {
                    // fill ds and save it to file
                    f = ExportClient(ds, xmlExportTemplate as TzExportSettings);
                    if (f != TzCommandError.None)
                    {
                        return f;
                    }

                    // This update sets ExportDate to now on the requested client's row and selects
                    // BackupOwner and FolderName back into dtBC. Those two values drive encryption
                    // and document archiving below.
                    TzDBManager dbM = new TzDBManager(this, false);
                    TzDataTable dtBC = null;

                    dbM.Table = TzTable.Clients;
                    dbM.SelFlt = dbM.SelFlt.Empty | TzClientFilter.BackupOwner | TzClientFilter.FolderName;
                    dbM.DataRow[TzClientFilter.ExportDate].Value = DateTime.Now;
                    dbM.UpdFlt = dbM.UpdFlt.Empty | TzClientFilter.ExportDate;
                    dbM.Criteria.Add(TzClientFilter.GUID, TzSQLOperator.Equal, reqClientGUID, true);
                    f = dbM.dbUpdate(out dtBC);
                    if (f != TzCommandError.None)
                    {
                        return f;
                    }

                    try
                    {
                        ds.WriteXml(fileNameXML, System.Data.XmlWriteMode.WriteSchema);

                        // An empty BackupOwner leaves the XML unencrypted; otherwise it serves as
                        // the key for in-place encryption.
                        if (dtBC.Rows[0][TzClientFilter.BackupOwner].StringTrimValue != string.Empty)
                        {
                            TzXMLEncryptor.Encrypt(fileNameXML, dtBC.Rows[0][TzClientFilter.BackupOwner].StringTrimValue);
                        }

                        // A zip is built when the caller asked for one or when documents are to be
                        // included, since the XML and the documents archive must travel as one
                        // file.
                        if (useZip || useBackupDocuments)
                        {
                            string[] filesToZip;

                            if (useBackupDocuments)
                            {
                                string clientDocsZip = OnTransactionFileManager.ArchiveClientFolder(dtBC.Rows[0][TzClientFilter.FolderName].StringTrimValue);
                                if (!string.IsNullOrEmpty(clientDocsZip))
                                {
                                    filesToZip = new string[] { fileNameXML, clientDocsZip };
                                }
                                else
                                {
                                    // When archiving the client folder returns no path, the
                                    // documents flag is cleared. With useZip false the plain XML
                                    // is then sent. For example, useZip false, UseBackupDocuments
                                    // true and no archive gives an unzipped XML with waszipped
                                    // false.
                                    useBackupDocuments = false;
                                    filesToZip = new string[] { fileNameXML };
                                }
                            }
                            else
                            {
                                filesToZip = new string[] { fileNameXML };
                            }

                            if (useZip || useBackupDocuments)
                            {
                                TzUtils.ZipAll((int)TzTypesSettings.CompressionLevel, filesToZip, fileNameZIP, null, null, true);
                                // Once zipped, the input files are deleted so only the zip remains
                                // in temp.
                                TzUtils.DeleteFiles(filesToZip);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Setting f before rethrowing lets the finally block below delete the
                        // partly written XML and zip.
                        f = TzCommandError.FileActionCreateFailed;
                        throw;
                    }
                    finally
                    {
                        // Files are removed only on failure; on success they must survive to be
                        // sent as the attachment.
                        if (f != TzCommandError.None)
                        {
                            if (File.Exists(fileNameXML))
                            {
                                TzUtils.DeleteFile(fileNameXML, false);
                            }
                            if (File.Exists(fileNameZIP))
                            {
                                TzUtils.DeleteFile(fileNameZIP, false);
                            }
                        }
                    }
                }

                if (f == TzCommandError.None)
                {
                    // The attachment is marked removable and points at the zip when either flag is
                    // still set, otherwise at the XML.
                    TzQueryAttachment attach = new TzQueryAttachment("xmlbackup",
                        ((useZip || useBackupDocuments) ? fileNameZIP : fileNameXML),
                        false, 0L);

                    attach.removable = true;
                    sendQuery.Attachments.Add(attach);
                    DataTable results = sendQuery.DS.Tables.Add("Result");
                    results.Columns.Add("waszipped", typeof(bool));
                    // waszipped tells the receiver whether the attachment is a zip or plain XML;
                    // it uses the same condition that picked the file.
                    results.Rows.Add(useZip || useBackupDocuments);
                }
            }
            finally
            {
                // The session is switched back to the previous client on success, on early returns
                // and on exceptions; the result of this call is ignored.
                SetClient(curClientGUID, null, false, false);
            }

            return f;
        }

        /// <summary>
        /// This returns the client list for the XML-to-system template type, which the restore
        /// wizard uses.
        /// </summary>
        internal TzCommandError bllXMLRestoreWizard()
        {
            return GetClientList(TzTemplateSettingsType.TZ_TS_TYPE_XML2SYSTEM);
        }

        /// <summary>
        /// The target client must exist in ClientCache and an "xmlrestore" attachment is required.
        /// The SQL layer is initialised on the database named by the client's row. The attachment
        /// is unzipped if useZip is set, decrypted if encrypted, and parsed with DTDs prohibited.
        /// The parsed data then goes to SafeReplaceClient.
        /// </summary>
        internal TzCommandError bllXMLRestore()
        {
            TzCommandError f = CheckOnInputValues(ds_in, "Client", 1, "GUID", typeof(Guid));
            if (f != TzCommandError.None)
            {
                return f;
            }

            f = CheckOnInputValues(ds_in, "Settings", 1, "fileName", typeof(string), -1, "useZip", typeof(bool));
            if (f != TzCommandError.None)
            {
                return f;
            }

            TzDataTable dt = new TzDataTable(TzTable.Clients, ds_in);

            TzDataRow dr = dt.Rows[0];

            Guid reqClientGUID = dr[TzClientFilter.GUID].GuidValue;

            // The request row is replaced by the cached client row, which supplies the database
            // name and the BackupOwner key used below.
            dr = sqlHelper.ClientCache[reqClientGUID];

            if (dr == null)
            {
                return TzCommandError.ClientNotFound;
            }

            bool useZip = (bool)ds_in.Tables["Settings"].Rows[0]["useZip"];
            
            TzTemplateSettings templImport;
            f = GetTemplate(TzTemplateSettingsType.TZ_TS_TYPE_XML2SYSTEM, out templImport);
            if (f != TzCommandError.None)
            {
                return f;
            }
            if (templImport == null)
            {
                templImport = new TzImportSettings()
                {
                    ImportKind = TzImportKind.ImportBackup,
                    SystemDataState = System.Windows.Forms.CheckState.Unchecked
                };
            }

            // get attachment
            TzQueryAttachment attach = readQuery.Attachments["xmlrestore"];

            if (attach == null)
            {
                return TzCommandError.NoRequiredAttachmentFound;
            }

            ObbenixDB cDB = InstanceSettings.DBSettings[dr[TzClientFrnFilter.DBname].StringTrimValue];
            f = sqlHelper.InitSQL(cDB, null, true, true, false, false, true, null, true, false, null);
            if (f != TzCommandError.None)
            {
                return f;
            }

            TzDBManager dbM = sqlHelper.DBM;


            string tempFile = TzTypesSettings.GetTempFileName(false);
            string tempDirectory = null;

            using (DataSet ds = new DataSet("Import"))
            {
                try
                {
                    if (useZip)
                    {
                        // A fresh GUID-named directory keeps each extraction apart from any other
                        // in the temp folder.
                        tempDirectory = TzTypesSettings.GetTempDirectory(true, System.Guid.NewGuid().ToString());
                        try
                        {
                            TzUtils.UnZipAll(attach.filePath, tempDirectory);

                            string foundXML = null, foundZIP = null;
                            
                            // A file with the .xml extension is taken as the backup data and any
                            // other file as the documents archive. The loop stops as soon as one
                            // of each has been found.
                            foreach (string extractedFile in Directory.GetFiles(tempDirectory))
                            {
                                if (Path.GetExtension(extractedFile) == ".xml")
                                {
                                    foundXML = extractedFile;
                                }
                                else
                                {
                                    foundZIP = extractedFile;
                                }
                                if (!string.IsNullOrEmpty(foundXML) && !string.IsNullOrEmpty(foundZIP))
                                {
                                    break;
                                }
                            }

                            // tempFile is deleted first because File.Move fails when its
                            // destination already exists.
                            TzUtils.DeleteFile(tempFile);

                            File.Move(foundXML, tempFile);

                            if (!string.IsNullOrEmpty(foundZIP))
                            {
                                string clientDocs = TzTypesSettings.GetTempFileFullPath("clientDocs.zip", true);
                                File.Move(foundZIP, clientDocs);
                                // An extracted documents archive is renamed to clientDocs.zip in
                                // temp and added to the incoming query's attachments as
                                // "clientDocs".
                                TZ_CI.readQuery.Attachments.Add(new TzQueryAttachment("clientDocs", clientDocs, false, 0L));
                            }
                        }
                        finally
                        {
                            // The extraction directory and its contents are removed whether or not
                            // the extraction succeeded.
                            if (!string.IsNullOrEmpty(tempDirectory))
                            {
                                Directory.Delete(tempDirectory, true);
                            }
                        }
                    }

                    // The working file is the extracted tempFile when zipped, otherwise the
                    // uploaded attachment itself. Decryption is in place with the target client's
                    // BackupOwner, and any exception is reported as ClientBackupKeyInvalid.
                    if (TzXMLEncryptor.IsEncrypted(useZip ? tempFile : attach.filePath))
                    {
                        try
                        {
                            TzXMLEncryptor.Decrypt(useZip ? tempFile : attach.filePath, dr[TzClientFilter.BackupOwner].StringTrimValue);
                        }
                        catch
                        {
                            return TzCommandError.ClientBackupKeyInvalid;
                        }
                    }

                    // Prohibiting DTDs and setting a null resolver stops the reader from
                    // processing document type definitions or fetching external resources.
                    XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                    using (XmlReader reader = XmlReader.Create(useZip ? tempFile : attach.filePath, readerSettings))
                    {
                        ds.ReadXml(reader);
                    }

                    f = SafeReplaceClient(dr, ds, templImport as TzImportSettings);
                }
                finally
                {
                    // This cleanup runs on success, on failure and on the early return for an
                    // invalid key. It deletes the attachment when it is marked removable and
                    // deletes the working temp file.
                    if (attach != null && attach.removable)
                    {
                        TzUtils.DeleteFile(attach.filePath, false);
                    }

                    if (File.Exists(tempFile))
                    {
                        TzUtils.DeleteFile(tempFile, false);
                    }
                }
            }

            return f;
        }
        #endregion

    }
}
