using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceProcess;
using IxtaVik;
using TelbeNix;

namespace BelraZo
{
	/// <summary>
	/// The utility service: runs with the rights to control the server and serves IWCFService
	/// (the agent's WCFClient) on a local named pipe; each operation is the TzUtility job of the
	/// same name.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
	public class ObbenixService : ServiceBase, IWCFService
	{
		public const string Address = "net.pipe://localhost/ObbenixService";

		private ServiceHost host;

		public ObbenixService()
		{
			ServiceName = TzUtility.UtilityServiceName;
		}

		public static void Run()
		{
			ServiceBase.Run(new ObbenixService());
		}

		protected override void OnStart(string[] args)
		{
			host = new ServiceHost(this);
			host.AddServiceEndpoint(typeof(IWCFService), new NetNamedPipeBinding(), Address);
			host.Open();
		}

		protected override void OnStop()
		{
			if (host != null)
			{
				host.Close();
				host = null;
			}
		}

		public bool StartObbenixService(out string msg)
		{
			return TzUtility.StartObbenixService(false, out msg);
		}

		public bool StopObbenixService(out string msg)
		{
			return TzUtility.StopObbenixService(false, out msg);
		}

		public bool PauseObbenixService(out string msg)
		{
			return TzUtility.PauseObbenixService(false, out msg);
		}

		public bool RestartObbenixService(out string msg)
		{
			return TzUtility.RestartObbenixService(false, out msg, true);
		}

		public bool StartClientConciliatorService(out string msg)
		{
			return TzUtility.StartClientConciliatorService(false, out msg);
		}

		public bool StopClientConciliatorService(out string msg)
		{
			return TzUtility.StopClientConciliatorService(false, out msg);
		}

		public bool RestartClientConciliatorService(out string msg)
		{
			return TzUtility.RestartClientConciliatorService(false, out msg);
		}

		public bool InitObbenixScan(out string msg)
		{
			return TzUtility.InitObbenixScan(out msg);
		}

		public bool ObbenixInstall(out string msg)
		{
			return TzUtility.ObbenixInstall(out msg);
		}

		public bool ObbenixUninstall(out string msg)
		{
			return TzUtility.ObbenixUninstall(out msg);
		}

		public bool ObbenixUpdate(string passKey, string serverAddress, Version serverVersion, out string msg)
		{
			int result = Types.ObbenixUpdate(new List<string> { "-update", "passkey=" + passKey, "serverAddress=" + serverAddress, "serverVersion=" + serverVersion });
			msg = result == 1 ? null : "Update ended with " + result;
			return result == 1;
		}
	}
}
