using System.Collections.Generic;

namespace IxtaVik
{
	/// <summary>
	/// The settings other applications keep for a user (the user account's userCustomSettings,
	/// as XML): one entry per application.
	/// </summary>
	public class TzCustomUserSettings
	{
		public List<TzCustomSettingsConfigItem> SettingArray = new List<TzCustomSettingsConfigItem>();
	}

	/// <summary>The settings text of one application.</summary>
	public class TzCustomSettingsConfigItem
	{
		public string ApplicationID;
		public string Settings;
	}
}
