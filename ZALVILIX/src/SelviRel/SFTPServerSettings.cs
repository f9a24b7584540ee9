/*
 * Connection settings for SFTPServerManager: host, port, credentials, and the subfolder for each
 * document type that GetFolder turns into a server path. UseKeyFile defaults to true.
 */
namespace SelviRel
{
    public class SFTPServerSettings: IBCServerSettings
    {
        private string _keyContent;
        public string ServerUrl { get; set; }
        public int Port { get; set; }
        public string Pain001SubFolder { get; set; }
        public string Pain008SubFolder { get; set; }
        public string Pain002SubFolder { get; set; }
        public string Camt053SubFolder { get; set; }
        public string Camt054SubFolder { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool UseKeyFile { get; set; }
        public string KeyPassword { get; set; }
        public string KeyContent
        {
            // Hides the key whenever UseKeyFile is false but keeps the stored value, which
            // reappears once the flag is set again.
            get => UseKeyFile ? _keyContent : null;
            set
            {
                _keyContent = value;
            }
        }

        public SFTPServerSettings()
        {
            UseKeyFile = true;
        }
        
        public IBCManager CreateManager()
        {
            return new SFTPServerManager();
        }
    }
}
