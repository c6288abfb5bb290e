namespace HelperLibrary.ScheduleEngine
{
    /// <summary>
    /// A day of the week, or any day, week day or weekend day. Unknown is read as today.
    /// </summary>
    public enum ScheduleDayOfWeekEx
    {
        Unknown = 0,
        Sunday,
        Monday,
        Tuesday,
        Wednesday,
        Thursday,
        Friday,
        Saturday,
        Day,
        WeekDay,
        WeekendDay
    }
}
