using System;

namespace HelperLibrary.ScheduleEngine
{
    public class ScheduleHistoryItem
    {
        public ScheduleHistoryItem()
        { }
        /// <summary>
        /// Runtime is the scheduled time and RuntimeStamp is when it was recorded. LastRuntime and
        /// LastRuntimeStamp read these from the newest entry.
        /// </summary>
        public ScheduleHistoryItem(
            DateTime runtime,
            DateTime runtimeStamp)
        {
            this.Runtime = runtime;
            this.RuntimeStamp = runtimeStamp;
        }

        /// <summary>
        /// Returns the timestamp of when this defined runtime was added to the queue.
        /// </summary>
        public DateTime RuntimeStamp { get; set; }
        public DateTime Runtime { get; set; }
    }
}
