using System;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;
using IxtaVik;
using JalraRex;

namespace FenvaVik
{
	/// <summary>
	/// The server as a service (-service): the service manager's start runs the server with its
	/// message loop on a thread of its own, together with the named instances that start
	/// automatically; the stop ends that loop, the server and those instances.
	/// </summary>
	public class TzServerService : ServiceBase
	{
		private Thread serverThread;
		private TzServer server;
		private readonly ManualResetEvent started = new ManualResetEvent(false);

		public TzServerService()
		{
			ServiceName = TzUtility.ServerServiceName;
			CanStop = true;
			CanShutdown = true;
		}

		protected override void OnStart(string[] args)
		{
			TzServer.Settings.IsService = true;
			TzTypesSettings.IsServerMode = true;
			TzLocalization.Load(TzTypesSettings.Language);
			serverThread = new Thread(Run);
			serverThread.Name = "TzServerService";
			serverThread.SetApartmentState(ApartmentState.STA);
			serverThread.Start();
			started.WaitOne();
		}

		private void Run()
		{
			List<string> instances = new List<string>();
			try
			{
				using (server = new TzServer())
				{
					server.SafeStart();
					foreach (ObbenixInstance instance in ObbenixInstanceHelper.GetInstances())
					{
						string message;
						if (instance.IsInstance && instance.AutoStart && ObbenixInstanceHelper.StartInstance(instance.Name, out message))
							instances.Add(instance.Name);
					}
					server.HandleCreated += (sender, e) => started.Set();
					Application.Run(server);
				}
			}
			catch (Exception ex)
			{
				TzServer.LogException("TzServerService.Run", ex, true);
			}
			finally
			{
				started.Set();
				foreach (string name in instances)
				{
					string message;
					ObbenixInstanceHelper.StopInstance(name, out message);
				}
			}
		}

		protected override void OnStop()
		{
			TzServer running = server;
			if (running != null && running.IsHandleCreated)
				running.Invoke(new MethodInvoker(running.Close));
			if (serverThread != null)
				serverThread.Join(TimeSpan.FromSeconds(60));
		}

		protected override void OnShutdown()
		{
			OnStop();
		}
	}
}
