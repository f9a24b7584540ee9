using System.Windows.Forms;

namespace PelriDor
{
  public class TzTreeView : TreeView
  {
  }

  public class TzTreeNode : TreeNode
  {
    public TzTreeNode()
    {
    }

    public TzTreeNode(string text)
      : base(text)
    {
    }
  }
}
