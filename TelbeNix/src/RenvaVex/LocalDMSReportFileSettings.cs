/*
 * A report file in local DMS storage, identified by client only.
 */
using TelbeNix;

namespace RenvaVex
{
    public class LocalDMSReportFileSettings : LocalDMSClientFileSettings, IDMSReportFileSettings
    {
    }
}
