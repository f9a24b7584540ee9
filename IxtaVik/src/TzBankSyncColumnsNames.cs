/*
 * Holds one column header constant, the French label for the bank.
 */
namespace IxtaVik
{
    public static class TzBankSyncColumnsNames
    {
        public const string FrenchBankNameColumnName = "Banque/établissement";
    }
}
