/*
 * Holds one account's current-year and prior-year balances, its account type and its named balance
 * items, read once from two data rows. Balance calculations read these fields by account ID.
 */
using System;
using System.Data;
using System.Collections;
using IxtaVik;

namespace JalraRex
{
    public sealed partial class TzNetClient
    {
        public class TzBalanceAccountItem
        {
            public readonly decimal balance;
            public readonly decimal balancePY;
            public readonly int accountID;
            public readonly TzAccountTypeEnum accountType;
            public readonly Hashtable BalanceItems;

            /// <summary>
            /// Reads the accountID, accTypeFID and balance columns by name. The casts throw if a
            /// value is DBNull or of another type. Only the balance column is read from the
            /// prior-year row.
            /// </summary>
            public TzBalanceAccountItem(DataRow drCurrentYear, DataRow drPrevYear, String[] balanceItemsName)
            {
                accountID = (int)drCurrentYear["accountID"];
                accountType = (TzAccountTypeEnum)(int)drCurrentYear["accTypeFID"];
                balance = (decimal)drCurrentYear["balance"];
                balancePY = (decimal)drPrevYear["balance"];

                BalanceItems = new Hashtable();
                // Each named item starts at 0. It then takes the current-year column if present,
                // otherwise the prior-year column. A name found in neither row stays 0.
                foreach (String name in balanceItemsName)
                {
                    BalanceItems.Add(name, 0);
                    if (drCurrentYear.Table.Columns.Contains(name))
                        BalanceItems[name] = drCurrentYear[name];
                    else if (drPrevYear.Table.Columns.Contains(name))
                        BalanceItems[name] = drPrevYear[name];
                }
            }
        }
    }
}
