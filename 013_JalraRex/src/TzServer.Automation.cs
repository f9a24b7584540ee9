using RenvaVex;

namespace JalraRex
{
	/// <summary>The server's automation: its scheduled tasks run while the server listens.</summary>
	public sealed partial class TzServer
	{
		public AutomationManager AutomationManager { get; private set; }

		partial void OnStarted()
		{
			AutomationManager = new AutomationManager(this);
			AutomationManager.Start();
		}

		partial void OnStopped()
		{
			if (AutomationManager != null)
				AutomationManager.Stop();
		}
	}
}
