/*
 * Lists the time spans a sync can cover, each with a human-readable description.
 */
using System.ComponentModel;

namespace WatchLib
{
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum SyncChoices
    {
        [Description("All")] All = 0,
        [Description("Past Day")] PastDay = 1,
        [Description("Past Week")] PastWeek = 2,
        [Description("Past Month")] PastMonth = 3,
        [Description("Since Last Sync")] SinceLastSync = 4,
        /// <summary>
        /// Values don't follow span length: PastTwoMonths (5) comes after SinceLastSync (4), so
        /// sorting by value doesn't sort by period.
        /// </summary>
        [Description("Past 2 Months")] PastTwoMonths = 5,
        [Description("Past 3 Months")] PastThreeMonths = 6
    }
}
