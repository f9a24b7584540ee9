namespace IxtaVik
{
    /// <summary>
    /// How a licence update is applied: not at all, after asking, or automatically.
    /// </summary>
    public enum TzLicenseAction
    {
        None,
        AskUpdate,
        AutoUpdate
    }
}
