using System;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Net.Sockets;
using IxtaVik;
using JalraRex;
using JalraRex.MasterDB;
using SqlServerStandIn;

namespace Obbenix.Tests.JalraRex
{
    /// <summary>
    /// The server of this process started on a free port of 127.0.0.1, its master database on an
    /// in-process SQL Server stand-in; the settings are put back after the test.
    /// </summary>
    internal static class RunningServer
    {
        internal static void With(Action<TzServer, ObbenixInstance> test)
        {
            string data = Path.Combine(Path.GetTempPath(), "session-" + Guid.NewGuid().ToString("N"));
            bool portable = TzTypesSettings.IsPortable;
            string sqlInstance = TzTypesSettings.SqlInstance, user = TzTypesSettings.saUser, password = TzTypesSettings.saPassword;
            ObbenixInstance instance = TzServer.Settings.Current;
            string serverIP = instance.ServerIP;
            ushort serverPort = instance.ServerPort;
            try
            {
                using (var standIn = new TdsServer(0, data))
                {
                    standIn.Start();
                    TzTypesSettings.IsPortable = true;
                    TzTypesSettings.SqlInstance = "127.0.0.1," + standIn.Port;
                    TzTypesSettings.saUser = "sa";
                    TzTypesSettings.saPassword = "-";
                    MasterDBContextFactory.CreateDatabase();
                    instance.ServerIP = "127.0.0.1";
                    instance.ServerPort = FreePort();
                    using (var server = new TzServer(true))
                    {
                        server.Start();
                        test(server, instance);
                    }
                }
            }
            finally
            {
                instance.ServerIP = serverIP;
                instance.ServerPort = serverPort;
                if (File.Exists(TzTypesSettings.MasterDBFilePath))
                    File.Delete(TzTypesSettings.MasterDBFilePath);
                TzTypesSettings.IsPortable = portable;
                TzTypesSettings.SqlInstance = sqlInstance;
                TzTypesSettings.saUser = user;
                TzTypesSettings.saPassword = password;
                SqlConnection.ClearAllPools();
                Directory.Delete(data, true);
            }
        }

        private static ushort FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return (ushort)port;
        }
    }
}
