/*
 * Groups strings that describe a login and its installation with a system-login flag, a Guid
 * identifier and an integer compatibility result.
 */
using System;

namespace TelneZa.Models
{
    class LoginInfo
    {
        public string productVersion { get; set; }
        public string installationCode { get; set; }                
        public string login { get; set; }
        public bool isSysLogin { get; set; }
        public string passkey { get; set; }
        public Guid ID { get; set; }
        public string instance { get; set; }
        public int compatibleResult { get; set; }
    }
}
