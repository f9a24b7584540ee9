using System.Linq;
using System.Windows.Forms;
using TelbeNix;
using TelbeNix.DMS;
using Xunit;

namespace Obbenix.Tests.TelbeNix
{
	public class DMSProfileWizardTests
	{
		/// <summary>
		/// The wizard opens on the choice of a profile with Next off until one is chosen; cancelling
		/// leaves the manager's settings as they were.
		/// </summary>
		[Fact]
		public void ProfileWizardOpensOnTheProfileChoice()
		{
			DMSManager manager = new DMSManager(null, null);
			string before = manager.GetDMSManagerSettings();
			bool? listShown = null, nextEnabled = null;
			Timer timer = new Timer { Interval = 200 };
			timer.Tick += (s, e) =>
			{
				DMSProfileWizardForm form = Application.OpenForms.OfType<DMSProfileWizardForm>().FirstOrDefault();
				if (form == null)
					return;
				timer.Stop();
				listShown = form.Controls.Find("lv_profiles", true)[0].Visible;
				nextEnabled = ((global::PelriDor.TzWizard)form.Controls.Find("wizard", true)[0]).NextEnabled;
				form.DialogResult = DialogResult.Cancel;
			};
			timer.Start();
			DMSProfileWizardForm.ShowProfileWizard(manager, null);
			Assert.Equal((true, false), (listShown, nextEnabled));
			Assert.Equal(before, manager.GetDMSManagerSettings());
		}
	}
}
