/*
 * Keeps caches for the whole process: cookie collections, and server connections. Entries are
 * keyed by server address, user name, password and, for connections, the authentication mode.
 * Address and user name are lower-cased before every store and lookup, so names that differ only
 * in case share one entry, while the password stays case-sensitive. Lookups screen out stale
 * entries: cookies count as missing if any one has expired, and a cached connection is discarded
 * if reading its organizations fails.
 */
using System;
using System.Linq;

namespace RenvaVex
{
    internal static class DWConnectionCache
    {
        /// <summary>
        /// These fields are static, so every caller in the process shares the entries, and an entry
        /// lasts until it is overwritten under the same keys.
        /// </summary>
        private static CacheDictionary<System.Net.CookieCollection> _cookiesCache = new CacheDictionary<System.Net.CookieCollection>();
        private static CacheDictionary<DocuWare.Platform.ServerClient.ServiceConnection> _connectionCache = new CacheDictionary<DocuWare.Platform.ServerClient.ServiceConnection>();

        public static void CacheCookies(string url, string user, string password, System.Net.CookieCollection cookies)
        {
            url = url.ToLower();
            user = user.ToLower();

            _cookiesCache.CacheValue(cookies, url, user, password);
        }

        public static System.Net.CookieCollection GetCookies(string url, string user, string password)
        {
            url = url.ToLower();
            user = user.ToLower();
            System.Net.CookieCollection cookies = _cookiesCache.GetValue(url, user, password);

            // A single expired cookie makes the whole collection come back as null. The entry
            // itself stays in the cache until CacheCookies overwrites it.
            if (cookies != null)
            {
                foreach (System.Net.Cookie cookie in cookies)
                {
                    if (cookie.Expired)
                    {
                        return null;
                    }
                }
            }

            return cookies;
        }

        public static void CacheConnection(string url, string user, string password, bool withWindowsAuthentication, DocuWare.Platform.ServerClient.ServiceConnection connection)
        {
            url = url.ToLower();
            user = user.ToLower();

            // The authentication flag is the last key, so a Windows-authenticated connection and a
            // plain one for the same credentials are held apart.
            _connectionCache.CacheValue(connection, url, user, password, withWindowsAuthentication);
        }

        public static DocuWare.Platform.ServerClient.ServiceConnection GetConnection(string url, string user, string password, bool withWindowsAuthentication)
        {
            url = url.ToLower();
            user = user.ToLower();
            return CheckConnection(_connectionCache.GetValue(url, user, password, withWindowsAuthentication));

        }

        /// <summary>
        /// Reading the first organization serves as a liveness check. If it throws, the connection
        /// is disconnected and null is returned, so the caller creates a new one. The finally
        /// clears the reference even when Disconnect throws, and that exception then propagates.
        /// </summary>
        private static DocuWare.Platform.ServerClient.ServiceConnection CheckConnection(DocuWare.Platform.ServerClient.ServiceConnection connection)
        {
            if (connection != null)
            {
                try
                {
                    var check = connection.Organizations.First();
                }
                catch
                {
                    try
                    {
                        if (connection != null)
                        {
                            connection.Disconnect();
                        }
                    }
                    finally
                    {
                        connection = null;
                    }
                }
            }
            return connection;
        }
    }
}
