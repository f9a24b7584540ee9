/*
 * Orders template settings so that defaults come before all others. Defaults are sorted by
 * SystemIndex and then by Name; the rest are sorted by Name.
 */
using System.Collections;

namespace TelbeNix
{
    public class TzTemplateSettingsComparer : IComparer
    {
        public int Compare(object _x, object _y)
        {
            // Both arguments must be TzTemplateSettings; a null argument fails when IsDefault is
            // read.
            TzTemplateSettings x = (TzTemplateSettings)_x;
            TzTemplateSettings y = (TzTemplateSettings)_y;

            if (!x.IsDefault && !y.IsDefault)
            {
                return (string.Compare(x.Name, y.Name));
            }
            else if (x.IsDefault && !y.IsDefault)
            {
                return (-1);
            }
            else if (!x.IsDefault && y.IsDefault)
            {
                return (+1);
            }
            else
            {
                // Example: defaults with indexes 2 and 1 sort as 1, 2; equal indexes fall back to
                // Name.
                int xi = x.SystemIndex;
                int yi = y.SystemIndex;

                if (xi == yi)
                {
                    return (string.Compare(x.Name, y.Name));
                }
                else
                {
                    return (xi.CompareTo(yi));
                }
            }
        }
    }
}
