using System;
using System.Data;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace IxtaVik
{
	/// <summary>
	/// The login certificate of a user: chosen, stored or fetched on the server.
	/// </summary>
	public interface ICertificateManager
	{
		/// <summary>set: choose a certificate and store it; else take the user's away. originalHash gets the new thumbprint.</summary>
		bool SetCertificate(bool set, ref string originalHash);
		X509Certificate2 GetCertificate(string serialNumber);
	}

	/// <summary>
	/// The certificate of a user account, kept by the server (SetUserCertificate/GetUserCertificate);
	/// a new one is chosen from the current user's personal store.
	/// </summary>
	public class UserCertificateManager : ICertificateManager
	{
		private readonly IWin32Window owner;
		private readonly IQueryManager manager;
		private readonly TzDataRow userInfo;

		public UserCertificateManager(IWin32Window owner, IQueryManager manager, TzDataRow userInfo)
		{
			this.owner = owner;
			this.manager = manager;
			this.userInfo = userInfo;
		}

		private TzDataRow CreateUserRow()
		{
			TzDataRow row = new TzDataRow(TzTable.User);
			row[TzUserAccountFilter.userLogin].Value = userInfo[TzUserAccountFilter.userLogin].StringTrimValue;
			row[TzUserAccountFrnFilter.isSystemAdminCertificate].Value = false;
			return row;
		}

		public bool SetCertificate(bool set, ref string originalHash)
		{
			X509Certificate2 certificate = null;
			if (set)
			{
				X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
				store.Open(OpenFlags.ReadOnly);
				X509Certificate2Collection chosen = X509Certificate2UI.SelectFromCollection(store.Certificates, TzLocalization.CreateText(200174, "Certificate"), string.Empty, X509SelectionFlag.SingleSelection, owner.Handle);
				store.Close();
				if (chosen.Count == 0)
					return false;
				certificate = chosen[0];
			}
			TzDataRow row = CreateUserRow();
			row[TzUserAccountFrnFilter.certificate].Value = certificate == null ? new byte[0] : certificate.RawData;
			using (TzQuery query = new TzQuery(this, TzCommand.SetUserCertificate))
			{
				query.DS.Tables.Add(row.ExportToDataTable(TzFilter.EmptyFilter | TzUserAccountFilter.userLogin | TzUserAccountFrnFilter.certificate | TzUserAccountFrnFilter.isSystemAdminCertificate));
				using (TzQuery answer = manager.ProcessQuery(query))
				{
					if (answer.Result != TzCommandError.OK)
					{
						TzUtils.ShowErrorMessage(owner, TzLocTextEnum.TZ_LOCAL_CUSTOM_ERR, TzLocalization.GetEnumText(answer.Result));
						return false;
					}
				}
			}
			originalHash = certificate == null ? string.Empty : certificate.Thumbprint;
			userInfo[TzUserAccountFilter.CertificateHash].Value = originalHash;
			return true;
		}

		/// <summary>The user's certificate as the server has it, or null.</summary>
		public X509Certificate2 GetCertificate(string serialNumber)
		{
			using (TzQuery query = new TzQuery(this, TzCommand.GetUserCertificate))
			{
				query.DS.Tables.Add(CreateUserRow().ExportToDataTable());
				using (TzQuery answer = manager.ProcessQuery(query))
				{
					if (answer.Result != TzCommandError.OK)
						return null;
					byte[] raw = new TzDataTable(TzTable.User, answer.DS).Rows[0][TzUserAccountFrnFilter.certificate].BytesValue;
					return raw == null || raw.Length == 0 ? null : new X509Certificate2(raw);
				}
			}
		}
	}
}
