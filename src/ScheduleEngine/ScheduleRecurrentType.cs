namespace HelperLibrary.ScheduleEngine
{
    /// <summary>
    /// How often a recurrent schedule repeats.
    /// </summary>
    public enum ScheduleRecurrentType
    {
        None,
        Daily,
        Weekly,
        Monthly
    }
}
