using System.Data.Entity;
using System.Data.SqlClient;

namespace JalraRex.MasterDB {
    /// <summary>
    /// The master database (users and groups) through Entity Framework on SQL Server; its tables
    /// are made by MasterDBContextFactory.CreateDatabase, so the context creates and checks none.
    /// </summary>
    public class MasterDBContext : DbContext {
        static MasterDBContext() {
            Database.SetInitializer<MasterDBContext>(null);
        }

        public MasterDBContext(string connectionString) : base(new SqlConnection(connectionString), true) {
        }

        public DbSet<UserAccount> UserAccount { get; set; }
        public DbSet<UserGroup> UserGroup { get; set; }

        public static MasterDBContext Create() {
            return new MasterDBContextFactory().Create();
        }
    }
}
