namespace NLog.Internal {
    /// <summary>
    /// Enumeration of supported operating systems. Note that in most cases
    /// what you're interested in is whether it's Unix or Windows.
    /// </summary>
    internal enum RuntimeOS {
        /// <summary>
        /// Any operating system.
        /// </summary>
        Any,

        /// <summary>
        /// Unix/Linux/BSD etc (including Mac OSX).
        /// </summary>
        Unix,

        /// <summary>
        /// Windows CE.
        /// </summary>
        WindowsCE,

        /// <summary>
        /// Desktop versions of Windows (95,98,ME).
        /// </summary>
        Windows,

        /// <summary>
        /// Windows NT, 2000, 2003 and future versions based on NT technology.
        /// </summary>
        WindowsNT,

        /// <summary>
        /// Unknown operating system.
        /// </summary>
        Unknown
    }
}
