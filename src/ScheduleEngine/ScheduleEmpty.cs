using System;

namespace HelperLibrary.ScheduleEngine
{
    /// <summary>
    /// A schedule with only an ID, used to find a schedule by ID. It never runs.
    /// </summary>
    public class ScheduleEmpty : ScheduleBase
    {
        public ScheduleEmpty(int scheduleID)
        {
            this.ScheduleID = scheduleID;
        }

        public override DateTime? NextRuntime
        {
            get { return null; }
        }

        public override string Summary
        {
            get { return string.Empty; }
        }
    }
}
