/*
 * Shows DMS profiles and their storages as a tree and sends the user's toolbar, context-menu,
 * keyboard and mouse actions to the DMSManager or to the DMSProfileWizardForm and FormDMSMigration
 * dialogs. The constructor builds one shared ImageList of provider and storage-kind icons, each in
 * colour and grayscale, and then calls RefreshControls. RefreshControls stores the manager, the
 * client manager and the scan flag in fields that the later actions read. Each node's Tag holds
 * its model object: a DMSProfileSettings for a root, or an IDMSFileSettings for a child.
 * Selection, context menus and handlers all branch on the type of that Tag. Most actions that can
 * change storages end by rebuilding the whole tree. Enabled follows an access and licence check,
 * which is re-run on refresh, on parent change and when the access manager raises AccessUpdated.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TelbeNix.Properties;
using PelriDor;
using IxtaVik;

namespace TelbeNix.DMS
{
    /// <summary>
    /// Tree panel over the DMS manager: one root node per profile, with child nodes for its active
    /// storages followed by its inactive ones. The control is enabled only while the user has DMS
    /// access and a qualifying licence.
    /// </summary>
    public class DMSStoragesControl : System.Windows.Forms.UserControl, ITzAccessItem
    {
        /// <summary>
        /// Designer container. Dispose releases it only when it is non-null.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private TzPanel panelTop;
        private TzMenuItem mi_AddPayables;
        private TzMenuItem mi_AddReceivables;
        private TzMenuItem mi_AddTransaction;
        private TzMenuItem mi_AddReport;
        /// <summary>
        /// Context menu for storage nodes. AfterSelect attaches it while an IDMSFileSettings node
        /// is selected.
        /// </summary>
        private TzContextMenuStrip menu_listView;
        private TzMenuItem deleteToolStripMenuItem;
        private TzMenuItem deactivateToolStripMenuItem;
        private TzMenuItem activateToolStripMenuItem;
        private TzToolStrip tb_Main;
        /// <summary>
        /// Null until RefreshControls is called with a manager. The parameterless RefreshControls
        /// and every action handler read this field.
        /// </summary>
        private DMSManager _manager;
        /// <summary>
        /// Stored together with _manager. Both must be non-null before the tree is filled.
        /// </summary>
        private IQueryManager _clientManager;
        private TzToolStripDropDownButton btn_AddStorage;
        /// <summary>
        /// One list serves every node, and nodes point into it only by index. It is created by the
        /// field initializer and released in Dispose.
        /// </summary>
        private ImageList _il = new ImageList();
        /// <summary>
        /// Keyed by provider type and used for profile root nodes. Only types that have a provider
        /// get an entry.
        /// </summary>
        private Dictionary<DMSType, int> _imageIndexes = new Dictionary<DMSType, int>();
        private Dictionary<DMSType, int> _inactiveImageIndexes = new Dictionary<DMSType, int>();
        /// <summary>
        /// These are -1 until the constructor fills them. Each inactive index ends up one above its
        /// active partner.
        /// </summary>
        private int _transactionStorageIndex = -1;
        private int _receivablesStorageIndex = -1;
        private int _payablesStorageIndex = -1;
        private int _reportStorageIndex = -1;
        private int _transactionInactiveStorageIndex = -1;
        private int _receivablesInactiveStorageIndex = -1;
        private int _payablesInactiveStorageIndex = -1;
        private int _reportInactiveStorageIndex = -1;
        private TzMenuItem addPayablesStorageToolStripMenuItem;
        private TzMenuItem addReceivablesStorageToolStripMenuItem;
        private TzMenuItem addTransactionStorageToolStripMenuItem;
        private TzMenuItem addReportStorageToolStripMenuItem;
        private TzMenuItem editStorageToolStripMenuItem;
        /// <summary>
        /// Context menu for profile root nodes, attached by AfterSelect. Its add items pass the
        /// selected profile to the Add methods.
        /// </summary>
        private TzContextMenuStrip menu_Profiles;
        private TzMenuItem mi_EditProfile;
        private TzMenuItem mi_DeleteProfile;
        private ToolStripSeparator toolStripSeparator1;
        private TzMenuItem addProfileToolStripMenuItem;
        private TzTreeView tv_Storages;
        /// <summary>
        /// Feeds the licence test in Accessed. It is refreshed on every full RefreshControls call.
        /// </summary>
        private bool _obbenixScanActivated;
        /// <summary>
        /// True while AccessManager_AccessUpdated is subscribed to
        /// TzAccessManager.Instance.AccessUpdated.
        /// </summary>
        private bool signed;
        /// <summary>
        /// These twins of the toolbar add items live in menu_Profiles. Their handlers pass the
        /// selected profile instead of null.
        /// </summary>
        private TzMenuItem addPayablesStorageToolStripMenuItem1;
        private TzMenuItem addReceivablesStorageToolStripMenuItem1;
        private TzMenuItem addTransactionStorageToolStripMenuItem1;
        private TzMenuItem addReportStorageToolStripMenuItem1;
        private ToolStripSeparator toolStripMenuItem1;
        private TzToolStripButton btn_Migration;
        private ToolStripSeparator toolStripMenuItem2;
        private TzMenuItem exportStorageToolStripMenuItem;
        private TzMenuItem importStorageToolStripMenuItem;
        private TzMenuItem synchronizeStorageToolStripMenuItem;

        /// <summary>
        /// Chains to the main constructor with no manager and scanning off. The tree then stays
        /// empty and only the access check runs.
        /// </summary>
        public DMSStoragesControl()
            : this(null, null, false)
        {

        }

        public DMSStoragesControl(DMSManager manager, IxtaVik.IQueryManager clientManager, bool obbenixScanActivated)
        {
            // This must run first. It creates every item whose TextID is set next, and it sets
            // each TextID to -1, so the values assigned below replace the designer ones.
            this.InitializeComponent();

            _obbenixScanActivated = obbenixScanActivated;

            //Localize
            btn_AddStorage.TextID = 312018;
            btn_Migration.TextID = 312019;
            addProfileToolStripMenuItem.TextID = 312020;
            addReportStorageToolStripMenuItem.TextID = 312021;
            // A toolbar item and its twin in menu_Profiles get the same text ID, so both menus
            // label the action the same way.
            addReportStorageToolStripMenuItem1.TextID = 312021;
            addTransactionStorageToolStripMenuItem.TextID = 312022;
            addTransactionStorageToolStripMenuItem1.TextID = 312022;
            addReceivablesStorageToolStripMenuItem.TextID = 312023;
            addReceivablesStorageToolStripMenuItem1.TextID = 312023;
            addPayablesStorageToolStripMenuItem.TextID = 312024;
            addPayablesStorageToolStripMenuItem1.TextID = 312024;
            mi_DeleteProfile.TextID = 312025;
            mi_EditProfile.TextID = 312026;
            editStorageToolStripMenuItem.TextID = 312027;
            deleteToolStripMenuItem.TextID = 312028;
            deactivateToolStripMenuItem.TextID = 312029;
            activateToolStripMenuItem.TextID = 312030;
            exportStorageToolStripMenuItem.TextID = 312031;
            importStorageToolStripMenuItem.TextID = 312032;
            synchronizeStorageToolStripMenuItem.TextID = 312033;

            // Only types for which GetByType returns a provider get an entry. RefreshControls
            // indexes _imageIndexes directly, so a profile whose provider type was skipped here
            // throws KeyNotFoundException.
            foreach (DMSType type in Enum.GetValues(typeof(DMSType)))
            {
                // A null result means no provider for this type. Nodes of that type cannot be
                // drawn, as noted above.
                DMSProviderItem dmsPrvItem = DMSProviderItem.GetByType(type, clientManager);

                if (dmsPrvItem != null)
                {
                    Bitmap image = dmsPrvItem.GetImage();
                    this._il.Images.Add(image);
                    // The colour image goes in first and its grayscale copy right after it, so for
                    // any provider type the inactive index is always the active index plus one.
                    this._imageIndexes.Add(type, this._il.Images.Count - 1);

                    // The grayscale copy is made from the same bitmap that was just added. Active
                    // and inactive icons of a provider therefore differ only in colour.
                    this._il.Images.Add(TzUtils.MakeGrayscale(image));
                    this._inactiveImageIndexes.Add(type, this._il.Images.Count - 1);
                }
            }

            // The storage-kind icons are appended after all provider images, so their indexes
            // depend on how many providers were found. They are read back from Images.Count at the
            // time they are added rather than assumed.
            Icon icon = new Icon(Resources.NavGeneralLedger, 16, 16);
            // Example: if two provider types yield providers, they fill indexes 0 to 3. The
            // transaction icon then lands at 4 and its grayscale copy at 5, receivables at 6 and
            // 7, payables at 8 and 9, and report at 10 and 11.
            _il.Images.Add(icon);
            _transactionStorageIndex = _il.Images.Count - 1;
            // The temporary bitmap exists only as input for MakeGrayscale, and the using block
            // disposes it straight after.
            using (Bitmap bmp = icon.ToBitmap())
                _il.Images.Add(TzUtils.MakeGrayscale(bmp));
            _transactionInactiveStorageIndex = _il.Images.Count - 1;
            // The same Icon variable is reused for the next resource, so each icon is disposed
            // before the variable is reassigned.
            icon.Dispose();

            icon = new Icon(Resources.NavReceivables, 16, 16);
            _il.Images.Add(icon);
            _receivablesStorageIndex = _il.Images.Count - 1;
            using (Bitmap bmp = icon.ToBitmap())
                _il.Images.Add(TzUtils.MakeGrayscale(bmp));
            _receivablesInactiveStorageIndex = _il.Images.Count - 1;
            icon.Dispose();

            icon = new Icon(Resources.NavPayables, 16, 16);
            _il.Images.Add(icon);
            _payablesStorageIndex = _il.Images.Count - 1;
            using (Bitmap bmp = icon.ToBitmap())
                _il.Images.Add(TzUtils.MakeGrayscale(bmp));
            _payablesInactiveStorageIndex = _il.Images.Count - 1;
            icon.Dispose();

            icon = new Icon(Resources.NavSystemReporting, 16, 16);
            _il.Images.Add(icon);
            _reportStorageIndex = _il.Images.Count - 1;
            using (Bitmap bmp = icon.ToBitmap())
                _il.Images.Add(TzUtils.MakeGrayscale(bmp));
            _reportInactiveStorageIndex = _il.Images.Count - 1;
            icon.Dispose();

            // The ImageList has to be attached before RefreshControls builds nodes, because every
            // node refers to images only by index into this list.
            this.tv_Storages.ImageList = _il;

            // With the parameterless constructor, manager and clientManager are null.
            // RefreshControls then only applies access rights and leaves the tree empty.
            this.RefreshControls(manager, clientManager, obbenixScanActivated);
        }

        /// <summary>
        /// Rebuilds the tree from the manager and client manager captured by the last full call.
        /// The actions below call it after every change so the tree shows what the manager now
        /// holds.
        /// </summary>
        public void RefreshControls()
        {
            RefreshControls(_manager, _clientManager, _obbenixScanActivated);
        }
        /// <summary>
        /// Public entry point for the host to supply or replace the manager, client manager and
        /// scan flag. The tree is filled only when both managers are non-null.
        /// </summary>
        public void RefreshControls(DMSManager manager, IxtaVik.IQueryManager clientManager, bool obbenixScanActivated)
        {
            // The fields are overwritten even with nulls, so a later parameterless refresh repeats
            // exactly this call.
            _manager = manager;
            _clientManager = clientManager;
            _obbenixScanActivated = obbenixScanActivated;

            // Access is re-evaluated before the null check, so the scan flag also updates the
            // licence decision when no manager is set.
            this.UpdateAccess();

            if (_manager == null || _clientManager == null)
                return;

            // The whole tree is rebuilt, so selection and any collapsed state are lost. Every node
            // ends up expanded again at the end.
            this.tv_Storages.Nodes.Clear();

            // Roots appear in the order GetProfiles yields them. An empty result leaves the tree
            // with no nodes.
            List<DMSProfileSettings> profileSettings = new List<DMSProfileSettings>(_manager.GetProfiles());
            foreach (DMSProfileSettings profile in profileSettings)
            {
                TzTreeNode tnProfile = new TzTreeNode();
                // Profile nodes keep the same image when selected. If SelectedImageIndex were left
                // unset, the tree would show its default image on selection.
                tnProfile.ImageIndex = this._imageIndexes[profile.DMSSProviderType];
                tnProfile.SelectedImageIndex = tnProfile.ImageIndex;
                // Example: a profile named "Main" with InfoString "srv1" shows as "Main(srv1)". If
                // InfoString is blank or whitespace, only the name is shown.
                tnProfile.Text = profile.Name + (string.IsNullOrWhiteSpace(profile.GeneralSettings.InfoString) ? string.Empty : string.Format("({0})", profile.GeneralSettings.InfoString));
                tv_Storages.Nodes.Add(tnProfile);
                // Children are appended in a fixed order. Active payables, receivables,
                // transaction and report storages come first, then the inactive ones in the same
                // kind order.
                tnProfile.Tag = profile;

                // Each active single storage kind can be null, meaning the profile has none. The
                // report settings and all the inactive lists are iterated without a null check, so
                // they must not be null.
                if (profile.PayablesSettings != null)
                {
                    // The caption comes from CreateText by ID, with the English text as fallback.
                    // Active and inactive storages share a caption, so their state shows only
                    // through icon and text colour.
                    this.AddStorage(TzLocalization.CreateText(312009, "Payables Storage"), tnProfile, profile.PayablesSettings, true);
                }

                if (profile.ReceivablesSettings != null)
                {
                    this.AddStorage(TzLocalization.CreateText(312010, "Receivables Storage"), tnProfile, profile.ReceivablesSettings, true);
                }

                if (profile.TransactionSettings != null)
                {
                    this.AddStorage(TzLocalization.CreateText(312011, "Transaction Storage"), tnProfile, profile.TransactionSettings, true);
                }

                // A profile can have several active report storages, and each one gets its own
                // child node.
                foreach (var item in profile.ReportSettings)
                {
                    this.AddStorage(TzLocalization.CreateText(312012, "Report Storage"), tnProfile, item, true);
                }

                foreach (var item in profile.InactivePayablesSettings)
                {
                    this.AddStorage(TzLocalization.CreateText(312009, "Payables Storage"), tnProfile, item, false);
                }

                foreach (var item in profile.InactiveReceivablesSettings)
                {
                    this.AddStorage(TzLocalization.CreateText(312010, "Receivables Storage"), tnProfile, item, false);
                }

                foreach (var item in profile.InactiveTransactionSettings)
                {
                    this.AddStorage(TzLocalization.CreateText(312011, "Transaction Storage"), tnProfile, item, false);
                }

                foreach (var item in profile.InactiveReportSettings)
                {
                    this.AddStorage(TzLocalization.CreateText(312012, "Report Storage"), tnProfile, item, false);
                }
            }


            // Runs once after all roots and children exist, so every profile opens with its
            // storages visible.
            this.tv_Storages.ExpandAll();
        }


        /// <summary>
        /// Adds one child node for a storage. The node's Tag is the settings object itself, and
        /// later handlers tell storage nodes from profile nodes by the type of the Tag.
        /// </summary>
        private void AddStorage(string settingsCaption, TzTreeNode parentNode, IDMSFileSettings settings, bool isActive)
        {
            var profile = _manager.GetProfile(settings);

            TzTreeNode tnProfileSetting = new TzTreeNode();
            // Example: settings named "Archive" with the caption "Payables Storage" show as
            // "Archive (Payables Storage)". This caption has a space before the bracket, unlike
            // profile nodes.
            tnProfileSetting.Text = string.Format("{0} ({1})", settings.Name, settingsCaption);

            int imageIndex;

            // The transaction check comes first. Anything that is neither transaction nor invoice
            // settings gets the report icon.
            if (settings is IDMSTransactionFileSettings)
            {
                // Transaction settings take priority, so a settings object matching both
                // interfaces still gets the transaction icon.
                imageIndex = isActive ? this._transactionStorageIndex : this._transactionInactiveStorageIndex;
            }
            else if (settings is IDMSInvoiceFileSettings)
            {
                // Invoice settings serve both receivables and payables. PersonRole Customer
                // selects the receivables icon and any other role selects the payables icon, in
                // either the active or the grayscale form.
                imageIndex = isActive ? (settings as IDMSInvoiceFileSettings).PersonRole == TzPersonRole.Customer ? this._receivablesStorageIndex : this._payablesStorageIndex :
                    (settings as IDMSInvoiceFileSettings).PersonRole == TzPersonRole.Customer ? this._receivablesInactiveStorageIndex : this._payablesInactiveStorageIndex;
            }
            else
            {
                // This fallback also covers any other IDMSFileSettings implementation, not only
                // report settings.
                imageIndex = isActive ? this._reportStorageIndex : this._reportInactiveStorageIndex;
            }

            // Example with two providers: an inactive invoice storage whose role is Customer gets
            // index 7, and an active one with any other role gets index 8.
            tnProfileSetting.ImageIndex = imageIndex;
            // Setting the selected image to the same index stops the tree swapping icons when the
            // node is selected.
            tnProfileSetting.SelectedImageIndex = imageIndex;
            tnProfileSetting.Tag = settings;
            // Inactive storages use gray text to match their grayscale icon. Active ones are
            // forced to black.
            tnProfileSetting.ForeColor = isActive ? Color.Black : Color.DarkGray;

            parentNode.Nodes.Add(tnProfileSetting);
        }

        private void DeleteProfile()
        {
            // Can also be reached with the Delete key. Nothing is deleted unless the user confirms
            // with Yes, and the tree is rebuilt only after a confirmed delete.
            var tag = this.tv_Storages.SelectedNode != null ? this.tv_Storages.SelectedNode.Tag : null;

            if (tag != null)
            {
                var settings = tag as DMSProfileSettings;

                // The message text and the title come from the same ID through the tooltip and
                // text lookups. The Yes button is the default.
                if (MessageBox.Show(this, TzLocalization.CreateToolTipText(312013, "Do you really want to delete profile and all related storages?"), TzLocalization.CreateText(312013, "Delete Profile"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                {
                    // The manager is called only after a Yes. The refresh then redraws from
                    // whatever the manager now returns.
                    this._manager.DeleteProfile(settings);
                    this.RefreshControls();
                }
            }
        }

        /// <summary>
        /// Reached from the storage context menu and from the Delete key on a storage node. It
        /// follows the same confirm-then-refresh pattern as DeleteProfile, with its own message ID.
        /// </summary>
        private void DeleteStorage()
        {
            var tag = this.tv_Storages.SelectedNode != null ? this.tv_Storages.SelectedNode.Tag : null;

            if (tag != null)
            {
                var settings = tag as IDMSFileSettings;
                if (MessageBox.Show(this, TzLocalization.CreateToolTipText(312014, "Do you really want to delete storage?"), TzLocalization.CreateText(312014, "Delete Storage"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                {
                    this._manager.DeleteSetting(settings);
                    this.RefreshControls();
                }
            }
        }

        /// <summary>
        /// Only one transaction storage may be active at a time. If one is already active, the user
        /// must agree to deactivate it before the wizard opens; answering No leaves everything
        /// unchanged. A null profile is passed from the toolbar and a profile from the profile
        /// node's menu.
        /// </summary>
        private void AddTransactionStorage(DMSProfileSettings profile)
        {
            // The check reads the manager-wide TransactionSettings, not the given profile's
            // settings, so the one-active rule spans all profiles.
            if (this._manager.TransactionSettings != null)
            {
                // The dialog is owned by the containing form rather than this control.
                if (MessageBox.Show(this.FindForm(), TzLocalization.CreateToolTipText(312015, "There is already active Transaction Storage. Do you want to deactivate it? "), @TzLocalization.CreateText(312015, "Storage Already Exists"), MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    // The deactivation happens before the wizard is shown. If the wizard is then
                    // cancelled, the old storage stays deactivated.
                    this._manager.DeactivateSettings(this._manager.TransactionSettings);
                }
                else
                {
                    // Answering No returns before any wizard or refresh, so neither the manager
                    // nor the tree changes.
                    return;
                }
            }


            // The wizard's outcome is not inspected. The tree is rebuilt whether the user finished
            // or cancelled.
            DMSProfileWizardForm.ShowTransactionSettingsWizard(this._manager, this._clientManager, profile);
            this.RefreshControls();
        }

        /// <summary>
        /// Same one-active-storage rule as AddTransactionStorage, applied to payables.
        /// </summary>
        private void AddPayablesStorage(DMSProfileSettings profile)
        {
            // Reads the manager-wide PayablesSettings, so an active payables storage in any
            // profile triggers the prompt.
            if (this._manager.PayablesSettings != null)
            {
                if (MessageBox.Show(this.FindForm(), TzLocalization.CreateToolTipText(312016, "There is already active Payables Storage. Do you want to deactivate it? "), TzLocalization.CreateText(312016,"Storage Already Exists"), MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    this._manager.DeactivateSettings(this._manager.PayablesSettings);
                }
                else
                {
                    return;
                }
            }


            DMSProfileWizardForm.ShowPayablesSettingsWizard(this._manager, this._clientManager, profile);
            // Passes the current fields back in, so this has the same effect as the parameterless
            // RefreshControls used by the sibling methods.
            this.RefreshControls(this._manager, this._clientManager, this._obbenixScanActivated);
        }

        /// <summary>
        /// Same one-active-storage rule as AddTransactionStorage, applied to receivables.
        /// </summary>
        private void AddReceivablesStorage(DMSProfileSettings profile)
        {
            // Reads the manager-wide ReceivablesSettings. A Yes deactivates it before the wizard
            // opens, as for transactions.
            if (this._manager.ReceivablesSettings != null)
            {
                if (MessageBox.Show(this.FindForm(), TzLocalization.CreateToolTipText(312017, "There is already active Receivalbes Storage. Do you want to deactivate it? "), TzLocalization.CreateText(312017,"Storage Already Exists"), MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    this._manager.DeactivateSettings(this._manager.ReceivablesSettings);
                }
                else
                {
                    return;
                }
            }

            // As with the other Add methods, a cancelled wizard still leads to a refresh.
            DMSProfileWizardForm.ShowReceivablesSettingsWizard(this._manager, this._clientManager, profile);
            this.RefreshControls();
        }

        /// <summary>
        /// Report storages have no single-active check. Any number of them can exist, as
        /// RefreshControls iterates a list of them.
        /// </summary>
        private void AddReportStorage(DMSProfileSettings profile)
        {
            // No prompt is shown here, so the wizard opens directly for the given profile, or for
            // none when called from the toolbar.
            DMSProfileWizardForm.ShowReportSettingsWizard(this._manager, this._clientManager, profile);
            this.RefreshControls();
        }

        /// <summary>
        /// Acts on SelectedNode, not on the node under the cursor. A storage node opens its
        /// settings wizard and a profile node opens the profile wizard.
        /// </summary>
        private void lvStorages_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            var tag = this.tv_Storages.SelectedNode != null ? this.tv_Storages.SelectedNode.Tag : null;

            if (tag is IDMSFileSettings)
            {
                DMSProfileWizardForm.ShowSettingsWizard(this._manager, this._clientManager, tag as IDMSFileSettings);
            }
            else if (tag is DMSProfileSettings)
            {
                DMSProfileWizardForm.ShowProfileWizard(this._manager, this._clientManager, tag as DMSProfileSettings);
            }


            // The refresh runs whether or not a wizard was opened, so double-clicking empty space
            // still rebuilds the tree.
            this.RefreshControls();
        }

        private void deleteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.DeleteStorage();
        }

        /// <summary>
        /// After the refresh, a storage the manager now lists as inactive appears gray, after its
        /// profile's active storages.
        /// </summary>
        private void deactivateToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var tag = this.tv_Storages.SelectedNode != null ? this.tv_Storages.SelectedNode.Tag : null;

            if (tag != null)
            {
                var settings = tag as IDMSFileSettings;
                this._manager.DeactivateSettings(settings);
            }

            this.RefreshControls();
        }

        /// <summary>
        /// Unlike the Add methods, this gives no prompt about another active storage of the same
        /// kind. That case is left to ActivateSettings.
        /// </summary>
        private void activateToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var tag = this.tv_Storages.SelectedNode != null ? this.tv_Storages.SelectedNode.Tag : null;

            if (tag != null)
            {
                var settings = tag as IDMSFileSettings;
                this._manager.ActivateSettings(settings);
            }

            this.RefreshControls();
        }
        /// <summary>
        /// Toolbar version: a null profile is passed, so no profile is preselected for the wizard.
        /// </summary>
        private void addPayablesStorageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.AddPayablesStorage(null);
        }

        private void addReceivablesStorageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.AddReceivablesStorage(null);
        }

        private void addTransactionStorageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.AddTransactionStorage(null);
        }

        private void addReportStorageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.AddReportStorage(null);
        }

        /// <summary>
        /// Does not rebuild the tree afterwards, unlike the other wizard launches.
        /// </summary>
        private void btn_Profiles_Click(object sender, EventArgs e)
        {
            // Calls ShowProfileWizard with an explicit null profile, unlike
            // addProfileToolStripMenuItem_Click, which uses the two-argument overload.
            DMSProfileWizardForm.ShowProfileWizard(this._manager, this._clientManager, null);
        }

        /// <summary>
        /// Opens the profile wizard for the profile that owns the selected storage, looked up
        /// through GetProfile, and then rebuilds the tree.
        /// </summary>
        private void editStorageProfileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var tag = this.tv_Storages.SelectedNode != null ? this.tv_Storages.SelectedNode.Tag : null;

            if (tag != null)
            {
                DMSProfileWizardForm.ShowProfileWizard(this._manager, this._clientManager, this._manager.GetProfile(tag as IDMSFileSettings));
            }

            this.RefreshControls();
        }

        /// <summary>
        /// Opens the settings wizard for the selected storage node and rebuilds the tree
        /// afterwards.
        /// </summary>
        private void editStorageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var tag = this.tv_Storages.SelectedNode != null ? this.tv_Storages.SelectedNode.Tag : null;

            if (tag != null)
            {
                DMSProfileWizardForm.ShowSettingsWizard(this._manager, this._clientManager, tag as IDMSFileSettings);
            }

            this.RefreshControls();
        }

        /// <summary>
        /// The context menu is swapped to match the node type. Nodes with any other Tag get no menu
        /// at all.
        /// </summary>
        private void tv_Storages_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Clearing first means an empty selection, or a Tag of another type, leaves no stale
            // menu from the previous node.
            this.tv_Storages.ContextMenuStrip = null;

            var tag = this.tv_Storages.SelectedNode != null ? this.tv_Storages.SelectedNode.Tag : null;

            if (tag is IDMSFileSettings)
            {
                this.tv_Storages.ContextMenuStrip = this.menu_listView;

                var settingsId = (tag as IDMSFileSettings).ID;

                // Export, import and synchronise are enabled only when the selected storage has
                // the same ID as the manager's current transaction, receivables or payables
                // settings. Report storages and inactive storages therefore have these actions
                // disabled.
                var allowExportImportSync =
                    (_manager.TransactionSettings != null && _manager.TransactionSettings.ID == settingsId) ||
                    (_manager.ReceivablesSettings != null && _manager.ReceivablesSettings.ID == settingsId) ||
                    (_manager.PayablesSettings != null && _manager.PayablesSettings.ID == settingsId);

                // The three flags are recomputed on each storage selection, because every storage
                // node shares the single menu_listView.
                this.importStorageToolStripMenuItem.Enabled = allowExportImportSync;
                this.exportStorageToolStripMenuItem.Enabled = allowExportImportSync;
                this.synchronizeStorageToolStripMenuItem.Enabled = allowExportImportSync;
            }
            else if (tag is DMSProfileSettings)
            {
                // Profile menu items have no enable logic and are always available while a profile
                // is selected.
                this.tv_Storages.ContextMenuStrip = this.menu_Profiles;
            }
        }

        /// <summary>
        /// Edits the selected profile in the wizard, then rebuilds the tree.
        /// </summary>
        private void mi_EditProfile_Click(object sender, EventArgs e)
        {
            var tag = this.tv_Storages.SelectedNode != null ? this.tv_Storages.SelectedNode.Tag : null;

            if (tag != null)
            {
                DMSProfileWizardForm.ShowProfileWizard(this._manager, this._clientManager, tag as DMSProfileSettings);
            }

            this.RefreshControls();
        }

        private void mi_DeleteProfile_Click(object sender, EventArgs e)
        {
            this.DeleteProfile();
        }

        /// <summary>
        /// Uses the two-argument ShowProfileWizard overload to create a new profile, and refreshes
        /// afterwards so the new root appears.
        /// </summary>
        private void addProfileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DMSProfileWizardForm.ShowProfileWizard(this._manager, this._clientManager);
            this.RefreshControls();
        }

        /// <summary>
        /// Only the Delete key is handled, and it is sent to DeleteStorage or DeleteProfile by Tag
        /// type. Other keys and other Tag types are ignored.
        /// </summary>
        private void tvStorages_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                var tag = this.tv_Storages.SelectedNode != null ? this.tv_Storages.SelectedNode.Tag : null;

                if (tag is IDMSFileSettings)
                {
                    this.DeleteStorage();
                }
                else if (tag is DMSProfileSettings)
                {
                    this.DeleteProfile();
                }
            }
        }

        /// <summary>
        /// SelectedNode is dereferenced directly. These items are only reachable from
        /// menu_Profiles, which is attached while a profile node is selected.
        /// </summary>
        private void addPayablesStorageToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            this.AddPayablesStorage(this.tv_Storages.SelectedNode.Tag as DMSProfileSettings);
        }

        private void addReceivablesStorageToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            this.AddReceivablesStorage(this.tv_Storages.SelectedNode.Tag as DMSProfileSettings);
        }

        private void addTransactionStorageToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            this.AddTransactionStorage(this.tv_Storages.SelectedNode.Tag as DMSProfileSettings);
        }

        private void addReportStorageToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            this.AddReportStorage(this.tv_Storages.SelectedNode.Tag as DMSProfileSettings);
        }

        private void btn_Migration_Click(object sender, EventArgs e)
        {
            // With all three storages null, the migration form opens without a preselected
            // storage. The tree is rebuilt after the form closes because it may have changed
            // storages.
            using (FormDMSMigration form = new FormDMSMigration(this._manager, this._clientManager, null, null, null))
            {
                // The dialog is owned by this control, and the refresh runs after it closes, while
                // still inside the using block.
                form.ShowDialog(this);
                this.RefreshControls();
            }
        }

        private void exportStorageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var tag = this.tv_Storages.SelectedNode != null ? this.tv_Storages.SelectedNode.Tag : null;

            if (tag != null)
            {
                var tStorage = tag as IDMSFileSettings;

                // The selected storage is passed in the export slot. The import and sync handlers
                // pass it in the second and third slots instead.
                using (FormDMSMigration form = new FormDMSMigration(this._manager, this._clientManager, tStorage, null, null))
                {
                    // Shown without an owner, and no refresh follows, unlike the toolbar
                    // Import/Export button.
                    form.ShowDialog();
                }
            }
        }

        private void importStorageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var tag = this.tv_Storages.SelectedNode != null ? this.tv_Storages.SelectedNode.Tag : null;

            if (tag != null)
            {
                var tStorage = tag as IDMSFileSettings;

                // The selected storage goes in the import slot, the second of the three.
                using (FormDMSMigration form = new FormDMSMigration(this._manager, this._clientManager, null, tStorage, null))
                {
                    form.ShowDialog();
                }
            }
        }

        private void synchronizeStorageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var tag = this.tv_Storages.SelectedNode != null ? this.tv_Storages.SelectedNode.Tag : null;

            if (tag != null)
            {
                var tStorage = tag as IDMSFileSettings;

                // The selected storage goes in the sync slot, the third of the three.
                using (FormDMSMigration form = new FormDMSMigration(this._manager, this._clientManager, null, null, tStorage))
                {
                    form.ShowDialog(); ;
                }
            }
        }

        /// <summary>
        /// Subscribes to access updates while the control has a parent and unsubscribes when it is
        /// removed. The signed flag keeps this to at most one subscription, so the static manager
        /// does not keep a detached control alive or call it twice.
        /// </summary>
        protected override void OnParentChanged(EventArgs e)
        {
            // A null Parent means the control has been removed from its container, so the handler
            // is detached.
            if (this.Parent == null)
            {
                if (signed)
                {
                    TzAccessManager.Instance.AccessUpdated -= new NullEventHandler(AccessManager_AccessUpdated);
                    signed = false;
                }
            }
            else
            {
                if (!signed)
                {
                    TzAccessManager.Instance.AccessUpdated += new NullEventHandler(AccessManager_AccessUpdated);
                    signed = true;
                }
            }

            // Runs on every parent change, attach or detach, so Enabled matches the current
            // rights.
            UpdateAccess();

            // Access is updated before the base call, so handlers of ParentChanged already see the
            // correct Enabled state.
            base.OnParentChanged(e);
        }

        /// <summary>
        /// Disabling the UserControl also disables its toolbar and tree, so the user cannot trigger
        /// any action without access.
        /// </summary>
        private void UpdateAccess()
        {
            Enabled = Accessed;
        }

        /// <summary>
        /// Access updates can arrive off the UI thread, so the work is marshalled through the
        /// parent. Without a parent, UpdateAccess runs directly on the calling thread.
        /// </summary>
        private void AccessManager_AccessUpdated()
        {
            // Invoke is synchronous, so the raising thread waits until UpdateAccess has run on the
            // UI thread.
            if (Parent != null && Parent.InvokeRequired)
            {
                Parent.Invoke(new NullEventHandler(UpdateAccess));
                return;
            }

            UpdateAccess();
        }

        /// <summary>
        /// Part of ITzAccessItem. The control lists a single area, DMS, and a new array is built on
        /// each read.
        /// </summary>
        public Enum[] ItemEnums
        {
            get
            {
                return new Enum[]
                {
                    TzAccessArea.DMS
                };
            }
        }

        /// <summary>
        /// Always true in the designer so the control stays editable there. Otherwise the user
        /// needs DMS area rights plus one of the archive, DMS or DLL licences. The customized
        /// bundle licence counts only when scanning is activated.
        /// </summary>
        public bool Accessed
        {
            get
            {
                if (ControlHelper.IsRealDesignerMode(this))
                {
                    return true;
                }

                // Example: a user with DMS rights who holds only ATMBundleCustomized is granted
                // access only when scanning is activated. Without rights, && stops early and no
                // licence is checked.
                return TzAccessManager.Accessed(this)
                    && (TzLicenseManager.IsLicensed(TzLicenseItemType.Archive) || TzLicenseManager.IsLicensed(TzLicenseItemType.DMS) || TzLicenseManager.IsLicensed(TzLicenseItemType.DmsDLL) || (TzLicenseManager.IsLicensed(TzLicenseItemType.ATMBundleCustomized) && _obbenixScanActivated));
            }
        }

        /// <summary>
        /// Right-click selects the node under the cursor first. This makes AfterSelect attach the
        /// matching context menu and makes the handlers act on that node. Clicking empty space sets
        /// the selection to null.
        /// </summary>
        private void tv_Storages_MouseClick(object sender, MouseEventArgs e)
        {
            // Only right clicks change the selection here. Left clicks are left to the TreeView's
            // own handling.
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                this.tv_Storages.SelectedNode = this.tv_Storages.GetNodeAt(e.Location);
            }
        }
        #region Designer Generated Code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposes components only when it exists and managed disposal is requested.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing)
            {
                // _il is created by a field initializer and is not added to components, so it has
                // to be disposed here.
                _il.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the toolbar with the Add Storage drop-down and the Import/Export button, the two
        /// context menus and the tree, and wires all handlers. The tree is added before panelTop,
        /// so the Top-docked panel takes its strip first and the Fill-docked tree gets the rest.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DMSStoragesControl));
            this.mi_AddPayables = new PelriDor.TzMenuItem();
            this.mi_AddReceivables = new PelriDor.TzMenuItem();
            this.mi_AddTransaction = new PelriDor.TzMenuItem();
            this.mi_AddReport = new PelriDor.TzMenuItem();
            this.panelTop = new PelriDor.TzPanel();
            this.tb_Main = new PelriDor.TzToolStrip();
            this.btn_AddStorage = new PelriDor.TzToolStripDropDownButton();
            this.addPayablesStorageToolStripMenuItem = new PelriDor.TzMenuItem();
            this.addReceivablesStorageToolStripMenuItem = new PelriDor.TzMenuItem();
            this.addTransactionStorageToolStripMenuItem = new PelriDor.TzMenuItem();
            this.addReportStorageToolStripMenuItem = new PelriDor.TzMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.addProfileToolStripMenuItem = new PelriDor.TzMenuItem();
            this.btn_Migration = new PelriDor.TzToolStripButton();
            this.menu_listView = new PelriDor.TzContextMenuStrip();
            this.editStorageToolStripMenuItem = new PelriDor.TzMenuItem();
            this.deleteToolStripMenuItem = new PelriDor.TzMenuItem();
            this.deactivateToolStripMenuItem = new PelriDor.TzMenuItem();
            this.activateToolStripMenuItem = new PelriDor.TzMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.exportStorageToolStripMenuItem = new PelriDor.TzMenuItem();
            this.importStorageToolStripMenuItem = new PelriDor.TzMenuItem();
            this.synchronizeStorageToolStripMenuItem = new PelriDor.TzMenuItem();
            this.menu_Profiles = new PelriDor.TzContextMenuStrip();
            this.addPayablesStorageToolStripMenuItem1 = new PelriDor.TzMenuItem();
            this.addReceivablesStorageToolStripMenuItem1 = new PelriDor.TzMenuItem();
            this.addTransactionStorageToolStripMenuItem1 = new PelriDor.TzMenuItem();
            this.addReportStorageToolStripMenuItem1 = new PelriDor.TzMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.mi_EditProfile = new PelriDor.TzMenuItem();
            this.mi_DeleteProfile = new PelriDor.TzMenuItem();
            this.tv_Storages = new PelriDor.TzTreeView();
            this.panelTop.SuspendLayout();
            this.tb_Main.SuspendLayout();
            this.menu_listView.SuspendLayout();
            this.menu_Profiles.SuspendLayout();
            this.SuspendLayout();
            // 
            // mi_AddPayables
            // 
            this.mi_AddPayables.Name = "mi_AddPayables";
            this.mi_AddPayables.Size = new System.Drawing.Size(32, 19);
            this.mi_AddPayables.TextID = -1;
            // 
            // mi_AddReceivables
            // 
            this.mi_AddReceivables.Name = "mi_AddReceivables";
            this.mi_AddReceivables.Size = new System.Drawing.Size(32, 19);
            this.mi_AddReceivables.TextID = -1;
            // 
            // mi_AddTransaction
            // 
            this.mi_AddTransaction.Name = "mi_AddTransaction";
            this.mi_AddTransaction.Size = new System.Drawing.Size(32, 19);
            this.mi_AddTransaction.TextID = -1;
            // 
            // mi_AddReport
            // 
            this.mi_AddReport.Name = "mi_AddReport";
            this.mi_AddReport.Size = new System.Drawing.Size(32, 19);
            this.mi_AddReport.TextID = -1;
            // 
            // panelTop
            // 
            this.panelTop.Controls.Add(this.tb_Main);
            this.panelTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelTop.Location = new System.Drawing.Point(0, 0);
            this.panelTop.Name = "panelTop";
            this.panelTop.Size = new System.Drawing.Size(627, 30);
            this.panelTop.TabIndex = 0;
            // 
            // tb_Main
            // 
            this.tb_Main.ConfigActive = true;
            this.tb_Main.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btn_AddStorage,
            this.btn_Migration});
            this.tb_Main.Location = new System.Drawing.Point(0, 0);
            this.tb_Main.Name = "tb_Main";
            this.tb_Main.Size = new System.Drawing.Size(627, 25);
            this.tb_Main.TabIndex = 2;
            this.tb_Main.Text = "tzToolStrip1";
            this.tb_Main.TextID = -1;
            // 
            // btn_AddStorage
            // 
            this.btn_AddStorage.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btn_AddStorage.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addPayablesStorageToolStripMenuItem,
            this.addReceivablesStorageToolStripMenuItem,
            this.addTransactionStorageToolStripMenuItem,
            this.addReportStorageToolStripMenuItem,
            this.toolStripSeparator1,
            this.addProfileToolStripMenuItem});
            this.btn_AddStorage.Image = ((System.Drawing.Image)(resources.GetObject("btn_AddStorage.Image")));
            this.btn_AddStorage.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btn_AddStorage.Name = "btn_AddStorage";
            this.btn_AddStorage.Size = new System.Drawing.Size(124, 22);
            this.btn_AddStorage.Text = "Add Storage/Profile";
            this.btn_AddStorage.TextID = -1;
            // 
            // addPayablesStorageToolStripMenuItem
            // 
            this.addPayablesStorageToolStripMenuItem.Name = "addPayablesStorageToolStripMenuItem";
            this.addPayablesStorageToolStripMenuItem.Size = new System.Drawing.Size(204, 22);
            this.addPayablesStorageToolStripMenuItem.Text = "Add Payables Storage";
            this.addPayablesStorageToolStripMenuItem.TextID = -1;
            this.addPayablesStorageToolStripMenuItem.Click += new System.EventHandler(this.addPayablesStorageToolStripMenuItem_Click);
            // 
            // addReceivablesStorageToolStripMenuItem
            // 
            this.addReceivablesStorageToolStripMenuItem.Name = "addReceivablesStorageToolStripMenuItem";
            this.addReceivablesStorageToolStripMenuItem.Size = new System.Drawing.Size(204, 22);
            this.addReceivablesStorageToolStripMenuItem.Text = "Add Receivables Storage";
            this.addReceivablesStorageToolStripMenuItem.TextID = -1;
            this.addReceivablesStorageToolStripMenuItem.Click += new System.EventHandler(this.addReceivablesStorageToolStripMenuItem_Click);
            // 
            // addTransactionStorageToolStripMenuItem
            // 
            this.addTransactionStorageToolStripMenuItem.Name = "addTransactionStorageToolStripMenuItem";
            this.addTransactionStorageToolStripMenuItem.Size = new System.Drawing.Size(204, 22);
            this.addTransactionStorageToolStripMenuItem.Text = "Add Transaction Storage";
            this.addTransactionStorageToolStripMenuItem.TextID = -1;
            this.addTransactionStorageToolStripMenuItem.Click += new System.EventHandler(this.addTransactionStorageToolStripMenuItem_Click);
            // 
            // addReportStorageToolStripMenuItem
            // 
            this.addReportStorageToolStripMenuItem.Name = "addReportStorageToolStripMenuItem";
            this.addReportStorageToolStripMenuItem.Size = new System.Drawing.Size(204, 22);
            this.addReportStorageToolStripMenuItem.Text = "Add Report Storage";
            this.addReportStorageToolStripMenuItem.TextID = -1;
            this.addReportStorageToolStripMenuItem.Click += new System.EventHandler(this.addReportStorageToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(201, 6);
            // 
            // addProfileToolStripMenuItem
            // 
            this.addProfileToolStripMenuItem.Name = "addProfileToolStripMenuItem";
            this.addProfileToolStripMenuItem.Size = new System.Drawing.Size(204, 22);
            this.addProfileToolStripMenuItem.Text = "Add Profile";
            this.addProfileToolStripMenuItem.TextID = -1;
            this.addProfileToolStripMenuItem.Click += new System.EventHandler(this.addProfileToolStripMenuItem_Click);
            // 
            // btn_Migration
            // 
            this.btn_Migration.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btn_Migration.Image = ((System.Drawing.Image)(resources.GetObject("btn_Migration.Image")));
            this.btn_Migration.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btn_Migration.Name = "btn_Migration";
            this.btn_Migration.Size = new System.Drawing.Size(85, 22);
            this.btn_Migration.Text = "Import/Export";
            this.btn_Migration.TextID = -1;
            this.btn_Migration.Click += new System.EventHandler(this.btn_Migration_Click);
            // 
            // menu_listView
            // 
            this.menu_listView.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.editStorageToolStripMenuItem,
            this.deleteToolStripMenuItem,
            this.deactivateToolStripMenuItem,
            this.activateToolStripMenuItem,
            this.toolStripMenuItem2,
            this.exportStorageToolStripMenuItem,
            this.importStorageToolStripMenuItem,
            this.synchronizeStorageToolStripMenuItem});
            this.menu_listView.Name = "menu_listView";
            this.menu_listView.Size = new System.Drawing.Size(182, 164);
            // 
            // editStorageToolStripMenuItem
            // 
            this.editStorageToolStripMenuItem.Name = "editStorageToolStripMenuItem";
            this.editStorageToolStripMenuItem.Size = new System.Drawing.Size(181, 22);
            this.editStorageToolStripMenuItem.Text = "Edit Storage";
            this.editStorageToolStripMenuItem.TextID = -1;
            this.editStorageToolStripMenuItem.Click += new System.EventHandler(this.editStorageToolStripMenuItem_Click);
            // 
            // deleteToolStripMenuItem
            // 
            this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
            this.deleteToolStripMenuItem.Size = new System.Drawing.Size(181, 22);
            this.deleteToolStripMenuItem.Text = "Delete Storage";
            this.deleteToolStripMenuItem.TextID = -1;
            this.deleteToolStripMenuItem.Click += new System.EventHandler(this.deleteToolStripMenuItem_Click);
            // 
            // deactivateToolStripMenuItem
            // 
            this.deactivateToolStripMenuItem.Name = "deactivateToolStripMenuItem";
            this.deactivateToolStripMenuItem.Size = new System.Drawing.Size(181, 22);
            this.deactivateToolStripMenuItem.Text = "Deactivate Storage";
            this.deactivateToolStripMenuItem.TextID = -1;
            this.deactivateToolStripMenuItem.Click += new System.EventHandler(this.deactivateToolStripMenuItem_Click);
            // 
            // activateToolStripMenuItem
            // 
            this.activateToolStripMenuItem.Name = "activateToolStripMenuItem";
            this.activateToolStripMenuItem.Size = new System.Drawing.Size(181, 22);
            this.activateToolStripMenuItem.Text = "Activate Storage";
            this.activateToolStripMenuItem.TextID = -1;
            this.activateToolStripMenuItem.Click += new System.EventHandler(this.activateToolStripMenuItem_Click);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(178, 6);
            // 
            // exportStorageToolStripMenuItem
            // 
            this.exportStorageToolStripMenuItem.Name = "exportStorageToolStripMenuItem";
            this.exportStorageToolStripMenuItem.Size = new System.Drawing.Size(181, 22);
            this.exportStorageToolStripMenuItem.Text = "Export Storage";
            this.exportStorageToolStripMenuItem.TextID = -1;
            this.exportStorageToolStripMenuItem.Click += new System.EventHandler(this.exportStorageToolStripMenuItem_Click);
            // 
            // importStorageToolStripMenuItem
            // 
            this.importStorageToolStripMenuItem.Name = "importStorageToolStripMenuItem";
            this.importStorageToolStripMenuItem.Size = new System.Drawing.Size(181, 22);
            this.importStorageToolStripMenuItem.Text = "Import From File";
            this.importStorageToolStripMenuItem.TextID = -1;
            this.importStorageToolStripMenuItem.Click += new System.EventHandler(this.importStorageToolStripMenuItem_Click);
            // 
            // synchronizeStorageToolStripMenuItem
            // 
            this.synchronizeStorageToolStripMenuItem.Name = "synchronizeStorageToolStripMenuItem";
            this.synchronizeStorageToolStripMenuItem.Size = new System.Drawing.Size(181, 22);
            this.synchronizeStorageToolStripMenuItem.Text = "Synchronize Storage";
            this.synchronizeStorageToolStripMenuItem.TextID = -1;
            this.synchronizeStorageToolStripMenuItem.Click += new System.EventHandler(this.synchronizeStorageToolStripMenuItem_Click);
            // 
            // menu_Profiles
            // 
            this.menu_Profiles.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addPayablesStorageToolStripMenuItem1,
            this.addReceivablesStorageToolStripMenuItem1,
            this.addTransactionStorageToolStripMenuItem1,
            this.addReportStorageToolStripMenuItem1,
            this.toolStripMenuItem1,
            this.mi_EditProfile,
            this.mi_DeleteProfile});
            this.menu_Profiles.Name = "menu_listView";
            this.menu_Profiles.Size = new System.Drawing.Size(205, 142);
            // 
            // addPayablesStorageToolStripMenuItem1
            // 
            this.addPayablesStorageToolStripMenuItem1.Name = "addPayablesStorageToolStripMenuItem1";
            this.addPayablesStorageToolStripMenuItem1.Size = new System.Drawing.Size(204, 22);
            this.addPayablesStorageToolStripMenuItem1.Text = "Add Payables Storage";
            this.addPayablesStorageToolStripMenuItem1.TextID = -1;
            this.addPayablesStorageToolStripMenuItem1.Click += new System.EventHandler(this.addPayablesStorageToolStripMenuItem1_Click);
            // 
            // addReceivablesStorageToolStripMenuItem1
            // 
            this.addReceivablesStorageToolStripMenuItem1.Name = "addReceivablesStorageToolStripMenuItem1";
            this.addReceivablesStorageToolStripMenuItem1.Size = new System.Drawing.Size(204, 22);
            this.addReceivablesStorageToolStripMenuItem1.Text = "Add Receivables Storage";
            this.addReceivablesStorageToolStripMenuItem1.TextID = -1;
            this.addReceivablesStorageToolStripMenuItem1.Click += new System.EventHandler(this.addReceivablesStorageToolStripMenuItem1_Click);
            // 
            // addTransactionStorageToolStripMenuItem1
            // 
            this.addTransactionStorageToolStripMenuItem1.Name = "addTransactionStorageToolStripMenuItem1";
            this.addTransactionStorageToolStripMenuItem1.Size = new System.Drawing.Size(204, 22);
            this.addTransactionStorageToolStripMenuItem1.Text = "Add Transaction Storage";
            this.addTransactionStorageToolStripMenuItem1.TextID = -1;
            this.addTransactionStorageToolStripMenuItem1.Click += new System.EventHandler(this.addTransactionStorageToolStripMenuItem1_Click);
            // 
            // addReportStorageToolStripMenuItem1
            // 
            this.addReportStorageToolStripMenuItem1.Name = "addReportStorageToolStripMenuItem1";
            this.addReportStorageToolStripMenuItem1.Size = new System.Drawing.Size(204, 22);
            this.addReportStorageToolStripMenuItem1.Text = "Add Report Storage";
            this.addReportStorageToolStripMenuItem1.TextID = -1;
            this.addReportStorageToolStripMenuItem1.Click += new System.EventHandler(this.addReportStorageToolStripMenuItem1_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(201, 6);
            // 
            // mi_EditProfile
            // 
            this.mi_EditProfile.Name = "mi_EditProfile";
            this.mi_EditProfile.Size = new System.Drawing.Size(204, 22);
            this.mi_EditProfile.Text = "Edit Profile";
            this.mi_EditProfile.TextID = -1;
            this.mi_EditProfile.Click += new System.EventHandler(this.mi_EditProfile_Click);
            // 
            // mi_DeleteProfile
            // 
            this.mi_DeleteProfile.Name = "mi_DeleteProfile";
            this.mi_DeleteProfile.Size = new System.Drawing.Size(204, 22);
            this.mi_DeleteProfile.Text = "Delete Profile";
            this.mi_DeleteProfile.TextID = -1;
            this.mi_DeleteProfile.Click += new System.EventHandler(this.mi_DeleteProfile_Click);
            // 
            // tv_Storages
            // 
            this.tv_Storages.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tv_Storages.Location = new System.Drawing.Point(0, 30);
            this.tv_Storages.Name = "tv_Storages";
            this.tv_Storages.Size = new System.Drawing.Size(627, 88);
            this.tv_Storages.TabIndex = 4;
            this.tv_Storages.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tv_Storages_AfterSelect);
            this.tv_Storages.MouseClick += new System.Windows.Forms.MouseEventHandler(this.tv_Storages_MouseClick);
            this.tv_Storages.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.lvStorages_MouseDoubleClick);
            this.tv_Storages.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.tvStorages_PreviewKeyDown);
            // 
            // DMSStoragesControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tv_Storages);
            this.Controls.Add(this.panelTop);
            this.Name = "DMSStoragesControl";
            this.Size = new System.Drawing.Size(627, 118);
            this.panelTop.ResumeLayout(false);
            this.panelTop.PerformLayout();
            this.tb_Main.ResumeLayout(false);
            this.tb_Main.PerformLayout();
            this.menu_listView.ResumeLayout(false);
            this.menu_Profiles.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion


    }
}
