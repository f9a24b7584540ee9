using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using IxtaVik;

namespace JalraRex.MasterDB {
    /// <summary>
    /// A group of users in the master database, keyed by name; it holds the rights (sar) of its
    /// users. userGroupID and dbID are the group's ids in the client database in use.
    /// </summary>
    [Table("UserGroup")]
    public class UserGroup : MasterDBEntity {
        public UserGroup() : base(TzTable.UserGroup) {
            userGroupID = -1;
        }

        public UserGroup(UserGroup group) : this() {
            Import(group);
        }

        public UserGroup(TzDataRow row) : this() {
            Import(row);
        }

        public UserGroup(DataRow row) : this() {
            Import(row);
        }

        [Key]
        public string name { get { return GetString(TzUserGroupFilter.name); } set { Set(TzUserGroupFilter.name, value); } }
        public string description { get { return GetString(TzUserGroupFilter.Description); } set { Set(TzUserGroupFilter.Description, value); } }
        public string sar { get { return GetString(TzUserGroupFilter.sar); } set { Set(TzUserGroupFilter.sar, value); } }
        public bool isSystem { get { return GetBool(TzUserGroupFilter.isSystem); } set { Set(TzUserGroupFilter.isSystem, value); } }
        public DateTime syncTime { get { return GetDate(TzUserGroupFilter.syncTime); } set { Set(TzUserGroupFilter.syncTime, value); } }

        [NotMapped]
        public int userGroupID { get { return GetInt(TzUserGroupFilter.userGroupID); } set { Set(TzUserGroupFilter.userGroupID, value); } }
        [NotMapped]
        public string dbID { get { return GetString(TzUserGroupFrnFilter.dbID); } set { Set(TzUserGroupFrnFilter.dbID, value); } }
        /// <summary>The database copy of the group differs from the master row.</summary>
        [NotMapped]
        public bool syncNeeded { get; set; }

        [NotMapped]
        public bool IsAdmin { get { return TzIxtaVikHelper.EqualNoCase(name, "Administrator"); } }

        /// <summary>A row for a new group in a client database: the values without the database ids.</summary>
        [NotMapped]
        public TzDataRow RowCopyNew {
            get {
                UserGroup copy = new UserGroup(this);
                copy.userGroupID = -1;
                copy.dbID = null;
                return copy.Row;
            }
        }

        public void Import(UserGroup group) {
            Import(group.Row);
            syncNeeded = group.syncNeeded;
        }

        public void Import(UserGroup group, TzFilter filter) {
            Import(group.Row, filter);
        }
    }
}
