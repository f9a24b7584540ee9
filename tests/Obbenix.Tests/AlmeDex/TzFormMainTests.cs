using System.Windows.Forms;
using AlmeDex;
using TelbeNix;
using Xunit;

namespace Obbenix.Tests.AlmeDex
{
	public class TzFormMainTests
	{
		/// <summary>
		/// The agent's main window opens without a server: its tree holds the administration and the
		/// instances page only (the pages of an instance come with the instances the server lists).
		/// </summary>
		[Fact]
		public void MainWindowOpensOnItsPages()
		{
			using (TzServerAgent agent = new TzServerAgent())
			using (TzFormMain form = new TzFormMain(agent))
			{
				form.Show();
				Application.DoEvents();
				TreeViewPanel panel = (TreeViewPanel)form.Controls.Find("treeViewPanel", true)[0];
				Assert.Equal(new[] { "fenvavik_administration", "instances_management" }, System.Linq.Enumerable.Select(panel.FindNodes(""), n => n.Name));
				Assert.True(form.Visible);
			}
		}
	}
}
