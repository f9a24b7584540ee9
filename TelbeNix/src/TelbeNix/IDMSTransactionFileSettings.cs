/*
 * Adds a fiscal year name and a document number to client DMS file settings.
 */
namespace TelbeNix {
    using RenvaVex;
    

    public interface IDMSTransactionFileSettings : IDMSClientFileSettings {
        string FiscalYearName { get; set; }
        int DocNum { get; set; }
    }
}
