using System;
using System.ComponentModel;

namespace HelperLibrary.ScheduleEngine
{
    /// <summary>
    /// What a schedule runs, implemented by the caller. The engine keeps actions sorted by
    /// CompareTo, runs InvokeAction when ShouldRun is true and forwards the events.
    /// </summary>
    public interface IScheduleAction : IComparable, IComparable<IScheduleAction>
    {
        /// <summary>
        /// The schedule that owns the action; set when it is added to the schedule's Actions.
        /// </summary>
        ScheduleBase Schedule { get; set; }
        /// <summary>
        /// ID of the schedule the action belongs to, used by UpdateActions; null for none.
        /// </summary>
        int? ScheduleID { get; }
        ScheduleActionState State { get; }
        /// <summary>
        /// Set by the engine to ask a running action to stop.
        /// </summary>
        bool Cancel { get; set; }
        bool ShouldRun { get; }

        void InvokeAction();

        event RunWorkerCompletedEventHandler ActionCompleted;
        event EventHandler ActionLaunched;
        event EventHandler EnableChanged;
        event EventHandler StateChanged;
    }
}
