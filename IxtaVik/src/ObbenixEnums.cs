/*
 * Declares enums and delegate types shared across the program: license check results, roles,
 * statuses and types; liquidity groups and months with localized captions; master-data action
 * kinds; and placeholder tokens for a PAIN.008 field. Attributes attach extra data to the members:
 * license results carry a TzCommandError code, captions carry a text id with fallback text, and
 * placeholders carry a token, caption and filter field. Members without explicit values are
 * numbered by declaration order, so inserting or reordering members changes their values.
 */
namespace IxtaVik
{
	/// <summary>
	/// Members are implicitly numbered from OK at 0 to ClientRestrictionAmount at 15, each mapped
	/// to one TzCommandError code by its attribute.
	/// </summary>
	public enum TzLicenseProtectResult
	{
		[TzCommandError(TzCommandError.OK)]
		OK,
		[TzCommandError(TzCommandError.LICENSE_NO_LICENSE, true)]
		NotLicensed,
		[TzCommandError(TzCommandError.LICENSE_WRONG_INSTALLATION_CODE)]
		WrongInstallationCode,
		[TzCommandError(TzCommandError.LICENSE_WRONG_INSTALLATION_NODE)]
		WrongInstallationNode,
		[TzCommandError(TzCommandError.LICENSE_WRONG_PRODUCT_NODE)]
		WrongProductGroupNode,
		[TzCommandError(TzCommandError.LICENSE_EMERGENCY_DATE_EXPIERED)]
		EmergencyDateExpiered,
		[TzCommandError(TzCommandError.LICENSE_GLOBAL_RESTRICTION_COUNT_CHECK)]
		RestrictionAmount,
		[TzCommandError(TzCommandError.LICENSE_CANT_START_NETWORK_SERVER)]
		MobilityLicense,
		[TzCommandError(TzCommandError.LICENSE_MOBILE_SYNC_DATE_EXPIERED)]
		MobilitySyncDateExpiered,
		[TzCommandError(TzCommandError.LICENSE_MOBILE_USER_RESTRICTION_COUNT)]
		MobilityUserRestrictionCount,
		[TzCommandError(TzCommandError.LICENSE_ALREADY_USED_BY_ANOTHER_UUL)]
		LicenseAlreadyUsedByAnotherUUL,
		[TzCommandError(TzCommandError.LICENSE_UUL_EMPTY)]
		LicenseUULEmpty,
		[TzCommandError(TzCommandError.LICENSE_UUL_SAME_INSTALL_KEY)]
		LicenseUULSameInstallKey,
		[TzCommandError(TzCommandError.LICENSE_COMPANY_LICENSE_KEY_DUPLICATED)]
		LicenseCodeDuplication,
		[TzCommandError(TzCommandError.LICENSE_EXPIRED)]
		LicenseExpired,
		[TzCommandError(TzCommandError.LICENSE_SERVER_INSTANCE_LICENSE_KEY_DUPLICATED)]
		LicenseCodeDuplicationInServerInstances,
		[TzCommandError(TzCommandError.LICENSE_GLOBAL_CLIENT_RESTRICTION_COUNT_CHECK)]
		ClientRestrictionAmount
	}

	public enum TzLicenseRole
	{
		Normal,
		Mobility
	}

	/// <summary>
	/// Demo is 0, Normal is 1, and Emergency is set to 3, so no member has the value 2.
	/// </summary>
	public enum TzLicenseStatus
	{
		Demo,
		Normal,
		Emergency = 3,
		/// <summary>
		/// Ok is an alias with the same value as Normal, so a switch cannot have separate case
		/// labels for both.
		/// </summary>
		Ok = Normal
	}
	
	/// <summary>
	/// Values are spaced by 100 rather than numbered in order.
	/// </summary>
	public enum TzLicenseType
	{
		Normal = 100,
		Rental = 200,
		Demo = 300
	}

	public enum TzLiquidityGroup
	{
		[TzLocalization(532900, "Liquid Assets")]
		LiquidAssets = 1,
		[TzLocalization(532901, "Receivables")]
		Receivables = 2,
		[TzLocalization(532902, "Stock")]
		Stock = 3,
		[TzLocalization(532903, "Credit Capital")]
		CreditCapital = 4,
		/// <summary>
		/// From here on the numbering continues implicitly after 4: Available is 5, Cash is 6, and
		/// so on up to UnDefined at 12. These attributes pass text id 0 instead of a distinct id.
		/// </summary>
		[TzLocalization(0, "Available")]
		Available,
		[TzLocalization(0, "Cash")]
		Cash,
		[TzLocalization(0, "Cash Equivalent")]
		CashEquivalent,
		[TzLocalization(0, "Imminent")]
		Imminent,
		[TzLocalization(0, "Intime")]
		Intime,
		[TzLocalization(0, "Other Cash")]
		OtherCash,
		[TzLocalization(0, "Outstanding")]
		Outstanding,
		[TzLocalization(0, "Undefined")]
		UnDefined
	}
	
	/// <summary>
	/// Values 1 to 12 equal calendar month numbers, so a DateTime.Month value casts directly, for
	/// example 3 to March.
	/// </summary>
	public enum TzMonths
	{
		[TzLocalization(534920, "January", "Jan")]
		January = 1,
		[TzLocalization(534921, "February", "Feb")]
		February = 2,
		[TzLocalization(534922, "March", "Mar")]
		March = 3,
		[TzLocalization(534923, "April", "Apr")]
		April = 4,
		[TzLocalization(534924, "May", "May")]
		May = 5,
		[TzLocalization(534925, "June", "Jun")]
		June = 6,
		[TzLocalization(534926, "July", "Jul")]
		July = 7,
		[TzLocalization(534927, "August", "Aug")]
		August = 8,
		[TzLocalization(534928, "September", "Sep")]
		September = 9,
		[TzLocalization(534929, "October", "Oct")]
		October = 10,
		[TzLocalization(534930, "November", "Nov")]
		November = 11,
		[TzLocalization(534931, "December", "Dec")]
		December = 12
	}

	public delegate void TzLocalization2EventHadler(string text, string toolTip);

	public delegate void TzLocalizationEventHadler(ITzLocalization obj);

	public delegate void TzLocalizationInfoEventHadler(TzLocalizationInfo localization);

	public delegate void TzLocalizeStringEventHandler(object sender, TzLocalizeEventArgs args);

	/// <summary>
	/// None is 0, so a field of this type that has not been assigned holds None; the rest run from
	/// Bank at 1 to ZIPCode at 14.
	/// </summary>
	public enum TzMDActions
	{
		None,
		Bank,
		BankAccount,
		Country,
		Currency,
		Depreciation,
		InterestRate,
		Language,
		NumberRange,
		Partner,
		PaymentType,
		PaymentTerm,
		ReminderFee,
		VATCode,
		ZIPCode
	}

	/// <summary>
	/// Each attribute gives a text id, the "$n" token, a fallback caption and the filter field it
	/// refers to. Token numbers do not match member values: invoiceText is 2 but uses "$3", and no
	/// member uses "$2".
	/// </summary>
	public enum TzPAIN008Jokers
	{
        [TzFieldJoker(530500, "$1", "Invoice Date", TzInvoiceFilter.invoiceDate)]
        invoiceDate = 1,
        [TzFieldJoker(530501, "$3", "Invoice Text", TzInvoiceFilter.text)]
        invoiceText = 2,
        [TzFieldJoker(530502, "$4", "Supplier Invoice#", TzInvoiceFilter.freeInvoiceNum)]
        supplierInvoiceNum = 3,
        [TzFieldJoker(530503, "$5", "Invoice#", TzInvoiceFilter.invoiceNum)]
        invoiceNum = 4,
        [TzFieldJoker(530504, "$6", "Payslip Code", TzInvoiceFilter.payslipCode)]
        payslipCode = 5,
        /// <summary>
        /// This member's filter field comes from TzInvoiceFrnFilter, while all the others use
        /// TzInvoiceFilter.
        /// </summary>
        [TzFieldJoker(530505, "$7", "Party Name", TzInvoiceFrnFilter.partyName)]
        partyName = 6,
        [TzFieldJoker(530307, "$8", "Remarks", TzInvoiceFilter.remarks)]
        remarks = 7
	}
}
