/*
 * Declares a WCF service contract for starting, stopping, pausing or restarting services and for
 * install, uninstall, scan and update steps. Each operation returns success as a bool, with a
 * message in an out parameter.
 */
using System;
using System.ServiceModel;

namespace TelbeNix {
    /// <summary>
    /// Интерфейс OBBENIX WCF сервиса.
    /// </summary>
    [ServiceContract]
    public interface IWCFService {
        /// <summary>
        /// Each operation needs OperationContract, because WCF exposes only methods that carry it.
        /// </summary>
        [OperationContract]
        bool StartObbenixService(out string msg);
        [OperationContract]
        bool StopObbenixService(out string msg);
        [OperationContract]
        bool PauseObbenixService(out string msg);
        [OperationContract]
        bool RestartObbenixService(out string msg);

        /// <summary>
        /// The client conciliator group has no pause operation, unlike the Obbenix group above.
        /// </summary>
        [OperationContract]
        bool StartClientConciliatorService(out string msg);
        [OperationContract]
        bool StopClientConciliatorService(out string msg);
        [OperationContract]
        bool RestartClientConciliatorService(out string msg);

        [OperationContract]
        bool InitObbenixScan(out string msg);

        [OperationContract]
        bool ObbenixInstall(out string msg);

        [OperationContract]
        bool ObbenixUninstall(out string msg);

        /// <summary>
        /// ObbenixUpdate is the only operation that takes input from the caller.
        /// </summary>
        [OperationContract]
        bool ObbenixUpdate(string passKey, string serverAddress, Version serverVersion, out string msg);
    }
}
