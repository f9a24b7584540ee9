using System;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using IxtaVik;

namespace TelneZa
{
	public static class Utils
	{
		/// <summary>
		/// Traces the calling member (with a message) when logging is on.
		/// </summary>
		public static void TraceOne(string message = null, [CallerMemberName] string member = null)
		{
			if (TzTypesSettings.LogLevel > 0)
				TzTypesSettings.LogMessage("TelneZa." + member, message ?? string.Empty);
		}

		public static void LogException(Exception ex, [CallerMemberName] string member = null)
		{
			TzTypesSettings.LogException("TelneZa." + member, ex);
		}

		public static string GetTempDirectory()
		{
			return TzTypesSettings.GetTempDirectory();
		}

		/// <summary>
		/// The certificates of a thumbprint in a store (none for an empty thumbprint).
		/// </summary>
		public static X509CertificateCollection FindCertificate(string thumbprint, StoreName storeName, StoreLocation storeLocation)
		{
			X509CertificateCollection result = new X509CertificateCollection();
			if (string.IsNullOrEmpty(thumbprint))
				return result;
			X509Store store = new X509Store(storeName, storeLocation);
			store.Open(OpenFlags.ReadOnly);
			try
			{
				result.AddRange(store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false));
			}
			finally
			{
				store.Close();
			}
			return result;
		}
	}
}
