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
    /// The application server in this process, listening on a free port of 127.0.0.1, with its master
    /// database (given its rows by seed) on an SQL Server stand-in; the settings it changes are put back.
    /// </summary>
    public sealed class ApplicationServer : IDisposable
    {
        private readonly string data = Path.Combine(Path.GetTempPath(), "session-" + Guid.NewGuid().ToString("N"));
        private readonly bool portable = TzTypesSettings.IsPortable;
        private readonly string sqlInstance = TzTypesSettings.SqlInstance, user = TzTypesSettings.saUser, password = TzTypesSettings.saPassword;
        private readonly string serverIP;
        private readonly ushort serverPort;
        private readonly TdsServer standIn;
        private readonly TzServer server;

        public ApplicationServer(Action<MasterDBContext> seed)
        {
            serverIP = Instance.ServerIP;
            serverPort = Instance.ServerPort;
            try
            {
                standIn = new TdsServer(0, data);
                standIn.Start();
                TzTypesSettings.IsPortable = true;
                TzTypesSettings.SqlInstance = "127.0.0.1," + standIn.Port;
                TzTypesSettings.saUser = "sa";
                TzTypesSettings.saPassword = "-";
                MasterDBContextFactory.CreateDatabase();
                using (var db = MasterDBContext.Create())
                {
                    seed(db);
                    db.SaveChanges();
                }

                Instance.ServerIP = "127.0.0.1";
                Instance.ServerPort = FreePort();
                server = new TzServer(true);
                server.Start();
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        public ObbenixInstance Instance { get { return TzServer.Settings.Current; } }

        /// <summary>The address clients log in at.</summary>
        public string Address { get { return "127.0.0.1:" + Instance.ServerPort; } }

        public void Dispose()
        {
            server?.Dispose();
            standIn?.Dispose();
            Instance.ServerIP = serverIP;
            Instance.ServerPort = serverPort;
            if (File.Exists(TzTypesSettings.MasterDBFilePath))
                File.Delete(TzTypesSettings.MasterDBFilePath);
            TzTypesSettings.IsPortable = portable;
            TzTypesSettings.SqlInstance = sqlInstance;
            TzTypesSettings.saUser = user;
            TzTypesSettings.saPassword = password;
            SqlConnection.ClearAllPools();
            if (Directory.Exists(data))
                Directory.Delete(data, true);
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
