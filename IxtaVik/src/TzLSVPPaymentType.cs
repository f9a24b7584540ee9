/*
 * Defines three payment kinds, valued 0, 1 and 2 in declaration order.
 */
namespace IxtaVik
{
    public enum TzLSVPPaymentType
    {
        ESR,
        IPI,
        Esr9_31
    };
}
