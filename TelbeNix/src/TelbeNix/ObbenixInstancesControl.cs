/*
 * Shows the instances reported by `manager` in a grid and lets the user start, stop, rename,
 * switch to, toggle auto-start for and remove them. RefreshInstances rebuilds the rows from
 * `manager.GetInstances()` and stores each `ObbenixInstance` in its row's `Tag`. The click and
 * edit handlers read that `Tag` back from the selected or edited row, call the manager and raise
 * the matching public event so a host can react. `manager` is a public field that the constructor
 * never sets, so it must be assigned before RefreshInstances, any row action or the create dialog
 * runs. The text box under the grid shows connection addresses for the selected row and is rebuilt
 * after successful grid edits.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PelriDor;
using IxtaVik;

namespace TelbeNix
{
    public partial class ObbenixInstancesControl : UserControl
    {
        #region FIELDS

        /// <summary>
        /// Kept as a field because StartStop writes its Image, while the state column uses it as
        /// its edit control; clicking it only rebuilds the grid.
        /// </summary>
        private TzGridPictureButton stateControl;
        /// <summary>
        /// Every refresh, start/stop, edit and remove goes through this reference, and it is null
        /// until a caller assigns it.
        /// </summary>
        public IObbenixInstanceManager manager;

        #endregion

        #region EVENTS

        /// <summary>
        /// If a handler is subscribed, clicking the create link raises this instead of opening the
        /// built-in creation dialog.
        /// </summary>
        public event NullEventHandler OnCreateInstance;
        public event NullEventHandler OnRefreshInstances;
        public event ObbenixInstanceEventHandler OnRemoveInstance;
        public event ObbenixInstanceEventHandler OnSetInstance;
        /// <summary>
        /// Raised right after the stop call returns, before its success is checked.
        /// </summary>
        public event ObbenixInstanceEventHandler OnStopInstance;

        #endregion

        #region CREATOR

        public ObbenixInstancesControl()
        {
            InitializeComponent();
            // These localization IDs replace the zero TextIDs that InitializeComponent assigns.
            line_ObbenixInstances.TextID = 302102;
            btn_CreateInstance.TextID = 302127;
            btn_RefreshInstances.TextID = 302128;

            #region INSTANCES GRID
            // This block sets the same grid properties as InitializeComponent and adds Anchor;
            // later lines override some of them.
            gridInstances.ActivateFirstCellOnEnter = true;
            gridInstances.AllowDelete = true;
            gridInstances.AllowDrop = true;
            gridInstances.AllowFiltering = true;
            gridInstances.AllowMultiSelect = true;
            gridInstances.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right;
            gridInstances.BackColor = Color.White;
            gridInstances.BorderStyle = BorderStyle.FixedSingle;
            gridInstances.CanAddNewRow = true;
            gridInstances.CanSearch = false;
            gridInstances.ColumnBackColor = Color.LightGray;
            gridInstances.ConfigActive = true;
            gridInstances.ConfirmDelete = true;
            gridInstances.CopyCellVisibleWhenCreateNewRow = false;
            gridInstances.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
            gridInstances.DoNotShowCaptionCreateNewRow = false;
            gridInstances.FirstVisibleRowNumber = 0;
            gridInstances.LineColor = Color.LightGray;
            gridInstances.Location = new Point(11, 69);
            gridInstances.Name = "gridInstances";
            gridInstances.ReadOnly = false;
            gridInstances.RowsCount = 0;
            gridInstances.RowsCountToSendRequest = 5;
            gridInstances.ShowExportExcel = true;
            gridInstances.Size = new System.Drawing.Size(468, 216);
            gridInstances.Sortable = true;
            gridInstances.TabIndex = 2;
            gridInstances.UnFocusedSelectedColor = Color.Gray;
            gridInstances.VirtualSorting = false;

            // Columns are added between BeginUpdate and EndUpdate, and the event handlers are
            // attached only after EndUpdate.
            gridInstances.BeginUpdate();

            // This overrides the `true` set just above, so rows come only from RefreshInstances
            // and never from user entry in the grid.
            gridInstances.CanAddNewRow = false;

            this.stateControl = new TzGridPictureButton();
            this.stateControl.Image = Properties.Resources.Stopped;
            this.stateControl.Click += new EventHandler(this.stateControl_Click);

            TzGridButton startStopControl = new TzGridButton();
            startStopControl.Text = "Start/Stop";
            startStopControl.LocalizationID = 302119;
            startStopControl.Click += new EventHandler(this.startStopControl_Click);

            // This check box has no click handler; its changes are handled in
            // gridInstances_BeforeRowEdited under the "autoStart" column.
            TzGridCheckBox autoStartControl = new TzGridCheckBox();

            TzGridButton propertiesControl = new TzGridButton();
            propertiesControl.Text = "Switch To";
            propertiesControl.LocalizationID = 302120;
            propertiesControl.Click += new EventHandler(this.propertiesControl_Click);

            TzGridPictureButton removeControl = new TzGridPictureButton();
            removeControl.Image = Properties.Resources.Delete.ToBitmap();
            removeControl.Click += new EventHandler(this.removeControl_Click);

            // Column names are the keys used by `row["..."]` in RefreshInstances and
            // gridInstances_BeforeRowEdited, so a rename here must be made there too.
            TzColumn gridCol = new TzColumn();
            gridCol.Name = "state";
            gridCol.Width = 16;
            gridCol.AllowEdit = true;
            gridCol.Caption = "";
            gridCol.CaptionID = 302121;
            gridCol.EditControl = this.stateControl;

            gridInstances.Columns.Add(gridCol);

            gridCol = new TzColumn();
            gridCol.Name = "aliasName";
            gridCol.Width = 120;
            gridCol.AllowEdit = true;
            gridCol.Caption = "Instance Name";
            gridCol.CaptionID = 302122;
            gridInstances.Columns.Add(gridCol);

            // The column is hidden but RefreshInstances still fills it with the lower-cased server
            // IP.
            gridCol = new TzColumn();
            gridCol.Name = "instanceAddress";
            gridCol.Width = 100;
            gridCol.AllowEdit = false;
            gridCol.Caption = "Instance Address";
            gridCol.Visible = false;
            gridCol.CaptionID = 302124;
            gridInstances.Columns.Add(gridCol);

            gridCol = new TzColumn();
            gridCol.Name = "instancePort";
            gridCol.Width = 80;
            gridCol.AllowEdit = false;
            gridCol.Caption = "Instance Port";
            gridCol.CaptionID = 302123;
            gridInstances.Columns.Add(gridCol);

            gridCol = new TzColumn();
            gridCol.Name = "action";
            gridCol.Width = 80;
            gridCol.AllowEdit = true;
            gridCol.Caption = "Start/Stop";
            gridCol.CaptionID = 302119;
            gridCol.EditControl = startStopControl;
            gridInstances.Columns.Add(gridCol);

            gridCol = new TzColumn();
            gridCol.Name = "autoStart";
            gridCol.Width = 64;
            gridCol.AllowEdit = true;
            gridCol.Caption = "AutoStart";
            gridCol.CaptionID = 302125;
            gridCol.EditControl = autoStartControl;
            gridInstances.Columns.Add(gridCol);


            gridCol = new TzColumn();
            gridCol.Name = "switch";
            gridCol.Width = 64;
            gridCol.AllowEdit = true;
            gridCol.Caption = "Switch To";
            gridCol.CaptionID = 302120;
            gridCol.EditControl = propertiesControl;
            gridInstances.Columns.Add(gridCol);


            gridCol = new TzColumn();
            gridCol.Name = "remove";
            gridCol.Width = 16;
            gridCol.AllowEdit = true;
            gridCol.Caption = "";
            gridCol.CaptionID = 302126;
            gridCol.EditControl = removeControl;
            gridInstances.Columns.Add(gridCol);

            gridInstances.EndUpdate();
            gridInstances.SelectedIndexChanged += new RowEventHandler(gridInstances_SelectedIndexChanged);
            gridInstances.BeforeRowEdited += new RowBeforeEditedEventHandler(gridInstances_BeforeRowEdited);
            #endregion
        }

        #endregion

        #region METHODS

        /// <summary>
        /// Rebuilds the grid in one update batch and keeps only entries whose IsInstance is true.
        /// It then selects the first row when there is one and raises OnRefreshInstances, also when
        /// the list is empty.
        /// </summary>
        public void RefreshInstances()
        {
            this.gridInstances.BeginUpdate();
            this.gridInstances.ClearRows();

            foreach (ObbenixInstance instance in this.manager.GetInstances())
            {
                if (instance.IsInstance)
                {
                    TzRow row = this.gridInstances.NewRow();
                    row["aliasName"].Value = instance.AliasName;
                    row["instanceAddress"].Value = instance.ServerIP.ToLower();
                    row["instancePort"].Value = instance.ServerPort;
                    // The image is taken from IsRunning as reported by the manager at refresh
                    // time, not from the shared stateControl.
                    row["state"].Value = instance.IsRunning ? Properties.Resources.Running : Properties.Resources.Stopped;
                    row["autoStart"].Value = instance.AutoStart;
                    row["remove"].Value = Properties.Resources.Delete.ToBitmap();
                    // Every handler in this control reads the instance back through this Tag, so
                    // rows must never be added without it.
                    row.Tag = instance;
                    this.gridInstances.Rows.Add(row);
                }
            }
            this.gridInstances.EndUpdate();
            if (this.gridInstances.Rows.Count > 0)
            {
                this.gridInstances.SelectedRow = this.gridInstances.Rows[0];
            }
            if (OnRefreshInstances != null) OnRefreshInstances();
        }

        /// <summary>
        /// Toggles by the current IsRunning flag: a running instance is stopped, anything else is
        /// started. IsRunning flips only when the manager reports success. For example, a running
        /// instance whose StopInstance returns true ends with IsRunning false. The shared
        /// stateControl image is set from the state before the toggle; the private overload
        /// corrects it afterwards. The error text is shown whenever it is non-empty, even when the
        /// call succeeded.
        /// </summary>
        public bool StartStop(ObbenixInstance instance)
        {
            this.stateControl.Image = instance.IsRunning ? Properties.Resources.Running : Properties.Resources.Stopped;
            bool success = false;
            string err = String.Empty;
            if (instance.IsRunning)
            {
                success = this.manager.StopInstance(instance.Name, out err);
                if (OnStopInstance != null) OnStopInstance(instance);
                if (success)
                {
                    instance.IsRunning = false;
                }
            }
            else
            {
                success = this.manager.StartInstance(instance.Name, out err);
                if (success)
                {
                    instance.IsRunning = true;
                }
            }
            if (!String.IsNullOrEmpty(err))
            {
                TzUtils.ShowErrorMessage(this, TzLocTextEnum.StartStopObbenixInstanceError, err);
            }
            
            return success;
        }

        /// <summary>
        /// Returns true only when the user answers OK; Cancel or closing the box counts as no.
        /// </summary>
        public bool IsStartInstance(ObbenixInstance instance)
        {
            string caption = TzLocalization.CreateText(302131, "Connect to Obbenix Instance");
            string question = TzLocalization.CreateToolTipText(302131, "Obbenix Instance '{0}' is stopped. Do you want to start this Instance?", instance.ToString());
            return (MessageBox.Show(this, question, caption, 
                                    MessageBoxButtons.OKCancel, 
                                    MessageBoxIcon.Exclamation) == DialogResult.OK);
        }

        /// <summary>
        /// Works on the selected row, toggles its instance, then uses one chained assignment to
        /// write the image for the new state to both the row's cell and the shared stateControl.
        /// </summary>
        private void StartStop()
        {
            TzRow row = this.gridInstances.SelectedRow; 
            ObbenixInstance instance = row.Tag as ObbenixInstance;
            this.StartStop(instance);
            this.gridInstances.BeginUpdate();
            row["state"].Value = this.stateControl.Image = instance.IsRunning ? Properties.Resources.Running : Properties.Resources.Stopped;
            this.gridInstances.EndUpdate();
        }

        #endregion

        #region EVENT METHODS

        /// <summary>
        /// With no OnCreateInstance subscriber, opens a modal creation dialog built with `manager`,
        /// and forwards its events through this control while the dialog is open.
        /// </summary>
        private void btn_CreateInstance_Click(object sender, EventArgs e)
        {
            if (OnCreateInstance != null)
            {
                OnCreateInstance();
            }
            else
            {
                using (TzFormObbenixInstances input = new TzFormObbenixInstances(this.manager, ObbenixInstanceActionEnum.New))
                {
                    input.OnRemoveInstance += new ObbenixInstanceEventHandler(this.instances_OnRemoveInstance);
                    input.OnSetInstance += new ObbenixInstanceEventHandler(this.instances_OnSetInstance);
                    // The dialog can rebuild this grid directly, which also raises this control's
                    // OnRefreshInstances.
                    input.OnRefreshInstances += new NullEventHandler(this.RefreshInstances);
                    input.ShowDialog(this);
                    // The handlers are detached once the modal dialog closes, before `using`
                    // disposes it.
                    input.OnRemoveInstance -= new ObbenixInstanceEventHandler(this.instances_OnRemoveInstance);
                    input.OnSetInstance -= new ObbenixInstanceEventHandler(this.instances_OnSetInstance);
                    input.OnRefreshInstances -= new NullEventHandler(this.RefreshInstances);
                }
            }
        }

        /// <summary>
        /// Selects the first row whose instance NameIs the given name, then forwards the event; if
        /// no row matches, the event is still raised.
        /// </summary>
        private void instances_OnSetInstance(ObbenixInstance instance)
        {
            foreach (TzRow row in this.gridInstances.Rows)
            {
                ObbenixInstance inst = row.Tag as ObbenixInstance;
                if (inst.NameIs(instance.Name))
                {
                    this.gridInstances.SelectedRow = row;
                    break;
                }
            }
            if (OnSetInstance != null) OnSetInstance(instance);
        }

        /// <summary>
        /// Removing inside the foreach is followed at once by break, so the enumeration never
        /// continues over the changed collection; only the first matching row goes.
        /// </summary>
        private void instances_OnRemoveInstance(ObbenixInstance instance)
        {
            foreach (TzRow row in this.gridInstances.Rows)
            {
                ObbenixInstance inst = row.Tag as ObbenixInstance;
                if (inst.NameIs(instance.Name))
                {
                    this.gridInstances.Rows.Remove(row);
                    break;
                }
            }
            if (OnRemoveInstance != null) OnRemoveInstance(instance);
        }

        private void btn_RefreshInstances_Click(object sender, EventArgs e)
        {
            this.RefreshInstances();
        }

        private void stateControl_Click(object sender, EventArgs e)
        {
            this.RefreshInstances();
        }

        private void startStopControl_Click(object sender, EventArgs e)
        {
            this.StartStop();
        }

        /// <summary>
        /// Switches to the selected instance. A stopped instance is started first only if the user
        /// agrees, and Cancel returns without raising OnSetInstance. After the start attempt,
        /// OnSetInstance is raised whatever StartStop returned.
        /// </summary>
        private void propertiesControl_Click(object sender, EventArgs e)
        {
            TzRow row = this.gridInstances.SelectedRow; 
            ObbenixInstance instance = row.Tag as ObbenixInstance;
            if (!instance.IsRunning)
            {
                if (!this.IsStartInstance(instance))
                {
                    return;
                }
                this.StartStop();
            }
            if (OnSetInstance != null) OnSetInstance(instance);
        }

        /// <summary>
        /// The confirmation form also supplies the DeleteDB and DeleteFiles flags passed to the
        /// manager. On success the row is removed, OnRemoveInstance is raised and the grid is
        /// rebuilt from the manager. Any non-empty error is shown, whether or not removal
        /// succeeded.
        /// </summary>
        private void removeControl_Click(object sender, EventArgs e)
        {
            using (TzFormRemoveObbenixInstance form = new TzFormRemoveObbenixInstance())
            {
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    TzRow row = this.gridInstances.SelectedRow; 
                    ObbenixInstance instance = row.Tag as ObbenixInstance;
                    string err;
                    if (this.manager.RemoveInstance(instance.Name, form.DeleteDB, form.DeleteFiles, out err))
                    {
                        this.gridInstances.Rows.Remove(row);
                        if (OnRemoveInstance != null) OnRemoveInstance(instance);
                        RefreshInstances();
                    }
                    if (!string.IsNullOrEmpty(err))
                    {
                        TzUtils.ShowErrorMessage(this, TzLocTextEnum.RemoveObbenixInstanceError, err);
                    }
                }
            }
        }

        /// <summary>
        /// A null row, such as when nothing is selected, clears the info text. Otherwise it shows
        /// two connection addresses: one built from the IP and port, and one built from the whole
        /// instance.
        /// </summary>
        private void gridInstances_SelectedIndexChanged(TzRow row)
        {
            if (row == null)
            {
                this.tb_InstanceInfo.Text = "";
                return;
            }

            ObbenixInstance inst = row.Tag as ObbenixInstance;

            string url = TzTypesSettings.GetServerAddress(inst.ServerIP, inst.ServerPort);
            string alsAddress = TzTypesSettings.GetServerAddress(inst);
            string info = TzLocalization.CreateToolTipText(302130, "To connect to Instance '{0}' you need to enter address '{1}' or '{2}'", inst.ToString(), url, alsAddress);
            this.tb_InstanceInfo.Text = info;
        }

        /// <summary>
        /// Sends an auto-start or alias edit to the manager before the grid accepts it. On an error
        /// the edit is cancelled and the method returns early, so the info text is left as it was.
        /// Edits to any other column skip the manager and only refresh the info text.
        /// </summary>
        private void gridInstances_BeforeRowEdited(GridEventArgs args, TzRow row, string columnName)
        {
            switch (columnName)
            {
                case "autoStart":
                {
                    ObbenixInstance inst = row.Tag as ObbenixInstance;
                    if (inst != null)
                    {
                        // The value in the cell at this point is what is sent to the manager and,
                        // on success, written back to the instance and the cell.
                        bool autoStart = row[columnName].BoolValue;
                        string error = null;
                        // The alias is passed by ref straight from the instance field, so the
                        // manager can rewrite the stored alias during an auto-start edit.
                        this.manager.EditInstance(inst.Name, ref inst.AliasName, autoStart, out error);
                        if (!String.IsNullOrEmpty(error))
                        {
                            TzUtils.ShowErrorMessage(this, TzLocTextEnum.EditObbenixInstanceError, error);
                            args.Cancel = true;
                            return;
                        }
                        else
                        {
                            inst.AutoStart = autoStart;
                            row[columnName].Value = autoStart;
                        }
                    }

                    break;
                }
                case "aliasName":
                {
                    ObbenixInstance inst = row.Tag as ObbenixInstance;
                    if (inst != null)
                    {
                        string aliasName = row[columnName].StringTrimValue;
                        string error = null;
                        // Here a local copy is passed by ref, and whatever the manager leaves in
                        // it is stored on the instance and the cell only when no error comes back.
                        this.manager.EditInstance(inst.Name, ref aliasName, inst.AutoStart, out error);
                        if (!String.IsNullOrEmpty(error))
                        {
                            TzUtils.ShowErrorMessage(this, TzLocTextEnum.EditObbenixInstanceError, error);
                            args.Cancel = true;
                            return;
                        }
                        else
                        {
                            inst.AliasName = aliasName;
                            row[columnName].Value = aliasName;
                        }
                    }

                    break;
                }
            }
            // Rebuilds the info text for the selected row, because a changed alias can change the
            // instance text shown there.
            this.gridInstances_SelectedIndexChanged(this.gridInstances.SelectedRow);
        }

        #endregion
    }
}
