/*
 * Holds login credentials, localization settings and installation details, and tags the class with
 * Map under its own class name.
 */
using TelneZa.Mapper;

namespace TelneZa.Models
{
    [Map(nameof(GlobalLogin))]
    class GlobalLogin
    {
        public string login { get; set; }
        public string password { get; set; }
        public string passkey { get; set; }
        /// <summary>
        /// Map pairs this property with the name isAutoClient rather than useDefaults.
        /// </summary>
        [Map("isAutoClient")]
        public bool useDefaults { get; set; }
        public string locLanguage { get; set; }
        public string locVersion { get; set; }
        public string installationCode { get; set; }                
        public bool isDropUser { get; set; }
        public string instance { get; set; }
    }
}
