using System.Collections.Generic;
using IxtaVik;

namespace JalraRex
{
	/// <summary>
	/// The server as its sessions see it: the sessions of a user or client, and the end of a session.
	/// </summary>
	public interface IServer
	{
		List<INetClient> FindAllClientsByUserID(int userID);
		List<INetClient> FindClientsByClientGUID(System.Guid clientGUID);
		void UninitClient(TzNetClient netClient);
	}
}
