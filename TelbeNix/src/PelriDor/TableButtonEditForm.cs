/*
 * A picker window that shows the parent edit control's DataTable in a grid and hands the chosen
 * row back to that parent. InitForm builds the window; OnLoad starts a background search thread
 * and fills the grid through RefreshGrid. Typing in the search box runs StartSearch, which stores
 * the text in a shared SearchData under syncSearchObj. It then either searches at once or, for
 * user typing over more than 1000 rows, wakes the thread, which waits for a 100 ms pause and posts
 * the search back to the UI thread. SearchTextMethodEnd moves the grid cursor to the match and
 * autocompletes the box; DoneForm stops the thread and saves column widths to the parent.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Collections.Generic;
using IxtaVik;

namespace PelriDor
{
  /// <summary>
  /// Окно выбора данных, связанных с единицей кнопочного редактирования таблицы
  /// </summary>
  public class TableButtonEditForm: TzForm
  {
    /// <summary>
    /// Set in OnActivated and cleared in OnDeactivate; tbFind_LostFocus pulls focus back to the
    /// search box only while it is true.
    /// </summary>
    protected bool activeForm;
    /// <summary>
    /// Held while code itself writes the search box, so the resulting TextChanged reaches
    /// StartSearch, which returns early on Locked.
    /// </summary>
    private TzEventLocker m_LockEdit = new TzEventLocker(true);
    protected TableButtonEditGridView grid;
    protected TableButtonEdit m_parent;
    protected System.Windows.Forms.Panel panelButtons;
    protected TzButton btnOK;
    protected TzButton btnCancel;
    protected TzLabel lblFind;
    protected TzTextBox m_Edit;
    protected TzToolStrip toolStrip;
    protected TzStatusStrip statusStrip;
    protected TzToolStripStatusLabel tsi_RowsCount;

    //Служебные поля поиска
    private bool m_isAutoComplete = true;
    /// <summary>
    /// Moved forward on each user keystroke that goes to the thread; the thread waits until 100 ms
    /// have passed since this moment before searching.
    /// </summary>
    private DateTime startTime = DateTime.Now;
    
    /// <summary>
    /// Структура для синхронизированного поиска
    /// </summary>
    public class SearchData
    {
      public string text;
      public int index;
      public string columnName;

      /// <summary>
      /// Clears the previous result together with the text so that a match found for old text is
      /// never applied to new text.
      /// </summary>
      public void SetText(string text)
      {
        this.text = text;
        this.columnName = null;
        this.index = -1;
      }
    }

    /// <summary>
    /// Guards every read and write of searchData between the UI thread and the search thread.
    /// </summary>
    private object syncSearchObj = new object();
    private volatile SearchData searchData = new SearchData();
    /// <summary>
    /// Reset while the thread handles a request and set again in its finally block, so a
    /// zero-timeout wait tells StartSearch whether a search is still pending.
    /// </summary>
    private ManualResetEvent waitSearchEvent = new ManualResetEvent(true);
    /// <summary>
    /// Auto-reset: each Set wakes one wait, and several Sets made before the thread waits collapse
    /// into a single search.
    /// </summary>
    private AutoResetEvent syncSearchEvent = new AutoResetEvent(false);
    private bool isSearchExit = false;
    private Thread searchThread = null;

    #region Properties

    /// <summary>
    /// Текущий текст в поисковом окне
    /// </summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string EditText
    {
      get { return m_Edit.Text; }
      set
      {
        // Re-entrant writes are ignored: while the lock is held, assigning EditText changes
        // nothing.
        if (m_LockEdit.Unlocked)
        {
          m_LockEdit.Lock();
          m_Edit.Text = value;
          m_Edit.SelectAll();
          // Keeps the highlighted text visible while the grid, not the box, has focus.
          m_Edit.HideSelection = false;
          m_LockEdit.Unlock();
        }
      }
    }

    /// <summary>
    /// Идентификатор выделенного объекта
    /// </summary>
    public object SelectedID
    {
      get
      {
        if (grid.CurrentRow == null)
          return null;

        // Null when the grid has no current row; otherwise the ID column of the bound DataRow.
        return ((DataRowView)grid.CurrentRow.DataBoundItem).Row[m_parent.IDColumn];    
      }
      set
      {
        SelectRow(value);
      }
    }

    /// <summary>
    /// Строка информации
    /// </summary>
    public string Info
    {
      set
      {
        // Null or empty text adds nothing; every non-empty assignment adds another docked info
        // panel, so setting it twice shows two panels.
        if (!string.IsNullOrEmpty(value))
        {
          Panel panelInfo = new Panel();
          panelInfo.Height = 54;
          panelInfo.Dock = DockStyle.Top;

          TextBox info = new TextBox();
          info.TabStop = false;
          info.ReadOnly = true;
          info.Font = new Font(info.Font, FontStyle.Bold);
          info.Margin = new Padding(4);
          info.TextAlign = HorizontalAlignment.Center;
          info.BorderStyle = BorderStyle.FixedSingle;
          info.Multiline = true;
          info.Dock = DockStyle.Fill;
          info.Height = panelInfo.Height;
          info.Text = value;
          info.Location = grid.Location;

          panelInfo.Controls.Add(info);
          Controls.Add(panelInfo);
          info.SendToBack();
        }
      }
    }

    #endregion

    /// <summary>
    /// m_parent must be assigned before InitForm, which reads the parent's DropDownItems.
    /// </summary>
    public TableButtonEditForm(TableButtonEdit parent)
      : base(false, true)
    {
      m_parent = parent;
      InitForm();
    }

    protected override void InitForm()
    {
      base.InitForm();
      SuspendLayout();

      this.Name = "TableButtonEditBoxForm";
      this.Text = "Data";
      this.Size = new Size(640, 480);
      this.MinimumSize = new Size(480, 400);
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.StartPosition = FormStartPosition.CenterScreen;
      this.FormBorderStyle = FormBorderStyle.SizableToolWindow;

      tsi_RowsCount = new TzToolStripStatusLabel();
      tsi_RowsCount.Name = "tsi_RowsCount";
      tsi_RowsCount.Text = "";

      toolStrip = new TzToolStrip();
      toolStrip.Location = new System.Drawing.Point(0, 0);
      toolStrip.Size = new System.Drawing.Size(640, 22);
      toolStrip.Dock = DockStyle.Top;
      toolStrip.Name = "toolStrip";

      // Only TzMenuItem entries become toolbar buttons, each followed by a separator; Tag keeps
      // the menu item so btn_Click can fire it.
      foreach (ToolStripItem tsi in m_parent.DropDownItems)
      {
        if (tsi is TzMenuItem)
        {
          TzToolStripButton btn = new TzToolStripButton();
          btn.Text = tsi.Text;
          btn.TextID = ((TzMenuItem)tsi).TextID;
          btn.Tag = tsi;
          btn.Click += new EventHandler(btn_Click);
          toolStrip.Items.Add(btn);
          toolStrip.Items.Add(new ToolStripSeparator());
        }
      }

      grid = new TableButtonEditGridView();
      grid.Dock = DockStyle.Fill;
      grid.Location = new System.Drawing.Point(22, 0);
      grid.Size = new System.Drawing.Size(480, 396);
      grid.CurrentCellChanged += new EventHandler(grid_CurrentCellChanged);
      grid.Sorted += new EventHandler(grid_Sorted);
      grid.MouseDoubleClick += new MouseEventHandler(grid_MouseDoubleClick);

      panelButtons = new Panel();
      panelButtons.Name = "PanelButtons";
      panelButtons.Dock = DockStyle.Bottom;
      panelButtons.Location = new System.Drawing.Point(0, 418);
      panelButtons.Size = new System.Drawing.Size(640, 40);

      lblFind = new TzLabel();
      lblFind.Name = "lblFind";
      lblFind.Location = new Point(10, 10);
      lblFind.Size = new Size(60, 20);
      lblFind.Text = "Find";

      m_Edit = new TzTextBox();
      m_Edit.Text = "";
      m_Edit.Location = new System.Drawing.Point(70, 10);
      // The edit width leaves room for OK and Cancel; with a 640-pixel panel the edit spans
      // 70..450, OK 460..540 and Cancel 550..630.
      m_Edit.Size = new System.Drawing.Size(panelButtons.Width - 260, 20);
      m_Edit.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      m_Edit.TextChanged += new EventHandler(tb_Find_TextChanged);
      m_Edit.LostFocus += new EventHandler(tbFind_LostFocus);
      // The wheel over the search box moves the grid cursor, because the box keeps focus.
      m_Edit.MouseWheel += new MouseEventHandler(tbFind_MouseWheel);

      btnOK = new TzButton();
      btnOK.Name = "btnOK";
      btnOK.Location = new System.Drawing.Point(panelButtons.Width - 180, 8);
      btnOK.Size = new System.Drawing.Size(80, 24);
      btnOK.Text = "OK";
      btnOK.FlatStyle = FlatStyle.System;
      btnOK.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      btnOK.Click += new EventHandler(btn_OK_Click);

      btnCancel = new TzButton();
      btnCancel.Name = "btnCancel";
      btnCancel.Location = new System.Drawing.Point(panelButtons.Width - 90, 8);
      btnCancel.Size = new System.Drawing.Size(80, 24);
      btnCancel.Text = "Cancel";
      btnCancel.FlatStyle = FlatStyle.System;
      btnCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      btnCancel.Click += new EventHandler(btn_Cancel_Click);

      panelButtons.Controls.Add(lblFind);
      panelButtons.Controls.Add(m_Edit);
      panelButtons.Controls.Add(btnOK);
      panelButtons.Controls.Add(btnCancel);

      statusStrip = new TzStatusStrip();
      statusStrip.Location = new System.Drawing.Point(0, 458);
      statusStrip.Name = "statusStrip";
      statusStrip.Size = new System.Drawing.Size(640, 22);
      statusStrip.TabIndex = 0;
      statusStrip.Items.Add(tsi_RowsCount);
      statusStrip.Dock = DockStyle.Bottom;
      
      this.AcceptButton = btnOK;
      this.CancelButton = btnCancel;
      // The Fill-docked grid is added first so it takes only the space left after the top strip,
      // the bottom panel and the status strip are docked.
      this.Controls.Add(grid);
      this.Controls.Add(toolStrip);
      this.Controls.Add(panelButtons);
      this.Controls.Add(statusStrip);

      ResumeLayout(false);
      PerformLayout();
    }

    protected override void DoneForm()
    {
      // The exit flag is set before the event so that the thread wakes from its wait, sees the
      // flag and leaves its loop.
      isSearchExit = true;
      syncSearchEvent.Set();

      if (searchThread != null)
      {
        searchThread.Abort();
        searchThread = null;
      }

      if (grid != null)
      {
        // Widths are copied back before the grid is disposed, and RefreshGrid reapplies them as
        // FillWeight the next time a form opens.
        foreach (DataGridViewColumn col in grid.Columns)
        {
          TableButtonEdit.Column c = m_parent.Columns[col.Name];
          if (c != null)
            c.Width = col.Width;
        }

        grid.CurrentCellChanged -= new EventHandler(grid_CurrentCellChanged);
        grid.Sorted -= new EventHandler(grid_Sorted);
        grid.MouseDoubleClick -= new MouseEventHandler(grid_MouseDoubleClick);
        grid.Dispose();
        grid = null;
      }

      if(btnOK != null)
      {
        btnOK.Click -= new EventHandler(btn_OK_Click);
        btnOK.Dispose();
        btnOK = null;
      }

      if(btnCancel != null)
      {
        btnCancel.Click -= new EventHandler(btn_Cancel_Click);
        btnCancel.Dispose();
        btnCancel = null;
      }

      if (lblFind != null)
      {
        lblFind.Dispose();
        lblFind = null;
      }

      if (m_Edit != null)
      {
        m_Edit.TextChanged -= new EventHandler(tb_Find_TextChanged);
        m_Edit.LostFocus -= new EventHandler(tbFind_LostFocus);
        m_Edit.MouseWheel -= new MouseEventHandler(tbFind_MouseWheel);
        // m_Edit is only unhooked here; as a child of panelButtons it is disposed together with
        // that panel.
        m_Edit = null;
      }

      if (panelButtons != null)
      {
        panelButtons.Dispose();
        panelButtons = null;
      }

      base.DoneForm();
    }

    protected override void Localization()
    {
      base.Localization();
      btnOK.TextID = 520000;
      btnCancel.TextID = 520001;
      lblFind.TextID = 520004;
    }

    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);

      // The event is reset so the new thread blocks until the first asynchronous request; the
      // thread starts before RefreshGrid fills the grid.
      syncSearchEvent.Reset();
      searchThread = new Thread(new ThreadStart(SearchThreadCore));
      searchThread.Start();

      RefreshGrid();
    }

    protected override void OnClosing(CancelEventArgs e)
    {
      // The parent can cancel closing by setting e.Cancel.
      if (m_parent != null)
        m_parent.OnFormClosing(this, e);

      base.OnClosing(e);
    }

    protected override void OnTextChanged(EventArgs e)
    {
      base.OnTextChanged(e);

      // Every '&' is removed from the caption; the assignment raises this method again, which then
      // finds none.
      if (this.Text.Contains("&"))
        this.Text = this.Text.Replace("&", "");
    }

    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
      // Autocomplete is re-enabled on each command key; only Back and Delete turn it off, so the
      // TextChanged that follows a deletion does not start a search.
      m_isAutoComplete = true;

      switch (keyData)
      {
        case Keys.Enter:
          if (!btnOK.Focused)
            btnOK.PerformClick();

          // Returning false leaves the key unhandled, so it still goes on to normal processing
          // after the button click.
          return false;
        case Keys.Escape:
          if (!btnCancel.Focused)
            btnCancel.PerformClick();

          return false;
        case Keys.Back:
        case Keys.Delete:
          m_isAutoComplete = false;
          break;
        case Keys.Up:
          // SelectItem returns true whenever a current row exists, even at the first or last row,
          // so the key is consumed; with no current row the key goes to the base.
          if (SelectItem(false))
            return true;
          break;
        case Keys.Down:
          if (SelectItem(true))
            return true;
          break;
        case Keys.F5:
          OnRefreshData();
          return true;
      }

      return base.ProcessCmdKey(ref msg, keyData);
    }

    protected override void OnActivated(EventArgs e)
    {
      base.OnActivated(e);
      activeForm = true;

      // Each activation puts focus in the search box and selects its text, so typing replaces the
      // previous query.
      if (m_Edit != null)
      {
        m_Edit.Focus();
        m_Edit.SelectAll();
      }
    }

    protected override void OnDeactivate(EventArgs e)
    {
      base.OnDeactivate(e);
      activeForm = false;
    }

    protected virtual void OnNewClick()
    {
      m_parent.NewData();
    }

    protected virtual void OnPropertiesClick()
    {
      if (grid.SelectedRows.Count > 0)
      {
        // The ID cell of the first selected row is unboxed as int, so the ID column must hold int
        // values.
        object objID = (int)grid.SelectedRows[0].Cells[m_parent.IDColumn].Value;
        m_parent.GetProperties(objID);
      }
    }

    protected virtual void OnRefreshData()
    {
      // The grid is rebuilt only when the parent reports that its table was reloaded.
      if (m_parent.RefreshDataTable())
        RefreshGrid();
    }

    /// <summary>
    /// Обновляет информацию в гриде. При этом вызывает событие m_parent.OnGridColumnProcessing
    /// для каждой отображаемой колонки.
    /// </summary>
    public void RefreshGrid()
    {
      // Grid columns come from the parent's DataTable. Columns that the parent does not list are
      // hidden; listed ones get the parent's caption, FillWeight and display order. The selected
      // ID is captured before sorting and restored afterwards.
      tsi_RowsCount.Text = "";
      grid.DataSource = m_parent.DataTable;
      
      if (grid.ColumnCount > 0)
      {
        foreach (DataGridViewColumn col in grid.Columns)
        {
          TableButtonEdit.Column c = m_parent.Columns[col.Name];
          //Настраиваем колонку также, как в таблице. Если такой колонки нет - скрываем её.
          if (c != null)
          {
            col.Visible = true;
            col.HeaderText = c.Caption;
            if (c.Width != 0)
              col.FillWeight = c.Width;

            m_parent.OnGridColumnProcessing(col);
          }
          else
            col.Visible = false;        
        }

        foreach (TableButtonEdit.Column c in m_parent.Columns)
        {
          // Display order follows each parent column's Index, so every listed column must exist in
          // the DataTable.
          grid.Columns[c.Name].DisplayIndex = c.Index;
        }

        object selID = m_parent.SelectedID;
        DataGridViewColumn sortCol = grid.Columns[m_parent.SortedColumn];
        if (sortCol != null)
          grid.Sort(sortCol, ListSortDirection.Ascending);

        SelectRow(selID);
      }
      // The row count is written after sorting and selection, and the parent then gets the
      // finished grid.
      tsi_RowsCount.Text = TzLocalization.CreateText(520088,
                                                     "{0} Rows", new object[] { grid.RowCount });
      m_parent.OnRefreshGrid(grid);
    }

    public void NewClick()
    {
      OnNewClick();
    }

    public void PropertiesClick()
    {
      OnPropertiesClick();
    }

    public void RefreshClick()
    {
      OnRefreshData();
    }

    public void SelectRow(object id)
    {
      // A null ID clears only the first selected cell and moves nothing.
      if (id == null)
      {
        if (grid.SelectedCells.Count > 0)
          grid.SelectedCells[0].Selected = false;

        return;
      }

      int rowIndex = FindRowIndex(id);
      if (rowIndex != -1)
      {
        // Selection is made on the sorted column's cell of the matching row; an ID not found
        // leaves the selection as it was.
        grid.Rows[rowIndex].Cells[m_parent.SortedColumn].Selected = true;
      }
    }

    /// <summary>
    /// Linear scan using Equals, so the boxed types must match: a boxed int 5 does not equal a
    /// boxed long 5, and the result is -1.
    /// </summary>
    private int FindRowIndex(object id)
    {
      for (int i = 0; i < grid.RowCount; i++)
      {
        if (((DataRowView)grid.Rows[i].DataBoundItem).Row[m_parent.IDColumn].Equals(id))
          return i;
      }
      return -1;
    }

    private void SetText()
    {
      // The box shows the sorted column's value of the current row, or becomes empty when no row
      // is current.
      DataGridViewRow currRow = grid.CurrentRow;
      if (currRow == null)
      {
        EditText = "";
        return;
      }
      //Устанавливает значение sortedColumn в поле ввода
      EditText = currRow.Cells[m_parent.SortedColumn].Value.ToString();
    }

    /// <summary>
    /// Перемещает курсор вверх и вниз
    /// </summary>
    private bool SelectItem(bool forward)
    {
      if (grid.CurrentRow != null)
      {
        int currIndex = grid.CurrentRow.Index;
        int dIndex = forward ? 1 : -1;
        // At the edges the cursor stays put: with 10 rows and row 9 current, moving forward leaves
        // row 9, yet the method still returns true.
        bool insideBounds = forward ? currIndex < grid.Rows.Count - 1 : currIndex > 0;

        if (insideBounds)
        {
          this.grid.CurrentCell = this.grid.Rows[currIndex + dIndex].Cells[m_parent.SortedColumn];
          SetText();
        }
        return true;
      }

      return false;
    }

    /// <summary>
    /// Запускает новый поток для асинхронного поиска элемента
    /// </summary>
    /// <param name="byUser">True, если инициатором запуска является пользователь</param>
    private void StartSearch(bool byUser)
    {
      // Nothing is searched for an empty grid, text written by code, empty text, or right after
      // Back or Delete.
      int rowCount = grid.Rows.Count;
      
      string s = m_Edit.Text;
      if (rowCount == 0 || m_LockEdit.Locked || string.IsNullOrEmpty(s) || !m_isAutoComplete)
        return;

      //Если мы не дождались окончания предыдущего поиска, то прерываем его
      if (!waitSearchEvent.WaitOne(0, false))
      {
        // WaitOne(0) tests without blocking; after Abort, the blocking wait lets the thread's
        // finally set the event before new text is stored.
        searchThread.Abort();
        waitSearchEvent.WaitOne();
      }

      lock (syncSearchObj)
      {
        // Stored under the lock so the thread or a posted search never reads half-updated data.
        searchData.SetText(s);
      }

      // На больших объемах нужна асинхронность для избежания напряга
      if (byUser && rowCount > 1000)
      {
        // Moving startTime on each keystroke restarts the thread's 100 ms wait, so fast typing
        // yields one search for the final text.
        startTime = DateTime.Now;
        syncSearchEvent.Set();
      }
      else
        SearchTextMethod(false);
    }
    
    /// <summary>
    /// Thread for async search
    /// </summary>
    private void SearchThreadCore()
    {
      // Runs until DoneForm sets isSearchExit; each pass serves one wake-up of syncSearchEvent.
      while (!isSearchExit)
      {
        try
        {
          syncSearchEvent.WaitOne();

          if (isSearchExit)
            break;

          // Marks a request as in progress for StartSearch's zero-timeout check.
          waitSearchEvent.Reset();

          //Задержка на случай, если быстро набивают текст
          while (DateTime.Now.Subtract(startTime).TotalMilliseconds <= 100)
            Thread.Sleep(10);

          // The search reads the grid, so it runs on the UI thread that owns it.
          if (!isSearchExit)
            this.BeginInvoke(new NullEventHandler(delegate
            {
              // Checked again because the form may begin closing between posting and running the
              // delegate.
              if (!isSearchExit)
                SearchTextMethod(false);
            }));
        }
        catch (ThreadAbortException)
        {
          // ResetAbort cancels the abort raised from StartSearch, so the loop keeps running and
          // waits for the next request; the finally still sets waitSearchEvent.
          Thread.ResetAbort();
        }
        finally
        {
          waitSearchEvent.Set();
        }
      }
    }

    /// <summary>
    /// Основная процедура поиска
    /// </summary>
    /// <param name="isAsync"></param>
    private void SearchTextMethod(bool isAsync)
    {
      try
      {
        lock (syncSearchObj)
        {
          // Only visible columns marked IsSearchColumn are tried, left to right by DisplayIndex.
          // The first column for which the parent's FindRows returns rows wins. The match's ID is
          // turned into a grid row index, which stays -1 if that row is not in the grid.
          if (string.IsNullOrEmpty(searchData.text))
            return;

          DisplayColumns sortedCols = new DisplayColumns();
          foreach (DataGridViewColumn col in grid.Columns)
          {
            if (col.Visible && m_parent.Columns[col.Name].IsSearchColumn)
              sortedCols.Add(col);
          }

          sortedCols.Sort();

          foreach (DataGridViewColumn col in sortedCols)
          {
            DataRow[] rows = m_parent.FindRows(col.Name, searchData.text);
            if (rows.Length > 0)
            {
              object id = m_parent.GetID(rows[0]);
              searchData.columnName = col.Name;
              searchData.index = FindRowIndex(id);
              return;
            }
          }
        }
      }
      finally
      {
        // The finally also runs after the early returns, so SearchTextMethodEnd is always reached;
        // in the async branch it is posted to the UI thread after 100 ms.
        if (isAsync)
        {
          Thread.Sleep(100);
          if (!isSearchExit)
            this.BeginInvoke(new NullEventHandler(SearchTextMethodEnd));
        }
        else
          SearchTextMethodEnd();
      }
    }

    private void SearchTextMethodEnd()
    {
      try
      {
        // The edit lock keeps the text written below from starting another search.
        m_LockEdit.Lock();
        lock (syncSearchObj)
        {
          if (searchData.index != -1)
          {
            grid.CurrentCell = grid.Rows[searchData.index].Cells[m_parent.SortedColumn];
            string text = grid.SelectedRows[0].Cells[searchData.columnName].Value.ToString();
            this.m_Edit.Text = text;
            // Only the completed tail is selected, so the next keystroke replaces it: typing "ab"
            // with a match "abcde" gives Select(2, 3), which highlights "cde".
            this.m_Edit.Select(searchData.text.Length, text.Length - searchData.text.Length);
          }
        }
      }
      finally
      {
        m_LockEdit.Unlock();
      }
    }

    /// <summary>
    /// Сортирует столбцы в порядке от левого до правого (DisplayIndex)
    /// </summary>
    #region Column
    public class DisplayColumns : List<DataGridViewColumn>
    {
      public class ColumnComparer : IComparer<DataGridViewColumn>
      {
        public int Compare(DataGridViewColumn x, DataGridViewColumn y)
        {
          // Orders columns by on-screen position, left to right.
          return x.DisplayIndex.CompareTo(y.DisplayIndex);
        }
      }
      public void Sort()
      {
        this.Sort(new ColumnComparer());
      }
    }
    #endregion

    #region Events
    private void grid_CurrentCellChanged(object sender, EventArgs e)
    {
      // Goes through EditText, which holds the edit lock, so moving the cursor updates the box
      // without starting a search.
      SetText();
    }

    private void grid_MouseDoubleClick(object sender, MouseEventArgs e)
    {
      if (grid.CurrentRow != null)
      {
        // The double-clicked row is given to the parent and invoked at once; unlike OK, there is
        // no check against the previous selection and no Close call.
        this.DialogResult = DialogResult.OK;
        DataRow dr = ((DataRowView)grid.CurrentRow.DataBoundItem).Row;
        m_parent.SelectedRow = dr;
        m_parent.OnSelectedItemInvoked();
      }
    }

    private void btn_OK_Click(object sender, EventArgs args)
    {
      // With no current row, the parent's selection is set to null. OnSelectedItemInvoked fires
      // only when SelectedItem differs from previousSelectedRow.
      this.DialogResult = DialogResult.OK;
      if (grid.CurrentRow != null)
      {
        DataRow dr = ((DataRowView)grid.CurrentRow.DataBoundItem).Row;
        m_parent.SelectedRow = dr;
      }
      else
        m_parent.SelectedRow = null;

      if (m_parent.SelectedItem != m_parent.previousSelectedRow)
        m_parent.OnSelectedItemInvoked();

      this.Close();
    }

    private void btn_Cancel_Click(object sender, EventArgs args)
    {
      // Cancel ends the form with DialogResult.Retry, not Cancel, so callers see Retry.
      this.DialogResult = DialogResult.Retry;
      this.Close();
    }

    private void tb_Find_TextChanged(object sender, EventArgs args)
    {
      StartSearch(true);
    }

    /// <summary>
    /// Focus returns to the box only while this form is visible and active, so it does not take
    /// focus back from another window.
    /// </summary>
    private void tbFind_LostFocus(object sender, EventArgs e)
    {
      //Не дает потерять фокус TextBox, когда мышь движется над grid
      if (this.Visible && this.activeForm)
        m_Edit.Focus();
    }

    private void tbFind_MouseWheel(object sender, MouseEventArgs e)
    {
      // A negative delta (wheel rolled toward the user) moves the cursor down one row.
      SelectItem(e.Delta < 0);
    }

    private void grid_Sorted(object sender, EventArgs e)
    {
      // The sorted column is saved in the parent. The parent's SelectedID, not the grid's current
      // row, is then reselected.
      m_parent.SortedColumn = grid.SortedColumn.Name;
      SelectRow(m_parent.SelectedID);
    }

    private void tbtn_New_Click(object sender, EventArgs e)
    {
      OnNewClick();
    }

    private void tbtn_Properties_Click(object sender, EventArgs e)
    {
      OnPropertiesClick();
    }

    private void btn_Click(object sender, EventArgs e)
    {
      // Clicks on toolbar buttons are forwarded to the menu item kept in Tag.
      TzToolStripButton btn = sender as TzToolStripButton;
      if (btn != null && btn.Tag != null)
        ((TzMenuItem)btn.Tag).PerformClick();
    }
    #endregion

    /// <summary>
    /// Этот метод необходим для корректного отображения окна при галочке "Автомасштабирование" на 125%
    /// </summary>
    private void InitializeComponent()
    {
      this.SuspendLayout();
      // 
      // TableButtonEditForm
      // 
      this.ClientSize = new System.Drawing.Size(359, 127);
      this.Name = "TableButtonEditForm";
      this.ResumeLayout(false);
    }
  }
}
