/*
 * Holds process-wide settings for the REST host in static properties, starting from
 * TzTypesSettings defaults and then changed by command-line arguments and pipe messages. Paths for
 * the web app zip, the WebApp root, the Settings folder and the seed files are derived on each
 * read, from AppPath or the app data directory. ServerInstance reads and writes TzTypesSettings
 * directly, so both classes see the same value.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using IxtaVik;

namespace IxvaLia
{
    static class GlobalSettings
    {
        static GlobalSettings()
        {
            _port = TzTypesSettings.RestApiPort;
            _useClientSSL = true;

            Address = TzTypesSettings.RestAddress;
            ServerIP = TzTypesSettings.ServerIP;
            ServerPort = TzTypesSettings.ServerPort;
            Port = TzTypesSettings.RestApiPort;

            HTTPS = true;
            HostWebApp = false;


            // The pipe name ends with this process's ID, e.g. ID 4120 gives a name ending in
            // "4120".
            PIPE = string.Concat("ObbenixPipe", Process.GetCurrentProcess().Id);


            UseSSL = false;
        }

        public static string PIPE { get; set; }
        public static string AppPath { get; set; }
        public static string CertThumbprint { get; set; }
        public static bool HTTPS { get; set; }
        public static bool UseSSL { get; set; }

        public static bool HostWebApp { get; set; }

        public static string ServerIP { get; set; }
        public static int ServerPort { get; set; }
        public static string Address { get; set; }


        public static int TokenExpirationMilliSeconds
        {
            // 1000 × 3600 × 24 = 86,400,000 ms, which is 24 hours.
            get { return (1000 * 3600 * 24); }
        }

        public static string ServerInstance
        {
            get { return TzTypesSettings.ServerInstance; }
            set { TzTypesSettings.ServerInstance = value; }
        }

        static int _port;
        public static int Port
        {
            get
            {
                return _port;
            }
            set
            {
                // Values outside 1 to 65535 are replaced by the default REST port, e.g. 0 or
                // 70000.
                _port = (value <= 0 || value > ushort.MaxValue) ? TzTypesSettings.RestApiPort : value;
            }
        }

        static bool _useClientSSL;

        public static string ServerAddress
        {
            get
            {
                return $"{ServerIP}:{ServerPort}";
            }

        }

        public static string WebAppRoot
        {
            get
            {
                return Path.Combine(TzTypesSettings.GetAppDataDirectory(), "WebApp");
            }
        }
        /// <summary>
        /// Zip file that contains the WebApp content HTML, CSS, JS
        /// In App folder
        /// </summary>
        public static string WebAppZip
        {
            get
            {
                return Path.Combine(AppPath, "obbenix.web.app.zip");
            }
        }

        public static string SettingsFolder
        {
            get
            {
                return Path.Combine(WebAppRoot, "Settings");
            }
        }
        public static string ContactFile
        {
            get
            {
                return Path.Combine(SettingsFolder, "Contact.json");
            }
        }
        public static string LogoFilePath
        {
            get
            {
                return Path.Combine(SettingsFolder, LogoFileName);
            }
        }
        public static string LogoFileName
        {
            get
            {
                return "companyLogoBig.png";
            }
        }

        public static string IxvaLiaDocPath
        {
            get
            {
                return Path.Combine(AppPath, "IxvaLiaDoc.xml");
            }
        }

        /// <summary>
        /// True only when "&lt;userName&gt;.pfx" exists in the Certificates folder under app data.
        /// Any exception turns this check off for the rest of the process.
        /// </summary>
        public static bool UseClientSSL(string userName)
        {
            try
            {
                if (!_useClientSSL)
                    return false;

                var d = Path.Combine(TzTypesSettings.GetAppDataDirectory(), "Certificates");

                if (!Directory.Exists(d))
                    return false;

                var files = Directory.GetFiles(d, $"{userName}.pfx", SearchOption.TopDirectoryOnly);

                return (files.Length > 0);
            }
            catch (Exception e)
            {
                _useClientSSL = false;
                Logger.LogException("GlobalSettings.UseClientSSL", e);


                return false;
            }
        }
    }
}
