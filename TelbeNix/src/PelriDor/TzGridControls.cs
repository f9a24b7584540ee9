using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace PelriDor
{
  /// <summary>
  /// Which numbers a TzGridNumberEdit takes.
  /// </summary>
  public enum TzInputType
  {
    Integer,
    IntegerNumber,
    PositiveIntegersOnly
  }

  /// <summary>
  /// The control a grid column offers for filtering its values.
  /// </summary>
  public class TzFilterControl : UserControl
  {
  }

  /// <summary>
  /// Base of the grid cell kinds: text shown as is, any value accepted.
  /// </summary>
  public abstract class TzGridControl : IControlsInfo
  {
    private object value;
    private bool isBindingGrid;

    public event EventHandler ValueChanged;

    public virtual TzFilterControl FilterControl
    {
      get { return null; }
    }

    public object Value
    {
      get { return value; }
      set
      {
        this.value = value;
        if (ValueChanged != null)
          ValueChanged(this, EventArgs.Empty);
      }
    }

    public object DefaultValue { get; set; }

    public virtual bool GenerateValueChangedOnLeaving
    {
      get { return false; }
    }

    public virtual bool IsDefaultDrawing
    {
      get { return true; }
    }

    public virtual bool EmulateMouseClick
    {
      get { return false; }
    }

    public bool IsBindingGrid
    {
      get { return isBindingGrid; }
      set { isBindingGrid = value; }
    }

    public virtual string ToolTipText
    {
      get { return null; }
    }

    /// <summary>
    /// Returns the value converted to the cell's type; throws when it cannot be.
    /// </summary>
    public virtual object IsCorrectValue(object value)
    {
      return value;
    }

    public virtual string TextValue(object value)
    {
      return value == null || value == DBNull.Value ? "" : value.ToString();
    }

    public virtual void Draw(Graphics g, Rectangle DisplayRectangle, object value, Font font, Color foreColor, Color backColor, bool editable)
    {
      using (SolidBrush brush = new SolidBrush(backColor))
        g.FillRectangle(brush, DisplayRectangle);
      TextRenderer.DrawText(g, TextValue(value), font, DisplayRectangle, editable ? foreColor : SystemColors.GrayText,
        TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
    }

    /// <summary>
    /// Reads "=x" (equal), "&lt;&gt;x" (not equal) and "x..y" (range); other text is a value.
    /// </summary>
    public virtual bool ParseFilter(string text, ref object value, ref object minValue, ref object maxValue,
      ref bool isEqual, ref bool isInvert, ref bool isEmpty)
    {
      text = (text ?? "").Trim();
      isEmpty = text.Length == 0;
      if (isEmpty)
        return true;

      if (text.StartsWith("<>"))
      {
        isInvert = true;
        text = text.Substring(2).Trim();
      }
      else if (text.StartsWith("="))
      {
        isEqual = true;
        text = text.Substring(1).Trim();
      }

      int range = text.IndexOf("..", StringComparison.Ordinal);
      if (range >= 0)
      {
        minValue = IsCorrectValue(text.Substring(0, range).Trim());
        maxValue = IsCorrectValue(text.Substring(range + 2).Trim());
        return true;
      }

      value = IsCorrectValue(text);
      return true;
    }

    /// <summary>
    /// Raised by the grid when the cell of this kind is clicked.
    /// </summary>
    internal virtual void PerformClick()
    {
    }
  }

  /// <summary>
  /// A push button in each cell; all cells show Text.
  /// </summary>
  public class TzGridButton : TzGridControl
  {
    public event EventHandler Click;

    public string Text { get; set; }

    /// <summary>
    /// Where the text sits on the button.
    /// </summary>
    public StringAlignment Alignment { get; set; } = StringAlignment.Center;

    /// <summary>
    /// The button shows the localized text of this id, Text when it is 0.
    /// </summary>
    public int LocalizationID { get; set; }

    public override string TextValue(object value)
    {
      return TzTextLocalizer.Localize(LocalizationID, Text);
    }

    internal override void PerformClick()
    {
      if (Click != null)
        Click(this, EventArgs.Empty);
    }
  }

  /// <summary>
  /// A cell showing its value as a button; clicking it raises ButtonClicked.
  /// </summary>
  public class TzGridTextButton : TzGridControl
  {
    public event EventHandler ButtonClicked;

    public string Text { get; set; }

    internal override void PerformClick()
    {
      if (ButtonClicked != null)
        ButtonClicked(this, EventArgs.Empty);
    }
  }

  /// <summary>
  /// An image in each cell, the cell's own value when it is one, else Image.
  /// </summary>
  public class TzGridPictureButton : TzGridControl
  {
    public event EventHandler Click;

    public Image Image { get; set; }

    public string Text { get; set; }

    public override string ToolTipText
    {
      get { return Text; }
    }

    internal override void PerformClick()
    {
      if (Click != null)
        Click(this, EventArgs.Empty);
    }
  }

  public class TzGridCheckBox : TzGridControl
  {
    public override object IsCorrectValue(object value)
    {
      return value != null && value != DBNull.Value && Convert.ToBoolean(value);
    }
  }

  /// <summary>
  /// A choice among Items; a value is shown by its text.
  /// </summary>
  public class TzGridComboBox : TzGridControl
  {
    private readonly ArrayList items = new ArrayList();

    public IList Items
    {
      get { return items; }
    }

    /// <summary>
    /// Typed text is taken as the item showing that text.
    /// </summary>
    public override object IsCorrectValue(object value)
    {
      if (value is string)
      {
        foreach (object item in items)
        {
          if (item.ToString() == (string)value)
            return item;
        }
      }
      return value;
    }
  }

  /// <summary>
  /// Dates, shown and typed in DateFormat.
  /// </summary>
  public class TzGridDatePicker : TzGridControl
  {
    public string DateFormat { get; set; } = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;

    public override object IsCorrectValue(object value)
    {
      if (value == null || value == DBNull.Value || value is DateTime)
        return value;
      string text = value.ToString().Trim();
      if (text.Length == 0)
        return null;
      DateTime date;
      if (DateTime.TryParseExact(text, DateFormat, CultureInfo.CurrentCulture, DateTimeStyles.None, out date))
        return date;
      return DateTime.Parse(text, CultureInfo.CurrentCulture);
    }

    public override string TextValue(object value)
    {
      return value is DateTime ? ((DateTime)value).ToString(DateFormat) : base.TextValue(value);
    }
  }

  /// <summary>
  /// Whole numbers; PositiveIntegersOnly refuses numbers below 0.
  /// </summary>
  public class TzGridNumberEdit : TzGridControl
  {
    public TzInputType InputType { get; set; }

    public override object IsCorrectValue(object value)
    {
      if (value == null || value == DBNull.Value || (value is string && ((string)value).Trim().Length == 0))
        return null;
      int number = Convert.ToInt32(value, CultureInfo.CurrentCulture);
      if (InputType == TzInputType.PositiveIntegersOnly && number < 0)
        throw new FormatException("Only positive integers are allowed.");
      return number;
    }
  }
}
