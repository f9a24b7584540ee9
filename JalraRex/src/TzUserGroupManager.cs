/*
 * Imports and exports user groups and matches them by trimmed name against the groups that the
 * client's sqlHelper knows, so an existing group is reused rather than created again. Import and
 * Export do nothing unless user data is included. ImportRow maps the row to a group already
 * registered for this database's DB ID through OnUseRow. Otherwise OnImportRow prepares or copies
 * the row, imports it, reads it back, creates the group in UserGroupService when none exists and
 * registers it with UseUserGroup.
 */
using JalraRex.MasterDB;
using IxtaVik;

namespace JalraRex
{
    class TzUserGroupManager : TzTableManager
    {
        internal override TzTable TableEnum { get { return TzTable.UserGroup; } }

        internal override void Init()
        {
            base.Init();
            // Restricts updFilter to the name and UserGroupFrnSecEntry columns.
            updFilter = TzFilter.EmptyFilter | TzUserGroupFilter.Empty | TzUserGroupFilter.Name | TzUserGroupFilter.UserGroupFrnSecEntry;
        }

        internal override TzCommandError Import()
        {
            TzCommandError err = TzCommandError.NoError;

            if (!parent.withUserData)
                return err;

            err = base.Import();
            return err;
        }

        public override TzCommandError ImportRow(TzDataRow row, bool allowErrors)
        {
            TzCommandError err = TzCommandError.NoError;
            TzNetClient clientInterface = ((TZ_CI as TzNetClient));

            string userGroupName = row[TzUserGroupFilter.Name].StringTrimValue;
            string userDB_ID = clientInterface.sqlHelper.DBID;
            // This lookup also uses the DB ID; a hit maps the source row ID to the existing
            // group's ID and inserts nothing.
            UserGroup userGroup = clientInterface.sqlHelper.FindUserGroup(userGroupName, userDB_ID);
            if (userGroup != null && userGroup.userGroupID != -1)
            {
                err = OnUseRow(row.ID, userGroup.userGroupID);
                return err;
            }

            err = OnImportRow(row);

            return err;
        }

        internal override TzCommandError OnImportRow(TzDataRow row)
        {
            TzNetClient clientInterface = ((TZ_CI as TzNetClient));

            string userGroupName = row[TzUserGroupFilter.Name].StringTrimValue;
            string userDB_ID = clientInterface.sqlHelper.DBID;
            // This lookup is by name only, so it can find a group not yet tied to this DB ID; in
            // that case its stored row is copied into the incoming row.
            UserGroup userGroup = clientInterface.sqlHelper.FindUserGroup(userGroupName);
            if (userGroup == null)
            {
                // A group unknown by name is set up fresh: SecEntry is taken from TZ_CI.SAR only
                // for a local import, the group is unlocked, Updated is set to the SQL minimum
                // date and the row is tagged with this DB ID.
                if (parent.IsLocal)
                    row[TzUserGroupFilter.SecEntry].Value = TZ_CI.SAR.ToString();
                row[TzUserGroupFilter.Lock].Value = false;
                row[TzUserGroupFilter.Updated].Value = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
                row[TzUserGroupFrnFilter.UserDB_ID].Value = userDB_ID;
            }
            else
            {
                // The source ID is saved and put back after the copy, so the ID mapping stays
                // keyed on the source row.
                int oldRowID = row.ID;
                row.Import(userGroup.Row);
                row.ID = oldRowID;
            }

            TzCommandError err = base.OnImportRow(row);
            if (err != TzCommandError.NoError)
                return err;

            dbm.DataRow = row;
            dbm.SelFlt = TzUserGroupFilter.All;
            // Reads the stored row back by dbID with all columns; Rows[0] requires that the select
            // returns at least one row.
            dbm.Criteria.Add(TzUserGroupFilter.ID, TzSQLOperator.Equal, (int)dbID, true);
            TzDataTable dataTable = null;
            err = dbm.dbSelect(out dataTable);
            if (err != TzCommandError.NoError)
                return err;

            TzDataRow dataRow = dataTable.Rows[0];
            dataRow[TzUserGroupFrnFilter.UserDB_ID].Value = userDB_ID;

            if (userGroup == null)
            {
                userGroup = new UserGroup(dataRow);
                err = clientInterface.sqlHelper.UserGroupService.NewUserGroup(userGroup);
                if (err != TzCommandError.NoError)
                    return err;
            }

            // Runs for both newly created and found groups, tying the group to this DB ID and the
            // stored row ID.
            clientInterface.sqlHelper.UseUserGroup(userGroup, userDB_ID, dataRow.ID, false);
            return err;
        }

        internal override TzCommandError Export()
        {
            TzCommandError err = TzCommandError.NoError;

            if (parent.withUserData)
            {
                err = base.Export();
                return err;
            }

            return err;
        }
    }
}
