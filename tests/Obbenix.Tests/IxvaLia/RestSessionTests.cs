using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using JalraRex;
using Obbenix.Tests.SqlServerStandIn;
using Xunit;

namespace Obbenix.Tests.IxvaLia
{
    public class RestSessionTests
    {
        static HttpResponseMessage Token(HttpClient client, RestServer rest, string login, string password)
        {
            using (var form = new FormUrlEncodedContent(new[] { new KeyValuePair<string, string>("grant_type", "password"), new KeyValuePair<string, string>("username", login), new KeyValuePair<string, string>("password", password) }))
                return client.PostAsync(new Uri(rest.BaseUri, "api/v1/Token"), form).Result;
        }

        static void Authorize(HttpClient client, HttpResponseMessage token)
        {
            string answer = token.Content.ReadAsStringAsync().Result;
            Assert.True(token.StatusCode == HttpStatusCode.OK, answer);
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Regex.Match(answer, "\"access_token\":\"([^\"]+)\"").Groups[1].Value);
        }

        /// <summary>
        /// A wrong password is refused by the server's login (400 with its message); a token from
        /// /api/v1/Token is a user's session on the running application server (its
        /// login through bllLogin against the master database on the SQL Server stand-in), and an
        /// authorized GET of the clients gets that session's list: the client of the server's
        /// database that the user has a client row for (loaded by the server at its start, with the
        /// user's id in that database). Choosing that client (clients/1, while the session has
        /// none) goes to the server's selection, which the licence check of custom clients refuses:
        /// 400 with its message, as the controllers answer a refused command.
        /// </summary>
        [Fact]
        public void TokenFromTheApplicationServerAuthorizesTheClientsListAndTheClientsChoice()
        {
            StandInDatabase.WithClientServer("rest", "Pass-word1", false, "Alpina", (server, clientDB) =>
            {
                using (var rest = new RestServer { ServerPort = TzServer.Settings.Current.ServerPort })
                using (var client = new HttpClient())
                {
                    Assert.Equal(1, new TzSQLHelper(null).FindUser("rest", clientDB.ID).userID);
                    using (var refused = Token(client, rest, "rest", "wrong"))
                    {
                        Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
                        Assert.Equal("{\"message\":\"ERR LOGIN INCORRECTLOGIN\"}", refused.Content.ReadAsStringAsync().Result);
                    }
                    using (var token = Token(client, rest, "rest", "Pass-word1"))
                        Authorize(client, token);
                    Assert.Contains(server.GetLoginedClients(), c => c.Login == "rest");
                    using (var clients = client.GetAsync(new Uri(rest.BaseUri, "api/v1/clients")).Result)
                    {
                        Assert.Equal(HttpStatusCode.OK, clients.StatusCode);
                        Assert.Matches("^\\[\\{\"id\":1,.*\"name\":\"Alpina\".*\"fiscalYears\":\\[\\{\"id\":1,.*\"vatPeriods\":\\[\\{\"id\":1,.*\\}\\]$", clients.Content.ReadAsStringAsync().Result);
                    }
                    using (var chosen = client.GetAsync(new Uri(rest.BaseUri, "api/v1/clients/1")).Result)
                    {
                        Assert.Equal(HttpStatusCode.BadRequest, chosen.StatusCode);
                        Assert.Equal("{\"message\":\"LICENSE NO LICENSE\"}", chosen.Content.ReadAsStringAsync().Result);
                    }
                }
            });
        }

        /// <summary>
        /// The user's own password change (useraccount/changepassword) goes through the server's
        /// profile change, which checks the current password: a wrong one is refused (400 with its
        /// message), the right one sets the new password (the next login takes it, not the old one)
        /// and keeps the profile.
        /// </summary>
        [Fact]
        public void PasswordChangeChecksTheCurrentPassword()
        {
            StandInDatabase.WithClientServer("rest", "Pass-word1", false, "Alpina", (server, clientDB) =>
            {
                using (var rest = new RestServer { ServerPort = TzServer.Settings.Current.ServerPort })
                using (var client = new HttpClient())
                {
                    using (var token = Token(client, rest, "rest", "Pass-word1"))
                        Authorize(client, token);
                    var uri = new Uri(rest.BaseUri, "api/v1/useraccount/changepassword");
                    using (var body = new StringContent("{\"currentPassword\":\"wrong\",\"newPassword\":\"New-word2\"}", Encoding.UTF8, "application/json"))
                    using (var refused = client.PostAsync(uri, body).Result)
                    {
                        Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
                        Assert.Equal("{\"message\":\"Inv Password\"}", refused.Content.ReadAsStringAsync().Result);
                    }
                    using (var body = new StringContent("{\"currentPassword\":\"Pass-word1\",\"newPassword\":\"New-word2\"}", Encoding.UTF8, "application/json"))
                    using (var changed = client.PostAsync(uri, body).Result)
                        Assert.Equal("true", changed.Content.ReadAsStringAsync().Result);
                    using (var profile = client.GetAsync(new Uri(rest.BaseUri, "api/v1/useraccount/profile")).Result)
                        Assert.Contains("\"login\":\"rest\",\"name\":\"rest\"", profile.Content.ReadAsStringAsync().Result);
                    using (var anon = new HttpClient())
                    {
                        using (var old = Token(anon, rest, "rest", "Pass-word1"))
                            Assert.Equal(HttpStatusCode.BadRequest, old.StatusCode);
                        using (var token = Token(anon, rest, "rest", "New-word2"))
                            Authorize(anon, token);
                    }
                }
            });
        }
    }
}
