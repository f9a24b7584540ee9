namespace IxtaVik {
    /// <summary>
    /// Arguments of TzNeedSaveImageEventHandler (nothing raises it yet, so it carries nothing).
    /// </summary>
    public class TzNeedSaveImageEventArgs : System.EventArgs {
    }
}
