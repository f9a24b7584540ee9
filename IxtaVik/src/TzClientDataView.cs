/*
 * Lists the columns of a client data view as enum members, each tagged with attributes. TzItem
 * ties each member to a member of TzClientFilter or TzClientFrnFilter. TzSelectField gives a flag
 * and, for most members, a position number. TzOrderField and the two criteria attributes mark
 * which members can be ordered by or used as filter criteria.
 */
namespace IxtaVik
{
	/// <summary>
	/// Members get implicit values from declaration order (clientID is 0, code is 1), which differ
	/// from the TzSelectField position numbers, so inserting or reordering members shifts those
	/// values.
	/// </summary>
	public enum TzClientDataView
	{
		/// <summary>
		/// clientID is the only member whose TzSelectField gives no position, and it has neither
		/// TzOrderField nor a criteria attribute.
		/// </summary>
		[TzItem(TzClientFilter.clientID)]
		[TzSelectField(true)]
		clientID,

		[TzSelectField(true, 0)]
		[TzTextCriteria(TzFilterDependentType.Client)]
		[TzItem(TzClientFilter.code)]
		[TzOrderField]
		code,

		[TzSelectField(true, 1)]
		[TzTextCriteria(TzFilterDependentType.Client)]
		[TzItem(TzClientFilter.name)]
		[TzOrderField]
		name,

		/// <summary>
		/// currencyCode maps into TzClientFrnFilter rather than TzClientFilter, as do countryCode,
		/// languageCode, userName and locXMLBackupState.
		/// </summary>
		[TzItem(TzClientFrnFilter.currencyCode)]
		[TzSelectField(true, 2)]
		[TzTextCriteria(TzFilterDependentType.Client)]
		[TzOrderField]
		currencyCode,

		[TzItem(TzClientFrnFilter.countryCode)]
		[TzSelectField(true, 3)]
		[TzTextCriteria(TzFilterDependentType.Client)]
		[TzOrderField]
		countryCode,

		[TzTextCriteria(TzFilterDependentType.Client)]
		[TzSelectField(true, 4)]
		[TzItem(TzClientFilter.zip)]
		[TzOrderField]
		zip,

		[TzSelectField(true, 5)]
		[TzTextCriteria(TzFilterDependentType.Client)]
		[TzItem(TzClientFilter.city)]
		[TzOrderField]
		city,

		[TzTextCriteria(TzFilterDependentType.Client)]
		[TzItem(TzClientFilter.vatNumber)]
		[TzOrderField]
		[TzSelectField(true, 6)]
		vatNumber,

		/// <summary>
		/// vatRequired takes TzCriteriaField instead of TzTextCriteria, as do the other VAT flags,
		/// backupTS, lastTimestamp and isTemplate.
		/// </summary>
		[TzCriteriaField(TzFilterDependentType.Client)]
		[TzItem(TzClientFilter.vatRequired)]
		[TzOrderField]
		[TzSelectField(true, 7)]
		vatRequired,

		[TzCriteriaField(TzFilterDependentType.Client)]
		[TzItem(TzClientFilter.vatSimplefied)]
		[TzOrderField]
		[TzSelectField(true, 8)]
		vatSimplefied,

		[TzCriteriaField(TzFilterDependentType.Client)]
		[TzItem(TzClientFilter.vatAgreed)]
		[TzOrderField]
		[TzSelectField(true, 9)]
		vatAgreed,

		[TzCriteriaField(TzFilterDependentType.Client)]
		[TzItem(TzClientFilter.vatPaymentBased)]
		[TzOrderField]
		[TzSelectField(true, 10)]
		vatPaymentBased,

		/// <summary>
		/// Positions jump from 10 to 12 here because 11 belongs to locXMLBackupState, which is
		/// declared further down.
		/// </summary>
		[TzCriteriaField(TzFilterDependentType.Client)]
		[TzItem(TzClientFilter.backupTS)]
		[TzSelectField(true, 12)]
		[TzOrderField]
		backupTS,

		[TzCriteriaField(TzFilterDependentType.Client)]
		[TzItem(TzClientFilter.lastTimestamp)]
		[TzSelectField(true, 13)]
		[TzOrderField]
		lastTimestamp,

		[TzTextCriteria(TzFilterDependentType.Client)]
		[TzItem(TzClientFrnFilter.languageCode)]
		[TzSelectField(true, 14)]
		[TzOrderField]
		languageCode,

		[TzTextCriteria(TzFilterDependentType.Client)]
		[TzItem(TzClientFilter.street)]
		[TzOrderField]
		[TzSelectField(true, 15)]
		street,

		[TzTextCriteria(TzFilterDependentType.Client)]
		[TzItem(TzClientFilter.telephone)]
		[TzOrderField]
		[TzSelectField(true, 16)]
		telephone,

		[TzTextCriteria(TzFilterDependentType.Client)]
		[TzItem(TzClientFilter.person)]
		[TzOrderField]
		[TzSelectField(true, 17)]
		person,

		[TzTextCriteria(TzFilterDependentType.Client)]
		[TzItem(TzClientFilter.remarks)]
		[TzOrderField]
		[TzSelectField(true, 18)]
		remarks,

		[TzCriteriaField(TzFilterDependentType.Client)]
		[TzItem(TzClientFilter.isTemplate)]
		[TzSelectField(true, 19)]
		[TzOrderField]
		isTemplate,

		/// <summary>
		/// modifyDate takes TzTextCriteria, unlike backupTS and lastTimestamp, which take
		/// TzCriteriaField.
		/// </summary>
		[TzTextCriteria(TzFilterDependentType.Client)]
		[TzItem(TzClientFilter.modifyDate)]
		[TzOrderField]
		[TzSelectField(true, 20)]
		modifyDate,

		[TzTextCriteria(TzFilterDependentType.Client)]
		[TzItem(TzClientFrnFilter.userName)]
		[TzOrderField]
		[TzSelectField(true,21)]
		userName,

		/// <summary>
		/// locXMLBackupState has no criteria attribute, so it is marked for select and order but
		/// not as a criterion.
		/// </summary>
		[TzItem(TzClientFrnFilter.locXMLBackupState)]
		[TzSelectField(true, 11)]
		[TzOrderField]
		locXMLBackupState,

		/// <summary>
		/// buildNumber and creationDate are the only members whose TzSelectField flag is false, and
		/// they take the last positions, 22 and 23.
		/// </summary>
		[TzItem(TzClientFilter.buildNumber)]
		[TzSelectField(false,22)]
		[TzOrderField]
		buildNumber,

		[TzOrderField]
		[TzItem(TzClientFilter.creationDate)]
		[TzSelectField(false,23)]
		creationDate
	}
}
