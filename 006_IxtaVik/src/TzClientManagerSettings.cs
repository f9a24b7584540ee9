using System;
using System.Xml.Serialization;
using Microsoft.Win32;

namespace IxtaVik
{
	/// <summary>
	/// Settings of a client program: which server it connects to and how it logs in.
	/// </summary>
	public abstract class TzClientManagerSettings : TzSettings
	{
		public string ServerAddress;
		public string LoginName;
		public string Password;
		public string PassKey;
		public bool IsSysLogin;
		public bool UseSSL;
		public string CertThumbprint;

		/// <summary>The program's name sent with the login.</summary>
		[XmlIgnore]
		public abstract string LoginApp { get; }

		[XmlIgnore]
		public abstract SettingsKind Type { get; }

		[XmlIgnore]
		public virtual string DefLoginName { get { return string.Empty; } }

		[XmlIgnore]
		public virtual string DefPassword { get { return string.Empty; } }

		public override void Reset()
		{
			base.Reset();
			ServerAddress = TzTypesSettings.GetServerAddress(TzTypesSettings.ServerIP, TzTypesSettings.ServerPort);
			LoginName = DefLoginName;
			Password = DefPassword;
			PassKey = null;
			IsSysLogin = false;
			UseSSL = false;
			CertThumbprint = null;
		}

		protected override bool LoadValue(RegistryKey key, string keyValueName)
		{
			switch (keyValueName)
			{
				case "SERVER":
					ServerAddress = Convert.ToString(key.GetValue(keyValueName, ServerAddress));
					return true;
				case "LOGIN":
					LoginName = Convert.ToString(key.GetValue(keyValueName, LoginName));
					return true;
				case "USESSL":
					UseSSL = Convert.ToBoolean(key.GetValue(keyValueName, UseSSL));
					return true;
				case "CERTTHUMBPRINT":
					CertThumbprint = Convert.ToString(key.GetValue(keyValueName, CertThumbprint));
					return true;
				default:
					return base.LoadValue(key, keyValueName);
			}
		}
	}
}
