namespace IxtaVik
{
	using System;
	using System.ComponentModel;
	using System.IO;
	using System.Linq;
	using System.Threading;

	/// <summary>
	/// Finds the versions a file provider offers (one folder per version, named by it) and
	/// downloads a version's setup file, reporting the copy progress.
	/// </summary>
	public class UpdateManager
	{
		private readonly IFileProvider _provider;

		public UpdateManager(IFileProvider provider)
		{
			_provider = provider;
		}

		/// <summary>The highest version on the provider, null when it has none.</summary>
		public Version GetLastVersion()
		{
			return GetVersions().OrderByDescending(v => v).FirstOrDefault();
		}

		/// <summary>The version when the provider has it, otherwise null.</summary>
		public Version GetSpecificVersion(Version version)
		{
			return GetVersions().FirstOrDefault(v => v == version);
		}

		/// <summary>
		/// Copies the setup of the version (the file named as targetPath in its folder) to
		/// targetPath; handler gets the progress on the invoker's thread.
		/// </summary>
		public void SaveVersion(Version version, string targetPath, ISynchronizeInvoke invoker, Action<string, int> handler)
		{
			string fileName = Path.GetFileName(targetPath);
			string source = _provider.CombinePath(version.ToString(), fileName);
			Connect();
			try
			{
				Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(targetPath)));
				using (Timer timer = new Timer(x => Report(invoker, handler, fileName, _provider.CopyStatus), null, 200, 200))
					_provider.CopyFile(source, targetPath);
				Report(invoker, handler, fileName, 100);
			}
			finally
			{
				_provider.Disconnect();
			}
		}

		public void Cancel()
		{
			_provider.Cancel();
		}

		private Version[] GetVersions()
		{
			Connect();
			try
			{
				Version version;
				return _provider.GetFolders().Select(f => Path.GetFileName(f.TrimEnd('/', '\\')))
					.Where(name => Version.TryParse(name, out version)).Select(Version.Parse).ToArray();
			}
			finally
			{
				_provider.Disconnect();
			}
		}

		private void Connect()
		{
			string message;
			if (!_provider.Connect(out message))
				throw new Exception(message);
		}

		private static void Report(ISynchronizeInvoke invoker, Action<string, int> handler, string fileName, int percent)
		{
			if (handler == null)
				return;
			if (invoker != null && invoker.InvokeRequired)
				invoker.BeginInvoke(handler, new object[] { fileName, percent });
			else
				handler(fileName, percent);
		}
	}
}
