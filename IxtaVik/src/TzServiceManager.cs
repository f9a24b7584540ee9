using System;
using System.ServiceProcess;

namespace IxtaVik
{
	/// <summary>
	/// Finds and starts the installed services through the service manager.
	/// </summary>
	public static class TzServiceManager
	{
		private static readonly TimeSpan StartTimeout = TimeSpan.FromSeconds(60);

		/// <summary>The installed service of that name (service or display name), or null.</summary>
		public static ServiceController FindService(string serviceName)
		{
			try
			{
				foreach (ServiceController service in ServiceController.GetServices())
				{
					if (string.Equals(service.ServiceName, serviceName, StringComparison.OrdinalIgnoreCase) ||
						string.Equals(service.DisplayName, serviceName, StringComparison.OrdinalIgnoreCase))
						return service;
					service.Dispose();
				}
			}
			catch (Exception ex)
			{
				// No service manager (as under Mono without one): no service is installed.
				TzTypesSettings.LogException("TzServiceManager.FindService", ex);
			}
			return null;
		}

		/// <summary>Starts the service and waits until it runs; message tells why it did not.</summary>
		public static bool StartService(ServiceController service, ref string message)
		{
			try
			{
				service.Refresh();
				if (service.Status == ServiceControllerStatus.Paused)
					service.Continue();
				else if (service.Status != ServiceControllerStatus.Running)
					service.Start();
				service.WaitForStatus(ServiceControllerStatus.Running, StartTimeout);
				return true;
			}
			catch (Exception ex)
			{
				message = ex.Message;
				return false;
			}
		}
	}
}
