using System;
using System.Collections.Generic;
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
		/// <summary>The logins kept per server (server address, login, pass key).</summary>
		public List<ServerLogin> SLP = new List<ServerLogin>();

		public class ServerLogin
		{
			public string ServerAddress;
			public string LoginName;
			public string PassKey;
			public string CertThumbprint;
			public bool IsSysLogin;
			public bool UseSSL;
		}

		/// <summary>
		/// Keeps the login of a server; savePassKey keeps its pass key too, replace overwrites a login
		/// kept for that server already.
		/// </summary>
		public void AddSLP(string serverAddress, string loginName, string passKey, string certThumbprint, bool isSysLogin, bool useSSL, bool savePassKey, bool replace)
		{
			ServerLogin login = SLP.Find(x => string.Equals(x.ServerAddress, serverAddress, StringComparison.OrdinalIgnoreCase));
			if (login != null && !replace)
				return;
			if (login == null)
				SLP.Add(login = new ServerLogin { ServerAddress = serverAddress });
			login.LoginName = loginName;
			login.PassKey = savePassKey ? passKey : null;
			login.CertThumbprint = certThumbprint;
			login.IsSysLogin = isSysLogin;
			login.UseSSL = useSSL;
		}

		public void DeleteSLP(string serverAddress)
		{
			SLP.RemoveAll(x => string.Equals(x.ServerAddress, serverAddress, StringComparison.OrdinalIgnoreCase));
		}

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
