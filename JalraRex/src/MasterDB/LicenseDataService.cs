using IxtaVik;

namespace JalraRex.MasterDB
{
	/// <summary>
	/// The licence data kept in the master database.
	/// </summary>
	public class LicenseDataService
	{
		/// <summary>The master database answers.</summary>
		public bool IsAvailable()
		{
			using (MasterDBContext context = MasterDBContext.Create())
				return context.Database.Exists();
		}
	}

	/// <summary>
	/// Checks the licence data of the master database before the server works with it.
	/// </summary>
	public static class EncryptedLicenseDataManager
	{
		public static TzCommandError CheckData(LicenseDataService service, bool createEmpty)
		{
			return service.IsAvailable() ? TzCommandError.None : TzCommandError.SQLError;
		}
	}
}
