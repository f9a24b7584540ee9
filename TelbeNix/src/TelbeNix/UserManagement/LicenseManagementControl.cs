/*
 * A WinForms user control that shows company licenses from a server in a grid and lets the user
 * add, update, rename and delete them. RefreshData must run before any handler, because it stores
 * the manager that every later server query goes through. It reads the license list, and
 * FillCompanyLicenses rebuilds the grid, restores the selection by license name, shows the base
 * license key from the returned license XML and warns about duplicate license codes. SetLicense
 * serves the new, single-update and update-all paths: it asks the server for connection data, gets
 * a license document through a proxy manager by dialog or from the web, saves it back and
 * refreshes or adds the grid row. Delete and rename send their own commands and leave the grid
 * unchanged when the server does not report success.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Xml;

using PelvaTor;
using PelriDor;
using IxtaVik;

namespace TelbeNix.UserManagement
{
	public class LicenseManagementControl : UserControl
	{
		/// <summary>
		/// Set only by RefreshData and used by every handler and by SetLicense, so it is null until
		/// RefreshData has run.
		/// </summary>
		private TzBaseClientManager _manager;

		private System.ComponentModel.IContainer components;
		private PelriDor.TzButton btn_UpdateAllGroupLicenses;
		private PelriDor.TzGrid grid_CompanyLicense;
		private PelriDor.TzTextBox tb_licenseKey;
		private PelriDor.TzLabel lbl_licenseKey;
		private PelriDor.TzButton btn_NewCompanyLicense;
		private PelriDor.TzPanel panelTop;

		public LicenseManagementControl()
		{
			InitializeComponent();

			// The column keys added below ("license", "licenseCode" and so on) are the names
			// FillCompanyLicenses, SetLicense and the handlers use to index row cells, so renaming
			// one here breaks those lookups. ConfirmDelete set here overrides the false value from
			// InitializeComponent, which ran just before.
			this.grid_CompanyLicense.BeginUpdate();
			this.grid_CompanyLicense.AllowDelete = true;
			this.grid_CompanyLicense.ConfirmDelete = true;
			this.grid_CompanyLicense.BeforeRowsDeleted += new PelriDor.RowsBeforeEventHandler(this.grid_CompanyLicense_BeforeRowsDeleted);
			this.grid_CompanyLicense.MouseDoubleClicked += new System.EventHandler(this.grid_CompanyLicense_MouseDoubleClicked);

			TzColumn c = new TzColumn("license", "License");
			c.Width = 80;
			c.AllowResize = true;
			c.AllowEdit = false;
			c.CaptionID = 200143; // "License"

			this.grid_CompanyLicense.Columns.Add(c);

			c = new TzColumn("licenseCode", "License Code");
			c.Width = 80;
			c.AllowResize = true;
			c.AllowEdit = false;
			c.CaptionID = 200154; // "License Code"

			this.grid_CompanyLicense.Columns.Add(c);

			c = new TzColumn("companyName", "Company Name");
			c.Width = 120;
			c.AllowEdit = false;
			c.AllowResize = true;
			c.CaptionID = 200144; // "Company Name"

			this.grid_CompanyLicense.Columns.Add(c);

			c = new TzColumn("licensedUsers", "Licensed Users");
			c.Width = 80;
			c.AllowResize = true;
			c.AllowEdit = false;
			c.CaptionID = 200145; // "Licensed Users"

			this.grid_CompanyLicense.Columns.Add(c);

			// One integer editor instance is shared by the used and free license columns.
			TzGridNumberEdit editNumber = new TzGridNumberEdit();
			editNumber.InputType = TzInputType.Integer;

			c = new TzColumn("usedLicenses", "Used Licenses");
			c.Width = 80;
			c.AllowResize = true;
			c.AllowEdit = false;
			c.EditControl = editNumber;
			c.CaptionID = 200146; // "Used Licenses"

			this.grid_CompanyLicense.Columns.Add(c);

			c = new TzColumn("freeLicenses", "Free Licenses");
			c.Width = 80;
			c.AllowResize = true;
			c.AllowEdit = false;
			c.EditControl = editNumber; 
			c.CaptionID = 200147; // "Free Licenses"

			this.grid_CompanyLicense.Columns.Add(c);

			c = new TzColumn("date", "Date");
			c.Width = 70;
			c.AllowResize = true;
			c.AllowEdit = false;
			c.EditControl = new TzGridDatePicker();
			c.CaptionID = 200148; // "Date"

			this.grid_CompanyLicense.Columns.Add(c);

			this.grid_CompanyLicense.EndUpdate();

			this.btn_NewCompanyLicense.TextID = 200142; // New License
			this.btn_UpdateAllGroupLicenses.TextID = 200158; // "Update all licenses"

			this.lbl_licenseKey.TextID = 200162; // "Base license key"

			// Both context menu items are enabled only when the menu opens over a row, and both
			// act on the selected row.
			TzMenuItem mi = new TzMenuItem("Update License", new System.EventHandler(mi_UpdateLicense_Click));
			mi.TextID = 200149; // "Update License"
			this.grid_CompanyLicense.AddMenuItem(mi, TzContextMenuItemEnabled.OnRow);

			mi = new TzMenuItem("Rename License", new System.EventHandler(mi_RenameLicense_Click));
			mi.TextID = 200156; // "Rename License"
			this.grid_CompanyLicense.AddMenuItem(mi, TzContextMenuItemEnabled.OnRow);

		} // constructor


		/// <summary>
		/// Sends command 6507 and refills the grid only on Success; on any other result the grid
		/// keeps its previous rows and no message is shown.
		/// </summary>
		public void RefreshData(TzBaseClientManager manager)
		{
			_manager = manager;
			using (TzQuery cmd = new TzQuery(this, (TzCommand)6507))
			using (TzQuery qry = _manager.ProcessQuery(cmd))
			{
				if (qry.Result == TzCommandError.Success)
				{
					FillCompanyLicenses(qry);
				}

			}
		}


		/// <summary>
		/// Expects the result dataset to hold a "CompanyLicense" table and a "LicenseInfo" table
		/// with at least one row, since the key lookup reads Rows[0].
		/// </summary>
		private void FillCompanyLicenses(TzQuery readQuery)
		{
			DataTable table = readQuery.DS.Tables["CompanyLicense"];
			string selectedLicense = "";

			// The selected license name is remembered before Rows.Clear drops the selection; an
			// empty name means nothing is reselected.
			if (this.grid_CompanyLicense.SelectedRow != null)
			{
				TzRow selectedRow = this.grid_CompanyLicense.SelectedRow;
				selectedLicense = (string)selectedRow["license"].Value;
			}
			TzRow selectRow = null;

			this.grid_CompanyLicense.Rows.Clear();
			List<TzRow> grpList = new List<TzRow>();

			foreach (DataRow curRow in table.Rows)
			{
				TzCompanyLicenseInfo curLicense = new TzCompanyLicenseInfo();
				curLicense.Import(table, curRow);

				TzRow row = grid_CompanyLicense.NewRow();
				row["license"].Value = curLicense["licenseName"].StringTrimValue;
				row["licenseCode"].Value = curLicense["licenseCode"].StringTrimValue;
				row["companyName"].Value = curLicense["companyName"].StringTrimValue;
				row["licensedUsers"].Value = curLicense["usersCount"].IntValue;
				row["usedLicenses"].Value = curLicense["usedUsers"].IntValue;
				row["freeLicenses"].Value = curLicense["freeUsers"].IntValue;
				row["date"].Value = curLicense["expirationDate"].DateTimeValue;
				// A license whose expiration date is DateTime.MaxValue keeps its value but has the
				// date cell hidden, so such a license shows a blank date.
				if (curLicense["expirationDate"].DateTimeValue == DateTime.MaxValue)
				{
					row["date"].Visible = false;
				}

				// Handlers read the license name from this Tag object rather than from the cell,
				// and rename updates both.
				row.Tag = curLicense;

				if (!curLicense["isActive"].BooleanValue)
				{
					row["licenseCode"].ForeColor = Color.Red;
				}

				// If several rows share the remembered name, the last one read becomes the
				// selection.
				if (selectedLicense != "" && selectedLicense == curLicense["licenseName"].StringTrimValue)
				{
					selectRow = row;
				}

				grpList.Add(row);
			}

			this.grid_CompanyLicense.Rows.AddRange(grpList);
			if (selectRow != null)
			{
				this.grid_CompanyLicense.SelectedRow = selectRow;
			}

			// license key
			table = readQuery.DS.Tables["LicenseInfo"];
			// The license XML must parse, or LoadXml throws. When the key node is absent,
			// NodeValue returns an empty string, so the text box is cleared.
			string licenseXml = Convert.ToString(table.Rows[0]["licenseXML"]);
			XmlDocument licenseDocument = new XmlDocument();
			licenseDocument.LoadXml(licenseXml);
			tb_licenseKey.Text = NodeValue("/license/installation/licensekey", licenseDocument);

			CheckCompanyLicensesForDuplication();
		}


		/// <summary>
		/// Returns the InnerText of the first node matching the XPath, or an empty string when no
		/// node matches.
		/// </summary>
		private string NodeValue(string path, XmlDocument xml)
		{
			var value = string.Empty;
			var node = xml.SelectSingleNode(path);

			if (node != null)
				value = node.InnerText;

			return value;
		}


		/// <summary>
		/// The set is seeded with this installation's install code, so a company license carrying
		/// that code also counts as a duplicate. Matching ignores case: codes "AB1" and "ab1"
		/// trigger the warning on the second row. At most one warning is shown per call, after
		/// which the scan stops.
		/// </summary>
		private void CheckCompanyLicensesForDuplication()
		{
			HashSet<string> codes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			codes.Add(TzLicenseManager.LicenseInstance.InstallCode);

			foreach (TzRow curRow in this.grid_CompanyLicense.Rows)
			{
				string licenseCode = ((string)curRow["licenseCode"].Value).ToLower();
				if (codes.Contains(licenseCode))
				{
					MessageBox.Show(this, TzLocalization.CreateText(501431, "There are company licenses with same license code. Please remove duplication"), TzLocalization.CreateText(520040, "Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}
				codes.Add(licenseCode);
			}
		}


		/// <summary>
		/// isNew creates and appends a row; otherwise gridRow must be the row to overwrite.
		/// byDialog chooses the dialog over the web request. Returns a status text, or an empty
		/// string when the first query (6501) does not succeed.
		/// </summary>
		private string SetLicense(string licenseName, bool isNew, TzRow gridRow = null, bool byDialog = true)
		{
			string resultMessage = string.Empty;

			// The control's window handle is passed to the proxy manager along with the connection
			// data.
			int parentWindowHandle = this.Handle.ToInt32();
			using (TzQuery cmd = new TzQuery(this, (TzCommand)6501))
			{
				DataTable dataTable = cmd.DS.Tables.Add("LicenseInfo");
				dataTable.Columns.Add("companyName", typeof(string));
				DataRow dataRow = dataTable.NewRow();
				dataRow["companyName"] = licenseName;
				dataTable.Rows.Add(dataRow);

				using (TzQuery qry = _manager.ProcessQuery(cmd))
				{
					if (qry.Result == TzCommandError.Success)
					{
						// download license document
						dataTable = qry.DS.Tables["LicenseInfo"];
						dataRow = dataTable.Rows[0];
						string connectionString = Convert.ToString(dataRow["connectionString"]);
						string licenseFileName = Convert.ToString(dataRow["licenseXML"]);
						string licenseXml = string.Empty;

						// replace local license document with downloaded from web
						int getLicenseResult = 0;
						using (TzLicenseProxyManager licenseManager = new TzLicenseProxyManager())
						{
							getLicenseResult = byDialog ? licenseManager.getLicenseDataByDialog(parentWindowHandle, ref connectionString, ref licenseFileName, ref licenseXml) : licenseManager.getLicenseDataFromWeb(parentWindowHandle, ref connectionString, ref licenseFileName, ref licenseXml);
							// Results other than 0, 1 and 2 show the license error message.
							// Results 1 and 2 show none, but they still end in the "Error
							// updating" text below, because only 0 continues to the save.
							if (getLicenseResult != 0 && getLicenseResult != 1 && getLicenseResult != 2)
							{
								TzUtils.ShowLicenseErrorMessage(licenseManager, FindForm());
							}
						}

						// Command 6502 sends the obtained license XML with the license name, and
						// on Success the server returns the updated CompanyLicense row.
						if (getLicenseResult == 0)
						{
							// save license document to server
							using (TzQuery cmd2 = new TzQuery(this, (TzCommand)6502))
							{
								dataTable = cmd2.DS.Tables.Add("LicenseInfo");
								dataTable.Columns.Add("licenseXML", typeof(string));
								dataTable.Columns.Add("companyName", typeof(string));
								dataRow = dataTable.NewRow();
								dataRow["licenseXML"] = licenseXml;
								dataRow["companyName"] = licenseName;
								dataTable.Rows.Add(dataRow);

								using (TzQuery qry2 = _manager.ProcessQuery(cmd2))
								{
									if (qry2.Result == TzCommandError.Success)
									{
										// fetch updated license info and update license group grid
										dataTable = qry2.DS.Tables["CompanyLicense"];
										dataRow = dataTable.Rows[0];
										TzCompanyLicenseInfo newLicense = new TzCompanyLicenseInfo();
										newLicense.Import(dataTable, dataRow);

										// In update mode the existing row's cells and Tag are
										// overwritten in place; in new mode a fresh row is filled
										// and then appended.
										if (isNew)
											gridRow = grid_CompanyLicense.NewRow();
										gridRow["license"].Value = newLicense["licenseName"].StringTrimValue;
										gridRow["licenseCode"].Value = newLicense["licenseCode"].StringTrimValue;
										gridRow["companyName"].Value = newLicense["companyName"].StringTrimValue;
										gridRow["licensedUsers"].Value = newLicense["usersCount"].IntValue;
										gridRow["usedLicenses"].Value = newLicense["usedUsers"].IntValue;
										gridRow["freeLicenses"].Value = newLicense["freeUsers"].IntValue;
										gridRow["date"].Value = newLicense["date"].DateTimeValue;
										gridRow.Tag = newLicense;

										if (isNew)
											grid_CompanyLicense.Rows.Add(gridRow);

										resultMessage = TzLocalization.CreateText(200159, "License {0} updated succesfully", new object[] { licenseName });
										// Runs after every successful save, so during update-all
										// the duplicate warning can appear once per license.
										CheckCompanyLicensesForDuplication();
									}
									else
										resultMessage = TzLocalization.CreateText(200160, "Error saving license {0} info to server", new object[] { licenseName });
								}
							}
						}
						else
							resultMessage = TzLocalization.CreateText(200161, "Error updating license {0}", new object[] { licenseName });
					}
				}
			}

			return resultMessage;
		}


		#region Events
		/// <summary>
		/// Sends command 6508 with the license name from the selected row's Tag. The designer turns
		/// multi-select off, so the selection holds one row. Any result other than Success sets
		/// args.Cancel, and the grid keeps its rows.
		/// </summary>
		private void grid_CompanyLicense_BeforeRowsDeleted(PelriDor.GridRowsEventArgs args, TzRow[] rows)
		{
			using (TzQuery cmd = new TzQuery(this, (TzCommand)6508))
			{
				DataTable dataTable = cmd.DS.Tables.Add("LicenseInfo");
				dataTable.Columns.Add("companyName", typeof(string));

				foreach (TzRow row in grid_CompanyLicense.SelectedRows)
				{
					TzCompanyLicenseInfo license = grid_CompanyLicense.SelectedRow.Tag as TzCompanyLicenseInfo;

					dataTable.Rows.Add(new object[] { license["licenseName"].StringTrimValue });
				}

				using (TzQuery qry = _manager.ProcessQuery(cmd))
				{
					if (qry.Result != TzCommandError.Success)
					{
						args.Cancel = true;
					}
				}
			}
		}


		/// <summary>
		/// Opens the modal license info form for the selected license and does nothing when no row
		/// is selected.
		/// </summary>
		private void grid_CompanyLicense_MouseDoubleClicked(object sender, System.EventArgs e)
		{
			if (this.grid_CompanyLicense.SelectedRow == null)
				return;

			TzCompanyLicenseInfo company = grid_CompanyLicense.SelectedRow.Tag as TzCompanyLicenseInfo;
			using (TzFormLicenseInfo licenseInfoForm = new TzFormLicenseInfo(_manager, company["licenseName"].StringTrimValue))
			{
				licenseInfoForm.ShowDialog();
			}
		}


		/// <summary>
		/// Passes the lowercased names of all grid rows to the name dialog. Command 6502 is sent
		/// with the old and new names and no license XML. On Success only the Tag's licenseName and
		/// the "license" cell change; the grid is neither reloaded nor checked for duplicates.
		/// </summary>
		private void mi_RenameLicense_Click(object sender, System.EventArgs args)
		{
			if (grid_CompanyLicense.SelectedRow == null)
				return;

			TzCompanyLicenseInfo company = grid_CompanyLicense.SelectedRow.Tag as TzCompanyLicenseInfo;
			string licenseName = company["licenseName"].StringTrimValue;

			List<string> licenseNames = new List<string>();
			foreach (TzRow curRow in this.grid_CompanyLicense.Rows)
			{
				licenseNames.Add(((string)curRow["license"].Value).ToLower());
			}

			// show license name dialog
			using (TzFormCompanyLicenseName licenseNameDialog = new TzFormCompanyLicenseName(licenseNames, true))
			{
				if (licenseNameDialog.ShowDialog() == DialogResult.OK)
				{
					string newLicenseName = licenseNameDialog.LicenseName;

					using (TzQuery cmd = new TzQuery(this, (TzCommand)6502))
					{
						DataTable dataTable = cmd.DS.Tables.Add("LicenseInfo");
						dataTable.Columns.Add("companyName", typeof(string));
						dataTable.Columns.Add("newCompanyName", typeof(string));
						DataRow dataRow = dataTable.NewRow();
						dataRow["companyName"] = licenseName;
						dataRow["newCompanyName"] = newLicenseName;
						dataTable.Rows.Add(dataRow);

						// save license document to server
						using (TzQuery qry = _manager.ProcessQuery(cmd))
						{
							if (qry.Result == TzCommandError.Success)
							{
								grid_CompanyLicense.BeginUpdate();

								company["licenseName"].Value = newLicenseName;
								this.grid_CompanyLicense.SelectedRow["license"].Value = newLicenseName;

								grid_CompanyLicense.EndUpdate();
							}
						}
					}
				}
			}
		}


		/// <summary>
		/// Reuses the selected row so SetLicense overwrites it in dialog mode; the returned message
		/// is discarded.
		/// </summary>
		private void mi_UpdateLicense_Click(object sender, System.EventArgs args)
		{
			if (grid_CompanyLicense.SelectedRow == null)
				return;

			TzCompanyLicenseInfo company = grid_CompanyLicense.SelectedRow.Tag as TzCompanyLicenseInfo;

			var gridRow = grid_CompanyLicense.SelectedRow;
			SetLicense(company["licenseName"].StringTrimValue, false, gridRow);
		}


		/// <summary>
		/// Updates each row from the web without a dialog and collects one message per row. Rows
		/// whose first query fails add an empty line, so three rows always give three log lines.
		/// The messages are then written to a log file that opens in Notepad.
		/// </summary>
		private void btn_UpdateAllGroupLicenses_Click(object sender, EventArgs e)
		{
			if (grid_CompanyLicense.Rows.Count == 0)
				return;

			List<string> results = new List<string>();

			foreach (TzRow row in grid_CompanyLicense.Rows)
			{
				TzCompanyLicenseInfo company = row.Tag as TzCompanyLicenseInfo;
				results.Add(SetLicense(company["licenseName"].StringTrimValue, false, row, false));
			}

			TextWriter tw = null;

			// Create a writer and open the file:
			string logFileName = string.Format(@"{0}\{1}.log", TzTypesSettings.GetTempDirectory(), "log");

			// File errors are swallowed, and Notepad is started on the path even if nothing was
			// written.
			try
			{
				tw = File.CreateText(logFileName);

				// Write a line of text to the file:
				foreach (var result in results)
					tw.WriteLine(result);
			}
			catch
			{ }
			finally
			{
				if (tw != null)
				{ 
					// Close the stream:
					tw.Close();
				}
			}

			Process.Start("notepad.exe", logFileName);
		}


		/// <summary>
		/// Collects the lowercased existing names for the name dialog, then calls SetLicense in
		/// new, dialog mode with the name entered.
		/// </summary>
		private void btn_NewCompanyLicense_Click(object sender, System.EventArgs e)
		{
			List<string> licenseNames = new List<string>();
			foreach (TzRow curRow in this.grid_CompanyLicense.Rows)
			{
				licenseNames.Add(((string)curRow["license"].Value).ToLower());
			}

			// show license name dialog
			using (TzFormCompanyLicenseName licenseNameDialog = new TzFormCompanyLicenseName(licenseNames, false))
			{
				if (licenseNameDialog.ShowDialog() == DialogResult.OK)
				{
					string licenseName = licenseNameDialog.LicenseName;
					SetLicense(licenseName, true);
				}
			}

		}

		#endregion

		/// <summary>
		/// Disposes the designer container when disposing, then lets the base class release the
		/// control.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
				components.Dispose();
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// The grid is added before panelTop, so the Top-docked panel takes the upper 36 pixels
		/// first and the Fill-docked grid gets the rest. Swapping the Add calls would let the grid
		/// extend under the panel. Designer values such as ConfirmDelete and the Text properties
		/// are overridden in the constructor.
		/// </summary>
		private void InitializeComponent()
		{
			this.btn_UpdateAllGroupLicenses = new PelriDor.TzButton();
			this.grid_CompanyLicense = new PelriDor.TzGrid();
			this.tb_licenseKey = new PelriDor.TzTextBox();
			this.lbl_licenseKey = new PelriDor.TzLabel();
			this.btn_NewCompanyLicense = new PelriDor.TzButton();
			this.panelTop = new PelriDor.TzPanel();
			this.panelTop.SuspendLayout();
			this.SuspendLayout();
			// 
			// btn_UpdateAllGroupLicenses
			// 
			this.btn_UpdateAllGroupLicenses.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btn_UpdateAllGroupLicenses.BackColor = System.Drawing.SystemColors.Control;
			this.btn_UpdateAllGroupLicenses.Location = new System.Drawing.Point(535, 10);
			this.btn_UpdateAllGroupLicenses.Name = "btn_UpdateAllGroupLicenses";
			this.btn_UpdateAllGroupLicenses.Size = new System.Drawing.Size(206, 23);
			this.btn_UpdateAllGroupLicenses.TabIndex = 10;
			this.btn_UpdateAllGroupLicenses.Text = "Update all licenses";
			this.btn_UpdateAllGroupLicenses.TextID = 0;
			this.btn_UpdateAllGroupLicenses.TooltipText = "";
			this.btn_UpdateAllGroupLicenses.UseVisualStyleBackColor = false;
			this.btn_UpdateAllGroupLicenses.Click += new System.EventHandler(this.btn_UpdateAllGroupLicenses_Click);
			// 
			// grid_CompanyLicense
			// 
			this.grid_CompanyLicense.ActivateFirstCellOnEnter = true;
			this.grid_CompanyLicense.AllowDelete = true;
			this.grid_CompanyLicense.AllowDrop = true;
			this.grid_CompanyLicense.AllowFiltering = false;
			this.grid_CompanyLicense.AllowMultiSelect = false;
			this.grid_CompanyLicense.BackColor = System.Drawing.Color.White;
			this.grid_CompanyLicense.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.grid_CompanyLicense.CanAddNewRow = false;
			this.grid_CompanyLicense.CanSearch = false;
			this.grid_CompanyLicense.ColumnBackColor = System.Drawing.Color.LightGray;
			this.grid_CompanyLicense.ConfigActive = true;
			this.grid_CompanyLicense.ConfirmDelete = false;
			this.grid_CompanyLicense.CopyCellVisibleWhenCreateNewRow = false;
			this.grid_CompanyLicense.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
			this.grid_CompanyLicense.Dock = System.Windows.Forms.DockStyle.Fill;
			this.grid_CompanyLicense.DoNotShowCaptionCreateNewRow = false;
			this.grid_CompanyLicense.FirstVisibleRowNumber = 0;
			this.grid_CompanyLicense.LineColor = System.Drawing.Color.LightGray;
			this.grid_CompanyLicense.Location = new System.Drawing.Point(0, 36);
			this.grid_CompanyLicense.Name = "grid_CompanyLicense";
			this.grid_CompanyLicense.ReadOnly = false;
			this.grid_CompanyLicense.RowsCount = 0;
			this.grid_CompanyLicense.RowsCountToSendRequest = 5;
			this.grid_CompanyLicense.ShowExportExcel = true;
			this.grid_CompanyLicense.Size = new System.Drawing.Size(744, 395);
			this.grid_CompanyLicense.Sortable = true;
			this.grid_CompanyLicense.TabIndex = 1;
			this.grid_CompanyLicense.UnFocusedSelectedColor = System.Drawing.Color.Gray;
			this.grid_CompanyLicense.VirtualSorting = false;
			// 
			// tb_licenseKey
			// 
			this.tb_licenseKey.AllowPaste = true;
			this.tb_licenseKey.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.tb_licenseKey.Location = new System.Drawing.Point(251, 13);
			this.tb_licenseKey.Name = "tb_licenseKey";
			this.tb_licenseKey.ReadOnly = true;
			this.tb_licenseKey.Size = new System.Drawing.Size(134, 20);
			this.tb_licenseKey.TabIndex = 12;
			this.tb_licenseKey.TabStop = false;
			// 
			// lbl_licenseKey
			// 
			this.lbl_licenseKey.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.lbl_licenseKey.AutoEllipsis = true;
			this.lbl_licenseKey.AutoSize = true;
			this.lbl_licenseKey.Location = new System.Drawing.Point(124, 16);
			this.lbl_licenseKey.Name = "lbl_licenseKey";
			this.lbl_licenseKey.Size = new System.Drawing.Size(87, 13);
			this.lbl_licenseKey.TabIndex = 11;
			this.lbl_licenseKey.Text = "Base license key";
			this.lbl_licenseKey.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.lbl_licenseKey.TextID = 0;
			this.lbl_licenseKey.TooltipText = "";
			// 
			// btn_NewCompanyLicense
			// 
			this.btn_NewCompanyLicense.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btn_NewCompanyLicense.BackColor = System.Drawing.SystemColors.Control;
			this.btn_NewCompanyLicense.Location = new System.Drawing.Point(3, 10);
			this.btn_NewCompanyLicense.Name = "btn_NewCompanyLicense";
			this.btn_NewCompanyLicense.Size = new System.Drawing.Size(100, 24);
			this.btn_NewCompanyLicense.TabIndex = 9;
			this.btn_NewCompanyLicense.Text = "New License";
			this.btn_NewCompanyLicense.TextID = 0;
			this.btn_NewCompanyLicense.TooltipText = "";
			this.btn_NewCompanyLicense.UseVisualStyleBackColor = false;
			this.btn_NewCompanyLicense.Click += new System.EventHandler(this.btn_NewCompanyLicense_Click);
			// 
			// panelTop
			// 
			this.panelTop.Controls.Add(this.btn_UpdateAllGroupLicenses);
			this.panelTop.Controls.Add(this.tb_licenseKey);
			this.panelTop.Controls.Add(this.lbl_licenseKey);
			this.panelTop.Controls.Add(this.btn_NewCompanyLicense);
			this.panelTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelTop.Location = new System.Drawing.Point(0, 0);
			this.panelTop.Name = "panelTop";
			this.panelTop.Size = new System.Drawing.Size(744, 36);
			this.panelTop.TabIndex = 13;
			// 
			// LicenseManagementControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.grid_CompanyLicense);
			this.Controls.Add(this.panelTop);
			this.Name = "LicenseManagementControl";
			this.Size = new System.Drawing.Size(744, 431);
			this.panelTop.ResumeLayout(false);
			this.panelTop.PerformLayout();
			this.ResumeLayout(false);

        }
        #endregion
    }
}
