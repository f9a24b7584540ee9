/*
 * Defines two transaction types, each valued at the number in its name.
 */
namespace IxtaVik
{
    public enum TzLSVTransactionType
    {
        TA875 = 875,
        TA890 = 890
    }
}
