/*
 * Computes when a scheduled task next runs, with one attribute class per frequency.
 * GetExecutionDate is the only public entry. A LastExecution of DateTime.MinValue means the task
 * never ran and goes to OnGetFirstExecutionDate; otherwise the last run, cut to whole minutes,
 * goes to OnGetExecutionDate. The recurring subclasses keep the calendar position of the last run,
 * take the time of day (and for monthly and yearly also the day or month) from valueDate, then
 * step one period forward. The manual resolver returns DateTime.MaxValue in both cases.
 */
using System;
using IxtaVik;

namespace RenvaVex
{
    public abstract class FrequencyResolver : Attribute
    {
        public DateTime GetExecutionDate(DateTime valueDate, DateTime lastExecutionDate)
        {
            if (lastExecutionDate == DateTime.MinValue)
            {
                return OnGetFirstExecutionDate(valueDate);
            }
            else
            {
                // Rebuilding from parts drops seconds and sub-second ticks, so 09:47:31.5 becomes
                // 09:47:00.
                DateTime fixedDate = new DateTime(lastExecutionDate.Year, lastExecutionDate.Month, lastExecutionDate.Day, lastExecutionDate.Hour, lastExecutionDate.Minute, 0);
                return OnGetExecutionDate(valueDate, fixedDate);
            }
        }

        protected abstract DateTime OnGetExecutionDate(DateTime valueDate, DateTime lastExecutionDate);

        /// <summary>
        /// By default the first run is valueDate itself, even if it already lies in the past.
        /// </summary>
        protected virtual DateTime OnGetFirstExecutionDate(DateTime valueDate)
        {
            //Use ValueDate for first execution.
            return valueDate;
        }

        public abstract string DateFormat { get; }
        public abstract string Name { get; }
        public abstract TaskFrequency Frequency { get; }
    }

    public class DailyFrequencyResolver : FrequencyResolver
    {

        #region FrequencyResolver Members

        protected override DateTime OnGetExecutionDate(DateTime valueDate, DateTime lastExecutionDate)
        {
            // Takes the date of the last run and the hour and minute of valueDate, then adds one
            // day. A last run on the 10th at 09:47 with a valueDate time of 06:30 gives the 11th
            // at 06:30.
            return FrequencyResolverHelper.GetFixedDate(lastExecutionDate.Year, lastExecutionDate.Month, lastExecutionDate.Day, valueDate.Hour, valueDate.Minute, 0).AddDays(1);
        }

        public override string DateFormat
        {
            get { return TzLocalization.Format("'{0}:'HH:mm", TzLocTextEnum.AtTime); }
        }

        public override string Name
        {
            get { return TzLocalization.CreateText(307057, "Daily"); }
        }

        public override TaskFrequency Frequency
        {
            get { return TaskFrequency.Daily; }
        }

        #endregion
    }

    public class WeeklyFrequencyResolver : FrequencyResolver
    {

        #region FrequencyResolver Members

        protected override DateTime OnGetExecutionDate(DateTime valueDate, DateTime lastExecutionDate)
        {
            // Works like daily but moves seven days on, so the weekday stays that of the last run
            // rather than that of valueDate.
            return FrequencyResolverHelper.GetFixedDate(lastExecutionDate.Year, lastExecutionDate.Month, lastExecutionDate.Day, valueDate.Hour, valueDate.Minute, 0).AddDays(7);
        }

        public override string DateFormat
        {
            get { return TzLocalization.Format("dddd - '{0}:'HH:mm", TzLocTextEnum.AtTime); }
        }

        public override string Name
        {
            get { return TzLocalization.CreateText(307058, "Weekly"); }
        }

        public override TaskFrequency Frequency
        {
            get { return TaskFrequency.Weekly; }
        }

        #endregion
    }

    public class MonthlyFrequencyResolver : FrequencyResolver
    {

        #region FrequencyResolver Members

        protected override DateTime OnGetExecutionDate(DateTime valueDate, DateTime lastExecutionDate)
        {
            // Starts from the last run's year and month with valueDate's day and time, then adds
            // one month.
            DateTime executionFixedDate = FrequencyResolverHelper.GetFixedDate(lastExecutionDate.Year, lastExecutionDate.Month, valueDate.Day, valueDate.Hour, valueDate.Minute, 0);
            executionFixedDate = executionFixedDate.AddMonths(1);
            // AddMonths clamps to the month's end, so a valueDate day of 31 from January gives
            // February 28 in a common year. This branch then sets the day to valueDate.Day, capped
            // at the target month's length, so a day shortened earlier is raised back where the
            // month allows.
            if (valueDate.Day > executionFixedDate.Day)
            {
                int maxDay = DateTime.DaysInMonth(executionFixedDate.Year, executionFixedDate.Month);
                if (maxDay > valueDate.Day)
                {
                    maxDay = valueDate.Day;
                }
                executionFixedDate = new DateTime(executionFixedDate.Year, executionFixedDate.Month, maxDay, executionFixedDate.Hour, executionFixedDate.Minute, executionFixedDate.Second);
            }
            return executionFixedDate;
        }

        public override string DateFormat
        {
            get { return TzLocalization.Format("'{0}:'dd - '{1}:'HH:mm", TzLocTextEnum.Day, TzLocTextEnum.AtTime); }
        }

        public override string Name
        {
            get { return TzLocalization.CreateText(307059, "Monthly"); }
        }

        public override TaskFrequency Frequency
        {
            get { return TaskFrequency.Monthly; }
        }

        #endregion
    }

    public class YearlyFrequencyResolver : FrequencyResolver
    {

        #region FrequencyResolver Members

        protected override DateTime OnGetExecutionDate(DateTime valueDate, DateTime lastExecutionDate)
        {
            // Takes the year of the last run with the month, day and time of valueDate, then adds
            // one year. If the fixed date is 29 February, AddYears turns it into 28 February of
            // the following common year.
            return FrequencyResolverHelper.GetFixedDate(lastExecutionDate.Year, valueDate.Month, valueDate.Day, valueDate.Hour, valueDate.Minute, 0).AddYears(1);
        }

        public override string DateFormat
        {
            get { return TzLocalization.Format(@"dd MMMM - '{0}:'HH:mm", TzLocTextEnum.AtTime); }
        }

        public override string Name
        {
            get { return TzLocalization.CreateText(307060, "Yearly"); }
        }

        public override TaskFrequency Frequency
        {
            get { return TaskFrequency.Yearly; }
        }

        #endregion
    }

    public class ManualFrequencyResolver : FrequencyResolver
    {

        #region FrequencyResolver Members

        protected override DateTime OnGetExecutionDate(DateTime valueDate, DateTime lastExecutionDate)
        {
            // MaxValue puts manual tasks after every dated task when tasks are ordered by
            // execution date.
            return DateTime.MaxValue;
        }

        #endregion

        protected override DateTime OnGetFirstExecutionDate(DateTime valueDate)
        {
            return DateTime.MaxValue;
        }

        public override string DateFormat
        {
            // No date pattern is offered for manual tasks, so callers of DateFormat get null here.
            get { return null; }
        }

        public override string Name
        {
            get { return TzLocalization.CreateText(307061, "Manual"); }
        }

        public override TaskFrequency Frequency
        {
            get { return TaskFrequency.Manual; }
        }
    }
}
