using System.Collections.Generic;
using IxtaVik;
using PelriDor;
using TelbeNix;
using Xunit;

namespace Obbenix.Tests.TelbeNix
{
	public class ObbenixInstancesControlTests
	{
		private class Manager : IObbenixInstanceManager
		{
			public List<ObbenixInstance> Instances = new List<ObbenixInstance>();
			public string Instance { get { return ""; } }
			public string SqlInstance { get; set; }
			public string DataBase { get; set; }
			public string SqlLogin { get; set; }
			public string SqlPassword { get; set; }
			public bool SqlSSPI { get; set; }
			public List<ObbenixInstance> GetInstances() { return Instances; }
			public string CheckInstanceName(string instanceName, out string msg) { msg = null; return instanceName; }
			public void NewInstance(ObbenixInstance instance, out string msg) { msg = null; }
			public bool RemoveInstance(string instanceName, bool removeDB, bool removeFiles, out string msg) { msg = null; return true; }
			public bool StartInstance(string instanceName, out string msg) { msg = null; return true; }
			public bool StopInstance(string instanceName, out string msg) { msg = null; return true; }
			public bool EditInstance(string name, ref string aliasName, bool autoStart, out string msg) { msg = null; return true; }
		}

		/// <summary>
		/// The list shows the entries flagged IsInstance only, selects the first and tells how to reach it:
		/// by its port and by its name.
		/// </summary>
		[Fact]
		public void InstancesListShowsFlaggedInstancesWithTheirAddresses()
		{
			Manager manager = new Manager();
			manager.Instances.Add(new ObbenixInstance("", false));
			manager.Instances.Add(new ObbenixInstance("SECOND", true) { ServerIP = "LocalHost", ServerPort = 7001 });
			using (ObbenixInstancesControl control = new ObbenixInstancesControl { manager = manager })
			{
				control.RefreshInstances();
				TzGrid grid = (TzGrid)control.Controls.Find("gridInstances", true)[0];
				Assert.Equal("localhost", grid.Rows[0]["instanceAddress"].Value);
				Assert.Single(grid.Rows);
				string info = control.Controls.Find("tb_InstanceInfo", true)[0].Text;
				Assert.Contains("'LocalHost:7001' or 'LocalHost\\SECOND'", info);
			}
		}
	}
}
