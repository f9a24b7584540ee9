using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using IxtaVik;
using JalraRex.MasterDB;
using Obbenix.Tests.JalraRex;
using Xunit;

namespace Obbenix.Tests.IxvaLia
{
    public class RestSessionTests
    {
        /// <summary>
        /// A token from /api/v1/Token is a session on the running application server (its login
        /// through bllLogin), and the clients list of an authorized GET is that session's.
        /// </summary>
        [Fact]
        public void TokenFromTheApplicationServerAuthorizesTheClientsList()
        {
            byte[] salt = { 1, 2, 3, 4 };
            using (var appServer = new ApplicationServer(db =>
            {
                db.UserGroup.Add(new UserGroup { name = "Administrator", sar = "rights", isSystem = true, syncTime = DateTime.Now });
                db.UserAccount.Add(new UserAccount { login = "rest", name = "Rest", userGroupName = "Administrator", isObbenixUser = true, salt = salt, passHash = TzUtils.getHashSHA256("rest" + "Pass-word1", salt), syncTime = DateTime.Now, currLocLanguageFID = 1 });
            }))
            using (var rest = new RestServer { ServerPort = appServer.Instance.ServerPort })
            using (var client = new HttpClient())
            using (var form = new FormUrlEncodedContent(new[] { new KeyValuePair<string, string>("grant_type", "password"), new KeyValuePair<string, string>("username", "rest"), new KeyValuePair<string, string>("password", "Pass-word1") }))
            using (var token = client.PostAsync(new Uri(rest.BaseUri, "api/v1/Token"), form).Result)
            {
                string answer = token.Content.ReadAsStringAsync().Result;
                Assert.True(token.StatusCode == HttpStatusCode.OK, answer);
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Regex.Match(answer, "\"access_token\":\"([^\"]+)\"").Groups[1].Value);
                using (var clients = client.GetAsync(new Uri(rest.BaseUri, "api/v1/clients")).Result)
                {
                    Assert.Equal(HttpStatusCode.OK, clients.StatusCode);
                    Assert.Equal("[]", clients.Content.ReadAsStringAsync().Result);
                }
            }
        }
    }
}
