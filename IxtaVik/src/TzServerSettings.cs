using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceProcess;
using System.Xml.Serialization;

namespace IxtaVik
{
	/// <summary>
	/// The application server's settings, an XML file: its instances (the default one, with an
	/// empty name, and the named ones) and the values of the sessions and their SQL connections.
	/// </summary>
	[XmlRoot("ServerSettings")]
	public class TzServerSettings : TzSettings
	{
		private readonly object sync = new object();

		protected override string SettingsPath
		{
			get { return Path.Combine(TzTypesSettings.GetAppDataDirectory(), "FenvaVikSettings.xml"); }
		}

		[XmlElement("Instance")]
		public List<ObbenixInstance> Instances { get; set; } = new List<ObbenixInstance>();

		/// <summary>How many of the last reversed transactions are offered for selection.</summary>
		public int ReverseSelectionCount { get; set; }
		/// <summary>How many recently used clients a user gets listed.</summary>
		public int MaxRecentClients { get; set; }
		public bool SqlPooling { get; set; }
		public int SqlMaxPoolSize { get; set; }
		public int SqlConnectRetryCount { get; set; }
		/// <summary>Seconds between two connection retries.</summary>
		public int SqlConnectRetryInterval { get; set; }
		/// <summary>Seconds a new connection may stay silent before it is closed.</summary>
		public int NetInitTimeout { get; set; }

		/// <summary>The server runs as a service.</summary>
		[XmlIgnore]
		public bool IsService { get; set; }

		/// <summary>Set up (install, configure) rather than serve.</summary>
		[XmlIgnore]
		public bool IsInstallMode { get; set; }

		/// <summary>The settings file is there.</summary>
		[XmlIgnore]
		public bool Exists
		{
			get { return File.Exists(SettingsPath); }
		}

		/// <summary>The server's name, as its SQL connections name their application.</summary>
		[XmlIgnore]
		public string ServerName
		{
			get { return string.IsNullOrEmpty(TzTypesSettings.ServerInstance) ? TzUtility.ServerServiceName : TzUtility.ServerServiceName + " " + TzTypesSettings.ServerInstance; }
		}

		protected override void Init()
		{
			Instances = new List<ObbenixInstance>();
			ReverseSelectionCount = 10;
			MaxRecentClients = 10;
			SqlPooling = true;
			SqlMaxPoolSize = TzTypesSettings.SqlMaxPoolSize;
			SqlConnectRetryCount = 1;
			SqlConnectRetryInterval = 10;
			NetInitTimeout = 30;
		}

		public override void OnLoad()
		{
			if (!Contains(string.Empty))
				Instances.Insert(0, new ObbenixInstance(string.Empty, true));
			// The default instance is served and listed as the named ones; older files saved it unflagged.
			this[string.Empty].IsInstance = true;
		}

		/// <summary>The instance of that name (the default one for an empty name), or null.</summary>
		public ObbenixInstance this[string name]
		{
			get
			{
				lock (sync)
					return Instances.Find(instance => instance.NameIs(name));
			}
		}

		/// <summary>The instance this process serves (TzTypesSettings.ServerInstance), else the default one.</summary>
		[XmlIgnore]
		public ObbenixInstance Current
		{
			get { return this[TzTypesSettings.ServerInstance] ?? this[string.Empty]; }
		}

		public bool Contains(string name)
		{
			return this[name] != null;
		}

		/// <summary>
		/// Puts the instance in the list (in place of the one of its name) and saves the settings;
		/// then tells changed about it.
		/// </summary>
		public void SaveInstance(ObbenixInstance instance, Action<ObbenixInstance> changed = null)
		{
			lock (sync)
			{
				int i = Instances.FindIndex(ti => ti.NameIs(instance.Name));
				if (i < 0)
					Instances.Add(instance);
				else
					Instances[i] = instance;
				Save(true);
			}
			if (changed != null)
				changed(instance);
		}

		public void RemoveInstance(string name)
		{
			lock (sync)
			{
				Instances.RemoveAll(ti => ti.NameIs(name));
				Save(true);
			}
		}

		public void Delete()
		{
			File.Delete(SettingsPath);
		}

		/// <summary>The installed server service, or null.</summary>
		public ServiceController FindService()
		{
			return TzServiceManager.FindService(TzUtility.ServerServiceName);
		}

		/// <summary>Stops the installed server service, if there is one and it runs.</summary>
		public void StopService()
		{
			using (ServiceController service = FindService())
			{
				if (service != null && service.Status != ServiceControllerStatus.Stopped)
				{
					service.Stop();
					service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(60));
				}
			}
		}
	}
}
