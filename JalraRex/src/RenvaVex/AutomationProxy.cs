/*
 * Stores, fetches, renames, deletes and searches files, either in a local archive folder or in a
 * SharePoint list, through two FilesProxy implementations. The local proxy turns its settings, the
 * client name, a dated subfolder and the file name into an array of path parts via GetFileParts.
 * It zips uploads through a temporary directory and then writes the resolved parts back into the
 * settings, so later calls address the same file directly. The SharePoint proxy opens a
 * ClientContext per call, or reuses one when caching is on. It finds list items by ID, by file
 * name or by a CAML filter built from field values, and records the new item's ID on upload so
 * later lookups go straight to it.
 */
using TelbeNix;
using IxtaVik;

using System;
using System.Collections.Generic;
using System.Linq;


using System.Net.Http;
using System.Net.Http.Headers;
using System.Net;

using System.Windows.Forms;


using System.IO;
using ZenveRa;
using System.Xml.Serialization;
using System.Security;


using EldeTor;

using Microsoft.SharePoint.Client;



namespace RenvaVex
{
    /// <summary>
    /// File proxy backed by a folder tree under the archive path, where every file is addressed by
    /// an ordered array of folder and file name parts.
    /// </summary>
    public class LocalFilesProxy : FilesProxy
    {
        /// <summary>
        /// All path creation, lookup, saving, renaming and deleting go through this manager, which
        /// receives the part arrays exactly as GetFileParts builds them.
        /// </summary>
        private FileManager _fileManager;


        /// <summary>
        /// Roots the manager at the archive path from the current server settings.
        /// </summary>
        public LocalFilesProxy() : this(new FileManager(JalraRex.TzServer.Settings.Current.ArchivePath))
        {
           
        }

        public LocalFilesProxy(FileManager fileManager)
        {
            _fileManager = fileManager;
        }


        /// <summary>
        /// Builds parts in a fixed order: the client name with illegal characters removed, each
        /// configured part, today's date as dd-MM-yyyy, then the file name if it is not null. For
        /// example, client "North", parts {"Invoices"} and both flags on give
        /// {"North","Invoices",&lt;today&gt;,"a.zip"}. Because the date comes from DateTime.Now,
        /// the same settings resolve to a different folder on another day.
        /// </summary>
        private static string[] GetFileParts(string targetFileName, INetClient netClient, LocalFilesProxySettings settings, FileManager fileManager)
        {
            List<string> parts = new List<string>();

            if (settings.UseClientRoot)
            {
                parts.Add(fileManager.RemoveIllegalCharacters(netClient.ClientName));
            }

            foreach (String partItem in settings.FileParts)
            {
                parts.Add(partItem.ToString());
            }

            if (settings.UseDatesSubFolder)
            {
                parts.Add(DateTime.Now.ToString("dd-MM-yyyy"));
            }


            // A null name yields folder-only parts, so the result ends at the deepest folder.
            if(targetFileName != null)
                parts.Add(targetFileName);


            string[] p = parts.ToArray();
            // The folders are created on every call, including lookups, deletes and searches, not
            // only on upload.
            fileManager.CreatePath(p);

        

            return p;
        }


        #region implementation

        /// <summary>
        /// Returns false without writing anything when the file already exists and withReplace is
        /// false. Otherwise an existing file is first passed to RenameFile with a null name, the
        /// same call ChangeFile uses to keep a backup.
        /// </summary>
        public override bool UploadFile(string localFilePath, string targetFileName, bool withReplace, ISettings genrealSettings, IFileProxySettings fileProxySettings, INetClient netClient)
        {



            string[] parts = GetFileParts(targetFileName, netClient, fileProxySettings as LocalFilesProxySettings, _fileManager);
            _fileManager.CreatePath(parts);
           
            


            string findedSourceFile = _fileManager.FindFilePath(parts);

            if (findedSourceFile != null && withReplace == false)
                return false;

            if (findedSourceFile != null)
                _fileManager.RenameFile(null, parts);
          

            // A fresh GUID gives each call its own temporary directory, so concurrent uploads
            // cannot overwrite each other's zip.
            string tempDir = TzTypesSettings.GetTempDirectory(true, Guid.NewGuid().ToString());




            try
            {
                // The archive holds the zipped file named targetFileName, which is why
                // DownloadFile unzips rather than copies.
                string zFile = TzUtils.ZipFile(localFilePath, Path.Combine(tempDir, targetFileName));

                _fileManager.SaveFile(zFile, parts);
            }
            finally
            {
                // Cleanup errors are swallowed so that a failed delete of the temporary folder
                // neither masks an exception from zipping or saving nor turns a completed save
                // into a failure.
                try
                {
                    Directory.Delete(tempDir, true);
                }
                catch { }
            }


            // remove parts that are written in the folder root
            (fileProxySettings as LocalFilesProxySettings).FileParts.Clear();
            (fileProxySettings as LocalFilesProxySettings).FileParts.AddRange(parts);
            (fileProxySettings as LocalFilesProxySettings).UseClientRoot = false;
            (fileProxySettings as LocalFilesProxySettings).UseDatesSubFolder = false;

            // By now the caller's settings hold the full part list, file name included, with both
            // flags off. Later Download, Delete or Change calls therefore rebuild exactly this
            // path, even on another day.
            return true;
          
        }

        /// <summary>
        /// Unzips the matching archived file into localFolderPath and returns false when no file is
        /// found at the resolved path.
        /// </summary>
        public override bool DownloadFile(string localFolderPath, string targetFileName, ISettings genrealSettings, IFileProxySettings fileProxySettings, INetClient netClient)
        {
            LocalFilesProxySettings settings = fileProxySettings as LocalFilesProxySettings;
            
            /*  Handle a Zero length File Name
             *  Target File name is empty, so take the last parts and Remove these.
             */

            if (string.IsNullOrEmpty(targetFileName))
            {
                // Works on a copy so that removing the last part does not strip the file name from
                // the caller's settings.
                LocalFilesProxySettings copy = new LocalFilesProxySettings();
                copy.FileParts.AddRange(settings.FileParts);
                copy.UseClientRoot = settings.UseClientRoot;
                copy.UseDatesSubFolder = settings.UseDatesSubFolder;
                settings = copy;
                // With settings written back by UploadFile, for example
                // {"North","Invoices",<today>,"a.zip"}, the name becomes "a.zip" and the remaining
                // three parts locate the folder. If FileParts is empty, the index is -1 and the
                // call throws.
                targetFileName = settings.FileParts[settings.FileParts.Count - 1];
                settings.FileParts.RemoveAt(settings.FileParts.Count - 1);
            }
            // When the stored flags are off, GetFileParts adds nothing, so the copied parts plus
            // the name form the full path.
            string[] parts = GetFileParts(targetFileName, netClient, settings, _fileManager);
            string findedSourceFile = _fileManager.FindFilePath(parts);
            if (findedSourceFile == null)
                return false;

            TzUtils.UnZipFile(findedSourceFile, localFolderPath, false);
            return true;
        }


        /// <summary>
        /// Returns true whether or not a file was there to delete; the path is created first so the
        /// delete runs against an existing folder.
        /// </summary>
        public override bool DeleteFile(string targetFileName, ISettings genrealSettings, IFileProxySettings fileProxySettings, INetClient netClient)
        {
            string[] parts = GetFileParts(targetFileName, netClient, fileProxySettings as LocalFilesProxySettings, _fileManager);
            _fileManager.CreatePath(parts);
            _fileManager.DeleteFile(parts);
            return true;
        }

        /// <summary>
        /// Resolves the current location from the old settings and the target location from the new
        /// settings; both calls create their folders.
        /// </summary>
        public override bool ChangeFile(string targetFileName, ISettings genrealSettings, IFileProxySettings fileProxySettings, string newFileName, IFileProxySettings mewFileProxySettings, INetClient netClient)
        {

            

            string[] backupParts = GetFileParts(targetFileName, netClient, fileProxySettings as LocalFilesProxySettings, _fileManager);

            string[] parts = GetFileParts(newFileName, netClient, mewFileProxySettings as LocalFilesProxySettings, _fileManager);

            string bakName = newFileName;

            _fileManager.CreatePath(backupParts);

            // No new name (an unlinked document) keeps the file as a backup (.bak) in its folder;
            // a new name moves it to the new settings' folder under that name, replacing a file there.
            string oldPath = _fileManager.GenerateFullPath(backupParts), newPath = _fileManager.GenerateFullPath(parts);
            if (bakName == null)
                _fileManager.RenameFile(bakName, backupParts);
            else if (string.Compare(oldPath, newPath, true) != 0 && System.IO.File.Exists(oldPath))
            {
                // File.Move throws when the destination exists, so an existing file at the new
                // path is deleted first. Because the comparison ignores case, paths differing only
                // in case are treated as the same and nothing moves.
                if (System.IO.File.Exists(newPath))
                    TzUtils.DeleteFile(newPath, false);
                System.IO.File.Move(oldPath, newPath);
            }
            



            // Also reached when the old file does not exist, in which case nothing is moved but
            // the result is still true.
            return true;
        }

        /// <summary>
        /// Each hit's parts become standalone settings with both flags off, so a result can be
        /// passed straight back to Download, Delete or Change without rebuilding the path.
        /// </summary>
        public override IFileProxySettings[] FindFiles(string targetFileName, ISettings genrealSettings, IFileProxySettings fileProxySettings, INetClient netClient)
        {
            string[] parts = GetFileParts(targetFileName, netClient, fileProxySettings as LocalFilesProxySettings, _fileManager);


            List<string[]> findings = _fileManager.FindFiles(parts);

            List<IFileProxySettings> results = new List<IFileProxySettings>();
            foreach(string[] find in findings)
            {
                LocalFilesProxySettings setts = new LocalFilesProxySettings();
                setts.FileParts.AddRange(find);
                setts.UseClientRoot = false;
                setts.UseDatesSubFolder = false;
                results.Add(setts);
            }


            return results.ToArray();
        }

        /// <summary>
        /// The local proxy returns no stored settings and ignores the cached list.
        /// </summary>
        public override List<IFileProxySettings> GetFileSettings(ISettings genrealSettings, List<IFileProxySettings> cachedSettings)
        {
            return new List<IFileProxySettings>();
        }

        public override bool CacheConnection { get; set; }
        #endregion
    }




    public partial class SharePointFilesProxy : FilesProxy
    {
        /// <summary>
        /// When true, CreateContext hands back the same context on every call, and each method's
        /// using statement gets null, so the context is not disposed.
        /// </summary>
        public bool _cacheContext = false;


        /// <summary>
        /// Holds the last created context; without caching it is replaced on every call and
        /// disposed when that call ends.
        /// </summary>
        private ClientContext _clientContext = null;

        public SharePointFilesProxy() : this(false)
        {
        }
        public SharePointFilesProxy(bool cacheContext)
        {
            this._cacheContext = cacheContext;
        }


      
            /// <summary>
            /// Internal name of the list's last-modified column, read by FindFiles to fill
            /// ModifyDate.
            /// </summary>
            private string modifiedColumnName = "Modified";

       
        /// <summary>
        /// Uses SharePoint Online credentials or domain NetworkCredential depending on the
        /// settings, converting the password to a SecureString in both cases.
        /// </summary>
        private ClientContext CreateContext(SharePointLoginSettings settings)
        {
            if (_cacheContext == true &&  _clientContext != null)
                return _clientContext;

           _clientContext = new ClientContext(settings.Server);
            if (settings.IsOnlineCredentials)
            {
                _clientContext.Credentials = new SharePointOnlineCredentials(settings.Login, TzUtility.ToSecureString(settings.Password));
            }
            else
            {
                _clientContext.Credentials = new NetworkCredential(settings.Login, TzUtility.ToSecureString(settings.Password), settings.Domain);
            }
            return _clientContext;
        }


      

        /// <summary>
        /// Has three modes. An "ID" field value fetches that single item directly. A blank name
        /// ANDs together every non-blank field condition. Otherwise it matches the leaf file name
        /// exactly. The ID mode wins even when a name is given.
        /// </summary>
        private List<ListItem> FindFile(string targetFileName, SharePointFilesProxySettings settings, ClientContext clientContext)
        {
            List<ListItem> listItems = new List<ListItem>();
         
            Microsoft.SharePoint.Client.List oList = clientContext.Web.Lists.GetByTitle(settings.ListID);

            String andWhereClause = string.Empty;


            ListItem theSingleListItem = null;

            // SingleOrDefault throws if the settings carry more than one "ID" value, and
            // Int32.Parse throws on a non-numeric one.
            var idFieldValue = settings.FieldValues.SingleOrDefault(f => f.FieldName == "ID");
            if (idFieldValue != null)
            {
                theSingleListItem = oList.GetItemById(Int32.Parse(idFieldValue.Value));
                clientContext.Load(theSingleListItem);
                clientContext.ExecuteQuery();
                listItems.Add(theSingleListItem);
                return listItems;
            }

            if (String.IsNullOrWhiteSpace(targetFileName))
            {
                foreach (FieldValue fv in settings.FieldValues)
                {
                    if (!String.IsNullOrWhiteSpace(fv.Value))
                    {
                        String whereClause;
                        // The literal value "<IsNull>" selects an IsNull test in place of a value
                        // comparison.
                        if (fv.Value == "<IsNull>")
                        {
                            whereClause = String.Format("<IsNull> <FieldRef Name='{0}'/></IsNull>{1}", SecurityElement.Escape(fv.FieldName), Environment.NewLine);
                        }
                        else
                        {
                            // Uses FieldID as the field reference when present, else FieldName.
                            // Names and values are escaped so that characters such as < or & in
                            // them cannot break the CAML XML.
                            whereClause = String.Format("<{3}> <FieldRef Name='{0}'/><Value {4}>{1}</Value> </{3}>{2}",
             SecurityElement.Escape(fv.FieldID == null ? fv.FieldName : fv.FieldID), SecurityElement.Escape(GetStringValue(fv)), Environment.NewLine, GetOperation(fv.FilterCondition), GetValueType(fv));
                        }
                        if (String.IsNullOrWhiteSpace(andWhereClause))
                        {
                            andWhereClause = whereClause;
                        }
                        else
                        {

                            // Conditions nest left to right: fields A, B and C give <And><And>A
                            // B</And> C</And>, as each CAML And takes two operands.
                            andWhereClause = String.Format("<And>{0}  {1}</And>", andWhereClause, whereClause);
                        }
                    }
                }
            }
            else
            {
                // FileLeafRef is the file's name without its folder, so only the bare name is
                // compared.
                andWhereClause = String.Format(@"<Eq><FieldRef Name='FileLeafRef'/>
                      <Value Type='Text'>{0}</Value> </Eq>", SecurityElement.Escape(targetFileName));
            }
            Microsoft.SharePoint.Client.CamlQuery camlQuery = new Microsoft.SharePoint.Client.CamlQuery();
            camlQuery.ViewXml = string.Format(@"<View>
                <Query>
                  <Where>
                  {0}
                  </Where>
                </Query>
              </View>", andWhereClause);
            ListItemCollection collListItem = oList.GetItems(camlQuery);
            // Both loads are queued and sent in the single ExecuteQuery round trip that follows.
            clientContext.Load(oList);
            clientContext.Load(collListItem);

            clientContext.ExecuteQuery();

            foreach (ListItem oListItem in collListItem)
            {
                listItems.Add(oListItem);
            }

            return listItems;
        }

        /// <summary>
        /// Maps the filter enum to a CAML comparison element; any unmapped value falls back to Eq.
        /// </summary>
        private string GetOperation(FilterEnum flt)
        {
            switch (flt)
            {
                case FilterEnum.Equ:
                    return "Eq";
                case FilterEnum.Geq:
                    return "Geq";
                case FilterEnum.Leq:
                    return "Leq";
                case FilterEnum.Neq:
                    return "Neq";
                default:
                    return "Eq";
            }
        }


        /// <summary>
        /// Dates are parsed with the current culture and rewritten as yyyy-MM-ddTHH:mm:ssZ text for
        /// the CAML Value element; every other value passes through unchanged.
        /// </summary>
        private string GetStringValue(TelbeNix.FieldValue fv)
        {
            if (fv.FieldType == null)
                return fv.Value;

            if (fv.Type.Equals(typeof(DateTime)))
            {
                return DateTime.Parse(fv.Value).ToString("yyyy-MM-ddTHH:mm:ssZ");
            }
            else return fv.Value;
        }


        /// <summary>
        /// Pairs with GetStringValue: dates compare by day only because IncludeTimeValue is FALSE,
        /// decimals compare as Number, and everything else compares as Text.
        /// </summary>
        private string GetValueType (TelbeNix.FieldValue field)
        {
            if (field.FieldType == null)
                return "Type = 'Text'";

            if (field.Type.Equals(typeof(DateTime)))
            {
                return "Type = 'DateTime' IncludeTimeValue='FALSE'";
            }
            else if (field.Type.Equals(typeof(decimal)))
            {
                return "Type = 'Number'";
            }

            return "Type = 'Text'";
        }

        #region implementation

        /// <summary>
        /// Sends the file content in one request, then field values in a second request, then loads
        /// the item in a third request to read its ID.
        /// </summary>
        public override bool UploadFile(string localFilePath, string targetFileName, bool withReplace, ISettings genrealSettings, IFileProxySettings fileProxySettings, INetClient netClient)
        {
            SharePointLoginSettings loginSettings = genrealSettings as SharePointLoginSettings;
            SharePointFilesProxySettings settings = fileProxySettings as SharePointFilesProxySettings;

            ClientContext clientContext = CreateContext(loginSettings);
            // C# accepts a null using resource, so with caching on the shared context survives
            // this call.
            using (_cacheContext ? null : clientContext)
            {
                Microsoft.SharePoint.Client.List oList = clientContext.Web.Lists.GetByTitle(settings.ListID);



                FileCreationInformation fileCreationInformation = new FileCreationInformation();


                // The whole file is read into memory before upload.
                byte[] buffer = System.IO.File.ReadAllBytes(localFilePath);
                fileCreationInformation.Content = buffer;
                fileCreationInformation.Overwrite = withReplace;


                // Only the bare name is kept, so directories in targetFileName never reach
                // SharePoint.
                string targetName = Path.GetFileName(targetFileName);
                // Stored so that Download and FindFiles can fall back to it when called with an
                // empty name.
                settings.FileName = targetName;

                // The file always goes into the list's root folder, under a URL made of the
                // server, the list and the name.
                fileCreationInformation.Url = string.Format("{0}/{1}/{2}", loginSettings.Server, settings.ListID, targetName);
                Microsoft.SharePoint.Client.File oFile = oList.RootFolder.Files.Add(fileCreationInformation);
                clientContext.ExecuteQuery();


                if (settings.FieldValues.Count > 0)
                {
                    FillFieldValues(oFile, settings, clientContext);
                    oFile.ListItemAllFields.Update();
                    clientContext.ExecuteQuery();
                }
                clientContext.Load(oFile, item => item.ListItemAllFields);
                clientContext.ExecuteQuery();

                // Appending the new ID makes later FindFile calls with these settings take the
                // direct ID lookup.
                settings.FieldValues.Add(new FieldValue("ID", oFile.ListItemAllFields.Id.ToString(), null));

            }

            return true;
        }

        /// <summary>
        /// Downloads only the first match, writes it under the item's own leaf name and overwrites
        /// any local file of that name.
        /// </summary>
        public override bool DownloadFile(string localFolderPath, string targetFileName, ISettings genrealSettings, IFileProxySettings fileProxySettings, INetClient netClient)
        {
            SharePointLoginSettings loginSettings = genrealSettings as SharePointLoginSettings;
            SharePointFilesProxySettings settings = fileProxySettings as SharePointFilesProxySettings;
            ClientContext clientContext = CreateContext(loginSettings);
            using (_cacheContext ? null : clientContext)
            {

                // The name only matters when the settings hold no ID, since FindFile checks for an
                // ID first.
                if (string.IsNullOrEmpty(targetFileName))
                {
                    targetFileName = settings.FileName;
                }


                List<ListItem> items = FindFile(targetFileName, settings, clientContext);
                if (items.Count == 0)
                    return false;

                // i take the first one in eventual more files in sharepoint
                ListItem item = items[0];

             


                // FileRef is the item's server-relative path, which OpenBinaryDirect reads as a
                // stream.
                Microsoft.SharePoint.Client.FileInformation fileInfo = Microsoft.SharePoint.Client.File.OpenBinaryDirect(clientContext, item["FileRef"].ToString());

                using (fileInfo.Stream)
                using (var fileStream = System.IO.File.Create(Path.Combine(localFolderPath, item["FileLeafRef"].ToString())))
                {
                    fileInfo.Stream.CopyTo(fileStream);
                }

                return true;
            }
        }


        /// <summary>
        /// Deletes only the first matching item and returns false when nothing matches.
        /// </summary>
        public override bool DeleteFile(string targetFileName, ISettings genrealSettings, IFileProxySettings fileProxySettings, INetClient netClient)
        {
            SharePointLoginSettings loginSettings = genrealSettings as SharePointLoginSettings;
            SharePointFilesProxySettings settings = fileProxySettings as SharePointFilesProxySettings;
            ClientContext clientContext = CreateContext(loginSettings);
            using (_cacheContext ? null : clientContext)
            {

                List<ListItem> items = FindFile(targetFileName, settings, clientContext);
                if (items.Count == 0)
                    return false;


                // i take the first one in eventual more files in sharepoint
                ListItem item = items[0];
                item.DeleteObject();
                clientContext.ExecuteQuery();
                return true;
            }
        }

        /// <summary>
        /// Renames the first match through its "Name" field only when the names differ by ordinal
        /// comparison.
        /// </summary>
        public override bool ChangeFile(string targetFileName, ISettings genrealSettings, IFileProxySettings fileProxySettings, string newFileName, IFileProxySettings mewFileProxySettings, INetClient netClient)
        {

            SharePointLoginSettings loginSettings = genrealSettings as SharePointLoginSettings;
            SharePointFilesProxySettings oldSettings = fileProxySettings as SharePointFilesProxySettings;
            SharePointFilesProxySettings newSettings = mewFileProxySettings as SharePointFilesProxySettings;

            ClientContext clientContext = CreateContext(loginSettings);
            using (_cacheContext ? null : clientContext)
            {

                List<ListItem> items = FindFile(targetFileName, oldSettings, clientContext);

                if (items.Count == 0)
                    return false;

                ListItem item = items[0];

                if(targetFileName != newFileName)
                {
                    item["Name"] = newFileName;
                    item.Update();
                    clientContext.ExecuteQuery();
                }
  
                // This block runs when the old settings carry field values, yet it writes the new
                // settings' values to the file's list item.
                if (oldSettings.FieldValues.Count > 0)
                {
                   FillFieldValues(item.File, newSettings, clientContext);
                   item.File.ListItemAllFields.Update();
                   clientContext.ExecuteQuery();
                }

                return true;
            }
        }

        /// <summary>
        /// Turns each matching item into new settings holding the file name, the modified date and
        /// every non-blank field value as a string.
        /// </summary>
        public override IFileProxySettings[] FindFiles(string targetFileName, ISettings genrealSettings, IFileProxySettings fileProxySettings, INetClient netClient)
        { 
            List<IFileProxySettings> results = new List<IFileProxySettings>();

            SharePointLoginSettings loginSettings = genrealSettings as SharePointLoginSettings;
            SharePointFilesProxySettings settings = fileProxySettings as SharePointFilesProxySettings;
            ClientContext clientContext = CreateContext(loginSettings);
            using (_cacheContext ? null : clientContext)
            {

                if (string.IsNullOrEmpty(targetFileName))
                {
                    targetFileName = settings.FileName;
                }

                List<ListItem> files = FindFile(targetFileName, settings, clientContext);
      

                foreach(ListItem item in files)
                {
                    SharePointFilesProxySettings newSettings = new SharePointFilesProxySettings();
                    newSettings.ListName = settings.ListName;
                    newSettings.ListID = settings.ListID;
                    newSettings.FileName = item.FieldValues["FileLeafRef"].ToString();
                    // The cast throws if the item has no DateTime value in the modified column.
                    newSettings.ModifyDate = (DateTime)item.FieldValues[modifiedColumnName];
                    foreach(String key in item.FieldValues.Keys)
                    {
                        object val = item.FieldValues[key];
                        if (val != null && !String.IsNullOrWhiteSpace(val.ToString()))
                        {
                            if (val.GetType().Equals(typeof(DateTime)))
                            {
                                // DateTime values are shifted to local time before being turned
                                // into text.
                                val = ((DateTime)val).ToLocalTime();
                            }
                                newSettings.FieldValues.Add(new FieldValue() { FieldName = key, Value = val.ToString() });
                        }
                    }
                    
                    results.Add(newSettings);
                }
                
            }

            return results.ToArray();
        }

        /// <summary>
        /// Maps SharePoint field kinds to .NET type names: Integer, Number and Currency all become
        /// decimal, DateTime stays DateTime, and any other kind becomes String.
        /// </summary>
        private string GetFieldType(Microsoft.SharePoint.Client.Field field)
        {
            switch (field.FieldTypeKind)
            {
                case FieldType.DateTime: return typeof(DateTime).FullName;
                case FieldType.Integer: return typeof(decimal).FullName;
                case FieldType.Number: return typeof(decimal).FullName;
                case FieldType.Currency: return typeof(decimal).FullName;
                default: return typeof(String).FullName;
            }
        }



        /// <summary>
        /// Reads and writes the same flag that CreateContext and every using statement check.
        /// </summary>
        public override bool CacheConnection { get { return this._cacheContext; } set { this._cacheContext = value; } }
        #endregion The implementation
       

        
    }
}
