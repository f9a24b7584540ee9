/*
 * Turns period names into PeriodType values through their Description attributes, and splits time
 * backwards from a date into consecutive year, quarter, month or day periods, stopping at the
 * start of the first fiscal year. GetPeriods expects fiscalYears ordered oldest first, and it
 * returns at most periodsCount periods, oldest first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorteNix.Models;
using System.ComponentModel;

namespace IxvaLia.TelneZa.Helpers
{
    public static class DatesHelper
    {
        public enum PeriodType
        {
            [Description("none")]
            none = 0,
            [Description("year")]
            Year = 1,
            [Description("quarter")]
            Quarter = 2,
            [Description("month")]
            Month = 3,
            [Description("day")]
            Day = 4,
        }

        /// <summary>
        /// Matching is exact and case-sensitive on the Description text; an unknown name yields
        /// none, the enum's default value.
        /// </summary>
        public static PeriodType GetPeriodByName(string name)
        {
            return Enum.GetValues(typeof(PeriodType)).Cast<PeriodType>().SingleOrDefault(p => ((DescriptionAttribute)typeof(PeriodType).GetField(p.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false)[0]).Description == name);
        }

        public static List<Period> GetPeriods(PeriodType type, DateTime date, IList<FiscalYear> fiscalYears, int periodsCount)
        {
            var result = new List<Period>();
            var fiscalYear = fiscalYears.SingleOrDefault(f => f.dateFrom <= date && f.dateUntil >= date);
            if(fiscalYear == null)
            {
                // A date outside every year is moved to the end of the last year; an empty list
                // throws here, because the index is -1.
                fiscalYear = fiscalYears[fiscalYears.Count - 1];
                date = fiscalYear.dateUntil;
            }
            // The inner loop is bounded by the first year's start and not by year i, so one outer
            // pass walks all the way back and later passes add nothing.
            for (var i = fiscalYears.IndexOf(fiscalYear); i >= 0 && result.Count < periodsCount; i--)
            {
                var period = new Period
                {
                    dateUntil = date
                };
                while (date >= fiscalYears[0].dateFrom && result.Count < periodsCount)
                {
                    // prev and date get the same value. Each step goes back one day for Day and
                    // one month otherwise, so type none only steps months and returns an empty
                    // list.
                    var prev = type == PeriodType.Day ? date.AddDays(-1) : date.AddMonths(-1);
                    date = type == PeriodType.Day ? date.AddDays(-1) : date.AddMonths(-1);
                    switch (type)
                    {
                        case PeriodType.Year:
                            // From 2023-05-15, the step that reaches 2023-01-15 closes a 2023
                            // period from 2023-01-01 to 2023-05-15, and the next period ends
                            // 2022-12-31. When a step passes the first year's start, that start
                            // supplies both the start date and the number.
                            if (date.Month == 1 || date <= fiscalYears[0].dateFrom)
                            {
                                period.dateFrom = date <= fiscalYears[0].dateFrom ? fiscalYears[0].dateFrom : new DateTime(prev.Year, 1, 1);
                                period.number = date <= fiscalYears[0].dateFrom ? fiscalYears[0].dateFrom.Year : prev.Year;
                                result.Insert(0, period);
                                period = new Period
                                {
                                    dateUntil = new DateTime(date.Year - 1, 12, 31)
                                };
                            }
                            break;
                        case PeriodType.Quarter:
                            if (date.Month % 3 == 0)
                            {
                                period.dateFrom = new DateTime(prev.Year, prev.Month, 1).AddMonths(1);
                                // Month 3 gives quarter 2, and December gives 5, which wraps to 1;
                                // so from 2023-05-15 the first quarter closed is quarter 2,
                                // starting 2023-04-01.
                                period.number = (date.Month / 3) + 1;
                                if(period.number > 4)
                                {
                                    period.number = 1;
                                }
                                result.Insert(0, period);
                                period = new Period
                                {
                                    dateUntil = new DateTime(date.Year, date.Month, DateTime.DaysInMonth(date.Year, date.Month))
                                };
                            }
                            break;
                        case PeriodType.Month:
                            // The start is the first of the month after the stepped date: from
                            // 2023-03-15, a step to 2023-02-15 gives a period from 2023-03-01 to
                            // 2023-03-15, numbered 3.
                            period.dateFrom = new DateTime(prev.Year, prev.Month, 1).AddMonths(1);
                            period.number = period.dateFrom.Month;
                            result.Insert(0, period);
                            period = new Period
                            {
                                dateUntil = new DateTime(date.Year, date.Month, DateTime.DaysInMonth(date.Year, date.Month))
                            };
                            break;
                        case PeriodType.Day:
                            // Each day period is the day just after the stepped date, so the first
                            // one is the given date itself, numbered by its day of month.
                            period.dateFrom = date.AddDays(1);
                            period.dateUntil = period.dateFrom;
                            period.number = period.dateFrom.Day;
                            result.Insert(0, period);
                            period = new Period();
                            break;
                        default:
                            break;
                    }
                }
            }
            return result;
        }
    }
}
