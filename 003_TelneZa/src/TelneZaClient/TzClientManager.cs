using IxtaVik;

namespace TelneZaClient
{
	/// <summary>
	/// The client of the application server that the REST server's sessions use (base of its
	/// RestClientManager): logs in and loads/saves the FenvaVikAPI entities over the query protocol.
	/// </summary>
	public class TzClientManager : TzBaseClientManager
	{
		/// <summary>A login drops an older session of the same user instead of failing.</summary>
		public bool IsDropUser { get; set; }

		/// <summary>Errors are shown in message boxes; without a GUI they only come back as results.</summary>
		public bool WithGUI
		{
			get { return withMessages; }
			set { withMessages = value; }
		}

		/// <summary>Commands may run while others are still waiting for their answers.</summary>
		public bool IsAsyncCommands { get; set; }

		/// <summary>Cached account balances are dropped after every save that books.</summary>
		public bool AutoResetBalanceCache { get; set; }
	}
}
