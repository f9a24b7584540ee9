/*
 * Declares the contract for a storage backend: upload, download, delete, find, re-index and list
 * file settings. Each operation takes a general settings object and a per-file settings object,
 * which the backend casts to its own types, and a CacheConnection switch sits beside them. Dispose
 * runs the OnDispose hook.
 */
using System;
using System.Collections.Generic;
using IxtaVik;

namespace RenvaVex
{
    public abstract class FilesProxy : IDisposable
    {    
        /// <summary>
        /// DocuwareFilesProxy uses this switch to decide whether its connection is reused across
        /// calls.
        /// </summary>
        public abstract bool CacheConnection { get; set; }

        public abstract bool UploadFile(string localFilePath, string targetFileName, bool withReplace, ISettings genrealSettings, IFileProxySettings fileProxySettings, INetClient netClient);
        public abstract bool DownloadFile(string localFolderPath, string targetFileName, ISettings genrealSettings, IFileProxySettings fileProxySettings, INetClient netClient);
        public abstract bool DeleteFile(string targetFileName, ISettings genrealSettings, IFileProxySettings fileProxySettings, INetClient netClient);

        public abstract IFileProxySettings[] FindFiles(string targetFileName, ISettings genrealSettings, IFileProxySettings fileProxySettings, INetClient netClient);

        public abstract bool ChangeFile(string targetFileName, ISettings genrealSettings, IFileProxySettings fileProxySettings, string newFileName, IFileProxySettings newFileProxySettings, INetClient netClient);

        public abstract List<IFileProxySettings> GetFileSettings(ISettings genrealSettings, List<IFileProxySettings> cachedSettings);

        /// <summary>
        /// There is no finalizer, so the OnDispose cleanup of a subclass runs only when Dispose is
        /// called explicitly.
        /// </summary>
        public void Dispose()
        {
            this.OnDispose();
        }

        protected virtual void OnDispose()
        {
        }
    }
}
