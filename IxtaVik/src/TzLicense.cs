using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using ObbenixLicenseLib;

namespace IxtaVik
{
	public interface ITzLicenseItem
	{
		bool Licensed { get; }
	}

	public interface ITzServerLicenseItem : ITzLicenseItem
	{
		int RestrictionCount { get; }
	}

	/// <summary>
	/// One licensed feature or restriction of a licence.
	/// </summary>
	public class TzLicenseItemBase : ITzServerLicenseItem
	{
		public TzLicenseItemType ItemType { get; internal set; }
		public bool Licensed { get; internal set; }
		/// <summary>How many (users, clients ...) the licence allows.</summary>
		public int RestrictionCount { get; internal set; }
	}

	/// <summary>The web users a licence allows (packages of users).</summary>
	public class TzWebUserPackage : TzLicenseItemBase
	{
		public int TotalWebUserCount { get { return RestrictionCount; } }
	}

	/// <summary>The API users a licence allows, one by one.</summary>
	public class TzApiUser : TzLicenseItemBase
	{
	}

	public class TzUserAccountLicenseItem : TzLicenseItemBase
	{
		/// <summary>The user licence is of the small edition.</summary>
		public bool IsTopalino { get; internal set; }

		/// <summary>The active desktop users of the licence group (rows of UserAccount).</summary>
		public int GetCount(string groupName, List<TzDataRow> users)
		{
			return Count(groupName, users, TzUserAccountFilter.isObbenixUser, null);
		}

		public int GetWebUsersCount(string groupName, List<TzDataRow> users)
		{
			return Count(groupName, users, TzUserAccountFilter.isWebUser, null);
		}

		/// <summary>API users that are no desktop users (those count as desktop users only).</summary>
		public int GetApiUsersCount(string groupName, List<TzDataRow> users)
		{
			return Count(groupName, users, TzUserAccountFilter.isAPIUser, TzUserAccountFilter.isObbenixUser);
		}

		private static int Count(string groupName, List<TzDataRow> users, Enum flag, Enum notFlag)
		{
			return users.Select(r => r.Row).Count(row => IsSet(row, flag) && (notFlag == null || !IsSet(row, notFlag)) && !IsSet(row, TzUserAccountFilter.isInactive)
				&& string.Equals(Convert.ToString(Value(row, TzUserAccountFilter.licenseName)), groupName, StringComparison.OrdinalIgnoreCase));
		}

		private static object Value(DataRow row, Enum field)
		{
			string name = TzField.Get(field).Name;
			return row.Table.Columns.Contains(name) && !row.IsNull(name) ? row[name] : null;
		}

		private static bool IsSet(DataRow row, Enum field)
		{
			object value = Value(row, field);
			return value != null && Convert.ToBoolean(value);
		}
	}

	/// <summary>
	/// A licence: the document in its file, accepted only when the licence library validates it.
	/// Without a validated document nothing is licensed (demo).
	/// </summary>
	public class TzLicenseInstance
	{
		private readonly Dictionary<TzLicenseItemType, TzLicenseItemBase> items = new Dictionary<TzLicenseItemType, TzLicenseItemBase>();
		protected string validated;

		public string FileName { get; private set; }
		public string LicenseXML { get; protected set; }
		public string GroupName { get; protected set; }
		public string LicenseCode { get; protected set; }
		public string Company { get; protected set; }
		public DateTime LicenseDate { get; protected set; }
		public DateTime ExpirationDate { get; protected set; }

		public TzLicenseInstance(bool isServer, string fileName)
		{
			FileName = fileName;
			GroupName = string.IsNullOrEmpty(fileName) ? string.Empty : Path.GetFileNameWithoutExtension(fileName);
			// Without a licence file: a licence document that holds no licence (its callers read it as XML).
			LicenseXML = !string.IsNullOrEmpty(fileName) && File.Exists(fileName) ? File.ReadAllText(fileName) : "<license />";
			validated = LicenseService.Validate(LicenseXML, NativeInstallCode);
		}

		/// <summary>The licence items; an item the licence does not grant is not licensed.</summary>
		public IDictionary<TzLicenseItemType, TzLicenseItemBase> AllLicenseItems
		{
			get
			{
				foreach (TzLicenseItemType type in TzAttributProvider.GetEnums(typeof(TzLicenseItemType)))
					if (!items.ContainsKey(type))
						items[type] = type == TzLicenseItemType.AllowedUserAccounts || type == TzLicenseItemType.LIC_CLIENT || type == TzLicenseItemType.ObbenixUser
							? new TzUserAccountLicenseItem { ItemType = type }
							: type == TzLicenseItemType.WebUserPackage ? new TzWebUserPackage { ItemType = type }
							: type == TzLicenseItemType.ApiUser ? new TzApiUser { ItemType = type }
							: new TzLicenseItemBase { ItemType = type };
				return items;
			}
		}

		public bool IsLicesed(TzLicenseItemType type)
		{
			return validated != null && AllLicenseItems[type].Licensed;
		}

		/// <summary>Demo mode: no validated licence.</summary>
		public bool IsForcedDemo { get { return validated == null; } }

		/// <summary>The installation code of this computer.</summary>
		public string NativeInstallCode
		{
			get
			{
				using (SHA256 sha = SHA256.Create())
				{
					string hex = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "|" + Environment.ProcessorCount + "|" + Environment.OSVersion))).Replace("-", string.Empty);
					return string.Join("-", Enumerable.Range(0, 4).Select(i => hex.Substring(i * 4, 4)));
				}
			}
		}

		/// <summary>The installation code the licence is bound to (this computer's without a licence).</summary>
		public string InstallCode { get { return NativeInstallCode; } }
	}

	/// <summary>
	/// The server's licence, with its mobile devices.
	/// </summary>
	public class TzServerLicenseInstance : TzLicenseInstance
	{
		public TzServerLicenseInstance(string fileName) : base(true, fileName)
		{
		}

		public string GetCurrentInstallationCode()
		{
			return InstallCode;
		}

		/// <summary>
		/// Takes a licence document: written to the licence's file only when the licence library
		/// validates it. 0 when taken, else 1.
		/// </summary>
		public int ImportXMLLicense(string xml)
		{
			string result = LicenseService.Validate(xml, NativeInstallCode);
			if (result == null)
				return 1;
			File.WriteAllText(FileName, xml);
			LicenseXML = xml;
			validated = result;
			return 0;
		}

		/// <summary>The instance is no longer used: its licence counts as not validated.</summary>
		public void Done()
		{
			validated = null;
		}

		/// <summary>Validates the licence with the password; LICENSE_NO_LICENSE when it is refused.</summary>
		public TzCommandError Init(string password)
		{
			validated = LicenseService.Validate(LicenseXML, password);
			return validated == null ? TzCommandError.LICENSE_NO_LICENSE : TzCommandError.OK;
		}

		public TzCommandError AddMobilityDevice(string computerName, string installationCode)
		{
			return validated == null ? TzCommandError.LICENSE_NO_LICENSE : TzCommandError.LICENSE_CANT_START_NETWORK_SERVER;
		}

		public TzCommandError RemoveMobilityDevice(string computerName, string installationCode)
		{
			return validated == null ? TzCommandError.LICENSE_NO_LICENSE : TzCommandError.OK;
		}

		public DataTable GetMobileClientsList()
		{
			DataTable table = new DataTable("MobileClients");
			table.Columns.Add("computerName", typeof(string));
			table.Columns.Add("installationCode", typeof(string));
			return table;
		}
	}

	/// <summary>The licences of the logged-in users, by login.</summary>
	public class TzLicenseInstances
	{
		private readonly Dictionary<string, TzLicenseInstance> instances = new Dictionary<string, TzLicenseInstance>(StringComparer.OrdinalIgnoreCase);

		public void Add(string login, string fileName)
		{
			lock (instances)
				instances[login] = new TzLicenseInstance(false, string.IsNullOrEmpty(fileName) ? TzLicenseManager.GetFileNameByGroup(null) : fileName);
		}

		public TzLicenseInstance this[string login]
		{
			get
			{
				lock (instances)
				{
					TzLicenseInstance instance;
					return instances.TryGetValue(login ?? string.Empty, out instance) ? instance : TzLicenseManager.LicenseInstance;
				}
			}
		}
	}

	/// <summary>
	/// The licences of this installation: the main licence and the company (group) licences, each a
	/// file in the common "Licenses" folder.
	/// </summary>
	public static class TzLicenseManager
	{
		private static readonly Lazy<TzLicenseInstance> instance = new Lazy<TzLicenseInstance>(() => new TzLicenseInstance(false, GetFileNameByGroup(null)));
		private static readonly TzLicenseInstances instances = new TzLicenseInstances();

		public static TzLicenseInstance LicenseInstance { get { return instance.Value; } }
		public static TzLicenseInstances LicenseInstances { get { return instances; } }

		private static string LicenseFolder
		{
			get { return Directory.CreateDirectory(Path.Combine(TzTypesSettings.GetCommonAppDirectories(), "Licenses")).FullName; }
		}

		/// <summary>The licence file of a company group (the main licence for none).</summary>
		public static string GetFileNameByGroup(string group)
		{
			string name = string.IsNullOrEmpty(group) ? "Obbenix" : group;
			foreach (char c in Path.GetInvalidFileNameChars())
				name = name.Replace(c, '_');
			return Path.Combine(LicenseFolder, name + ".lic");
		}

		public static bool IsLicensed(TzLicenseItemType type)
		{
			return LicenseInstance.IsLicesed(type);
		}

		public static bool IsLicensed(string login, TzLicenseItemType type)
		{
			return LicenseInstances[login].IsLicesed(type);
		}

		/// <summary>The validated company licences of a group (all groups for none).</summary>
		public static IEnumerable<TzLicenseInstance> GetCompanyLicenses(string group)
		{
			return Directory.GetFiles(LicenseFolder, "*.lic")
				.Where(f => string.IsNullOrEmpty(group) || TzIxtaVikHelper.EqualNoCase(Path.GetFileNameWithoutExtension(f), group))
				.Select(f => new TzLicenseInstance(false, f))
				.Where(l => !l.IsForcedDemo)
				.ToList();
		}

		public static TzCommandError RenameCompanyLicense(string company, string newCompany)
		{
			string file = GetFileNameByGroup(company);
			string newFile = GetFileNameByGroup(newCompany);
			if (!File.Exists(file))
				return TzCommandError.LICENSE_NO_LICENSE;
			if (File.Exists(newFile))
				return TzCommandError.LICENSE_COMPANY_LICENSE_KEY_DUPLICATED;
			File.Move(file, newFile);
			return TzCommandError.OK;
		}

		public static void RemoveCompanyLicense(string company)
		{
			TzUtils.DeleteFile(GetFileNameByGroup(company), false);
		}

		/// <summary>The licence state of a user as text.</summary>
		public static string GetLicenseString(string login)
		{
			TzLicenseInstance licence = LicenseInstances[login];
			return licence.IsForcedDemo ? TzLocalization.GetEnumText(TzLicenseStatus.Demo) : licence.GroupName;
		}

		/// <summary>Adds the licence error of a user (table "LicenseError") when the user has no licence.</summary>
		public static void AddErrorTable(string login, DataSet ds)
		{
			if (!LicenseInstances[login].IsForcedDemo || ds.Tables.Contains("LicenseError"))
				return;
			DataTable table = ds.Tables.Add("LicenseError");
			table.Columns.Add("error", typeof(int));
			table.Columns.Add("message", typeof(string));
			table.Rows.Add((int)TzCommandError.LICENSE_NO_LICENSE, LicenseService.RefusedMessage);
		}
	}

	/// <summary>
	/// The server's licence and its checks.
	/// </summary>
	public static class TzLicenseServer
	{
		private static readonly Lazy<TzServerLicenseInstance> instance = new Lazy<TzServerLicenseInstance>(() => new TzServerLicenseInstance(TzLicenseManager.GetFileNameByGroup(null)));

		public static TzServerLicenseInstance LicenseInstance { get { return instance.Value; } }

		/// <summary>The key the server's licence is checked with (bound to this computer).</summary>
		public static string ApplicationSecurityPassword { get { return LicenseInstance.NativeInstallCode; } }

		public static TzLicenseStatus Status
		{
			get { return LicenseInstance.IsForcedDemo ? TzLicenseStatus.Demo : TzLicenseStatus.Ok; }
		}

		/// <summary>Where licences are fetched from (none: the licence service is not available).</summary>
		public static string GetConnectionString()
		{
			return string.Empty;
		}

		public static string GetErrorMessage()
		{
			return LicenseInstance.IsForcedDemo ? LicenseService.RefusedMessage : string.Empty;
		}

		public static string GetLicenseFile()
		{
			return LicenseInstance.LicenseXML;
		}

		/// <summary>Imports an emergency code; 0 when accepted (the licence library refuses it).</summary>
		public static int ImportEmergency(string login, string emergencyCode)
		{
			return LicenseService.Validate(emergencyCode, ApplicationSecurityPassword) == null ? LicenseService.Refused : 0;
		}

		/// <summary>Stores a licence document (table "LicenseInfo", column "licenseXML") as the server's licence file.</summary>
		public static void SaveLicenseFile(DataSet ds, bool validate)
		{
			DataTable table = ds.Tables["LicenseInfo"];
			if (table == null || table.Rows.Count == 0 || !table.Columns.Contains("licenseXML"))
				return;
			string xml = Convert.ToString(table.Rows[0]["licenseXML"]);
			if (validate && LicenseService.Validate(xml, ApplicationSecurityPassword) == null)
				return;
			File.WriteAllText(LicenseInstance.FileName, xml);
		}

		/// <summary>
		/// Whether a custom client may log in; without a validated licence none may.
		/// </summary>
		public static TzCommandError CheckCustomClientRestriction(INetClient client, string appDirectory, string login, int clientID,
			IEnumerable<TzDataRow> userClients, IEnumerable<TzDataRow> users, IEnumerable<TzDataRow> clients)
		{
			return LicenseInstance.IsForcedDemo ? TzCommandError.LICENSE_NO_LICENSE : TzCommandError.OK;
		}
	}

	/// <summary>
	/// Fetches licence documents through the licence library (from the web or by a dialog).
	/// </summary>
	public class TzLicenseProxyManager : IDisposable
	{
		public string LastError { get; private set; }

		public int getLicenseDataByDialog(int parentWindow, ref string connectionString, ref string licenseFileName, ref string licenseXml)
		{
			return GetLicense(true, ref connectionString, ref licenseFileName, ref licenseXml);
		}

		public int getLicenseDataFromWeb(int parentWindow, ref string connectionString, ref string licenseFileName, ref string licenseXml)
		{
			return GetLicense(false, ref connectionString, ref licenseFileName, ref licenseXml);
		}

		private int GetLicense(bool byDialog, ref string connectionString, ref string licenseFileName, ref string licenseXml)
		{
			int result = LicenseService.GetLicense(byDialog, ref connectionString, ref licenseFileName, ref licenseXml);
			LastError = result == 0 ? null : LicenseService.RefusedMessage;
			return result;
		}

		public void Dispose()
		{
		}
	}
}
