namespace JalraRex
{
    /// <summary>Localization string IDs (STR_n is string n) of the texts the server writes itself.</summary>
    internal static class STR
    {
        /// <summary>"Anonymized": the text an anonymized export puts in place of names.</summary>
        internal const int STR_160171 = 160171;
    }
}
