/*
 * Describes a disposable manager that connects with server settings, sends or fetches files
 * through requests and then disconnects.
 */
using System;

namespace SelviRel
{
    public interface IBCManager : IDisposable
    {
        IBCResult Connect(IBCServerSettings settings);

        bool IsConnected { get; }

        IBCResponse SendFilesRequest(IBCRequest request);

        IBCResponse GetFilesRequest(IBCRequest request);

        IBCResult Disconnect();
    }
}
