/*
 * Local file proxy settings used for files on the server, with no members of their own.
 */
namespace RenvaVex
{
    public class ServerFilesProxySettings : LocalFilesProxySettings
    {
        public ServerFilesProxySettings()
            : base()
        {
        }
    }
}
