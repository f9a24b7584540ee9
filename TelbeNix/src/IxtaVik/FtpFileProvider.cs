namespace IxtaVik
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Net;

	/// <summary>
	/// Files of an FTP server below a root folder.
	/// </summary>
	public class FtpFileProvider : IFileProvider
	{
		private readonly NetworkCredential _credential;
		private readonly string _root;
		private volatile bool _cancel;

		public FtpFileProvider(string login, string password, string server, string rootFolder)
		{
			_credential = new NetworkCredential(login, password);
			_root = "ftp://" + server.TrimEnd('/') + "/" + (rootFolder ?? string.Empty).Trim('/');
		}

		public int CopyStatus { get; private set; }

		public string CombinePath(string path1, string path2)
		{
			return (path1 ?? string.Empty).TrimEnd('/') + "/" + (path2 ?? string.Empty).TrimStart('/');
		}

		public string[] GetFolders()
		{
			List<string> folders = new List<string>();
			using (StreamReader reader = new StreamReader(Request(string.Empty, WebRequestMethods.Ftp.ListDirectory).GetResponseStream()))
			{
				string line;
				while ((line = reader.ReadLine()) != null)
					if (line.Trim().Length > 0)
						folders.Add(line.Trim());
			}
			return folders.ToArray();
		}

		public void CopyFile(string pathFrom, string pathTo)
		{
			_cancel = false;
			CopyStatus = 0;
			long size = Request(pathFrom, WebRequestMethods.Ftp.GetFileSize).ContentLength;
			using (Stream source = Request(pathFrom, WebRequestMethods.Ftp.DownloadFile).GetResponseStream())
			using (FileStream target = File.Create(pathTo))
			{
				byte[] buffer = new byte[65536];
				long done = 0;
				int read;
				while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
				{
					if (_cancel)
						throw new OperationCanceledException();
					target.Write(buffer, 0, read);
					done += read;
					if (size > 0)
						CopyStatus = (int)(done * 100 / size);
				}
			}
			CopyStatus = 100;
		}

		public void Cancel()
		{
			_cancel = true;
		}

		public bool Connect(out string message)
		{
			message = null;
			try
			{
				Request(string.Empty, WebRequestMethods.Ftp.PrintWorkingDirectory).Close();
				return true;
			}
			catch (WebException ex)
			{
				message = ex.Message;
				return false;
			}
		}

		public void Disconnect()
		{
		}

		private FtpWebResponse Request(string path, string method)
		{
			FtpWebRequest request = (FtpWebRequest)WebRequest.Create(CombinePath(_root, path));
			request.Credentials = _credential;
			request.Method = method;
			return (FtpWebResponse)request.GetResponse();
		}
	}
}
