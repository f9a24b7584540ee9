using System;
using System.Collections.Generic;
using System.Linq;
using IxtaVik;
using Obbenix.Tests.SqlServerStandIn;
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

		/// <summary>
		/// The migration dialog as the storages control opens it, hosted with the client class of a
		/// user on the client Demo, whose profile (a local archive) has a storage of the postings'
		/// documents and an inactive one: a free run from the storage into the inactive one sends
		/// the server's MigrateDocuments, which passes the client's DMS check on the storages it
		/// writes and stops at the document licence check; the synchronisation of the storage sends
		/// SyncDocuments, which finds no stored profile of the client. The dialog shows each answer.
		/// </summary>
		[Fact]
		public void MigrationDialogSendsTheServersCommandsAndShowsTheirAnswer()
		{
			StandInDatabase.WithChosenClient<StandInDatabase.RestClient>((server, clientDB, client) =>
			{
				DMSManager manager = new DMSManager(client, string.Empty);
				manager.Activate(DMSType.Obbenix);
				DMSProfileSettings profile = manager.Providers[0].AddProfile();
				profile.TransactionSettings = profile.CreateTransactionSettings();
				IDMSTransactionFileSettings inactive = profile.CreateTransactionSettings();
				profile.InactiveTransactionSettings.Add(inactive);
				// Next (Finish on the last page) once the page is shown and its step allows it, then the
				// next step; polled, as the dialog may run its command in the loop the step starts in.
				Action<Form, string, Action> next = (form, page, then) =>
				{
					var timer = new Timer { Interval = 100 };
					timer.Tick += (sender, e) =>
					{
						Button button = form.Controls.Find("wizard", true)[0].Controls.OfType<Panel>().SelectMany(p => p.Controls.OfType<Button>()).Single(b => b.Text.StartsWith("Next") || b.Text == "Finish");
						if (!form.Controls.Find(page, true)[0].Visible || !button.Enabled)
							return;
						timer.Dispose();
						button.PerformClick();
						if (then != null)
							then();
					};
					timer.Start();
				};
				List<string> answers = AlmeDex.TzFormMainTests.Answer(() =>
				{
					using (var form = new FormDMSMigration(manager, client))
						form.ShowDialog();
				}, form =>
				{
					((ListView)form.Controls.Find("lv_SelectStorage", true)[0]).Items[0].Checked = true;
					next(form, "pageSourceStorage", () =>
					{
						((ListView)form.Controls.Find("lv_TargetStorage", true)[0]).Items.Cast<ListViewItem>().Single(i => i.Tag == inactive).Checked = true;
						next(form, "pageTargetStorage", () => next(form, "pageProcess", null));
					});
				});
				answers.AddRange(AlmeDex.TzFormMainTests.Answer(() =>
				{
					using (var form = new FormDMSMigration(manager, client, null, null, profile.TransactionSettings))
						form.ShowDialog();
				}, form => next(form, "pageProcess", null)));
				Assert.Equal(2, answers.Count);
				Assert.Contains(TzLocalization.GetEnumText(TzCommandError.CheckSoftKeyError), answers[0]);
				Assert.Contains(TzLocalization.GetEnumText(TzCommandError.DMSNotActivated), answers[1]);
			});
		}
	}
}
