/*
 * Builds and evaluates a chart-of-accounts tree. COAItemManager loads item rows through its shared
 * m_dbm and expands each item with COAItem.GetInnerItems. That call gets the item's child rows
 * from the subclass's OnGetInnerItems and feeds them back into FillItems for group types, while
 * leaf types add their account id to m_accountIDList. m_coaItemHash caches expanded items by ID,
 * so a subtree reached from several parents is built once, and reference items carry the chain of
 * enclosing reference IDs to stop recursion. CalculateBlance must run on a node before any of its
 * balance getters are read; it totals children bottom-up from an account hash.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using IxtaVik;

namespace JalraRex {
  public sealed partial class TzNetClient {
    public partial class COAItemManager {

      /// <summary>
      /// Queries the accounts whose ids appear in dtAccount and whose noAccBalance flag is true,
      /// marks those rows in dtAccount, then hands the table to OnAT.CheckAccountBalance. A
      /// database error is returned before dtAccount is changed.
      /// </summary>
      private TzCommandError CheckAccounts (DataTable dtAccount) {
        var error = TzCommandError.Ok;
        TzDataTable dtAccountFrn;

        m_dbm.Table = TzTable.Account;
        m_dbm.SelFlt = m_dbm.SelFlt.Empty | TzAccountFilter.id;
        m_dbm.FrnFlt = m_dbm.FrnFlt.Empty | TzAccountFrnFilter.noAccBalance;
        // The In list is built from every value of dtAccount's id column, so each returned row
        // refers to an account already in dtAccount.
        m_dbm.Criteria.Add (TzAccountFilter.id, TzSQLOperator.In, TZ_CI.TableColumnToArray (dtAccount, TzAccountFilter.id));
        m_dbm.Criteria.Add (TzAccountFrnFilter.noAccBalance, TzSQLOperator.Equal, true);
        error = m_dbm.dbSelect (out dtAccountFrn);
        if (error != TzCommandError.Ok) {
          return error;
        }

        // The column is added only when missing, so a table passed in a second time does not fail
        // on a duplicate column name; rows that are never marked keep DBNull in it.
        if (!dtAccount.Columns.Contains ("noAccBalance")) {
          dtAccount.Columns.Add ("noAccBalance", typeof (bool));
        }
        foreach (TzDataRow dr in dtAccountFrn.Rows) {
          // Takes the first row matching the returned ID and copies that account's flag into it.
          dtAccount.Select ("accountID =" + dr.ID)[0]["noAccBalance"] = dr[TzAccountFrnFilter.noAccBalance].BooleanValue;
        }
        OnAT.CheckAccountBalance (TZ_CI, dtAccount, BalanceItems);
        return TzCommandError.Ok;
      }

      /// <summary>
      /// Loads the single item with itemID, expands its whole subtree, and returns a copy of the
      /// account ids gathered in m_accountIDList. A missing row yields COA_ItemDeleted rather than
      /// an empty list.
      /// </summary>
      public TzCommandError GetAccountIDList (int itemID, out IList accountIDList) {
       // Assigned first so callers get an empty list on every early return.
       accountIDList = new ArrayList ();

        var error = TzCommandError.Ok;

        FillDBManagerForCOAItem ();

        TzDataTable dtCOAItem;

        m_dbm.Criteria.Add (TzCOATreeViewFilter.id, TzSQLOperator.Equal, itemID);
        error = m_dbm.dbSelect (out dtCOAItem);

        if (error != TzCommandError.Ok) {
          return error;
        }

        if (dtCOAItem.Rows.Count == 0) {
          return TzCommandError.COA_ItemDeleted;
        }

        var item = GetCOAItem (dtCOAItem.Rows[0]);

        // m_dbm is prepared again before expansion, just as before the first query.
        FillDBManagerForCOAItem ();

        // Null usedItems starts the recursion chain empty inside FillItems, and null is also
        // passed on as the selected-COA table.
        error = item.GetInnerItems (m_dbm, null, null);
        if (error != TzCommandError.Ok) {
          return error;
        }
        // Copied so the caller's list does not share m_accountIDList.
        accountIDList = new ArrayList (m_accountIDList);
        return TzCommandError.Ok;
      }

      /// <summary>
      /// Expands each listed COA item and sorts it into assignment groups, then returns the
      /// distinct account ids of all groups in allAccounts. An item found inside a group's child is
      /// skipped; otherwise its descendants are taken off each group's root level and it is added
      /// to every group whose value matches its row.
      /// </summary>
      public TzCommandError GetAssignmentItems (IList coaItemList, List<COAAssignmentGroup> assignmentGroups, out ArrayList allAccounts) {
        allAccounts = new ArrayList ();

        var error = TzCommandError.Ok;

        FillDBManagerForCOAItem ();

        TzDataTable dtCOAItem;
        m_dbm.Criteria.Add (TzCOATreeViewFilter.id, TzSQLOperator.In, coaItemList);
        error = m_dbm.dbSelect (out dtCOAItem);

        if (error != TzCommandError.Ok) {
          return error;
        }

        // Checked after the query so database errors still surface; it also guards the
        // assignmentGroups[0] access below.
        if (assignmentGroups.Count == 0) {
          return TzCommandError.Ok;
        }

        foreach (var dr in dtCOAItem) {
          var item = GetCOAItem (dr);

          FillDBManagerForCOAItem ();
          error = item.GetInnerItems (m_dbm, null, null);
          if (error != TzCommandError.Ok) {
            return error;
          }

          // Passing -1 keeps the item's own value for the first group's filter and pushes that
          // value down to every descendant.
          item.SetAssignmentGroup (assignmentGroups[0].AssignmentGroupFilter, -1);

          var inChild = false;
          // The loop stops at the first group that removes the item from its root level or holds
          // it in a child. Only the second case sets inChild, so a removed item still goes on to
          // synchronize and be added below.
          foreach (var group in assignmentGroups) {
            if (group.RemoveFromRootLevel (item)){
              break;
            }

            inChild = group.ExistsInChild (item);
            if (inChild) {
              break;
            }
          }
          if (!inChild) {
            foreach (var group in assignmentGroups) {
              item.Synchronize (group);
            }
            foreach (var group in assignmentGroups) {
              if (item.IsWithinAssignmentGroup (group)) {
                group.InnerCOAItems.Add (item);
              }
            }
          }
        }
        // ArrayList.Contains compares boxed ints by value, so each account id appears once even
        // when several groups hold it.
        foreach (var group in assignmentGroups) {
          foreach (int accID in group.GetAssignmentAccounts ()) {
            if (!allAccounts.Contains (accID)) {
              allAccounts.Add (accID);
            }
          }
        }

        return TzCommandError.Ok;
      }

      /// <summary>
      /// Turns each row of sourceTable into a COAItem, appends it to itemsToFill and expands it
      /// unless cached. usedItems holds the reference IDs on the path from the root; each expanded
      /// item gets its own copy, so sibling branches do not see each other's references.
      /// </summary>
      public TzCommandError FillItems (ref COAItem[] itemsToFill, List<int> usedItems, TzDataTable sourceTable, TzDataTable dtSelectedCOA) {
        var error = TzCommandError.Ok;

        if (usedItems == null) {
          usedItems = new List<int> ();
        }

        foreach (var dr in sourceTable) {
          var item = GetCOAItem (dr);

          if (item != null) {
            // Runs before the cache lookup, so a cached reference item is still rejected when it
            // lies on its own path. Example: reference 7 holds reference 9, which holds 7 again; 7
            // expands with [7], 9 with [7, 9], and the inner 7 is found in that list.
            if (item.Type == TzTreeItemType.Reference && usedItems.Contains (item.ID)) {
              var errorProtocol = new TzErrorProtocol (TzTable.COATreeView);

              errorProtocol.Add (new TzErrorItem (TzCommandError.COA_RecursiveReferencedItem, dr));

              // The offending row is reported as an error-protocol table on TZ_CI before the error
              // code is returned.
              TZ_CI.AddOutTable (errorProtocol.ToDataTable ());
              return TzCommandError.COA_RecursiveReferencedItem;
            }
            // Array.Resize replaces the array, and through ref the caller's array too, so it ends
            // with one slot per non-null row. An expansion error returns while the new last slot
            // is still null.
            Array.Resize (ref itemsToFill, itemsToFill.Length + 1);
            if (!m_coaItemHash.Contains (item.ID)) {
              var usedItemsForItem = new List<int> (usedItems);
              FillDBManagerForCOAItem ();
              if (item.Type == TzTreeItemType.Reference){
                usedItemsForItem.Add (item.ID);
              }
              // The item is cached only after a successful expansion, so a failed item is not
              // reused later.
              error = item.GetInnerItems (m_dbm, usedItemsForItem, dtSelectedCOA);
              if (error != TzCommandError.Ok) {
                return error;
              }
              m_coaItemHash.Add (item.ID, item);
            } else {
              // The cached instance is shared, so one COAItem can sit under several parents;
              // m_calculated then makes its balance computed once.
              item = m_coaItemHash[item.ID] as COAItem;
            }

            itemsToFill[itemsToFill.Length -1] = item;
            // -1 means the item has no account; duplicates are skipped.
            if (item.AccountID != -1 && !m_accountIDList.Contains (item.AccountID)) {
              m_accountIDList.Add (item.AccountID);
            }
          }
        }

        return TzCommandError.Ok;
      }

      /// <summary>
      /// Registers a leaf item's account under the same rule as FillItems: -1 and ids already
      /// listed are ignored.
      /// </summary>
      public void AddAccount (COAItem item) {
        if (item.AccountID != -1 && !m_accountIDList.Contains (item.AccountID)) {
          m_accountIDList.Add (item.AccountID);
        }
      }
    }


    /// <summary>
    /// Tree node wrapping one COA row. Most properties read the row live, while the balance figures
    /// exist only after CalculateBlance, and their getters throw until then.
    /// </summary>
    public abstract class COAItem : IComparable {
      /// <summary>
      /// Starts empty, so leaves and unexpanded items report no children; FillItems replaces it
      /// during expansion.
      /// </summary>
      COAItem[] m_innerItems = new COAItem[0];
      COAItemManager m_manager;
      TzDataRow m_itemRow;
      bool m_calculated;
      decimal m_balance;
      decimal m_balancePY;
      decimal m_reportBalance;
      decimal m_reportPYBalance;
      TzAccountTypeEnum m_accountType;
     private Hashtable m_balanceItems;
      private Hashtable m_reportBalanceItems;
      private Hashtable m_plainBalanceItems;

      internal abstract TzTreeItemType Type { get; }

      public COAItem (COAItemManager manager, TzDataRow itemRow) {
        m_manager = manager;
        m_itemRow = itemRow;
        m_calculated = false;
        // Three separate hashtables, each mapping every balance item name to zero.
        m_balanceItems = GetBalanceItems();
        m_reportBalanceItems = GetBalanceItems();
        m_plainBalanceItems = GetBalanceItems();
      }

      public int ID { get { return m_itemRow.PKey.IntValue; } }
      public int AccountID { get { return m_itemRow[TzCOATreeViewFilter.accountID].IntValue; } }
      public int AccountAreaFID { get { return m_itemRow[TzCOATreeViewFilter.accountAreaFID].IntValue; } }
      public int COAFID { get { return m_itemRow[TzCOATreeViewFilter.cOAFID].IntValue; } }
      /// <summary>
      /// The manager's WithoutMirrors setting overrides the row flag.
      /// </summary>
      public bool HasMirror { get { return m_manager.WithoutMirrors ? false : m_itemRow[TzCOATreeViewFrnFilter.hasMirror].BooleanValue; } }
      public string Code { get { return m_itemRow[TzCOATreeViewFilter.code].StringTrimValue; } }
      public string Name { get { return m_itemRow[TzCOATreeViewFilter.name].StringTrimValue; } }
      public string Name2 { get { return m_itemRow[TzCOATreeViewFilter.name2].StringTrimValue; } }
      public bool IsCredit { get { return m_itemRow[TzCOATreeViewFilter.credit].BooleanValue; } }
      protected TzDataRow ItemRow { get { return m_itemRow; } }
      public bool BalanceOrNominal { get { return m_itemRow[TzCOATreeViewFrnFilter.isBalanceOrNominal].BooleanValue; } }
      public decimal Balance { get { if (!m_calculated) throw new Exception ("Balance not yet calculated"); return m_balance; } }
      public decimal ReportBalance { get { if (!m_calculated) throw new Exception ("Balance not yet calculated"); return m_reportBalance; } }
      public decimal ReportBalancePY { get { if (!m_calculated) throw new Exception ("Balance not yet calculated"); return m_reportPYBalance; } }
      public decimal SignedReportBalance { get { if (!m_calculated) throw new Exception ("Balance not yet calculated"); return GetSignedAmount (m_reportBalance); } }
      public decimal SignedReportBalancePY { get { if (!m_calculated) throw new Exception ("Balance not yet calculated"); return GetSignedAmount (m_reportPYBalance); } }
      public COAItem[] Items { get { return m_innerItems; } }
      public decimal BalancePY { get { if (!m_calculated) throw new Exception ("Balance not yet calculated"); return m_balancePY; } }
      public Hashtable BalanceItems { get { if (!m_calculated) throw new Exception ("Balance not yet calculated"); return m_balanceItems; } }
      public Hashtable ReportBalanceItems { get { if (!m_calculated) throw new Exception ("Balance not yet calculated"); return m_reportBalanceItems; } }
      public Hashtable PlainBalanceItems { get { if (!m_calculated) throw new Exception ("Balance not yet calculated"); return m_plainBalanceItems; } }
      public TzAccountTypeEnum AccountType { get { if (!m_calculated) throw new Exception ("Balance not yet calculated"); return m_accountType; } }
      public TzAccountTypeEnum DBAccountType { get { return (TzAccountTypeEnum)m_itemRow[TzCOATreeViewFrnFilter.accountType].IntValue; } }

      public TzLiquidityGroup LiquidityGroup { get { return (TzLiquidityGroup)ItemRow[TzCOATreeViewFrnFilter.LiquidityGroup].IntValue; } }
      public int InterestGroup { get { return (ItemRow[TzCOATreeViewFrnFilter.tcfFRNInterestGroupFID].IntValue); } }
      public int DepreciationGroup { get { return (ItemRow[TzCOATreeViewFrnFilter.tcfFRNDepreciationGroupFID].IntValue); } }
      public string[] BalanceItemsNames { get { return m_manager.BalanceItems; } }

      /// <summary>
      /// Gives a negative result when the amount lies on the item's own side. Examples: credit item
      /// 50 gives -50 and -50 gives 50; debit item -50 gives -50 and 50 gives 50; zero stays 0.
      /// </summary>
      public virtual decimal GetSignedAmount (decimal amount) {
        if ((IsCredit && amount > 0) || (!IsCredit && amount < 0)) {
          return -Math.Abs (amount);
        } else {
          return Math.Abs (amount);
        }
      }

      /// <summary>
      /// For mirrored items, returns 0 for an amount on the side the account type does not show.
      /// Example: BalanceCredit with 100 gives 0, with -100 gives -100; zero gives 0 for all four
      /// types. Reads AccountType, so the item must already be calculated.
      /// </summary>
      protected virtual decimal RecognizeMirrorAmount (decimal amount) {
        if (HasMirror) {
          if ((amount >= 0 && (AccountType == TzAccountTypeEnum.BalanceCredit || AccountType == TzAccountTypeEnum.NominalDebit)) ||
              (amount <= 0 && (AccountType == TzAccountTypeEnum.BalanceDebit || AccountType == TzAccountTypeEnum.NominalCredit))) {
            return 0;
          }
        }
        return amount;
      }
      /// <summary>
      /// Same as the four-argument form with Abs false.
      /// </summary>
      protected void AddBalanceItems(Hashtable htBalanceItems, Hashtable addedBalanceItems, bool addAmount) {
        AddBalanceItems(htBalanceItems, addedBalanceItems, addAmount, false);
      }

      /// <summary>
      /// Adds or subtracts each named amount into htBalanceItems. Both tables need a boxed decimal
      /// for every name in the manager's BalanceItems, or the unboxing cast throws. Example: target
      /// 10, added -3, addAmount false: Abs true gives 7, Abs false gives 13.
      /// </summary>
      protected void AddBalanceItems(Hashtable htBalanceItems, 
                                         Hashtable addedBalanceItems, 
                                         bool addAmount, 
                                         bool Abs) {
                foreach (string balanceItem in m_manager.BalanceItems) {
                    htBalanceItems[balanceItem] = (decimal)htBalanceItems[balanceItem] + (addAmount ? 1 : -1) * (Abs ? Math.Abs((decimal)addedBalanceItems[balanceItem]) : (decimal)addedBalanceItems[balanceItem]);
                }
            }


        /// <summary>
        /// The (decimal) cast matters: the sums unbox these values as decimal, and a boxed int
        /// would fail that cast.
        /// </summary>
        protected Hashtable GetBalanceItems()
      {
        var tempBalanceItemHash = new Hashtable();

        foreach (string balanceItem in m_manager.BalanceItems)
        {
          tempBalanceItemHash.Add(balanceItem, (decimal)0);
        }

        return tempBalanceItemHash;
      }

      /// <summary>
      /// Writes value into the row unless it is -1, then recurses with the row's current value. The
      /// whole subtree thus ends up with this item's value, e.g. a root holding 3 called with -1
      /// sets 3 on all descendants.
      /// </summary>
      public void SetAssignmentGroup (Enum filter, int value) {
        if (value != -1) {
          ItemRow[filter].Value = value;
        }
        foreach (var item in m_innerItems) {
          item.SetAssignmentGroup (filter, ItemRow[filter].IntValue);
        }
      }

      /// <summary>
      /// An item belongs to a group when its row value for the group's filter equals the group
      /// type.
      /// </summary>
      public bool IsWithinAssignmentGroup (COAAssignmentGroup group) {
        return ItemRow[group.AssignmentGroupFilter].IntValue == group.GroupType;
      }

      /// <summary>
      /// OnGetInnerItems supplies the child rows. Only group-like types build children from them
      /// through FillItems; Account, Mirror and Copy items register their own account instead, so
      /// an account item's own-row table is never expanded.
      /// </summary>
      public TzCommandError GetInnerItems (TzDBManager dbm, List<int> usedItems, TzDataTable dtCOAItems) {
        TzDataTable dtInnerItems = null;
        var error = TzCommandError.Ok;

        error = OnGetInnerItems (dbm, dtCOAItems, ref dtInnerItems);
        if (error != TzCommandError.Ok) {
          return error;
        }

        if (    Type != TzTreeItemType.Account 
            &&  Type != TzTreeItemType.Mirror
            &&  Type != TzTreeItemType.Copy) {
          error = m_manager.FillItems (ref m_innerItems, usedItems, dtInnerItems, dtCOAItems);
          if (error != TzCommandError.Ok) {
            return error;
          }
        } else {
          m_manager.AddAccount (this);
        }

        return TzCommandError.Ok;
      }

      /// <summary>
      /// The flag is set before the work, so a shared item reached again returns at once and the
      /// getters read inside OnCalculateBalance do not throw.
      /// </summary>
      public void CalculateBlance (Hashtable accountHash) {
        if (m_calculated) {
          return;
        }

        m_calculated = true;
        OnCalculateBalance (accountHash,
                            m_innerItems,
                            ref m_balance,
                            ref m_balancePY,
                            ref m_reportBalance,
                            ref m_reportPYBalance,
                            ref m_balanceItems,
                            ref m_reportBalanceItems,
                            ref m_plainBalanceItems,
       ref                  m_accountType);
      }

      /// <summary>
      /// Calculates every child, then sums non-adjustment children into credit and debit totals by
      /// their AccountType, with Undefined counted on the credit side and setting both flags. Any
      /// credit child makes balance credit minus debit; otherwise it is the debit total. Example:
      /// credit 100 and debit 30 give 70 with type Undefined.
      /// </summary>
      public virtual void OnCalculateBalance (Hashtable accountHash,
                                              COAItem[] innerItems, 
                                              ref decimal balance, 
                                              ref decimal balancePY,
                                              ref decimal reportBalance,
                                              ref decimal reportBalancePY,
                                              ref Hashtable balanceItems,
                                              ref Hashtable reportBalanceItems,
                                              ref Hashtable plainBalanceItems,
                                              ref TzAccountTypeEnum accType) {
        decimal debitBalance = 0;
        decimal creditBalance = 0;
        decimal debitBalancePY = 0;
        decimal creditBalancePY = 0;

        var htDebitBalanceItems = GetBalanceItems();
        var htCreditBalanceItems = GetBalanceItems();
        // reportBalanceItems is rebuilt, but reportBalance, reportBalancePY and plainBalanceItems
        // keep accumulating onto their current values; with m_calculated guarding, these are still
        // the constructor's zeros.
        reportBalanceItems = GetBalanceItems();

        bool hasCreditBalance = false;
        bool hasDebitBalance = false;

        COAItem innerReversionItem = null;

        foreach (var item in innerItems) {
          item.CalculateBlance (accountHash);
          // Value-adjustment children are held aside; if there are several, only the last is kept.
          if (item.Type == TzTreeItemType.ValueAdjustment) {
            innerReversionItem = item;
          } else {
            if (item.AccountType == TzAccountTypeEnum.BalanceCredit 
                || item.AccountType == TzAccountTypeEnum.NominalCredit 
                || item.AccountType == TzAccountTypeEnum.Undefined) {
  
              creditBalance += item.Balance;
              creditBalancePY += item.BalancePY;
              AddBalanceItems(htCreditBalanceItems, item.BalanceItems, true);
              hasCreditBalance = true;
            } else {

              debitBalance += item.Balance;
              debitBalancePY += item.BalancePY;
              AddBalanceItems(htDebitBalanceItems, item.BalanceItems, true);
              hasDebitBalance = true;

            }

            if (item.AccountType == TzAccountTypeEnum.Undefined) {
              hasCreditBalance = true;
              hasDebitBalance = true;
            }
          }

          // Report figures are plain sums over all children, adjustments included, and read from
          // fields because each child is already calculated.
          reportBalance       += item.m_reportBalance;
          reportBalancePY     += item.m_reportPYBalance;
          AddBalanceItems(reportBalanceItems, item.m_reportBalanceItems, true);
          AddBalanceItems(plainBalanceItems, item.PlainBalanceItems, true);
        }

        balance           = 0;
        balancePY         = 0;
        accType          =  TzAccountTypeEnum.Undefined;
        balanceItems = GetBalanceItems();               

        // The adjustment joins the credit side if any credit child exists, else the debit side.
        // Example: debit children 200 and adjustment -20 give 180, BalanceDebit.
        if (innerReversionItem != null) {
          if (hasCreditBalance) {
            creditBalance += innerReversionItem.Balance;
            creditBalancePY += innerReversionItem.BalancePY;
            AddBalanceItems(htCreditBalanceItems, innerReversionItem.BalanceItems, true);
          } else {
            debitBalance += innerReversionItem.Balance;
            debitBalancePY += innerReversionItem.BalancePY;
            AddBalanceItems(htDebitBalanceItems, innerReversionItem.BalanceItems, true);
          }
        }

        if (hasCreditBalance) {
          balance = creditBalance - debitBalance;
          balancePY = creditBalancePY - debitBalancePY;
          AddBalanceItems(balanceItems, htCreditBalanceItems, true);
          AddBalanceItems(balanceItems, htDebitBalanceItems, false);
          // Mixed children leave the type Undefined, which a parent then counts on both sides.
          if (!hasDebitBalance) {
            accType = TzAccountTypeEnum.BalanceCredit;
          }
        } else {
          accType = TzAccountTypeEnum.BalanceDebit;
          balance = debitBalance;
          balancePY = debitBalancePY;
          AddBalanceItems(balanceItems, htDebitBalanceItems, true);
        }
      
      }

      /// <summary>
      /// Searches depth-first by ID; the item itself is not compared.
      /// </summary>
      public bool ContainsItem (COAItem item) {
        foreach (var innerItem in m_innerItems) {
          if (innerItem.ID == item.ID || innerItem.ContainsItem (item)) {
            return true;
          }
        }

        return false;
      }

      /// <summary>
      /// Removes every descendant, at any depth, from the group's root level.
      /// </summary>
      public void Synchronize (COAAssignmentGroup group) {
        foreach (var item in m_innerItems) {
          group.RemoveFromRootLevel (item);
          item.Synchronize (group);
        }
      }
      /// <summary>
      /// Account and Mirror items yield their own account id, and COA items collect from their
      /// children. Every other type, Copy included, yields nothing and its children are not
      /// visited.
      /// </summary>
      public IList GetAssignmentAccounts () {
        var accounts = new ArrayList ();

        switch (Type) {
          case TzTreeItemType.Account:
          case TzTreeItemType.Mirror:
              accounts.Add (AccountID);
            break;
          case TzTreeItemType.COA:
            foreach (var item in m_innerItems) {
              accounts.AddRange (item.GetAssignmentAccounts ());
            }
            break;
        }
        return accounts;
      }

      /// <summary>
      /// Same walk as GetAssignmentAccounts, but returns the leaf items themselves.
      /// </summary>
      public ArrayList GetAssignmentItems () {
        var items = new ArrayList ();

        switch (Type) {
          case TzTreeItemType.Account:
          case TzTreeItemType.Mirror:
              items.Add (this);
            break;
          case TzTreeItemType.COA:
            foreach (var item in m_innerItems) {
              items.AddRange (item.GetAssignmentItems ());
            }
            break;
        }

        return items;
      }

      /// <summary>
      /// Returns the first depth-first match in child order. -1 returns null at once, so items
      /// without an account are never matched.
      /// </summary>
      public COAItem GetCOAItemByAccount (int accountID) {
        if (accountID == -1) {
          return null;
        }

        if (AccountID == accountID) {
          return this;
        } else {
          foreach (var item in m_innerItems) {
            var foundItem = item.GetCOAItemByAccount (accountID);
            if (foundItem != null) {
              return foundItem;
            }
          }
        }

        return null;
      }

      /// <summary>
      /// Fills dtCOAItems with the rows to expand as children, using dtSelectedCOAItems where a
      /// subclass needs it.
      /// </summary>
      protected abstract TzCommandError OnGetInnerItems (TzDBManager dbm, 
                                                         TzDataTable dtSelectedCOAItems, 
                         ref             TzDataTable dtCOAItems);

      /// <summary>
      /// Orders by Code using string comparison; obj must be a COAItem, or the null from as makes
      /// the Code access throw.
      /// </summary>
      int IComparable.CompareTo (object obj) {
        return Code.CompareTo ((obj as COAItem).Code);
      }
    }

    /// <summary>
    /// Leaf item whose figures come from the account hash entry for its AccountID, not from
    /// children.
    /// </summary>
    public class COAAccountItem : COAItem {
      public COAAccountItem (COAItemManager manager, TzDataRow itemRow) : base (manager, itemRow) {

      }
      internal override TzTreeItemType Type { get { return TzTreeItemType.Account; } }

      protected override TzCommandError OnGetInnerItems (TzDBManager dbm, TzDataTable dtSelectedCOAItems, ref TzDataTable dtCOAItems) {
        // Returns a table holding just this row; GetInnerItems does not expand it for Account
        // items.
        dtCOAItems = new TzDataTable (ItemRow.TableEnum);

        dtCOAItems.Rows.Add (ItemRow);

        return TzCommandError.Ok;
      }

      /// <summary>
      /// Throws if the hash lacks this account. Mirrored items clamp zero or negative balances and
      /// balance items to 0. Report values are negated for BalanceDebit and NominalCredit; for
      /// mirrors they instead come from GetAmount on the raw hash values.
      /// </summary>
      public override void OnCalculateBalance (Hashtable accountHash,
                                               COAItem[] innerItems, 
                                               ref decimal balance, 
                                               ref decimal balancePY, 
                                               ref decimal reportBalance,
                                               ref decimal reportBalancePY,
                                               ref Hashtable balanceItems,
                                               ref Hashtable reportBalanceItems,
                                               ref Hashtable plainBalanceItems,
                                               ref TzAccountTypeEnum accType) {
        var balanceItem = accountHash[AccountID] as TzBalanceAccountItem;

        if (balanceItem == null) {
          throw new Exception ("There is no account in the hash");
        }
        balance = balanceItem.balance;
        balancePY = balanceItem.balancePY;
        balanceItems = GetBalanceItems();
        reportBalanceItems = GetBalanceItems();
        AddBalanceItems(balanceItems, balanceItem.BalanceItems, true );

        if (HasMirror) {
          if (balanceItem.balance <= 0) {
            balance = 0;
          } else {
            balance = balanceItem.balance;
            balanceItems = GetBalanceItems(); 
          }
          foreach (string balanceItemName in BalanceItemsNames)
            if ((decimal)balanceItem.BalanceItems[balanceItemName] <= 0) {
              balanceItems[balanceItemName] = (decimal)0;
            } else {
              balanceItems[balanceItemName] = (decimal)balanceItem.BalanceItems[balanceItemName];
            }

          if (balanceItem.balancePY <= 0) {
            balancePY = 0;
          } else {
            balancePY = balanceItem.balancePY;
          }
        }
        // The type comes from the hash entry, not from DBAccountType.
        accType = balanceItem.accountType;

        if (!HasMirror) {
          if (accType == TzAccountTypeEnum.BalanceDebit || accType == TzAccountTypeEnum.NominalCredit) {
            reportBalance = -balance;
            reportBalancePY = - balancePY;
           
            // Subtracting onto the zeros negates the items; plainBalanceItems accumulates onto the
            // table from the constructor.
            AddBalanceItems(reportBalanceItems, balanceItems, false);
            AddBalanceItems(plainBalanceItems, balanceItems, false);
          } else {
            reportBalance = balance;
            reportBalancePY = balancePY;
            AddBalanceItems(reportBalanceItems, balanceItems, true);
            AddBalanceItems(plainBalanceItems, balanceItems, true);
          }
        } else {
          // Example, BalanceDebit mirror: raw 40 gives balance 40 and report GetAmount(-40) = -40;
          // raw -40 gives balance 0 and report GetAmount(40) = 0.
          if (accType == TzAccountTypeEnum.BalanceDebit || accType == TzAccountTypeEnum.NominalCredit) {
            reportBalance = GetAmount(-balanceItem.balance, accType); ;
            reportBalancePY = GetAmount(-balanceItem.balancePY, accType);
            foreach (string balanceItemName in BalanceItemsNames) {
              reportBalanceItems[balanceItemName] = GetAmount(-(decimal)balanceItem.BalanceItems[balanceItemName], accType);
              plainBalanceItems[balanceItemName] = GetAmount(-(decimal)balanceItem.BalanceItems[balanceItemName], accType);
            }
          } else {
            reportBalance       = GetAmount(balanceItem.balance, accType); ;
            reportBalancePY     = GetAmount(balanceItem.balancePY, accType);
              foreach (string balanceItemName in BalanceItemsNames) {
                reportBalanceItems[balanceItemName] = GetAmount((decimal)balanceItem.BalanceItems[balanceItemName], accType);
                plainBalanceItems[balanceItemName] = GetAmount((decimal)balanceItem.BalanceItems[balanceItemName], accType);
              }
          }

        }
      }

      /// <summary>
      /// Returns 0 when the amount is zero or lies on the side the type does not show: positive for
      /// BalanceDebit and NominalCredit, negative for BalanceCredit and NominalDebit. Undefined
      /// passes through.
      /// </summary>
      private decimal GetAmount(decimal amount, TzAccountTypeEnum accType) {
        if ((amount <= 0 && (accType == TzAccountTypeEnum.BalanceCredit || accType == TzAccountTypeEnum.NominalDebit)) ||
            (amount >= 0 && (accType == TzAccountTypeEnum.BalanceDebit || accType == TzAccountTypeEnum.NominalCredit))) {
          return 0;
        }
        return amount;
      }
    }

    /// <summary>
    /// Computes balances like an account item, but as type Copy it registers its account during
    /// expansion and is skipped by the assignment walks.
    /// </summary>
    public class COAAccountCopyItem : COAAccountItem {
      public COAAccountCopyItem (COAItemManager manager, TzDataRow itemRow) : base (manager, itemRow) {
      }

      internal override TzTreeItemType Type { get { return TzTreeItemType.Copy; } }
    }

    public partial class COAAccountMirrorItem : COAAccountItem {
      /// <summary>
      /// Copy of the manager's WithoutMirrors setting, taken at construction.
      /// </summary>
      private bool m_withoutMirrors;

      public COAAccountMirrorItem (COAItemManager manager, TzDataRow itemRow) : base (manager, itemRow) {
        m_withoutMirrors = manager.WithoutMirrors;
      }

      /// <summary>
      /// Mirror type is a leaf during expansion and is included in assignment accounts and items.
      /// </summary>
      internal override TzTreeItemType Type { get { return TzTreeItemType.Mirror; } }
    }
  }
}
