using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using IxtaVik;
using JalraRex;
using JalraRex.MasterDB;
using Obbenix.Tests.SqlServerStandIn;
using Xunit;

namespace Obbenix.Tests.IxvaLia
{
    public class RestSessionTests
    {
        /// <summary>
        /// A wrong password is refused by the server's login (400 with its message); a token from
        /// /api/v1/Token is a user's session on the running application server (its
        /// login through bllLogin against the master database on the SQL Server stand-in), and an
        /// authorized GET of the clients gets that session's list: the client of the server's
        /// database that the user has a client row for (loaded by the server at its start, with the
        /// user's id in that database).
        /// </summary>
        [Fact]
        public void TokenFromTheApplicationServerAuthorizesTheClientsList()
        {
            ObbenixInstance instance = TzServer.Settings.Current;
            string serverIP = instance.ServerIP;
            ushort serverPort = instance.ServerPort;
            StandInDatabase.WithMasterServer(() => StandInDatabase.With(cs =>
            {
                byte[] salt = { 1, 2, 3, 4 };
                DateTime syncTime = new DateTime(2026, 1, 1);
                MasterDBContextFactory.CreateDatabase();
                using (var db = MasterDBContext.Create())
                {
                    db.UserGroup.Add(new UserGroup { name = "Administrator", sar = "rights", isSystem = true, syncTime = syncTime });
                    db.UserAccount.Add(new UserAccount { login = "rest", name = "Rest", userGroupName = "Administrator", isObbenixUser = true, salt = salt, passHash = TzUtils.getHashSHA256("rest" + "Pass-word1", salt), syncTime = syncTime, currLocLanguageFID = 1 });
                    db.SaveChanges();
                }
                using (var cn = new SqlConnection(cs))
                {
                    cn.Open();
                    StandInDatabase.CreateSchema(cn);
                    new SqlCommand("INSERT INTO UserGroup (Name, isSystem, syncTime) VALUES ('Administrator', 1, @t); INSERT INTO UserAccount (UserID, Login, userGroupName, SyncTime) VALUES (1, 'rest', 'Administrator', @t);"
                        + " INSERT INTO Client (Guid, Name, FN_Name) VALUES (@guid, 'Alpina', 'Alpina'); INSERT INTO FiscalYear (ClientFID) VALUES (1);"
                        + " INSERT INTO VATPeriod (ClientFID) VALUES (1); INSERT INTO UserClient (ClientID, UserID) VALUES (1, 1)", cn)
                    { Parameters = { new SqlParameter("@t", syncTime), new SqlParameter("@guid", Guid.NewGuid()) } }.ExecuteNonQuery();
                }
                var builder = new SqlConnectionStringBuilder(cs);
                var clientDB = new ObbenixDB { Instance = builder.DataSource, Database = builder.InitialCatalog, Login = builder.UserID, Password = builder.Password };
                instance.DBSettings.AddDB(clientDB, false);
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                instance.ServerIP = "127.0.0.1";
                instance.ServerPort = (ushort)((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                try
                {
                    using (var server = new TzServer(true))
                    using (var rest = new RestServer { ServerPort = instance.ServerPort })
                    using (var client = new HttpClient())
                    using (var form = new FormUrlEncodedContent(new[] { new KeyValuePair<string, string>("grant_type", "password"), new KeyValuePair<string, string>("username", "rest"), new KeyValuePair<string, string>("password", "Pass-word1") }))
                    {
                        server.Start();
                        Assert.False(instance.DBSettings.GetDB(clientDB.ID).IsCheckNeeded, instance.DBSettings.GetDB(clientDB.ID).Message);
                        Assert.Equal(1, new TzSQLHelper(null).FindUser("rest", clientDB.ID).userID);
                        using (var wrong = new FormUrlEncodedContent(new[] { new KeyValuePair<string, string>("grant_type", "password"), new KeyValuePair<string, string>("username", "rest"), new KeyValuePair<string, string>("password", "wrong") }))
                        using (var refused = client.PostAsync(new Uri(rest.BaseUri, "api/v1/Token"), wrong).Result)
                        {
                            Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
                            Assert.Equal("{\"message\":\"ERR LOGIN INCORRECTLOGIN\"}", refused.Content.ReadAsStringAsync().Result);
                        }
                        using (var token = client.PostAsync(new Uri(rest.BaseUri, "api/v1/Token"), form).Result)
                        {
                            string answer = token.Content.ReadAsStringAsync().Result;
                            Assert.True(token.StatusCode == HttpStatusCode.OK, answer);
                            Assert.Contains(server.GetLoginedClients(), c => c.Login == "rest");
                            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Regex.Match(answer, "\"access_token\":\"([^\"]+)\"").Groups[1].Value);
                        }
                        using (var clients = client.GetAsync(new Uri(rest.BaseUri, "api/v1/clients")).Result)
                        {
                            Assert.Equal(HttpStatusCode.OK, clients.StatusCode);
                            Assert.Matches("^\\[\\{\"id\":1,.*\"name\":\"Alpina\".*\"fiscalYears\":\\[\\{\"id\":1,.*\"vatPeriods\":\\[\\{\"id\":1,.*\\}\\]$", clients.Content.ReadAsStringAsync().Result);
                        }
                    }
                }
                finally
                {
                    instance.DBSettings.RemoveDB(instance.DBSettings.GetDB(clientDB.ID));
                    instance.ServerIP = serverIP;
                    instance.ServerPort = serverPort;
                    SqlConnection.ClearAllPools();
                }
            }));
        }
    }
}
