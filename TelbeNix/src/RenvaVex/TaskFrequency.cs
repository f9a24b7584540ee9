namespace RenvaVex {
    /// <summary>
    /// Frequency of the <see cref="AutomationTask"/>.
    /// </summary>
    /// <seealso cref="IFrequencyResolver"/>
    public enum TaskFrequency {
        /// <summary>
        /// Task will be sheduled manually with command line parameter <c>-a</c> and passing <c>task_guid</c>.
        /// </summary>
        [ManualFrequencyResolver]
        Manual,

        /// <summary>
        /// Task will be sheduled on daily basis. See <see cref="AutomationTaskFrequency.Daily"/>.
        /// </summary>
        [DailyFrequencyResolver]
        Daily,

        /// <summary>
        /// Task will be sheduled on weekly basis. See <see cref="AutomationTaskFrequency.Weekly"/>.
        /// </summary>
        [WeeklyFrequencyResolver]
        Weekly,

        /// <summary>
        /// Task will be sheduled on monthly basis. See <see cref="AutomationTaskFrequency.Monthly"/>.
        /// </summary>
        [MonthlyFrequencyResolver]
        Monthly,

        /// <summary>
        /// Task will be sheduled on yearly basis. See <see cref="AutomationTaskFrequency.Yearly"/>.
        /// </summary>
        [YearlyFrequencyResolver]
        Yearly,
    }
}
