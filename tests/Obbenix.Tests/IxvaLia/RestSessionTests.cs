using System;
using System.Collections.Generic;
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
        /// authorized GET of the clients gets that session's list (none: the server has no client
        /// database).
        /// </summary>
        [Fact]
        public void TokenFromTheApplicationServerAuthorizesTheClientsList()
        {
            ObbenixInstance instance = TzServer.Settings.Current;
            string serverIP = instance.ServerIP;
            ushort serverPort = instance.ServerPort;
            StandInDatabase.WithMasterServer(() =>
            {
                byte[] salt = { 1, 2, 3, 4 };
                MasterDBContextFactory.CreateDatabase();
                using (var db = MasterDBContext.Create())
                {
                    db.UserGroup.Add(new UserGroup { name = "Administrator", sar = "rights", isSystem = true, syncTime = DateTime.Now });
                    db.UserAccount.Add(new UserAccount { login = "rest", name = "Rest", userGroupName = "Administrator", isObbenixUser = true, salt = salt, passHash = TzUtils.getHashSHA256("rest" + "Pass-word1", salt), syncTime = DateTime.Now, currLocLanguageFID = 1 });
                    db.SaveChanges();
                }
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
                            Assert.Equal("[]", clients.Content.ReadAsStringAsync().Result);
                        }
                    }
                }
                finally
                {
                    instance.ServerIP = serverIP;
                    instance.ServerPort = serverPort;
                }
            });
        }
    }
}
