using System;
using System.IO;
using System.Linq;
using IxtaVik;
using JalraRex.MasterDB;
using Obbenix.Tests.SqlServerStandIn;
using Xunit;

namespace Obbenix.Tests.JalraRex
{
    public class MasterDBTests
    {
        [Fact]
        public void MasterDatabaseKeepsUsersWithTheirGroupThroughEntityFramework()
        {
            StandInDatabase.WithMasterServer(() =>
            {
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
            });
        }
    }
}
