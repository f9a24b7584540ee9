/*
 * Holds the wizard's connection, backup-folder and deleter options, loads them from registry
 * values and renders them back as command-line switches. Init overlays caller-supplied values onto
 * the current ones, LoadValue maps registry value names onto fields and hands unknown names to the
 * base class, and ToString turns the current state into a switch string. Fields marked XmlIgnore
 * are left out of XML serialization, so Silent, WizardType and LogManager keep only their
 * in-memory values. DeleterSettings is the object passed to the file deleter, so registry values
 * loaded into it drive deletion.
 */
using System;
using System.Xml.Serialization;
using Microsoft.Win32;
using IxtaVik;
using System.Text;

namespace TelbeNix
{
	public class TzXMLWizardSettings : TzClientManagerSettings
	{
		#region General Fields
		[XmlIgnore()]
		public TzLogManager LogManager;

		public bool Auto;
		[XmlIgnore()]
		public bool Silent;
		public bool Force;

		public bool UseZIPArchive;
		public bool DeleteFiles;
		
		[XmlIgnore()]
		public TzXMLWizardType WizardType = TzXMLWizardType.Backup;
		#endregion

		#region Private Fields
		[XmlIgnore()]
		private string m_REG_KEY = @"Software\Obbenix Software\Obbenix\Obbenix XML Wizard";
		#endregion

		public bool UseDateFolder = true;
		public string TemplateName = string.Empty;
		public string Tag = string.Empty;
		public string BackupPath = string.Empty;

		public TzFileDeleterSettings DeleterSettings = new TzFileDeleterSettings();

		public TzXMLWizardSettings() {}

		/// <summary>
		/// Each argument overrides only when it is non-null or true; a false flag never clears a
		/// value, so passing useDateFolder false leaves the default true in place.
		/// </summary>
		public void Init(string reg_key, TzXMLWizardType? wizardType, string server, string login, string pass, string passkey, bool useSSL, string certThumbPrint,
			string backupPath, string temaplateName, bool useDateFolder, bool systemLogin,
			bool auto, bool silent, bool useZIP, bool force, bool deleteFiles, string tag)
		{
			if (reg_key != null)
			{
				m_REG_KEY = reg_key;
			}
			// Both null and NONE leave the current type, which starts as Backup.
			if (wizardType.HasValue && wizardType != TzXMLWizardType.NONE)
			{
				WizardType = wizardType.Value;
			}
			if (passkey != null)
			{
				PassKey = passkey;
			}
			// PassKey is assigned just above, so UsePassKey reflects the new key; when a pass key
			// is present, the login and password arguments are ignored.
			if (UsePassKey && systemLogin)
			{
				IsSysLogin = systemLogin;
			}
			if (!UsePassKey && login != null)
			{
				LoginName = login;
				if (pass != null)
				{
					Password = pass;
				}
				if (systemLogin)
				{
					IsSysLogin = systemLogin;
				}
			}
			if (useSSL)
			{
				UseSSL = useSSL;
			}
			if (!string.IsNullOrEmpty(certThumbPrint))
			{
				CertThumbprint = certThumbPrint;
			}
			if (server != null)
			{
				ServerAddress = server;
			}
			if (backupPath != null)
			{
				BackupPath = backupPath;
			}
			if (temaplateName != null)
			{
				TemplateName = temaplateName;
			}
			if (auto)
			{
				Auto = auto;
			}
			if (silent)
			{
				Silent = silent;
			}
			if (useDateFolder)
			{
				UseDateFolder = useDateFolder;
			}
			if (useZIP)
			{
				UseZIPArchive = useZIP;
			}
			if (force)
			{
				Force = force;
			}
			if (deleteFiles)
			{
				DeleteFiles = deleteFiles;
			}
			if (tag != null)
			{
				Tag = tag;
			}
		}

		/// <summary>
		/// Unlike the long overload, these overloads assign unconditionally, including a null key.
		/// </summary>
		public void Init(string reg_key, TzXMLWizardType wizardType)
		{
			m_REG_KEY = reg_key;
			WizardType = wizardType;
		}

		public void Init(string reg_key)
		{
			m_REG_KEY = reg_key;
		}

		#region Properties
		public bool AutoStart
		{
			get
			{
				// True when either Auto or Silent is set.
				return this.Auto || this.Silent;
			}
		}

		public bool UsePassKey
		{
			get { return !string.IsNullOrEmpty(this.PassKey); }
		}

		public override SettingsKind Type
		{
			get { return SettingsKind.ObbenixXMLWizard; }
		}
		public override string LoginApp
		{
			get { return "Obbenix XML Wizard"; }
		}
		protected override string SettingsPath
		{
			get { return TzTypesSettings.ObbenixXMLWizardSettingsXML; }
		}
		protected override Guid ID
		{
			get { return new Guid("8598da3b-baca-4783-a9bf-2ea06042bced"); }
		}
		protected override string REG_KEY
		{
			get { return this.m_REG_KEY; }
		}
		#endregion

		#region Methods
		/// <summary>
		/// Returns true for names handled here. Values are read as strings and parsed, and each
		/// fallback matches the field initializer, so a missing FILEMASK yields "*.xml;*.zip".
		/// </summary>
		protected override bool LoadValue(RegistryKey key, string keyValueName)
		{
			switch (keyValueName)
			{
				case "USEDATEFOLDER":
					// Convert.ToBoolean accepts "True" or "False" in any case; the fallback is the
					// string form of the default.
					this.UseDateFolder = Convert.ToBoolean((string)key.GetValue(keyValueName, true.ToString()));
					return true;
				case "USEZIPARCHIVE":
					this.UseZIPArchive = Convert.ToBoolean((string)key.GetValue(keyValueName, false.ToString()));
					return true;
				case "DELETEFILES":
					this.DeleteFiles = Convert.ToBoolean((string)key.GetValue(keyValueName, false.ToString()));
					return true;
				case "TEMPLATENAME":
					this.TemplateName = (string)key.GetValue(keyValueName, string.Empty);
					return true;
				case "BACKUPPATH":
					this.BackupPath = (string)key.GetValue(keyValueName, string.Empty);
					return true;
				case "DELETEEMPTYFOLDERS":
					this.DeleterSettings.DeleteEmptyFolders = Convert.ToBoolean((string)key.GetValue(keyValueName, true.ToString()));
					return true;
				case "DELETERECURSIVELY":
					this.DeleterSettings.DeleteRecursively = Convert.ToBoolean((string)key.GetValue(keyValueName, true.ToString()));
					return true;
				case "DELETEREADONLY":
					this.DeleterSettings.DeleteReadOnly = Convert.ToBoolean((string)key.GetValue(keyValueName, true.ToString()));
					return true;
				case "DELETEFILEAGE":
					// The default here is the int 360, not a string, and the stored value may be a
					// string or a number, so it is converted without a cast to string.
					this.DeleterSettings.DeleteFileAge = Convert.ToInt32(key.GetValue(keyValueName, 360));
					return true;
				case "FILEMASK":
					this.DeleterSettings.FileMask = (string)key.GetValue(keyValueName, "*.xml;*.zip");
					return true;
				default:
					// Any other name is resolved by the base class.
					return base.LoadValue(key, keyValueName);
			}
		}

		public override string ToString()
		{
			StringBuilder res = new StringBuilder();

			// NONE and any other type emit no mode switch.
			switch (this.WizardType)
			{
				case TzXMLWizardType.Backup:
					res.Append("-backup ");
					break;
				case TzXMLWizardType.Restore:
					res.Append("-restore ");
					break;
			}
			
			res.Append(string.Format("-server=\"{0}\" ", this.ServerAddress));
			// Either the pass key or the login and password are emitted, never both, matching the
			// choice Init makes with UsePassKey.
			if (this.UsePassKey)
			{
				res.Append(string.Format("-passkey=\"{0}\" ", this.PassKey));
			}
			else
			{
				res.Append(string.Format("-login=\"{0}\" ", this.LoginName));
				res.Append(string.Format("-password=\"{0}\" ", this.Password));
			}
			if (this.UseSSL)
			{
				res.Append("-ssl ");
			}
			// The thumbprint is written only alongside -ssl.
			if (this.UseSSL && !string.IsNullOrEmpty(this.CertThumbprint))
			{
				res.Append(string.Format("-certThumbPrint=\"{0}\" ", this.CertThumbprint));
			}
			if (this.IsSysLogin)
			{
				res.Append("-sl ");
			}
			res.Append(string.Format("-folder=\"{0}\" ", this.BackupPath));
			if (!string.IsNullOrEmpty(this.TemplateName))
			{
				res.Append(string.Format("-template=\"{0}\" ", this.TemplateName));
			}
			// The switch is inverted: -nodsf appears only when the date folder is disabled.
			if (!this.UseDateFolder)
			{
				res.Append("-nodsf ");
			}
			if (this.Auto)
			{
				res.Append("-auto ");
			}
			if (this.Silent)
			{
				res.Append("-silent ");
			}
			if (this.UseZIPArchive)
			{
				res.Append("-zip ");
			}
			if (this.Force)
			{
				res.Append("-force ");
			}
			if (this.DeleteFiles)
			{
				res.Append("-delete ");
			}
			if (!string.IsNullOrEmpty(this.Tag))
			{
				res.Append(string.Format("-tag=\"{0}\" ", this.Tag));
			}

			// Every switch ends with a space, which Trim removes from the last one; for example
			// Backup with server "s", login "u", password "p", an empty folder and all optional
			// flags off gives -backup -server="s" -login="u" -password="p" -folder="".
			return res.ToString().Trim();
		}
		#endregion
	}
}
