/*
 * Files proxy that keeps files as documents in a KXWebService40 document service, one info store
 * per KendoxFilesProxySettings.ListID. Each public call logs on through CreateService, does its
 * work and disposes the service. A file is found by a pseudo field named
 * kendoxDocumentIDColumnName that holds the document ID. UploadFile writes that field back after
 * saving and FindFiles adds it to each result. Without it, the list is searched using the other
 * field values as conditions. Field values map to document properties in both directions, and
 * GetFileSettings reports the lists and the property types a caller can fill.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelbeNix;
using IxtaVik;
using System.IO;
using WebServiceTestForm.KXWebService;

namespace RenvaVex
{
    public class KendoxFilesProxy : FilesProxy
    {
        public override bool CacheConnection { get; set; }
        /// <summary>
        /// Property type IDs compared with each property's typeID: FindFiles reads ModifyDate from
        /// them, FindDocuments always requests both, and GetFileSettings keeps the modifiedColumnID
        /// field editable.
        /// </summary>
        private Guid modifiedColumnID = new Guid("01000009-38a7-11d8-a902-0050bf427e8f");
        private Guid createdColumnID = new Guid("01000001-d596-485b-ace6-d64647a94277");

        public override bool UploadFile(string localFilePath, string targetFileName, bool withReplace, ISettings genrealSettings, IFileProxySettings fileProxySettings, INetClient netClient)
        {
            // Both casts use 'as', so settings of another type become null and fail at first use.
            var settings = genrealSettings as KendoxLoginSettings;
            var fileSettings = fileProxySettings as KendoxFilesProxySettings;

            string userGuid;
            using (var kendoxService = CreateService(settings, out userGuid))
            {
                SDocument document = new SDocument();
                // The new document gets the file name and, as properties, every field value except
                // the document-ID pseudo field.
                FillDocumentProperties(document, targetFileName, fileSettings);

                // The whole file is read into memory and sent in one call.
                var fileContent = File.ReadAllBytes(localFilePath);

                string messageText;
                // Only the name part of targetFileName is stored, and ProtectionDomain and ListID
                // decide where the document goes.
                var newDocumentID = kendoxService.SaveFile(userGuid, 
                    fileContent, 
                    Path.GetFileName(targetFileName), 
                    null, 
                    document, 
                    null, 
                    settings.ProtectionDomain,
                    null,
                                                           null,
                                                           null,
                    settings.Language,
                    settings.Language,
                                                           fileSettings.ListID, 
                    out messageText);

                // Any old document-ID entry is removed before the new ID is added, so the caller's
                // fileSettings end up with exactly one, pointing at the saved document, and later
                // calls with these settings skip the search.
                fileSettings.FieldValues = fileSettings.FieldValues.Where(fv => fv.FieldName != kendoxDocumentIDColumnName).ToList();
                fileSettings.FieldValues.Add(new TelbeNix.FieldValue()
                {
                    FieldName = kendoxDocumentIDColumnName,
                    Value = newDocumentID
                });
                // Reports success whenever SaveFile returns without throwing.
                return true;
            }
        }

        /// <summary>
        /// Pseudo field name that never maps to a real property: it carries the document ID inside
        /// FieldValues and is filtered out before properties are sent.
        /// </summary>
        static string kendoxDocumentIDColumnName = "kendoxFileID_" + new Guid("4FACFBED-AD04-44D0-B2E9-071E9551C74C");

        public override bool DownloadFile(string localFolderPath, string targetFileName, ISettings genrealSettings, IFileProxySettings fileProxySettings, INetClient netClient)
        {
            string userGuid;

            var settings = genrealSettings as KendoxLoginSettings;
            var fileSettings = fileProxySettings as KendoxFilesProxySettings;

            using (var kendoxService = CreateService(settings, out userGuid))
            {
                // Only the first match is downloaded, whether it was found by ID or by search.
                var documents = FindDocuments(kendoxService, userGuid, settings, fileSettings);

                if (documents.Length > 0)
                {
                    SDocument document;

                    // All annotation flags are set, and the document returned through the out
                    // parameter supplies the file name.
                    var fileContent = kendoxService.GetDocumentFile(userGuid, settings.Language, settings.Language, documents[0].documentID, null, createAnnotationSpecifiers(true), AccessTypesEnum.WINDOWS_PUBLIC, out document);

                    // The local name comes from the stored document's fileName, not from
                    // targetFileName, and an existing file with that name is overwritten.
                    File.WriteAllBytes(Path.Combine(localFolderPath, Path.GetFileName(document.fileName)), fileContent);
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public override bool DeleteFile(string targetFileName, ISettings genrealSettings, IFileProxySettings fileProxySettings, INetClient netClient)
        {
            string userGuid;

            var settings = genrealSettings as KendoxLoginSettings;
            var fileSettings = fileProxySettings as KendoxFilesProxySettings;

            using (var kendoxService = CreateService(settings, out userGuid))
            {
                var documents = FindDocuments(kendoxService, userGuid, settings, fileSettings);

                if (documents.Length > 0)
                {
                    // Deletes only the first match and returns the service's answer.
                    return kendoxService.Delete(userGuid, documents[0].documentID, null);
                }

                // No matching document counts as success.
                return true;
            }
        }

        public override IFileProxySettings[] FindFiles(string targetFileName, ISettings genrealSettings, IFileProxySettings fileProxySettings, INetClient netClient)
        {
            List<IFileProxySettings> results = new List<IFileProxySettings>();

            var settings = genrealSettings as KendoxLoginSettings;
            var fileSettings = fileProxySettings as KendoxFilesProxySettings;

            string userGuid;

            using (var kendoxService = CreateService(settings, out userGuid))
            {
                var documents = FindDocuments(kendoxService, userGuid, settings, fileSettings);

                // Each result copies the list identity and turns every property that has values
                // into a field value, using only its first value.
                foreach (var item in documents)
                {
                    KendoxFilesProxySettings result = new KendoxFilesProxySettings();
                    result.ListName = fileSettings.ListName;
                    result.ListID = fileSettings.ListID;
                    result.FileName = item.fileName;
                    bool isModifyDateSet = false;
                    foreach (var field in item.documentProperties)
                    {
                        if (field.propertyValues.Length != 0)
                        {
                            result.FieldValues.Add(new FieldValue()
                            {
                                FieldName = field.name,
                                Value = field.propertyValues[0]
                            });

                            // ModifyDate prefers the modified property over the created one
                            // whatever their order: the created value is written only while no
                            // modified value has parsed, and a later modified value overwrites it.
                            // Values that DateTime.TryParse rejects are ignored.
                            if (new Guid(field.typeID) == modifiedColumnID)
                            {
                                DateTime dt = DateTime.MinValue;
                                if (DateTime.TryParse(field.propertyValues[0], out dt))
                                {
                                    isModifyDateSet = true;
                                    result.ModifyDate = dt;
                                }
                            }

                            if (new Guid(field.typeID) == createdColumnID && 
                                !isModifyDateSet)
                            {
                                DateTime dt = DateTime.MinValue;
                                if (DateTime.TryParse(field.propertyValues[0], out dt))
                                {
                                    result.ModifyDate = dt;
                                }
                            }
                        }
                    }

                    // Add document ID
                    result.FieldValues.Add(new TelbeNix.FieldValue()
                    {
                        FieldName = kendoxDocumentIDColumnName,
                        Value = item.documentID
                    });

                    results.Add(result);
                }

                return results.ToArray();
            }
        }

        public override bool ChangeFile(string targetFileName, ISettings genrealSettings, IFileProxySettings fileProxySettings, string newFileName, IFileProxySettings newFileProxySettings, INetClient netClient)
        {
            var settings = genrealSettings as KendoxLoginSettings;
            var fileSettings = fileProxySettings as KendoxFilesProxySettings;
            var newfileSettings = newFileProxySettings as KendoxFilesProxySettings;

            string userGuid;

            using (var kendoxService = CreateService(settings, out userGuid))
            {
                var documents = FindDocuments(kendoxService, userGuid, settings, fileSettings);

                if (documents.Length > 0)
                {
                    // Values from newFileName and newfileSettings replace the found document's
                    // properties before they are turned into updates.
                    FillDocumentProperties(documents[0], newFileName, newfileSettings);

                    // Set document info
                    List<SDocumentPropertyUpdate> documentPropertyUpdateList = new List<SDocumentPropertyUpdate>();
                    // Every property is sent with REPLACE, even one whose value has not changed;
                    // the document-ID pseudo field was already left out.
                    foreach (SDocumentProperty documentProperty in documents[0].documentProperties)
                    {
                        SDocumentPropertyUpdate documentPropertyUpdate = new SDocumentPropertyUpdate();
                        documentPropertyUpdate.propertyTypeName = documentProperty.name;
                        documentPropertyUpdate.propertyValues = documentProperty.propertyValues;
                        documentPropertyUpdate.updateAction = UpdateActions.REPLACE;
                        documentPropertyUpdateList.Add(documentPropertyUpdate);
                    }

                    // newfileSettings.ListID goes with the update, so the target list can differ
                    // from the list that was searched.
                    kendoxService.UpdateDocumentProperties(userGuid,
                        settings.Language,
                        settings.Language,
                        documents[0].documentID,
                        newfileSettings.ListID, 
                        documentPropertyUpdateList.ToArray(),
                        null,
                        settings.ProtectionDomain,
                        null,
                        null);

                    return true;
                }

                // False only when no document matched.
                return false;
            }
        }

        private void FillDocumentProperties(SDocument document, string fileName, KendoxFilesProxySettings fileSettings)
        {
            // A null fileName leaves the name fields as they are and replaces only the properties.
            if (fileName != null)
            {
                string fn = Path.GetFileName(fileName);
                document.fileName = fn;
                document.name = fn;
                document.originalFileName = fn;
            }
            List<SDocumentProperty> list;
            list = new List<SDocumentProperty>();


            foreach (var fv in fileSettings.FieldValues)
            {
                if (fv.FieldName != kendoxDocumentIDColumnName)
                {
                    // Each field becomes a single-valued property named by its FieldName.
                    list.Add(new SDocumentProperty() { name = fv.FieldName, propertyValues = new string[] { fv.Value } });
                }
            }
            document.documentProperties = list.ToArray();
        }

        /// <summary>
        /// Returns the target documents. When a document-ID field is present, it builds a stub
        /// holding only that ID and makes no service call; SingleOrDefault throws if there is more
        /// than one such field.
        /// </summary>
        private SDocument[] FindDocuments(KXWebService40 kendoxService, string userGuid, KendoxLoginSettings settings, KendoxFilesProxySettings fileSettings)
        {
            var docID = fileSettings.FieldValues.Where(fv => fv.FieldName == kendoxDocumentIDColumnName).SingleOrDefault();
            if (docID == null)
            {
                List<SSearchCondition> conditions = new List<SSearchCondition>();

                foreach (var fv in fileSettings.FieldValues)
                {
                    // Blank values are left out of the conditions, so an empty field does not
                    // narrow the search.
                    if (!string.IsNullOrWhiteSpace(fv.Value))
                    {
                        SSearchCondition condition = new SSearchCondition();
                        condition.propertyTypeName = fv.FieldName;
                        condition.relation = Relations.EQ;
                        // The literal value "<IsNull>" is sent as operation "UN" with an empty
                        // value; other values use the operation mapped from FilterCondition.
                        if (fv.Value == "<IsNull>")
                        {
                            condition.operation = "UN";
                            condition.propertyValueArray = new string[] { string.Empty };
                        }
                        else
                        {
                            condition.operation = GetOperation(fv.FilterCondition);
                            condition.propertyValueArray = new string[] { fv.Value };
                        }
                        conditions.Add(condition);
                    }
                }

                // The requested columns are every field name plus the two date property IDs, so
                // FindFiles can fill ModifyDate.
                List<string> columns = new List<string>();

                foreach (var fv in fileSettings.FieldValues)
                {
                    columns.Add(fv.FieldName);
                }

                columns.Add(modifiedColumnID.ToString());
                columns.Add(createdColumnID.ToString());

                string cursorPosition = null;
                var documentList = new List<SDocument>();
                bool isMoreResults = true;
                // Pages of up to 100 documents are fetched, with cursorPosition carried between
                // calls, until the service reports no more results.
                while (isMoreResults)
                {
                    var docs = kendoxService.Search(userGuid,
                        settings.Language,
                        settings.Language,
                        settings.Language,
                        conditions.ToArray(),
                        new SInfoStore[] { new SInfoStore() { guid = fileSettings.ListID }},
                        columns.ToArray(),
                        null,
                        FulltextWordRelations.AND,
                        100,
                        false,
                        ref cursorPosition,
                        out isMoreResults);

                    documentList.AddRange(docs);
                }

                return documentList.ToArray();
            }
            else
            {
                // The stub carries no properties or file name; DownloadFile takes the name from
                // the document that GetDocumentFile returns.
                return new SDocument[] { new SDocument() { documentID = docID.Value } };
            }
        }

        /// <summary>
        /// Creates a new proxy and logs on for each call; Port goes through int.Parse, so a
        /// non-numeric port throws FormatException.
        /// </summary>
        private KXWebService40 CreateService(KendoxLoginSettings settings, out string userGuid)
        {
            var kendoxService = new KXWebService40();
            kendoxService.Url = settings.Url;

            // 3600 * 1000 = 3,600,000 milliseconds, which lets a single call run for up to one
            // hour.
            kendoxService.Timeout = 3600 * 1000;
            userGuid = kendoxService.Logon(settings.ServerName, int.Parse(settings.Port), settings.Client, settings.Login, settings.Password, settings.Language, settings.Language);
            return kendoxService;
        }

        /// <summary>
        /// Sets all six annotation kinds to the same flag.
        /// </summary>
        private SAnnotationSpecifier createAnnotationSpecifiers(bool includeAnnotations)
        {
            SAnnotationSpecifier annotation = new SAnnotationSpecifier();
            annotation.Areas = includeAnnotations;
            annotation.CoveringAreas = includeAnnotations;
            annotation.Overlays = includeAnnotations;
            annotation.Stamps = includeAnnotations;
            annotation.StickyNotes = includeAnnotations;
            annotation.Texts = includeAnnotations;
            return annotation;
        }

        /// <summary>
        /// Lists every info store as a KendoxFilesProxySettings with the regular property types as
        /// its fields. It also stores the protection domain names on the passed settings as a side
        /// effect.
        /// </summary>
        public override List<IFileProxySettings> GetFileSettings(ISettings genrealSettings, List<IFileProxySettings> cachedSettings)
        {
            var settings = genrealSettings as KendoxLoginSettings;

            string userGuid;

            List<IFileProxySettings> result = new List<IFileProxySettings>();
            using (var kendoxService = CreateService(settings, out userGuid))
            {
                settings.ProtectionDomains = kendoxService.GetAllProtectionDomains(userGuid, true, settings.Language, settings.Language).Select(pd => pd.name).ToList();

                var fieldList = new List<FieldValue>();

                var fields = kendoxService.GetPropertyTypes(userGuid, settings.Language,
                    settings.Language, PropertyTypeEditEnum.REGULAR);

                foreach (var item in fields)
                {
                    // A field is read-only unless it is active and searchable, not obsolete and
                    // not a system property, while the modifiedColumnID field is always editable;
                    // FieldID repeats the name.
                    fieldList.Add(new FieldValue()
                    {
                        FieldName = item.name,
                        FieldID = item.name,
                        FieldType = GetFieldType(item),
                        ReadOnly = new Guid(item.typeID) == modifiedColumnID ? false : !(item.isActive && item.isSearchable) || item.isObsolete || item.isSystemProperty,
                    });
                }

                var infoStores = kendoxService.GetAllInfoStores(userGuid, settings.Language, settings.Language, true);

                foreach (var item in infoStores)
                {
                    KendoxFilesProxySettings listSettings = new KendoxFilesProxySettings();
                    listSettings.ListID = item.guid;
                    listSettings.ListName = item.name;
                    result.Add(listSettings);
                    // All lists share one fieldList instance, so changing the fields of one result
                    // changes them for every list.
                    listSettings.FieldValues = fieldList;
                }
            }

            return result;
        }

        /// <summary>
        /// Date, datetime and timestamp formatters map to DateTime, NONE and DECIMAL to decimal,
        /// and everything else to string, all as full type names.
        /// </summary>
        private string GetFieldType(SPropertyTypeExt column)
        {
            switch (column.editFormatter)
            {
                case PropertyValueFormatterExt.DATE:
                case PropertyValueFormatterExt.DATETIME:
                case PropertyValueFormatterExt.TIMESTAMP:
                    return typeof(DateTime).FullName;

                case PropertyValueFormatterExt.NONE:
                case PropertyValueFormatterExt.DECIMAL:
                    return typeof(decimal).FullName;

                default:
                    return typeof(string).FullName;
            }
        }

        /// <summary>
        /// Unmapped filters fall back to "EQ", the same as Equals.
        /// </summary>
        private string GetOperation(FilterEnum flt)
        {
            switch (flt)
            {
                case FilterEnum.Equals:
                    return "EQ";

                case FilterEnum.GreaterOrEquals:
                    return "GE";

                case FilterEnum.LessOrEquals:
                    return "LE";

                case FilterEnum.NotEquals:
                    return "NE";
            }

            return "EQ";
        }
    }
}
