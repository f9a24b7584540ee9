using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using IxtaVik;
using Xunit;

namespace Obbenix.Tests.FenvaVik
{
    public class TzServerTests
    {
        [Fact]
        public void ServerSwitchListensOnThePortOfItsSettingsAndAcceptsAConnection()
        {
            string home = Path.Combine(Path.GetTempPath(), "fenvavik-" + Guid.NewGuid().ToString("N"));
            string data = Path.Combine(home, ".config", "Obbenix");
            Directory.CreateDirectory(data);
            int port = FreePort();
            File.WriteAllText(Path.Combine(data, "FenvaVikSettings.xml"),
                "<ServerSettings><Instance><Name /><ServerIP>127.0.0.1</ServerIP><ServerPort>" + port + "</ServerPort></Instance></ServerSettings>");

            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, TzUtility.ServerFileName) + "\" -server") { UseShellExecute = false };
            info.EnvironmentVariables["HOME"] = home;
            info.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(home, ".config");
            using (Process server = Process.Start(info))
            {
                try
                {
                    using (var client = new TcpClient())
                    {
                        Assert.True(SpinWait.SpinUntil(() => TryConnect(client, port), TimeSpan.FromSeconds(30)));
                        string log = Path.Combine(data, "Logs", "FenvaVik.log");
                        string accepted = "Accepted " + client.Client.LocalEndPoint;
                        Assert.True(SpinWait.SpinUntil(() => File.Exists(log) && ReadShared(log).Contains(accepted), TimeSpan.FromSeconds(10)));
                    }
                }
                finally
                {
                    server.Kill();
                    server.WaitForExit();
                    Directory.Delete(home, true);
                }
            }
        }

        private static bool TryConnect(TcpClient client, int port)
        {
            try
            {
                client.Connect(IPAddress.Loopback, port);
                return true;
            }
            catch (SocketException)
            {
                Thread.Sleep(200);
                return false;
            }
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static string ReadShared(string path)
        {
            using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return reader.ReadToEnd();
        }
    }
}
