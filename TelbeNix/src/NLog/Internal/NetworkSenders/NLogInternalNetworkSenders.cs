namespace NLog.Internal.NetworkSenders {
    using System.Net.Sockets;

    /// <summary>
    /// Creates instances of network senders.
    /// </summary>
    internal interface INetworkSenderFactory {
        /// <summary>
        /// Creates the network sender for the specified url.
        /// </summary>
        /// <param name="url">The network url.</param>
        /// <returns>The network sender.</returns>
        NetworkSender Create(string url);
    }

    /// <summary>
    /// Interface for mocking socket calls.
    /// </summary>
    internal interface ISocket {
        /// <summary>
        /// These follow the Socket async pattern. A false return means the operation finished
        /// synchronously, and the Completed event of args will not be raised.
        /// </summary>
        bool ConnectAsync(SocketAsyncEventArgs args);

        void Close();

        bool SendAsync(SocketAsyncEventArgs args);

        bool SendToAsync(SocketAsyncEventArgs args);
    }
}
