using System;
using System.ComponentModel;
using System.Windows.Forms;
using IxtaVik;

namespace PelriDor
{
  /// <summary>
  /// Localized text for the TextID of a kit control. An id of 0 or below means no
  /// localization, so the text stays as it is.
  /// </summary>
  internal static class TzTextLocalizer
  {
    public static string Localize(int textID, string text)
    {
      return textID > 0 ? TzLocalization.CreateText(textID, text) : text;
    }

    private static ToolTip toolTip;

    /// <summary>
    /// Shows the text as the control's tooltip; an empty text removes it.
    /// </summary>
    public static void SetToolTip(Control control, string text)
    {
      if (toolTip == null)
      {
        if (string.IsNullOrEmpty(text))
          return;
        toolTip = new ToolTip();
      }
      toolTip.SetToolTip(control, text);
    }
  }

  public class TzButton : Button
  {
    private int textID;

    [DefaultValue(0)]
    public int TextID
    {
      get { return textID; }
      set { textID = value; Text = TzTextLocalizer.Localize(value, Text); }
    }

    private string tooltipText = "";

    [DefaultValue("")]
    public string TooltipText
    {
      get { return tooltipText; }
      set { tooltipText = value ?? ""; TzTextLocalizer.SetToolTip(this, tooltipText); }
    }
  }

  public class TzLabel : Label
  {
    private int textID;

    [DefaultValue(0)]
    public int TextID
    {
      get { return textID; }
      set { textID = value; Text = TzTextLocalizer.Localize(value, Text); }
    }

    private string tooltipText = "";

    [DefaultValue("")]
    public string TooltipText
    {
      get { return tooltipText; }
      set { tooltipText = value ?? ""; TzTextLocalizer.SetToolTip(this, tooltipText); }
    }
  }

  public class TzTextBox : TextBox
  {
    private const int WM_PASTE = 0x302;

    /// <summary>
    /// False refuses pasting into the box.
    /// </summary>
    [DefaultValue(true)]
    public bool AllowPaste { get; set; } = true;

    /// <summary>
    /// When set, only an integer can be typed: digits, and a leading minus unless
    /// PositiveIntegersOnly.
    /// </summary>
    [DefaultValue(null)]
    public TzInputType? InputType { get; set; }

    protected override void OnKeyPress(KeyPressEventArgs e)
    {
      if (InputType.HasValue && !char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar)
        && !(e.KeyChar == '-' && InputType != TzInputType.PositiveIntegersOnly && SelectionStart == 0 && !Text.Contains("-")))
        e.Handled = true;
      base.OnKeyPress(e);
    }

    protected override void WndProc(ref Message m)
    {
      if (m.Msg == WM_PASTE && (!AllowPaste || (InputType.HasValue && !IsInteger(Clipboard.GetText()))))
        return;
      base.WndProc(ref m);
    }

    private bool IsInteger(string text)
    {
      long value;
      return long.TryParse(text, out value) && (value >= 0 || InputType != TzInputType.PositiveIntegersOnly);
    }
  }

  public class TzCheckBox : CheckBox
  {
    private int textID;

    [DefaultValue(0)]
    public int TextID
    {
      get { return textID; }
      set { textID = value; Text = TzTextLocalizer.Localize(value, Text); }
    }
  }

  public class TzRadioButton : RadioButton
  {
    private int textID;

    [DefaultValue(0)]
    public int TextID
    {
      get { return textID; }
      set { textID = value; Text = TzTextLocalizer.Localize(value, Text); }
    }
  }

  public class TzComboBox : ComboBox
  {
    /// <summary>
    /// Items that are enum values show their localized text.
    /// </summary>
    [DefaultValue(false)]
    public bool IsLocalizableItems { get; set; }

    protected override void OnFormat(ListControlConvertEventArgs e)
    {
      base.OnFormat(e);
      if (IsLocalizableItems && e.ListItem is Enum)
        e.Value = TzLocalization.GetEnumText((Enum)e.ListItem);
    }
  }

  public class TzPanel : Panel
  {
    private int textID;

    [DefaultValue(0)]
    public int TextID
    {
      get { return textID; }
      set { textID = value; Text = TzTextLocalizer.Localize(value, Text); }
    }
  }

  public class TzGroupBox : GroupBox
  {
    private int textID;

    [DefaultValue(0)]
    public int TextID
    {
      get { return textID; }
      set { textID = value; Text = TzTextLocalizer.Localize(value, Text); }
    }
  }

  public class TzLinkLabel : LinkLabel
  {
    private int textID;

    [DefaultValue(0)]
    public int TextID
    {
      get { return textID; }
      set { textID = value; Text = TzTextLocalizer.Localize(value, Text); }
    }
  }

  public class TzTabControl : TabControl
  {
  }

  public class TzTabPage : TabPage
  {
    private int textID;

    [DefaultValue(0)]
    public int TextID
    {
      get { return textID; }
      set { textID = value; Text = TzTextLocalizer.Localize(value, Text); }
    }

    /// <summary>
    /// Shown over the tab header when the tab control's ShowToolTips is on.
    /// </summary>
    [DefaultValue("")]
    public string TooltipText
    {
      get { return ToolTipText; }
      set { ToolTipText = value; }
    }

    /// <summary>
    /// The rights area the page belongs to; -1 for none.
    /// </summary>
    public TzAccessArea AccessArea { get; set; } = (TzAccessArea)(-1);
  }

  public class TzToolStrip : ToolStrip
  {
    private int textID;

    [DefaultValue(0)]
    public int TextID
    {
      get { return textID; }
      set { textID = value; Text = TzTextLocalizer.Localize(value, Text); }
    }

    /// <summary>
    /// Whether the strip takes part in saving the layout of its form.
    /// </summary>
    [DefaultValue(true)]
    public bool ConfigActive { get; set; } = true;
  }

  public class TzStatusStrip : StatusStrip
  {
    private int textID;

    [DefaultValue(0)]
    public int TextID
    {
      get { return textID; }
      set { textID = value; Text = TzTextLocalizer.Localize(value, Text); }
    }
  }

  public class TzMenuStrip : MenuStrip
  {
    private int textID;

    [DefaultValue(0)]
    public int TextID
    {
      get { return textID; }
      set { textID = value; Text = TzTextLocalizer.Localize(value, Text); }
    }
  }

  public class TzContextMenuStrip : ContextMenuStrip
  {
    public TzContextMenuStrip()
    {
    }

    public TzContextMenuStrip(IContainer container)
      : base(container)
    {
    }
  }

  public class TzToolStripButton : ToolStripButton
  {
    private int textID;

    [DefaultValue(0)]
    public int TextID
    {
      get { return textID; }
      set { textID = value; Text = TzTextLocalizer.Localize(value, Text); }
    }
  }

  public class TzToolStripLabel : ToolStripLabel
  {
    private int textID;

    [DefaultValue(0)]
    public int TextID
    {
      get { return textID; }
      set { textID = value; Text = TzTextLocalizer.Localize(value, Text); }
    }
  }

  public class TzToolStripStatusLabel : ToolStripStatusLabel
  {
    private int textID;

    [DefaultValue(0)]
    public int TextID
    {
      get { return textID; }
      set { textID = value; Text = TzTextLocalizer.Localize(value, Text); }
    }
  }

  public class TzToolStripDropDownButton : ToolStripDropDownButton
  {
    private int textID;

    [DefaultValue(0)]
    public int TextID
    {
      get { return textID; }
      set { textID = value; Text = TzTextLocalizer.Localize(value, Text); }
    }
  }

  public class TzToolStripComboBox : ToolStripComboBox
  {
    /// <summary>Widens the drop-down list to its longest item.</summary>
    protected void ResizeCombobox()
    {
      int width = DropDownWidth;
      foreach (object item in Items)
        width = Math.Max(width, TextRenderer.MeasureText(item.ToString(), Font).Width + SystemInformation.VerticalScrollBarWidth);
      DropDownWidth = width;
    }
  }

  public class TzMenuItem : ToolStripMenuItem
  {
    public TzMenuItem()
    {
    }

    public TzMenuItem(string text, EventHandler onClick)
      : base(text, null, onClick)
    {
    }

    private int textID;

    [DefaultValue(0)]
    public int TextID
    {
      get { return textID; }
      set { textID = value; Text = TzTextLocalizer.Localize(value, Text); }
    }
  }
}
