/*
 * FiscalYear and VATPeriod data holders. A fiscal year has one date range for itself and a
 * separate range for document dates, while a VAT period has only a start date.
 */
using System;

namespace NorteNix.Models
{
    public class FiscalYear
    {
        public FiscalYear()
        {
            id = -1;
        }
        public int id { get; set; }

        public string name { get; set; }

        public DateTime dateFrom { get; set; }

        public DateTime dateUntil { get; set; }

        public DateTime docDateFrom { get; set; }

        public DateTime docDateUntil { get; set; }

        public bool closed { get; set; }
    }
    public class VATPeriod
    {
        public VATPeriod()
        {
            id = -1;
        }

        public int id { get; set; }

        public DateTime dateFrom { get; set; }
    }
}
