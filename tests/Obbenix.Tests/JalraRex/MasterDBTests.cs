using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using IxtaVik;
using JalraRex.MasterDB;
using SqlServerStandIn;
using Xunit;

namespace Obbenix.Tests.JalraRex
{
    public class MasterDBTests
    {
        [Fact]
        public void MasterDatabaseKeepsUsersWithTheirGroupThroughEntityFramework()
        {
            string data = Path.Combine(Path.GetTempPath(), "master-" + Guid.NewGuid().ToString("N"));
            bool portable = TzTypesSettings.IsPortable;
            string instance = TzTypesSettings.SqlInstance, user = TzTypesSettings.saUser, password = TzTypesSettings.saPassword;
            try
            {
                using (var server = new TdsServer(0, data))
                {
                    server.Start();
                    TzTypesSettings.IsPortable = true;
                    TzTypesSettings.SqlInstance = "127.0.0.1," + server.Port;
                    TzTypesSettings.saUser = "sa";
                    TzTypesSettings.saPassword = "-";
                    Assert.Throws<System.Data.SqlServerCe.SqlCeException>(() => MasterDBContext.Create());
                    MasterDBContextFactory.CreateDatabase();
                    Assert.Equal(MasterDBContextFactory.DatabaseName, File.ReadAllText(TzTypesSettings.MasterDBFilePath));

                    DateTime now = new DateTime(2026, 12, 13, 10, 0, 0);
                    using (var db = MasterDBContext.Create())
                    {
                        db.UserGroup.Add(new UserGroup { name = "Administrator", sar = "rights", isSystem = true, syncTime = now });
                        db.UserAccount.Add(new UserAccount { login = "TopUser", name = "Top", userGroupName = "Administrator", syncTime = now, currLocLanguageFID = 1 });
                        db.SaveChanges();
                    }
                    using (var db = MasterDBContext.Create())
                    {
                        UserAccount top = db.UserAccount.Include("UserGroup").Single();
                        Assert.Equal("TopUser", top.login);
                        Assert.Equal("rights", top.UserGroup.sar);
                        Assert.True(top.IsAdmin);
                        top.isInactive = true;
                        db.SaveChanges();
                        Assert.False(db.UserAccount.Any(u => !u.isInactive));
                        db.UserAccount.Remove(db.UserAccount.Find("TopUser"));
                        db.SaveChanges();
                        Assert.Equal(0, db.UserAccount.Count());
                    }
                }
            }
            finally
            {
                if (File.Exists(TzTypesSettings.MasterDBFilePath))
                    File.Delete(TzTypesSettings.MasterDBFilePath);
                TzTypesSettings.IsPortable = portable;
                TzTypesSettings.SqlInstance = instance;
                TzTypesSettings.saUser = user;
                TzTypesSettings.saPassword = password;
                SqlConnection.ClearAllPools();
                Directory.Delete(data, true);
            }
        }
    }
}
