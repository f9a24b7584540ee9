using System;
using System.Collections.Generic;
using System.Linq;
using IxtaVik;
using Obbenix.Tests.SqlServerStandIn;
using System.Windows.Forms;
using TelbeNix;
using TelbeNix.DMS;
using Xunit;
using Archive = Obbenix.Tests.JalraRex.DocumentArchiveTests;
using Ledger = Obbenix.Tests.JalraRex.LedgerTests;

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
				List<string> answers = AlmeDex.TzFormMainTests.Answer(() =>
				{
					using (var form = new FormDMSMigration(manager, client))
						form.ShowDialog();
				}, form =>
				{
					((ListView)form.Controls.Find("lv_SelectStorage", true)[0]).Items[0].Checked = true;
					Next(form, "pageSourceStorage", () =>
					{
						((ListView)form.Controls.Find("lv_TargetStorage", true)[0]).Items.Cast<ListViewItem>().Single(i => i.Tag == inactive).Checked = true;
						Next(form, "pageTargetStorage", () => Next(form, "pageProcess", null));
					});
				});
				answers.AddRange(AlmeDex.TzFormMainTests.Answer(() =>
				{
					using (var form = new FormDMSMigration(manager, client, null, null, profile.TransactionSettings))
						form.ShowDialog();
				}, form => Next(form, "pageProcess", null)));
				Assert.Equal(2, answers.Count);
				Assert.Contains(TzLocalization.GetEnumText(TzCommandError.CheckSoftKeyError), answers[0]);
				Assert.Contains(TzLocalization.GetEnumText(TzCommandError.DMSNotActivated), answers[1]);
			});
		}

		/// <summary>
		/// The migration dialog behind the document licence check: the client class of the user on
		/// the client Demo (whose name it took on choosing it) logged in again as the system login,
		/// which the check lets through (as the tests' internal session), on DocumentArchiveTests'
		/// client with PDFs linked to bookings 1 and 2 of 2026 and 1 of 2027, booking 2 then deleted.
		/// A free run of the postings' storage into a file writes the zip ExportDocuments writes (the
		/// years at its root), which ImportDocuments links back, and the server's progress reaches the
		/// dialog's bar (3 / 3); the storage's synchronisation shows the deleted booking's document
		/// as not found.
		/// </summary>
		[Fact]
		public void MigrationDialogWritesTheClientsZipAndShowsTheServersProgressAndErrors()
		{
			Archive.WithDocuments((client, session, bookings, folder, stored) =>
			{
				Func<TzCommand, System.Data.DataTable, string, TzQuery> send = (cmd, input, file) => Archive.Send(session, cmd, input, file);
				FenvaVikAPI.Transaction second = Ledger.Booking(new DateTime(2026, 3, 1), bookings[0].Postings
					.Select(p => new FenvaVikAPI.Posting { AccountFID = p.AccountFID, IsDebit = p.IsDebit, Amount = p.Amount, FcAmount = p.FcAmount }).ToArray());
				Assert.Equal(TzCommandError.OK, client.SaveTransaction(second));
				Assert.Equal(TzCommandError.OK, Archive.Migrate(session, stored, folder));
				string document = System.IO.Path.Combine(folder, "document.zip");
				foreach (FenvaVikAPI.Transaction booking in new[] { bookings[0], second, bookings[1] })
				{
					System.IO.File.Copy(System.IO.Path.Combine(folder, booking.DocDate.Year + ".zip"), document, true);
					using (TzQuery reply = send(TzCommand.LinkTransactionDocument, Archive.Document(booking.ID), document))
						Assert.Equal(TzCommandError.OK, reply.Result);
				}
				Assert.Equal(TzCommandError.OK, client.DeleteTransaction(second));
				client.Logout2();
				client.IsSysLogin = true;
				client.LoginName = global::JalraRex.TzServer.Settings.Current.SysLogin;
				client.Settings.Password = global::JalraRex.TzServer.Settings.Current.SysPassword;
				Assert.True(client.Login(null, true), client.LoginMsg);
				DMSManager manager = new DMSManager(client, stored);
				string zip = System.IO.Path.Combine(folder, "dialog.zip");
				// Each run's progress text and errors as the dialog shows them when it closes.
				string[] shown = new string[4];
				Action<FormDMSMigration, int> run = (form, i) =>
				{
					using (form)
					{
						form.ShowDialog();
						var progress = (ProgressDocsControl)form.Controls.Find("progressDocsControl", true)[0];
						shown[i] = progress.Controls.OfType<Label>().Single().Text;
						shown[i + 1] = progress.GetErrors();
					}
				};
				Assert.Empty(AlmeDex.TzFormMainTests.Answer(() => run(new FormDMSMigration(manager, client), 0), form =>
				{
					((ListView)form.Controls.Find("lv_SelectStorage", true)[0]).Items[0].Checked = true;
					Next(form, "pageSourceStorage", () =>
					{
						form.Controls.Find("tb_TargetFilePath", true)[0].Text = zip;
						((RadioButton)form.Controls.Find("rb_TargetFile", true)[0]).Checked = true;
						Next(form, "pageTargetStorage", () => Next(form, "pageProcess", null));
					});
				}));
				Assert.Empty(AlmeDex.TzFormMainTests.Answer(() => run(new FormDMSMigration(manager, client, null, null, manager.TransactionSettings), 2), form => Next(form, "pageProcess", null)));
				Assert.Equal(new[] { "3 / 3", "" }, shown.Take(2));
				Assert.Contains(TzLocalization.GetEnumText(TzCommandError.LinkedRecordNotFound), shown[3]);
				Func<string, string[]> entries = file =>
				{
					using (var archive = new ICSharpCode.SharpZipLib.Zip.ZipFile(file))
						return archive.Cast<ICSharpCode.SharpZipLib.Zip.ZipEntry>().Select(e => e.Name).OrderBy(n => n).ToArray();
				};
				using (TzQuery reply = send(TzCommand.ExportDocuments, Ledger.Input("Settings", "clientName", "Demo"), null))
					Assert.Equal(entries(reply.Attachments["clientDocs"].filePath), entries(zip));
				foreach (FenvaVikAPI.Transaction booking in bookings)
					using (TzQuery reply = send(TzCommand.DeleteTransactionDocument, Archive.Document(booking.ID), null))
						Assert.Equal(TzCommandError.OK, reply.Result);
				using (TzQuery reply = send(TzCommand.ImportDocuments, Ledger.Input("Settings", "clientName", "Demo"), zip))
					Assert.Equal(TzCommandError.OK, reply.Result);
				Assert.Equal(new[] { "%PDF 2026", "%PDF 2027" }, Archive.Read(session, bookings, folder));
			});
		}

		/// <summary>
		/// A Kendox profile whose stored language is not in the culture list is read back with it.
		/// </summary>
		[Fact]
		public void KendoxLoginKeepsALanguageNotInTheList()
		{
			var profile = new KendoxDMSSettings();
			((KendoxLoginSettings)profile.GeneralSettings).Language = "xx-Unknown";
			using (var login = new KendoxLoginControl(null, profile))
				Assert.Equal("xx-Unknown", ((KendoxLoginSettings)login.Settings.GeneralSettings).Language);
		}

		/// <summary>A Kendox profile with no stored protection domain opens offline and is read back without one.</summary>
		[Fact]
		public void KendoxLoginOpensWithoutAProtectionDomain()
		{
			var profile = new KendoxDMSSettings();
			((KendoxLoginSettings)profile.GeneralSettings).ProtectionDomain = null;
			using (var login = new KendoxLoginControl(null, profile))
				Assert.Equal("", ((KendoxLoginSettings)login.Settings.GeneralSettings).ProtectionDomain);
		}

		/// <summary>
		/// Next (Finish on the last page) once the page is shown and its step allows it, then the
		/// next step; polled, as the dialog may run its command in the loop the step starts in.
		/// </summary>
		private static void Next(Form form, string page, Action then)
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
		}
	}
}
