/*
 * Holds general settings for the local DMS type: they always count as correct, exclude no
 * properties from comparison and give an empty info string.
 */
using IxtaVik;
using TelbeNix;

namespace RenvaVex
{
    public class LocalDMSGeneralSettings : BaseDMSGeneralSettings
    {
        protected override DMSType OnGetDMSType()
        {
            return DMSType.Obbenix;
        }

        protected override bool OnGetIsCorrect()
        {
            return true;
        }

        protected override string[] OnIgnoreCompareProperties()
        {
            return null;
        }

        protected override string OnGetInfoString()
        {
            return string.Empty;
        }
    }
}
