using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PelriDor
{
  /// <summary>
  /// Cancellable arguments of a grid event.
  /// </summary>
  public class GridEventArgs : EventArgs
  {
    public bool Cancel { get; set; }
  }

  /// <summary>
  /// Cancellable arguments of an event on several rows.
  /// </summary>
  public class GridRowsEventArgs : GridEventArgs
  {
  }

  /// <summary>
  /// The question asked before rows are deleted.
  /// </summary>
  public class GridDeleteMessageEventArgs : EventArgs
  {
    public string Message { get; set; }
  }

  /// <summary>
  /// A column of a TzGrid. Name is the key of the row cells, Caption the header text.
  /// </summary>
  public class TzColumn
  {
    private string caption = "";
    private int captionID;
    private int width = 100;
    private bool visible = true;
    private HorizontalAlignment textAlign = HorizontalAlignment.Left;
    private Color backColor = Color.Empty;
    internal TzGrid grid;

    public TzColumn()
    {
    }

    public TzColumn(string name, string caption)
    {
      Name = name;
      this.caption = caption;
    }

    public string Name { get; set; }

    public string Caption
    {
      get { return caption; }
      set { caption = value; Changed(); }
    }

    /// <summary>
    /// The header shows the localized text of this id, Caption when it is 0 or below.
    /// </summary>
    public int CaptionID
    {
      get { return captionID; }
      set { captionID = value; Changed(); }
    }

    public int Width
    {
      get { return width; }
      set { width = value; Changed(); }
    }

    public bool Visible
    {
      get { return visible; }
      set { visible = value; Changed(); }
    }

    public HorizontalAlignment TextAlign
    {
      get { return textAlign; }
      set { textAlign = value; Changed(); }
    }

    public object Tag { get; set; }

    /// <summary>
    /// Background of the column's cells; Color.Empty keeps the grid's.
    /// </summary>
    public Color BackColor
    {
      get { return backColor; }
      set { backColor = value; Changed(); }
    }

    /// <summary>
    /// The order the column's values are shown in; None leaves them as added.
    /// </summary>
    public SortOrder SortType { get; set; }

    public bool AllowFiltering { get; set; } = true;
    public bool SearchEntryEnabled { get; set; } = true;

    /// <summary>
    /// An export writes the column's values as dates.
    /// </summary>
    public bool ExportAsDate { get; set; }

    public bool AllowEdit { get; set; } = true;
    public bool AllowResize { get; set; } = true;
    public bool AllowSort { get; set; } = true;

    private IControlsInfo editControl;

    /// <summary>
    /// How the cells of the column are edited and shown; null for plain text. Set on a column of a grid, the grid shows the column by it.
    /// </summary>
    public IControlsInfo EditControl
    {
      get { return editControl; }
      set
      {
        editControl = value;
        if (grid != null)
          grid.ColumnEditControlChanged(this);
      }
    }

    /// <summary>
    /// Position in the grid's columns, -1 while not in a grid.
    /// </summary>
    public int ColumnIndex
    {
      get { return grid == null ? -1 : grid.Columns.IndexOf(this); }
    }

    internal string HeaderText
    {
      get { return TzTextLocalizer.Localize(captionID, caption); }
    }

    private void Changed()
    {
      if (grid != null)
        grid.ColumnChanged(this);
    }

    public override string ToString()
    {
      return Name;
    }
  }

  /// <summary>
  /// One cell of a TzRow.
  /// </summary>
  public class TzCell
  {
    private object value;
    private Color foreColor = Color.Empty;
    private bool visible = true;
    private bool editable = true;

    internal TzCell(TzRow row, TzColumn column)
    {
      Row = row;
      Column = column;
    }

    public TzRow Row { get; private set; }
    public TzColumn Column { get; private set; }
    public object Tag { get; set; }

    public object Value
    {
      get { return value; }
      set { this.value = value; Row.CellChanged(this); }
    }

    /// <summary>
    /// Colour of the text; Color.Empty keeps the grid's.
    /// </summary>
    public Color ForeColor
    {
      get { return foreColor; }
      set { foreColor = value; Row.CellChanged(this); }
    }

    /// <summary>
    /// A hidden cell shows nothing and cannot be edited; its value stays.
    /// </summary>
    public bool Visible
    {
      get { return visible; }
      set { visible = value; Row.CellChanged(this); }
    }

    public bool Editable
    {
      get { return editable; }
      set { editable = value; Row.CellChanged(this); }
    }

    public bool IsNull
    {
      get { return value == null || value == DBNull.Value; }
    }

    public string StringValue
    {
      get { return IsNull ? "" : value.ToString(); }
    }

    public string StringTrimValue
    {
      get { return StringValue.Trim(); }
    }

    public bool BoolValue
    {
      get { return !IsNull && Convert.ToBoolean(value); }
    }

    public int IntValue
    {
      get { return IsNull ? 0 : Convert.ToInt32(value); }
    }

    public override string ToString()
    {
      return Column.EditControl != null ? Column.EditControl.TextValue(value) : StringValue;
    }
  }

  /// <summary>
  /// A row of a TzGrid, its cells keyed by column name. A row is made by TzGrid.NewRow and shows
  /// once it is added to the grid's Rows.
  /// </summary>
  public class TzRow
  {
    private readonly Dictionary<string, TzCell> cells = new Dictionary<string, TzCell>();
    internal DataGridViewRow viewRow;

    internal TzRow(TzGrid grid)
    {
      Grid = grid;
    }

    public TzGrid Grid { get; private set; }
    public object Tag { get; set; }

    /// <summary>
    /// The cell of the grid's column of that name; an unknown name throws.
    /// </summary>
    public TzCell this[string columnName]
    {
      get
      {
        TzCell cell;
        if (!cells.TryGetValue(columnName, out cell))
        {
          TzColumn column = Grid.Columns[columnName];
          if (column == null)
            throw new ArgumentException("No column " + columnName, "columnName");
          cells[columnName] = cell = new TzCell(this, column);
        }
        return cell;
      }
    }

    public TzCell this[TzColumn column]
    {
      get { return this[column.Name]; }
    }

    /// <summary>
    /// Position in the grid's rows, -1 while not added.
    /// </summary>
    public int Index
    {
      get { return Grid.Rows.IndexOf(this); }
    }

    internal void CellChanged(TzCell cell)
    {
      if (viewRow != null)
        Grid.ShowCell(this, cell);
    }
  }

  /// <summary>
  /// The rows of a TzGrid. Remove asks BeforeRowsDeleted first, which may cancel, and raises
  /// AfterRowsDeleted after; Clear removes all rows without asking.
  /// </summary>
  public class TzRowCollection : IEnumerable<TzRow>
  {
    private readonly TzGrid grid;
    private readonly List<TzRow> rows = new List<TzRow>();

    internal TzRowCollection(TzGrid grid)
    {
      this.grid = grid;
    }

    public int Count
    {
      get { return rows.Count; }
    }

    public TzRow this[int index]
    {
      get { return rows[index]; }
    }

    public int IndexOf(TzRow row)
    {
      return rows.IndexOf(row);
    }

    public void Add(TzRow row)
    {
      AddRange(new TzRow[] { row });
    }

    public void AddRange(IEnumerable<TzRow> newRows)
    {
      List<TzRow> list = new List<TzRow>(newRows);
      rows.AddRange(list);
      grid.ShowRows(list);
    }

    public bool Remove(TzRow row)
    {
      return Remove(new TzRow[] { row });
    }

    /// <summary>
    /// Returns false when BeforeRowsDeleted cancelled the removal.
    /// </summary>
    public bool Remove(IEnumerable<TzRow> rowsToRemove)
    {
      TzRow[] toRemove = new List<TzRow>(rowsToRemove).ToArray();
      if (!grid.OnBeforeRowsDeleted(toRemove))
        return false;

      foreach (TzRow row in toRemove)
      {
        if (rows.Remove(row))
          grid.HideRow(row);
      }
      grid.OnAfterRowsDeleted(toRemove);
      return true;
    }

    public void Clear()
    {
      foreach (TzRow row in rows)
        row.viewRow = null;
      rows.Clear();
      grid.ClearView();
    }

    public TzRow[] ToArray()
    {
      return rows.ToArray();
    }

    public IEnumerator<TzRow> GetEnumerator()
    {
      return rows.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return rows.GetEnumerator();
    }
  }

  /// <summary>
  /// The columns of a TzGrid, found by name or position.
  /// </summary>
  public class TzColumnCollection : IEnumerable<TzColumn>
  {
    private readonly TzGrid grid;
    private readonly List<TzColumn> columns = new List<TzColumn>();

    internal TzColumnCollection(TzGrid grid)
    {
      this.grid = grid;
    }

    public int Count
    {
      get { return columns.Count; }
    }

    public TzColumn this[int index]
    {
      get { return columns[index]; }
    }

    /// <summary>
    /// Null when the grid has no column of that name.
    /// </summary>
    public TzColumn this[string name]
    {
      get { return columns.Find(c => c.Name == name); }
    }

    public int IndexOf(TzColumn column)
    {
      return columns.IndexOf(column);
    }

    public void Add(TzColumn column)
    {
      columns.Add(column);
      column.grid = grid;
      grid.ColumnAdded(column);
    }

    public void AddRange(TzColumn[] newColumns)
    {
      foreach (TzColumn column in newColumns)
        Add(column);
    }

    public IEnumerator<TzColumn> GetEnumerator()
    {
      return columns.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return columns.GetEnumerator();
    }
  }
}
