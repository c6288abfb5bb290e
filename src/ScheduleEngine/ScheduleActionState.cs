namespace HelperLibrary.ScheduleEngine
{
    /// <summary>
    /// Whether an action is running.
    /// </summary>
    public enum ScheduleActionState
    {
        Idle,
        Running
    }
}
