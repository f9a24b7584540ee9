using System.ComponentModel;
using System.Windows.Forms;

namespace TelbeNix
{
    public static class ControlHelper
    {
        /// <summary>
        /// True while the control or one of its parents is edited in a designer (DesignMode alone
        /// is false for nested controls and in constructors).
        /// </summary>
        public static bool IsRealDesignerMode(this Control control)
        {
            if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
                return true;
            for (Control c = control; c != null; c = c.Parent)
                if (c.Site != null && c.Site.DesignMode)
                    return true;
            return false;
        }
    }
}
