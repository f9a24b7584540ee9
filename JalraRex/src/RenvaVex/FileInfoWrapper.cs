/*
 * Adapts a FileInfo to the upload interface of the server client. The content type comes from the
 * file extension, and the name, length and write time come from the file itself.
 */
using System;
using System.IO;
using DocuWare.Services.Http.Client;
using DocuWare.Platform.ServerClient;

namespace RenvaVex
{
    internal class FileInfoWrapper : IFileUploadInfo
    {
        private FileInfo fileInfo;

        public string ContentType => ContentTypeMapping.Default.GetContentTypeFromFileExtension(this.fileInfo.Extension);

        public string Name => this.fileInfo.Name;

        public long Length => this.fileInfo.Length;

        public DateTime LastWriteTimeUtc => this.fileInfo.LastWriteTimeUtc;

        private FileInfoWrapper(FileInfo fileInfo)
        {
            this.fileInfo = fileInfo;
        }

        /// <summary>
        /// The implicit conversion and Create do the same thing: both wrap the given FileInfo
        /// without checking it.
        /// </summary>
        public static implicit operator FileInfoWrapper(FileInfo fileInfo)
        {
            return new FileInfoWrapper(fileInfo);
        }

        public static FileInfoWrapper Create(FileInfo fileInfo)
        {
            return new FileInfoWrapper(fileInfo);
        }

        /// <summary>
        /// Each call opens a new read-only stream that the caller must dispose. FileShare.ReadWrite
        /// lets other handles keep the file open for writing while it is read.
        /// </summary>
        public Stream CreateStream()
        {
            return this.fileInfo.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }
    }
}
