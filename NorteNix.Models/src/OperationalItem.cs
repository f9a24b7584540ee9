/*
 * Extends a statement item with a period and a list of nested sub-items.
 */
using System.Collections.Generic;

namespace NorteNix.Models
{
    public class OperationalItem : StatementItem
    {
        public IList<StatementItem> subItems
        {
            get;
            set;
        }

        public Period period
        {
            get;
            set;
        }

        /// <summary>
        /// Only the sub-item list is created here; the constructor does not set the period.
        /// </summary>
        public OperationalItem()
        {
            subItems = new List<StatementItem>();
        }
    }
}
