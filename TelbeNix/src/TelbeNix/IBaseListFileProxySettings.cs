/*
 * Read-write settings for a list-based file proxy: list ID and name, field values, file name,
 * modification date.
 */
namespace TelbeNix {
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using RenvaVex;

    public interface IBaseListFileProxySettings : ISettings, IFileProxySettings {
        string ListID { get; set; }
        string ListName { get; set; }
        List<FieldValue> FieldValues { get; set; }
        string FileName { get; set; }
        DateTime ModifyDate { get; set; }
    }
}
