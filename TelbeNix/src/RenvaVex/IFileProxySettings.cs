/*
 * Extends ISettings with AreSameID, comparing against another file-proxy settings object.
 */
namespace RenvaVex {
    public interface IFileProxySettings : ISettings {
        bool AreSameID(IFileProxySettings fileSettings);
    }
}
