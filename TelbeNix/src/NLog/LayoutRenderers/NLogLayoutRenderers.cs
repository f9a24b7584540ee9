namespace NLog.LayoutRenderers {
    /// <summary>
    /// Garbage collector information property.
    /// </summary>
    public enum GarbageCollectorProperty {
        /// <summary>
        /// GC Total Memory.
        /// </summary>
        TotalMemory,

        /// <summary>
        /// GC Total Memory (forced full collection).
        /// </summary>
        TotalMemoryForceCollection,

        /// <summary>
        /// Number of Gen 0 GCs.
        /// </summary>
        CollectionCount0,

        /// <summary>
        /// Number of Gen 1 GCs.
        /// </summary>
        CollectionCount1,

        /// <summary>
        /// Number of Gen 2 GCs.
        /// </summary>
        CollectionCount2,

        /// <summary>
        /// Maximum GC Generation Index.
        /// </summary>
        MaxGeneration,
    }

    /// <summary>
    /// Stack trace rendering format.
    /// </summary>
    public enum StackTraceFormat {
        /// <summary>
        /// Raw format (multiline - as returned by StackTrace.ToString()).
        /// </summary>
        Raw,

        /// <summary>
        /// Flat format (class and method names displayed in a single line).
        /// </summary>
        Flat,

        /// <summary>
        /// Detailed flat format (method signatures displayed in a single line).
        /// </summary>
        DetailedFlat
    }
}
