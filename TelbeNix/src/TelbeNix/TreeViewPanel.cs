namespace TelbeNix
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using IxtaVik;

    /// <summary>
    /// Tuple consisting of <see cref="ScrollableControl"/> within a <see cref="TreeViewPanel"/> and optional event handler parameters.
    /// </summary>
    public class PanelTag
    {
        /// <summary>The panel.</summary>
        public readonly ScrollableControl panel;

        /// <summary>Optional event handler.</summary>
        public ObjEventHandler handler;

        /// <summary>Optional parameter for the event handler (can be null).</summary>
        public object obj;

        /// <summary>
        /// Create new tuple of panel and optional event handler parameters.
        /// </summary>
        /// <param name="panel"><paramref name="panel"/></param>
        /// <param name="handler"><paramref name="handler"/></param>
        /// <param name="obj"><paramref name="obj"/></param>
        public PanelTag(ScrollableControl panel, ObjEventHandler handler = null, object obj = null)
        {
            // Only the panel is readonly; the handler and its argument can be swapped after
            // construction.
            this.panel = panel;
            this.handler = handler;
            this.obj = obj;
        }

        /// <summary>
        /// Run handler if specified.
        /// </summary>
        public void Run()
        {
            if (handler != null)
                handler(obj);
        }

        public override string ToString()
        {
            if (panel != null)
                return panel.Name;
            return "";
        }
    }

    /// <summary>
    /// Tuple consisting of empty <see cref="TreeViewPanel"/> and an event handler.
    /// </summary>
    public class EmptyTag
    {
        /// <summary>Event handler.</summary>
        public readonly NullEventHandler handler;

        /// <summary>Event handler.</summary>
        public readonly ObjEventHandler objHandler;

        /// <summary>Parameter for the event handler (can be null)</summary>
        public readonly object obj;

        /// <summary>
        /// Each constructor sets one handler. Run prefers the parameterless one and does nothing
        /// when neither is set.
        /// </summary>
        public EmptyTag(NullEventHandler handler)
        {
            this.handler = handler;
        }

        public EmptyTag(ObjEventHandler objHandler, object obj)
        {
            this.objHandler = objHandler;
            this.obj = obj;
        }

        /// <summary>
        /// Run handler.
        /// </summary>
        public void Run()
        {
            if (handler != null)
                handler();
            else if (objHandler != null)
                objHandler(obj);
        }
    }

    /// <summary>
    /// Supports switching between a collection of <see cref="ScrollableControl"/>
    /// by using a <see cref="TreeView"/> within a <see cref="SplitContainer"/>.
    /// </summary>
    /// <remarks>
    /// The <see cref="ScrollableControl"/> is stored in the Tag field of <see cref="TreeNode"/>.
    /// </remarks>
    [Designer(typeof(TreeViewPanelDesigner))]
    public class TreeViewPanel : UserControl
    {
        /// <summary>Currently active panel.</summary>
        private ScrollableControl selectedPanel;

        /// <summary>
        /// Collection of panels.
        /// </summary>
        /// <remarks>
        /// This collection might also contain <see cref="ScrollableControl"/> that is not displayed.
        /// </remarks>
        private List<ScrollableControl> listPanel = new List<ScrollableControl>();

        /// <summary>
        /// Keyed by panel Name. Registering a second panel with the same name replaces the first,
        /// so the last one wins. A panel whose Name is null makes the dictionary throw.
        /// </summary>
        private Dictionary<string, ScrollableControl> dictPanels = new Dictionary<string, ScrollableControl>();

        /// <summary>
        /// While locked, the tree's select handlers return at once. No panel is switched and no
        /// selection event is raised.
        /// </summary>
        private TzEventLocker locker = new TzEventLocker(true);

        /// <summary>Required designer variable.</summary>
        private System.ComponentModel.IContainer components;
        private TreeView treeView;
        private SplitContainer splitContainer;

        /// <summary>
        /// Event invoked after a selection is made in the tree view but before the selection is made visible.
        /// </summary>
        public event TreeViewCancelEventHandler BeforeSelectedChanged;

        /// <summary>
        /// Event invoked before a node in the tree view is collapsed.
        /// </summary>
        public event TreeViewCancelEventHandler BeforeCollapsed;

        /// <summary>
        /// Event invoked before a node in the tree view is expanded.
        /// </summary>
        public event TreeViewCancelEventHandler BeforeExpanded;

        /// <summary>
        /// Event invoked after a selection is made in the tree view.
        /// </summary>
        public event TreeViewEventHandler AfterSelectedChanged;

        public event TreeViewEventHandler AfterExpanded;

        /// <summary>
        /// All panels (child controls).
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public List<ScrollableControl> Panels
        {
            get { return listPanel; }
        }

        /// <summary>
        /// All nodes (child controls).
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public TreeNodeCollection Nodes
        {
            get { return treeView.Nodes; }
        }

        /// <summary>
        /// Currently selected node.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TreeNode SelectedNode
        {
            get { return treeView.SelectedNode; }
            set { treeView.SelectedNode = value; }
        }

        /// <summary>
        /// Name of the currently selected node.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string SelectedName
        {
            get { return (SelectedNode != null) ? SelectedNode.Name : string.Empty; }
            // An unknown name makes FindNode return null, which clears the selection.
            set { treeView.SelectedNode = FindNode(value); }
        }

        /// <summary>
        /// Currently active panel.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ScrollableControl SelectedPanel
        {
            get { return selectedPanel; }
            set
            {
                // Null clears the node selection. Any other panel is selected through the node of
                // the same Name, so the node and panel names must match. With no such node nothing
                // changes. selectedPanel itself is only updated by the select handler.
                if (value == null)
                {
                    SelectedNode = null;
                    return;
                }

                Select(value.Name);
            }
        }

        /// <summary>
        /// <see cref="ImageList"/> in the <see cref="TreeView"/>.
        /// </summary>
        public ImageList ImageList
        {
            get { return treeView.ImageList; }
        }

        /// <summary>
        /// The distance in pixels between the left or top edge of the splitter and the left or top edge of the <see cref="SplitContainer"/>.
        /// </summary>
        public int SplitterDistance
        {
            get { return splitContainer.SplitterDistance; }
            set { splitContainer.SplitterDistance = value; }
        }

        /// <summary>
        /// Underlying <see cref="SplitContainer"/>.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SplitContainer SplitContainer
        {
            get { return splitContainer; }
        }

        /// <summary>
        /// Client size of panels.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Size PanelSize
        {
            get { return splitContainer.Panel2.ClientSize; }
        }

        /// <summary>
        /// Font of nodes.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Font NodeFont
        {
            get { return treeView.Font; }
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public TreeViewPanel()
        {
            InitializeComponent();

            // Hook up events
            treeView.BeforeSelect += new TreeViewCancelEventHandler(treeView_BeforeSelect);
            treeView.BeforeCollapse += new TreeViewCancelEventHandler(treeView_BeforeCollapse);
            treeView.BeforeExpand += new TreeViewCancelEventHandler(treeView_BeforeExpand);
            treeView.AfterSelect += new TreeViewEventHandler(treeView_AfterSelect);
            treeView.AfterExpand += new TreeViewEventHandler(treeView_AfterExpand);
        }

        /// <summary>
        /// Panels are registered before base.OnLoad raises Load, so Load subscribers can already
        /// select nodes and get their panels.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            UpdatePanels();
            base.OnLoad(e);
        }

        private void AddPanel(ScrollableControl panel)
        {
            // Called again for every panel on each UpdatePanels, so existing entries are
            // overwritten rather than added twice.
            if(dictPanels.ContainsKey(panel.Name))
            {
                dictPanels[panel.Name] = panel;
            }    
            else
            {
                dictPanels.Add(panel.Name, panel);
            }

            // Add event handler for drawing string in designer.
            if (DesignMode)
                panel.Paint += new PaintEventHandler(panel_Paint);
        }

        /// <summary>
        /// Activate panel.
        /// </summary>
        /// <param name="panel"></param>
        private void SetPanel(ScrollableControl panel)
        {
            // Reselecting the shown panel is a no-op. Otherwise Panel2 holds at most one panel.
            // The previous one is only detached and stays registered for reuse.
            if (selectedPanel == panel)
                return;

            // Remove existing panel
            if (selectedPanel != null)
                splitContainer.Panel2.Controls.Remove(selectedPanel);

            // Set activate panel 
            selectedPanel = panel;
            // Null leaves the right side empty.
            if (selectedPanel != null)
            {
                // Location stays at (0,0) before docking. panel_Paint relies on Bounds and client
                // coordinates sharing that origin.
                selectedPanel.Location = Point.Empty;
                selectedPanel.Size = splitContainer.Panel2.ClientSize;
                selectedPanel.Dock = DockStyle.Fill;
                splitContainer.Panel2.Controls.Add(selectedPanel);
            }
        }

        /// <summary>
        /// Recursive find.
        /// </summary>
        /// <returns>Null if not found.</returns>
        private TreeNode FindNode(string name, TreeNodeCollection nodes)
        {
            // Depth-first pre-order with an exact, case-sensitive comparison. The first match wins
            // when names repeat.
            foreach (TreeNode node in nodes)
            {
                if (node.Name == name)
                    return node;

                if (node.Nodes.Count > 0)
                {
                    TreeNode childNode = FindNode(name, node.Nodes);
                    if (childNode != null)
                        return childNode;
                }
            }
            return null;
        }

        private void FindNodes(string name, TreeNodeCollection nodes, List<TreeNode> list)
        {
            foreach (TreeNode node in nodes)
            {
                // Case-sensitive substring match. An empty name matches every node, and null
                // throws.
                if (node.Name.Contains(name))
                    list.Add(node);

                if (node.Nodes.Count > 0)
                    FindNodes(name, node.Nodes, list);
            }
        }

        public void UpdatePanels()
        {
            foreach (var panel in listPanel)
                AddPanel(panel);

            ExpandAll();
        }

        public void ExpandAll()
        {
            // Expand all nodes reveal child panels.
            treeView.ExpandAll();
        }

        public void CollapseAll()
        {
            treeView.CollapseAll();
        }

        /// <summary>
        /// Check if point hits a <see cref="TreeNode"/> or <see cref="SplitContainer"/>.
        /// </summary>
        /// <param name="point"></param>
        /// <returns>Returns true if hit, otherwise false.</returns>
        public bool GetHitTest(Point point)
        {
            // The point is in this control's client coordinates. Tree and splitter can be tested
            // with it directly because the split container and Panel1 both sit at (0,0).
            if(treeView.GetNodeAt(point) == null)
            {
                return (splitContainer.SplitterRectangle.Contains(point));
            }
            return true;  // A node was hit.
        }

        /// <summary>
        /// Return node with the given key. 
        /// </summary>
        /// <param name="name">Node name.</param>
        public TreeNode FindNode(string name)
        {
            return FindNode(name, treeView.Nodes);
        }

        /// <summary>
        /// Return nodes with a name that contains the given text. 
        /// </summary>
        /// <param name="name">Contains node name.</param>
        public List<TreeNode> FindNodes(string name)
        {
            List<TreeNode> list = new List<TreeNode>();
            FindNodes(name, treeView.Nodes, list);
            return list;
        }

        /// <summary>
        /// Programmatically select node.
        /// </summary>
        public bool Select(string name)
        {
            // Assigning SelectedNode raises the tree's BeforeSelect/AfterSelect, so a programmatic
            // select switches panels like a click.
            TreeNode node = FindNode(name);
            if (node == null)
                return false;

            SelectedNode = node;
            return true;
        }

        /// <summary>
        /// Select first node, disable automatic selection.
        /// </summary>
        public void SelectFirst()
        {
            // Clearing first turns the next assignment into a real change, so the select events
            // run for the first node even if it was already selected.
            treeView.SelectedNode = null;

            if (treeView.Nodes.Count > 0)
                treeView.SelectedNode = treeView.Nodes[0];
        }

        /// <summary>
        /// Set localized text and tool tip of a node.
        /// </summary>
        /// <param name="name">Node name.</param>
        public void LocalizeNode(string name, int stringID, string text)
        {
            // An unknown name leaves all nodes unchanged.
            using (TzLocalizationString loc = new TzLocalizationString(stringID, text))
            {
                TreeNode node = FindNode(name);
                if (node != null)
                {
                    node.Text = loc.Text;
                    node.ToolTipText = loc.ToolTipText;
                    return;
                }
            }
        }

        /// <summary>
        /// Remove node with given key.
        /// </summary>
        public void Remove(string name)
        {
            TreeNode node = FindNode(name);
            if (node != null)
            {
                // Only the first panel in Panels with that name is removed. Returning right after
                // Remove keeps the foreach from continuing over the modified list.
                node.Remove();
                dictPanels.Remove(name);
                if (selectedPanel != null && selectedPanel.Name == name)
                    SetPanel(null);
                foreach (var panel in Panels)
                {
                    if (panel.Name == name)
                    {
                        Panels.Remove(panel);
                        return;
                    }
                }
            }
        }

        /// <inheritdoc />
        public new void SuspendLayout()
        {
            // Toggle disable layout events.
            base.SuspendLayout();
            // This hides Control.SuspendLayout, so only calls made through a TreeViewPanel
            // reference lock selection handling. Each call needs a matching ResumeLayout.
            locker.Lock();
        }

        /// <inheritdoc />
        public new void ResumeLayout(bool performLayout = false)
        {
            // Toggle disable layout events.
            locker.Unlock();
            // Selection handling is re-enabled before layout resumes. A call with no argument does
            // not perform layout, unlike Control.ResumeLayout().
            base.ResumeLayout(performLayout);
        }

        /// <summary>
        /// Hooked up only in design mode. A non-null Tag marks the placeholder panels created in
        /// treeView_AfterSelect, which are drawn red with a prefix. Registered panels are drawn
        /// gray.
        /// </summary>
        private void panel_Paint(object sender, PaintEventArgs e)
        {
            // Mark the not ready panels.
            var panel = sender as ScrollableControl;

            Brush brush = Brushes.Gray;
            string panelName = panel.Name;
            if (panel.Tag != null)
            {
                brush = Brushes.Red;
                panelName = "TODO: " + panelName;
            }

            using (StringFormat format = new StringFormat())
            using (Font captionFont = SystemFonts.CaptionFont)
            using (Font font = new Font(captionFont, FontStyle.Bold))
            {
                format.Alignment = StringAlignment.Center;
                format.LineAlignment = StringAlignment.Far;
                e.Graphics.DrawString(panelName,
                                        font,
                                        brush,
                                        panel.Bounds,
                                        format);
            }
        }

        /// <summary>
        /// Subscribers can set args.Cancel to stop the selection. The tree then raises no
        /// AfterSelect.
        /// </summary>
        private void treeView_BeforeSelect(object sender, TreeViewCancelEventArgs args)
        {
            // Handle if we are switching to default selection.
            if (locker.Locked)
                return;

            // Notify that the selection is about to change.
            if (BeforeSelectedChanged != null)
            {
                // The callbacks can prevent the selection change.
                BeforeSelectedChanged(this, args);
                return;
            }
        }

        /// <summary>
        /// The order is PanelTag first, then the registered panel of the node or its first-child
        /// descendant, then an EmptyTag handler. The finally block raises AfterSelectedChanged on
        /// every path, including early returns. The locked return sits outside the try, so no event
        /// is raised then.
        /// </summary>
        private void treeView_AfterSelect(object sender, TreeViewEventArgs args)
        {
            // Handle if we are switching to default selection.
            if (locker.Locked)
                return;

            try
            {
                var treeNode = args.Node;
                if (treeNode == null)
                    return;

                // If tagged with panel and an optional event handler.
                if (treeNode.Tag != null && treeNode.Tag is PanelTag)
                {
                    // Set panel and execute optional event handler.
                    var tag = treeNode.Tag as PanelTag;
                    // The PanelTag path returns before the descent, so a tagged parent never shows
                    // a child's panel.
                    SetPanel(tag.panel);
                    tag.Run();
                    return;
                }

                // At run time, descend through first children until a node has a registered panel
                // or is a leaf. For example, selecting A with child A1 (no panel) and grandchild
                // A1a (panel) shows A1a's panel. In design mode the clicked node is kept so it
                // gets its own placeholder.
                while (treeNode.Nodes.Count > 0)
                {
                    if (DesignMode || dictPanels.ContainsKey(treeNode.Name))
                        break;

                    treeNode = treeNode.Nodes[0];
                }

                if(dictPanels.ContainsKey(treeNode.Name))
                {
                    // From here treeNode may be a descendant. args.Node still refers to the
                    // clicked node.
                    SetPanel(dictPanels[treeNode.Name]);
                }
                else
                {
                    // Default to an empty panel
                    Panel panel = null;

                    // Add marked empty panel (visible with a "to be done"-sticker...)
                    // in design mode when nodes are without showable tag panel.
                    if (DesignMode)
                    {
                        // The placeholder is registered under the node name, so selecting the node
                        // again reuses it instead of creating another.
                        panel = new Panel();
                        panel.Size = PanelSize;
                        panel.Name = treeNode.Name;
                        panel.Tag = true;

                        AddPanel(panel);
                    }

                    // At run time panel is null here, which empties the right side.
                    SetPanel(panel);
                }

                // Execution optional event handler. 
                if (treeNode.Tag != null && treeNode.Tag is EmptyTag)
                {
                    // Toggle disable layout events.
                    try
                    {
                        // The handler runs locked, so any selection change it makes does not
                        // re-enter this switching logic.
                        locker.Lock();
                        (treeNode.Tag as EmptyTag).Run();

                        return;
                    }
                    finally
                    {
                        locker.Unlock();
                    }
                }

                // Do nothing, node was empty, doesn't
                // have child nodes or an event handler. 
            }
            finally
            {
                // Notify.
                if (AfterSelectedChanged != null)
                    AfterSelectedChanged(this, args);
            }
        }

        private void treeView_BeforeCollapse(object sender, TreeViewCancelEventArgs e)
        {
            // Notify handler.
            if (BeforeCollapsed != null)
                BeforeCollapsed(this, e);
        }

        private void treeView_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            // Notify handler.
            if (BeforeExpanded != null)
                BeforeExpanded(this, e);
        }

        private void treeView_AfterExpand(object sender, TreeViewEventArgs e)
        {
            // Notify handler.
            if (AfterExpanded != null)
                AfterExpanded(this, e);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.treeView = new System.Windows.Forms.TreeView();
            this.splitContainer = new System.Windows.Forms.SplitContainer();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).BeginInit();
            this.splitContainer.Panel1.SuspendLayout();
            this.splitContainer.SuspendLayout();
            this.SuspendLayout();
            // 
            // treeView
            // 
            this.treeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeView.HideSelection = false;
            this.treeView.Location = new System.Drawing.Point(0, 0);
            this.treeView.Name = "treeView";
            this.treeView.Size = new System.Drawing.Size(140, 320);
            this.treeView.TabIndex = 0;
            // 
            // splitContainer
            // 
            this.splitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer.Location = new System.Drawing.Point(0, 0);
            this.splitContainer.Name = "splitContainer";
            // 
            // splitContainer.Panel1
            // 
            this.splitContainer.Panel1.Controls.Add(this.treeView);
            this.splitContainer.Size = new System.Drawing.Size(400, 320);
            this.splitContainer.SplitterDistance = 140;
            this.splitContainer.TabIndex = 1;
            // 
            // TreeViewPanel
            // 
            this.Controls.Add(this.splitContainer);
            this.Name = "TreeViewPanel";
            this.Size = new System.Drawing.Size(400, 320);
            this.splitContainer.Panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).EndInit();
            this.splitContainer.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
