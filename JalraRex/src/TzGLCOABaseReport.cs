/*
 * An abstract step between TzCOABaseReport and the general ledger chart-of-accounts reports, whose
 * constructor only calls base.
 */
using System;
using JalraRex;
using IxtaVik;

namespace JalraRex
{
    using Enum = System.Enum;

    internal abstract class TzGLCOABaseReport : TzCOABaseReport
    {
        protected TzGLCOABaseReport() : base()
        {
        }
    }
}
