/*
 * Holds assignment groups (liquidity, depreciation, interest, capital partner and private
 * partner). Each group keeps an integer group type and a list of top-level COA items. Searches and
 * collections walk that list and hand off to each item's own recursive methods. The subclasses
 * differ only in which foreign-key filter of the tree view they report, and in how they read the
 * group type.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using IxtaVik;

namespace JalraRex
{
    public sealed partial class TzNetClient
    {
        /// <summary>
        /// GroupType is set once in the constructor. InnerCOAItems exposes the live list, so
        /// callers add items to it directly.
        /// </summary>
        public abstract class COAAssignmentGroup
        {
            #region Private Members

            private List<COAItem> m_innerCOAItems = new List<COAItem>();
            private int m_groupType;

            #endregion

            #region Construction
            public COAAssignmentGroup(int type)
            {
                m_groupType = type;
                m_innerCOAItems = new List<COAItem>();
            }
            #endregion

            #region Abstracts
            /// <summary>
            /// Names the tree-view column that links items to this kind of group, so callers can
            /// build a query filter without knowing the subclass.
            /// </summary>
            public abstract Enum AssignmentGroupFilter { get; }
            #endregion

            #region Public Members
            
            public int GroupType
            {
                get { return this.m_groupType; }
            }

            public List<COAItem> InnerCOAItems
            {
                get { return this.m_innerCOAItems; }
            }

            /// <summary>
            /// Asks each top-level item whether it contains the given item, so matches nested
            /// anywhere below count. The answer depends on COAItem.ContainsItem.
            /// </summary>
            public bool ExistsInChild(COAItem item)
            {
                for (int i = 0; i < m_innerCOAItems.Count; i++)
                {
                    if (m_innerCOAItems[i].ContainsItem(item))
                        return true;
                }
                return false;
            }

            /// <summary>
            /// Matches by ID, not by reference, and removes only the first top-level match. Nested
            /// items are not searched. Returns false when nothing matched.
            /// </summary>
            public bool RemoveFromRootLevel(COAItem item)
            {
                for (int i = 0; i < m_innerCOAItems.Count; i++)
                {
                    if (m_innerCOAItems[i].ID == item.ID)
                    {
                        m_innerCOAItems.RemoveAt(i);
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Joins the assignment accounts of every top-level item, in list order. Duplicates are
            /// kept if two items return the same account.
            /// </summary>
            public ArrayList GetAssignmentAccounts()
            {
                ArrayList result = new ArrayList();
                foreach (COAItem group in m_innerCOAItems)
                {
                    result.AddRange(group.GetAssignmentAccounts());
                }
                return result;
            }

            /// <summary>
            /// An accountID of -1 is treated as no account and returns null without searching.
            /// Otherwise the first item whose subtree finds the account wins.
            /// </summary>
            public COAItem GetCOAItemByAccount(int accountID)
            {
                if (accountID == -1)
                    return null;
                foreach (COAItem item in m_innerCOAItems)
                {
                    COAItem result = item.GetCOAItemByAccount(accountID);
                    if (result != null)
                        return result;
                }
                return null;
            }

            /// <summary>
            /// Joins the assignment items of every top-level item into one ArrayList, in list
            /// order.
            /// </summary>
            public ArrayList GetAssignmentItems()
            {
                ArrayList result = new ArrayList();
                foreach (COAItem item in m_innerCOAItems)
                {
                    result.AddRange(item.GetAssignmentItems());
                }
                return result;
            }
            #endregion
        }

        /// <summary>
        /// Stores the TzLiquidityGroup enum value as its integer group type, and casts it back in
        /// LiquidityGroupType.
        /// </summary>
        public class LiquidityCOAGroup : COAAssignmentGroup
        {
            #region Construction
            public LiquidityCOAGroup(TzLiquidityGroup group)
                : base((int)group)
            { }
            #endregion

            #region Overrides
            public override Enum AssignmentGroupFilter
            {
                get { return TzCOATreeViewFrnFilter.cfFRNLiquidityGroupFID; }
            }
            #endregion

            #region Public Members
            /// <summary>
            /// Reverses the int cast made in the constructor, so GroupType and this property always
            /// describe the same group.
            /// </summary>
            public TzLiquidityGroup LiquidityGroupType { get { return (TzLiquidityGroup)GroupType; } }

            /// <summary>
            /// Localization ID for that liquid group.
            /// </summary>
            public int StringID
            { get { return TzAttributProvider.GetLocalizationAttribute(LiquidityGroupType).LocalizationID; } }
            #endregion
        }

        /// <summary>
        /// Takes the group type as a plain integer. Only the filter column differs from the other
        /// subclasses.
        /// </summary>
        public class DepreciationCOAGroup : COAAssignmentGroup
        {
            #region Construction
            public DepreciationCOAGroup(int group)
                : base(group)
            { }
            #endregion

            #region Overrides
            public override Enum AssignmentGroupFilter
            {
                get { return TzCOATreeViewFrnFilter.tcfFRNDepreciationGroupFID; }
            }
            #endregion
        }

        /// <summary>
        /// Takes the group type as a plain integer and reports the interest-group foreign key as
        /// its filter.
        /// </summary>
        public class InterestCOAGroup : COAAssignmentGroup
        {
            #region Construction
            public InterestCOAGroup(int group)
                : base(group)
            { }
            #endregion

            #region Overrides
            public override Enum AssignmentGroupFilter
            {
                get { return TzCOATreeViewFrnFilter.tcfFRNInterestGroupFID; }
            }
            #endregion
        }

        /// <summary>
        /// Takes the group type as a plain integer and reports the capital-partner foreign key as
        /// its filter.
        /// </summary>
        public class CapitalPartnerCOAGroup : COAAssignmentGroup
        {
            #region Construction
            public CapitalPartnerCOAGroup(int group)
                : base(group)
            { }
            #endregion

            #region Overrides
            public override Enum AssignmentGroupFilter
            {
                get { return TzCOATreeViewFrnFilter.tcfFRNCapitalPartnerFID; }
            }
            #endregion
        }

        /// <summary>
        /// Takes the group type as a plain integer and reports the private-partner foreign key as
        /// its filter.
        /// </summary>
        public class PrivatePartnerCOAGroup : COAAssignmentGroup
        {
            #region Construction
            public PrivatePartnerCOAGroup(int group)
                : base(group)
            { }
            #endregion

            #region Overrides
            public override Enum AssignmentGroupFilter
            {
                get { return TzCOATreeViewFrnFilter.cfFRNPrivateParnertFID; }
            }
            #endregion
        }
    }
}
