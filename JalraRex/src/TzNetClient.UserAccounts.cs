using System.Security.Cryptography;
using System;
using System.ComponentModel.Design;
using System.Linq;
using System.Security.Principal;
using System.Data;
using System.ServiceProcess;
using System.Runtime.Remoting.Channels;
using IxtaVik;
using JalraRex.MasterDB;
using System.Collections.Generic;


#pragma warning disable 649

namespace JalraRex
{
    public sealed partial class TzNetClient : INetClient
    {
        #region User management

        internal TzCommandError bllSaveUserAccount()
        {
            err = TzDataManager.CheckInputValues(this, TzTable.UserAccount, 1, TzFilter.EmptyFilter
                | TzUserAccountFilter.userID
                | TzUserAccountFilter.userGroupName
                | TzUserAccountFilter.currLocLanguageFID
                | TzUserAccountFilter.name
                | TzUserAccountFilter.login
                | TzUserAccountFilter.isInactive
                | TzUserAccountFilter.useGroupLicense
                | TzUserAccountFilter.licenseName
                | TzUserAccountFilter.sspi
                | TzUserAccountFilter.isAPIUser
                | TzUserAccountFilter.isWebUser
                | TzUserAccountFilter.isObbenixUser
                | TzUserAccountFilter.isAutoAssign
                | TzUserAccountFrnFilter.name);

            if (err != TzCommandError.None)
                return err;

            var tab = ds_in.Tables["UserAccount"];
            tab.Rows[0]["licenseName"] = tab.Rows[0]["licenseName"].ToString().Trim().ToLower();
            var dr = new TzDataRow(tab.Rows[0]);

            int userID = (int)tab.Rows[0]["userID"];
            string userGroupName = (string)tab.Rows[0]["userGroupName"];
            int currLocLanguageFID = (int)tab.Rows[0]["currLocLanguageFID"];
            String name = tab.Rows[0]["name"].ToString();
            String strLogin = tab.Rows[0]["login"].ToString();
            bool useGroupLicense = (bool)tab.Rows[0]["useGroupLicense"];
            bool sspi = (bool)tab.Rows[0]["sspi"];
            bool isInactive = (bool)tab.Rows[0]["isInactive"];
            bool isAPIUser = (bool)tab.Rows[0]["isAPIUser"];
            bool isWebUser = (bool)tab.Rows[0]["isWebUser"];
            bool isObbenixUser = (bool)tab.Rows[0]["isObbenixUser"];
            bool isAutoAssign = (bool)tab.Rows[0]["isAutoAssign"];

            string licenseName = (String)tab.Rows[0]["licenseName"];

            if (!isObbenixUser && !isAPIUser && !isWebUser)
            {
                return TzCommandError.ApplicationTypeNotFilled;
            }

            if (useGroupLicense && licenseName == String.Empty)
            {
                return TzCommandError.NoLicenseNameGiven;
            }

            if (currLocLanguageFID == -1)
            {
                dr[TzUserAccountFilter.currLocLanguageFID].Value = 1;
            }

            var group = sqlHelper.UserGroupService.GetUserGroup(userGroupName, false, true);

            if (group == null && !isInactive)
            {
                return TzCommandError.NoUserGroup;
            }

            var user = sqlHelper.UserService.GetUser(strLogin, false, true);
            
            List<INetClient> changedNCs = new List<INetClient>();

            TzFilter filter;
            if (userID == -1)//new User
            {
                if (!Access(TzAccessMethod.New))
                    return TzCommandError.NoRights;

                if (user != null)
                {
                    return TzCommandError.DupLogin;
                }
                string password = dr[TzUserAccountFrnFilter.passwordUser].StringTrimValue;


                byte[] salt = TzUtils.generateSalt();
                string passwordHash = TzUtils.getHashSHA256(strLogin.ToLower() + password, salt);
                dr[TzUserAccountFilter.passHash].Value = passwordHash;
                dr[TzUserAccountFilter.salt].Value = salt;
                dr[TzUserAccountFilter.lastPasswordChange].Value = TzIxtaVikHelper.SqlDateTime(DateTime.Now);

                user = new UserAccount(dr);
                err = CheckPasswordPolicy(user, password);
                if (err != TzCommandError.None)
                    return err;

                err = sqlHelper.UserService.NewUser(user);
                if (err != TzCommandError.None)
                    return err;

                if (user.isAutoAssign)//wenn autoassign, dann dem user alle clients zuweisen
                {
                    DataSet ds = new DataSet();
                    DataTable dt = ds.Tables.Add("UserClient");
                    dt.Columns.Add("userLogin", typeof(String));
                    dt.Columns.Add("userGroupName", typeof(String));
                    dt.Columns.Add("clientGUID", typeof(Guid));
                    foreach (TzDataRow client in sqlHelper.ClientCache.Clients)
                    {
                        dt.Rows.Add(user.login, user.userGroupName, client[TzClientFilter.clientGUID].GuidValue);
                    }
                    err = bllSetUsedClient(ds, null);
                    if (err != TzCommandError.None)
                        return err;
                }
            }
            else //edit user
            {
                if (!Access(TzAccessMethod.Update))
                    return TzCommandError.NoRights;

                if (user == null)
                {
                    return TzCommandError.InvUserAccount;
                }
                bool ChangeGroups = !TzIxtaVikHelper.EqualNoCase(userGroupName, user.userGroupName);

                if (user.IsAdmin)
                {
                    if (!TzIxtaVikHelper.EqualNoCase(userGroupName, "Administrator") || !user.isInactive && isInactive)
                        if (sqlHelper.UserAccounts.FindAll(x => !x.IsLogin(strLogin) && x.IsAdmin && !x.isInactive && !x.useGroupLicense).Count == 0)
                            return TzCommandError.AdminNotActive;
                }




                filter = TzFilter.EmptyFilter

                    | TzUserAccountFilter.userGroupName
                    | TzUserAccountFilter.currLocLanguageFID
                    | TzUserAccountFilter.name
                    | TzUserAccountFilter.isInactive
                    | TzUserAccountFilter.useGroupLicense
                    | TzUserAccountFilter.licenseName
                    | TzUserAccountFilter.sspi
                    | TzUserAccountFilter.isAPIUser
                    | TzUserAccountFilter.isWebUser
                    | TzUserAccountFilter.isObbenixUser
                    | TzUserAccountFilter.isAutoAssign
                    
                            | TzUserAccountFrnFilter.name

                    ;


                if (ChangeGroups)
                {
                    foreach (var databaseUserGroupName in sqlHelper.UserClientCache.FindUserClients(user.login, Guid.Empty).Select(uc => uc[TzUserClientFrnFilter.databaseName_S].StringTrimValue).Distinct())
                    {
                        err = sqlHelper.GetUserGroupOrCreate(userGroupName, databaseUserGroupName, out UserGroup g);
                        if (err != TzCommandError.None)
                            return err;

                    }
                }

                user.Import(dr, filter);



                err = sqlHelper.UserService.SaveUser(user, filter);
                if (err != TzCommandError.None)
                    return err;

                if (ChangeGroups)
                {
                    foreach (var nc in server2.FindAllClientsByUserID(user.login))
                    {
                        var netClient = nc as TzNetClient;
                        netClient.sar = new SaR(user.sar);
                        changedNCs.Add(netClient);
                    }
                }

            }

            if (useGroupLicense && licenseName != String.Empty)
            {

                int currentInstanceCount = sqlHelper.UserAccounts.Where(x => x.useGroupLicense && !x.isInactive && TzIxtaVikHelper.EqualNoCase(licenseName, x.licenseName)).Count();
                String specifiedLicenseName = TzLicenseManager.GetFileNameByGroup(licenseName);

                if ("license.lic".ToLower().Trim() == specifiedLicenseName.ToLower().Trim())
                {
                    return TzCommandError.InvalidLicenseGroup;
                }

                var licInstance = new TzLicenseInstance(false, specifiedLicenseName);
                if ((licInstance.AllLicenseItems[TzLicenseItemType.ConcurrentLicense] as ITzServerLicenseItem).RestrictionCount > -1
                    && (licInstance.AllLicenseItems[TzLicenseItemType.ConcurrentLicense] as ITzServerLicenseItem).RestrictionCount < currentInstanceCount)
                {

                    return TzCommandError.MaxInstancesReached;
                }
            }


            //Send SAR if necessary:
            foreach (var nc in changedNCs)
                ((TzNetClient)nc).SendSar();

            user.userID = 0;
            filter = user.Row.TableInfo.FilterPrimary.All | TzUserAccountFrnFilter.name;
            filter ^= TzFilter.EmptyFilter |
                TzUserAccountFilter.salt |
                TzUserAccountFilter.passHash |
                TzUserAccountFilter.isLDAP |
                TzUserAccountFilter.userCustomSettings;
            AddOutTable(user.Row.ExportToDataTable(filter));

            return err;
        }


        internal TzCommandError bllChangeUserAccountPassword()
        {
            //Check Input DATA
            if ((err = CheckInputValues(ds_in, "UserAccount", 1
                        , new TzParameter("login", typeof(String))
                        , new TzParameter("newPassword", typeof(String))
                        , new TzParameter("verifyPassword", typeof(String))
                        )) != TzCommandError.None)
                return err;
            var tab = ds_in.Tables["UserAccount"];

            string login = (String)tab.Rows[0]["login"];
            string password = tab.Rows[0]["newPassword"].ToString();
            string password2 = tab.Rows[0]["verifyPassword"].ToString();

            if (password != password2)
                return TzCommandError.PasswordsNotEqual;

            var user = sqlHelper.UserService.GetUser(login, false, true);
            if (user == null)
                return TzCommandError.InvUserAccount;
            err = CheckPasswordPolicy(user, password);
            if (err != TzCommandError.None)
                return err;

            var dr = new TzDataRow(user.Row, true);
            //Change user account
            user.salt = TzUtils.generateSalt();
            user.passHash = TzUtils.getHashSHA256(login.ToLower() + password, user.salt);


            var filter = TzFilter.EmptyFilter
                | TzUserAccountFilter.passHash
                | TzUserAccountFilter.salt
                ;

            err = sqlHelper.UserService.SaveUser(user, filter);
            if (err != TzCommandError.None)
                return err;


            user.loginTryCount = 0;



            sqlHelper.UserService.ProcessCacheData(user, false);

            return err;
        }


        /// <summary>
        /// Return user profile
        /// </summary> 
        internal TzCommandError bllGetProfile()
        {
            //Check Input DATA
            if ((err = CheckInputValues(ds_in, "UserAccount", 1
                        , new TzParameter("login", typeof(String))
                        )) != TzCommandError.None)
                return err;
            var tab = ds_in.Tables["UserAccount"];

            String login = (String)tab.Rows[0]["login"];
            
            var user = sqlHelper.UserService.GetUser(login, false, true);
            if (user == null)
                return TzCommandError.InvUserAccount;
            // the session's own user has its ID in the client database the session uses
            if (user.IsLogin(this.login))
                user.userID = userID;


            var filter = user.Row.TableInfo.FilterPrimary.All
                ^TzUserAccountFilter.salt
                ^TzUserAccountFilter.passHash
                ^TzUserAccountFilter.isLDAP
                ^TzUserAccountFilter.userCustomSettings
                ;

            AddOutTable(user.Row.ExportToDataTable(filter));

            return err;
        }


        /// <summary>
        /// Change user profile
        /// </summary> 
        internal TzCommandError bllChangeProfile()
        {
            TzCommandError err = TzCommandError.None;

            if ((err = CheckInputValues(TZ_CI.ds_in, "UserAccount", 1
                        , new TzParameter("login", typeof(String))
                        , new TzParameter("name", typeof(String))
                        , new TzParameter("street", typeof(String))
                        , new TzParameter("zipCode", typeof(String))
                        , new TzParameter("city", typeof(String))
                        , new TzParameter("country", typeof(String))
                        , new TzParameter("businessEMail", typeof(String))
                        , new TzParameter("businessEMail2", typeof(String))
                        , new TzParameter("privateEMail", typeof(String))
                        , new TzParameter("businessPhone", typeof(String))
                        , new TzParameter("mobilePhone", typeof(String))
                        , new TzParameter("changePassword", typeof(bool))
                        , new TzParameter("passwordUser", typeof(String))
                        , new TzParameter("passwordNew", typeof(String))
                        , new TzParameter("passwordConfirm", typeof(String))
                        )) != TzCommandError.None)
                return err;

            
            var tab = TZ_CI.ds_in.Tables["UserAccount"];


            bool changePassword = (bool)tab.Rows[0]["changePassword"];
            var dr = new UserAccount(tab.Rows[0]);

            String login = dr.login;


            var user = sqlHelper.UserService.GetUser(login, false, true);
            if (user == null)
                return TzCommandError.InvUserAccount;

            TzFilter filter;


            if (changePassword)
            {
                if ((String)tab.Rows[0]["passwordNew"] != (String)tab.Rows[0]["passwordConfirm"])
                    return TzCommandError.PasswordsNotEqual;

                String password = (String)tab.Rows[0]["passwordUser"];
                String passHashDB = user.passHash;
                byte[] saltDB = user.salt;
                string passHash = TzUtils.getHashSHA256(login.ToLower() + password, saltDB);
                if (passHash != passHashDB)
                    return TzCommandError.InvPassword;

                password = (String)tab.Rows[0]["passwordNew"];
                err = CheckPasswordPolicy(dr, password);
                if (err != TzCommandError.None)
                    return err;


                saltDB = TzUtils.generateSalt();
                dr.salt = saltDB;
                dr.passHash = TzUtils.getHashSHA256(login.ToLower() + password, saltDB);

            }



            filter = TzFilter.EmptyFilter
                | TzUserAccountFilter.name
                | TzUserAccountFilter.street
                | TzUserAccountFilter.zipCode
                | TzUserAccountFilter.city
                | TzUserAccountFilter.country
                | TzUserAccountFilter.businessEMail
                | TzUserAccountFilter.businessEMail2
                | TzUserAccountFilter.privateEMail
                | TzUserAccountFilter.businessPhone
                | TzUserAccountFilter.mobilePhone
                ;
            if (changePassword)
                filter |= TzFilter.EmptyFilter | TzUserAccountFilter.passHash | TzUserAccountFilter.salt;


            err = sqlHelper.UserService.SaveUser(dr, filter, false);
            if (err != TzCommandError.None)
                return err;




            AddOutTable(user.Row.ExportToDataTable(dr.Row.TableInfo.FilterPrimary.All
                    ^ TzUserAccountFilter.salt
                    ^ TzUserAccountFilter.passHash
                    ^ TzUserAccountFilter.isLDAP
                    ^ TzUserAccountFilter.userCustomSettings
                ));
            return err;
        }


        internal TzCommandError bllSaveUserCustomSettings()
        {
            TzDBManager dbManager = new TzDBManager((IDBInfo)this, false);
            TzCommandError err = TzCommandError.None;


            if ((err = CheckInputValues(TZ_CI.ds_in, "UserAccount", 1
                                , new TzParameter("userID", typeof(int))
                                , new TzParameter("applicationID", typeof(String))
                                , new TzParameter("settings", typeof(String))
                                )) != TzCommandError.None)
                return err;
            var tab = TZ_CI.ds_in.Tables["UserAccount"];

            String applicationID = tab.Rows[0]["applicationID"].ToString();

            String settings = tab.Rows[0]["settings"].ToString();


            TzDataRow userRow = new TzDataRow(tab.Rows[0]);



            dbManager.Table = TzTable.UserAccount;
            dbManager.SelFlt = dbManager.SelFlt.Empty | TzUserAccountFilter.userCustomSettings;
            dbManager.Criteria.Add(TzUserAccountFilter.userID, TzSQLOperator.Eq, userRow.ID);

            TzDataTable dt = null;
            err = dbManager.dbSelect(out dt);
            if (err != TzCommandError.None)
                return err;


            if (dt == null || dt.Rows.Count != 1)
                return TzCommandError.InvDataRecord;


            TzCustomUserSettings cus = new TzCustomUserSettings();
            TzConfigManager.Deserialize(cus, dt.Rows[0][TzUserAccountFilter.userCustomSettings].StringTrimValue);

            TzCustomSettingsConfigItem customSettingCI = null;
            foreach (TzCustomSettingsConfigItem csci in cus.SettingArray)
            {
                if (csci.ApplicationID == applicationID)
                {
                    customSettingCI = csci;
                    break;
                }
            }


            if (customSettingCI == null)//Create new custom settings
            {
                customSettingCI = new TzCustomSettingsConfigItem();
                customSettingCI.ApplicationID = applicationID;
                cus.SettingArray.Add(customSettingCI);
            }

            customSettingCI.Settings = settings;



            String settingsStr = TzConfigManager.Serialize(cus);


            dbManager.Table = TzTable.UserAccount;
            dbManager.DataRow[TzUserAccountFilter.userCustomSettings].Value = settingsStr;

            dbManager.UpdFlt = dbManager.UpdFlt.Empty | TzUserAccountFilter.userCustomSettings;
            dbManager.Criteria.Add(TzUserAccountFilter.userID, TzSQLOperator.Eq, userRow.ID);

            err = dbManager.dbUpdate();

            return err;
        }


        internal TzCommandError bllGetUserCustomSettings()
        {
            TzDBManager dbManager = new TzDBManager((IDBInfo)this, false);
            TzCommandError err = TzCommandError.None;


            if ((err = CheckInputValues(TZ_CI.ds_in, "UserAccount", 1
                                , new TzParameter("applicationID", typeof(String))
                                , new TzParameter("userID", typeof(int))
                                )) != TzCommandError.None)
                return err;
            var tab = TZ_CI.ds_in.Tables["UserAccount"];

            String applicationID = tab.Rows[0]["applicationID"].ToString();


            TzDataRow userRow = new TzDataRow(tab.Rows[0]);


            dbManager.Table = TzTable.UserAccount;
            dbManager.SelFlt = dbManager.SelFlt.Empty | TzUserAccountFilter.userCustomSettings;
            dbManager.Criteria.Add(TzUserAccountFilter.userID, TzSQLOperator.Eq, userRow.ID);

            TzDataTable dt = null;
            err = dbManager.dbSelect(out dt);
            if (err != TzCommandError.None)
                return err;

            if (dt == null || dt.Rows.Count != 1)
                return TzCommandError.InvDataRecord;


            String settingsStr = dt.Rows[0][TzUserAccountFilter.userCustomSettings].StringTrimValue;


            TzCustomUserSettings cus = new TzCustomUserSettings();
            TzConfigManager.Deserialize(cus, settingsStr);



            String settings = String.Empty;
            foreach (TzCustomSettingsConfigItem csci in cus.SettingArray)
            {
                if (csci.ApplicationID == applicationID)
                {
                    settings = csci.Settings;
                    break;
                }
            }

            var retDT = new DataTable("UserAccount");
            retDT.Columns.Add("settings", typeof(String));
            retDT.Rows.Add(settings);

            AddOutTable(retDT);

            return err;
        }

        #endregion


        /// <summary>
        /// Save user group row
        /// </summary>
        internal TzCommandError bllSaveUserGroup()
        {
            TzCommandError err = TzCommandError.None;
            TzTable tzTable = TzTable.UserGroup;


            err = TzDataManager.CheckInputValues(this, tzTable, 1
                 , TzFilter.EmptyFilter
                 | TzUserGroupFilter.userGroupID
                 | TzUserGroupFilter.userGroupName
                 | TzUserGroupFrnFilter.copyUserGroupRightsFromUserGroup
             );

            if (err != TzCommandError.None)
                return err;


            
            TzDataRow dr = new TzDataRow(GetDataTableIn(tzTable).Rows[0]);


            int userGroupID = dr.ID;
            String userGroupName = dr[TzUserGroupFilter.userGroupName].StringTrimValue;
            if (String.IsNullOrEmpty( userGroupName))
                return TzCommandError.InvDataRecord;

            var group = sqlHelper.UserGroupService.GetUserGroup(userGroupName, false, true);


            if (userGroupID == -1)//new UserGroup
            {
                if (group != null)
                {
                    return TzCommandError.DupUserGroup;
                }


                group = new UserGroup(dr);
                group.isSystem = false;

                group.syncTime = TzIxtaVikHelper.SqlDateTime(DateTime.Now);

                String copyFromUserGroupName = dr[TzUserGroupFrnFilter.copyUserGroupRightsFromUserGroup].StringTrimValue;
                if (String.IsNullOrEmpty(copyFromUserGroupName))
                    return TzCommandError.InvDataRecord;

                var copyFromGroup = sqlHelper.UserGroupService.GetUserGroup(copyFromUserGroupName, false, true);
                if (copyFromGroup == null)
                    return TzCommandError.InvDataRecord;

                group.sar = copyFromGroup.sar;
                {
                    err = sqlHelper.UserGroupService.NewUserGroup(group);
                    if (err != TzCommandError.None)
                        return err;


                    group.Row[TzUserGroupFrnFilter.internalGroup].Value = true;
                }
            }
            else//update UserGroup
            {
                if (group == null)
                    return TzCommandError.InvUserGroup;


                var filter = group.isSystem
                    ? TzFilter.EmptyFilter
                        | TzUserGroupFilter.userGroupLevel

                    : TzFilter.EmptyFilter
                        | TzUserGroupFilter.userGroupLevel
                        | TzUserGroupFilter.isSystem
                    ;

                group.syncTime = TzIxtaVikHelper.SqlDateTime(DateTime.Now);

                group.Import(dr, filter);

                
                sqlHelper.UserGroupService.SaveUserGroup(group, filter);
                
                group.Row[TzUserGroupFrnFilter.internalGroup].Value = false;
            }

            group.userGroupID = 0;
            AddOutTable(group.Row.ExportToDataTable());

            return err;
        }

    }
}
