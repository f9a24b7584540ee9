/*
 * Fee charge types tagged with text, and date period units each tagged with its own attribute.
 */
namespace IxtaVik
{
    public enum TzDTAFeeChargeType
    {
        [TzText("CHG/OUR")] Issuer  = 0,
        [TzText("CHG/BEN")]   Payee   = 1,
        [TzText("")]          Split   = 2,
		/// <summary>
		/// Has no text attribute and takes value 3.
		/// </summary>
		B
    };

    public enum TzDateStringJokerType
    {
        [TzDayStringJoker]    Day     = 0,
        [TzWeekStringJoker]   Week    = 1,  
        [TzMonthStringJoker]  Month   = 2, 
        [TzQuarterStringJoker]Quarter = 3, 
        [TzYearStringJoker]   Year    = 4
    }
}
