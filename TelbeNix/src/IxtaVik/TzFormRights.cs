/*
 * Shows and edits the rights of one user group in a dialog. FillData reads the group's name and
 * its Sar string, parses the string into a SaR object, and builds a tree with three roots:
 * administration and client rights grouped by access area (with report types under the
 * client-report area), and one node per module. Selecting a node brings one of three right-hand
 * panels to the front and sets its checkboxes from the TzSarInfo items found in node Tags. The
 * CheckedChanged handlers write the box states back into the access of those same items, and event
 * lockers keep code-driven checkbox changes from being written back. Finish serialises sar and
 * sends it through the query manager, so FillData must run first and the form must come from the
 * manager constructor.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using PelriDor;

namespace IxtaVik
{
    /// <summary>
    /// Dialog built around one SaR instance, in which the tree, the checkboxes and the Finish query
    /// all read or change the same rights data.
    /// </summary>
    public class TzFormRights : TzForm
    {
        private TzButton btn_Cancel;
        private TzButton btn_Finish;
        private Panel pnl_Bottom;
        private SplitContainer splitContainer;

        /// <summary>
        /// The type of each node's Tag decides how AfterSelect and the handlers treat it:
        /// TzSarKind, TzSarGroup or TzReportGroup for aggregate nodes, TzSarInfo for single rights,
        /// and TzAccessModule for module nodes.
        /// </summary>
        private TreeView tv_Rights;
        #region SIUD
        /// <summary>
        /// All four checkboxes share chb_Access_CheckedChanged, which tells them apart by the
        /// sender.
        /// </summary>
        private TzCheckBox chb_Delete;
        private TzCheckBox chb_Update;
        private TzCheckBox chb_Insert;
        private TzCheckBox chb_Select;
        #endregion
        #region Sar description
        private TzTextBox tb_SarDescription;
        private TzLabel lbl_SarDescription;

        /// <summary>
        /// Read-only; AfterSelect fills it with the item's module name and stores the module enum
        /// in its Tag for btn_GoToModule_Click.
        /// </summary>
        private TzTextBox tb_SarModule;
        private TzLabel lbl_SarModule;
        #endregion
        private Panel pnl_Up;
        private Panel pnl_Sar;
        private Panel pnl_Modules;
        private Panel pnl_None;
        private TzTextBox tb_ModuleDescription;
        private TzLabel lbl_ModuleDescription;
        #region Available
        /// <summary>
        /// Disabled in the designer and with no CheckedChanged handler, so it only displays license
        /// state and needs no locker.
        /// </summary>
        private TzCheckBox chb_AvailableLicense;
        /// <summary>
        /// Its CheckedChanged handler grants or removes all four rights for every item of the
        /// selected module.
        /// </summary>
        private TzCheckBox chb_AvailableGroup;
        #endregion
        private ImageList treeImageList;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Shown only while an item node is selected, which is the only time tb_SarModule.Tag holds
        /// a module.
        /// </summary>
        private TzButton btn_GoToModule;

        /// <summary>
        /// Empty until FillData runs. btn_Finish_Click treats empty as nothing to send, and
        /// FillData compares it with "Administrator" to make the rights read-only.
        /// </summary>
        private string userGroupName = string.Empty;
        /// <summary>
        /// Used only by btn_Finish_Click to send the query.
        /// </summary>
        private IQueryManager manager;
        /// <summary>
        /// Parsed from the group's Sar column in FillData. The item node Tags hold the TzSarInfo
        /// objects enumerated from it, and btn_Finish_Click serialises it back with SarToString.
        /// </summary>
        private SaR sar;

        /// <summary>
        /// These lockers stop the CheckedChanged handlers from writing rights back while code sets
        /// the checkboxes itself. Every Lock() below is paired with an Unlock().
        /// </summary>
        private TzEventLocker lockRadioButtons = new TzEventLocker(lockDefault: true);
        /// <summary>
        /// Guards chb_Access_CheckedChanged. It is held while RefreshChecks, AfterSelect or the
        /// handler itself changes the four access boxes.
        /// </summary>
        private TzEventLocker lockCheckBoxes = new TzEventLocker(lockDefault: true);
        /// <summary>
        /// Guards chb_AvailableGroup_CheckedChanged. It is held while AfterSelect shows the
        /// aggregated group state.
        /// </summary>
        private TzEventLocker lockCheckAvailable = new TzEventLocker(lockDefault: true);
        private Panel panelGotoModule;
        /// <summary>
        /// CheckboxProcessing changes its height, and because it is docked to the top,
        /// panelGotoModule moves up or down with it.
        /// </summary>
        private Panel panelSIUD;
        private Panel panelDescription;
        #region Construction / Destruction
        /// <summary>
        /// This constructor leaves manager null, so Finish can only be used on a form built with
        /// the other constructor.
        /// </summary>
        public TzFormRights()
        {}

        /// <summary>
        /// Stores the manager that btn_Finish_Click needs, then builds the controls through
        /// InitForm.
        /// </summary>
        public TzFormRights(IQueryManager manager)
            : base(false, true)
        {
            this.manager = manager;

            InitForm();
        }

        /// <summary>
        /// The images are loaded after InitializeComponent because that call creates treeImageList.
        /// Clearing the list first ensures the eleven bitmaps start at index 0.
        /// </summary>
        protected override void InitForm()
        {
            base.InitForm();

            InitializeComponent();

            // load Tree Node Images
            treeImageList.Images.Clear();
            // The order of these images is an index contract: sarGroup.ImageIndex points into this
            // list, and index 0 (Blank) is also the tree's default image.
            treeImageList.Images.Add(TelbeNix.Properties.Resources.Blank.ToBitmap());
            treeImageList.Images.Add(TelbeNix.Properties.Resources.NavClient.ToBitmap());
            treeImageList.Images.Add(TelbeNix.Properties.Resources.NavMasterData.ToBitmap());
            treeImageList.Images.Add(TelbeNix.Properties.Resources.NavCOA.ToBitmap());
            treeImageList.Images.Add(TelbeNix.Properties.Resources.NavPartyAddress.ToBitmap());
            treeImageList.Images.Add(TelbeNix.Properties.Resources.NavGeneralLedger.ToBitmap());
            treeImageList.Images.Add(TelbeNix.Properties.Resources.NavReceivables.ToBitmap());
            treeImageList.Images.Add(TelbeNix.Properties.Resources.NavPayables.ToBitmap());
            treeImageList.Images.Add(TelbeNix.Properties.Resources.NavConsolidation.ToBitmap());
            treeImageList.Images.Add(TelbeNix.Properties.Resources.NavBudget.ToBitmap());
            treeImageList.Images.Add(TelbeNix.Properties.Resources.NavSystemReporting.ToBitmap());
        }

        protected override void DoneForm()
        {
            base.DoneForm();
        }
        #endregion

        #region Protected methods
        /// <summary>
        /// Text IDs replace the designer texts. CheckboxProcessing later switches chb_Select
        /// between 280605 and 280614, depending on whether the selected item is simple.
        /// </summary>
        protected override void Localization()
        {
            base.Localization();

            TextID = 280600; // User rights

            chb_AvailableGroup.TextID = 280601; // Available for Group
            chb_AvailableLicense.TextID = 280602; // Available in License
            chb_Delete.TextID = 280603; // Delete
            chb_Insert.TextID = 280604; // Insert
            chb_Select.TextID = 280605; // Select
            chb_Update.TextID = 280606; // Update
            lbl_ModuleDescription.TextID = 280607; // Description
            lbl_SarDescription.TextID = 280608; // Description
            lbl_SarModule.TextID = 280609; // Module

            btn_Cancel.TextID = 205003;
            btn_Finish.TextID = 205004;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Builds the tree from a DataSet that holds a UserGroup table. tv_Rights.Nodes is not
        /// cleared here, so the method expects to run once on an empty tree, before the user
        /// selects anything.
        /// </summary>
        public void FillData(DataSet ds)
        {
            var userGroupTable = new TzDataTable(TzTable.UserGroup, ds);
            // Only the first row of the UserGroup table is read, so an empty table throws here
            // before anything is shown.
            var userGroup = userGroupTable.Rows[0];

            // The trimmed name is both compared with "Administrator" below and sent back unchanged
            // by btn_Finish_Click.
            userGroupName = userGroup[TzUserGroupFilter.Name].StringTrimValue;

            // Every later edit changes this object; btn_Finish_Click turns it back into a string
            // with SarToString.
            sar = new SaR(userGroup[TzUserGroupFilter.Sar].StringValue);

            // The Administrator group is matched case-insensitively and its whole right-hand side
            // is disabled, so its rights can be viewed but never edited here.
            splitContainer.Panel2.Enabled = !TzIxtaVikHelper.EqualNoCase(userGroupName, "Administrator"); // Administrator is read only !!!

            // fill tree navigator
            var rootAdministration = new TreeNode(TzLocalization.CreateText(280612, "User rights")); // User Rights
            // A TzSarKind Tag makes AfterSelect treat the root as an aggregate, so its boxes
            // summarise every item below it.
            rootAdministration.Tag = TzSarKind.Administration;
            rootAdministration.ImageIndex = -1; // No icon
            rootAdministration.SelectedImageIndex = -1; // No icon
            rootAdministration.Expand();

            // With no ImageIndex set, a TreeNode falls back to the TreeView's ImageIndex, which
            // the designer sets to 0, the Blank image.
            var rootClient = new TreeNode(TzLocalization.CreateText(280611, "Client rights")); // Client rights
            rootClient.Tag = TzSarKind.Client;
            rootClient.Expand();

            // One dictionary serves both roots. An area's node is placed under the root of the
            // first item met in that area, and later items of the same area join that node
            // whatever their kind.
            var nodeDictionary = new Dictionary<TzGroupAccessArea, TreeNode>();
            var reportNodeDictionary = new Dictionary<TzReportGroup, TreeNode>();
            foreach ( TzSarInfo sarInfo in sar )
            {
                // Items of kind Undefined are not shown in the tree.
                if ( sarInfo.kind == TzSarKind.Undefined )
                    continue; // skip if Undefined

                // Any kind other than Administration is placed under the client root.
                var rootNode = sarInfo.kind == TzSarKind.Administration ? rootAdministration : rootClient;

                // group levels
                TreeNode nodePointer = null;

                // Each group access area gets one node, created the first time an item of that
                // area is met.
                if ( nodeDictionary.ContainsKey(sarInfo.GroupAccessArea) )
                    nodePointer = nodeDictionary[sarInfo.GroupAccessArea];
                else
                {
                    // add group node
                    var sarGroup = sar[sarInfo.GroupAccessArea];
                    // The group node's text comes from the sar entry for the area, and its Tag
                    // from sar indexed by that group's GroupArea.
                    nodePointer = new TreeNode(sarGroup.Name);
                    nodePointer.Tag = sar[sarGroup.GroupArea];

                    rootNode.Nodes.Add(nodePointer);
                    // sarGroup.ImageIndex must be a valid index into the eleven images loaded in
                    // InitForm, 0 to 10.
                    nodePointer.ImageIndex = nodePointer.SelectedImageIndex = sarGroup.ImageIndex;

                    nodeDictionary.Add(sarInfo.GroupAccessArea, nodePointer);
                }

                // add items
                var itemNode = new TreeNode(sarInfo.areaName);
                // This Tag is what GetSarItems collects and what AfterSelect matches as a single
                // right.
                itemNode.Tag = sarInfo;

                nodePointer.Nodes.Add(itemNode);
            }

            // report groups
            var reportTypesNode = new TreeNode(TzLocalization.CreateText(280613, "Report Types")); // Report Types
            // TzReportGroup.Undefined makes this node an aggregate in AfterSelect, so its boxes
            // summarise every report item below it.
            reportTypesNode.Tag = TzReportGroup.Undefined;
            // This relies on the loop above having created the AdministrationClientReport group
            // node; if no sar item falls in that area, the indexer throws KeyNotFoundException.
            nodeDictionary[TzGroupAccessArea.AdministrationClientReport].Nodes.Add(reportTypesNode);

            // Report items come from their own collection, and unlike the loop above this one has
            // no Undefined-kind filter.
            foreach ( TzSarInfo sarInfo in sar.ReportItems )
            {
                // group levels
                TreeNode nodePointer = null;

                // Report groups are built the same way, under the "Report Types" node.
                if ( reportNodeDictionary.ContainsKey(sarInfo.ReportGroup) )
                    nodePointer = reportNodeDictionary[sarInfo.ReportGroup];
                else
                {
                    // add group node
                    nodePointer = new TreeNode(sarInfo.groupAreaName);
                    // The report-group enum value as Tag also makes each report group node an
                    // aggregate.
                    nodePointer.Tag = sarInfo.ReportGroup;

                    reportTypesNode.Nodes.Add(nodePointer);
                    reportNodeDictionary.Add(sarInfo.ReportGroup, nodePointer);
                }

                // add items
                var itemNode = new TreeNode(sarInfo.areaName);
                itemNode.Tag = sarInfo;

                nodePointer.Nodes.Add(itemNode);
            }

            // add Modules
            var rootModules = new TreeNode(TzLocalization.CreateText(280610, "Modules")); // Modules
            // AfterSelect and chb_AvailableGroup_CheckedChanged read this Undefined Tag as "all
            // modules".
            rootModules.Tag = TzAccessModule.Undefined;

            // Each value returned becomes one child node, in the order GetEnums yields them.
            var modules = TzAttributProvider.GetEnums(typeof( TzAccessModule ));
            foreach ( TzAccessModule module in modules )
            {
                // Undefined is reserved as the Tag of the Modules root, so it gets no node of its
                // own.
                if ( module == TzAccessModule.Undefined )
                    continue; // skip Undefined

                // The enum value in the Tag is what btn_GoToModule_Click and the module handlers
                // compare.
                var moduleNode = new TreeNode(TzLocalization.GetEnumText(module));
                moduleNode.Tag = module;

                rootModules.Nodes.Add(moduleNode);
            }

            // The order of these three roots matters: btn_GoToModule_Click finds the module nodes
            // as tv_Rights.Nodes[2].
            tv_Rights.Nodes.Add(rootAdministration);
            tv_Rights.Nodes.Add(rootClient);
            tv_Rights.Nodes.Add(rootModules);
        }

        // for SIUD
        private void RefreshChecks(System.Windows.Forms.TreeNode node)
        {
            // Without the lock, setting CheckState below would raise chb_Access_CheckedChanged,
            // and that would write the summary state back into every item under the node.
            lockCheckBoxes.Lock();

            bool isAccessedAll = true;
            bool isAccessedAny = false;

            bool isInsertAll = true;
            bool isInsertAny = false;

            bool isUpdateAll = true;
            bool isUpdateAny = false;

            bool isDeleteAll = true;
            bool isDeleteAny = false;

            // Items are collected recursively through all descendants, not just direct children.
            var items = GetSarItems(node);
            // Example: three items where two have Select. Then isAccessedAny becomes true and
            // isAccessedAll false, so chb_Select ends Indeterminate.
            foreach ( TzSarInfo sarInfo in items )
            {
                // Masking the access flags with one right leaves a nonzero value only when that
                // bit is set, and Convert.ToBoolean turns nonzero into true.
                if ( Convert.ToBoolean(sarInfo.access & TzAccessMethod.Select) )
                    isAccessedAny = true;
                else
                    isAccessedAll = false;

                if ( Convert.ToBoolean(sarInfo.access & TzAccessMethod.Insert) )
                    isInsertAny = true;
                else
                    isInsertAll = false;

                if ( Convert.ToBoolean(sarInfo.access & TzAccessMethod.Update) )
                    isUpdateAny = true;
                else
                    isUpdateAll = false;

                if ( Convert.ToBoolean(sarInfo.access & TzAccessMethod.Delete) )
                    isDeleteAny = true;
                else
                    isDeleteAll = false;
            }

            // Each box is tri-state: Checked if every item under the node has the right,
            // Indeterminate if only some do, Unchecked if none do. A node with no items also ends
            // up Unchecked, because "any" stays false.
            chb_Select.CheckState = isAccessedAny ? isAccessedAll ? CheckState.Checked : CheckState.Indeterminate : CheckState.Unchecked;
            chb_Insert.CheckState = isInsertAny ? isInsertAll ? CheckState.Checked : CheckState.Indeterminate : CheckState.Unchecked;
            chb_Update.CheckState = isUpdateAny ? isUpdateAll ? CheckState.Checked : CheckState.Indeterminate : CheckState.Unchecked;
            chb_Delete.CheckState = isDeleteAny ? isDeleteAll ? CheckState.Checked : CheckState.Indeterminate : CheckState.Unchecked;

            lockCheckBoxes.Unlock();
        }

        /// <summary>
        /// Collects items in pre-order: a node's own item first, then each child's subtree in
        /// order.
        /// </summary>
        private List<TzSarInfo> GetSarItems(System.Windows.Forms.TreeNode node)
        {
            var result = new List<TzSarInfo>();
            GetSarItems(result, node);

            return result;
        }

        /// <summary>
        /// Recursive helper. Nodes whose Tag is not a TzSarInfo add nothing themselves, but their
        /// children are still visited.
        /// </summary>
        private void GetSarItems(List<TzSarInfo> list, System.Windows.Forms.TreeNode node)
        {
            if ( node.Tag is TzSarInfo )
                list.Add(node.Tag as TzSarInfo);

            foreach ( TreeNode item in node.Nodes )
                GetSarItems(list, item);
        }

        /// <summary>
        /// For simple (single checkbox) or full CRUD Sar item
        /// </summary>
        private void CheckboxProcessing(bool isSimple)
        {
            // Changes only visibility, height and label text, not the check state, so callers may
            // run it before taking lockCheckBoxes.
            if ( isSimple )
            {
                // The heights fit one checkbox for simple items and four for CRUD items.
                panelSIUD.Height = 32;
                chb_Select.Visible = true;
                chb_Insert.Visible = false;
                chb_Update.Visible = false;
                chb_Delete.Visible = false;
                chb_Select.Text = "Allowed";
                chb_Select.TextID = 280614; // Allowed
            }
            else
            {
                panelSIUD.Height = 100;
                chb_Select.Visible = true;
                chb_Insert.Visible = true;
                chb_Update.Visible = true;
                chb_Delete.Visible = true;
                chb_Select.Text = "Select";
                chb_Select.TextID = 280605; // Select
            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Chooses the right-hand panel from the selected node's Tag and fills its boxes under the
        /// matching locker.
        /// </summary>
        private void tv_Rights_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // In the designer no data is loaded, so only the panel is shown.
            if ( DesignMode )
            {
                pnl_Sar.BringToFront();
                return;
            }

            var node = e.Node;

            // A node with a kind, group or report-group Tag aggregates the rights of all items
            // below it, so Select is shown as a CRUD box.
            if ( node.Tag is TzSarKind || node.Tag is TzSarGroup || node.Tag is TzReportGroup )
            {
                pnl_Sar.BringToFront();
                // The module field and the jump button are hidden, because a group spans several
                // modules.
                lbl_SarModule.Visible = tb_SarModule.Visible = btn_GoToModule.Visible = false;
                // Aggregate nodes always show all four boxes, even if every item below them is
                // simple.
                CheckboxProcessing(false);
                RefreshChecks(node);
            }
            else if ( node.Tag is TzSarInfo )
            {
                pnl_Sar.BringToFront();
                lbl_SarModule.Visible = tb_SarModule.Visible = btn_GoToModule.Visible = true;

                TzSarInfo sarInfo = (TzSarInfo)node.Tag;

                // Sets the panel layout before the locked block fills the boxes for this item.
                CheckboxProcessing(sarInfo.IsSimple);

                lockCheckBoxes.Lock();

                // For a simple item, Select shows whether access shares any bit with Full. Insert,
                // Update and Delete are then set from their own bits below.
                if ( sarInfo.IsSimple )
                    chb_Select.Checked = chb_Insert.Checked = chb_Update.Checked = chb_Delete.Checked = Convert.ToBoolean(sarInfo.access & TzAccessMethod.Full);
                else
                    chb_Select.Checked = Convert.ToBoolean(sarInfo.access & TzAccessMethod.Select);

                // CheckState is set explicitly so that an Indeterminate state left over from a
                // group node is cleared. Assigning Checked alone may leave it unchanged.
                chb_Select.CheckState = chb_Select.Checked ? CheckState.Checked : CheckState.Unchecked;

                chb_Insert.Checked = Convert.ToBoolean(sarInfo.access & TzAccessMethod.Insert);
                chb_Insert.CheckState = chb_Insert.Checked ? CheckState.Checked : CheckState.Unchecked;

                chb_Update.Checked = Convert.ToBoolean(sarInfo.access & TzAccessMethod.Update);
                chb_Update.CheckState = chb_Update.Checked ? CheckState.Checked : CheckState.Unchecked;

                chb_Delete.Checked = Convert.ToBoolean(sarInfo.access & TzAccessMethod.Delete);
                chb_Delete.CheckState = chb_Delete.Checked ? CheckState.Checked : CheckState.Unchecked;

                lockCheckBoxes.Unlock();

                // The module name is shown, and the enum kept in the Tag lets btn_GoToModule_Click
                // find the matching module node.
                tb_SarModule.Text = sarInfo.moduleName;
                tb_SarModule.Tag = sarInfo.module;
            }
            else if ( node.Tag is TzAccessModule )
            {
                // Module nodes show whether the group may use the module and whether the license
                // includes it, rather than the four access boxes.
                TzAccessModule module = (TzAccessModule)node.Tag;

                bool isAccessedAll = true;
                bool isAccessedAny = false;
                bool isLicensedAll = true;
                bool isLicensedAny = false;

                if ( module == TzAccessModule.Undefined ) // Root
                {
                    // for Available in group
                    foreach ( TzSarInfo item in sar )
                    {
                        // Items of kind Undefined are skipped, as in FillData, so they never
                        // affect the module state.
                        if ( item.kind == TzSarKind.Undefined )
                            continue; // Skip rights level


                        // Example on the root: if 5 of 8 counted items are Accessed, isAccessedAny
                        // becomes true and isAccessedAll false, so the group box shows
                        // Indeterminate.
                        if ( item.Accessed )
                            isAccessedAny = true;
                        else
                            isAccessedAll = false;


                        // On the root, licensing is counted per item. A module with many items
                        // therefore weighs more, and the result can be Indeterminate.
                        if ( sar.IsModuleLicensed(item.module) )
                            isLicensedAny = true;
                        else
                            isLicensedAll = false;
                    }

                    // No lock is needed here, because this box has no CheckedChanged handler.
                    chb_AvailableLicense.CheckState = isLicensedAny ? isLicensedAll ? CheckState.Checked : CheckState.Indeterminate : CheckState.Unchecked;

                    // processed GUI switches only
                    lockCheckAvailable.Lock();
                    // The lock is needed because setting the group box here must only display
                    // state; without it, chb_AvailableGroup_CheckedChanged would overwrite the
                    // rights.
                    chb_AvailableGroup.CheckState = isAccessedAny ? isAccessedAll ? CheckState.Checked : CheckState.Indeterminate : CheckState.Unchecked;
                    lockCheckAvailable.Unlock();

                    // The root's box stays enabled, and toggling it in
                    // chb_AvailableGroup_CheckedChanged affects every module.
                    chb_AvailableGroup.Enabled = true;

                }
                else
                {
                    // for Available in group
                    foreach ( TzSarInfo item in sar )
                    {
                        // Only items of the selected module are counted, so other modules never
                        // affect this box.
                        if ( item.kind == TzSarKind.Undefined || item.module != module )
                            continue; // Skip rights level

                        if ( item.Accessed )
                            isAccessedAny = true;
                        else
                            isAccessedAll = false;
                    }

                    // Licensing is one value per module here, so this box is never Indeterminate,
                    // unlike on the root.
                    isLicensedAny = sar.IsModuleLicensed(module);

                    chb_AvailableLicense.CheckState = isLicensedAny ? CheckState.Checked : CheckState.Unchecked;

                    // processed GUI switches only
                    lockCheckAvailable.Lock();
                    chb_AvailableGroup.CheckState = isAccessedAny ? isAccessedAll ? CheckState.Checked : CheckState.Indeterminate : CheckState.Unchecked;
                    lockCheckAvailable.Unlock();

                    // Outside debug mode the Administration module's group box is disabled, so its
                    // rights cannot be toggled as a whole from this panel.
                    if ( TzTypesSettings.isDebugMode )
                        chb_AvailableGroup.Enabled = true;
                    else
                        chb_AvailableGroup.Enabled = module == TzAccessModule.Administration ? false : true;
                }

                pnl_Modules.BringToFront();
            }
            else
            {
                // Any other Tag shows the empty panel.
                pnl_None.BringToFront();
            }
        }

        /// <summary>
        /// First keeps the boxes consistent with one another under the lock, then writes the
        /// resulting box states into the selected item or into every item under an aggregate node.
        /// </summary>
        private void chb_Access_CheckedChanged(object sender, EventArgs e)
        {
            var node = tv_Rights.SelectedNode;
            // Returns early for code-driven changes and when no node is selected, so only user
            // clicks change rights.
            if ( node == null || lockCheckBoxes.Locked )
                return;

            // Select toggles the others
            if ( sender.Equals(chb_Select) )
            {
                if ( chb_Select.Checked )
                {
                    // Only simple items turn on the other three boxes. Their access becomes Full
                    // only when all four boxes are checked. For CRUD items and groups, checking
                    // Select grants Select alone.
                    if ( node.Tag is TzSarInfo && ((TzSarInfo)node.Tag).IsSimple )
                    {
                        // The lock stops these three assignments from re-entering this handler.
                        // The write-back below then reads all four final states at once.
                        lockCheckBoxes.Lock();
                        chb_Insert.Checked =
                            chb_Update.Checked =
                            chb_Delete.Checked = true;
                        lockCheckBoxes.Unlock();
                    }
                }
                else
                {
                    // Clearing Select removes every right, since no other right can exist without
                    // Select.
                    lockCheckBoxes.Lock();
                    chb_Insert.Checked =
                    chb_Update.Checked =
                    chb_Delete.Checked = false;
                    lockCheckBoxes.Unlock();
                }
            }
            else
            {
                // Checking Insert, Update or Delete implies Select, so Select is turned on with
                // it.
                if ( sender is TzCheckBox && (sender as TzCheckBox).Checked && !chb_Select.Checked )
                {
                    lockCheckBoxes.Lock();
                    chb_Select.Checked = true;
                    lockCheckBoxes.Unlock();
                }
            }

            // backward processing
            if ( node.Tag is TzSarKind || node.Tag is TzSarGroup || node.Tag is TzReportGroup )
            {
                // move group sar access to children

                foreach ( TzSarInfo sarNode in GetSarItems(node) )
                {
                    // The current box states overwrite every item under the group, including items
                    // that differed. An Indeterminate box reads as Checked, so the right is then
                    // granted to all of them.
                    if ( sarNode.IsSimple )
                        sarNode.access = chb_Select.Checked && chb_Insert.Checked && chb_Update.Checked && chb_Delete.Checked ?
                                        TzAccessMethod.Full :
                                        TzAccessMethod.None;
                    else
                    {
                        // CRUD
                        sarNode.access = TzAccessMethod.None;

                        if ( chb_Select.Checked )
                            sarNode.access |= TzAccessMethod.Select;

                        if ( chb_Insert.Checked )
                            sarNode.access |= TzAccessMethod.Insert;

                        if ( chb_Update.Checked )
                            sarNode.access |= TzAccessMethod.Update;

                        if ( chb_Delete.Checked )
                            sarNode.access |= TzAccessMethod.Delete;
                    }
                }
            }
            else if ( node.Tag is TzSarInfo )
            {
                // Only the selected item changes here; the rights of its siblings and of its group
                // node are left as they were.
                var sarInfo = (TzSarInfo)node.Tag;

                // Same rule as for groups, applied to the single selected item.
                if ( sarInfo.IsSimple )
                    sarInfo.access = chb_Select.Checked && chb_Insert.Checked && chb_Update.Checked && chb_Delete.Checked ?
                                    TzAccessMethod.Full :
                                    TzAccessMethod.None;
                else
                {
                    // CRUD
                    sarInfo.access = TzAccessMethod.None;

                    if ( chb_Select.Checked )
                        sarInfo.access |= TzAccessMethod.Select;

                    if ( chb_Insert.Checked )
                        sarInfo.access |= TzAccessMethod.Insert;

                    if ( chb_Update.Checked )
                        sarInfo.access |= TzAccessMethod.Update;

                    if ( chb_Delete.Checked )
                        sarInfo.access |= TzAccessMethod.Delete;
                }
            }
        }

        // for CRUD for independent modules
        private void chb_AvailableGroup_CheckedChanged(object sender, EventArgs e)
        {
            // Acts only on user clicks. AfterSelect holds lockCheckAvailable while it shows the
            // aggregated state.
            var node = tv_Rights.SelectedNode;
            if ( node == null || lockCheckAvailable.Locked )
                return;

            // The cast assumes a module node is selected. This handler only acts while pnl_Modules
            // is in front, and AfterSelect brings it there only for module nodes.
            var module = (TzAccessModule)node.Tag;
            // Items of kind Undefined are skipped, matching the counting in AfterSelect, so the
            // box and the rights it changes cover the same items.
            foreach ( TzSarInfo item in sar )
            {
                if ( item.kind == TzSarKind.Undefined )
                    continue; // Skip rights level

                // Undefined is the Modules root, so toggling it grants or removes all four rights
                // on every item of every module.
                if ( item.module == module || module == TzAccessModule.Undefined )
                {
                    // Any finer CRUD choice on the affected items is replaced by all rights or
                    // none.
                    if ( chb_AvailableGroup.Checked )
                        item.access = TzAccessMethod.Select | TzAccessMethod.Insert | TzAccessMethod.Update | TzAccessMethod.Delete;
                    else
                        item.access = TzAccessMethod.None;
                }
            }
        }

        /// <summary>
        /// Jumps from an item node to its module node, using the module that AfterSelect stored in
        /// tb_SarModule.Tag.
        /// </summary>
        private void btn_GoToModule_Click(object sender, EventArgs e)
        {
            var module = (TzAccessModule)tb_SarModule.Tag;
            // Nodes[2] is the Modules root only because FillData adds it as the third root.
            foreach ( TreeNode node in tv_Rights.Nodes[2].Nodes )
            {
                // The module nodes are compared by enum value. If no node matches, the selection
                // is left unchanged.
                if ( (TzAccessModule)node.Tag == module )
                {
                    // SelectedNode here is always an item node, because this button is visible
                    // only for TzSarInfo nodes, so Parent exists. Collapsing it keeps the tree
                    // compact after the jump.
                    tv_Rights.SelectedNode.Parent.Collapse();
                    // Setting SelectedNode raises AfterSelect, which brings pnl_Modules to the
                    // front and fills its boxes for this module.
                    tv_Rights.SelectedNode = node;
                    break;
                }
            }
        }

        /// <summary>
        /// btn_Cancel is also the form's CancelButton, so Escape closes the dialog the same way and
        /// sends nothing.
        /// </summary>
        private void btn_Cancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Sends the edited rights for the group named in userGroupName. It relies on manager
        /// having been set by the constructor.
        /// </summary>
        private void btn_Finish_Click(object sender, EventArgs e)
        {
            // An empty group name means FillData was never run or the row had no name, so the
            // dialog closes without sending anything.
            if ( string.IsNullOrEmpty(userGroupName) )
            {
                Close();
                return;
            }

            // The query is disposed when this block ends, whether or not the server accepts it.
            using ( var query = new TzQuery(this, TzCommand.Rights) )
            {
                var userGroup = new TzDataRow(TzTable.UserGroup);
                userGroup[TzUserGroupFilter.Name].Value = userGroupName;
                // The whole edited rights set is serialised back into a single Sar value. Only
                // Name and Sar are exported to the server.
                userGroup[TzUserGroupFilter.Sar].Value = sar.SarToString();

                // The filter flags are OR-ed, so EmptyFilter combined with Name and Sar exports
                // just those two columns into the query's DataSet.
                query.DS.Tables.Add(userGroup.ExportToDataTable(TzFilter.EmptyFilter |
                                                        TzUserGroupFilter.Name |
                                                        TzUserGroupFilter.Sar));

                // The result is disposed before this method returns, after its Result code has
                // been read.
                using ( var result = manager.ProcessQuery(query) )
                {
                    // On any error result the dialog stays open, so the user keeps the edits and
                    // can retry or cancel.
                    if ( result.Result == TzCommandError.OK )
                        Close();
                }
            }
        }
        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.pnl_Bottom = new System.Windows.Forms.Panel();
            this.btn_Finish = new PelriDor.TzButton();
            this.btn_Cancel = new PelriDor.TzButton();
            this.splitContainer = new System.Windows.Forms.SplitContainer();
            this.tv_Rights = new System.Windows.Forms.TreeView();
            this.treeImageList = new System.Windows.Forms.ImageList(this.components);
            this.pnl_Sar = new System.Windows.Forms.Panel();
            this.panelGotoModule = new System.Windows.Forms.Panel();
            this.lbl_SarModule = new PelriDor.TzLabel();
            this.tb_SarModule = new PelriDor.TzTextBox();
            this.btn_GoToModule = new PelriDor.TzButton();
            this.panelSIUD = new System.Windows.Forms.Panel();
            this.chb_Select = new PelriDor.TzCheckBox();
            this.chb_Update = new PelriDor.TzCheckBox();
            this.chb_Delete = new PelriDor.TzCheckBox();
            this.chb_Insert = new PelriDor.TzCheckBox();
            this.panelDescription = new System.Windows.Forms.Panel();
            this.lbl_SarDescription = new PelriDor.TzLabel();
            this.tb_SarDescription = new PelriDor.TzTextBox();
            this.pnl_None = new System.Windows.Forms.Panel();
            this.pnl_Modules = new System.Windows.Forms.Panel();
            this.tb_ModuleDescription = new PelriDor.TzTextBox();
            this.lbl_ModuleDescription = new PelriDor.TzLabel();
            this.chb_AvailableLicense = new PelriDor.TzCheckBox();
            this.chb_AvailableGroup = new PelriDor.TzCheckBox();
            this.pnl_Up = new System.Windows.Forms.Panel();
            this.pnl_Bottom.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).BeginInit();
            this.splitContainer.Panel1.SuspendLayout();
            this.splitContainer.Panel2.SuspendLayout();
            this.splitContainer.SuspendLayout();
            this.pnl_Sar.SuspendLayout();
            this.panelGotoModule.SuspendLayout();
            this.panelSIUD.SuspendLayout();
            this.panelDescription.SuspendLayout();
            this.pnl_Modules.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnl_Bottom
            // 
            this.pnl_Bottom.Controls.Add(this.btn_Finish);
            this.pnl_Bottom.Controls.Add(this.btn_Cancel);
            this.pnl_Bottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnl_Bottom.Location = new System.Drawing.Point(0, 438);
            this.pnl_Bottom.Name = "pnl_Bottom";
            this.pnl_Bottom.Size = new System.Drawing.Size(584, 48);
            this.pnl_Bottom.TabIndex = 3;
            // 
            // btn_Finish
            // 
            this.btn_Finish.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_Finish.BackColor = System.Drawing.SystemColors.Control;
            this.btn_Finish.Location = new System.Drawing.Point(355, 13);
            this.btn_Finish.Name = "btn_Finish";
            this.btn_Finish.Size = new System.Drawing.Size(104, 23);
            this.btn_Finish.TabIndex = 1;
            this.btn_Finish.Text = "Finish";
            this.btn_Finish.TextID = 0;
            this.btn_Finish.TooltipText = "";
            this.btn_Finish.UseVisualStyleBackColor = false;
            this.btn_Finish.Click += new System.EventHandler(this.btn_Finish_Click);
            // 
            // btn_Cancel
            // 
            this.btn_Cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_Cancel.BackColor = System.Drawing.SystemColors.Control;
            this.btn_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btn_Cancel.Location = new System.Drawing.Point(471, 13);
            this.btn_Cancel.Name = "btn_Cancel";
            this.btn_Cancel.Size = new System.Drawing.Size(104, 23);
            this.btn_Cancel.TabIndex = 0;
            this.btn_Cancel.Text = "Cancel";
            this.btn_Cancel.TextID = 0;
            this.btn_Cancel.TooltipText = "";
            this.btn_Cancel.UseVisualStyleBackColor = false;
            this.btn_Cancel.Click += new System.EventHandler(this.btn_Cancel_Click);
            // 
            // splitContainer
            // 
            this.splitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer.Location = new System.Drawing.Point(0, 16);
            this.splitContainer.Name = "splitContainer";
            // 
            // splitContainer.Panel1
            // 
            this.splitContainer.Panel1.Controls.Add(this.tv_Rights);
            // 
            // splitContainer.Panel2
            // 
            this.splitContainer.Panel2.Controls.Add(this.pnl_None);
            this.splitContainer.Panel2.Controls.Add(this.pnl_Modules);
            this.splitContainer.Panel2.Controls.Add(this.pnl_Sar);
            this.splitContainer.Size = new System.Drawing.Size(584, 422);
            this.splitContainer.SplitterDistance = 278;
            this.splitContainer.TabIndex = 4;
            // 
            // tv_Rights
            // 
            this.tv_Rights.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tv_Rights.HideSelection = false;
            this.tv_Rights.ImageIndex = 0;
            this.tv_Rights.ImageList = this.treeImageList;
            this.tv_Rights.Location = new System.Drawing.Point(0, 0);
            this.tv_Rights.Name = "tv_Rights";
            this.tv_Rights.SelectedImageIndex = 0;
            this.tv_Rights.Size = new System.Drawing.Size(278, 422);
            this.tv_Rights.TabIndex = 0;
            this.tv_Rights.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tv_Rights_AfterSelect);
            // 
            // treeImageList
            // 
            this.treeImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.treeImageList.ImageSize = new System.Drawing.Size(16, 16);
            this.treeImageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // pnl_Sar
            // 
            this.pnl_Sar.Controls.Add(this.panelGotoModule);
            this.pnl_Sar.Controls.Add(this.panelSIUD);
            this.pnl_Sar.Controls.Add(this.panelDescription);
            this.pnl_Sar.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnl_Sar.Location = new System.Drawing.Point(0, 0);
            this.pnl_Sar.Name = "pnl_Sar";
            this.pnl_Sar.Size = new System.Drawing.Size(302, 422);
            this.pnl_Sar.TabIndex = 1;
            // 
            // panelGotoModule
            // 
            this.panelGotoModule.Controls.Add(this.lbl_SarModule);
            this.panelGotoModule.Controls.Add(this.tb_SarModule);
            this.panelGotoModule.Controls.Add(this.btn_GoToModule);
            this.panelGotoModule.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelGotoModule.Location = new System.Drawing.Point(0, 297);
            this.panelGotoModule.Name = "panel1";
            this.panelGotoModule.Size = new System.Drawing.Size(302, 64);
            this.panelGotoModule.TabIndex = 13;
            // 
            // lbl_SarModule
            // 
            this.lbl_SarModule.AutoEllipsis = true;
            this.lbl_SarModule.Location = new System.Drawing.Point(8, 8);
            this.lbl_SarModule.Name = "lbl_SarModule";
            this.lbl_SarModule.Size = new System.Drawing.Size(273, 23);
            this.lbl_SarModule.TabIndex = 8;
            this.lbl_SarModule.Text = "Module";
            this.lbl_SarModule.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lbl_SarModule.TextID = 0;
            this.lbl_SarModule.TooltipText = "";
            // 
            // tb_SarModule
            // 
            this.tb_SarModule.AllowPaste = true;
            this.tb_SarModule.Location = new System.Drawing.Point(8, 32);
            this.tb_SarModule.Name = "tb_SarModule";
            this.tb_SarModule.ReadOnly = true;
            this.tb_SarModule.Size = new System.Drawing.Size(222, 20);
            this.tb_SarModule.TabIndex = 9;
            this.tb_SarModule.TabStop = false;
            // 
            // btn_GoToModule
            // 
            this.btn_GoToModule.BackColor = System.Drawing.SystemColors.Control;
            this.btn_GoToModule.Location = new System.Drawing.Point(242, 32);
            this.btn_GoToModule.Name = "btn_GoToModule";
            this.btn_GoToModule.Size = new System.Drawing.Size(42, 23);
            this.btn_GoToModule.TabIndex = 10;
            this.btn_GoToModule.Text = "...";
            this.btn_GoToModule.TextID = 0;
            this.btn_GoToModule.TooltipText = "";
            this.btn_GoToModule.UseVisualStyleBackColor = true;
            this.btn_GoToModule.Click += new System.EventHandler(this.btn_GoToModule_Click);
            // 
            // panelSIUD
            // 
            this.panelSIUD.Controls.Add(this.chb_Select);
            this.panelSIUD.Controls.Add(this.chb_Update);
            this.panelSIUD.Controls.Add(this.chb_Delete);
            this.panelSIUD.Controls.Add(this.chb_Insert);
            this.panelSIUD.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelSIUD.Location = new System.Drawing.Point(0, 149);
            this.panelSIUD.Name = "panelSIUD";
            this.panelSIUD.Size = new System.Drawing.Size(302, 100);
            this.panelSIUD.TabIndex = 11;
            // 
            // chb_Select
            // 
            this.chb_Select.Location = new System.Drawing.Point(13, 3);
            this.chb_Select.Name = "chb_Select";
            this.chb_Select.Size = new System.Drawing.Size(231, 18);
            this.chb_Select.TabIndex = 2;
            this.chb_Select.TabStop = false;
            this.chb_Select.Text = "Select";
            this.chb_Select.TextID = 0;
            this.chb_Select.UseVisualStyleBackColor = true;
            this.chb_Select.CheckedChanged += new System.EventHandler(this.chb_Access_CheckedChanged);
            // 
            // chb_Update
            // 
            this.chb_Update.Location = new System.Drawing.Point(13, 49);
            this.chb_Update.Name = "chb_Update";
            this.chb_Update.Size = new System.Drawing.Size(231, 18);
            this.chb_Update.TabIndex = 4;
            this.chb_Update.TabStop = false;
            this.chb_Update.Text = "Update";
            this.chb_Update.TextID = 0;
            this.chb_Update.UseVisualStyleBackColor = true;
            this.chb_Update.CheckedChanged += new System.EventHandler(this.chb_Access_CheckedChanged);
            // 
            // chb_Delete
            // 
            this.chb_Delete.Location = new System.Drawing.Point(13, 72);
            this.chb_Delete.Name = "chb_Delete";
            this.chb_Delete.Size = new System.Drawing.Size(231, 18);
            this.chb_Delete.TabIndex = 5;
            this.chb_Delete.TabStop = false;
            this.chb_Delete.Text = "Delete";
            this.chb_Delete.TextID = 0;
            this.chb_Delete.UseVisualStyleBackColor = true;
            this.chb_Delete.CheckedChanged += new System.EventHandler(this.chb_Access_CheckedChanged);
            // 
            // chb_Insert
            // 
            this.chb_Insert.Location = new System.Drawing.Point(13, 26);
            this.chb_Insert.Name = "chb_Insert";
            this.chb_Insert.Size = new System.Drawing.Size(231, 18);
            this.chb_Insert.TabIndex = 3;
            this.chb_Insert.TabStop = false;
            this.chb_Insert.Text = "Insert";
            this.chb_Insert.TextID = 0;
            this.chb_Insert.UseVisualStyleBackColor = true;
            this.chb_Insert.CheckedChanged += new System.EventHandler(this.chb_Access_CheckedChanged);
            // 
            // panelDescription
            // 
            this.panelDescription.Controls.Add(this.lbl_SarDescription);
            this.panelDescription.Controls.Add(this.tb_SarDescription);
            this.panelDescription.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelDescription.Location = new System.Drawing.Point(0, 0);
            this.panelDescription.Name = "panelDescription";
            this.panelDescription.Size = new System.Drawing.Size(302, 149);
            this.panelDescription.TabIndex = 12;
            // 
            // lbl_SarDescription
            // 
            this.lbl_SarDescription.AutoEllipsis = true;
            this.lbl_SarDescription.Location = new System.Drawing.Point(8, 8);
            this.lbl_SarDescription.Name = "lbl_SarDescription";
            this.lbl_SarDescription.Size = new System.Drawing.Size(284, 23);
            this.lbl_SarDescription.TabIndex = 0;
            this.lbl_SarDescription.Text = "Description";
            this.lbl_SarDescription.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lbl_SarDescription.TextID = 0;
            this.lbl_SarDescription.TooltipText = "";
            // 
            // tb_SarDescription
            // 
            this.tb_SarDescription.AllowPaste = true;
            this.tb_SarDescription.Location = new System.Drawing.Point(8, 32);
            this.tb_SarDescription.Multiline = true;
            this.tb_SarDescription.Name = "tb_SarDescription";
            this.tb_SarDescription.Size = new System.Drawing.Size(284, 104);
            this.tb_SarDescription.TabIndex = 1;
            // 
            // pnl_None
            // 
            this.pnl_None.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnl_None.Location = new System.Drawing.Point(0, 0);
            this.pnl_None.Name = "pnl_None";
            this.pnl_None.Size = new System.Drawing.Size(302, 422);
            this.pnl_None.TabIndex = 2;
            // 
            // pnl_Modules
            // 
            this.pnl_Modules.Controls.Add(this.tb_ModuleDescription);
            this.pnl_Modules.Controls.Add(this.lbl_ModuleDescription);
            this.pnl_Modules.Controls.Add(this.chb_AvailableLicense);
            this.pnl_Modules.Controls.Add(this.chb_AvailableGroup);
            this.pnl_Modules.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnl_Modules.Location = new System.Drawing.Point(0, 0);
            this.pnl_Modules.Name = "pnl_Modules";
            this.pnl_Modules.Size = new System.Drawing.Size(302, 422);
            this.pnl_Modules.TabIndex = 1;
            // 
            // tb_ModuleDescription
            // 
            this.tb_ModuleDescription.AllowPaste = true;
            this.tb_ModuleDescription.Location = new System.Drawing.Point(9, 35);
            this.tb_ModuleDescription.Multiline = true;
            this.tb_ModuleDescription.Name = "tb_ModuleDescription";
            this.tb_ModuleDescription.Size = new System.Drawing.Size(280, 104);
            this.tb_ModuleDescription.TabIndex = 5;
            // 
            // lbl_ModuleDescription
            // 
            this.lbl_ModuleDescription.AutoEllipsis = true;
            this.lbl_ModuleDescription.Location = new System.Drawing.Point(6, 9);
            this.lbl_ModuleDescription.Name = "lbl_ModuleDescription";
            this.lbl_ModuleDescription.Size = new System.Drawing.Size(284, 23);
            this.lbl_ModuleDescription.TabIndex = 4;
            this.lbl_ModuleDescription.Text = "Description";
            this.lbl_ModuleDescription.TextID = 0;
            this.lbl_ModuleDescription.TooltipText = "";
            // 
            // chb_AvailableLicense
            // 
            this.chb_AvailableLicense.Enabled = false;
            this.chb_AvailableLicense.Location = new System.Drawing.Point(9, 154);
            this.chb_AvailableLicense.Name = "chb_AvailableLicense";
            this.chb_AvailableLicense.Size = new System.Drawing.Size(231, 18);
            this.chb_AvailableLicense.TabIndex = 6;
            this.chb_AvailableLicense.TabStop = false;
            this.chb_AvailableLicense.Text = "Available in License";
            this.chb_AvailableLicense.TextID = 0;
            this.chb_AvailableLicense.UseVisualStyleBackColor = true;
            // 
            // chb_AvailableGroup
            // 
            this.chb_AvailableGroup.Location = new System.Drawing.Point(9, 177);
            this.chb_AvailableGroup.Name = "chb_AvailableGroup";
            this.chb_AvailableGroup.Size = new System.Drawing.Size(231, 18);
            this.chb_AvailableGroup.TabIndex = 7;
            this.chb_AvailableGroup.TabStop = false;
            this.chb_AvailableGroup.Text = "Available for Group";
            this.chb_AvailableGroup.TextID = 0;
            this.chb_AvailableGroup.UseVisualStyleBackColor = true;
            this.chb_AvailableGroup.CheckedChanged += new System.EventHandler(this.chb_AvailableGroup_CheckedChanged);
            // 
            // pnl_Up
            // 
            this.pnl_Up.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnl_Up.Location = new System.Drawing.Point(0, 0);
            this.pnl_Up.Name = "pnl_Up";
            this.pnl_Up.Size = new System.Drawing.Size(584, 16);
            this.pnl_Up.TabIndex = 5;
            // 
            // TzFormRights
            // 
            this.AcceptButton = this.btn_Finish;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.btn_Cancel;
            this.ClientSize = new System.Drawing.Size(584, 486);
            this.Controls.Add(this.splitContainer);
            this.Controls.Add(this.pnl_Bottom);
            this.Controls.Add(this.pnl_Up);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.MinimumSize = new System.Drawing.Size(600, 480);
            this.Name = "TzFormRights";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Set rights of this client";
            this.pnl_Bottom.ResumeLayout(false);
            this.splitContainer.Panel1.ResumeLayout(false);
            this.splitContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).EndInit();
            this.splitContainer.ResumeLayout(false);
            this.pnl_Sar.ResumeLayout(false);
            this.panelGotoModule.ResumeLayout(false);
            this.panelGotoModule.PerformLayout();
            this.panelSIUD.ResumeLayout(false);
            this.panelDescription.ResumeLayout(false);
            this.panelDescription.PerformLayout();
            this.pnl_Modules.ResumeLayout(false);
            this.pnl_Modules.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
