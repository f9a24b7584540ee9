namespace IxtaVik {

    /// <summary>
    /// Localization texts equal the member names, so the displayed name matches the code name.
    /// </summary>
    public enum TzDWControl {
        /// <summary>
        /// IDDocumentBarcode
        /// </summary>
        [TzLocalization(107437, "barCode")]
        barCode,

        /// <summary>
        /// IDDocumentNumberA
        /// </summary>
        [TzLocalization(107418, "invoiceNum")]
        invoiceNum,

        /// <summary>
        /// IDDocumentNumberB
        /// </summary>
        [TzLocalization(107408, "freeInvoiceNum")]
        freeInvoiceNum
    }
}
