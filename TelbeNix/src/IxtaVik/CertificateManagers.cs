using System;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace IxtaVik
{
	/// <summary>
	/// A certificate of a server setting: one with a private key of the machine's personal store
	/// ("My"), chosen from a list; the setting is applied with the server's settings.
	/// </summary>
	public abstract class TzCertificateManager : ICertificateManager
	{
		private readonly IWin32Window owner;

		protected TzCertificateManager(IWin32Window owner)
		{
			this.owner = owner;
		}

		public bool SetCertificate(bool set, ref string thumbprint)
		{
			X509Certificate2 certificate = set ? SelectCertificate() : null;
			if (set && certificate == null)
				return false;
			thumbprint = certificate == null ? null : certificate.Thumbprint;
			return true;
		}

		public X509Certificate2 GetCertificate(string thumbprint)
		{
			if (string.IsNullOrEmpty(thumbprint))
				return null;
			X509Certificate2Collection found = Certificates().Find(X509FindType.FindByThumbprint, thumbprint, false);
			return found.Count > 0 ? found[0] : null;
		}

		private X509Certificate2Collection Certificates()
		{
			X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
			try
			{
				store.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
				return store.Certificates;
			}
			catch (System.Security.Cryptography.CryptographicException)
			{
				return new X509Certificate2Collection();
			}
			finally
			{
				store.Close();
			}
		}

		private X509Certificate2 SelectCertificate()
		{
			using (Form form = new Form { Text = "Certificate", Width = 480, Height = 300 })
			{
				ListBox list = new ListBox { Dock = DockStyle.Fill, DisplayMember = "Subject" };
				foreach (X509Certificate2 certificate in Certificates())
					if (certificate.HasPrivateKey)
						list.Items.Add(certificate);
				Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
				form.Controls.Add(list);
				form.Controls.Add(ok);
				form.AcceptButton = ok;
				return form.ShowDialog(owner) == DialogResult.OK ? list.SelectedItem as X509Certificate2 : null;
			}
		}
	}

	/// <summary>The certificate the application server of an instance shows its clients (TLS).</summary>
	public class ServerCertificateManager : TzCertificateManager
	{
		public ServerCertificateManager(IWin32Window owner, TzBaseClientManager manager, string instance) : base(owner)
		{
		}
	}

	/// <summary>The certificate of the REST server of an instance (HTTPS).</summary>
	public class RestServerSertificateManager : TzCertificateManager
	{
		public RestServerSertificateManager(IWin32Window owner, TzBaseClientManager manager, string instance) : base(owner)
		{
		}
	}
}
