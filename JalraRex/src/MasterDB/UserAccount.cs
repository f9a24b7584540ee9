using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Linq;
using IxtaVik;

namespace JalraRex.MasterDB {
    /// <summary>
    /// A user of the server in the master database, keyed by login. The rights (sar) come from the
    /// user's group; userID, userGroupFID and dbID are the user's ids in the client database in
    /// use; the session data (client GUID, use time, login tries) is kept in memory only.
    /// </summary>
    [Table("UserAccount")]
    public class UserAccount : MasterDBEntity {
        public UserAccount() : base(TzTable.UserAccount) {
            userID = -1;
            userGroupFID = -1;
            // The user's application settings are kept in the client databases (SaveUserCustomSettings):
            // the master has none, so the user's sync into a database leaves them.
            Set(TzUserAccountFilter.userCustomSettings, null);
        }

        /// <summary>A copy with the values and the session data of user.</summary>
        public UserAccount(UserAccount user) : this() {
            Import(user);
        }

        public UserAccount(TzDataRow row) : this() {
            Import(row);
        }

        public UserAccount(DataRow row) : this() {
            Import(row);
        }

        [Key]
        public string login { get { return GetString(TzUserAccountFilter.login); } set { Set(TzUserAccountFilter.login, value); } }
        public string name { get { return GetString(TzUserAccountFilter.name); } set { Set(TzUserAccountFilter.name, value); } }
        public string userGroupName { get { return GetString(TzUserAccountFilter.userGroupName); } set { Set(TzUserAccountFilter.userGroupName, value); } }
        /// <summary>The password's salt, kept as base64 text in the salt column (saltText).</summary>
        [NotMapped]
        public byte[] salt { get { return Bytes(TzUserAccountFilter.salt); } set { SetBytes(TzUserAccountFilter.salt, value); } }
        public string passHash { get { return GetString(TzUserAccountFilter.passHash); } set { Set(TzUserAccountFilter.passHash, value); } }
        public DateTime syncTime { get { return GetDate(TzUserAccountFilter.syncTime); } set { Set(TzUserAccountFilter.syncTime, value); } }
        public bool isInactive { get { return GetBool(TzUserAccountFilter.isInactive); } set { Set(TzUserAccountFilter.isInactive, value); } }
        public string licenseName { get { return GetString(TzUserAccountFilter.licenseName); } set { Set(TzUserAccountFilter.licenseName, value); } }
        public bool useGroupLicense { get { return GetBool(TzUserAccountFilter.useGroupLicense); } set { Set(TzUserAccountFilter.useGroupLicense, value); } }
        public bool isObbenixUser { get { return GetBool(TzUserAccountFilter.isObbenixUser); } set { Set(TzUserAccountFilter.isObbenixUser, value); } }
        public bool isWebUser { get { return GetBool(TzUserAccountFilter.isWebUser); } set { Set(TzUserAccountFilter.isWebUser, value); } }
        public bool isAPIUser { get { return GetBool(TzUserAccountFilter.isAPIUser); } set { Set(TzUserAccountFilter.isAPIUser, value); } }
        public bool isMobileUser { get { return GetBool(TzUserAccountFilter.isMobileUser); } set { Set(TzUserAccountFilter.isMobileUser, value); } }
        public bool isAutoAssign { get { return GetBool(TzUserAccountFilter.isAutoAssign); } set { Set(TzUserAccountFilter.isAutoAssign, value); } }
        public bool sspi { get { return GetBool(TzUserAccountFilter.sspi); } set { Set(TzUserAccountFilter.sspi, value); } }
        public int currLocLanguageFID { get { return GetInt(TzUserAccountFilter.currLocLanguageFID); } set { Set(TzUserAccountFilter.currLocLanguageFID, value); } }
        /// <summary>The user's zipped settings, kept as base64 text in the config column (configText).</summary>
        [NotMapped]
        public byte[] config { get { return Bytes(TzUserAccountFilter.config); } set { SetBytes(TzUserAccountFilter.config, value); } }
        [Column("salt")]
        public string saltText { get { return GetString(TzUserAccountFilter.salt); } set { Set(TzUserAccountFilter.salt, value); } }
        [Column("config")]
        public string configText { get { return GetString(TzUserAccountFilter.config); } set { Set(TzUserAccountFilter.config, value); } }
        public string certThumbprint { get { return GetString(TzUserAccountFilter.certThumbprint); } set { Set(TzUserAccountFilter.certThumbprint, value); } }
        /// <summary>The installation and computer a mobile user is bound to.</summary>
        public string installCode { get; set; }
        public string computerName { get; set; }

        [ForeignKey("userGroupName")]
        public UserGroup UserGroup { get; set; }

        [NotMapped]
        public string sar { get { return GetString(TzUserAccountFrnFilter.sar); } set { Set(TzUserAccountFrnFilter.sar, value); } }
        [NotMapped]
        public int userID { get { return GetInt(TzUserAccountFilter.userID); } set { Set(TzUserAccountFilter.userID, value); } }
        [NotMapped]
        public int userGroupFID { get { return GetInt(TzUserAccountFilter.userGroupFID); } set { Set(TzUserAccountFilter.userGroupFID, value); } }
        [NotMapped]
        public string dbID { get { return GetString(TzUserAccountFrnFilter.dbID); } set { Set(TzUserAccountFrnFilter.dbID, value); } }
        [NotMapped]
        public DateTime loginTime { get { return GetDate(TzUserAccountFrnFilter.LoginTime); } set { Set(TzUserAccountFrnFilter.LoginTime, value); } }
        /// <summary>The database copy of the user differs from the master row.</summary>
        [NotMapped]
        public bool syncNeeded { get; set; }

        [NotMapped]
        public Guid currClientGUID { get; set; }
        [NotMapped]
        public DateTime useClientTime { get; set; }
        [NotMapped]
        public DateTime loginTryTime { get; set; }
        [NotMapped]
        public int loginTryCount { get; set; }

        /// <summary>The name of the user's group (userGroupName).</summary>
        [NotMapped]
        public string userGroup { get { return userGroupName; } set { userGroupName = value; } }

        /// <summary>The fiscal year open in a logged in session of the user on this server (-1: none).</summary>
        [NotMapped]
        public int fiscalYearID {
            get {
                TzServer server = TzServer.Instance;
                return server == null ? -1 : server.FindClientsByUserID(login).Select(x => x.FiscalYearID).DefaultIfEmpty(-1).Max();
            }
        }

        [NotMapped]
        public bool IsAdmin { get { return TzIxtaVikHelper.EqualNoCase(userGroupName, "Administrator"); } }

        /// <summary>A row for a new user in a client database: the values without the database ids.</summary>
        [NotMapped]
        public TzDataRow RowCopyNew {
            get {
                UserAccount copy = new UserAccount(this);
                copy.userID = -1;
                copy.dbID = null;
                return copy.Row;
            }
        }

        public bool IsLogin(string login) {
            return TzIxtaVikHelper.EqualNoCase(this.login, login);
        }

        /// <summary>
        /// Seconds left before the next login try: none for the first three wrong passwords, then
        /// 30 seconds doubling with each further try, up to one day, counted from the last try.
        /// </summary>
        public int GetWaitLoginTime() {
            if (loginTryCount < 3) { return 0; }
            double wait = Math.Min(30 * Math.Pow(2, loginTryCount - 3), 86400);
            return Math.Max(0, (int)(wait - (DateTime.Now - loginTryTime).TotalSeconds));
        }

        /// <summary>All values of user, with its session data and group.</summary>
        public void Import(UserAccount user) {
            Import(user.Row);
            installCode = user.installCode;
            computerName = user.computerName;
            syncNeeded = user.syncNeeded;
            currClientGUID = user.currClientGUID;
            useClientTime = user.useClientTime;
            loginTryTime = user.loginTryTime;
            loginTryCount = user.loginTryCount;
            UserGroup = user.UserGroup;
        }

        /// <summary>The values of the filter's fields of user.</summary>
        public void Import(UserAccount user, TzFilter filter) {
            Import(user.Row, filter);
        }
    }
}
