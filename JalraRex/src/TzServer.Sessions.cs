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

		partial void CloseSessions(bool withSysLogin)
		{
			foreach (TzNetClient netClient in GetSessions())
				if (withSysLogin || !netClient.IsSysLogin)
					netClient.Close();
		}

		partial void SendMessageToSessions(string message)
		{
			foreach (TzNetClient netClient in GetSessions())
				netClient.SendMessage(message, TzCommandError.OK);
		}

		/// <summary>Tells the sessions of the system login (the agents) that the server started or stopped.</summary>
		private void SendStateToSysSessions(TzCommand cmd)
		{
			foreach (TzNetClient netClient in GetSysClients(true))
				using (TzQuery query = netClient.CreateQuery(cmd))
				{
					query.QueryType = TzQueryType.SysQuery;
					netClient.SendQuery(query);
				}
		}

		/// <summary>Tells the agents a command a user's session processed (their commands monitor).</summary>
		internal void SendCmdInfoToSysSessions(CmdInfo cmdInfo)
		{
			foreach (TzNetClient netClient in GetSysClients(true))
				using (TzQuery query = netClient.CreateQuery(TzCommand.GetTopServerCmds))
				{
					query.QueryType = TzQueryType.SysQuery;
					query.DS.Tables.Add(cmdInfo.ToDataTable());
					netClient.SendQuery(query);
				}
		}

		/// <summary>
		/// A session on the connection, or (tcpClient null) an internal session of the server: logged
		/// in as the server's system login, its Logon (the automation's: client and fiscal year by name)
		/// is InitNetClient, and it is started here, as its callers (a session's async sessions, the
		/// automation) send it queries at once.
		/// </summary>
		internal TzNetClient CreateNetClient(TcpClient tcpClient, bool isInternal)
		{
			TzNetClient netClient = new TzNetClient(this, tcpClient) { isInternal = isInternal };
			lock (sessions)
				sessions.Add(netClient);
			if (tcpClient == null)
			{
				netClient.IsLogined = true;
				netClient.RegisterCmd(TzCommand.Logon, netClient.InitNetClient);
				netClient.Start();
			}
			return netClient;
		}

		public void UninitClient(TzNetClient netClient)
		{
			lock (sessions)
				sessions.Remove(netClient);
		}

		private bool isDemoMode;

		/// <summary>Logs the session in; in demo mode only while no other session is logged in.</summary>
		public TzCommandError AddLoginUser(bool useSSO, TzNetClient netClient)
		{
			lock (sessions)
			{
				if (isDemoMode && sessions.Any(x => x != netClient && x.IsLogined && !x.IsSysLogin))
					return TzCommandError.Security_TooManyConnection;
				netClient.IsLogined = true;
			}
			return TzCommandError.OK;
		}

		public TzCommandError RemoveLoginUser(TzNetClient netClient)
		{
			netClient.IsLogined = false;
			return TzCommandError.OK;
		}

		public bool CheckIsLogined(string login)
		{
			return GetSessions().Any(x => x.IsLogined && string.Equals(x.Login, login, StringComparison.OrdinalIgnoreCase));
		}

		public INetClient GetClient(Guid netClientID)
		{
			return GetSessions().FirstOrDefault(x => x.ID == netClientID);
		}

		public List<INetClient> GetLoginedClients()
		{
			return GetSessions().Where(x => x.IsLogined && !x.IsSysLogin).Cast<INetClient>().ToList();
		}

		/// <summary>The sessions of the system login (only the logged in ones: onlyLogined).</summary>
		public List<TzNetClient> GetSysClients(bool onlyLogined)
		{
			return GetSessions().Where(x => x.IsSysLogin && (!onlyLogined || x.IsLogined)).ToList();
		}

		public void SetMode(bool isDemo)
		{
			isDemoMode = isDemo;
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

		public List<INetClient> FindAllClientsByUserID(string login)
		{
			return GetSessions().Where(x => string.Equals(x.Login, login, StringComparison.OrdinalIgnoreCase)).Cast<INetClient>().ToList();
		}

		public List<INetClient> FindClientsByUserID(string login)
		{
			return FindAllClientsByUserID(login).Where(x => x.IsLogined).ToList();
		}

		public List<INetClient> FindClientsByClientGUID(Guid clientGUID)
		{
			return GetSessions().Where(x => x.ClientGUID == clientGUID).Cast<INetClient>().ToList();
		}
	}
}
