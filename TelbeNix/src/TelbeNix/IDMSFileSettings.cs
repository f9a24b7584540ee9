/*
 * Extends DMS settings with a profile ID and with conversion to and from the generic file-proxy
 * settings form.
 */
using RenvaVex;
using System;
using System.Xml.Serialization;
using IxtaVik;

namespace TelbeNix {
    public interface IDMSFileSettings : IDMSSettingsBase {
        Guid ProfileID { get; set; }
        void FromProxyFileSettings(IFileProxySettings proxyFileSettings);
        IFileProxySettings ToProxyFileSettings();
        string GetFileName(string fileName);
        bool IsCorrect { get; }
    }
}
