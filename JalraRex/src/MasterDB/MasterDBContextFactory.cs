using System;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.IO;
using IxtaVik;

namespace JalraRex.MasterDB {
    /// <summary>
    /// Opens the master database: a database of the server's SQL Server (TzTypesSettings'
    /// SqlInstance and login) named after the instance and the master file. The file at
    /// TzTypesSettings.MasterDBFilePath stands for it: it holds the database's name and exists
    /// once the database was created.
    /// </summary>
    public class MasterDBContextFactory : IDbContextFactory<MasterDBContext> {
        public static string DatabaseName {
            get { return TzTypesSettings.ServerInstance + "_" + Path.GetFileNameWithoutExtension(TzTypesSettings.MasterDBFilePath); }
        }

        private static string ConnectionString(string database) {
            var builder = new SqlConnectionStringBuilder {
                DataSource = TzTypesSettings.SqlInstance,
                InitialCatalog = database,
                IntegratedSecurity = TzTypesSettings.useSSPI,
                ConnectTimeout = TzTypesSettings.SqlConnectTimeout
            };
            if (!TzTypesSettings.useSSPI) {
                builder.UserID = TzTypesSettings.saUser;
                builder.Password = TzTypesSettings.saPassword;
            }
            return builder.ToString();
        }

        /// <summary>
        /// A context on the master database, its connection open; a master database that cannot be
        /// opened is told as SqlCeException, the error of the original engine that the server
        /// answers by making a new master database.
        /// </summary>
        public MasterDBContext Create() {
            var context = new MasterDBContext(ConnectionString(DatabaseName));
            try {
                context.Database.Connection.Open();
            } catch (SqlException ex) {
                // The pool would answer the next tries with this error for a while (as after the
                // database was created anew).
                SqlConnection.ClearPool((SqlConnection)context.Database.Connection);
                context.Dispose();
                throw new SqlCeException(ex.Message, ex);
            }
            return context;
        }

        /// <summary>
        /// A new, empty master database (an old one of the same name is dropped) with its tables,
        /// and the master file naming it.
        /// </summary>
        public static void CreateDatabase() {
            string name = DatabaseName.Replace("]", "]]");
            using (var cn = new SqlConnection(ConnectionString("master"))) {
                cn.Open();
                new SqlCommand("IF EXISTS (SELECT name FROM master.dbo.sysdatabases WHERE name = @name) DROP DATABASE [" + name + "]", cn) {
                    Parameters = { new SqlParameter("@name", DatabaseName) }
                }.ExecuteNonQuery();
                new SqlCommand("CREATE DATABASE [" + name + "]", cn).ExecuteNonQuery();
            }
            using (var cn = new SqlConnection(ConnectionString(DatabaseName))) {
                cn.Open();
                new SqlCommand(
                    "CREATE TABLE [UserGroup] ([name] nvarchar(128) NOT NULL PRIMARY KEY, [description] nvarchar(max), [sar] nvarchar(max), [isSystem] bit NOT NULL, [syncTime] datetime NOT NULL); " +
                    "CREATE TABLE [UserAccount] ([login] nvarchar(128) NOT NULL PRIMARY KEY, [name] nvarchar(max), [userGroupName] nvarchar(128) REFERENCES [UserGroup]([name]), " +
                    "[salt] nvarchar(max), [passHash] nvarchar(max), [syncTime] datetime NOT NULL, [isInactive] bit NOT NULL, [licenseName] nvarchar(max), " +
                    "[useGroupLicense] bit NOT NULL, [isObbenixUser] bit NOT NULL, [isWebUser] bit NOT NULL, [isAPIUser] bit NOT NULL, [isMobileUser] bit NOT NULL, " +
                    "[isAutoAssign] bit NOT NULL, [sspi] bit NOT NULL, [currLocLanguageFID] int NOT NULL, [config] nvarchar(max), [certThumbprint] nvarchar(max), " +
                    "[installCode] nvarchar(max), [computerName] nvarchar(max))", cn).ExecuteNonQuery();
            }
            Directory.CreateDirectory(Path.GetDirectoryName(TzTypesSettings.MasterDBFilePath));
            File.WriteAllText(TzTypesSettings.MasterDBFilePath, DatabaseName);
        }
    }
}
