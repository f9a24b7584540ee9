using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PelriDor
{
  /// <summary>
  /// A button beside an edit box: the button drops down a grid of Items (TzRows of Columns), and
  /// choosing a row makes it the SelectedItem, whose cell of DefaultColumnIndex the box shows.
  /// </summary>
  public class TzButtonFixedEdit : UserControl
  {
    private readonly TzButton button = new TzButton();
    private readonly TextBox edit = new TextBox();
    private readonly TzGrid grid = new TzGrid();
    private readonly ToolStripDropDown dropDown = new ToolStripDropDown();
    private TzButtonEditStyle editStyle = TzButtonEditStyle.ButtonRight;
    private TzRow selectedItem;
    private int buttonWidth = 75;
    private int buttonWidthPercent = 50;
    private bool fixedButton;
    private int buttonTextID;

    public event EventHandler SelectedItemChanged;

    public TzButtonFixedEdit()
    {
      grid.ReadOnly = true;
      grid.AllowDelete = false;
      grid.AllowMultiSelect = false;
      grid.ConfigActive = false;
      grid.Size = new Size(320, 200);
      grid.MouseDoubleClicked += delegate { Choose(); };
      dropDown.Padding = Padding.Empty;
      dropDown.Items.Add(new ToolStripControlHost(grid) { Margin = Padding.Empty, Padding = Padding.Empty, AutoSize = false, Size = grid.Size });

      button.Click += button_Click;
      edit.ReadOnly = true;
      Controls.Add(edit);
      Controls.Add(button);
      Height = edit.PreferredHeight;
    }

    #region Properties

    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public TzColumnCollection Columns
    {
      get { return grid.Columns; }
    }

    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public TzRowCollection Items
    {
      get { return grid.Rows; }
    }

    /// <summary>
    /// The chosen row; setting it (null clears) shows its text and raises SelectedItemChanged.
    /// </summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public TzRow SelectedItem
    {
      get { return selectedItem; }
      set
      {
        if (value == selectedItem)
          return;
        selectedItem = value;
        edit.Text = value == null || DefaultColumnIndex < 0 || DefaultColumnIndex >= Columns.Count
          ? "" : value[Columns[DefaultColumnIndex]].StringValue;
        if (SelectedItemChanged != null)
          SelectedItemChanged(this, EventArgs.Empty);
      }
    }

    /// <summary>
    /// The Tag of the selected item; setting it selects the item with that Tag.
    /// </summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public object Value
    {
      get { return selectedItem == null ? DefaultValue : selectedItem.Tag; }
      set
      {
        TzRow found = null;
        foreach (TzRow row in Items)
        {
          if (Equals(row.Tag, value))
            found = row;
        }
        SelectedItem = found;
      }
    }

    [DefaultValue(null)]
    public object DefaultValue { get; set; }

    /// <summary>
    /// The column whose text the box shows, -1 for none.
    /// </summary>
    [DefaultValue(-1)]
    public int DefaultColumnIndex { get; set; } = -1;

    public string EditText
    {
      get { return edit.Text; }
      set { edit.Text = value; }
    }

    public string ButtonText
    {
      get { return button.Text; }
      set { button.Text = value; }
    }

    [DefaultValue(0)]
    public int ButtonTextID
    {
      get { return buttonTextID; }
      set { buttonTextID = value; button.TextID = value; }
    }

    public FlatStyle FlatStyle
    {
      get { return button.FlatStyle; }
      set { button.FlatStyle = value; }
    }

    /// <summary>
    /// The button keeps ButtonWidth; otherwise it takes ButtonWidthPercent of the width.
    /// </summary>
    [DefaultValue(false)]
    public bool FixedButton
    {
      get { return fixedButton; }
      set { fixedButton = value; PerformLayout(); }
    }

    public int ButtonWidth
    {
      get { return buttonWidth; }
      set { buttonWidth = value; PerformLayout(); }
    }

    public int ButtonWidthPercent
    {
      get { return buttonWidthPercent; }
      set { buttonWidthPercent = value; PerformLayout(); }
    }

    [DefaultValue(TzButtonEditStyle.ButtonRight)]
    public TzButtonEditStyle EditStyle
    {
      get { return editStyle; }
      set { editStyle = value; PerformLayout(); }
    }

    /// <summary>
    /// The box can be typed in.
    /// </summary>
    [DefaultValue(true)]
    public bool ReadOnly
    {
      get { return edit.ReadOnly; }
      set { edit.ReadOnly = value; }
    }

    /// <summary>
    /// An item can be chosen from the drop-down.
    /// </summary>
    [DefaultValue(true)]
    public bool Selectable { get; set; } = true;

    public string Caption { get; set; }
    public bool IsBindingGrid { get; set; }

    /// <summary>
    /// Called before the drop-down opens, to fill Items.
    /// </summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public EventHandler UpdateDataHandler { get; set; }

    #endregion

    public TzRow NewItem()
    {
      return grid.NewRow();
    }

    public void BeginUpdate()
    {
      grid.BeginUpdate();
    }

    public void EndUpdate()
    {
      grid.EndUpdate();
    }

    protected override void OnLayout(LayoutEventArgs e)
    {
      base.OnLayout(e);
      int width = fixedButton ? buttonWidth : Width * buttonWidthPercent / 100;
      width = Math.Max(0, Math.Min(width, Width));
      if (editStyle == TzButtonEditStyle.ButtonLeft)
      {
        button.SetBounds(0, 0, width, Height);
        edit.SetBounds(width, 0, Width - width, Height);
      }
      else
      {
        edit.SetBounds(0, 0, Width - width, Height);
        button.SetBounds(Width - width, 0, width, Height);
      }
    }

    private void button_Click(object sender, EventArgs e)
    {
      if (!Selectable)
        return;
      if (UpdateDataHandler != null)
        UpdateDataHandler(this, EventArgs.Empty);
      grid.SelectedRow = selectedItem;
      dropDown.Show(this, new Point(0, Height));
    }

    private void Choose()
    {
      if (grid.SelectedRow == null)
        return;
      SelectedItem = grid.SelectedRow;
      dropDown.Close();
    }
  }
}
