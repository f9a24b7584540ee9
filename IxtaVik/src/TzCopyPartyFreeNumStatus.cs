/*
 * Byte-sized status codes, where three errors carry localized messages.
 */
namespace IxtaVik
{
	public enum TzCopyPartyFreeNumStatus : byte
	{
		OK = 0,
		[TzLocalizationAttribute(534770, "Invalid free#")]
		INVALID_PARTY_FREE_NUM = 1,
		[TzLocalizationAttribute(534771, "Free# is not unique")]
		FREE_NUM_NOT_UNIQUE = 2,
		[TzLocalizationAttribute(534772, "Party# already exists")]
		NUM_ALREADY_EXISTS = 4,
		/// <summary>
		/// Numbering continues after 4, giving these 5, 6 and 7.
		/// </summary>
		ErrorConvertNumber,
		ErrorDuplicatePartyNumber,
		ErrorPartyNumberExists,
		/// <summary>
		/// Alias of OK, so both names are 0.
		/// </summary>
		NoError = OK
	}
}
