namespace HelperLibrary.ScheduleEngine
{
    /// <summary>
    /// How often a recurrent schedule runs on a day it runs: once, or every DailyOccursEvery minutes
    /// within a time window.
    /// </summary>
    public enum ScheduleDailyFrequencyType
    {
        None,
        OneTime,
        MultipleTimes
    }
}
