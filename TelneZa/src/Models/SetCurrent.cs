/*
 * Each class carries just one of Current's three identifier properties, under the same property
 * name, and is tagged with Map naming Current.
 */
using TelneZa.Mapper;

namespace TelneZa.Models
{
    [Map(nameof(Current))]
    class SetCurrentClient
    {
        public int currClientFID { get; set; }
    }

    [Map(nameof(Current))]
    class SetCurrentFiscalYear
    {
        public int currFiscalYearFID { get; set; }
    }

    [Map(nameof(Current))]
    class SetCurrentVATPeriod
    {
        public int currVatPeriodFID { get; set; }
    }
}
