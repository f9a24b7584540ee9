/*
 * Adds a read-write client name to the DMS file settings contract.
 */
namespace TelbeNix {
    using System.Xml.Serialization;
    using RenvaVex;

    public interface IDMSClientFileSettings : IDMSFileSettings {
        string ClientName { get; set; }
    }
}
