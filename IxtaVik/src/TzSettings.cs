using System;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Win32;

namespace IxtaVik
{
	/// <summary>
	/// Settings of a program kept as an XML file (SettingsPath). Older versions kept them in the
	/// registry under REG_KEY: without the file they are read from there through LoadValue.
	/// </summary>
	public abstract class TzSettings
	{
		[XmlIgnore]
		protected abstract string SettingsPath { get; }

		[XmlIgnore]
		protected virtual string REG_KEY { get { return null; } }

		/// <summary>Identifies the settings' kind (e.g. to key their encrypted values).</summary>
		[XmlIgnore]
		protected virtual Guid ID { get { return Guid.Empty; } }

		protected virtual void Init()
		{
		}

		/// <summary>
		/// Back to the defaults.
		/// </summary>
		public virtual void Reset()
		{
			Init();
		}

		/// <summary>
		/// Called after the settings were loaded.
		/// </summary>
		public virtual void OnLoad()
		{
		}

		/// <summary>
		/// Reads one registry value of the old settings; false when the name is unknown.
		/// </summary>
		protected virtual bool LoadValue(RegistryKey key, string keyValueName)
		{
			return false;
		}

		public virtual bool Save(bool throwException = false)
		{
			try
			{
				Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath));
				using (StreamWriter writer = new StreamWriter(SettingsPath))
					new XmlSerializer(GetType()).Serialize(writer, this);
				return true;
			}
			catch (Exception ex)
			{
				if (throwException)
					throw;
				TzTypesSettings.LogException("TzSettings.Save", ex);
				return false;
			}
		}

		/// <summary>
		/// Loads settings from their file (or from path); without a file, from the old registry key;
		/// else the defaults when useDefaults is set (null otherwise).
		/// </summary>
		public static T LoadSettings<T>(bool useDefaults = true, string path = null, bool throwException = false) where T : TzSettings, new()
		{
			T settings = new T();
			settings.Reset();
			try
			{
				string file = path ?? settings.SettingsPath;
				if (File.Exists(file))
				{
					using (StreamReader reader = new StreamReader(file))
						settings = (T)new XmlSerializer(typeof(T)).Deserialize(reader);
				}
				else if (!settings.LoadRegistry() && !useDefaults)
					return null;
			}
			catch (Exception ex)
			{
				if (throwException)
					throw;
				TzTypesSettings.LogException("TzSettings.LoadSettings", ex);
				if (!useDefaults)
					return null;
				settings = new T();
				settings.Reset();
			}
			settings.OnLoad();
			return settings;
		}

		private bool LoadRegistry()
		{
			if (string.IsNullOrEmpty(REG_KEY))
				return false;
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(REG_KEY, false))
			{
				if (key == null)
					return false;
				foreach (string name in key.GetValueNames())
					LoadValue(key, name.ToUpperInvariant());
				return true;
			}
		}
	}
}
