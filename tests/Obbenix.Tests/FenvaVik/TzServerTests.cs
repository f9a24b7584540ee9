using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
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

        /// <summary>
        /// The server (FenvaVik -server, the default instance on a free port, no SQL Server) of a
        /// newer version than this build: a copy of the program whose library has the file version
        /// 0.0.1.0. With a setup, its setup folder holds the setup of that version, signed for the
        /// vendor the update checks for (Certificate: its signer's certificate); started, the setup
        /// writes its arguments into "setup.ran" beside itself.
        /// </summary>
        internal sealed class NewerServer : IDisposable
        {
            public const string Version = "0.0.1.0";
            public readonly string Home = Path.Combine(Path.GetTempPath(), "fenvavik-" + Guid.NewGuid().ToString("N"));
            public readonly int Port = FreePort();
            public string Certificate { get { return Path.Combine(Home, "vendor", "vendor.cer"); } }
            public string Setup { get { return Path.Combine(Home, ".config", "Obbenix", "Setup", Path.GetFileName(TzTypesSettings.GetSetupPath(Environment.Is64BitProcess))); } }
            private readonly Process process;

            public NewerServer(bool withSetup)
            {
                string program = Path.Combine(Home, "program"), vendor = Path.Combine(Home, "vendor");
                foreach (string file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../FenvaVik/bin/Debug")))
                    File.Copy(file, Path.Combine(Directory.CreateDirectory(program).FullName, Path.GetFileName(file)));
                string library = Path.Combine(program, "Obbenix.Library.dll");
                Encoding bytes = Encoding.GetEncoding(28591);
                string text = bytes.GetString(File.ReadAllBytes(library));
                int at = text.IndexOf(bytes.GetString(Encoding.Unicode.GetBytes("0.0.0.0")), text.IndexOf(bytes.GetString(Encoding.Unicode.GetBytes("FileVersion")), StringComparison.Ordinal), StringComparison.Ordinal);
                File.WriteAllBytes(library, bytes.GetBytes(text.Remove(at, 14).Insert(at, bytes.GetString(Encoding.Unicode.GetBytes(Version)))));
                Directory.CreateDirectory(vendor);
                File.WriteAllText(Path.Combine(vendor, "setup.cs"), "[assembly: System.Reflection.AssemblyFileVersion(\"" + Version + "\")] class Setup { static void Main(string[] a) {"
                    + " System.IO.File.WriteAllText(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, \"setup.ran\"), string.Join(\" \", a)); } }");
                Tool("mcs", "-out:setup.exe setup.cs", vendor);
                Tool("makecert", "-n \"CN=Example Vendor Ltd\" -r -sv vendor.pvk vendor.cer", vendor);
                Tool("cert2spc", "vendor.cer vendor.spc", vendor);
                Tool("signcode", "-spc vendor.spc -v vendor.pvk setup.exe", vendor);
                Directory.CreateDirectory(Path.GetDirectoryName(Setup));
                if (withSetup)
                    AddSetup();
                // Installed as README says (the system login's password hash with it), on a port of its own.
                using (Process install = StartServer(Home, "-install", Path.Combine(program, TzUtility.ServerFileName)))
                    Assert.True(install.WaitForExit(60000) && install.ExitCode == 1);
                string settings = Path.Combine(Home, ".config", "Obbenix", "FenvaVikSettings.xml");
                File.WriteAllText(settings, File.ReadAllText(settings).Replace("<ServerPort>" + TzTypesSettings.ServerPort + "<", "<ServerPort>" + Port + "<"));
                process = StartServer(Home, "-server", Path.Combine(program, TzUtility.ServerFileName));
                using (var client = new TcpClient())
                    Assert.True(SpinWait.SpinUntil(() => TryConnect(client, Port), TimeSpan.FromSeconds(30)));
            }

            public void AddSetup()
            {
                File.Copy(Path.Combine(Home, "vendor", "setup.exe"), Setup, true);
            }

            public void Dispose()
            {
                process.Kill();
                process.WaitForExit();
                Directory.Delete(Home, true);
            }
        }

        /// <summary>A tool of Mono's (mcs, makecert, certmgr, ...) run in dir, with home as HOME when given.</summary>
        internal static void Tool(string name, string arguments, string dir, string home = null)
        {
            var info = new ProcessStartInfo(name, arguments) { UseShellExecute = false, WorkingDirectory = dir, RedirectStandardOutput = true };
            if (home != null)
                info.EnvironmentVariables["HOME"] = home;
            using (Process process = Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.True(process.ExitCode == 0, name + ": " + output);
            }
        }

        /// <summary>FenvaVik.exe (this build's, else program) under mono with its data folder in home.</summary>
        private static Process StartServer(string home, string arguments, string program = null)
        {
            var info = new ProcessStartInfo("mono", "\"" + (program ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, TzUtility.ServerFileName)) + "\" " + arguments) { UseShellExecute = false };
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
