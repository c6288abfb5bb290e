using HelperLibrary.ScheduleEngine;

namespace HelperLibrary
{
    /// <summary>
    /// Contains extensions methods for ScheduleDayOfWeekEx.
    /// </summary>
    public static class EMScheduleDayOfWeekEx
    {
        /// <summary>
        /// Returns the DayOfWeek number of Sunday to Saturday: Sunday is 0, Monday 1, Wednesday 3.
        /// </summary>
        public static int ToDayOfWeekNumber(this ScheduleDayOfWeekEx dayOfWeek)
        {
            return (int)dayOfWeek - (int)ScheduleDayOfWeekEx.Sunday;
        }
    }
}
