using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;

namespace IxtaVik
{
	/// <summary>
	/// File, zip, hash and version helpers shared by the server and the clients.
	/// </summary>
	public static partial class TzUtils
	{
		/// <summary>
		/// The file version of the shared library (the product version).
		/// </summary>
		public static string GetFileVersion()
		{
			string version = FileVersionInfo.GetVersionInfo(typeof(TzUtils).Assembly.Location).FileVersion;
			return string.IsNullOrEmpty(version) ? GetAssemblyVersion() : version;
		}

		public static string GetAssemblyVersion()
		{
			return typeof(TzUtils).Assembly.GetName().Version.ToString();
		}

		/// <summary>
		/// Deletes a file if it exists; returns false when it could not be deleted (throws instead when throwException).
		/// </summary>
		public static bool DeleteFile(string path, bool throwException = true)
		{
			try
			{
				if (!string.IsNullOrEmpty(path) && File.Exists(path))
				{
					File.SetAttributes(path, FileAttributes.Normal);
					File.Delete(path);
				}
				return true;
			}
			catch
			{
				if (throwException)
					throw;
				return false;
			}
		}

		/// <summary>
		/// Deletes files and folders, ignoring the ones that can not be deleted.
		/// </summary>
		public static void DeleteFiles(string[] paths)
		{
			foreach (string path in paths)
			{
				if (Directory.Exists(path))
				{
					try { Directory.Delete(path, true); }
					catch { }
				}
				else
					DeleteFile(path, false);
			}
		}

		public static void CopyFile(string source, string destination)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(destination)));
			File.Copy(source, destination, true);
		}

		/// <summary>The "Everyone" account in the system's language.</summary>
		public static NTAccount GetEveryoneAccount()
		{
			return (NTAccount)new SecurityIdentifier(WellKnownSidType.WorldSid, null).Translate(typeof(NTAccount));
		}

		/// <summary>Adds an access rule to a file or folder.</summary>
		public static void AddFileSecurity(string path, FileSystemAccessRule rule)
		{
			if (Directory.Exists(path))
			{
				DirectorySecurity security = Directory.GetAccessControl(path);
				security.AddAccessRule(rule);
				Directory.SetAccessControl(path, security);
			}
			else
			{
				FileSecurity security = File.GetAccessControl(path);
				security.AddAccessRule(rule);
				File.SetAccessControl(path, security);
			}
		}

		/// <summary>A file size as text (bytes, KB, MB or GB).</summary>
		public static string GetStringFileSize(long size)
		{
			string[] units = { "bytes", "KB", "MB", "GB", "TB" };
			double value = size;
			int unit = 0;
			while (value >= 1024 && unit < units.Length - 1)
			{
				value /= 1024;
				unit++;
			}
			return unit == 0 ? string.Format("{0} {1}", size, units[0]) : string.Format("{0:0.##} {1}", value, units[unit]);
		}

		/// <summary>Shows why the licence library refused a request.</summary>
		public static void ShowLicenseErrorMessage(TzLicenseProxyManager manager, System.Windows.Forms.IWin32Window owner)
		{
			System.Windows.Forms.MessageBox.Show(owner, manager.LastError ?? string.Empty, TzLocalization.CreateText(520040, "Warning"),
				System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
		}

		public static bool ExistMutex(string name)
		{
			Mutex mutex;
			if (Mutex.TryOpenExisting(name, out mutex))
			{
				mutex.Dispose();
				return true;
			}
			return false;
		}

		public static byte[] generateSalt()
		{
			byte[] salt = new byte[32];
			using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
				rng.GetBytes(salt);
			return salt;
		}

		/// <summary>
		/// SHA-256 of the text (UTF-8) followed by the salt, as lower-case hex.
		/// </summary>
		public static string getHashSHA256(string text, byte[] salt)
		{
			byte[] data = Encoding.UTF8.GetBytes(text ?? string.Empty);
			byte[] all = new byte[data.Length + (salt == null ? 0 : salt.Length)];
			data.CopyTo(all, 0);
			if (salt != null)
				salt.CopyTo(all, data.Length);
			using (SHA256 sha = SHA256.Create())
			{
				StringBuilder sb = new StringBuilder();
				foreach (byte b in sha.ComputeHash(all))
					sb.Append(b.ToString("x2"));
				return sb.ToString();
			}
		}

		/// <summary>
		/// Joins strings into one text ("|" separated, "|" and "\" escaped with "\").
		/// </summary>
		public static string SerializeStrings(string[] values)
		{
			if (values == null)
				return string.Empty;
			string[] escaped = new string[values.Length];
			for (int i = 0; i < values.Length; i++)
				escaped[i] = (values[i] ?? string.Empty).Replace("\\", "\\\\").Replace("|", "\\|");
			return string.Join("|", escaped);
		}

		public static string[] DeserializeStrings(string text)
		{
			List<string> result = new List<string>();
			if (string.IsNullOrEmpty(text))
				return result.ToArray();
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < text.Length; i++)
			{
				if (text[i] == '\\' && i + 1 < text.Length)
					sb.Append(text[++i]);
				else if (text[i] == '|')
				{
					result.Add(sb.ToString());
					sb.Length = 0;
				}
				else
					sb.Append(text[i]);
			}
			result.Add(sb.ToString());
			return result.ToArray();
		}

		/// <summary>
		/// Compresses a text (UTF-8) into a zip holding one entry.
		/// </summary>
		public static byte[] Zip(string text)
		{
			return ZipWithNames(TzTypesSettings.CompressionLevel, new Dictionary<string, byte[]> { { "data", Encoding.UTF8.GetBytes(text ?? string.Empty) } });
		}

		/// <summary>
		/// The text of the first entry of a zip made by Zip; with isZipped false the bytes are plain UTF-8.
		/// </summary>
		public static string UnZip(byte[] data, bool isZipped)
		{
			if (data == null || data.Length == 0)
				return string.Empty;
			if (!isZipped)
				return Encoding.UTF8.GetString(data);
			foreach (byte[] entry in UnZipWithNames(TzTypesSettings.CompressionLevel, data).Values)
				return Encoding.UTF8.GetString(entry);
			return string.Empty;
		}

		public static byte[] ZipWithNames(int level, IDictionary<string, byte[]> entries)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				using (ZipOutputStream zip = new ZipOutputStream(ms))
				{
					zip.SetLevel(level);
					foreach (KeyValuePair<string, byte[]> entry in entries)
					{
						zip.PutNextEntry(new ZipEntry(entry.Key) { DateTime = DateTime.Now, Size = entry.Value.Length });
						zip.Write(entry.Value, 0, entry.Value.Length);
						zip.CloseEntry();
					}
				}
				return ms.ToArray();
			}
		}

		public static IDictionary<string, byte[]> UnZipWithNames(int level, byte[] data)
		{
			Dictionary<string, byte[]> result = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
			if (data == null || data.Length == 0)
				return result;
			using (ZipInputStream zip = new ZipInputStream(new MemoryStream(data)))
			{
				ZipEntry entry;
				while ((entry = zip.GetNextEntry()) != null)
				{
					if (!entry.IsFile)
						continue;
					using (MemoryStream ms = new MemoryStream())
					{
						zip.CopyTo(ms);
						result[entry.Name] = ms.ToArray();
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Zips files and folders (folders with their content) into zipPath, or into an open zip
		/// stream, under folderInZip; deleteSource deletes them afterwards.
		/// </summary>
		public static void ZipAll(int level, string[] paths, string zipPath, string folderInZip = null, ZipOutputStream stream = null, bool deleteSource = false)
		{
			ZipOutputStream zip = stream ?? new ZipOutputStream(File.Create(zipPath));
			try
			{
				zip.SetLevel(level);
				foreach (string path in paths)
				{
					string name = Path.GetFileName(path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
					string entryBase = string.IsNullOrEmpty(folderInZip) ? name : folderInZip + "/" + name;
					if (Directory.Exists(path))
					{
						foreach (string file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
							AddZipEntry(zip, file, entryBase + "/" + file.Substring(path.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).Replace('\\', '/'));
					}
					else
						AddZipEntry(zip, path, entryBase);
				}
			}
			finally
			{
				if (stream == null)
					zip.Dispose();
			}
			if (deleteSource)
				DeleteFiles(paths);
		}

		private static void AddZipEntry(ZipOutputStream zip, string file, string entryName)
		{
			FileInfo fi = new FileInfo(file);
			zip.PutNextEntry(new ZipEntry(entryName) { DateTime = fi.LastWriteTime, Size = fi.Length });
			using (FileStream fs = fi.OpenRead())
				fs.CopyTo(zip);
			zip.CloseEntry();
		}

		public static void ZipFile(int level, string filePath, string zipPath)
		{
			ZipAll(level, new string[] { filePath }, zipPath);
		}

		/// <summary>
		/// Zips a file into zipPath (default: the file's path with ".zip"); returns the zip's path.
		/// </summary>
		public static string ZipFile(string filePath, string zipPath = null)
		{
			if (string.IsNullOrEmpty(zipPath))
				zipPath = filePath + ".zip";
			else if (!zipPath.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
				zipPath += ".zip";
			ZipAll(TzTypesSettings.CompressionLevel, new string[] { filePath }, zipPath);
			return zipPath;
		}

		/// <summary>
		/// Extracts every entry of a zip into a folder.
		/// </summary>
		public static void UnZipAll(string zipPath, string folder)
		{
			new FastZip().ExtractZip(zipPath, folder, null);
		}

		/// <summary>
		/// Extracts the first file of a zip into a folder (default: the zip's folder) and returns
		/// its path; deleteZip deletes the zip afterwards.
		/// </summary>
		public static string UnZipFile(string zipPath, string folder, bool deleteZip)
		{
			if (string.IsNullOrEmpty(folder))
				folder = Path.GetDirectoryName(Path.GetFullPath(zipPath));
			string result = null;
			using (ZipInputStream zip = new ZipInputStream(File.OpenRead(zipPath)))
			{
				ZipEntry entry;
				while ((entry = zip.GetNextEntry()) != null)
				{
					if (!entry.IsFile)
						continue;
					result = Path.Combine(folder, Path.GetFileName(entry.Name));
					Directory.CreateDirectory(folder);
					using (FileStream fs = File.Create(result))
						zip.CopyTo(fs);
					break;
				}
			}
			if (deleteZip)
				DeleteFile(zipPath, false);
			return result;
		}
	}
}
