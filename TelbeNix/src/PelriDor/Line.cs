using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace PelriDor
{
  public enum LineOrientation
  {
    Horz,
    Vert,
    Horizontal = Horz
  }

  /// <summary>
  /// A separating line with a caption before it, e.g. "Archive ----------".
  /// </summary>
  public class Line : Control
  {
    private int textID;
    private Color lineColor = Color.Black;
    private LineOrientation lineOrientation = LineOrientation.Horz;
    private DashStyle lineStyle = DashStyle.Solid;
    private int lineWidth = 1;

    public Line()
    {
      SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.ResizeRedraw |
        ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
    }

    [DefaultValue(0)]
    public int TextID
    {
      get { return textID; }
      set { textID = value; Text = TzTextLocalizer.Localize(value, Text); }
    }

    /// <summary>
    /// The caption is the text of the control.
    /// </summary>
    public string Caption
    {
      get { return Text; }
      set { Text = value; }
    }

    public Color LineColor
    {
      get { return lineColor; }
      set { lineColor = value; Invalidate(); }
    }

    [DefaultValue(LineOrientation.Horz)]
    public LineOrientation LineOrientation
    {
      get { return lineOrientation; }
      set { lineOrientation = value; Invalidate(); }
    }

    [DefaultValue(DashStyle.Solid)]
    public DashStyle LineStyle
    {
      get { return lineStyle; }
      set { lineStyle = value; Invalidate(); }
    }

    [DefaultValue(1)]
    public int LineWidth
    {
      get { return lineWidth; }
      set { lineWidth = value; Invalidate(); }
    }

    protected override void OnTextChanged(EventArgs e)
    {
      base.OnTextChanged(e);
      Invalidate();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);
      using (Pen pen = new Pen(Enabled ? lineColor : SystemColors.GrayText, lineWidth))
      {
        pen.DashStyle = lineStyle;
        if (lineOrientation == LineOrientation.Vert)
        {
          e.Graphics.DrawLine(pen, Width / 2, 0, Width / 2, Height);
          return;
        }

        int x = 0;
        if (!string.IsNullOrEmpty(Text))
        {
          Size size = TextRenderer.MeasureText(e.Graphics, Text, Font);
          TextRenderer.DrawText(e.Graphics, Text, Font, new Point(0, (Height - size.Height) / 2),
            Enabled ? ForeColor : SystemColors.GrayText);
          x = size.Width + 2;
        }
        if (x < Width)
          e.Graphics.DrawLine(pen, x, Height / 2, Width, Height / 2);
      }
    }
  }
}
