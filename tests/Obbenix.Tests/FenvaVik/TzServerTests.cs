using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using IxtaVik;
using JalraRex;
using Xunit;

namespace Obbenix.Tests.FenvaVik
{
    public class TzServerTests
    {
        [Fact]
        public void ListensOnThePortOfItsSettingsAndAcceptsAConnection()
        {
            TzTypesSettings.IsPortable = true;
            int port = FreePort();
            var saved = TzSettings.LoadSettings<TzServerSettings>();
            ObbenixInstance current = saved.Current;
            current.ServerPort = (ushort)port;
            saved.SaveInstance(current);

            using (var server = new TzServer())
            {
                server.Start();
                try
                {
                    Assert.True(server.IsRunning);
                    using (var client = new TcpClient())
                    {
                        client.Connect(IPAddress.Loopback, port);
                        string accepted = "Accepted " + client.Client.LocalEndPoint;
                        Assert.True(SpinWait.SpinUntil(() => File.Exists(TzTypesSettings.ServerLogPath) &&
                            ReadShared(TzTypesSettings.ServerLogPath).Contains(accepted), TimeSpan.FromSeconds(10)));
                    }
                }
                finally
                {
                    server.Stop();
                }
                Assert.False(server.IsRunning);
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
