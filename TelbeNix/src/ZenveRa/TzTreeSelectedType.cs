namespace ZenveRa {
    #region enums

    /// <summary>
    /// Describes how the current node is checked or unchecked.
    /// </summary>
    /// <seealso cref="ITzSelectedInTree"/>
    public enum TzTreeSelectedType {
        /// <summary>
        ///  Indicates node is not checked or unchecked at all.
        /// </summary>
        None,

        /// <summary>
        ///  Indicates when the current node or one of parents checked or unchecked.
        /// </summary>
        Up,

        /// <summary>
        ///  Indicates when the current node or one of subnodes checked or unchecked.
        /// </summary>
        In,

        /// <summary>
        ///  Indicates when the current node or one of subnodes checked or unchecked.
        /// </summary>
        Down
    }
    #endregion
}
