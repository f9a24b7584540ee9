/*
 * Models an income statement as two lists of operational items, one for incomes and one for
 * expenses.
 */
using System.Collections.Generic;

namespace NorteNix.Models
{
    public class IncomeStatement
    {
        public List<OperationalItem> operationalIncomes { get; set; }
        public List<OperationalItem> operationalExpenses { get; set; }

        /// <summary>
        /// Both lists start empty, so items can be added right after construction.
        /// </summary>
        public IncomeStatement()
        {
            this.operationalIncomes = new List<OperationalItem>();
            this.operationalExpenses = new List<OperationalItem>();
        }
    }
}
