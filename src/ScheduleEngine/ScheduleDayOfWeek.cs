namespace HelperLibrary.ScheduleEngine
{
    /// <summary>
    /// Days of the week as a bit mask, one bit a day.
    /// </summary>
    [System.Flags]
    public enum ScheduleDayOfWeek
    {
        Sunday = 1,
        Monday = 2,
        Tuesday = 4,
        Wednesday = 8,
        Thursday = 16,
        Friday = 32,
        Saturday = 64
    }
}
