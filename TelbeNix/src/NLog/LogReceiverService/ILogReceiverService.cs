/*
 * Declares an asynchronous client contract for sending log events, and the namespace constant its
 * web service uses.
 */
namespace NLog.LogReceiverService {
    using System;

    public interface ILogReceiverClient {
        /// <summary>
        /// Pair each call with EndProcessLogMessages on its result.
        /// </summary>
        IAsyncResult BeginProcessLogMessages(NLogEvents events, AsyncCallback callback, object asyncState);
        void EndProcessLogMessages(IAsyncResult result);
    }

    internal static class LogReceiverServiceConfig {
        internal const string WebServiceNamespace = "http://nlog-project.org/ws/";
    }
}
