using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using IxtaVik;
using IxvaLia.TelneZa;
using JalraRex;
using Microsoft.Owin.Hosting;
using Obbenix.Tests.SqlServerStandIn;
using Xunit;

namespace Obbenix.Tests.IxvaLia
{
    /// <summary>
    /// The REST server hosted in the test process as its App hosts it (WebApp.Start of its Startup over
    /// HTTP on a free port, SERVERIP/SERVERPORT the running application server of
    /// StandInDatabase.WithClientServer: user "chosen", client "Demo"). The test's token is a session
    /// the test names (the form's sessionID), and that session's client class (its RestClientManager)
    /// gets the chosen client as StandInDatabase.ChooseClient sets it, the server's session with it.
    /// </summary>
    internal static class HostedRestServer
    {
        static readonly Assembly Program = typeof(FenvaVikManager).Assembly;

        internal static void WithChosenClient(Action<HttpClient, RestClientManager, ObbenixDB> test)
        {
            WithSession("Demo", (client, manager, server, clientDB) =>
            {
                Choose(server, manager, "Demo");
                test(client, manager, clientDB);
            });
        }

        /// <summary>The session's client class gets the client of that name as StandInDatabase.ChooseClient chooses it.</summary>
        internal static void Choose(TzServer server, RestClientManager manager, string name)
        {
            typeof(PelvaTor.TzClientManager).GetMethod("ReadCurrent", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(manager, new object[] { StandInDatabase.ChooseClient(server, "chosen", name) });
        }

        /// <summary>The test's session with no client chosen, on WithClientServer's server with that client (none for null).</summary>
        internal static void WithSession(string clientName, Action<HttpClient, RestClientManager, TzServer, ObbenixDB> test)
        {
            StandInDatabase.WithClientServer("chosen", "pw", true, clientName, (server, clientDB) =>
            {
                var free = new TcpListener(IPAddress.Loopback, 0);
                free.Start();
                int port = ((IPEndPoint)free.LocalEndpoint).Port;
                free.Stop();
                Type settings = Program.GetType("IxvaLia.GlobalSettings");
                foreach (var setting in new Dictionary<string, object> { { "HTTPS", false }, { "Address", "127.0.0.1" }, { "Port", port }, { "ServerIP", "127.0.0.1" }, { "ServerPort", (int)TzServer.Settings.Current.ServerPort }, { "AppPath", Path.GetDirectoryName(Program.Location) } })
                    settings.GetProperty(setting.Key).SetValue(null, setting.Value);
                string session = Guid.NewGuid().ToString();
                using ((IDisposable)typeof(WebApp).GetMethod("Start").MakeGenericMethod(Program.GetType("IxvaLia.Startup")).Invoke(null, new object[] { $"http://127.0.0.1:{port}" }))
                using (var client = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/api/v1/") })
                {
                    using (var form = new FormUrlEncodedContent(new Dictionary<string, string> { { "grant_type", "password" }, { "username", "chosen" }, { "password", "pw" }, { "localization", "en" }, { "sessionID", session } }))
                    using (var token = client.PostAsync("Token", form).Result)
                    {
                        string answer = token.Content.ReadAsStringAsync().Result;
                        Assert.True(token.StatusCode == HttpStatusCode.OK, answer);
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Regex.Match(answer, "\"access_token\":\"([^\"]+)\"").Groups[1].Value);
                    }
                    var manager = (RestClientManager)typeof(FenvaVikManager).GetField("_manager", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(FenvaVikManager.GetFenvaVikManager(session));
                    try
                    {
                        test(client, manager, server, clientDB);
                    }
                    finally
                    {
                        FenvaVikManager.RemoveFenvaVikManager(session);
                    }
                }
            });
        }

        /// <summary>The status and body of a request (GET without body, else the body as JSON).</summary>
        internal static KeyValuePair<HttpStatusCode, string> Send(this HttpClient client, HttpMethod method, string route, string json = null)
        {
            using (var request = new HttpRequestMessage(method, route) { Content = json == null ? null : new StringContent(json, Encoding.UTF8, "application/json") })
            using (var response = client.SendAsync(request).Result)
                return new KeyValuePair<HttpStatusCode, string>(response.StatusCode, response.Content.ReadAsStringAsync().Result);
        }
    }
}
