/*
 * Moves ISO 20022 XML files to and from an SFTP server using SSH.NET. Connect builds the
 * SftpClient from SFTPServerSettings, and those settings also map each document type to a server
 * folder, so both request methods depend on Connect. Uploads detect each file's type, change into
 * the matching folder and write the file under a prefixed name. Downloads list the folders of the
 * requested types, filter files by last-write date, download each one, unpack zips, and keep the
 * files whose parsed type matches the request. The file name carries the content ID out through
 * GetFileName and back in through FillFromName.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using ZALVILIX;
using LanviRa.BCLogger;
using Renci.SshNet;
using Renci.SshNet.Sftp;

namespace SelviRel
{
    public class SFTPServerManager : IBCManager
    {
        private SftpClient _client;

        private SFTPServerSettings _sftpSettings;

        /// <summary>
        /// Maps an exact zip-entry name to the encoding used to read it. Other entries use the
        /// StreamReader default, and the constructor registers only "Protokoll.txt" as UTF-7.
        /// </summary>
        private Dictionary<string, System.Text.Encoding> _knownEncodings = new Dictionary<string, Encoding>();

        public SFTPServerManager()
        {
            _knownEncodings.Add("Protokoll.txt", Encoding.UTF7);
        }
        
        /// <summary>
        /// Disposes any earlier client first, so calling Connect again replaces the old connection.
        /// KeyContent must be Base64 text of the private key file. A failed Connect call throws,
        /// and the result otherwise reports IsConnected.
        /// </summary>
        public IBCResult Connect(IBCServerSettings settings)
        {
            DisposeClient();
            _sftpSettings = settings as SFTPServerSettings;
            
            LogInfo("Trying to connect server: {0} , port: {1} ", _sftpSettings.ServerUrl, _sftpSettings.Port);
            
            if(_sftpSettings.UseKeyFile)
                _client = new SftpClient(_sftpSettings.ServerUrl, _sftpSettings.Port, _sftpSettings.UserName,
                        new PrivateKeyFile(new MemoryStream(Convert.FromBase64String(_sftpSettings.KeyContent)), _sftpSettings.KeyPassword));
            else _client = new SftpClient(_sftpSettings.ServerUrl, _sftpSettings.Port, _sftpSettings.UserName, _sftpSettings.Password);

            // Applies a one-minute limit to each SFTP operation.
            _client.OperationTimeout = TimeSpan.FromMinutes(1);
            
            _client.Connect();
            
            LogInfo("Connected: {0}", _client.IsConnected);

            return new BCResult() {CommandOK = _client.IsConnected};
        }

        /// <summary>
        /// Processes items in order. Parsing and the directory change sit outside the try, so their
        /// failures propagate as exceptions. An upload failure stops the loop and returns CommandOK
        /// false with the message in Details, leaving earlier uploads on the server.
        /// </summary>
        public IBCResponse SendFilesRequest(IBCRequest request)
        {
            var response = new BCResponse();

            foreach (var contentFile in request.RequestContent)
            {
                var manager = this.GetManager(contentFile.Content);
                var serverFolder = GetFolder(manager.GetType());
                LogInfo("Change dir to:{0}", serverFolder);
                _client.ChangeDirectory(serverFolder);

                // Uploads the text as UTF-8 bytes.
                using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(contentFile.Content)))
                {
                    try
                    {
                        var fileName = GetFileName(contentFile, manager.GetType());
                        LogInfo("Uploading File:{0}", fileName);
                        _client.UploadFile(ms, fileName);
                    }
                    catch (Exception e)
                    {
                        LogError("Filed to upload file\n" + e.Message);
                        response.CommandOK = false;
                        response.Details = e.Message;
                        return response;
                    }
                }
            }
            
            response.CommandOK = true;
            return response;
        }

        /// <summary>
        /// CommandOK is set to true only after every folder has been processed; any exception
        /// propagates instead of returning a response.
        /// </summary>
        public IBCResponse GetFilesRequest(IBCRequest request)
        {
            IBCResponse response = new BCResponse();
            response.CommandOK = false;
            
            // An empty Managers list means the folders of all five document types.
            var serverFolders = GetFolders(request.Managers.Count > 0 ? request.Managers : new List<Type>
            {
                typeof(camt_053_001Manager), typeof(camt_054_001Manager), typeof(pain_002_001Manager),
                typeof(pain_001_001Manager), typeof(pain_008_001Manager)
            });

            foreach (var serverFolder in serverFolders)
            {
                LogInfo("Get file list from directory: {0}", serverFolder);
                
                // Lists one level only, and subdirectories are skipped below.
                var fileList = _client.ListDirectory(serverFolder);
                
                LogInfo("{0} file(s) name(s) received", fileList.Count());
                
                foreach (var sftpFile in fileList)
                {
                    if (sftpFile.IsDirectory)
                    {
                        LogInfo("{0} is directory. Skipped", sftpFile.FullName);
                        continue;
                    }
                    
                    // DateTime.MinValue disables a bound. Only the date of LastWriteTime is
                    // compared, so with a DateUntil at midnight a file written at any time on that
                    // day is kept.
                    if(request.DateFrom != DateTime.MinValue && sftpFile.LastWriteTime.Date < request.DateFrom)
                    {
                        LogInfo("File {0} date is {1}, (not between {2}-{3}). Skipped", sftpFile.FullName, sftpFile.LastWriteTime.Date, request.DateFrom, request.DateUntil);
                        continue;
                    }
                    if(request.DateUntil != DateTime.MinValue && sftpFile.LastWriteTime.Date > request.DateUntil)
                    {
                        LogInfo("File {0} date is {1}, (not between {2}-{3}). Skipped", sftpFile.FullName, sftpFile.LastWriteTime.Date, request.DateFrom, request.DateUntil);
                        continue;
                    }

                    var newFiles = GetFiles(sftpFile.FullName, sftpFile.Name);

                    // Each downloaded file is parsed and unrecognised ones are dropped. A file is
                    // added once for every requested type it matches, so a list holding both a
                    // type and its base class adds it twice.
                    if (request.Managers.Count > 0)
                    {
                        foreach (var newFile in newFiles)
                        {
                            var manager = XmlDocumentManager.CreateXmlDocumentManger(newFile.Content);
                            if(manager == null)continue;
                            foreach (var requestManager in request.Managers)
                            {
                                if(manager.GetType().Equals(requestManager) || manager.GetType().IsSubclassOf(requestManager))
                                    response.ResponseContent.Add(newFile);
                            }
                        }
                    }
                    else
                    {
                        // Without a type filter, every file is returned, including non-XML zip
                        // entries.
                        response.ResponseContent.AddRange(newFiles);
                    }
                }
            }
            response.CommandOK = true;
            return response;
        }

        public IBCResult Disconnect()
        {
            if(_client != null && _client.IsConnected)_client.Disconnect();

            return new BCResult() {CommandOK = true};
        }

        public bool IsConnected => _client != null && _client.IsConnected;

        /// <summary>
        /// Removes duplicate folders, since several types can map to the same one; two blank
        /// subfolders both give "/" and it is listed once.
        /// </summary>
        private string[] GetFolders(List<Type> managers)
        {
            var folders = new List<string>();
            
            foreach (var manager in managers)
            {
                var folder = GetFolder(manager);
                if(!folders.Contains(folder))folders.Add(folder);
            }
            
            return folders.ToArray();
        }
        
        /// <summary>
        /// Accepts subclasses of each supported type. Leading slashes of the subfolder are trimmed
        /// before "/" is prepended, so "/in/camt" or "in/camt" gives "/in/camt", and a blank
        /// subfolder gives "/".
        /// </summary>
        private string GetFolder(Type manager)
        {
            var path = "/";
            string subFolder = null;
            
            if (manager.Equals(typeof(camt_053_001Manager)) || manager.IsSubclassOf(typeof(camt_053_001Manager)))
            {
                subFolder = _sftpSettings.Camt053SubFolder;
            }else if (manager.Equals(typeof(camt_054_001Manager)) || manager.IsSubclassOf(typeof(camt_054_001Manager)))
            {
                subFolder = _sftpSettings.Camt054SubFolder;
            }else if (manager.Equals(typeof(pain_002_001Manager)) || manager.IsSubclassOf(typeof(pain_002_001Manager)))
            {
                subFolder = _sftpSettings.Pain002SubFolder;
            }else if (manager.Equals(typeof(pain_001_001Manager)) || manager.IsSubclassOf(typeof(pain_001_001Manager)))
            {
                subFolder = _sftpSettings.Pain001SubFolder;
            }else if (manager.Equals(typeof(pain_008_001Manager)) || manager.IsSubclassOf(typeof(pain_008_001Manager)))
            {
                subFolder = _sftpSettings.Pain008SubFolder;
            }
            else throw new ArgumentException("Unsupported file format");
            
            if (!string.IsNullOrWhiteSpace(subFolder))
            {
                path += subFolder.TrimStart(new []{'/'});
            }
            
            return path;
        }

        /// <summary>
        /// pain.008 gets "CHDD_", but a pain_008_001_02_chsdd_02Manager type replaces that with
        /// "SEDD_". pain.001 gets "CHCT_", and other types get no prefix. Example: ID "42" and Name
        /// "a.xml" for pain.001 give "CHCT_42_a.xml".
        /// </summary>
        public string GetFileName(IBCContentFile contentFile, Type manager)
        {
            string prefix = string.Empty;
            if(manager.Equals(typeof(pain_008_001Manager)) || manager.IsSubclassOf(typeof(pain_008_001Manager)))
                prefix = "CHDD_";
            if(manager.Equals(typeof(pain_008_001_02_chsdd_02Manager)) || manager.IsSubclassOf(typeof(pain_008_001_02_chsdd_02Manager))) prefix = "SEDD_";
            else if(manager.Equals(typeof(pain_001_001Manager)) || manager.IsSubclassOf(typeof(pain_001_001Manager))) prefix = "CHCT_";
            return prefix + contentFile.ID + "_" + contentFile.Name;
        }

        /// <summary>
        /// If the name cannot be parsed, the whole file name becomes both ID and Name and false is
        /// returned.
        /// </summary>
        public bool FillFromName(string fileName, IBCContentFile contentFile)
        {
            if (ParseFileName(fileName, out string id, out string name))
            {
                contentFile.ID = id;
                contentFile.Name = name;
                return true;
            }
            else
            {
                contentFile.ID = fileName;
                contentFile.Name = fileName;
                return false;
            }
        }

        /// <summary>
        /// Only the "CHCT" prefix is recognised, so CHDD_ and SEDD_ names are not parsed back.
        /// Example: "CHCT_42_a_b.xml" gives ID "42", and removing 6 + 2 characters leaves the name
        /// "a_b.xml" with its underscores intact.
        /// </summary>
        private bool ParseFileName(string fileName, out string fileID, out string name)
        {
            fileID = fileName;
            name = fileName;
            string[] parts = fileName.Split(new[] {'_'});
            if (parts.Length >= 3 && parts[0] == "CHCT")
            {
                fileID = parts[1];
                name = fileName.Remove(0, 6 + parts[1].Length);
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Downloads the whole file into memory. A .zip (case-insensitive) yields one content file
        /// per entry, with the ID taken from the archive's own name and Name replaced by the entry
        /// name. Any other file is decoded as UTF-8 in full. Failures are logged and rethrown.
        /// </summary>
        private List<IBCContentFile> GetFiles(string filePath, string fileName)
        {
            List<IBCContentFile> files = new List<IBCContentFile>();
            using(var ms = new MemoryStream())
            {
                _client.DownloadFile(filePath, ms);

                if(filePath.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        LogInfo("Download zip file:{0}", filePath);
                        using (var archive = new ZipArchive(ms))
                        {
                            foreach (var entry in archive.Entries)
                            {
                                LogInfo("Extract entry:{0}", entry.Name);
                                bool isKnownEncoding = _knownEncodings.ContainsKey(entry.Name);
                                var newFile = new BCContentFile();
                                using (var sr = isKnownEncoding ? new StreamReader(entry.Open(), _knownEncodings[entry.Name]) : new StreamReader(entry.Open()))
                                {
                                    FillFromName(fileName, newFile);
                                    newFile.Name = entry.Name;
                                    newFile.Content = sr.ReadToEnd();
                                    files.Add(newFile);
                                }
                            }
                        }
                    }

                    catch (Exception e)
                    {
                        LogInfo("Failed to unzip:{0}\n{1}", filePath, e.Message);
                        throw e;
                    }
                }
                else
                {
                    LogInfo("Download file:{0}", filePath);
                    try
                    {
                        var newFile = new BCContentFile(); 
                        FillFromName(fileName, newFile);
                        newFile.Content = Encoding.UTF8.GetString(ms.ToArray());
                        files.Add(newFile);
                    }
                    catch (Exception e)
                    {
                        LogInfo("Failed to download:{0}/n", filePath, e.Message);
                        throw e;
                    }
                }
            }
            
            return files;
        }

        /// <summary>
        /// Does not clear the field, so a later Connect disposes this client again through the same
        /// path.
        /// </summary>
        private void DisposeClient()
        {
            if(_client ==  null)return;
            if (_client.IsConnected) _client.Disconnect();
            _client.Dispose();
        }
        
        
        private void LogInfo(string message, params object[] args)
        {
            Logger.LogInfo(message, args);
        }

        private void LogError(string message, params object[] args)
        {
            Logger.LogInfo(message, args);
        }

        public void Dispose()
        {
            DisposeClient();
        }
    }
}
