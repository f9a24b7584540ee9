using System.Collections.Generic;
using IxtaVik;

namespace JalraRex
{
	/// <summary>
	/// The server as its sessions see it: the sessions of a user or client, and the end of a session.
	/// </summary>
	public interface IServer
	{
		/// <summary>The sessions of a user, by login.</summary>
		List<INetClient> FindAllClientsByUserID(string login);
		/// <summary>The logged in sessions of a user, by login.</summary>
		List<INetClient> FindClientsByUserID(string login);
		List<INetClient> FindClientsByClientGUID(System.Guid clientGUID);
		void UninitClient(TzNetClient netClient);
		bool IsRunning { get; }
		System.Net.IPAddress ListenAddress { get; }
		void Stop();
		/// <summary>A session of the user (login) is logged in.</summary>
		bool CheckIsLogined(string login);
		INetClient GetClient(System.Guid netClientID);
		List<INetClient> GetLoginedClients();
		/// <summary>Demo mode: only one session may be logged in.</summary>
		void SetMode(bool isDemo);
		TzCommandError RemoveLoginUser(TzNetClient netClient);
	}
}
