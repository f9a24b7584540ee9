/*
 * Implements the file-proxy operations against a document server: it uploads a local file as a
 * document with index values, and downloads, deletes, re-indexes and searches documents in one
 * file cabinet. It also lists the cabinets and their fields. Every public operation follows the
 * same path: GetConnection reuses or creates a connection through the shared connection cache, and
 * GetFileCabinet picks the cabinet from the organization and list ID in the settings. The private
 * FindFiles then locates documents either by a stored document ID or by a search built from the
 * field values. FillValues turns field values into typed index fields for uploads and changes.
 */
using DocuWare.Services.Http.Client;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using TelbeNix;
using DocuWare.Platform.ServerClient;
using System.Windows.Forms;
using IxtaVik;

namespace RenvaVex
{ 
    public class DocuwareFilesProxy : FilesProxy
    {
        /// <summary>
        /// A pseudo field name. The public FindFiles returns each document ID under this name
        /// beside the real index fields, and the private FindFiles looks for it to fetch a document
        /// directly. FillValues skips it, so it is never sent to the server as an index field.
        /// </summary>
        private static string docuwareDocumentIDColumnName = "docuwareID_" + new Guid("4FACFBED-AD04-44D0-B2E9-071E9551C74C");

        /// <summary>
        /// Read and written through CacheConnection. When true, GetConnection hands back the
        /// connection held in _connection, and operations skip their closing Disconnect call.
        /// </summary>
        public bool _cacheConnection = false;
        private ServiceConnection _connection = null;

        public DocuwareFilesProxy() : this(false) { }

        
        /// <summary>
        /// The database name of the one system field that GetFileSettings still reports as
        /// writable.
        /// </summary>
        private string modifyDateFieldName = "DWMODDATETIME";

        public DocuwareFilesProxy(bool cacheConnection)
        {
            _cacheConnection = cacheConnection;
        }
        
        /// <summary>
        /// When caching is on and a connection is held, it is returned at once. Otherwise the
        /// shared cache is asked first; it gives null for a missing or failed connection, and only
        /// then a new login is made. The Windows login passes no organization, and the
        /// user-password login passes settings.Organization. Whatever connection results is stored
        /// back into the shared cache every time, so other instances with the same address, user,
        /// password and mode pick it up.
        /// </summary>
        private ServiceConnection GetConnection(DocuwareLoginSettings settings)
        {
            if(_cacheConnection && _connection != null)
            {
                return _connection;
            }

            // The handler matters only if a new connection is created below.
            WebRequestHandler handler = new WebRequestHandler();
            handler.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.Default);


            this._connection = DWConnectionCache.GetConnection(settings.Url, settings.User, settings.Password, settings.WithWindowsAuthentication);
            if (_connection == null)
            {
                if (settings.WithWindowsAuthentication)
                {
                    this._connection = ServiceConnection.CreateWithWindowsAuthentication(new Uri(settings.Url), settings.User, settings.Password, null, null, null, handler, null);
                }
                else
                {
                    this._connection = ServiceConnection.Create(new Uri(settings.Url), settings.User, settings.Password, settings.Organization, null, handler, null);
                }
            }
            
            DWConnectionCache.CacheConnection(settings.Url, settings.User, settings.Password, settings.WithWindowsAuthentication, _connection);
            return _connection;
        }

        private void Disconnect()
        {
            ServiceConnection connection = _connection;
        }

        public override bool CacheConnection
        {
            get
            {
                return _cacheConnection;
            }
            set
            {
                _cacheConnection = value;
            }
        }

        /// <summary>
        /// Dispose on the base class comes here, so disposing the proxy also runs Disconnect.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();
            this.Disconnect();
        }


        /// <summary>
        /// genrealSettings must be DocuwareLoginSettings and fileProxySettings must be
        /// DocuwareFilesProxySettings; the as-casts give null for any other type. The file is
        /// copied under targetFileName into a fresh temp folder, so the document title and the
        /// uploaded file name are targetFileName rather than the local name.
        /// </summary>
        public override bool UploadFile(string localFilePath, string targetFileName, bool withReplace, ISettings genrealSettings, IFileProxySettings fileProxySettings, INetClient netClient)
        {
            DocuwareLoginSettings settings = genrealSettings as DocuwareLoginSettings;
            DocuwareFilesProxySettings fileSettings = fileProxySettings as DocuwareFilesProxySettings;

            ServiceConnection connection = GetConnection(settings);
            try
            {               
                FileCabinet fileCabinet = GetFileCabinet(settings, fileSettings, connection);

                string tempFolder = Path.Combine(TzTypesSettings.GetTempDirectory(true, Guid.NewGuid().ToString()));
                string tempPath = Path.Combine(tempFolder, targetFileName);
                File.Copy(localFilePath, tempPath);

                try
                {
                    var doc = new DocuWare.Platform.ServerClient.Document();
                    doc.Fields = FillValues(fileCabinet, fileSettings);
                    doc.Title = Path.GetFileName(tempPath);

                    // With no index values, the overload without a document is used. Otherwise the
                    // document carries the fields that FillValues built.
                    if (doc.Fields != null && doc.Fields.Count > 0)
                    {
                        doc = fileCabinet.UploadDocument(doc, FileInfoWrapper.Create(new FileInfo(tempPath)));
                    }
                    else
                    {
                        doc = fileCabinet.UploadDocument(FileInfoWrapper.Create(new FileInfo(tempPath)));
                    }

                    if (doc != null)
                    {
                        // The new document ID is written back into the caller's settings object,
                        // so later calls can address the document.
                        fileSettings.FileID = doc.Id;
                    }

                    return doc != null;
                }
                finally
                {
                    // The recursive delete removes the temp copy even when the upload throws.
                    Directory.Delete(tempFolder, true);
                }
            }
            finally
            {
                if (_cacheConnection == false)
                {
                    this.Disconnect();
                }
            }
        }


        /// <summary>
        /// Only the first match from the private FindFiles is downloaded, and it is saved into
        /// localFolderPath under a name taken from the response headers.
        /// </summary>
        public override bool DownloadFile(string localFolderPath, string targetFileName, ISettings genrealSettings, IFileProxySettings fileProxySettings, INetClient netClient)
        {
            var query = new ResultListQuery();

            DocuwareLoginSettings settings = genrealSettings as DocuwareLoginSettings;
            DocuwareFilesProxySettings fileSettings = fileProxySettings as DocuwareFilesProxySettings;

            ServiceConnection connection = GetConnection(settings);
            try
            {
                FileCabinet fileCabinet = GetFileCabinet(settings, fileSettings, connection);

                var files = FindFiles(connection, fileSettings, fileCabinet);
                if (files != null && files.Count > 0)
                {
                    var doc = files[0];
                    // When a document has no download link, the full document is fetched through
                    // its self relation before the download request.
                    if (doc.FileDownloadRelationLink == null)
                    {
                        doc = doc.GetDocumentFromSelfRelation();
                    }

                    var fileDownload = new DocuWare.Platform.ServerClient.FileDownload();
                    // Asks for a zip of the document with its annotations kept.
                    fileDownload.TargetFileType = FileDownloadType.Zip;
                    fileDownload.KeepAnnotations = true;
                    fileDownload.DirectDownload = true;


                    // .Result blocks the calling thread until the request finishes.
                    DocuWare.Services.Http.DeserializedHttpResponse<Stream> response = doc.PostToFileDownloadRelationForStreamAsync(fileDownload).Result;

                    HttpContentHeaders headers = response.ContentHeaders;

                    // The name is chosen in this order: FileNameStar, then FileName, then a new
                    // GUID with a .pdf extension. For example, an empty FileNameStar and a
                    // FileName of "a:b.zip" give "ab.zip" after CleanFileName on Windows.
                    string fileName = Guid.NewGuid() + ".pdf";
                    if (!string.IsNullOrWhiteSpace(headers.ContentDisposition.FileNameStar))
                    {
                        fileName = headers.ContentDisposition.FileNameStar;
                    }
                    else if (!string.IsNullOrWhiteSpace(headers.ContentDisposition.FileName))
                    {
                        fileName = headers.ContentDisposition.FileName;
                    }
                    // Strips the characters that are invalid in file names, so a name from the
                    // server header can be passed to Path.Combine and File.Create.
                    fileName = CleanFileName(fileName);

                    // File.Create overwrites any existing file of the same name in the folder.
                    using (FileStream fileStream = File.Create(Path.Combine(localFolderPath, fileName)))
                    {
                        using (Stream content = response.Content)
                        {
                            content.CopyTo(fileStream);
                        }
                    }
                    return true;
                }
                return false;
            }
            finally
            {
                if (_cacheConnection == false)
                {
                    this.Disconnect();
                }
            }
        }


        /// <summary>
        /// Deletes only the first matching document, and returns whether any match existed.
        /// </summary>
        public override bool DeleteFile(string targetFileName, ISettings genrealSettings, IFileProxySettings fileProxySettings, INetClient netClient)
        {
            var query = new ResultListQuery();

            DocuwareLoginSettings settings = genrealSettings as DocuwareLoginSettings;
            DocuwareFilesProxySettings fileSettings = fileProxySettings as DocuwareFilesProxySettings;

            ServiceConnection connection = GetConnection(settings);

            try
            {
                FileCabinet fileCabinet = GetFileCabinet(settings, fileSettings, connection);


                var files = FindFiles(connection, fileSettings, fileCabinet);

                if (files.Count > 0)
                {
                    files[0].DeleteSelfRelation();
                    return true;
                }

                return false;
            }
            finally
            {
                if (_cacheConnection == false)
                {
                    this.Disconnect();
                }
            }
        }


        /// <summary>
        /// Finds the document with the old settings and replaces its index values with fields built
        /// by FillValues from mewFileProxySettings.
        /// </summary>
        public override bool ChangeFile(string targetFileName, ISettings genrealSettings, IFileProxySettings fileProxySettings, string newFileName, IFileProxySettings mewFileProxySettings, INetClient netClient)
        {
            var query = new ResultListQuery();

            DocuwareLoginSettings settings = genrealSettings as DocuwareLoginSettings;
            DocuwareFilesProxySettings fileSettings = fileProxySettings as DocuwareFilesProxySettings;

            ServiceConnection connection = GetConnection(settings);
            try
            {
                FileCabinet fileCabinet = GetFileCabinet(settings, fileSettings, connection);

                var files = FindFiles(connection, fileSettings, fileCabinet);

                // A null first entry also ends with false, so a direct ID lookup that finds
                // nothing changes nothing.
                if (files.Count == 0 || files[0] == null)
                {
                    return false;
                }

                var doc = files[0];

                var fieldz = new DocuWare.Platform.ServerClient.DocumentIndexFields();
                fieldz.Field = FillValues(fileCabinet, mewFileProxySettings as DocuwareFilesProxySettings);

                doc.PutToFieldsRelationForDocumentIndexFields(fieldz);

                return true;
            }
            finally
            {
                if (_cacheConnection == false)
                {
                    this.Disconnect();
                }
            }
        }


        /// <summary>
        /// Turns each matching document into a new settings object. Each carries the cabinet name
        /// and ID, the document ID, title, modification date and non-null index values. The
        /// document ID is also added under the pseudo ID field, so passing a result back makes the
        /// private FindFiles fetch that document directly.
        /// </summary>
        public override IFileProxySettings[] FindFiles(string targetFileName, ISettings genrealSettings, IFileProxySettings fileProxySettings, INetClient netClient)
        {
            List<IFileProxySettings> resultFiles = new List<IFileProxySettings>();

            var query = new ResultListQuery();

            DocuwareLoginSettings settings = genrealSettings as DocuwareLoginSettings;
            DocuwareFilesProxySettings fileSettings = fileProxySettings as DocuwareFilesProxySettings;

            ServiceConnection connection = GetConnection(settings);
            try
            {
                FileCabinet fileCabinet = GetFileCabinet(settings, fileSettings, connection);

                var files = FindFiles(connection, fileSettings, fileCabinet);

                foreach (Document doc in files)
                {

                    DocuwareFilesProxySettings result = new DocuwareFilesProxySettings();
                    result.ListName = fileSettings.ListName;
                    result.ListID = fileSettings.ListID;

                    result.FileID = doc.Id;
                    result.FileName = doc.Title;
                    result.ModifyDate = doc.LastModified;

                    result.FieldValues.Add(new FieldValue() { FieldName = docuwareDocumentIDColumnName, Value = doc.Id.ToString() });

                    foreach (var field in doc.Fields)
                    {
                        // Null index values are left out, so a result can list fewer fields than
                        // the cabinet has.
                        if (!field.IsNull)
                        {
                            result.FieldValues.Add(new FieldValue() { FieldName = field.FieldName, Value = field.Item.ToString() });
                        }
                    }

                    resultFiles.Add(result);
                }

                return resultFiles.ToArray();
            }
            finally
            {
                if (_cacheConnection == false)
                {
                    this.Disconnect();
                }
            }
        }

        /// <summary>
        /// Changes settings as a side effect: it fills the organization name list and, when no
        /// organization is set, picks the first one. It then describes every file cabinet of that
        /// organization that is not a basket as a settings object, with one field value per cabinet
        /// field.
        /// </summary>
        public override List<IFileProxySettings> GetFileSettings(ISettings genrealSettings, List<IFileProxySettings> cachedSettings)
        {
            var settings = genrealSettings as DocuwareLoginSettings;

            ServiceConnection connection = GetConnection(settings);
            try
            {
                List<IFileProxySettings> allListSettings = new List<IFileProxySettings>();

                settings.Organizations = connection.Organizations.Select(o => o.Name).ToList();
                if (string.IsNullOrWhiteSpace(settings.Organization))
                {
                    // With no organizations at all, indexing the first one throws.
                    settings.Organization = connection.Organizations[0].Name;
                }

                // Single throws unless exactly one organization carries the chosen name.
                foreach (var fileCabinet in connection.Organizations.Where(o => o.Name == settings.Organization)
                                                                    .Single()
                                                                    .GetFileCabinetsFromFilecabinetsRelation()
                                                                    .FileCabinet.Where(fc => !fc.IsBasket))
                {
                    DocuwareFilesProxySettings listSettings = new DocuwareFilesProxySettings();
                    listSettings.ListID = fileCabinet.Id;
                    listSettings.ListName = fileCabinet.Name;

                    foreach (FileCabinetField field in fileCabinet.GetFileCabinetFromSelfRelation().Fields)
                    {
                        // Fields are listed by display name, with the database name as ID. A
                        // system field is read-only, except the modification date field, which
                        // stays writable.
                        listSettings.FieldValues.Add(new FieldValue() { FieldName = field.DisplayName, FieldID = field.DBFieldName, FieldType = GetFieldType(field), ReadOnly = (field.DBFieldName != modifyDateFieldName) &&  (field.Scope == FileCabinetFieldScope.System) });
                    }

                    allListSettings.Add(listSettings);
                }

                return allListSettings;
            }
            finally
            {
                if (_cacheConnection == false)
                {
                    this.Disconnect();
                }
            }
        }




        /// <summary>
        /// On Windows, for example, "re:port?.pdf" becomes "report.pdf".
        /// </summary>
        private string CleanFileName(string fileName)
        {
            char[] invalidChars = Path.GetInvalidFileNameChars();
            return new string(fileName.Where(x => !invalidChars.Contains<char>(x)).ToArray());
        }


        /// <summary>
        /// Single throws if no organization or several share the name, and First throws if no
        /// cabinet has the list ID.
        /// </summary>
        private FileCabinet GetFileCabinet(DocuwareLoginSettings settings, DocuwareFilesProxySettings fileSettings, ServiceConnection conn)
        {
            return conn.Organizations.Where(o => o.Name == settings.Organization)
                                                                   .Single()
                                                                   .GetFileCabinetsFromFilecabinetsRelation()
                                                                   .FileCabinet.Where(f => f.Id == fileSettings.ListID).First();
        }


        /// <summary>
        /// Builds index fields for an upload or a change. Each field name must match exactly one
        /// cabinet field by database name, or Single throws. System-scope fields are dropped,
        /// numeric values parse as decimal, dates parse as DateTime in the current culture, and
        /// everything else is sent as text.
        /// </summary>
        private List<DocumentIndexField> FillValues(FileCabinet fileCabinet, DocuwareFilesProxySettings fileSettings)
        {
            var cabinet = fileCabinet.GetFileCabinetFromSelfRelation();


            List<DocumentIndexField> fields = new List<DocumentIndexField>();

            foreach (var fieldValue in fileSettings.FieldValues)
            {
                // The pseudo ID field has no cabinet field behind it and would make the Single
                // lookup below throw.
                if (fieldValue.FieldName == docuwareDocumentIDColumnName)
                {
                    continue;
                }

                var field = cabinet.Fields.Where(f => f.DBFieldName == fieldValue.FieldName).Single();

                if (field.Scope != FileCabinetFieldScope.System)
                {
                    switch (field.DWFieldType)
                    {
                        case DWFieldType.Numeric:
                            fields.Add(DocumentIndexField.Create(fieldValue.FieldName, decimal.Parse(fieldValue.Value)));
                            break;
                        case DWFieldType.Date:
                            fields.Add(DocumentIndexField.CreateDate(fieldValue.FieldName, DateTime.Parse(fieldValue.Value)));
                            break;

                        default:
                            fields.Add(DocumentIndexField.Create(fieldValue.FieldName, fieldValue.Value));
                            break;
                    }
                }
            }

            return fields;
        }

        /// <summary>
        /// There are two lookup paths. If the field values include the pseudo ID field, the
        /// document is fetched directly by that integer ID, and no search or FileID filter applies.
        /// Otherwise the cabinet's first search dialog is queried with an AND of one condition per
        /// non-blank field value.
        /// </summary>
        private List<Document> FindFiles(ServiceConnection connection, DocuwareFilesProxySettings fileSettings, FileCabinet fileCabinet)
        {
            var uniqueIdValue = fileSettings.FieldValues.Where(fv => fv.FieldName == docuwareDocumentIDColumnName).SingleOrDefault();
            if (uniqueIdValue != null)
            {
                Document doc = connection.GetFromDocumentForDocumentAsync(Int32.Parse(uniqueIdValue.Value), fileCabinet.Id).Result;

                return new List<Document>() { doc };
            }

            // A cabinet with no search dialogs throws here.
            var dialogInfo = fileCabinet.GetDialogInfosFromSearchesRelation().Dialog[0];
            var dialog = dialogInfo.GetDialogFromSelfRelation();

            DialogExpression dialogExpression = new DialogExpression();
            dialogExpression.Condition = new List<DialogExpressionCondition>();
            dialogExpression.Operation = DialogExpressionOperation.And;

            DocumentsQueryResult result;

            foreach (var fieldValue in fileSettings.FieldValues)
            {
                if (!string.IsNullOrWhiteSpace(fieldValue.Value))
                {
                    var dialogCondition = new DialogExpressionCondition();

                    // FieldID holds the database name when it is set, as GetFileSettings fills it.
                    // Values without a FieldID use FieldName as the database name.
                    string dbName = (fieldValue.FieldID == null ? fieldValue.FieldName : fieldValue.FieldID);
                    // The literal marker <IsNull> becomes a null condition value. Other values go
                    // through GetStringValue, which reformats dates.
                    string value = (fieldValue.Value == "<IsNull>" ? null : GetStringValue(fieldValue));
                    dialogCondition.DBName = dbName;
                    // Less and LessEqual build the same value list, and so do Greater and
                    // GreaterEqual. A filter outside these five adds the condition without setting
                    // Value.
                    if (fieldValue.FilterCondition == FilterEnum.Less)
                    {
                        dialogCondition.Value = new List<string>() { null, value };
                    }
                    else if (fieldValue.FilterCondition == FilterEnum.LessEqual)
                    {
                        dialogCondition.Value = new List<string>() { null, value };
                    }
                    else if (fieldValue.FilterCondition == FilterEnum.GreaterEqual)
                    {
                        // Two-element values are read as a range: { null, v } bounds it above
                        // and { v, null } below.
                        dialogCondition.Value = new List<string>() { value, null };
                    }
                    else if (fieldValue.FilterCondition == FilterEnum.Greater)
                    {
                        dialogCondition.Value = new List<string>() { value, null };
                    }
                    else if (fieldValue.FilterCondition == FilterEnum.equal)
                    {
                        dialogCondition.Value = new List<string>() { value };
                    }

                    dialogExpression.Condition.Add(dialogCondition);
                }
            }
            // All conditions are sent in one request.
            result = dialog.Query.PostToDialogExpressionRelationForDocumentsQueryResult(dialogExpression);

            if (result.Items.Count > 0)
            {
                // A FileID of -1 keeps every hit. Any other ID narrows the hits to that document,
                // which can leave an empty list.
                if (fileSettings.FileID != -1)
                {
                    return result.Items.Where(d => d.Id == fileSettings.FileID).ToList();
                }
                return result.Items;
            }
            return new List<Document>();
        }

        /// <summary>
        /// Fills FieldValue.FieldType for GetFileSettings: Numeric maps to System.Decimal, Date to
        /// System.DateTime, and every other type to System.String.
        /// </summary>
        private string GetFieldType(FileCabinetField field)
        {
            switch (field.DWFieldType)
            {
                case DWFieldType.Numeric:
                    return typeof(System.Decimal).FullName;
                case DWFieldType.Date:
                    return typeof(System.DateTime).FullName;
            }
            return typeof(System.String).FullName;
        }

        /// <summary>
        /// With FieldType unset, the value passes through unchanged. When Type is DateTime, the
        /// value is reparsed and sent as yyyy-MM-dd, so any time of day is dropped.
        /// </summary>
        private string GetStringValue(FieldValue fv)
        {
            if (fv.FieldType == null)
            {
                return fv.Value;
            }
            if (fv.Type.Equals(typeof(DateTime)))
            {
                return DateTime.Parse(fv.Value).ToString("yyyy-MM-dd");
            }
            return fv.Value;
        }
    }
}
