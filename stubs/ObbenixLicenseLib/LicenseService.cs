// Stand-in for the outside licence library (ObbenixLicenseLib), which checks licence documents
// and fetches them from the maker's licence server. That library is not available, so this
// stand-in refuses every request: no licence document is ever accepted.
namespace ObbenixLicenseLib
{
	public static class LicenseService
	{
		/// <summary>The result code of a refused request.</summary>
		public const int Refused = 3;

		public const string RefusedMessage = "The licence service is not available; no licence can be checked or obtained.";

		/// <summary>Checks a licence document; always refuses (null: no licence).</summary>
		public static string Validate(string licenseXml, string password)
		{
			return null;
		}

		/// <summary>Fetches a licence document; always refuses.</summary>
		public static int GetLicense(bool byDialog, ref string connectionString, ref string licenseFileName, ref string licenseXml)
		{
			return Refused;
		}
	}
}
