/*
 * Holds one server connection's configuration as plain public fields, most of them filled with
 * defaults from TzTypesSettings when an instance is created. The two derived properties read these
 * fields at call time, so changing installationCode, serverInstallationCode or restCertThumbprint
 * changes their answers at once.
 */
using System.Collections.Generic;
using IxtaVik;

namespace AlmeDex
{
    class ServerSettings
    {
        public bool onlySSL;
        public bool checkCertRevocation;
        public bool hostRestApi;
        public bool hostWebApp;

        /// <summary>
        /// True only when both codes match. While serverInstallationCode is still empty it is
        /// false, unless installationCode is empty too.
        /// </summary>
        internal bool IsLocalServer => installationCode == serverInstallationCode;
        /// <summary>
        /// HTTPS follows only from a REST certificate thumbprint being set, not from onlySSL. A
        /// null or empty thumbprint gives false.
        /// </summary>
        internal bool useHttps => !string.IsNullOrEmpty(restCertThumbprint);

        public string serverInstance = string.Empty;
        public string instance = string.Empty;
        public List<string> IPList = new List<string>();
        public List<string> IP4List = new List<string>();
        public string ip = TzTypesSettings.ServerIP;
        public ushort port = TzTypesSettings.ServerPort;
        public string sqlInstance = TzTypesSettings.SqlInstance;
        public string sqlDatabase = TzTypesSettings.DBName;
        public TzDBSettings dbSettings = new TzDBSettings();
        public bool sqlSSPI = TzTypesSettings.useSSPI;
        public string sqlLogin = TzTypesSettings.saUser;
        public string sqlPassword = TzTypesSettings.saPassword;
        public bool allowRemoteConnections = true;
        public string sysLogin = TzTypesSettings.SysLogin;
        public string sysPassword = TzTypesSettings.SysPassword;
        public string serverInstallationCode = string.Empty;
        /// <summary>
        /// Defaults to this machine's native install code from the license manager, read once when
        /// the object is constructed.
        /// </summary>
        public string installationCode = TzLicenseManager.LicenseInstance.NativeInstallCode;
        public string serverVersion = string.Empty;
        public string dbVersion = string.Empty;
        public string archivePath = string.Empty;
        public string certThumbprint = string.Empty;
        public string sysCertThumbprint = string.Empty;
        public string restAddress = TzTypesSettings.RestAddress;
        public ushort restApiPort = TzTypesSettings.RestApiPort;
        public string restCertThumbprint = string.Empty;

        public ServerSettings()
        {
        }
    }
}
