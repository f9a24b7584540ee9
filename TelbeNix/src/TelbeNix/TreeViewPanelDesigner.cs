/*
 * Windows Forms design-time support for TreeViewPanel: the designer builds a smart-tag action list
 * on first request and passes mouse hit tests through to the control. The action list offers
 * commands that open the Nodes and Panels property editors, and it exposes ImageList. Initialize
 * must run before GetHitTest, because it sets the typed control reference; while that reference is
 * null, hit tests return false.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;


namespace TelbeNix
{
    public class TreeViewPanelDesigner : ControlDesigner
    {
        /// <summary>
        /// Created on the first ActionLists read and reused after that.
        /// </summary>
        private DesignerActionListCollection _actionLists;

        private TreeViewPanel control;

        #region ActionLists
        public override DesignerActionListCollection ActionLists
        {
            get
            {
                if (_actionLists == null)
                {
                    _actionLists = new DesignerActionListCollection();
                    _actionLists.Add(new TreeViewActionList(this));
                }
                return _actionLists;
            }
        }
        #endregion

        #region Constructor
        public TreeViewPanelDesigner()
        {
            this.AutoResizeHandles = true;
        }
        #endregion

        #region Initialize
        public override void Initialize(System.ComponentModel.IComponent component)
        {
            base.Initialize(component);
            // 'as' gives null for any other control type, and GetHitTest then always reports
            // false.
            control = this.Control as TreeViewPanel;
        }
        #endregion

        #region Dispose

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (control != null)
                {
                    control = null;
                }
            }
            base.Dispose(disposing);
        }

        #endregion

        #region HitTest

        /// <summary>
        /// The point arrives in screen coordinates and is converted to client coordinates for the
        /// control. Returning true lets that click reach the control on the design surface.
        /// </summary>
        protected override bool GetHitTest(System.Drawing.Point point)
        {
            point = Control.PointToClient(point);
            if (control != null)
            {
                if (control.GetHitTest(point))
                    return true;
            }
            return false;
        }
        #endregion

    }

    public class TreeViewActionList : DesignerActionList
    {

        private TreeViewPanelDesigner _designer;

        public ImageList ImageList
        {
            get
            {
                return ((TreeViewPanel)Component).ImageList;
            }
            set
            {
                // Setting through the property descriptor rather than assigning directly lets the
                // designer host see the change.
                TypeDescriptor.GetProperties(Component)["ImageList"].SetValue(Component, value);
            }
        }

        public TreeViewActionList(TreeViewPanelDesigner designer) : base(designer.Component)
        {
            _designer = designer;
        }

        /// <summary>
        /// Bound by name from GetSortedActionItems, so renaming this method breaks its smart-tag
        /// entry.
        /// </summary>
        public void NodesDialog()
        {
            EditorServiceContext.EditValue(_designer, Component, "Nodes");
        }

        public void PanelsDialog()
        {
            EditorServiceContext.EditValue(_designer, Component, "Panels");
        }
    
        public override DesignerActionItemCollection GetSortedActionItems()
        {

            DesignerActionItemCollection actionItems = new DesignerActionItemCollection();
            // The final true also lists the command as a designer verb in the context menu.
            actionItems.Add(new DesignerActionMethodItem(this, "NodesDialog" , "Nodes" , "PropertiesCategoryName" ,"Edit TreeViewPanel Nodes", true));
            actionItems.Add(new DesignerActionMethodItem(this, "PanelsDialog", "Panels", "PropertiesCategoryName", "Edit TreeViewPanel Panels", true));
            // The first argument must match the ImageList property name above.
            actionItems.Add(new DesignerActionPropertyItem("ImageList", "ImageList", "PropertiesCategoryName", "ImageList"));
            return actionItems;
        }
    }

}
