/*
 * Holds three integer identifiers: the current client, fiscal year and VAT period.
 */
namespace TelneZa.Models
{
    class Current
    {
        public int currClientFID { get; set; }
        public int currFiscalYearFID { get; set; }
        public int currVatPeriodFID { get; set; }
    }
}
