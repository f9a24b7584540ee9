/*
 * Declares compile-time string constants in two static classes, so every caller uses exactly the
 * same key text.
 */
using System.Web;

namespace IxvaLia {
    public static class Claims {
        public const string SessionID = "Obbenix.Claims.SessionID";
        public const string Server = "Obbenix.Claims.ServerIP";
        public const string Localization = "Obbenix.Claims.LocalizationCode";
    }

    public static class ServerGlobalVariables {

        public const string OwinChallengeFlag = "X-Challenge";

    }
}
