using System;
using HelperLibrary.ScheduleEngine;

namespace HelperLibrary
{
    /// <summary>
    /// Contains extensions methods for DayOfWeek.
    /// </summary>
    public static class EMDayOfWeek
    {
        /// <summary>
        /// Returns the Schedule DayOfWeek of the same name.
        /// </summary>
        public static ScheduleDayOfWeek ToScheduleDayOfWeek(this DayOfWeek dayOfWeek)
        {
            // Sunday is 0 in DayOfWeek and the lowest bit in ScheduleDayOfWeek.
            return (ScheduleDayOfWeek)(1 << (int)dayOfWeek);
        }

        /// <summary>
        /// Returns the Schedule DayOfWeek Ex of the same name.
        /// </summary>
        public static ScheduleDayOfWeekEx ToScheduleDayOfWeekEx(this DayOfWeek dayOfWeek)
        {
            return (ScheduleDayOfWeekEx)((int)dayOfWeek + (int)ScheduleDayOfWeekEx.Sunday);
        }

        /// <summary>
        /// True from Monday to Friday.
        /// </summary>
        public static bool IsWeekDay(this DayOfWeek dayOfWeek)
        {
            return !IsWeekendDay(dayOfWeek);
        }

        /// <summary>
        /// True on Saturday and Sunday.
        /// </summary>
        public static bool IsWeekendDay(this DayOfWeek dayOfWeek)
        {
            return dayOfWeek == DayOfWeek.Saturday || dayOfWeek == DayOfWeek.Sunday;
        }
    }
}
