/*
 * Handles server commands that register and remove mobile devices with the license server, manage
 * X.509 certificates in the local machine's personal store, list clients and import/export
 * templates, and prepare numbering ranges for localization tree nodes. Most commands read their
 * parameters from a named table in ds_in, check them first with CheckOnInputValues, return results
 * by appending tables through AddOutTable, and report failure as a TzCommandError. The device
 * commands keep two records in step: the license server's mobile device list and the computerName,
 * installCode and isMobileUser fields of the user account. The license server is always changed
 * first, so a failure there returns before the account is saved. Database reads go through
 * TzDBManager instances built on this client, and GetClientList also writes the shared err field.
 */
using System.Data.SqlServerCe;
using System.Windows.Forms;

namespace JalraRex {
	using System;
	using System.Data;
	using System.Data.SqlClient;

	using TelbeNix;

	using ObbenixDB = IxtaVik.ObbenixDB;
	using TzCommandError = IxtaVik.TzCommandError;
	using TzConfigManager = IxtaVik.TzConfigManager;
	using TzDataRow = IxtaVik.TzDataRow;
	using TzDataTable = IxtaVik.TzDataTable;
	using TzDBManager = IxtaVik.TzDBManager;
	using TzLocalizationFilter = IxtaVik.TzLocalizationFilter;
	using TzLocalizationTreeItemWizardConfig = IxtaVik.TzLocalizationTreeItemWizardConfig;
	using TzLocTreeItemFilter = IxtaVik.TzLocTreeItemFilter;
	using TzPartnerFilter = IxtaVik.TzPartnerFilter;
	using TzQuery = IxtaVik.TzQuery;
	using TzSQLOperator = IxtaVik.TzSQLOperator;
	using TzTable = IxtaVik.TzTable;
	using TzUserAccountFilter = IxtaVik.TzUserAccountFilter;

	using TzUserAccountFrnFilter = IxtaVik.TzUserAccountFrnFilter;
	using TzUserClientFilter = IxtaVik.TzUserClientFilter;
	using TzUserClientFrnFilter = IxtaVik.TzUserClientFrnFilter;
	using System.Collections.Generic;
	using System.Security.Cryptography.X509Certificates;
	using System.Linq;
	using TzTemplateSettingsFilter = IxtaVik.TzTemplateSettingsFilter;
	using TzTemplateSettingsType = TelbeNix.TzTemplateSettingsType;
	using JalraRex.MasterDB;
	using System.Runtime.CompilerServices;
	using IxtaVik;
	using System.Data.Entity;
	using UserAccount = MasterDB.UserAccount;
	// <summary>
	// Datenkontrollfluß. <P>
	// Arbeitet als Zwischenstelle zwischen der Datenbank und der Datenverarbeitung. <P>
	// Leitet Datenabfragen an die Datenbank weiter oder sendet Clientdaten zum 
	// Verarbeiten oder Speichern an entsprechende Services weiter
	// </summary>
	public sealed partial class TzNetClient : INetClient, IDisposable, IQueryManager, IDBInfo, IObbenixInstanceManager, IDBInterface, IDBInfoProvider, IErrorManager {

		#region TzNetServicesLicenseService

		/// <summary>
		/// Registers the caller-supplied device (install code plus computer name) for a login. It
		/// needs one LicenseInfo row with installCode, computername and login as strings, and on
		/// success it returns the TzCommandError.None left by the input check.
		/// </summary>
		internal TzCommandError AddMobileDevice() {
			// Prüfen ob DataSet gezuweisen wurde.
			TzCommandError err = this.CheckOnInputValues(this.ds_in, "LicenseInfo", 1, "installCode", "System.String", -1, "computername", "System.String", -1, "login", "System.String", -1);

			if (err != TzCommandError.None)
				return err;

			// The install code is trimmed, stripped of dashes and upper-cased, so " ab-cd-12 " is
			// compared and stored as "ABCD12".
			string installationCode = ds_in.Tables["LicenseInfo"].Rows[0]["installCode"].ToString().Trim().Replace("-", string.Empty).ToUpper();
			string computerName = ds_in.Tables["LicenseInfo"].Rows[0]["computername"].ToString().Trim();
			string login = (string)ds_in.Tables["LicenseInfo"].Rows[0]["login"];
			// An empty install code or computer name after trimming is rejected with the same
			// error as an unknown user.
			if (installationCode == string.Empty || computerName == string.Empty) {
				return TzCommandError.EncryptInfoUserNotFound;
			}

			UserAccount userAccountRow = this.sqlHelper.FindUser(login, null, null);
			if (userAccountRow == null) {
				return TzCommandError.EncryptInfoUserNotFound;
			}
			// && binds tighter than ||, so this fails only when the account already holds a
			// non-empty computer name that differs, or a non-empty install code that differs. An
			// account with both fields empty, or with exactly the same values, passes and may be
			// registered again.
			if (userAccountRow.computerName != string.Empty && userAccountRow.computerName != computerName
				|| userAccountRow.installCode != string.Empty && userAccountRow.installCode != installationCode) {
				return TzCommandError.DBPelvaTorComputerNameRequired;
			}

			// The license instance is initialised with the application password before every
			// device change. A failure here or in AddMobilityDevice returns before the account is
			// modified.
			if (TzLicenseServer.LicenseInstance.Init(TzLicenseServer.ApplicationSecurityPassword) != TzCommandError.None) {
				return TzCommandError.ErrorInternalLicenseServiceHealtProblem;
			}

			if (TzLicenseServer.LicenseInstance.AddMobilityDevice(computerName, installationCode) != TzCommandError.None) {
				return TzCommandError.ErrorInternalLicenseServiceHealtProblem;
			}

			// The account is saved only after the license server has accepted the device, so the
			// two records agree.
			userAccountRow.computerName = computerName;
			userAccountRow.installCode = installationCode;
			userAccountRow.isMobileUser = true;
			this.sqlHelper.UserService.SaveUser(userAccountRow, null, true);

			// Prüfen, ob die aktuelle Lizenz benutzt wird.
			if (login == this.login) {
				// When the caller registered a device for its own login, the current license file
				// text is returned in a one-row LicenseFile table.
				var dt = ds_out.Tables.Add("LicenseFile");
				dt.Columns.Add("fileText", typeof(System.String));
				var dr = dt.NewRow();
				dr["fileText"] = TzLicenseServer.GetLicenseFile();
				dt.Rows.Add(dr);
			}
			return err;
		}

		/// <summary>
		/// Removes a mobile device either by login or, if no login column is supplied, by the
		/// computername and installationcode pair. The account, when one is found, is then cleared
		/// of its device data.
		/// </summary>
		internal TzCommandError RemoveMobileDevice() {
			string login = string.Empty;
			string computername = string.Empty;
			string installationcode = string.Empty;
			// A failed login check is not an error in itself; it switches to the second form,
			// which needs both computername and installationcode.
			TzCommandError err = this.CheckOnInputValues(this.ds_in, "LicenseInfo", 1, "login", "System.String", -1);
			if (err != TzCommandError.None) {
				err = this.CheckOnInputValues(this.ds_in, "LicenseInfo", 1, "computername", "System.String", -1, "installationcode", "System.String", -1);
				if (err != TzCommandError.None) {
					return err;
				}
				computername = ds_in.Tables["LicenseInfo"].Rows[0]["computername"].ToString().Trim();
				installationcode = ds_in.Tables["LicenseInfo"].Rows[0]["installationcode"].ToString().Trim();
			} else {
				login = (string)ds_in.Tables["LicenseInfo"].Rows[0]["login"];
			}

			UserAccount userAccountRow = null;
			new TzDBManager(this);
			// With a login, the device data comes from the account, and an account without a
			// computer name or install code is reported as not registered.
			if (!System.String.IsNullOrEmpty(login)) {
				userAccountRow = this.sqlHelper.FindUser(login, null, null);
				if (userAccountRow == null) {
					return TzCommandError.EncryptInfoUserNotFound;
				}
				if (userAccountRow.computerName == string.Empty || userAccountRow.installCode == string.Empty) {
					return TzCommandError.DBObbenixDeviceNotRegistered;
				}
				computername = userAccountRow.computerName;
				installationcode = userAccountRow.installCode;
			} else {
				// Without a login, the account is found by an ordinal, case-sensitive match on
				// both fields. SingleOrDefault yields null when none matches and throws when more
				// than one does. A null account still lets the license entry be removed.
				userAccountRow = this.sqlHelper.UserAccounts.SingleOrDefault((u) => string.CompareOrdinal(u.computerName, computername) == 0 && string.CompareOrdinal(u.installCode, installationcode) == 0);
			}

			if (TzLicenseServer.LicenseInstance.Init(TzLicenseServer.ApplicationSecurityPassword) != TzCommandError.None) {
				return TzCommandError.ErrorInternalLicenseServiceHealtProblem;
			}

			if (TzLicenseServer.LicenseInstance.RemoveMobilityDevice(computername, installationcode) != TzCommandError.None) {
				return TzCommandError.ErrorInternalLicenseServiceHealtProblem;
			}

			// Device fields are cleared only after the license server has removed the device, and
			// only when an account was matched.
			if (userAccountRow != null) {
				userAccountRow.computerName = string.Empty;
				userAccountRow.installCode = string.Empty;
				userAccountRow.isMobileUser = false;
				this.sqlHelper.UserService.SaveUser(userAccountRow, null, true);
			}
			return err;
		}

		/// <summary>
		/// Returns two tables: all user accounts with a reduced column set, then the license
		/// server's mobile client list with an added login column.
		/// </summary>
		internal TzCommandError GetMobileUsers() {
			DataTable licenseClientsList = TzLicenseServer.LicenseInstance.GetMobileClientsList();
			licenseClientsList.Columns.Add("login", typeof(string));
			// Each license entry is matched to an account by ordinal comparison of computer name
			// and installation code. The first match supplies the login, and entries with no
			// matching account get an empty login.
			foreach (DataRow dr in licenseClientsList.Rows) {
				// find login
				var userAccountRow = this.sqlHelper.UserAccounts.Where((u) => string.CompareOrdinal(u.computerName, dr["computername"].ToString()) == 0 && string.CompareOrdinal(u.installCode, dr["installationcode"].ToString()) == 0).ToList();
				if (userAccountRow.Count > 0) {
					dr["login"] = userAccountRow[0].login;
				} else {
					dr["login"] = String.Empty;
				}
			}
			var dtNonMobileUsers = new TzDataTable(TzTable.UserAccount);
			foreach (var r in this.sqlHelper.UserAccounts) {
				// Each account's userID is set to 0 before its row is copied into the output
				// table.
				r.userID = 0;
				dtNonMobileUsers.Rows.Add(r.Row);
			}

			// The export filter starts from all primary columns plus the client reference and the
			// normalWorking and maintenance columns.
			var f = dtNonMobileUsers.TableInfo.FilterPrimary.All | TzUserAccountFrnFilter.ClientFID | TzUserAccountFilter.normalWorking | TzUserAccountFilter.maintenance;
			// XOR toggles the listed flags, so any of them already set in f are removed from the
			// exported column set.
			f = f ^ (TzFilter.EmptyFilter | TzUserAccountFilter.isSysInform | TzUserAccountFilter.isLogin | TzUserAccountFilter.passwordReleased | TzUserAccountFilter.isMobileUser);
			this.AddOutTable(dtNonMobileUsers.Export(f), null, true);
			this.AddOutTable(licenseClientsList, null, true);
			return TzCommandError.None;
		}

		internal TzCommandError GetCertificateList() {
			this.AddOutTable(this.GetCertList(), null, true);
			return TzCommandError.None;
		}

		/// <summary>
		/// Looks up the named instance's configured thumbprint in the LocalMachine My store and
		/// returns the first match's raw DER bytes in a one-row Certificate table.
		/// </summary>
		internal TzCommandError GetCertificate() {
			// Prüfen ob DataSet gezuweisen wurde.
			TzCommandError err = this.CheckOnInputValues(this.TZ_CI.ds_in, "Certificate", 1, "instance", "System.String", -1);

			if (err != TzCommandError.None)
				return err;

			string instanceName = this.ds_in.Tables["Certificate"].Rows[0]["instance"].ToString();

			ObbenixInstance instance = TzServer.Settings[instanceName];
			// Open the certificate store. 
			X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
			store.Open(OpenFlags.ReadOnly);
			// validOnly is false, so expired or untrusted certificates are also found. The store
			// is closed before the result is checked.
			var certs = store.Certificates.Find(X509FindType.FindByThumbprint, instance.CertThumbprint, false);
			store.Close();
			if (certs.Count == 0) {
				return TzCommandError.CertificateNotFound;
			}
			var dt = new DataTable("Certificate");
			dt.Columns.Add("rawData", typeof(byte[]));
			dt.Rows.Add(certs[0].RawData);
			this.AddOutTable(dt, null, true);
			return TzCommandError.None;
		}

		/// <summary>
		/// Stores a new certificate thumbprint for the named instance and persists the instance
		/// settings.
		/// </summary>
		internal TzCommandError SetCertificate() {
			// Prüfen ob DataSet gezuweisen wurde.
			TzCommandError err = this.CheckOnInputValues(this.TZ_CI.ds_in, "Certificate", 1, "thumbPrint", "System.String", -1, "instance", "System.String", -1);

			if (err != TzCommandError.None)
				return err;

			string instanceName = this.ds_in.Tables["Certificate"].Rows[0]["instance"].ToString();

			ObbenixInstance instance = TzServer.Settings[instanceName];
			// The thumbprint is checked before it is written to the instance. A failed check
			// returns before the in-memory instance or SaveInstance is touched.
			string thumbPrint = this.ds_in.Tables["Certificate"].Rows[0]["thumbPrint"].ToString();

			// An empty thumbprint turns off OnlySSL and stores the empty thumbprint, which
			// detaches the certificate from the instance.
			if (string.IsNullOrEmpty(thumbPrint)) {
				// => reset certificate.
				instance.OnlySSL = false;
			} else {
				X509Certificate2 cert;
				// A non-empty thumbprint must pass CheckCertificate; its error is returned
				// unchanged.
				err = this.CheckCertificate(thumbPrint, out cert);
				if (err != TzCommandError.None) {
					return err;
				}
			}
			instance.CertThumbprint = thumbPrint;
			TzServer.Settings.SaveInstance(instance);

			return TzCommandError.None;
		}
		/// <summary>
		/// Same lookup as GetCertificate, but it uses the instance's RestCertThumbprint.
		/// </summary>
		internal TzCommandError GetRestCertificate() {
			// Prüfen ob DataSet gezuweisen wurde.
			TzCommandError err = this.CheckOnInputValues(this.TZ_CI.ds_in, "Certificate", 1, "instance", "System.String", -1);

			if (err != TzCommandError.None)
				return err;

			string instanceName = this.ds_in.Tables["Certificate"].Rows[0]["instance"].ToString();

			ObbenixInstance instance = TzServer.Settings[instanceName];
			// Open the certificate store. 
			X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
			store.Open(OpenFlags.ReadOnly);
			var certs = store.Certificates.Find(X509FindType.FindByThumbprint, instance.RestCertThumbprint, false);
			store.Close();
			if (certs.Count == 0) {
				return TzCommandError.CertificateNotFound;
			}
			var dt = new DataTable("Certificate");
			dt.Columns.Add("rawData", typeof(byte[]));
			dt.Rows.Add(certs[0].RawData);
			this.AddOutTable(dt, null, true);
			return TzCommandError.None;
		}

		/// <summary>
		/// Reads the thumbPrint field and runs CheckCertificate on it when it is non-empty. An
		/// empty value, or one that passes the check, returns None.
		/// </summary>
		internal TzCommandError SetRestCertificate() {
			// Prüfen ob DataSet gezuweisen wurde.
			TzCommandError err = this.CheckOnInputValues(this.TZ_CI.ds_in, "Certificate", 1, "thumbPrint", "System.String", -1);

			if (err != TzCommandError.None)
				return err;

			string thumbPrint = this.ds_in.Tables["Certificate"].Rows[0]["thumbPrint"].ToString();

			if (!string.IsNullOrEmpty(thumbPrint)) {
				X509Certificate2 cert;
				err = this.CheckCertificate(thumbPrint, out cert);
				if (err != TzCommandError.None) {
					return err;
				}
			}

			return TzCommandError.None;
		}

		/// <summary>
		/// Imports every certificate from the uploaded "certificate" attachment into the
		/// LocalMachine My store, using the supplied password to open the file, then returns the
		/// updated certificate list.
		/// </summary>
		internal TzCommandError ImportCertificate() {
			// Prüfen ob DataSet gezuweisen wurde.
			TzCommandError err = this.CheckOnInputValues(this.TZ_CI.ds_in, "Certificate", 1, "password", "System.String", -1);

			if (err != TzCommandError.None)
				return err;

			string certPW = this.ds_in.Tables["Certificate"].Rows[0]["password"].ToString();
			// u.U. temporäre Datei mit Zertifikatsdaten wird hochgeladen.
			TzQueryAttachment att = TZ_CI.readQuery.Attachments["certificate"];
			X509Certificate2Collection certificateCollection = new X509Certificate2Collection();
			// MachineKeySet stores private keys in the machine key container, and PersistKeySet
			// keeps them after the in-memory objects are released, so services on the machine can
			// use them.
			certificateCollection.Import(att.filePath, certPW, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet);

			X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
			store.Open(OpenFlags.ReadWrite);

			foreach (var cert in certificateCollection) {
				// Each certificate in the file is added to the store opened for writing, including
				// any chain certificates the file contains.
				store.Add(cert);
			}
			store.Close();
			this.AddOutTable(this.GetCertList(), null, true);
			return TzCommandError.None;
		}

		/// <summary>
		/// Builds a Certificate table with thumbprint, hasPrivateKey and rawData for every
		/// certificate in the LocalMachine My store. The rows are ordered by
		/// X509Certificate2Comparer.
		/// </summary>
		private DataTable GetCertList() {
			DataTable dtCert = new DataTable("Certificate");
			dtCert.Columns.Add("thumbprint", typeof(string));
			dtCert.Columns.Add("hasPrivateKey", typeof(bool));
			dtCert.Columns.Add("rawData", typeof(byte[]));

			var certlist = new List<X509Certificate2>();

			// Open the certificate store. 
			X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
			store.Open(OpenFlags.ReadOnly);
			var enumerator = store.Certificates.GetEnumerator();
			while (enumerator.MoveNext()) {
				var cert = enumerator.Current;
				certlist.Add(cert);
			}
			// The certificates are collected into a list first so they can be sorted before rows
			// are added.
			certlist.Sort(new X509Certificate2Comparer());
			foreach (var cert in certlist) {
				dtCert.Rows.Add(cert.Thumbprint, cert.HasPrivateKey, cert.RawData);
			}
			store.Close();
			return dtCert;
		}

		/// <summary>
		/// For each database of the instance, appends two tables: the clients the user may use for
		/// the given template type, ordered by name, and the TemplateSettings rows (ID and body) of
		/// that type. The first failing step returns its error, and tables already added for
		/// earlier databases stay in the output.
		/// </summary>
		private TzCommandError GetClientList(TzTemplateSettingsType templateType) {
			foreach (ObbenixDB tzdb in this.InstanceSettings.GetDatabases(true)) {
				// hiermit wird die Liste aller verwendeten Klienten ermittelt...
				DataTable dt_client = null;

				// Each database is connected through sqlHelper before it is queried. The result is
				// kept in the shared err field, which is also the final return value.
				this.err = this.sqlHelper.InitSQL(tzdb, null, true, false, false, false, true, null);
				if (this.err != TzCommandError.None) {
					return this.err;
				}

				TzDBManager dbWriter = new TzDBManager(this);
				List<int> clientFIDs = new List<int>();
				// Wenn der aktuelle Nutzer ein admin ist, müssen keine Berechtigungen angewendet werden.
				if (!this.isSysLogin) {
					// Wenn der aktuelle Nutzer kein admin ist, muss auf die Berechtigungen geprüft werden,
					DataTable dt_userClient = null;

					dbWriter.Table = TzTable.UserClient;
					dbWriter.SelFlt = dbWriter.SelFlt.Empty | TzUserClientFilter.ClientFID;
					// 2 == ClientFID
					dbWriter.FrnFlt = dbWriter.FrnFlt.Empty | TzUserClientFrnFilter.sar;
					// 2 == sar
					dbWriter.Criteria.Add(TzUserClientFilter.UserFID, TzSQLOperator.Equal, this.UserID);

					this.err = dbWriter.dbSelect(out dt_userClient);
					if (this.err != TzCommandError.None) {
						return this.err;
					}

					// Filtere die Client raus, die mit den Nutzerberechtigungen übereinstimmen.
					Dictionary<string, SaR> sarList = new Dictionary<string, SaR>();
					foreach (DataRow dr in dt_userClient.Rows) {
						string sar = dr["sar"].ToString();
						SaR saR;
						if (sarList.ContainsKey(sar)) {
							saR = sarList[sar];
						} else {
							saR = new SaR(sar);
							sarList.Add(sar, saR);
						}
						// prüfen ob Recht auf Import von Lieferung besteht
						if ((templateType == TzTemplateSettingsType.Export && saR.Access(TzAccessArea.Import, TzAccessMethod.LST))
							|| (templateType == TzTemplateSettingsType.Import && saR.Access(TzAccessArea.Export, TzAccessMethod.EXE))) {
							clientFIDs.Add((int)dr["clientFID"]);
						}
					}
				}
				dbWriter.Table = TzTable.Client;
				dbWriter.SelFlt = dbWriter.SelFlt.All;
				if (!this.isSysLogin) {
					// Non-system users are limited to the client IDs collected above.
					dbWriter.Criteria.Add(TzClientFilter.ID, TzSQLOperator.In, clientFIDs);
				}
				// Clientliste sortiert nach Namen abfragen.
				dbWriter.Order.Add(TzClientFilter.Name);

				this.err = dbWriter.dbSelect(out dt_client);
				if (this.err != TzCommandError.None) {
					return this.err;
				}

				DataTable dt = null;
				// Vorlagenliste anfordern
				dbWriter.Table = TzTable.TemplateSettings;
				dbWriter.SelFlt = dbWriter.SelFlt.Empty | TzTemplateSettingsFilter.ID | TzTemplateSettingsFilter.body;
				dbWriter.Criteria.Add(TzTemplateSettingsFilter.type, TzSQLOperator.Equal, (int)templateType);

				this.err = dbWriter.dbSelect(out dt);
				if (this.err != TzCommandError.None) {
					return this.err;
				}

				this.AddOutTable(dt_client, this.ds_out, false);
				this.AddOutTable(dt, this.ds_out, false);
			}

			return this.err;
		}

		/// <summary>
		/// Finds a stored template of the given type by the name in TemplateSettings.name. The
		/// template stays null, while the result is still None, when the name is empty or no stored
		/// template matches, so callers must check it for null.
		/// </summary>
		private TzCommandError GetTemplate(TzTemplateSettingsType templateType, out TzTemplateSettings template) {
			template = null;
			// ds_in Daten prüfen.
			TzCommandError err = this.CheckOnInputValues(ds_in, "TemplateSettings", 1, "name", "System.String", -1);
			if (err != TzCommandError.None)
				return err;

			string templateName = ds_in.Tables["TemplateSettings"].Rows[0]["name"].ToString();

			if (templateName != String.Empty) {
				DataTable dt = null;
				TzDBManager dbWriter = new TzDBManager(this);

				dbWriter.Table = TzTable.TemplateSettings;
				dbWriter.SelFlt = dbWriter.SelFlt.Empty | TzTemplateSettingsFilter.body;
				dbWriter.Criteria.Add(TzTemplateSettingsFilter.type, TzSQLOperator.Equal, (int)templateType);

				err = dbWriter.dbSelect(out dt);
				if (err != TzCommandError.None) {
					return err;
				}

				// Each body is deserialized into an export or import settings object, and the
				// names are compared trimmed and case-insensitively. The first match wins.
				foreach (DataRow dr in dt.Rows) {
					TzTemplateSettings tempTemplateSettings = null;
					if (templateType == TzTemplateSettingsType.Export) {
						tempTemplateSettings = new TzExportSettings();
					} else {
						tempTemplateSettings = new TzImportSettings();
					}
					TzConfigManager.Deserialize(tempTemplateSettings, dr["body"].ToString());

					if (tempTemplateSettings.Name.Trim().ToLower() == templateName.Trim().ToLower()) {
						template = tempTemplateSettings;
						return TzCommandError.None;
					}
				}
			}
			return TzCommandError.None;
		}
		#endregion

		#region Helper

		/// <summary>
		/// gets a localized text string from the localization tables.
		/// </summary>
		/// <param name="stringID"></param>
		/// <param name="text"></param>
		/// <returns>localized text if exists.</returns>
		public string GetLocalizationString(int stringID, string text) {
			// Uses a parameterised query on the stringID and the client's LocLanguageID. The
			// fallback text is returned when the query fails or finds no row.
			TzDBManager dbWriter = new TzDBManager(this);
			dbWriter.CommandText = "SELECT * FROM Localization WHERE stringID = @stringID AND locLanguageFID = @locLanguageFID";
			dbWriter.CommandParameters.AddWithValue("@stringID", stringID);
			dbWriter.CommandParameters.AddWithValue("@locLanguageFID", this.LocLanguageID);
			DataTable dt = null;
			if (dbWriter.dbFill("Localization", out dt) != TzCommandError.None)
				return text;
			if (dt.Rows.Count > 0) {
				return (String)dt.Rows[0]["text"];
			}
			return text;
		}
		#endregion

		#region LocalizationTreeItem

		/// <summary>
		/// Computes where a new localization tree node may be placed and which number range it may
		/// use. The Settings table is read into a wizard config and written back as the output
		/// Settings table.
		/// </summary>
		internal TzCommandError bllWizardLocalizationTreeItem() {
			TzCommandError err;
			TzDBManager dbWriter = new TzDBManager(this);
			DataSet ds_in = this.ds_in;

			TzLocalizationTreeItemWizardConfig config = new TzLocalizationTreeItemWizardConfig();
			TzConfigManager.Deserialize(config, ds_in.Tables["Settings"]);

			// check values

			if (config.prevFID > 0) {

				dbWriter.Table = TzTable.LocTreeItem;
				dbWriter.SelFlt = dbWriter.SelFlt.All;
				dbWriter.Criteria.Add(TzLocTreeItemFilter.ID, TzSQLOperator.Equal, config.prevFID);

				TzDataTable dt;
				err = dbWriter.dbSelect(out dt);
				if (err != TzCommandError.None) {
					return err;
				}

				if (dt.Rows.Count != 1) {
					return TzCommandError.ErrorClientSupportInvalidInputData;
				}

				dbWriter.Table = TzTable.LocTreeItem;
				dbWriter.SelFlt = dbWriter.SelFlt.All;
				dbWriter.Criteria.Add(TzLocTreeItemFilter.prevFID, TzSQLOperator.Equal, config.prevFID);

				TzDataTable dt2;
				err = dbWriter.dbSelect(out dt2);
				if (err != TzCommandError.None) {
					return err;
				}

				if (dt2.Rows.Count > 1) {
					return TzCommandError.ErrorClientSupportInvalidInputData;
				}

				// es darf kein nachfolger vorhanden sein.
				if (dt2.Rows.Count == 1) {
					return TzCommandError.ErrorClientSupportLocTreetItemWizardNotNeeded;
				}

				config.parentFID = dt.Rows[0][TzLocTreeItemFilter.parentFID].IntValue;
			} else if (config.parentFID > 0) {
				// Prüfen ob Parentknote vorhanden ist
				dbWriter.Table = TzTable.LocTreeItem;
				dbWriter.SelFlt = dbWriter.SelFlt.All;
				dbWriter.Criteria.Add(TzLocTreeItemFilter.ID, TzSQLOperator.Equal, config.parentFID);

				TzDataTable dt;
				err = dbWriter.dbSelect(out dt);
				if (err != TzCommandError.None) {
					return err;
				}

				if (dt.Rows.Count != 1) {
					return TzCommandError.ErrorClientSupportInvalidInputData;
				}
				//prüfen ob durch den Parentknoten Lücken aufgefüllt werden.
				if (dt.Rows[0][TzLocTreeItemFilter.rangeRest].IntValue != -1) {
					return TzCommandError.ErrorClientSupportLocTreetItemWizardNotNeeded;
				}

				// hole den Nachfolger, sediglich bei dem letzten Elementen ist der Nachfolger auf "0"
				// also hole die die Nummern der Knoten absteigend und nimm den ersten Knoten.
				dbWriter.Table = TzTable.LocTreeItem;
				dbWriter.SelFlt = dbWriter.SelFlt.All;
				dbWriter.Criteria.Add(TzLocTreeItemFilter.parentFID, TzSQLOperator.Equal, config.parentFID);
				dbWriter.Order.Add(TzLocTreeItemFilter.prevFID, System.Windows.Forms.SortOrder.Descending);

				TzDataTable dt2;
				err = dbWriter.dbSelect(out dt2);
				if (err != TzCommandError.None) {
					return err;
				}
				// Es gibt keine Kindknoten
				// sollte prevFID = 0 sein, bleibt die Priorität 1. es kam zu fehlern wenn man den Parentknoten als Prevknoten
				// eintrug.
				if (dt2.Rows.Count == 0) {
					config.prevFID = 0;
				} else {
					config.prevFID = dt2.Rows[0].ID;
				}

			} else {
				// Ersten Knoten des Baums (Rootlevel) soll erstellt werden.
				dbWriter.Table = TzTable.LocTreeItem;
				dbWriter.SelFlt = dbWriter.SelFlt.Empty | TzLocTreeItemFilter.ID;

				int count = 0;
				err = dbWriter.dbCount(out count);
				if (err != TzCommandError.None) {
					return err;
				}

				if (count > 0) {
					return TzCommandError.ErrorClientSupportLocTreetItemWizardNotNeeded;
				}
			}

			// starte die neue Knotenzählung. generell , ohne Berechnung, von 1 bis 1 000 000.
			config.startNum = 1;
			// end ist immer die Länge des Nummernkreises.
			config.stopNum = 1000000;

			// A parent narrows the range to its rangeFrom..rangeTo. For example, a parent covering
			// 1000..1999 gives startNum 1000 and stopNum 1999.
			if (config.parentFID > 0) {
				dbWriter.Table = TzTable.LocTreeItem;
				dbWriter.SelFlt = dbWriter.SelFlt.All;
				dbWriter.Criteria.Add(TzLocTreeItemFilter.ID, TzSQLOperator.Equal, config.parentFID);

				TzDataTable dt;
				err = dbWriter.dbSelect(out dt);
				if (err != TzCommandError.None) {
					return err;
				}
				config.startNum = dt.Rows[0][TzLocTreeItemFilter.rangeFrom].IntValue;
				config.stopNum = dt.Rows[0][TzLocTreeItemFilter.rangeTo].IntValue;
			}

			// A predecessor moves the start past its used range. With rangeTo 1499 and rangeRest
			// -1 the start is 1500, and with rangeRest 1200 it is 1201.
			if (config.prevFID > 0) {
				dbWriter.Table = TzTable.LocTreeItem;
				dbWriter.SelFlt = dbWriter.SelFlt.All;
				dbWriter.Criteria.Add(TzLocTreeItemFilter.ID, TzSQLOperator.Equal, config.prevFID);

				TzDataTable dt;
				err = dbWriter.dbSelect(out dt);
				if (err != TzCommandError.None) {
					return err;
				}

				if (dt.Rows[0][TzLocTreeItemFilter.rangeRest].IntValue == -1) {
					config.startNum = dt.Rows[0][TzLocTreeItemFilter.rangeTo].IntValue + 1;
				} else {
					// der Prevnode hat noch ein Rest der frei ist.
					config.startNum = dt.Rows[0][TzLocTreeItemFilter.rangeRest].IntValue + 1;
				}
			}

			// The size is inclusive. For 1500..1999 it is 500, and for the root default 1..1000000
			// it is 1000000. Zero or less means no numbers remain, as when the predecessor's range
			// ends at the parent's rangeTo.
			config.sizeGroup = config.stopNum - config.startNum + 1;
			if (config.sizeGroup <= 0) {
				return TzCommandError.ErrorClientSupportLocTreetItemWizardNotNeeded;
			}

			DataTable dtResult = TzConfigManager.Serialize(config, "Settings");
			this.AddOutTable(dtResult, null, true);

			return err;
		}

		/// <summary>
		/// Returns the LocTreeItem row whose ID is in the first input row, followed by its
		/// localization rows in the client's language.
		/// </summary>
		internal TzCommandError bllGetLocTreeItem() {
			TzCommandError err;
			TzDBManager dbWriter = new TzDBManager(this);

			DataSet ds_in = this.ds_in;
			TzDataTable dt_ds_in = new TzDataTable(TzTable.LocTreeItem, ds_in);

			int locTreeItemFID = dt_ds_in.Rows[0].ID;

			// hole Row vom LocTreeItem
			DataTable dt_locTreeItem = null;
			dbWriter.Table = TzTable.LocTreeItem;
			dbWriter.SelFlt = dbWriter.SelFlt.All;
			dbWriter.Criteria.Add(TzLocTreeItemFilter.ID, TzSQLOperator.Equal, locTreeItemFID);

			err = dbWriter.dbSelect(out dt_locTreeItem);
			if (err != TzCommandError.None) {
				return err;
			}

			// Rows[0] is read without a count check, so the ID must belong to an existing item.
			TzDataRow dr_locTreeItem = new TzDataRow(dt_locTreeItem.Rows[0]);

			DataTable dt_localization = null;
			// The item's rangeRest value is used as the localization stringID, and -1 means no
			// localization is loaded.
			int localizationFID = dr_locTreeItem[TzLocTreeItemFilter.rangeRest].IntValue;
			// hole die Localization, wenn kein Eintrag am Loctreeitem vorhanden ist, wird eine neue Localization erstellt.
			// bricht der Addvorgang ab, sind unter Umständen "leere/Waisenkinderlocalizations" vorhanden
			// die z.B beim Klienten oder denn Nutzern/Gruppen verwendet werden könnten.
			if (localizationFID != -1) {
				// hole Localisation
				dbWriter.Table = TzTable.Localization;
				dbWriter.SelFlt = dbWriter.SelFlt.All;
				dbWriter.Criteria.Add(TzLocalizationFilter.locLanguageFID, TzSQLOperator.Equal, this.LocLanguageID);
				dbWriter.Criteria.Add(TzLocalizationFilter.stringID, TzSQLOperator.Equal, localizationFID);

				err = dbWriter.dbSelect(out dt_localization);
				if (err != TzCommandError.None) {
					return err;
				}
			}

			// When no localization was loaded, dt_localization is still null and is passed to
			// AddOutTable as it is.
			this.AddOutTable(dt_locTreeItem, null, true);
			this.AddOutTable(dt_localization, null, true);

			return err;
		}
		#endregion
	}
}
