/*
 * A button that can carry a drop-down menu. The constructor creates a context menu strip. Once any
 * item is added, the button paints a small downward triangle near its right edge, and a left press
 * over that triangle opens the menu. Adding an item sets the visibility flag and removing the last
 * item clears it, so painting and mouse handling follow the menu's contents. The menu's Opening
 * and Closed events are passed on through the button's own events, and clicking any item closes
 * the menu.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using IxtaVik;

namespace PelriDor
{  
  /// <summary>
  /// Кнопки в ячейках TableButtonEdit
  /// </summary>
  public class TableButtonEditButton: TzButton
  {
    public event CancelEventHandler MenuOpening;
    public event ToolStripDropDownClosedEventHandler MenuClosed;

    //Параметры стрелки
    private static int x1 = 14;
    /// <summary>
    /// Together with x1, these are pixel offsets from the right edge and from the vertical middle.
    /// For a 40x20 button the press area is X 25..35 and Y 5..15, and the triangle is (28,9),
    /// (33,9), (30,12).
    /// </summary>
    private static int x2 = 6;
    private static int y1 = 4;
    private static int y2 = 4;

    private Padding padding;
    /// <summary>
    /// Set by every ItemAdded and cleared only when a removal leaves the menu empty; it gates both
    /// the arrow drawing and the arrow hit test.
    /// </summary>
    private bool isVisibleMenu;

    protected override Padding DefaultPadding
    {
      get
      {
        // Reserves 5 pixels on the right only when the menu holds two or more items; with zero or
        // one item the right padding is 0.
        if (ContextMenuStrip != null && Items.Count > 1)
          padding.Right = 5;
        else
          padding.Right = 0;
        return padding;
      }
    }

    public ToolStripItemCollection Items
    {
      // Reads from whatever strip is currently assigned to ContextMenuStrip, not from a stored
      // copy.
      get { return this.ContextMenuStrip.Items; }
    }

    private Brush brush = Brushes.Black;

    public TableButtonEditButton()
    {
      // The handlers hooked here forward open/close events, keep isVisibleMenu in step with the
      // item count and close the menu after any item click.
      this.ContextMenuStrip = new TzContextMenuStrip();
      this.ContextMenuStrip.Opening += new CancelEventHandler(menu_Opening);
      this.ContextMenuStrip.Closed += new ToolStripDropDownClosedEventHandler(menu_Closed);
      this.ContextMenuStrip.ItemAdded += new ToolStripItemEventHandler(menu_ItemAdded);
      this.ContextMenuStrip.ItemRemoved += new ToolStripItemEventHandler(menu_ItemRemoved);
      this.ContextMenuStrip.ItemClicked += new ToolStripItemClickedEventHandler(menu_ItemClicked);
    }

    /// <summary>
    /// Display the ContextMenu if you click on the right arrows
    /// </summary>
    /// <param name="mevent"></param>
    protected override void OnMouseDown(MouseEventArgs mevent)
    {
      // A left press inside the arrow's box, widened by 2 pixels on each side, opens the menu
      // instead of clicking; any other press, or any press while the menu is empty, gets normal
      // button handling.
      if (isVisibleMenu && 
          mevent.Button == MouseButtons.Left && 
          mevent.X > this.Width - x1 - 2 && 
          mevent.X < this.Width - x2 + 2 && 
          mevent.Y > this.Height / 2 - y1 - 2 && 
          mevent.Y < this.Height / 2 + y2 + 2)
      {
        // The menu opens just under the button's lower-left corner; a press while it is already
        // showing does nothing.
        if (!this.ContextMenuStrip.Visible)
          this.ContextMenuStrip.Show(this, new Point(1, this.Height - 1));
      }
      else
      {
        base.OnMouseDown(mevent);
      }
    }

    /// <summary>
    /// Draw the arrows down
    /// </summary>
    protected override void OnPaint(PaintEventArgs pevent)
    {
      base.OnPaint(pevent);
      // Skips drawing when the button is too small to hold the triangle.
      if (isVisibleMenu && this.Width > x1 && this.Height > y1 + y2)
      {
        Point[] arrowHead = new Point[] { new Point(this.Width - (x1 - 2), this.Height / 2 - 1),
                                            new Point(this.Width - (x2 + 1), this.Height / 2 - 1),
                                            new Point(this.Width - (x1 + x2) / 2, this.Height / 2 + 2)};
        pevent.Graphics.FillPolygon(brush, arrowHead);
      }
    }

    private void menu_Opening(object sender, CancelEventArgs e)
    {
      if (MenuOpening != null)
        MenuOpening(sender, e);
    }

    private void menu_Closed(object sender, ToolStripDropDownClosedEventArgs e)
    {
      if (MenuClosed != null)
        MenuClosed(sender, e);
    }

    private void menu_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
    {
      // Closed explicitly with the ItemClicked reason so MenuClosed subscribers see why it closed.
      this.ContextMenuStrip.Close(ToolStripDropDownCloseReason.ItemClicked);
    }

    private void menu_ItemRemoved(object sender, ToolStripItemEventArgs e)
    {
      if (this.ContextMenuStrip.Items.Count == 0)
        isVisibleMenu = false;
    }

    private void menu_ItemAdded(object sender, ToolStripItemEventArgs e)
    {
      isVisibleMenu = true;
    }
  }
}
