using IxtaVik;

namespace TelbeNix
{
	/// <summary>
	/// A run of the XML wizard (backup or restore of clients as XML files, TzXMLWizardSettings):
	/// its settings and its log (the settings' log manager, else the application log).
	/// </summary>
	public class TzXMLWizard
	{
		public TzXMLWizardSettings Settings { get; private set; }

		public TzXMLWizard(TzXMLWizardSettings settings)
		{
			Settings = settings;
		}

		public void LogMessage(string message)
		{
			if (Settings.LogManager != null)
				Settings.LogManager.LogMessage(message);
			else
				TzTypesSettings.LogMessage("TzXMLWizard", message);
		}
	}
}
