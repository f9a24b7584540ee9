/*
 * Imports and exports user accounts, and registers them with the user store reached through the
 * client's SQL helper. Import joins the incoming accounts with auto-assigned accounts for a new
 * client, numbering the added rows after the highest incoming user ID, and runs the base import
 * only when there is user data. Each row whose login is already linked to this database is mapped
 * to that user. Any other row is created, or copied from an existing login, given a user group in
 * this database, saved, read back and linked to the database. Export writes every account without
 * its password fields and flagged with isNewPassword.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using JalraRex.MasterDB;
using IxtaVik;

namespace JalraRex
{
    class TzUserAccountManager : TzTableManager
    {
        override internal TzTable TableEnum { get { return TzTable.UserAccount; } }

        override internal TzCommandError Import()
        {
            TzCommandError lLastError = TzCommandError.NoError;


            List<TzDataRow> users = new List<TzDataRow>();

            bool withUserData = parent.withUserData;

            // Logins are compared without regard to letter case, so logins that differ only in
            // case count as one user.
            var dbUserLogins = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            int lastUserID = 0;
            // Without user data the incoming rows are discarded, but accounts can still be added
            // below for a new client.
            if (dt != null)
            {
                if (withUserData)
                {
                    foreach (DataRow dataRow in dt.Rows)
                    {
                        var login = (string)dataRow["login"];
                        if (!dbUserLogins.Contains(login))
                        {
                            dbUserLogins.Add(login);
                        }
                        var id = (int)(dataRow["userID"]);
                        if (id > lastUserID)
                        {
                            lastUserID = id;
                        }
                    }
                }
                else
                {
                    dt.Rows.Clear();
                }
            }

            if (parent.IsNewClient)
            {
                var cliBase = TZ_CI as TzNetClient;
                // The logged-in login counts as already present unless it is a system login, so
                // that account is not added again.
                if(!TZ_CI.IsSysLogin && !dbUserLogins.Contains(((IDBInfo)TZ_CI).Login))
                    dbUserLogins.Add(((IDBInfo)TZ_CI).Login);

                // Only active accounts marked for auto-assignment whose login is not already
                // present are added.
                users.AddRange(cliBase.sqlHelper.UserAccounts.FindAll(x => x.isAutoAssign && !x.isInactive && !dbUserLogins.Contains(x.login)).Select(u => u.Row).ToArray());
            }

            if (users.Count > 0)
            {
                // Adding accounts turns on the base import even when the import carried no user
                // data.
                withUserData = true;
                TzDataTable dtables = TzDataTable.FromList(users, null);
                foreach (TzDataRow item in dtables.Rows)
                {
                    // IDs continue after the highest incoming ID. With a highest userID of 7 and
                    // two added accounts, they get 8 and 9; with no incoming rows they start at 1.
                    item.ID = ++lastUserID;
                }
                // Added rows go into the existing incoming table when there is one. Otherwise they
                // are added to the incoming data set as a new table.
                if (dt != null)
                {
                    foreach (TzDataRow row in dtables.Rows)
                    {
                        row.ExportToDataRow(dt, dtables.TableInfo.FilterPrimary);
                    }
                }
                else
                {
                    DS_IN.Tables.Add(dtables.Export());
                }
            }

            if (withUserData)
            {
                lLastError = base.Import();
                return lLastError;
            }
            return lLastError;
        }

        public override TzCommandError ImportRow(TzDataRow row, bool allowErrors)
        {
            TzCommandError lLastError = TzCommandError.NoError;
            TzNetClient client = (TzNetClient)TZ_CI;
            var login = row[TzUserAccountFilter.Login].StringTrimValue;
            var dbID = client.sqlHelper.DBID;
            // A user found for this login and database with a userID other than -1 is reused
            // through OnUseRow. Every other row goes through OnImportRow.
            var oldUser = client.sqlHelper.FindUser(login, dbID);
            if (oldUser != null && oldUser.userID != -1)
            {
                lLastError = OnUseRow(row.ID, oldUser.userID);
            }
            else
            {
                lLastError = OnImportRow(row);
            }
            return lLastError;
        }
        
        override internal TzCommandError OnImportRow(TzDataRow row)
        {
            TzCommandError lLastError = TzCommandError.NoError;
            TzNetClient client = (TzNetClient)TZ_CI;

            var login = row[TzUserAccountFilter.Login].StringTrimValue;
            // This lookup passes only the login, not the database ID that ImportRow uses.
            var oldUser = client.sqlHelper.FindUser(login);
            var databaseID = client.sqlHelper.DBID;

            string userGroupName = "Guest";
            if (oldUser == null)
            {
                //new user

                TzDataRow uGroup = parent.FindRow(TzTable.UserGroup, row[TzUserAccountFilter.UserGroupFID].IntValue);
                if (uGroup != null)
                {
                    userGroupName = uGroup[TzUserGroupFilter.UserGroupName].StringTrimValue;
                }
                // A new account gets a fresh salt, a password that is the SHA-256 hash of its
                // lowercased login with that salt, the isNewPassword flag and the current time as
                // its last password change.
                byte[] salt = TzUtils.generateSalt();
                row[TzUserAccountFilter.Salt].Value = salt;
                row[TzUserAccountFilter.Password].Value = TzUtils.getHashSHA256(login.ToLower(), salt);
                row[TzUserAccountFilter.isNewPassword].Value = true;
                row[TzUserAccountFilter.LastPasswordChangeDate].Value = TzIxtaVikHelper.SqlDateTime(DateTime.Now);
            }
            else
            {
                userGroupName = oldUser.userGroupName;
                // The existing account's data replaces the incoming row, but the row keeps the ID
                // it had in the import data. A language of -1 falls back to the product language.
                int oldID = row.ID;
                row.Import(oldUser.Row);
                row.ID = oldID;
                if (row[TzUserAccountFilter.Language].IntValue == -1)
                {
                    row[TzUserAccountFilter.Language].Value = TzTypesSettings.ProductLanguageFID;
                }
            }

            //try to find user group else create group
            var userGroup = client.sqlHelper.FindUserGroup(userGroupName, databaseID);
            // The group is looked up by name in this database and created when missing. A newly
            // created group also sets isNewPassword on the account.
            if (userGroup == null)
            {
                lLastError = client.sqlHelper.GetUserGroupOrCreate(userGroupName, databaseID, out userGroup);
                if (lLastError != TzCommandError.NoError)
                    return lLastError;

                //set to update the imported user too (no import when does not exists already, that no updates that user)
                row[TzUserAccountFilter.UserGroupFID].Value = userGroup.userGroupID;
                row[TzUserAccountFilter.isNewPassword].Value = true;
            }
            else
            {
                //update with database id 
                row[TzUserAccountFilter.UserGroupFID].Value = userGroup.userGroupID;
            }

            row[TzUserAccountFrnFilter.UserGroup].Value = userGroupName;

            lLastError = base.OnImportRow(row);
            if (lLastError != TzCommandError.NoError)
                return lLastError;

            // After the base insert, the account is read back with all fields, filtered on dbID,
            // to obtain the stored row.
            dbm.DataRow = row;

            dbm.AutoSetDBID = true;
            dbm.SelFlt = dbm.SelFlt.All;
            dbm.FrnFlt = dbm.FrnFlt.All;
            dbm.Criteria.Add(TzUserAccountFilter.UserID, TzSQLOperator.Equal, (int)dbID);

            TzDataTable userTable;
            lLastError = dbm.dbSelect(out userTable);
            if (lLastError != TzCommandError.NoError) return lLastError;

            // The first row read back is used. A new login is registered with the user service,
            // and in both cases the user is then linked to this database with the stored row's ID.
            TzDataRow userRow = userTable.Rows[0];
            if (oldUser == null)
            {
                oldUser = new UserAccount(userRow);
                lLastError = client.sqlHelper.UserService.NewUser(oldUser, true);
                if (lLastError != TzCommandError.NoError) return lLastError;
            }
            client.sqlHelper.UseUser(oldUser, databaseID, userRow.ID, false);

            return lLastError;
        }

        override internal TzCommandError Export()
        {
            TzCommandError lLastError = TzCommandError.NoError;
            if (parent.withUserData)
            {
                TzDataTable dtable = null;

                dbm.Table = TableEnum;
                dbm.SelFlt = dbm.SelFlt.All;
                lLastError = dbm.dbSelect(out dtable);
                if (lLastError != TzCommandError.NoError) return lLastError;

                foreach (TzDataRow item in dtable.Rows)
                {
                    item[TzUserAccountFilter.isNewPassword].Value = true;
                }

                // Password and Salt are combined with the primary filter using ^, so those two
                // fields flip out of the exported columns when the primary filter contains them.
                TzFilter exportFilter = new TzFilter(dtable.TableInfo.FilterPrimary) ^ TzUserAccountFilter.Password ^ TzUserAccountFilter.Salt;
                DS_OUT.Tables.Add(dtable.Export(exportFilter));
            }
            return lLastError;
        }
    }
}
