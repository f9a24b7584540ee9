/*
 * Adds a person role and an invoice number to client-scoped DMS file settings.
 */
namespace TelbeNix {
    using System.Xml.Serialization;
    using RenvaVex;
    using IxtaVik;

    public interface IDMSInvoiceFileSettings : IDMSClientFileSettings {
        TzPersonRole PersonRole { get; set; }
        int InvoiceNum { get; set; }
    }
}
