namespace RenvaVex {

    /// <summary>
    /// FilesProxyConst
    /// </summary>
    public static class FilesProxyConst{
        
        /// <summary>
        /// IsNull
        /// </summary>
        public const string IsNull = "<IsNull>";

        /// <summary>
        /// IsIgnore
        /// </summary>
        public const string IsIgnore = "<Ignore>";
    }
}
