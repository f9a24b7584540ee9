/*
 * Holds three resource classes, each creating one files object when built and exposing it through
 * a read-only property, plus a parameter object for a database connection.
 */
namespace IxtaVik
{
	public class TzLocalizationResources
	{
		public TzLocalizationFiles LocFiles { get { return m_locFiles; } }

		private TzLocalizationFiles m_locFiles = new TzLocalizationFiles();

		public TzLocalizationResources()
		{
		}
	}

	public class TzClientResources
	{
		public TzClientFiles ClientFiles { get { return m_clientFiles; } }

		private TzClientFiles m_clientFiles = new TzClientFiles();

		public TzClientResources()
		{
		}
	}
	
	public class TzReportResources
	{
		public TzReportFiles ReportFiles { get { return m_reportFiles; } }

		private TzReportFiles m_reportFiles = new TzReportFiles();

		public TzReportResources()
		{
		}
	}
	
	/// <summary>
	/// The instance and SSPI flag are read from TzTypesSettings when the object is created, while
	/// the other fields start fixed, and all fields stay public and writable.
	/// </summary>
	public class TzSQLParams
	{
		public string				sqlInstance = TzTypesSettings.SqlInstance;
		public string				sqlLogin = "sa";
		public string				sqlPassword = "<SQL_PASSWORD>";
		public string				database = "Obbenix";
		public bool				sspi = TzTypesSettings.useSSPI;
	}

}
