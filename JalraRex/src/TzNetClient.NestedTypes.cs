/*
 * Nested types that support the client's data rows: sorters for fiscal-year rows and certificates,
 * typed views over row columns, and a callback-plus-state holder for queued work. COATreeView
 * wraps a COATreeView table row, exposes each column as a typed property, and carries in-memory
 * links (parent, next, group, compare and a child list) for building a chart-of-accounts tree.
 * Those links live outside the row's columns, so Reset must clear them whenever a row object is
 * reused.
 */
using System;
using System.Collections.Generic;
using IxtaVik;
using System.Security.Cryptography.X509Certificates;
using JalraRex.MasterDB;
using TelbeNix;

namespace JalraRex
{
  public sealed partial class TzNetClient : INetClient, IDisposable, IQueryManager, IDBInfo, IObbenixInstanceManager, IDBInterface, IDBInfoProvider, IErrorManager
  {
    /// <summary>
    /// Sorts fiscal-year rows by start date, earliest first, using DateTime.Compare on each row's
    /// fiscalyearStart column.
    /// </summary>
    internal class FYSorter : IComparer<TzDataRow>
    {
      public int Compare(TzDataRow x, TzDataRow y) => DateTime.Compare(x[TzFiscalYearFilter.fiscalyearStart].DateValue, y[TzFiscalYearFilter.fiscalyearStart].DateValue);
    }

    /// <summary>
    /// Orders certificates by comparing their Subject strings with string.CompareTo.
    /// </summary>
    public class X509Certificate2Comparer : IComparer<X509Certificate2> { public int Compare(X509Certificate2 x, X509Certificate2 y) => x.Subject.CompareTo(y.Subject); }

    public partial class AccountArea : TzDataRow
    {
      public string Name { get => this[TzAccountAreaFilter.name].StringTrimValue; set => this[TzAccountAreaFilter.name].Value = value; }
    }
    public class COATreeView : TzDataRow
    {
      #region TzDataRow

      public COATreeView() : base(TzTable.COATreeView) { }

      /// <summary>
      /// Base Reset handles the column data, while the tree links are plain fields; clearing them
      /// here stops a reused row from keeping links to an earlier tree. The child list is emptied
      /// in place, so the same list instance is kept.
      /// </summary>
      public override void Reset()
      {
        base.Reset();
        parent = null;
        next = null;
        group = null;
        compare = null;
        nodeList.Clear();
      }

      #endregion

      #region Privates

      internal COA coa;
      internal AccountArea accArea;
      internal Account account;
      /// <summary>
      /// In-memory tree links, filled by code outside this class and not stored in any row column.
      /// </summary>
      internal COATreeView parent, next, group, compare;
      internal List<COATreeView> nodeList = new List<COATreeView>();

      #endregion

      public override string ToString() => Code + " - " + Name;

      #region Fields

      /// <summary>
      /// These three IDs read and write the coaFID_Old, accAreaFID_Old and accountFID_Old columns.
      /// </summary>
      public int CoaFID { get => this[TzCOATreeViewFilter.coaFID_Old].IntValue; set => this[TzCOATreeViewFilter.coaFID_Old].Value = value; }
      public int AccAreaFID { get => this[TzCOATreeViewFilter.accAreaFID_Old].IntValue; set => this[TzCOATreeViewFilter.accAreaFID_Old].Value = value; }
      public int AccountFID { get => this[TzCOATreeViewFilter.accountFID_Old].IntValue; set => this[TzCOATreeViewFilter.accountFID_Old].Value = value; }
      /// <summary>
      /// These values come from the TzCOATreeViewFrnFilter column set, not from
      /// TzCOATreeViewFilter.
      /// </summary>
      public int AccTypeFID { get => this[TzCOATreeViewFrnFilter.accTypeFID].IntValue; set => this[TzCOATreeViewFrnFilter.accTypeFID].Value = value; }
      public bool BalanceOrNominal { get => this[TzCOATreeViewFrnFilter.balanceOrNominal].BooleanValue; set => this[TzCOATreeViewFrnFilter.balanceOrNominal].Value = value; }
      public int ParentID { get => this[TzCOATreeViewFilter.parentID].IntValue; set => this[TzCOATreeViewFilter.parentID].Value = value; }
      public int GroupID { get => this[TzCOATreeViewFilter.groupID].IntValue; set => this[TzCOATreeViewFilter.groupID].Value = value; }
      public int CompareFID { get => this[TzCOATreeViewFilter.compareFID].IntValue; set => this[TzCOATreeViewFilter.compareFID].Value = value; }
      public int Type { get => this[TzCOATreeViewFilter.type].IntValue; set => this[TzCOATreeViewFilter.type].Value = value; }
      public string Code { get => this[TzCOATreeViewFilter.code].StringTrimValue; set => this[TzCOATreeViewFilter.code].Value = value; }
      public string Name { get => this[TzCOATreeViewFilter.name].StringTrimValue; set => this[TzCOATreeViewFilter.name].Value = value; }
      public string Name2 { get => this[TzCOATreeViewFilter.name2].StringTrimValue; set => this[TzCOATreeViewFilter.name2].Value = value; }
      public string Remarks { get => this[TzCOATreeViewFilter.remarks].StringTrimValue; set => this[TzCOATreeViewFilter.remarks].Value = value; }
      public bool isCredit { get => this[TzCOATreeViewFilter.isCredit].BooleanValue; set => this[TzCOATreeViewFilter.isCredit].Value = value; }

      public COATreeView Parent { get => parent; set => parent = value; }
      public COATreeView Next { get => next; set => next = value; }
      public COATreeView Group { get => group; set => group = value; }
      /// <summary>
      /// Read-only from outside; only code that can reach the internal compare field sets it.
      /// </summary>
      public COATreeView Compare => compare;
      public List<COATreeView> Nodes => nodeList;
      public COA COA => coa;
      public decimal Balance => this[TzCOATreeViewFrnFilter.balance].DecimalValue;
      public decimal BalanceCF => this[TzCOATreeViewFrnFilter.balanceCF].DecimalValue;
      public decimal Budget => this[TzCOATreeViewFrnFilter.budget].DecimalValue;
      public int Level { get; set; }

      #endregion

      #region Properties

      public string Key => GetKey(Code);

      /// <summary>
      /// Type 6 keys on the balance/nominal flag, giving "6.True" or "6.False", and Type 7 keys on
      /// Name. Any other type uses the code, or Name when Code is empty; for example, Type 3 with
      /// Code "1100" gives "3.1100".
      /// </summary>
      private string GetKey(string code)
      {
        if (Type == 6) return Type + "." + BalanceOrNominal.ToString();
        if (Type == 7) return Type + "." + Name;
        return Type + "." + (string.IsNullOrEmpty(Code) ? Name : code);
      }

      #endregion
    }


    /// <summary>
    /// Pairs a callback with the state object it should later receive, along with a TzCommandError.
    /// </summary>
    public class QueueMethodItem
    {
      public readonly Action<TzCommandError, object> method;
      public readonly object state;
      public QueueMethodItem(Action<TzCommandError, object> method, object state) { this.method = method; this.state = state; }
    }
  }
}
