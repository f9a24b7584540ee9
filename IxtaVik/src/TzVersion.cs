using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace IxtaVik
{
	/// <summary>
	/// A version read leniently from a text (the first "n.n[.n[.n]]" in it, e.g. of a file name);
	/// 0.0 when the text has none. Compares by value.
	/// </summary>
	public class TzVersion : IComparable<TzVersion>
	{
		public static readonly TzVersion MinVersion = new TzVersion();

		public Version Value { get; private set; }

		public TzVersion()
		{
			Value = new Version(0, 0);
		}

		public TzVersion(string text)
		{
			Match match = Regex.Match(text ?? string.Empty, @"\d+(\.\d+){1,3}");
			Value = match.Success ? new Version(match.Value) : new Version(0, 0);
		}

		public int CompareTo(TzVersion other)
		{
			return other == null ? 1 : Value.CompareTo(other.Value);
		}

		public override bool Equals(object obj)
		{
			TzVersion other = obj as TzVersion;
			return other != null && Value.Equals(other.Value);
		}

		public override int GetHashCode()
		{
			return Value.GetHashCode();
		}

		public override string ToString()
		{
			return Value.ToString();
		}

		public static bool operator ==(TzVersion a, TzVersion b)
		{
			return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
		}

		public static bool operator !=(TzVersion a, TzVersion b)
		{
			return !(a == b);
		}

		public static bool operator <(TzVersion a, TzVersion b)
		{
			return Comparer(a, b) < 0;
		}

		public static bool operator >(TzVersion a, TzVersion b)
		{
			return Comparer(a, b) > 0;
		}

		public static bool operator <=(TzVersion a, TzVersion b)
		{
			return Comparer(a, b) <= 0;
		}

		public static bool operator >=(TzVersion a, TzVersion b)
		{
			return Comparer(a, b) >= 0;
		}

		public static explicit operator Version(TzVersion version)
		{
			return ReferenceEquals(version, null) ? null : version.Value;
		}

		private static int Comparer(TzVersion a, TzVersion b)
		{
			return ReferenceEquals(a, null) ? (ReferenceEquals(b, null) ? 0 : -1) : a.CompareTo(b);
		}
	}

	public static class TzVersionUtils
	{
		/// <summary>The file version of a program file (false when it has none).</summary>
		public static bool GetVersion(string path, out TzVersion version)
		{
			version = null;
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
				return false;
			string text = FileVersionInfo.GetVersionInfo(path).FileVersion;
			if (string.IsNullOrEmpty(text))
				return false;
			version = new TzVersion(text);
			return true;
		}
	}

	/// <summary>
	/// An XML file of the program (a localization, client or report template): its name and
	/// version as its LocLanguage/Info row says, else its file name.
	/// </summary>
	public class TzXMLFile
	{
		public string Name;
		public TzVersion version = new TzVersion();
		public string FilePath;

		internal static T Read<T>(string path, string infoTable) where T : TzXMLFile, new()
		{
			T file = new T { FilePath = path, Name = Path.GetFileNameWithoutExtension(path) };
			try
			{
				using (DataSet ds = new DataSet())
				{
					ds.ReadXml(path, XmlReadMode.Auto);
					DataTable info = ds.Tables[infoTable];
					if (info != null && info.Rows.Count > 0)
					{
						if (info.Columns.Contains("name"))
							file.Name = Convert.ToString(info.Rows[0]["name"]).Trim();
						if (info.Columns.Contains("version"))
							file.version = new TzVersion(Convert.ToString(info.Rows[0]["version"]));
					}
				}
			}
			catch (Exception ex)
			{
				TzTypesSettings.LogException("TzXMLFile.Read", ex);
			}
			return file;
		}

		internal static List<T> ReadFolder<T>(string folder, string infoTable) where T : TzXMLFile, new()
		{
			List<T> files = new List<T>();
			if (Directory.Exists(folder))
				foreach (string path in Directory.GetFiles(folder, "*.xml"))
					files.Add(Read<T>(path, infoTable));
			return files;
		}
	}

	public class TzLocalizationFile : TzXMLFile
	{
	}

	/// <summary>The localizations shipped with the program (folder "Localization").</summary>
	public class TzLocalizationFiles
	{
		public List<TzXMLFile> Files = TzXMLFile.ReadFolder<TzLocalizationFile>(Path.Combine(TzTypesSettings.AppPath, "Localization"), "LocLanguage").ConvertAll(f => (TzXMLFile)f);
	}

	/// <summary>The client templates (TzTypesSettings.TemaplateClientPath).</summary>
	public class TzClientFiles
	{
		public List<TzXMLFile> Files = TzXMLFile.ReadFolder<TzXMLFile>(TzTypesSettings.TemaplateClientPath, "Info");
	}

	/// <summary>The report templates shipped with the program (folder "Reports").</summary>
	public class TzReportFiles
	{
		public List<TzXMLFile> Files = TzXMLFile.ReadFolder<TzXMLFile>(Path.Combine(TzTypesSettings.AppPath, "Reports"), "Info");
	}
}
