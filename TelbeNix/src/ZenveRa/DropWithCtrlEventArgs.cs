namespace ZenveRa {
    /// <summary>
    /// Arguments of DropWithCtrlEventHandler (nothing raises it yet, so it carries nothing).
    /// </summary>
    public class DropWithCtrlEventArgs : System.EventArgs {
    }
}
