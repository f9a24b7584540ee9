/*
 * Runs a dialog that edits a settings control's mandatory field mappings and its custom field
 * values and filters. Init first copies each mandatory field's current property into NewValue,
 * then builds one row per field: a combo box, plus a text box where the field has a value
 * property. It also fills the grid from ListFields. Every combo change or grid edit rebuilds all
 * combo lists and row locks through GetListFreeToUse and UpdateEnablesRow, so a field is used by
 * at most one mapping. Grid edits change FieldValues as they happen, while mandatory selections
 * reach the settings control only in btn_OK_Click.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using IxtaVik;
using PelriDor;
using System.Text.RegularExpressions;

namespace TelbeNix
{
	public class FormBaseListCustomSettings : TzForm
	{
		#region variables
		/// <summary>
		/// Source of the field lists and the target of every write: FieldValues from grid edits,
		/// and mandatory properties on OK.
		/// </summary>
		private BaseListCustomSettingsControl _settingsControl;
		/// <summary>
		/// Combo boxes in row order, kept so UpdateEnabledFields can rebuild each one's item list
		/// after any selection or edit.
		/// </summary>
		private List<TzComboBox> list_mandatoryComboBox = new List<TzComboBox>();
		/// <summary>
		/// Shows an error icon beside each mandatory combo that has no selection.
		/// </summary>
		private ErrorProvider errorProvider = new ErrorProvider();
		#endregion

		#region components
		private System.ComponentModel.IContainer components = null;
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private Panel panelBottom;
		private TzButton btn_OK;
		private TzButton btn_Cancel;
		private TzGroupBox gb_Top;
		private TableLayoutPanel tableLayoutPanel;
		private TzGroupBox gb_Grid;
		private TzGrid gridFields;
		#endregion

		#region init
		/// <summary>
		/// OK starts disabled; Init turns it on only when every mandatory field already has a
		/// value.
		/// </summary>
		public FormBaseListCustomSettings()
		{
			InitializeComponent();
			btn_OK.Enabled = false;
		}

		public FormBaseListCustomSettings(BaseListCustomSettingsControl settingsControl) : this()
		{
			Init(settingsControl);
		}

		private void Init(BaseListCustomSettingsControl settingsControl)
		{
			// Replaces the designer's two percent columns with four: caption, combo box, "Field
			// Value" label and text box.
			tableLayoutPanel.ColumnCount = 4;
			tableLayoutPanel.ColumnStyles.Clear();
			tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize, 25));
			tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize, 25));
			tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize, 25));
			tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize, 25));
			tableLayoutPanel.Dock = DockStyle.Fill;

			_settingsControl = settingsControl;
			if (_settingsControl != null)
			{
				#region mandatory fields
				tableLayoutPanel.RowCount = _settingsControl.MandatoryFields.Count;

				// Loads all NewValues before any combo is built, because GetListFreeToUse reads
				// every field's NewValue to hide fields already taken by the other rows.
				for (int i = 0; i < _settingsControl.MandatoryFields.Count; i++)
				{
					BaseListMandatoryField field = _settingsControl.MandatoryFields[i];
					string fieldValue = _settingsControl.GetPropertyValue(field.Property);
					field.NewValue = fieldValue;
					if (field.PropertyValueProperty != null)
					{
						field.PropertyValueNewValue = _settingsControl.GetPropertyValue(field.PropertyValueProperty);
					}
				}

				for (int i = 0; i < _settingsControl.MandatoryFields.Count; i++)
				{
					BaseListMandatoryField field = _settingsControl.MandatoryFields[i];
					// labels
					tableLayoutPanel.Controls.Add(new TzLabel() { Text = field.Caption, Anchor = AnchorStyles.Left }, 0, i);

					// ComboBox
					TzComboBox cmb = new TzComboBox();
					cmb.DropDownStyle = ComboBoxStyle.DropDownList;
					cmb.DisplayMember = "FieldName";
					cmb.Anchor = AnchorStyles.Left;
					cmb.Tag = field;
					// Passing the field's own value as the exception keeps its current choice in
					// its own list. If that value is empty or not offered, nothing is selected and
					// CheckCmbForError marks the combo.
					foreach (FieldValue fieldValue in GetListFreeToUse(field.NewValue))
					{
						cmb.Items.Add(fieldValue);
						if (fieldValue.FieldID == field.NewValue)
						{
							cmb.SelectedItem = fieldValue;
						}
					}

					if (field.PropertyValueProperty != null)
					{
						string propertyValue = _settingsControl.GetPropertyValue(field.PropertyValueProperty);
						if (String.IsNullOrWhiteSpace(propertyValue))
						{
							propertyValue = field.PropertyValueDefaultValue;
						}
						
						TzTextBox tb = new TzTextBox() { Anchor = AnchorStyles.Left, Tag = field };
						// The handler is attached before Text is set, so the loaded or default
						// text is copied into PropertyValueNewValue straight away.
						tb.TextChanged += tb_TextChanged;
						tb.Text = propertyValue;
						tableLayoutPanel.Controls.Add(tb, 3, i);

						tableLayoutPanel.Controls.Add(new TzLabel() { Text = TzLocalization.CreateText(312081, "Field Value"), Anchor = AnchorStyles.Left, AutoSize = true }, 2, i);
					}

					// The selection handler is attached only after the items and selection are
					// set, so filling the combo does not trigger UpdateEnabledFields.
					CheckCmbForError(cmb);
					cmb.SelectedIndexChanged += cmb_SelectedIndexChanged;
					tableLayoutPanel.Controls.Add(cmb, 1, i);

					list_mandatoryComboBox.Add(cmb);
				}
				#endregion
				#region custom fields
				gridFields.AfterRowEdited += new RowAfterEditedEventHandler(gridFields_AfterRowEdited);

				TzColumn column;
				column = new TzColumn("field", "Field");
				column.AllowEdit = false;
				column.CaptionID = 307009;
				column.Width = 160;
				gridFields.Columns.Add(column);

				column = new TzColumn("value", "Value");
				column.CaptionID = 307010;
				column.Width = 220;
				gridFields.Columns.Add(column);

				column = new TzColumn("filter", "Filter");
				column.CaptionID = 307067;
				column.Width = 220;
				gridFields.Columns.Add(column);

				column = new TzColumn("aliases", "...");
				TzGridButton gridButton = new TzGridButton();
				gridButton.Text = "...";
				column.EditControl = gridButton;
				column.Width = 20;
				gridFields.Columns.Add(column);
				gridButton.Click += btn_Click;
				// Custom fields
				foreach (FieldValue field in _settingsControl.ListFields)
				{
					if (field.ReadOnly)
						continue;
					TzRow row = gridFields.NewRow();
					row["field"].Value = field.FieldName;
					// SingleOrDefault gives null when the field has no FieldValues entry and
					// throws if two entries share the FieldName.
					string fieldValue = _settingsControl.FieldValues.Where(fv => fv.FieldName == field.FieldID).Select(fv => fv.Value).SingleOrDefault();
					string fieldFilterValue = _settingsControl.FieldValues.Where(fv => fv.FieldName == field.FieldID).Select(fv => fv.StaticFilter).SingleOrDefault();

					bool hasStaticValue = !String.IsNullOrEmpty(fieldValue);
					bool hasStaticFilter = !String.IsNullOrEmpty(fieldFilterValue);

					// A field chosen in any mandatory combo cannot get a static value or filter in
					// the grid.
					bool allowEditing = !List_mandatoryFieldsID.Contains(field.FieldID);
					
					row["value"].Editable = allowEditing;
					// A static value locks the filter; further down, a filter locks the value, so
					// a row holds one or the other. For example, value "[Name]" leaves filter
					// read-only.
					row["filter"].Editable = allowEditing && !hasStaticValue;

					if (allowEditing && hasStaticValue)
					{
						row["value"].Value = fieldValue;
						row["value"].ForeColor = GetTextColor(row["value"]);
					}
					else if (!allowEditing)
					{
						row["field"].ForeColor = Color.DarkGray;
						row["aliases"].Visible = false;
					}
					else if (!hasStaticValue)
					{
						row["filter"].Value = fieldFilterValue;
						row["value"].Editable = !hasStaticFilter;
					}
					row.Tag = field;
					gridFields.Rows.Add(row);
				}
				#endregion
			}

			CheckIsSaveEnabled();
		}
		#endregion

		#region Localization
		protected override void Localization()
		{
			base.Localization();

			this.TextID = 312037;
			gb_Top.TextID = 312038;
			gb_Grid.TextID = 312039;
			btn_OK.TextID = 520000;
			btn_Cancel.TextID = 520001;
		}
		#endregion

		#region helpers
		/// <summary>
		/// Returns false at the first mandatory field whose NewValue is null or empty, and true
		/// when there are none.
		/// </summary>
		private bool IsAllMandatoryFieldsSet
		{
			get
			{
				bool allSet = true;

				foreach (BaseListMandatoryField field in _settingsControl.MandatoryFields)
				{
					if (String.IsNullOrEmpty(field.NewValue))
					{
						return false;
					}
				}
				return allSet;
			}
		}

		/// <summary>
		/// Called after Init and after each combo change; it is the only gate on the OK button.
		/// </summary>
		private void CheckIsSaveEnabled()
		{
			btn_OK.Enabled = IsAllMandatoryFieldsSet;
		}

		private void CheckCmbForError(ComboBox cmb)
		{
			if (cmb.SelectedItem == null)
			{
				errorProvider.SetError(cmb, TzLocalization.CreateText(312083, "Set value for mandatory field"));
			}
			else
			{
				errorProvider.SetError(cmb, String.Empty);
			}
		}

		/// <summary>
		/// Built fresh on each read from the current NewValues. Unset fields add empty strings.
		/// </summary>
		private List<string> List_mandatoryFieldsID
		{
			get
			{
				List<string> result = new List<string>();
				foreach (BaseListMandatoryField field in _settingsControl.MandatoryFields)
				{
					result.Add(field.NewValue);
				}
				return result;
			}
		}

		/// <summary>
		/// Names of the fields that currently have an entry in FieldValues, that is, a custom value
		/// or filter.
		/// </summary>
		private List<string> List_FieldsID
		{
			get
			{
				List<string> result = new List<string>();
				foreach (FieldValue field in _settingsControl.FieldValues)
				{
					result.Add(field.FieldName);
				}
				return result;
			}
		}

		/// <summary>
		/// Each combo is refilled with its own selection as the exception. Its handler is detached
		/// during the refill, because clearing and reselecting would otherwise call back into this
		/// method.
		/// </summary>
		private void UpdateEnabledFields()
		{
			foreach (TzComboBox cmb in list_mandatoryComboBox)
			{
				string idValue = String.Empty;
				if (cmb.SelectedIndex != -1)
				{
					idValue = (cmb.SelectedItem as FieldValue).FieldID;
				}
				List<FieldValue> list = GetListFreeToUse(idValue);
				cmb.SelectedIndexChanged -= cmb_SelectedIndexChanged;
				cmb.Items.Clear();
				foreach (FieldValue field in list)
				{
					cmb.Items.Add(field);
					if (field.FieldID == idValue)
					{
						cmb.SelectedItem = field;
					}
				}
				cmb.SelectedIndexChanged += cmb_SelectedIndexChanged;
			}

			// After the combos, every grid row is re-locked against the new mandatory choices.
			gridFields.BeginUpdate();
			foreach (TzRow row in gridFields.Rows)
			{
				UpdateEnablesRow(row);
			}
			gridFields.EndUpdate();
		}

		/// <summary>
		/// Resets all four cells, then applies the value/filter lock. A value that is only
		/// whitespace counts as empty here.
		/// </summary>
		private void UpdateEnablesRow(TzRow row)
		{
			FieldValue field = (FieldValue)row.Tag;

			bool isMandatory = List_mandatoryFieldsID.Contains(field.FieldID);

			row["field"].ForeColor = isMandatory ? Color.DarkGray : Color.Black;
			row["aliases"].Visible = !isMandatory;
			row["value"].Editable = !isMandatory;
			row["filter"].Editable = !isMandatory;
			if (!isMandatory)
			{
				string fieldValue = _settingsControl.FieldValues.Where(fv => fv.FieldName == field.FieldID).Select(fv => fv.Value).SingleOrDefault();
				string fieldFilterValue = _settingsControl.FieldValues.Where(fv => fv.FieldName == field.FieldID).Select(fv => fv.StaticFilter).SingleOrDefault();

				if (!String.IsNullOrWhiteSpace(fieldValue))
				{
					row["filter"].Editable = false;
				}
				else if (!String.IsNullOrWhiteSpace(fieldFilterValue))
				{
					row["value"].Editable = false;
				}
			}
		}

		/// <summary>
		/// Removes fields used by a mandatory combo or present in FieldValues, plus read-only
		/// fields, except the one equal to valueException. For example, with ListFields A, B, C, D,
		/// NewValues [A, C], D in FieldValues and exception "A", the result is [A, B], sorted by
		/// FieldValue's own ordering.
		/// </summary>
		private List<FieldValue> GetListFreeToUse(string valueException)
		{
			List<FieldValue> list = new List<FieldValue>(_settingsControl.ListFields.ToArray());
			List<string> fieldsID = List_mandatoryFieldsID;
			List<string> customFieldsID = List_FieldsID;
			for (int i = 0; i < list.Count; i++)
			{
				FieldValue field = list[i];
				bool isInMandatoryList = fieldsID.IndexOf(field.FieldID) != -1 && field.FieldID != valueException;
				bool isInCustomList = (!isInMandatoryList) && customFieldsID.IndexOf(field.FieldID) != -1 && field.FieldID != valueException;
				if (isInMandatoryList || isInCustomList || field.ReadOnly)
				{
					list.RemoveAt(i);
					// Stepping back keeps the loop on the item that moved into slot i after
					// removal.
					i--;
				}
			}

			list.Sort();

			return list;
		}

		/// <summary>
		/// Reads both trimmed cells and finds the first FieldValues entry for the row's field. A
		/// non-empty value updates that entry or adds a new one, a non-empty filter is then stored
		/// on the same entry, and both cells empty removes the entry.
		/// </summary>
		private void UpdateField(TzRow row)
		{
			FieldValue field = (FieldValue)row.Tag;
			string staticValue = (row["value"].Value == null) ? String.Empty : row["value"].StringTrimValue;

			string staticFilter = (row["filter"].Value == null) ? String.Empty : row["filter"].StringTrimValue;
			FieldValue result = null;
			foreach (FieldValue field2 in _settingsControl.FieldValues)
			{
				if (field2.FieldName == field.FieldID)
				{
					result = field2;
					break;
				}
			}

			if (staticValue != String.Empty && result != null)
			{
				result.Value = staticValue;
			}
			else if (staticValue != String.Empty && result == null)
			{
				// Assigning result here lets the filter step below store the filter on this new
				// entry instead of adding a second one.
				result = new FieldValue(field.FieldID, staticValue, null);
				_settingsControl.FieldValues.Add(result);
			}
			else if (staticValue == String.Empty && staticFilter == String.Empty && result != null)
			{
				_settingsControl.FieldValues.Remove(result);
			}

			if (staticFilter != String.Empty && result != null)
			{
				result.StaticFilter = staticFilter;
			}
			else if (staticFilter != String.Empty && result == null)
			{
				_settingsControl.FieldValues.Add(new FieldValue() {FieldName = field.FieldID, StaticFilter = staticFilter});
			}
			else if (staticFilter == String.Empty && staticValue == String.Empty && result != null)
			{
				_settingsControl.FieldValues.Remove(result);
			}

			// Removing or adding an entry changes which fields the mandatory combos may offer.
			UpdateEnabledFields();
		}
		#endregion

		#region event handlers
		private void cmb_SelectedIndexChanged(object sender, EventArgs e)
		{
			// An empty id means no selection, which IsAllMandatoryFieldsSet treats as unset.
			TzComboBox cmb = sender as TzComboBox;
			string idValue = String.Empty;
			if (cmb.SelectedIndex != -1)
			{
				idValue = (cmb.SelectedItem as FieldValue).FieldID;
			}
			(cmb.Tag as BaseListMandatoryField).NewValue = idValue;
			// NewValue is stored before the rebuild so the other combos immediately drop or regain
			// this field.
			UpdateEnabledFields();
			CheckCmbForError(cmb);
			CheckIsSaveEnabled();
		}

		private void tb_TextChanged(object sender, EventArgs e)
		{
			// A disabled text box stores an empty string, so btn_OK_Click writes empty rather than
			// the visible text.
			TzTextBox tb = sender as TzTextBox;
			(tb.Tag as BaseListMandatoryField).PropertyValueNewValue = tb.Enabled ? tb.Text : String.Empty;
		}

		private void tb_EnabledChanged(object sender, EventArgs e)
		{
			TzTextBox tb = sender as TzTextBox;
			(tb.Tag as BaseListMandatoryField).PropertyValueNewValue = tb.Enabled ? tb.Text : String.Empty;
		}

		private void chb_CheckedChanged(object sender, EventArgs e)
		{
			// The check box's Tag is expected to be the text box it enables or disables.
			TzCheckBox chb = sender as TzCheckBox;
			(chb.Tag as TzTextBox).Enabled = chb.Checked;
		}

		private void gridFields_AfterRowEdited(TzRow row, string columnName)
		{
			// Only the value column can contain bracketed aliases, so only it is recolored.
			if (columnName == "value")
			{
				row[columnName].ForeColor = GetTextColor(row[columnName]);
			}
			
			UpdateField(row);
			UpdateEnablesRow(row);
		}

		/// <summary>
		/// Matches each "[...]" token and looks it up case-insensitively against the public
		/// aliases' LocName and Aliases. For example, "[Total] x" is red unless some alias is named
		/// "total". Text with no brackets keeps the normal color. SingleOrDefault throws if two
		/// aliases match the same token.
		/// </summary>
		private Color GetTextColor(TzCell cell)
		{
			List<TzDSStringAlias> aliases = _settingsControl.StringBuilder.GetPublicAliases();

			Regex regex = new Regex(@"\[(?<alias>[^\[]+)\]");
			MatchCollection matches = regex.Matches(cell.StringTrimValue);
			foreach (Match match in matches)
			{
				if (match.Groups["alias"].Value != null)
				{
					string matchAlias = match.Groups["alias"].Value.ToLower();
					if (aliases.Where(a => a.LocName.ToLower() == matchAlias || a.Aliases.Where(aa => aa.ToLower() == matchAlias).Count() > 0).SingleOrDefault() == null)
					{
						return Color.Red;
					}
				}
			}

			return SystemColors.ControlText;
		}

		private void btn_Click(object sender, EventArgs e)
		{
			// Does nothing when no row is selected or the value is locked, that is, a mandatory
			// field or a row with a filter.
			if (gridFields.SelectedRow == null || !gridFields.SelectedRow["value"].Editable)
				return;

			using (TzFormButtonEdit form = new TzFormButtonEdit(_settingsControl.StringBuilder))
			{
				if (form.ShowDialog() == DialogResult.OK)
				{
					TzDSStringAlias alias = form.SelectedAlias;
					string selectedAlias = "";
					// Prefers the localized name and falls back to the first alias. When both are
					// empty, the value is only re-trimmed.
					if (alias.LocName != String.Empty)
					{
						selectedAlias = "[" + alias.LocName + "]";
					}
					else if (alias.Aliases.Length > 0)
					{
						selectedAlias = "[" + alias.Aliases.GetValue(0) + "]";
					}

					// Appends the chosen alias to the trimmed current value, then stores it
					// through UpdateField.
					gridFields.SelectedRow["value"].Value = gridFields.SelectedRow["value"].StringTrimValue + selectedAlias;

					UpdateField(gridFields.SelectedRow);
				}
			}
		}

		private void btn_Cancel_Click(object sender, EventArgs e)
		{
			this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		}

		private void btn_OK_Click(object sender, EventArgs e)
		{
			// Mandatory fields
			foreach (BaseListMandatoryField field in _settingsControl.MandatoryFields)
			{
				// Mandatory selections are written back only here; Cancel leaves these properties
				// untouched.
				_settingsControl.SetPropertyValue(field.Property, field.NewValue);
				if (field.PropertyValueProperty != null)
				{
					_settingsControl.SetPropertyValue(field.PropertyValueProperty, field.PropertyValueNewValue);
				}
			}

			this.DialogResult = System.Windows.Forms.DialogResult.OK;
		}
		#endregion

		#region initialize
		/// <summary>
		/// Designer layout: the top group auto-sizes to the mandatory rows, the buttons dock to the
		/// bottom, and the grid fills what remains. Texts set here are replaced through the TextIDs
		/// in Localization.
		/// </summary>
		private void InitializeComponent()
		{
			this.panelBottom = new System.Windows.Forms.Panel();
			this.btn_OK = new PelriDor.TzButton();
			this.btn_Cancel = new PelriDor.TzButton();
			this.gb_Top = new PelriDor.TzGroupBox();
			this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this.gb_Grid = new PelriDor.TzGroupBox();
			this.gridFields = new PelriDor.TzGrid();
			this.panelBottom.SuspendLayout();
			this.gb_Top.SuspendLayout();
			this.gb_Grid.SuspendLayout();
			this.SuspendLayout();
			// 
			// panelBottom
			// 
			this.panelBottom.Controls.Add(this.btn_OK);
			this.panelBottom.Controls.Add(this.btn_Cancel);
			this.panelBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panelBottom.Location = new System.Drawing.Point(0, 231);
			this.panelBottom.Name = "panelBottom";
			this.panelBottom.Size = new System.Drawing.Size(623, 41);
			this.panelBottom.TabIndex = 1;
			// 
			// btn_OK
			// 
			this.btn_OK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btn_OK.BackColor = System.Drawing.SystemColors.Control;
			this.btn_OK.Location = new System.Drawing.Point(437, 6);
			this.btn_OK.Name = "btn_OK";
			this.btn_OK.Size = new System.Drawing.Size(75, 23);
			this.btn_OK.TabIndex = 1;
			this.btn_OK.Text = "OK";
			this.btn_OK.TextID = 0;
			this.btn_OK.TooltipText = "";
			this.btn_OK.UseVisualStyleBackColor = false;
			this.btn_OK.Click += new System.EventHandler(this.btn_OK_Click);
			// 
			// btn_Cancel
			// 
			this.btn_Cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btn_Cancel.BackColor = System.Drawing.SystemColors.Control;
			this.btn_Cancel.Location = new System.Drawing.Point(530, 6);
			this.btn_Cancel.Name = "btn_Cancel";
			this.btn_Cancel.Size = new System.Drawing.Size(75, 23);
			this.btn_Cancel.TabIndex = 0;
			this.btn_Cancel.Text = "Cancel";
			this.btn_Cancel.TextID = 0;
			this.btn_Cancel.TooltipText = "";
			this.btn_Cancel.UseVisualStyleBackColor = false;
			this.btn_Cancel.Click += new System.EventHandler(this.btn_Cancel_Click);
			// 
			// gb_Top
			// 
			this.gb_Top.AutoSize = true;
			this.gb_Top.Controls.Add(this.tableLayoutPanel);
			this.gb_Top.Dock = System.Windows.Forms.DockStyle.Top;
			this.gb_Top.Location = new System.Drawing.Point(0, 0);
			this.gb_Top.Name = "gb_Top";
			this.gb_Top.Size = new System.Drawing.Size(623, 19);
			this.gb_Top.TabIndex = 2;
			this.gb_Top.TabStop = false;
			this.gb_Top.Text = "Mandatory Fields:";
			// 
			// tableLayoutPanel
			// 
			this.tableLayoutPanel.AutoSize = true;
			this.tableLayoutPanel.ColumnCount = 2;
			this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 30.27823F));
			this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 69.72177F));
			this.tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel.Location = new System.Drawing.Point(3, 16);
			this.tableLayoutPanel.Name = "tableLayoutPanel";
			this.tableLayoutPanel.RowCount = 2;
			this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.tableLayoutPanel.Size = new System.Drawing.Size(617, 0);
			this.tableLayoutPanel.TabIndex = 0;
			// 
			// gb_Grid
			// 
			this.gb_Grid.Controls.Add(this.gridFields);
			this.gb_Grid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gb_Grid.Location = new System.Drawing.Point(0, 19);
			this.gb_Grid.Name = "gb_Grid";
			this.gb_Grid.Size = new System.Drawing.Size(623, 212);
			this.gb_Grid.TabIndex = 3;
			this.gb_Grid.TabStop = false;
			this.gb_Grid.Text = "Custom Fields";
			// 
			// gridFields
			// 
			this.gridFields.ActivateFirstCellOnEnter = true;
			this.gridFields.AllowDelete = false;
			this.gridFields.AllowDrop = true;
			this.gridFields.AllowFiltering = true;
			this.gridFields.AllowMultiSelect = true;
			this.gridFields.BackColor = System.Drawing.Color.White;
			this.gridFields.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.gridFields.CanAddNewRow = false;
			this.gridFields.CanSearch = false;
			this.gridFields.ColumnBackColor = System.Drawing.Color.LightGray;
			this.gridFields.ConfigActive = true;
			this.gridFields.ConfirmDelete = true;
			this.gridFields.CopyCellVisibleWhenCreateNewRow = false;
			this.gridFields.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
			this.gridFields.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gridFields.DoNotShowCaptionCreateNewRow = false;
			this.gridFields.FirstVisibleRowNumber = 0;
			this.gridFields.LineColor = System.Drawing.Color.LightGray;
			this.gridFields.Location = new System.Drawing.Point(3, 16);
			this.gridFields.Name = "gridFields";
			this.gridFields.ReadOnly = false;
			this.gridFields.RowsCount = 0;
			this.gridFields.RowsCountToSendRequest = 5;
			this.gridFields.ShowExportExcel = true;
			this.gridFields.Size = new System.Drawing.Size(617, 193);
			this.gridFields.Sortable = true;
			this.gridFields.TabIndex = 9;
			this.gridFields.UnFocusedSelectedColor = System.Drawing.Color.Gray;
			this.gridFields.VirtualSorting = false;
			this.gridFields.AfterRowEdited += new PelriDor.RowAfterEditedEventHandler(this.gridFields_AfterRowEdited);
			// 
			// FormBaseListCustomSettings
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(623, 272);
			this.Controls.Add(this.gb_Grid);
			this.Controls.Add(this.gb_Top);
			this.Controls.Add(this.panelBottom);
			this.Name = "FormBaseListCustomSettings";
			this.Text = "FormBaseListCustomSettings";
			this.panelBottom.ResumeLayout(false);
			this.gb_Top.ResumeLayout(false);
			this.gb_Top.PerformLayout();
			this.gb_Grid.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
