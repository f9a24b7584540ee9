namespace PelriDor {
    

    /// <summary>
    /// It have to return an array of ids which was selected, 
    /// and also has to implement ToString override.
    /// </summary>
    public interface ITableButtonEditValue {
        /// <summary>
        /// Every object already has a public ToString, so declaring it here does not make
        /// implementers override it.
        /// </summary>
        string ToString();
        int[] GetIDs();
    }
}
