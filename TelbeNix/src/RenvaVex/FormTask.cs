/*
 * Edits an AutomationTask in a dialog. The full constructor stores the manager, user name, fiscal
 * years and database names, then Init fills the frequency list, name, value date and client
 * picker, and asks the task's action setup for its setup controls. FillSetupTree shows those
 * controls either straight in the general panel, when there is one, or as pages in the tree view,
 * replacing the pages it added before. Client and fiscal year choices are written into the task as
 * soon as they are made, while name, value date, frequency and user name are copied only when OK
 * passes validation.
 */
namespace RenvaVex
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;
    using PelriDor;
    using IxtaVik;
    using FenvaVikAPI;
    using TelbeNix;

    /// <summary>
    /// FormTask class.
    /// </summary>
    public partial class FormTask : TzForm
    {
        /// <summary>
        /// The task being edited; the combo handlers change its ClientName and FiscalYearName
        /// directly, while btn_OK_Click sets the rest.
        /// </summary>
        private AutomationTask _task;
        private IQueryManager _manager;
        private IAutomationActionSetup _actionSetup;
        private List<TzFiscalYearDataRow> _fiscalYears;
        private List<string> _dbs;
        private SetupHelper _setupHelper;
        private string _userName = string.Empty;
        /// <summary>
        /// Nodes added by FillSetupTree, kept so the next fill removes exactly those pages and
        /// leaves the designer's "General" node alone.
        /// </summary>
        private List<TreeNode> _setupNodes = new List<TreeNode>();

        /// <summary>
        /// Initializes a new instance of the <see cref="FormTask"/> class.
        /// </summary>
        public FormTask()
        {
            // Only builds the controls; the task, manager and lists stay null because Init is not
            // run.
            this.InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FormTask"/> class.
        /// </summary>
        /// <param name="task">The task.</param>
        /// <param name="manager">The manager.</param>
        ///  <param name="userName">The username</param>
        /// <param name="clients">The clients.</param>
        /// <param name="fiscalYears">The fiscal years.</param>
        /// <param name="dbs">The database names.</param>
        public FormTask(AutomationTask task, IQueryManager manager, string userName, List<Client> clients, List<TzFiscalYearDataRow> fiscalYears, List<string> dbs)
        {
            this._userName = userName;
            this._manager = manager;
            this.InitializeComponent();
            this._fiscalYears = fiscalYears;
            this._dbs = dbs;

            // Runs after _fiscalYears and _dbs are set, because selecting the task's client inside
            // Init raises cmb_Clients_SelectedIndexChanged, which reads both.
            this.Init(task, clients);

            // The client picker shows only when the manager has no client name of its own; the
            // block below then hides client and fiscal year for tasks that are not client
            // dependent.
            this.lblClient.Visible = this.cmb_Clients.Visible = string.IsNullOrWhiteSpace(this._manager.ClientName);
            if (!task.Settings.ClientDependent)
            {
                this.lblClient.Visible = false;
                this.cmb_Clients.Visible = false;
                this.lblFiscalYear.Visible = false;
                this.cmb_FiscalYear.Visible = false;
            }
        }

        #region Inits
        private void Init(AutomationTask task, List<Client> clients)
        {
            this.cmb_Frequency.DisplayMember = "Name";
            // Each TaskFrequency value becomes a FrequencyResolver item shown by its Name, and the
            // one whose Frequency equals the task's is selected.
            foreach (Enum value in Enum.GetValues(typeof(TaskFrequency)))
            {
                FrequencyResolver frequency = AutomationHelper.GetFrequencyAttribute(value);
                this.cmb_Frequency.Items.Add(frequency);
                if (task.Frequency == frequency.Frequency)
                {
                    this.cmb_Frequency.SelectedItem = frequency;
                }
            }

            this._task = task;
            this.tb_Name.Text = task.Name;
            // A blank or whitespace date format from the selected frequency hides the date picker.
            string dateFormat = (this.cmb_Frequency.SelectedItem as FrequencyResolver).DateFormat;
            this.dateValueDate.Visible = !string.IsNullOrWhiteSpace(dateFormat);
            this.dateValueDate.Format = DateTimePickerFormat.Custom;
            this.dateValueDate.CustomFormat = dateFormat;
            // DateTimePicker throws on a value below MinDate, so an earlier ValueDate, such as a
            // default DateTime, is raised to MinDate.
            this.dateValueDate.Value = this._task.ValueDate < this.dateValueDate.MinDate ? this.dateValueDate.MinDate : this._task.ValueDate;

            this._actionSetup = this.GetActionSetup(task);

            this.ts_Info.Visible = false;
            this.progressBar.Visible = false;

            this._setupHelper = new SetupHelper(this.toolBar, this.ts_Info, this.progressBar);
            // Selecting the matching client below fires the client handler, which fills the fiscal
            // years. Because ClientName already equals that client's name, it skips rebuilding the
            // setup, so the setup is built once at the end of Init.
            this.cmb_Clients.DataTable = TzDataTable.FromList(clients.Select(c => c as TzDataRow).ToList(), null).Export();
            if (!string.IsNullOrWhiteSpace(task.ClientName))
            {
                foreach (Client item in this.cmb_Clients.Items)
                {
                    if (item.Name == task.ClientName)
                    {
                        this.cmb_Clients.SelectedItem = item;
                        break;
                    }
                }
            }

            if (this._actionSetup != null)
            {
                // Setup returns page titles mapped to their controls.
                this.FillSetupTree(this._actionSetup.Setup(this._task, this._task.Settings, this._manager, this._dbs, this._setupHelper));
            }

            this.toolBar.Visible = this._task.Settings.ClientDependent;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Done on show rather than in Init so the first page and the name box are selected
            // once the form is visible.
            this.treeViewPanel.SelectFirst();
            this.tb_Name.Focus();
        }

        protected override void Localization()
        {
            base.Localization();
            this.btn_OK.TextID = 520000;
            this.btnCancel.TextID = 520001;
            this.lblClient.TextID = 307021;
            this.lblFiscalYear.TextID = 307020;
            this.lbl_Name.TextID = 307022;
            this.lbl_frequency.TextID = 307023;
            this.TextID = 307019;
        }

        private IAutomationActionSetup GetActionSetup(AutomationTask task)
        {
            // The as cast gives null when the setup object does not implement
            // IAutomationActionSetup; callers then skip setup pages and CanSave.
            return RenvaVex.AutomationHelper.GetSetupFromSettings(task.Settings) as IAutomationActionSetup;
        }

        private void FillSetupTree(Dictionary<string, Control> setupControls)
        {
            // Remove also unregisters the page and takes it off the right side when it is shown.
            foreach (TreeNode oldNode in this._setupNodes)
            {
                // Removes by node name, which FillSetupTree sets equal to the page panel's name.
                this.treeViewPanel.Remove(oldNode.Name);
            }

            this._setupNodes.Clear();
            this.panelGeneralContent.Controls.Clear();
            // if there is only one setup control, display it without TreeView.
            if (setupControls.Count == 1)
            {
                // With one control, generalSettings replaces the tree view in panelContent and the
                // control fills the area under the name and frequency row.
                this.panelContent.Controls.Clear();
                this.panelContent.Controls.Add(this.generalSettings);
                this.treeViewPanel.Visible = false;

                Control generalSetupControl = setupControls.First().Value;
                this.panelGeneralContent.Controls.Add(generalSetupControl);
                generalSetupControl.Dock = DockStyle.Fill;
                return;
            }

            this.treeViewPanel.Visible = true;
            foreach (string key in setupControls.Keys)
            {
                ScrollableControl panel = null;
                var control = setupControls[key];
                // Non-scrollable controls are wrapped in a new Panel with a GUID name, so every
                // page has a unique name to match its node.
                if (!(control is ScrollableControl))
                {
                    panel = new Panel();
                    panel.Name = Guid.NewGuid().ToString();
                    panel.Controls.Add(control);
                }
                else
                {
                    panel = control as ScrollableControl;
                }

                TreeNode treeNode = new TreeNode(key);
                treeNode.Text = key;
                // The node's Name is the key that links it to its panel and that Remove uses in
                // the next fill.
                treeNode.Name = panel.Name;

                this.treeViewPanel.Nodes.Add(treeNode);
                this.treeViewPanel.Panels.Add(panel);
                this._setupNodes.Add(treeNode);
            }

            // Pages added after the panel has loaded are registered here, as its load does.
            this.treeViewPanel.UpdatePanels();
            // When rebuilt after a client change the form is already shown, so the first page is
            // selected here; on first display OnShown does it.
            if (this.Visible)
            {
                this.treeViewPanel.SelectFirst();
            }
        }

        #endregion

        #region FormButtons

        private void btn_OK_Click(object sender, EventArgs e)
        {
            string errorMsg = null;
            // Only an empty name fails; a name of spaces passes.
            if (string.IsNullOrEmpty(this.tb_Name.Text))
            {
                errorMsg = TzLocalization.CreateText(307018, "You must specify task name");
            }

            // Both messages are kept, joined by a newline; e.g. an empty name plus a setup error
            // shows "You must specify task name" followed by the setup text.
            var setupError = this._actionSetup != null ? this._actionSetup.CanSave(this._task) : null;
            if (setupError != null)
            {
                errorMsg = errorMsg == null ? setupError : errorMsg + Environment.NewLine + setupError;
            }

            if (errorMsg != null)
            {
                // DialogResult stays unset, so the dialog remains open for correction.
                MessageBox.Show(this, errorMsg, TzLocalization.CreateText(307017, "Edit Task"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                this.tb_Name.Focus();
            }
            else
            {
                // The task's name, date, frequency and user name change only here, after
                // validation succeeds.
                this._task.Name = this.tb_Name.Text;
                this._task.ValueDate = this.dateValueDate.Value;
                this._task.Frequency = (this.cmb_Frequency.SelectedItem as FrequencyResolver).Frequency;
                this._task.UserName = this._userName;
                this.DialogResult = DialogResult.OK;
            }
        }
        #endregion

        private void cmb_Frequency_SelectedIndexChanged(object sender, EventArgs e)
        {
            // With no frequency selected the date picker is hidden and its format left as it was.
            if (this.cmb_Frequency.SelectedIndex == -1)
            {
                this.dateValueDate.Visible = false;
                return;
            }
            string dateFormat = (this.cmb_Frequency.SelectedItem as FrequencyResolver).DateFormat;

            this.dateValueDate.Visible = !string.IsNullOrWhiteSpace(dateFormat);
            this.dateValueDate.CustomFormat = dateFormat;
        }

        private void cmb_Clients_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.cmb_Clients.SelectedIndex != -1)
            {
                var client = this.cmb_Clients.SelectedItem as Client;
                var prevName = this._task.ClientName;
                this._task.ClientName = client.Name;

                // Rebuilt for the chosen client: rows whose client GUID matches, ordered by begin
                // date, then a final "Last Fiscal Year" text entry.
                this.cmb_FiscalYear.Items.Clear();

                var clientFiscalYears = this._fiscalYears.Where(fy => ((TzDataRow)fy)[TzFiscalYearFrnFilter.ClientFrn].GuidValue == client.GUID)
                    .OrderBy(fy => ((TzDataRow)fy)[TzFiscalYearFilter.IBeginDate].DateValue).ToList();

                TzFiscalYearDataRow selectedItem = null;
                foreach (var fy in clientFiscalYears)
                {
                    // Matches the task's fiscal year by trimmed name; if several rows match, the
                    // last one in date order is selected.
                    if (!string.IsNullOrWhiteSpace(this._task.FiscalYearName) && this._task.FiscalYearName == ((TzDataRow)fy)[TzFiscalYearFilter.CFyName].StringTrimValue)
                    {
                        selectedItem = fy;
                    }

                    this.cmb_FiscalYear.Items.Add(fy);
                }

                this.cmb_FiscalYear.Items.Add(TzLocalization.CreateText(307003, "Last Fiscal Year"));
                if (selectedItem == null)
                {
                    // Without a match the last entry, "Last Fiscal Year", is selected, which the
                    // fiscal year handler stores as a null FiscalYearName.
                    this.cmb_FiscalYear.SelectedIndex = this.cmb_FiscalYear.Items.Count - 1;
                }
                else
                {
                    this.cmb_FiscalYear.SelectedItem = selectedItem;
                }

                // Setup pages are rebuilt only when the client actually changed, since they depend
                // on the task's client.
                if (prevName != this._task.ClientName && this._actionSetup != null)
                {
                    this.FillSetupTree(this._actionSetup.Setup(this._task, this._task.Settings, this._manager, this._dbs, this._setupHelper));
                }
            }
            else
            {
                // Clearing the selection empties the task's client name but leaves the fiscal year
                // list and setup pages as they were.
                this._task.ClientName = string.Empty;
            }
        }

        private void cmb_FiscalYear_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The "Last Fiscal Year" entry is a string, not a row, so choosing it sets
            // FiscalYearName to null.
            if (this.cmb_FiscalYear.SelectedIndex != -1 && this.cmb_FiscalYear.SelectedItem is TzFiscalYearDataRow)
            {
                var fiscal = this.cmb_FiscalYear.SelectedItem as TzFiscalYearDataRow;
                this._task.FiscalYearName = ((TzDataRow)fiscal)[TzFiscalYearFilter.CFyName].StringTrimValue;
            }
            else
            {
                this._task.FiscalYearName = null;
            }
        }
    }
}
