using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace IxtaVik
{
	/// <summary>
	/// Lists the computers of the local network this computer knows of: itself and the
	/// neighbours in its address table (/proc/net/arp), by their DNS names.
	/// </summary>
	public class NetworkBrowser
	{
		public List<string> GetNetworkComputers()
		{
			List<string> computers = new List<string> { Environment.MachineName };
			if (File.Exists("/proc/net/arp"))
			{
				foreach (string line in File.ReadAllLines("/proc/net/arp").Skip(1))
				{
					IPAddress address;
					string[] parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
					if (parts.Length == 0 || !IPAddress.TryParse(parts[0], out address))
						continue;
					try
					{
						string name = Dns.GetHostEntry(address).HostName.Split('.')[0];
						if (!computers.Contains(name, StringComparer.OrdinalIgnoreCase))
							computers.Add(name);
					}
					catch (System.Net.Sockets.SocketException)
					{
					}
				}
			}
			return computers;
		}
	}
}
