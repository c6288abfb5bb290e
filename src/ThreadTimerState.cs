namespace HelperLibrary
{
    /// <summary>
    /// State of a ThreadTimer.
    /// </summary>
    public enum ThreadTimerState
    {
        Stopped,
        Running
    }
}
