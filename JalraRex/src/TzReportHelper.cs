using System;
using System.Collections.Generic;
using System.Linq;
using IxtaVik;

namespace JalraRex
{
    /// <summary>
    /// The report types and report groups the rights of the session's user group (SAR) leave out of
    /// the report lists.
    /// </summary>
    internal static class TzReportHelper
    {
        /// <summary>The report types the user group may not read.</summary>
        internal static IEnumerable<TzReportType> GetNotAllowedTypes(TzNetClient TZ_CI)
        {
            return TZ_CI.SAR.ReportItems.Where(info => !info.Access(TzAccessMethod.Select)).Select(info => info.report).ToList();
        }

        /// <summary>The report groups of which the user group may read no report type.</summary>
        internal static IEnumerable<TzReportGroup> GetNotAllowedGroups(TzNetClient TZ_CI)
        {
            return TZ_CI.SAR.ReportItems
                .GroupBy(info => TzReportUtils.GetReportGroup(info.report))
                .Where(g => g.Key != TzReportGroup.All && g.All(info => !info.Access(TzAccessMethod.Select)))
                .Select(g => g.Key).ToList();
        }
    }
}
