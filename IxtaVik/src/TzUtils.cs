using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows.Forms;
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

		/// <summary>
		/// Adds an access rule to a file or folder. Windows only: Mono has no file ACLs, so away from
		/// Windows the file keeps its own permissions.
		/// </summary>
		public static void AddFileSecurity(string path, FileSystemAccessRule rule)
		{
			if (Environment.OSVersion.Platform != PlatformID.Win32NT)
				return;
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

		/// <summary>A pass key as stored: its SHA-256 (with the salt's UTF-8 bytes when given).</summary>
		public static string EncodePassKey(string passKey, string salt = null)
		{
			return getHashSHA256(passKey, salt == null ? null : Encoding.UTF8.GetBytes(salt));
		}

		/// <summary>Decrypts a text (UTF-8) with the RSA key given as XML.</summary>
		public static string RSADecryptString(byte[] data, string rsaKeyXml)
		{
			using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
			{
				rsa.FromXmlString(rsaKeyXml);
				return Encoding.UTF8.GetString(rsa.Decrypt(data, false));
			}
		}

		/// <summary>
		/// 0 when the client's version is the server's (major, minor and build); -1 when the client
		/// is older, 1 when it is newer.
		/// </summary>
		public static int VersionCompatible(string clientVersion, string serverVersion)
		{
			Version client = new TzVersion(clientVersion).Value;
			Version server = new TzVersion(serverVersion).Value;
			return new Version(client.Major, client.Minor, Math.Max(client.Build, 0)).CompareTo(new Version(server.Major, server.Minor, Math.Max(server.Build, 0)));
		}

		/// <summary>Command line arguments "key=value" (leading "-" or "/" dropped) by key, ignoring case.</summary>
		public static Dictionary<string, string> GetArguments(IEnumerable<string> args)
		{
			Dictionary<string, string> result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (string arg in args)
			{
				string item = arg.TrimStart('-', '/');
				int pos = item.IndexOf('=');
				result[pos < 0 ? item : item.Substring(0, pos)] = pos < 0 ? string.Empty : item.Substring(pos + 1).Trim('"');
			}
			return result;
		}

		/// <summary>
		/// A period limited to the fiscal years (each [from, until]): an unset or earlier start
		/// becomes the first year's start, an unset or later end the last year's end.
		/// </summary>
		public static void GetCorrectedDates(List<DateTime[]> periods, DateTime from, DateTime until, out DateTime correctedFrom, out DateTime correctedUntil)
		{
			correctedFrom = from;
			correctedUntil = until;
			if (periods == null || periods.Count == 0)
				return;
			DateTime first = periods.Min(p => p[0]);
			DateTime last = periods.Max(p => p[1]);
			if (from == DateTime.MinValue || from < first)
				correctedFrom = first;
			if (until == DateTime.MinValue || until > last)
				correctedUntil = last;
		}

		/// <summary>Moves every date of a DataSet by some years (for test data).</summary>
		public static void IncreaseDataSetDateYear(DataSet ds, int years)
		{
			foreach (DataTable table in ds.Tables)
				foreach (DataColumn column in table.Columns)
					if (column.DataType == typeof(DateTime) && !column.ReadOnly)
						foreach (DataRow row in table.Rows)
							if (row.RowState != DataRowState.Deleted && !row.IsNull(column))
								row[column] = ((DateTime)row[column]).AddYears(years);
		}

		/// <summary>Gives the rows' empty cells their column's default value (as a new row would get it).</summary>
		public static void SetDefaultValues(DataTable table)
		{
			foreach (DataColumn column in table.Columns)
				if (column.DefaultValue != DBNull.Value && !column.ReadOnly)
					foreach (DataRow row in table.Rows)
						if (row.RowState != DataRowState.Deleted && row.IsNull(column))
							row[column] = column.DefaultValue;
		}

		/// <summary>A grey copy of an image (for inactive items).</summary>
		public static Bitmap MakeGrayscale(Image image)
		{
			Bitmap result = new Bitmap(image.Width, image.Height);
			using (Graphics g = Graphics.FromImage(result))
			using (ImageAttributes attributes = new ImageAttributes())
			{
				attributes.SetColorMatrix(new ColorMatrix(new float[][]
				{
					new float[] { .3f, .3f, .3f, 0, 0 },
					new float[] { .59f, .59f, .59f, 0, 0 },
					new float[] { .11f, .11f, .11f, 0, 0 },
					new float[] { 0, 0, 0, 1, 0 },
					new float[] { 0, 0, 0, 0, 1 }
				}));
				g.DrawImage(image, new Rectangle(0, 0, image.Width, image.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
			}
			return result;
		}

		public static void ShowErrorMessage(IWin32Window owner, TzLocTextEnum caption, string message)
		{
			MessageBox.Show(owner, message, TzLocalization.GetEnumText(caption), MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}

		/// <summary>Shows the messages a query's answer carries (table "Message", column "msg").</summary>
		public static void ShowErrorMessage(IWin32Window owner, TzLocTextEnum caption, DataSet ds)
		{
			DataTable table = ds == null ? null : ds.Tables["Message"];
			string message = table == null || !table.Columns.Contains("msg") ? string.Empty
				: string.Join(Environment.NewLine, table.Rows.Cast<DataRow>().Select(r => Convert.ToString(r["msg"])));
			ShowErrorMessage(owner, caption, message);
		}

		public static void SetClipboardText(string text)
		{
			Clipboard.SetText(text ?? string.Empty);
		}

		public static void SetForegroundWindow(Form form)
		{
			if (form.WindowState == FormWindowState.Minimized)
				form.WindowState = FormWindowState.Normal;
			form.Activate();
			form.BringToFront();
		}

		/// <summary>Deletes this process's temporary files (all users' of the product with all).</summary>
		public static void ClearTemp(bool all)
		{
			DeleteFiles(new string[] { all ? TzTypesSettings.GetTempRoot(false) : TzTypesSettings.GetTempDirectory(false) });
		}

		public static void ClearMemory()
		{
			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.Collect();
		}

		/// <summary>Shows why the licence library refused a request.</summary>
		public static void ShowLicenseErrorMessage(TzLicenseProxyManager manager, IWin32Window owner)
		{
			MessageBox.Show(owner, manager.LastError ?? string.Empty, TzLocalization.CreateText(520040, "Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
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
