using System;
using System.Data;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace IxtaVik
{
	/// <summary>Chooses (or removes) the certificate of a setting and finds a certificate by thumbprint.</summary>
	public interface ICertificateManager
	{
		/// <summary>set: choose a certificate, else remove it; thumbprint gets the outcome. False when nothing changed.</summary>
		bool SetCertificate(bool set, ref string thumbprint);

		X509Certificate2 GetCertificate(string thumbprint);
	}

	/// <summary>
	/// The certificates with a private key of the personal store ("My") of Location; one is
	/// chosen from a list.
	/// </summary>
	public abstract class TzCertificateManager : ICertificateManager
	{
		protected readonly IWin32Window owner;
		protected readonly TzBaseClientManager manager;

		protected TzCertificateManager(IWin32Window owner, TzBaseClientManager manager)
		{
			this.owner = owner;
			this.manager = manager;
		}

		protected virtual StoreLocation Location { get { return StoreLocation.LocalMachine; } }

		public bool SetCertificate(bool set, ref string thumbprint)
		{
			X509Certificate2 certificate = set ? SelectCertificate() : null;
			if (set && certificate == null || !OnSetCertificate(certificate))
				return false;
			thumbprint = certificate == null ? null : certificate.Thumbprint;
			return true;
		}

		/// <summary>Applies the chosen certificate (null: removed) where the setting lives; false when refused.</summary>
		protected virtual bool OnSetCertificate(X509Certificate2 certificate)
		{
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
			X509Store store = new X509Store(StoreName.My, Location);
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
		public ServerCertificateManager(IWin32Window owner, TzBaseClientManager manager, string instance) : base(owner, manager)
		{
		}
	}

	/// <summary>The certificate of the REST server of an instance (HTTPS).</summary>
	public class RestServerSertificateManager : TzCertificateManager
	{
		public RestServerSertificateManager(IWin32Window owner, TzBaseClientManager manager, string instance) : base(owner, manager)
		{
		}
	}

	/// <summary>The certificate a user logs in with; the server keeps it (SetUserCertificate).</summary>
	public class UserCertificateManager : TzCertificateManager
	{
		private readonly TzUserAccountDataRow user;

		public UserCertificateManager(IWin32Window owner, TzBaseClientManager manager, TzUserAccountDataRow user) : base(owner, manager)
		{
			this.user = user;
		}

		protected override StoreLocation Location { get { return StoreLocation.CurrentUser; } }

		protected override bool OnSetCertificate(X509Certificate2 certificate)
		{
			using (TzQuery query = new TzQuery(owner, TzCommand.SetUserCertificate))
			{
				DataTable table = query.DS.Tables.Add(TzTableProvider.Instance.GetTableName(TzTable.User));
				table.Columns.Add(TzField.Get(TzUserAccountFilter.userLogin).Name, typeof(string));
				table.Columns.Add(TzField.Get(TzUserAccountFrnFilter.certificate).Name, typeof(byte[]));
				table.Columns.Add(TzField.Get(TzUserAccountFrnFilter.isSystemAdminCertificate).Name, typeof(bool));
				table.Rows.Add(user[TzUserAccountFilter.AccountName].StringTrimValue,
					certificate == null ? new byte[0] : certificate.RawData,
					user[TzUserAccountFrnFilter.SysControl].BooleanValue || user[TzUserAccountFrnFilter.IS_SUPER].BooleanValue);
				using (TzQuery answer = manager.ProcessQuery(query))
				{
					if (answer.Result == TzCommandError.None)
						return true;
					answer.ShowMessage(owner);
					return false;
				}
			}
		}
	}
}
