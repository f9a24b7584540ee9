using System;
using System.IO;
using System.Net;

namespace IxtaVik
{
	/// <summary>The progress of a file being downloaded or parsed.</summary>
	public class TzFileProcessEventArg : EventArgs
	{
		public TzFileProcessEventArg(string fileName, int percent)
		{
			FileName = fileName;
			Percent = percent;
		}

		public string FileName { get; private set; }
		public int Percent { get; private set; }
	}

	public delegate void TzFileProcessEventHandler(TzFileProcessEventArg e);

	/// <summary>
	/// Fetches a source file (bank file, exchange rates) to a local path, telling its progress.
	/// </summary>
	public abstract class TzFileDownloader
	{
		private const int BufferSize = 64 * 1024;

		public event TzFileProcessEventHandler OnFileDownload;

		/// <summary>True when the source was copied to the target; failures are logged.</summary>
		public bool Download(string sourcePath, string targetPath)
		{
			try
			{
				long length;
				using (Stream source = Open(sourcePath, out length))
				using (Stream target = File.Create(targetPath))
				{
					byte[] buffer = new byte[BufferSize];
					long done = 0;
					int read;
					while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
					{
						target.Write(buffer, 0, read);
						done += read;
						if (OnFileDownload != null)
							OnFileDownload(new TzFileProcessEventArg(sourcePath, length > 0 ? (int)(done * 100 / length) : 0));
					}
				}
				if (OnFileDownload != null)
					OnFileDownload(new TzFileProcessEventArg(sourcePath, 100));
				return true;
			}
			catch (Exception ex)
			{
				TzTypesSettings.LogException(GetType().Name + ".Download " + sourcePath, ex);
				return false;
			}
		}

		/// <summary>The source as a stream and its length (0 when unknown).</summary>
		protected abstract Stream Open(string sourcePath, out long length);
	}

	/// <summary>Copies a file of the file system (or a network share).</summary>
	public class TzLocalFileDownloader : TzFileDownloader
	{
		protected override Stream Open(string sourcePath, out long length)
		{
			length = new FileInfo(sourcePath).Length;
			return File.OpenRead(sourcePath);
		}
	}

	/// <summary>Downloads a URL (http, https, ftp).</summary>
	public class TzHttpWebFileDownloader : TzFileDownloader
	{
		protected override Stream Open(string sourcePath, out long length)
		{
			WebResponse response = WebRequest.Create(sourcePath).GetResponse();
			length = response.ContentLength;
			// Closing the response stream releases the response.
			return response.GetResponseStream();
		}
	}
}
