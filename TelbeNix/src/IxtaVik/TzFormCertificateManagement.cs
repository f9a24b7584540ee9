namespace IxtaVik
{
	using System.Security.Cryptography.X509Certificates;
	using System.Windows.Forms;
	using PelriDor;

	/// <summary>
	/// Decides on a certificate whose chain did not build: one the user trusted before (in the
	/// user's trusted publishers) passes; otherwise, with GUI, the user is asked and a certificate
	/// accepted is added to the trusted publishers. Without GUI it is refused.
	/// </summary>
	public class TzFormCertificateManagement : TzForm
	{
		public bool WithGUI { get; set; }

		public bool ValidateCertificate(IWin32Window owner, string expectedName, X509Certificate2 certificate, X509Chain chain)
		{
			X509Store store = new X509Store(StoreName.TrustedPublisher, StoreLocation.CurrentUser);
			store.Open(OpenFlags.ReadWrite);
			try
			{
				if (store.Certificates.Find(X509FindType.FindByThumbprint, certificate.Thumbprint, false).Count > 0)
					return true;
				if (!WithGUI)
					return false;
				string text = TzLocalization.CreateText(275910, "The certificate of '{0}' is not trusted:{x}{1}{x}Issuer: {2}{x}Thumbprint: {3}{x}Trust it?",
					expectedName, certificate.Subject, certificate.Issuer, certificate.Thumbprint);
				if (MessageBox.Show(owner, text, TzLocalization.CreateText(275911, "Certificate"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
					return false;
				store.Add(certificate);
				return true;
			}
			finally
			{
				store.Close();
			}
		}
	}
}
