/*
 * Declares general DMS provider settings with a comparison method, plus enums for provider kind
 * and storage category.
 */
namespace TelbeNix {
    using System.Xml.Serialization;
    using RenvaVex;

    public interface IDMSGeneralSettings : IDMSSettingsBase {
        DMSType DMSSProviderType { get; }
        bool IsCorrect { get; }
        bool AreSame(IDMSGeneralSettings comapreSettings);
        string InfoString { get; }
    }

    /// <summary>
    /// Each non-None member is a separate bit (1, 2, 4, 8), and None is zero.
    /// </summary>
    public enum DMSType {
        None = 0, 
        Obbenix = 0x00000001,
        SharePoint = 0x00000002,
        DocuWare = 0x00000004,
        Kendox = 0x00000008
    }

    public enum DMSStorageType {
        None = 0,
        Transaction = 1,
        Receivables = 2,
        Payables = 3,
        Report = 4,
        Profile = 5
    }
}
