using System.Data;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using IxtaVik;
using Xunit;

namespace Obbenix.Tests.IxtaVik
{
	public class TzBaseClientManagerTests
	{
		internal class Settings : TzClientManagerSettings
		{
			public override string LoginApp { get { return "Test"; } }
			public override SettingsKind Type { get { return SettingsKind.Server; } }
			protected override string SettingsPath { get { return null; } }
		}

		internal class Manager : TzBaseClientManager
		{
			public static string Address;
			protected override TzClientManagerSettings OnCreateSettings() { return new Settings { ServerAddress = Address }; }
		}

		[Fact]
		public void ProcessQueryGetsTheAnswerMatchedByIdWhileServerMessagesGoToTheEvent()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			Thread server = new Thread(() =>
			{
				using (TcpClient client = listener.AcceptTcpClient())
				{
					NetworkStream stream = client.GetStream();
					TzQuery read = new TzQuery();
					Assert.True(read.Read(stream));
					// A message of the server's own comes first, then the answer.
					new TzQuery(TzCommand.UpdateGlobalClients) { QueryType = TzQueryType.Snd, Empty = true }.Send(stream);
					TzQuery answer = (TzQuery)read.Clone();
					answer.DS.Tables["In"].Rows[0]["value"] = "answered";
					answer.Send(stream);
					Thread.Sleep(500);
				}
			});
			server.Start();
			Manager.Address = "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;

			using (Manager manager = new Manager())
			{
				TzQuery message = null;
				manager.SystemQueryProcessed += q => message = q;
				Assert.True(manager.Connect());
				TzQuery query = new TzQuery(TzCommand.GetTopServerCmds);
				query.DS.Tables.Add("In").Columns.Add("value", typeof(string));
				query.DS.Tables["In"].Rows.Add("asked");
				TzQuery reply = manager.ProcessQuery(query, false);
				Assert.Equal(query.ID, reply.ID);
				Assert.Equal("answered", reply.DS.Tables["In"].Rows[0]["value"]);
				Assert.Equal(TzCommand.UpdateGlobalClients, message.Cmd);
			}
			server.Join();
			listener.Stop();
		}
	}
}
