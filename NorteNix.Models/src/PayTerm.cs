/*
 * Payment term with due days and a list of PayTermDetail rows, each giving a discount within a
 * number of days.
 */
using System.Collections.Generic;

namespace NorteNix.Models
{
    public class PayTerm
    {
        public PayTerm()
        {
            id = -1;
            details = new List<PayTermDetail>();
        }

        public int id { get; set; }

        public string code { get; set; }

        public string description { get; set; }

        public int dueDays { get; set; }

        public IList<PayTermDetail> details { get; set; }
    }
    /// <summary>
    /// PayTermDetail has no constructor, so its keys start at 0.
    /// </summary>
    public class PayTermDetail
    {

        public int id { get; set; }

        public int payTermFID { get; set; }

        public int withinDays { get; set; }

        public decimal discount { get; set; }
    }
}
