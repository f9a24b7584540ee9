/*
 * Manages user accounts, user groups and company licenses in one tabbed dialog, and talks to the
 * server only by building TzQuery objects and passing them to the stored manager's ProcessQuery.
 * FillData must run before any handler, because every load, save and delete goes through the
 * manager it stores; it loads users, groups, languages, clients and licenses in one query.
 * Selecting a user in cb_Users drives the rest of the user tab: group, language, flags,
 * certificate state, mobility fields and client assignments. Groups live in three combo lists that
 * are filled and changed together, and two event lockers let handlers tell code-made changes from
 * user edits. A thread-pool task lists network computers and posts the result back through the
 * SynchronizationContext captured in OnLoad.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using System.Xml;
using System.IO;

using PelvaTor;
using PelriDor;
using FenvaVikAPI;
using ObbenixLicenseLib;

namespace IxtaVik
{
	/// <summary>
	/// Dialog form with three tabs (users, groups, company licenses) whose tab indexes 0, 1 and 2
	/// are what SaveData and HelpProcessing switch on.
	/// </summary>
	public class TzFormUsers : TzForm
	{
		/// <summary>
		/// Base help topic for the whole form; HelpProcessing narrows it to a per-tab keyword
		/// whenever the tab changes.
		/// </summary>
		public override TzHelpTopic HelpTopic
		{
			get { return TzHelpTopic.Users; }
		}

		#region Fields

		/// <summary>
		/// One row per client from the Client table of FillData; each row's Tag holds the source
		/// DataRow, whose GUID column links the row to the user's client assignments.
		/// </summary>
		private TzGrid dg_Clients;
		private TzTabControl tabs_Control;
		private TzTabPage tab_Users;
		private TzTabPage tab_Groups;
		private TzGroupBox gb_User;
		private TzGroupBox gb_Group;
		private TzGroupBox gb_Clients;
		private TzGroupBox gb_Description;
		private TzButton btn_DeleteUser;
		private TzButton btn_NewUser;
		private TzButton btn_DeleteGroup;
		private TzButton btn_NewGroup;
		private TzButton btn_OK;
		private TzButton btn_Cancel;
		private TzButton btn_Apply;
		private TzButton btn_GroupRights;
		private	TzLabel lbl_GroupName;
		private TzLabel lbl_Login;
		private TzLabel lbl_Name;
		private TzLabel lbl_Groups;
		private TzLabel lbl_Language;
		private TzTextBox tb_UserName;
		private TzTextBox tb_Description;
		private TzComboBox cb_UserGroups;
		private TzComboBox cb_Users;
		private TzComboBox cb_Groups;
		private TzComboBox cb_Languages;
		/// <summary>
		/// Filled with the same groups, in the same order, as cb_Groups and cb_UserGroups;
		/// DeleteUserGroup removes the same index from all three, so the three lists must stay
		/// aligned.
		/// </summary>
		private TzGridComboBox gcb_UserGroups;
		private TzGridCheckBox gchb_Used;
		private TzGridButton gbtn_Rights;
		private TzButton btn_RegisterMobility;
		private TzGroupBox gb_Mobility;
		private TzTextBox tb_InstallationCode;
		private TzLabel lbl_InstallationCode;
		private TzLabel lbl_ComputerName;
		private TzButton btn_UnregisterMobility;
		private TzComboBox cb_ComputerName;
		private TzCheckBox chb_SSO;
		private TzButton btn_ChangeUserPassword;
		private TzCheckBox chb_IsInactive;
		private TzCheckBox chb_IsAutoAssign;

		/// <summary>
		/// While locked, dg_Clients_BeforeRowEdited returns at once, so GetClients can reset every
		/// checkbox cell without sending a SetClient request per row.
		/// </summary>
		TzEventLocker lockFill = new TzEventLocker(true);
		/// <summary>
		/// Locked while code sets chb_UseCertificate, so chb_UseCertificate_CheckedChanged does not
		/// call SetCertificate for a change the user did not make.
		/// </summary>
		TzEventLocker lockCert = new TzEventLocker(true);
		private List<string> servers = new List<string>();
		private TzTabPage tab_License;
		private TzGrid grid_CompanyLicense;
		private TzButton btn_NewCompanyLicense;
		private TzCheckBox chb_UseGroupLicense;
		private TzComboBox cmb_CompanyLicense;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Null until FillData stores it; every server query in this form goes through it.
		/// </summary>
		TzBaseClientManager manager = null;
		
		/// <summary>
		/// Worker thread of a running network browse; non-null while a browse runs, so
		/// GetNetworkComputers skips a second start and DoneForm can abort it.
		/// </summary>
		Thread lanThread = null;
		private TzCheckBox chb_IsAPIUser;
		private TzButton btn_UpdateAllGroupLicenses;
		private TzTextBox tb_licenseKey;
		private TzLabel lbl_licenseKey;
		private TzGroupBox gb_Sertificate;
		private TzButton btn_changeCertificate;
		private TzCheckBox chb_UseCertificate;
		private TzButton btn_ViewCertificate;
		private TzButton btn_UserProfile;

		private TzCheckBox chb_IsWebUser;
		private TzCheckBox chb_ClientsAll;

		/// <summary>
		/// UI-thread context captured in OnLoad; the network browse posts its result through it,
		/// and a null value means the result is dropped.
		/// </summary>
		private SynchronizationContext context;

		#endregion

		/// <summary>
		/// Control setup happens in the InitForm override, not here.
		/// </summary>
		public TzFormUsers() { }

		/// <summary>
		/// Clears first, so a null list leaves the combo empty; GetNetworkComputers calls it with
		/// null before each browse to wipe stale names.
		/// </summary>
		public void FillComputers(List<String> listComputers)
		{
			cb_ComputerName.Items.Clear();
			
			if (listComputers == null)
				return;
			
			foreach (string s in listComputers)
				cb_ComputerName.Items.Add(s);
		}
				
		/// <summary>
		/// Login of the user passed to FillData; it picks the initially selected cb_Users item, and
		/// an empty value means the first user is chosen.
		/// </summary>
		private string userLogin = String.Empty;
		/// <summary>
		/// Language ID and group name of the user passed to FillData, used by btn_NewUser_Click as
		/// defaults in the new-user dialog.
		/// </summary>
		private int currLocLanguageFID = -1;
		private string currUserGroup = String.Empty;
		/// <summary>
		/// Loads every list in one CreateDialogUsersData round trip: licenses first, then the
		/// client grid, the three group lists, languages, users, and finally the base license key
		/// read from the license XML.
		/// </summary>
		public void FillData(TzBaseClientManager manager, UserAccount user = null)
		{
			tb_licenseKey.Text = String.Empty;
			this.manager = manager;

			if (user != null)
			{
				userLogin = user.Login;
				// The account is read through the TzDataRow cast so its fields can be reached by
				// filter constant.
				currUserGroup = ((TzDataRow)user)[TzUserAccountFrnFilter.UserGroupName].StringTrimValue;
				currLocLanguageFID = ((TzDataRow)user)[TzUserAccountFilter.LocLanguageFID].IntValue;
			}

			using (TzQuery query = new TzQuery(TzCommand.CreateDialogUsersData))
			using (TzQuery readQuery = manager.ProcessQuery(query))
			{
				// On a server error the method returns with the license key box already cleared
				// and the manager already stored, but all lists left as they were.
				if (readQuery.Result != TzCommandError.None)
					return;

				FillCompanyLicenses(readQuery);

				DataSet ds = readQuery.DS;
				DataTable userAccountTable = ds.Tables["UserAccount"];
				DataTable userGroupTable = ds.Tables["UserGroup"];
				DataTable LocLanguageTable = ds.Tables["LocLanguage"];
				DataTable clientTable = ds.Tables["Client"];

				FillGrid(clientTable);

				cb_Groups.Items.Clear();
				cb_UserGroups.Items.Clear();
				gcb_UserGroups.Items.Clear();

				// Each combo gets its own TzUserGroupDataRow wrapper over the same DataRow, which
				// is why SaveUserGroup later has to copy an update into each list separately.
				foreach (DataRow row in userGroupTable.Rows)
				{
					cb_UserGroups.Items.Add(new TzUserGroupDataRow(row));
					cb_Groups.Items.Add(new TzUserGroupDataRow(row));
					gcb_UserGroups.Items.Add(new TzUserGroupDataRow(row));
				}

				cb_Languages.Items.Clear();
				foreach (DataRow row in LocLanguageTable.Rows)
				{
					TzUserLanguageInfo languageInfo = new TzUserLanguageInfo();
					languageInfo.Import(LocLanguageTable, row);
					cb_Languages.Items.Add(languageInfo);
				}

				cb_Users.Items.Clear();
				// Setting SelectedIndex fires cb_Users_SelectedIndexChanged, which loads the
				// user's details and clients; if userLogin is set but matches no row, nothing is
				// selected.
				foreach (DataRow row in userAccountTable.Rows)
				{
					UserAccount udr = new UserAccount();
					udr.Import(row);
					int index = cb_Users.Items.Add(udr);
					if (udr.Login == userLogin)
						cb_Users.SelectedIndex = index;
				}

				// With no user passed in, the first user is selected; an empty list leaves the
				// selection at -1.
				if (String.IsNullOrEmpty(userLogin) && cb_Users.Items.Count > 0)
					cb_Users.SelectedIndex = 0;

				// Reads the first LicenseInfo row; LoadXml throws on text that is not well-formed
				// XML, and that exception leaves FillData, while a missing key node just yields an
				// empty string.
				string xml = System.Convert.ToString(readQuery.DS.Tables["LicenseInfo"].Rows[0]["licenseXML"]);
				XmlDocument licenseDoc = new XmlDocument();
				licenseDoc.LoadXml(xml);
				tb_licenseKey.Text = NodeValue("/license/installation/licensekey", licenseDoc);

			}
		}

		/// <summary>
		/// Rebuilds the license grid and combo from the CompanyLicense table while keeping the
		/// current selections: the grid row is matched by exact name, the combo item by name
		/// ignoring case.
		/// </summary>
		private void FillCompanyLicenses(TzQuery readQuery)
		{
			DataTable companyLicenseTable = readQuery.DS.Tables["CompanyLicense"];
			string selectedLicense = "";
			string selectedUserLicense = "";
			if (grid_CompanyLicense.SelectedRow != null)
				selectedLicense = (string)grid_CompanyLicense.SelectedRow["license"].Value;
			// The combo selection is only remembered when group licensing is checked; otherwise
			// the rebuilt combo has no selection.
			if (chb_UseGroupLicense.Checked && cmb_CompanyLicense.SelectedIndex != -1)
				selectedUserLicense = ((TzCompanyLicenseInfo)cmb_CompanyLicense.SelectedItem)["licenseName"].StringTrimValue;
			TzRow selectedRow = null;

			cmb_CompanyLicense.Items.Clear();
			grid_CompanyLicense.Rows.Clear();

			List<TzRow> newRows = new List<TzRow>();

			foreach (DataRow row in companyLicenseTable.Rows)
			{
				TzCompanyLicenseInfo info = new TzCompanyLicenseInfo();
				info.Import(companyLicenseTable, row);

				TzRow gridRow = grid_CompanyLicense.NewRow();
				gridRow["license"].Value = info["licenseName"].StringTrimValue;
				gridRow["licenseCode"].Value = info["licenseCode"].StringTrimValue;
				gridRow["companyName"].Value = info["companyName"].StringTrimValue;
				gridRow["licensedUsers"].Value = info["usersCount"].IntValue;
				gridRow["usedLicenses"].Value = info["usedUsers"].IntValue;
				gridRow["freeLicenses"].Value = info["freeUsers"].IntValue;
				gridRow["date"].Value = info["expirationDate"].DateTimeValue;
				// DateTime.MaxValue marks a license without expiry, so its date cell is hidden
				// instead of showing that value.
				if (info["expirationDate"].DateTimeValue == DateTime.MaxValue)
					gridRow["date"].Visible = false;
				gridRow.Tag = info;

				// Only active licenses can be chosen for a user; inactive ones stay in the grid
				// with their code shown in red.
				if (info["isActive"].BooleanValue)
					cmb_CompanyLicense.Items.Add(info);
				else
					gridRow["licenseCode"].ForeColor = Color.Red;

				if (selectedUserLicense != "" && selectedUserLicense.ToLower() == info["licenseName"].StringTrimValue.ToLower())
					cmb_CompanyLicense.SelectedItem = info;

				if (selectedLicense != "" && selectedLicense == info["licenseName"].StringTrimValue)
					selectedRow = gridRow;

				newRows.Add(gridRow);
			}

			// Rows are added in one batch after the loop, and the remembered row is selected only
			// once it is in the grid.
			grid_CompanyLicense.Rows.AddRange(newRows);
			if (selectedRow != null)
				grid_CompanyLicense.SelectedRow = selectedRow;

			// Runs after every reload, so a warning box can appear each time FillData or Apply
			// refreshes the licenses.
			CheckCompanyLicensesForDuplication();
		}

		/// <summary>
		/// Starts a background browse of network computers unless one is already running; the combo
		/// is emptied at once and refilled when the result arrives.
		/// </summary>
		private void GetNetworkComputers()
		{
			if (lanThread != null)
				return;

			FillComputers(null);

			ThreadPool.QueueUserWorkItem((state) =>
			{
				try
				{
					// Set from the worker thread itself and cleared in finally, so a later F5 can
					// start a new browse once this one ends.
					lanThread = Thread.CurrentThread;

					NetworkBrowser networks = new NetworkBrowser();
					List<String> listComputers = networks.GetNetworkComputers();

					if (context != null)
						context.Post((f) =>
						{
							// Runs on the UI thread; the form may have been closed while the
							// browse ran, so a disposed form is left untouched.
							TzFormUsers form = f as TzFormUsers;

							if (form.IsDisposed)
								return;

							form.FillComputers(listComputers);
						}, this);
				}
				catch (ThreadAbortException)
				{ }
				catch (Exception ex)
				{
					// Other errors are logged and the combo stays empty; a ThreadAbortException
					// from DoneForm is swallowed silently.
					TzTypesSettings.LogException("TzFormUsers.GetNetworkComputers", ex);
				}
				finally
				{
					lanThread = null;
				}
			}, this);
		}

		/// <summary>
		/// Saves what the current tab shows: index 0 saves the selected user, index 1 the selected
		/// group's description; on the license tab nothing is sent and tzerr stays None, so OK
		/// still closes.
		/// </summary>
		private void SaveData(bool withClosing)
		{
			TzCommandError tzerr = TzCommandError.None;

			int idx = tabs_Control.SelectedIndex;
			switch (idx)
			{
				case 0: // User
					// Control values are written straight into the UserAccount object held by
					// cb_Users, so the list item holds the edits even if the server then rejects
					// them.
					UserAccount userInfo = cb_Users.SelectedItem as UserAccount;
					TzUserGroupDataRow userGroupInfo = cb_UserGroups.SelectedItem as TzUserGroupDataRow;
					TzUserLanguageInfo userLangInfo = cb_Languages.SelectedItem as TzUserLanguageInfo;
					userInfo[TzUserAccountFilter.LocLanguageFID].Value = -1;
					userInfo[TzUserAccountFilter.LocLanguageFID].Value = (userLangInfo == null) ? -1 : userLangInfo["locLanguageID"].IntValue;
					userInfo[TzUserAccountFilter.UserGroupFID].Value = (userGroupInfo == null) ? -1 : userGroupInfo.ID;
					userInfo[TzUserAccountFrnFilter.UserGroupName].Value = (userGroupInfo == null) ? null : userGroupInfo[TzUserGroupFilter.Name].StringTrimValue;
					userInfo[TzUserAccountFilter.Name].Value = tb_UserName.Text.Trim();
					userInfo[TzUserAccountFilter.UseGroupLicense].Value = chb_UseGroupLicense.Checked;
					// CompanyName is sent empty when group licensing is off or no license is
					// chosen, otherwise the chosen license's name.
					userInfo[TzUserAccountFilter.CompanyName].Value = (!chb_UseGroupLicense.Checked || cmb_CompanyLicense.SelectedItem == null) ? "" : ((TzCompanyLicenseInfo)cmb_CompanyLicense.SelectedItem)["licenseName"].StringTrimValue;
					userInfo[TzUserAccountFilter.IsSingleSignOnUser].Value = chb_SSO.Checked;
					userInfo[TzUserAccountFilter.IsApiUser].Value = chb_IsAPIUser.Checked;
					userInfo[TzUserAccountFrnFilter.IsWebUser].Value = chb_IsWebUser.Checked;
					userInfo[TzUserAccountFilter.IsInactive].Value = chb_IsInactive.Checked;
					userInfo[TzUserAccountFilter.AutoAssign].Value = chb_IsAutoAssign.Checked;
					
					tzerr = SaveUser(userInfo);
					// After Apply the license grid is reloaded from the server; OK skips this
					// because the form is about to close.
					if (!withClosing)
						GetCompanyLicenses();
					break;
				case 1: // Group
					TzUserGroupDataRow groupInfo = cb_Groups.SelectedItem as TzUserGroupDataRow;
					if (groupInfo != null)
					{
						groupInfo["description"].Value = tb_Description.Text;
						tzerr = SaveUserGroup(groupInfo);
					}
					break;
			}

			// The form closes only when the save succeeded, so a failed OK keeps the dialog open
			// with the edits still shown.
			if (withClosing && tzerr == TzCommandError.None)
				Close();
		}

		/// <summary>
		/// Sends one user row, re-imports the row the server returns into the same object so
		/// server-set fields show up, adds the user to cb_Users when it is not the selected login,
		/// and refreshes the mobility box.
		/// </summary>
		TzCommandError SaveUser(UserAccount userInfo)
		{
			TzCommandError tzerr = TzCommandError.None;

			using (TzQuery query = new TzQuery(this, TzCommand.CreateDialogUsersSaveUser))
			{
				DataTable table = userInfo.ExportToDataTable(TzFilter.EmptyFilter |
					userInfo.TableInfo.FilterPrimary |
					TzUserAccountFrnFilter.LocLanguageFID |
					TzUserAccountFrnFilter.UserGroupName |
					TzUserAccountFrnFilter.IsWebUser);

				query.DS.Tables.Add(table);

				using (TzQuery saveQuery = manager.ProcessQuery(query))
				{
					tzerr = saveQuery.Result;
					if (tzerr == TzCommandError.None)
					{
						table = saveQuery.DS.Tables["UserAccount"];
						userInfo.Import(table.Rows[0]);

						UserAccount currentUser = (cb_Users.SelectedItem == null) ? null : cb_Users.SelectedItem as UserAccount;
                        // Saving the selected user "anna" again adds nothing; saving a new "bob"
                        // while "anna" is selected appends and selects "bob", which fires
                        // cb_Users_SelectedIndexChanged.
                        if (cb_Users.Items.Count == 0 || (currentUser != null && !currentUser.Login.EqualNoCase(userInfo.Login)))
                        {
                            cb_Users.Items.Add(userInfo);
                            cb_Users.SelectedItem = userInfo;
                        }
						
						CheckMobility(userInfo);
					}
				}
			}
			return tzerr;
		}

		/// <summary>
		/// Sends only the login; on success finds the deleted login in cb_Users ignoring case,
		/// removes it and selects the item now at the same index, or the last item if the removed
		/// one was last.
		/// </summary>
		void DeleteUser(TzDataRow userInfo)
		{
			using (TzQuery query = new TzQuery(this, TzCommand.CreateDialogUsersDeleteUser))
			{
				DataTable table = query.DS.Tables.Add("UserAccount");
				table.Columns.Add("login", typeof(string));

				DataRow row = table.NewRow();
				row["login"] = userInfo["login"].StringTrimValue;
				table.Rows.Add(row);

				using(TzQuery deleteQuery = manager.ProcessQuery(query))
				{
					if (deleteQuery.Result != TzCommandError.None)
						return;

					TzDataRow deletedUser = new TzDataRow((deleteQuery.DS.Tables["UserAccount"].Rows[0]));

					// The loop exits right after RemoveAt, by return or break, so enumeration
					// never continues over the changed list.
					foreach (TzDataRow item in cb_Users.Items)
					{
						if (StringComparer.OrdinalIgnoreCase.Compare(item[TzUserAccountFilter.Sqlf_Login].StringTrimValue, deletedUser[TzUserAccountFilter.Sqlf_Login].StringTrimValue) == 0)
						{
							int index = cb_Users.Items.IndexOf(item);
							cb_Users.Items.RemoveAt(index);
							int count = cb_Users.Items.Count;
                            if (count == 0)
                                return;

							// Example: with three users, deleting index 2 leaves count 2, so index
							// 1 is selected; deleting index 0 selects the user that moved into
							// slot 0.
							if (index >= 0 && index < count)
								cb_Users.SelectedIndex = index;
							else
								cb_Users.SelectedIndex = count - 1;

							break;
						}
					}

				}
			}
		}

		/// <summary>
		/// Saves one group row; the server's IsNew flag decides whether the returned group is
		/// appended to all three lists or copied into the existing entry of each list matched by
		/// name ignoring case.
		/// </summary>
		TzCommandError SaveUserGroup(TzUserGroupDataRow userGroupInfo)
		{
			TzCommandError tzerr = TzCommandError.None;

			using (TzQuery query = new TzQuery(this, TzCommand.CreateDialogGroupsSave))
			{
				DataTable table = query.DS.Tables.Add("UserGroup");
				table.Columns.Add("userGroupID", typeof(int));
				table.Columns.Add("name", typeof(string));
				table.Columns.Add("description", typeof(string));
				table.Columns.Add("templateGroupName", typeof(string));

				DataRow row = table.NewRow();

				row["userGroupID"] = userGroupInfo["userGroupID"].IntValue;
				row["name"] = userGroupInfo["name"].StringTrimValue;
				row["description"] = userGroupInfo["description"].StringTrimValue;
				row["templateGroupName"] = userGroupInfo["templateGroupName"].StringTrimValue;

				table.Rows.Add(row);

				using (TzQuery saveQuery = manager.ProcessQuery(query))
				{
					tzerr = saveQuery.Result;

					if (tzerr == TzCommandError.None)
					{
						table = saveQuery.DS.Tables["UserGroup"];

						userGroupInfo = new TzUserGroupDataRow(table.Rows[0]);
						if (userGroupInfo[TzUserGroupFrnFilter.IsNew].BooleanValue)
						{
							// Add returns the new index, and selecting it fires
							// cb_Groups_SelectedIndexChanged so the description box shows the new
							// group.
							cb_Groups.SelectedIndex = cb_Groups.Items.Add(userGroupInfo);
							cb_UserGroups.Items.Add(new TzUserGroupDataRow(table.Rows[0]));
							gcb_UserGroups.Items.Add(new TzUserGroupDataRow(table.Rows[0]));
						}
						else
						{
							foreach (TzUserGroupDataRow groupInfo in cb_Groups.Items)
							{
								if (userGroupInfo[TzUserGroupFilter.Name].StringTrimValue.EqualNoCase(groupInfo[TzUserGroupFilter.Name].StringTrimValue))
								{
									userGroupInfo.CopyTo(groupInfo);
									break;
								}
							}
							foreach (TzUserGroupDataRow groupInfo in cb_UserGroups.Items)
							{
								if (userGroupInfo[TzUserGroupFilter.Name].StringTrimValue.EqualNoCase(groupInfo[TzUserGroupFilter.Name].StringTrimValue))
								{
									userGroupInfo.CopyTo(groupInfo);
									break;
								}
							}
							foreach (TzUserGroupDataRow groupInfo in gcb_UserGroups.Items)
							{
								if (userGroupInfo[TzUserGroupFilter.Name].StringTrimValue.EqualNoCase(groupInfo[TzUserGroupFilter.Name].StringTrimValue))
								{
									userGroupInfo.CopyTo(groupInfo);
									break;
								}
							}
						}
					}
				}
			}

			return tzerr;
		}

		/// <summary>
		/// Sends a group name and its rights string with CreateDialogGroupsSaveSar; the reply is
		/// disposed without looking at its result.
		/// </summary>
		void SaveSar(string userGroupName, string sar)
		{
			using (TzQuery query = new TzQuery(this, TzCommand.CreateDialogGroupsSaveSar))
			{
				TzDataRow userGroupInfo = new TzDataRow(TzTable.UserGroup);
				userGroupInfo[TzUserGroupFilter.Name].Value = userGroupName;
				userGroupInfo[TzUserGroupFilter.Sar].Value = sar;
				query.DS.Tables.Add(userGroupInfo.ExportToDataTable());

				using (manager.ProcessQuery(query))
				{
				}
			}
		}

		/// <summary>
		/// Deletes a group by name; on success removes it from all three group lists and drops
		/// every cb_Users entry whose group name matches, ignoring case.
		/// </summary>
		void DeleteUserGroup(TzUserGroupDataRow userGroupInfo)
		{
			using (TzQuery query = new TzQuery(this, TzCommand.CreateDialogGroupsDelete))
			{
				query.DS.Tables.Add(userGroupInfo.ExportToDataTable(TzFilter.EmptyFilter | TzUserGroupFilter.Name));

				using(TzQuery deleteQuery = manager.ProcessQuery(query))
				{
					if (deleteQuery.Result != TzCommandError.None)
						return;

					foreach (TzUserGroupDataRow item in cb_Groups.Items)
					{
						if (userGroupInfo[TzUserGroupFilter.Name].StringTrimValue.EqualNoCase(item[TzUserGroupFilter.Name].StringTrimValue))
						{
							// The same index is removed from all three lists, which is correct
							// only because FillData and SaveUserGroup fill and append them in the
							// same order.
							int index = cb_Groups.Items.IndexOf(item);
							cb_Groups.Items.RemoveAt(index);
							cb_UserGroups.Items.RemoveAt(index);
							gcb_UserGroups.Items.RemoveAt(index);

							if (cb_Groups.Items.Count > 0)
							{
								cb_Groups.SelectedIndex = 0;
								cb_UserGroups.SelectedIndex = 0;
							}

							// j is not advanced after a removal because the next user shifts into
							// slot j; example: users A(grp X), B(grp X), C(grp Y) with X deleted
							// leaves only C after two removals at j = 0.
							for (int j = 0; j < cb_Users.Items.Count; )
							{
								if ((cb_Users.Items[j] as TzDataRow)[TzUserAccountFrnFilter.UserGroupName].StringTrimValue.EqualNoCase(userGroupInfo[TzUserGroupFilter.Name].StringTrimValue))
								{
									bool isSelected = cb_Users.SelectedIndex == j;
									cb_Users.Items.RemoveAt(j);
									if (isSelected)
									{
										// When the removed user was selected, the first remaining
										// user is selected; if none remain, the name box is
										// cleared by hand.
										if (cb_Users.Items.Count > 0)
											cb_Users.SelectedIndex = 0;
										else
											tb_UserName.Text = String.Empty;
									}
								}
								else
									j++;
							}

							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Reloads which clients the given login is assigned to: every checkbox is cleared under
		/// lockFill, then rows whose GUID appears in the server's UserClient table are checked.
		/// </summary>
		private void GetClients(string login)
		{
			TzQuery query = new TzQuery(this, TzCommand.CreateDialogUsersGetUserClient);
			DataTable loginTable = query.DS.Tables.Add("UserClient");
			loginTable.Columns.Add("login", typeof(string));

			DataRow loginRow = loginTable.NewRow();
			loginRow["login"] = login;
			loginTable.Rows.Add(loginRow);

			lockFill.Lock();
			dg_Clients.BeginUpdate();
			foreach (TzRow row in dg_Clients.Rows)
				row["colChecked"].Value = false;

			dg_Clients.EndUpdate();
			lockFill.Unlock();

			TzQuery readQuery = manager.ProcessQuery(query);

			if (readQuery.Result == TzCommandError.None)
			{
				TzDataTable userClientTable = new TzDataTable(TzTable.UserClient, readQuery.DS);
				int checkedCount = 0;
				dg_Clients.BeginUpdate();
				// Each assignment is matched against every grid row by comparing its GUID with the
				// GUID column of the row's Tag DataRow; the inner break stops at the first match.
				foreach (TzDataRow row in userClientTable.Rows)
				{
					Guid guid = row[TzUserClientFrnFilter.ClientGuid].GuidValue;
					foreach (TzRow gridRow in dg_Clients.Rows)
					{
						DataRow dataRow = (DataRow)gridRow.Tag;

						if (guid == (Guid)dataRow["GUID"])
						{
							checkedCount++;
							gridRow["colChecked"].Value = true;
							break;
						}
					}
				}

				// Needs at least one checked row, so an empty grid never shows "all"; example: 5
				// of 5 checked gives true, 4 of 5 gives false.
				bool allChecked = checkedCount > 0 && checkedCount == dg_Clients.Rows.Count;
				// chb_ClientsAll_CheckedChanged acts only while the box is visible, so hiding it
				// during the assignment keeps this sync from pushing every row to the server.
				chb_ClientsAll.Visible = false;
				chb_ClientsAll.Checked = allChecked;
				chb_ClientsAll.Visible = true;
				dg_Clients.EndUpdate();
			}
			query.Dispose();
			readQuery.Dispose();
		}

		/// <summary>
		/// Rebuilds dg_Clients from the Client table with only the checkbox column editable; the
		/// direct casts need code, name and dbID to hold strings and GUID a Guid, and a DBNull
		/// there throws InvalidCastException.
		/// </summary>
		private void FillGrid(DataTable dt)
		{
			dg_Clients.BeginUpdate();
			dg_Clients.ClearRows();

			foreach (DataRow row in dt.Rows)
			{
				TzRow newRow = dg_Clients.NewRow();

				newRow["colCode"].Value = (string)row["code"];
				newRow["colCode"].Editable = false;
				newRow["colClient"].Value = (string)row["name"];
				newRow["colClient"].Editable = false;
				newRow["colDB"].Value = (string)row["dbID"];
				newRow["colDB"].Editable = false;
				newRow["colChecked"].Editable = true;
				Guid guid = (Guid)row["GUID"];
				// GetClients and SetClient read the client GUID back from this DataRow.
				newRow.Tag = row;

				dg_Clients.Rows.Add(newRow);
			}

			dg_Clients.EndUpdate();
		}

		/// <summary>
		/// Fetches the rights of one group by name and, only on success, shows them in a modal
		/// TzFormRights owned by this form.
		/// </summary>
		private void GetSaR(string groupName)
		{
			using (TzQuery query = new TzQuery(this, TzCommand.CreateDialogGroupsGetSar))
			{
				TzUserGroupDataRow userGroupInfo = new TzUserGroupDataRow();
				userGroupInfo[TzUserGroupFilter.Name].Value = groupName;
				query.DS.Tables.Add(userGroupInfo.ExportToDataTable(TzFilter.EmptyFilter | TzUserGroupFilter.Name));

				using(TzQuery readQuery = manager.ProcessQuery(query))
				{
					if (readQuery.Result == TzCommandError.None)
					{
						using (TzFormRights formRights = new TzFormRights(manager))
						{
							formRights.Name = "FormRights";
							formRights.Owner = this;
							formRights.FillData(readQuery.DS);
							formRights.ShowDialog();
						}
					}
				}
			}
		}

		/// <summary>
		/// Register and Unregister are enabled as opposites from isMobileUser, and the computer
		/// name and install code boxes show the stored values.
		/// </summary>
		private void CheckMobility(TzDataRow userInfo)
		{
			btn_RegisterMobility.Enabled = !userInfo["isMobileUser"].BooleanValue;
			btn_UnregisterMobility.Enabled = userInfo["isMobileUser"].BooleanValue;
			cb_ComputerName.Text = userInfo["computerName"].StringTrimValue;
			tb_InstallationCode.Text = userInfo["installCode"].StringTrimValue;
		}

		/// <summary>
		/// Validation runs only for the users and groups tabs; on the license tab OK and Apply keep
		/// whatever state they had.
		/// </summary>
		void CheckData()
		{
			if (tabs_Control.SelectedTab == tab_Users)
			{
				CheckUserAccount();
			}
			else if (tabs_Control.SelectedTab == tab_Groups)
			{
				CheckUserGroup();
			}
		}

		/// <summary>
		/// Each of the four fields is checked on its own so every empty one turns its label red at
		/// once; OK and Apply are enabled only if all four hold text after trimming.
		/// </summary>
		void CheckUserAccount()
		{
			bool allFilled = true;
			if (String.IsNullOrEmpty(cb_Users.Text.Trim()))
			{
				lbl_Login.ForeColor = Color.Red;
				allFilled = false;
			}
			else
				lbl_Login.ForeColor = SystemColors.ControlText;

			if (String.IsNullOrEmpty(tb_UserName.Text.Trim()))
			{
				lbl_Name.ForeColor = Color.Red;
				allFilled = false;
			}
			else
				lbl_Name.ForeColor = SystemColors.ControlText;

			if (String.IsNullOrEmpty(cb_UserGroups.Text.Trim()))
			{
				lbl_Groups.ForeColor = Color.Red;
				allFilled = false;
			}
			else
				lbl_Groups.ForeColor = SystemColors.ControlText;

			if (String.IsNullOrEmpty(cb_Languages.Text.Trim()))
			{
				lbl_Language.ForeColor = Color.Red;
				allFilled = false;
			}
			else
				lbl_Language.ForeColor = SystemColors.ControlText;

			btn_Apply.Enabled = btn_OK.Enabled = allFilled;
		}

		/// <summary>
		/// Group data has no required fields here, so both buttons are enabled.
		/// </summary>
		void CheckUserGroup()
		{
			bool allFilled = true;

			btn_Apply.Enabled = btn_OK.Enabled = allFilled;
		}

		/// <summary>
		/// Returns the InnerText of the first node matching the XPath, or an empty string when
		/// nothing matches.
		/// </summary>
		private string NodeValue(string path, XmlDocument xml)
		{
			string result = string.Empty;
			XmlNode node = xml.SelectSingleNode(path);

			if (node != null)
				result = node.InnerText;

			return result;
		}

		/// <summary>
		/// Reloads only the company licenses with CreateCompanyLicenses; on error the grid and
		/// combo stay unchanged.
		/// </summary>
		private void GetCompanyLicenses()
		{
			using (TzQuery query = new TzQuery(this, TzCommand.CreateCompanyLicenses))
			using (TzQuery readQuery = manager.ProcessQuery(query))
			{
				if (readQuery.Result == TzCommandError.None)
					FillCompanyLicenses(readQuery);
			}
		}

		/// <summary>
		/// Warns once if any two license codes, or a code and the install code of the local
		/// license, are equal ignoring case; example: codes "AB1" then "ab1" warn at the second row
		/// and the scan stops.
		/// </summary>
		private void CheckCompanyLicensesForDuplication()
		{
			List<string> licenses = new List<string>();
			licenses.Add(TzLicenseManager.LicenseInstance.InstallCode.ToLower());
			foreach (TzRow row in grid_CompanyLicense.Rows)
			{
				string licenseCode = ((string)row["licenseCode"].Value).ToLower();
				if (licenses.IndexOf(licenseCode) != -1)
				{
					MessageBox.Show(TzLocalization.CreateText(501431, "There are company licenses with same license code. Please remove duplication"), 
						TzLocalization.CreateText(520040, "Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					break;
				}
				else
					licenses.Add(licenseCode);
			}
		}

		/// <summary>
		/// Maps the selected tab index 0, 1 or 2 to its help keyword; any other index leaves the
		/// help settings untouched.
		/// </summary>
		void HelpProcessing()
		{
			switch (tabs_Control.SelectedIndex)
			{ 
				case 0: helpProvider.SetHelpKeyword(this, TzHelpTopic.UsersUsers);
									helpProvider.SetShowHelp(this, true);
					break;
				case 1: helpProvider.SetHelpKeyword(this, TzHelpTopic.UsersGroups);
									helpProvider.SetShowHelp(this, true);
					break;
				case 2: helpProvider.SetHelpKeyword(this, TzHelpTopic.UsersCompanyLicense);
									helpProvider.SetShowHelp(this, true);
					break;
				default: break;
			}
		}

		/// <summary>
		/// Adds a new license by name through the license dialog; the main overload creates the
		/// grid row itself.
		/// </summary>
		string SetLicense(string licenseName)
		{
			return SetLicense(licenseName, true, null, true);
		}

		/// <summary>
		/// Updates the given existing grid row through the license dialog.
		/// </summary>
		string SetLicense(string licenseName, TzRow row)
		{
			return SetLicense(licenseName, false, row, true);
		}

        /// <summary>
        /// Updates the given existing row, letting the caller choose the dialog or the web request.
        /// </summary>
        string SetLicense(string licenseName, TzRow row, bool byDialog)
        {
            return SetLicense(licenseName, false, row, byDialog);
        }

        /// <summary>
        /// Asks the server for a license's connection string and XML, passes them to the license
        /// proxy, and when the proxy returns 0 saves the resulting XML and refreshes the grid row
        /// and combo; returns a localized status text, or an empty string if the first query fails.
        /// </summary>
        string SetLicense(string licenseName, bool isNew, TzRow gridRow, bool byDialog)
		{
			string result = String.Empty;

            // The form's window handle is passed to both proxy calls.
            int handle = Handle.ToInt32();
			using (TzQuery query = new TzQuery(this, TzCommand.GetLicenseInfo))
			{
                
                DataTable dstable = query.DS.Tables.Add("LicenseInfo");
				dstable.Columns.Add("companyName", typeof(string));
				DataRow dsrow = dstable.NewRow();
				dsrow["companyName"] = licenseName;
				dstable.Rows.Add(dsrow);
				using (TzQuery readQuery = manager.ProcessQuery(query))
				{
					if (readQuery.Result == TzCommandError.None)
					{
						dstable = readQuery.DS.Tables["LicenseInfo"];
						dsrow = dstable.Rows[0];
                        string connStr = Convert.ToString(dsrow["connectionString"]);
                        string xml = Convert.ToString(dsrow["licenseXML"]);
						string resXml = string.Empty;

                        int licenseResult = 0;
                        using (TzLicenseProxyManager licSrv = new TzLicenseProxyManager())
                        {
                            if (byDialog)
                                licenseResult = licSrv.getLicenseDataByDialog(handle, ref connStr, ref xml, ref resXml);
                            else
                                licenseResult = licSrv.getLicenseDataFromWeb(handle, ref connStr, ref xml, ref resXml);

                            // An error message is shown for any result other than 0, 1 or 2; only
                            // 0 goes on to save, while 1 and 2 fall through to the "Error
                            // updating" text without a message box.
                            if (licenseResult != 0 && licenseResult != 1 && licenseResult != 2)
                                TzUtils.ShowLicenseErrorMessage(licSrv, this);
                        }

                        if (licenseResult == 0)
						{
							using (TzQuery updateQuery = new TzQuery(this, TzCommand.UpdateLicenseInfo))
							{
								dstable = updateQuery.DS.Tables.Add("LicenseInfo");
								dstable.Columns.Add("licenseXML", typeof(string));
								dstable.Columns.Add("companyName", typeof(string));
								dsrow = dstable.NewRow();
								dsrow["licenseXML"] = resXml;
								dsrow["companyName"] = licenseName;
								dstable.Rows.Add(dsrow);
								using (TzQuery readupdQuery = manager.ProcessQuery(updateQuery))
								{
									if (readupdQuery.Result == TzCommandError.None)
									{
										dstable = readupdQuery.DS.Tables["CompanyLicense"];
										dsrow = dstable.Rows[0];
										TzCompanyLicenseInfo info = new TzCompanyLicenseInfo();
										info.Import(dstable, dsrow);

										// For a new license a grid row is created here; for an
										// update the caller's gridRow must be non-null.
										if (isNew)
											gridRow = grid_CompanyLicense.NewRow();
										gridRow["license"].Value = info["licenseName"].StringTrimValue;
										gridRow["licenseCode"].Value = info["licenseCode"].StringTrimValue;
										gridRow["companyName"].Value = info["companyName"].StringTrimValue;
										gridRow["licensedUsers"].Value = info["usersCount"].IntValue;
										gridRow["usedLicenses"].Value = info["usedUsers"].IntValue;
										gridRow["freeLicenses"].Value = info["freeUsers"].IntValue;
										gridRow["date"].Value = info["date"].DateTimeValue;
										gridRow.Tag = info;

                                        if (isNew)
                                        {
                                            grid_CompanyLicense.Rows.Add(gridRow);
                                            cmb_CompanyLicense.Items.Add(info);
                                        }
                                        else
                                        {
                                            // The combo item with the same name, ignoring case, is
                                            // swapped for the new info; a license not in the
                                            // combo, such as an inactive one, is not added.
                                            TzCompanyLicenseInfo prevInfo = null;
                                            foreach (TzCompanyLicenseInfo item in cmb_CompanyLicense.Items)
                                            {
                                                if (info["licenseName"].StringTrimValue.ToLower() == item["licenseName"].StringTrimValue.ToLower())
                                                {
                                                    prevInfo = item;
                                                    break;
                                                }
                                            }
                                            if (prevInfo != null)
                                            {
                                                cmb_CompanyLicense.Items.Remove(prevInfo);
                                                cmb_CompanyLicense.Items.Add(info);
                                            }
                                        }
										result = TzLocalization.CreateText(200159, "License {0} updated succesfully", licenseName);
										// The duplicate check runs again because the update may
										// have changed this license's code.
										CheckCompanyLicensesForDuplication();
										return result;
									}
									else
                                    {
										result = TzLocalization.CreateText(200160, "Error saving license {0} info to server", licenseName);
										return result;
                                    }
								}
							}
						}
						// Reached when the proxy returned anything but 0.
						result = TzLocalization.CreateText(200161, "Error updating license {0}", licenseName);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Hands certificate set or clear for the selected user to UserCertificateManager, passing
		/// the stored hash by reference; the local name manager hides the field of the same name.
		/// </summary>
		private bool SetCertificate(bool set)
		{
			TzDataRow userInfo = cb_Users.SelectedItem as TzDataRow;
			string originalHash = userInfo[TzUserAccountFilter.CertificateHash].StringTrimValue;
			ICertificateManager manager = new UserCertificateManager(this, this.manager, userInfo);
			return manager.SetCertificate(set, ref originalHash);
		}

		/// <summary>
		/// Shows the profile dialog for the given user; after OK the combo is refreshed and the
		/// name box re-read from user.Name so both show the edited name.
		/// </summary>
		private void UserProfile(UserAccount user)
		{
			using (TzFormUserProfile form = new TzFormUserProfile())
			{
				form.Owner = this;
				form.FillData(manager, user);
				if (form.ShowDialog() == DialogResult.OK)
				{
					cb_Users.Refresh();
					tb_UserName.Text = user.Name;
				}
			}
		}

		/// <summary>
		/// Builds one UserClient row per grid row, all with the selected user's login and the same
		/// checked flag, and sends them in one query; returns true only on server success.
		/// </summary>
		private bool SetClient(bool isChecked, TzRow[] rows)
		{
			TzDataRow userInfo = cb_Users.SelectedItem as TzDataRow;

			TzDataTable dt = new TzDataTable(TzTable.UserClient);
			foreach (TzRow gridRow in rows)
			{
				DataRow dataRow = (DataRow)gridRow.Tag;
				TzDataRow udr = dt.NewRow();
				udr[TzUserClientFrnFilter.UserLogin].Value = userInfo[TzUserAccountFilter.Sqlf_Login].StringTrimValue;
				udr[TzUserClientFrnFilter.IsChecked].Value = isChecked;
				udr[TzUserClientFrnFilter.ClientGuid].Value = (Guid)dataRow["GUID"];

				dt.Rows.Add(udr);
			}

			using (TzQuery query = new TzQuery(this, TzCommand.CreateDialogUsersSaveUserClient))
			{
				query.DS.Tables.Add(dt.Export(TzFilter.EmptyFilter | TzUserClientFrnFilter.UserLogin | TzUserClientFrnFilter.IsChecked | TzUserClientFrnFilter.ClientGuid));

				using (TzQuery readQuery = manager.ProcessQuery(query))
				{
					if (readQuery.Result == TzCommandError.None)
						return true;
				}
			}

			return false;
		}

		#region TzForm members

		/// <summary>
		/// Runs the base setup and InitializeComponent first, then adds the grid columns by code;
		/// LoadConfig is called only after all client columns exist.
		/// </summary>
		protected override void InitForm()
		{
			base.InitForm();

			InitializeComponent();

			#region Grid

			dg_Clients.BeginUpdate();

			gchb_Used = new TzGridCheckBox();
			gcb_UserGroups = new TzGridComboBox();

			TzColumn clm = new TzColumn("colChecked", "");
			clm.Width = 20;
			clm.AllowEdit = true;
			clm.AllowResize = false;
			clm.EditControl = gchb_Used;
			clm.CaptionID = 200026;
			dg_Clients.Columns.Add(clm);

			clm = new TzColumn("colCode", "Code");
			clm.AllowEdit = true;
			clm.AllowResize = true;
			clm.AllowSort = true;
			clm.Width = 80;
			clm.CaptionID = 200165;
			dg_Clients.Columns.Add(clm);

			clm = new TzColumn("colClient", "Client");
			clm.AllowEdit = true;
			clm.AllowResize = true;
			clm.AllowSort = true;
			clm.Width = 140;
			clm.CaptionID = 200025;
			dg_Clients.Columns.Add(clm);

			clm = new TzColumn("colDB", "DB");
			clm.AllowEdit = true;
			clm.AllowResize = true;
			clm.AllowSort = true;
			clm.Width = 140;
			clm.CaptionID = 200166;
			clm.Visible = true;
			dg_Clients.Columns.Add(clm);

			dg_Clients.LoadConfig();

			// The search row's checkbox cell is made read-only.
			dg_Clients.RowSearch["colChecked"].Editable = false;

			dg_Clients.EndUpdate();

            #endregion

            grid_CompanyLicense.BeginUpdate();

            // Deletion is allowed with confirmation; grid_CompanyLicense_BeforeRowsDeleted sends
            // the delete and can cancel it.
            grid_CompanyLicense.AllowDelete = true;
            grid_CompanyLicense.ConfirmDelete = true;

            grid_CompanyLicense.BeforeRowsDeleted += new RowsBeforeEventHandler(grid_CompanyLicense_BeforeRowsDeleted);
            grid_CompanyLicense.MouseDoubleClicked += new EventHandler(grid_CompanyLicense_MouseDoubleClicked);

            clm = new TzColumn("license", "License");
            clm.Width = 80;
            clm.AllowResize = true;
            clm.AllowEdit = false;
            clm.CaptionID = 200143;
            grid_CompanyLicense.Columns.Add(clm);

            clm = new TzColumn("licenseCode", "License Code");
            clm.Width = 80;
            clm.AllowResize = true;
            clm.AllowEdit = false;
            clm.CaptionID = 200154;
            grid_CompanyLicense.Columns.Add(clm);

            clm = new TzColumn("companyName", "Company Name");
            clm.Width = 120;
            clm.AllowEdit = false;
            clm.AllowResize = true;
            clm.CaptionID = 200144;
            grid_CompanyLicense.Columns.Add(clm);

            clm = new TzColumn("licensedUsers", "Licensed Users");
            clm.Width = 80;
            clm.AllowResize = true;
            clm.AllowEdit = false;
            clm.CaptionID = 200145;
            grid_CompanyLicense.Columns.Add(clm);

            // One integer editor instance is shared by the used and free licenses columns.
            TzGridNumberEdit numberControl = new TzGridNumberEdit();
            numberControl.InputType = TzInputType.Integer;

            clm = new TzColumn("usedLicenses", "Used Licenses");
            clm.Width = 80;
            clm.AllowResize = true;
            clm.AllowEdit = false;
            clm.EditControl = numberControl;
            clm.CaptionID = 200146;
            grid_CompanyLicense.Columns.Add(clm);
		
			clm = new TzColumn("freeLicenses", "Free Licenses");
			clm.Width = 80;
			clm.AllowResize = true;
			clm.AllowEdit = false;
			clm.EditControl = numberControl;
			clm.CaptionID = 200147;
			grid_CompanyLicense.Columns.Add(clm);


			clm = new TzColumn("date", "Date");
			clm.Width = 70;
			clm.AllowResize = true;
			clm.AllowEdit = false;
			clm.EditControl = new TzGridDatePicker();
			clm.CaptionID = 200148;
			grid_CompanyLicense.Columns.Add(clm);
            
            grid_CompanyLicense.EndUpdate();

            TzMenuItem miAdd = new TzMenuItem("Update License", new EventHandler(mi_UpdateLicense_Click));
            miAdd.TextID = 200149;
            
            // Both context menu items are enabled only when the menu opens on a row.
            grid_CompanyLicense.AddMenuItem(miAdd, TzContextMenuItemEnabled.OnRow);

			TzMenuItem miRename = new TzMenuItem("Rename License", new EventHandler(mi_RenameLicense_Click));
			miRename.TextID = 200156;

			grid_CompanyLicense.AddMenuItem(miRename, TzContextMenuItemEnabled.OnRow);
		}

		/// <summary>
		/// Saves the client grid layout, then aborts a running network browse unless it is the
		/// current thread or already finished, before base cleanup.
		/// </summary>
		protected override void DoneForm()
		{
			if (dg_Clients != null)
			{
				dg_Clients.SaveConfig();
				dg_Clients.Dispose();
				dg_Clients = null;
			}
			{
                Thread th = lanThread;
                if (th != null && th != Thread.CurrentThread && th.IsAlive)
					th.Abort();
			}

			base.DoneForm();
		}

		/// <summary>
		/// The context is captured here, before the browse starts, so the worker has a UI-thread
		/// target to post its result to.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			HelpProcessing();

			context = SynchronizationContext.Current;
			GetNetworkComputers();
		}

        /// <summary>
        /// Assigns the localization text ID of every captioned control; the texts set in
        /// InitializeComponent are replaced through these IDs.
        /// </summary>
        protected override void Localization()
		{
			base.Localization();

			TextID = 200000;
			tab_Users.TextID = 200001;
			tab_Groups.TextID = 200002;
			gb_User.TextID = 200004;
			gb_Group.TextID = 200005;
			gb_Clients.TextID = 200007;
			gb_Description.TextID = 200008;
			btn_DeleteUser.TextID = 200009;
			btn_NewUser.TextID = 200010;
			btn_DeleteGroup.TextID = 200011;
			btn_NewGroup.TextID = 200012;
			btn_OK.TextID = 200013;
			btn_Cancel.TextID = 520001;
			btn_Apply.TextID = 520006;
			btn_ChangeUserPassword.TextID = 200163;
			btn_GroupRights.TextID = 200016;
			lbl_GroupName.TextID = 200017;
			lbl_Login.TextID = 200021;
			lbl_Name.TextID = 200022;
			lbl_Groups.TextID = 200023;
			lbl_Language.TextID = 200024;
			gb_Mobility.TextID = 200126;
			lbl_InstallationCode.TextID = 200128;
			lbl_ComputerName.TextID = 200129;
			btn_RegisterMobility.TextID = 200131;
			btn_UnregisterMobility.TextID = 200130;
			chb_SSO.TextID = 200133;
			chb_IsInactive.TextID = 200135;
			chb_IsAutoAssign.TextID = 200136;
			btn_NewCompanyLicense.TextID = 200142;
			chb_UseGroupLicense.TextID = 200141;
			chb_IsAPIUser.TextID = 200157;
			chb_IsWebUser.TextID = 200167;
			tab_License.TextID = 200153;
			btn_UpdateAllGroupLicenses.TextID = 200158;
			lbl_licenseKey.TextID = 200162;
			chb_UseCertificate.TextID = 284270;
			gb_Sertificate.TextID = 284271;
			btn_ViewCertificate.TextID = 284272;
			btn_changeCertificate.TextID = 284273;
			btn_UserProfile.TextID = 200164;
		}

        /// <summary>
        /// The user and group tabs take the form's background colour after the schema is applied.
        /// </summary>
        protected override void ApplySchema()
        {
            base.ApplySchema();

            tab_Groups.BackColor = BackColor;
            tab_Users.BackColor = BackColor;
        }

		/// <summary>
		/// Escape closes the form whatever has focus; F5 restarts the network browse only while the
		/// computer combo is focused and is still passed on to the base.
		/// </summary>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			if (keyData == Keys.Escape)
			{
				Close();
				return true;
			}

			if (keyData == Keys.F5 && cb_ComputerName.Focused)
				GetNetworkComputers();

			return base.ProcessCmdKey(ref msg, keyData);
		}

		#endregion

		#region Handlers

		/// <summary>
		/// Opens the password dialog with a copy of the selected user's data imported into its own
		/// UserAccount.
		/// </summary>
		private void btn_ChangeUserPassword_Click(object sender, EventArgs e)
		{
			TzDataRow userInfo = cb_Users.SelectedItem as TzDataRow;

			using (TzFormUserPassword formUserPassword = new TzFormUserPassword(manager))
			{
				formUserPassword.Name = "FormUserPassword";
				formUserPassword.UserAccount.Import(userInfo);
				formUserPassword.ShowDialog();
			}
		}

		/// <summary>
		/// Fills the new-user dialog with the current groups, languages and active licenses,
		/// preselecting the group and language of the user given to FillData; after a successful
		/// save the profile dialog opens for the new user.
		/// </summary>
		private void btn_NewUser_Click(object sender, EventArgs e)
		{
			using (TzUserAccountForm userAccountForm = new TzUserAccountForm())
			{
				foreach (TzUserGroupDataRow group in cb_Groups.Items)
				{
					userAccountForm.cb_Groups.Items.Add(group);
					if (group[TzUserGroupFilter.Name].StringTrimValue == currUserGroup)
						userAccountForm.cb_Groups.SelectedItem = group;
				}

				foreach (TzUserLanguageInfo lang in cb_Languages.Items)
				{
					userAccountForm.cb_Languages.Items.Add(lang);
					if (lang.ID.IntValue == currLocLanguageFID)
						userAccountForm.cb_Languages.SelectedItem = lang;
				}

				foreach (TzCompanyLicenseInfo item in cmb_CompanyLicense.Items)
					userAccountForm.cmb_CompanyLicense.Items.Add(item);
					
				if (userAccountForm.ShowDialog(this) == DialogResult.OK)
				{
					UserAccount userInfo = userAccountForm.UserAccount;
					if (SaveUser(userInfo) == TzCommandError.None)
						UserProfile(userInfo);
				}
			}
		}

		/// <summary>
		/// Deletes the selected user without asking again.
		/// </summary>
		private void btn_DeleteUser_Click(object sender, EventArgs e)
		{
			TzDataRow userInfo = cb_Users.SelectedItem as TzDataRow;
			DeleteUser(userInfo);
		}

		/// <summary>
		/// Passes all existing groups to the new-group dialog, then saves a group with the chosen
		/// name, description and rights template group.
		/// </summary>
		private void btn_NewGroup_Click(object sender, EventArgs e)
		{
			TzUserGroupDataRow[] groups = new TzUserGroupDataRow[cb_Groups.Items.Count];
			for (int i = 0; i < cb_Groups.Items.Count; i++)
				groups[i] = cb_Groups.Items[i] as TzUserGroupDataRow;


			using (TzUserGroupForm groupForm = new TzUserGroupForm())
			{
				groupForm.FillData(groups);

				if (groupForm.ShowDialog(this) == DialogResult.OK)
				{
					TzUserGroupDataRow userGroupInfo = new TzUserGroupDataRow();
					userGroupInfo[TzUserGroupFilter.Name].Value = groupForm.GroupName;
					userGroupInfo[TzUserGroupFilter.Description].Value = groupForm.GroupDescription;
					userGroupInfo[TzUserGroupFrnFilter.SarTemplateGroupName].Value = groupForm.userGroupName;

					SaveUserGroup(userGroupInfo);
				}

			}
		}

		private void btn_DeleteGroup_Click(object sender, EventArgs e)
		{
			TzUserGroupDataRow userGroupInfo = cb_Groups.SelectedItem as TzUserGroupDataRow;
			DeleteUserGroup(userGroupInfo);
		}

		/// <summary>
		/// Saves the current tab and closes only if the save succeeded.
		/// </summary>
		private void btn_OK_Click(object sender, EventArgs e)
		{
			SaveData(true);
		}

		private void btn_Cancel_Click(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Saves the current tab and keeps the form open.
		/// </summary>
		private void btn_Apply_Click(object sender, EventArgs e)
		{
			SaveData(false);
		}

		/// <summary>
		/// Loads the selected user into every control of the user tab, then reloads that user's
		/// client assignments from the server.
		/// </summary>
		private void cb_Users_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (cb_Users.SelectedIndex != -1)
			{
				btn_DeleteUser.Enabled = true;

				TzDataRow userInfo = cb_Users.SelectedItem as TzDataRow;
				string login = userInfo[TzUserAccountFilter.Sqlf_Login].StringTrimValue;
				// Both group combos are reset first so a user whose group name is not found shows
				// no group; the match is exact and case-sensitive, and the loop runs on, so the
				// last match wins.
				cb_UserGroups.SelectedIndex = cb_Groups.SelectedIndex = -1;

				foreach (TzUserGroupDataRow item in cb_Groups.Items)
				{
					if (userInfo[TzUserAccountFrnFilter.UserGroupName].StringTrimValue == item[TzUserGroupFilter.Name].StringTrimValue)
						cb_UserGroups.SelectedIndex = cb_Groups.SelectedIndex = cb_Groups.Items.IndexOf(item);
				}

				cb_Languages.SelectedIndex = -1;
				foreach (TzUserLanguageInfo item in cb_Languages.Items)
				{
					if (userInfo[TzUserAccountFilter.LocLanguageFID].IntValue == item["locLanguageID"].IntValue)
					{
						cb_Languages.SelectedItem = item;
						break;
					}
				}

				tb_UserName.Text = userInfo[TzUserAccountFilter.Name].StringTrimValue;
				// The license combo is shown only when the user uses a group license, and then the
				// matching license is selected by name ignoring case.
				chb_UseGroupLicense.Checked = userInfo[TzUserAccountFilter.UseGroupLicense].BooleanValue;
				cmb_CompanyLicense.Visible = userInfo[TzUserAccountFilter.UseGroupLicense].BooleanValue;
				if (chb_UseGroupLicense.Checked)
				{
					foreach (TzCompanyLicenseInfo item in cmb_CompanyLicense.Items)
					{
						if (userInfo[TzUserAccountFilter.CompanyName].StringTrimValue.ToLower() == item["licenseName"].StringTrimValue.ToLower())
						{
							cmb_CompanyLicense.SelectedItem = item;
							break;
						}
					}
				}

				chb_IsAPIUser.Checked = userInfo[TzUserAccountFilter.IsApiUser].BooleanValue;
				chb_IsWebUser.Checked = userInfo[TzUserAccountFrnFilter.IsWebUser].BooleanValue;
				chb_SSO.Checked = userInfo[TzUserAccountFilter.IsSingleSignOnUser].BooleanValue;
				chb_IsInactive.Checked = userInfo[TzUserAccountFilter.IsInactive].BooleanValue;
				chb_IsAutoAssign.Checked = userInfo[TzUserAccountFilter.AutoAssign].BooleanValue;

				// The certificate checkbox is set under lockCert so this load does not trigger
				// SetCertificate.
				lockCert.Lock();
				chb_UseCertificate.Checked = !String.IsNullOrEmpty(userInfo[TzUserAccountFilter.CertificateHash].StringTrimValue);
				btn_ViewCertificate.Enabled = chb_UseCertificate.Checked;
				btn_changeCertificate.Enabled = chb_UseCertificate.Checked;
				lockCert.Unlock();
				
				CheckMobility(userInfo);
				GetClients(login);
			}
			else
			{
				// With no selection the group combo and name box are cleared and Delete is
				// disabled.
				cb_UserGroups.SelectedIndex = -1;
				btn_DeleteUser.Enabled = false;
				tb_UserName.Text = "";
			}
		}

		/// <summary>
		/// System groups show their localized description read-only; other groups show an editable
		/// description, which SaveData writes back on the groups tab.
		/// </summary>
		private void cb_Groups_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (cb_Groups.SelectedIndex != -1)
			{
				TzUserGroupDataRow groupInfo = cb_Groups.SelectedItem as TzUserGroupDataRow;
				bool isSystem = groupInfo["isSystem"].BooleanValue;
				tb_Description.ReadOnly = isSystem;
				tb_Description.Text = isSystem ? groupInfo["locDescription"].StringTrimValue : groupInfo["description"].StringTrimValue;
				string groupName = groupInfo[TzUserGroupFrnFilter.Sqlf_Name].StringTrimValue;
			}
			else
			{
				tb_Description.ReadOnly = true;
				tb_Description.Text = String.Empty;
			}
			CheckData();
		}

		/// <summary>
		/// A checkbox edit made by the user is sent at once via SetClient; if the server rejects it
		/// the edit is cancelled so the grid matches the server.
		/// </summary>
		private void dg_Clients_BeforeRowEdited(GridEventArgs args, TzRow row, string columnName)
		{
			if (lockFill.Locked)
				return;

			bool changed = false;
			bool isChecked = row["colChecked"].BoolValue;

			if (columnName == "colChecked")
				changed = true;

			if (changed)
			{
				if (!SetClient(isChecked, new TzRow[] { row }))
					args.Cancel = true;
			}
		}

		/// <summary>
		/// Opens the rights dialog for the selected group; with no selection nothing happens.
		/// </summary>
		private void btn_GroupRights_Click(object sender, EventArgs e)
		{
			if (cb_Groups.SelectedIndex != -1)
			{
				TzUserGroupDataRow groupInfo = cb_Groups.SelectedItem as TzUserGroupDataRow;
				string groupName = groupInfo[TzUserGroupFilter.Name].StringTrimValue;

				GetSaR(groupName);
			}
		}

		/// <summary>
		/// Registers the selected user for mobility with the typed computer name and install code;
		/// on success the local row is updated and the license file from the reply is saved.
		/// </summary>
		private void btn_RegisterMobility_Click(object sender, EventArgs e)
		{
			if (cb_Users.SelectedIndex == -1)
				return;
			TzDataRow userInfo = cb_Users.SelectedItem as TzDataRow;

			if (!userInfo["isMobileUser"].BooleanValue)
			{
				TzQuery query = new TzQuery(this, TzCommand.CreateMobileRegister);
				DataTable dt = query.DS.Tables.Add("LicenseInfo");
				dt.Columns.Add("userID", typeof(int));
				dt.Columns.Add("installcode", typeof(string));
				dt.Columns.Add("computername", typeof(string));
				DataRow row = dt.NewRow();
				row["userID"] = userInfo["userID"].IntValue;
				row["computername"] = cb_ComputerName.Text;
				row["installcode"] = tb_InstallationCode.Text;
				dt.Rows.Add(row);

				TzQuery readQuery = manager.ProcessQuery(query);
				if (readQuery.Result == TzCommandError.None)
				{
					userInfo["isMobileUser"].Value = true;
					userInfo["computerName"].Value = cb_ComputerName.Text;
					userInfo["installCode"].Value = tb_InstallationCode.Text;

					TzLicenseServer.SaveLicenseFile(readQuery.DS, false);
				}

				readQuery.Dispose();
				query.Dispose();
			}

			CheckMobility(userInfo);
		}

		/// <summary>
		/// Unregisters the selected user; on success the local row's mobility flag, computer name
		/// and install code are cleared.
		/// </summary>
		private void btn_UnregisterMobility_Click(object sender, EventArgs e)
		{
			if (cb_Users.SelectedIndex == -1)
				return;
			TzDataRow userInfo = cb_Users.SelectedItem as TzDataRow;

			if (userInfo["isMobileUser"].BooleanValue)
			{
				TzQuery query = new TzQuery(this, TzCommand.CreateMobileUnregister);
				DataTable dt = query.DS.Tables.Add("LicenseInfo");
				dt.Columns.Add("userID", typeof(int));
				DataRow row = dt.NewRow();
				row["userID"] = userInfo["userID"].IntValue;
				dt.Rows.Add(row);

				TzQuery readQuery = manager.ProcessQuery(query);
				if (readQuery.Result == TzCommandError.None)
				{
					userInfo["isMobileUser"].Value = false;
					userInfo["computerName"].Value = String.Empty;
					userInfo["installCode"].Value = String.Empty;
				}

				readQuery.Dispose();
				query.Dispose();
			}

			CheckMobility(userInfo);
		}

		private void tb_UserName_TextChanged(object sender, EventArgs e)
		{
			CheckData();
		}

		private void cb_UserGroups_SelectedIndexChanged(object sender, EventArgs e)
		{
			CheckData();
		}

		private void cb_Languages_SelectedIndexChanged(object sender, EventArgs e)
		{
			CheckData();
		}

		private void tabs_Control_SelectedIndexChanged(object sender, EventArgs e)
		{
			HelpProcessing();
			CheckData();
		}

		/// <summary>
		/// Wired to chb_UseGroupLicense; the license combo is visible only while group licensing is
		/// checked.
		/// </summary>
		private void chb_UseUserLicense_CheckedChanged(object sender, EventArgs e)
		{
			cmb_CompanyLicense.Visible = chb_UseGroupLicense.Checked;
		}

		/// <summary>
		/// Passes the lowercase names of all grid licenses to the name dialog, then adds the
		/// entered license through the dialog-based SetLicense.
		/// </summary>
		private void btn_NewCompanyLicense_Click(object sender, EventArgs e)
		{
			List<string> licenses = new List<string>();
			foreach (TzRow row in grid_CompanyLicense.Rows)
				licenses.Add(((string)row["license"].Value).ToLower());

			using (TzFormCompanyLicenseName form = new TzFormCompanyLicenseName(licenses, false))
			{
				if (form.ShowDialog() == DialogResult.OK)
					SetLicense(form.LicenseName);
			}
		}

		/// <summary>
		/// Renames the selected license on the server first, then updates its info, grid cell,
		/// combo entry and every user whose CompanyName matched the old name ignoring case;
		/// example: "acme" renamed to "acme2" updates users stored as "ACME".
		/// </summary>
		private void mi_RenameLicense_Click(object sender, EventArgs args)
		{
			if (grid_CompanyLicense.SelectedRow == null)
				return;

			TzCompanyLicenseInfo info = grid_CompanyLicense.SelectedRow.Tag as TzCompanyLicenseInfo;
			string licenseName = info["licenseName"].StringTrimValue;

			List<string> licenses = new List<string>();
			foreach (TzRow row in grid_CompanyLicense.Rows)
				licenses.Add(((string)row["license"].Value).ToLower());

			using (TzFormCompanyLicenseName form = new TzFormCompanyLicenseName(licenses, true))
			{
				if (form.ShowDialog() == DialogResult.OK)
				{
					string newLicenseName = form.LicenseName;

					using (TzQuery query = new TzQuery(this, TzCommand.UpdateLicenseInfo))
					{
						DataTable dstable = query.DS.Tables.Add("LicenseInfo");
						dstable.Columns.Add("companyName", typeof(string));
						dstable.Columns.Add("newCompanyName", typeof(string));
						DataRow dsrow = dstable.NewRow();
						dsrow["companyName"] = licenseName;
						dsrow["newCompanyName"] = newLicenseName;
						dstable.Rows.Add(dsrow);
						using (TzQuery readQuery = manager.ProcessQuery(query))
						{
							if (readQuery.Result != TzCommandError.None)
								return;

							grid_CompanyLicense.BeginUpdate();
							info["licenseName"].Value = newLicenseName;
							grid_CompanyLicense.SelectedRow["license"].Value = newLicenseName;
							grid_CompanyLicense.EndUpdate();

							// Removing and re-adding the item refreshes its text in the combo; the
							// earlier selection is remembered by reference and restored.
							bool isSelectedItem = cmb_CompanyLicense.SelectedItem == (object)info;
							cmb_CompanyLicense.Items.Remove(info);
							cmb_CompanyLicense.Items.Add(info);
							if (isSelectedItem)
								cmb_CompanyLicense.SelectedItem = info;

							foreach (UserAccount user in cb_Users.Items)
							{
								if (user[TzUserAccountFilter.CompanyName].StringTrimValue.ToLower() == licenseName.ToLower())
									user[TzUserAccountFilter.CompanyName].Value = newLicenseName;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Updates the selected license through the license dialog, reusing its grid row.
		/// </summary>
		private void mi_UpdateLicense_Click(object sender, EventArgs args)
		{
			if (grid_CompanyLicense.SelectedRow == null)
				return;

			TzCompanyLicenseInfo info = grid_CompanyLicense.SelectedRow.Tag as TzCompanyLicenseInfo;

			SetLicense(info["licenseName"].StringTrimValue, grid_CompanyLicense.SelectedRow);
		}

		/// <summary>
		/// Sends a DeleteLicense request before the grid removes rows; a server error cancels the
		/// deletion, otherwise the matching combo item is removed by name ignoring case.
		/// </summary>
		private void grid_CompanyLicense_BeforeRowsDeleted(GridRowsEventArgs args, TzRow[] rows)
		{
			using (TzQuery query = new TzQuery(this, TzCommand.DeleteLicense))
			{
				DataTable dt = query.DS.Tables.Add("LicenseInfo");
				dt.Columns.Add("companyName", typeof(string));
				string licenseName = "";
				foreach (TzRow row in grid_CompanyLicense.SelectedRows)
				{
					TzCompanyLicenseInfo info = grid_CompanyLicense.SelectedRow.Tag as TzCompanyLicenseInfo;
					licenseName = info["licenseName"].StringTrimValue;
					dt.Rows.Add(new object[] { info["licenseName"].StringTrimValue });
				}

				using (TzQuery readQuery = manager.ProcessQuery(query))
				{
					if (readQuery.Result != TzCommandError.None)
					{
						args.Cancel = true;
						return;
					}
					TzCompanyLicenseInfo prevInfo = null;
					foreach (TzCompanyLicenseInfo item in cmb_CompanyLicense.Items)
					{
						if (item["licenseName"].StringTrimValue.ToLower() == licenseName.ToLower())
						{
							prevInfo = item;
							break;
						}
					}
					if (prevInfo != null)
						cmb_CompanyLicense.Items.Remove(prevInfo);
				}
			}
		}

		/// <summary>
		/// Updates every license through the web request instead of the dialog, collects one status
		/// line per license, writes them to "log.log" in the temp directory and opens that file in
		/// Notepad; write errors are swallowed.
		/// </summary>
		private void btn_UpdateAllGroupLicenses_Click(object sender, EventArgs e)
		{
			if (grid_CompanyLicense.Rows.Count == 0)
				return;

			List<string> operationResult= new List<string>();
			foreach (TzRow gridRow in grid_CompanyLicense.Rows)
			{
				TzCompanyLicenseInfo info = gridRow.Tag as TzCompanyLicenseInfo;
				operationResult.Add(SetLicense(info["licenseName"].StringTrimValue, gridRow, false));
			}

			TextWriter writer = null;
			string fileName = String.Format("{0}\\{1}.log", TzTypesSettings.GetTempDirectory(), "log");
			try
			{
				writer = File.CreateText(fileName);
				foreach (string s in operationResult)
					writer.WriteLine(s);
			}
			catch
			{ }
			finally
			{
				if (writer != null)
					writer.Close();
			}
			System.Diagnostics.Process.Start("notepad.exe", fileName);
		}

		/// <summary>
		/// Applies the user's check or uncheck, then re-reads the stored certificate hash so the
		/// box shows the real state; lockCert stops the reset of Checked from re-entering this
		/// handler.
		/// </summary>
		private void chb_UseCertificate_CheckedChanged(object sender, EventArgs e)
		{
			if (lockCert.Locked)
				return;

			try
			{
				lockCert.Lock();

				SetCertificate(chb_UseCertificate.Checked);
				TzDataRow userInfo = cb_Users.SelectedItem as TzDataRow;
				chb_UseCertificate.Checked = !String.IsNullOrEmpty(userInfo[TzUserAccountFilter.CertificateHash].StringTrimValue);
				btn_ViewCertificate.Enabled = chb_UseCertificate.Checked;
				btn_changeCertificate.Enabled = chb_UseCertificate.Checked;
			}
			finally
			{
				lockCert.Unlock();
			}
		}

		private void btn_changeCertificate_Click(object sender, EventArgs e)
		{
			SetCertificate(true);
		}

		/// <summary>
		/// Shows the selected user's certificate, looked up by the hash stored on the account.
		/// </summary>
		private void btn_ViewCertificate_Click(object sender, EventArgs e)
		{
			TzDataRow userInfo = cb_Users.SelectedItem as TzDataRow;
			UserCertificateManager manager = new UserCertificateManager(this, this.manager, userInfo);
			string serialNumber = userInfo[TzUserAccountFilter.CertificateHash].StringTrimValue;
			TzTypesSettings.ShowCertificate(manager.GetCertificate(serialNumber));
		}

		private void btn_UserProfile_Click(object sender, EventArgs e)
		{
			UserAccount user = cb_Users.SelectedItem as UserAccount;
			UserProfile(user);
		}

		/// <summary>
		/// Opens the license info dialog for the double-clicked license by name.
		/// </summary>
		private void grid_CompanyLicense_MouseDoubleClicked(object sender, EventArgs e)
		{
			if (grid_CompanyLicense.SelectedRow == null)
				return;

			TzCompanyLicenseInfo info = grid_CompanyLicense.SelectedRow.Tag as TzCompanyLicenseInfo;
			using (TzFormLicenseInfo form = new TzFormLicenseInfo(manager, info["licenseName"].StringTrimValue))
				form.ShowDialog();
		}

		/// <summary>
		/// Acts only while the box is visible, which GetClients uses to suppress it; checks or
		/// clears every row, then sends all rows in one SetClient request.
		/// </summary>
		private void chb_ClientsAll_CheckedChanged(object sender, EventArgs e)
		{
			if (chb_ClientsAll.Visible)
			{
				bool isChecked = chb_ClientsAll.Checked;
				dg_Clients.BeginUpdate();
				foreach (TzRow row in dg_Clients.Rows)
					row["colChecked"].Value = isChecked;
				dg_Clients.EndUpdate();

				SetClient(isChecked, dg_Clients.Rows.ToArray());
			}
		}

		#endregion

		#region Designer

		/// <summary>
		/// Creates and lays out all controls and wires their event handlers; tab pages are added as
		/// users, groups, license so their indexes match SaveData and HelpProcessing, and OK and
		/// Cancel serve as accept and cancel buttons.
		/// </summary>
		private void InitializeComponent()
		{
			this.tabs_Control = new TzTabControl();
			this.tab_Users = new TzTabPage();
			this.gb_Sertificate = new TzGroupBox();
			this.btn_ViewCertificate = new TzButton();
			this.btn_changeCertificate = new TzButton();
			this.chb_UseCertificate = new TzCheckBox();
			this.gb_Mobility = new TzGroupBox();
			this.btn_UnregisterMobility = new TzButton();
			this.cb_ComputerName = new TzComboBox();
			this.lbl_InstallationCode = new TzLabel();
			this.lbl_ComputerName = new TzLabel();
			this.tb_InstallationCode = new TzTextBox();
			this.btn_RegisterMobility = new TzButton();
			this.gb_Clients = new TzGroupBox();
			this.dg_Clients = new TzGrid();
			this.gb_User = new TzGroupBox();
			this.chb_IsWebUser = new TzCheckBox();
			this.btn_UserProfile = new TzButton();
			this.chb_IsAPIUser = new TzCheckBox();
			this.cmb_CompanyLicense = new TzComboBox();
			this.chb_IsAutoAssign = new TzCheckBox();
			this.btn_ChangeUserPassword = new TzButton();
			this.chb_IsInactive = new TzCheckBox();
			this.chb_SSO = new TzCheckBox();
			this.chb_UseGroupLicense = new TzCheckBox();
			this.lbl_Language = new TzLabel();
			this.cb_Languages = new TzComboBox();
			this.cb_UserGroups = new TzComboBox();
			this.lbl_Groups = new TzLabel();
			this.lbl_Name = new TzLabel();
			this.tb_UserName = new TzTextBox();
			this.btn_DeleteUser = new TzButton();
			this.btn_NewUser = new TzButton();
			this.cb_Users = new TzComboBox();
			this.lbl_Login = new TzLabel();
			this.tab_Groups = new TzTabPage();
			this.gb_Description = new TzGroupBox();
			this.tb_Description = new TzTextBox();
			this.gb_Group = new TzGroupBox();
			this.btn_GroupRights = new TzButton();
			this.btn_DeleteGroup = new TzButton();
			this.btn_NewGroup = new TzButton();
			this.cb_Groups = new TzComboBox();
			this.lbl_GroupName = new TzLabel();
			this.tab_License = new TzTabPage();
			this.tb_licenseKey = new TzTextBox();
			this.lbl_licenseKey = new TzLabel();
			this.btn_UpdateAllGroupLicenses = new TzButton();
			this.btn_NewCompanyLicense = new TzButton();
			this.grid_CompanyLicense = new TzGrid();
			this.btn_OK = new TzButton();
			this.btn_Cancel = new TzButton();
			this.btn_Apply = new TzButton();
			this.chb_ClientsAll = new TzCheckBox();
			this.tabs_Control.SuspendLayout();
			this.tab_Users.SuspendLayout();
			this.gb_Sertificate.SuspendLayout();
			this.gb_Mobility.SuspendLayout();
			this.gb_Clients.SuspendLayout();
			this.gb_User.SuspendLayout();
			this.tab_Groups.SuspendLayout();
			this.gb_Description.SuspendLayout();
			this.gb_Group.SuspendLayout();
			this.tab_License.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabs_Control
			// 
			this.tabs_Control.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.tabs_Control.Controls.Add(this.tab_Users);
			this.tabs_Control.Controls.Add(this.tab_Groups);
			this.tabs_Control.Controls.Add(this.tab_License);
			this.tabs_Control.ItemSize = new System.Drawing.Size(20, 20);
			this.tabs_Control.Location = new System.Drawing.Point(0, 0);
			this.tabs_Control.Name = "tabs_Control";
			this.tabs_Control.SelectedIndex = 0;
			this.tabs_Control.Size = new System.Drawing.Size(797, 591);
			this.tabs_Control.TabIndex = 0;
			this.tabs_Control.SelectedIndexChanged += new System.EventHandler(this.tabs_Control_SelectedIndexChanged);
			// 
			// tab_Users
			// 
			this.tab_Users.AccessArea = ((TzAccessArea) (-1));
			this.tab_Users.BackColor = System.Drawing.Color.Transparent;
			this.tab_Users.Controls.Add(this.gb_Sertificate);
			this.tab_Users.Controls.Add(this.gb_Mobility);
			this.tab_Users.Controls.Add(this.gb_Clients);
			this.tab_Users.Controls.Add(this.gb_User);
			this.tab_Users.Location = new System.Drawing.Point(4, 24);
			this.tab_Users.Name = "tab_Users";
			this.tab_Users.Size = new System.Drawing.Size(789, 563);
			this.tab_Users.TabIndex = 0;
			this.tab_Users.Text = "Users";
			this.tab_Users.TooltipText = "";
			// 
			// gb_Sertificate
			// 
			this.gb_Sertificate.Controls.Add(this.btn_ViewCertificate);
			this.gb_Sertificate.Controls.Add(this.btn_changeCertificate);
			this.gb_Sertificate.Controls.Add(this.chb_UseCertificate);
			this.gb_Sertificate.Location = new System.Drawing.Point(8, 467);
			this.gb_Sertificate.Name = "gb_Sertificate";
			this.gb_Sertificate.Size = new System.Drawing.Size(340, 80);
			this.gb_Sertificate.TabIndex = 2;
			this.gb_Sertificate.TabStop = false;
			this.gb_Sertificate.Text = "Certificate";
			// 
			// btn_ViewCertificate
			// 
			this.btn_ViewCertificate.BackColor = System.Drawing.SystemColors.Control;
			this.btn_ViewCertificate.Enabled = false;
			this.btn_ViewCertificate.Location = new System.Drawing.Point(12, 44);
			this.btn_ViewCertificate.Name = "btn_ViewCertificate";
			this.btn_ViewCertificate.Size = new System.Drawing.Size(124, 24);
			this.btn_ViewCertificate.TabIndex = 1;
			this.btn_ViewCertificate.Text = "View";
			this.btn_ViewCertificate.TextID = 0;
			this.btn_ViewCertificate.TooltipText = "";
			this.btn_ViewCertificate.UseVisualStyleBackColor = false;
			this.btn_ViewCertificate.Click += new System.EventHandler(this.btn_ViewCertificate_Click);
			// 
			// btn_changeCertificate
			// 
			this.btn_changeCertificate.BackColor = System.Drawing.SystemColors.Control;
			this.btn_changeCertificate.Enabled = false;
			this.btn_changeCertificate.Location = new System.Drawing.Point(196, 44);
			this.btn_changeCertificate.Name = "btn_changeCertificate";
			this.btn_changeCertificate.Size = new System.Drawing.Size(124, 24);
			this.btn_changeCertificate.TabIndex = 2;
			this.btn_changeCertificate.Text = "Change";
			this.btn_changeCertificate.TextID = 0;
			this.btn_changeCertificate.TooltipText = "";
			this.btn_changeCertificate.UseVisualStyleBackColor = false;
			this.btn_changeCertificate.Click += new System.EventHandler(this.btn_changeCertificate_Click);
			// 
			// chb_UseCertificate
			// 
			this.chb_UseCertificate.AutoSize = true;
			this.chb_UseCertificate.Location = new System.Drawing.Point(12, 19);
			this.chb_UseCertificate.Name = "chb_UseCertificate";
			this.chb_UseCertificate.Size = new System.Drawing.Size(202, 17);
			this.chb_UseCertificate.TabIndex = 0;
			this.chb_UseCertificate.TabStop = false;
			this.chb_UseCertificate.Text = "Use certificate for user authentication";
			this.chb_UseCertificate.TextID = 0;
			this.chb_UseCertificate.CheckedChanged += new System.EventHandler(this.chb_UseCertificate_CheckedChanged);
			// 
			// gb_Mobility
			// 
			this.gb_Mobility.Controls.Add(this.btn_UnregisterMobility);
			this.gb_Mobility.Controls.Add(this.cb_ComputerName);
			this.gb_Mobility.Controls.Add(this.lbl_InstallationCode);
			this.gb_Mobility.Controls.Add(this.lbl_ComputerName);
			this.gb_Mobility.Controls.Add(this.tb_InstallationCode);
			this.gb_Mobility.Controls.Add(this.btn_RegisterMobility);
			this.gb_Mobility.Location = new System.Drawing.Point(8, 354);
			this.gb_Mobility.Name = "gb_Mobility";
			this.gb_Mobility.Size = new System.Drawing.Size(340, 107);
			this.gb_Mobility.TabIndex = 1;
			this.gb_Mobility.TabStop = false;
			this.gb_Mobility.Text = "Mobility";
			// 
			// btn_UnregisterMobility
			// 
			this.btn_UnregisterMobility.BackColor = System.Drawing.SystemColors.Control;
			this.btn_UnregisterMobility.Enabled = false;
			this.btn_UnregisterMobility.Location = new System.Drawing.Point(196, 77);
			this.btn_UnregisterMobility.Name = "btn_UnregisterMobility";
			this.btn_UnregisterMobility.Size = new System.Drawing.Size(124, 24);
			this.btn_UnregisterMobility.TabIndex = 5;
			this.btn_UnregisterMobility.Text = "Unregister";
			this.btn_UnregisterMobility.TextID = 0;
			this.btn_UnregisterMobility.TooltipText = "";
			this.btn_UnregisterMobility.UseVisualStyleBackColor = false;
			this.btn_UnregisterMobility.Click += new System.EventHandler(this.btn_UnregisterMobility_Click);
			// 
			// cb_ComputerName
			// 
			this.cb_ComputerName.FormattingEnabled = true;
			this.cb_ComputerName.IsLocalizableItems = true;
			this.cb_ComputerName.Location = new System.Drawing.Point(132, 20);
			this.cb_ComputerName.Name = "cb_ComputerName";
			this.cb_ComputerName.Size = new System.Drawing.Size(188, 21);
			this.cb_ComputerName.TabIndex = 1;
			// 
			// lbl_InstallationCode
			// 
			this.lbl_InstallationCode.AutoEllipsis = true;
			this.lbl_InstallationCode.Location = new System.Drawing.Point(8, 46);
			this.lbl_InstallationCode.Name = "lbl_InstallationCode";
			this.lbl_InstallationCode.Size = new System.Drawing.Size(118, 20);
			this.lbl_InstallationCode.TabIndex = 2;
			this.lbl_InstallationCode.Text = "Installation Code";
			this.lbl_InstallationCode.TextID = 0;
			this.lbl_InstallationCode.TooltipText = "";
			// 
			// lbl_ComputerName
			// 
			this.lbl_ComputerName.AutoEllipsis = true;
			this.lbl_ComputerName.Location = new System.Drawing.Point(8, 23);
			this.lbl_ComputerName.Name = "lbl_ComputerName";
			this.lbl_ComputerName.Size = new System.Drawing.Size(118, 20);
			this.lbl_ComputerName.TabIndex = 0;
			this.lbl_ComputerName.Text = "Computer Name";
			this.lbl_ComputerName.TextID = 0;
			this.lbl_ComputerName.TooltipText = "";
			// 
			// tb_InstallationCode
			// 
			this.tb_InstallationCode.AllowPaste = true;
			this.tb_InstallationCode.Location = new System.Drawing.Point(132, 46);
			this.tb_InstallationCode.Name = "tb_InstallationCode";
			this.tb_InstallationCode.Size = new System.Drawing.Size(188, 20);
			this.tb_InstallationCode.TabIndex = 3;
			// 
			// btn_RegisterMobility
			// 
			this.btn_RegisterMobility.BackColor = System.Drawing.SystemColors.Control;
			this.btn_RegisterMobility.Enabled = false;
			this.btn_RegisterMobility.Location = new System.Drawing.Point(12, 77);
			this.btn_RegisterMobility.Name = "btn_RegisterMobility";
			this.btn_RegisterMobility.Size = new System.Drawing.Size(124, 24);
			this.btn_RegisterMobility.TabIndex = 4;
			this.btn_RegisterMobility.Text = "Register";
			this.btn_RegisterMobility.TextID = 0;
			this.btn_RegisterMobility.TooltipText = "";
			this.btn_RegisterMobility.UseVisualStyleBackColor = false;
			this.btn_RegisterMobility.Click += new System.EventHandler(this.btn_RegisterMobility_Click);
			// 
			// gb_Clients
			// 
			this.gb_Clients.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.gb_Clients.Controls.Add(this.chb_ClientsAll);
			this.gb_Clients.Controls.Add(this.dg_Clients);
			this.gb_Clients.Location = new System.Drawing.Point(358, 16);
			this.gb_Clients.Name = "gb_Clients";
			this.gb_Clients.Size = new System.Drawing.Size(425, 535);
			this.gb_Clients.TabIndex = 2;
			this.gb_Clients.TabStop = false;
			this.gb_Clients.Text = "Clients";
			// 
			// dg_Clients
			// 
			this.dg_Clients.ActivateFirstCellOnEnter = true;
			this.dg_Clients.AllowDelete = false;
			this.dg_Clients.AllowDrop = true;
			this.dg_Clients.AllowFiltering = true;
			this.dg_Clients.AllowMultiSelect = false;
			this.dg_Clients.BackColor = System.Drawing.Color.White;
			this.dg_Clients.CanAddNewRow = false;
			this.dg_Clients.CanSearch = true;
			this.dg_Clients.ColumnBackColor = System.Drawing.Color.LightGray;
			this.dg_Clients.ConfigActive = true;
			this.dg_Clients.ConfirmDelete = true;
			this.dg_Clients.CopyCellVisibleWhenCreateNewRow = false;
			this.dg_Clients.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
			this.dg_Clients.Dock = System.Windows.Forms.DockStyle.Fill;
			this.dg_Clients.DoNotShowCaptionCreateNewRow = false;
			this.dg_Clients.FirstVisibleRowNumber = 0;
			this.dg_Clients.LineColor = System.Drawing.Color.LightGray;
			this.dg_Clients.Location = new System.Drawing.Point(3, 16);
			this.dg_Clients.Name = "dg_UserClients";
			this.dg_Clients.ReadOnly = false;
			this.dg_Clients.RowsCount = 0;
			this.dg_Clients.RowsCountToSendRequest = 5;
			this.dg_Clients.ShowExportExcel = true;
			this.dg_Clients.Size = new System.Drawing.Size(419, 516);
			this.dg_Clients.Sortable = true;
			this.dg_Clients.TabIndex = 0;
			this.dg_Clients.UnFocusedSelectedColor = System.Drawing.Color.Gray;
			this.dg_Clients.VirtualSorting = false;
			this.dg_Clients.BeforeRowEdited += new RowBeforeEditedEventHandler(this.dg_Clients_BeforeRowEdited);
			// 
			// gb_User
			// 
			this.gb_User.Controls.Add(this.chb_IsWebUser);
			this.gb_User.Controls.Add(this.btn_UserProfile);
			this.gb_User.Controls.Add(this.chb_IsAPIUser);
			this.gb_User.Controls.Add(this.cmb_CompanyLicense);
			this.gb_User.Controls.Add(this.chb_IsAutoAssign);
			this.gb_User.Controls.Add(this.btn_ChangeUserPassword);
			this.gb_User.Controls.Add(this.chb_IsInactive);
			this.gb_User.Controls.Add(this.chb_SSO);
			this.gb_User.Controls.Add(this.chb_UseGroupLicense);
			this.gb_User.Controls.Add(this.lbl_Language);
			this.gb_User.Controls.Add(this.cb_Languages);
			this.gb_User.Controls.Add(this.cb_UserGroups);
			this.gb_User.Controls.Add(this.lbl_Groups);
			this.gb_User.Controls.Add(this.lbl_Name);
			this.gb_User.Controls.Add(this.tb_UserName);
			this.gb_User.Controls.Add(this.btn_DeleteUser);
			this.gb_User.Controls.Add(this.btn_NewUser);
			this.gb_User.Controls.Add(this.cb_Users);
			this.gb_User.Controls.Add(this.lbl_Login);
			this.gb_User.Location = new System.Drawing.Point(8, 3);
			this.gb_User.Name = "gb_User";
			this.gb_User.Size = new System.Drawing.Size(340, 345);
			this.gb_User.TabIndex = 0;
			this.gb_User.TabStop = false;
			this.gb_User.Text = "User";
			// 
			// chb_IsWebUser
			// 
			this.chb_IsWebUser.AutoSize = true;
			this.chb_IsWebUser.Location = new System.Drawing.Point(12, 226);
			this.chb_IsWebUser.Name = "chb_IsWebUser";
			this.chb_IsWebUser.Size = new System.Drawing.Size(74, 17);
			this.chb_IsWebUser.TabIndex = 13;
			this.chb_IsWebUser.TabStop = false;
			this.chb_IsWebUser.Text = "Web User";
			this.chb_IsWebUser.TextID = 0;
			// 
			// btn_UserProfile
			// 
			this.btn_UserProfile.BackColor = System.Drawing.SystemColors.Control;
			this.btn_UserProfile.Location = new System.Drawing.Point(12, 308);
			this.btn_UserProfile.Name = "btn_UserProfile";
			this.btn_UserProfile.Size = new System.Drawing.Size(124, 24);
			this.btn_UserProfile.TabIndex = 17;
			this.btn_UserProfile.Text = "User profile";
			this.btn_UserProfile.TextID = 0;
			this.btn_UserProfile.TooltipText = "";
			this.btn_UserProfile.UseVisualStyleBackColor = false;
			this.btn_UserProfile.Click += new System.EventHandler(this.btn_UserProfile_Click);
			// 
			// chb_IsAPIUser
			// 
			this.chb_IsAPIUser.AutoSize = true;
			this.chb_IsAPIUser.Location = new System.Drawing.Point(12, 202);
			this.chb_IsAPIUser.Name = "chb_IsAPIUser";
			this.chb_IsAPIUser.Size = new System.Drawing.Size(68, 17);
			this.chb_IsAPIUser.TabIndex = 12;
			this.chb_IsAPIUser.TabStop = false;
			this.chb_IsAPIUser.Text = "API User";
			this.chb_IsAPIUser.TextID = 0;
			// 
			// cmb_CompanyLicense
			// 
			this.cmb_CompanyLicense.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmb_CompanyLicense.FormattingEnabled = true;
			this.cmb_CompanyLicense.IsLocalizableItems = true;
			this.cmb_CompanyLicense.Location = new System.Drawing.Point(174, 130);
			this.cmb_CompanyLicense.Name = "cmb_CompanyLicense";
			this.cmb_CompanyLicense.Size = new System.Drawing.Size(146, 21);
			this.cmb_CompanyLicense.TabIndex = 9;
			this.cmb_CompanyLicense.Visible = false;
			// 
			// chb_IsAutoAssign
			// 
			this.chb_IsAutoAssign.AutoSize = true;
			this.chb_IsAutoAssign.Location = new System.Drawing.Point(12, 250);
			this.chb_IsAutoAssign.Name = "chb_IsAutoAssign";
			this.chb_IsAutoAssign.Size = new System.Drawing.Size(184, 17);
			this.chb_IsAutoAssign.TabIndex = 14;
			this.chb_IsAutoAssign.TabStop = false;
			this.chb_IsAutoAssign.Text = "Auto-Assign Rights to new Clients";
			this.chb_IsAutoAssign.TextID = 0;
			// 
			// btn_ChangeUserPassword
			// 
			this.btn_ChangeUserPassword.BackColor = System.Drawing.SystemColors.Control;
			this.btn_ChangeUserPassword.Location = new System.Drawing.Point(12, 280);
			this.btn_ChangeUserPassword.Name = "btn_ChangeUserPassword";
			this.btn_ChangeUserPassword.Size = new System.Drawing.Size(124, 24);
			this.btn_ChangeUserPassword.TabIndex = 15;
			this.btn_ChangeUserPassword.Text = "Reset Password";
			this.btn_ChangeUserPassword.TextID = 0;
			this.btn_ChangeUserPassword.TooltipText = "";
			this.btn_ChangeUserPassword.UseVisualStyleBackColor = false;
			this.btn_ChangeUserPassword.Click += new System.EventHandler(this.btn_ChangeUserPassword_Click);
			// 
			// chb_IsInactive
			// 
			this.chb_IsInactive.AutoSize = true;
			this.chb_IsInactive.Location = new System.Drawing.Point(12, 178);
			this.chb_IsInactive.Name = "chb_IsInactive";
			this.chb_IsInactive.Size = new System.Drawing.Size(75, 17);
			this.chb_IsInactive.TabIndex = 11;
			this.chb_IsInactive.TabStop = false;
			this.chb_IsInactive.Text = "Is Inactive";
			this.chb_IsInactive.TextID = 0;
			// 
			// chb_SSO
			// 
			this.chb_SSO.AutoSize = true;
			this.chb_SSO.Location = new System.Drawing.Point(12, 154);
			this.chb_SSO.Name = "chb_SSO";
			this.chb_SSO.Size = new System.Drawing.Size(117, 17);
			this.chb_SSO.TabIndex = 10;
			this.chb_SSO.TabStop = false;
			this.chb_SSO.Text = "Single Sign on user";
			this.chb_SSO.TextID = 0;
			// 
			// chb_UseGroupLicense
			// 
			this.chb_UseGroupLicense.AutoSize = true;
			this.chb_UseGroupLicense.Location = new System.Drawing.Point(12, 130);
			this.chb_UseGroupLicense.Name = "chb_UseGroupLicense";
			this.chb_UseGroupLicense.Size = new System.Drawing.Size(117, 17);
			this.chb_UseGroupLicense.TabIndex = 8;
			this.chb_UseGroupLicense.TabStop = false;
			this.chb_UseGroupLicense.Text = "Use Group License";
			this.chb_UseGroupLicense.TextID = 0;
			this.chb_UseGroupLicense.CheckedChanged += new System.EventHandler(this.chb_UseUserLicense_CheckedChanged);
			// 
			// lbl_Language
			// 
			this.lbl_Language.AutoEllipsis = true;
			this.lbl_Language.Location = new System.Drawing.Point(8, 99);
			this.lbl_Language.Name = "lbl_Language";
			this.lbl_Language.Size = new System.Drawing.Size(117, 23);
			this.lbl_Language.TabIndex = 6;
			this.lbl_Language.Text = "Language";
			this.lbl_Language.TextID = 0;
			this.lbl_Language.TooltipText = "";
			// 
			// cb_Languages
			// 
			this.cb_Languages.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cb_Languages.IsLocalizableItems = true;
			this.cb_Languages.Location = new System.Drawing.Point(132, 98);
			this.cb_Languages.Name = "cb_Languages";
			this.cb_Languages.Size = new System.Drawing.Size(188, 21);
			this.cb_Languages.TabIndex = 7;
			this.cb_Languages.SelectedIndexChanged += new System.EventHandler(this.cb_Languages_SelectedIndexChanged);
			// 
			// cb_UserGroups
			// 
			this.cb_UserGroups.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cb_UserGroups.IsLocalizableItems = true;
			this.cb_UserGroups.Location = new System.Drawing.Point(132, 72);
			this.cb_UserGroups.Name = "cb_UserGroups";
			this.cb_UserGroups.Size = new System.Drawing.Size(188, 21);
			this.cb_UserGroups.TabIndex = 5;
			this.cb_UserGroups.SelectedIndexChanged += new System.EventHandler(this.cb_UserGroups_SelectedIndexChanged);
			// 
			// lbl_Groups
			// 
			this.lbl_Groups.AutoEllipsis = true;
			this.lbl_Groups.Location = new System.Drawing.Point(8, 72);
			this.lbl_Groups.Name = "lbl_Groups";
			this.lbl_Groups.Size = new System.Drawing.Size(117, 18);
			this.lbl_Groups.TabIndex = 4;
			this.lbl_Groups.Text = "Member of Group";
			this.lbl_Groups.TextID = 0;
			this.lbl_Groups.TooltipText = "";
			// 
			// lbl_Name
			// 
			this.lbl_Name.AutoEllipsis = true;
			this.lbl_Name.Location = new System.Drawing.Point(8, 46);
			this.lbl_Name.Name = "lbl_Name";
			this.lbl_Name.Size = new System.Drawing.Size(118, 18);
			this.lbl_Name.TabIndex = 2;
			this.lbl_Name.Text = "Name";
			this.lbl_Name.TextID = 0;
			this.lbl_Name.TooltipText = "";
			// 
			// tb_UserName
			// 
			this.tb_UserName.AllowPaste = true;
			this.tb_UserName.HideSelection = false;
			this.tb_UserName.Location = new System.Drawing.Point(132, 46);
			this.tb_UserName.MaxLength = 30;
			this.tb_UserName.Name = "tb_UserName";
			this.tb_UserName.Size = new System.Drawing.Size(188, 20);
			this.tb_UserName.TabIndex = 3;
			this.tb_UserName.TextChanged += new System.EventHandler(this.tb_UserName_TextChanged);
			// 
			// btn_DeleteUser
			// 
			this.btn_DeleteUser.BackColor = System.Drawing.SystemColors.Control;
			this.btn_DeleteUser.Enabled = false;
			this.btn_DeleteUser.Location = new System.Drawing.Point(196, 308);
			this.btn_DeleteUser.Name = "btn_DeleteUser";
			this.btn_DeleteUser.Size = new System.Drawing.Size(124, 24);
			this.btn_DeleteUser.TabIndex = 18;
			this.btn_DeleteUser.Text = "Delete";
			this.btn_DeleteUser.TextID = 0;
			this.btn_DeleteUser.TooltipText = "";
			this.btn_DeleteUser.UseVisualStyleBackColor = false;
			this.btn_DeleteUser.Click += new System.EventHandler(this.btn_DeleteUser_Click);
			// 
			// btn_NewUser
			// 
			this.btn_NewUser.BackColor = System.Drawing.SystemColors.Control;
			this.btn_NewUser.Location = new System.Drawing.Point(196, 280);
			this.btn_NewUser.Name = "btn_NewUser";
			this.btn_NewUser.Size = new System.Drawing.Size(124, 24);
			this.btn_NewUser.TabIndex = 16;
			this.btn_NewUser.Text = "New...";
			this.btn_NewUser.TextID = 0;
			this.btn_NewUser.TooltipText = "";
			this.btn_NewUser.UseVisualStyleBackColor = false;
			this.btn_NewUser.Click += new System.EventHandler(this.btn_NewUser_Click);
			// 
			// cb_Users
			// 
			this.cb_Users.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cb_Users.IsLocalizableItems = true;
			this.cb_Users.Location = new System.Drawing.Point(132, 20);
			this.cb_Users.Name = "cb_Users";
			this.cb_Users.Size = new System.Drawing.Size(188, 21);
			this.cb_Users.TabIndex = 1;
			this.cb_Users.SelectedIndexChanged += new System.EventHandler(this.cb_Users_SelectedIndexChanged);
			// 
			// lbl_Login
			// 
			this.lbl_Login.AutoEllipsis = true;
			this.lbl_Login.Location = new System.Drawing.Point(8, 20);
			this.lbl_Login.Name = "lbl_Login";
			this.lbl_Login.Size = new System.Drawing.Size(118, 18);
			this.lbl_Login.TabIndex = 0;
			this.lbl_Login.Text = "Login";
			this.lbl_Login.TextID = 0;
			this.lbl_Login.TooltipText = "";
			// 
			// tab_Groups
			// 
			this.tab_Groups.AccessArea = ((TzAccessArea) (-1));
			this.tab_Groups.BackColor = System.Drawing.Color.Transparent;
			this.tab_Groups.Controls.Add(this.gb_Description);
			this.tab_Groups.Controls.Add(this.gb_Group);
			this.tab_Groups.Location = new System.Drawing.Point(4, 24);
			this.tab_Groups.Name = "tab_Groups";
			this.tab_Groups.Size = new System.Drawing.Size(789, 563);
			this.tab_Groups.TabIndex = 1;
			this.tab_Groups.Text = "Groups";
			this.tab_Groups.TooltipText = "";
			// 
			// gb_Description
			// 
			this.gb_Description.Controls.Add(this.tb_Description);
			this.gb_Description.Location = new System.Drawing.Point(358, 8);
			this.gb_Description.Name = "gb_Description";
			this.gb_Description.Size = new System.Drawing.Size(423, 113);
			this.gb_Description.TabIndex = 1;
			this.gb_Description.TabStop = false;
			this.gb_Description.Text = "Description";
			// 
			// tb_Description
			// 
			this.tb_Description.AllowPaste = true;
			this.tb_Description.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.tb_Description.Location = new System.Drawing.Point(8, 16);
			this.tb_Description.Multiline = true;
			this.tb_Description.Name = "tb_Description";
			this.tb_Description.ReadOnly = true;
			this.tb_Description.Size = new System.Drawing.Size(409, 87);
			this.tb_Description.TabIndex = 0;
			this.tb_Description.TabStop = false;
			// 
			// gb_Group
			// 
			this.gb_Group.Controls.Add(this.btn_GroupRights);
			this.gb_Group.Controls.Add(this.btn_DeleteGroup);
			this.gb_Group.Controls.Add(this.btn_NewGroup);
			this.gb_Group.Controls.Add(this.cb_Groups);
			this.gb_Group.Controls.Add(this.lbl_GroupName);
			this.gb_Group.Location = new System.Drawing.Point(8, 8);
			this.gb_Group.Name = "gb_Group";
			this.gb_Group.Size = new System.Drawing.Size(340, 113);
			this.gb_Group.TabIndex = 0;
			this.gb_Group.TabStop = false;
			this.gb_Group.Text = "Group";
			// 
			// btn_GroupRights
			// 
			this.btn_GroupRights.BackColor = System.Drawing.SystemColors.Control;
			this.btn_GroupRights.Location = new System.Drawing.Point(8, 69);
			this.btn_GroupRights.Name = "btn_GroupRights";
			this.btn_GroupRights.Size = new System.Drawing.Size(127, 23);
			this.btn_GroupRights.TabIndex = 2;
			this.btn_GroupRights.Text = "Group Rights";
			this.btn_GroupRights.TextID = 0;
			this.btn_GroupRights.TooltipText = "";
			this.btn_GroupRights.UseVisualStyleBackColor = false;
			this.btn_GroupRights.Click += new System.EventHandler(this.btn_GroupRights_Click);
			// 
			// btn_DeleteGroup
			// 
			this.btn_DeleteGroup.BackColor = System.Drawing.SystemColors.Control;
			this.btn_DeleteGroup.Location = new System.Drawing.Point(236, 69);
			this.btn_DeleteGroup.Name = "btn_DeleteGroup";
			this.btn_DeleteGroup.Size = new System.Drawing.Size(88, 24);
			this.btn_DeleteGroup.TabIndex = 4;
			this.btn_DeleteGroup.Text = "Delete";
			this.btn_DeleteGroup.TextID = 0;
			this.btn_DeleteGroup.TooltipText = "";
			this.btn_DeleteGroup.UseVisualStyleBackColor = false;
			this.btn_DeleteGroup.Click += new System.EventHandler(this.btn_DeleteGroup_Click);
			// 
			// btn_NewGroup
			// 
			this.btn_NewGroup.BackColor = System.Drawing.SystemColors.Control;
			this.btn_NewGroup.Location = new System.Drawing.Point(141, 69);
			this.btn_NewGroup.Name = "btn_NewGroup";
			this.btn_NewGroup.Size = new System.Drawing.Size(88, 24);
			this.btn_NewGroup.TabIndex = 3;
			this.btn_NewGroup.Text = "New...";
			this.btn_NewGroup.TextID = 0;
			this.btn_NewGroup.TooltipText = "";
			this.btn_NewGroup.UseVisualStyleBackColor = false;
			this.btn_NewGroup.Click += new System.EventHandler(this.btn_NewGroup_Click);
			// 
			// cb_Groups
			// 
			this.cb_Groups.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cb_Groups.IsLocalizableItems = true;
			this.cb_Groups.Location = new System.Drawing.Point(141, 24);
			this.cb_Groups.Name = "cb_Groups";
			this.cb_Groups.Size = new System.Drawing.Size(183, 21);
			this.cb_Groups.TabIndex = 1;
			this.cb_Groups.SelectedIndexChanged += new System.EventHandler(this.cb_Groups_SelectedIndexChanged);
			// 
			// lbl_GroupName
			// 
			this.lbl_GroupName.AutoEllipsis = true;
			this.lbl_GroupName.Location = new System.Drawing.Point(8, 24);
			this.lbl_GroupName.Name = "lbl_GroupName";
			this.lbl_GroupName.Size = new System.Drawing.Size(127, 18);
			this.lbl_GroupName.TabIndex = 0;
			this.lbl_GroupName.Text = "Name";
			this.lbl_GroupName.TextID = 0;
			this.lbl_GroupName.TooltipText = "";
			// 
			// tab_License
			// 
			this.tab_License.AccessArea = TzAccessArea.Admin;
			this.tab_License.BackColor = System.Drawing.Color.Transparent;
			this.tab_License.Controls.Add(this.tb_licenseKey);
			this.tab_License.Controls.Add(this.lbl_licenseKey);
			this.tab_License.Controls.Add(this.btn_UpdateAllGroupLicenses);
			this.tab_License.Controls.Add(this.btn_NewCompanyLicense);
			this.tab_License.Controls.Add(this.grid_CompanyLicense);
			this.tab_License.Location = new System.Drawing.Point(4, 24);
			this.tab_License.Name = "tab_License";
			this.tab_License.Padding = new System.Windows.Forms.Padding(4);
			this.tab_License.Size = new System.Drawing.Size(789, 563);
			this.tab_License.TabIndex = 2;
			this.tab_License.Text = "Company Licenses";
			this.tab_License.TooltipText = "";
			this.tab_License.UseVisualStyleBackColor = true;
			// 
			// tb_licenseKey
			// 
			this.tb_licenseKey.AllowPaste = true;
			this.tb_licenseKey.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.tb_licenseKey.Location = new System.Drawing.Point(269, 535);
			this.tb_licenseKey.Name = "tb_licenseKey";
			this.tb_licenseKey.ReadOnly = true;
			this.tb_licenseKey.Size = new System.Drawing.Size(134, 20);
			this.tb_licenseKey.TabIndex = 7;
			this.tb_licenseKey.TabStop = false;
			// 
			// lbl_licenseKey
			// 
			this.lbl_licenseKey.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.lbl_licenseKey.AutoEllipsis = true;
			this.lbl_licenseKey.AutoSize = true;
			this.lbl_licenseKey.Location = new System.Drawing.Point(142, 538);
			this.lbl_licenseKey.Name = "lbl_licenseKey";
			this.lbl_licenseKey.Size = new System.Drawing.Size(87, 13);
			this.lbl_licenseKey.TabIndex = 6;
			this.lbl_licenseKey.Text = "Base license key";
			this.lbl_licenseKey.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.lbl_licenseKey.TextID = 0;
			this.lbl_licenseKey.TooltipText = "";
			// 
			// btn_UpdateAllGroupLicenses
			// 
			this.btn_UpdateAllGroupLicenses.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btn_UpdateAllGroupLicenses.BackColor = System.Drawing.SystemColors.Control;
			this.btn_UpdateAllGroupLicenses.Location = new System.Drawing.Point(559, 533);
			this.btn_UpdateAllGroupLicenses.Name = "btn_UpdateAllGroupLicenses";
			this.btn_UpdateAllGroupLicenses.Size = new System.Drawing.Size(206, 23);
			this.btn_UpdateAllGroupLicenses.TabIndex = 3;
			this.btn_UpdateAllGroupLicenses.Text = "Update all licenses";
			this.btn_UpdateAllGroupLicenses.TextID = 0;
			this.btn_UpdateAllGroupLicenses.TooltipText = "";
			this.btn_UpdateAllGroupLicenses.UseVisualStyleBackColor = false;
			this.btn_UpdateAllGroupLicenses.Click += new System.EventHandler(this.btn_UpdateAllGroupLicenses_Click);
			// 
			// btn_NewCompanyLicense
			// 
			this.btn_NewCompanyLicense.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btn_NewCompanyLicense.BackColor = System.Drawing.SystemColors.Control;
			this.btn_NewCompanyLicense.Location = new System.Drawing.Point(21, 532);
			this.btn_NewCompanyLicense.Name = "btn_NewCompanyLicense";
			this.btn_NewCompanyLicense.Size = new System.Drawing.Size(100, 24);
			this.btn_NewCompanyLicense.TabIndex = 2;
			this.btn_NewCompanyLicense.Text = "New License";
			this.btn_NewCompanyLicense.TextID = 0;
			this.btn_NewCompanyLicense.TooltipText = "";
			this.btn_NewCompanyLicense.UseVisualStyleBackColor = false;
			this.btn_NewCompanyLicense.Click += new System.EventHandler(this.btn_NewCompanyLicense_Click);
			// 
			// grid_CompanyLicense
			// 
			this.grid_CompanyLicense.ActivateFirstCellOnEnter = true;
			this.grid_CompanyLicense.AllowDelete = true;
			this.grid_CompanyLicense.AllowDrop = true;
			this.grid_CompanyLicense.AllowFiltering = false;
			this.grid_CompanyLicense.AllowMultiSelect = false;
			this.grid_CompanyLicense.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.grid_CompanyLicense.BackColor = System.Drawing.Color.White;
			this.grid_CompanyLicense.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.grid_CompanyLicense.CanAddNewRow = false;
			this.grid_CompanyLicense.CanSearch = false;
			this.grid_CompanyLicense.ColumnBackColor = System.Drawing.Color.LightGray;
			this.grid_CompanyLicense.ConfigActive = true;
			this.grid_CompanyLicense.ConfirmDelete = false;
			this.grid_CompanyLicense.CopyCellVisibleWhenCreateNewRow = false;
			this.grid_CompanyLicense.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
			this.grid_CompanyLicense.DoNotShowCaptionCreateNewRow = false;
			this.grid_CompanyLicense.FirstVisibleRowNumber = 0;
			this.grid_CompanyLicense.LineColor = System.Drawing.Color.LightGray;
			this.grid_CompanyLicense.Location = new System.Drawing.Point(4, 4);
			this.grid_CompanyLicense.Name = "grid_CompanyLicense";
			this.grid_CompanyLicense.ReadOnly = false;
			this.grid_CompanyLicense.RowsCount = 0;
			this.grid_CompanyLicense.RowsCountToSendRequest = 5;
			this.grid_CompanyLicense.ShowExportExcel = true;
			this.grid_CompanyLicense.Size = new System.Drawing.Size(781, 522);
			this.grid_CompanyLicense.Sortable = true;
			this.grid_CompanyLicense.TabIndex = 1;
			this.grid_CompanyLicense.UnFocusedSelectedColor = System.Drawing.Color.Gray;
			this.grid_CompanyLicense.VirtualSorting = false;
			// 
			// btn_OK
			// 
			this.btn_OK.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btn_OK.BackColor = System.Drawing.SystemColors.Control;
			this.btn_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btn_OK.Location = new System.Drawing.Point(564, 597);
			this.btn_OK.Name = "btn_OK";
			this.btn_OK.Size = new System.Drawing.Size(100, 24);
			this.btn_OK.TabIndex = 2;
			this.btn_OK.Text = "OK";
			this.btn_OK.TextID = 0;
			this.btn_OK.TooltipText = "";
			this.btn_OK.UseVisualStyleBackColor = false;
			this.btn_OK.Click += new System.EventHandler(this.btn_OK_Click);
			// 
			// btn_Cancel
			// 
			this.btn_Cancel.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btn_Cancel.BackColor = System.Drawing.SystemColors.Control;
			this.btn_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btn_Cancel.Location = new System.Drawing.Point(670, 597);
			this.btn_Cancel.Name = "btn_Cancel";
			this.btn_Cancel.Size = new System.Drawing.Size(100, 24);
			this.btn_Cancel.TabIndex = 3;
			this.btn_Cancel.Text = "Cancel";
			this.btn_Cancel.TextID = 0;
			this.btn_Cancel.TooltipText = "";
			this.btn_Cancel.UseVisualStyleBackColor = false;
			this.btn_Cancel.Click += new System.EventHandler(this.btn_Cancel_Click);
			// 
			// btn_Apply
			// 
			this.btn_Apply.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btn_Apply.BackColor = System.Drawing.SystemColors.Control;
			this.btn_Apply.Location = new System.Drawing.Point(24, 597);
			this.btn_Apply.Name = "btn_Apply";
			this.btn_Apply.Size = new System.Drawing.Size(100, 24);
			this.btn_Apply.TabIndex = 1;
			this.btn_Apply.Text = "Apply";
			this.btn_Apply.TextID = 0;
			this.btn_Apply.TooltipText = "";
			this.btn_Apply.UseVisualStyleBackColor = false;
			this.btn_Apply.Click += new System.EventHandler(this.btn_Apply_Click);
			// 
			// chb_ClientsAll
			// 
			this.chb_ClientsAll.AutoSize = true;
			this.chb_ClientsAll.Location = new System.Drawing.Point(7, 35);
			this.chb_ClientsAll.Name = "chb_ClientsAll";
			this.chb_ClientsAll.Size = new System.Drawing.Size(15, 14);
			this.chb_ClientsAll.TabIndex = 12;
			this.chb_ClientsAll.TabStop = false;
			this.chb_ClientsAll.TextID = 0;
			this.chb_ClientsAll.Visible = false;
			this.chb_ClientsAll.CheckedChanged += new System.EventHandler(this.chb_ClientsAll_CheckedChanged);
			// 
			// TzFormUsers
			// 
			this.AcceptButton = this.btn_OK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btn_Cancel;
			this.ClientSize = new System.Drawing.Size(797, 627);
			this.Controls.Add(this.btn_Apply);
			this.Controls.Add(this.btn_Cancel);
			this.Controls.Add(this.btn_OK);
			this.Controls.Add(this.tabs_Control);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(800, 640);
			this.Name = "TzFormUsers";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "User and Group Accounts";
			this.tabs_Control.ResumeLayout(false);
			this.tab_Users.ResumeLayout(false);
			this.gb_Sertificate.ResumeLayout(false);
			this.gb_Sertificate.PerformLayout();
			this.gb_Mobility.ResumeLayout(false);
			this.gb_Mobility.PerformLayout();
			this.gb_Clients.ResumeLayout(false);
			this.gb_Clients.PerformLayout();
			this.gb_User.ResumeLayout(false);
			this.gb_User.PerformLayout();
			this.tab_Groups.ResumeLayout(false);
			this.gb_Description.ResumeLayout(false);
			this.gb_Description.PerformLayout();
			this.gb_Group.ResumeLayout(false);
			this.tab_License.ResumeLayout(false);
			this.tab_License.PerformLayout();
			this.ResumeLayout(false);

		}

		#endregion
	}
}
