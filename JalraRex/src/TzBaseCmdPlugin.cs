using IxtaVik;

namespace JalraRex
{
	/// <summary>
	/// A set of server commands outside TzNetClient: the plugin registers its handlers with the
	/// session (INetClient.RegisterCmd) when it is created.
	/// </summary>
	public interface IServerCmdPlugin
	{
		INetClient TZ_CI { get; }
	}

	public abstract class TzBaseCmdPlugin : IServerCmdPlugin
	{
		protected TzBaseCmdPlugin(INetClient TZ_CI)
		{
			this.TZ_CI = TZ_CI;
		}

		public INetClient TZ_CI { get; private set; }
	}
}
