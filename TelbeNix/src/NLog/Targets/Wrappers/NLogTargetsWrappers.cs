namespace NLog.Targets.Wrappers {
    /// <summary>
    /// Action to take if the message is larger than the <see cref="BufferingTargetWrapper.BufferSize"/>.
    /// </summary>
    public enum AsyncTargetWrapperOverflowAction {
        /// <summary>
        /// Grow the queue.
        /// </summary>
        Grow,

        /// <summary>
        /// Discard the oldest element and enqueue the new element.
        /// </summary>
        Discard,

        /// <summary>
        /// Block until there's more room in the queue
        /// </summary>
        Block
    }

    public enum LogOnProviderType
    {
        Default
    }

    /// <summary>
    /// Implicit values 0 to 3 follow the Windows impersonation level order, so reordering the
    /// members changes them.
    /// </summary>
    public enum SecurityImpersonationLevel
    {
        Anonymous,
        Identification,
        Impersonation,
        Delegation
    }

    /// <summary>
    /// Explicit values follow the Windows LogonUser logon-type numbers, so do not renumber them.
    /// </summary>
    public enum SecurityLogOnType
    {
        Interactive = 2,
        Network = 3,
        Batch = 4,
        Service = 5,
        NetworkClearText = 8,
        NewCredentials = 9
    }
}
