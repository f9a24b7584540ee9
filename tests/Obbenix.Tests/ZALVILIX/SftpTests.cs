using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SelviRel;
using ZALVILIX;
using Xunit;

namespace Obbenix.Tests.ZALVILIX
{
    /// <summary>
    /// Debian's OpenSSH server, run in the foreground on 127.0.0.1 with its own host key, config and
    /// a client key for the current user, all in a temp folder.
    /// </summary>
    public sealed class SshServer : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "zalvilix-sftp-" + Guid.NewGuid().ToString("N"));
        public readonly int Port;
        public readonly string ClientKey;
        readonly Process _sshd;

        public SshServer()
        {
            if (!File.Exists("/usr/sbin/sshd"))
                throw new InvalidOperationException("openssh-server is not installed (.ci/run installs it)");
            Directory.CreateDirectory(Root);
            Directory.CreateDirectory("/run/sshd");
            Run("ssh-keygen", "-q -t rsa -b 2048 -N \"\" -f host_key");
            Run("ssh-keygen", "-q -t rsa -b 2048 -m PEM -N \"\" -f client_key");
            ClientKey = Convert.ToBase64String(File.ReadAllBytes(Path.Combine(Root, "client_key")));
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            File.WriteAllText(Path.Combine(Root, "sshd_config"), string.Join("\n",
                "ListenAddress 127.0.0.1", "Port " + Port, "HostKey " + Root + "/host_key", "PidFile " + Root + "/sshd.pid",
                "AuthorizedKeysFile " + Root + "/client_key.pub", "StrictModes no", "PermitRootLogin yes", "UsePAM no",
                "PasswordAuthentication no", "PubkeyAcceptedAlgorithms +ssh-rsa", "HostKeyAlgorithms +ssh-rsa", "Subsystem sftp internal-sftp", ""));
            _sshd = Process.Start(new ProcessStartInfo("/usr/sbin/sshd", "-D -e -f " + Root + "/sshd_config") { UseShellExecute = false, RedirectStandardError = true });
            _sshd.ErrorDataReceived += (s, e) => { };
            _sshd.BeginErrorReadLine();
            for (int i = 0; i < 100; i++)
            {
                try { using (new TcpClient("127.0.0.1", Port)) return; }
                catch (SocketException) { Thread.Sleep(100); }
            }
            throw new InvalidOperationException("sshd did not start");
        }

        void Run(string file, string args)
        {
            using (var p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, WorkingDirectory = Root }))
                p.WaitForExit();
        }

        public void Dispose()
        {
            if (!_sshd.HasExited)
                _sshd.Kill();
            _sshd.WaitForExit();
            Directory.Delete(Root, true);
        }
    }

    public class SftpTests : IClassFixture<SshServer>
    {
        readonly SshServer _server;

        public SftpTests(SshServer server)
        {
            _server = server;
        }

        [Fact]
        public void UploadsAPaymentFileAndDownloadsNotifications()
        {
            Directory.CreateDirectory(Path.Combine(_server.Root, "out"));
            string inbox = Directory.CreateDirectory(Path.Combine(_server.Root, "in")).FullName;
            var settings = new SFTPServerSettings()
            {
                ServerUrl = "127.0.0.1", Port = _server.Port, UserName = Environment.UserName, KeyContent = _server.ClientKey,
                Pain001SubFolder = _server.Root + "/out", Camt054SubFolder = inbox
            };
            var payment = new CreditorPayment() { PmtInfId = "P-1" };
            payment.CdtTrfTxInf.Add(new CreditorPaymentDetail() { EndToEndId = "T-1", Amount = 5m, CurrencyCode = "CHF" });
            var pain001 = new pain_001_001_03_ch_02Manager(new Party() { Nm = "Firma" });
            pain001.AddPayment(payment);
            string camt = "<Document xmlns='urn:iso:std:iso:20022:tech:xsd:camt.054.001.04'><BkToCstmrDbtCdtNtfctn><GrpHdr><MsgId>N1</MsgId>" +
                "<CreDtTm>2024-05-20T06:00:00</CreDtTm></GrpHdr></BkToCstmrDbtCdtNtfctn></Document>";
            File.WriteAllText(Path.Combine(inbox, "camt054.xml"), camt);
            using (var zip = ZipFile.Open(Path.Combine(inbox, "CHCT_42_day.zip"), ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry("n2.xml").Open()))
                writer.Write(camt.Replace("N1", "N2"));
            Directory.CreateDirectory(Path.Combine(inbox, "archive"));

            using (IBCManager manager = settings.CreateManager())
            {
                Assert.True(manager.Connect(settings).CommandOK);
                var upload = new BCRequest();
                upload.RequestContent.Add(new BCContentFile() { ID = "7", Name = "order.xml", Content = pain001.Serialize() });
                Assert.True(manager.SendFilesRequest(upload).CommandOK);

                var download = new BCRequest();
                download.Managers.Add(typeof(camt_054_001Manager));
                IBCResponse response = manager.GetFilesRequest(download);
                manager.Disconnect();

                Assert.True(response.CommandOK);
                Assert.Equal(new[] { "N1", "N2" }, response.ResponseContent.Select(f => ((camt_054_001Manager)XmlDocumentManager.CreateXmlDocumentManger(f.Content)).GrpHdr.MsgId).OrderBy(m => m));
                var zipped = response.ResponseContent.Single(f => f.Name == "n2.xml");
                Assert.Equal("42", zipped.ID);
            }
            string uploaded = File.ReadAllText(Path.Combine(_server.Root, "out", "CHCT_7_order.xml"));
            Assert.Contains("<EndToEndId>T-1</EndToEndId>", uploaded);
        }
    }
}
