namespace HelperLibrary.ScheduleEngine
{
    /// <summary>
    /// When a schedule runs: once, at start-up or again and again.
    /// </summary>
    public enum ScheduleType
    {
        RunOnce,
        OnStartup,
        Recurrent
    }
}
