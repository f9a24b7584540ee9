/*
 * Runs a three-page wizard that picks or creates a DMS profile and, for storage types other than
 * Profile, creates a named file-settings object on that profile. Init must be called first. It
 * stores the manager, client manager, profile and settings in fields that every handler shares,
 * and it skips ahead when these are already known. The first page lists licensed existing profiles
 * and one create entry per licensed provider. Leaving that page either adopts the chosen profile
 * or creates a new one. The login page advances only after a successful login, and the
 * file-settings page is filled from _settings and the current provider when it is shown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using PelriDor;
using IxtaVik;

namespace TelbeNix.DMS
{
	public partial class DMSProfileWizardControl : UserControl
	{
		/// <summary>
		/// The profile the wizard works on; it is replaced when the user leaves the first page with
		/// another item selected.
		/// </summary>
		private DMSProfileSettings _currentProfile;
		private DMSManager _manager;
		private IQueryManager _clientManager;
		private IDMSFileSettings _settings;
		private DMSStorageType _settingType;
		/// <summary>
		/// False while _currentProfile was created by this wizard from a provider entry; such a
		/// profile is deleted if the user goes back and picks another item. It starts true so that
		/// a profile passed to Init is never deleted.
		/// </summary>
		private bool _isProfileCommited = true;
		private DMSProfileSettingsControl _loginControl;

		public DMSProfileWizardControl()
		{
			InitializeComponent();
			lbl_Profiles.TextID = 311608;
		}

		/// <summary>
		/// Given settings, the profile is looked up from them and the wizard opens on file settings
		/// with Back disabled. Given only a profile, the Profile type opens the login page as the
		/// finish page, and other types create new settings and open file settings. With neither,
		/// the wizard stays on the list.
		/// </summary>
		public void Init(DMSManager manager, IQueryManager clientManager, DMSProfileSettings currentProfile, IDMSFileSettings settings, DMSStorageType settignsType)
		{
			_currentProfile = currentProfile;
			_manager = manager;
			_clientManager = clientManager;
			_settings = settings;
			_settingType = settignsType;
			if (_settings != null)
			{
				_currentProfile = manager.GetProfile(_settings);
			}
			// Next stays off until listView1_SelectedIndexChanged sees a selection.
			wizard.NextEnabled = false;
			RefreshProfiles();

			if (_settings != null)
			{
				wizard.NextTo(pageFileSettings);
				wizard.BackEnabled = false;
			}
			else
			{
				if (_currentProfile != null)
				{
					if (settignsType == DMSStorageType.Profile)
					{
						RefreshProfileControl(false);
						wizard.NextTo(pageProfile);
						wizard.BackEnabled = false;
						wizard.SetFinishPage(pageProfile, true);
					}
					else
					{
						CreateSettings();
						wizard.NextTo(pageFileSettings);
						wizard.BackEnabled = false;
					}
				}
			}
		}

		private void RefreshProfiles()
		{
			lv_profiles.Clear();
			lv_profiles.View = System.Windows.Forms.View.Details;
			// Images are added only for types that have a provider, and imgIndexes maps each type
			// to its position. If the second type has no provider, the third type gets index 1.
			var imageList = new System.Windows.Forms.ImageList();
			var imgIndexes = new Dictionary<DMSType, int>();
			var providers = new List<DMSProviderItem>();
			foreach (DMSType type in Enum.GetValues(typeof(DMSType)))
			{
				var provider = DMSProviderItem.GetByType(type, _clientManager);
				if (provider != null)
				{
					imageList.Images.Add(provider.GetImage());
					imgIndexes.Add(type, imageList.Images.Count - 1);
					providers.Add(provider);
				}
			}
			// The old image list is disposed only after the new one is assigned, so the list view
			// never holds a disposed list.
			var oldImageList = lv_profiles.LargeImageList;
			lv_profiles.LargeImageList = imageList;
			lv_profiles.SmallImageList = imageList;
			if (oldImageList != null)
			{
				oldImageList.Dispose();
			}

			lv_profiles.Columns.Add(new System.Windows.Forms.ColumnHeader() { Name = "name" });
			lv_profiles.Columns.Add(new System.Windows.Forms.ColumnHeader() { Name = "info" });
			lv_profiles.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			lv_profiles.HideSelection = false;
			lv_profiles.FullRowSelect = true;
			// Existing profiles are hidden only when the wizard was opened for the Profile type
			// with no profile and no settings, leaving just the create entries.
			if (_currentProfile != null || _settings != null || _settingType != DMSStorageType.Profile)
			{
				foreach (var profile in _manager.GetProfiles())
				{
					if (IsLicensed(profile.DMSSProviderType))
					{
						// The item whose ID equals the current profile's ID starts selected. A
						// licensed profile whose provider type has no provider has no imgIndexes
						// entry, so the lookup below throws.
						var isSelected = profile.ID == ((_currentProfile == null) ? Guid.Empty : _currentProfile.ID);
						var item = new ListViewItem()
						{
							Text = profile.GeneralSettings.Name,
							Group = lv_profiles.Groups["lgExisting"],
							Tag = profile,
							ImageIndex = imgIndexes[profile.DMSSProviderType],
							Selected = isSelected
						};
						item.SubItems.Add(profile.GeneralSettings.InfoString);
						lv_profiles.Items.Add(item);
					}
				}
			}
			foreach (var provider in providers)
			{
				if (IsLicensed(provider.Type))
				{
					lv_profiles.Items.Add(new ListViewItem()
					{
						Text = provider.Name,
						Group = lv_profiles.Groups["lgNew"],
						Tag = provider,
						ImageIndex = imgIndexes[provider.Type],
					});
				}
			}
			lv_profiles.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
			lv_profiles.Select();
		}

		private Boolean IsLicensed(DMSType type)
		{
			// In designer mode every type counts as licensed. The full DMS license allows every
			// type, while the SharePoint, FileSystem or OData licenses allow only
			// DMSType.Obbenix.
			return this.IsRealDesignerMode() ? true : TzLicenseManager.IsLicensed(TzLicenseItemType.Obbenix_DMS) || (type == DMSType.Obbenix && (TzLicenseManager.IsLicensed(TzLicenseItemType.Obbenix_DMS_SharePoint) ||
				TzLicenseManager.IsLicensed(TzLicenseItemType.Obbenix_DMS_FileSystem) ||
				TzLicenseManager.IsLicensed(TzLicenseItemType.Obbenix_DMS_OData)));
		}

		/// <summary>
		/// Requires a non-null _currentProfile and does nothing for the Profile type. It names the
		/// new settings with a localized prefix plus a counter. For Payables, Receivables and
		/// Transaction the counter is the inactive count plus one if an active one exists, so 2
		/// inactive and 1 active give _3.
		/// </summary>
		private void CreateSettings()
		{
			Int32 cnt = 0;
			switch (_settingType)
			{
				case DMSStorageType.Payables:
					_currentProfile.PayablesSettings = _currentProfile.CreatePayablesSettings();
					_settings = _currentProfile.PayablesSettings;
					cnt = _manager.GetInactivePayablesSettings().Count() +
						((_manager.PayablesSettings == null) ? 0 : 1);
					_settings.Name = string.Format("{0}_{1}",
						TzLocalization.CreateText(312009, "Payables Storage"), cnt);
					break;
				case DMSStorageType.Receivables:
					_currentProfile.ReceivablesSettings = _currentProfile.CreateReceivablesSettings();
					_settings = _currentProfile.ReceivablesSettings;
					cnt = _manager.GetInactiveReceivablesSettings().Count() +
						((_manager.ReceivablesSettings == null) ? 0 : 1);
					_settings.Name = string.Format("{0}_{1}",
						TzLocalization.CreateText(312010, "Receivables Storage"), cnt);
					break;
				case DMSStorageType.Transaction:
					_currentProfile.TransactionSettings = _currentProfile.CreateTransactionSettings();
					_settings = _currentProfile.TransactionSettings;
					cnt = _manager.GetInactiveTransactionSettings().Count() +
						((_manager.TransactionSettings == null) ? 0 : 1);
					_settings.Name = string.Format("{0}_{1}",
						TzLocalization.CreateText(312011, "Transaction Storage"), cnt);
					break;
				case DMSStorageType.Report:
					// A report settings object added by an earlier call is taken off the profile
					// first, so re-running does not leave extras. With 1 inactive and 2 active,
					// the counter is 4.
					if (_currentProfile.ReportSettings.Contains(_settings as IDMSReportFileSettings))
					{
						_currentProfile.ReportSettings.Remove(_settings as IDMSReportFileSettings);
					}
					_settings = _currentProfile.CreateReportSettings();
					cnt = _manager.GetInactiveReportSettings().Count() +
						_manager.GetReportSettings().Count() + 1;
					_settings.Name = string.Format("{0}_{1}",
						TzLocalization.CreateText(312012, "Report Storage"), cnt);
					_currentProfile.ReportSettings.Add(_settings as IDMSReportFileSettings);
					break;
			}
		}

		/// <summary>
		/// Asks the manager on every read, so it follows changes to _currentProfile.
		/// </summary>
		public DMSProviderItem CurrentProvider
		{
			get { return _manager.GetProvider(_currentProfile); }
		}

		public DMSProfileSettings CurrentProfile
		{
			get { return _currentProfile; }
		}

		public IDMSFileSettings CurrentSettings
		{
			get { return _settings; }
			set { _settings = value; }
		}

		private void listView1_SelectedIndexChanged(object sender, EventArgs e)
		{
			wizard.NextEnabled = lv_profiles.SelectedIndices.Count > 0;
			// The delete menu is offered only for existing profiles, not for provider entries.
			if (lv_profiles.SelectedIndices.Count > 0 && lv_profiles.SelectedItems[0].Tag is DMSProfileSettings)
			{
				lv_profiles.ContextMenuStrip = menu_Profiles;
			}
			else
			{
				lv_profiles.ContextMenuStrip = null;
			}
		}

		private void pageProfile_ShowFromNext(object sender, EventArgs e)
		{

		}

		private void pageFileSettings_ShowFromNext(object sender, EventArgs e)
		{
			// Runs each time the page is reached by Next, so the control shows the _settings that
			// CreateSettings just built.
			storageSettingsControl.Init(_settings, CurrentProvider, false);
		}

		/// <summary>
		/// A provider entry yields a new uncommitted profile, and canContinue stays false so the
		/// wizard goes on to the login page. An existing profile with a non-Profile type gets new
		/// settings and jumps straight to file settings, skipping login.
		/// </summary>
		private void pageChooseProfile_CloseFromNext(object sender, PageEventArgs e)
		{
			Boolean canContinue = true;
			if (lv_profiles.SelectedItems.Count > 0)
			{
				var prevProfile = lv_profiles.SelectedItems[0].Tag as DMSProfileSettings;
				// Report settings added to the profile chosen before are taken off it again.
				if (_currentProfile != null && _currentProfile.ReportSettings.Contains(_settings as IDMSReportFileSettings))
				{
					_currentProfile.ReportSettings.Remove(_settings as IDMSReportFileSettings);
				}
				if (!_isProfileCommited && _currentProfile != null)
				{
					_manager.DeleteProfile(_currentProfile);
				}
				_isProfileCommited = true;
				_currentProfile = prevProfile;
				if (_currentProfile == null)
				{
					_isProfileCommited = false;
					canContinue = false;
					// No profile was tagged, so the tag is the provider entry.
					var provider = lv_profiles.SelectedItems[0].Tag as DMSProviderItem;
					if (!_manager.IsActive(provider.Type))
					{
						_manager.Activate(provider.Type);
					}
					// Fetched again after activation so the manager's provider instance creates
					// the profile.
					provider = _manager.GetProvider(provider.Type);
					_currentProfile = provider.AddProfile();
				}
				RefreshProfileControl(true);
			}
			if (canContinue && _settingType != DMSStorageType.Profile && _currentProfile != null)
			{
				CreateSettings();
				e.Page = pageFileSettings;
			}

			// For the Profile type the login page then ends the wizard.
			if (_settings == null && _settingType == DMSStorageType.Profile)
			{
				wizard.SetFinishPage(pageProfile, true);
			}
		}

		/// <summary>
		/// Replaces the panel content with a provider-specific control for _currentProfile;
		/// autoLogin is passed on to the provider.
		/// </summary>
		private void RefreshProfileControl(Boolean autoLogin)
		{
			var currProvider = _manager.GetProvider(_currentProfile);
			_loginControl = currProvider.GetProfileControl(_clientManager, _currentProfile, autoLogin);
			panelLoginControl.Controls.Clear();
			_loginControl.Dock = DockStyle.Fill;
			panelLoginControl.Controls.Add(_loginControl);
		}

		private void pageProfile_CloseFromNext(object sender, PageEventArgs e)
		{
			// Setting e.Page to this page keeps the wizard here until the login succeeds. After
			// success, settings for _settingType are created.
			_loginControl.Relogin();
			if (!_loginControl.Logined)
			{
				e.Page = pageProfile;
			}
			else
			{
				CreateSettings();
			}
		}

		private void deleteProfileToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Deletes only an existing profile, and only after the user confirms. The list is then
			// rebuilt.
			if (lv_profiles.SelectedItems.Count > 0
				&& lv_profiles.SelectedItems[0].Tag is DMSProfileSettings
				&& MessageBox.Show(this.FindForm(),
				TzLocalization.CreateText(311607, "Do you really want to delete profile and all linked storages?"),
				TzLocalization.CreateText(311606, "Delete Profile"),
				MessageBoxButtons.YesNo) == DialogResult.Yes)
			{
				_manager.DeleteProfile(lv_profiles.SelectedItems[0].Tag as DMSProfileSettings);
				RefreshProfiles();
			}
		}
	}
}
