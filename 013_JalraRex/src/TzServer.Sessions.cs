using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using IxtaVik;

namespace JalraRex
{
	/// <summary>
	/// The sessions of the server: each accepted connection becomes a TzNetClient, which leaves the
	/// list again when it ends (UninitClient).
	/// </summary>
	public sealed partial class TzServer : IServer
	{
		private readonly List<TzNetClient> sessions = new List<TzNetClient>();

		partial void StartSession(TcpClient tcpClient, ref bool started)
		{
			TzNetClient netClient = CreateNetClient(tcpClient, false);
			netClient.Start();
			started = true;
		}

		partial void CloseSessions()
		{
			foreach (TzNetClient netClient in GetSessions())
				netClient.Close();
		}

		partial void SendMessageToSessions(string message)
		{
			foreach (TzNetClient netClient in GetSessions())
				netClient.SendMessage(message, TzCommandError.OK);
		}

		/// <summary>A session on the connection, or (tcpClient null) an internal session of the server.</summary>
		internal TzNetClient CreateNetClient(TcpClient tcpClient, bool isInternal)
		{
			TzNetClient netClient = new TzNetClient(this, tcpClient) { isInternal = isInternal };
			lock (sessions)
				sessions.Add(netClient);
			return netClient;
		}

		public void UninitClient(TzNetClient netClient)
		{
			lock (sessions)
				sessions.Remove(netClient);
		}

		private List<TzNetClient> GetSessions()
		{
			lock (sessions)
				return sessions.ToList();
		}

		public List<INetClient> GetAllClients()
		{
			return GetSessions().Cast<INetClient>().ToList();
		}

		public List<INetClient> FindAllClientsByUserID(int userID)
		{
			return GetSessions().Where(x => x.UserID == userID).Cast<INetClient>().ToList();
		}

		public List<INetClient> FindClientsByClientGUID(Guid clientGUID)
		{
			return GetSessions().Where(x => x.ClientGUID == clientGUID).Cast<INetClient>().ToList();
		}
	}
}
