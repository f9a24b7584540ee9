/*
 * Budget period values are powers of two; All, Month and Quarter are aliases.
 */
namespace IxtaVik
{
    public enum TzBudgetPeriods : uint
    {
        Nothing = 0,
        Year = 1,
        Quarters = 2,
        Monthes = 4,
        All = Monthes,
        Month = Monthes,
        Quarter = Quarters
    }
}
