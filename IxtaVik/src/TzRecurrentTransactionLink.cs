/*
 * Declares two enums whose attribute-tagged members describe the RecurrentTransactionLink view:
 * one covers its own columns, joined to transactions and recurrent transactions, and the other
 * covers fields read from the linked transaction through transactionFID.
 */
namespace IxtaVik
{
    //! Custom types definition for Recurrent transaction data structures

    #region --- Filter CLASSES ---  

    //! Filter for database table view RecurrentTransactionLink
    [TzSetupTable(TzTable.RecurrentTransactionLink)]
    public enum TzRecurrentTransactionLinkFilter
    {
        [TzField("recurrentTransactionLinkID", TzFieldType.Guid), TzDescription("Recurrent transaction unique identifier", TzRequieredState.requiered)]
        recurrentTransactionLinkID = 0,
        [TzField("transactionFID", TzFieldType.Guid), TzJoin(TzTransactionFilter.transactionID, TzRemoveConstraint.Auto), TzDescription("Link to generated transaction", TzRequieredState.optional)]
        transactionFID = 1,
        [TzField("recurrentTransactionFID", TzFieldType.Guid), TzJoin(TzRecurrentTransactionFilter.recurrentTransactionID, TzRemoveConstraint.Auto), TzDescription("Link to recurrent transaction", TzRequieredState.optional)]
        recurrentTransactionFID = 2,
        /// <summary>
        /// These carry no attributes and continue the numbering, so RecurrentGuid is 3 and
        /// TransactionID is 4.
        /// </summary>
        RecurrentGuid,
        TransactionID,
        /// <summary>
        /// This alias shares value 2 with recurrentTransactionFID, so both names select the same
        /// column.
        /// </summary>
        RecurrentTransactionFID = recurrentTransactionFID
    }

    /// <summary>
    /// Foreign object returning fields from another view
    /// </summary>
    [TzSetupTable(TzTable.RecurrentTransactionLink, true)]
    public enum TzRecurrentTransactionLinkFrnFilter
    {
        /// <summary>
        /// clientFID is resolved through the transaction view's foreign filter, while the other
        /// references use its plain filter.
        /// </summary>
        [TzReference("clientFID", TzRecurrentTransactionLinkFilter.transactionFID, TzTransactionFrnFilter.clientFID)]
        clientFID = 0,
        [TzReference("fiscalYearFID", TzRecurrentTransactionLinkFilter.transactionFID, TzTransactionFilter.fiscalYearFID)]
        fiscalYearFID = 1,
        /// <summary>
        /// This alias equals fiscalYearFID, value 1, just as ClientFID equals 0.
        /// </summary>
        FiscalYear = fiscalYearFID,
        [TzReference("docDate", TzRecurrentTransactionLinkFilter.transactionFID, TzTransactionFilter.docDate)]
        docDate = 2,
        ClientFID = clientFID
    }

    #endregion
}
