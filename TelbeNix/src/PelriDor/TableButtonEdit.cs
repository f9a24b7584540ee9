using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;

namespace PelriDor
{
  /// <summary>
  /// Grid of the TableButtonEditForm: read-only, whole rows selected, one at a time.
  /// </summary>
  public class TableButtonEditGridView : DataGridView
  {
    public TableButtonEditGridView()
    {
      ReadOnly = true;
      AllowUserToAddRows = false;
      AllowUserToDeleteRows = false;
      AllowUserToResizeRows = false;
      MultiSelect = false;
      RowHeadersVisible = false;
      SelectionMode = DataGridViewSelectionMode.FullRowSelect;
      AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
      BackgroundColor = System.Drawing.SystemColors.Window;
    }
  }

  /// <summary>
  /// Edit box choosing a row of DataTable: the box shows the SortedColumn of the selected row,
  /// the button opens a TableButtonEditForm listing the rows, and its menu (DropDownItems) holds
  /// the commands offered there too.
  /// </summary>
  public class TableButtonEdit : UserControl
  {
    private readonly TextBox edit = new TextBox();
    private readonly TableButtonEditButton button = new TableButtonEditButton();
    private readonly ColumnCollection columns = new ColumnCollection();
    private TableButtonEditStyle editStyle = TableButtonEditStyle.ButtonRight;
    private DataRow selectedRow;

    /// <summary>
    /// The row selected when the form was opened, to tell whether OK changed it.
    /// </summary>
    internal DataRow previousSelectedRow;

    public event EventHandler SelectedItemInvoked;
    public event EventHandler NewDataRequested;
    public event EventHandler PropertiesRequested;
    public event EventHandler GridRefreshed;
    public event EventHandler<DataGridViewColumnEventArgs> GridColumnProcessing;
    public event CancelEventHandler FormClosing;

    public TableButtonEdit()
    {
      edit.ReadOnly = true;
      edit.Dock = DockStyle.Fill;
      button.Dock = DockStyle.Right;
      button.Width = 24;
      button.Text = "...";
      button.Click += delegate { ShowForm(); };
      Controls.Add(edit);
      Controls.Add(button);
      Height = edit.PreferredHeight;
    }

    /// <summary>
    /// A column of DataTable shown in the form; Index is its place from the left.
    /// </summary>
    public class Column
    {
      public Column(string name, string caption)
      {
        Name = name;
        Caption = caption;
        IsSearchColumn = true;
      }

      public string Name { get; private set; }
      public string Caption { get; set; }
      public int Width { get; set; }
      public int Index { get; internal set; }
      public bool IsSearchColumn { get; set; }
    }

    public class ColumnCollection : IEnumerable<Column>
    {
      private readonly List<Column> list = new List<Column>();

      /// <summary>
      /// Null for a column not shown.
      /// </summary>
      public Column this[string name]
      {
        get { return list.Find(c => c.Name == name); }
      }

      public void Add(Column column)
      {
        column.Index = list.Count;
        list.Add(column);
      }

      public IEnumerator<Column> GetEnumerator()
      {
        return list.GetEnumerator();
      }

      IEnumerator IEnumerable.GetEnumerator()
      {
        return list.GetEnumerator();
      }
    }

    #region Properties

    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public DataTable DataTable { get; set; }

    /// <summary>
    /// Name of the column holding the row ids.
    /// </summary>
    public string IDColumn { get; set; }

    /// <summary>
    /// Name of the column the form sorts by and the box shows.
    /// </summary>
    public string SortedColumn { get; set; }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public ColumnCollection Columns
    {
      get { return columns; }
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public ToolStripItemCollection DropDownItems
    {
      get { return button.Items; }
    }

    [DefaultValue(TableButtonEditStyle.ButtonRight)]
    public TableButtonEditStyle EditStyle
    {
      get { return editStyle; }
      set
      {
        editStyle = value;
        button.Dock = value == TableButtonEditStyle.ButtonLeft ? DockStyle.Left : DockStyle.Right;
      }
    }

    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public DataRow SelectedRow
    {
      get { return selectedRow; }
      set
      {
        selectedRow = value;
        edit.Text = value == null || string.IsNullOrEmpty(SortedColumn) ? "" : value[SortedColumn].ToString();
      }
    }

    [Browsable(false)]
    public DataRow SelectedItem
    {
      get { return selectedRow; }
    }

    /// <summary>
    /// The id of the selected row; setting it selects the row of DataTable with that id.
    /// </summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public object SelectedID
    {
      get { return selectedRow == null ? null : GetID(selectedRow); }
      set
      {
        DataRow found = null;
        if (value != null && DataTable != null)
        {
          foreach (DataRow row in DataTable.Rows)
          {
            if (value.Equals(GetID(row)))
            {
              found = row;
              break;
            }
          }
        }
        SelectedRow = found;
      }
    }

    #endregion

    /// <summary>
    /// Opens the form listing the rows; OK there selects its current row.
    /// </summary>
    public DialogResult ShowForm()
    {
      previousSelectedRow = selectedRow;
      using (TableButtonEditForm form = new TableButtonEditForm(this))
      {
        return form.ShowDialog(FindForm());
      }
    }

    public object GetID(DataRow row)
    {
      return row[IDColumn];
    }

    /// <summary>
    /// The rows whose column text starts with the given text, case-insensitively, in the order
    /// of that column.
    /// </summary>
    public DataRow[] FindRows(string columnName, string text)
    {
      if (DataTable == null)
        return new DataRow[0];
      List<DataRow> found = new List<DataRow>();
      foreach (DataRow row in DataTable.Rows)
      {
        if (row.RowState != DataRowState.Deleted && row[columnName].ToString().StartsWith(text, StringComparison.CurrentCultureIgnoreCase))
          found.Add(row);
      }
      found.Sort((a, b) => string.Compare(a[columnName].ToString(), b[columnName].ToString(), StringComparison.CurrentCultureIgnoreCase));
      return found.ToArray();
    }

    /// <summary>
    /// Asks the owner to reload DataTable; true when it did, so the grid is filled again.
    /// </summary>
    public bool RefreshDataTable()
    {
      DataTable before = DataTable;
      int rows = before == null ? -1 : before.Rows.Count;
      OnDataTableNeeded();
      return DataTable != before || (DataTable != null && DataTable.Rows.Count != rows);
    }

    public event EventHandler DataTableNeeded;

    protected virtual void OnDataTableNeeded()
    {
      if (DataTableNeeded != null)
        DataTableNeeded(this, EventArgs.Empty);
    }

    public void NewData()
    {
      if (NewDataRequested != null)
        NewDataRequested(this, EventArgs.Empty);
    }

    /// <summary>
    /// Selects the row with the id and asks the owner to show its properties.
    /// </summary>
    public void GetProperties(object id)
    {
      SelectedID = id;
      if (PropertiesRequested != null)
        PropertiesRequested(this, EventArgs.Empty);
    }

    internal void OnGridColumnProcessing(DataGridViewColumn column)
    {
      if (GridColumnProcessing != null)
        GridColumnProcessing(this, new DataGridViewColumnEventArgs(column));
    }

    internal void OnRefreshGrid(TableButtonEditGridView grid)
    {
      if (GridRefreshed != null)
        GridRefreshed(grid, EventArgs.Empty);
    }

    internal void OnSelectedItemInvoked()
    {
      if (SelectedItemInvoked != null)
        SelectedItemInvoked(this, EventArgs.Empty);
    }

    internal void OnFormClosing(TableButtonEditForm form, CancelEventArgs e)
    {
      if (FormClosing != null)
        FormClosing(form, e);
    }
  }
}
