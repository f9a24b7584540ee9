/*
 * Orders chart-of-accounts tree rows so that each row follows its predecessor and each parent is
 * followed by its children. Sort splits the rows into one builder per "type:group" key and works
 * out a type for untyped rows from the rows they point to. It then places each row in the group of
 * its parent row, and retries rows whose parent is unknown with a position from the manager. Build
 * then orders each group and walks the groups depth-first from group 0, rewriting CoaParent and
 * CoaPrev into one chain. Rows that still have no type are appended unchanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using IxtaVik;

namespace JalraRex
{
   internal class CoaTreeBuilder
  {
    /// <summary>
    /// Holds the output order that Build and Process fill; it is cleared at the start of each
    /// Build.
    /// </summary>
    private List<TreeElement> m_Elements = new List<TreeElement>();
    /// <summary>
    /// Groups keyed by the ID of the parent row whose children they hold; group 0 holds the top
    /// level and is created for every builder. Process removes each group as it visits it, so Build
    /// consumes this map.
    /// </summary>
    private Dictionary<int, TreeGroup> m_Groups = new Dictionary<int, TreeGroup>();

    /// <summary>
    /// Rows of this bucket by ID. Sort uses it to drop repeated IDs and to find a row's parent row.
    /// </summary>
    internal Dictionary<int, TzDataRow> dictRows = new Dictionary<int, TzDataRow>();
    /// <summary>
    /// Elements by ID; Build uses it to find the targets of replaceParents.
    /// </summary>
    internal Dictionary<int, TreeElement> dictElements = new Dictionary<int, TreeElement>();
    /// <summary>
    /// Maps a taskProgress ID from GetPosition to the ID of the last forced element given that
    /// value.
    /// </summary>
    internal Dictionary<int, int> replaceParents = new Dictionary<int, int>();

    internal CoaTreeBuilder() { }

    internal List<TreeElement> Elements { get { return m_Elements; } }

    /// <summary>
    /// Copies each plain DataRow into a TzDataRow of a COATreeView table, then runs the typed
    /// overload.
    /// </summary>
    internal static TzDataTable Sort(DataTable dt, TzCOATreeViewManager manager, out bool isExistErrors)
    {
      TzDataTable tzdt = new TzDataTable(TzTable.COATreeView);
      foreach (DataRow dr in dt.Rows)
        tzdt.Rows.Add(new TzDataRow(dr));
     
      return Sort(tzdt, manager, out isExistErrors);
    }
      
    /// <summary>
    /// Returns a new table with the rows in tree order. isExistErrors is true when any bucket met a
    /// misplaced, lost or looping row. With a manager it also logs warnings, can write a changed
    /// parent row to the database, and throws when that update or GetPosition returns an error.
    /// </summary>
    internal static TzDataTable Sort(TzDataTable dt, TzCOATreeViewManager manager, out bool isExistErrors)
    {
      int idx = 0;
      // Records each row's position before the sort reorders the rows.
      foreach (TzDataRow dr in dt.Rows) dr[TzCOATreeViewFrnFilter.Index].Value = idx++;

      dt.Rows.Sort(new COATreeViewComparer());

      isExistErrors = false;

      TzDataTable newTree = new TzDataTable(TzTable.COATreeView);

      CoaTreeBuilder CoaTree = null;

      Dictionary<string, CoaTreeBuilder> dictCoaTrees = new Dictionary<string, CoaTreeBuilder>();
      List<CoaTreeBuilder> CoaTrees = new List<CoaTreeBuilder>();
      // The builder of a "type:group" key, made and listed when no row has used the key yet.
      CoaTreeBuilder TreeOf(string key)
      {
        if (!dictCoaTrees.ContainsKey(key))
        {
          CoaTreeBuilder tree = new CoaTreeBuilder();
          tree.CreateGroup(0);

          dictCoaTrees.Add(key, tree);
          CoaTrees.Add(tree);
        }
        return dictCoaTrees[key];
      }
      // IDs that untyped rows point to through CoaParent or CoaPrev, mapped to their rows once the
      // next loop finds them.
      Dictionary<int, TzDataRow> dictRCOnes = new Dictionary<int, TzDataRow>();

      foreach (TzDataRow dr in dt.Rows)
      {
        // Every row starts with Init reset, untyped ones included, because Processing reads Init
        // as its error flag.
        dr[TzCOATreeViewFrnFilter.Init].Value = 0;

        int ct = dr[TzCOATreeViewFilter.CoaType].IntValue;
        if (ct != -1) continue;
        int rcPrev = dr[TzCOATreeViewFilter.CoaParent].IntValue;
        int rcNext = dr[TzCOATreeViewFilter.CoaPrev].IntValue;

        if (rcPrev != 0 && !dictRCOnes.ContainsKey(rcPrev)) dictRCOnes.Add(rcPrev, null);
        if (rcNext != 0 && !dictRCOnes.ContainsKey(rcNext)) dictRCOnes.Add(rcNext, null);
        
        if (manager != null) manager.AddError(new TzWarningItem(TzCommandError.COATreeType, dr));
      }
      
      // The index is advanced by hand, because removing a duplicate must not skip the row that
      // moves into its slot.
      for (int i = 0; i < dt.Rows.Count;)
      {
        TzDataRow dr = dt.Rows[i];

        int rowId = dr.ID; 
        int type = dr[TzCOATreeViewFilter.CoaType].IntValue;
        int group = dr[TzCOATreeViewFilter.CoaGroup].IntValue;

        // Fills in the rows that untyped rows point to, so the next loop can borrow their types.
        if (dictRCOnes.Count > 0 && dictRCOnes.ContainsKey(rowId)) dictRCOnes[rowId] = dr;

        if (type == -1)
        {
          i++;
        }
        else
        {
            string key = String.Format("{0}:{1}", type, group);
          CoaTree = TreeOf(key);

          if (rowId > 0)
          {
            // A later row with an ID already in this bucket is dropped from the table. Only rows
            // with a positive ID are checked.
            if (CoaTree.dictRows.ContainsKey(rowId))
            {
              dt.Rows.RemoveAt(i);
              continue;
            }

            CoaTree.dictRows.Add(rowId, dr);
          }

          // A row in New key state opens a group, so rows naming it as CoaParent can be placed
          // under it.
          if (dr[TzCOATreeViewFilter.KeyState].IntValue == (int)TzKeyState.New)
            CoaTree.CreateGroup(dr.ID);

          i++;
        }
      }

      List<TzDataRow> rootRows = new List<TzDataRow>();
      List<TzDataRow> lostRows = new List<TzDataRow>();

      foreach (TzDataRow dr in dt.Rows)
      {
        int rowId = dr.ID; 
        int rcPrev = dr[TzCOATreeViewFilter.CoaParent].IntValue;
        int rcNext = dr[TzCOATreeViewFilter.CoaPrev].IntValue;
        int type = dr[TzCOATreeViewFilter.CoaType].IntValue;
        int group = dr[TzCOATreeViewFilter.CoaGroup].IntValue;

        // A row that names itself as CoaPrev or CoaParent has that link set to -1, so it cannot
        // point at itself.
        if (rcNext == rowId)
          dr[TzCOATreeViewFilter.CoaPrev].Value = rcNext = -1;

        if (rcPrev == rowId)
          dr[TzCOATreeViewFilter.CoaParent].Value = rcPrev = -1;

        if (type == -1)
        {
          // An untyped row takes the type of its CoaParent row first, then of its CoaPrev row, but
          // only if that row was found in the table.
          if (dictRCOnes.ContainsKey(rcPrev) && dictRCOnes[rcPrev] != null)
          {
            type = dictRCOnes[rcPrev][TzCOATreeViewFilter.CoaType].IntValue;
            dr[TzCOATreeViewFilter.CoaType].Value = type;
          }
          else if (dictRCOnes.ContainsKey(rcNext) && dictRCOnes[rcNext] != null)
          {
            type = dictRCOnes[rcNext][TzCOATreeViewFilter.CoaType].IntValue;
            dr[TzCOATreeViewFilter.CoaType].Value = type;
          }

          // Rows still untyped go to rootRows and are appended to the result as they are.
          if (type == -1)
          {
            if (manager != null) manager.AddError(new TzWarningItem(TzCommandError.COATreeTypeRelease, dr));

            rootRows.Add(dr);
            continue;
          }

          if (manager != null) manager.AddError(new TzWarningItem(TzCommandError.COATreeTypeNew, dr));
        }

        string key = String.Format("{0}:{1}", type, group);
        // A type borrowed from another row with a group that no typed row uses gets a new bucket.
        CoaTree = TreeOf(key);

        // When the parent row is in this bucket but is not yet a group, it is turned into one.
        if (!CoaTree.GroupExist(rcPrev) && CoaTree.dictRows.ContainsKey(rcPrev))
        {
          TzDataRow drPrev = CoaTree.dictRows[rcPrev];
          // This happens only when KeyState equals exactly the combined Default, New and Edited
          // value. Otherwise the child waits for the forced pass.
          if (drPrev[TzCOATreeViewFilter.KeyState].IntValue == (int)(TzKeyState.Default | TzKeyState.New | TzKeyState.Edited))
          {
            drPrev[TzCOATreeViewFilter.KeyState].Value = (byte)TzKeyState.New;

            // Name moves to KeyCode and Grouping moves to Name before the row is set to New.
            drPrev[TzCOATreeViewFilter.KeyCode].Value = drPrev[TzCOATreeViewFilter.Name].Value;
            drPrev[TzCOATreeViewFilter.Name].Value = drPrev[TzCOATreeViewFilter.Grouping].Value;

            if (manager != null)
            {
              TzDBManager dbm = manager.dbm;

              dbm.DataRow = drPrev;
              dbm.UpdFlt = dbm.UpdFlt.Empty | TzCOATreeViewFilter.KeyState | TzCOATreeViewFilter.KeyCode | TzCOATreeViewFilter.Name;
              dbm.Criteria.Add(TzCOATreeViewFilter.ID, TzSQLOperator.Equal, rcPrev, true);

              TzCommandError err = dbm.dbUpdate();

              if (err != TzCommandError.Empty)
                throw new Exception(TzLocalization.GetEnumText(err));
            }

            CoaTree.CreateGroup(rcPrev);
          }
        }

        // Non-forced adding fails when the row's parent group does not exist; such rows are
        // retried after all rows have been seen.
        if (!CoaTree.AddElement(dr, manager, false)) lostRows.Add(dr);
      }

      if (lostRows.Count > 0)
      {
        // Lost rows are retried in KeyCode order, so the forced chains that AddElement builds
        // follow that order.
        lostRows.Sort(new CoaComparer());

        foreach (TzDataRow dr in lostRows)
        {
          int type = dr[TzCOATreeViewFilter.CoaType].IntValue;
          int group = dr[TzCOATreeViewFilter.CoaGroup].IntValue;
          string key = String.Format("{0}:{1}", type, group);

          // The key is always present, because the previous loop called TreeOf with this row's
          // type and group.
          CoaTree = dictCoaTrees[key];

          if (manager != null)
            manager.AddError(new TzWarningItem(TzCommandError.COATreeLost, dr));

          CoaTree.AddElement(dr, manager, true);
        }
      }

      // Buckets are emitted in the order they were created, and each one's rows in the order Build
      // gives.
      foreach (CoaTreeBuilder ctb in CoaTrees)
      {
        if (ctb.Build(manager))
          isExistErrors = true;

        foreach (TreeElement te in ctb.Elements)
          newTree.Rows.Add(te.Row);

      }

      if (rootRows.Count > 0)
        newTree.Rows.AddRows(rootRows);
      
      return newTree;
    }

    /// <summary>
    /// Orders rows by KeyCode with string.CompareTo.
    /// </summary>
    internal class CoaComparer : IComparer<TzDataRow>
    {
      public int Compare(TzDataRow x, TzDataRow y)
      {
        string code = x[TzCOATreeViewFilter.KeyCode].StringValue;
        string other = y[TzCOATreeViewFilter.KeyCode].StringValue;
        return code.CompareTo(other);
      }
    }

    /// <summary>
    /// Returns the existing group for an ID, so repeated calls never create a duplicate.
    /// </summary>
    private TreeGroup CreateGroup(int groupID)
    {
      if (this.GroupExist(groupID)) return this.m_Groups[groupID];

      TreeGroup group = new TreeGroup(groupID);
      this.m_Groups.Add(groupID, group);

      return group;
    }

    private bool GroupExist(int groupID)
    {
      return this.m_Groups.ContainsKey(groupID);
    }

    /// <summary>
    /// Adds a row as an element of its CoaParent group and returns true. If that group is missing
    /// and force is false, it returns false and changes nothing. If force is true, the row takes
    /// its group and CoaPrev from manager.GetPosition, goes into group 0 when there is no manager,
    /// and is marked New in Init. A second element with the same ID throws from dictElements.Add.
    /// </summary>
    private bool AddElement(TzDataRow row, TzCOATreeViewManager manager, bool force)
    {
      TreeElement element = new TreeElement(row);
      int dbGroup = 0;
      int dbPrevID = element.prevID;
      int taskProgress = -1;

      if (this.GroupExist(element.groupID))
      {
        dbGroup = element.groupID;
      }
      else
      {
        if (!force) return false;
        
        if (manager != null)
        {
          TzCommandError err = manager.GetPosition(row, ref dbPrevID, ref dbGroup, ref taskProgress);
          
          if (err != TzCommandError.Empty)
            throw new Exception(TzLocalization.GetEnumText(err));
          
          element.groupID = dbGroup;
          element.prevID = dbPrevID;
          
          // Forced elements with the same taskProgress T form a chain. The first keeps its
          // GetPosition CoaPrev and each later one gets the previous one's ID. For example, X then
          // Y with T=50 gives Y.prevID = X and replaceParents[50] = Y, and Build later sets
          // element 50's prevID to Y.
          if (taskProgress != -1)
          {
            if (this.replaceParents.ContainsKey(taskProgress))
            {
              int tmpPrev = this.replaceParents[taskProgress];
              this.replaceParents[taskProgress] = element.ID;
              element.prevID = tmpPrev;
            }
            else
              this.replaceParents.Add(taskProgress, element.ID);
          }
        }

        row[TzCOATreeViewFrnFilter.Init].Value = (int)TzKeyState.New;
      }

      this.CreateGroup(dbGroup).AddElement(element);

      this.dictElements.Add(element.ID, element);

      return true;
    }

    /// <summary>
    /// Returns true if any group reported an error. The output lists group 0 and its subgroups
    /// depth-first, then each group not yet reached.
    /// </summary>
    private bool Build(TzCOATreeViewManager manager)
    {
      // Runs before ordering, so the elements named in replaceParents follow the last forced
      // element of their chain.
      foreach (int key in this.replaceParents.Keys)
      {
        if (this.dictElements.ContainsKey(key))
          this.dictElements[key].prevID = this.replaceParents[key];
      }

      bool isExistErrors = false;
      m_Elements.Clear();

      if (m_Groups.Count > 0 && m_Groups.ContainsKey(0) && this.Process(0, manager)) isExistErrors = true;

      // Starts one group per pass with break, because Process removes groups from the map being
      // enumerated.
      while (m_Groups.Count > 0)
      {
        foreach (int groupId in m_Groups.Keys)
        {
          if (Process(groupId, manager)) isExistErrors = true;
          break;
        }
      }

      return isExistErrors;
    }

    /// <summary>
    /// Removes the group before ordering it, so a group is never processed twice. After each
    /// element it recurses into that element's own group, so children directly follow their parent.
    /// </summary>
    private bool Process(int key, TzCOATreeViewManager manager)
    {
      bool isExistErrors = false;
      TreeGroup group = m_Groups[key];

      m_Groups.Remove(key);

      isExistErrors = group.Processing(key, manager);

      foreach (TreeElement el in group.Elements)
      {
        m_Elements.Add(el);

        if (m_Groups.ContainsKey(el.ID) && Process(el.ID, manager))
          isExistErrors = true;
      }

      return isExistErrors;
    }

    /// <summary>
    /// Wraps a row; groupID and prevID read and write its CoaParent and CoaPrev columns directly.
    /// Prev and Next are links that Processing builds.
    /// </summary>
    internal class TreeElement
    {
      internal readonly TzDataRow Row;
      internal TreeElement Prev;
      internal TreeElement Next;

      internal TreeElement(TzDataRow Row)
      {
        this.Row = Row;
      }

      internal int ID { get { return Row.ID; } }
      internal string Code { get { return Row[TzCOATreeViewFilter.KeyCode].StringTrimValue; } }
      internal string Name { get { return Row[TzCOATreeViewFilter.Name].StringTrimValue; } }
      internal int groupID
      {
        get { return Row[TzCOATreeViewFilter.CoaParent].IntValue; }
        set { Row[TzCOATreeViewFilter.CoaParent].Value = value; }
      }
      internal int prevID 
      { 
        get { return Row[TzCOATreeViewFilter.CoaPrev].IntValue; }
        set { Row[TzCOATreeViewFilter.CoaPrev].Value = value; }
      }

      public override string ToString()
      {
        return "TreeElement: " + ID + ", Code = " + Code;
      }
    }

    /// <summary>
    /// Orders elements by trimmed KeyCode.
    /// </summary>
    internal class TreeElementComparer : IComparer
    {
      public int Compare(object x, object y)
      {
        TreeElement tx = (TreeElement)x;
        TreeElement ty = (TreeElement)y;

        return String.Compare(tx.Code, ty.Code);
      }
    }

    internal class TreeGroup
    {
      internal bool success = false;
      internal readonly int ID;
      private List<TreeElement> m_Elements = new List<TreeElement>();
      private Dictionary<int, TreeElement> hashElements = new Dictionary<int, TreeElement>();

      internal TreeGroup(int ID)
      {
        this.ID = ID;
      }

      internal List<TreeElement> Elements { get { return m_Elements; } }

      /// <summary>
      /// Elements with prevID 0 go to the front, so the last one added comes first; the others are
      /// appended. A duplicate ID throws from hashElements.Add.
      /// </summary>
      internal void AddElement(TreeElement element)
      {
        if (element.prevID == 0)
          m_Elements.Insert(0, element);
        else
          m_Elements.Add(element);

        hashElements.Add(element.ID, element);
      }

      /// <summary>
      /// Returns 0 for prevID 0, the position after the predecessor in the list, or -1 when the
      /// predecessor is not there.
      /// </summary>
      internal int GetIndex(TreeElement element, ArrayList list)
      {
        int prevId = element.prevID;

        if (prevId == 0)
          return 0;

        int cnt = 0;
        foreach (TreeElement el in list)
        {
          if (el.ID == prevId)
            return cnt + 1;

          cnt++;
        }

        return -1;
      }

      /// <summary>
      /// Orders the group and returns true when any element was misplaced. Take group 7 holding A
      /// (prevID 0, CoaParent 7), then B and C (prevID A), then D (prevID 99, not in the group),
      /// all with Init Empty. A is the head and A links to B. C walks to B and is linked after it,
      /// flagged Edited. D is flagged as an extra start. The result is D, A, B, C, with D and C
      /// reported as lost.
      /// </summary>
      internal bool Processing(int groupID, TzCOATreeViewManager manager)
      {
        bool isExistErrors = false;
        TreeElement first = null;
        TreeElement last = null;
        TreeElement working = null;
        List<int> linker = new List<int>();
        List<TreeElement> elements = new List<TreeElement>();
        List<TreeElement> zeroRCs = new List<TreeElement>(m_Elements);

        try
        {
          foreach (TreeElement te in m_Elements)
          {
            //RC = 0
            if (te.prevID == 0)
            {
              // Only the first prevID-0 element whose CoaParent matches the group becomes the
              // head; any other becomes an extra start.
              if (first == null && te.groupID == groupID)
              {
                first = te;
              }
              else
              {
                elements.Add(te);
                if (te.Row[TzCOATreeViewFrnFilter.Init].IntValue == (int)TzKeyState.Empty)
                  te.Row[TzCOATreeViewFrnFilter.Init].Value = (int)TzKeyState.Edited;
              }
              continue;
            }

            //RC <> 0
            if (this.hashElements.ContainsKey(te.prevID))
            {
              bool setUp = false;
              TreeElement cur = this.hashElements[te.prevID];
              linker.Clear();
              // Walks to the end of the chain behind the predecessor, so an element that shares a
              // predecessor with another is appended after it.
              while (cur.Next != null)
              {
                if (linker.Contains(cur.ID)) throw new Exception("Circular link 1");

                linker.Add(cur.ID);
                cur = cur.Next;
                setUp = true;
              }

              if (setUp && te.Row[TzCOATreeViewFrnFilter.Init].IntValue == (int)TzKeyState.Empty)
                te.Row[TzCOATreeViewFrnFilter.Init].Value = (int)TzKeyState.Edited;

              // The tail being extended loses its Edited flag when it is itself linked behind
              // another element.
              if (cur.Prev != null && cur.Row[TzCOATreeViewFrnFilter.Init].IntValue == (int)TzKeyState.Edited)
              {
                cur.Row[TzCOATreeViewFrnFilter.Init].Value = (int)TzKeyState.Empty;
                elements.Remove(cur);
              }

              cur.Next = te;
              te.Prev = cur;

              if (last == null) last = te;
              continue;
            }

            elements.Add(te);
            if (te.Row[TzCOATreeViewFrnFilter.Init].IntValue == (int)TzKeyState.Empty)
              te.Row[TzCOATreeViewFrnFilter.Init].Value = (int)TzKeyState.Edited;
          }
          
          // With no head, the first linked element serves; the walk back along Prev then finds its
          // chain start.
          if (first == null)
            first = last;

          m_Elements.Clear();

          if (first != null)
          {
            working = first;
            linker.Clear();

            while (working.Prev != null)
            {
              if (linker.Contains(working.ID)) throw new Exception("Circular link 2");

              linker.Add(working.ID);
              working = working.Prev;
            }

            linker.Clear();
            while (working != null)
            {
              if (linker.Contains(working.ID)) throw new Exception("Circular link 3");

              linker.Add(working.ID);
              m_Elements.Add(working);
              working = working.Next;
            }
          }

          // Each extra start and the chain behind it go in front of the main chain, in the order
          // they were found.
          if (elements.Count > 0)
          {
            int insertCount = 0;
            foreach (TreeElement te in elements)
            {
              if (!m_Elements.Contains(te))
              {
                working = te;
                linker.Clear();

                while (working != null)
                {
                  if (linker.Contains(working.ID)) throw new Exception("Circular link 4");

                  linker.Add(working.ID);
                  m_Elements.Insert(insertCount++, working);
                  working = working.Next;
                }
              }
            }
          }

          // Rows caught in a closed loop are unreachable from any start; they are placed in front
          // and flagged through Init.
          int loopCount = 0;
          foreach (TreeElement te in zeroRCs)
          {
            if (m_Elements.Contains(te)) continue;

            if (te.Row[TzCOATreeViewFrnFilter.Init].IntValue == (int)TzKeyState.Empty)
              te.Row[TzCOATreeViewFrnFilter.Init].Value = (int)TzKeyState.Edited;
            m_Elements.Insert(loopCount++, te);
          }

          // Rewrites every element into one chain under this group: the first gets prevID 0 and
          // each other gets the ID before it.
          for (int i = 0; i < m_Elements.Count; i++)
          {
            working = m_Elements[i];

            //progress internal groups which Init set to EDITED
            if (working.Row[TzCOATreeViewFrnFilter.Init].IntValue != (int)TzKeyState.Empty)
            {
              isExistErrors = true;
              if (manager != null) manager.AddError(new TzWarningItem(TzCommandError.COATreeLost, working.Row));
            }

            working.groupID = groupID;
            working.prevID = (i == 0) ? 0 : m_Elements[i - 1].ID;
          }
        }
        catch (Exception)
        {
          isExistErrors = true;

          int prevID = 0;

          // When ordering throws, for example on a circular link, the group keeps its stored
          // element order as a plain chain and every element is reported as lost.
          foreach (TreeElement te in zeroRCs)
          {
            te.prevID = prevID;
            te.groupID = groupID;
            prevID = te.ID;
            if (manager != null) manager.AddError(new TzWarningItem(TzCommandError.COATreeLost, te.Row));
          }
        }

        return isExistErrors;
      }
      public override string ToString()
      {
        return "TreeGroup: ID=" + ID;
      }
    }
  }
}
