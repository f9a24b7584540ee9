// Stand-in for Microsoft SQL Server, the database server of the application server (JalraRex TzSQLHelperItem,
// System.Data.SqlClient). It speaks enough TDS 7.4 for the client (pre-login without encryption, login,
// SQL batches, RPC sp_executesql, transactions) and keeps each database in a SQLite file of its data folder.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        /// <summary>Arguments: -port N, -data PATH; both default to the appSettings Port and DataFolder.</summary>
        public static int Main(string[] args)
        {
            int port = int.Parse(ConfigurationManager.AppSettings["Port"] ?? "1433");
            string data = ConfigurationManager.AppSettings["DataFolder"] ?? "data";
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "-port")
                    port = int.Parse(args[i + 1]);
                else if (args[i] == "-data")
                    data = args[i + 1];
            }
            using (var server = new TdsServer(port, data))
            {
                server.Start();
                Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:{0}, data in {1}", server.Port, server.DataFolder);
                Console.Out.Flush();
                // Runs until the process is stopped.
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }

    /// <summary>The listener: one session thread per client connection.</summary>
    public class TdsServer : IDisposable
    {
        private readonly TcpListener listener;
        private readonly List<TcpClient> clients = new List<TcpClient>();
        private int lastSpid = 50;
        private long lastTransaction;

        public TdsServer(int port, string dataFolder)
        {
            DataFolder = Path.GetFullPath(dataFolder);
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public string DataFolder { get; }

        /// <summary>Folder the stand-in reports as its backup directory.</summary>
        public string BackupFolder => Path.Combine(DataFolder, "backup");

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public void Start()
        {
            Directory.CreateDirectory(DataFolder);
            listener.Start();
            new Thread(Accept) { IsBackground = true, Name = "TDS accept" }.Start();
        }

        internal int NextSpid() => Interlocked.Increment(ref lastSpid);

        internal long NextTransaction() => Interlocked.Increment(ref lastTransaction);

        private void Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                lock (clients)
                    clients.Add(client);
                var session = new TdsSession(this, client);
                new Thread(() =>
                {
                    session.Run();
                    lock (clients)
                        clients.Remove(client);
                }) { IsBackground = true, Name = "TDS session" }.Start();
            }
        }

        public void Dispose()
        {
            listener.Stop();
            lock (clients)
            {
                foreach (var client in clients)
                    client.Close();
                clients.Clear();
            }
        }
    }
}
