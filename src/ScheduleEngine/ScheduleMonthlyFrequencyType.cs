namespace HelperLibrary.ScheduleEngine
{
    /// <summary>
    /// A monthly schedule runs on a fixed day of the month (Day) or on the Week-th SelectedDay
    /// (WeekOrder).
    /// </summary>
    public enum ScheduleMonthlyFrequencyType
    {
        Day,
        WeekOrder
    }
}
