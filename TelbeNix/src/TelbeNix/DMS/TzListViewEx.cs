using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace TelbeNix.DMS
{
  /// <summary>
  /// List view that can hold controls in its cells (column, row), kept over their cell when the
  /// list scrolls or resizes.
  /// </summary>
  public class TzListViewEx : ListView
  {
    private const int WM_PAINT = 0x000F;

    private class EmbeddedControl
    {
      public Control Control;
      public int Column;
      public int Row;
      public DockStyle Dock;
    }

    private readonly List<EmbeddedControl> embedded = new List<EmbeddedControl>();

    public void AddEmbeddedControl(Control control, int column, int row, DockStyle dock)
    {
      embedded.Add(new EmbeddedControl { Control = control, Column = column, Row = row, Dock = dock });
      control.Click += delegate { if (row < Items.Count) Items[row].Selected = true; };
      Controls.Add(control);
      Invalidate();
    }

    /// <summary>
    /// Null when the cell holds no control.
    /// </summary>
    public Control GetEmbeddedControl(int column, int row)
    {
      EmbeddedControl found = embedded.Find(e => e.Column == column && e.Row == row);
      return found == null ? null : found.Control;
    }

    public void RemoveEmbeddedControl(Control control)
    {
      embedded.RemoveAll(e => e.Control == control);
      Controls.Remove(control);
      Invalidate();
    }

    protected override void WndProc(ref Message m)
    {
      if (m.Msg == WM_PAINT && View == View.Details)
      {
        foreach (EmbeddedControl e in embedded)
        {
          if (e.Row >= Items.Count || e.Column >= Columns.Count)
          {
            e.Control.Visible = false;
            continue;
          }
          Rectangle cell = Items[e.Row].SubItems.Count > e.Column ? Items[e.Row].SubItems[e.Column].Bounds : Items[e.Row].Bounds;
          int left = 0;
          for (int i = 0; i < e.Column; i++)
            left += Columns[i].Width;
          cell = new Rectangle(Items[e.Row].Bounds.Left + left, cell.Top, Columns[e.Column].Width, cell.Height);
          if (e.Dock != DockStyle.Fill)
            cell.Size = new Size(Math.Min(cell.Width, e.Control.Width), Math.Min(cell.Height, e.Control.Height));
          e.Control.Bounds = cell;
          e.Control.Visible = true;
        }
      }
      base.WndProc(ref m);
    }
  }
}
