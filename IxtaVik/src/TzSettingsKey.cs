namespace IxtaVik
{
	/// <summary>The readers of database settings' XML (TzDBSettings.ToXML).</summary>
	public enum TzSettingsKey
	{
		/// <summary>The saved settings alone (default(TzSettingsKey)), without the state the server found.</summary>
		Settings,
		Service,
		Site
	}
}
