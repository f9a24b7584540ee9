/*
 * Holds client, fiscal year and VAT period ids, each defaulting to -1.
 */
namespace IxvaLia.Classes
{
    public class ObbenixParams
    {
        public int clientID { get; set; } = -1;
        public int fiscalYearID { get; set; } = -1;
        public int vatPeriodID { get; set; } = -1;
    }
}
