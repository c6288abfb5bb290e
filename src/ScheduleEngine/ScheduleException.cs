namespace HelperLibrary.ScheduleEngine
{
    /// <summary>
    /// Error of a schedule setting or of the scheduler engine.
    /// </summary>
    public class ScheduleException : ProgramException
    {
        public ScheduleException(string message)
            : base(message)
        {
        }
    }
}
