/*
 * Declares an abstract TzReportBase subclass whose protected constructor only calls the base.
 */
using IxtaVik;

namespace JalraRex
{
    internal abstract class TzGLReport : TzReportBase
    {
        protected TzGLReport()
            : base()
        {
        }
    }
}
