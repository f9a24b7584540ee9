namespace JalraRex
{
    partial class TzDataManager
    {
        /// <summary>
        /// The steps of the input checks; the callers pass a step as the row count CheckInputValues
        /// expects: Init, the first step (saving or deleting one item), checks for exactly one row.
        /// </summary>
        internal enum TzCheckDataStep : short
        {
            Init = 1,
        }
    }
}
