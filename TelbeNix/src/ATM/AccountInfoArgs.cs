/*
 * Carries the account rows and chart-of-accounts tree that an AccountInfoNeeded handler supplies.
 */
using System;
using System.Data;

namespace ATM
{
    public class AccountInfoArgs : EventArgs
    {
        public DataTable dtAccount;
        public DataTable dtCoaTreeView;
    }
}
