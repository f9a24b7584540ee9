/*
 * Result types. A FormulaStatement holds one amount and message per Period. A Statement holds
 * per-period balances whose sub-items can themselves be PeriodBalance entries, which gives a tree.
 */
using System;
using System.Collections.Generic;

namespace NorteNix.Models
{
    public class FormulaStatement
    {
        public FormulaStatement()
        {
            periods = new List<PeriodFormula>();
        }
        public List<PeriodFormula> periods { get; set; }
    }
    public class Statement
    {
        public Statement()
        {
            periodBalances = new List<PeriodBalance>();
        }
        public List<PeriodBalance> periodBalances { get; set; }
    }
    public class PeriodFormula
    {
        public Period period { get; set; }
        public Decimal amount { get; set; }
        public string message { get; set; }
        public PeriodFormula()
        {

        }
    }
    /// <summary>
    /// Because it inherits from StatementItem, each PeriodBalance has a name, code and amount and
    /// can sit inside another subItems list.
    /// </summary>
    public class PeriodBalance : StatementItem
    {
        public PeriodBalance()
        {
            subItems = new List<StatementItem>();
        }

        public Period period { get; set; }

        public IList<StatementItem> subItems { get; set; }

    }
    public class StatementItem
    {
        public string name { get; set; }
        public string code { get; set; }
        public Decimal amount { get; set; }
        public StatementItem()
        {

        }
    }
    /// <summary>
    /// Period is a struct, so assigning it copies all three fields. A default Period has both dates
    /// at DateTime.MinValue and number 0, and ToString prints them in that order.
    /// </summary>
    public struct Period
    {

        public DateTime dateFrom { get; set; }
        public DateTime dateUntil { get; set; }
        public int number { get; set; }

        public override string ToString()
        {
            return string.Format("DateFrom: {0}, DateUntil: {1}, Number: {2}", dateFrom, dateUntil, number);
        }
    }

}
