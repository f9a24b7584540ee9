/*
 * Declares the bank account kinds, each real kind tagged with a localization entry, and two enums
 * whose members carry attributes describing the fields of the bank account type setup table.
 */
namespace IxtaVik
{
    public enum TzBankAccountType
    {
        /// <summary>
        /// None has no localization attribute and, as the first member, takes 0, the default for an
        /// unset value.
        /// </summary>
        None,
        [TzLocalization(531807, "BankAccount")]
        BankAccount,
        [TzLocalization(531809, "PostalAccount")]
        PostalAccount,
        [TzLocalization(531808, "GLAccount")]
        GLAccount
    }

    [TzSetupTable(TzTable.BankAccountType)]
    public enum TzBankAccountTypeFilter
    {
        [TzField("bankAccountTypeID", TzFieldType.Integer1m)]
        bankAccountTypeID,
        [TzField(nameof(name), TzFieldType.String, 1, 30), TzCoincedenceField]
        name,
        AccountType
    }

	[TzSetupTable(TzTable.BankAccountType, true)]
	public enum TzBankAccountTypeFrnFilter
	{
		[TzField("locName", TzFieldType.String, TzCriteriaFilter.bankAccountTypeName)]
		locName
	}
}
