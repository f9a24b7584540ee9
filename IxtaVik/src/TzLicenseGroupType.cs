/*
 * Enumerates license groups and tags every member with a TzLicenseGroup attribute that repeats
 * that member; the first seven pass true and the last five pass a four-digit string.
 */
namespace IxtaVik
{
    /// <summary>
    /// Values follow declaration order from 0, so inserting a member shifts every later value.
    /// </summary>
    public enum TzLicenseGroupType
    {
        [TzLicenseGroup(true, TzLicenseGroupType.NONE)]
        NONE, 
        [TzLicenseGroup(true, TzLicenseGroupType.Misc)]
        Misc,
        [TzLicenseGroup(true, TzLicenseGroupType.MasterData)]
        MasterData, 
        [TzLicenseGroup(true, TzLicenseGroupType.COA)]
        COA,
        [TzLicenseGroup(true, TzLicenseGroupType.Client)]
        Client,
        [TzLicenseGroup(true, TzLicenseGroupType.PartyAddress)]
        PartyAddress,
        [TzLicenseGroup(true, TzLicenseGroupType.GenerealLedger)]
        GenerealLedger,
        /// <summary>
        /// A string argument here selects a different attribute constructor than the true used
        /// above.
        /// </summary>
        [TzLicenseGroup("3000", TzLicenseGroupType.Receivables)]
        Receivables,
        [TzLicenseGroup("2000", TzLicenseGroupType.Payables)]
        Payables,
        [TzLicenseGroup("1010", TzLicenseGroupType.Budgeting)]
        Budgeting,
        [TzLicenseGroup("1060", TzLicenseGroupType.ReportingSystem)]
        ReportingSystem,
        [TzLicenseGroup("1070", TzLicenseGroupType.Consolidation)]
        Consolidation
    }
}
