namespace HelperLibrary.ScheduleEngine
{
    /// <summary>
    /// Which occurrence of a day in a month; EMDateTime.GetDay relies on First to Fourth being 1 to 4.
    /// </summary>
    public enum ScheduleWeekOrder
    {
        First = 1,
        Second = 2,
        Third = 3,
        Fourth = 4,
        Last
    }
}
