using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;
using IxtaVik;

namespace PelriDor
{
  /// <summary>
  /// Grid of TzColumns and TzRows shown in a DataGridView. Rows are made by NewRow, filled by
  /// cell and then added to Rows. A user edit of a cell raises BeforeRowEdited with the new value
  /// already in the cell (cancelling restores the old one) and then AfterRowEdited; the Delete
  /// key removes the selected rows through Rows.Remove when AllowDelete is set.
  /// </summary>
  public class TzGrid : UserControl
  {
    private readonly DataGridView view = new DataGridView();
    private readonly TzColumnCollection columns;
    private readonly TzRowCollection rows;
    private readonly Dictionary<ToolStripItem, TzContextMenuItemEnabled> menuItems = new Dictionary<ToolStripItem, TzContextMenuItemEnabled>();
    private TzRow rowSearch;
    private TzRow lastSelectedRow;
    private int updateCount;
    private bool showing;
    private Color unFocusedSelectedColor = Color.Gray;

    public event RowsBeforeEventHandler BeforeRowsDeleted;
    public event RowsEventHandler AfterRowsDeleted;
    public event RowBeforeEditedEventHandler BeforeRowEdited;
    public event RowAfterEditedEventHandler AfterRowEdited;
    public event RowEventHandler SelectedIndexChanged;
    public event EventHandler MouseDoubleClicked;

    public TzGrid()
    {
      columns = new TzColumnCollection(this);
      rows = new TzRowCollection(this);

      view.Dock = DockStyle.Fill;
      view.AllowUserToAddRows = false;
      view.AllowUserToDeleteRows = false;
      view.AllowUserToResizeRows = false;
      view.RowHeadersWidth = 24;
      view.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
      view.BackgroundColor = Color.White;
      view.EnableHeadersVisualStyles = false;
      view.CellValueChanged += view_CellValueChanged;
      view.CurrentCellDirtyStateChanged += view_CurrentCellDirtyStateChanged;
      view.CellContentClick += view_CellContentClick;
      view.DoubleClick += view_DoubleClick;
      view.CurrentCellChanged += view_CurrentCellChanged;
      view.ColumnHeaderMouseClick += view_ColumnHeaderMouseClick;
      view.KeyDown += view_KeyDown;
      view.DataError += delegate (object sender, DataGridViewDataErrorEventArgs e) { e.ThrowException = false; };
      view.Enter += view_Enter;
      view.Leave += delegate { view.DefaultCellStyle.SelectionBackColor = unFocusedSelectedColor; };
      view.DragEnter += delegate (object sender, DragEventArgs e) { OnDragEnter(e); };
      view.DragOver += delegate (object sender, DragEventArgs e) { OnDragOver(e); };
      view.DragDrop += delegate (object sender, DragEventArgs e) { OnDragDrop(e); };
      Controls.Add(view);

      ContextMenuStrip = new TzContextMenuStrip();
      ContextMenuStrip.Opening += menu_Opening;
      view.ContextMenuStrip = ContextMenuStrip;
    }

    #region Properties

    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public TzColumnCollection Columns
    {
      get { return columns; }
    }

    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public TzRowCollection Rows
    {
      get { return rows; }
    }

    /// <summary>
    /// The cells of the search row; a cell made not editable leaves its column out of the
    /// search.
    /// </summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public TzRow RowSearch
    {
      get { return rowSearch ?? (rowSearch = new TzRow(this)); }
    }

    /// <summary>
    /// The current row; setting null clears the selection.
    /// </summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public TzRow SelectedRow
    {
      get { return view.CurrentRow == null ? null : view.CurrentRow.Tag as TzRow; }
      set
      {
        if (value == null || value.viewRow == null)
        {
          view.ClearSelection();
          return;
        }
        foreach (DataGridViewCell cell in value.viewRow.Cells)
        {
          if (cell.Visible)
          {
            view.CurrentCell = cell;
            break;
          }
        }
        value.viewRow.Selected = true;
      }
    }

    /// <summary>
    /// The row at a height in the grid (null below the last row).
    /// </summary>
    public TzRow GetRowAt(int y)
    {
      int index = view.HitTest(0, y).RowIndex;
      return index < 0 ? null : view.Rows[index].Tag as TzRow;
    }

    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public TzRow[] SelectedRows
    {
      get
      {
        List<TzRow> list = new List<TzRow>();
        foreach (DataGridViewRow viewRow in view.SelectedRows)
          list.Add((TzRow)viewRow.Tag);
        list.Sort((a, b) => a.Index.CompareTo(b.Index));
        return list.ToArray();
      }
    }

    [DefaultValue(false)]
    public bool ReadOnly
    {
      get { return view.ReadOnly; }
      set { view.ReadOnly = value; }
    }

    [DefaultValue(true)]
    public bool AllowMultiSelect
    {
      get { return view.MultiSelect; }
      set { view.MultiSelect = value; }
    }

    public override bool AllowDrop
    {
      get { return base.AllowDrop; }
      set { base.AllowDrop = value; view.AllowDrop = value; }
    }

    public Color ColumnBackColor
    {
      get { return view.ColumnHeadersDefaultCellStyle.BackColor; }
      set { view.ColumnHeadersDefaultCellStyle.BackColor = value; }
    }

    public Color LineColor
    {
      get { return view.GridColor; }
      set { view.GridColor = value; }
    }

    /// <summary>
    /// Background of the selected rows while the grid has no focus.
    /// </summary>
    public Color UnFocusedSelectedColor
    {
      get { return unFocusedSelectedColor; }
      set
      {
        unFocusedSelectedColor = value;
        if (!view.Focused)
          view.DefaultCellStyle.SelectionBackColor = value;
      }
    }

    /// <summary>
    /// Index of the first row shown.
    /// </summary>
    [DefaultValue(0)]
    public int FirstVisibleRowNumber
    {
      get { return Math.Max(0, view.FirstDisplayedScrollingRowIndex); }
      set
      {
        if (value >= 0 && value < view.RowCount)
          view.FirstDisplayedScrollingRowIndex = value;
      }
    }

    public bool AllowDelete { get; set; } = true;
    public bool ConfirmDelete { get; set; } = true;
    public bool Sortable { get; set; } = true;
    public bool ActivateFirstCellOnEnter { get; set; } = true;

    /// <summary>
    /// The grid's layout (column widths, visibility, order) is kept by LoadConfig/SaveConfig.
    /// </summary>
    public bool ConfigActive { get; set; } = true;
    public bool AllowFiltering { get; set; }
    public bool CanAddNewRow { get; set; }
    public bool CanSearch { get; set; }
    public bool CopyCellVisibleWhenCreateNewRow { get; set; }
    public bool DoNotShowCaptionCreateNewRow { get; set; }
    public bool ShowExportExcel { get; set; }
    public bool VirtualSorting { get; set; }
    public DashStyle DashStyle { get; set; }
    public int RowsCount { get; set; }
    public int RowsCountToSendRequest { get; set; }

    #endregion

    #region Rows and columns

    public TzRow NewRow()
    {
      return new TzRow(this);
    }

    /// <summary>
    /// Removes all rows without raising the delete events.
    /// </summary>
    public void ClearRows()
    {
      rows.Clear();
    }

    /// <summary>
    /// Sorts the rows by the values of a column; values of one type compare as such, others by
    /// their text.
    /// </summary>
    public void Sort(string columnName, SortOrder order)
    {
      TzColumn column = columns[columnName];
      if (column == null || order == SortOrder.None)
        return;

      TzRow selected = SelectedRow;
      List<TzRow> sorted = new List<TzRow>(rows);
      Comparison<TzRow> compare = (a, b) => CompareValues(a[column].Value, b[column].Value);
      sorted.Sort(order == SortOrder.Ascending ? compare : (a, b) => compare(b, a));
      view.SuspendLayout();
      rows.Clear();
      rows.AddRange(sorted);
      view.ResumeLayout();
      foreach (DataGridViewColumn viewColumn in view.Columns)
        viewColumn.HeaderCell.SortGlyphDirection = viewColumn.Name == columnName ? order : SortOrder.None;
      SelectedRow = selected;
    }

    private static int CompareValues(object a, object b)
    {
      if (a == null || a == DBNull.Value)
        return b == null || b == DBNull.Value ? 0 : -1;
      if (b == null || b == DBNull.Value)
        return 1;
      if (a.GetType() == b.GetType() && a is IComparable)
        return ((IComparable)a).CompareTo(b);
      return string.Compare(a.ToString(), b.ToString(), StringComparison.CurrentCultureIgnoreCase);
    }

    /// <summary>
    /// Adds an item to the grid's context menu, enabled when the menu opens as the mode says.
    /// </summary>
    public void AddMenuItem(ToolStripItem item, TzContextMenuItemEnabled enabled)
    {
      menuItems[item] = enabled;
      ContextMenuStrip.Items.Add(item);
    }

    /// <summary>
    /// Ends the editing of the current cell, keeping the typed value when accept is set and
    /// dropping it otherwise.
    /// </summary>
    public void ControlLostFocus(bool accept, bool endEdit)
    {
      if (!view.IsCurrentCellInEditMode)
        return;
      if (!accept)
        view.CancelEdit();
      if (endEdit)
        view.EndEdit();
    }

    public void BeginUpdate()
    {
      if (updateCount++ == 0)
        view.SuspendLayout();
    }

    public void EndUpdate()
    {
      EndUpdate(TzGridRedrawObjectType.All);
    }

    /// <summary>
    /// Ends a BeginUpdate; the grid is redrawn unless the type is None.
    /// </summary>
    public void EndUpdate(TzGridRedrawObjectType redraw)
    {
      if (updateCount > 0 && --updateCount == 0)
      {
        foreach (TzColumn column in columns)
        {
          if (column.SortType != SortOrder.None)
          {
            Sort(column.Name, column.SortType);
            break;
          }
        }
        view.ResumeLayout();
        if (redraw != TzGridRedrawObjectType.None)
          view.Invalidate();
      }
    }

    /// <summary>
    /// Applies the layout saved by SaveConfig, if any.
    /// </summary>
    public void LoadConfig()
    {
      string path = ConfigPath;
      if (path == null || !File.Exists(path))
        return;

      foreach (string line in File.ReadAllLines(path))
      {
        string[] parts = line.Split(';');
        int width, index;
        TzColumn column = parts.Length == 4 ? columns[parts[0]] : null;
        if (column == null || !int.TryParse(parts[1], out width) || !int.TryParse(parts[3], out index))
          continue;
        column.Width = width;
        column.Visible = parts[2] == "1";
        DataGridViewColumn viewColumn = view.Columns[column.Name];
        if (index < view.Columns.Count)
          viewColumn.DisplayIndex = index;
      }
    }

    /// <summary>
    /// Saves the column widths, visibility and order of the grid for its form.
    /// </summary>
    public void SaveConfig()
    {
      string path = ConfigPath;
      if (path == null)
        return;

      List<string> lines = new List<string>();
      foreach (TzColumn column in columns)
      {
        DataGridViewColumn viewColumn = view.Columns[column.Name];
        lines.Add(string.Join(";", column.Name, viewColumn.Width, column.Visible ? "1" : "0", viewColumn.DisplayIndex));
      }
      Directory.CreateDirectory(Path.GetDirectoryName(path));
      File.WriteAllLines(path, lines);
    }

    private string ConfigPath
    {
      get
      {
        if (!ConfigActive || string.IsNullOrEmpty(Name))
          return null;
        Control owner = (Control)FindForm() ?? Parent;
        string key = (owner != null ? owner.GetType().FullName + "." : "") + Name;
        return Path.Combine(TzTypesSettings.GetAppDataDirectory(), "Grids", key + ".cfg");
      }
    }

    #endregion

    #region Showing

    internal void ColumnAdded(TzColumn column)
    {
      AddViewColumn(column, view.Columns.Count);
    }

    /// <summary>A column given another edit control (e.g. a check box, once the column is in the grid) is shown anew by it.</summary>
    internal void ColumnEditControlChanged(TzColumn column)
    {
      DataGridViewColumn old = view.Columns[column.Name];
      if (old == null)
        return;
      int index = old.Index;
      view.Columns.Remove(old);
      AddViewColumn(column, index);
    }

    private void AddViewColumn(TzColumn column, int index)
    {
      DataGridViewColumn viewColumn;
      if (column.EditControl is TzGridCheckBox)
        viewColumn = new DataGridViewCheckBoxColumn();
      else if (column.EditControl is TzGridButton || column.EditControl is TzGridTextButton)
        viewColumn = new DataGridViewButtonColumn();
      else if (column.EditControl is TzGridPictureButton)
      {
        viewColumn = new DataGridViewImageColumn { ImageLayout = DataGridViewImageCellLayout.Zoom };
        viewColumn.DefaultCellStyle.NullValue = null;
      }
      else
        viewColumn = new DataGridViewTextBoxColumn();
      viewColumn.Name = column.Name;
      viewColumn.Tag = column;
      view.Columns.Insert(index, viewColumn);
      ColumnChanged(column);

      foreach (TzRow row in rows)
        ShowCell(row, row[column]);
    }

    internal void ColumnChanged(TzColumn column)
    {
      DataGridViewColumn viewColumn = view.Columns[column.Name];
      if (viewColumn == null)
        return;
      viewColumn.HeaderText = column.HeaderText;
      viewColumn.Width = Math.Max(column.Width, viewColumn.MinimumWidth);
      viewColumn.Visible = column.Visible;
      viewColumn.Resizable = column.AllowResize ? DataGridViewTriState.True : DataGridViewTriState.False;
      viewColumn.SortMode = DataGridViewColumnSortMode.Programmatic;
      viewColumn.DefaultCellStyle.BackColor = column.BackColor;
      TzGridButton button = column.EditControl as TzGridButton;
      HorizontalAlignment align = button == null ? column.TextAlign
        : button.Alignment == StringAlignment.Near ? HorizontalAlignment.Left
        : button.Alignment == StringAlignment.Far ? HorizontalAlignment.Right : HorizontalAlignment.Center;
      switch (align)
      {
        case HorizontalAlignment.Center:
          viewColumn.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
          break;
        case HorizontalAlignment.Right:
          viewColumn.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
          break;
        default:
          viewColumn.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
          break;
      }
    }

    internal void ShowRows(List<TzRow> newRows)
    {
      foreach (TzRow row in newRows)
      {
        DataGridViewRow viewRow = new DataGridViewRow();
        viewRow.CreateCells(view);
        viewRow.Tag = row;
        row.viewRow = view.Rows[view.Rows.Add(viewRow)];
        foreach (TzColumn column in columns)
          ShowCell(row, row[column]);
      }
    }

    internal void HideRow(TzRow row)
    {
      if (row.viewRow != null && row.viewRow.DataGridView == view)
        view.Rows.Remove(row.viewRow);
      row.viewRow = null;
      if (row == lastSelectedRow)
        lastSelectedRow = null;
    }

    internal void ClearView()
    {
      view.Rows.Clear();
      lastSelectedRow = null;
    }

    /// <summary>
    /// Shows a cell's value, colour and editability in the view.
    /// </summary>
    internal void ShowCell(TzRow row, TzCell cell)
    {
      DataGridViewCell viewCell = row.viewRow.Cells[cell.Column.Name];
      IControlsInfo edit = cell.Column.EditControl;
      object shown;
      if (!cell.Visible)
        shown = null;
      else if (edit is TzGridCheckBox)
        shown = cell.BoolValue;
      else if (edit is TzGridPictureButton)
        shown = cell.Value is Icon ? ((Icon)cell.Value).ToBitmap() : cell.Value as Image ?? ((TzGridPictureButton)edit).Image;
      else
        shown = cell.ToString();

      showing = true;
      try
      {
        viewCell.Value = shown;
        viewCell.Style.ForeColor = cell.ForeColor;
        viewCell.ReadOnly = !cell.Visible || !cell.Editable || !cell.Column.AllowEdit || edit is TzGridButton
          || edit is TzGridTextButton || edit is TzGridPictureButton;
      }
      finally
      {
        showing = false;
      }
    }

    #endregion

    #region Events

    internal bool OnBeforeRowsDeleted(TzRow[] deleted)
    {
      if (BeforeRowsDeleted == null)
        return true;
      GridRowsEventArgs args = new GridRowsEventArgs();
      BeforeRowsDeleted(args, deleted);
      return !args.Cancel;
    }

    internal void OnAfterRowsDeleted(TzRow[] deleted)
    {
      if (AfterRowsDeleted != null)
        AfterRowsDeleted(deleted);
    }

    /// <summary>
    /// Deletes the selected rows after asking, when ConfirmDelete is set.
    /// </summary>
    private void DeleteSelectedRows()
    {
      TzRow[] selected = SelectedRows;
      if (selected.Length == 0)
        return;
      Form form = FindForm();
      if (ConfirmDelete && MessageBox.Show(form, "Delete the selected rows?", form == null ? "" : form.Text,
          MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
        return;
      rows.Remove(selected);
    }

    private void view_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.KeyCode == Keys.Delete && AllowDelete && !ReadOnly && !view.IsCurrentCellInEditMode)
      {
        DeleteSelectedRows();
        e.Handled = true;
      }
    }

    private void view_CellValueChanged(object sender, DataGridViewCellEventArgs e)
    {
      if (showing || e.RowIndex < 0 || e.ColumnIndex < 0)
        return;

      TzRow row = (TzRow)view.Rows[e.RowIndex].Tag;
      TzColumn column = (TzColumn)view.Columns[e.ColumnIndex].Tag;
      TzCell cell = row[column];
      object old = cell.Value;
      object typed = view.Rows[e.RowIndex].Cells[e.ColumnIndex].Value;
      try
      {
        if (column.EditControl != null && !(column.EditControl is TzGridCheckBox))
          typed = column.EditControl.IsCorrectValue(typed);
      }
      catch (Exception)
      {
        cell.Value = old;
        return;
      }

      cell.Value = typed;
      GridEventArgs args = new GridEventArgs();
      if (BeforeRowEdited != null)
        BeforeRowEdited(args, row, column.Name);
      if (args.Cancel)
      {
        cell.Value = old;
        return;
      }
      if (AfterRowEdited != null)
        AfterRowEdited(row, column.Name);
    }

    private void view_CurrentCellDirtyStateChanged(object sender, EventArgs e)
    {
      // A check box changes its value at once, not when the cell is left.
      if (view.IsCurrentCellDirty && view.CurrentCell is DataGridViewCheckBoxCell)
        view.CommitEdit(DataGridViewDataErrorContexts.Commit);
    }

    private void view_CellContentClick(object sender, DataGridViewCellEventArgs e)
    {
      if (e.RowIndex < 0 || e.ColumnIndex < 0)
        return;
      TzRow row = (TzRow)view.Rows[e.RowIndex].Tag;
      TzColumn column = (TzColumn)view.Columns[e.ColumnIndex].Tag;
      TzGridControl control = column.EditControl as TzGridControl;
      if (control == null || !row[column].Visible || !row[column].Editable || !column.AllowEdit || ReadOnly)
        return;
      SelectedRow = row;
      control.PerformClick();
    }

    /// <summary>A double-click anywhere on the grid, an empty one too (its handlers look at SelectedRow).</summary>
    private void view_DoubleClick(object sender, EventArgs e)
    {
      if (MouseDoubleClicked != null)
        MouseDoubleClicked(this, EventArgs.Empty);
    }

    private void view_CurrentCellChanged(object sender, EventArgs e)
    {
      TzRow row = SelectedRow;
      if (row == lastSelectedRow)
        return;
      lastSelectedRow = row;
      if (SelectedIndexChanged != null)
        SelectedIndexChanged(row);
    }

    private void view_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
    {
      TzColumn column = (TzColumn)view.Columns[e.ColumnIndex].Tag;
      if (!Sortable || !column.AllowSort || e.Button != MouseButtons.Left)
        return;
      SortOrder order = view.Columns[e.ColumnIndex].HeaderCell.SortGlyphDirection == SortOrder.Ascending
        ? SortOrder.Descending : SortOrder.Ascending;
      Sort(column.Name, order);
    }

    private void view_Enter(object sender, EventArgs e)
    {
      view.DefaultCellStyle.SelectionBackColor = SystemColors.Highlight;
      if (ActivateFirstCellOnEnter && view.CurrentCell == null && rows.Count > 0)
        SelectedRow = rows[0];
    }

    private void menu_Opening(object sender, CancelEventArgs e)
    {
      int selected = view.SelectedRows.Count;
      foreach (KeyValuePair<ToolStripItem, TzContextMenuItemEnabled> item in menuItems)
      {
        switch (item.Value)
        {
          case TzContextMenuItemEnabled.None:
            item.Key.Enabled = false;
            break;
          case TzContextMenuItemEnabled.Always:
            item.Key.Enabled = true;
            break;
          case TzContextMenuItemEnabled.OnRow:
          case TzContextMenuItemEnabled.OnRows:
            item.Key.Enabled = selected > 0;
            break;
          case TzContextMenuItemEnabled.OnOneRow:
            item.Key.Enabled = selected == 1;
            break;
          default:
            item.Key.Enabled = view.CurrentCell != null;
            break;
        }
      }
    }

    #endregion
  }
}
