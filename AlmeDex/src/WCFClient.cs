using System;
using System.ServiceModel;
using TelbeNix;

namespace AlmeDex
{
    /// <summary>
    /// Client of the utility service (BelraZo's ObbenixService), which serves IWCFService on a local
    /// named pipe and controls the server's service with its rights. A service that can't be
    /// reached answers false with the reason.
    /// </summary>
    internal class WCFClient : IDisposable
    {
        private const string Address = "net.pipe://localhost/ObbenixService";

        private readonly ChannelFactory<IWCFService> factory = new ChannelFactory<IWCFService>(new NetNamedPipeBinding(), new EndpointAddress(Address));

        public bool StartObbenixService(out string msg) => Call((IWCFService s, out string m) => s.StartObbenixService(out m), out msg);

        public bool StopObbenixService(out string msg) => Call((IWCFService s, out string m) => s.StopObbenixService(out m), out msg);

        public bool PauseObbenixService(out string msg) => Call((IWCFService s, out string m) => s.PauseObbenixService(out m), out msg);

        public bool RestartObbenixService(out string msg) => Call((IWCFService s, out string m) => s.RestartObbenixService(out m), out msg);

        private delegate bool Operation(IWCFService service, out string msg);

        private bool Call(Operation operation, out string msg)
        {
            try
            {
                return operation(factory.CreateChannel(), out msg);
            }
            catch (Exception ex) when (ex is CommunicationException || ex is TimeoutException || ex is InvalidOperationException || ex is NotSupportedException || ex is NotImplementedException)
            {
                msg = ex.Message;
                return false;
            }
        }

        public void Dispose()
        {
            factory.Abort();
        }
    }
}
