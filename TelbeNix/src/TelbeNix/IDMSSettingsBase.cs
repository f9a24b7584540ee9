/*
 * Root DMS settings contract: a read-write name and a GUID identifier.
 */
namespace TelbeNix {
    using System;
    using System.Xml.Serialization;
    using RenvaVex;

    public interface IDMSSettingsBase : ISettings {
        string Name { get; set; }
        Guid ID { get; set; }
    }
}
