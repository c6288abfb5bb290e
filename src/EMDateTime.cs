using System;
using System.Runtime.CompilerServices;
using System.Globalization;

namespace HelperLibrary
{
    /// <summary>
    /// Contains extensions methods for DateTime.
    /// </summary>
    public static class EMDateTime
    {
        /// <summary>
        /// Add the specified amount of weeks to this instance.
        /// </summary>
        /// <param name="dt">The source DateTime.</param>
        /// <param name="value">A number of weeks.</param>
        /// <returns>A new System.DateTime value whose value is the sum of the date 
        /// and time represented by this instance and the number of weeks represented by value.</returns>
        public static DateTime AddWeeks(this DateTime dt, double value)
        {
            // Fractional weeks are allowed; 1.5 weeks adds 10.5 days.
            return dt.AddDays(value * 7);
        }

        /// <summary>
        /// Extensions method to get the Week number of any day using the settings of the current thread CultureInfo.
        /// <para>Note: This method uses current CultureInfo.</para>
        /// </summary>
        /// <param name="dt">Any day of the needed week.</param>
        /// <returns>Week number of the specified day as an Int32.</returns>
        ///  <exception cref="System.ArgumentOutOfRangeException">The current CultureInfo
        ///  does not utilize the Hebrew calendar, and value is outside the range supported by Calendar</exception>
        public static int GetWeekOfYear(this DateTime dt)
        {
            // Uses the current culture both for the first day of the week here and for the week
            // rule below, so results differ between cultures.
            return GetWeekOfYear(dt, CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek);
        }

        /// <summary>
        /// Extensions method to get the Week number of any day using the settings of the current CultureInfo.
        /// </summary>
        /// <param name="dt">Any day of the needed week.</param>
        /// <param name="dayOfWeek">Specify the first day of the week, 
        /// that's not using the current CultureInfo settings.</param>
        /// <returns>Week number of the specified day as an Int32.</returns>
        ///  <exception cref="System.ArgumentOutOfRangeException">The current CultureInfo
        ///  does not utilize the Hebrew calendar, and value is outside the range supported by Calendar</exception>
        public static int GetWeekOfYear(this DateTime dt, DayOfWeek dayOfWeek)
        {
            CultureInfo ci = CultureInfo.CurrentCulture;
            // Week numbering comes from the culture calendar and CalendarWeekRule, not ISO 8601,
            // so around New Year a date can fall in week 53 or week 1 depending on the rule.
            int weekOfYear = ci.Calendar.GetWeekOfYear(dt, ci.DateTimeFormat.CalendarWeekRule, dayOfWeek);
            return weekOfYear;
        }

        /// <summary>
        /// Coverts a .NET DayOfWeek to Schedule DayOfWeek.
        /// </summary>
        /// <param name="dt">Reference datetime.</param>
        /// <returns>Returns day of the week of a specified .NET DateTime.</returns>
        public static ScheduleEngine.ScheduleDayOfWeek GetScheduleDayOfWeek(this DateTime dt)
        {
            return EMDayOfWeek.ToScheduleDayOfWeek(dt.DayOfWeek);
        }

        /// <summary>
        /// Coverts a .NET DayOfWeek to Schedule DayOfWeek Ex.
        /// </summary>
        /// <param name="dt">Reference datetime.</param>
        /// <returns>
        /// Returns day of the week (Ex) of a specified .NET DateTime.
        /// </returns>
        public static ScheduleEngine.ScheduleDayOfWeekEx GetScheduleDayOfWeekEx(this DateTime dt)
        {
            return EMDayOfWeek.ToScheduleDayOfWeekEx(dt.DayOfWeek);
        }

        /// <summary>
        /// Returns a DateTime day representing a week day.
        /// Ex: FirstFriday
        /// </summary>
        /// <param name="dt">DateTime of the month.</param>
        /// <param name="weekOrder">First, second, etc... or last</param>
        /// <param name="dayOfWeek">Current enum contains all day of week, using
        /// Sunday-Friday to specify particular day and Day, to specify any day.
        /// <para>Day makes, for ex, that "FirstDay" will return "FirstMonday" if 1/1/2006 was a Monday, 
        /// "FirstTuesday if that day was Tuesday, etc.</para>
        /// </param>
        /// <returns>DateTime of this weekday, or null if dayOfWeak does not represents a week day.</returns>
        public static DateTime? GetDay(this DateTime dt, ScheduleEngine.ScheduleWeekOrder weekOrder, ScheduleEngine.ScheduleDayOfWeekEx dayOfWeek)
        {
            // Moves back to the first day of the same month while keeping the time of day; for the
            // 17th this subtracts 16 days.
            DateTime newDt = dt.AddDays((dt.Day - 1) * -1);

            int firstDayOfMonthValue = (int)newDt.DayOfWeek;
            int dayOfWeekValue;
            int desiredWeekOrder;

            #region Days
            if (dayOfWeek == ScheduleEngine.ScheduleDayOfWeekEx.Sunday ||
                dayOfWeek == ScheduleEngine.ScheduleDayOfWeekEx.Monday ||
                dayOfWeek == ScheduleEngine.ScheduleDayOfWeekEx.Tuesday ||
                dayOfWeek == ScheduleEngine.ScheduleDayOfWeekEx.Wednesday ||
                dayOfWeek == ScheduleEngine.ScheduleDayOfWeekEx.Thursday ||
                dayOfWeek == ScheduleEngine.ScheduleDayOfWeekEx.Friday ||
                dayOfWeek == ScheduleEngine.ScheduleDayOfWeekEx.Saturday)
            {
                dayOfWeekValue = EMScheduleDayOfWeekEx.ToDayOfWeekNumber(dayOfWeek);

                // Steps forward to the first wanted weekday on or after the 1st. With the 1st on
                // Wednesday (3) and Monday (1) wanted, this adds 7 - 3 + 1 = 5 days, giving the
                // 6th.
                if (firstDayOfMonthValue < dayOfWeekValue) newDt = newDt.AddDays(dayOfWeekValue - firstDayOfMonthValue);
                else if (firstDayOfMonthValue > dayOfWeekValue) newDt = newDt.AddDays(7 - firstDayOfMonthValue + dayOfWeekValue);

                // First needs no case, since newDt already holds the first occurrence; each later
                // order adds whole weeks.
                switch (weekOrder)
                {
                    case ScheduleEngine.ScheduleWeekOrder.Second:
                        newDt = newDt.AddWeeks(1);
                        break;
                    case ScheduleEngine.ScheduleWeekOrder.Third:
                        newDt = newDt.AddWeeks(2);
                        break;
                    case ScheduleEngine.ScheduleWeekOrder.Fourth:
                        newDt = newDt.AddWeeks(3);
                        break;
                    case ScheduleEngine.ScheduleWeekOrder.Last:
                        // The first occurrence falls on the 1st to the 7th, so a fifth occurrence
                        // (plus 4 weeks) exists only in some months; otherwise the fourth is the
                        // last.
                        if (newDt.AddWeeks(4).Month != newDt.Month)
                        {
                            newDt = newDt.AddWeeks(3);
                        }
                        else
                        {
                            newDt = newDt.AddWeeks(4);
                        }
                        break;
                }
            }
            #endregion
            #region Day
            else if (dayOfWeek == ScheduleEngine.ScheduleDayOfWeekEx.Day)
            {
                // With Day, the order counts calendar days from the 1st: Second is the 2nd, Fourth
                // the 4th, and Last the final day of the month.
                switch (weekOrder)
                {
                    case ScheduleEngine.ScheduleWeekOrder.Second:
                        newDt = newDt.AddDays(1);
                        break;
                    case ScheduleEngine.ScheduleWeekOrder.Third:
                        newDt = newDt.AddDays(2);
                        break;
                    case ScheduleEngine.ScheduleWeekOrder.Fourth:
                        newDt = newDt.AddDays(3);
                        break;
                    case ScheduleEngine.ScheduleWeekOrder.Last:
                        newDt = newDt.AddDays(DateTime.DaysInMonth(newDt.Year, newDt.Month) - 1);
                        break;
                }
            }
            #endregion
            #region WeekDay
            else if (dayOfWeek == ScheduleEngine.ScheduleDayOfWeekEx.WeekDay)
            {
                if (weekOrder == ScheduleEngine.ScheduleWeekOrder.Last)
                {
                    // Set date to last day of month
                    newDt = newDt.AddDays(DateTime.DaysInMonth(newDt.Year, newDt.Month) - 1);

                    // While current day is not weekday set it to day before
                    while (!EMDayOfWeek.IsWeekDay(newDt.DayOfWeek))
                    {
                        newDt = newDt.AddDays(-1);
                    }
                }
                else
                {
                    // Relies on First through Fourth having the values 1 to 4; the loop counts
                    // weekdays from the 1st until the wanted count is reached.
                    desiredWeekOrder = (int)weekOrder;
                    int count = (EMDayOfWeek.IsWeekDay(newDt.DayOfWeek)) ? 1 : 0;

                    while (count != desiredWeekOrder)
                    {
                        newDt = newDt.AddDays(1);

                        if (EMDayOfWeek.IsWeekDay(newDt.DayOfWeek)) count++;
                    }
                }
            }
            #endregion
            #region WeekendDay
            else if (dayOfWeek == ScheduleEngine.ScheduleDayOfWeekEx.WeekendDay)
            {
                if (weekOrder == ScheduleEngine.ScheduleWeekOrder.Last)
                {
                    // Set date to last day of month
                    newDt = newDt.AddDays(DateTime.DaysInMonth(newDt.Year, newDt.Month) - 1);

                    // While current day is not weekend day set it to day before
                    while (!EMDayOfWeek.IsWeekendDay(newDt.DayOfWeek))
                    {
                        newDt = newDt.AddDays(-1);
                    }
                }
                else
                {
                    // Same counting as the weekday branch, but over weekend days; the ordinal
                    // value of weekOrder is the target count.
                    desiredWeekOrder = (int)weekOrder;
                    int count = (EMDayOfWeek.IsWeekendDay(newDt.DayOfWeek)) ? 1 : 0;

                    while (count != desiredWeekOrder)
                    {
                        newDt = newDt.AddDays(1);

                        if (EMDayOfWeek.IsWeekendDay(newDt.DayOfWeek)) count++;
                    }
                }
            }
            #endregion
            #region None
            else
            {
                // Any other dayOfWeek value has no day to pick, so null is returned instead of a
                // date.
                return null;
            }
            #endregion

            return newDt;
        }
    }
}
