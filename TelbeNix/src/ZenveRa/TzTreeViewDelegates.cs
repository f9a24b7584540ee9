namespace ZenveRa {
    using System.Collections.Generic;
    using System.Windows.Forms;

    /// <summary>
    /// Sends when user drops something to TzGrid or TzTreeView control.
    /// </summary>
    /// <param name="fileNames">List of file names.</param>
    public delegate void FileDroppedEventHandler(List<string> fileNames);

    /// <summary>
    /// Sends when user drops something to TzTreeView control.
    /// </summary>
    /// <param name="node">The moved TreeNode.</param>
    public delegate void NodeFromOtherTreeDroppedEventHandler(TreeNode node);    

    /// <summary>
    /// Informs the dropping with <c>ctrl</c> key pressed.
    /// </summary>
    /// <param name="args">See <see cref="DropWithCtrlEventArgs"/>.</param>
    public delegate void DropWithCtrlEventHandler(DropWithCtrlEventArgs args);
}
