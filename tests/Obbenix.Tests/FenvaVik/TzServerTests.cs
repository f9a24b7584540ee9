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

            using (Process server = StartServer(home, "-server"))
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

        [Fact]
        public void InstallWritesTheSettingsOnceAndUninstallDeletesThem()
        {
            string home = Path.Combine(Path.GetTempPath(), "fenvavik-" + Guid.NewGuid().ToString("N"));
            string settings = Path.Combine(home, ".config", "Obbenix", "FenvaVikSettings.xml");
            try
            {
                Assert.Equal(1, Run(home, "-install"));
                Assert.Contains("<ServerPort>" + TzTypesSettings.ServerPort + "</ServerPort>", File.ReadAllText(settings));
                Assert.Equal(0, Run(home, "-install"));
                Assert.Equal(1, Run(home, "-uninstall"));
                Assert.False(File.Exists(settings));
                Assert.Equal(0, Run(home, "-uninstall"));
            }
            finally
            {
                if (Directory.Exists(home))
                    Directory.Delete(home, true);
            }
        }

        /// <summary>FenvaVik.exe under mono with its data folder in home.</summary>
        private static Process StartServer(string home, string arguments)
        {
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, TzUtility.ServerFileName) + "\" " + arguments) { UseShellExecute = false };
            info.EnvironmentVariables["HOME"] = home;
            info.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(home, ".config");
            return Process.Start(info);
        }

        private static int Run(string home, string arguments)
        {
            using (Process process = StartServer(home, arguments))
            {
                Assert.True(process.WaitForExit(60000));
                return process.ExitCode;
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
