/*
 * Works out the balances of a mirror account, which shows the negative side of an underlying
 * account with the opposite account type. The account is looked up in accountHash by AccountID.
 * Only negative amounts are carried over, turned positive. The type is swapped in pairs: Debitor
 * with Kreditor, and Rechnungsabgrenzungsposten with Ruckstellung. Report figures then pass
 * through GetAmount, which keeps only amounts on the wrong side for the swapped type.
 */
using System;
using System.Collections;
using IxtaVik;

namespace JalraRex
{
    public sealed partial class TzNetClient
    {
        public partial class COAAccountMirrorItem : COAAccountItem
        {
            public override void OnCalculateBalance
                (Hashtable accountHash, COAItem[] innerItems, ref decimal balance, ref decimal balancePY, ref decimal reportBalance,
                ref decimal reportBalancePY, ref Hashtable balanceItems, ref Hashtable reportBalanceItems, ref Hashtable plainBalanceItems,
                ref TzAccountTypeEnum accType)
            {
                // The "as" cast gives null when the key is absent or the entry has another type.
                TzNetClient.TzBalanceAccountItem accountitem = accountHash[AccountID] as TzBalanceAccountItem;

                // Both tables come from GetBalanceItems and replace whatever the caller passed in.
                // plainBalanceItems is not replaced and is added to below.
                balanceItems = GetBalanceItems();
                reportBalanceItems = GetBalanceItems();

                // With m_withoutMirrors set, all four totals are zeroed and only the swapped type
                // is returned.
                if (m_withoutMirrors) // Recalc to swap balance
                {
                    balance = 0;
                    balancePY = 0;
                    reportBalance = 0;
                    reportBalancePY = 0;

                    // Types outside the four listed pairs leave accType as the caller passed it.
                    switch (accountitem.accountType)
                    {
                        case TzAccountTypeEnum.atDebitor: accType = TzAccountTypeEnum.atKreditor; break;
                        case TzAccountTypeEnum.atKreditor: accType = TzAccountTypeEnum.atDebitor; break;
                        case TzAccountTypeEnum.atRechnungsabgrenzungsposten: accType = TzAccountTypeEnum.atRuckstellung; break;
                        case TzAccountTypeEnum.atRuckstellung: accType = TzAccountTypeEnum.atRechnungsabgrenzungsposten; break;
                    }
                    return;
                }

                if (accountitem == null)
                {
                    throw new Exception("There is no account in the hash");
                }

                // Only a debit shortfall is mirrored. A balance of -120 gives 120, and a balance
                // of 80 gives 0.
                if (accountitem.balance >= 0)
                {
                    balance = 0;
                }
                else
                {
                    balance = -accountitem.balance;
                }
                // Each named balance item follows the same rule as the total: negative values are
                // negated, and zero or positive values become 0.00m.
                foreach (string name in BalanceItemsNames)
                {
                    if ((decimal)accountitem.BalanceItems[name] >= 0)
                    {
                        balanceItems[name] = 0.00m;
                    }
                    else
                    {
                        balanceItems[name] = (-1) * (decimal)accountitem.BalanceItems[name];
                    }
                }

                if (accountitem.balancePY >= 0)
                {
                    balancePY = 0;
                }
                else
                {
                    balancePY = -accountitem.balancePY;
                }

                switch (accountitem.accountType)
                {
                    case TzAccountTypeEnum.atDebitor: accType = TzAccountTypeEnum.atKreditor; break;
                    case TzAccountTypeEnum.atKreditor: accType = TzAccountTypeEnum.atDebitor; break;
                    case TzAccountTypeEnum.atRechnungsabgrenzungsposten: accType = TzAccountTypeEnum.atRuckstellung; break;
                    case TzAccountTypeEnum.atRuckstellung: accType = TzAccountTypeEnum.atRechnungsabgrenzungsposten; break;
                }
                if (accType == TzAccountTypeEnum.atKreditor || accType == TzAccountTypeEnum.atRuckstellung)
                {
                    reportBalance = -balance;
                    reportBalancePY = -balancePY;
                    AddBalanceItems(reportBalanceItems, balanceItems, false);
                    AddBalanceItems(plainBalanceItems, balanceItems, false);
                }
                else
                {
                    reportBalance = balance;
                    reportBalancePY = balancePY;
                    AddBalanceItems(reportBalanceItems, balanceItems, true);
                    AddBalanceItems(plainBalanceItems, balanceItems, true);
                }

                // For credit-side swapped types the underlying amounts are negated before
                // GetAmount. Take an underlying balance of -30: the amount becomes 30, and
                // GetAmount returns -30. An underlying balance of 30 gives -30, which GetAmount
                // returns as 0.
                if (accType == TzAccountTypeEnum.atKreditor || accType == TzAccountTypeEnum.atRuckstellung)
                {
                    reportBalance = GetAmount(-accountitem.balance, accType);
                    reportBalancePY = GetAmount(-accountitem.balancePY, accType);
                    foreach (String name in BalanceItemsNames)
                    {
                        reportBalanceItems[name] = GetAmount((-1) * (decimal)accountitem.BalanceItems[name], accType);
                        plainBalanceItems[name] = GetAmount((-1) * (decimal)accountitem.BalanceItems[name], accType);
                    }
                }
                else
                {
                    reportBalance = GetAmount(accountitem.balance, accType);
                    reportBalancePY = GetAmount(accountitem.balancePY, accType);
                    foreach (String name in BalanceItemsNames)
                    {
                        reportBalanceItems[name] = GetAmount((decimal)accountitem.BalanceItems[name], accType);
                        plainBalanceItems[name] = GetAmount((decimal)accountitem.BalanceItems[name], accType);
                    }
                }
            }

            /// <summary>
            /// Returns 0 when the amount already lies on the type's own side. Debitor and
            /// Rechnungsabgrenzungsposten keep amounts of zero or more at 0. Kreditor and
            /// Ruckstellung keep amounts of zero or less at 0. Any other amount is negated: for a
            /// Debitor, -50 gives 50. A type outside these four always negates.
            /// </summary>
            private decimal GetAmount(decimal amount, TzAccountTypeEnum accType)
            {
                if (amount >= 0 && (accType == TzAccountTypeEnum.atDebitor || accType == TzAccountTypeEnum.atRechnungsabgrenzungsposten))
                    return 0;
                else if (amount <= 0 && (accType == TzAccountTypeEnum.atKreditor || accType == TzAccountTypeEnum.atRuckstellung))
                    return 0;
                else
                    return -amount;
            }
        }
    }
}
