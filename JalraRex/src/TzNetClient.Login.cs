#region Using Directives

using System;
using System.IO;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;

using IxtaVik;
using TzResult = System.UInt32;

using JalraRex.MasterDB;

#endregion

namespace JalraRex
	{
    public sealed partial class TzNetClient : INetClient
	{

        #region Metods
        internal TzCommandError bllLogin()
		{
			userID = -1;
            userName = string.Empty;
            // The session's time stamp (written on its client by an update import) starts at its login.
            LastTimeStamp = loginTime = DateTime.Now;
            // Since 2.3-7.3
            if (isLogined) return TzCommandError.ERR_LOGIN_ALREADYLOGINED;

            // Since 1.6-10v1.3
            TzCommandError err = TzDataManager.CheckInputValues(this,
				TzTable.GlobalLogin, 1,
				TzFilter.EmptyFilter
            );
            if (err != TzCommandError.ERR_NOERROR)
				return err;

			TzDataRow dr = new TzDataRow(GetDataTableIn(TzTable.GlobalLogin).Rows[0]);
            // Since 1.6-10v4
            string instanceName = dr[TzGlobalLoginFilter.InstanceName].StringTrimValue.ToUpper();
            ObbenixInstance instanceSettings = this.InstanceSettings;
            if (!string.IsNullOrEmpty(instanceName) && !instanceSettings.NameIs(instanceName))
                return this.Redirect(ds_out, instanceName);


            // Since 1.6-13
            if (tcpClient != null && instanceSettings.OnlySSL && string.IsNullOrEmpty(serverCertThumbprint))
                return TzCommandError.ERR_SSL_NCERT_USING;

            string login = dr[TzGlobalLoginFilter.UserName].StringTrimValue;
			string passHash = string.Empty;
			byte[] salt = null;

			string password = dr[TzGlobalLoginFilter.Password].StringTrimValue;
			string passKey = dr[TzGlobalLoginFilter.PassKey].StringTrimValue;
			string locLanguage = dr[TzGlobalLoginFilter.LocLanguage].StringTrimValue;
			string installCode = dr[TzGlobalLoginFilter.InstallationCode].StringTrimValue;
            string clientVersion = dr[TzGlobalLoginFilter.ClientVersion].StringTrimValue;

			bool isAutoClient = dr[TzGlobalLoginFilter.IsAutoClient].BooleanValue;
			bool useSSO = dr[TzGlobalLoginFilter.SSO].BooleanValue;
			bool useSSPI = dr[TzGlobalLoginFilter.SSPI].BooleanValue;

			isSysLogin = dr[TzGlobalLoginFilter.IsSysLogin].BooleanValue;
			bool autoSetContraAccount = dr[TzGlobalLoginFilter.SetContraAccount].BooleanValue;
			bool isAPILogin = dr[TzGlobalLoginFilter.IsAPILogin].BooleanValue;
            bool isTESTLogin = dr[TzGlobalLoginFilter.isTESTLogin].BooleanValue;

            TzVersion version = new TzVersion(dr[TzGlobalLoginFilter.Version].StringTrimValue);
            string appName = dr[TzGlobalLoginFilter.AppName].StringTrimValue;
            string appVersion = dr[TzGlobalLoginFilter.AppVersion].StringTrimValue;

            TzTypesSettings.isDebugMode = isDebug = isTESTLogin;
            this.PID = dr[TzGlobalLoginFilter.PID].GuidValue;

            loginVersion = new TzVersion(dr[TzGlobalLoginFilter.LoginVersion].StringTrimValue);
            userName = login;
            AppID = dr[TzGlobalLoginFilter.AppID].StringTrimValue;

            TzServer.LogMessage(null, $"ID: {IDString} Login: '{(string.IsNullOrEmpty(login) ? "UNKNOWN" : login)}', "
            + $"isAutoClient: {isAutoClient}, "
            + $"isSysLogin: {isSysLogin}, "
            + $"isAPILogin: {isAPILogin}, "
            + $"application: '{(string.IsNullOrEmpty(appName) ? "UNKNOWN" : appName)}', "
            + $"version: {(string.IsNullOrEmpty(appVersion) ? "UNKNOWN" : appVersion)} ");

            // Login sys
            if (isSysLogin)
			{
				#region Login sys

                if (loginVersion < TzTypesSettings.LoginVersion)
                {
                    this.AddErrorMessage(TzLocalization.CreateText(261612, "Login not compatible. Please update Obbenix first."));
                    return TzCommandError.ERR_LOGIN_WRONGVERSION;
                }

                if (string.IsNullOrEmpty(login))
					return TzCommandError.ERR_LOGIN_INCORRECTLOGIN;

				if (remoteInfo != null)
				{
					IPAddress remoteIP = remoteInfo.Address;

					if (!instanceSettings.AllowRemoteConnections &&
						!IPAddress.IsLoopback(remoteIP) &&
						!IPAddress.IsLoopback(this.Server.ListenAddress))
					{
						// get IP addresses for current computer name
						IPHostEntry computerIP = Dns.GetHostEntry(Dns.GetHostName());
						bool allowConnections = false;
						foreach (IPAddress ip in computerIP.AddressList)
						{
							// comparing client and local IP Addresses
							if (object.Equals(ip, remoteIP))
							{
								allowConnections = true;
								break;
							}
						}

						if (!allowConnections)
                            return TzCommandError.ERR_NETWORK_FOREIGNCLIENT;
					}
				}

				// Since 1.7.1
				string sysCertThumbprint = instanceSettings.SysCertThumbprint;
				if (!string.IsNullOrEmpty(sysCertThumbprint) && !string.IsNullOrEmpty(instanceSettings.CertThumbprint))
				{
					if (string.IsNullOrEmpty(certThumbprint) || (sysCertThumbprint != certThumbprint && certThumbprint == serverCertThumbprint))
						return TzCommandError.ERR_SYSLOGIN_NOCERTPROVIDED;
					if (sysCertThumbprint != certThumbprint)
						return TzCommandError.ERR_SYSLOGIN_WRONGCERT;
				}

				if (string.IsNullOrEmpty(passKey))
				{
					if (!StringComparer.OrdinalIgnoreCase.Equals(instanceSettings.SysLogin, login) ||
						instanceSettings.SysPassword != password)
						return TzCommandError.ERR_LOGIN_INCORRECTLOGIN;

					salt = instanceSettings.Salt;
					passHash = instanceSettings.SysPassHash;
				}
				else 
				{
					if (!StringComparer.OrdinalIgnoreCase.Equals(instanceSettings.SysLogin, login))
						return TzCommandError.ERR_LOGIN_INCORRECTLOGIN;

					login = instanceSettings.SysLogin;
					salt = instanceSettings.Salt;
					passHash = instanceSettings.SysPassHash;

					string passkey = instanceSettings.GeneratePassKey(installCode.ToUpper(), null, null, null);

					if (passKey != passkey)
						return TzCommandError.ERR_LOGIN_INCORRECTLOGIN;
				}

				this.userName = this.login = login = instanceSettings.SysLogin;
				this.SAR.SetAdminRights();

                TzLicenseManager.LicenseInstances.Add(this.Login, string.Empty);

                err = bllGetServerSettings();
                if (err != TzCommandError.ERR_NOERROR)
                    return err;

                err = bllGetState();
                if (err != TzCommandError.ERR_NOERROR)
                    return err;
            }
			#endregion

			// not sysLogin
			else
			{
                // Since 1.7-7.1
                if (!server2.IsRunning && !server2.IsInitServer)
                    return TzCommandError.ERR_NETWORK_NOSERVERRUNNING;

				// Since 1.7
				if (loginVersion == new TzVersion("1.0"))
				{
					hideUserClients = true;
					isAutoClient = false;
					if (!string.IsNullOrEmpty(passKey) && string.IsNullOrEmpty(login))
					{
						foreach (UserAccount ua in sqlHelper.UserAccounts)
						{
							string info = instanceSettings.GeneratePassKey(installCode.ToUpper(), ua.login.ToLower(), ua.passHash, ua.salt);
							if (info == passKey)
							{
								login = ua.login;
								break;
							}
						}
					}
				}

			    if (string.IsNullOrEmpty(login))
                    return TzCommandError.ERR_LOGIN_INCORRECTLOGIN;

                // Since 2.3-6.1
                UserAccount user = sqlHelper.UserService.GetUser(login, false, true);
                if (user == null)
                    return TzCommandError.ERR_LOGIN_INCORRECTLOGIN;

                if (user.loginTime == SqlDateTime.MinValue.Value)
                    passKey = string.Empty;

                if (user.loginTryCount == 0)
                {
                    user.loginTryTime = DateTime.Now;
                    sqlHelper.UserService.ProcessCacheData(user);
                }

                int waitLoginTime = user.GetWaitLoginTime();
                if (waitLoginTime > 0)
                {
                    TimeSpan ts = new TimeSpan(0, 0, waitLoginTime);
                    string reason = string.Empty;

                    if (ts.TotalMinutes < 1)
                        reason = string.Format("Wait {0} sec", (int)ts.TotalSeconds);
                    else if (ts.TotalHours < 1)
                        reason = string.Format("Wait {0} min(s) {1} sec", (int)ts.TotalMinutes, (int)(ts.Subtract(TimeSpan.FromMinutes((int)ts.TotalMinutes))).TotalSeconds);
                    else if (ts.TotalDays < 1)
                        reason = string.Format("Wait {0} hour(s) {1} min", (int)ts.TotalHours, (int)(ts.Subtract(TimeSpan.FromHours((int)ts.TotalHours))).TotalMinutes);
                    else
                        reason = string.Format("Wait {0} days", (int)ts.TotalDays);

                    this.AddErrorMessage($"{TzLocalization.CreateText(520169, "Cannot log in: You've entered the wrong password too many times")}. {reason}");

                    return TzCommandError.ERR_LOGIN_WRONGVERSION;
                }
                user.loginTryCount++;
                user.loginTryTime = DateTime.Now;
                sqlHelper.UserService.ProcessCacheData(user);

                this.login = login;
                this.userName = user.name;
                this.locLanguageID = user.currLocLanguageFID;
                this.isUUL = user.useGroupLicense;
                this.sar = new SaR(user.sar);
                passHash = user.passHash;
                salt = user.salt;

                string licFName = string.Empty;

                if (isUUL)
                  licFName = TzLicenseManager.GetFileNameByGroup(user.licenseName);

                TzLicenseManager.LicenseInstances.Add(this.Login, licFName);
                this.AllowMultipleConnections = isAPILogin;


                #region Check USER types

                if (AppID == "OBBENIX WEB")
                {
                    if (!(TzLicenseManager.LicenseInstances[Login].AllLicenseItems[TzLicenseItemType.LIC_CLIENT] as TzUserAccountLicenseItem).IsTopalino
                        && !TzLicenseManager.LicenseInstances[Login].IsLicesed(TzLicenseItemType.LIC_PELLAREX))
                        return TzCommandError.ERR_WEBCLIENT_NOLICENSE;

                    if (!user.isWebUser)
                        return TzCommandError.ERR_USERACCOUNT_NOTWEBAPPUSER;

                    this.AllowMultipleConnections = true;
                }
                else if (AppID == "OBBENIX Client")
                {
                    if (user.isAPIUser)
                        return TzCommandError.ERR_USERACCOUNT_NOTCLIENTUSER;

                    if (!user.isObbenixUser)
                        return TzCommandError.ERR_USERACCOUNT_NOTTOPCLIENTUSER;
                }
                else
                {
                    if (user.isAPIUser)
                        this.AllowMultipleConnections = true;
                    else if (!user.isObbenixUser)
                        return TzCommandError.ERR_USERACCOUNT_NOTTOPUSER;
                }
                #endregion

                if (useSSPI)
				{
					if (!user.sspi)
						return TzCommandError.ERR_LOGIN_NONTYPESSPI;
				}
				else if (string.IsNullOrEmpty(passKey))
                {
                    if (TzUtils.getHashSHA256(login.ToLower() + password, salt) != passHash)
                            return TzCommandError.ERR_LOGIN_INCORRECTLOGIN;

                    // Since 1.6-12
                    TzCommandError edtResult = this.CheckPasswordPolicy(user, password);
                    if (edtResult != TzCommandError.ERR_NOERROR)
                    {
                        user.loginTryCount = 0;
                        sqlHelper.UserService.ProcessCacheData(user);

                    
                        this.SendMessage(TzLocalization.GetEnumText(edtResult), TzCommandError.ERR_NOERROR);
                    }
                }
				else
				{
                    string info = instanceSettings.GeneratePassKey(installCode.ToUpper(), login.ToLower(), passHash, salt);

					if (passKey != info)
					{
						return TzCommandError.ERR_LOGIN_INCORRECTLOGIN;
					}
				}


                user.loginTryCount = 0;
                sqlHelper.UserService.ProcessCacheData(user);

				if (user.isInactive)
					return TzCommandError.ERR_LOGIN_CONNECTIONDENIED;
                

                // Since 1.7.1
                if (!string.IsNullOrEmpty(user.certThumbprint))
                {
                    if (string.IsNullOrEmpty(certThumbprint) || (user.certThumbprint != certThumbprint && certThumbprint == serverCertThumbprint))
                        return TzCommandError.ERR_SYSLOGIN_NOCERTPROVIDED;
                    if (user.certThumbprint != certThumbprint)
                        return TzCommandError.ERR_SYSLOGIN_WRONGCERT;
                }


                // Since 1.7.2
                if (user.isMobileUser)
                {
                    if (this.CheckOnInputValues(
                        ds_in, TzTable.LicenseInfo.ToString(), 1,
                        "installCode", "System.String", -1,
                        "computerName", "System.String", -1) == TzCommandError.ERR_NOERROR)
                    {
                        if (ds_in.Tables["LicenseInfo"].Rows[0]["installCode"].ToString().Replace("-", string.Empty).ToUpper().Trim() == user.installCode.Replace("-", string.Empty).ToUpper() &&
                            ds_in.Tables["LicenseInfo"].Rows[0]["computerName"].ToString().ToUpper().Trim() == user.computerName.ToUpper())
                        {
                            DataTable licenseTable = ds_out.Tables.Add("LicenseFile");
                            licenseTable.Columns.Add("fileText", typeof(String));
                            DataRow dr0 = licenseTable.NewRow();
                            dr0["fileText"] = TzLicenseServer.GetLicenseFile();
                            licenseTable.Rows.Add(dr0);
                        }
                    }
                }

                // Since 1.7.13
                if (server2.IsInitServer)
                {
                    // This code for global scenario
                    if (!instanceSettings.DBSettings.Databases.Any(x => x.isUpdateNeeded.HasValue && !x.isUpdateNeeded.Value))
                    {
                        return TzCommandError.ERR_NETWORK_NOSERVERRUNNING;
                    }
                }

                // Get DB storages and clients
                if ((!user.IsAdmin) &&
                    (!this.Access(TzAccessArea.SAR_BASIC, TzAccessMethod.OBBENIX_DATABASES)))
                {
                    cmdInfo.accessed = true;

                    List<TzDataRow> unavailables;
                    List<ObbenixDB> dbList;
                    List<string> dbClientsList;
                    GetDBStoragesAndClients(this.login, out unavailables, out dbList, out dbClientsList);

                    if (dbList.Count == 0)
                        return TzCommandError.ERR_LOGIN_DB_ACCESSDENIED;
                }



                List<UserAccount> clients = sqlHelper.GetDBUsersByLogin(login, true);
                bool isFirstCall = clients.Count == 0;

                
                UserAccount currUC = null;

				if (isFirstCall)
				{
                    isAutoClient = false;
                    currUC = new UserAccount(user);
                    noUserClients = true;
                }
				else if (clients.Count > 0)
				{
					currUC = clients[0];
				}

				this.userID = currUC.userID;

				// Since 1.6-11
                if (string.IsNullOrEmpty(user.sar))
                {
                    err = TzCommandError.INT_FAULTCHECKSAR;
                    TzServer.LogMessage("TzNetClient.bllLogin", string.Format("FAULT: UserAccount '{0}' - sar is empty", this.login));
                    return err;
                }

				// check the permisson for this action
				if (!Access())
					return TzCommandError.ERR_LOGIN_ACCESSDENIED;

				try
				{
					#region Save Client Settings

					if (isAutoClient)
					{
						// Since 1.7.15
						TzDataRow drUserClient = sqlHelper.FindUserClient(currUC.login);
						Guid currClientGUID = drUserClient == null 
                            ? Guid.Empty 
                            : drUserClient[TzUserClientFrnFilter.ReceiveClientGUID].GuidValue;
						if (currClientGUID != currUC.currClientGUID)
						{
							err = SetDefaultClient(ref currClientGUID, this.login);
							if (err != TzCommandError.ERR_NOERROR)
								return err;

							currUC.currClientGUID = currClientGUID;
						}
						
						err = SetClient(currUC.currClientGUID, null, true, false);	
						if (err != TzCommandError.ERR_NOERROR)
							return err;
					}

					err = ApplyUserClient(ds_out, false);
					if (err != TzCommandError.ERR_NOERROR)
						return err;
					#endregion

					
					bool sendLoc = sqlHelper.DB == null;
					TzVersion localVersion = new TzVersion();
					string localLocName = null;

					TzDBManager db = sqlHelper.DBM;

                    #region Load Localizations
                    TzLocalizationFiles defLocalizations = null;

                    if (LocLanguageID == -1 || sendLoc)
                    {
                        if (defLocalizations == null) defLocalizations = new TzLocalizationFiles();

                        int lngID = LocLanguageID;
                        if (lngID == -1) lngID = TzTypesSettings.ProductLanguageFID;

                        string locName = TzLocLanguageUtils.GetLanguageByID(lngID);

                        TzXMLFile lFile = defLocalizations.Files.Find(delegate (TzXMLFile x)
                        {
                            return TzIxtaVikHelper.EqualNoCase(x.Name, locName);
                        });

                        localVersion = lFile.version;
                        localLocName = lFile.Name;


                        if (LocLanguageID == -1)
                        {
                            user.currLocLanguageFID = locLanguageID = TzTypesSettings.ProductLanguageFID;

                            // change user.currLocLanguageFID !!!
                            err = sqlHelper.UserService.SaveUser(user, TzFilter.EmptyFilter | TzUserAccountFilter.CurrLocLanguageFID, true);
                            if (err != TzCommandError.ERR_NOERROR)
                                return err;
                        }
                    }
                    else
                    {
                        // Since 1.7.15
                        db.Table = TzTable.LocLanguage;
                        db.SelFlt = db.SelFlt.All;

                        db.Criteria.Add(TzLocLanguageFilter.locLanguageID, TzSQLOperator.ISEQUALTO, LocLanguageID);

                        TzDataTable usDT = null;
                        err = db.dbSelect(out usDT);
                        if (err != TzCommandError.ERR_NOERROR)
                            return err;

                        localVersion = new TzVersion(usDT.Rows[0][TzLocLanguageFilter.Version].StringValue);
                        localLocName = usDT.Rows[0][TzLocLanguageFilter.Name].StringValue;
                    }

					DataTable locTable = null;

					if (sendLoc)
					{
						#region Send Localization

						if (defLocalizations == null) defLocalizations = new TzLocalizationFiles();

						// Send default localization
						locTable = new TzDataTable(TzTable.LocLanguage).Export();

						foreach (TzLocalizationFile locFile in defLocalizations.Files)
						{					
							using (DataSet ds = new DataSet())
							{
								ds.ReadXml(locFile.FilePath, XmlReadMode.Auto);
								TzDataRow locRow = new TzDataRow(ds.Tables["LocLanguage"].Rows[0]);
								locRow.ExportToDataRow(locTable);
							}
						}

						#endregion
					}
					else
					{
						#region Providing Up to Date Localization DataTable

						// Since 1.7.15
						db.Table = TzTable.LocLanguage;
						db.SelFlt = db.SelFlt.All;
						db.Order.Add(TzLocLanguageFilter.Name);

						err = db.dbSelect(out locTable);
						if (err != TzCommandError.ERR_NOERROR)
							return err;

						#endregion
					}

					AddOutTable(locTable);

					if (locLanguage != localLocName || version != localVersion)
					{
						#region Sending localized dialogs

						if (defLocalizations == null) defLocalizations = new TzLocalizationFiles();

						TzDataTable defLangDT = new TzDataTable(TzTable.LocLanguage);


						DataTable dialogTable = null;

						foreach (TzLocalizationFile locFile in defLocalizations.Files)
						{
							using (DataSet ds = new DataSet())
							{
								ds.ReadXml(locFile.FilePath, XmlReadMode.Auto);
								TzDataRow locRow = new TzDataRow(ds.Tables["LocLanguage"].Rows[0]);
								defLangDT.Rows.Add(locRow);

								if (TzIxtaVikHelper.EqualNoCase(localLocName, locRow[TzLocLanguageFilter.Name].StringTrimValue))
								{
									dialogTable = ds.Tables["Localization"];
									if (dialogTable != null)
										ds.Tables.Remove(dialogTable);
									AddOutTable(dialogTable);
									break;
								}
							}
						}
						#endregion
					}
                    #endregion
				}
				catch (Exception)
				{
					if (err == TzCommandError.ERR_NOERROR)
						err = TzCommandError.INT_FAULTCONSTRLOC;
					throw;
				}
            }
            // Since 2.3-7.3
            this.installationCode = installCode;

            this.isAutoSetContraAccount = autoSetContraAccount;

            if (isSysLogin)
            {
                this.isLogined = true;
            }
            else
            {
                if (!this.isLogined)
                {
                    err = this.server2.AddLoginUser(useSSO, this);
                    if (err != TzCommandError.ERR_NOERROR)
                        return err;
                }

                this.CanSaveConfigs = true;
            }

			// if valid, then generate hash code
			if (string.IsNullOrEmpty(passKey))
				passKey = instanceSettings.GeneratePassKey(installCode.ToUpper(), login.ToLower(), passHash, salt);


            string version2 = TzUtils.GetFileVersion();

			DataTable infoTable = new DataTable("Info");
			infoTable.Columns.Add("productVersion", typeof(string));
			infoTable.Columns.Add("installationCode", typeof(string));
			infoTable.Columns.Add("login", typeof(string));
			infoTable.Columns.Add("isSysLogin", typeof(bool));
			infoTable.Columns.Add("passkey", typeof(string));
            infoTable.Columns.Add("ID", typeof(Guid));
            infoTable.Columns.Add("instance", typeof(string));
            infoTable.Columns.Add("compatibleResult", typeof(int));
            infoTable.Columns.Add("setupX64", typeof(int));
            infoTable.Columns.Add("setupX86", typeof(int));

			DataRow row = infoTable.NewRow();
			row["productVersion"] = version2;
			row["installationCode"] = TzLicenseManager.LicenseInstance.NativeInstallCode;
			row["login"] = this.login;
			row["isSysLogin"] = isSysLogin;
			row["passkey"] = passKey;
			row["ID"] = ID;
            row["instance"] = instanceSettings.Name;
            row["compatibleResult"] = TzUtils.VersionCompatible(clientVersion, version2);

            // Since 3.0-4
            string sfPath = TzTypesSettings.GetSetupPath(true);
            if (System.IO.File.Exists(sfPath))
            {
                row["setupX64"] = (int)(new System.IO.FileInfo(sfPath)).Length;
            }

            string sfPath86 = TzTypesSettings.GetSetupPath(false);
            if (System.IO.File.Exists(sfPath86))
            {
                row["setupX86"] = (int)(new System.IO.FileInfo(sfPath86)).Length;
            }

            infoTable.Rows.Add(row);
			AddOutTable(infoTable);

            return err;
        }


        internal TzCommandError bllLogout()
		{
            this.isLogined = false;

            if (!isSysLogin)
            {
                try
                {
                    if (ds_in.Tables.Count > 0 && CanSaveConfigs)
                    {
						err = this.SaveUserConfig();
						if (err != TzCommandError.ERR_NOERROR)
							return err;

						bool toSave = true;
						if ((err = sqlHelper.InitSQL(
                            null, null,
                            true, true, false, false, 
                            // Since 1.6.1
                            true, null, true, false, null, false, null)) != TzCommandError.ERR_NOERROR)
                        {
                            if (err == TzCommandError.ERR_TIMEOUT)
                            {
                                TzServer.LogMessage("TzNetClient.bllLogout", string.Format("Lock DB failed. [{1}]", Cmd, sqlHelper.LockInfo.ToLog()));
                                toSave = false;
                            }
                            else
                                return err;
                        }

                        if (toSave)
                        {
                            TzDBManager dbm = new TzDBManager(this as IDBInfo);
                            dbm.CheckLicense = false;
                            dbm.AutoResetCheckLicense = false;

                            err = SaveUserClientConfig();
                            if (err != TzCommandError.ERR_NOERROR)
                                return err;


                            err = SaveClientConfig();
                            if (err != TzCommandError.ERR_NOERROR)
                                return err;


                            err = dbm.dbCheckAndDeleteTable(
                                TzDBDataViewManager.GetTempTableName(this));
                            if (err != TzCommandError.ERR_NOERROR)
                                return err;
                        }

                        // Since 3.0-20
                        if (err != TzCommandError.ERR_NOERROR)
                        {
                            TzServer.LogMessage("TzNetClient.bllLogout", $"Err: {err}");
                            err = TzCommandError.ERR_NOERROR;
                        }
                    }

                    if ((err = Server.RemoveLoginUser(this)) != TzCommandError.ERR_NOERROR)
                        return err;
                }
                catch (Exception)
                {
                    if (err == TzCommandError.ERR_NOERROR)
                        err = TzCommandError.INT_FAULTCONSTRLOC;

                    throw;
                }
                finally
                {
                    this.ResetIDs();
                }
            }
			return err;
        }
		

		// Since 1.7.13
        // this method reconnect client if connection is broken
		internal TzCommandError bllReconnect()
		{
			TzCommandError result = bllLogin();
			if (result != TzCommandError.ERR_NOERROR)
				return result;

            this.QueueMethod((aError, aResult) =>
            {
                if (aError == TzCommandError.ERR_NOERROR)
                    SendMessage(TzLocalization.CreateText(520104, "Client '{0}' reconnected successfully", this.UserName), TzCommandError.ERR_NOERROR);
            }, null);


			return result;
		}


		// GeneratePasskey for orphans
		internal TzCommandError bllGeneratePasskey()
		{
            // Checking input values

            TzCommandError result = TzDataManager.CheckInputValues(this,
                TzTable.GlobalLogin, 1,
                TzFilter.EmptyFilter
                | TzGlobalLoginFilter.UserName
                | TzGlobalLoginFilter.Password
                | TzGlobalLoginFilter.IsSysLogin
                | TzGlobalLoginFilter.InstallationCode);
            if (result != TzCommandError.ERR_NOERROR)
                return result;

            TzDataRow dr = new TzDataRow(GetDataTableIn(TzTable.GlobalLogin).Rows[0]);
            string login = dr[TzGlobalLoginFilter.UserName].StringValue;
            bool isSysLogin = dr[TzGlobalLoginFilter.IsSysLogin].BooleanValue;
            string password = dr[TzGlobalLoginFilter.Password].StringValue;
            string installCode = dr[TzGlobalLoginFilter.InstallationCode].StringValue;
            byte[] salt = null;
            string passHash;

            TzDBManager dbm = new TzDBManager(this as IDBInfo);

            if (isSysLogin)
			{
                if (TzServer.Settings.Current.SysLogin != login ||
					password != TzServer.Settings.Current.SysPassword)
					return TzCommandError.ERR_LOGIN_INCORRECTLOGIN;

                salt = TzServer.Settings.Current.Salt;
                passHash = TzServer.Settings.Current.SysPassHash;
            }
            else
            {
                TzDataTable dt = null;

                dbm.Table = TzTable.UserAccount;
                dbm.SelFlt = dbm.SelFlt.Empty
                    | TzUserAccountFilter.PassHash
                    | TzUserAccountFilter.Salt;
                dbm.FrnFlt = dbm.FrnFlt.Empty;

                dbm.Criteria.Add(TzUserAccountFilter.Login, TzSQLOperator.ISEQUALTO, login);

                result = dbm.dbSelect(out dt);
                if (result != TzCommandError.ERR_NOERROR)
                    return result;

                if (dt == null || dt.Rows.Count == 0)
                    return TzCommandError.ERR_LOGIN_INCORRECTLOGIN;

                TzDataRow row = dt.Rows[0];
                passHash = row[TzUserAccountFilter.PassHash].StringTrimValue;
                salt = row[TzUserAccountFilter.Salt].BytesValue;

                string testPassHash = TzUtils.getHashSHA256(login.ToLower() + password, salt);
                if (passHash != testPassHash)
                    return TzCommandError.ERR_LOGIN_INCORRECTLOGIN;
            }

            DataTable dtOut = new DataTable("PassKey");
            dtOut.Columns.Add("passkey", typeof(string));
            dtOut.Rows.Add(dtOut.NewRow());
            dtOut.Rows[0]["passkey"] =
                TzServer.Settings.Current.GeneratePassKey(installCode.ToUpper(), login.ToLower(), passHash, salt);

            this.AddOutTable(dtOut);

            return result;
        }
		// end GeneratePasskey for orphans


		// Since 1.6-8v2
		internal TzCommandError bllGetGlobalClients()
		{
			return this.GetGlobalClients();
		}

		#endregion
	}
}
