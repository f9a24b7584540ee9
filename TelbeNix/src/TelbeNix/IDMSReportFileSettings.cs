namespace TelbeNix
{
    /// <summary>
    /// Report variant of the client file settings; a report is found by client name and the
    /// provider's own location data.
    /// </summary>
    public interface IDMSReportFileSettings : IDMSClientFileSettings
    {
    }
}
